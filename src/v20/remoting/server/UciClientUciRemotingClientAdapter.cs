/*
 * Lets a UCI DLL client receive UCI.NET Remoting events by forwarding each remoting callback to
 * the wrapped client with the same arguments. The client is checked and stored once at
 * construction, and nothing else holds state.
 */
using de.cyteren.integration.uci.net.v210.events.interfaces;
using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.remoting.events.interfaces;
using Cyteren.Integration.Uci.V20.Client;
using Cyteren.Validate;
using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
    /// <summary>
    /// Adapter which takes an UCI DLL client and implements the UciRemotingClient interface, which can be directly supplied to UCI.NET Remoting.
    /// </summary>
    public class UciClientUciRemotingClientAdapter : UciClientDecorator, UciRemotingClient, UciServerEvents, UciCommunicationCallEvents, UciCommunicationFaxEvents, UciRemotingConnectionEvents
    {
        /// <summary>
        /// Only assigned in the constructor, after the null check.
        /// </summary>
        private UciClient uciClient;

        /// <summary>
        /// Returns the instance given to the constructor, typed as object.
        /// </summary>
        public object DecoratedClient
        {
            get { return uciClient; }
        }

        internal UciClientUciRemotingClientAdapter(UciClient uciClient)
        {
            // Checked before assignment so the forwarding methods can use uciClient without their
            // own null checks.
            Validate.NotNull(uciClient, "uciClient");
            this.uciClient = uciClient;
        }
        /// <param name="connectionAvailable">true if the service is available</param>
        public void ReceiveConnectionState(bool connectionAvailable)
        {
            // The remoting connection flag is passed on unchanged as the client's service state.
            uciClient.ReceiveServiceState(connectionAvailable);
        }

        public void ReceiveCallState(IDictionary<string, object> callProperties)
        {
            // The same dictionary reference is passed on, so the client sees any later changes the
            // caller makes to it.
            uciClient.ReceiveCallState(callProperties);
        }

        public void ReceiveFaxState(IDictionary<string, object> faxProperties)
        {
            uciClient.ReceiveFaxState(faxProperties);
        }
    }
}
