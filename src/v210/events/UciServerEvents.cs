using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v210.events
{
	public delegate void ReceiveCallStateDlg(IDictionary<string, object> callProperties);

	public delegate void ReceiveFaxStateDlg(IDictionary<string, object> faxProperties);

	/// <summary>
	/// The .NET events of the UCI server events.
	/// </summary>
	public interface UciServerEvents
	{
		event ReceiveCallStateDlg ReceiveCallState;

		event ReceiveFaxStateDlg ReceiveFaxState;
	}
}
