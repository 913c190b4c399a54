/*
 * These tests check how the server behaves under Terminal Server mode, using a Mono machine
 * registry placed in its own temp directory for each test. Registry builds the key directory and,
 * when asked, writes a values.xml that sets TerminalServerMode. The server is started with
 * RunningProgram.OnTerminal and pointed at that registry. The theory checks that register and
 * unregister messages appear in the TSP registry service's output only in that mode. The fact
 * leaves the registry service out and expects a warning while the server keeps serving.
 */
using System;
using System.IO;
using Cyteren.Integration.Uci.V20;
using de.cyteren.integration.uci.net.v210.remoting;
using Xunit;

namespace Backend.Tests
{
	public class TerminalServerTests : IDisposable
	{
		/// <summary>
		/// The GUID keeps registries apart, since xUnit builds a new instance of the class for each
		/// test case.
		/// </summary>
		private readonly string path = Path.Combine(Path.GetTempPath(), "cyteren-registry-" + Guid.NewGuid());

		/// <summary>This test's machine registry for Mono, with Terminal Server mode set or not.</summary>
		private string Registry(bool terminalServerMode)
		{
			string key = Path.Combine(path, "LocalMachine", "software", "cyteren", "tsp");
			Directory.CreateDirectory(key);
			if (terminalServerMode)
			{
				// Without this file the key has no values, which the false case expects to mean
				// standard TSP mode.
				File.WriteAllText(Path.Combine(key, "values.xml"),
					"<values><value name=\"TerminalServerMode\" type=\"bytearray\">AQ==</value></values>");
			}
			return path;
		}

		public void Dispose()
		{
			// The delete is recursive because Registry creates nested directories and a file.
			Directory.Delete(path, true);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RegistersWhileConnectedOnlyInTerminalServerMode(bool terminalServerMode)
		{
			int port = RunningProgram.FreePort();
			// The registry service also runs in the false case, so the test can show that nothing
			// registered with it.
			using (RunningProgram registry = new RunningProgram(RunningProgram.TspRegistry))
			using (RunningProgram cyteren = new RunningProgram(RunningProgram.Cyteren, port, "cyteren.data"))
			{
				registry.WaitFor("listening");
				cyteren.WaitFor("listening");
				using (RunningProgram server = RunningProgram.OnTerminal(Registry(terminalServerMode), RunningProgram.Server,
					"127.0.0.1", port, "False", "user1", "secret"))
				{
					// The expected client text combines the IPC port constant, the current OS user
					// and login id user1.
					string client = "WinClientInformation(ipcPort=" + UciServerConstants.IpcPortToClient + ", userName="
						+ Environment.UserName + ", loginId=user1)";
					server.WaitFor("Connection of user1 to CYTEREN is up");
					if (terminalServerMode)
					{
						registry.WaitFor("RegisterClient: " + client + " registered, 1 registered in all.");
					}
					// After the interrupt, the test awaits the stop message before unregistration
					// is checked, then expects exit code 0 and no unhandled exception.
					server.Interrupt();
					server.WaitFor("Stop: UCI.NET 2.0 Remoting connector stopped");
					if (terminalServerMode)
					{
						registry.WaitFor("UnregisterClient: " + client + " unregistered, 0 registered in all.");
					}
					else
					{
						Assert.Contains("Starting in standard TSP mode", server.Output);
						Assert.DoesNotContain("RegisterClient", registry.Output);
					}
					Assert.Equal(0, server.WaitForExit());
					Assert.DoesNotContain("UNHANDLED EXCEPTION", server.Output);
				}
			}
		}

		[Fact]
		public void WithoutTheRegistryServiceTheProgramWarnsAndServes()
		{
			int port = RunningProgram.FreePort();
			using (RunningProgram cyteren = new RunningProgram(RunningProgram.Cyteren, port, "cyteren.data"))
			using (RunningProgram server = RunningProgram.OnTerminal(Registry(true), RunningProgram.Server,
				"127.0.0.1", port, "False", "user1", "secret"))
			{
				// No registry service is started here, so registration fails, yet the 2.1 endpoint
				// must still report connected.
				server.WaitFor("RegisterClient: Could not register client at TSP Registry Service.");
				UciRemotingServer server21 = RecordingClient.Connect<UciRemotingServer>(UciRemotingConstants.IpcPortToClient, "uci.v210.server");
				Assert.True(server21.GetConnectionState());
			}
		}
	}
}
