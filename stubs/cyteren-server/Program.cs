// Stand-in for the CYTEREN server: accepts UCI.NET client connections on 127.0.0.1 (with TLS when a
// certificate is given), lets any non-empty login ID in, answers each request from CyterenStandIn
// and pushes its call and fax state events to every logged-in connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using de.cyteren.integration.uci.v21.client.transport;

namespace Cyteren.StandIn
{
	internal class Program
	{
		private static readonly List<Stream> connections = new List<Stream>();

		private static int Main(string[] args)
		{
			if (args.Length < 2 || args.Length > 3)
			{
				Console.WriteLine("Usage: cyteren-server.exe <port> <data file> [<certificate.pfx>]");
				return 1;
			}
			int port = int.Parse(args[0]);
			X509Certificate2 certificate = args.Length == 3 ? new X509Certificate2(args[2], "") : null;
			CyterenStandIn cyteren = new CyterenStandIn(File.ReadAllLines(args[1]), port, Push);

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			// The stand-in is stopped and started again on the same port, as a server that goes away.
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Console.WriteLine("Main: CYTEREN stand-in listening on 127.0.0.1:{0}{1}", port, certificate != null ? " with TLS" : "");
			while (true)
			{
				TcpClient tcpClient = listener.AcceptTcpClient();
				new Thread(() => Serve(tcpClient, certificate, cyteren)) { IsBackground = true }.Start();
			}
		}

		private static void Serve(TcpClient tcpClient, X509Certificate2 certificate, CyterenStandIn cyteren)
		{
			Stream stream = tcpClient.GetStream();
			string loginId = null;
			try
			{
				if (certificate != null)
				{
					SslStream sslStream = new SslStream(stream);
					sslStream.AuthenticateAsServer(certificate);
					stream = sslStream;
				}
				object[] login = (object[])UcpWire.Read(stream);
				loginId = (string)login[2];
				bool accepted = (string)login[0] == "Login" && !string.IsNullOrEmpty(loginId);
				Console.WriteLine("Serve: Login of {0} from {1}: {2}", loginId, login[1], accepted ? "accepted" : "refused");
				UcpWire.Write(stream, new object[] { "Login", accepted, accepted ? "" : "Login refused." });
				if (!accepted)
				{
					return;
				}
				lock (connections)
				{
					connections.Add(stream);
				}
				while (true)
				{
					object[] request = (object[])UcpWire.Read(stream);
					ThreadPool.QueueUserWorkItem(state => Answer(stream, loginId, request, cyteren));
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Serve: Connection of {0} ended: {1}", loginId, e.Message);
			}
			finally
			{
				lock (connections)
				{
					connections.Remove(stream);
				}
				tcpClient.Close();
			}
		}

		private static void Answer(Stream stream, string loginId, object[] request, CyterenStandIn cyteren)
		{
			string name = (string)request[2];
			object[] arguments = (object[])request[3];
			Console.WriteLine("Answer: {0} requests {1}({2})", loginId, name, string.Join(", ", arguments));
			object result = null;
			string error = null;
			try
			{
				result = cyteren.Handle(name, arguments);
			}
			catch (Exception e)
			{
				error = (e.InnerException ?? e).Message;
			}
			try
			{
				UcpWire.Write(stream, new object[] { "Answer", request[1], result, error });
			}
			catch (Exception e)
			{
				Console.WriteLine("Answer: Could not answer {0}: {1}", loginId, e.Message);
			}
		}

		private static void Push(string eventName, IDictionary<string, object> properties)
		{
			lock (connections)
			{
				foreach (Stream stream in connections)
				{
					try
					{
						UcpWire.Write(stream, new object[] { eventName, properties });
					}
					catch (Exception e)
					{
						Console.WriteLine("Push: Could not send {0}: {1}", eventName, e.Message);
					}
				}
			}
		}
	}
}
