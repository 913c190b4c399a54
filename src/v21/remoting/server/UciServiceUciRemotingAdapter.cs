/*
 * Holds the current UciService, which is null while disconnected, and serves it to the version 2.1
 * remoting server built in the constructor, a logging decorator around
 * UciRemotingServerDispatcher. The dispatcher reads requests through
 * UciClientRequestsProviderDelegate, which calls GetUciClientRequests, and that throws
 * UciNotConnectedException while no service is set. Setting a service moves the event
 * subscriptions to it and republishes its connection state, and the events distributor pushes each
 * change to the clients in UciRemotingClientRegistry.
 */
using de.cyteren.integration.uci.net.v20.remoting.server;

using de.cyteren.integration.uci.net.v210;
using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.requests;

using de.cyteren.integration.uci.net.v21.client;
using de.cyteren.integration.uci.net.v21.client.events;
using de.cyteren.integration.uci.net.v21.remoting.commons;

using log4net;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
	/**
	 * Adapts a {@link UciService} to the remoting server and distributes its connection state and events
	 * to the attached remoting clients.
	 */
	class UciServiceUciRemotingAdapter : UciClientRequestsProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UciServiceUciRemotingAdapter));

		private bool connectionState = false;
		private UciRemotingEventsDistributor eventsDistributor;
		private UciRemotingClientRegistry clientRegistry;
		private DotNetEventsUciEventsAdapter eventsAdapter;

		private UciRemotingServer uciRemotingServer;

		private UciService uciService;

		internal UciRemotingServer UciRemotingServer
		{
			get
			{
				return uciRemotingServer;
			}
		}

		internal bool ConnectionState
		{
			get
			{
				return connectionState;
			}

			// Notifies only on a real change; setting false while already false sends nothing.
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
						log.Info("UciService.Get: Not connected to CYTEREN, throwing UciNotConnectedException");
						throw new UciNotConnectedException("UCI.NET server is not connected to CYTEREN.");
					}

					return uciService;
				}
			}

			// Unsubscribes while uciService still refers to the old service, then forces false, so
			// replacing one connected service with another sends false and then true.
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
		/// eventsDistributor is assigned before any service can be set, which the ConnectionState
		/// setter relies on.
		/// </summary>
		internal UciServiceUciRemotingAdapter()
		{
			clientRegistry = new UciRemotingClientRegistry(this);
			UciClientRequests uciClientRequests = new UciClientRequestsProviderDelegate(this);
			uciRemotingServer = new UciRemotingServerDispatcher(uciClientRequests, clientRegistry);
			uciRemotingServer = new UciRemotingServerLoggingDecorator(uciRemotingServer);
			eventsDistributor = new UciRemotingEventsDistributor(clientRegistry);
		}

		internal void Close()
		{
			// Invoke setter with null for proper cleanup
			UciService = null;

			// Runs after the null assignment, so clients have been sent the disconnect before they
			// are dropped.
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
				uciService.ReceiveConnectionState -= new ReceiveConnectionStateDlg(ReceiveConnectionState);
			}
		}

		private void CreateEventsAdapter()
		{
			// Clearing first keeps a single adapter forwarding events, even if this is called
			// twice.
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
		/// Goes through the throwing getter, so requests while disconnected fail with
		/// UciNotConnectedException.
		/// </summary>
		public UciClientRequests GetUciClientRequests()
		{
			return UciService;
		}
	}
}
