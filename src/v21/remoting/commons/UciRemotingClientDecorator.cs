using de.cyteren.integration.uci.net.v210.remoting;

namespace de.cyteren.integration.uci.net.v21.remoting.commons
{
	/// <summary>
	/// Interface to unify decorator implementations for UCI remoting clients.
	/// </summary>
	public interface UciRemotingClientDecorator
	{
		UciRemotingClient DecoratedClient
		{
			get;
		}
	}
}
