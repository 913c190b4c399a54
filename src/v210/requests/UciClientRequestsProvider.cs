namespace de.cyteren.integration.uci.net.v210.requests
{
	/// <summary>
	/// Supplies the client requests to use at the moment of a call.
	/// </summary>
	public interface UciClientRequestsProvider
	{
		UciClientRequests GetUciClientRequests();
	}
}
