/*
 * Remoting endpoint for the UCI 2.0 server. As a MarshalByRefObject it can be called across
 * application domains. Each of its methods forwards straight to the server held by
 * UciRemoting20Service and returns that server's result.
 */
using System;
using de.cyteren.integration.uci.net.v21.remoting;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
	
	/// <remarks>
    /// Remoting server object for the UCI 2.0 Server. Implements all necessary remoting
    /// dispatcher stubs and delegates the calls to the UCI server provided by the UCI Remoting 2.0 service.
    /// </remarks>
    internal class UciServerObject : MarshalByRefObject, Cyteren.Integration.Uci.V20.Server.UciServer
	{
		/// <summary>
		/// Captured once per instance, so a later change to the service's UciServer does not reach
		/// an object that already exists.
		/// </summary>
		private Cyteren.Integration.Uci.V20.Server.UciServer uciServer;
		
		public UciServerObject()
		{
			// The service singleton must already hold its server when this object is created; if
			// it is null here, every later call throws a NullReferenceException.
			this.uciServer = UciRemoting20Service.Instance.UciServer;
		}

		public System.Collections.Generic.IList<string> GetCallIds()
		{
			return uciServer.GetCallIds();
		}

		public System.Collections.Generic.IDictionary<string, object> GetCallState(string callId)
		{
			return uciServer.GetCallState(callId);
		}

		public System.Collections.Generic.IList<string> GetPhoneIds()
		{
			return uciServer.GetPhoneIds();
		}
		
		public bool HangupCall(string callId)
		{
			return uciServer.HangupCall(callId);
		}

		public string PlaceCall(string phoneNumber, string phoneId, string callId)
		{
			return uciServer.PlaceCall(phoneNumber, phoneId, callId);
		}

		public System.Collections.Generic.IDictionary<string, object> GetFaxState(string faxId)
		{
			return uciServer.GetFaxState(faxId);
		}

		public string SendFax(string faxNumber, string faxId, string textFile, string pdfFile)
		{
			return uciServer.SendFax(faxNumber, faxId, textFile, pdfFile);
		}

		/// <summary>
		/// Client registration and keep-alive take the client as a plain object and pass it on
		/// untouched; the wrapped server decides what to do with it.
		/// </summary>
		public bool AttachClient(object client)
		{
			return uciServer.AttachClient(client);
		}

		public void DetachClient(object client)
		{
			uciServer.DetachClient(client);
		}

		public bool KeepAlive(object client)
		{
			return uciServer.KeepAlive(client);
		}

		public bool GetServiceState()
		{
			return uciServer.GetServiceState();
		}
	}
}
