using Cyteren.Validate;

using de.cyteren.integration.uci.net.v210.events;
using de.cyteren.integration.uci.net.v210.events.interfaces;

namespace de.cyteren.integration.uci.net.v21.remoting.server {
	/// <summary>
	/// This class adapts the generic UCI.NET events from
	/// <c>UciServerEvents</c> as generated from the events specification file
	/// to the generic UCI events interfaces defined in the highest version layer.
	/// </summary>
	internal class DotNetEventsUciEventsAdapter {
		
		private de.cyteren.integration.uci.net.v210.events.interfaces.UciServerEvents uciEventsDestination;

		private de.cyteren.integration.uci.net.v210.events.UciServerEvents uciEventsSource;

		private bool registered;

		
		/// <summary>
		/// Subscribes immediately. Both arguments must be non-null.
		/// </summary>
		internal DotNetEventsUciEventsAdapter(de.cyteren.integration.uci.net.v210.events.UciServerEvents uciEventsSource, de.cyteren.integration.uci.net.v210.events.interfaces.UciServerEvents uciEventsDestination) {
			
			Validate.NotNull(uciEventsSource, "uciEventsSource");
			Validate.NotNull(uciEventsDestination, "uciEventsDestination");
			
			this.uciEventsSource = uciEventsSource;
			this.uciEventsDestination = uciEventsDestination;
			
			RegisterEvents();
		}

		
		internal void Clear() {
			UnregisterEvents();
		}

		/// <summary>
		/// The source's handlers reference the destination, not this adapter, so the adapter can be
		/// collected while still subscribed. This releases the subscriptions if Clear was never
		/// called.
		/// </summary>
		~DotNetEventsUciEventsAdapter() {
			// make sure events are always released
			UnregisterEvents();
		}

		private void RegisterEvents() {
			lock (this) {
				// The flag keeps each handler attached at most once, so events aren't delivered
				// twice and unregistering removes exactly what was added.
				if (!this.registered) {
					uciEventsSource.ReceiveCallState += uciEventsDestination.ReceiveCallState;

					uciEventsSource.ReceiveFaxState += uciEventsDestination.ReceiveFaxState;
					
					this.registered = true;
				}
			}
		}

		private void UnregisterEvents() {
			lock (this) {
				if (this.registered) {
					this.uciEventsSource.ReceiveCallState -= uciEventsDestination.ReceiveCallState;

					this.uciEventsSource.ReceiveFaxState -= uciEventsDestination.ReceiveFaxState;
					
					this.registered = false;
				}
			}
		}
	}
}
