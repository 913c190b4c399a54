/*
 * Callback that gives a UCI 2.1.0 receiver the properties of one call.
 */
using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v210.events.interfaces
{
	public interface UciCommunicationCallEvents
	{
		void ReceiveCallState(IDictionary<string, object> callProperties);
	}
}
