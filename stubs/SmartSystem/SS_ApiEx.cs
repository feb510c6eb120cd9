// Stand-in for the SmartSystems server API (Intermec.DeviceManagement.SmartSystem.SS_ApiEx).
// The server is the folder named by SMARTSYSTEMS_DIR: every *.xml file that appears in its events/
// folder is delivered to the callback as an event, and every action is appended to its actions.log.
namespace Intermec.DeviceManagement.SmartSystem
{
	using System;
	using System.IO;
	using System.Threading;

	public class SS_ApiEx
	{
		public delegate void Event_Callback(string HostName, string ComponentName, string szMsgId, string szAction, string szEventData, SS_ApiEx ssObj);

		private const UInt32		m_rcNOT_CONNECTED	= 1;
		private const UInt32		m_rcNO_HOST			= 2;

		private string				m_ComponentName;
		private Event_Callback		m_Callback;
		private byte[]				m_Key;
		private volatile string		m_ServerDir;	// null while not connected

		public SS_ApiEx(string componentName, object unused, Event_Callback callback)
		{
			m_ComponentName = componentName;
			m_Callback = callback;
		}

		// Keeps the key; the stand-in neither checks it nor grants anything.
		public void Init(byte[] key)
		{
			m_Key = key;
		}

		public UInt32 Connect(int timeout)
		{
			string dir = Environment.GetEnvironmentVariable("SMARTSYSTEMS_DIR");
			if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
			{
				return m_rcNOT_CONNECTED;
			}
			m_ServerDir = dir;
			Thread delivery = new Thread(() => DeliverEvents(dir));
			delivery.IsBackground = true;
			delivery.Start();
			return 0;
		}

		public void Disconnect()
		{
			m_ServerDir = null;
		}

		public UInt32 DoAction(string hostName, string action, string data, string component)
		{
			string dir = m_ServerDir;
			if (dir == null)
			{
				return m_rcNOT_CONNECTED;
			}
			if (string.IsNullOrEmpty(hostName))
			{
				return m_rcNO_HOST;
			}
			File.AppendAllText(Path.Combine(dir, "actions.log"), hostName + "\t" + action + "\t" + component + "\t" + data + "\n");
			return 0;
		}

		private void DeliverEvents(string dir)
		{
			string eventDir = Path.Combine(dir, "events");
			while (m_ServerDir == dir)
			{
				string[] files = Directory.Exists(eventDir) ? Directory.GetFiles(eventDir, "*.xml") : new string[0];
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					if (m_ServerDir != dir)
					{
						return;
					}
					try
					{
						m_Callback(Environment.MachineName, m_ComponentName, Path.GetFileName(file), "Event", File.ReadAllText(file), this);
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine(ex);
					}
					File.Delete(file);
				}
				Thread.Sleep(250);
			}
		}
	}
}
