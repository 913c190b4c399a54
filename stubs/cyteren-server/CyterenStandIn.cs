// Stand-in for the CYTEREN server: the telephony state, seeded from the data file and kept in
// memory, and the requests of a UCI.NET client computed on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Cyteren.StandIn
{
	internal class CyterenStandIn
	{
		private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";

		private readonly int port;
		private readonly Action<string, IDictionary<string, object>> push;
		private readonly Dictionary<string, List<IDictionary<string, object>>> entries = new Dictionary<string, List<IDictionary<string, object>>>();
		private readonly Dictionary<string, IDictionary<string, object>> activeCalls = new Dictionary<string, IDictionary<string, object>>();
		private readonly Dictionary<string, IDictionary<string, object>> faxes = new Dictionary<string, IDictionary<string, object>>();
		private int lastId;

		internal CyterenStandIn(string[] dataLines, int port, Action<string, IDictionary<string, object>> push)
		{
			this.port = port;
			this.push = push;
			foreach (string kind in new[] { "phone", "mailbox", "call", "fax", "voicemail", "redirect" })
			{
				entries[kind] = new List<IDictionary<string, object>>();
			}
			foreach (string line in dataLines.Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")))
			{
				string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Dictionary<string, object> entry = new Dictionary<string, object>();
				foreach (string[] property in parts.Skip(1).Select(part => part.Split(new[] { '=' }, 2)))
				{
					DateTime time;
					entry[property[0]] = DateTime.TryParseExact(property[1], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
						? (object)time : property[1];
				}
				entries[parts[0]].Add(entry);
			}
		}

		/// <summary>Runs the request of that name with the given arguments.</summary>
		internal object Handle(string name, object[] arguments)
		{
			return GetType().GetMethods().Single(method => method.Name == name && method.GetParameters().Length == arguments.Length)
				.Invoke(this, arguments);
		}

		// Calls

		public IList<string> GetPhoneIds()
		{
			lock (this)
			{
				return entries["phone"].Select(phone => (string)phone["id"]).ToList();
			}
		}

		public string PlaceCallWithPhone(string destinationNumber, string phoneId, string callId)
		{
			lock (this)
			{
				return PlaceCall(Find("phone", "id", phoneId), destinationNumber, callId, null);
			}
		}

		public string PlaceCallWithNumber(string destinationNumber, string originatingNumber, string callId)
		{
			lock (this)
			{
				return PlaceCall(Find("phone", "number", originatingNumber), destinationNumber, callId, null);
			}
		}

		public IList<string> GetCallIds()
		{
			lock (this)
			{
				return activeCalls.Keys.ToList();
			}
		}

		public IDictionary<string, object> GetCallState(string callId)
		{
			lock (this)
			{
				return activeCalls.ContainsKey(callId) ? Copy(activeCalls[callId]) : null;
			}
		}

		public bool HangupCall(string callId)
		{
			lock (this)
			{
				IDictionary<string, object> call;
				if (!activeCalls.TryGetValue(callId, out call))
				{
					return false;
				}
				activeCalls.Remove(callId);
				call["state"] = "ended";
				call["result"] = "answered";
				entries["call"].Add(call);
				push("ReceiveCallState", Copy(call));
				return true;
			}
		}

		// Faxes

		public string SendFax(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			faxId = StartFax(faxNumber, faxId, textFilename, pdfFilename);
			FinishFax(faxId);
			return faxId;
		}

		public string SendFaxAsync(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			faxId = StartFax(faxNumber, faxId, textFilename, pdfFilename);
			ThreadPool.QueueUserWorkItem(state => FinishFax(faxId));
			return faxId;
		}

		public IDictionary<string, object> GetFaxState(string faxId)
		{
			lock (this)
			{
				return faxes.ContainsKey(faxId) ? Copy(faxes[faxId]) : null;
			}
		}

		// Call, fax and voicemail lists

		public IList<IDictionary<string, object>> GetCallList(DateTime startBefore, DateTime startAfter, string directionRestriction,
			string resultRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return Query("call", "start", startBefore, startAfter, new[] { "direction", directionRestriction, "result", resultRestriction },
				orderProperty, orderDirection, countOffset, countLimit);
		}

		public bool DeleteCallListEntry(string callId)
		{
			return Delete("call", callId);
		}

		public IList<IDictionary<string, object>> GetFaxList(DateTime receivedBefore, DateTime receivedAfter, string folderRestriction,
			string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return Query("fax", "received", receivedBefore, receivedAfter, new[] { "folder", folderRestriction },
				orderProperty, orderDirection, countOffset, countLimit);
		}

		public string GetFaxFileUrl(string faxId)
		{
			return FileUrl("fax", faxId);
		}

		public bool DeleteFaxListEntry(string faxId)
		{
			return Delete("fax", faxId);
		}

		public bool MoveFaxListEntry(string faxId, string destinationFolder)
		{
			return Move("fax", faxId, destinationFolder);
		}

		public IList<IDictionary<string, object>> GetVoicemailList(DateTime startBefore, DateTime startAfter, string mailboxRestriction,
			string folderRestriction, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			return Query("voicemail", "start", startBefore, startAfter, new[] { "mailbox", mailboxRestriction, "folder", folderRestriction },
				orderProperty, orderDirection, countOffset, countLimit);
		}

		public bool DeleteVoicemailListEntry(string voicemailId)
		{
			return Delete("voicemail", voicemailId);
		}

		public bool MoveVoicemailListEntry(string voicemailId, string destinationFolder)
		{
			return Move("voicemail", voicemailId, destinationFolder);
		}

		public string GetVoicemailFileUrl(string voicemailId)
		{
			return FileUrl("voicemail", voicemailId);
		}

		// Mailboxes

		public IList<IDictionary<string, object>> GetMailboxes()
		{
			lock (this)
			{
				return entries["mailbox"].Select(Copy).ToList();
			}
		}

		public bool CallMailboxWithNumber(string mailboxId, string originatingNumber)
		{
			return CallMailbox(mailboxId, null, Find("phone", "number", originatingNumber));
		}

		public bool CallMailboxWithPhone(string mailboxId, string phoneId)
		{
			return CallMailbox(mailboxId, null, Find("phone", "id", phoneId));
		}

		public bool CallVoicemailWithNumber(string voicemailId, string originatingNumber)
		{
			return CallVoicemail(voicemailId, Find("phone", "number", originatingNumber));
		}

		public bool CallVoicemailWithPhone(string voicemailId, string phoneId)
		{
			return CallVoicemail(voicemailId, Find("phone", "id", phoneId));
		}

		// Redirect settings

		public IList<IDictionary<string, object>> GetRedirectSettings(string typeRestriction, string orderProperty, string orderDirection)
		{
			return Query("redirect", null, DateTime.MaxValue, DateTime.MinValue, new[] { "type", typeRestriction },
				orderProperty, orderDirection, 0, int.MaxValue);
		}

		public bool SetRedirectSetting(IDictionary<string, object> redirectSetting)
		{
			lock (this)
			{
				if (redirectSetting == null || !redirectSetting.ContainsKey("type"))
				{
					return false;
				}
				entries["redirect"].RemoveAll(setting => Equals(setting["type"], redirectSetting["type"]));
				entries["redirect"].Add(Copy(redirectSetting));
				return true;
			}
		}

		public bool SetRedirectSettings(IList<IDictionary<string, object>> redirectSettings)
		{
			bool allSet = true;
			foreach (IDictionary<string, object> redirectSetting in redirectSettings)
			{
				allSet &= SetRedirectSetting(redirectSetting);
			}
			return allSet;
		}

		// Helpers

		private string PlaceCall(IDictionary<string, object> phone, string destinationNumber, string callId, string voicemailId)
		{
			if (phone == null)
			{
				return null;
			}
			if (string.IsNullOrEmpty(callId))
			{
				callId = NewId("call-");
			}
			Dictionary<string, object> call = new Dictionary<string, object>
			{
				{ "id", callId }, { "phone", phone["id"] }, { "number", destinationNumber }, { "direction", "outgoing" },
				{ "state", "connected" }, { "start", DateTime.Now }
			};
			if (voicemailId != null)
			{
				call["voicemail"] = voicemailId;
			}
			activeCalls[callId] = call;
			push("ReceiveCallState", Copy(call));
			return callId;
		}

		private bool CallMailbox(string mailboxId, string voicemailId, IDictionary<string, object> phone)
		{
			lock (this)
			{
				IDictionary<string, object> mailbox = Find("mailbox", "id", mailboxId);
				return mailbox != null && PlaceCall(phone, (string)mailbox["number"], null, voicemailId) != null;
			}
		}

		private bool CallVoicemail(string voicemailId, IDictionary<string, object> phone)
		{
			IDictionary<string, object> voicemail = Find("voicemail", "id", voicemailId);
			return voicemail != null && CallMailbox((string)voicemail["mailbox"], voicemailId, phone);
		}

		private string StartFax(string faxNumber, string faxId, string textFilename, string pdfFilename)
		{
			lock (this)
			{
				if (string.IsNullOrEmpty(faxId))
				{
					faxId = NewId("fax-");
				}
				Dictionary<string, object> fax = new Dictionary<string, object>
				{
					{ "id", faxId }, { "number", faxNumber }, { "text", textFilename }, { "pdf", pdfFilename }, { "state", "sending" }
				};
				faxes[faxId] = fax;
				push("ReceiveFaxState", Copy(fax));
				return faxId;
			}
		}

		private void FinishFax(string faxId)
		{
			// The transfer takes a moment, so the sending state can be seen.
			Thread.Sleep(500);
			lock (this)
			{
				IDictionary<string, object> fax = faxes[faxId];
				fax["state"] = "sent";
				entries["fax"].Add(new Dictionary<string, object>
				{
					{ "id", faxId }, { "received", DateTime.Now }, { "folder", "sent" }, { "number", fax["number"] }, { "file", faxId + ".pdf" }
				});
				push("ReceiveFaxState", Copy(fax));
			}
		}

		/// <summary>
		/// The entries of a kind whose time lies between the bounds and that match each non-empty
		/// restriction (given as property, value pairs), ordered, then the window of offset and limit.
		/// </summary>
		private IList<IDictionary<string, object>> Query(string kind, string timeProperty, DateTime before, DateTime after,
			string[] restrictions, string orderProperty, string orderDirection, int countOffset, int countLimit)
		{
			lock (this)
			{
				IEnumerable<IDictionary<string, object>> result = entries[kind].Where(entry => timeProperty == null
					|| (DateTime)entry[timeProperty] < before && (DateTime)entry[timeProperty] > after);
				for (int i = 0; i < restrictions.Length; i += 2)
				{
					string property = restrictions[i], value = restrictions[i + 1];
					if (!string.IsNullOrEmpty(value))
					{
						result = result.Where(entry => Equals(Value(entry, property), value));
					}
				}
				if (!string.IsNullOrEmpty(orderProperty))
				{
					bool descending = orderDirection != null && orderDirection.StartsWith("desc", StringComparison.OrdinalIgnoreCase);
					result = descending ? result.OrderByDescending(entry => Value(entry, orderProperty))
						: result.OrderBy(entry => Value(entry, orderProperty));
				}
				return result.Skip(countOffset).Take(countLimit).Select(Copy).ToList();
			}
		}

		private bool Delete(string kind, string id)
		{
			lock (this)
			{
				return entries[kind].Remove(Find(kind, "id", id));
			}
		}

		private bool Move(string kind, string id, string destinationFolder)
		{
			lock (this)
			{
				IDictionary<string, object> entry = Find(kind, "id", id);
				if (entry == null)
				{
					return false;
				}
				entry["folder"] = destinationFolder;
				return true;
			}
		}

		private string FileUrl(string kind, string id)
		{
			lock (this)
			{
				IDictionary<string, object> entry = Find(kind, "id", id);
				return entry == null ? null : string.Format("http://127.0.0.1:{0}/files/{1}", port, Value(entry, "file") ?? id);
			}
		}

		private IDictionary<string, object> Find(string kind, string property, string value)
		{
			lock (this)
			{
				return entries[kind].FirstOrDefault(entry => Equals(Value(entry, property), value));
			}
		}

		/// <summary>The prefix and the next number that no call, fax or entry holds as its id yet.</summary>
		private string NewId(string prefix)
		{
			string id;
			do
			{
				id = prefix + Interlocked.Increment(ref lastId);
			}
			while (activeCalls.ContainsKey(id) || faxes.ContainsKey(id) || entries.Values.Any(list => list.Any(entry => Equals(Value(entry, "id"), id))));
			return id;
		}

		private static object Value(IDictionary<string, object> entry, string property)
		{
			object value;
			return entry.TryGetValue(property, out value) ? value : null;
		}

		private static IDictionary<string, object> Copy(IDictionary<string, object> entry)
		{
			return new Dictionary<string, object>(entry);
		}
	}
}
