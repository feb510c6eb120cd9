namespace Intermec.Application.SmartSystems.SS_AS_Monitor.Tests
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Xunit;

	// The real SS_AS_Monitor form on a UI thread of its own, with its registry (Mono's file registry),
	// the docked device and the SmartSystems server in temporary folders.
	public sealed class Monitor : IDisposable
	{
		public const string		AS_KEY			= "SOFTWARE\\Microsoft\\Windows CE Services";
		public const string		MNTR_KEY		= "SOFTWARE\\Intermec\\SS_UpgradeServer\\SS_AS_Monitor";
		/// <summary>
		/// One folder per test process, so runs never share files.
		/// </summary>
		public static readonly string	Temp	= Path.Combine(Path.GetTempPath(), "ss_as_monitor_tests_" + Guid.NewGuid().ToString("N"));

		static Monitor()
		{
			// before the first use of the registry in this process
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Temp, "registry"));
		}

		public readonly string	DeviceDir	= NewDir("device");
		public string			ServerDir	= NewDir("smartsystems");
		public Form				Form;
		public Exception		Failure;
		public FormWindowState	CreatedState;	// as the constructor leaves it (a window manager may change it later)
		private Thread			m_UiThread;

		// Seeds the registry as start.sh does, then starts the form and, when listen is set, waits until it listens.
		public Monitor(string activeSyncVersion = "4.5", string smartSystemPath = null, bool start = true, bool listen = true)
		{
			// All tests in the process share one registry, so the previous test's keys are removed
			// first. The false argument means no error when none exist.
			Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
			// A null version leaves ActiveSync uninstalled.
			if (activeSyncVersion != null)
			{
				Registry.LocalMachine.CreateSubKey(AS_KEY).SetValue("Version", activeSyncVersion);
				Registry.LocalMachine.CreateSubKey(AS_KEY + "\\AutoStartOnConnect");
			}
			smartSystemPath = smartSystemPath ?? Install();
			Registry.LocalMachine.CreateSubKey("SOFTWARE\\Intermec\\SmartSystem").SetValue("SmartSystemPath", smartSystemPath);
			Registry.LocalMachine.CreateSubKey("SOFTWARE\\Intermec\\SmartSystem\\Server").SetValue("RootPath", smartSystemPath);
			if (start)
			{
				Start(listen);
			}
		}

		public void Start(bool listen = true)
		{
			Environment.SetEnvironmentVariable("RAPI_DEVICE_DIR", DeviceDir);
			Environment.SetEnvironmentVariable("SMARTSYSTEMS_DIR", ServerDir);
			ManualResetEvent created = new ManualResetEvent(false);
			// Cleared so a second Start never waits on the previous form.
			Form = null;
			m_UiThread = new Thread(() =>
			{
				try
				{
					Form = new SS_AS_Monitor();
					CreatedState = Form.WindowState;
				}
				catch (Exception ex)
				{
					Failure = ex;
					return;
				}
				finally
				{
					// Set on success and on failure alike, so WaitOne always returns.
					created.Set();
				}
				// Reached only when the form was made. After a failure the thread ends and Ended
				// becomes true.
				System.Windows.Forms.Application.Run(Form);
			});
			// Windows Forms needs a single-threaded apartment.
			m_UiThread.SetApartmentState(ApartmentState.STA);
			m_UiThread.Start();
			if (listen)
			{
				created.WaitOne();
				Assert.Null(Failure);
				// Status uses Invoke, which needs the handle.
				WaitFor(() => Form.IsHandleCreated && Status == "ActiveSync Listen 2");
			}
		}

		// A SmartSystems install whose four RAPI servers each hold their folder's name.
		public static string Install()
		{
			string root = NewDir("SmartSystems");
			foreach (string dir in new[] { "WM50_ARMV4I", "CE50_ARMV4I", "WM03_ARMV4", "CE42_x86" })
			{
				Directory.CreateDirectory(Path.Combine(root, "SS_Lib", "ClientComponents", dir));
				File.WriteAllText(Path.Combine(root, "SS_Lib", "ClientComponents", dir, "itcRapiServer.dll"), dir);
			}
			return root;
		}

		public static string NewDir(string name)
		{
			return Directory.CreateDirectory(Path.Combine(Temp, name + "_" + Guid.NewGuid().ToString("N"))).FullName;
		}

		public T OnUi<T>(Func<T> read)
		{
			return (T)Form.Invoke(read);
		}

		public T Field<T>(string name)
		{
			// Reads a private field of the form. A wrong name gives a null FieldInfo here.
			return (T)typeof(SS_AS_Monitor).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public string Text(string textBox)
		{
			return OnUi(() => Field<TextBox>(textBox).Text);
		}

		public string Status
		{
			get { return OnUi(() => Field<StatusBar>("statusBar1").Panels[0].Text); }
		}

		public void Check(params string[] boxes)
		{
			Form.Invoke(new Action(() =>
			{
				foreach (string box in boxes)
				{
					Field<CheckBox>(box).Checked = true;
				}
			}));
		}

		public void Close()
		{
			Form.Invoke(new Action(Form.Close));
			WaitFor(() => Ended);
		}

		public bool Ended
		{
			// Join(0) returns at once: true only when the UI thread has ended.
			get { return m_UiThread.Join(0); }
		}

		public void Dock(string architecture = "ARM", int osMajor = 5, string oem = "Intermec CN3", string mfg = "CN3A1234567890", string serial = "SN0012345", bool smartSystems = true)
		{
			Write(DeviceDir, "device.xml", string.Format("<Device IPAddress=\"192.168.55.101\" OSMajor=\"{0}\" OSMinor=\"2\" OSBuild=\"1235\" Platform=\"3\" Architecture=\"{1}\" ProcessorType=\"2577\" ProcessorLevel=\"4\" ProcessorRevision=\"7\" OEMString=\"{2}\" MfgString=\"{3}\" SerialNumber=\"{4}\" SmartSystems=\"{5}\" />",
				osMajor, architecture, oem, mfg, serial, smartSystems));
		}

		public void Undock()
		{
			File.Delete(Path.Combine(DeviceDir, "device.xml"));
		}

		// Sends a SmartSystems event and waits until the program has taken it.
		public void Event(string xml)
		{
			string file = Write(Path.Combine(ServerDir, "events"), Guid.NewGuid().ToString("N") + ".xml", xml);
			// The event file is deleted once the callback has returned, even if it threw.
			WaitFor(() => !File.Exists(file));
		}

		public string[] Actions()
		{
			string log = Path.Combine(ServerDir, "actions.log");
			return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
		}

		public static string Write(string dir, string name, string text)
		{
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, name);
			// The half-written .tmp file does not match *.xml, and the move makes the whole file
			// appear at once, so a poller never reads it partly written.
			File.WriteAllText(file + ".tmp", text);
			File.Move(file + ".tmp", file);
			return file;
		}

		// Waits for a MessageBox that says the text, and closes it.
		public static void CloseMessageBox(string text)
		{
			Form box = null;
			WaitFor(() => (box = FindMessageBox(text)) != null);
			box.Invoke(new Action(box.Close));
		}

		private static Form FindMessageBox(string text)
		{
			foreach (Form form in System.Windows.Forms.Application.OpenForms)
			{
				// Forms without this field are skipped. StartsWith lets tests give only the start
				// of longer messages.
				FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (message != null && ((string)message.GetValue(form)).StartsWith(text))
				{
					return form;
				}
			}
			return null;
		}

		public static void WaitFor(Func<bool> condition)
		{
			for (int tries = 0; !condition(); tries++)
			{
				// 150 tries of 100 ms, so a test fails after about 15 seconds.
				Assert.True(tries < 150, "timed out");
				Thread.Sleep(100);
			}
		}

		public void Dispose()
		{
			if (m_UiThread != null && Form != null && !Ended)
			{
				// BeginInvoke does not wait, so an open modal box cannot block Dispose. The Join
				// below bounds the wait to 10 seconds.
				Form.BeginInvoke(new Action(Form.Close));
			}
			// m_UiThread is null when the Monitor was never started.
			m_UiThread?.Join(10000);
			// Mono keeps a form that Application.Exit disposed in Load among the open forms, where the next
			// Application.Exit in this process (Close on Disconnect) would fail on it; the program has one form
			if (Form != null && Form.IsDisposed)
			{
				typeof(FormCollection).GetMethod("Remove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(System.Windows.Forms.Application.OpenForms, new object[] { Form });
			}
		}
	}
}
