/*
 * Implements every client request by asking a provider for the current request target and
 * forwarding the call to it with the same arguments. The provider is asked on each call and the
 * target is never stored, so a swap of the provider's target takes effect from the next request.
 * Results and exceptions from the target pass back untouched. The class adds no checks, logging or
 * state of its own beyond the provider reference.
 */
using System;
using System.Collections.Generic;
using de.cyteren.integration.uci.net.v210.filetransfer;

namespace de.cyteren.integration.uci.net.v210.requests
{
	/// <summary>
	/// Client requests that ask the provider for the current client requests on every call and
	/// forward to them, so a change of the provider's requests is seen at once.
	/// </summary>
	public class UciClientRequestsProviderDelegate : UciClientRequests
	{
		/// <summary>
		/// The only state. It is fixed at construction, while the target the provider returns may
		/// change between calls.
		/// </summary>
		private UciClientRequestsProvider provider;

		/// <summary>
		/// The provider is stored as given, without a null check. A null provider shows up as a
		/// NullReferenceException at the first request, not here.
		/// </summary>
		public UciClientRequestsProviderDelegate(UciClientRequestsProvider provider)
		{
			this.provider = provider;
		}

		public IList<string> GetCallIds()
		{
			// Two steps per request: the provider lookup, then the call. If GetUciClientRequests
			// returns null, the call on it throws a NullReferenceException.
			return provider.GetUciClientRequests().GetCallIds();
		}

		public IDictionary<string, object> GetCallState(string callId)
		{
			// The lookup is repeated in each method instead of being shared, so two consecutive
			// requests may go to different targets.
			return provider.GetUciClientRequests().GetCallState(callId);
		}

		public IList<string> GetPhoneIds()
		{
			return provider.GetUciClientRequests().GetPhoneIds();
		}

		public bool HangupCall(string callId)
		{
			return provider.GetUciClientRequests().HangupCall(callId);
		}

		public string PlaceCallWithPhone(string destinationNumber, string phoneId, string callId)
		{
			// Arguments are passed on in the order they arrive; nothing is renamed or reordered
			// between the two interfaces.
			return provider.GetUciClientRequests().PlaceCallWithPhone(destinationNumber, phoneId, callId);
		}

		public string PlaceCallWithNumber(string destinationNumber, string originatingNumber, string callId)
		{
			return provider.GetUciClientRequests().PlaceCallWithNumber(destinationNumber, originatingNumber, callId);
		}

		public IDictionary<string, object> GetFaxState(string faxId)
		{
			return provider.GetUciClientRequests().GetFaxState(faxId);
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return provider.GetUciClientRequests().SendFax(faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener)
		{
			// The listener object is forwarded as it is, without wrapping.
			return provider.GetUciClientRequests().SendFax(faxNumber, faxId, textFilename, pdfFilename, listener);
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			return provider.GetUciClientRequests().SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename);
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener)
		{
			// Async variants are forwarded like the synchronous ones, and whatever the target
			// returns is returned directly.
			return provider.GetUciClientRequests().SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename, listener);
		}

		public IList<IDictionary<string, object>> GetCallList(DateTime startBefore, DateTime startAfter, string directionRestriction, string resultRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			// All eight list arguments, including countOffset and countLimit, pass through
			// unchanged, and no range is checked here.
			return provider.GetUciClientRequests().GetCallList(startBefore, startAfter, directionRestriction, resultRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}

		public bool DeleteCallListEntry(string callId)
		{
			return provider.GetUciClientRequests().DeleteCallListEntry(callId);
		}

		public IList<IDictionary<string, object>> GetFaxList(DateTime receivedBefore, DateTime receivedAfter, string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return provider.GetUciClientRequests().GetFaxList(receivedBefore, receivedAfter, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}

		public string GetFaxFileUrl(string faxId)
		{
			return provider.GetUciClientRequests().GetFaxFileUrl(faxId);
		}

		public bool DeleteFaxListEntry(string faxId)
		{
			return provider.GetUciClientRequests().DeleteFaxListEntry(faxId);
		}

		public bool MoveFaxListEntry(string faxId, string destinationFolder)
		{
			return provider.GetUciClientRequests().MoveFaxListEntry(faxId, destinationFolder);
		}

		public IList<IDictionary<string, object>> GetVoicemailList(DateTime startBefore, DateTime startAfter, string mailboxRestriction, string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			// Voicemail lists pass through the same way; any checks on these arguments are left to
			// the target.
			return provider.GetUciClientRequests().GetVoicemailList(startBefore, startAfter, mailboxRestriction, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
		}

		public bool DeleteVoicemailListEntry(string voicemailId)
		{
			return provider.GetUciClientRequests().DeleteVoicemailListEntry(voicemailId);
		}

		public bool MoveVoicemailListEntry(string voicemailId, string destinationFolder)
		{
			return provider.GetUciClientRequests().MoveVoicemailListEntry(voicemailId, destinationFolder);
		}

		public string GetVoicemailFileUrl(string voicemailId)
		{
			return provider.GetUciClientRequests().GetVoicemailFileUrl(voicemailId);
		}

		public IList<IDictionary<string, object>> GetMailboxes()
		{
			return provider.GetUciClientRequests().GetMailboxes();
		}

		public bool CallMailboxWithNumber(string mailboxId, string originatingNumber)
		{
			// The mailbox and voicemail call methods forward an id plus either a number or a phone
			// id, and return the target's bool.
			return provider.GetUciClientRequests().CallMailboxWithNumber(mailboxId, originatingNumber);
		}

		public bool CallMailboxWithPhone(string mailboxId, string phoneId)
		{
			return provider.GetUciClientRequests().CallMailboxWithPhone(mailboxId, phoneId);
		}

		public bool CallVoicemailWithNumber(string voicemailId, string originatingNumber)
		{
			return provider.GetUciClientRequests().CallVoicemailWithNumber(voicemailId, originatingNumber);
		}

		public bool CallVoicemailWithPhone(string voicemailId, string phoneId)
		{
			return provider.GetUciClientRequests().CallVoicemailWithPhone(voicemailId, phoneId);
		}

		public IList<IDictionary<string, object>> GetRedirectSettings(string typeRestriction, string orderProperty, string orderDirection)
		{
			return provider.GetUciClientRequests().GetRedirectSettings(typeRestriction, orderProperty, orderDirection);
		}

		public bool SetRedirectSetting(IDictionary<string, object> redirectSetting)
		{
			// A single setting is forwarded as the same dictionary object; this class does not
			// copy it.
			return provider.GetUciClientRequests().SetRedirectSetting(redirectSetting);
		}

		public bool SetRedirectSettings(IList<IDictionary<string, object>> redirectSettings)
		{
			// The list overload likewise goes through untouched, including a null list.
			return provider.GetUciClientRequests().SetRedirectSettings(redirectSettings);
		}
	}
}
