/*
 * Tracks remote clients by the object URI of their remoting proxy and answers the connection
 * requests AttachClient, DetachClient, KeepAlive and GetConnectionState. A client passed in may be
 * wrapped in decorators; GetRemotingProxy unwraps it down to a MarshalByRefObject, whose URI
 * becomes the dictionary key. When a client is stored it is wrapped in logging, error-intercepting
 * and async-calling decorators, and an error during an event removes it again. Every dictionary
 * access locks on the dictionary, and enumeration returns a snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Security;
using System.Security.Principal;

using log4net;


using Cyteren.Validate;

using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.remoting.events.interfaces;
using de.cyteren.integration.uci.net.v210.remoting.requests;
using de.cyteren.integration.uci.net.v21.remoting.commons;

namespace de.cyteren.integration.uci.net.v21.remoting.server {
	internal class UciRemotingClientRegistry : UciRemotingConnectionRequests, IEnumerable<UciRemotingClient> {
		private static readonly ILog log = LogManager.GetLogger(typeof(UciRemotingClientRegistry));
		
		
		private UciServiceUciRemotingAdapter remotingAdapter;

    	private IDictionary<string, UciRemotingClient> clients = new Dictionary<string, UciRemotingClient>();

		
		internal UciRemotingClientRegistry(UciServiceUciRemotingAdapter remotingAdapter) {
			Validate.NotNull(remotingAdapter, "remotingAdapter");
			
			this.remotingAdapter = remotingAdapter;
		}

		
		private string GetClientKey(UciRemotingClient client) {
			MarshalByRefObject remotingProxy = GetRemotingProxy(client);
			if (client != null) {
				return GetRemotingProxyKey(remotingProxy);
			} else {
				return null;
			}
		}

		private MarshalByRefObject GetRemotingProxy(UciRemotingClient client) {
			// Removes one decorator layer per pass and stops at the first layer that is a
			// MarshalByRefObject; a layer that is neither ends the loop, and null is returned.
			while (!(client is MarshalByRefObject) && client is UciRemotingClientDecorator) {
				client = ((UciRemotingClientDecorator) client).DecoratedClient;
			}
			if (client is MarshalByRefObject) {
				return (MarshalByRefObject) client;
			} else {
				log.Error("GetRemotingProxy: The given client is not a (possibly decorated) remoting object.");
				return null;
			}
		}

		private string GetRemotingProxyKey(MarshalByRefObject client) {
			// The object URI identifies the remote object itself, so different wrappers around the
			// same proxy map to the same key.
			return RemotingServices.GetObjectUri(client);
		}

		private bool RegisterClient(UciRemotingClient client) {
			string key = GetClientKey(client);
			if (key != null) {
				lock (this.clients) {
					log.DebugFormat("RegisterClient: Registering client with key {0})", key);

					// The original client is wrapped innermost in logging, then in error
					// interception, and the async caller ends up as the outermost layer that is
					// stored.
					client = new UciRemotingClientLoggingDecorator(client);
					client = new UciRemotingClientErrorInterceptingDecorator(client, UciRemotingClient_ErrorDuringEvent);
					client = new UciRemotingEventsAsyncCaller(client);
					
					// The indexer replaces an existing entry, so attaching the same remote object
					// twice keeps only the newest wrapper.
					this.clients[key] = client;
				}
				return true;
			} else {
				return false;
			}
		}

		
		private void UciRemotingClient_ErrorDuringEvent(UciRemotingClient uciRemotingClient, Exception e) {
			// Removes the failing client from the registry; its key is found by the same
			// unwrapping used at registration.
			UnregisterClient(uciRemotingClient);
		}

		internal void UnregisterClient(UciRemotingClient client) {
			string key = GetClientKey(client);
			if (key != null) {
				lock (this.clients) {
					log.DebugFormat("UnregisterClient: Unregistering client with key {0})", key);

					// Removing a key that is absent is not an error.
					this.clients.Remove(key);
				}
			}
		}

		internal void UnregisterAllClients() {
			lock (this.clients) {
				this.clients.Clear();
			}
		}

		private bool IsClientRegistered(UciRemotingClient client) {
			string key = GetClientKey(client);
			if (key != null) {
				lock (this.clients) {
					return this.clients.ContainsKey(key);
				}
			} else {
				return false;
			}
		}
		

		
		/// <summary>
		/// Returns false when no remoting proxy is found or an exception was logged; exceptions are
		/// caught here and not passed back to the remote caller.
		/// </summary>
		public bool AttachClient(UciRemotingClient client) {
			bool result = false;
			try {
				result = RegisterClient(client);
			} catch (Exception e) {
				log.Error("AttachClient: Unexpected Error while attching client.", e);
			}
			return result;
		}

		public void DetachClient(UciRemotingClient client) {
			try {
				UnregisterClient(client);
			} catch (Exception e) {
				log.Error("DetachClient: Unexpected Error while detaching client.", e);
			}
		}

		/// <summary>
		/// Gives true only while the client is still registered, so a client removed after an event
		/// error receives false.
		/// </summary>
		public bool KeepAlive(UciRemotingClient client) {
			bool result = false;
			try {
				result = IsClientRegistered(client);
			} catch (Exception e) {
				log.Error("KeepAlive: Unexpected Error while keeping client alive.", e);
			}
			return result;
		}
		
		
		public bool GetConnectionState() {
			return remotingAdapter.ConnectionState;	
		}
		
		IEnumerator<UciRemotingClient> IEnumerable<UciRemotingClient>.GetEnumerator() {
			lock (this.clients) {
				// The values are copied under the lock, so callers can iterate while clients are
				// being added or removed.
				return new List<UciRemotingClient>(this.clients.Values).GetEnumerator();
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<UciRemotingClient>) this).GetEnumerator();
		}
	}

}
