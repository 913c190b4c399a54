/*
 * Sets up and tears down the .NET Remoting endpoint through which UCI clients reach the server.
 * Start registers an IPC channel and then registers UciRemotingServerObject as a singleton under a
 * fixed object name. Stop unregisters that channel again. Both lock on the instance and share the
 * started flag and the stored channel, so repeated or concurrent calls see one consistent state.
 */
using de.cyteren.integration.uci.net.v210.remoting;
using log4net;
using Cyteren.Integration.Uci.V20.Client;
using Cyteren.Validate;
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
    /// <summary>
    /// Connector class which is used for registering and unregistering 
    /// UCI remoting and UCI channels.
    /// 
    /// Basically it contains code and settings which have to be handled once during 
    /// startup or shutdown and probably edited by developers.
    /// </summary>
    internal class UciRemotingConnector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UciRemotingConnector));

        private bool started = false;

        internal bool Start()
        {
            lock (this)
            {
                // A second Start while running does nothing and just reports true, while after a
                // failed attempt the next Start tries again.
                if (!started)
                {
                    if (RegisterClientChannel())
                    {
                        // The service type is registered only after the channel succeeded, so a
                        // failed start registers no object and returns false.
                        RegisterUci21ServiceType();
                        started = true;
                        log.Info("Start: UCI.NET Remoting server started");
                    }
                    else log.Warn("Start: UCI.NET Remoting server could not start");
                }
                return started;
            }
        }
        
        private void RegisterUci21ServiceType() 
        {
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(UciRemotingServerObject), "uci.v210.server", WellKnownObjectMode.Singleton);
            log.InfoFormat("Start: UCI.NET 2.1 service object with name {0} successfully registered.", "uci.v210.server");
        }

        internal void Stop()
        {
            lock (this)
            {
                // Only the channel is released here, and the well-known service type registration
                // is left in place. Clearing started makes a later Start run the full registration
                // again.
                UnregisterClientChannel();
                started = false;
                log.Info("Stop: UCI.NET Remoting server stopped");
            }
        }

        private void UnregisterClientChannel()
        {
            // The null check lets Stop run when no channel is registered, for example after a
            // failed Start or a second Stop.
            if (clientIpcChannel != null)
            {
                ChannelServices.UnregisterChannel(clientIpcChannel);
                clientIpcChannel = null;
                log.Info("UnregisterClientChannel: UCI.NET client IPC channel successfully unregistered");
            }
        }
     
        private IpcChannel clientIpcChannel = null;

        private bool RegisterClientChannel()
        {
            try
            {
                BinaryClientFormatterSinkProvider clientFormatter = new BinaryClientFormatterSinkProvider();
                BinaryServerFormatterSinkProvider serverFormatter = new BinaryServerFormatterSinkProvider();
                // The Full filter level lets object references, such as client callback objects,
                // be deserialized on the server side, whereas the default Low level rejects them.
                serverFormatter.TypeFilterLevel = TypeFilterLevel.Full;

                SecurityIdentifier sidAuthenticatedUser = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                // The Authenticated Users SID is translated to an account name for the
                // authorizedGroup property, and a failed translation throws into the catch below.
                NTAccount accountAuthenticatedUser = (NTAccount)sidAuthenticatedUser.Translate(typeof(NTAccount));

                Hashtable properties = new Hashtable();
                properties["name"] = "{7bf7b43d-73e3-4fb4-bed3-39992881dbf5}}";
                properties["portName"] = UciRemotingConstants.IpcPortToClient;
                properties["secure"] = true;
                properties["authorizedGroup"] = accountAuthenticatedUser.Value;
                properties["exclusiveAddressUse"] = false;
                IpcChannel ipcChannel = new IpcChannel(properties, clientFormatter, serverFormatter);
                // The second argument asks the remoting runtime to enforce security whenever the
                // channel implements ISecurableChannel.
                ChannelServices.RegisterChannel(ipcChannel, (object)ipcChannel is ISecurableChannel);
                // The channel is stored so that Stop can unregister exactly this channel.
                clientIpcChannel = ipcChannel;

                log.InfoFormat("RegisterClientChannel: UCI.NET client IPC channel at port {0} successfully registered", properties["portName"]);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, from SID translation to channel registration, is logged and
                // reported as false, so Start skips registering the service type.
                log.Error("RegisterClientChannel: Could not register UCI.NET client IPC channel.", e);
                return false;
            }
        }

        /// <summary>
        /// Builds a second IPC channel with its own name and port in the same way as the client
        /// channel, but always registers it with security on and does not store it, so Stop cannot
        /// unregister it.
        /// </summary>
        private bool RegisterTspChannel()
        {
            try
            {
                BinaryClientFormatterSinkProvider clientFormatter = new BinaryClientFormatterSinkProvider();
                BinaryServerFormatterSinkProvider serverFormatter = new BinaryServerFormatterSinkProvider();
                serverFormatter.TypeFilterLevel = TypeFilterLevel.Full;

                SecurityIdentifier sidAuthenticatedUser = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                NTAccount accountAuthenticatedUser = (NTAccount)sidAuthenticatedUser.Translate(typeof(NTAccount));

                Hashtable properties = new Hashtable();
                properties["name"] = "{09dd6189-ff03-4344-9321-fff1b9b8bbdb}";
                properties["portName"] = "cyteren.winclient";
                properties["secure"] = true;
                properties["authorizedGroup"] = accountAuthenticatedUser.Value;
                properties["exclusiveAddressUse"] = false;
                IpcChannel ipcChannel = new IpcChannel(properties, clientFormatter, serverFormatter);                
                ChannelServices.RegisterChannel(ipcChannel, true);

                log.InfoFormat("RegisterTspChannel: UCI.NET TSP IPC channel at port {0} successfully registered", properties["portName"]);
                return true;
            }
            catch (Exception e)
            {
                log.Error("RegisterTspChannel: Could not register UCI.NET TSP IPC channel.", e);
                return false;
            }
        }
    }
}
