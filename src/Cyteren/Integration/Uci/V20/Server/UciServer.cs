/*
 * Joins the UCI 2.0 server's connection requests with its call and fax requests.
 */
namespace Cyteren.Integration.Uci.V20.Server
{
	public interface UciServer : UciServerConnection, UciServerCommunication
	{
	}
}
