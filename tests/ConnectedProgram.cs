/*
 * Starts the CYTEREN program on a free loopback port and waits until it listens. It then starts
 * the remoting server against that port as user1 and waits until that connection is up. Test
 * classes share one instance as an xunit class fixture and reach the server through three IPC
 * proxies: the 2.1 and 2.0 objects on the client port, and the 2.0 object on the TSP port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Server;
using de.cyteren.integration.uci.net.v210.remoting;

namespace Backend.Tests
{
	/// <summary>
	/// The program started as its users start it, connected to the CYTEREN stand-in, and the
	/// server objects a client reaches over IPC.
	/// </summary>
	public class ConnectedProgram : IDisposable
	{
		private readonly RunningProgram cyteren;

		private readonly RunningProgram server;

		/// <summary>
		/// These initializers run before the constructor starts any program; Connect only builds
		/// the proxy, and a test's first call is what reaches the server.
		/// </summary>
		internal readonly UciRemotingServer Server21 = RecordingClient.Connect<UciRemotingServer>(UciRemotingConstants.IpcPortToClient, "uci.v210.server");

		internal readonly UciServer Server20 = RecordingClient.Connect<UciServer>(UciServerConstants.IpcPortToClient, UciServerConstants.IpcObjectName);

		internal readonly UciServer Server20Tsp = RecordingClient.Connect<UciServer>(UciServerConstants.IpcPortToTsp, UciServerConstants.IpcObjectName);

		public ConnectedProgram()
		{
			int port = RunningProgram.FreePort();
			cyteren = new RunningProgram(RunningProgram.Cyteren, port, "cyteren.data");
			cyteren.WaitFor("listening");
			server = new RunningProgram(RunningProgram.Server, "127.0.0.1", port, "False", "user1", "secret");
			server.WaitFor("Connection of user1 to CYTEREN is up");
		}

		/// <summary>
		/// Each entry must hold the property as a string; the default is the id, and other
		/// properties are listed by naming them.
		/// </summary>
		internal static string[] Ids(IEnumerable<IDictionary<string, object>> entries, string property = "id")
		{
			return entries.Select(entry => (string)entry[property]).ToArray();
		}

		public void Dispose()
		{
			// The server goes down before the CYTEREN program it is connected to.
			server.Dispose();
			cyteren.Dispose();
		}
	}
}
