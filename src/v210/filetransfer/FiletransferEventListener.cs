namespace de.cyteren.integration.uci.net.v210.filetransfer
{
	/// <summary>
	/// Listener a client passes along with a fax to follow its file transfer.
	/// </summary>
	public interface FiletransferEventListener
	{
	}
}
