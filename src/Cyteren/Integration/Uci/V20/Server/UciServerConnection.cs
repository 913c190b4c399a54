/*
 * Lets a UCI 2.0 client, passed as an object, attach, detach, keep itself alive and read the
 * service state.
 */
namespace Cyteren.Integration.Uci.V20.Server
{
	public interface UciServerConnection
	{
		bool AttachClient(object client);

		void DetachClient(object client);

		bool KeepAlive(object client);

		bool GetServiceState();
	}
}
