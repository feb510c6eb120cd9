/*
 * Docks and undocks a simulated device by writing and deleting device.xml in the Monitor's device
 * folder. Each test then checks what the running form shows, which RAPI server it copies to the
 * device, and what it sends to SmartSystems through actions.log. Master events announce IQ servers
 * before the dock. Every check waits on a text box, the status or the action count, because the
 * form notices a dock asynchronously.
 */
namespace Intermec.Application.SmartSystems.SS_AS_Monitor.Tests
{
	using System.IO;
	using System.Linq;
	using Microsoft.Win32;
	using Xunit;

	public class DockTests
	{
		/// <summary>
		/// Builds the SmartSystems event that announces a master by its core name; the notify
		/// action for a dock goes to that name as its host.
		/// </summary>
		public static string Master(string name)
		{
			return "<Subsystem Name=\"SmartSystem\"><Group Name=\"Event\"><Field Name=\"IQE_CORE_NAME\">" + name + "</Field></Group></Subsystem>";
		}

		[Fact]
		public void DockFillsTheWindowAndNotifiesTheFirstMaster()
		{
			using (Monitor m = new Monitor())
			{
				// Of the two announced masters, the dock notification goes only to the first, IQ1,
				// as the first field of the logged action shows.
				m.Event(Master("IQ1"));
				m.Event(Master("IQ2"));
				m.Dock();
				// A single logged action means the dock was handled; waiting on the count keeps
				// the asserts below from racing the form.
				Monitor.WaitFor(() => m.Actions().Length == 1);
				Assert.Equal("192.168.55.101", m.OnUi(() => m.Field<string>("m_DeviceIPAddress")));
				// The values come from Dock's defaults, with OSMajor shown as major and minor
				// joined ("5.2"). The OEM box carries this suffix because the device reports
				// SmartSystems="True"; the undock test shows the plain string for a device without
				// it.
				Assert.Equal(new[] { "ARM", "2577", "4", "7", "3", "5.2", "1235", "Intermec CN3...+SS ", "CN3A1234567890", "SN0012345" },
					new[] { "ProcessorArchitecture", "ProcessorType", "ProcessorLevel", "ProcessorRevision", "OSPlatform", "OSMajor", "OSBuild", "tbOEMString", "tbHardwareConfig", "tbSerialNumber" }.Select(m.Text));
				// Install writes each RAPI server's folder name as its content, so this reads
				// which one was chosen: ARM, OS 5 and an "Intermec CN3" OEM select WM50_ARMV4I.
				Assert.Equal("WM50_ARMV4I", File.ReadAllText(Path.Combine(m.DeviceDir, "files", "itcRapiServer.dll")));
				Assert.Equal("IQ1\tNotify\tSS_UPGD_SRVR\t<Subsystem Name=\"SS_AS_Monitor\"><Group Name=\"ProxyDevice\"><Field Name=\"IqCoreName\">CN3_SN0012345</Field><Field Name=\"SS_Device\">True</Field>"
					+ "<Field Name=\"OEMString\">Intermec CN3</Field><Field Name=\"SerialString\">SN0012345</Field><Field Name=\"ManufString\">CN3A1234567890</Field></Group></Subsystem>", m.Actions()[0]);

				// a SmartSystems device is not unregistered
				m.Undock();
				// Waiting for the cleared serial makes sure the undock was handled before checking
				// that it logged nothing more.
				Monitor.WaitFor(() => m.Text("tbSerialNumber") == "");
				Assert.Single(m.Actions());
			}
		}

