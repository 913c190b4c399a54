/*
 * Presents one object with the full UciServer surface by splitting the work between two
 * collaborators. Call and fax operations go to the communication object, while client attach,
 * detach, keep-alive and service-state operations go to the connection object. Every method
 * forwards its arguments and returns the result unchanged, so results, nulls and exceptions all
 * come straight from those objects. The dispatcher keeps no state beyond the two references set in
 * the constructor.
 */
using de.cyteren.integration.uci.net.v21.remoting.commons;
using log4net;
using Cyteren.Integration.Uci.V20.Server;
using Cyteren.Validate;
using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{

    /// <summary>
    /// Dispatcher which supplies the UciServer interface, but actually dispatches the calls to
    /// the communication and connection objects.
    /// </summary>
    internal class UciServerDispatcher : UciServer, UciServerConnection, UciServerCommunicationCall, UciServerCommunicationFax
    {
        private UciServerCommunication uciServerCommunication;
        private UciServerConnection uciServerConnection;

        public UciServerDispatcher(UciServerCommunication uciServerCommunication, UciServerConnection uciServerConnection)
        {
            // Both collaborators are checked with Validate.NotNull, connection first, so the
            // forwarding methods can dereference them without further checks.
            Validate.NotNull(uciServerConnection, "uciServerConnection");
            Validate.NotNull(uciServerCommunication, "uciServerCommunication");
            this.uciServerConnection = uciServerConnection;
            this.uciServerCommunication = uciServerCommunication;
        }

        //
        // Calls
        // 

        public IList<string> GetCallIds()
        {
            // Call listing, call state, hang-up and placement all go to the communication object,
            // the same one that handles faxes.
            return uciServerCommunication.GetCallIds();
        }

        public IDictionary<string, object> GetCallState(string callId)
        {
            return uciServerCommunication.GetCallState(callId);
        }

        public IList<string> GetPhoneIds()
        {
            return uciServerCommunication.GetPhoneIds();
        }

        public bool HangupCall(string callId)
        {
            return uciServerCommunication.HangupCall(callId);
        }

        public string PlaceCall(string phoneNumber, string phoneId, string callId)
        {
            return uciServerCommunication.PlaceCall(phoneNumber, phoneId, callId);
        }

        //
        // Fax
        // 

        public IDictionary<string, object> GetFaxState(string faxId)
        {
            return uciServerCommunication.GetFaxState(faxId);
        }

        public string SendFax(string faxNumber, string faxId, string textFile, string pdfFile)
        {
            return uciServerCommunication.SendFax(faxNumber, faxId, textFile, pdfFile);
        }

        //
        // Connections
        // 

        public bool AttachClient(object client)
        {
            // The client object is passed on as received; recognising it again in later
            // DetachClient or KeepAlive calls is left to the connection object.
            return uciServerConnection.AttachClient(client);
        }

        public void DetachClient(object client)
        {
            uciServerConnection.DetachClient(client);
        }

        public bool KeepAlive(object client)
        {
            return uciServerConnection.KeepAlive(client);
        }

        public bool GetServiceState()
        {
            return uciServerConnection.GetServiceState();
        }
    }
}
