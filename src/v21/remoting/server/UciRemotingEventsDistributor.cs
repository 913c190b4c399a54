/*
 * Sends connection, call and fax events to every UCI Remoting client in a shared client
 * collection. The class implements the client event interfaces itself, so the event source can
 * treat the whole pool as a single client.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using log4net;
using de.cyteren.integration.uci.net.v210.events.interfaces;
using de.cyteren.integration.uci.net.v210.remoting.events.interfaces;
using de.cyteren.integration.uci.net.v210.remoting;
using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
	/// <remarks>
	/// Distributes events to all clients in the client pool.
	/// </remarks>
	internal class UciRemotingEventsDistributor : UciServerEvents, UciCommunicationCallEvents, UciCommunicationFaxEvents, UciRemotingConnectionEvents, UciRemotingClient
	{
		/// <summary>
		/// Only the reference is stored, so each event walks the collection as it is at that moment
		/// and sees clients added or removed since construction.
		/// </summary>
		private IEnumerable<UciRemotingClient> clientList;
		
		public UciRemotingEventsDistributor(IEnumerable<UciRemotingClient> clientList)
		{
			Validate.NotNull(clientList, "clientList");
			this.clientList = clientList;
		}
		
		public void ReceiveConnectionState(bool connectionAvailable)
		{
			// Clients are called one after another on the caller's thread; an exception from one
			// client ends the loop, so clients later in the list do not get that event.
			foreach (UciRemotingClient remotingClient in this.clientList)
			{
				remotingClient.ReceiveConnectionState(connectionAvailable);
			}
		}
		
		public void ReceiveCallState(System.Collections.Generic.IDictionary<string, object> callProperties)
		{
			foreach (UciRemotingClient remotingClient in this.clientList)
			{
				remotingClient.ReceiveCallState(callProperties);
			}
		}
		
		public void ReceiveFaxState(System.Collections.Generic.IDictionary<string, object> faxProperties)
		{
			foreach (UciRemotingClient remotingClient in this.clientList)
			{
				remotingClient.ReceiveFaxState(faxProperties);
			}
		}
	}
}
