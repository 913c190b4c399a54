/*
 * Callback that tells a remoting client whether its connection is available.
 */
namespace de.cyteren.integration.uci.net.v210.remoting.events.interfaces
{
	public interface UciRemotingConnectionEvents
	{
		void ReceiveConnectionState(bool connectionAvailable);
	}
}
