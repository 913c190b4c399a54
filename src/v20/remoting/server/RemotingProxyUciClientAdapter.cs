/*
 * Wraps a remoting proxy object so it can act as a UCI client. Each incoming event is passed on to
 * the proxy only when the proxy implements the matching client interface; otherwise the event is
 * dropped without error. The proxy is kept as a MarshalByRefObject and exposed unchanged through
 * DecoratedClient.
 */
using Cyteren.Integration.Uci.V20.Client;
using Cyteren.Validate;
using System;
using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
    /// <summary>
    /// Adapter which takes an UCI DLL Remoting proxy and implements the UciClient interface.
    /// Handles events simply be forwarding them to the Remoting proxy.
    /// </summary>
    public class RemotingProxyUciClientAdapter : UciClientDecorator, UciClient, UciClientConnection, UciClientCommunicationCall, UciClientCommunicationFax
    {

        private System.MarshalByRefObject remotingProxy;

        public object DecoratedClient
        {
            get {
                return remotingProxy;
            }
        }

        /// <summary>
        /// The proxy is checked with Validate.NotNull before it is stored, so the type checks in
        /// the event methods never see null.
        /// </summary>
        internal RemotingProxyUciClientAdapter(System.MarshalByRefObject remotingProxy)
        {
            Validate.NotNull(remotingProxy, "remotingProxy");
            this.remotingProxy = remotingProxy;
        }

        public void ReceiveServiceState(bool serviceAvailable)
        {
            // A proxy that does not implement UciClientConnection receives neither service state
            // nor Reset calls.
            if (remotingProxy is UciClientConnection)
            {
                ((UciClientConnection)remotingProxy).ReceiveServiceState(serviceAvailable);
            }
        }
    
        public void Reset()
        {
            if (remotingProxy is UciClientConnection)
            {
                ((UciClientConnection)remotingProxy).Reset();
            }
        }

        public void ReceiveCallState(IDictionary<string, object> callProperties)
        {
            if (remotingProxy is UciClientCommunicationCall)
            {
                ((UciClientCommunicationCall)remotingProxy).ReceiveCallState(callProperties);
            }
        }

        public void ReceiveFaxState(IDictionary<string, object> faxProperties)
        {
            if (remotingProxy is UciClientCommunicationFax)
            {
                ((UciClientCommunicationFax)remotingProxy).ReceiveFaxState(faxProperties);
            }
        }
    }
}
