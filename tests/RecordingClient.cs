using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Cyteren.Integration.Uci.V20.Client;
using de.cyteren.integration.uci.net.v210.filetransfer;
using de.cyteren.integration.uci.net.v210.remoting;
using Xunit;

namespace Backend.Tests
{
	/// <summary>
	/// A remoting client of both versions, as a client program makes it: it records each event it
	/// gets over its own IPC channel, and a failing one then throws.
	/// </summary>
	internal class RecordingClient : MarshalByRefObject, UciRemotingClient, UciClient, FiletransferEventListener
	{
		private readonly List<string> events = new List<string>();

		private readonly bool failing;

		/// <summary>1 while the first event is still to be taken a second late, as by a busy client.</summary>
		private int slowFirst;

		internal RecordingClient(bool failing = false, bool slowFirst = false)
		{
			this.failing = failing;
			this.slowFirst = slowFirst ? 1 : 0;
		}

		internal string Events
		{
			get
			{
				lock (events)
				{
					return string.Join(", ", events);
				}
			}
		}

		private static bool channelRegistered;

		/// <summary>
		/// Connects to a server object, having first registered the channel on which events come
		/// back. (Not in a static constructor: the server loads this type and would run it too.)
		/// </summary>
		internal static T Connect<T>(string portName, string objectName)
		{
			if (!channelRegistered)
			{
				Hashtable properties = new Hashtable();
				properties["portName"] = "cyteren.uci.net.tests." + Guid.NewGuid();
				ChannelServices.RegisterChannel(new IpcChannel(properties, new BinaryClientFormatterSinkProvider(),
					new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full }), false);
				channelRegistered = true;
			}
			return (T)Activator.GetObject(typeof(T), "ipc://" + portName + "/" + objectName);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void ReceiveConnectionState(bool connectionAvailable)
		{
			Add("connection " + connectionAvailable);
		}

		public void ReceiveServiceState(bool serviceAvailable)
		{
			Add("service " + serviceAvailable);
		}

		public void Reset()
		{
			Add("reset");
		}

		public void ReceiveCallState(IDictionary<string, object> callProperties)
		{
			Add("call " + callProperties["id"] + " " + callProperties["state"]);
		}

		public void ReceiveFaxState(IDictionary<string, object> faxProperties)
		{
			Add("fax " + faxProperties["id"] + " " + faxProperties["state"]);
		}

		/// <summary>Waits until the event has come the given number of times.</summary>
		internal void WaitFor(string text, int times = 1)
		{
			lock (events)
			{
				DateTime end = DateTime.Now.AddSeconds(60);
				while (events.Count(e => e == text) < times)
				{
					Assert.True(DateTime.Now < end, "Waited in vain for \"" + text + "\" in: " + string.Join(", ", events));
					Monitor.Wait(events, TimeSpan.FromMilliseconds(200));
				}
			}
		}

		private void Add(string text)
		{
			if (Interlocked.Exchange(ref slowFirst, 0) == 1)
			{
				Thread.Sleep(1000);
			}
			lock (events)
			{
				events.Add(text);
				Monitor.PulseAll(events);
			}
			if (failing)
			{
				throw new InvalidOperationException("This client fails on events.");
			}
		}
	}

	/// <summary>A 2.0 client that implements only the connection interface.</summary>
	internal class ConnectionOnlyClient : MarshalByRefObject, UciClientConnection
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void ReceiveServiceState(bool serviceAvailable)
		{
		}

		public void Reset()
		{
		}
	}
}
