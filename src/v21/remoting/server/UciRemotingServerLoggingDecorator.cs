/*
 * Wraps a UCI remoting server, logging each request on its way in and each answer on its way out.
 * Arguments and results are forwarded unchanged. Every method follows the same three steps: a
 * debug line marked ---> with the arguments, the call to the wrapped server, then a line marked
 * <--- with the result. Nothing is caught, so when the wrapped server throws, only the request
 * line is written and the exception reaches the caller as it is. Lists and dictionaries are turned
 * into text only when debug logging is on; plain values go straight to DebugFormat.
 */
using System;
using System.Collections.Generic;
using de.cyteren.integration.uci.net.v21.remoting.commons;
using de.cyteren.integration.uci.net.v210.filetransfer;
using de.cyteren.integration.uci.net.v210.remoting;
using log4net;
using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
	/// <summary>
	/// Logging decorator for the UCI remoting server: logs each request in and its answer out.
	/// </summary>
	internal class UciRemotingServerLoggingDecorator : UciRemotingServer
	{
		/// <summary>
		/// One logger is shared by all instances and named after this class. Log4net settings in
		/// the program's configuration can therefore enable or silence these lines by that name.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(UciRemotingServerLoggingDecorator));

		/// <summary>
		/// The server that every request is forwarded to; it is set once in the constructor and
		/// never replaced.
		/// </summary>
		private UciRemotingServer uciRemotingServer;

		internal UciRemotingServerLoggingDecorator(UciRemotingServer uciRemotingServer)
		{
			// Fails at construction on null, so no forwarding method needs its own check.
			Validate.NotNull(uciRemotingServer, "uciRemotingServer");
			this.uciRemotingServer = uciRemotingServer;
		}

		public IList<string> GetCallIds()
		{
			// Plain Debug with fixed text, because there are no arguments to format.
			log.Debug("GetCallIds: UCI Remoting Client  --->  UCI.NET Remoting # GetCallIds()");
			IList<string> result = uciRemotingServer.GetCallIds();
			// The guard keeps the join over every id from running when debug is off. DebugFormat
			// alone would still build the argument text first, because the text is an argument.
			if (log.IsDebugEnabled)
			{
				// Ids are shown as [a, b]. An empty list shows as [] and a null result as null, so
				// the two can be told apart in the log.
				log.DebugFormat("GetCallIds: UCI Remoting Client  <---  UCI.NET Remoting # GetCallIds(...) : {0}", ToStringUtils.CallIdsToString(result));
			}
			return result;
		}

		public IDictionary<string, object> GetCallState(string callId)
		{
			// string.Format writes a null callId as nothing, so the line reads callId= for null
			// and for the empty string alike.
			log.DebugFormat("GetCallState: UCI Remoting Client  --->  UCI.NET Remoting # GetCallState(callId={0})", callId);
			// The wrapped server's answer is kept in result so that it can be logged before it is
			// returned.
			IDictionary<string, object> result = uciRemotingServer.GetCallState(callId);
			if (log.IsDebugEnabled)
			{
				// The call's properties are printed in full, one key=value pair per entry.
				log.DebugFormat("GetCallState: UCI Remoting Client  <---  UCI.NET Remoting # GetCallState(...) : {0}", ToStringUtils.CallPropertiesToString(result));
			}
			return result;
		}

		public IList<string> GetPhoneIds()
		{
			log.Debug("GetPhoneIds: UCI Remoting Client  --->  UCI.NET Remoting # GetPhoneIds()");
			IList<string> result = uciRemotingServer.GetPhoneIds();
			if (log.IsDebugEnabled)
			{
				// Uses the same list format as GetCallIds, through PhoneIdsToString.
				log.DebugFormat("GetPhoneIds: UCI Remoting Client  <---  UCI.NET Remoting # GetPhoneIds(...) : {0}", ToStringUtils.PhoneIdsToString(result));
			}
			return result;
		}

		public bool HangupCall(string callId)
		{
			log.DebugFormat("HangupCall: UCI Remoting Client  --->  UCI.NET Remoting # HangupCall(callId={0})", callId);
			bool result = uciRemotingServer.HangupCall(callId);
			// A bool result appears as True or False; no guard is needed because no collection is
			// formatted.
			log.DebugFormat("HangupCall: UCI Remoting Client  <---  UCI.NET Remoting # HangupCall(...) : {0}", result);
			return result;
		}

		public string PlaceCallWithPhone(string destinationNumber, string phoneId, string callId)
		{
			// The arguments are logged in parameter order: destination, phone id, call id.
			log.DebugFormat("PlaceCallWithPhone: UCI Remoting Client  --->  UCI.NET Remoting # PlaceCallWithPhone(destinationNumber={0}, phoneId={1}, callId={2})", destinationNumber, phoneId, callId);
			string result = uciRemotingServer.PlaceCallWithPhone(destinationNumber, phoneId, callId);
			// The returned string is logged as given; a null result shows as an empty value.
			log.DebugFormat("PlaceCallWithPhone: UCI Remoting Client  <---  UCI.NET Remoting # PlaceCallWithPhone(...) : {0}", result);
			return result;
		}

		public string PlaceCallWithNumber(string destinationNumber, string originatingNumber, string callId)
		{
			// Works like PlaceCallWithPhone, but the second value logged is the originating number
			// instead of a phone id.
			log.DebugFormat("PlaceCallWithNumber: UCI Remoting Client  --->  UCI.NET Remoting # PlaceCallWithNumber(destinationNumber={0}, originatingNumber={1}, callId={2})", destinationNumber, originatingNumber, callId);
			string result = uciRemotingServer.PlaceCallWithNumber(destinationNumber, originatingNumber, callId);
			log.DebugFormat("PlaceCallWithNumber: UCI Remoting Client  <---  UCI.NET Remoting # PlaceCallWithNumber(...) : {0}", result);
			return result;
		}

		public IDictionary<string, object> GetFaxState(string faxId)
		{
			log.DebugFormat("GetFaxState: UCI Remoting Client  --->  UCI.NET Remoting # GetFaxState(faxId={0})", faxId);
			IDictionary<string, object> result = uciRemotingServer.GetFaxState(faxId);
			if (log.IsDebugEnabled)
			{
				// Fax properties use the same {key=value} form as call properties.
				log.DebugFormat("GetFaxState: UCI Remoting Client  <---  UCI.NET Remoting # GetFaxState(...) : {0}", ToStringUtils.FaxPropertiesToString(result));
			}
			return result;
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			// The four-argument overload. File names are logged as they were passed and are
			// neither checked nor opened here.
			log.DebugFormat("SendFax: UCI Remoting Client  --->  UCI.NET Remoting # SendFax(faxNumber={0}, faxId={1}, textFilename={2}, pdfFilename={3})", faxNumber, faxId, textFilename, pdfFilename);
			string result = uciRemotingServer.SendFax(faxNumber, faxId, textFilename, pdfFilename);
			log.DebugFormat("SendFax: UCI Remoting Client  <---  UCI.NET Remoting # SendFax(...) : {0}", result);
			return result;
		}

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener)
		{
			// The listener goes through DebugFormat as an object, so the log shows its ToString.
			// That is the type name unless its class overrides ToString.
			log.DebugFormat("SendFax: UCI Remoting Client  --->  UCI.NET Remoting # SendFax(faxNumber={0}, faxId={1}, textFilename={2}, pdfFilename={3}, listener={4})", faxNumber, faxId, textFilename, pdfFilename, listener);
			// The same listener object is passed on; the decorator neither wraps it nor logs its
			// events.
			string result = uciRemotingServer.SendFax(faxNumber, faxId, textFilename, pdfFilename, listener);
			log.DebugFormat("SendFax: UCI Remoting Client  <---  UCI.NET Remoting # SendFax(...) : {0}", result);
			return result;
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			// Logged the same way as SendFax. Only the method name in the text differs, which
			// keeps the two apart in the log.
			log.DebugFormat("SendFaxAsync: UCI Remoting Client  --->  UCI.NET Remoting # SendFaxAsync(faxNumber={0}, faxId={1}, textFilename={2}, pdfFilename={3})", faxNumber, faxId, textFilename, pdfFilename);
			string result = uciRemotingServer.SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename);
			log.DebugFormat("SendFaxAsync: UCI Remoting Client  <---  UCI.NET Remoting # SendFaxAsync(...) : {0}", result);
			return result;
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename, FiletransferEventListener listener)
		{
			// As with SendFax, the listener is logged through its ToString and forwarded as it is.
			log.DebugFormat("SendFaxAsync: UCI Remoting Client  --->  UCI.NET Remoting # SendFaxAsync(faxNumber={0}, faxId={1}, textFilename={2}, pdfFilename={3}, listener={4})", faxNumber, faxId, textFilename, pdfFilename, listener);
			string result = uciRemotingServer.SendFaxAsync(faxNumber, faxId, textFilename, pdfFilename, listener);
			log.DebugFormat("SendFaxAsync: UCI Remoting Client  <---  UCI.NET Remoting # SendFaxAsync(...) : {0}", result);
			return result;
		}

		public IList<IDictionary<string, object>> GetCallList(DateTime startBefore, DateTime startAfter, string directionRestriction, string resultRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			// All eight arguments are logged in parameter order, with both time bounds first.
			log.DebugFormat("GetCallList: UCI Remoting Client  --->  UCI.NET Remoting # GetCallList(startBefore={0}, startAfter={1}, directionRestriction={2}, resultRestriction={3}, orderProperty={4}, orderDirection={5}, countOffset={6}, countLimit={7})", startBefore, startAfter, directionRestriction, resultRestriction, orderProperty, orderDirection, countOffset, countLimit);
			IList<IDictionary<string, object>> result = uciRemotingServer.GetCallList(startBefore, startAfter, directionRestriction, resultRestriction, orderProperty, orderDirection, countOffset, countLimit);
			if (log.IsDebugEnabled)
			{
				// Only the count is logged, not the records themselves: three records give 3
				// entries, an empty list gives 0 entries, and a null result shows as null.
				log.DebugFormat("GetCallList: UCI Remoting Client  <---  UCI.NET Remoting # GetCallList(...) : {0}", result == null ? "null" : result.Count + " entries");
			}
			return result;
		}

		public bool DeleteCallListEntry(string callId)
		{
			// A single id goes in and a bool comes out; it is logged like HangupCall.
			log.DebugFormat("DeleteCallListEntry: UCI Remoting Client  --->  UCI.NET Remoting # DeleteCallListEntry(callId={0})", callId);
			bool result = uciRemotingServer.DeleteCallListEntry(callId);
			log.DebugFormat("DeleteCallListEntry: UCI Remoting Client  <---  UCI.NET Remoting # DeleteCallListEntry(...) : {0}", result);
			return result;
		}

		public IList<IDictionary<string, object>> GetFaxList(DateTime receivedBefore, DateTime receivedAfter, string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			// Seven arguments here: fax lists take one restriction, the folder, where call lists
			// take two.
			log.DebugFormat("GetFaxList: UCI Remoting Client  --->  UCI.NET Remoting # GetFaxList(receivedBefore={0}, receivedAfter={1}, folderRestriction={2}, orderProperty={3}, orderDirection={4}, countOffset={5}, countLimit={6})", receivedBefore, receivedAfter, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
			IList<IDictionary<string, object>> result = uciRemotingServer.GetFaxList(receivedBefore, receivedAfter, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
			if (log.IsDebugEnabled)
			{
				// As with GetCallList, the answer is reduced to its count.
				log.DebugFormat("GetFaxList: UCI Remoting Client  <---  UCI.NET Remoting # GetFaxList(...) : {0}", result == null ? "null" : result.Count + " entries");
			}
			return result;
		}

		public string GetFaxFileUrl(string faxId)
		{
			// The returned URL string is logged in full.
			log.DebugFormat("GetFaxFileUrl: UCI Remoting Client  --->  UCI.NET Remoting # GetFaxFileUrl(faxId={0})", faxId);
			string result = uciRemotingServer.GetFaxFileUrl(faxId);
			log.DebugFormat("GetFaxFileUrl: UCI Remoting Client  <---  UCI.NET Remoting # GetFaxFileUrl(...) : {0}", result);
			return result;
		}

		public bool DeleteFaxListEntry(string faxId)
		{
			log.DebugFormat("DeleteFaxListEntry: UCI Remoting Client  --->  UCI.NET Remoting # DeleteFaxListEntry(faxId={0})", faxId);
			bool result = uciRemotingServer.DeleteFaxListEntry(faxId);
			log.DebugFormat("DeleteFaxListEntry: UCI Remoting Client  <---  UCI.NET Remoting # DeleteFaxListEntry(...) : {0}", result);
			return result;
		}

		public bool MoveFaxListEntry(string faxId, string destinationFolder)
		{
			// Both the fax id and the destination folder are logged before the move is forwarded.
			log.DebugFormat("MoveFaxListEntry: UCI Remoting Client  --->  UCI.NET Remoting # MoveFaxListEntry(faxId={0}, destinationFolder={1})", faxId, destinationFolder);
			bool result = uciRemotingServer.MoveFaxListEntry(faxId, destinationFolder);
			log.DebugFormat("MoveFaxListEntry: UCI Remoting Client  <---  UCI.NET Remoting # MoveFaxListEntry(...) : {0}", result);
			return result;
		}

		public IList<IDictionary<string, object>> GetVoicemailList(DateTime startBefore, DateTime startAfter, string mailboxRestriction, string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			// Eight arguments, as for GetCallList, with mailbox and folder restrictions in place
			// of direction and result.
			log.DebugFormat("GetVoicemailList: UCI Remoting Client  --->  UCI.NET Remoting # GetVoicemailList(startBefore={0}, startAfter={1}, mailboxRestriction={2}, folderRestriction={3}, orderProperty={4}, orderDirection={5}, countOffset={6}, countLimit={7})", startBefore, startAfter, mailboxRestriction, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
			IList<IDictionary<string, object>> result = uciRemotingServer.GetVoicemailList(startBefore, startAfter, mailboxRestriction, folderRestriction, orderProperty, orderDirection, countOffset, countLimit);
			if (log.IsDebugEnabled)
			{
				// Count only, as for the other list queries.
				log.DebugFormat("GetVoicemailList: UCI Remoting Client  <---  UCI.NET Remoting # GetVoicemailList(...) : {0}", result == null ? "null" : result.Count + " entries");
			}
			return result;
		}

		public bool DeleteVoicemailListEntry(string voicemailId)
		{
			log.DebugFormat("DeleteVoicemailListEntry: UCI Remoting Client  --->  UCI.NET Remoting # DeleteVoicemailListEntry(voicemailId={0})", voicemailId);
			bool result = uciRemotingServer.DeleteVoicemailListEntry(voicemailId);
			log.DebugFormat("DeleteVoicemailListEntry: UCI Remoting Client  <---  UCI.NET Remoting # DeleteVoicemailListEntry(...) : {0}", result);
			return result;
		}

		public bool MoveVoicemailListEntry(string voicemailId, string destinationFolder)
		{
			// Logs the voicemail id and the destination folder, then the bool answer.
			log.DebugFormat("MoveVoicemailListEntry: UCI Remoting Client  --->  UCI.NET Remoting # MoveVoicemailListEntry(voicemailId={0}, destinationFolder={1})", voicemailId, destinationFolder);
			bool result = uciRemotingServer.MoveVoicemailListEntry(voicemailId, destinationFolder);
			log.DebugFormat("MoveVoicemailListEntry: UCI Remoting Client  <---  UCI.NET Remoting # MoveVoicemailListEntry(...) : {0}", result);
			return result;
		}

		public string GetVoicemailFileUrl(string voicemailId)
		{
			log.DebugFormat("GetVoicemailFileUrl: UCI Remoting Client  --->  UCI.NET Remoting # GetVoicemailFileUrl(voicemailId={0})", voicemailId);
			string result = uciRemotingServer.GetVoicemailFileUrl(voicemailId);
			log.DebugFormat("GetVoicemailFileUrl: UCI Remoting Client  <---  UCI.NET Remoting # GetVoicemailFileUrl(...) : {0}", result);
			return result;
		}

		public IList<IDictionary<string, object>> GetMailboxes()
		{
			// There are no arguments, so the request line is fixed text; the answer is again
			// reduced to a count.
			log.Debug("GetMailboxes: UCI Remoting Client  --->  UCI.NET Remoting # GetMailboxes()");
			IList<IDictionary<string, object>> result = uciRemotingServer.GetMailboxes();
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("GetMailboxes: UCI Remoting Client  <---  UCI.NET Remoting # GetMailboxes(...) : {0}", result == null ? "null" : result.Count + " entries");
			}
			return result;
		}

		public bool CallMailboxWithNumber(string mailboxId, string originatingNumber)
		{
			// The four CallMailbox and CallVoicemail methods share one pattern: an id plus either
			// an originating number or a phone id, and a bool answer.
			log.DebugFormat("CallMailboxWithNumber: UCI Remoting Client  --->  UCI.NET Remoting # CallMailboxWithNumber(mailboxId={0}, originatingNumber={1})", mailboxId, originatingNumber);
			bool result = uciRemotingServer.CallMailboxWithNumber(mailboxId, originatingNumber);
			log.DebugFormat("CallMailboxWithNumber: UCI Remoting Client  <---  UCI.NET Remoting # CallMailboxWithNumber(...) : {0}", result);
			return result;
		}

		public bool CallMailboxWithPhone(string mailboxId, string phoneId)
		{
			log.DebugFormat("CallMailboxWithPhone: UCI Remoting Client  --->  UCI.NET Remoting # CallMailboxWithPhone(mailboxId={0}, phoneId={1})", mailboxId, phoneId);
			bool result = uciRemotingServer.CallMailboxWithPhone(mailboxId, phoneId);
			log.DebugFormat("CallMailboxWithPhone: UCI Remoting Client  <---  UCI.NET Remoting # CallMailboxWithPhone(...) : {0}", result);
			return result;
		}

		public bool CallVoicemailWithNumber(string voicemailId, string originatingNumber)
		{
			log.DebugFormat("CallVoicemailWithNumber: UCI Remoting Client  --->  UCI.NET Remoting # CallVoicemailWithNumber(voicemailId={0}, originatingNumber={1})", voicemailId, originatingNumber);
			bool result = uciRemotingServer.CallVoicemailWithNumber(voicemailId, originatingNumber);
			log.DebugFormat("CallVoicemailWithNumber: UCI Remoting Client  <---  UCI.NET Remoting # CallVoicemailWithNumber(...) : {0}", result);
			return result;
		}

		public bool CallVoicemailWithPhone(string voicemailId, string phoneId)
		{
			log.DebugFormat("CallVoicemailWithPhone: UCI Remoting Client  --->  UCI.NET Remoting # CallVoicemailWithPhone(voicemailId={0}, phoneId={1})", voicemailId, phoneId);
			bool result = uciRemotingServer.CallVoicemailWithPhone(voicemailId, phoneId);
			log.DebugFormat("CallVoicemailWithPhone: UCI Remoting Client  <---  UCI.NET Remoting # CallVoicemailWithPhone(...) : {0}", result);
			return result;
		}

		public IList<IDictionary<string, object>> GetRedirectSettings(string typeRestriction, string orderProperty, string orderDirection)
		{
			// All three string arguments are logged; the answer list is logged by its count.
			log.DebugFormat("GetRedirectSettings: UCI Remoting Client  --->  UCI.NET Remoting # GetRedirectSettings(typeRestriction={0}, orderProperty={1}, orderDirection={2})", typeRestriction, orderProperty, orderDirection);
			IList<IDictionary<string, object>> result = uciRemotingServer.GetRedirectSettings(typeRestriction, orderProperty, orderDirection);
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("GetRedirectSettings: UCI Remoting Client  <---  UCI.NET Remoting # GetRedirectSettings(...) : {0}", result == null ? "null" : result.Count + " entries");
			}
			return result;
		}

		public bool SetRedirectSetting(IDictionary<string, object> redirectSetting)
		{
			// The dictionary is formatted through DebugFormat by its own ToString, not by
			// PropertiesToString. The line therefore shows that text instead of the key=value
			// pairs.
			log.DebugFormat("SetRedirectSetting: UCI Remoting Client  --->  UCI.NET Remoting # SetRedirectSetting(redirectSetting={0})", redirectSetting);
			bool result = uciRemotingServer.SetRedirectSetting(redirectSetting);
			log.DebugFormat("SetRedirectSetting: UCI Remoting Client  <---  UCI.NET Remoting # SetRedirectSetting(...) : {0}", result);
			return result;
		}

		public bool SetRedirectSettings(IList<IDictionary<string, object>> redirectSettings)
		{
			// The guard keeps the count from being read when debug is off. The input list is
			// logged only by its size, for example redirectSettings=2 entries.
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("SetRedirectSettings: UCI Remoting Client  --->  UCI.NET Remoting # SetRedirectSettings(redirectSettings={0})", redirectSettings == null ? "null" : redirectSettings.Count + " entries");
			}
			bool result = uciRemotingServer.SetRedirectSettings(redirectSettings);
			log.DebugFormat("SetRedirectSettings: UCI Remoting Client  <---  UCI.NET Remoting # SetRedirectSettings(...) : {0}", result);
			return result;
		}

		public bool AttachClient(UciRemotingClient client)
		{
			// The client is not written into the line; a fixed placeholder is written instead, so
			// logging makes no call on the client object.
			log.Debug("AttachClient: UCI Remoting Client  --->  UCI.NET Remoting # AttachClient(client=<MarshalByRefObject>)");
			bool result = uciRemotingServer.AttachClient(client);
			log.DebugFormat("AttachClient: UCI Remoting Client  <---  UCI.NET Remoting # AttachClient(...) : {0}", result);
			return result;
		}

		public void DetachClient(UciRemotingClient client)
		{
			// There is no result to log, so this is the one method in the class with a request
			// line and no answer line.
			log.Debug("DetachClient: UCI Remoting Client  --->  UCI.NET Remoting # DetachClient(client=<MarshalByRefObject>)");
			uciRemotingServer.DetachClient(client);
		}

		public bool KeepAlive(UciRemotingClient client)
		{
			// Logged like AttachClient, using the placeholder, followed by the bool answer.
			log.Debug("KeepAlive: UCI Remoting Client  --->  UCI.NET Remoting # KeepAlive(client=<MarshalByRefObject>)");
			bool result = uciRemotingServer.KeepAlive(client);
			log.DebugFormat("KeepAlive: UCI Remoting Client  <---  UCI.NET Remoting # KeepAlive(...) : {0}", result);
			return result;
		}

		public bool GetConnectionState()
		{
			// Reads the wrapped server's connection state and logs True or False before returning
			// it.
			log.Debug("GetConnectionState: UCI Remoting Client  --->  UCI.NET Remoting # GetConnectionState()");
			bool result = uciRemotingServer.GetConnectionState();
			log.DebugFormat("GetConnectionState: UCI Remoting Client  <---  UCI.NET Remoting # GetConnectionState(...) : {0}", result);
			return result;
		}
	}
}
