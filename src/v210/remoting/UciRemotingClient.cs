using de.cyteren.integration.uci.net.v210.remoting.events.interfaces;

namespace de.cyteren.integration.uci.net.v210.remoting
{
	/// <summary>
	/// A remoting client: receives the connection, call and fax events.
	/// </summary>
	public interface UciRemotingClient : de.cyteren.integration.uci.net.v210.events.interfaces.UciServerEvents, UciRemotingConnectionEvents
	{
	}
}
