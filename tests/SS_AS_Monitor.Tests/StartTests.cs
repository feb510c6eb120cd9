/*
 * Tests start-up and shut-down. Two processes started through start.sh check that a second
 * instance ends at once. In-process forms check the message and the ending without SmartSystems or
 * ActiveSync, and that closing saves settings the next start shows. Parallel runs are turned off
 * because every Monitor clears and reseeds the same registry, sets process-wide environment
 * variables and shares Application.OpenForms.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Intermec.Application.SmartSystems.SS_AS_Monitor.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Xunit;

	public class StartTests
	{
		// start.sh, as the README starts the program, with the stand-ins' folders of its own
		private static Process StartScript(string registry, string tmp)
		{
			// Climbs from the test output folder through its parents until one holds start.sh.
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "start.sh")))
			{
				root = Path.GetDirectoryName(root);
			}
			// The script path is quoted so a folder with spaces stays one argument.
			ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "start.sh") + "\"");
			start.UseShellExecute = false;
			// Both processes get the same registry folder; each gets a device folder of its own.
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			start.EnvironmentVariables["RAPI_DEVICE_DIR"] = Monitor.NewDir("device");
			start.EnvironmentVariables["SMARTSYSTEMS_DIR"] = Path.Combine(tmp, "smartsystems");
			start.EnvironmentVariables["TMPDIR"] = tmp;		// where the single-instance event lives
			return Process.Start(start);
		}

		[Fact]
		public void SecondStartEndsAtOnceWhileTheFirstRuns()
		{
			// The two starts share the registry and TMPDIR, so the second finds the first's
			// single-instance event.
			string registry = Monitor.NewDir("registry"), tmp = Monitor.NewDir("tmp");
			Process first = StartScript(registry, tmp), second = null;
			try
			{
				// the first has loaded its window and connected once it takes an event
				string ev = Monitor.Write(Path.Combine(tmp, "smartsystems", "events"), "e.xml", "<Subsystem Name=\"x\" />");
				Monitor.WaitFor(() => !File.Exists(ev));

				second = StartScript(registry, tmp);
				// The second start must end by itself within ten seconds with exit code 0 while
				// the first keeps running.
				Assert.True(second.WaitForExit(10000));
				Assert.Equal(0, second.ExitCode);
				Assert.False(first.HasExited);
			}
			finally
			{
				// Kills whichever process is still running so none outlives the test.
				foreach (Process monitor in new[] { first, second })
				{
					if (monitor != null && !monitor.HasExited)
					{
						monitor.Kill();
					}
				}
			}
		}
	
		[Fact]
		public void WithoutSmartSystemsItSaysSoAndEnds()
		{
			using (Monitor m = new Monitor(start: false))
			{
				// A server folder that does not exist makes Connect fail; Start(false) does not
				// wait for the listening status, which never comes.
				m.ServerDir = Path.Combine(m.ServerDir, "missing");
				m.Start(false);
				Monitor.CloseMessageBox("Unable to open Connection to SmartSystems");
				Monitor.WaitFor(() => m.Ended);
			}
		}

		[Fact]
		public void WithoutActiveSyncItSaysSoAndEnds()
		{
			using (Monitor m = new Monitor(activeSyncVersion: null, listen: false))
			{
				Monitor.CloseMessageBox("ActiveSync is not installed");
				Monitor.WaitFor(() => m.Ended);
				// Failure holds the exception from the form's constructor, which Start catches
				// before the UI thread ends.
				Assert.NotNull(m.Failure);
			}
		}

		[Fact]
		public void ClosingSavesTheSettingsAndStopsAndTheNextStartShowsThem()
		{
			using (Monitor m = new Monitor())
			{
				// The ActiveSync version shown comes from the registry that the Monitor
				// constructor seeded.
				Assert.Equal("4.5", m.Text("ASVersion"));
				m.Check("StartWhenDeviceConnects", "CloseOnDisconnect", "checkBoxStartMinimized");
				m.Close();

				// disconnected from SmartSystems and RAPI stopped: no event is taken, no dock is seen
				string late = Monitor.Write(Path.Combine(m.ServerDir, "events"), "late.xml", "<Subsystem Name=\"x\" />");
				m.Dock();
				Thread.Sleep(1500);
				Assert.True(File.Exists(late));
				Assert.False(Directory.Exists(Path.Combine(m.DeviceDir, "files")));
				// Both are removed so the next Start begins with no pending event and no device
				// docked.
				File.Delete(late);
				m.Undock();

				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Monitor.MNTR_KEY))
				{
					Assert.Equal(1, key.GetValue("CloseOnDisconnect"));
					Assert.Equal(1, key.GetValue("StartMinimized"));
				}
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Monitor.AS_KEY + "\\AutoStartOnConnect"))
				{
					// StartWhenDeviceConnects is saved as the program's path under ActiveSync's
					// AutoStartOnConnect key.
					Assert.EndsWith("\\SS_AS_Monitor.exe", (string)key.GetValue("SS_AS_MONITOR"));
				}

				m.Start();
				Assert.True(m.OnUi(() => m.Field<CheckBox>("StartWhenDeviceConnects").Checked && m.Field<CheckBox>("CloseOnDisconnect").Checked && m.Field<CheckBox>("checkBoxStartMinimized").Checked));
				// CreatedState is read right after construction, so this shows the saved
				// StartMinimized applied by the form itself, before a window manager could change
				// it.
				Assert.Equal(FormWindowState.Minimized, m.CreatedState);
			}
		}
	}
}
