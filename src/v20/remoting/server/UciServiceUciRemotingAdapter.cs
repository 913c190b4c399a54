/*
 * Holds the current UciService, which is null while disconnected, and serves it to the version 2.0
 * remoting server that the constructor builds. Requests pass from the logging decorator through
 * UciServerDispatcher and UciClientRequestsUciServerCommunicationAdapter to
 * UciClientRequestsProviderDelegate, which fetches the service through GetUciClientRequests.
 * Replacing the service unsubscribes from the old one, drops the state to false, subscribes to the
 * new one and adopts its state. Every change of state goes to the clients through the events
 * distributor, and Close clears the service and drops all clients.
 */
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Server;

using de.cyteren.integration.uci.net.v21.remoting.commons;
using de.cyteren.integration.uci.net.v21.remoting.server;

using de.cyteren.integration.uci.net.v21.client;
using de.cyteren.integration.uci.net.v21.client.events;

using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.requests;

using log4net;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
	/**
	 * Adapts a {@link UciService} to the remoting server for clients of version 2.0 of the protocol and distributes
	 * its connection state and events to the attached remoting clients.
	 */
	class UciServiceUciRemotingAdapter : UciClientRequestsProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UciServiceUciRemotingAdapter));

		/// <summary>
		/// Starts false to match the null service; the ConnectionState setter notifies only when
		/// the value changes.
		/// </summary>
		private bool connectionState = false;
		private UciRemotingEventsDistributor eventsDistributor;
		private UciClientRegistry clientRegistry;
		private DotNetEventsUciEventsAdapter eventsAdapter;

		private UciServer uciServer;

		private UciService uciService;

		internal UciServer UciServer
		{
			get
			{
				return uciServer;
			}
		}

		internal bool ConnectionState
		{
			get
			{
				return connectionState;
			}

			// Assigning the same value sends nothing; only a flip from false to true, or back,
			// reaches the distributor.
			private set
			{
				bool oldState = connectionState;
				connectionState = value;

				if (oldState != connectionState)
				{
					eventsDistributor.ReceiveConnectionState(connectionState);
				}
			}
		}

		internal UciService UciService
		{
			private get
			{
				lock (this)
				{
					if (uciService == null)
					{
						log.Info("UciService.Get: Not connected to CYTEREN, throwing UciOutOfServiceException");
						throw new UciOutOfServiceException("UCI.NET server is not connected to CYTEREN.");
					}

					return uciService;
				}
			}

			// Events are removed while uciService still refers to the old service, and the state
			// is forced to false before the swap. Replacing one connected service with another
			// therefore sends false and then true.
			set
			{
				lock (this)
				{
					UnregisterEvents();
					ConnectionState = false;

					uciService = value;

					RegisterEvents();
					if (uciService != null)
					{
						ConnectionState = uciService.GetConnectionState();
					}
				}
			}
		}

		/// <summary>
		/// eventsDistributor must exist before any service is assigned, because the ConnectionState
		/// setter calls it.
		/// </summary>
		internal UciServiceUciRemotingAdapter()
		{
			clientRegistry = new UciClientRegistry(this);
			UciClientRequests uciClientRequests = new UciClientRequestsProviderDelegate(this);
			UciServerCommunication uciServerCommunication = new UciClientRequestsUciServerCommunicationAdapter(uciClientRequests);
			uciServer = new UciServerDispatcher(uciServerCommunication, clientRegistry);
			uciServer = new UciServerLoggingDecorator(uciServer);
			eventsDistributor = new UciRemotingEventsDistributor(clientRegistry);
		}

		internal void Close()
		{
			// Invoke setter with null for proper cleanup
			UciService = null;

			// Runs after the setter, so clients have already been told about the disconnect when
			// they are dropped.
			clientRegistry.UnregisterAllClients();
		}

		private void ReceiveConnectionState(bool connectionState)
		{
			ConnectionState = connectionState;
		}

		private void RegisterEvents()
		{
			if (uciService != null)
			{
				uciService.ReceiveConnectionState += new ReceiveConnectionStateDlg(ReceiveConnectionState);
				CreateEventsAdapter();
			}
		}

		private void UnregisterEvents()
		{
			if (uciService != null)
			{
				CleanEventsAdapter();
				// Removing with a new delegate instance works because delegates compare equal when
				// target and method match.
				uciService.ReceiveConnectionState -= new ReceiveConnectionStateDlg(ReceiveConnectionState);
			}
		}

		/// <summary>
		/// Clears any existing adapter first, so only one adapter forwards service events to the
		/// distributor at a time.
		/// </summary>
		private void CreateEventsAdapter()
		{
			CleanEventsAdapter();
			eventsAdapter = new DotNetEventsUciEventsAdapter(uciService, eventsDistributor);
		}

		private void CleanEventsAdapter()
		{
			if (eventsAdapter != null)
			{
				eventsAdapter.Clear();
				eventsAdapter = null;
			}
		}

		/// <summary>
		/// Uses the throwing getter, so a request while disconnected fails with
		/// UciOutOfServiceException rather than a null reference.
		/// </summary>
		public UciClientRequests GetUciClientRequests()
		{
			return UciService;
		}
	}
}
