/*
 * Runs a UciController inside the test process with its remoting services started, beside a
 * CYTEREN program on a free port, and drives it through the same IPC proxies a client uses. Every
 * test of the class shares the fixture, so a test opens its own connection, stops it, and removes
 * any handler it added. Disposal stops the connection, then the remoting services, then CYTEREN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyteren.Integration.Uci.V20;
using Cyteren.Integration.Uci.V20.Server;
using de.cyteren.integration.uci.net.v21.client;
using de.cyteren.integration.uci.net.v21.client.ucp;
using de.cyteren.integration.uci.net.v21.remoting.server;
using de.cyteren.integration.uci.net.v210;
using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.v21.client.transport;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Backend.Tests
{
	/// <summary>
	/// A UciController in the tests' own process, for a caller: its remoting services started once,
	/// with the CYTEREN stand-in beside it.
	/// </summary>
	public class ControllerFixture : IDisposable
	{
		internal readonly UciController Controller = new UciController();

		internal readonly RunningProgram Cyteren;

		/// <summary>
		/// This initializer runs before the constructor body, so Port is set when CYTEREN is
		/// started with it.
		/// </summary>
		internal readonly int Port = RunningProgram.FreePort();

		public ControllerFixture()
		{
			Cyteren = new RunningProgram(RunningProgram.Cyteren, Port, "cyteren.data");
			Cyteren.WaitFor("listening");
			// No connection to CYTEREN exists until a test opens one.
			Controller.StartRemotingServices();
		}

		public void Dispose()
		{
			Controller.StopConnection();
			Controller.StopRemotingServices();
			Cyteren.Dispose();
		}
	}

	public class ControllerTests : IClassFixture<ControllerFixture>
	{
		private readonly ControllerFixture fixture;

		/// <summary>
		/// Connect registers the callback channel only on its first call, so the fresh instance
		/// xunit makes for each test reuses it.
		/// </summary>
		private readonly UciRemotingServer server21 = RecordingClient.Connect<UciRemotingServer>(UciRemotingConstants.IpcPortToClient, "uci.v210.server");

		private readonly UciServer server20 = RecordingClient.Connect<UciServer>(UciServerConstants.IpcPortToClient, UciServerConstants.IpcObjectName);

		public ControllerTests(ControllerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>A factory of a caller's own, which keeps the login IDs and passwords it is given.</summary>
		private class RecordingFactory : UciProxyFactory
		{
			internal readonly List<string> Logins = new List<string>();

			internal RecordingFactory(UcpTransportFactory transportFactory) : base(transportFactory)
			{
			}

			/// <summary>
			/// With a null password the record reads "2001/", because concatenating null adds
			/// nothing.
			/// </summary>
			public override UciProxyWithEvents CreateUciProxyWithEvents(string loginId, string password)
			{
				Logins.Add(loginId + "/" + password);
				return base.CreateUciProxyWithEvents(loginId, password);
			}
		}

		[Fact]
		public void WithoutConnectionEachVersionGetsItsException()
		{
			// This stops any connection an earlier test left. Without one, the 2.1 object reports
			// false and throws UciNotConnectedException, while the 2.0 object throws
			// UciOutOfServiceException.
			fixture.Controller.StopConnection();
			Assert.False(server21.GetConnectionState());
			Assert.Throws<UciNotConnectedException>(() => server21.GetPhoneIds());
			Assert.Throws<UciOutOfServiceException>(() => server20.GetPhoneIds());
		}

		[Fact]
		public void StartsWithAnyFactoryOrProxyAndStopsTheRunningConnectionFirst()
		{
			List<UciService> started = new List<UciService>(), stopped = new List<UciService>();
			// The delegates are kept in locals so the finally block removes the same ones from the
			// shared controller.
			UciController.UciServiceChangedDlg onStarted = started.Add, onStopped = stopped.Add;
			fixture.Controller.ConnectionStarted += onStarted;
			fixture.Controller.ConnectionStopped += onStopped;
			try
			{
				RecordingFactory factory = new RecordingFactory(new XmppUcpTransportFactory("tests", "127.0.0.1", fixture.Port, false));
				fixture.Controller.StartConnectionWithUciProxyFactory(factory, "2001", null);
				Assert.Equal(new[] { "2001/" }, factory.Logins);
				fixture.Cyteren.WaitFor("Login of 2001 from tests: accepted");
				RunningProgram.WaitUntil(server21.GetConnectionState, "connected");

				UciProxyWithEvents proxy = UciProxyFactory.CreateWithTransportFactory(
					new XmppUcpTransportFactory("tests", "127.0.0.1", fixture.Port, false)).CreateUciProxyWithEvents("2002", "secret");
				// Starting with a ready proxy first stops the running connection. Stopped then
				// holds only the first service, and started's second entry is the passed proxy
				// itself.
				fixture.Controller.StartConnectionWithUciProxy(proxy, "2002");
				Assert.Equal(new[] { started[0] }, stopped);
				Assert.Same(proxy, started[1]);
				fixture.Cyteren.WaitFor("Login of 2002 from tests: accepted");
				RunningProgram.WaitUntil(server21.GetConnectionState, "connected again");
				Assert.False(started[0].GetConnectionState());

				fixture.Controller.StopConnection();
				// Stopping adds the second service, so stopped matches started in the same order.
				Assert.Equal(started, stopped);
				Assert.False(server21.GetConnectionState());
			}
			finally
			{
				fixture.Controller.ConnectionStarted -= onStarted;
				fixture.Controller.ConnectionStopped -= onStopped;
			}
		}

		[Fact]
		public void AtDebugEachCallAndEventIsLoggedInAndOut()
		{
			MemoryAppender appender = new MemoryAppender();
			LogManager.GetLogger(typeof(UciController));
			// The MemoryAppender is attached to the log4net repository of the controller's
			// assembly, so the controller's messages are kept for the asserts below.
			BasicConfigurator.Configure(LogManager.GetRepository(typeof(UciController).Assembly), appender);
			RecordingClient client = new RecordingClient();
			fixture.Controller.StartConnectionUsingUcpOverXmpp("tests", "127.0.0.1", fixture.Port, false, "2003", "secret");
			RunningProgram.WaitUntil(server21.GetConnectionState, "connected");
			Assert.True(server21.AttachClient(client));
			// The client is attached through both versions, so each call event arrives twice:
			// logged as UCI Remoting Client for 2.1 and as UCI Proxy for 2.0. That is why the wait
			// below counts two.
			Assert.True(server20.AttachClient(client));
			string callId = server21.PlaceCallWithPhone("+4930128", "phone-1", "");
			client.WaitFor("call " + callId + " connected", 2);
			server20.GetPhoneIds();
			fixture.Controller.StopConnection();
			// Stopping is reported to the 2.1 attachment as a connection event with false.
			client.WaitFor("connection False");

			string log = string.Join("\n", appender.GetEvents().Select(e => e.RenderedMessage));
			// An outgoing line names each argument, the empty callId as "callId="; the returning
			// line shortens them to "(...)" and adds the result.
			Assert.Contains("PlaceCallWithPhone: UCI Remoting Client  --->  UCI.NET Remoting # PlaceCallWithPhone(destinationNumber=+4930128, phoneId=phone-1, callId=)", log);
			Assert.Contains("PlaceCallWithPhone: UCI Remoting Client  <---  UCI.NET Remoting # PlaceCallWithPhone(...) : " + callId, log);
			Assert.Contains("ReceiveCallState: UCI Remoting Client  <---  UCI.NET Remoting # ReceiveCallState(callProperties={id=" + callId, log);
			Assert.Contains("GetPhoneIds: UCI Proxy  <---  UCI.NET Remoting # GetPhoneIds() : [phone-1, phone-2]", log);
			Assert.Contains("ReceiveCallState: UCI Proxy  <---  UCI.NET Remoting # ReceiveCallState(callProperties={id=" + callId, log);
			Assert.Contains("ReceiveConnectionState: UCI Remoting Client  <---  UCI.NET Remoting # ReceiveConnectionState(connectionAvailable=False)", log);
		}
	}
}
