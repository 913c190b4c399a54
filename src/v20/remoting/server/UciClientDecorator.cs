using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v20.remoting.server
{
    /// <summary>
    /// Interface to unify decorator implementations for UCI clients.
    /// </summary>
    public interface UciClientDecorator
    {
        /// <summary>
        /// Returns the wrapped client, so callers can unwrap any decorator the same way.
        /// </summary>
        object DecoratedClient {
            get;
        }
    }
}
