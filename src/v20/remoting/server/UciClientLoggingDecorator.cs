/*
 * Wraps a UCI 2.0 client so that each event arriving from UCI.NET Remoting is written to a log4net
 * debug log and then passed on to the wrapped UCI Proxy, unchanged and in the same call. The
 * wrapped client is fixed at construction and exposed untyped through DecoratedClient. Each method
 * logs before it forwards, so the log line is written even when the wrapped client then fails.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using log4net;
using de.cyteren.integration.uci.net.v21.remoting.commons;
using Cyteren.Integration.Uci.V20.Client;
using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
	/// <summary>
	/// Decorator for UCI clients which logs all method calls from UCI.NET Remoting to the
	/// decorated UCI Proxy.
	/// </summary>
	public class UciClientLoggingDecorator : UciClientDecorator, UciClient
	{
		/// <summary>
		/// Target of every forwarded call; set once in the constructor and never null, because the
		/// constructor rejects null.
		/// </summary>
		private UciClient uciClient;
		
		public object DecoratedClient
		{
			get
			{
				return uciClient;
			}
		}

		public UciClientLoggingDecorator(Cyteren.Integration.Uci.V20.Client.UciClient uciClient)
		{
			Validate.NotNull(uciClient, "uciClient");
			this.uciClient = uciClient;
		}

		public void ReceiveServiceState(bool serviceAvailable)
		{
			log.DebugFormat("ReceiveServiceState: UCI Proxy  <---  UCI.NET Remoting # "
					+ "ReceiveServiceState(serviceAvailable={0})", serviceAvailable);
			this.uciClient.ReceiveServiceState(serviceAvailable);
		}
		
		public void Reset()
		{
			log.Debug("Reset: UCI Proxy  <---  UCI.NET Remoting # Reset()");
			this.uciClient.Reset();
		}
		
		public void ReceiveCallState(System.Collections.Generic.IDictionary<string, object> callProperties)
		{
			// The properties dictionary is turned into text only when debug logging is on, so the
			// formatting work is skipped when it is off; ReceiveServiceState and Reset log only a
			// bool or fixed text, so they call the logger without this check.
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("ReceiveCallState: UCI Proxy  <---  UCI.NET Remoting # "
					+ "ReceiveCallState(callProperties={0})", ToStringUtils.CallPropertiesToString(callProperties));
			}
			this.uciClient.ReceiveCallState(callProperties);
		}
		
		public void ReceiveFaxState(System.Collections.Generic.IDictionary<string, object> faxProperties)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("ReceiveFaxState: UCI Proxy  <---  UCI.NET Remoting # "
					+ "ReceiveFaxState(faxProperties={0})", ToStringUtils.FaxPropertiesToString(faxProperties));
			}
			this.uciClient.ReceiveFaxState(faxProperties);
		}
		
		/// <summary>
		/// One logger shared by all instances; as a static field it is initialized before any
		/// constructor runs, even though it is declared last.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(UciClientLoggingDecorator));
	}
}
