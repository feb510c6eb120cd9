// Stand-in for ActiveSync's RAPI connection to a docked Windows CE device (OpenNETCF.Desktop.Communication.RAPI).
// The device is the folder named by RAPI_DEVICE_DIR: device.xml (one element whose attributes describe the
// device) is there while it is docked, files/ holds its file system, and what it runs and is told is logged there.
namespace OpenNETCF.Desktop.Communication
{
	using System;
	using System.IO;
	using System.Text;
	using System.Threading;
	using System.Xml;
	using Microsoft.Win32;

	public enum ProcessorArchitecture : short
	{
		Intel = 0,
		ARM = 5
	}

	public struct SYSTEM_INFO
	{
		public ProcessorArchitecture wProcessorArchitecture;
		public int dwProcessorType;
		public short wProcessorLevel;
		public short wProcessorRevision;
	}

	public struct OSVERSIONINFO
	{
		public int dwMajorVersion;
		public int dwMinorVersion;
		public int dwBuildNumber;
		public int dwPlatformId;
	}

	public class RAPIException : Exception
	{
		private int m_Win32Error;

		public RAPIException(string message, int win32Error) : base(message)
		{
			m_Win32Error = win32Error;
		}

		public int Win32Error
		{
			get { return m_Win32Error; }
		}
	}

	public class RAPI : IDisposable
	{
		private const string	m_AS_KEY		= "SOFTWARE\\Microsoft\\Windows CE Services";
		private const string	m_RAPI_SERVER	= "itcRapiServer.dll";

		private ActiveSync		m_ActiveSync;
		private volatile object	m_Watch;		// the running watcher's token; null when stopped

		public event RAPIConnectedHandler RAPIConnected;
		public event RAPIConnectedHandler RAPIDisconnected;

