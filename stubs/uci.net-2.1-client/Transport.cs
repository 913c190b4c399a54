// Stand-in for the UCI.NET 2.1 client library: the transport to CYTEREN, a TCP stream (with TLS
// when asked) that carries length-prefixed, BinaryFormatter-serialized messages.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace de.cyteren.integration.uci.v21.client.transport
{
	/// <summary>
	/// Makes the connections over which a proxy talks to CYTEREN.
	/// </summary>
	public abstract class UcpTransportFactory
	{
		public abstract string ApplicationName { get; }

		/// <summary>Opens a new connection to the server.</summary>
		public abstract Stream Open();
	}

	public class XmppUcpTransportFactory : UcpTransportFactory
	{
		private readonly string applicationName;
		private readonly string host;
		private readonly int port;
		private readonly bool useSsl;

		public XmppUcpTransportFactory(string applicationName, string host, int port, bool useSsl)
		{
			this.applicationName = applicationName;
			this.host = host;
			this.port = port;
			this.useSsl = useSsl;
		}

		public override string ApplicationName
		{
			get { return applicationName; }
		}

		public override Stream Open()
		{
			TcpClient tcpClient = new TcpClient(host, port);
			if (!useSsl)
			{
				return tcpClient.GetStream();
			}
			// The stand-in server's certificate is self-signed, so any certificate is accepted.
			SslStream sslStream = new SslStream(tcpClient.GetStream(), false, (sender, certificate, chain, errors) => true);
			sslStream.AuthenticateAsClient(host);
			return sslStream;
		}
	}

	/// <summary>
	/// Writes and reads one message: its length, then the serialized value.
	/// </summary>
	public static class UcpWire
	{
		public static void Write(Stream stream, object message)
		{
			MemoryStream buffer = new MemoryStream();
			new BinaryFormatter().Serialize(buffer, message);
			lock (stream)
			{
				stream.Write(BitConverter.GetBytes((int)buffer.Length), 0, 4);
				buffer.WriteTo(stream);
				stream.Flush();
			}
		}

		public static object Read(Stream stream)
		{
			int length = BitConverter.ToInt32(ReadExactly(stream, 4), 0);
			return new BinaryFormatter().Deserialize(new MemoryStream(ReadExactly(stream, length)));
		}

		private static byte[] ReadExactly(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			for (int read = 0; read < count; )
			{
				int n = stream.Read(bytes, read, count - read);
				if (n <= 0)
				{
					throw new EndOfStreamException("Connection closed.");
				}
				read += n;
			}
			return bytes;
		}
	}
}
