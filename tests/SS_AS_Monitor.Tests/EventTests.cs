namespace Intermec.Application.SmartSystems.SS_AS_Monitor.Tests
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using Xunit;

	public class EventTests
	{
		/// <summary>
		/// A KickIQ event naming the server "iq-server" on port 4000, master IQ1 and broadcast name
		/// Bcast.
		/// </summary>
		private const string m_KickIQ = "<Subsystem Name=\"SS_AS_Monitor\"><Group Name=\"KickIQ\"><Field Name=\"IPAddress\">iq-server</Field>"
			+ "<Field Name=\"Port\">4000</Field><Field Name=\"MasterName\">IQ1</Field><Field Name=\"BroadcastName\">Bcast</Field></Group></Subsystem>";

		/// <summary>
		/// Builds one File element for a SendFiles event; the CmdLine field is left out when
		/// cmdLine is null.
		/// </summary>
		private static string SendFile(string src, string dest, string run, string cmdLine)
		{
			return "<File><Field Name=\"Src\">" + src + "</Field><Field Name=\"Dest\">" + dest + "</Field><Field Name=\"Run\">" + run + "</Field>"
				+ (cmdLine == null ? "" : "<Field Name=\"CmdLine\">" + cmdLine + "</Field>") + "</File>";
		}

		[Fact]
		public void KickIQReachesTheDockedDeviceOnly()
		{
			using (Monitor m = new Monitor())
			{
				m.Event(m_KickIQ);
				// With no device docked the request cannot be delivered, and the status says so.
				Assert.StartsWith("Failed to Notify Device", m.Status);

				m.Dock();
				Monitor.WaitFor(() => m.Text("tbSerialNumber") != "");
				m.Event(m_KickIQ);
				// the device reaches the server through ActiveSync's own address for this PC
				Assert.Equal(new[] { "192.168.55.100\t4000\tIQ1\tBcast" }, File.ReadAllLines(Path.Combine(m.DeviceDir, "kickiq.log")));
				// The status lists address, port, master and broadcast name, then a trailing True.
				Assert.Equal("Notify SS Client - 192.168.55.100,4000,IQ1,Bcast,True \r\n", m.Status);
			}
		}

		[Fact]
		public void SendFilesCopiesEachFileAndRunsThoseMarkedToRun()
		{
			// One source file is sent to three destinations.
			string src = Monitor.Write(Monitor.NewDir("pc"), "a.exe", "A");
			using (Monitor m = new Monitor())
			{
				m.Dock();
				Monitor.WaitFor(() => m.Text("tbSerialNumber") != "");
				m.Event("<Subsystem Name=\"SS_AS_Monitor\"><Group Name=\"SendFiles\">" + SendFile(src, "\\Windows\\a.exe", "True", "-x")
					+ SendFile(src, "\\Windows\\b.exe", "False", null) + SendFile(src, "\\c.exe", "True", null) + "</Group></Subsystem>");
				// A file not marked to run is still copied under the device's files folder.
				Assert.Equal("A", File.ReadAllText(Path.Combine(m.DeviceDir, "files", "Windows", "b.exe")));
				// Only the two files marked to run are started, in the event's order, each with
				// its command line or an empty one.
				Assert.Equal(new[] { "\\Windows\\a.exe\t-x", "\\c.exe\t" }, File.ReadAllLines(Path.Combine(m.DeviceDir, "processes.log")));
			}
		}

		[Fact]
		public void StatusBarShowsTheWholeStatusAndHelpReadsTheRootPath()
		{
			using (Monitor m = new Monitor())
			{
				StatusBar bar = m.Field<StatusBar>("statusBar1");
				Assert.Equal("ActiveSync Listen 2", m.OnUi(() =>
				{
					// OnMouseEnter is protected, so it is called through reflection to make the
					// status bar set its tooltip, which holds the full status.
					typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
					return m.Field<ToolTip>("toolTip1").GetToolTip(bar);
				}));
				// BeginInvoke rather than Invoke, because clicking the panel opens a modal message
				// box that would block the call until CloseMessageBox closes it.
				m.Form.BeginInvoke(new Action(() => typeof(StatusBar).GetMethod("OnPanelClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(bar, new object[] { new StatusBarPanelClickEventArgs(bar.Panels[0], MouseButtons.Left, 1, 0, 0) })));
				Monitor.CloseMessageBox("ActiveSync Listen 2");

				// Help reads the server's RootPath from the registry into the form's path field.
				m.Form.Invoke(new Action(m.Field<Button>("btnHelp").PerformClick));
				Assert.Equal(Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Intermec\\SmartSystem\\Server").GetValue("RootPath"), m.Field<string>("path"));
			}
		}
	}
}
