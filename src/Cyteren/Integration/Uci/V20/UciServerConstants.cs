namespace Cyteren.Integration.Uci.V20
{
	/// <summary>
	/// Names under which the UCI 2.0 server is offered over IPC. All channel and port names differ
	/// from each other and from those of the 2.1 service.
	/// </summary>
	public static class UciServerConstants
	{
		public const string IpcObjectName = "uci.v200.server";

		public const string ChannelGuidToClient = "{5d1c3a5e-8f0b-4a8e-9b1e-2f7c6d4a9b01}";

		public const string IpcPortToClient = "cyteren.uci.net.v200";

		public const string ChannelGuidToTsp = "{a3e4f2d1-6c7b-4f3a-8d2e-1b9c0e5f7a02}";

		public const string IpcPortToTsp = "cyteren.uci.net.v200.tsp";
	}
}
