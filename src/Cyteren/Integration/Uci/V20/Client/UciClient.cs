/*
 * Joins the UCI 2.0 connection, call and fax callbacks into one client contract.
 */
namespace Cyteren.Integration.Uci.V20.Client
{
	public interface UciClient : UciClientConnection, UciClientCommunicationCall, UciClientCommunicationFax
	{
	}
}
