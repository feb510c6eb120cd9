/*
 * Watches ActiveSync for a connected device, reads the device's identity over RAPI and reports it
 * through an SS_ApiEx session. The constructor creates the RAPI and SS_ApiEx objects and hooks
 * their events. Load then restores the saved options, connects the SS_ApiEx session and starts a
 * worker thread that, two seconds later, queues StartRAPI on the UI thread to begin listening. On
 * connect, GetDeviceInfo copies a helper DLL to the device, calls its routines, builds a core name
 * and sends a Notify XML to the master name that MyCallback learned from an earlier event; on
 * disconnect the same XML is resent with SS_Device False for devices that are not SS devices.
 * MyCallback also answers host events by calling KickIQ or by copying and starting files on the
 * device, and option changes are written to the registry only when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Xml;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using OpenNETCF.Desktop.Communication;
using Intermec.DeviceManagement.SmartSystem;   // used for SS_ApiEx.



namespace Intermec.Application.SmartSystems.SS_AS_Monitor
{
	/// <summary>
	/// One form owns both connections (m_rapi and ss) and all per-device state; fields filled on
	/// connect are kept after disconnect, so they always describe the last device read.
	/// </summary>
	public class SS_AS_Monitor : System.Windows.Forms.Form
	{

		/// <summary>
		/// The SS_AS_MONITOR value under this HKLM key holds the exe path; AddStartupRegEntry,
		/// DeleteStartupRegEntry and CheckStartupRegKey are the only code that touches it.
		/// </summary>
		private const string	m_AS_STARTUP_KEY		= "SOFTWARE\\Microsoft\\Windows CE Services\\AutoStartOnConnect";
		/// <summary>
		/// HKLM key holding the CloseOnDisconnect and StartMinimized DWORDs; the readers open it
		/// with CreateSubKey, so the key is created on first read and a missing value defaults to
		/// 0.
		/// </summary>
		private const string	m_AS_MNTR_KEY			= "SOFTWARE\\Intermec\\SS_UpgradeServer\\SS_AS_Monitor";
		private const string	m_szROOT_REG_KEY		= "SOFTWARE\\Intermec\\SS_Remote_AS_Upgrade";

		// Device Side RAPI routines
		private const string	m_szRAPI_DSM_GET_VALUE		= "CeDSMGetValue";
		private const string	m_szRAPI_INVOKE_DSM			= "CeInvokeDSM";
		private const string	m_szRAPI_GET_MFG_STRING		= "CeGetMfgString";
		private const string	m_szRAPI_GET_OEM_STRING		= "CeGetOEMString";
		private const string	m_szRAPI_SYS_MEM_MANAGEMENT	= "CeSetSystemMemoryDivision";
		private const string	m_szRAPI_REBOOT				= "CeWarmBoot";
		private const string	m_szRAPI_GET_SERIAL_NUMBER	= "CeGetSerialNumber";

		/// <summary>
		/// Device-side path of the helper DLL; GetDeviceInfo copies the DLL here, and every
		/// m_rapi.Invoke names this path together with one of the routine names above.
		/// </summary>
		private const string	m_szRAPI_SERVER				= "\\itcRapiServer.dll";
		private const string	m_szUPGRADE_SERVER_FILE_NAME	= "SS_UpgradeServer.xml";
		private const string	m_szRAPI_IS_SS_DEVICE_STRING = "CeIsSmartSystemsDevice";
		private const string	m_szRAPI_KICK_IQ			= "CeKickIQ";
		

		// SmartSystems RAPI registry paths
		private const string	SS_ROOT_PATH_KEY			= "SOFTWARE\\Intermec\\SmartSystem";
		private const string	SS_ROOT_PATH_VALUE			= "SmartSystemPath";

		/// <summary>
		/// Tokens inside m_szAddProxyXML, each swapped out by a plain string Replace before
		/// sending, so a token's text must not appear anywhere else in the template.
		/// </summary>
		private const string	m_szIQ_CORE_NAME			= "%IQ_CORE_NAME%";
		private const string	m_szTRUE_FALSE				= "%True_False%";
		private const string	m_szOEMSTRING				= "%OEMSTRING%";
		private const string	m_szMANUFSTRING				= "%MANUFSTRING%";
		private const string	m_szSERIALSTRING			= "%SERIALSTRING%";
		/// <summary>
		/// Notify payload template with one ProxyDevice group of five fields; GetDeviceInfo fills
		/// it with SS_Device from IsSSDevice, and the disconnect handler refills it with False.
		/// </summary>
		private const string	m_szAddProxyXML				= "<Subsystem Name=\"SS_AS_Monitor\">" +
															  "<Group Name=\"ProxyDevice\">" +
															  "<Field Name=\"IqCoreName\">"+ m_szIQ_CORE_NAME + "</Field>" +
															  "<Field Name=\"SS_Device\">" + m_szTRUE_FALSE + "</Field>" +
															  "<Field Name=\"OEMString\">" + m_szOEMSTRING + "</Field>" +
															  "<Field Name=\"SerialString\">" + m_szSERIALSTRING + "</Field>" +
															  "<Field Name=\"ManufString\">" + m_szMANUFSTRING + "</Field>" +
															  "</Group>" +
															  "</Subsystem>";
		WebClient				webClient = new WebClient();
		/// <summary>
		/// Core name of the current device from GetCoreName; the empty string means nothing to
		/// unregister, and the disconnect handler clears it after sending so a repeated disconnect
		/// sends nothing.
		/// </summary>
		String					m_szDeviceCoreName = "";
		XmlDocument				m_xd = new XmlDocument();

		private delegate void RAPIStartHandler();
		/// <summary>
		/// Backing delegate for the rsh event; DelayStartRAPI passes it to BeginInvoke so that
		/// StartRAPI runs on the UI thread.
		/// </summary>
		private RAPIStartHandler m_StartHandlers = null; 
		private event RAPIStartHandler rsh
		{
			// Synchronized locks the instance during add and remove, so subscriptions made from
			// different threads do not overwrite each other's delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{ m_StartHandlers += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{ m_StartHandlers -= value;}
		}

		private delegate void RAPIConnectHandler(Object src, RAPIEventArgs e);

		/// <summary>
		/// Backing delegate for RapiConnectHandler; m_rapi_RAPIConnected queues it on the UI thread
		/// with this form and a RAPIEventArgs as its arguments.
		/// </summary>
		private RAPIConnectHandler m_ConnectHandlers = null;
		private event RAPIConnectHandler RapiConnectHandler
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{ m_ConnectHandlers += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove
			{ m_ConnectHandlers -= value; }
		}

		/// <summary>
		/// Signatures used by the wrappers below to call their own method again through Invoke on
		/// the UI thread.
		/// </summary>
		private delegate void SetTextCallback(string text);
		private delegate void ClearTextFieldsCallback();
		private delegate void ShutDownCallback();
		private delegate void TopWindowCallback();

		private RAPI			m_rapi = null;
		/// <summary>
		/// Static flag set true by Load after a successful ss.Connect and cleared when the form
		/// closes; DelayStartRAPI skips its start when it is false, and MyCallback uses it to
		/// decide what an Exception action does.
		/// </summary>
		private	static bool		m_fRunning = false;
		/// <summary>
		/// Dotted IP from the IPChange event, reset to empty by ClearTextFields; the connect
		/// handler reads the device unless this holds the empty string.
		/// </summary>
		private string			m_DeviceIPAddress;
		private string			m_AppDir;

		private string			m_sModel;
		private string			m_sType;
		private string			m_sFamily;
		/// <summary>
		/// Host core name taken from the first IQE_CORE_NAME event in MyCallback and never replaced
		/// afterwards; every Notify sent with ss.DoAction targets it.
		/// </summary>
		private string			m_sMasterName;

		// Returned Values from async RAPI
		private string			m_szOemStr;
		private string			m_szManufStr;
		private bool			m_fIsSSDevice;
		private string			m_szSerialNum;

		/// <summary>
		/// SS_ApiEx session created in the constructor, connected in Load, and disconnected when
		/// the form closes or when StartRAPI fails.
		/// </summary>
		SS_ApiEx ss;

		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox ASVersion;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel StatusAS;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox tbOEMString;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox tbSerialNumber;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox tbHardwareConfig;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox OSBuild;
		private System.Windows.Forms.TextBox OSPlatform;
		private System.Windows.Forms.TextBox OSMajor;
		private System.Windows.Forms.TextBox ProcessorRevision;
		private System.Windows.Forms.TextBox ProcessorLevel;
		private System.Windows.Forms.TextBox ProcessorType;
		private System.Windows.Forms.TextBox ProcessorArchitecture;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox StartWhenDeviceConnects;
		private System.Windows.Forms.CheckBox CloseOnDisconnect;
		private System.Windows.Forms.CheckBox checkBoxStartMinimized;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnHelp;
		private System.ComponentModel.IContainer components;



		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);
		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr SetEvent(IntPtr hEvent);

		[DllImport("User32.dll")]
		private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
		[DllImport("User32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("User32.dll")]
		private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWinAfter,int X,int Y,int cx,int cy, uint flags);

		const int SWP_NOMOVE = 2;
		const int SWP_NOSIZE = 1;
		const int WS_SHOWNORMAL = 1;

		/// <summary>
		/// Dirty flag set by any of the three option checkboxes; FormClosing writes the registry
		/// only when it is true, so untouched options are not rewritten.
		/// </summary>
		private bool appSettingsChanged = false;
		private string path;

		/// <summary>
		/// Wires every handler before any connection exists, then creates m_rapi; if that fails, a
		/// message is shown and the exception is rethrown to Main, which catches only
		/// FileNotFoundException and DllNotFoundException.
		/// </summary>
		public SS_AS_Monitor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Hook the delegates we are using to handle RAPI callback asynchronously
			this.rsh += new RAPIStartHandler(StartRAPI);
			this.statusBar1.MouseEnter += new EventHandler(statusBar1_MouseEnter);

			//  Hook SessionEnding Event, catch and perform the same actions as the Window Close button.
			SystemEvents.SessionEnding += new SessionEndingEventHandler(OnSessionEnding);

			this.RapiConnectHandler += new RAPIConnectHandler(this.SS_AS_Monitor_RAPIConnectHandler);
				
			// WindowState is set before the form is first shown, so a nonzero saved StartMinimized
			// value opens the window minimized.
			if(CheckStartMinimizedRegKey())
			{
				this.WindowState = FormWindowState.Minimized;
			}
			try
			{
				m_rapi = new RAPI();  // serializes the COM/OLE Active Sync RAPI calls
			}
			catch( Exception ex )
			{
				MessageBox.Show( "ActiveSync is not installed");
				throw ex;
			}
			// IPChange keeps m_DeviceIPAddress current, and the connect path builds its event
			// arguments and its read check from that field.
			m_rapi.ActiveSync.IPChange += new IPAddrHandler( this.ActiveSync_IPChange );
			// This version text is later tested with StartsWith("6.1") to choose between
			// AutoConnect in StartRAPI and a stop-and-restart in the disconnect handler.
			this.ASVersion.Text = m_rapi.ActiveSync.Version;
			m_rapi.RAPIConnected += new RAPIConnectedHandler( this.m_rapi_RAPIConnected );
			m_rapi.RAPIDisconnected += new RAPIConnectedHandler( this.m_rapi_RAPIDisconnected );

			// Create the callback routine for SmartSystems Notifications to "find us"
			SS_ApiEx.Event_Callback eventcallback = new SS_ApiEx.Event_Callback(MyCallback);
			// MyCallback receives each event that the SS_ApiEx session delivers; Init runs here,
			// before Load calls ss.Connect.
			ss = new SS_ApiEx("SS_AS_Monitor", null, eventcallback);

			byte[] secKey = System.Text.Encoding.UTF8.GetBytes("SMARTSYSTEMS-API-KEY-PLACEHOLDER");
			ss.Init( secKey );

		}

		/// <summary>
		/// The status panel is 1000 pixels wide inside a 301-pixel bar, so its text is clipped;
		/// rebuilding the tooltip on each mouse entry shows the full current text.
		/// </summary>
		private void statusBar1_MouseEnter(object sender, EventArgs e)
		{
			this.toolTip1.RemoveAll();
			this.toolTip1.SetToolTip(this.statusBar1, this.statusBar1.Panels[0].Text);
		}

		/// <summary>
		/// Uses the blocking Invoke, so a worker thread that calls SetText waits until the panel
		/// text has been updated on the UI thread.
		/// </summary>
		private void SetText(string text)
		{
			// InvokeRequired required compares the thread ID of the
			// calling thread to the thread ID of the creating thread.
			// If these threads are different, it returns true.
			if (this.statusBar1.InvokeRequired)
			{	
				SetTextCallback d = new SetTextCallback(SetText);
				this.Invoke(d, new object[] { text });
			}
			else
			{
				this.statusBar1.Panels[0].Text = text;
			}
		}

		/// <summary>
		/// Resets the device fields after a disconnect and also clears m_DeviceIPAddress, so the
		/// connect handler skips reading a device until IPChange supplies an address again.
		/// </summary>
		private void ClearTextFields()
		{
			// InvokeRequired required compares the thread ID of the
			// calling thread to the thread ID of the creating thread.
			// If these threads are different, it returns true.
			if (this.ProcessorType.InvokeRequired)
			{	
				ClearTextFieldsCallback d = new ClearTextFieldsCallback(ClearTextFields);
				this.Invoke(d, new object[] { });
			}
			else
			{
				this.ProcessorType.Text				= "";
				this.ProcessorArchitecture.Text		= "";
				this.ProcessorLevel.Text			= "";
				this.ProcessorRevision.Text			= "";
				this.OSMajor.Text					= "";
				this.OSPlatform.Text				= "";
				this.OSBuild.Text					= "";
				this.m_DeviceIPAddress				= "";
				this.tbOEMString.Text				= "";
				this.tbHardwareConfig.Text			= "";
				this.tbSerialNumber.Text			= "";
			}
		}

		private void TopWindow()
		{		
			if (this.InvokeRequired)
			{	
				TopWindowCallback d = new TopWindowCallback(TopWindow);
				this.Invoke(d, new object[] { });
			}
			else
			{
				Process current = Process.GetCurrentProcess();
				SS_AS_Monitor.HandleRunningInstance(current);
			}
		}

		//  Shut down program on session end or device disconnect
		private void ShutDown()
		{
			if (this.InvokeRequired)
			{	
				ShutDownCallback d = new ShutDownCallback(ShutDown);
				this.Invoke(d, new object[] { });
			}
			else
			{
				FormClosingEventArgs evArgs = new FormClosingEventArgs(CloseReason.UserClosing, false);
				SS_AS_Monitor_FormClosing(this, evArgs);
				SS_AS_Monitor_Closing(this, evArgs);
				System.Windows.Forms.Application.Exit();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SS_AS_Monitor));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.ASVersion = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.StatusAS = new System.Windows.Forms.StatusBarPanel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tbOEMString = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.tbSerialNumber = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.tbHardwareConfig = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.OSBuild = new System.Windows.Forms.TextBox();
			this.OSPlatform = new System.Windows.Forms.TextBox();
			this.OSMajor = new System.Windows.Forms.TextBox();
			this.ProcessorRevision = new System.Windows.Forms.TextBox();
			this.ProcessorLevel = new System.Windows.Forms.TextBox();
			this.ProcessorType = new System.Windows.Forms.TextBox();
			this.ProcessorArchitecture = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.StartWhenDeviceConnects = new System.Windows.Forms.CheckBox();
			this.CloseOnDisconnect = new System.Windows.Forms.CheckBox();
			this.checkBoxStartMinimized = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btnHelp = new System.Windows.Forms.Button();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.StatusAS)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.ASVersion);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Location = new System.Drawing.Point(26, 233);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(248, 24);
			this.groupBox2.TabIndex = 18;
			this.groupBox2.TabStop = false;
			// 
			// ASVersion
			// 
			this.ASVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ASVersion.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ASVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ASVersion.Location = new System.Drawing.Point(144, 8);
			this.ASVersion.Name = "ASVersion";
			this.ASVersion.ReadOnly = true;
			this.ASVersion.Size = new System.Drawing.Size(96, 13);
			this.ASVersion.TabIndex = 13;
			this.ASVersion.TabStop = false;
			this.ASVersion.Text = "Not Installed";
			this.ASVersion.WordWrap = false;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 12);
			this.label2.TabIndex = 12;
			this.label2.Text = "ActiveSync Version";
			// 
			// statusBar1
			// 
			this.statusBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.statusBar1.Dock = System.Windows.Forms.DockStyle.None;
			this.statusBar1.Location = new System.Drawing.Point(0, 384);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.StatusAS});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(301, 22);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 17;
			this.statusBar1.Text = "Status";
			this.toolTip1.SetToolTip(this.statusBar1, "Hi");
			this.statusBar1.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar1_PanelClick);
			// 
			// StatusAS
			// 
			this.StatusAS.Name = "StatusAS";
			this.StatusAS.Text = "ActiveSync Status";
			this.StatusAS.Width = 1000;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tbOEMString);
			this.groupBox1.Controls.Add(this.label14);
			this.groupBox1.Controls.Add(this.tbSerialNumber);
			this.groupBox1.Controls.Add(this.label11);
			this.groupBox1.Controls.Add(this.tbHardwareConfig);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.OSBuild);
			this.groupBox1.Controls.Add(this.OSPlatform);
			this.groupBox1.Controls.Add(this.OSMajor);
			this.groupBox1.Controls.Add(this.ProcessorRevision);
			this.groupBox1.Controls.Add(this.ProcessorLevel);
			this.groupBox1.Controls.Add(this.ProcessorType);
			this.groupBox1.Controls.Add(this.ProcessorArchitecture);
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Controls.Add(this.label12);
			this.groupBox1.Controls.Add(this.label10);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Location = new System.Drawing.Point(26, 9);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(248, 224);
			this.groupBox1.TabIndex = 16;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Device Information";
			// 
			// tbOEMString
			// 
			this.tbOEMString.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tbOEMString.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tbOEMString.Location = new System.Drawing.Point(112, 168);
			this.tbOEMString.Name = "tbOEMString";
			this.tbOEMString.ReadOnly = true;
			this.tbOEMString.Size = new System.Drawing.Size(128, 13);
			this.tbOEMString.TabIndex = 29;
			this.tbOEMString.TabStop = false;
			this.tbOEMString.WordWrap = false;
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(8, 168);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(96, 16);
			this.label14.TabIndex = 28;
			this.label14.Text = "OEM String";
			// 
			// tbSerialNumber
			// 
			this.tbSerialNumber.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tbSerialNumber.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tbSerialNumber.Location = new System.Drawing.Point(112, 200);
			this.tbSerialNumber.Name = "tbSerialNumber";
			this.tbSerialNumber.ReadOnly = true;
			this.tbSerialNumber.Size = new System.Drawing.Size(128, 13);
			this.tbSerialNumber.TabIndex = 27;
			this.tbSerialNumber.TabStop = false;
			this.tbSerialNumber.WordWrap = false;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 200);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(96, 16);
			this.label11.TabIndex = 26;
			this.label11.Text = "Serial Number";
			// 
			// tbHardwareConfig
			// 
			this.tbHardwareConfig.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tbHardwareConfig.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tbHardwareConfig.Location = new System.Drawing.Point(112, 184);
			this.tbHardwareConfig.Name = "tbHardwareConfig";
			this.tbHardwareConfig.ReadOnly = true;
			this.tbHardwareConfig.Size = new System.Drawing.Size(128, 13);
			this.tbHardwareConfig.TabIndex = 25;
			this.tbHardwareConfig.TabStop = false;
			this.tbHardwareConfig.WordWrap = false;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 184);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 16);
			this.label3.TabIndex = 24;
			this.label3.Text = "Hardware Config";
			// 
			// OSBuild
			// 
			this.OSBuild.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.OSBuild.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.OSBuild.Location = new System.Drawing.Point(184, 128);
			this.OSBuild.Name = "OSBuild";
			this.OSBuild.ReadOnly = true;
			this.OSBuild.Size = new System.Drawing.Size(56, 13);
			this.OSBuild.TabIndex = 23;
			this.OSBuild.TabStop = false;
			this.OSBuild.WordWrap = false;
			// 
			// OSPlatform
			// 
			this.OSPlatform.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.OSPlatform.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.OSPlatform.Location = new System.Drawing.Point(80, 112);
			this.OSPlatform.Name = "OSPlatform";
			this.OSPlatform.ReadOnly = true;
			this.OSPlatform.Size = new System.Drawing.Size(160, 13);
			this.OSPlatform.TabIndex = 22;
			this.OSPlatform.TabStop = false;
			this.OSPlatform.WordWrap = false;
			// 
			// OSMajor
			// 
			this.OSMajor.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.OSMajor.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.OSMajor.Location = new System.Drawing.Point(80, 128);
			this.OSMajor.Name = "OSMajor";
			this.OSMajor.ReadOnly = true;
			this.OSMajor.Size = new System.Drawing.Size(48, 13);
			this.OSMajor.TabIndex = 20;
			this.OSMajor.TabStop = false;
			this.OSMajor.WordWrap = false;
			// 
			// ProcessorRevision
			// 
			this.ProcessorRevision.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ProcessorRevision.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ProcessorRevision.Location = new System.Drawing.Point(192, 72);
			this.ProcessorRevision.Name = "ProcessorRevision";
			this.ProcessorRevision.ReadOnly = true;
			this.ProcessorRevision.Size = new System.Drawing.Size(40, 13);
			this.ProcessorRevision.TabIndex = 19;
			this.ProcessorRevision.TabStop = false;
			this.ProcessorRevision.WordWrap = false;
			// 
			// ProcessorLevel
			// 
			this.ProcessorLevel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ProcessorLevel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ProcessorLevel.Location = new System.Drawing.Point(80, 72);
			this.ProcessorLevel.Name = "ProcessorLevel";
			this.ProcessorLevel.ReadOnly = true;
			this.ProcessorLevel.Size = new System.Drawing.Size(32, 13);
			this.ProcessorLevel.TabIndex = 18;
			this.ProcessorLevel.TabStop = false;
			this.ProcessorLevel.WordWrap = false;
			// 
			// ProcessorType
			// 
			this.ProcessorType.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ProcessorType.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ProcessorType.Location = new System.Drawing.Point(80, 56);
			this.ProcessorType.Name = "ProcessorType";
			this.ProcessorType.ReadOnly = true;
			this.ProcessorType.Size = new System.Drawing.Size(152, 13);
			this.ProcessorType.TabIndex = 17;
			this.ProcessorType.TabStop = false;
			this.ProcessorType.WordWrap = false;
			// 
			// ProcessorArchitecture
			// 
			this.ProcessorArchitecture.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ProcessorArchitecture.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ProcessorArchitecture.Location = new System.Drawing.Point(80, 40);
			this.ProcessorArchitecture.Name = "ProcessorArchitecture";
			this.ProcessorArchitecture.ReadOnly = true;
			this.ProcessorArchitecture.Size = new System.Drawing.Size(152, 13);
			this.ProcessorArchitecture.TabIndex = 16;
			this.ProcessorArchitecture.TabStop = false;
			this.ProcessorArchitecture.WordWrap = false;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(136, 128);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(40, 16);
			this.label13.TabIndex = 15;
			this.label13.Text = "Build";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(20, 112);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(48, 16);
			this.label12.TabIndex = 14;
			this.label12.Text = "Platform";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(20, 128);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(48, 16);
			this.label10.TabIndex = 12;
			this.label10.Text = "Version";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 94);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(100, 16);
			this.label9.TabIndex = 11;
			this.label9.Text = "Operating System";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(136, 72);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(32, 16);
			this.label8.TabIndex = 10;
			this.label8.Text = "Rev";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(20, 72);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(32, 16);
			this.label7.TabIndex = 9;
			this.label7.Text = "Level";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(20, 56);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(32, 16);
			this.label6.TabIndex = 8;
			this.label6.Text = "Type";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(20, 40);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 16);
			this.label5.TabIndex = 7;
			this.label5.Text = "Arch";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Processor";
			// 
			// StartWhenDeviceConnects
			// 
			this.StartWhenDeviceConnects.AutoSize = true;
			this.StartWhenDeviceConnects.Location = new System.Drawing.Point(37, 264);
			this.StartWhenDeviceConnects.Name = "StartWhenDeviceConnects";
			this.StartWhenDeviceConnects.Size = new System.Drawing.Size(165, 17);
			this.StartWhenDeviceConnects.TabIndex = 19;
			this.StartWhenDeviceConnects.Text = "Start When Device Connects";
			this.StartWhenDeviceConnects.UseVisualStyleBackColor = true;
			this.StartWhenDeviceConnects.CheckedChanged += new System.EventHandler(this.StartWhenDeviceConnects_CheckedChanged);
			// 
			// CloseOnDisconnect
			// 
			this.CloseOnDisconnect.AutoSize = true;
			this.CloseOnDisconnect.Location = new System.Drawing.Point(37, 287);
			this.CloseOnDisconnect.Name = "CloseOnDisconnect";
			this.CloseOnDisconnect.Size = new System.Drawing.Size(124, 17);
			this.CloseOnDisconnect.TabIndex = 20;
			this.CloseOnDisconnect.Text = "Close on Disconnect";
			this.CloseOnDisconnect.UseVisualStyleBackColor = true;
			this.CloseOnDisconnect.CheckedChanged += new System.EventHandler(this.CloseOnDisconnect_CheckedChanged);
			// 
			// checkBoxStartMinimized
			// 
			this.checkBoxStartMinimized.AutoSize = true;
			this.checkBoxStartMinimized.Location = new System.Drawing.Point(37, 310);
			this.checkBoxStartMinimized.Name = "checkBoxStartMinimized";
			this.checkBoxStartMinimized.Size = new System.Drawing.Size(97, 17);
			this.checkBoxStartMinimized.TabIndex = 21;
			this.checkBoxStartMinimized.Text = "Start Minimized";
			this.checkBoxStartMinimized.UseVisualStyleBackColor = true;
			this.checkBoxStartMinimized.CheckedChanged += new System.EventHandler(this.checkBoxStartMinimized_CheckedChanged);
			// 
			// btnHelp
			// 
			this.btnHelp.Location = new System.Drawing.Point(111, 348);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size(75, 23);
			this.btnHelp.TabIndex = 22;
			this.btnHelp.Text = "&Help";
			this.btnHelp.UseVisualStyleBackColor = true;
			this.btnHelp.Click += new System.EventHandler(this.Help_Click);
			// 
			// SS_AS_Monitor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(301, 409);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.checkBoxStartMinimized);
			this.Controls.Add(this.CloseOnDisconnect);
			this.Controls.Add(this.StartWhenDeviceConnects);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.groupBox1);
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(309, 436);
			this.MinimumSize = new System.Drawing.Size(309, 436);
			this.Name = "SS_AS_Monitor";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "SmartSystems ActiveSync Monitor";
			this.Load += new System.EventHandler(this.SS_AS_Monitor_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SS_AS_Monitor_Closing);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SS_AS_Monitor_FormClosing);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.StatusAS)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// A named event acts as a single-instance guard; CreateEvent returns a handle even
			// when the name already exists, so the last Win32 error is checked next.
			IntPtr waitHandle = CreateEvent(IntPtr.Zero, false, false, "Global\\IntermecSmartSystemsASMonitor");
			if( waitHandle == IntPtr.Zero )
				throw new System.ComponentModel.Win32Exception();

			// Any nonzero value, including the case where another process already created the
			// event, makes Main return without opening a window.
			int err = Marshal.GetLastWin32Error();
			if (err != 0)
			{
				return;
			}

			try
			{
				// Runs the form on this STA thread; a missing file or DLL during startup is
				// reported in a message box instead of ending the process with an unhandled
				// exception.
				System.Windows.Forms.Application.Run(new SS_AS_Monitor());
			}
			catch( System.IO.FileNotFoundException  e1)
			{
				m_fRunning = false;
				MessageBox.Show("Exception - " + e1);
			}
			catch( System.DllNotFoundException e2)
			{
				m_fRunning = false;
				MessageBox.Show("Exception - " + e2);
			}
		}

		/// <summary>
		/// BeginInvoke queues the connect handlers on the UI thread without waiting, so
		/// GetDeviceInfo touches the controls from the UI thread and this event returns before the
		/// device is read.
		/// </summary>
		private void m_rapi_RAPIConnected()
		{
			SetText("Device-Connected");
			RAPIEventArgs re = new RAPIEventArgs(m_DeviceIPAddress);
			this.BeginInvoke(this.m_ConnectHandlers, new Object[] { this, re });
		}

		/// <summary>
		/// Order matters here: the Notify needs the stored identity strings, which ClearTextFields
		/// leaves untouched because it clears only the text boxes and the IP.
		/// </summary>
		private void m_rapi_RAPIDisconnected()
		{
			SetText("Device-Disconnected");
			ClearTextFields();

			// Unregister the Proxied device
			if ((this.m_szDeviceCoreName != "")&&(!this.m_fIsSSDevice))
			{
				String szDeviceEventXML = m_szAddProxyXML.Replace(m_szIQ_CORE_NAME, m_szDeviceCoreName);
				this.m_szDeviceCoreName = "";
				szDeviceEventXML = szDeviceEventXML.Replace(m_szTRUE_FALSE, "False");
				szDeviceEventXML = szDeviceEventXML.Replace(m_szMANUFSTRING, this.m_szManufStr);
				szDeviceEventXML = szDeviceEventXML.Replace(m_szSERIALSTRING, this.m_szSerialNum);
				szDeviceEventXML = szDeviceEventXML.Replace(m_szOEMSTRING, this.m_szOemStr);
				UInt32 rc = ss.DoAction(m_sMasterName, "Notify", szDeviceEventXML, "SS_UPGD_SRVR");
				// rc is formatted as hex with at least four digits; for example, 0 shows as
				// 0x0000.
				statusBar1.Panels[0].Text =string.Format("Send Notify rc 0x{0:X4}\r\n", rc);
			}

			// With Close on Disconnect checked, the program exits here and never reaches the
			// restart below.
			if (this.CloseOnDisconnect.Checked == true)
			{
				ShutDown();
				return;
			}

			// With an ActiveSync version starting with 6.1, RAPI is stopped and a new thread
			// restarts it two seconds later through DelayStartRAPI; other versions keep the
			// existing connection, for which StartRAPI turned on AutoConnect.
			if (ASVersion.Text.StartsWith("6.1"))
			{
				StopRapi();
				Thread DS = new Thread(new ThreadStart(this.DelayStartRAPI));
				DS.Start();
			}

			return;
		}

		private void ActiveSync_Active() 
		{
			statusBar1.Panels[0].Text = "Connected";
		}

		private void ActiveSync_Disconnect()
		{
			statusBar1.Panels[0].Text = "Disconnected";
		}

		private void ActiveSync_Listen()
		{
			statusBar1.Panels[0].Text = "Not connected";
		}

		private void ActiveSync_Answer() 
		{
			statusBar1.Panels[0].Text = "Connecting...";
		}

		/// <summary>
		/// ActiveSync reports the address as an int, and IntToDottedIP converts it into the dotted
		/// form that is shown and checked.
		/// </summary>
		private void ActiveSync_IPChange(int ip)
		{
			this.m_DeviceIPAddress = ActiveSync.IntToDottedIP(ip);
		}

		
		/// <summary>
		/// Runs on the UI thread through BeginInvoke; the device is skipped only while the stored
		/// address is the empty string.
		/// </summary>
		private void SS_AS_Monitor_RAPIConnectHandler(Object src, RAPIEventArgs e)
		{
			statusBar1.Panels[0].Text = "IP Address " + m_DeviceIPAddress + " ";
			if (this.m_DeviceIPAddress != "")
			{
				GetDeviceInfo();
			}
			return;
		}

		/// <summary>
		/// Reads OS and processor info, installs the helper DLL, reads the identity strings and
		/// sends the Notify. Each RAPI failure up to the OEM string writes a status message and
		/// returns early; once the icon has been set to yellow, an early return leaves it yellow.
		/// </summary>
		private void GetDeviceInfo()
		{
			// Get the System Information, and save it off
			SYSTEM_INFO sysInfo = new SYSTEM_INFO();
			OSVERSIONINFO devInfo = new OSVERSIONINFO();
			devInfo.dwMajorVersion = 0;
			devInfo.dwMinorVersion = 0;
			try
			{
				m_rapi.GetDeviceVersion( ref devInfo);
				this.OSMajor.Text = devInfo.dwMajorVersion.ToString() + "." + devInfo.dwMinorVersion.ToString();
				this.OSPlatform.Text = devInfo.dwPlatformId.ToString();
				this.OSBuild.Text = devInfo.dwBuildNumber.ToString();
			}
			catch
			{
				statusBar1.Panels[0].Text = "Caught RAPI exception getting OS info";
				return;
			}
			// Major versions below 4 are rejected after the OS fields are already shown; for
			// example, 3.0 displays its version, then a message box appears and nothing more is
			// read.
			if (devInfo.dwMajorVersion < 4 )
			{
				MessageBox.Show("Device OS Version not Supported");
				return;
			}

			try
			{
				m_rapi.GetDeviceSystemInfo( ref sysInfo);
				this.ProcessorType.Text = sysInfo.dwProcessorType.ToString();
				this.ProcessorArchitecture.Text = sysInfo.wProcessorArchitecture.ToString();
				this.ProcessorLevel.Text = sysInfo.wProcessorLevel.ToString();
				this.ProcessorRevision.Text = sysInfo.wProcessorRevision.ToString();
			}
			catch
			{
				statusBar1.Panels[0].Text = "Caught RAPI exception getting processor info";
				return;
			}

			// Retrieve root path of the SmartSystems installation 
			RegistryKey reg = Registry.LocalMachine;
			reg = reg.OpenSubKey(SS_ROOT_PATH_KEY,RegistryKeyPermissionCheck.Default,System.Security.AccessControl.RegistryRights.QueryValues);
			string path= reg.GetValue(SS_ROOT_PATH_VALUE).ToString();
			reg.Close();

			string szRapiSvrPath = "";
			// Up to two passes. For ARM with OS major 5 or higher, the first pass uses the WM50
			// build and the second uses the CE50 build; every other case copies the same build on
			// both passes. For example, an ARM 5.0 device that returns an empty OEM string from
			// the WM50 DLL gets the CE50 DLL on the second pass.
			for ( int rapi = 0 ; rapi < 2 ; rapi++ )
			{
				// The comparison is on the text written into ProcessorArchitecture above, that is,
				// the ToString form of the architecture value.
				if (this.ProcessorArchitecture.Text == "ARM")
				{
					if (devInfo.dwMajorVersion >= 5)
					{
						if (rapi == 0)
						{
							szRapiSvrPath = path + "\\SS_Lib\\ClientComponents\\WM50_ARMV4I\\itcRapiServer.dll";
						}
						else
						{
							szRapiSvrPath = path + "\\SS_Lib\\ClientComponents\\CE50_ARMV4I\\itcRapiServer.dll";
						}
					}
					else
					{
						szRapiSvrPath = path + "\\SS_Lib\\ClientComponents\\WM03_ARMV4\\itcRapiServer.dll";
					}
				}
				else
				{
					szRapiSvrPath = path + "\\SS_Lib\\ClientComponents\\CE42_x86\\itcRapiServer.dll";
				}

				// The icon stays yellow while the DLL is replaced and turns green at the end of
				// the method.
				m_rapi.ActiveSync.Icon = ActiveSync.ActiveSyncIcon.Yellow;
				try
				{
					// Any DLL already on the device is deleted first, so the copy below installs
					// the build chosen on this pass.
					if (m_rapi.DeviceFileExists( m_szRAPI_SERVER ) == true )
					{
						m_rapi.DeleteDeviceFile( m_szRAPI_SERVER );
					}
				}
				catch
				{
					statusBar1.Panels[0].Text = "Caught RAPI exception during File Exists";
					return;

				}

				statusBar1.Panels[0].Text = "Copy Rapi Server\r\n";
				try
				{
					m_rapi.CopyFileToDevice( szRapiSvrPath, m_szRAPI_SERVER, true );
				}
				catch (RAPIException ex)
				{
					if (ex.Win32Error != 80)
					{
						statusBar1.Panels[0].Text = "RAPI Server already on device\r\n";
					}
					else
					{
						statusBar1.Panels[0].Text = String.Format("Missing RAPI Server - {0}\r\n", szRapiSvrPath);
						return;
					}
				}
				catch
				{
					statusBar1.Panels[0].Text = String.Format("Missing RAPI Server - {0}\r\n", szRapiSvrPath);
					return;
				}


				try
				{
					this.m_szOemStr = GetOEMString();
				}
				catch
				{
					statusBar1.Panels[0].Text = "Caught RAPI exception getting OEM string";
					return;
				}

				// A non-empty OEM string stops the loop; if it is still empty after the second
				// pass, the rest of the method runs with the empty string.
				if (this.m_szOemStr.Length > 0) break;
			}

			statusBar1.Panels[0].Text = this.m_szOemStr;
			statusBar1.Panels[0].Text = "Oem String - " + this.m_szOemStr + "\r\n";
			this.tbOEMString.Text = this.m_szOemStr;
			
			try
			{
				this.m_szManufStr = GetMfgString();
				statusBar1.Panels[0].Text = this.m_szOemStr + " - " + this.m_szManufStr;
				this.tbHardwareConfig.Text = this.m_szManufStr;
				this.m_szSerialNum = GetSerialNumber();
				statusBar1.Panels[0].Text = this.m_szOemStr + " - " + this.m_szManufStr + " - " + this.m_szSerialNum;
				this.tbSerialNumber.Text = this.m_szSerialNum;
				// The core name needs both the manufacturer string and the serial number, so it is
				// built only after both have been read.
				this.m_szDeviceCoreName = GetCoreName(this.m_szManufStr, this.m_szSerialNum);
				String szDeviceEventXML = m_szAddProxyXML.Replace(m_szIQ_CORE_NAME, m_szDeviceCoreName);
				// IsSSDevice returns false on any RAPI failure, so a device whose helper call
				// fails is reported with SS_Device False.
				if (IsSSDevice())
				{
					this.tbOEMString.Text += "...+SS ";
					szDeviceEventXML = szDeviceEventXML.Replace(m_szTRUE_FALSE, "True");
					this.m_fIsSSDevice = true;
				}
				else
				{
					szDeviceEventXML = szDeviceEventXML.Replace(m_szTRUE_FALSE, "False");
					this.m_fIsSSDevice = false;
				}
				szDeviceEventXML = szDeviceEventXML.Replace(m_szMANUFSTRING, this.m_szManufStr);
				szDeviceEventXML = szDeviceEventXML.Replace(m_szSERIALSTRING, this.m_szSerialNum);
				szDeviceEventXML = szDeviceEventXML.Replace(m_szOEMSTRING, this.m_szOemStr);
				// m_sMasterName stays null until MyCallback has seen an IQE_CORE_NAME event, so a
				// device that connects before that is notified with a null master name.
				UInt32 rc = ss.DoAction( m_sMasterName, "Notify", szDeviceEventXML, "SS_UPGD_SRVR");
				statusBar1.Panels[0].Text = string.Format("Send Notify rc 0x{0:X4}\r\n", rc);
			}
			catch (Exception ex)
			{
				statusBar1.Panels[0].Text = ex.ToString();
			}
			 m_rapi.ActiveSync.Icon = ActiveSync.ActiveSyncIcon.Green;
		}

		private bool MaskCompare(string pszMask, string pszCnfg)
		{
			int i = 0;
			if ((null == pszCnfg)||(null == pszMask))
				return(false);

			while(((pszMask[i] != '\r')&&(pszMask[i] != '\n')&&(pszMask[i]!= 0))&&
				  ((pszCnfg[i] != '\r')&&(pszCnfg[i] != '\n')&&(pszCnfg[i]!= 0)))
			{
				if (pszMask[i] == '*')
					return(true);

				if ((pszMask[i] != '?')&&(pszMask[i] != pszCnfg[i]))
					return(false);

				i += 1;
			}

			return(true);
		}

		/// <summary>
		/// Calls the helper's device check with a one-byte zero input and returns true only when
		/// the reply, with trailing zero bytes trimmed, is exactly the ASCII text True.
		/// </summary>
		private bool IsSSDevice()
		{
			byte[] stat_flag = new byte[1];
			stat_flag[0] = 0;
			byte[] outBuf;
			try
			{
				m_rapi.Invoke(m_szRAPI_SERVER, m_szRAPI_IS_SS_DEVICE_STRING, stat_flag, out outBuf);
			}
			catch
			{
				return(false);
			}

			// Steps back past trailing zero bytes; for example, a reply of T r u e 0 0 gives
			// NextEmpty 4 and the string True.
			int NextEmpty = outBuf.Length;
			if (NextEmpty > 0)
				while (outBuf[NextEmpty - 1] == 0)
					NextEmpty -= 1;

			string szRetString = System.Text.Encoding.ASCII.GetString(outBuf, 0, NextEmpty);
			if (szRetString == "True")
				return(true);
			else
				return(false);
		}

		/// <summary>
		/// Packs four strings into one buffer with a zero byte after each and passes it to the
		/// helper's CeKickIQ routine; returns true only when the trimmed ASCII reply is True. Every
		/// outcome is also written to the status bar.
		/// </summary>
		private bool KickIQ(string sIPAddrIn, string sPort, string sMasterName, string sBroadcastName)
		{
			String szIpAddr = "192.168.55.100";
			byte[] outBuf;
			// The length is the four string lengths plus four separators plus one spare zero byte.
			// With a 14-character host string, port 1234, master M and broadcast B, that is
			// 14+4+1+1+5 = 25 bytes, with the strings at offsets 0, 15, 20 and 22.
			int BufLen = szIpAddr.Length + sPort.Length + sMasterName.Length + sBroadcastName.Length + 5;
			byte[] stat_flag = new byte[BufLen];
			for (int i = 0; i < stat_flag.Length; i++) stat_flag[i] = 0;

			int Bytes = 0;
			System.Text.Encoding.ASCII.GetBytes(szIpAddr, 0, szIpAddr.Length, stat_flag, Bytes);
			// Each advance adds one extra byte so that a zero separates the strings; the last
			// string is followed by the remaining zero bytes.
			Bytes += szIpAddr.Length + 1;
			System.Text.Encoding.ASCII.GetBytes(sPort, 0, sPort.Length, stat_flag, Bytes);
			Bytes += sPort.Length + 1;
			System.Text.Encoding.ASCII.GetBytes(sMasterName, 0, sMasterName.Length, stat_flag, Bytes);
			Bytes += sMasterName.Length + 1;
			System.Text.Encoding.ASCII.GetBytes(sBroadcastName, 0, sBroadcastName.Length, stat_flag, Bytes);

			try
			{
				SetText(string.Format("Notify SS Client - {0},{1},{2},{3} \r\n", 
												szIpAddr, sPort, sMasterName, sBroadcastName));
				m_rapi.Invoke(m_szRAPI_SERVER, m_szRAPI_KICK_IQ, stat_flag, out outBuf);
			}
			catch (Exception ex)
			{
				SetText(string.Format("Failed to Notify Device - {0}\r\n", ex.ToString()));
				return (false);
			}

			int NextEmpty = outBuf.Length;
			if (NextEmpty > 0)
				while (outBuf[NextEmpty - 1] == 0)
					NextEmpty -= 1;
			string szRetString = System.Text.Encoding.ASCII.GetString(outBuf, 0, NextEmpty);
			SetText(string.Format("Notify SS Client - {0},{1},{2},{3},{4} \r\n",
													szIpAddr, sPort, sMasterName, sBroadcastName, szRetString));
			if (szRetString == "True")
			{
				return (true);
			}
			else
			{
				SetText(string.Format("Failed to Notify Device - {0}\r\n", szRetString));
				return (false);
			}
		}

		/// <summary>
		/// Unlike the other getters, the reply is decoded as UTF-16 and every NUL character is
		/// removed, not only trailing ones; an exception from Invoke propagates to the catch in
		/// GetDeviceInfo.
		/// </summary>
		private string GetOEMString()
		{
			byte[] stat_flag = new byte[1];
			stat_flag[0] = 0;
			byte[] outBuf;
			m_rapi.Invoke(m_szRAPI_SERVER, m_szRAPI_GET_OEM_STRING, stat_flag, out outBuf );
			string szRetString = System.Text.Encoding.Unicode.GetString(outBuf);
			szRetString = szRetString.Replace("\0", "");
			return (szRetString);
		}

		/// <summary>
		/// Returns the ASCII reply with trailing zero bytes trimmed; exceptions propagate to the
		/// enclosing try in GetDeviceInfo.
		/// </summary>
		private string GetSerialNumber()
		{
			byte[] stat_flag = new byte[1];
			stat_flag[0] = 0;
			byte[] outBuf;
			m_rapi.Invoke(m_szRAPI_SERVER, m_szRAPI_GET_SERIAL_NUMBER, stat_flag, out outBuf );
			int NextEmpty = outBuf.Length;
			if (NextEmpty > 0)
				while (outBuf[NextEmpty - 1] == 0)
					NextEmpty -= 1;
			string szRetString = System.Text.Encoding.ASCII.GetString(outBuf, 0, NextEmpty);
			return (szRetString);
		}

		/// <summary>
		/// Decodes the reply the same way as GetSerialNumber; the result is shown as Hardware
		/// Config and drives GetCoreName.
		/// </summary>
		private string GetMfgString()
		{
			byte[] stat_flag = new byte[1];
			stat_flag[0] = 0;
			byte[] outBuf;
			m_rapi.Invoke(m_szRAPI_SERVER, m_szRAPI_GET_MFG_STRING, stat_flag, out outBuf );
			int NextEmpty = outBuf.Length;
			if (NextEmpty > 0)
				while (outBuf[NextEmpty - 1] == 0)
					NextEmpty -= 1;
			string szRetString = System.Text.Encoding.ASCII.GetString(outBuf, 0, NextEmpty);
			return (szRetString);
		}

		/// <summary>
		/// An empty manufacturer string gives an empty core name, which the disconnect handler
		/// treats as nothing to unregister. The string otherwise needs at least four characters for
		/// the Substring calls below.
		/// </summary>
		private string GetCoreName(string szMfgString, string sSerialNumberString)
		{
			string szCoreName="";
			if (szMfgString.Length > 0) 
			{
				// A leading '7' takes the first four characters as the model; for example,
				// manufacturer 7410xx with serial 123 gives family 7xx, model 7410 and core name
				// 7410123.
				if (szMfgString[0] == '7')
				{
					m_sType		= "Computer";
					m_sFamily	= "7xx";
					m_sModel	= szMfgString.Substring(0, 4);
					// Register the core name as a Proxy so that Upgrades are feasible and the Core can be discovered.  As a bonus 
					// we can even connect to IQ over a VPN due to the Proxy device creation
					szCoreName = m_sModel + sSerialNumberString;
				}
				else
				{
					// Otherwise characters 0, 1 and 2-3 are the type, family and model. For
					// example, CN2B with serial 99 gives C, N and 2B; the check below cuts the
					// model to 2, giving CN2_99, while CN20 keeps model 20 and gives CN2099.
					m_sType = szMfgString.Substring(0, 1);
					m_sFamily = szMfgString.Substring(1, 1);
					m_sModel = szMfgString.Substring(2, 2);
					// If the first byte of the model number is alphabetic then drop it to diferentiate form PalmTop.
					if (IsAlpha(m_sModel.Substring(1, 1)))
						m_sModel = m_sModel.Substring(0, 1);
					// No core name is required with "SS" Devices, everything is based on DeviceID's
					if (m_sModel.Length > 1)
					{
						szCoreName = m_sType + m_sFamily + m_sModel + sSerialNumberString;
					}
					else
					{
						// The underscore appears only when the model was cut to a single
						// character.
						szCoreName = m_sType + m_sFamily + m_sModel + "_" + sSerialNumberString;
					}
				}
			}
			return (szCoreName);
		}




		// This probably never gets hit, since the usual state is that we are connected to the host only.
		private void btnRefreshDevInfo_Click(object sender, EventArgs e)
		{
			GetDeviceInfo();
		}



		/// <summary>
		/// Returns true when the string has no character outside A-Z and a-z; an empty string also
		/// returns true, because the pattern then finds no match.
		/// </summary>
		public bool IsAlpha(string strToCheck)
		{
			System.Text.RegularExpressions.Regex objAlphaPattern =
			  new System.Text.RegularExpressions.Regex("[^a-zA-Z]");
			return !objAlphaPattern.IsMatch(strToCheck);
		}

		public bool IsAlphaNumeric(string strToCheck) 
		{
			System.Text.RegularExpressions.Regex objAlphaNumericPattern =
			  new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
			return !objAlphaNumericPattern.IsMatch(strToCheck);
		}



		/// <summary>
		/// Runs on a worker thread. After a two-second wait, BeginInvoke queues StartRAPI on the UI
		/// thread through m_StartHandlers without blocking the worker; the start is skipped if the
		/// form closed in the meantime.
		/// </summary>
		private void DelayStartRAPI()
		{
			Thread.Sleep(2000);
			if (m_fRunning)
				this.BeginInvoke(this.m_StartHandlers);
		}

		/// <summary>
		/// AutoConnect is turned on only for versions that do not start with 6.1; those versions
		/// are restarted by the disconnect handler instead. Because Connect waits for a device, the
		/// UI thread is held here and the second status text appears only after a device connects.
		/// </summary>
		private void StartRAPI()
		{
			this.statusBar1.Panels[0].Text = "Connect to ActiveSync";
			try
			{
				if (!ASVersion.Text.StartsWith("6.1"))
				{
					m_rapi.ActiveSync.AutoConnect = true;
				}
				statusBar1.Panels[0].Text = "ActiveSync Listen 1";
				m_rapi.Connect(false, -1);  // -1 forces wait until the Device is "Connected" under ActiveSync before continuing.
				statusBar1.Panels[0].Text = "ActiveSync Listen 2";
			}
			catch( Exception ex )
			{
				MessageBox.Show("Unable to open ActiveSync - " + ex.ToString(),
							    "SmartSystems ActiveSync Monitor");
				this.statusBar1.Panels[0].Text = "Disconnect from SmartSystems...";
				ss.Disconnect();
				this.statusBar1.Panels[0].Text = "Dispose RAPI...";
				m_rapi.Dispose();
				this.statusBar1.Panels[0].Text = "Closing...";
				System.Windows.Forms.Application.Exit();
			}	
			return;
		}

		/// <summary>
		/// Loads the three saved options into the checkboxes. A saved option that is on changes its
		/// box, fires its CheckedChanged and marks the settings dirty, so closing writes those
		/// values again.
		/// </summary>
		private void SS_AS_Monitor_Load(object sender, EventArgs e)
		{
			m_AppDir			= System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

			try
			{
				Boolean fCloseOnDisconnect = false;
				try
				{
					RegistryKey key2 = Registry.LocalMachine.CreateSubKey(m_AS_MNTR_KEY);
					// A missing value reads as 0, meaning unchecked; a value that cannot be cast
					// to int throws, and the empty catch leaves the box unchecked.
					fCloseOnDisconnect  = ((int)key2.GetValue("CloseOnDisconnect", 0)==0 ? false : true);
					key2.Close();
				}
				catch {}

				CloseOnDisconnect.Checked = fCloseOnDisconnect;
			} 
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}

			StartWhenDeviceConnects.Checked	= CheckStartupRegKey();

			checkBoxStartMinimized.Checked = CheckStartMinimizedRegKey();

			// Any nonzero rc from ss.Connect ends the program before RAPI is started.
			UInt32 rc = ss.Connect(1000);
			statusBar1.Panels[0].Text = string.Format("Connect rc 0x{0:X4}\r\n", rc);

			if (rc != 0)
			{
				MessageBox.Show("Unable to open Connection to SmartSystems",
							    "SmartSystems ActiveSync Monitor");
				System.Windows.Forms.Application.Exit();
				return;
			}

			// m_fRunning must be true before the thread starts, because DelayStartRAPI checks it
			// after its wait.
			m_fRunning = true;
			Thread TH = new Thread(new ThreadStart(this.DelayStartRAPI));
			TH.Start();

			return;
		}

		// Respond to any events received from the host back to the device
		public void MyCallback( string HostName,
								string ComponentName,
								string szMsgId,
								string szAction,
								string szEventData,
								SS_ApiEx ssObj	)
		{

			// For an Exception action, the call simply returns while the program is running;
			// otherwise the calling thread is aborted.
			if (szAction == "Exception")  // Ignore the connect exceptions during reboot!
			{
				if (m_fRunning == true) return; // This is simply a heartbeat check
				Thread.CurrentThread.Abort();  // Silently timeout
			}

			SetText("Received Callback - " + szAction);

			XmlDocument szXmlData = new XmlDocument();
			// With no resolver set, LoadXml does not fetch external DTDs or entities that the
			// payload references.
			szXmlData.XmlResolver = null;
			szXmlData.LoadXml(szEventData);

			// Find Any Events that are for "*SmartSystem" and get the name of the host so that we can find it when it 
			// connects to the device later.  We should be marshalling the IQ Core Name into the event via HAL
			// Monitor or IQA, so that we can recieve "any" event including from SS devices, and correctly kick the
			// host attached to the device.
			XmlNode aNode = szXmlData.SelectSingleNode("/Subsystem[@Name='SmartSystem']/Group[@Name='Event']/Field[@Name='IQE_CORE_NAME']");
			if (aNode != null)
			{
				// Only the first core name is kept; later events carrying a different name leave
				// m_sMasterName unchanged.
				if (this.m_sMasterName == null)
				{
					this.m_sMasterName	= aNode.InnerText;
				}
				return;
			}

			// This looks for KickIQ (HAL) when that functionality is activated via an event.
			aNode = szXmlData.SelectSingleNode("/Subsystem[@Name='SS_AS_Monitor']/Group[@Name='KickIQ']/Field[@Name='IPAddress']");
			if (aNode != null)
			{
				string szIPAddress = aNode.InnerText;
				// Once IPAddress is found, the payload must carry all four KickIQ fields; a
				// missing field leaves aNode null and the InnerText read throws out of the
				// callback.
				aNode     = szXmlData.SelectSingleNode("/Subsystem[@Name='SS_AS_Monitor']/Group[@Name='KickIQ']/Field[@Name='Port']");
				string szPort = aNode.InnerText;
				aNode     = szXmlData.SelectSingleNode("/Subsystem[@Name='SS_AS_Monitor']/Group[@Name='KickIQ']/Field[@Name='MasterName']");
				string szMasterName = aNode.InnerText;
				aNode     = szXmlData.SelectSingleNode("/Subsystem[@Name='SS_AS_Monitor']/Group[@Name='KickIQ']/Field[@Name='BroadcastName']");
				string szBroadcastName = aNode.InnerText;
				KickIQ(szIPAddress, szPort, szMasterName, szBroadcastName);
				// Server, Port, MasterName, BroadcastName
			}

			// This looks for SendFiles (HAL) when that functionality is activated via an event.
			aNode = szXmlData.SelectSingleNode("/Subsystem[@Name='SS_AS_Monitor']/Group[@Name='SendFiles']");
			if (aNode != null)
			{
				// Each child of SendFiles must have Src, Dest and Run fields. Src is a host path
				// copied to Dest on the device, overwriting any existing file, and Dest is started
				// only when Run is exactly True, with CmdLine or an empty command line.
				foreach (XmlNode aNewNode in aNode.ChildNodes) 
				{
					XmlNode tNode	= aNewNode.SelectSingleNode("Field[@Name='Src']");
					String szSrc	= tNode.InnerText;
					tNode			= aNewNode.SelectSingleNode("Field[@Name='Dest']");
					String szDest	= tNode.InnerText;
					tNode			= aNewNode.SelectSingleNode("Field[@Name='Run']");
					String szRun	= tNode.InnerText;
					m_rapi.CopyFileToDevice( szSrc, szDest, true);
					if (szRun == "True")
					{
						XmlNode cmdNode = aNewNode.SelectSingleNode("Field[@Name='CmdLine']");
						String szCmdLine;
						if (cmdNode != null) 
						{
							szCmdLine = cmdNode.InnerText;
						} 
						else 
						{
							szCmdLine = "";
						}
						m_rapi.CreateProcess(szDest, szCmdLine);
					}
				}
			}
		}

		// Are we already running - Microsoft Version (always true while this instance is running)
		public static Process RunningInstance() 
		{
			Process current = Process.GetCurrentProcess();
			Process[] processes = Process.GetProcessesByName( current.ProcessName );

			// Loop through the running processes in with the same name 
			foreach (Process process in processes) 
			{
				// Ignore the current process 
				if (process.Id != current.Id) 
				{
					// Make sure that the process is running from the exe file.
					if (System.Reflection.Assembly.GetExecutingAssembly().
						Location.Replace("/", @"\") ==
						current.MainModule.FileName) 
					{
						// Return the other process instance.
						return process;
					}
				}
			}

			// No other instance was found, return null.
			return null;
		}

		/// <summary>
		/// Restores and raises the main window of the given process; inserting it after handle -1
		/// makes it topmost, and the two SWP flags keep its position and size.
		/// </summary>
		public static void HandleRunningInstance(Process instance) 
		{
		    // Make sure the window is not minimized or maximized 
			ShowWindowAsync( instance.MainWindowHandle, WS_SHOWNORMAL);
			// Bring it to the foreground 
			SetForegroundWindow( instance.MainWindowHandle);

			// Topmost sets and then immediately removes the need to be on top - Hack to ensure the window is the toppost window.
			IntPtr top = (IntPtr)(-1);
			SetWindowPos( instance.MainWindowHandle, top, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
		}

		//  Close Form and External routine
		private void SS_AS_Monitor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_fRunning = false;
			statusBar1.Panels[0].Text = "Disconnect from SmartSystems...";
			ss.Disconnect();
			StopRapi();

			return;
		}

		//  Shutdown from Windows End Process
		private void OnSessionEnding(object sender, SessionEndingEventArgs e)
		{
			ShutDown();
		}

		//  Shut down the RAPI connection
		private void StopRapi()
		{
			try
			{
				statusBar1.Panels[0].Text = "Stopping RAPI...";
				m_rapi.ActiveSync.AutoConnect = false;
			}
			catch { }

			try
			{
				statusBar1.Panels[0].Text = "Disconnect from RAPI...";
				m_rapi.Disconnect();
			}
			catch { }

			try
			{
				statusBar1.Panels[0].Text = "Dispose RAPI...";
				m_rapi.Dispose();
				statusBar1.Panels[0].Text = "Closing...";
			}
			catch { }
		}

		//  Track user settings changes and mark dirty flag
		private void StartWhenDeviceConnects_CheckedChanged(object sender, EventArgs e)
		{
			// Any toggle marks the settings dirty, even one that is undone before closing.
			appSettingsChanged = true;
		}

		private void CloseOnDisconnect_CheckedChanged(object sender, EventArgs e)
		{
			appSettingsChanged = true;
		}

		private void checkBoxStartMinimized_CheckedChanged(object sender, EventArgs e)
		{
			appSettingsChanged = true;
		}

		//  Shutdown, apply any new user settings
		private void SS_AS_Monitor_FormClosing(object sender, FormClosingEventArgs e)
		{
			// If the user has requested changes then write them out to the registry.
			if (appSettingsChanged)
			{
				try
				{
					RegistryKey key2 = Registry.LocalMachine.CreateSubKey(m_AS_MNTR_KEY);
					key2.SetValue("CloseOnDisconnect", CloseOnDisconnect.Checked ? 1 : 0);
					key2.Close();
				}
				catch {}

				if (StartWhenDeviceConnects.Checked)
				{
					AddStartupRegEntry();
				}
				else
				{
					DeleteStartupRegEntry();
				}

				if (checkBoxStartMinimized.Checked)
				{
					AddStartMinimizedRegEntry();
				}
				else
				{
					DeleteStartMinimizedRegEntry();
				}
			}
		}

		//  Create Registry Entries

		private void AddStartupRegEntry()
		{
			// Stores the folder of the running module, found in Load, plus SS_AS_Monitor.exe. If
			// the key is absent, OpenSubKey gives null, the empty catch swallows the resulting
			// exception, and nothing is written.
			try
			{
				RegistryKey key2 = Registry.LocalMachine.OpenSubKey(m_AS_STARTUP_KEY, true);
				key2.SetValue("SS_AS_MONITOR", this.m_AppDir + "\\SS_AS_Monitor.exe");
				key2.Close();
			}
			catch {}
			return;
		}

		private void DeleteStartupRegEntry()
		{
			try
			{
				RegistryKey key2 = Registry.LocalMachine.OpenSubKey(m_AS_STARTUP_KEY, true);
				// DeleteValue throws when the value is absent, so the empty catch makes deleting a
				// missing entry do nothing.
				key2.DeleteValue("SS_AS_MONITOR");
				key2.Close();
			}
			catch {}
			return;
		}

		/// <summary>
		/// Returns true when the SS_AS_MONITOR value exists as any string; a missing key or value,
		/// or a non-string value, gives false.
		/// </summary>
		private bool CheckStartupRegKey()
		{
			string	ra = null;
			try
			{
				RegistryKey key2 = Registry.LocalMachine.OpenSubKey(m_AS_STARTUP_KEY, true);
				ra = (string)key2.GetValue("SS_AS_MONITOR", null);
				key2.Close();
			}
			catch {}

			if (ra == null)
				return(false);
			else
				return(true);
		}

		private void AddStartMinimizedRegEntry()
		{
			try
			{
				RegistryKey key2 = Registry.LocalMachine.CreateSubKey(m_AS_MNTR_KEY);
				// Stores true as a DWORD; CheckStartMinimizedRegKey treats any nonzero value as
				// set.
				key2.SetValue("StartMinimized", true, RegistryValueKind.DWord);
				key2.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
			return;
		}

		private void DeleteStartMinimizedRegEntry()
		{
			try
			{
				RegistryKey key2 = Registry.LocalMachine.CreateSubKey(m_AS_MNTR_KEY);
				key2.DeleteValue("StartMinimized");
				key2.Close();
			}
			catch {}
			return;
		}

		/// <summary>
		/// Called from both the constructor and Load; a missing value reads as 0, meaning not
		/// minimized.
		/// </summary>
		private bool CheckStartMinimizedRegKey()
		{
			Boolean StartMinimized = false;

			try
			{
				RegistryKey key2 = Registry.LocalMachine.CreateSubKey(m_AS_MNTR_KEY);
				StartMinimized  = ((int)key2.GetValue("StartMinimized", 0)==0 ? false : true);
				key2.Close();
			}
			catch {}

			return(StartMinimized);
		}

		//  Show the full status text when the status bar is clicked
		private void statusBar1_PanelClick(object sender, StatusBarPanelClickEventArgs e)
		{
			MessageBox.Show(statusBar1.Panels[0].Text, "Status");
		}

		//  On click, read the SmartSystems root path and show the ActiveSync help topic
		private void Help_Click(object sender, EventArgs e)
		{
			//The registry key we want from the path above.
			string keyname = @"SOFTWARE\Intermec\SmartSystem\Server";

			//Define base key, open the key
			RegistryKey hklm = Registry.LocalMachine;
			RegistryKey key = hklm.OpenSubKey(keyname);
			//Read the value
			path = (String)key.GetValue("RootPath");
			System.Windows.Forms.Help.ShowHelp(this, path + "\\home.chm", HelpNavigator.Topic, "Connect_Devices_using_ActiveSync.htm"); 
		}

	}
}
