/*
 * Wraps another UciServer and writes a debug log entry before and after each forwarded request,
 * with an arrow showing direction, so the exchange between the UCI proxy and the remoting server
 * can be traced. Every method passes its arguments through unchanged and returns the inner result
 * as is. When the inner call throws, the exception propagates and no response entry is written, so
 * a request entry with no matching response marks a failed call. KeepAlive is forwarded without
 * any log entry.
 */
using de.cyteren.integration.uci.net.v21.remoting.commons;
using log4net;
using Cyteren.Integration.Uci.V20.Server;
using Cyteren.Validate;
using System;
using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
    /// <summary>
    /// Logging decorator for the UCI remoting objects.
    /// </summary>
    public class UciServerLoggingDecorator : UciServer, UciServerConnection, UciServerCommunicationCall, UciServerCommunicationFax
    {
        /// <summary>
        /// One static logger serves the whole class, and its debug level decides whether any of the
        /// entries below are produced.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UciServerLoggingDecorator));

        private UciServer uciServer;

        public UciServerLoggingDecorator(UciServer uciServer)
        {
            // The wrapped server is checked once here, so each forwarded call can use it directly.
            Validate.NotNull(uciServer, "uciServer");
            this.uciServer = uciServer;
        }

        //
        // Calls
        // 

        public IList<string> GetCallIds()
        {
            log.Debug("GetCallIds: UCI Proxy  --->  UCI.NET Remoting # GetCallIs()");
            IList<string> callIds = uciServer.GetCallIds();
            // The id list is turned into text only when debug logging is on, because an argument
            // to DebugFormat is always evaluated, which would run ToStringUtils even when nothing
            // is written.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetCallIds: UCI Proxy  <---  UCI.NET Remoting # GetCallIds() : {0}", ToStringUtils.CallIdsToString(callIds));
            }
            return callIds;
        }

        public IDictionary<string, object> GetCallState(string callId)
        {
            log.DebugFormat("GetCallState: UCI Proxy  --->  UCI.NET Remoting # GetCallState(callId={0})", callId);
            IDictionary<string, object> callProperties = uciServer.GetCallState(callId);
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetCallState: UCI Proxy  <---  UCI.NET Remoting # GetCallState(...) : {0}", ToStringUtils.CallPropertiesToString(callProperties));
            }
            return callProperties;
        }

        public IList<string> GetPhoneIds()
        {
            log.Debug("GetPhoneIds: UCI Proxy  --->  UCI.NET Remoting # GetPhoneIds()");
            IList<string> phoneIds = uciServer.GetPhoneIds();
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetPhoneIds: UCI Proxy  <---  UCI.NET Remoting # GetPhoneIds() : {0}", ToStringUtils.PhoneIdsToString(phoneIds));
            }
            return phoneIds;
        }

        public bool HangupCall(string callId)
        {
            log.DebugFormat("HangupCall: UCI Proxy  --->  UCI.NET Remoting # HangupCall(callId={0})", callId);
            bool success = uciServer.HangupCall(callId);
            // A plain boolean is passed straight to DebugFormat, which formats only when debug is
            // enabled, so no guard is needed here.
            log.DebugFormat("HangupCall: UCI Proxy  <---  UCI.NET Remoting # HangupCall(...) : {0}", success);
            return success;
        }

        public string PlaceCall(string phoneNumber, string phoneId, string callId)
        {
            log.DebugFormat("PlaceCall: UCI Proxy  --->  UCI.NET Remoting # PlaceCallWithPhone(phoneNumber={0}, phoneId={1}, callId={2})", phoneNumber, phoneId, callId);
            string result = uciServer.PlaceCall(phoneNumber, phoneId, callId);
            log.DebugFormat("PlaceCall: UCI Proxy  <---  UCI.NET Remoting # PlaceCallWithPhone(...) : {0}", result);
            return result;
        }

        //
        // Faxes
        // 

        public IDictionary<String, Object> GetFaxState(string faxId)
        {
            log.DebugFormat("GetFaxState: UCI Proxy  --->  UCI.NET Remoting # GetFaxState(faxId={0})", faxId);
            IDictionary<String, Object> faxProperties = uciServer.GetFaxState(faxId);
            // The same guard as in GetCallIds applies: the property dictionary is converted to
            // text only when debug output will be written.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetFaxState: UCI Proxy  <---  UCI.NET Remoting # GetFaxState(...) : {0}", ToStringUtils.FaxPropertiesToString(faxProperties));
            }
            return faxProperties;
        }

        public string SendFax(string faxNumber, string faxId, string textFile, string pdfFile)
        {
            log.DebugFormat("SendFax: UCI Proxy  --->  UCI.NET Remoting # SendFax(faxNumber={0}, faxId={1}, textFile={2}, pdfFile={3})", faxNumber, faxId, textFile, pdfFile);
            string result = uciServer.SendFax(faxNumber, faxId, textFile, pdfFile);
            log.DebugFormat("SendFax: UCI Proxy  <---  UCI.NET Remoting # SendFax(...) : {0}", result);
            return result;
        }

        //
        // Conections
        // 

        public bool AttachClient(object client)
        {
            // The client is logged as a fixed placeholder, so the logger never formats or touches
            // the client object itself.
            log.Debug("AttachClient: UCI Proxy  --->  UCI.NET Remoting # AttachClient(client=<MarshalByRefObject>)");
            bool result = uciServer.AttachClient(client);
            log.DebugFormat("AttachClient: UCI Proxy  <---  UCI.NET Remoting # AttachClient(...) : {0}", result);
            return result;
        }

        public void DetachClient(object client)
        {
            log.Debug("DetachClient: UCI Proxy  --->  UCI.NET Remoting # DetachClient(client=<MarshalByRefObject>)");
            // DetachClient returns nothing, so only the request is logged.
            uciServer.DetachClient(client);
        }

        public bool KeepAlive(object client)
        {
            bool result = uciServer.KeepAlive(client);
            return result;
        }

        public bool GetServiceState()
        {
            log.Debug("GetServiceState: UCI Proxy  --->  UCI.NET Remoting # GetServiceState()");
            bool result = uciServer.GetServiceState();
            log.DebugFormat("GetServiceState: UCI Proxy  <---  UCI.NET Remoting # GetServiceState() : {0}", result);
            return result;
        }
    }
}
