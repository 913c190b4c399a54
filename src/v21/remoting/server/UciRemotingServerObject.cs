/*
 * Offers a UciRemotingServer to remoting callers and forwards every call unchanged to the server
 * held by the UciRemoting21Service singleton. Being a MarshalByRefObject, it is used by reference
 * across the remoting boundary rather than copied to the caller. The constructor takes no
 * arguments and looks up its target itself, so whoever creates the object needs no reference to
 * the server. Arguments are passed in the same order with no checks or defaults applied here, and
 * results and exceptions of the target come back to the caller as they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using de.cyteren.integration.uci.net.v210.filetransfer;
using de.cyteren.integration.uci.net.v210.remoting;
using de.cyteren.integration.uci.net.v210.requests;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
	/**
	 * A dispatcher for the concrete remoting server that requests are delivered to in remoting context. It decouples specification of remoting behavior
	 * from the concrete classes.
	 */
	class UciRemotingServerObject : MarshalByRefObject, UciRemotingServer
	{
		/// <summary>
		/// Read once in the constructor; this instance never reads the singleton again, so it keeps
		/// the server that was current when it was created.
		/// </summary>
		private UciRemotingServer uciRemotingServer;

		/// <summary>
		/// Reads UciRemoting21Service.Instance, so that singleton and its server must be set up
		/// before this object is created.
		/// </summary>
		public UciRemotingServerObject()
		{
			uciRemotingServer = UciRemoting21Service.Instance.UciRemotingServer;
		}

		public IList<string> GetCallIds()
		{
			return uciRemotingServer.GetCallIds();
		}

		public IDictionary<string, object> GetCallState(string callId)
		{
			return uciRemotingServer.GetCallState(callId);
		}

		public IList<string> GetPhoneIds()
		{
			return uciRemotingServer.GetPhoneIds();
		}

		public bool HangupCall(string callId)
		{
			return uciRemotingServer.HangupCall(callId);
		}

		public string PlaceCallWithPhone(string destinationNumber, string phoneId, string callId)
		{
			return uciRemotingServer.PlaceCallWithPhone(destinationNumber, phoneId, callId);
		}

		public string PlaceCallWithNumber(string destinationNumber, string originatingNumber, string callId)
		{
			return uciRemotingServer.PlaceCallWithNumber(destinationNumber, originatingNumber, callId);
		}

		public IDictionary<string, object> GetFaxState(string faxId)
		{
			return uciRemotingServer.GetFaxState(faxId);
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return uciRemotingServer.SendFax(faxNumber, faxId, textFilename, pdfFilename);
		}

		/// <summary>
		/// The listener overload forwards the listener along with the fax data; what the target
		/// does with it is decided there.
		/// </summary>
		public String SendFax(string faxNumber, string faxId, string textFilename,
			string pdfFilename, FiletransferEventListener listener)
		{
			return uciRemotingServer.SendFax(faxNumber, faxId, textFilename, pdfFilename, listener);
		}

		/// <summary>
		/// The Async overloads forward to the target's own Async methods and return its result,
		/// with no extra threading here.
		/// </summary>
		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return uciRemotingServer.SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFaxAsync(string faxNumber, string faxId,
			string textFilename, string pdfFilename, FiletransferEventListener listener)
		{
			return uciRemotingServer.SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename, listener);
		}

		/// <summary>
		/// The date limits and the offset and limit of the page reach the target untouched; any
		/// range checking or defaulting happens there.
		/// </summary>
		public IList<IDictionary<string, object>> GetCallList(DateTime startBefore, DateTime startAfter,
			string directionRestriction, string resultRestriction, string orderProperty, string orderDirection,
			int countOffset, int countLimit)
		{
			return uciRemotingServer.GetCallList(startBefore, startAfter,
				directionRestriction, resultRestriction,
				orderProperty, orderDirection, countOffset, countLimit);
		}

		public bool DeleteCallListEntry(string callId)
		{
			return uciRemotingServer.DeleteCallListEntry(callId);
		}

		/// <summary>
		/// Filtering and paging work as in GetCallList: every value is passed straight through.
		/// </summary>
		public IList<IDictionary<string, object>> GetFaxList(DateTime receivedBefore, DateTime receivedAfter,
			string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return uciRemotingServer.GetFaxList(receivedBefore, receivedAfter,
				folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}

		public string GetFaxFileUrl(string faxId)
		{
			return uciRemotingServer.GetFaxFileUrl(faxId);
		}

		public bool DeleteFaxListEntry(string faxId)
		{
			return uciRemotingServer.DeleteFaxListEntry(faxId);
		}

		public bool MoveFaxListEntry(string faxId, string destinationFolder)
		{
			return uciRemotingServer.MoveFaxListEntry(faxId, destinationFolder);
		}

		/// <summary>
		/// Both the mailbox and the folder restriction are forwarded; this method adds no filtering
		/// of its own.
		/// </summary>
		public IList<IDictionary<string, object>> GetVoicemailList(DateTime startBefore, DateTime startAfter,
			string mailboxRestriction, string folderRestriction, string orderProperty, string orderDirection, int countOffset,
			int countLimit)
		{
			return uciRemotingServer.GetVoicemailList(startBefore, startAfter,
				mailboxRestriction, folderRestriction, orderProperty,
				orderDirection, countOffset, countLimit);
		}

		public bool DeleteVoicemailListEntry(string voicemailId)
		{
			return uciRemotingServer.DeleteVoicemailListEntry(voicemailId);
		}

		public bool MoveVoicemailListEntry(string voicemailId, string destinationFolder)
		{
			return uciRemotingServer.MoveVoicemailListEntry(voicemailId, destinationFolder);
		}

		public string GetVoicemailFileUrl(string voicemailId)
		{
			return uciRemotingServer.GetVoicemailFileUrl(voicemailId);
		}

		public IList<IDictionary<string, object>> GetMailboxes()
		{
			return uciRemotingServer.GetMailboxes();
		}

		public bool CallMailboxWithNumber(string mailboxId, string originatingNumber)
		{
			return uciRemotingServer.CallMailboxWithNumber(mailboxId, originatingNumber);
		}

		public bool CallMailboxWithPhone(string mailboxId, string phoneId)
		{
			return uciRemotingServer.CallMailboxWithPhone(mailboxId, phoneId);
		}

		public bool CallVoicemailWithNumber(string voicemailId, string originatingNumber)
		{
			return uciRemotingServer.CallVoicemailWithNumber(voicemailId, originatingNumber);
		}

		public bool CallVoicemailWithPhone(string voicemailId, string phoneId)
		{
			return uciRemotingServer.CallVoicemailWithPhone(voicemailId, phoneId);
		}

		public IList<IDictionary<string, object>> GetRedirectSettings(string typeRestriction, string orderProperty,
			string orderDirection)
		{
			return uciRemotingServer.GetRedirectSettings(typeRestriction, orderProperty, orderDirection);
		}

		/// <summary>
		/// The single-setting and list variants stay separate calls on the target; the list is not
		/// split into single calls here.
		/// </summary>
		public bool SetRedirectSetting(IDictionary<string, object> redirectSetting)
		{
			return uciRemotingServer.SetRedirectSetting(redirectSetting);
		}

		public bool SetRedirectSettings(IList<IDictionary<string, object>> redirectSettings)
		{
			return uciRemotingServer.SetRedirectSettings(redirectSettings);
		}

		/// <summary>
		/// The client reference is handed to the target as it was received, so any check of its
		/// type is the target's.
		/// </summary>
		public bool AttachClient(UciRemotingClient client)
		{
			return uciRemotingServer.AttachClient(client);
		}

		/// <summary>
		/// Returns nothing, so the caller learns of no outcome unless the target throws.
		/// </summary>
		public void DetachClient(UciRemotingClient client)
		{
			uciRemotingServer.DetachClient(client);
		}

		public bool KeepAlive(UciRemotingClient client)
		{
			return uciRemotingServer.KeepAlive(client);
		}

		/// <summary>
		/// Reports the state held by the target server; this object keeps no state apart from that
		/// reference.
		/// </summary>
		public bool GetConnectionState()
		{
			return uciRemotingServer.GetConnectionState();
		}
	}
}
