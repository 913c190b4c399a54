/*
 * UCI 2.0 call requests: list call and phone ids, read the state of a call, hang up, and place a
 * call.
 */
using System.Collections.Generic;

namespace Cyteren.Integration.Uci.V20.Server
{
	public interface UciServerCommunicationCall
	{
		IList<string> GetCallIds();

		IDictionary<string, object> GetCallState(string callId);

		IList<string> GetPhoneIds();

		bool HangupCall(string callId);

		string PlaceCall(string phoneNumber, string phoneId, string callId);
	}
}
