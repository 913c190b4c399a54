// Stand-in for the TSP Registry Service contract: only the members the program uses.
using System;

namespace Cyteren.TspRegistry.Contract
{
	/// <summary>
	/// The TSP Registry Service's remoting object, with which a win client registers itself.
	/// </summary>
	public interface IWinClientRegistrar
	{
		void RegisterClient(WinClientInformation client);

		void UnregisterClient(WinClientInformation client);
	}

	/// <summary>
	/// Who a registered win client is: its IPC port, its Windows user and its login ID.
	/// </summary>
	[Serializable]
	public class WinClientInformation
	{
		public string IpcPort { get; private set; }

		public string UserName { get; private set; }

		public string LoginId { get; private set; }

		public WinClientInformation(string ipcPort, string userName, string loginId)
		{
			IpcPort = ipcPort;
			UserName = userName;
			LoginId = loginId;
		}

		public override string ToString()
		{
			return string.Format("WinClientInformation(ipcPort={0}, userName={1}, loginId={2})", IpcPort, UserName, LoginId);
		}
	}

	public static class WinClientConstants
	{
		public const string ChannelGuidToWinClient = "{09dd6189-ff03-4344-9321-fff1b9b8bbdb}";

		public const string IpcPortForWinClient = "cyteren.winclient";

		public const string IpcAddressForWinClient = "ipc://cyteren.tspregistry/WinClientRegistrar";
	}
}
