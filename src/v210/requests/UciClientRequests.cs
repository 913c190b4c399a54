/*
 * Declares every request a UCI 2.1.0 client can make. These cover live calls and phones, placing
 * and hanging up calls, and sending faxes. They also cover reading and changing call, fax and
 * voicemail lists, mailboxes and redirect settings. Records come back as string-keyed property
 * dictionaries, or as lists of them for queries, so the interface carries no record types. The
 * logging server decorator and the provider delegate both implement all of it by forwarding each
 * member unchanged.
 */
using System;
using System.Collections.Generic;
using de.cyteren.integration.uci.net.v210.filetransfer;

namespace de.cyteren.integration.uci.net.v210.requests
{
	/// <summary>
	/// The requests a UCI 2.1.0 client can send to CYTEREN.
	/// </summary>
	public interface UciClientRequests
	{
		IList<string> GetCallIds();

		IDictionary<string, object> GetCallState(string callId);

		IList<string> GetPhoneIds();

		bool HangupCall(string callId);

		/// <summary>
		/// Two ways to start a call: here the calling side is named by a phone id, in the next
		/// method by an originating number.
		/// </summary>
		string PlaceCallWithPhone(string destinationNumber, string phoneId, string callId);

		string PlaceCallWithNumber(string destinationNumber, string originatingNumber, string callId);

		IDictionary<string, object> GetFaxState(string faxId);

		string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename);

		/// <summary>
		/// Each fax send exists with and without a FiletransferEventListener, in plain and Async
		/// forms, which makes four send methods.
		/// </summary>
		string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener);

		string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename);

		string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener);

		/// <summary>
		/// The three list queries return one property dictionary per record and share a shape. Each
		/// takes two DateTime bounds, string restrictions, a sort property and direction, and then
		/// two int counts.
		/// </summary>
		IList<IDictionary<string, object>> GetCallList(DateTime startBefore, DateTime startAfter, string directionRestriction,
			string resultRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit);

		bool DeleteCallListEntry(string callId);

		IList<IDictionary<string, object>> GetFaxList(DateTime receivedBefore, DateTime receivedAfter, string folderRestriction,
			string orderProperty, string orderDirection, int countOffset, int countLimit);

		string GetFaxFileUrl(string faxId);

		bool DeleteFaxListEntry(string faxId);

		bool MoveFaxListEntry(string faxId, string destinationFolder);

		IList<IDictionary<string, object>> GetVoicemailList(DateTime startBefore, DateTime startAfter, string mailboxRestriction,
			string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit);

		bool DeleteVoicemailListEntry(string voicemailId);

		bool MoveVoicemailListEntry(string voicemailId, string destinationFolder);

		string GetVoicemailFileUrl(string voicemailId);

		IList<IDictionary<string, object>> GetMailboxes();

		bool CallMailboxWithNumber(string mailboxId, string originatingNumber);

		bool CallMailboxWithPhone(string mailboxId, string phoneId);

		bool CallVoicemailWithNumber(string voicemailId, string originatingNumber);

		bool CallVoicemailWithPhone(string voicemailId, string phoneId);

		IList<IDictionary<string, object>> GetRedirectSettings(string typeRestriction, string orderProperty, string orderDirection);

		bool SetRedirectSetting(IDictionary<string, object> redirectSetting);

		bool SetRedirectSettings(IList<IDictionary<string, object>> redirectSettings);
	}
}
