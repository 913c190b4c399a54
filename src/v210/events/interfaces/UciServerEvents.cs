/*
 * Joins the call and fax state callbacks into one server event receiver.
 */
namespace de.cyteren.integration.uci.net.v210.events.interfaces
{
	public interface UciServerEvents : UciCommunicationCallEvents, UciCommunicationFaxEvents
	{
	}
}
