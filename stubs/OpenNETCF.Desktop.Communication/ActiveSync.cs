// Stand-in for ActiveSync on this PC (OpenNETCF.Desktop.Communication.ActiveSync): the installed
// version comes from ActiveSync's registry key; the docked device is the folder named by RAPI_DEVICE_DIR.
namespace OpenNETCF.Desktop.Communication
{
	using System;
	using System.Net;

	public delegate void IPAddrHandler(int ip);
	public delegate void RAPIConnectedHandler();

	public class ActiveSync
	{
		public enum ActiveSyncIcon
		{
			Yellow,
			Green
		}

		private string			m_Version;

		public event IPAddrHandler IPChange;

		internal ActiveSync(string version)
		{
			m_Version = version;
		}

		public string Version
		{
			get { return m_Version; }
		}

		public bool AutoConnect { get; set; }

		public ActiveSyncIcon Icon { get; set; }

		public static string IntToDottedIP(int ip)
		{
			return new IPAddress(BitConverter.GetBytes(ip)).ToString();
		}

		internal static int DottedIPToInt(string ip)
		{
			return BitConverter.ToInt32(IPAddress.Parse(ip).GetAddressBytes(), 0);
		}

		internal void OnIPChange(int ip)
		{
			IPAddrHandler handler = IPChange;
			if (handler != null)
			{
				handler(ip);
			}
		}
	}
}
