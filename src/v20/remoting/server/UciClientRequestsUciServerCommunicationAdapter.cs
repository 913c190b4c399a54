/*
 * Lets UCI 2.1.0 client requests be used where a UCI 2.0 server communication interface is
 * expected. Each 2.0 method is forwarded to its 2.1.0 counterpart, and the result is returned
 * unchanged. Most methods keep their names, but PlaceCall and SendFax map to differently named
 * 2.1.0 methods.
 */
using System.Collections.Generic;
using Cyteren.Integration.Uci.V20.Server;
using Cyteren.Validate;
using de.cyteren.integration.uci.net.v210.requests;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
	/// <remarks>
	/// Adapter that makes the UCI 2.1.0 Client Requests behave like an UCI 2.0 Server for UCI 
	/// Remoting 2.0.
	/// </remarks>
	internal class UciClientRequestsUciServerCommunicationAdapter : UciServerCommunication
	{
		private UciClientRequests uciClientRequests;
		
		public UciClientRequestsUciServerCommunicationAdapter(UciClientRequests uciClientRequests)
		{
			Validate.NotNull(uciClientRequests, "uciClientRequests");
			this.uciClientRequests = uciClientRequests;
		}

		public IList<string> GetCallIds()
		{
			return uciClientRequests.GetCallIds();
		}

		public IDictionary<string, object> GetCallState(string callId)
		{
			return uciClientRequests.GetCallState(callId);
		}

		public IList<string> GetPhoneIds()
		{
			return uciClientRequests.GetPhoneIds();
		}

		public bool HangupCall(string callId)
		{
			return uciClientRequests.HangupCall(callId);
		}

		/// <summary>
		/// The 2.0 PlaceCall takes a phone id, so it maps to PlaceCallWithPhone with the arguments
		/// in the same order.
		/// </summary>
		public string PlaceCall(string phoneNumber, string phoneId, string callId)
		{
			return uciClientRequests.PlaceCallWithPhone(phoneNumber, phoneId, callId);
		}

		public IDictionary<string, object> GetFaxState(string faxId)
		{
			return uciClientRequests.GetFaxState(faxId);
		}

		/// <summary>
		/// The 2.0 SendFax is routed to the 2.1.0 SendFaxAsync, so the returned string comes from
		/// the asynchronous send and not from the blocking SendFax.
		/// </summary>
		public string SendFax(string faxNumber, string faxId, string textFile, string pdfFile)
		{
			return uciClientRequests.SendFaxAsync(faxNumber, faxId, textFile, pdfFile);
		}
	}
}
