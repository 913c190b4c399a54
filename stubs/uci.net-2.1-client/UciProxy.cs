// Stand-in for the UCI.NET 2.1 client library: the proxy that talks to CYTEREN (here the CYTEREN
// stand-in server) and the factory that makes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using de.cyteren.integration.uci.net.v21.client.events;
using de.cyteren.integration.uci.net.v210;
using de.cyteren.integration.uci.net.v210.events;
using de.cyteren.integration.uci.net.v210.filetransfer;
using de.cyteren.integration.uci.v21.client.transport;
using log4net;

namespace de.cyteren.integration.uci.net.v21.client.ucp
{
	public class UciProxyFactory
	{
		private readonly UcpTransportFactory transportFactory;

		protected UciProxyFactory(UcpTransportFactory transportFactory)
		{
			this.transportFactory = transportFactory;
		}

		public static UciProxyFactory CreateWithTransportFactory(UcpTransportFactory transportFactory)
		{
			return new UciProxyFactory(transportFactory);
		}

		public virtual UciProxyWithEvents CreateUciProxyWithEvents(string loginId, string password)
		{
			return new UciProxy(transportFactory, loginId, password);
		}
	}

	/// <summary>
	/// Logs in over a connection made by the transport factory, keeps trying again every few
	/// seconds while it is not connected, sends each request and waits for its answer, and raises
	/// the events that the server pushes.
	/// </summary>
	internal class UciProxy : UciProxyWithEvents
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UciProxy));

		private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(2);

		private readonly UcpTransportFactory transportFactory;
		private readonly string loginId;
		private readonly string password;

		private readonly object sync = new object();
		private readonly Dictionary<int, object[]> answers = new Dictionary<int, object[]>();
		private Stream stream;
		private bool connectionState;
		private bool closed;
		private int lastRequestId;

		public event ReceiveConnectionStateDlg ReceiveConnectionState;

		public event ReceiveCallStateDlg ReceiveCallState;

		public event ReceiveFaxStateDlg ReceiveFaxState;

		internal UciProxy(UcpTransportFactory transportFactory, string loginId, string password)
		{
			this.transportFactory = transportFactory;
			this.loginId = loginId;
			this.password = password;
		}

		public void OpenAsync()
		{
			new Thread(Run) { IsBackground = true, Name = "UciProxy " + loginId }.Start();
		}

		public void Close()
		{
			lock (sync)
			{
				closed = true;
				if (stream != null)
				{
					stream.Close();
				}
				Monitor.PulseAll(sync);
			}
			SetConnectionState(false);
		}

		public bool GetConnectionState()
		{
			lock (sync)
			{
				return connectionState;
			}
		}

		private void Run()
		{
			while (true)
			{
				Stream connection = null;
				try
				{
					connection = transportFactory.Open();
					UcpWire.Write(connection, new object[] { "Login", transportFactory.ApplicationName, loginId, password });
					object[] answer = (object[])UcpWire.Read(connection);
					if (!(bool)answer[1])
					{
						throw new IOException((string)answer[2]);
					}
					lock (sync)
					{
						if (closed)
						{
							connection.Close();
							return;
						}
						stream = connection;
					}
					SetConnectionState(true);
					while (true)
					{
						Receive((object[])UcpWire.Read(connection));
					}
				}
				catch (Exception e)
				{
					log.DebugFormat("Run: No connection to CYTEREN: {0}", e.Message);
				}
				if (connection != null)
				{
					connection.Close();
				}
				lock (sync)
				{
					stream = null;
					Monitor.PulseAll(sync);
				}
				SetConnectionState(false);
				lock (sync)
				{
					if (!closed)
					{
						Monitor.Wait(sync, RetryInterval);
					}
					if (closed)
					{
						return;
					}
				}
			}
		}

		private void Receive(object[] message)
		{
			switch ((string)message[0])
			{
				case "Answer":
					lock (sync)
					{
						answers[(int)message[1]] = message;
						Monitor.PulseAll(sync);
					}
					break;
				case "ReceiveCallState":
					ReceiveCallStateDlg callHandler = ReceiveCallState;
					if (callHandler != null)
					{
						callHandler((IDictionary<string, object>)message[1]);
					}
					break;
				case "ReceiveFaxState":
					ReceiveFaxStateDlg faxHandler = ReceiveFaxState;
					if (faxHandler != null)
					{
						faxHandler((IDictionary<string, object>)message[1]);
					}
					break;
			}
		}

		private void SetConnectionState(bool state)
		{
			lock (sync)
			{
				if (connectionState == state)
				{
					return;
				}
				connectionState = state;
			}
			log.InfoFormat("SetConnectionState: Connection of {0} to CYTEREN is {1}.", loginId, state ? "up" : "down");
			ReceiveConnectionStateDlg handler = ReceiveConnectionState;
			if (handler != null)
			{
				handler(state);
			}
		}

		private object Request(string name, params object[] arguments)
		{
			Stream connection;
			int requestId;
			lock (sync)
			{
				connection = stream;
				if (connection == null || !connectionState)
				{
					throw new UciNotConnectedException("Not connected to CYTEREN.");
				}
				requestId = ++lastRequestId;
				answers[requestId] = null;
			}
			try
			{
				UcpWire.Write(connection, new object[] { "Request", requestId, name, arguments });
			}
			catch (Exception e)
			{
				lock (sync)
				{
					answers.Remove(requestId);
				}
				throw new UciNotConnectedException("Connection to CYTEREN lost: " + e.Message);
			}
			object[] answer;
			lock (sync)
			{
				while (answers[requestId] == null && stream == connection)
				{
					Monitor.Wait(sync);
				}
				answer = answers[requestId];
				answers.Remove(requestId);
			}
			if (answer == null)
			{
				throw new UciNotConnectedException("Connection to CYTEREN lost.");
			}
			if (answer[3] != null)
			{
				throw new InvalidOperationException((string)answer[3]);
			}
			return answer[2];
		}

		public IList<string> GetCallIds()
		{
			return (IList<string>)Request("GetCallIds");
		}

		public IDictionary<string, object> GetCallState(string callId)
		{
			return (IDictionary<string, object>)Request("GetCallState", callId);
		}

		public IList<string> GetPhoneIds()
		{
			return (IList<string>)Request("GetPhoneIds");
		}

		public bool HangupCall(string callId)
		{
			return (bool)Request("HangupCall", callId);
		}

		public string PlaceCallWithPhone(string destinationNumber, string phoneId, string callId)
		{
			return (string)Request("PlaceCallWithPhone", destinationNumber, phoneId, callId);
		}

		public string PlaceCallWithNumber(string destinationNumber, string originatingNumber, string callId)
		{
			return (string)Request("PlaceCallWithNumber", destinationNumber, originatingNumber, callId);
		}

		public IDictionary<string, object> GetFaxState(string faxId)
		{
			return (IDictionary<string, object>)Request("GetFaxState", faxId);
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return (string)Request("SendFax", faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener)
		{
			return (string)Request("SendFax", faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return (string)Request("SendFaxAsync", faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener)
		{
			return (string)Request("SendFaxAsync", faxNumber, faxId, textFilename, pdfFilename);
		}

		public IList<IDictionary<string, object>> GetCallList(DateTime startBefore, DateTime startAfter, string directionRestriction, string resultRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return (IList<IDictionary<string, object>>)Request("GetCallList", startBefore, startAfter, directionRestriction, resultRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}

		public bool DeleteCallListEntry(string callId)
		{
			return (bool)Request("DeleteCallListEntry", callId);
		}

		public IList<IDictionary<string, object>> GetFaxList(DateTime receivedBefore, DateTime receivedAfter, string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return (IList<IDictionary<string, object>>)Request("GetFaxList", receivedBefore, receivedAfter, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}

		public string GetFaxFileUrl(string faxId)
		{
			return (string)Request("GetFaxFileUrl", faxId);
		}

		public bool DeleteFaxListEntry(string faxId)
		{
			return (bool)Request("DeleteFaxListEntry", faxId);
		}

		public bool MoveFaxListEntry(string faxId, string destinationFolder)
		{
			return (bool)Request("MoveFaxListEntry", faxId, destinationFolder);
		}

		public IList<IDictionary<string, object>> GetVoicemailList(DateTime startBefore, DateTime startAfter, string mailboxRestriction, string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return (IList<IDictionary<string, object>>)Request("GetVoicemailList", startBefore, startAfter, mailboxRestriction, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}

		public bool DeleteVoicemailListEntry(string voicemailId)
		{
			return (bool)Request("DeleteVoicemailListEntry", voicemailId);
		}

		public bool MoveVoicemailListEntry(string voicemailId, string destinationFolder)
		{
			return (bool)Request("MoveVoicemailListEntry", voicemailId, destinationFolder);
		}

		public string GetVoicemailFileUrl(string voicemailId)
		{
			return (string)Request("GetVoicemailFileUrl", voicemailId);
		}

		public IList<IDictionary<string, object>> GetMailboxes()
		{
			return (IList<IDictionary<string, object>>)Request("GetMailboxes");
		}

		public bool CallMailboxWithNumber(string mailboxId, string originatingNumber)
		{
			return (bool)Request("CallMailboxWithNumber", mailboxId, originatingNumber);
		}

		public bool CallMailboxWithPhone(string mailboxId, string phoneId)
		{
			return (bool)Request("CallMailboxWithPhone", mailboxId, phoneId);
		}

		public bool CallVoicemailWithNumber(string voicemailId, string originatingNumber)
		{
			return (bool)Request("CallVoicemailWithNumber", voicemailId, originatingNumber);
		}

		public bool CallVoicemailWithPhone(string voicemailId, string phoneId)
		{
			return (bool)Request("CallVoicemailWithPhone", voicemailId, phoneId);
		}

		public IList<IDictionary<string, object>> GetRedirectSettings(string typeRestriction, string orderProperty, string orderDirection)
		{
			return (IList<IDictionary<string, object>>)Request("GetRedirectSettings", typeRestriction, orderProperty, orderDirection);
		}

		public bool SetRedirectSetting(IDictionary<string, object> redirectSetting)
		{
			return (bool)Request("SetRedirectSetting", redirectSetting);
		}

		public bool SetRedirectSettings(IList<IDictionary<string, object>> redirectSettings)
		{
			return (bool)Request("SetRedirectSettings", redirectSettings);
		}
	}
}
