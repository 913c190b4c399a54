/*
 * Groups the UCI 2.0 call requests and fax requests into one communication contract.
 */
namespace Cyteren.Integration.Uci.V20.Server
{
	public interface UciServerCommunication : UciServerCommunicationCall, UciServerCommunicationFax
	{
	}
}
