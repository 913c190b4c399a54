/*
 * Sends the requests of the 2.1 remoting server, and of the 2.0 servers on the client and TSP
 * ports, to the one program the class shares. It checks the answers against the data CYTEREN loads
 * from cyteren.data, and checks events through RecordingClient instances that are detached or
 * dropped before their test ends. Entries a test deletes or moves stay that way in the shared
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using de.cyteren.integration.uci.net.v210.remoting;
using Xunit;

namespace Backend.Tests
{
	public class RemotingRequestsTests : IClassFixture<ConnectedProgram>
	{
		/// <summary>
		/// Passed as the first and second time arguments of the list requests, these leave the
		/// range open: the first bounds entries from above, the second from below.
		/// </summary>
		private static readonly DateTime Max = DateTime.MaxValue, Min = DateTime.MinValue;

		private readonly ConnectedProgram program;

		private readonly UciRemotingServer server;

		public RemotingRequestsTests(ConnectedProgram program)
		{
			this.program = program;
			server = program.Server21;
		}

		/// <summary>Runs the request and gives the state of the one call it placed.</summary>
		private IDictionary<string, object> NewCall(Func<bool> request)
		{
			IList<string> before = server.GetCallIds();
			Assert.True(request());
			// Single fails the test unless exactly one new call id appeared since the request.
			string callId = server.GetCallIds().Except(before).Single();
			// The state is read before hanging up, since a hung-up call's state comes back null.
			IDictionary<string, object> call = server.GetCallState(callId);
			// Hanging up keeps placed calls from lingering in the shared program.
			Assert.True(server.HangupCall(callId));
			return call;
		}

		[Fact]
		public void CallsArePlacedFoundAndHungUp()
		{
			RecordingClient client = new RecordingClient();
			Assert.True(server.AttachClient(client));
			Assert.Equal(new[] { "phone-1", "phone-2" }, server.GetPhoneIds());

			// An empty call id lets the server choose one, which the request returns.
			string callId = server.PlaceCallWithPhone("+4930123", "phone-2", "");
			Assert.Contains(callId, server.GetCallIds());
			IDictionary<string, object> call = server.GetCallState(callId);
			Assert.Equal("phone-2", call["phone"]);
			Assert.Equal("+4930123", call["number"]);
			// Given a number instead of a phone, the call lands on phone-1 and keeps the id
			// passed.
			Assert.Equal("own-call", server.PlaceCallWithNumber("+4930124", "100", "own-call"));
			Assert.Equal("phone-1", server.GetCallState("own-call")["phone"]);
			Assert.Null(server.PlaceCallWithPhone("+4930125", "phone-9", ""));

			Assert.True(server.HangupCall(callId));
			Assert.True(server.HangupCall("own-call"));
			// A second hangup of the same call returns false, and its state is gone.
			Assert.False(server.HangupCall(callId));
			Assert.Null(server.GetCallState(callId));
			// Events come over the client's own channel and may lag the requests, so WaitFor
			// blocks until each has arrived.
			client.WaitFor("call " + callId + " connected");
			client.WaitFor("call " + callId + " ended");
			server.DetachClient(client);
		}

		[Fact]
		public void FaxesAreSentInAllFourForms()
		{
			RecordingClient client = new RecordingClient();
			Assert.True(server.AttachClient(client));
			Assert.Equal("fax-a", server.SendFax("+4930555", "fax-a", "a.txt", "a.pdf"));
			Assert.Equal("sent", server.GetFaxState("fax-a")["state"]);
			// This form passes the client as listener and gets a server-made id for the empty one.
			string faxId = server.SendFax("+4930556", "", "b.txt", "b.pdf", client);
			Assert.Equal("sent", server.GetFaxState(faxId)["state"]);
			Assert.Equal("b.pdf", server.GetFaxState(faxId)["pdf"]);

			string asyncId = server.SendFaxAsync("+4930557", "", "c.txt", "c.pdf");
			Assert.Equal("fax-d", server.SendFaxAsync("+4930558", "fax-d", "d.txt", "d.pdf", client));
			// Each asynchronous fax is reported to the attached client as sending, then sent.
			client.WaitFor("fax " + asyncId + " sending");
			client.WaitFor("fax " + asyncId + " sent");
			client.WaitFor("fax fax-d sent");
			Assert.Equal("+4930557", server.GetFaxState(asyncId)["number"]);
			Assert.Null(server.GetFaxState("fax-unknown"));
			server.DetachClient(client);
		}

		[Fact]
		public void CallAndFaxListsAreRestrictedOrderedAndPaged()
		{
			// An empty restriction leaves that field open; adding "answered" below narrows the
			// list to call-1 and call-4.
			Assert.Equal(new[] { "call-4", "call-3", "call-1" },
				ConnectedProgram.Ids(server.GetCallList(Max, Min, "incoming", "", "start", "descending", 0, 10)));
			Assert.Equal(new[] { "call-1", "call-4" },
				ConnectedProgram.Ids(server.GetCallList(Max, Min, "incoming", "answered", "start", "ascending", 0, 10)));
			Assert.Equal(new[] { "call-1", "call-2" },
				ConnectedProgram.Ids(server.GetCallList(new DateTime(2026, 12, 2), Min, "", "", "start", "ascending", 0, 10)));
			// With the last two arguments at 1 and 2, one entry after the lower bound is skipped
			// and the next two are kept.
			Assert.Equal(new[] { "call-3", "call-4" },
				ConnectedProgram.Ids(server.GetCallList(Max, new DateTime(2026, 12, 1, 9, 30, 0), "", "", "start", "ascending", 1, 2)));
			// Deleting returns true once, then false for an id already gone.
			Assert.True(server.DeleteCallListEntry("call-2"));
			Assert.False(server.DeleteCallListEntry("call-2"));

			Assert.Equal(new[] { "fax-2", "fax-1" },
				ConnectedProgram.Ids(server.GetFaxList(Max, Min, "inbox", "received", "descending", 0, 10)));
			// The same query with a count of 1 keeps only fax-2, the first of the two above.
			Assert.Equal(new[] { "fax-2" }, ConnectedProgram.Ids(server.GetFaxList(Max, Min, "inbox", "received", "descending", 0, 1)));
			Assert.EndsWith("/files/fax-1.pdf", server.GetFaxFileUrl("fax-1"));
			Assert.Null(server.GetFaxFileUrl("fax-9"));
			// The moved fax-1 is listed under archive beside fax-3, ordered by id.
			Assert.True(server.MoveFaxListEntry("fax-1", "archive"));
			Assert.Equal(new[] { "fax-1", "fax-3" }, ConnectedProgram.Ids(server.GetFaxList(Max, Min, "archive", "id", "ascending", 0, 10)));
			Assert.True(server.DeleteFaxListEntry("fax-3"));
			Assert.False(server.DeleteFaxListEntry("fax-3"));
			Assert.False(server.MoveFaxListEntry("fax-3", "inbox"));
		}

		[Fact]
		public void VoicemailsAndMailboxesAreListedAndCalled()
		{
			Assert.Equal(new[] { "voicemail-2", "voicemail-1" },
				ConnectedProgram.Ids(server.GetVoicemailList(Max, Min, "mailbox-1", "", "start", "descending", 0, 10)));
			// An empty mailbox lists new voicemails across mailboxes.
			Assert.Equal(new[] { "voicemail-1", "voicemail-3" },
				ConnectedProgram.Ids(server.GetVoicemailList(Max, Min, "", "new", "start", "ascending", 0, 10)));
			Assert.EndsWith("/files/voicemail-2.wav", server.GetVoicemailFileUrl("voicemail-2"));
			Assert.Null(server.GetVoicemailFileUrl("voicemail-9"));
			Assert.True(server.MoveVoicemailListEntry("voicemail-1", "old"));
			Assert.Equal(new[] { "voicemail-1", "voicemail-2" },
				ConnectedProgram.Ids(server.GetVoicemailList(Max, Min, "mailbox-1", "old", "start", "ascending", 0, 10)));
			Assert.True(server.DeleteVoicemailListEntry("voicemail-2"));
			Assert.False(server.DeleteVoicemailListEntry("voicemail-2"));
			Assert.False(server.MoveVoicemailListEntry("voicemail-2", "new"));

			Assert.Equal(new[] { "mailbox-1", "mailbox-2" }, ConnectedProgram.Ids(server.GetMailboxes()));
			// Calls to mailbox-1 and voicemail-1 dial 800, those to mailbox-2 and voicemail-3 dial
			// 801. A voicemail's call also carries its id, and a number-based call lands on that
			// number's phone: 101 on phone-2, 100 on phone-1.
			IDictionary<string, object> call = NewCall(() => server.CallMailboxWithNumber("mailbox-2", "101"));
			Assert.Equal(new object[] { "phone-2", "801" }, new[] { call["phone"], call["number"] });
			call = NewCall(() => server.CallMailboxWithPhone("mailbox-1", "phone-1"));
			Assert.Equal(new object[] { "phone-1", "800" }, new[] { call["phone"], call["number"] });
			call = NewCall(() => server.CallVoicemailWithNumber("voicemail-3", "100"));
			Assert.Equal(new object[] { "phone-1", "801", "voicemail-3" }, new[] { call["phone"], call["number"], call["voicemail"] });
			call = NewCall(() => server.CallVoicemailWithPhone("voicemail-1", "phone-2"));
			Assert.Equal(new object[] { "phone-2", "800", "voicemail-1" }, new[] { call["phone"], call["number"], call["voicemail"] });
			// An unknown number, mailbox or voicemail places no call and returns false.
			Assert.False(server.CallMailboxWithNumber("mailbox-1", "999"));
			Assert.False(server.CallMailboxWithPhone("mailbox-9", "phone-1"));
			Assert.False(server.CallVoicemailWithPhone("voicemail-9", "phone-1"));
		}

		[Fact]
		public void RedirectSettingsAreSetOneAndSeveral()
		{
			// The third argument of Ids picks the property listed, here the type and later the
			// destination.
			Assert.Equal(new[] { "busy", "unconditional" }, ConnectedProgram.Ids(server.GetRedirectSettings("", "type", "ascending"), "type"));
			Assert.True(server.SetRedirectSetting(new Dictionary<string, object> { { "type", "noanswer" }, { "destination", "800" } }));
			Assert.Equal(new[] { "800" }, ConnectedProgram.Ids(server.GetRedirectSettings("noanswer", "", ""), "destination"));
			Assert.True(server.SetRedirectSettings(new List<IDictionary<string, object>>
			{
				new Dictionary<string, object> { { "type", "busy" }, { "destination", "801" } },
				new Dictionary<string, object> { { "type", "unconditional" }, { "destination", "802" } }
			}));
			// By type descending this reads unconditional 802, noanswer 800, busy 801: setting
			// several replaced both and kept the one set alone.
			Assert.Equal(new[] { "802", "800", "801" }, ConnectedProgram.Ids(server.GetRedirectSettings("", "type", "descending"), "destination"));
			// A setting without a type is refused.
			Assert.False(server.SetRedirectSetting(new Dictionary<string, object> { { "destination", "803" } }));
		}

		[Fact]
		public void EventsReachEveryAttachedClientAndAFailingOneIsDropped()
		{
			RecordingClient first = new RecordingClient(), second = new RecordingClient(), failing = new RecordingClient(true);
			Assert.True(server.AttachClient(first));
			Assert.True(server.AttachClient(second));
			Assert.True(server.AttachClient(failing));
			// KeepAlive answers whether the server still holds the client.
			Assert.True(server.KeepAlive(failing));
			Assert.True(server.GetConnectionState());

			string callId = server.PlaceCallWithPhone("+4930126", "phone-1", "");
			first.WaitFor("call " + callId + " connected");
			second.WaitFor("call " + callId + " connected");
			failing.WaitFor("call " + callId + " connected");
			// The failing client throws on its event and the server then drops it; the drop is
			// polled, as it may come after the event.
			RunningProgram.WaitUntil(() => !server.KeepAlive(failing), "the failing client is dropped");

			server.DetachClient(second);
			// Detaching takes effect at once.
			Assert.False(server.KeepAlive(second));
			Assert.True(server.HangupCall(callId));
			first.WaitFor("call " + callId + " ended");
			Assert.True(server.KeepAlive(first));
			server.DetachClient(first);

			// A busy client still gets the states of one call in the order they came.
			RecordingClient slow = new RecordingClient(slowFirst: true);
			Assert.True(server.AttachClient(slow));
			callId = server.PlaceCallWithPhone("+4930128", "phone-1", "");
			Assert.True(server.HangupCall(callId));
			slow.WaitFor("call " + callId + " ended");
			// The whole record is compared, so the second state did not overtake the delayed first
			// and nothing else arrived.
			Assert.Equal("call " + callId + " connected, call " + callId + " ended", slow.Events);
			server.DetachClient(slow);
		}

		[Fact]
		public void Version20ClientsGetTheRequestsAndTheEventsTheyImplement()
		{
			RecordingClient client = new RecordingClient();
			ConnectionOnlyClient connectionOnly = new ConnectionOnlyClient();
			// The client port takes a full 2.0 client, the TSP port one with only the connection
			// interface; both answer requests.
			Assert.True(program.Server20.AttachClient(client));
			Assert.True(program.Server20Tsp.AttachClient(connectionOnly));
			Assert.True(program.Server20.GetServiceState());
			Assert.Equal(new[] { "phone-1", "phone-2" }, program.Server20Tsp.GetPhoneIds());

			string callId = program.Server20.PlaceCall("+4930127", "phone-2", "");
			Assert.Contains(callId, program.Server20.GetCallIds());
			Assert.Equal("phone-2", program.Server20.GetCallState(callId)["phone"]);
			client.WaitFor("call " + callId + " connected");
			Assert.True(program.Server20.HangupCall(callId));
			Assert.False(program.Server20.HangupCall(callId));

			string faxId = program.Server20.SendFax("+4930559", "", "e.txt", "e.pdf");
			Assert.Equal("e.pdf", program.Server20.GetFaxState(faxId)["pdf"]);
			client.WaitFor("fax " + faxId + " sent");
			// The connection-only client is still held after call and fax events it has no methods
			// for.
			Assert.True(program.Server20Tsp.KeepAlive(connectionOnly));
			program.Server20.DetachClient(client);
			Assert.False(program.Server20.KeepAlive(client));
			program.Server20Tsp.DetachClient(connectionOnly);
		}
	}
}
