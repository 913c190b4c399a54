/*
 * Lets a remoting client attach, detach, keep itself alive and ask for the connection state.
 */
namespace de.cyteren.integration.uci.net.v210.remoting.requests
{
	public interface UciRemotingConnectionRequests
	{
		bool AttachClient(UciRemotingClient client);

		void DetachClient(UciRemotingClient client);

		bool KeepAlive(UciRemotingClient client);

		bool GetConnectionState();
	}
}
