/*
 * Callback that gives a UCI 2.1.0 receiver the properties of one fax.
 */
using System.Collections.Generic;

namespace de.cyteren.integration.uci.net.v210.events.interfaces
{
	public interface UciCommunicationFaxEvents
	{
		void ReceiveFaxState(IDictionary<string, object> faxProperties);
	}
}
