// Stand-in for the UCI.NET 2.1 client library: the service and proxy types the program uses.
using de.cyteren.integration.uci.net.v21.client.events;
using de.cyteren.integration.uci.net.v210.requests;

namespace de.cyteren.integration.uci.net.v21.client.events
{
	public delegate void ReceiveConnectionStateDlg(bool connectionState);
}

namespace de.cyteren.integration.uci.net.v21.client
{
	/// <summary>
	/// A connection to CYTEREN: its requests, its call and fax events and its connection state.
	/// </summary>
	public interface UciService : UciClientRequests, de.cyteren.integration.uci.net.v210.events.UciServerEvents
	{
		bool GetConnectionState();

		event ReceiveConnectionStateDlg ReceiveConnectionState;
	}

	/// <summary>
	/// A UciService that is opened and closed by its owner.
	/// </summary>
	public interface UciProxyWithEvents : UciService
	{
		void OpenAsync();

		void Close();
	}
}
