/*
 * Integration tests run the remoting server as a separate process through RunningProgram and judge
 * it by its output, its exit code and its remoting endpoints. The theory passes faulty argument
 * lists and expects the server to exit with 1 and print its usage text. The fact starts CYTEREN on
 * a free port and points the server at it. It attaches one RecordingClient to both the 2.1 and 2.0
 * endpoints, then stops and restarts CYTEREN to check that state changes reach the client and the
 * getters.
 */
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Server;
using de.cyteren.integration.uci.net.v210;
using de.cyteren.integration.uci.net.v210.remoting;
using Xunit;

namespace Backend.Tests
{
	public class StartAndConnectionTests
	{
		/// <summary>
		/// Each row departs from the working argument list used below (host, port, False, user1,
		/// secret) in one place.
		/// </summary>
		[Theory]
		[InlineData("127.0.0.1", "1", "False", "user1")]
		[InlineData("127.0.0.1", "port", "False", "user1", "secret")]
		[InlineData("127.0.0.1", "1", "yes", "user1", "secret")]
		[InlineData("127.0.0.1", "1", "False", "user", "secret")]
		[InlineData("", "1", "False", "user1", "secret")]
		public void WrongArgumentsEndWithUsage(params string[] arguments)
		{
			using (RunningProgram server = new RunningProgram(RunningProgram.Server, arguments))
			{
				// Exit code 1 is what these tests expect when the arguments are rejected.
				Assert.Equal(1, server.WaitForExit());
				Assert.Contains("Could not start program due to invalid command line parameters", server.Output);
				Assert.Contains("Correct usage is: cyteren-uci.net.remoting-server-2.1.exe", server.Output);
			}
		}

		[Fact]
		public void ClientsFollowTheConnectionToCyteren()
		{
			int port = RunningProgram.FreePort();
			RunningProgram cyteren = new RunningProgram(RunningProgram.Cyteren, port, "cyteren.data");
			// Waiting for "listening" keeps the server from starting before CYTEREN accepts
			// connections.
			cyteren.WaitFor("listening");
			using (RunningProgram server = new RunningProgram(RunningProgram.Server, "127.0.0.1", port, "False", "user1", "secret"))
			{
				try
				{
					server.WaitFor("Connection of user1 to CYTEREN is up");
					Assert.Contains("UCI.NET Remoting server started", server.Output);
					Assert.Contains("UCI.NET 2.0 Remoting connector started", server.Output);
					UciRemotingServer server21 = RecordingClient.Connect<UciRemotingServer>(UciRemotingConstants.IpcPortToClient, "uci.v210.server");
					UciServer server20 = RecordingClient.Connect<UciServer>(UciServerConstants.IpcPortToClient, UciServerConstants.IpcObjectName);
					RecordingClient client = new RecordingClient();
					// One client is attached to both endpoints, so notifications from either
					// interface land in the same recording.
					Assert.True(server21.AttachClient(client));
					Assert.True(server20.AttachClient(client));
					Assert.True(server21.GetConnectionState());
					Assert.True(server20.GetServiceState());

					// Disposing the CYTEREN process cuts the connection, and both interfaces
					// should then report it down.
					cyteren.Dispose();
					client.WaitFor("connection False");
					client.WaitFor("service False");
					Assert.False(server21.GetConnectionState());
					Assert.False(server20.GetServiceState());
					Assert.Throws<UciNotConnectedException>(() => server21.GetPhoneIds());

					// Reusing the same port and data file lets the running server reconnect
					// without being restarted.
					cyteren = new RunningProgram(RunningProgram.Cyteren, port, "cyteren.data");
					client.WaitFor("connection True");
					client.WaitFor("service True");
					Assert.True(server21.GetConnectionState());
				}
				finally
				{
					// The finally block is used instead of a using block because cyteren is
					// reassigned inside the try.
					cyteren.Dispose();
				}
			}
		}
	}
}
