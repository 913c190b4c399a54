/*
 * Wraps a UciRemotingClient so each event call returns at once, while the wrapped client receives
 * the events one after another on pool threads in the order they were passed in. All three Receive
 * methods hand their calls to InvokeInOrder, so they share one task chain.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using log4net;

using Cyteren.Validate;


using de.cyteren.integration.uci.net.v21.remoting.commons;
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
		
		// the last event queued for this client; each new one runs after it
		private Task lastEvent = Task.FromResult(true);
		
				
		public UciRemotingClient DecoratedClient {
			get {
				return this.uciRemotingClient;
			}
		}
		
		
		/// <summary>
		/// Null is rejected here, so the delegates below call through without checks.
		/// </summary>
		public UciRemotingEventsAsyncCaller(UciRemotingClient uciRemotingClient) {
			Validate.NotNull(uciRemotingClient, "uciRemotingClient");
			
			this.uciRemotingClient = uciRemotingClient;
		}

		
		public void ReceiveConnectionState(bool connectionAvailable) {
			InvokeInOrder(delegate { uciRemotingClient.ReceiveConnectionState(connectionAvailable); });
		}

		public void ReceiveCallState(IDictionary<string, object> callProperties) {
			InvokeInOrder(delegate { uciRemotingClient.ReceiveCallState(callProperties); });
		}

		public void ReceiveFaxState(IDictionary<string, object> faxProperties) {
			InvokeInOrder(delegate { uciRemotingClient.ReceiveFaxState(faxProperties); });
		}

		/// <summary>
		/// Runs the call on a pool thread once this client's earlier events are done, so the
		/// server doesn't wait for the client and the client gets its events in order.
		/// </summary>
		private void InvokeInOrder(Action call) {
			lock (this) {
				// ContinueWith with default options runs the next event whether the previous one
				// finished or threw, so one failing call does not stop later ones. The lock keeps
				// two threads from chaining onto the same task.
				lastEvent = lastEvent.ContinueWith(delegate { call(); }, TaskScheduler.Default);
			}
		}
	}
}
