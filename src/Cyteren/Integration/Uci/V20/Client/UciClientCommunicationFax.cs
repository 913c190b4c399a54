/*
 * Callback that gives a UCI 2.0 client the state of one fax as a property dictionary.
 */
using System.Collections.Generic;

namespace Cyteren.Integration.Uci.V20.Client
{
	public interface UciClientCommunicationFax
	{
		void ReceiveFaxState(IDictionary<string, object> faxProperties);
	}
}
