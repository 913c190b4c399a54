/*
 * Shields the code that sends events to a remoting client from failures of that client. Each event
 * is forwarded inside a try block, and any exception is logged at Info level and handed to the
 * error delegate instead of being rethrown. The delegate receives the undecorated client, which
 * DecoratedClient also exposes, so the code reacting to the error can tell which client failed.
 */
using de.cyteren.integration.uci.net.v21.remoting.commons;
using de.cyteren.integration.uci.net.v210.events.interfaces;
using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.remoting.events.interfaces;
using log4net;
using Cyteren.Validate;
using System;
using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
    /// <summary>
    /// Exception traping decorator for UCI remoting client.
    /// </summary>
    internal class UciRemotingClientErrorInterceptingDecorator : UciRemotingClientDecorator, UciRemotingClient, UciServerEvents, UciCommunicationCallEvents, UciCommunicationFaxEvents, UciRemotingConnectionEvents
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UciRemotingClientErrorInterceptingDecorator));

        /// <summary>
        /// This is the callback signature for reporting a failed event delivery. It is invoked from
        /// inside a catch block, so an exception it throws itself reaches the original caller.
        /// </summary>
        public delegate void ErrorDuringEventDelegate(UciRemotingClient uciRemotingClient, Exception e);

        private UciRemotingClient uciRemotingClient;

        private ErrorDuringEventDelegate errorDuringEventDelegate;

        public UciRemotingClient DecoratedClient
        {
            get
            {
                return uciRemotingClient;
            }
        }

        internal UciRemotingClientErrorInterceptingDecorator(UciRemotingClient uciRemotingClient, ErrorDuringEventDelegate errorDuringEventDelegate)
        {
            Validate.NotNull(uciRemotingClient, "uciRemotingClient");
            // Both references are required, since a null delegate would otherwise only fail inside
            // a catch block when the first event delivery fails.
            Validate.NotNull(errorDuringEventDelegate, "errorDuringEventDelegate");
            this.uciRemotingClient = uciRemotingClient;
            this.errorDuringEventDelegate = errorDuringEventDelegate;
        }

        public void ReceiveConnectionState(bool connectionAvailable)
        {
            try
            {
                uciRemotingClient.ReceiveConnectionState(connectionAvailable);
            }
            catch (Exception e)
            {
                log.Info("ReceiveConnectionState: Exception while calling Remoting client.", e);
                // Once the delegate returns, the method completes normally, so the client's
                // exception never reaches the caller of ReceiveConnectionState.
                errorDuringEventDelegate(uciRemotingClient, e);
            }
        }

        public void ReceiveCallState(IDictionary<string, object> callProperties)
        {
            try
            {
                uciRemotingClient.ReceiveCallState(callProperties);
            }
            catch (Exception e)
            {
                log.Info("ReceiveCallState: Exception while calling Remoting client.", e);
                errorDuringEventDelegate(uciRemotingClient, e);
            }
        }

        public void ReceiveFaxState(IDictionary<string, object> faxProperties)
        {
            try
            {
                uciRemotingClient.ReceiveFaxState(faxProperties);
            }
            catch (Exception e)
            {
                log.Info("ReceiveFaxState: Exception while calling Remoting client.", e);
                errorDuringEventDelegate(uciRemotingClient, e);
            }
        }
    }
}
