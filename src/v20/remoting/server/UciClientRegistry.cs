/*
 * Keeps a locked map from a client's remoting object URI to a chain of wrappers around that
 * client, and answers the attach, detach and keep-alive calls of remote clients. Those entry
 * points accept only MarshalByRefObject arguments, key them with RemotingServices.GetObjectUri and
 * register, remove or look up the wrapped client. If delivering an event to a client fails, the
 * error callback unwraps the chain back to the proxy and removes its entry. Enumeration returns a
 * copy, so clients can be added or removed while another thread iterates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;

using Cyteren.Integration.Uci.V20.Client;
using Cyteren.Integration.Uci.V20.Server;

using de.cyteren.integration.uci.net.v21.remoting.commons;
using de.cyteren.integration.uci.net.v21.remoting.server;

using de.cyteren.integration.uci.net.v210;
using de.cyteren.integration.uci.net.v210.remoting;

using log4net;
using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
	class UciClientRegistry : UciServerConnection, IEnumerable<UciRemotingClient>
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UciClientRegistry));

		private UciServiceUciRemotingAdapter remotingAdapter;

		/// <summary>
		/// The dictionary is also the lock object; every read or write in this class happens inside
		/// lock(clients).
		/// </summary>
		private IDictionary<string, UciRemotingClient> clients = new Dictionary<string, UciRemotingClient>();

		internal UciClientRegistry(UciServiceUciRemotingAdapter remotingAdapter)
		{
			Validate.NotNull(remotingAdapter, "remotingAdapter");
			this.remotingAdapter = remotingAdapter;
		}

		private string GetClientKey(UciRemotingClient client)
		{
			MarshalByRefObject remotingProxy = GetRemotingProxy(client);
			return client != null ? GetRemotingProxyKey(remotingProxy) : null;
		}

		/// <summary>
		/// First peels UciRemotingClientDecorator layers, then UciClientDecorator layers, stopping
		/// as soon as a MarshalByRefObject is reached. Null or an undecorated non-proxy skips both
		/// loops, is logged as an error and yields null.
		/// </summary>
		internal static MarshalByRefObject GetRemotingProxy(object client)
		{
			while (!(client is MarshalByRefObject) && client is UciRemotingClientDecorator)
			{
				client = ((UciRemotingClientDecorator) client).DecoratedClient;
			}

			while (!(client is MarshalByRefObject) && client is UciClientDecorator)
			{
				client = ((UciClientDecorator)client).DecoratedClient;
			}

			if (client is MarshalByRefObject)
			{
				return (MarshalByRefObject)client;
			}

			log.Error("GetRemotingProxy: The given client is not a (possibly decorated) remoting proxy.");
			return null;
		}

		/// <summary>
		/// The object URI is the client's identity, so attaching a proxy with a key already present
		/// overwrites that entry instead of adding a second one.
		/// </summary>
		private string GetRemotingProxyKey(MarshalByRefObject client)
		{
			return RemotingServices.GetObjectUri(client);
		}

		/// <summary>
		/// Wraps the proxy from the inside out: an adapter to UciClient, logging, a type filter,
		/// lifting to UciRemotingClient, error interception and finally asynchronous calls. It
		/// always returns true; a failure throws and is caught in AttachClient.
		/// </summary>
		private bool RegisterClient(MarshalByRefObject remotingProxy)
		{
			string key = GetRemotingProxyKey(remotingProxy);

			lock (clients)
			{
				log.DebugFormat("RegisterClient: Registering client with key {0})", key);
				UciClient adapter = new RemotingProxyUciClientAdapter(remotingProxy);
				adapter = new UciClientLoggingDecorator(adapter);
				adapter = new UciClientTypeFilter(adapter);
				UciRemotingClient uciRemotingClientAdapter = new UciClientUciRemotingClientAdapter(adapter);
				// When an event call fails, this decorator calls
				// UciRemotingClient_ErrorDuringEvent, which drops the client from the map.
				uciRemotingClientAdapter = new UciRemotingClientErrorInterceptingDecorator(uciRemotingClientAdapter, UciRemotingClient_ErrorDuringEvent);
				uciRemotingClientAdapter = new UciRemotingEventsAsyncCaller(uciRemotingClientAdapter);
				clients[key] = uciRemotingClientAdapter;
				return true;
			}
		}

		/// <summary>
		/// The failing client arrives in wrapped form, so the UciRemotingClient overload must
		/// unwrap it to find its key.
		/// </summary>
		private void UciRemotingClient_ErrorDuringEvent(UciRemotingClient uciRemotingClient, Exception e)
		{
			UnregisterClient(uciRemotingClient);
		}

		internal void UnregisterClient(UciRemotingClient client)
		{
			MarshalByRefObject remotingProxy = GetRemotingProxy(client);
			// If unwrapping fails, nothing is removed; GetRemotingProxy has already logged the
			// error.
			if (remotingProxy != null)
			{
				UnregisterClient(remotingProxy);
			}
		}

		private void UnregisterClient(MarshalByRefObject remotingProxy)
		{
			string key = GetRemotingProxyKey(remotingProxy);

			lock (clients)
			{
				log.DebugFormat("UnregisterClient: Unregistering client with key {0})", key);
				// Removing a key that is absent does nothing, so detaching twice, or after the
				// error callback, has no effect.
				clients.Remove(key);
			}
		}

		internal void UnregisterAllClients()
		{
			lock (clients)
			{
				clients.Clear();
			}
		}

		private bool IsClientRegistered(MarshalByRefObject remotingProxy)
		{
			string key = GetRemotingProxyKey(remotingProxy);

			lock (clients)
			{
				return clients.ContainsKey(key);
			}
		}

		/// <see cref="UciRemotingClientRegistry"/>
		public bool AttachClient(object client)
		{
			// Each public entry point catches and logs every exception, so remote callers get
			// false or nothing rather than an exception.
			bool result = false;
			try
			{
				if (CheckRemotingProxy(client))
				{
					result = RegisterClient((MarshalByRefObject)client);
				}
			}
			catch (Exception e)
			{
				log.Error("AttachClient: Unexpected Error while attching client.", e);
			}

			return result;
		}

		/// <see cref="UciRemotingClientRegistry"/>
		public void DetachClient(object client)
		{
			try
			{
				if (CheckRemotingProxy(client))
				{
					UnregisterClient((MarshalByRefObject)client);
				}
			}
			catch (Exception e)
			{
				log.Error("DetachClient: Unexpected Error while detaching client.", e);
			}
		}

		/// <see cref="UciRemotingClientRegistry"/>
		public bool KeepAlive(object client)
		{
			bool result = false;
			try
			{
				if (CheckRemotingProxy(client))
				{
					// Returns false once the client has been removed, for example after an event
					// delivery error.
					result = IsClientRegistered((MarshalByRefObject)client);
				}
			}
			catch (Exception e)
			{
				log.Error("KeepAlive: Unexpected Error while keeping client alive.", e);
			}

			return result;
		}
		
		/// <summary>
		/// Checks the type only and does not unwrap decorators, so a decorated client is rejected
		/// here with a warning.
		/// </summary>
		private bool CheckRemotingProxy(object client)
		{
			if (client is MarshalByRefObject)
			{
				return true;
			}

			log.Warn("CheckRemotingProxy: The given client is not a remoting proxy.");
			return false;
		}

		/// <see cref="UciRemotingClientRegistry"/>
		public bool GetServiceState()
		{
			return remotingAdapter.ConnectionState;
		}

		IEnumerator<UciRemotingClient> IEnumerable<UciRemotingClient>.GetEnumerator()
		{
			lock (clients)
			{
				// Copies the values under the lock and returns an enumerator over the copy, so
				// iteration holds no lock and is not disturbed by later registrations or removals.
				return new List<UciRemotingClient>(clients.Values).GetEnumerator();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<UciRemotingClient>)this).GetEnumerator();
		}
	}
}
