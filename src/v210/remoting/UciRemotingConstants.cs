namespace de.cyteren.integration.uci.net.v210.remoting
{
	public static class UciRemotingConstants
	{
		/// <summary>IPC port name at which 2.1 remoting clients reach the server.</summary>
		public const string IpcPortToClient = "cyteren.uci.net.v210";
	}
}
