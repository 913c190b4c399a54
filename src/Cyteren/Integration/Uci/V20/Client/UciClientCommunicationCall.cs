/*
 * Callback that gives a UCI 2.0 client the state of one call as a property dictionary.
 */
using System.Collections.Generic;

namespace Cyteren.Integration.Uci.V20.Client
{
	public interface UciClientCommunicationCall
	{
		void ReceiveCallState(IDictionary<string, object> callProperties);
	}
}
