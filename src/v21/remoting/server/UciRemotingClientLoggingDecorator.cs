/*
 * Wraps a UCI remoting client and writes a debug log line for each connection, call and fax event.
 * It then hands the event on unchanged to the wrapped client. The wrapped client is fixed at
 * construction and exposed through DecoratedClient, so code that holds only the decorator can
 * still reach it. Each event is logged before it is delegated, so it appears in the log even if
 * the wrapped client then throws.
 */
using System.Collections.Generic;
using de.cyteren.integration.uci.net.v21.remoting.commons;
using de.cyteren.integration.uci.net.v210.remoting;
using log4net;
using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
	/// <summary>
	/// Decorator for UCI remoting clients which logs all events from UCI.NET Remoting to the
	/// decorated remoting client.
	/// </summary>
	internal class UciRemotingClientLoggingDecorator : UciRemotingClientDecorator, UciRemotingClient
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UciRemotingClientLoggingDecorator));

		private UciRemotingClient uciRemotingClient;

		public UciRemotingClient DecoratedClient
		{
			get
			{
				return uciRemotingClient;
			}
		}

		internal UciRemotingClientLoggingDecorator(UciRemotingClient uciRemotingClient)
		{
			// Rejects null at construction, so every forwarding method can assume a client is
			// present.
			Validate.NotNull(uciRemotingClient, "uciRemotingClient");
			this.uciRemotingClient = uciRemotingClient;
		}

		public void ReceiveConnectionState(bool connectionAvailable)
		{
			log.DebugFormat("ReceiveConnectionState: UCI Remoting Client  <---  UCI.NET Remoting # "
				+ "ReceiveConnectionState(connectionAvailable={0})", connectionAvailable);
			uciRemotingClient.ReceiveConnectionState(connectionAvailable);
		}

		public void ReceiveCallState(IDictionary<string, object> callProperties)
		{
			// The guard keeps the walk over every dictionary entry from running when debug logging
			// is off. The formatting is an argument to DebugFormat, so without the guard it would
			// run before log4net could skip the line.
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("ReceiveCallState: UCI Remoting Client  <---  UCI.NET Remoting # "
					+ "ReceiveCallState(callProperties={0})", ToStringUtils.CallPropertiesToString(callProperties));
			}
			uciRemotingClient.ReceiveCallState(callProperties);
		}

		public void ReceiveFaxState(IDictionary<string, object> faxProperties)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("ReceiveFaxState: UCI Remoting Client  <---  UCI.NET Remoting # "
					+ "ReceiveFaxState(faxProperties={0})", ToStringUtils.FaxPropertiesToString(faxProperties));
			}
			uciRemotingClient.ReceiveFaxState(faxProperties);
		}
	}
}
