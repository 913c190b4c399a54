using System;
using System.Collections;
using Cyteren.Integration.Uci.V20;
using Cyteren.TspRegistry.Contract;
using log4net;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security;
using System.Runtime.Remoting;
using de.cyteren.integration.uci.net.v21.client;
using de.cyteren.integration.uci.net.v21.client.events;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
	/// <summary>
	/// The RsWcClient is used to talk to the TSP Registry Service from UCI.NET.RemotingServer.
	/// The UCI.NET.RemotingServer will only talk to the TSP Registry Service, if the TSP is
	/// configured for Terminal Server mode in the registry.
	/// If this is not the case, the RsWcClient will behave as if it is already initialized and all
	/// methods will do NOTHING.
	/// If the RsWcClient is to be used, it has to be written in a way that all talk to the TSP
	/// Registry Service is synchronized. Therefore all methods provided by the RsWcClient are
	/// synchronized using the <c>lock</c> clause.
	/// </summary>
	internal class RsWcClient
	{
		private IWinClientRegistrar winClientRegistrar;
		private IpcChannel channel;
		private WinClientInformation client;

		private readonly bool shouldRegisterClient;
		private bool initialized;
		private UciService uciService;

		public static ILog log = log4net.LogManager.GetLogger(typeof(RsWcClient));

		public RsWcClient()
		{
			// Threads in this AppDomain get a WindowsPrincipal as their current principal.
			AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
			// Read once per instance; when false, every public method returns without touching the
			// channel or the registry service.
			shouldRegisterClient = IsTspRegistryServiceInstalled();
			if(shouldRegisterClient)
				log.Info("RsWcClient: Starting in TSP for Terminal Server mode.");
			else
				log.Info("RsWcClient: Starting in standard TSP mode.");
		}

		~RsWcClient()
		{
			// This runs on the finalizer thread and may make a remote UnregisterClient call there.
			Close();
		}

		private bool Init()
		{
			// Monitor locks are reentrant, so Init can run inside the lock already held by
			// SetUciServiceForLoginId.
			lock(this)
			{
				if(!initialized)
				{
					log.Debug("Init: Initializing communication with TSP Registry Service.");
					// The proxy is only created once the channel is registered. If registration
					// fails, initialized stays false and the next call tries again.
					if(RegisterChannel())
					{
						CreateProxy();
						initialized = true;
					}
				}
				return initialized;
			}
		}

		private void Close()
		{
			lock(this)
			{
				if(initialized)
				{
					log.Debug("Close: Closing communication with TSP Registry Service.");
					// ClearUciService has already unregistered and cleared the client.
					if(this.client != null)
						UnregisterClient();
					ClearProxy();
					UnregisterChannel();
				}
			}
		}

		private static bool IsTspRegistryServiceInstalled()
		{
			foreach(string company in new string[] { "CYTEREN", "MELVINOR" })
			{
				using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + company + @"\TSP"))
				{
					if(key != null)
						if(((byte[])key.GetValue("TerminalServerMode", new byte[]{0}))[0] == 1)
							return true;
				}
			}
			return false;
		}

		private bool RegisterChannel()
		{
			try
			{
				WindowsIdentity.GetCurrent().Dispose();

				// get Windows User Account by using the global Windows - well known security identifier for "NT AUTHORITY\Authenticated Users",
				// via .NET SecurityIdentifier, which is language independent
				SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
				// The SID is translated into the account name used on this machine, so
				// authorizedGroup works on any OS language.
				NTAccount ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));

				Hashtable ipcChannelProperties = new Hashtable();
				ipcChannelProperties["name"] = WinClientConstants.ChannelGuidToWinClient;
				ipcChannelProperties["portName"] = WinClientConstants.IpcPortForWinClient;
				ipcChannelProperties["secure"] = true;
				ipcChannelProperties["authorizedGroup"] = ntAccount.Value;
				ipcChannelProperties["exclusiveAddressUse"] = false;

				// Create an IPCChannel and register it...
				IpcChannel ipcChannel = new IpcChannel(ipcChannelProperties, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider());
				// IpcChannel implements ISecurableChannel, so security is always requested here.
				ChannelServices.RegisterChannel(ipcChannel, (object)ipcChannel is ISecurableChannel);
				this.channel = ipcChannel;

				log.InfoFormat("RegisterChannel: UCI.NET IPC channel to Registry Service at port {0} successfully registered", ipcChannelProperties["portName"]);
				return true;
			}
			catch(Exception ex)
			{
				log.Error("RegisterChannel: Could not register UCI.NET IPC channel to Registry Service.", ex);
				return false;
			}
		}

		private void UnregisterChannel()
		{
			if(this.channel != null)
			{
				ChannelServices.UnregisterChannel(this.channel);
				this.channel = null;
				log.Info("UnregisterChannel: UCI.NET IPC channel to Registry Service successfully unregistered");
			}
		}

		private void CreateProxy()
		{
			// No call to the server happens here, so a missing service first shows up as a
			// RemotingException in RegisterClient.
			this.winClientRegistrar = (IWinClientRegistrar) Activator.GetObject(
					typeof(IWinClientRegistrar),
					WinClientConstants.IpcAddressForWinClient
			);
		}

		private void ClearProxy()
		{
			this.winClientRegistrar = null;
		}

		public void SetUciServiceForLoginId(UciService uciService, string loginId)
		{
			lock(this)
			{
				if(this.shouldRegisterClient && uciService != null && Init())
				{
					CreateClientInformation(loginId);
					// The handler is removed from the previous service before it is replaced, so
					// only the current service can trigger registration.
					UnregisterEvents();
					this.uciService = uciService;
					RegisterEvents();
					// This covers a service that is already connected when it is assigned.
					RegisterClientOnNewUciService();
				}
			}
		}

		public void ClearUciService()
		{
			lock(this)
			{
				if(this.shouldRegisterClient && this.uciService != null)
				{
					UnregisterEvents();
					// This must run before ClearClientInformation, because the call sends
					// this.client.
					UnregisterClient();
					this.uciService = null;
					ClearClientInformation();
				}
			}
		}

		private void RegisterClientOnNewUciService()
		{
			if(this.uciService != null && this.uciService.GetConnectionState())
				RegisterClient();
		}

		private void RegisterEvents()
		{
			if(this.uciService != null)
				this.uciService.ReceiveConnectionState += new ReceiveConnectionStateDlg(this.ReceiveConnectionState);
		}

		private void UnregisterEvents()
		{
			if(this.uciService != null)
				this.uciService.ReceiveConnectionState -= new ReceiveConnectionStateDlg(this.ReceiveConnectionState);
		}

		private void ReceiveConnectionState(bool connectionState)
		{
			lock(this)
			{
				// ClearUciService may have cleared the client before this event came.
				if(connectionState && this.client != null)
					RegisterClient();
			}
		}

		private void CreateClientInformation(string loginId)
		{
			using(WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				this.client = new WinClientInformation(
						UciServerConstants.IpcPortToClient,
						identity.Name,
						loginId
				);
			}
		}

		private void ClearClientInformation()
		{
			this.client = null;
		}

		private void RegisterClient()
		{
			try
			{
				log.Debug("RegisterClient: RsWcClient  --->  WinClientRegistrar # RegisterClient(client=" + this.client + ")");
				winClientRegistrar.RegisterClient(this.client);
			}
			catch(RemotingException ex)
			{
				log.Warn("RegisterClient: Could not register client at TSP Registry Service.", ex);
			}
		}

		private void UnregisterClient()
		{
			try
			{
				log.Debug("RegisterClient: RsWcClient  --->  WinClientRegistrar # UnregisterClient(client=" + this.client + ")");
				winClientRegistrar.UnregisterClient(this.client);
			}
			catch(RemotingException ex)
			{
				log.Warn("UnregisterClient: Could not unregister client from TSP Registry Service.", ex);
			}
		}
	}
}
