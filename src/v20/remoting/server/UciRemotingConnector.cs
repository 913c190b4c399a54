/*
 * Publishes one UciServerObject over .NET Remoting on two Windows IPC channels, one for clients
 * and one for TSP, which are set up the same way with binary formatting and access limited to the
 * authenticated-users group. Start registers both channels and then the service type, and marks
 * the connector started only when both channels registered. Stop unregisters whichever channels
 * are held. Both lock the instance, so they never overlap, and a repeated Start after success just
 * returns true.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace de.cyteren.integration.uci.net.v20.remoting.server {
	
	using log4net;
	
	using Cyteren.Integration.Uci.V20;
	using Cyteren.Integration.Uci.V20.Server;
	
	internal class UciRemotingConnector {
		
		/// <summary>
		/// Runs once before first use. The policy makes Thread.CurrentPrincipal in this AppDomain
		/// resolve to a WindowsPrincipal rather than an unauthenticated one.
		/// </summary>
		static UciRemotingConnector() {
			log = LogManager.GetLogger(typeof(UciRemotingConnector));

			AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
		}
		
		// log for this class
		private static readonly ILog log;

		
		/// <summary>
		/// True only between a Start that registered both channels and the next Stop. It is read
		/// and written only under the instance lock.
		/// </summary>
		private bool started;
		
		private IpcChannel clientIpcChannel;

		private IpcChannel tspIpcChannel;
		
		
		internal bool Start() {
			lock(this) {
				if (!this.started) {
					// && short-circuits, so the TSP channel is tried only after the client channel
					// registered. The service type is registered only when both succeeded.
					if (RegisterClientChannel() && RegisterTspChannel()) {
						RegisterUciServiceType();
						this.started = true;
						log.Info("Start: UCI.NET 2.0 Remoting connector started");
					} else {
						log.Warn("Start: UCI.NET 2.0 Remoting connector could not start");
					}
				}
				return this.started;
			}
		}

		private void RegisterUciServiceType() {
			// Singleton mode means a single UciServerObject instance answers every request on both
			// channels.
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(UciServerObject), UciServerConstants.IpcObjectName, WellKnownObjectMode.Singleton);
			log.InfoFormat("RegisterUciServiceType: UCI.NET 2.0 service object with name {0} successfully registered.", UciServerConstants.IpcObjectName);
		}		
		
		internal void Stop() {
			lock(this) {
				UnregisterClientChannel();
				UnregisterTspChannel();
				// Clearing the flag lets a later Start register everything again. The null checks
				// in the helpers make Stop harmless when nothing is registered.
				this.started = false;
				log.Info("Stop: UCI.NET 2.0 Remoting connector stopped");
			}
		}


		private void UnregisterClientChannel() {
			if (clientIpcChannel != null) {
				ChannelServices.UnregisterChannel(clientIpcChannel);
				clientIpcChannel = null;
				log.Info("UnregisterClientChannel: UCI.NET 2.0 client IPC channel successfully unregistered");
			}
		}

		private void UnregisterTspChannel() {
			if (tspIpcChannel != null) {
				ChannelServices.UnregisterChannel(tspIpcChannel);
				tspIpcChannel = null;
				log.Info("UnregisterTspChannel: UCI.NET 2.0 TSP IPC channel successfully unregistered");
			}
		}

		
		
		private bool RegisterClientChannel() {
			try {
				BinaryClientFormatterSinkProvider clientSinkProvider = new BinaryClientFormatterSinkProvider();
				BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
				serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
			
				// The SID is translated because authorizedGroup takes an account name, spelled as
				// the local system names the group. A failed translation throws into the catch, so
				// Start returns false.
				SecurityIdentifier sidAuthenticatedUser = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
				NTAccount accountAuthenticatedUser = (NTAccount) sidAuthenticatedUser.Translate(typeof(NTAccount));			
				
				Hashtable properties = new Hashtable();
				properties["name"] = UciServerConstants.ChannelGuidToClient;
				properties["portName"] = UciServerConstants.IpcPortToClient;
				properties["secure"] = true;
				properties["authorizedGroup"] = accountAuthenticatedUser.Value;
				properties["exclusiveAddressUse"] = false;
				
				IpcChannel ipcChannel = new IpcChannel(properties,clientSinkProvider,serverSinkProvider);
				// IpcChannel always implements ISecurableChannel, so this passes true and
				// registers the channel with security enabled.
				ChannelServices.RegisterChannel(ipcChannel, (object)ipcChannel is ISecurableChannel);
				
				this.clientIpcChannel = ipcChannel;
				log.InfoFormat("RegisterClientChannel: UCI.NET 2.0 client IPC channel at port {0} successfully registered", properties["portName"]);
				return true;
			} catch (Exception e) {
				log.Error("RegisterClientChannel: Could not register UCI.NET 2.0 client IPC channel.", e);
				return false;
			}
		}

		/// <summary>
		/// Repeats RegisterClientChannel's steps with only the TSP channel name and port changed.
		/// </summary>
		private bool RegisterTspChannel() {
			try {
				BinaryClientFormatterSinkProvider clientSinkProvider = new BinaryClientFormatterSinkProvider();
				BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
				serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
			
				SecurityIdentifier sidAuthenticatedUser = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
				NTAccount accountAuthenticatedUser = (NTAccount) sidAuthenticatedUser.Translate(typeof(NTAccount));			
				
				Hashtable properties = new Hashtable();
				properties["name"] = UciServerConstants.ChannelGuidToTsp;
				properties["portName"] = UciServerConstants.IpcPortToTsp;
				properties["secure"] = true;
				properties["authorizedGroup"] = accountAuthenticatedUser.Value;
				properties["exclusiveAddressUse"] = false;
				
				IpcChannel ipcChannel = new IpcChannel(properties, clientSinkProvider, serverSinkProvider);
				ChannelServices.RegisterChannel(ipcChannel, (object)ipcChannel is ISecurableChannel);

				this.tspIpcChannel = ipcChannel;
				log.InfoFormat("RegisterTspChannel: UCI.NET 2.0 TSP IPC channel at port {0} successfully registered", properties["portName"]);
				return true;
			} catch (Exception e) {
				log.Error("RegisterTspChannel: Could not register UCI.NET 2.0 TSP IPC channel.", e);
				return false;
			}
		}
	}
}
