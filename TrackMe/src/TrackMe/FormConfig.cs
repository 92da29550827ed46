/*
 * Shows the configuration dialog. Config creates it once, fills its public controls in ShowConfig,
 * shows it modally and reads the controls back when OK sets DialogResult. The form itself only
 * fetches the trip list on request, picks colours, hides the Remote tab while local storage is
 * chosen, and offers the baud rates that FormMain opens the port at.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrackMe
{
	/// <summary>
	/// Lets the user edit settings across four tab pages. It keeps its own ordered array of those
	/// pages, so the Remote page can be taken out of the tab control and put back in its place when
	/// the Remote radio button is unchecked or checked. The text and background colours are held in
	/// the BackColor of buttonFG and buttonBG, which a ColorDialog edits. Refreshing the trip list
	/// keeps whatever trip name was shown before. Dispose releases nothing unless it runs on the
	/// thread that built the form.
	/// </summary>
	public class FormConfig : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemOK;
		private System.Windows.Forms.MenuItem menuItemCancel;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageGeneral;
		public System.Windows.Forms.TabPage tabPageRemote;
		private System.Windows.Forms.TabPage tabPageGPS;
		private System.Windows.Forms.TabPage tabPageAdvanced;
		private System.Windows.Forms.Label labelTripName;
		private System.Windows.Forms.Label labelStore;
		private System.Windows.Forms.Label labelUpload;
		private System.Windows.Forms.Label labelUploadMinutes;
		private System.Windows.Forms.Label labelUploadSeconds;
		private System.Windows.Forms.Label labelUnit;
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.Label labelServerIP;
		private System.Windows.Forms.Label labelServerPort;
		private System.Windows.Forms.Label labelServerFolder;
		private System.Windows.Forms.Label labelServerExtension;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.Label labelBaudRate;
		private System.Windows.Forms.Label labelOffline;
		private System.Windows.Forms.Label labelExport;
		private System.Windows.Forms.Label labelColors;
		private System.Windows.Forms.Button buttonGetTrips;
		public System.Windows.Forms.ComboBox comboBoxTripName;
		public System.Windows.Forms.CheckBox checkBoxAutomaticTrip;
		public System.Windows.Forms.Label labelAutomaticTrip;
		public System.Windows.Forms.CheckBox checkBoxClearTripName;
		public System.Windows.Forms.RadioButton radioButtonRemote;
		public System.Windows.Forms.RadioButton radioButtonLocal;
		public System.Windows.Forms.TextBox textBoxUploadMinutes;
		public System.Windows.Forms.TextBox textBoxUploadSeconds;
		public System.Windows.Forms.ComboBox comboBoxUnit;
		public System.Windows.Forms.CheckBox checkBoxAutoStart;
		public System.Windows.Forms.CheckBox checkBoxHideAdvanced;
		public System.Windows.Forms.TextBox textBoxUsername;
		public System.Windows.Forms.TextBox textBoxPassword;
		public System.Windows.Forms.Label labelConnectionTimeout;
		public System.Windows.Forms.TextBox textBoxConnectionTimeout;
		public System.Windows.Forms.Label labelRetry1;
		public System.Windows.Forms.TextBox textBoxRetryErrors;
		public System.Windows.Forms.Label labelRetry2;
		public System.Windows.Forms.TextBox textBoxRetryMinutes;
		public System.Windows.Forms.Label labelRetry3;
		public System.Windows.Forms.Panel panelServer;
		public System.Windows.Forms.TextBox textBoxServerIP;
		public System.Windows.Forms.TextBox textBoxServerPort;
		public System.Windows.Forms.TextBox textBoxServerFolder;
		public System.Windows.Forms.TextBox textBoxServerExtension;
		public System.Windows.Forms.ComboBox comboBoxPort;
		public System.Windows.Forms.ComboBox comboBoxBaudRate;
		public System.Windows.Forms.CheckBox checkBoxGPSPowerSave;
		public System.Windows.Forms.Label labelGPSPowerSave;
		public System.Windows.Forms.Label labelMinimumSatellites;
		public System.Windows.Forms.TextBox textBoxMinimumSatellites;
		public System.Windows.Forms.CheckBox checkBoxLogGPSPositions;
		public System.Windows.Forms.CheckBox checkBoxConsecutive;
		public System.Windows.Forms.TextBox textBoxConsecutive;
		public System.Windows.Forms.Label labelConsecutive;
		public System.Windows.Forms.Panel panelOffline;
		public System.Windows.Forms.RadioButton radioButtonOfflineUnable;
		public System.Windows.Forms.RadioButton radioButtonOfflineAlways;
		public System.Windows.Forms.RadioButton radioButtonOfflineNever;
		public System.Windows.Forms.CheckBox checkBoxOfflineAuto;
		public System.Windows.Forms.CheckBox checkBoxKMLGenerate;
		public System.Windows.Forms.CheckBox checkBoxGPXGenerate;
		public System.Windows.Forms.Button buttonFG;
		public System.Windows.Forms.Button buttonBG;
		/// <summary>
		/// Every tab page in display order, so a hidden page can be put back in its place and
		/// recoloured while it is out of the TabControl.
		/// </summary>
		private TabPage[] m_aTabs;
		/// <summary>
		/// The thread that made the form: Config's finalizer calls Dispose on another one, where
		/// Windows Forms can't tear the controls down.
		/// </summary>
		private System.Threading.Thread m_oThread;

		public FormConfig()
		{
			// Every control field is null until this call, so m_aTabs and the item lists can only
			// be built after it.
			InitializeComponent();

			m_oThread = System.Threading.Thread.CurrentThread;

			// The order must match the order in which InitializeComponent added the pages to
			// tabControl, because ShowTab works out a page's position from it.
			m_aTabs = new TabPage[] { tabPageGeneral, tabPageRemote, tabPageGPS, tabPageAdvanced };

			// This placeholder is index 0, and buttonGetTrips_Click passes the same text to
			// FillTripList.
			comboBoxTripName.Items.Add("<None>");
			comboBoxTripName.SelectedIndex = 0;
			// Offers COM1 to COM9; nothing is selected here, so comboBoxPort.SelectedIndex stays
			// -1 until it is set.
			for (int nPort = 1; nPort <= 9; nPort++)
			{
				comboBoxPort.Items.Add("COM" + nPort.ToString());
			}
			comboBoxBaudRate.Items.AddRange(new object[] { "2400", "4800", "9600", "14400" });
			// 4800 stays selected when the configured rate is not in the list, so Config can
			// always parse the text back.
			comboBoxBaudRate.SelectedIndex = 1;
			comboBoxUnit.Items.AddRange(new object[] { "Metric", "Imperial" });
			// Moving from -1 to 0 raises comboBoxUnit_SelectedIndexChanged, which sets
			// labelConsecutive to "meters".
			comboBoxUnit.SelectedIndex = 0;
		}

		protected override void Dispose(bool disposing)
		{
			// Called on any other thread, the method returns at once and releases nothing, neither
			// components nor the base form.
			if (System.Threading.Thread.CurrentThread != m_oThread)
			{
				return;
			}
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemOK = new System.Windows.Forms.MenuItem();
			this.menuItemCancel = new System.Windows.Forms.MenuItem();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageGeneral = new System.Windows.Forms.TabPage();
			this.tabPageRemote = new System.Windows.Forms.TabPage();
			this.tabPageGPS = new System.Windows.Forms.TabPage();
			this.tabPageAdvanced = new System.Windows.Forms.TabPage();
			this.labelTripName = new System.Windows.Forms.Label();
			this.comboBoxTripName = new System.Windows.Forms.ComboBox();
			this.buttonGetTrips = new System.Windows.Forms.Button();
			this.checkBoxAutomaticTrip = new System.Windows.Forms.CheckBox();
			this.labelAutomaticTrip = new System.Windows.Forms.Label();
			this.checkBoxClearTripName = new System.Windows.Forms.CheckBox();
			this.labelStore = new System.Windows.Forms.Label();
			this.radioButtonRemote = new System.Windows.Forms.RadioButton();
			this.radioButtonLocal = new System.Windows.Forms.RadioButton();
			this.labelUpload = new System.Windows.Forms.Label();
			this.textBoxUploadMinutes = new System.Windows.Forms.TextBox();
			this.labelUploadMinutes = new System.Windows.Forms.Label();
			this.textBoxUploadSeconds = new System.Windows.Forms.TextBox();
			this.labelUploadSeconds = new System.Windows.Forms.Label();
			this.labelUnit = new System.Windows.Forms.Label();
			this.comboBoxUnit = new System.Windows.Forms.ComboBox();
			this.checkBoxAutoStart = new System.Windows.Forms.CheckBox();
			this.checkBoxHideAdvanced = new System.Windows.Forms.CheckBox();
			this.labelUsername = new System.Windows.Forms.Label();
			this.textBoxUsername = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelConnectionTimeout = new System.Windows.Forms.Label();
			this.textBoxConnectionTimeout = new System.Windows.Forms.TextBox();
			this.labelRetry1 = new System.Windows.Forms.Label();
			this.textBoxRetryErrors = new System.Windows.Forms.TextBox();
			this.labelRetry2 = new System.Windows.Forms.Label();
			this.textBoxRetryMinutes = new System.Windows.Forms.TextBox();
			this.labelRetry3 = new System.Windows.Forms.Label();
			this.panelServer = new System.Windows.Forms.Panel();
			this.labelServerIP = new System.Windows.Forms.Label();
			this.textBoxServerIP = new System.Windows.Forms.TextBox();
			this.labelServerPort = new System.Windows.Forms.Label();
			this.textBoxServerPort = new System.Windows.Forms.TextBox();
			this.labelServerFolder = new System.Windows.Forms.Label();
			this.textBoxServerFolder = new System.Windows.Forms.TextBox();
			this.labelServerExtension = new System.Windows.Forms.Label();
			this.textBoxServerExtension = new System.Windows.Forms.TextBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.comboBoxPort = new System.Windows.Forms.ComboBox();
			this.labelBaudRate = new System.Windows.Forms.Label();
			this.comboBoxBaudRate = new System.Windows.Forms.ComboBox();
			this.checkBoxGPSPowerSave = new System.Windows.Forms.CheckBox();
			this.labelGPSPowerSave = new System.Windows.Forms.Label();
			this.labelMinimumSatellites = new System.Windows.Forms.Label();
			this.textBoxMinimumSatellites = new System.Windows.Forms.TextBox();
			this.checkBoxLogGPSPositions = new System.Windows.Forms.CheckBox();
			this.checkBoxConsecutive = new System.Windows.Forms.CheckBox();
			this.textBoxConsecutive = new System.Windows.Forms.TextBox();
			this.labelConsecutive = new System.Windows.Forms.Label();
			this.panelOffline = new System.Windows.Forms.Panel();
			this.labelOffline = new System.Windows.Forms.Label();
			this.radioButtonOfflineUnable = new System.Windows.Forms.RadioButton();
			this.radioButtonOfflineAlways = new System.Windows.Forms.RadioButton();
			this.radioButtonOfflineNever = new System.Windows.Forms.RadioButton();
			this.checkBoxOfflineAuto = new System.Windows.Forms.CheckBox();
			this.labelExport = new System.Windows.Forms.Label();
			this.checkBoxKMLGenerate = new System.Windows.Forms.CheckBox();
			this.checkBoxGPXGenerate = new System.Windows.Forms.CheckBox();
			this.labelColors = new System.Windows.Forms.Label();
			this.buttonFG = new System.Windows.Forms.Button();
			this.buttonBG = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.tabPageGeneral.SuspendLayout();
			this.tabPageRemote.SuspendLayout();
			this.panelServer.SuspendLayout();
			this.tabPageGPS.SuspendLayout();
			this.tabPageAdvanced.SuspendLayout();
			this.panelOffline.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemOK);
			this.mainMenu.MenuItems.Add(this.menuItemCancel);
			this.menuItemOK.Text = "OK";
			this.menuItemOK.Click += new System.EventHandler(this.menuItemOK_Click);
			this.menuItemCancel.Text = "Cancel";
			this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPageGeneral);
			this.tabControl.Controls.Add(this.tabPageRemote);
			this.tabControl.Controls.Add(this.tabPageGPS);
			this.tabControl.Controls.Add(this.tabPageAdvanced);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.SelectedIndex = 0;
			// 
			// tabPageGeneral
			// 
			this.tabPageGeneral.Controls.Add(this.labelTripName);
			this.tabPageGeneral.Controls.Add(this.comboBoxTripName);
			this.tabPageGeneral.Controls.Add(this.buttonGetTrips);
			this.tabPageGeneral.Controls.Add(this.checkBoxAutomaticTrip);
			this.tabPageGeneral.Controls.Add(this.labelAutomaticTrip);
			this.tabPageGeneral.Controls.Add(this.checkBoxClearTripName);
			this.tabPageGeneral.Controls.Add(this.labelStore);
			this.tabPageGeneral.Controls.Add(this.radioButtonRemote);
			this.tabPageGeneral.Controls.Add(this.radioButtonLocal);
			this.tabPageGeneral.Controls.Add(this.labelUpload);
			this.tabPageGeneral.Controls.Add(this.textBoxUploadMinutes);
			this.tabPageGeneral.Controls.Add(this.labelUploadMinutes);
			this.tabPageGeneral.Controls.Add(this.textBoxUploadSeconds);
			this.tabPageGeneral.Controls.Add(this.labelUploadSeconds);
			this.tabPageGeneral.Controls.Add(this.labelUnit);
			this.tabPageGeneral.Controls.Add(this.comboBoxUnit);
			this.tabPageGeneral.Controls.Add(this.checkBoxAutoStart);
			this.tabPageGeneral.Controls.Add(this.checkBoxHideAdvanced);
			this.tabPageGeneral.Text = "General";
			this.labelTripName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelTripName.Location = new System.Drawing.Point(4, 4);
			this.labelTripName.Size = new System.Drawing.Size(150, 16);
			this.labelTripName.Text = "Trip name:";
			this.comboBoxTripName.Location = new System.Drawing.Point(4, 20);
			this.comboBoxTripName.Size = new System.Drawing.Size(150, 21);
			this.buttonGetTrips.Location = new System.Drawing.Point(158, 20);
			this.buttonGetTrips.Size = new System.Drawing.Size(70, 21);
			this.buttonGetTrips.Text = "Get trips";
			this.buttonGetTrips.Click += new System.EventHandler(this.buttonGetTrips_Click);
			this.checkBoxAutomaticTrip.Location = new System.Drawing.Point(4, 46);
			this.checkBoxAutomaticTrip.Size = new System.Drawing.Size(16, 18);
			this.labelAutomaticTrip.Location = new System.Drawing.Point(22, 48);
			this.labelAutomaticTrip.Size = new System.Drawing.Size(206, 16);
			this.labelAutomaticTrip.Text = "Automatic trip name when none";
			this.checkBoxClearTripName.Location = new System.Drawing.Point(4, 66);
			this.checkBoxClearTripName.Size = new System.Drawing.Size(224, 18);
			this.checkBoxClearTripName.Text = "Clear trip name at start";
			this.labelStore.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelStore.Location = new System.Drawing.Point(4, 90);
			this.labelStore.Size = new System.Drawing.Size(224, 16);
			this.labelStore.Text = "Store positions in:";
			this.radioButtonRemote.Location = new System.Drawing.Point(4, 106);
			this.radioButtonRemote.Size = new System.Drawing.Size(108, 18);
			this.radioButtonRemote.Text = "Remote server";
			this.radioButtonRemote.CheckedChanged += new System.EventHandler(this.radioButtonRemote_CheckedChanged);
			this.radioButtonLocal.Location = new System.Drawing.Point(116, 106);
			this.radioButtonLocal.Size = new System.Drawing.Size(112, 18);
			this.radioButtonLocal.Text = "Local database";
			this.labelUpload.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelUpload.Location = new System.Drawing.Point(4, 134);
			this.labelUpload.Size = new System.Drawing.Size(90, 16);
			this.labelUpload.Text = "Upload every:";
			this.textBoxUploadMinutes.Location = new System.Drawing.Point(96, 132);
			this.textBoxUploadMinutes.Size = new System.Drawing.Size(30, 20);
			this.labelUploadMinutes.Location = new System.Drawing.Point(128, 134);
			this.labelUploadMinutes.Size = new System.Drawing.Size(26, 16);
			this.labelUploadMinutes.Text = "min";
			this.textBoxUploadSeconds.Location = new System.Drawing.Point(156, 132);
			this.textBoxUploadSeconds.Size = new System.Drawing.Size(30, 20);
			this.labelUploadSeconds.Location = new System.Drawing.Point(188, 134);
			this.labelUploadSeconds.Size = new System.Drawing.Size(40, 16);
			this.labelUploadSeconds.Text = "sec";
			this.labelUnit.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelUnit.Location = new System.Drawing.Point(4, 160);
			this.labelUnit.Size = new System.Drawing.Size(90, 16);
			this.labelUnit.Text = "Units:";
			this.comboBoxUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxUnit.Location = new System.Drawing.Point(96, 158);
			this.comboBoxUnit.Size = new System.Drawing.Size(90, 21);
			this.comboBoxUnit.SelectedIndexChanged += new System.EventHandler(this.comboBoxUnit_SelectedIndexChanged);
			this.checkBoxAutoStart.Location = new System.Drawing.Point(4, 186);
			this.checkBoxAutoStart.Size = new System.Drawing.Size(224, 18);
			this.checkBoxAutoStart.Text = "Start tracking at startup";
			this.checkBoxHideAdvanced.Location = new System.Drawing.Point(4, 206);
			this.checkBoxHideAdvanced.Size = new System.Drawing.Size(224, 18);
			this.checkBoxHideAdvanced.Text = "Hide advanced options";
			// 
			// tabPageRemote
			// 
			this.tabPageRemote.Controls.Add(this.labelUsername);
			this.tabPageRemote.Controls.Add(this.textBoxUsername);
			this.tabPageRemote.Controls.Add(this.labelPassword);
			this.tabPageRemote.Controls.Add(this.textBoxPassword);
			this.tabPageRemote.Controls.Add(this.labelConnectionTimeout);
			this.tabPageRemote.Controls.Add(this.textBoxConnectionTimeout);
			this.tabPageRemote.Controls.Add(this.labelRetry1);
			this.tabPageRemote.Controls.Add(this.textBoxRetryErrors);
			this.tabPageRemote.Controls.Add(this.labelRetry2);
			this.tabPageRemote.Controls.Add(this.textBoxRetryMinutes);
			this.tabPageRemote.Controls.Add(this.labelRetry3);
			this.tabPageRemote.Controls.Add(this.panelServer);
			this.tabPageRemote.Text = "Remote";
			this.labelUsername.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelUsername.Location = new System.Drawing.Point(4, 6);
			this.labelUsername.Size = new System.Drawing.Size(72, 16);
			this.labelUsername.Text = "Username:";
			this.textBoxUsername.Location = new System.Drawing.Point(80, 4);
			this.textBoxUsername.Size = new System.Drawing.Size(148, 20);
			this.labelPassword.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelPassword.Location = new System.Drawing.Point(4, 30);
			this.labelPassword.Size = new System.Drawing.Size(72, 16);
			this.labelPassword.Text = "Password:";
			this.textBoxPassword.Location = new System.Drawing.Point(80, 28);
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(148, 20);
			this.labelConnectionTimeout.Location = new System.Drawing.Point(4, 56);
			this.labelConnectionTimeout.Size = new System.Drawing.Size(130, 16);
			this.labelConnectionTimeout.Text = "Connection timeout (sec):";
			this.textBoxConnectionTimeout.Location = new System.Drawing.Point(136, 54);
			this.textBoxConnectionTimeout.Size = new System.Drawing.Size(40, 20);
			this.labelRetry1.Location = new System.Drawing.Point(4, 82);
			this.labelRetry1.Size = new System.Drawing.Size(32, 16);
			this.labelRetry1.Text = "After";
			this.textBoxRetryErrors.Location = new System.Drawing.Point(36, 80);
			this.textBoxRetryErrors.Size = new System.Drawing.Size(30, 20);
			this.labelRetry2.Location = new System.Drawing.Point(68, 82);
			this.labelRetry2.Size = new System.Drawing.Size(70, 16);
			this.labelRetry2.Text = "errors, wait";
			this.textBoxRetryMinutes.Location = new System.Drawing.Point(138, 80);
			this.textBoxRetryMinutes.Size = new System.Drawing.Size(30, 20);
			this.labelRetry3.Location = new System.Drawing.Point(170, 82);
			this.labelRetry3.Size = new System.Drawing.Size(58, 16);
			this.labelRetry3.Text = "min";
			// 
			// panelServer
			// 
			this.panelServer.Controls.Add(this.labelServerIP);
			this.panelServer.Controls.Add(this.textBoxServerIP);
			this.panelServer.Controls.Add(this.labelServerPort);
			this.panelServer.Controls.Add(this.textBoxServerPort);
			this.panelServer.Controls.Add(this.labelServerFolder);
			this.panelServer.Controls.Add(this.textBoxServerFolder);
			this.panelServer.Controls.Add(this.labelServerExtension);
			this.panelServer.Controls.Add(this.textBoxServerExtension);
			this.panelServer.Location = new System.Drawing.Point(0, 108);
			this.panelServer.Size = new System.Drawing.Size(232, 104);
			this.labelServerIP.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelServerIP.Location = new System.Drawing.Point(4, 4);
			this.labelServerIP.Size = new System.Drawing.Size(64, 16);
			this.labelServerIP.Text = "Server:";
			this.textBoxServerIP.Location = new System.Drawing.Point(72, 2);
			this.textBoxServerIP.Size = new System.Drawing.Size(156, 20);
			this.labelServerPort.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelServerPort.Location = new System.Drawing.Point(4, 28);
			this.labelServerPort.Size = new System.Drawing.Size(64, 16);
			this.labelServerPort.Text = "Port:";
			this.textBoxServerPort.Location = new System.Drawing.Point(72, 26);
			this.textBoxServerPort.Size = new System.Drawing.Size(50, 20);
			this.labelServerFolder.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelServerFolder.Location = new System.Drawing.Point(4, 52);
			this.labelServerFolder.Size = new System.Drawing.Size(64, 16);
			this.labelServerFolder.Text = "Folder:";
			this.textBoxServerFolder.Location = new System.Drawing.Point(72, 50);
			this.textBoxServerFolder.Size = new System.Drawing.Size(156, 20);
			this.labelServerExtension.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelServerExtension.Location = new System.Drawing.Point(4, 76);
			this.labelServerExtension.Size = new System.Drawing.Size(64, 16);
			this.labelServerExtension.Text = "Extension:";
			this.textBoxServerExtension.Location = new System.Drawing.Point(72, 74);
			this.textBoxServerExtension.Size = new System.Drawing.Size(50, 20);
			// 
			// tabPageGPS
			// 
			this.tabPageGPS.Controls.Add(this.labelPort);
			this.tabPageGPS.Controls.Add(this.comboBoxPort);
			this.tabPageGPS.Controls.Add(this.labelBaudRate);
			this.tabPageGPS.Controls.Add(this.comboBoxBaudRate);
			this.tabPageGPS.Controls.Add(this.checkBoxGPSPowerSave);
			this.tabPageGPS.Controls.Add(this.labelGPSPowerSave);
			this.tabPageGPS.Controls.Add(this.labelMinimumSatellites);
			this.tabPageGPS.Controls.Add(this.textBoxMinimumSatellites);
			this.tabPageGPS.Controls.Add(this.checkBoxLogGPSPositions);
			this.tabPageGPS.Controls.Add(this.checkBoxConsecutive);
			this.tabPageGPS.Controls.Add(this.textBoxConsecutive);
			this.tabPageGPS.Controls.Add(this.labelConsecutive);
			this.tabPageGPS.Text = "GPS";
			this.labelPort.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelPort.Location = new System.Drawing.Point(4, 6);
			this.labelPort.Size = new System.Drawing.Size(80, 16);
			this.labelPort.Text = "COM port:";
			this.comboBoxPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPort.Location = new System.Drawing.Point(90, 4);
			this.comboBoxPort.Size = new System.Drawing.Size(80, 21);
			this.labelBaudRate.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelBaudRate.Location = new System.Drawing.Point(4, 32);
			this.labelBaudRate.Size = new System.Drawing.Size(80, 16);
			this.labelBaudRate.Text = "Baud rate:";
			this.comboBoxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxBaudRate.Location = new System.Drawing.Point(90, 30);
			this.comboBoxBaudRate.Size = new System.Drawing.Size(80, 21);
			this.checkBoxGPSPowerSave.Location = new System.Drawing.Point(4, 58);
			this.checkBoxGPSPowerSave.Size = new System.Drawing.Size(16, 18);
			this.labelGPSPowerSave.Location = new System.Drawing.Point(22, 60);
			this.labelGPSPowerSave.Size = new System.Drawing.Size(206, 16);
			this.labelGPSPowerSave.Text = "Close GPS port between positions";
			this.labelMinimumSatellites.Location = new System.Drawing.Point(4, 84);
			this.labelMinimumSatellites.Size = new System.Drawing.Size(110, 16);
			this.labelMinimumSatellites.Text = "Minimum satellites:";
			this.textBoxMinimumSatellites.Location = new System.Drawing.Point(116, 82);
			this.textBoxMinimumSatellites.Size = new System.Drawing.Size(30, 20);
			this.checkBoxLogGPSPositions.Location = new System.Drawing.Point(4, 108);
			this.checkBoxLogGPSPositions.Size = new System.Drawing.Size(224, 18);
			this.checkBoxLogGPSPositions.Text = "Log GPS positions";
			this.checkBoxConsecutive.Location = new System.Drawing.Point(4, 130);
			this.checkBoxConsecutive.Size = new System.Drawing.Size(224, 18);
			this.checkBoxConsecutive.Text = "Skip positions closer than";
			this.textBoxConsecutive.Location = new System.Drawing.Point(22, 150);
			this.textBoxConsecutive.Size = new System.Drawing.Size(50, 20);
			this.labelConsecutive.Location = new System.Drawing.Point(76, 152);
			this.labelConsecutive.Size = new System.Drawing.Size(60, 16);
			this.labelConsecutive.Text = "meters";
			// 
			// tabPageAdvanced
			// 
			this.tabPageAdvanced.Controls.Add(this.panelOffline);
			this.tabPageAdvanced.Controls.Add(this.labelExport);
			this.tabPageAdvanced.Controls.Add(this.checkBoxKMLGenerate);
			this.tabPageAdvanced.Controls.Add(this.checkBoxGPXGenerate);
			this.tabPageAdvanced.Controls.Add(this.labelColors);
			this.tabPageAdvanced.Controls.Add(this.buttonFG);
			this.tabPageAdvanced.Controls.Add(this.buttonBG);
			this.tabPageAdvanced.Text = "Advanced";
			this.panelOffline.Controls.Add(this.labelOffline);
			this.panelOffline.Controls.Add(this.radioButtonOfflineUnable);
			this.panelOffline.Controls.Add(this.radioButtonOfflineAlways);
			this.panelOffline.Controls.Add(this.radioButtonOfflineNever);
			this.panelOffline.Controls.Add(this.checkBoxOfflineAuto);
			this.panelOffline.Location = new System.Drawing.Point(0, 0);
			this.panelOffline.Size = new System.Drawing.Size(232, 100);
			this.labelOffline.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelOffline.Location = new System.Drawing.Point(4, 4);
			this.labelOffline.Size = new System.Drawing.Size(224, 16);
			this.labelOffline.Text = "Store positions offline:";
			this.radioButtonOfflineUnable.Location = new System.Drawing.Point(4, 20);
			this.radioButtonOfflineUnable.Size = new System.Drawing.Size(224, 18);
			this.radioButtonOfflineUnable.Text = "Unable to connect";
			this.radioButtonOfflineAlways.Location = new System.Drawing.Point(4, 38);
			this.radioButtonOfflineAlways.Size = new System.Drawing.Size(224, 18);
			this.radioButtonOfflineAlways.Text = "Always";
			this.radioButtonOfflineNever.Location = new System.Drawing.Point(4, 56);
			this.radioButtonOfflineNever.Size = new System.Drawing.Size(224, 18);
			this.radioButtonOfflineNever.Text = "Never";
			this.checkBoxOfflineAuto.Location = new System.Drawing.Point(4, 78);
			this.checkBoxOfflineAuto.Size = new System.Drawing.Size(224, 18);
			this.checkBoxOfflineAuto.Text = "Upload offline positions automatically";
			this.labelExport.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelExport.Location = new System.Drawing.Point(4, 106);
			this.labelExport.Size = new System.Drawing.Size(224, 16);
			this.labelExport.Text = "Export after each upload:";
			this.checkBoxKMLGenerate.Location = new System.Drawing.Point(4, 122);
			this.checkBoxKMLGenerate.Size = new System.Drawing.Size(100, 18);
			this.checkBoxKMLGenerate.Text = "KML";
			this.checkBoxGPXGenerate.Location = new System.Drawing.Point(110, 122);
			this.checkBoxGPXGenerate.Size = new System.Drawing.Size(100, 18);
			this.checkBoxGPXGenerate.Text = "GPX";
			this.labelColors.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelColors.Location = new System.Drawing.Point(4, 148);
			this.labelColors.Size = new System.Drawing.Size(224, 16);
			this.labelColors.Text = "Colors (text, background):";
			this.buttonFG.Location = new System.Drawing.Point(4, 166);
			this.buttonFG.Size = new System.Drawing.Size(60, 22);
			this.buttonFG.Click += new System.EventHandler(this.buttonColor_Click);
			this.buttonBG.Location = new System.Drawing.Point(70, 166);
			this.buttonBG.Size = new System.Drawing.Size(60, 22);
			this.buttonBG.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// FormConfig
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.tabControl);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Menu = this.mainMenu;
			this.Name = "FormConfig";
			this.Text = "Configuration";
			this.panelOffline.ResumeLayout(false);
			this.tabPageAdvanced.ResumeLayout(false);
			this.tabPageGPS.ResumeLayout(false);
			this.panelServer.ResumeLayout(false);
			this.tabPageRemote.ResumeLayout(false);
			this.tabPageGeneral.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public void SetColors(Color colorBG, Color colorFG)
		{
			Utils.Generic.ChangeControlsBGColor(Controls, colorBG);
			Utils.Generic.ChangeControlsFGColor(Controls, colorFG);

			// A page taken out by HideTab is not under Controls, so every page is coloured here
			// directly.
			foreach (TabPage oPage in m_aTabs)
			{
				Utils.Generic.ChangeControlsBGColor(oPage.Controls, colorBG);
				Utils.Generic.ChangeControlsFGColor(oPage.Controls, colorFG);
				oPage.BackColor = colorBG;
			}

			BackColor = colorBG;
		}

		/// <summary>
		/// Takes the page out of the tab control; ShowTab puts it back at its original position.
		/// </summary>
		public void HideTab(TabPage oPage)
		{
			// The Contains check makes hiding an already hidden page a no-op.
			if (tabControl.TabPages.Contains(oPage))
			{
				tabControl.TabPages.Remove(oPage);
			}
		}

		public void ShowTab(TabPage oPage)
		{
			// Without this check, showing a page that is already shown would insert it a second
			// time.
			if (tabControl.TabPages.Contains(oPage))
			{
				return;
			}

			// The page goes after every page that precedes it in m_aTabs and is shown now.
			int nIndex = 0;
			// Counts the shown pages that come before oPage in m_aTabs. For example, with Remote
			// hidden, ShowTab(tabPageRemote) counts General at i=0 and stops at i=1, so Remote is
			// inserted at index 1. A page that is not in m_aTabs counts every shown page and ends
			// up last.
			for (int i = 0; i < m_aTabs.Length && m_aTabs[i] != oPage; i++)
			{
				if (tabControl.TabPages.Contains(m_aTabs[i]))
				{
					nIndex++;
				}
			}
			tabControl.TabPages.Insert(nIndex, oPage);
		}

		private void menuItemOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the form when it was opened with ShowDialog, and the
			// caller sees OK.
			DialogResult = DialogResult.OK;
		}

		private void menuItemCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void radioButtonRemote_CheckedChanged(object sender, System.EventArgs e)
		{
			// Checking Local unchecks Remote because both buttons share tabPageGeneral, so this
			// handler runs in both directions.
			if (radioButtonRemote.Checked)
			{
				ShowTab(tabPageRemote);
			}
			else
			{
				HideTab(tabPageRemote);
			}
		}

		private void comboBoxUnit_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 1 ("Imperial") shows feet. Any other index, including -1, shows meters.
			labelConsecutive.Text = (comboBoxUnit.SelectedIndex == 1) ? "feet" : "meters";
		}

		private void buttonColor_Click(object sender, System.EventArgs e)
		{
			// One handler serves both colour buttons, and the chosen colour is kept in the clicked
			// button's BackColor.
			Button oButton = (Button)sender;

			using (ColorDialog oDialog = new ColorDialog())
			{
				oDialog.Color = oButton.BackColor;
				// On Cancel the button keeps its old colour; the using block disposes the dialog
				// either way.
				if (oDialog.ShowDialog() == DialogResult.OK)
				{
					oButton.BackColor = oDialog.Color;
				}
			}
		}

		private void buttonGetTrips_Click(object sender, System.EventArgs e)
		{
			// The trip list comes from whichever storage is selected now, even if that choice has
			// not yet been confirmed with OK.
			bool bRemote = radioButtonRemote.Checked;
			// The current text is saved before the list is refilled so it can be restored
			// afterwards.
			string cPrevious = comboBoxTripName.Text;
			FormTrips.FillTripList(comboBoxTripName.Items, Program.g_Main.GetTripList(bRemote), "<None>");

			int nIndex = comboBoxTripName.Items.IndexOf(cPrevious);
			if (nIndex >= 0)
			{
				comboBoxTripName.SelectedIndex = nIndex;
			}
			else
			{
				// A name that is not in the new list is put back as typed text rather than lost.
				comboBoxTripName.Text = cPrevious;
			}
		}
	}
}