		/// <summary>
		/// Each row is architecture, OS major, OEM, manufacturer string, expected RAPI server
		/// folder and expected core name; for example Intel, 5 and "CV60" pick CE42_x86, and "CV6A"
		/// with serial S1 gives CV6_S1.
		/// </summary>
		[Theory]
		[InlineData("ARM", 5, "", "7420ABC", "CE50_ARMV4I", "7420S1")]
		[InlineData("ARM", 4, "CK30", "CK30AB", "WM03_ARMV4", "CK30S1")]
		[InlineData("Intel", 5, "CV60", "CV6A", "CE42_x86", "CV6_S1")]
		public void DockPicksTheRapiServerAndTheCoreName(string architecture, int osMajor, string oem, string mfg, string server, string coreName)
		{
			using (Monitor m = new Monitor())
			{
				m.Event(Master("IQ1"));
				m.Dock(architecture, osMajor, oem, mfg, "S1");
				Monitor.WaitFor(() => m.Actions().Length == 1);
				Assert.Equal(server, File.ReadAllText(Path.Combine(m.DeviceDir, "files", "itcRapiServer.dll")));
				Assert.Contains("<Field Name=\"IqCoreName\">" + coreName + "</Field>", m.Actions()[0]);
			}
		}

		[Fact]
		public void AnOldDeviceIsNotSupported()
		{
			using (Monitor m = new Monitor())
			{
				m.Event(Master("IQ1"));
				// OS major 3 is refused; CloseMessageBox blocks until the message appears, so the
				// checks below see the state after the refusal: OSMajor filled, architecture
				// empty, no action.
				m.Dock(osMajor: 3);
				Monitor.CloseMessageBox("Device OS Version not Supported");
				Assert.Equal("3.2", m.Text("OSMajor"));
				Assert.Equal("", m.Text("ProcessorArchitecture"));
				Assert.Empty(m.Actions());
			}
		}

		[Fact]
		public void AMissingRapiServerIsNamed()
		{
			// An install folder without SS_Lib, so the server chosen for the default device is
			// missing and its full path appears in the status.
			string install = Monitor.NewDir("empty");
			using (Monitor m = new Monitor(smartSystemPath: install))
			{
				m.Dock();
				Monitor.WaitFor(() => m.Status == "Missing RAPI Server - " + install + "\\SS_Lib\\ClientComponents\\WM50_ARMV4I\\itcRapiServer.dll\r\n");
			}
		}

		[Fact]
		public void UndockClearsTheWindowAndUnregistersTheProxy()
		{
			using (Monitor m = new Monitor())
			{
				m.Event(Master("IQ1"));
				// Unlike a SmartSystems device, a device without SmartSystems gets a second action
				// on undock that marks SS_Device False.
				m.Dock(smartSystems: false);
				Monitor.WaitFor(() => m.Actions().Length == 1);
				Assert.Equal("Intermec CN3", m.Text("tbOEMString"));
				m.Undock();
				Monitor.WaitFor(() => m.Actions().Length == 2);
				Assert.Contains("<Field Name=\"IqCoreName\">CN3_SN0012345</Field><Field Name=\"SS_Device\">False</Field>", m.Actions()[1]);
				Assert.Equal("", m.Text("ProcessorArchitecture") + m.Text("OSMajor") + m.Text("tbOEMString") + m.Text("tbHardwareConfig") + m.Text("tbSerialNumber"));
			}
		}

		[Fact]
		public void UndockWithCloseOnDisconnectSavesAndEnds()
		{
			using (Monitor m = new Monitor())
			{
				// With CloseOnDisconnect checked, an undock ends the UI thread and the setting is
				// saved to the registry as 1.
				m.Check("CloseOnDisconnect");
				m.Dock();
				Monitor.WaitFor(() => m.Text("tbSerialNumber") != "");
				m.Undock();
				Monitor.WaitFor(() => m.Ended);
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Monitor.MNTR_KEY))
				{
					Assert.Equal(1, key.GetValue("CloseOnDisconnect"));
				}
			}
		}

		[Fact]
		public void UndockWithActiveSync61RestartsRapiAndDocksAgain()
		{
			// With ActiveSync 6.1.1 the form goes back to listening after an undock instead of
			// ending, and it picks up a second dock with a new serial.
			using (Monitor m = new Monitor("6.1.1"))
			{
				m.Dock();
				Monitor.WaitFor(() => m.Text("tbSerialNumber") != "");
				m.Undock();
				Monitor.WaitFor(() => m.Status == "ActiveSync Listen 2");
				m.Dock(serial: "SN2");
				Monitor.WaitFor(() => m.Text("tbSerialNumber") == "SN2");
			}
		}
	}
}
