// Stand-in for the TSP Registry Service: publishes an IWinClientRegistrar at
// WinClientConstants.IpcAddressForWinClient, keeps the registered win clients and prints each
// register and unregister.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Cyteren.TspRegistry.Contract;

namespace Cyteren.TspRegistry.StandIn
{
	internal class WinClientRegistrar : MarshalByRefObject, IWinClientRegistrar
	{
		private readonly HashSet<string> clients = new HashSet<string>();

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void RegisterClient(WinClientInformation client)
		{
			lock (clients)
			{
				clients.Add(client.ToString());
				Console.WriteLine("RegisterClient: {0} registered, {1} registered in all.", client, clients.Count);
			}
		}

		public void UnregisterClient(WinClientInformation client)
		{
			lock (clients)
			{
				clients.Remove(client.ToString());
				Console.WriteLine("UnregisterClient: {0} unregistered, {1} registered in all.", client, clients.Count);
			}
		}
	}

	internal class Program
	{
		private static void Main()
		{
			Uri address = new Uri(WinClientConstants.IpcAddressForWinClient);
			Hashtable properties = new Hashtable();
			properties["portName"] = address.Host;
			ChannelServices.RegisterChannel(new IpcChannel(properties, new BinaryClientFormatterSinkProvider(),
				new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full }), false);
			RemotingServices.Marshal(new WinClientRegistrar(), address.AbsolutePath.TrimStart('/'));
			Console.WriteLine("Main: TSP Registry stand-in listening at {0}", address);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
