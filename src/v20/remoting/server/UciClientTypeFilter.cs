/*
 * Wraps a UCI 2.0 client and forwards each event from UCI.NET Remoting only when the client's
 * remoting proxy implements the interface that event belongs to. The check runs once: the
 * constructor looks up the proxy through UciClientRegistry and records three flags. Every later
 * call only tests its flag. Events that fail the test are dropped without any error or log.
 */
using System;
using System.Runtime.Remoting;
using Cyteren.Validate;
using Cyteren.Integration.Uci.V20.Client;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{

	/// <summary>
	/// Decorator for UCI clients which passes method calls from UCI.NET Remoting to the
	/// decorated UCI Proxy only in case the UCI Proxy implements a specific client interface.
	/// </summary>
	public class UciClientTypeFilter : UciClientDecorator, UciClient
	{
		private UciClient uciClient;
		
		/// <summary>
		/// Each flag is set on its own, so a proxy that implements several interfaces enables
		/// several event groups; all three start as false.
		/// </summary>
		private bool isUciClientConnection;
		private bool isUciClientCommunicationCall;
		private bool isUciClientCommunicationFax;

		public object DecoratedClient
		{
			get
			{
				return uciClient;
			}
		}

		public UciClientTypeFilter(Cyteren.Integration.Uci.V20.Client.UciClient uciClient)
		{
			Validate.NotNull(uciClient, "uciClient");
			this.uciClient = uciClient;
			this.InitializeTypeFilterFlags();
		}
		
		private void InitializeTypeFilterFlags()
		{
			// If the registry returns no proxy, all three flags stay false and this filter
			// forwards nothing for the whole life of the object.
			MarshalByRefObject remotingProxy = UciClientRegistry.GetRemotingProxy(this.uciClient);
			if (remotingProxy != null)
			{
				if (remotingProxy is UciClientConnection)
				{
					this.isUciClientConnection = true;
				}
				if (remotingProxy is UciClientCommunicationCall)
				{
					this.isUciClientCommunicationCall = true;
				}
				if (remotingProxy is UciClientCommunicationFax)
				{
					this.isUciClientCommunicationFax = true;
				}
			}
		}
		
		public void ReceiveServiceState(bool serviceAvailable)
		{
			if (this.isUciClientConnection)
			{
				this.uciClient.ReceiveServiceState(serviceAvailable);
			}
		}
		
		public void Reset()
		{
			// Reset belongs to the connection group, so the same flag that gates
			// ReceiveServiceState also gates it.
			if (this.isUciClientConnection)
			{
				this.uciClient.Reset();
			}
		}
		
		public void ReceiveCallState(System.Collections.Generic.IDictionary<string, object> callProperties)
		{
			if (this.isUciClientCommunicationCall)
			{
				this.uciClient.ReceiveCallState(callProperties);
			}
		}
		
		public void ReceiveFaxState(System.Collections.Generic.IDictionary<string, object> faxProperties)
		{
			if (this.isUciClientCommunicationFax)
			{
				this.uciClient.ReceiveFaxState(faxProperties);
			}
		}
	}
}
