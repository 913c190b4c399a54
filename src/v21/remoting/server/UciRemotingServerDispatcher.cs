/*
 * Implements the UCI Remoting server interface by splitting its calls between two collaborators.
 * Call, fax, voicemail, mailbox and redirect requests go to UciClientRequests. Client attach,
 * detach, keep-alive and connection state go to UciRemotingConnectionRequests. Every method passes
 * its arguments on in the same order and returns the collaborator's result unchanged, adding no
 * checks or state of its own. Both collaborators are fixed in the constructor, so they must exist
 * before the dispatcher is built.
 */
using System;
using System.Collections.Generic;
using Cyteren.Validate;
using de.cyteren.integration.uci.net.v210.filetransfer;
using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.remoting.requests;
using de.cyteren.integration.uci.net.v210.requests;
using log4net;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{

	/// <summary>
	/// Delegates the method calls on the UCI Remoting Server interface to the UCI Client Requests.
	/// </summary>
	internal class UciRemotingServerDispatcher : UciRemotingServer
	{
		/// <summary>
		/// Handles all telephony, fax, list and settings requests; never null after construction.
		/// </summary>
		private UciClientRequests uciClientRequests;
		/// <summary>
		/// Handles only the client session methods at the end of this class; never null after
		/// construction.
		/// </summary>
		private UciRemotingConnectionRequests uciRemotingConnectionRequests;
		
		public UciRemotingServerDispatcher(UciClientRequests uciClientRequests,
			UciRemotingConnectionRequests uciRemotingConnectionRequests)
		{
			// Both arguments are checked before either field is assigned, so a null argument stops
			// construction before any field is set.
			Validate.NotNull(uciRemotingConnectionRequests, "uciRemotingConnectionRequests");
			Validate.NotNull(uciClientRequests, "uciClientRequests");
			this.uciRemotingConnectionRequests = uciRemotingConnectionRequests;
			this.uciClientRequests = uciClientRequests;
		}

		public IList<string> GetCallIds()
		{
			return this.uciClientRequests.GetCallIds();
		}

		public IDictionary<string, object> GetCallState(string callId)
		{
			return this.uciClientRequests.GetCallState(callId);
		}

		public IList<string> GetPhoneIds()
		{
			return this.uciClientRequests.GetPhoneIds();
		}
		
		public bool HangupCall(string callId)
		{
			return this.uciClientRequests.HangupCall(callId);
		}

		/// <summary>
		/// Calls can be placed in two ways: by the id of a known phone, or by an originating
		/// number. Both forms pass the callId on untouched.
		/// </summary>
		public string PlaceCallWithPhone(string destinationNumber, string phoneId, string callId)
		{
			return this.uciClientRequests.PlaceCallWithPhone(destinationNumber, phoneId, callId);
		}

		public string PlaceCallWithNumber(string destinationNumber, string originatingNumber, string callId)
		{
			return this.uciClientRequests.PlaceCallWithNumber(destinationNumber, originatingNumber, callId);
		}

		public IDictionary<string, object> GetFaxState(string faxId)
		{
			return this.uciClientRequests.GetFaxState(faxId);
		}

		/// <summary>
		/// The four SendFax variants differ in two ways: blocking or Async, and whether a
		/// FiletransferEventListener is supplied. Each one maps to the overload of the same shape
		/// on UciClientRequests.
		/// </summary>
		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return this.uciClientRequests.SendFax(faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename,
			FiletransferEventListener listener)
		{
			return this.uciClientRequests.SendFax(faxNumber, faxId, textFilename, pdfFilename, listener);
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return this.uciClientRequests.SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename,
			FiletransferEventListener listener)
		{
			return this.uciClientRequests.SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename, listener);
		}

		/// <summary>
		/// startBefore comes before startAfter in the parameter list. The time window and the
		/// paging values countOffset and countLimit are passed on without checks, so the valid
		/// ranges are whatever UciClientRequests accepts.
		/// </summary>
		public IList<IDictionary<string,object>> GetCallList(DateTime startBefore, DateTime startAfter,
			string directionRestriction, string resultRestriction,
			string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return this.uciClientRequests.GetCallList(startBefore, startAfter, directionRestriction, 
				resultRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}
		
		public bool DeleteCallListEntry(string callId)
		{
			return this.uciClientRequests.DeleteCallListEntry(callId);
		}
		
		public IList<IDictionary<string,object>> GetFaxList(DateTime receivedBefore, DateTime receivedAfter,
			string folderRestriction, string orderProperty, string orderDirection,
			int countOffset, int countLimit)
		{
			return this.uciClientRequests.GetFaxList(receivedBefore, receivedAfter, folderRestriction,
				orderProperty, orderDirection, countOffset, countLimit);
		}
		
		/// <summary>
		/// The fax file is reached through a URL returned by the request handler; the same pattern
		/// is used for voicemail files below.
		/// </summary>
		public string GetFaxFileUrl(string faxId)
		{
			return this.uciClientRequests.GetFaxFileUrl(faxId);
		}
		
		public bool DeleteFaxListEntry(string faxId)
		{
			return this.uciClientRequests.DeleteFaxListEntry(faxId);
		}
		
		public bool MoveFaxListEntry(string faxId, string destinationFolder)
		{
			return this.uciClientRequests.MoveFaxListEntry(faxId, destinationFolder);
		}
		
		public IList<IDictionary<string,object>> GetVoicemailList(DateTime startBefore, DateTime startAfter,
			string mailboxRestriction, string folderRestriction, string orderProperty, string orderDirection,
			int countOffset, int countLimit)
		{
			return this.uciClientRequests.GetVoicemailList(startBefore, startAfter, mailboxRestriction,
				folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}
		
		public bool DeleteVoicemailListEntry(string voicemailId)
		{
			return this.uciClientRequests.DeleteVoicemailListEntry(voicemailId);
		}
		
		public bool MoveVoicemailListEntry(string voicemailId, string destinationFolder)
		{
			return this.uciClientRequests.MoveVoicemailListEntry(voicemailId, destinationFolder);
		}
		
		public string GetVoicemailFileUrl(string voicemailId)
		{
			return this.uciClientRequests.GetVoicemailFileUrl(voicemailId);
		}
		
		/// <summary>
		/// Mailbox and voicemail playback come in WithNumber and WithPhone forms, like calls; the
		/// two forms differ only in how the originating side is identified.
		/// </summary>
		public IList<IDictionary<string,object>> GetMailboxes()
		{
			return this.uciClientRequests.GetMailboxes();
		}

		public bool CallMailboxWithNumber(string mailboxId, string originatingNumber)
		{
			return this.uciClientRequests.CallMailboxWithNumber(mailboxId, originatingNumber);
		}

		public bool CallMailboxWithPhone(string mailboxId, string phoneId)
		{
			return this.uciClientRequests.CallMailboxWithPhone(mailboxId, phoneId);
		}

		public bool CallVoicemailWithNumber(string voicemailId, string originatingNumber)
		{
			return this.uciClientRequests.CallVoicemailWithNumber(voicemailId, originatingNumber);
		}

		public bool CallVoicemailWithPhone(string voicemailId, string phoneId)
		{
			return this.uciClientRequests.CallVoicemailWithPhone(voicemailId, phoneId);
		}
		
		public IList<IDictionary<string, object>> GetRedirectSettings(string typeRestriction, string orderProperty,
			string orderDirection)
		{
			return this.uciClientRequests.GetRedirectSettings(typeRestriction, orderProperty, orderDirection);
		}
		
		/// <summary>
		/// SetRedirectSetting takes one setting dictionary and SetRedirectSettings takes a list of
		/// them; both return the request handler's bool result.
		/// </summary>
		public bool SetRedirectSetting(IDictionary<string, object> redirectSetting)
		{
			return this.uciClientRequests.SetRedirectSetting(redirectSetting);
		}
		
		public bool SetRedirectSettings(IList<IDictionary<string, object>> redirectSettings)
		{
			return this.uciClientRequests.SetRedirectSettings(redirectSettings);
		}
		
		/// <summary>
		/// Session methods: the client reference is passed on so the connection requests can
		/// register, drop or refresh it. AttachClient and KeepAlive return that handler's bool
		/// result.
		/// </summary>
		public bool AttachClient(UciRemotingClient client)
		{
			return this.uciRemotingConnectionRequests.AttachClient(client);
		}

		public void DetachClient(UciRemotingClient client)
		{
			this.uciRemotingConnectionRequests.DetachClient(client);
		}

		public bool KeepAlive(UciRemotingClient client)
		{
			return this.uciRemotingConnectionRequests.KeepAlive(client);
		}

		/// <summary>
		/// Connection state comes from the connection requests, not from UciClientRequests.
		/// </summary>
		public bool GetConnectionState()
		{
			return this.uciRemotingConnectionRequests.GetConnectionState();
		}
	}
}
