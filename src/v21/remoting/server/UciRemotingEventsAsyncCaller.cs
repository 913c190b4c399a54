using System.Collections.Generic;

using log4net;

using Cyteren.Validate;


using de.cyteren.integration.uci.net.v21.client.events;
using de.cyteren.integration.uci.net.v21.remoting.commons;
using de.cyteren.integration.uci.net.v210.events;
using de.cyteren.integration.uci.net.v210.events.interfaces;
using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.remoting.events.interfaces;

namespace de.cyteren.integration.uci.net.v21.remoting.server {
	/// <summary>
	/// Decorates a UciRemotingClient with asynchronous event calls. If a client crashes
	/// or doesn't receive events in a timely fashion, the server would stall which is
	/// not acceptable and we need asynchronous events for this.
	/// </summary>
	internal class UciRemotingEventsAsyncCaller : UciRemotingClientDecorator, UciRemotingClient {
		
		private UciRemotingClient uciRemotingClient;
		
				
		public UciRemotingClient DecoratedClient {
			get {
				return this.uciRemotingClient;
			}
		}
		
		
		public UciRemotingEventsAsyncCaller(UciRemotingClient uciRemotingClient) {
			Validate.NotNull(uciRemotingClient, "uciRemotingClient");
			
			this.uciRemotingClient = uciRemotingClient;
		}

		
		public void ReceiveConnectionState(bool connectionAvailable) {
			ReceiveConnectionStateDlg caller = new ReceiveConnectionStateDlg(uciRemotingClient.ReceiveConnectionState);
			caller.BeginInvoke(connectionAvailable, null, null);
		}

		public void ReceiveCallState(IDictionary<string, object> callProperties) {
			ReceiveCallStateDlg caller = new ReceiveCallStateDlg(uciRemotingClient.ReceiveCallState);
			caller.BeginInvoke(callProperties, null, null);
		}

		public void ReceiveFaxState(IDictionary<string, object> faxProperties) {
			ReceiveFaxStateDlg caller = new ReceiveFaxStateDlg(uciRemotingClient.ReceiveFaxState);
			caller.BeginInvoke(faxProperties, null, null);
		}
	}
}
