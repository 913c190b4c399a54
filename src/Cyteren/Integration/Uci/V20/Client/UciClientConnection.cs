/*
 * Callbacks that tell a UCI 2.0 client whether the service is available, and that ask it to reset.
 */
namespace Cyteren.Integration.Uci.V20.Client
{
	public interface UciClientConnection
	{
		void ReceiveServiceState(bool serviceAvailable);

		void Reset();
	}
}
