using de.cyteren.integration.uci.net.v210.remoting.requests;
using de.cyteren.integration.uci.net.v210.requests;

namespace de.cyteren.integration.uci.net.v210.remoting
{
	/// <summary>
	/// The remoting server: all client requests and the connection requests.
	/// </summary>
	public interface UciRemotingServer : UciClientRequests, UciRemotingConnectionRequests
	{
	}
}