		public RAPI()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_AS_KEY))
			{
				if (key == null)
				{
					throw new RAPIException("ActiveSync is not installed", 2);
				}
				m_ActiveSync = new ActiveSync((string)key.GetValue("Version"));
			}
		}

		public ActiveSync ActiveSync
		{
			get { return m_ActiveSync; }
		}

		private static string DeviceDir
		{
			get { return Environment.GetEnvironmentVariable("RAPI_DEVICE_DIR") ?? ""; }
		}

		private static string DeviceXml
		{
			get { return Path.Combine(DeviceDir, "device.xml"); }
		}

		// Returns at once; a background thread raises the events as device.xml comes and goes.
		public void Connect(bool waitForInit, int timeoutSeconds)
		{
			// The waitForInit and timeoutSeconds arguments are ignored here, unlike the library's
			// Connect, which uses them to wait for the device to finish initializing and to fail
			// once the timeout passes.
			object watch = new object();
			m_Watch = watch;
			Thread watcher = new Thread(() => Watch(watch));
			watcher.IsBackground = true;
			watcher.Start();
		}

		// Stops the watching without waiting for the watcher, which may be inside a handler.
		public void Disconnect()
		{
			m_Watch = null;
		}

		public void Dispose()
		{
			Disconnect();
		}

		private void Watch(object watch)
		{
			bool docked = false;
			while (m_Watch == watch)
			{
				if (!docked && File.Exists(DeviceXml))
				{
					int ip;
					try
					{
						ip = ActiveSync.DottedIPToInt(Device().GetAttribute("IPAddress"));
					}
					catch (Exception ex) when (ex is XmlException || ex is RAPIException)
					{
						ip = 0;		// still being written, or gone again: look again
					}
					if (ip != 0)
					{
						docked = true;
						m_ActiveSync.OnIPChange(ip);
						Raise(RAPIConnected);
					}
				}
				else if (docked && !File.Exists(DeviceXml))
				{
					docked = false;
					Raise(RAPIDisconnected);
					if (!m_ActiveSync.AutoConnect)
					{
						return;
					}
				}
				Thread.Sleep(500);
			}
		}

		private static void Raise(RAPIConnectedHandler handler)
		{
			if (handler != null)
			{
				handler();
			}
		}

		private static XmlElement Device()
		{
			XmlDocument device = new XmlDocument();
			try
			{
				device.Load(DeviceXml);
			}
			catch (IOException ex)
			{
				throw new RAPIException("No device is connected - " + ex.Message, 21);
			}
			return device.DocumentElement;
		}

		// A device path (\Windows\a.exe) is a file under files/ in the device's folder.
		private static string DevicePath(string devicePath)
		{
			Device();
			return Path.Combine(DeviceDir, "files", devicePath.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
		}

		public void GetDeviceVersion(ref OSVERSIONINFO info)
		{
			XmlElement device = Device();
			info.dwMajorVersion = int.Parse(device.GetAttribute("OSMajor"));
			info.dwMinorVersion = int.Parse(device.GetAttribute("OSMinor"));
			info.dwBuildNumber = int.Parse(device.GetAttribute("OSBuild"));
			info.dwPlatformId = int.Parse(device.GetAttribute("Platform"));
		}

		public void GetDeviceSystemInfo(ref SYSTEM_INFO info)
		{
			XmlElement device = Device();
			info.wProcessorArchitecture = (ProcessorArchitecture)Enum.Parse(typeof(ProcessorArchitecture), device.GetAttribute("Architecture"));
			info.dwProcessorType = int.Parse(device.GetAttribute("ProcessorType"));
			info.wProcessorLevel = short.Parse(device.GetAttribute("ProcessorLevel"));
			info.wProcessorRevision = short.Parse(device.GetAttribute("ProcessorRevision"));
		}

		public bool DeviceFileExists(string fileName)
		{
			return File.Exists(DevicePath(fileName));
		}

		public void DeleteDeviceFile(string fileName)
		{
			File.Delete(DevicePath(fileName));
		}

		public void CopyFileToDevice(string localFileName, string remoteFileName, bool overwrite)
		{
			string target = DevicePath(remoteFileName);
			byte[] data = File.ReadAllBytes(Path.DirectorySeparatorChar == '\\' ? localFileName : localFileName.Replace('\\', '/'));
			if (!overwrite && File.Exists(target))
			{
				throw new RAPIException(remoteFileName + " already exists on the device", 80);
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.WriteAllBytes(target, data);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				throw new RAPIException(ex.Message, 29);
			}
		}

		// Runs a function of a DLL on the device; the device answers itcRapiServer.dll's from device.xml.
		public void Invoke(string dllPath, string functionName, byte[] inputData, out byte[] outputData)
		{
			XmlElement device = Device();
			string dll = DevicePath(dllPath);
			if (!File.Exists(dll))
			{
				throw new RAPIException(dllPath + " is not on the device", 126);
			}
			string answer;
			switch (Path.GetFileName(dll) == m_RAPI_SERVER ? functionName : "")
			{
				case "CeGetOEMString":
					outputData = Encoding.Unicode.GetBytes(device.GetAttribute("OEMString") + "\0\0");
					return;
				case "CeGetMfgString":
					answer = device.GetAttribute("MfgString");
					break;
				case "CeGetSerialNumber":
					answer = device.GetAttribute("SerialNumber");
					break;
				case "CeIsSmartSystemsDevice":
					answer = device.GetAttribute("SmartSystems");
					break;
				case "CeKickIQ":
					string[] args = Encoding.ASCII.GetString(inputData).Split('\0');
					File.AppendAllText(Path.Combine(DeviceDir, "kickiq.log"), string.Join("\t", args, 0, 4) + "\n");
					answer = "True";
					break;
				default:
					throw new RAPIException(functionName + " is not in " + dllPath + " on the device", 127);
			}
			outputData = Encoding.ASCII.GetBytes(answer + "\0\0");
		}

		public void CreateProcess(string applicationName, string commandLine)
		{
			if (!File.Exists(DevicePath(applicationName)))
			{
				throw new RAPIException(applicationName + " is not on the device", 2);
			}
			File.AppendAllText(Path.Combine(DeviceDir, "processes.log"), applicationName + "\t" + commandLine + "\n");
		}
	}
}
