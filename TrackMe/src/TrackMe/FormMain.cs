/*
 * Main window of a GPS tracker. It reads NMEA text from a serial port and keeps the newest GGA
 * sentence. On a timer it turns that sentence into decimal coordinates and stores them in one of
 * three places, depending on configuration: a remote web server, a local Offline queue table, or a
 * local Positions table. The serial handler writes m_stLastPositionRead under lock(this);
 * timerCheckConnection reads it to refresh the status labels, and timerGetData drives
 * UploadLastPosition, which also runs geofence alerts and optional KML/GPX exports. Start must run
 * first: it opens the port and enables both timers, and Stop reverses that and clears the buffered
 * sentence and distance reference. Most helpers return true on failure and false on success,
 * matching the DB and Comm calls they wrap, and report progress through AddText into the log list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using Utils;
using System.ComponentModel;
using System.Diagnostics;

using System.IO;
using System.Reflection;

using OpenNETCF.IO.Serial;
using OpenNETCF.Windows.Forms;
using OpenNETCF.Drawing;
using System.Threading;

using System.Data.SqlServerCe;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace TrackMe
{
    /// <summary>
    /// Main form of the application.
    /// </summary>
    public class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Drives storing: UploadLastPosition runs on each tick while the port is open. The
        /// interval starts at 1000 ms from the designer. Start sets it to 5000 ms, and so does the
        /// wait for a reconnect. After each parsed fix it becomes the configured upload period.
        /// </summary>
        private System.Windows.Forms.Timer timerGetData;
        /// <summary>
        /// Polls every 5000 ms to refresh the status and satellite labels from the last GGA
        /// sentence; this timer never stores or uploads anything.
        /// </summary>
        private System.Windows.Forms.Timer timerCheckConnection;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItemMain;
        private System.Windows.Forms.MenuItem menuItemAbout;
        private System.Windows.Forms.MenuItem menuItemHelp;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuTools;
        private System.Windows.Forms.MenuItem menuItemTurnOffScreen;
        private System.Windows.Forms.Panel panelInfo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelSatellites;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.MenuItem menuItemConfig;
        private System.Windows.Forms.MenuItem menuItemUploadOfflinePositions;
        private System.Windows.Forms.MenuItem menuItemExportData;
        private System.Windows.Forms.MenuItem menuItemDelete;
        private System.Windows.Forms.MenuItem menuItemClearLog;
        private System.Windows.Forms.MenuItem menuItemFindClosestBuddy;
        private System.Windows.Forms.MenuItem menuItemForceUpdateNow;
        private System.Windows.Forms.MenuItem menuItemSendPositionByEmail;
        private System.Windows.Forms.ListView listViewStatus;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItemGFResetNotifications;
        private System.Windows.Forms.MenuItem menuItemGFShowAlerts;
        private System.Windows.Forms.MenuItem menuItemEnableAllAlerts;
        private System.Windows.Forms.MenuItem menuItemDisableAllAlerts;
        private System.Windows.Forms.MenuItem menuItemSendPositionBySMS;
        private System.Windows.Forms.MenuItem menuItemShowCurrentPosition;
        private System.Windows.Forms.MenuItem menuItemManageTrips;
        private OpenNETCF.Windows.Forms.Button2 buttonConfig;
        private OpenNETCF.Windows.Forms.Button2 buttonTools;
        private OpenNETCF.Windows.Forms.Button2 buttonGeoFence;
        private OpenNETCF.Windows.Forms.Button2 buttonShowCurrentPosition;
        private OpenNETCF.Windows.Forms.Button2 buttonStop;
        private OpenNETCF.Windows.Forms.Button2 buttonStart;
        /// <summary>
        /// Fires every 300000 ms (five minutes) to try uploading queued offline positions. The
        /// constructor and the config handler set Enabled from OfflineAuto, which overrides the
        /// designer default of true.
        /// </summary>
        private System.Windows.Forms.Timer timerOfflineAuto;

        /// <summary>
        /// Static and created once in the constructor with a fixed first port name; OpenCOMPort
        /// replaces the name and baud rate from configuration before every open.
        /// </summary>
        private static Port m_Port; ///Serial port
        
        /// <summary>
        /// Child forms are created lazily on first use and then kept, so their contents survive
        /// between openings; every place that touches them null-checks them first.
        /// </summary>
        private FormForceUpdate m_ForceUpdate; ///Form to edit force update data
        private FormExport m_Export; ///Form to export GPS data
        private FormDelete m_Delete; ///Form to delete GPS data
        private FormTrips m_Trips; ///Form to manipulate trips
        private FormTools m_Tools; ///Form with tools

        private Config m_Config; ///Configuration parameters
        /// <summary>
        /// Created in the constructor and connected to local.sdf beside the executable. Its
        /// RunQuery, GetScalar and GetResultset calls return true on failure, with the reason in
        /// LastError.
        /// </summary>
        public DB m_DB; ///DB engine 

        /// <summary>
        /// Written by port_DataReceived with only the raw sentence and its receive time; the
        /// numeric fields are zeroed there and filled on a local copy during UploadLastPosition.
        /// The serial handler writes it under lock(this), and the upload and position readers take
        /// the same lock to read it.
        /// </summary>
        private Generic.stGPSPosition m_stLastPositionRead; ///Last GPGGA position read from GPS
        /// <summary>
        /// Reference point for the consecutive-distance filter and for speed. An empty cGPSMessage
        /// means nothing has been stored in this session, which disables both; Stop clears it, so
        /// the first fix after a restart skips the distance filter.
        /// </summary>
        private Generic.stGPSPosition m_stLastPositionUploaded; ///Last GPGGA position uploaded to database

        /// <summary>
        /// Holds the tail of received text that has no CRLF yet, so a sentence split across two
        /// receive events is joined before parsing. Stop and the power-save path reset it so
        /// leftovers from a closed session are not glued to new input.
        /// </summary>
        private string m_cGPSBufferRemaining; ///Content of the m_Port buffer

        /// <summary>
        /// Lets DoUpdate hand a log message to the UI thread through Invoke.
        /// </summary>
        private delegate void UpdateStatusDelegate(string message);

        /// <summary>
        /// Set when a position lands in the Offline table. Stop uses it to warn once that queued
        /// positions exist. Start clears it, as does Stop after warning and an offline upload with
        /// no failure.
        /// </summary>
        private bool m_bAnyOffline; ///If there are offline positions to upload

        /// <summary>
        /// Constructor function
        /// </summary>
        public FormMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Icons are loaded right after the designer code because LoadIcons assigns images to
            // buttons that InitializeComponent creates.
            LoadIcons();

            m_ForceUpdate = null;
            m_Export = null;
            m_Delete = null;
            m_Trips = null;
            m_Tools = null;

            buttonStop.Visible = false;
            buttonStart.Visible = true;

            m_bAnyOffline = false;

            // The port is not opened here; this only fixes the framing (no parity, one stop bit)
            // and hooks the receive handler. The name and baud rate are set in OpenCOMPort.
            m_Port = new OpenNETCF.IO.Serial.Port("COM1:");
            m_Port.Settings.Parity = OpenNETCF.IO.Serial.Parity.none;
            m_Port.Settings.StopBits = OpenNETCF.IO.Serial.StopBits.one;
            m_Port.DataReceived += new Port.CommEvent(port_DataReceived);

            // The Config object is created even when the file is missing, so m_Config is never
            // null for the rest of the form; LoadConfig runs only if the file exists. AddText
            // reads this.Config colours, so this must come before the first AddText call.
            m_Config = new Config( Generic.GetAppPath()+"\\config.dat" );
            if (File.Exists(m_Config.ConfigFile))
                m_Config.LoadConfig();

            // Empty messages mark both positions as unset; the timers and UploadLastPosition test
            // for an empty message before splitting it.
            m_stLastPositionRead.cGPSMessage = "";
            m_stLastPositionUploaded.cGPSMessage = "";

            labelStatus.Text = "No Connection.";
            labelSatellites.Text = "Not found.";

            timerCheckConnection.Enabled = false;
            timerGetData.Enabled = false;

            m_DB = new DB();

            Version oVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            AddText("Welcome to TrackMe!!", Color.Brown);
            AddText("Version " + oVersion.Major + "." + oVersion.Minor + "." + oVersion.Build + "." + oVersion.Revision, Color.Brown);
            AddText("Programmed by Eltevel Lorsalix", Color.Brown);
            AddText("Please visit melremex.example for other", Color.Brown);
            AddText("freeware/shareware applications.", Color.Brown);

            // Connect returns true on failure; the error is then logged in red and the form still
            // opens, leaving later database calls to report their own errors.
            if(m_DB.Connect(Generic.GetAppPath()+"\\local.sdf"))
            {
                AddText(m_DB.LastError, Color.Red);
            }

            // Auto start runs only after the config is loaded and the database connection was
            // attempted, since Start and the upload path rely on both.
            if (m_Config.AutoStart)
                Start();

            // This overrides the designer's Enabled=true, so automatic offline upload runs only
            // when configured.
            timerOfflineAuto.Enabled = m_Config.OfflineAuto;

            // Colours are applied last so the welcome lines already in the log are recoloured as
            // well.
            ChangeFormsColors();
        }

        public void LoadIcons()
        {
            // Icons are read from an icons folder beside the executable. All six images share one
            // try, so the first missing file stops loading there, later buttons keep no image, and
            // one error message is shown.
            string cAppPath = Utils.Generic.GetAppPath() + "/icons/";
            try
            {
                buttonConfig.Image = new Bitmap(cAppPath + "configure.png");
                buttonConfig.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.TopLeft;

                buttonTools.Image = new Bitmap(cAppPath + "tools.png");
                buttonTools.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.TopLeft;

                buttonGeoFence.Image = new Bitmap(cAppPath + "geofence.png");
                buttonGeoFence.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.TopLeft;

                buttonShowCurrentPosition.Image = new Bitmap(cAppPath + "current_position_map.png");
                buttonShowCurrentPosition.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.TopLeft;

                buttonStart.Image = new Bitmap(cAppPath + "start.png");
                buttonStart.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleCenter;

                buttonStop.Image = new Bitmap(cAppPath + "stop.png");
                buttonStop.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleCenter;
            }
            catch (Exception ex)
            {
                Generic.ShowErrorMessage("Error loading icons (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Child forms owned by this form are released before the base form's own resources.
            if (m_Trips != null)
                m_Trips.Dispose();

            if (m_Delete != null)
                m_Delete.Dispose();

            if (m_Export != null)
                m_Export.Dispose();

            if (m_ForceUpdate != null)
                m_ForceUpdate.Dispose();

            if (m_Tools != null)
                m_Tools.Dispose();

            base.Dispose( disposing );
        }

        private System.ComponentModel.IContainer components;
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.timerGetData = new System.Windows.Forms.Timer();
            this.timerCheckConnection = new System.Windows.Forms.Timer();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemMain = new System.Windows.Forms.MenuItem();
            this.menuItemConfig = new System.Windows.Forms.MenuItem();
            this.menuTools = new System.Windows.Forms.MenuItem();
            this.menuItemUploadOfflinePositions = new System.Windows.Forms.MenuItem();
            this.menuItemForceUpdateNow = new System.Windows.Forms.MenuItem();
            this.menuItemExportData = new System.Windows.Forms.MenuItem();
            this.menuItemDelete = new System.Windows.Forms.MenuItem();
            this.menuItemManageTrips = new System.Windows.Forms.MenuItem();
            this.menuItemFindClosestBuddy = new System.Windows.Forms.MenuItem();
            this.menuItemSendPositionByEmail = new System.Windows.Forms.MenuItem();
            this.menuItemSendPositionBySMS = new System.Windows.Forms.MenuItem();
            this.menuItemClearLog = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemGFShowAlerts = new System.Windows.Forms.MenuItem();
            this.menuItemGFResetNotifications = new System.Windows.Forms.MenuItem();
            this.menuItemEnableAllAlerts = new System.Windows.Forms.MenuItem();
            this.menuItemDisableAllAlerts = new System.Windows.Forms.MenuItem();
            this.menuItemShowCurrentPosition = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemTurnOffScreen = new System.Windows.Forms.MenuItem();
            this.panelInfo = new System.Windows.Forms.Panel();
            this.buttonStop = new OpenNETCF.Windows.Forms.Button2();
            this.buttonStart = new OpenNETCF.Windows.Forms.Button2();
            this.label2 = new System.Windows.Forms.Label();
            this.labelSatellites = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.buttonShowCurrentPosition = new OpenNETCF.Windows.Forms.Button2();
            this.buttonGeoFence = new OpenNETCF.Windows.Forms.Button2();
            this.buttonTools = new OpenNETCF.Windows.Forms.Button2();
            this.buttonConfig = new OpenNETCF.Windows.Forms.Button2();
            this.listViewStatus = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.timerOfflineAuto = new System.Windows.Forms.Timer();
            this.panelInfo.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerGetData
            // 
            this.timerGetData.Interval = 1000;
            this.timerGetData.Tick += new System.EventHandler(this.timerGetData_Tick);
            // 
            // timerCheckConnection
            // 
            this.timerCheckConnection.Interval = 5000;
            this.timerCheckConnection.Tick += new System.EventHandler(this.timerCheckConnection_Tick);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemMain);
            this.mainMenu1.MenuItems.Add(this.menuItemTurnOffScreen);
            // 
            // menuItemMain
            // 
            this.menuItemMain.MenuItems.Add(this.menuItemConfig);
            this.menuItemMain.MenuItems.Add(this.menuTools);
            this.menuItemMain.MenuItems.Add(this.menuItem1);
            this.menuItemMain.MenuItems.Add(this.menuItemShowCurrentPosition);
            this.menuItemMain.MenuItems.Add(this.menuItemAbout);
            this.menuItemMain.MenuItems.Add(this.menuItemHelp);
            this.menuItemMain.MenuItems.Add(this.menuItemExit);
            this.menuItemMain.Text = "Menu";
            // 
            // menuItemConfig
            // 
            this.menuItemConfig.Text = "Config";
            this.menuItemConfig.Click += new System.EventHandler(this.menuItemConfig_Click);
            // 
            // menuTools
            // 
            this.menuTools.MenuItems.Add(this.menuItemUploadOfflinePositions);
            this.menuTools.MenuItems.Add(this.menuItemForceUpdateNow);
            this.menuTools.MenuItems.Add(this.menuItemExportData);
            this.menuTools.MenuItems.Add(this.menuItemDelete);
            this.menuTools.MenuItems.Add(this.menuItemManageTrips);
            this.menuTools.MenuItems.Add(this.menuItemFindClosestBuddy);
            this.menuTools.MenuItems.Add(this.menuItemSendPositionByEmail);
            this.menuTools.MenuItems.Add(this.menuItemSendPositionBySMS);
            this.menuTools.MenuItems.Add(this.menuItemClearLog);
            this.menuTools.Text = "Tools";
            // 
            // menuItemUploadOfflinePositions
            // 
            this.menuItemUploadOfflinePositions.Text = "Upload offline positions";
            this.menuItemUploadOfflinePositions.Click += new System.EventHandler(this.menuItemUploadOfflinePositions_Click);
            // 
            // menuItemForceUpdateNow
            // 
            this.menuItemForceUpdateNow.Text = "Force Update now";
            this.menuItemForceUpdateNow.Click += new System.EventHandler(this.menuItemForceUpdateNow_Click);
            // 
            // menuItemExportData
            // 
            this.menuItemExportData.Text = "Export GPS Positions...";
            this.menuItemExportData.Click += new System.EventHandler(this.menuItemExportData_Click);
            // 
            // menuItemDelete
            // 
            this.menuItemDelete.Text = "Delete GPS Positions...";
            this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
            // 
            // menuItemManageTrips
            // 
            this.menuItemManageTrips.Text = "Manage Trips";
            this.menuItemManageTrips.Click += new System.EventHandler(this.menuItemManageTrips_Click);
            // 
            // menuItemFindClosestBuddy
            // 
            this.menuItemFindClosestBuddy.Text = "Find closest buddy";
            this.menuItemFindClosestBuddy.Click += new System.EventHandler(this.menuItemFindClosestBuddy_Click);
            // 
            // menuItemSendPositionByEmail
            // 
            this.menuItemSendPositionByEmail.Text = "Send position by email";
            this.menuItemSendPositionByEmail.Click += new System.EventHandler(this.menuItemSendPositionByEmail_Click);
            // 
            // menuItemSendPositionBySMS
            // 
            this.menuItemSendPositionBySMS.Text = "Send position by SMS";
            this.menuItemSendPositionBySMS.Click += new System.EventHandler(this.menuItemSendPositionBySMS_Click);
            // 
            // menuItemClearLog
            // 
            this.menuItemClearLog.Text = "Clear log window";
            this.menuItemClearLog.Click += new System.EventHandler(this.menuItemClearLog_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.menuItemGFShowAlerts);
            this.menuItem1.MenuItems.Add(this.menuItemGFResetNotifications);
            this.menuItem1.MenuItems.Add(this.menuItemEnableAllAlerts);
            this.menuItem1.MenuItems.Add(this.menuItemDisableAllAlerts);
            this.menuItem1.Text = "GeoFence";
            // 
            // menuItemGFShowAlerts
            // 
            this.menuItemGFShowAlerts.Text = "Show Alerts";
            this.menuItemGFShowAlerts.Click += new System.EventHandler(this.menuItemGFShowAlerts_Click);
            // 
            // menuItemGFResetNotifications
            // 
            this.menuItemGFResetNotifications.Text = "Reset notifications";
            this.menuItemGFResetNotifications.Click += new System.EventHandler(this.menuItemGFResetNotifications_Click);
            // 
            // menuItemEnableAllAlerts
            // 
            this.menuItemEnableAllAlerts.Text = "Enable all alerts";
            this.menuItemEnableAllAlerts.Click += new System.EventHandler(this.menuItemEnableAllAlerts_Click);
            // 
            // menuItemDisableAllAlerts
            // 
            this.menuItemDisableAllAlerts.Text = "Disable all alerts";
            this.menuItemDisableAllAlerts.Click += new System.EventHandler(this.menuItemDisableAllAlerts_Click);
            // 
            // menuItemShowCurrentPosition
            // 
            this.menuItemShowCurrentPosition.Text = "Show position on map";
            this.menuItemShowCurrentPosition.Click += new System.EventHandler(this.menuItemShowCurrentPosition_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Text = "About";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Text = "Help";
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItemTurnOffScreen
            // 
            this.menuItemTurnOffScreen.Text = "Screen Off";
            this.menuItemTurnOffScreen.Click += new System.EventHandler(this.menuItemTurnOffScreen_Click);
            // 
            // panelInfo
            // 
            this.panelInfo.BackColor = System.Drawing.Color.White;
            this.panelInfo.Controls.Add(this.buttonStop);
            this.panelInfo.Controls.Add(this.buttonStart);
            this.panelInfo.Controls.Add(this.label2);
            this.panelInfo.Controls.Add(this.labelSatellites);
            this.panelInfo.Controls.Add(this.label1);
            this.panelInfo.Controls.Add(this.labelStatus);
            this.panelInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelInfo.Location = new System.Drawing.Point(0, 0);
            this.panelInfo.Name = "panelInfo";
            this.panelInfo.Size = new System.Drawing.Size(240, 38);
            // 
            // buttonStop
            // 
            this.buttonStop.ActiveBackColor = System.Drawing.Color.LightGray;
            this.buttonStop.BackColor = System.Drawing.Color.Gainsboro;
            this.buttonStop.BackgroundImage = null;
            this.buttonStop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.buttonStop.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonStop.Location = new System.Drawing.Point(160, 0);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(40, 38);
            this.buttonStop.TabIndex = 28;
            this.buttonStop.TabStop = false;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // buttonStart
            // 
            this.buttonStart.ActiveBackColor = System.Drawing.Color.LightGray;
            this.buttonStart.BackColor = System.Drawing.Color.Gainsboro;
            this.buttonStart.BackgroundImage = null;
            this.buttonStart.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.buttonStart.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonStart.Location = new System.Drawing.Point(200, 0);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(40, 38);
            this.buttonStart.TabIndex = 27;
            this.buttonStart.TabStop = false;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(192)))));
            this.label2.Location = new System.Drawing.Point(3, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.Text = "Satellites:";
            // 
            // labelSatellites
            // 
            this.labelSatellites.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.labelSatellites.ForeColor = System.Drawing.Color.Black;
            this.labelSatellites.Location = new System.Drawing.Point(61, 21);
            this.labelSatellites.Name = "labelSatellites";
            this.labelSatellites.Size = new System.Drawing.Size(119, 13);
            this.labelSatellites.Text = "labelSatellites";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(192)))));
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.Text = "Status:";
            // 
            // labelStatus
            // 
            this.labelStatus.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.labelStatus.ForeColor = System.Drawing.Color.Black;
            this.labelStatus.Location = new System.Drawing.Point(61, 8);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(126, 13);
            this.labelStatus.Text = "labelStatus";
            // 
            // panelBottom
            // 
            this.panelBottom.BackColor = System.Drawing.Color.White;
            this.panelBottom.Controls.Add(this.buttonShowCurrentPosition);
            this.panelBottom.Controls.Add(this.buttonGeoFence);
            this.panelBottom.Controls.Add(this.buttonTools);
            this.panelBottom.Controls.Add(this.buttonConfig);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 230);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(240, 38);
            // 
            // buttonShowCurrentPosition
            // 
            this.buttonShowCurrentPosition.ActiveBackColor = System.Drawing.Color.LightGray;
            this.buttonShowCurrentPosition.BackColor = System.Drawing.Color.Gainsboro;
            this.buttonShowCurrentPosition.BackgroundImage = null;
            this.buttonShowCurrentPosition.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.buttonShowCurrentPosition.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonShowCurrentPosition.Location = new System.Drawing.Point(120, 0);
            this.buttonShowCurrentPosition.Name = "buttonShowCurrentPosition";
            this.buttonShowCurrentPosition.Size = new System.Drawing.Size(40, 38);
            this.buttonShowCurrentPosition.TabIndex = 26;
            this.buttonShowCurrentPosition.TabStop = false;
            this.buttonShowCurrentPosition.Click += new System.EventHandler(this.buttonShowCurrentPosition_Click);
            // 
            // buttonGeoFence
            // 
            this.buttonGeoFence.ActiveBackColor = System.Drawing.Color.LightGray;
            this.buttonGeoFence.BackColor = System.Drawing.Color.Gainsboro;
            this.buttonGeoFence.BackgroundImage = null;
            this.buttonGeoFence.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.buttonGeoFence.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonGeoFence.Location = new System.Drawing.Point(80, 0);
            this.buttonGeoFence.Name = "buttonGeoFence";
            this.buttonGeoFence.Size = new System.Drawing.Size(40, 38);
            this.buttonGeoFence.TabIndex = 25;
            this.buttonGeoFence.TabStop = false;
            this.buttonGeoFence.Click += new System.EventHandler(this.buttonGeoFence_Click);
            // 
            // buttonTools
            // 
            this.buttonTools.ActiveBackColor = System.Drawing.Color.LightGray;
            this.buttonTools.BackColor = System.Drawing.Color.Gainsboro;
            this.buttonTools.BackgroundImage = null;
            this.buttonTools.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.buttonTools.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonTools.Location = new System.Drawing.Point(40, 0);
            this.buttonTools.Name = "buttonTools";
            this.buttonTools.Size = new System.Drawing.Size(40, 38);
            this.buttonTools.TabIndex = 24;
            this.buttonTools.TabStop = false;
            this.buttonTools.Click += new System.EventHandler(this.buttonTools_Click);
            // 
            // buttonConfig
            // 
            this.buttonConfig.ActiveBackColor = System.Drawing.Color.LightGray;
            this.buttonConfig.BackColor = System.Drawing.Color.Gainsboro;
            this.buttonConfig.BackgroundImage = null;
            this.buttonConfig.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.buttonConfig.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonConfig.Location = new System.Drawing.Point(0, 0);
            this.buttonConfig.Name = "buttonConfig";
            this.buttonConfig.Size = new System.Drawing.Size(40, 38);
            this.buttonConfig.TabIndex = 23;
            this.buttonConfig.TabStop = false;
            this.buttonConfig.Click += new System.EventHandler(this.buttonConfig_Click);
            // 
            // listViewStatus
            // 
            this.listViewStatus.BackColor = System.Drawing.Color.White;
            this.listViewStatus.Columns.Add(this.columnHeader1);
            this.listViewStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewStatus.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.listViewStatus.ForeColor = System.Drawing.Color.White;
            this.listViewStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewStatus.Location = new System.Drawing.Point(0, 38);
            this.listViewStatus.Name = "listViewStatus";
            this.listViewStatus.Size = new System.Drawing.Size(240, 192);
            this.listViewStatus.TabIndex = 19;
            this.listViewStatus.TabStop = false;
            this.listViewStatus.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ColumnHeader";
            this.columnHeader1.Width = 700;
            // 
            // timerOfflineAuto
            // 
            this.timerOfflineAuto.Enabled = true;
            this.timerOfflineAuto.Interval = 300000;
            this.timerOfflineAuto.Tick += new System.EventHandler(this.timerOfflineAuto_Tick);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.listViewStatus);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panelInfo);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "FormMain";
            this.Text = "TrackMe";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
            this.panelInfo.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Recolours all controls through the Generic helpers, then sets the two panels, every
        /// existing log item and the two value labels explicitly. Log items need the loop because
        /// AddText fixes each item's BackColor when it is created.
        /// </summary>
        public void SetColors(Color colorBG, Color colorFG)
        {
            Generic.ChangeControlsBGColor(Controls, colorBG);
            Generic.ChangeControlsFGColor(Controls, colorFG);

            panelInfo.BackColor = colorBG;
            panelBottom.BackColor = colorBG;

            for (int i = 0; i < listViewStatus.Items.Count; i++)
            {
                listViewStatus.Items[i].BackColor = colorBG;
            }

            labelStatus.ForeColor = colorFG;
            labelSatellites.ForeColor = colorFG;
        }

        /// <summary>
        /// Pushes the configured colours to this form and to whichever child forms have already
        /// been created.
        /// </summary>
        private void ChangeFormsColors()
        {
            SetColors(this.Config.BGColor, this.Config.FGColor);

            if(m_Trips!=null)
                m_Trips.SetColors(this.Config.BGColor, this.Config.FGColor);

            if(m_Delete!=null)
                m_Delete.SetColors(this.Config.BGColor, this.Config.FGColor);

            if(m_Export!=null)
                m_Export.SetColors(this.Config.BGColor, this.Config.FGColor);

            if (m_ForceUpdate != null)
                m_ForceUpdate.SetColors(this.Config.BGColor, this.Config.FGColor);

            if (m_Tools != null)
                m_Tools.SetColors(this.Config.BGColor, this.Config.FGColor);
        }

        /// <summary>
        /// Stop disables both timers and closes the port before the database is disconnected, so no
        /// tick can run against a closed database while the form shuts down.
        /// </summary>
        private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Stop();

            m_DB.Disconnect();

            if (m_Trips != null)
                m_Trips.Dispose();

            if (m_Delete != null)
                m_Delete.Dispose();

            if (m_Export != null)
                m_Export.Dispose();

            if (m_ForceUpdate != null)
                m_ForceUpdate.Dispose();

            if (m_Tools != null)
                m_Tools.Dispose();
        }

        /// <summary>
        /// Returns true on failure and false on success. Configured baud rates other than 2400,
        /// 9600 and 14400 fall back to 4800, so for example 19200 also opens at 4800.
        /// </summary>
        private bool OpenCOMPort()
        {
            try
            {
                m_Port.PortName = "COM" + m_Config.COMPort + ":";
                switch (m_Config.BaudRate)
                {
                    case 2400:
                        m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_2400;
                        break;
                    case 9600:
                        m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_9600;
                        break;

                    case 14400:
                        m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_14400;
                        break;

                    default:
                        m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_4800;
                        break;

                }
                // Refresh paints the status text before the synchronous Open call.
                labelStatus.Text = "Opening port..." + m_Port.PortName;
                this.Refresh();

                m_Port.Open();
            }
            catch (Exception ex)
            {
                // A message starting with "CreateFile Failed" is replaced by a plainer text that
                // names the port; anything else is logged as is. Stop then resets buttons, timers
                // and labels, so callers only need to check the return value.
                if (ex.Message.StartsWith("CreateFile Failed"))
                {
                    AddText("Unable to open port " + m_Port.PortName, Color.Red);
                }
                else
                {
                    AddText(ex.Message, Color.Red);
                }
                Stop();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Credentials are required only in remote mode; local tracking works with empty ones. On
        /// success both timers start with a 5000 ms upload interval. On a port failure OpenCOMPort
        /// has already called Stop, so the Start button is visible again.
        /// </summary>
        private void Start()
        {
            if (m_Config.Username == "" || m_Config.Password == "")
            {
                if (m_Config.Remote)
                {
                    MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }
            }

            m_bAnyOffline = false;
            // Device sleep stays disabled for the whole tracking session; Stop re-enables it.
            PowerSettings.DisableDeviceSleep();

            buttonStart.Visible = false;
            buttonStop.Visible = true;

            // Closing first means OpenCOMPort always works from a closed port, even if Start is
            // called while a previous session left it open.
            m_Port.Close();

            if (!OpenCOMPort())
            {
                timerCheckConnection.Enabled = true;
                timerGetData.Interval = 5000;
                timerGetData.Enabled = true;

                labelStatus.Text = "Waiting for GPS response...";
                labelSatellites.Text = "Not found.";
            }
        }

        /// <summary>
        /// Teardown shared by the Stop button, form closing and a failed port open. It clears the
        /// receive buffer and both positions so the next session starts without an old sentence or
        /// distance reference.
        /// </summary>
        private void Stop()
        {
            timerCheckConnection.Enabled = false;
            timerGetData.Enabled = false;

            if (m_Port.IsOpen)
            {
                labelStatus.Text = "Closing port...";
                m_Port.Close();
            }

            m_cGPSBufferRemaining = "";

            m_stLastPositionRead.cGPSMessage = "";
            m_stLastPositionUploaded.cGPSMessage = "";

            labelStatus.Text = "No Connection.";
            labelSatellites.Text = "Not found.";

            buttonStop.Visible = false;
            buttonStart.Visible = true;

            PowerSettings.EnableDeviceSleep();

            // The warning shows once per session with queued positions, because the flag is
            // cleared right after it.
            if (m_bAnyOffline == true)
            {
                Generic.ShowErrorMessage("There are offline positions stored. If you want to use them now, you need to upload them.");
                m_bAnyOffline = false;
            }
        }

        /// <summary>
        /// Function called when new data is received on the serial port
        /// </summary>
        private void port_DataReceived()
        {
            // Runs whenever the port signals data. Errors are logged through DoUpdate, which
            // invokes onto the UI thread when the event arrives on another thread. Input is
            // decoded as ASCII and appended to the leftover text.
            if (m_Port.InBufferCount > 0)
            {
                try
                {
                    byte[] buffRead = m_Port.Input;

                    m_cGPSBufferRemaining += System.Text.Encoding.ASCII.GetString(buffRead, 0, buffRead.Length);

                    // Complete lines are split off the buffer one at a time. Example: a buffer of
                    // "$GPGSV,...\r\n$GPGGA,1" yields the GSV line, which is dropped, and keeps
                    // "$GPGGA,1" for the next event.
                    int nPos = m_cGPSBufferRemaining.IndexOf("\r\n");

                    string cNMEAMessage;
                    while (nPos != -1)
                    {
                        cNMEAMessage = m_cGPSBufferRemaining.Substring(0, nPos);
                        m_cGPSBufferRemaining = m_cGPSBufferRemaining.Substring(nPos + 2, m_cGPSBufferRemaining.Length - nPos - 2);
                        // Only GGA sentences are kept, and each replaces the previous one, so only
                        // the newest fix survives. The time stamp is the device clock at receipt,
                        // not the UTC time inside the sentence.
                        if (cNMEAMessage.StartsWith("$GPGGA"))
                        lock (this)
                        {
                            m_stLastPositionRead.cGPSMessage = cNMEAMessage;
                            m_stLastPositionRead.dtOccurred = DateTime.Now;
                            m_stLastPositionRead.nLatitude = 0;
                            m_stLastPositionRead.nLongitude = 0;
                            m_stLastPositionRead.nAltitude = 0;
                            m_stLastPositionRead.nSpeed = 0;
                        }
                        nPos = m_cGPSBufferRemaining.IndexOf("\r\n");
                    }
                }
                catch (Exception ex)
                {
                    DoUpdate(ex.Message);
                }
            }
        }

        /// <summary>
        /// Check if we have updated the last NMEA message.
        /// </summary>
        private void timerCheckConnection_Tick(object sender, System.EventArgs e)
        {
            // In a GGA sentence, field 6 is the fix quality and field 7 the satellite count.
            // Example: "...,0,03,..." shows 03 satellites and "Searching"; any other fix value
            // shows "Connected". Sentences with fewer than eight fields leave the labels
            // unchanged.
            if (!m_Port.IsOpen)
                return;
            
            string cResponse = m_stLastPositionRead.cGPSMessage;
            if (cResponse == "" || cResponse == null)
                return;

            string[] parts = cResponse.Split(',');

            if (parts.Length >= 8)
            {
                labelSatellites.Text = parts[7];
                if (parts[6] == "0")
                {
                    labelStatus.Text = "Searching for satellites...";
                    return;
                }

                labelStatus.Text = "Connected.";
            }
        }

        #region Upload functions
        /// <summary>
        /// While the port is open, each tick tries to store a position with the distance filter and
        /// exports enabled. With the port closed, a tick acts only in GPS power-save mode, where
        /// the last store closed the port. The tick then reopens the port and shortens the interval
        /// to 5000 ms until the next parsed fix restores the upload period.
        /// </summary>
        private void timerGetData_Tick(object sender, System.EventArgs e)
        {
            if (m_Port.IsOpen)
            {
                UploadLastPosition(true, true);
            }
            else
            {
                if (m_Config.GPSPowerSave)
                {
                    if (!OpenCOMPort())
                    {
                        timerGetData.Interval = 5000;
                        labelStatus.Text = "Waiting for GPS response...";
                        labelSatellites.Text = "Not found.";
                    }
                }
            }
        }

        /// <summary>
        /// Timer path: no icon, comments or picture.
        /// </summary>
        private bool UploadLastPosition(bool bCheckConsecutive, bool bCheckExport)
        {
            return UploadLastPosition(null, null, null, bCheckConsecutive, bCheckExport);
        }
        /// <summary>
        /// Returns true when nothing was stored because of any of these: no sentence, no fix, too
        /// few satellites, fewer than ten fields, the distance filter, or an exception. Otherwise
        /// it returns false, and store failures appear only in the log. Icon, comments and image
        /// are objects so that null means "not given".
        /// </summary>
        private bool UploadLastPosition(object cIconName, object cComments, object cImageURL, bool bCheckConsecutive, bool bCheckExport)
        {
            Generic.stGPSPosition st;
            // Reads the shared sentence under the same lock port_DataReceived takes. Parsed values
            // go into st and reach m_stLastPositionUploaded only after a store succeeds.
            lock (this) st = m_stLastPositionRead;
            if (st.cGPSMessage == "" || st.cGPSMessage == null)
                return true;

            string[] parts = st.cGPSMessage.Split(',');
            if (parts.Length >= 10)
            {
                // A fix quality of "0" means no fix, so no coordinates are parsed.
                if (parts[6] == "0")
                    return true;

                try
                {
                    // int.Parse throws on an empty satellite field; the catch below logs that as
                    // an upload error.
                    if (int.Parse(parts[7]) < m_Config.MinimumSatellites)
                    {
                        AddText("Skipped. Minimum satellites not reached (" + parts[7] + ")", Color.DarkBlue);
                        return true;
                    }

                    // The upload period takes effect only once a fix passes the satellite check.
                    // Example: 2 minutes and 30 seconds gives 2*60*1000 + 30*1000 = 150000 ms.
                    timerGetData.Interval = m_Config.UploadMinutes * 60 * 1000 + m_Config.UploadSeconds * 1000;

                    //Data is in degrees minutes mode (DDDMM.SSSS). We want to convert it to DDD.dddd mode and calculate distance in Kilometers
                    double nLatitude = double.Parse(parts[2], Program.m_ci);
                    // Example: "4807.038" divided by 100 is 48.07038. With 48 as the degrees, the
                    // minutes are 4807.038 - 4800 = 7.038, so the result is 48 + 7.038/60 ≈
                    // 48.1173 degrees. "S" makes it negative.
                    int nDeg = GPS.Utils.Math.GetIntegerPart(nLatitude / 100, Program.m_ci);
                    double nMin = nLatitude - 100 * nDeg;
                    nLatitude = nDeg + nMin / 60;
                    if (parts[3] == "S")
                        nLatitude = -nLatitude;
                    st.nLatitude = nLatitude;

                    //Data is in degrees minutes mode (DDDMM.SSSS). We want to convert it to DDD.dddd mode and calculate distance in Kilometers
                    double nLongitude = double.Parse(parts[4], Program.m_ci);
                    // Same conversion with three-digit degrees: "01131.000" gives 11 degrees plus
                    // 31/60, about 11.5167; "W" makes it negative.
                    nDeg = GPS.Utils.Math.GetIntegerPart(nLongitude / 100, Program.m_ci);
                    nMin = nLongitude - 100 * nDeg;
                    nLongitude = nDeg + nMin / 60;
                    if (parts[5] == "W")
                        nLongitude = -nLongitude;
                    st.nLongitude = nLongitude;

                    //Altitud
                    st.nAltitude = float.Parse(parts[9], Program.m_ci);

                    // Each log line holds the raw sentence, decimal latitude, longitude, altitude
                    // and receive time, separated by "|".
                    if (m_Config.LogGPSPositions == true)
                    {
                        Files.AddLog("gpspositions.txt", st.cGPSMessage + "|" + st.nLatitude.ToString() + "|" + st.nLongitude.ToString() + "|" + st.nAltitude.ToString() + "|" + st.dtOccurred.ToString());
                    }
                    // Geofence checks run on every fix that passes the satellite check and before
                    // the distance filter, so a point that is later skipped can still trigger an
                    // alert.
                    CheckGeofence(st.nLatitude, st.nLongitude);

                    //If we already did an update before
                    if (m_stLastPositionUploaded.cGPSMessage != "")
                    {
                        //Distance in km
                        double nDist = Generic.DistanceTo(m_stLastPositionUploaded.nLatitude, m_stLastPositionUploaded.nLongitude, st.nLatitude, st.nLongitude);

                        //Speed in seconds
                        TimeSpan dtDiff = st.dtOccurred.Subtract(m_stLastPositionUploaded.dtOccurred);
                        // Speed is the DistanceTo result divided by the seconds since the last
                        // stored position. Example: 0.5 over 100 seconds gives 0.005. Both
                        // operands are double, so equal times give infinity or NaN rather than an
                        // exception.
                        st.nSpeed = nDist / dtDiff.TotalSeconds;

                        // The distance filter applies only when the caller asks for it; the forced
                        // update passes false so a manual point is stored even without movement.
                        if (bCheckConsecutive == true)
                        {
                            if (m_Config.Unit == (int)Generic.MeasurementUnit.Miles)
                            {
                                nDist = nDist * 3.2808399;
                            }
                            // With Consecutive on and a distance below ConsecutiveDistance, the
                            // point is skipped and true is returned. The message tells a zero
                            // distance ("Not moved") apart from a small one.
                            if ((m_Config.Consecutive == true) && nDist < m_Config.ConsecutiveDistance)
                            {
                                if (nDist > 0)
                                {
                                    if (m_Config.Unit == (int)Generic.MeasurementUnit.Miles)
                                        AddText("Skipped. Dist: " + nDist.ToString("##.##") + " feet", Color.DarkBlue);
                                    else
                                        AddText("Skipped. Dist: " + nDist.ToString("##.##") + " meters", Color.DarkBlue);
                                }
                                else
                                {
                                    AddText("Skipped. Not moved.", Color.DarkBlue);
                                }

                                return true;
                            }
                        }
                    }

                    DateTime dt;
                    dt = st.dtOccurred;
                    // Server date strings are built by hand with unpadded parts, so 9:05:03
                    // becomes "9:5:3". DateOccurred is the receive time; DateAdded is the moment
                    // of this call, and dt keeps that value for the offline and local inserts
                    // below.
                    String cDateOccurred = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;

                    dt = System.DateTime.Now;
                    String cDateAdded = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;

                    // bOfflineStored stays true until some store step succeeds; true here means
                    // the position has not been saved anywhere yet.
                    bool bOfflineStored = true;
                    String cData = "";

                    // bOffline routes the point to the local Offline queue, and it also suppresses
                    // the exports further down.
                    bool bOffline = false;

                    if (m_Config.Remote)
                    {
                        // OfflineMode Always skips the network and queues at once; every other
                        // mode tries the server first.
                        if (m_Config.OfflineMode != (int)Generic.OfflineMode.Always)
                        {
                            bool bUploadFile = false;

                            //Uploading picture
                            if ((cImageURL != null) && (((String)cImageURL).StartsWith("http") == false))
                            {
                                // A path that does not start with "http" is treated as a local
                                // picture and uploaded first. On success, the URL returned by
                                // UploadPicture replaces the path sent with the position.
                                cData = "";

                                AddText("Uploading picture " + (String)cImageURL + "...", Color.DarkBlue);
                                this.Refresh();

                                //Upload file!
                                if (!UploadPicture((String)cImageURL, ref cData, false))
                                {
                                   // A missing local file makes UploadPicture return false with an
                                   // empty URL, so the position is still sent, with an empty image
                                   // URL.
                                   cImageURL = cData;
                                }
                                else
                                {
                                    // When the picture upload fails, the position request is
                                    // skipped and bOfflineStored stays true. Under FailureOnly
                                    // that sends the point to the offline queue.
                                    bUploadFile = true;
                                }
                            }

                            //only do this if we didn't have any problem uploading the file
                            if (bUploadFile == false)
                            {
                                // Coordinates are formatted with Program.m_ci rather than the
                                // device culture, so the decimal separator does not depend on
                                // regional settings.
                                String cLatitude = st.nLatitude.ToString(Program.m_ci);
                                String cLongitude = st.nLongitude.ToString(Program.m_ci);

                                AddText("Uploading " + st.nLatitude.ToString("##.###") + "," + st.nLongitude.ToString("##.###") + "...");
                                this.Refresh();

                                // The whole upload is one GET URL: action, credentials,
                                // coordinates, both dates, trip, speed and altitude with up to
                                // three decimals, and the db number. Icon, comments and image URL
                                // are added only when given.
                                String cRequest = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=upload&username=" + m_Config.Username;
                                cRequest += "&password=" + m_Config.Password;
                                cRequest += "&lat=" + cLatitude;
                                cRequest += "&long=" + cLongitude;
                                cRequest += "&dateadded=" + cDateAdded;
                                cRequest += "&dateoccurred=" + cDateOccurred;
                                cRequest += "&tripname=" + m_Config.TripName;
                                cRequest += "&speed=" + st.nSpeed.ToString("##.###", Program.m_ci);
                                cRequest += "&altitude=" + st.nAltitude.ToString("##.###", Program.m_ci);
                                cRequest += "&db=" + Program.g_nRequiredDB.ToString();
                                if (cIconName != null)
                                    cRequest += "&iconname=" + (String)cIconName;
                                if(cComments!=null)
                                    cRequest += "&comments=" + Uri.EscapeDataString((String)cComments);
                                if (cImageURL != null)
                                    cRequest += "&imageurl=" + (String)cImageURL;

                                cData = "";

                                bOfflineStored = true;
                                // ReadPage returns false when a reply was read, and the body then
                                // carries a "Result:n" code. Only Result:0 counts as stored; any
                                // other code or a transport error leaves bOfflineStored true.
                                if (!Comm.ReadPage(cRequest, m_Config.ConnectionTimeout * 1000, ref cData))
                                {
                                    if (cData.IndexOf("Result:0") != -1)
                                    {
                                        //Position uploaded correctly
                                        bOfflineStored = false;
                                    }
                                    else if (cData.IndexOf("Result:1") != -1)
                                    {
                                        //Incorrect Password
                                        AddText("Incorrect Password for user", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:2") != -1)
                                    {
                                        AddText("User didn't exist and system was unable to create it.", Color.Red);
                                        AddText("Check you are entering a username and password in the account information.", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:3") != -1)
                                    {
                                        //Incorrect username or password
                                        AddText("You need to specity an username and password for the user.", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:4") != -1)
                                    {
                                        AddText("Unable to connect to database", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:5") != -1)
                                    {
                                        AddText("In order to connect this server you need to update your client.", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:6") != -1)
                                    {
                                        AddText("Unable to create trip", Color.Red);
                                    }
                                    else
                                    {
                                        AddText("Unknown response: " + cData, Color.Red);
                                    }
                                }
                                else
                                {
                                    AddText("Error uploading position: " + Comm.LastError, Color.Red); //Error ocurred
                                }
                            }

                            // Under FailureOnly a failed upload falls back to the offline queue;
                            // under any other mode except Always, the failure is only logged.
                            if (bOfflineStored && m_Config.OfflineMode == (int)Generic.OfflineMode.FailureOnly)
                                bOffline = true;
                        }
                        else
                        {
                            bOffline = true;
                        }

                        if (bOffline == true)
                        {
                            AddText("Storing (offline)" + st.nLatitude.ToString("##.###") + "," + st.nLongitude.ToString("##.###") + "...");
                            this.Refresh();

                            // The Offline table stores trip and icon names rather than IDs;
                            // UploadOfflinePositions reads them back as text for its request.
                            m_DB.ClearParameters();
                            // An empty trip name is stored as NULL, and the offline replay then
                            // leaves the tripname parameter out.
                            if (m_Config.TripName != "")
                                m_DB.AddParameter("TripName", SqlDbType.NVarChar, m_Config.TripName);
                            else
                                m_DB.AddParameter("TripName", SqlDbType.NVarChar, DBNull.Value);
                            m_DB.AddParameter("Latitude", SqlDbType.Float, st.nLatitude);
                            m_DB.AddParameter("Longitude", SqlDbType.Float, st.nLongitude);
                            m_DB.AddParameter("Speed", SqlDbType.Float, st.nSpeed);
                            m_DB.AddParameter("Altitude", SqlDbType.Float, st.nAltitude);
                            m_DB.AddParameter("DateAdded", SqlDbType.DateTime, dt);
                            m_DB.AddParameter("DateOccurred", SqlDbType.DateTime, st.dtOccurred);
                            if (cIconName != null)
                                m_DB.AddParameter("IconName", SqlDbType.NVarChar, cIconName);
                            else
                                m_DB.AddParameter("IconName", SqlDbType.NVarChar, DBNull.Value);

                            if (cComments != null && (String)cComments != "")
                                m_DB.AddParameter("Comments", SqlDbType.NVarChar, (String)cComments);
                            else
                                m_DB.AddParameter("Comments", SqlDbType.NVarChar, DBNull.Value);

                            if (cImageURL != null && ((String)cImageURL != ""))
                                m_DB.AddParameter("ImageURL", SqlDbType.NVarChar, (String)cImageURL);
                            else
                                m_DB.AddParameter("ImageURL", SqlDbType.NVarChar, DBNull.Value);

                            String cQuery = "Insert into Offline (TripName,Latitude,Longitude,Speed,Altitude,DateAdded,DateOccurred,IconName,Comments,ImageURL) ";
                            cQuery += "VALUES (@TripName,@Latitude,@Longitude,@Speed,@Altitude,@DateAdded,@DateOccurred,@IconName,@Comments,@ImageURL)";

                            // RunQuery returns true on error. On success the flag lets Stop warn
                            // about queued positions, and the success branch below runs.
                            bOfflineStored = m_DB.RunQuery(cQuery);

                            if (bOfflineStored)
                            {
                                AddText("Error: " + m_DB.LastError, Color.Red);
                            }
                            else
                            {
                                m_bAnyOffline = true;
                            }
                        }
                    }

                    // Local mode writes straight into Positions with foreign keys; no offline
                    // queue is involved.
                    if (m_Config.Remote == false)
                    {
                        AddText("Storing " + st.nLatitude.ToString("##.###") + "," + st.nLongitude.ToString("##.###") + "...");
                        this.Refresh();

                        m_DB.ClearParameters();

                        int nTripID;
                        // A named trip is found or created by AddTrip to get its ID. If that
                        // fails, the insert is skipped and the failure stays in bOfflineStored.
                        if (m_Config.TripName != "")
                        {
                            nTripID = 0;
                            bOfflineStored = AddTrip(m_Config.TripName, ref nTripID);
                            if (bOfflineStored == false)
                            {
                                m_DB.AddParameter("FK_Trips_ID", SqlDbType.Int, nTripID);
                            }
                        }
                        else
                        {
                            m_DB.AddParameter("FK_Trips_ID", SqlDbType.Int, DBNull.Value);
                            bOfflineStored = false;
                        }


                        if (bOfflineStored == false)
                        {
                            object nIconID = null;
                            // Single quotes are doubled so the icon name stays one SQL literal.
                            // When no ID comes back, FK_Icons_ID is stored as NULL.
                            if ((cIconName != null) && (m_DB.GetScalar("Select ID FROM Icons Where Name='" + ((String)cIconName).Replace("'", "''") + "'", ref nIconID)))
                            {
                                AddText("Unable to add selected icon. Default icon used instead", Color.Red);
                            }

                            if (nIconID != null)
                            {
                                m_DB.AddParameter("FK_Icons_ID", SqlDbType.Int, nIconID);
                            }
                            else
                            {
                                m_DB.AddParameter("FK_Icons_ID", SqlDbType.Int, DBNull.Value);
                            }
                            
                            m_DB.AddParameter("Latitude", SqlDbType.Float, st.nLatitude);
                            m_DB.AddParameter("Longitude", SqlDbType.Float, st.nLongitude);
                            m_DB.AddParameter("Speed", SqlDbType.Float, st.nSpeed);
                            m_DB.AddParameter("Altitude", SqlDbType.Float, st.nAltitude);
                            m_DB.AddParameter("DateAdded", SqlDbType.DateTime, dt);
                            m_DB.AddParameter("DateOccurred", SqlDbType.DateTime, st.dtOccurred);

                            if (cComments != null && (String)cComments != "")
                                m_DB.AddParameter("Comments", SqlDbType.NVarChar, (String)cComments);
                            else
                                m_DB.AddParameter("Comments", SqlDbType.NVarChar, DBNull.Value);

                            if (cImageURL != null && ((String)cImageURL != ""))
                                m_DB.AddParameter("ImageURL", SqlDbType.NVarChar, (String)cImageURL);
                            else
                                m_DB.AddParameter("ImageURL", SqlDbType.NVarChar, DBNull.Value);


                            String cQuery = "Insert into Positions (FK_Trips_ID,FK_Icons_ID,Latitude,Longitude,Speed,Altitude,DateAdded,DateOccurred,Comments,ImageURL) ";
                            cQuery += "VALUES (@FK_Trips_ID,@FK_Icons_ID,@Latitude,@Longitude,@Speed,@Altitude,@DateAdded,@DateOccurred,@Comments,@ImageURL)";

                            bOfflineStored = m_DB.RunQuery(cQuery);

                            if (bOfflineStored)
                                AddText("Error: " + m_DB.LastError, Color.Red);
                        }
                    }

                    // Success path: the stored point becomes the reference for the next distance
                    // filter and speed, copied field by field.
                    if(!bOfflineStored)
                    {
                        AddText("Position added correctly.");
                        bOfflineStored = false;

                        m_stLastPositionUploaded.cGPSMessage = st.cGPSMessage;
                        m_stLastPositionUploaded.dtOccurred = st.dtOccurred;
                        m_stLastPositionUploaded.nLatitude = st.nLatitude;
                        m_stLastPositionUploaded.nLongitude = st.nLongitude;
                        m_stLastPositionUploaded.nAltitude = st.nAltitude;
                        m_stLastPositionUploaded.nSpeed = st.nSpeed;

                        // Exports run only for points stored for good on the server or locally,
                        // never for queued ones. The window runs from six hours before to one hour
                        // after the fix, so a fix at 14:00 exports 8:00 to 15:00.
                        if (bCheckExport && bOffline == false)
                        {
                            if (m_Config.KML)
                            {
                                ExportData(0, m_Config.Remote, m_Config.Remote, st.dtOccurred.AddHours(-6), st.dtOccurred.AddHours(1), m_Config.TripName);
                            }

                            if (m_Config.GPX)
                            {
                                ExportData(1, m_Config.Remote, m_Config.Remote, st.dtOccurred.AddHours(-6), st.dtOccurred.AddHours(1), m_Config.TripName);
                            }
                        }
                    }

                    // Power-save mode closes the port after every parsed fix and clears the buffer
                    // and last sentence. The next timerGetData tick then reopens the port and
                    // waits for a fresh fix.
                    if (m_Config.GPSPowerSave)
                    {
                        labelStatus.Text = "Closing port...";
                        m_Port.Close();

                        labelSatellites.Text = "Not found.";
                        labelStatus.Text = "Waiting for reconnect...";
                        m_cGPSBufferRemaining = "";
                        m_stLastPositionRead.cGPSMessage = "";
                    }
                }
                catch (Exception ex)
                {
                    // Any parse or store exception lands here; it is logged on screen and to
                    // error.txt, and the call counts as nothing stored.
                    AddText("Error UploadLastPosition: " + ex.Message, Color.Red);
                    Files.AddLog("error.txt", "Error UploadLastPosition: " + ex.Message);
                    return true;
                }

                return false;
            }
            // Fewer than ten fields means the altitude field is missing.
            return true;
        }

        /// <summary>
        /// Returns true when there is no usable fix. Remote mode uses the configured server's map
        /// page and local mode a fixed public page; both get the decimal coordinates as lat and
        /// long.
        /// </summary>
        private bool ShowCurrentPosition()
        {
            double nLatitude, nLongitude;
            nLatitude = nLongitude = 0;
            
            if (!GetCurrentPosition(ref nLatitude, ref nLongitude))
            {
                String cDestURL;
                if (m_Config.Remote)
                {
                    cDestURL = m_Config.URLHeader + "/gm." + m_Config.ServerExtension + "?lat=" + nLatitude.ToString(Program.m_ci) + "&long=" + nLongitude.ToString(Program.m_ci);
                }
                else
                {
                    cDestURL = "http://melremex.example/trackme/gm.php?lat=" + nLatitude.ToString(Program.m_ci) + "&long=" + nLongitude.ToString(Program.m_ci);
                }

                // Opens the URL in the external browser; Process.Start returns without waiting for
                // it.
                Process.Start("IExplore", cDestURL);
            }
            else
            {
                AddText("No valid positions available from GPS", Color.Red);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Send actual position info through EMAIL or SMS
        /// </summary>
        /// <param name="bSMS">True to use SMS, false to use EMAIL</param>
        private bool SendPosition(bool bSMS)
        {
            double nLatitude, nLongitude;
            nLatitude = nLongitude = 0;

            // Builds a message with two shortened map links and hands it to a mailto: or sms: URI.
            // The first link is a desktop map query; the second is the configured server's mobile
            // page.
            if (!GetCurrentPosition(ref nLatitude, ref nLongitude))
            {
                AddText("Generating short Google Maps links...", Color.DarkBlue);
                this.Refresh();

                String cLink1Short, cLink2Short;
                cLink1Short = cLink2Short = "";

                //Desktop link, setting it shorter
                String cLink1 = "http://maps.google.com/maps?f=q&hl=en&geocode=&time=&date=&ttype=&q=" + nLatitude.ToString(Program.m_ci) + "," + nLongitude.ToString(Program.m_ci) + "&ie=UTF8&om=1&z=16&iwloc=addr";
                // GenerateShortURL returns true on failure, like the other Comm calls.
                bool bRes1 = Comm.GenerateShortURL( cLink1, ref cLink1Short);

                String cMessage = "PC map: " + cLink1Short;
                cMessage += "\r\n";

                //Mobile link, shorter
                String cLink2 = m_Config.URLHeader + "/gm." + m_Config.ServerExtension + "?lat=" + nLatitude.ToString(Program.m_ci) + "&long=" + nLongitude.ToString(Program.m_ci);
                bool bRes2 = Comm.GenerateShortURL(cLink2, ref cLink2Short);
                cMessage += "Mobile map: " + cLink2Short;

                //If errors were ocurred while generating the shorten links, we will use the long link
                if (bRes1 || bRes2)
                {
                    AddText("Error generating Google Maps short link", Color.Red);
                    AddText("A long Google Maps link will be used", Color.DarkBlue);
                }
                else
                    AddText("Google Maps short links created correctly.", Color.DarkBlue);

                String cWinCEURL;
                // The mailto form carries a fixed subject and the message as the body, and the sms
                // form only a body. Both leave the recipient empty for the user to fill in.
                if (bSMS == false)
                {
                    cWinCEURL = "mailto:?Subject=This%20is%20my%20position&Body=" + cMessage;
                }
                else
                {
                    cWinCEURL = "sms:?body=" + cMessage;
                }

                try
                {
                    // The URI is the program to start and "poutlook" its argument. A launch error
                    // is logged, and the method returns true.
                    Process.Start(cWinCEURL, "poutlook");
                }
                catch (System.Exception ex)
                {
                    AddText("Error launching Pocket Outlook (" + ex.Message + ")", Color.Red);
                    return true;
                }
            }
            else
            {
                AddText("No valid positions available from GPS", Color.Red);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks every enabled, not yet notified geofence that has a filled email or SMS target,
        /// and sends an alert when the fence rule is met. Each channel that succeeds marks the row
        /// Notified=1, so a fence alerts once until notifications are reset from the menu.
        /// </summary>
        private void CheckGeofence(double nLatitude, double nLongitude)
        {
            SqlCeDataReader dr = null;

            try
            {
                string cQuery;
                // Spherical law of cosines in SQL: the central angle in degrees times 60 gives
                // nautical miles, and times 1.1515 statute miles, so RealDistance is in miles.
                // Example: two points one degree of latitude apart give 60 * 1.1515 = 69.09.
                cQuery = " SELECT DEGREES(ACOS(SIN(RADIANS(Latitude)) * SIN(RADIANS(" + nLatitude.ToString(Program.m_ci) + ")) + COS(RADIANS(Latitude)) * COS(RADIANS(" + nLatitude.ToString(Program.m_ci) + "))  ";
                cQuery += "* COS(RADIANS(Longitude - " + nLongitude.ToString(Program.m_ci) + "))) * 60 * 1.1515) AS RealDistance,ID, Distance, FireOutside, Email, Comments,SendEmail,SendSMS,SMS ";
                // The filter already drops rows without coordinates or without a usable target, so
                // the loop only sees fences that can send something.
                cQuery += " FROM GeoFence WHERE Enabled=1 AND Notified=0 AND Latitude is not null and Longitude is not null AND (  (SendEmail=1 AND Email<>'') OR (SendSMS=1 AND SMS<>'')  ) ";

                // GetResultset returns true on failure, which skips the loop and logs LastError.
                if (!m_DB.GetResultset(cQuery, ref dr))
                {
                    String cUnitStr;
                    if (m_Config.Unit == (int)Generic.MeasurementUnit.Kilometers)
                        cUnitStr = "Km";
                    else
                        cUnitStr = "Miles";

                    while (dr.Read())
                    {
                        double nRealDist = dr.GetDouble(dr.GetOrdinal("RealDistance"));
                        bool bOutside = dr.GetBoolean(dr.GetOrdinal("FireOutside"));
                        double nDist = dr.GetDouble(dr.GetOrdinal("Distance"));

                        //Distance is calculated in miles
                        if (m_Config.Unit == (int)Generic.MeasurementUnit.Kilometers)
                        {
                            // The row's Distance is compared as already being in the configured
                            // unit, so only the computed distance is converted.
                            nRealDist = Generic.MilesToKilometers(nRealDist);
                        }
                        
                        String cAlertText = "";
                        // FireOutside rows alert when the fix lies beyond Distance, and the other
                        // rows when it lies within. Example: with Distance 2 and RealDistance 3.1,
                        // a FireOutside row sends an OUTSIDE alert and an inside row stays silent.
                        if (bOutside && nRealDist > nDist)
                        {
                            cAlertText = "Current position located OUTSIDE area. (" + nRealDist.ToString("##.##") + " " + cUnitStr + ")";
                        }
                        else if (bOutside == false && nRealDist < nDist)
                        {
                            cAlertText = "Current position located INSIDE area. (" + nRealDist.ToString("##.##") + " " + cUnitStr + ")";
                        }

                        if (cAlertText != "")
                        {
                            AddText("GeoFence triggered!", Color.DarkBlue);

                            AddText("Generating short Google Maps links...", Color.DarkBlue);
                            this.Refresh();

                            cAlertText += "\r\n";
                            String cURL;

                            // cURL is reused: first for the desktop short link, then for the
                            // mobile one, and later for the email request URL.
                            cURL = "";

                            //Desktop link, setting it shorter
                            String cLink1 = "http://maps.google.com/maps?f=q&hl=en&geocode=&time=&date=&ttype=&q=" + nLatitude.ToString(Program.m_ci) + "," + nLongitude.ToString(Program.m_ci) + "&ie=UTF8&om=1&z=16&iwloc=addr";
                            bool bRes1 = Comm.GenerateShortURL(cLink1, ref cURL);
                            cAlertText += "PC map: " + cURL;
                            cAlertText += "\r\n";

                            //Mobile link, shorter
                            String cLink2 = m_Config.URLHeader + "/gm." + m_Config.ServerExtension + "?lat=" + nLatitude.ToString(Program.m_ci) + "&long=" + nLongitude.ToString(Program.m_ci);
                            bool bRes2 = Comm.GenerateShortURL(cLink2, ref cURL);
                            cAlertText += "Mobile map: " + cURL;

                            //If errors were ocurred while generating the shorten links, we will use the long link
                            if (bRes1 || bRes2)
                            {
                                AddText("Error generating Google Maps short link", Color.Red);
                                AddText("A long Google Maps link will be used", Color.DarkBlue);
                            }
                            else
                                AddText("Google Maps short links created correctly.", Color.DarkBlue);

                            this.Refresh();

                            //Comments
                            if (dr.IsDBNull(dr.GetOrdinal("Comments")) == false)
                            {
                                // The fence's own comments, when present, close the alert body.
                                cAlertText += "\r\n" + dr.GetString(dr.GetOrdinal("Comments"));
                            }

                            //If this alert requires an SMS
                            if (dr.GetBoolean(dr.GetOrdinal("SendSMS")) && dr.GetString(dr.GetOrdinal("SMS")) != "")
                            {
                                String cAddress = dr.GetString(dr.GetOrdinal("SMS"));
                                AddText("Sending SMS...", Color.DarkBlue);
                                this.Refresh();

                                try
                                {
                                    // The SMS is sent directly from the device; the fence is
                                    // marked notified only if the send raises no exception.
                                    Microsoft.Wireless.SMS.SendMessage(cAddress, cAlertText);

                                    //Set this alert to Notified
                                    int nID = dr.GetInt32(dr.GetOrdinal("ID"));
                                    m_DB.RunQuery("Update GeoFence set Notified=1 where ID=" + nID);
                                    AddText("SMS sent correctly.", Color.DarkBlue);
                                }
                                catch (System.Exception)
                                {
                                    AddText("Error sending SMS", Color.Red);
                                }
                                this.Refresh();
                            }

                            //If this alert requires an Email
                            if (dr.GetBoolean(dr.GetOrdinal("SendEmail")) && dr.GetString(dr.GetOrdinal("Email")) != "")
                            {
                                String cAddress = dr.GetString(dr.GetOrdinal("Email"));
                                AddText("Sending Email request...", Color.DarkBlue);
                                this.Refresh();

                                // Email goes through the server's sendemail action with the alert
                                // text as the body; Notified is set only on Result:0.
                                cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=sendemail&username=" + m_Config.Username;
                                cURL += "&password=" + m_Config.Password;
                                cURL += "&to=" + cAddress;
                                cURL += "&body=" + cAlertText;
                                cURL += "&db=" + Program.g_nRequiredDB.ToString();

                                String cData = "";

                                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                                {
                                    if (cData.IndexOf("Result:0") != -1)
                                    {
                                        //Set this alert to Notified
                                        int nID = dr.GetInt32(dr.GetOrdinal("ID"));
                                        m_DB.RunQuery("Update GeoFence set Notified=1 where ID=" + nID);
                                        AddText("Email request sent correctly.", Color.DarkBlue);
                                    }
                                    else if (cData.IndexOf("Result:1") != -1)
                                    {
                                        AddText("Incorrect Password for user", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:2") != -1)
                                    {
                                        AddText("User didn't exist and system was unable to create it.", Color.Red);
                                        AddText("Check you are entering a username and password in the account information.", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:3") != -1)
                                    {
                                        AddText("You need to specity an username and password for the user.", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:4") != -1)
                                    {
                                        AddText("Unable to connect to database", Color.Red);
                                    }
                                    else if (cData.IndexOf("Result:5") != -1)
                                    {
                                        AddText("In order to connect this server you need to update your client.", Color.Red);
                                    }
                                    else
                                    {
                                        AddText("Unknown response: " + cData, Color.Red);
                                    }
                                }
                                else
                                {
                                    AddText("Error sending email request: " + Comm.LastError, Color.Red); //Error ocurred
                                }
                                this.Refresh();
                            }
                        }

                    }
                    dr.Close();
                }
                else
                {
                    AddText("Error CheckGeofence: " + m_DB.LastError, Color.Red);
                }
            }
            catch (Exception ex)
            {
                AddText("Error CheckGeofence: " + ex.Message, Color.Red);
                Files.AddLog("error.txt", "Error CheckGeofence: " + ex.Message);
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }
            
        }

        /// <summary>
        /// Uses the same coordinate parsing as UploadLastPosition but needs only seven fields and
        /// skips the satellite and altitude steps. It returns true when there is no sentence or no
        /// fix, and the ref outputs are left untouched then.
        /// </summary>
        public bool GetCurrentPosition(ref double nLatitude, ref double nLongitude)
        {
            Generic.stGPSPosition st;
            lock (this) st = m_stLastPositionRead;
            if (st.cGPSMessage == "" || st.cGPSMessage == null)
                return true;

            string[] parts = st.cGPSMessage.Split(',');
            if (parts.Length >= 7)
            {
                if (parts[6] == "0")
                    return true;

                //Data is in degrees minutes mode (DDDMM.SSSS). We want to convert it to DDD.dddd mode and calculate distance in Kilometers
                double nLat = double.Parse(parts[2], Program.m_ci);
                int nDeg = GPS.Utils.Math.GetIntegerPart(nLat / 100, Program.m_ci);
                double nMin = nLat - 100 * nDeg;
                nLat = nDeg + nMin / 60;
                if (parts[3] == "S")
                    nLat = -nLat;
                nLatitude = nLat;

                //Data is in degrees minutes mode (DDDMM.SSSS). We want to convert it to DDD.dddd mode and calculate distance in Kilometers
                double nLong = double.Parse(parts[4], Program.m_ci);
                nDeg = GPS.Utils.Math.GetIntegerPart(nLong / 100, Program.m_ci);
                nMin = nLong - 100 * nDeg;
                nLong = nDeg + nMin / 60;
                if (parts[5] == "W")
                    nLong = -nLong;
                nLongitude = nLong;
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uploads an picture to the server.
        /// </summary>
        /// <param name="cFilename">Image file to upload(full path)</param>
        /// <param name="cOutputURL">URL of the resulting image</param>
        /// <param name="bNotify">If true, an error ocurred while uploading a file will be shown, otherwise it will be added to the running log</param>
        /// <returns>False if no error ocurred, otherwise true</returns>
        public bool UploadPicture(string cFilename, ref string cOutputURL, bool bNotify)
        {
            // A missing file is not an error: the method returns false with an empty URL, which
            // callers treat as having no picture.
            if(!File.Exists(cFilename))
            {
                cOutputURL="";
                return false;
            }

            String cNewFilename;
            bool bRet = true;
            String cErrMessage = "";

            //If we are here it means we have a file to upload, so lets resize it first
            cNewFilename = Generic.GetAppPath() + "\\temp.jpg";
            // ResizeImage returns false on success, and the resized copy at temp.jpg beside the
            // executable is what gets measured and uploaded.
            if (!Files.ResizeImage(cFilename, cNewFilename))
            {
                cOutputURL = "";

                FileInfo objFileInfo = new FileInfo(cNewFilename);

                // The size is divided into whole KB: 614399 bytes gives 599 and is allowed, and
                // 614400 bytes gives 600 and is rejected.
                long nSize = objFileInfo.Length/1024; //Size in KB
                if (nSize < 600)
                {
                    String cURL = m_Config.URLHeader + "/upload." + m_Config.ServerExtension;
                    
                    //Local file name
                    String cFilenameExtension = m_Config.Username + System.DateTime.Now.Hour.ToString() + System.DateTime.Now.Minute.ToString() + System.DateTime.Now.Second.ToString() + System.IO.Path.GetExtension(cNewFilename);

                    // The server file name is the username plus the unpadded hour, minute and
                    // second plus ".jpg". Example: user "u1" at 9:05:03 gives "u1953.jpg".
                    System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
                    //Parameters
                    nvc["username"] = m_Config.Username;
                    nvc["password"] = m_Config.Password;
                    nvc["db"] = Program.g_nRequiredDB.ToString();
                    nvc["action"] = "pic";
                    nvc["newname"] = cFilenameExtension;

                    string cResponse = "";
                    if (!Comm.UploadJPEGFile(cNewFilename , cURL, nvc, m_Config.ConnectionTimeout * 1000, ref cResponse))
                    {
                        if (cResponse.IndexOf("Result:0") != -1)
                        {
                            //Picture uploaded correctly
                            cOutputURL = m_Config.URLHeader + "/pics/" + cFilenameExtension;
                            // The public URL is built from the server root and the new name, not
                            // read from the reply.
                            bRet = false;
                        }
                        else if (cResponse.IndexOf("Result:1") != -1)
                        {
                            cErrMessage = "Invalid username/password combination";
                        }
                        else if (cResponse.IndexOf("Result:5") != -1)
                        {
                            cErrMessage = "In order to connect this server you need to update your client.";
                        }
                        else if (cResponse.IndexOf("Result:6") != -1)
                        {
                            cErrMessage = "Error copying file.";
                        }
                        else
                        {
                            cErrMessage = "Error uploading file " + cFilename + " (" + cResponse + ")";
                        }
                    }
                    else
                    {
                        //Error ocurred
                        cErrMessage = "Error uploading file " + cFilename + "(" + Comm.LastError + ")";
                    }

                }
                else
                {
                    cErrMessage = "Image size cannot be bigger than 600 KB";
                }
            }
            else
            {
                cErrMessage = "Unable to resize image " + cFilename;
            }

            // bNotify chooses a message box or the log; both callers in this form pass false.
            if (cErrMessage != "")
            {
                if (bNotify)
                {
                    Generic.ShowErrorMessage(cErrMessage);
                }
                else
                {
                    AddText(cErrMessage, Color.Red);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Timer-driven wrapper that stays silent when nothing is queued or there is no connection,
        /// and only then runs the full upload with its log messages.
        /// </summary>
        private void UploadOfflinePositionsAuto()
        {
            object nCount=null;

            if (m_DB.GetScalar("Select count(*) from Offline", ref nCount))
            {
                AddText("Unable to get offline data count", Color.Red);
                return;
            }

            if( (int)nCount==0)
            {
                //Nothing to upload
                return;
            }

            // Connectivity is probed by fetching a public web page. A failed fetch returns
            // silently, and the next tick tries again.
            string cData = "";
            if (Comm.ReadPage("http://www.google.com", m_Config.ConnectionTimeout * 1000, ref cData))
            {
                return;
            }

            UploadOfflinePositions();
        }

        /// <summary>
        /// Replays the Offline table to the server in ID order and stops at the first row that
        /// fails, keeping the order intact. Afterwards the rows before the failing one are deleted,
        /// or every row read if none failed.
        /// </summary>
        private void UploadOfflinePositions()
        {
            if (m_Config.Remote == false)
            {
                AddText("Offline Data upload", Color.Red);
                AddText("This feature is only available when TrackMe is in Remote mode.", Color.Red);
                return;
            }

            if (m_Config.Username == "" || m_Config.Password == "")
            {
                AddText("Offline Data upload", Color.Red);
                AddText("This operation requires to use the remote server.", Color.Red);
                AddText("In order to connect you need to specify a username and password.", Color.Red);
                AddText("If you don't have one, go to Configuration->Remote and enter any username and password.", Color.Red);
                AddText("TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", Color.Red);
                return;
            }

            // Comm.Reset runs before the batch. Sleep is disabled for the whole batch and
            // re-enabled at the end, also after an exception.
            Comm.Reset();
            PowerSettings.DisableDeviceSleep();
            bool bError = false;
            SqlCeDataReader dr=null;

            try
            {
                string cURL = "";
                string cData = "";
                double nLatitude, nLongitude, nSpeed, nAltitude;
                DateTime dtOccurred;
                int nID = -1;
                object oIconName, oComments, oTripName, cImageURL;
                bool bFound = false;

                bError = m_DB.GetResultset("Select ID, Speed, IconName, Comments, ImageURL, Altitude, Latitude, Longitude, DateOccurred, TripName FROM Offline order by ID", ref dr);

                if (!bError)
                {
                    // The loop ends on the first failure. Each row starts as failed, and only a
                    // Result:0 reply clears it.
                    while (dr.Read() && bError == false)
                    {
                        bError = true;

                        bFound = true;
                        // Set to true when UploadPicture reports a failure; the position request
                        // is then skipped and the row stays failed.
                        bool bImageUploadedCorrectly=false;
                        nID = dr.GetInt32(dr.GetOrdinal("ID"));
                        // A NULL ImageURL sends no image parameter, and a value that already
                        // starts with "http" is sent unchanged.
                        if(!dr.IsDBNull(dr.GetOrdinal("ImageURL")))
                        {
                            //If it is a local file!
                            cImageURL = dr.GetString(dr.GetOrdinal("ImageURL"));

                            if ((String)cImageURL != "" && ((String)cImageURL).StartsWith("http")==false)
                            {
                                cData = "";

                                AddText("Uploading picture " + (String)cImageURL + "...", Color.DarkBlue);
                                this.Refresh();

                                //Upload file!
                                if (!UploadPicture((String)cImageURL, ref cData, false))
                                {
                                    cImageURL = cData;
                                }
                                else
                                {
                                    bImageUploadedCorrectly = true;
                                }
                            }
                        }
                        else
                        {
                            cImageURL = null;
                        }

                        //only do this if we didn't have any problem uploading the file
                        if (bImageUploadedCorrectly == false)
                        {
                            nLatitude = dr.GetDouble(dr.GetOrdinal("Latitude"));
                            nLongitude = dr.GetDouble(dr.GetOrdinal("Longitude"));

                            AddText("Uploading offline " + nLatitude.ToString("##.###", Program.m_ci) + "," + nLongitude.ToString("##.###", Program.m_ci) + "...", Color.DarkBlue);
                            this.Refresh();

                            if (dr.IsDBNull(dr.GetOrdinal("IconName")) == false)
                                oIconName = dr.GetString(dr.GetOrdinal("IconName"));
                            else
                                oIconName = null;

                            if (dr.IsDBNull(dr.GetOrdinal("Comments")) == false)
                                oComments = dr.GetString(dr.GetOrdinal("Comments"));
                            else
                                oComments = null;

                            if (dr.IsDBNull(dr.GetOrdinal("TripName")) == false)
                                oTripName = dr.GetString(dr.GetOrdinal("TripName"));
                            else
                                oTripName = null;

                            dtOccurred = dr.GetDateTime(dr.GetOrdinal("DateOccurred"));
                            nSpeed = dr.GetDouble(dr.GetOrdinal("Speed"));
                            nAltitude = dr.GetDouble(dr.GetOrdinal("Altitude"));

                            DateTime dt;
                            dt = System.DateTime.Now;

                            // DateAdded is the replay time, not the time the row was queued;
                            // DateOccurred comes from the stored row.
                            String cDateAdded = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                            String cDateOccurred = dtOccurred.Year + "-" + dtOccurred.Month + "-" + dtOccurred.Day + " " + dtOccurred.Hour + ":" + dtOccurred.Minute + ":" + dtOccurred.Second;

                            cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=upload&username=" + m_Config.Username;
                            cURL += "&password=" + m_Config.Password;
                            cURL += "&lat=" + nLatitude.ToString(Program.m_ci);
                            cURL += "&long=" + nLongitude.ToString(Program.m_ci);
                            cURL += "&dateadded=" + cDateAdded;
                            cURL += "&dateoccurred=" + cDateOccurred;
                            cURL += "&speed=" + nSpeed.ToString(Program.m_ci);
                            cURL += "&altitude=" + nAltitude.ToString(Program.m_ci);
                            cURL += "&db=" + Program.g_nRequiredDB.ToString();
                            if (oTripName != null)
                                cURL += "&tripname=" + (String)oTripName;
                            if (oIconName != null)
                                cURL += "&iconname=" + (String)oIconName;
                            if (oComments != null)
                                cURL += "&comments=" + Uri.EscapeDataString((String)oComments);
                            if (cImageURL != null)
                                cURL += "&imageurl=" + (String)cImageURL;

                            cData = "";

                            if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                            {
                                if (cData.IndexOf("Result:0") != -1)
                                {
                                    //Position uploaded correctly
                                    AddText("Position uploaded correctly.", Color.DarkBlue);
                                    bError = false;
                                }
                                else if (cData.IndexOf("Result:1") != -1)
                                {
                                    //Incorrect Password
                                    AddText("Incorrect Password for user", Color.Red);
                                }
                                else if (cData.IndexOf("Result:2") != -1)
                                {
                                    AddText("User didn't exist and system was unable to create it.", Color.Red);
                                    AddText("Check you are entering a username and password in the account information.", Color.Red);
                                }
                                else if (cData.IndexOf("Result:3") != -1)
                                {
                                    //Incorrect username or password
                                    AddText("You need to specity a username and password for the user.", Color.Red);
                                }
                                else if (cData.IndexOf("Result:4") != -1)
                                {
                                    AddText("Unable to connect to database", Color.Red);
                                }
                                else if (cData.IndexOf("Result:5") != -1)
                                {
                                    AddText("In order to connect this server you need to update your client.", Color.Red);
                                }
                                else if (cData.IndexOf("Result:6") != -1)
                                {
                                    AddText("Unable to create trip", Color.Red);
                                }
                                else
                                {
                                    AddText("Unable to upload position (" + cData + ")", Color.Red);
                                }
                            }
                            else
                            {
                                AddText("Unable to upload position:" + Comm.LastError, Color.Red); //Error ocurred
                            }
                        }
                    }
                    dr.Close();

                    // Example: for rows 3, 4 and 5 where row 4 fails, nID stays 4, so "ID<4"
                    // removes only row 3 and rows 4 and 5 stay queued. With no failure nID is 5,
                    // and "ID<=5" removes every row read.
                    if (bFound)
                    {
                       m_DB.ClearParameters();
                       m_DB.AddParameter("ID", SqlDbType.Int, nID);

                       if (bError)
                       {
                           m_DB.RunQuery("Delete FROM Offline WHERE ID<@ID");
                       }
                       else
                       {
                           m_DB.RunQuery("Delete FROM Offline WHERE ID<=@ID");
                       }

                       AddText("Offline process finished.", Color.DarkBlue);
                       if (bError)
                       {
                           AddText("Some positions have not been uploaded",Color.Red);
                           AddText("You need to run this process again later.", Color.Red);
                       }
                       else
                           m_bAnyOffline = false;
                    }
                    else
                    {
                        AddText("You don't have offline positions stored.", Color.Red);
                    }
                }
                else
                {
                    AddText("Error reading Offline table (" + m_DB.LastError + ")", Color.Red);
                }
            }
            catch (System.Exception ex)
            {
                // An exception skips the delete step, so every row stays queued, including rows
                // already uploaded, and all are sent again next time.
                bError = true;
                if (dr != null)
                    dr.Close();
                AddText("Error processing offline data: " + ex.Message);
            }

            PowerSettings.EnableDeviceSleep();
        }

        /// <summary>
        /// Remote-only lookup of the nearest other user. A success reply looks like
        /// "Result:0|distance|text": the distance is in miles, and the text is shown after "on".
        /// </summary>
        private void FindClosestBuddy()
        {
            if (m_Config.Remote == false)
            {
                MessageBox.Show("This feature is only available when TrackMe is in Remote mode.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }

            if (m_Config.Username == "" || m_Config.Password == "")
            {
                MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }

            AddText("Looking for buddies...", Color.DarkBlue);
            this.Refresh();

            string cURL;
            cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=findclosestbuddy&username=" + m_Config.Username;
            cURL += "&password=" + m_Config.Password;
            cURL += "&db=" + Program.g_nRequiredDB.ToString();

            string cData="";
            if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
            {
                if (cData.IndexOf("Result:1") != -1)
                {
                    AddText("Incorrect Password for user", Color.Red);
                }
                else if (cData.IndexOf("Result:2") != -1)
                {
                    AddText("User didn't exist and system was unable to create it.", Color.Red);
                }
                else if (cData.IndexOf("Result:3") != -1)
                {
                    AddText("You need to specity a username and password for the user.", Color.Red);
                }
                else if (cData.IndexOf("Result:4") != -1)
                {
                    AddText("Unable to connect to database", Color.Red);
                }
                else if (cData.IndexOf("Result:5") != -1)
                {
                    AddText("In order to connect this server you need to update your client.", Color.Red);
                }
                else if (cData.IndexOf("Result:6") != -1)
                {
                    AddText("No positions found for this user.", Color.Red);
                }
                else if (cData.IndexOf("Result:7") != -1)
                {
                    AddText("No positions found from other users", Color.Red);
                }
                else if (cData.StartsWith("Result:0|"))
                {
                    try
                    {
                        cData = cData.Replace("Result:0|", "");
                        if (cData == "")
                            return;

                        string[] cParts = cData.Split('|');

                        // The distance is cut to whole miles, or converted to kilometres and then
                        // cut. Example: "12.7" shows 12 miles. A bare "Result:0|" returns without
                        // a message.
                        int nClosest = (int)double.Parse(cParts[0], Program.m_ci);
                        AddText("Your closest buddy was located", Color.DarkBlue);
                        if (m_Config.Unit == (int)Generic.MeasurementUnit.Kilometers)
                        {
                            AddText(((int)Generic.MilesToKilometers(double.Parse(cParts[0], Program.m_ci))) + " km away", Color.DarkBlue);
                        }
                        else
                        {
                            AddText(nClosest.ToString() + " miles away", Color.DarkBlue);
                        }
                        AddText("on " + cParts[1], Color.DarkBlue);
                        AddText("based on your last uploaded position", Color.DarkBlue);
                    }
                    catch (System.Exception)
                    {
                        AddText("Error processing result (" + cData + ")", Color.Red);
                    }
                }
                else
                {
                    AddText("Unable to get positions (" + cData + ")", Color.Red);
                }
            }
            else
            {
                AddText("Unable to get positions:" + Comm.LastError, Color.Red); //Error ocurred
            }
        }

        #endregion

        /// <summary>
        /// Returns true on error. Remote mode sends the filters as URL parameters and local mode
        /// turns them into SQL clauses; cTripname "" means any trip and "&lt;None&gt;" means
        /// positions without a trip.
        /// </summary>
        private bool DeletePositions(bool bRemote, object dtFrom, object dtTo, string cTripname)
        {
            if (bRemote)
            {
                if (m_Config.Username == "" || m_Config.Password == "")
                {
                    MessageBox.Show("You need to specity a username and password for the user.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return true;
                }
            }

            bool bError = true;

            AddText("Deleting positions...", Color.DarkBlue);
            this.Refresh();

            if (bRemote)
            {
                string cURL;

                cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=delete&username=" + m_Config.Username;
                cURL += "&password=" + m_Config.Password;
                if (cTripname != "")
                    cURL += "&tripname=" + cTripname;

                if (dtFrom != null)
                {
                    DateTime dt = (DateTime)dtFrom;
                    String cDateFrom = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                    cURL += "&datefrom=" + cDateFrom;
                }

                if (dtTo != null)
                {
                    DateTime dt = (DateTime)dtTo;
                    String cDateTo = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                    cURL += "&dateto=" + cDateTo;
                }

                cURL += "&db=" + Program.g_nRequiredDB.ToString();

                string cData = "";
                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                {
                    if (cData.IndexOf("Result:0") != -1)
                    {
                        //Position deleted correctly
                        bError = false;
                        AddText("Positions deleted correctly.", Color.DarkBlue);
                    }
                    else if (cData.IndexOf("Result:1") != -1)
                    {
                        //Incorrect Password
                        AddText("Incorrect Password for user", Color.Red);
                    }
                    else if (cData.IndexOf("Result:2") != -1)
                    {
                        AddText("User didn't exist and system was unable to create it.", Color.Red);
                    }
                    else if (cData.IndexOf("Result:3") != -1)
                    {
                        //Incorrect username or password
                        AddText("You need to specity an username and password for the user.", Color.Red);
                    }
                    else if (cData.IndexOf("Result:4") != -1)
                    {
                        AddText("Unable to connect to database", Color.Red);
                    }
                    else if (cData.IndexOf("Result:5") != -1)
                    {
                        AddText("In order to connect this server you need to update your client.", Color.Red);
                    }
                    else if (cData.IndexOf("Result:6") != -1)
                    {
                        AddText("Unable to create trip", Color.Red);
                    }
                    else
                    {
                        AddText("Error deleting positions (" + cData + ")", Color.Red);
                    }
                }
                else
                {
                    AddText("Error deleting positions:" + Comm.LastError, Color.Red); //Error ocurred
                }
            }
            else
            {
                String cQuery;
                if (cTripname == "<None>")
                {
                    cQuery = "DELETE FROM Positions WHERE FK_Trips_ID is null";
                }
                else if (cTripname != "")
                {
                    cQuery = "DELETE FROM Positions WHERE (FK_Trips_ID IN (SELECT ID FROM Trips where name='" + cTripname.Replace("'", "''") + "'))";
                }
                else
                {
                    // "1=1" lets the optional date clauses below always start with "and".
                    cQuery = "DELETE FROM Positions WHERE 1=1";
                }

                // Local date bounds are passed as query parameters and are inclusive at both ends.
                m_DB.ClearParameters();
                if (dtFrom != null)
                {
                    cQuery += " and DateOccurred>=@DateFrom ";
                    m_DB.AddParameter("DateFrom", SqlDbType.DateTime, dtFrom);
                }
                if (dtTo != null)
                {
                    cQuery += " and DateOccurred<=@DateTo ";
                    m_DB.AddParameter("DateTo", SqlDbType.DateTime, dtTo);
                }

                if (!m_DB.RunQuery(cQuery))
                {
                    bError = false;
                    AddText("Positions deleted correctly.", Color.DarkBlue);
                }
                else
                {
                    AddText("Unable to delete GPS positions", Color.Red);
                }
            }

            return bError;
        }

        /// <summary>
        /// nType 0 is KML and 1 is GPX, and the method returns true on error. With a remote source
        /// the server builds the file, which is downloaded to route.ext unless the destination is
        /// also remote. With a local source the file is built from Positions, then written to
        /// route.ext or uploaded.
        /// </summary>
        private bool ExportData(int nType, bool bSourceRemote, bool bDestRemote, Object dtFrom, Object dtTo, String cTripName)
        {
            if (bSourceRemote || bDestRemote)
            {
                if (m_Config.Username == "" || m_Config.Password == "")
                {
                    AddText("You need to specity a username and password for the user.");
                    return true;
                }
            }

            bool bError = true;

            string cExtension;

            try
            {
                switch (nType)
                {
                    case 0:
                        cExtension = "kml";
                        break;
                    case 1:
                        cExtension = "gpx";
                        break;

                    default:
                        AddText("Unknown export file type");
                        return bError;
                }

                if (bSourceRemote)
                {
                    string cURL;

                    // The action parameter is the extension itself, so the server is asked for
                    // "kml" or "gpx".
                    cURL = m_Config.URLHeader + "/export." + m_Config.ServerExtension + "?action=" + cExtension + "&username=" + m_Config.Username;
                    cURL += "&password=" + m_Config.Password;
                    if (cTripName != "")
                        cURL += "&tripname=" + cTripName;
                    
                    if (dtFrom != null)
                    {
                        DateTime dt = (DateTime)dtFrom;
                        String cDateFrom = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                        cURL += "&datefrom=" + cDateFrom;
                    }

                    if (dtTo != null)
                    {
                        DateTime dt = (DateTime)dtTo;
                        String cDateTo = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                        cURL += "&dateto=" + cDateTo;
                    }

                    cURL += "&db=" + Program.g_nRequiredDB.ToString();

                  
                    AddText("Generating remote " + cExtension + " file...", Color.DarkBlue);
                    this.Refresh();
                    string cData = "";
                    if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                    {
                        // This endpoint answers with a <Result> tag, unlike the "Result:n" text of
                        // the requests endpoint.
                        if (cData.IndexOf("<Result>0</Result>") != -1)
                        {
                            if (!bDestRemote)
                            {
                                //I should download this file automatically
                                AddText("Downloading remote " + cExtension + " file...", Color.DarkBlue);
                                this.Refresh();

                                //Kml file generated correctly
                                cURL = m_Config.URLHeader + "/routes/" + m_Config.Username + "." + cExtension;
                                // The generated file is fetched from routes/<username>.<ext> on
                                // the server; an empty body counts as an error.
                                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                                {
                                    if (cData != "")
                                    {
                                        // The file is written beside the executable as route.ext,
                                        // and File.CreateText replaces any earlier export of the
                                        // same type.
                                        StreamWriter writer = File.CreateText(Generic.GetAppPath() + "\\route." + cExtension);
                                        writer.WriteLine(cData);
                                        writer.Close();

                                        AddText(cExtension + " file downloaded correctly", Color.DarkBlue);
                                        bError = false;
                                    }
                                    else
                                    {
                                        AddText("Error downloading remote " + cExtension + " file (Unknown error)", Color.Red);
                                    }
                                }
                                else
                                {
                                    AddText("Error downloading remote " + cExtension + " file: " + Comm.LastError, Color.Red); //Error ocurred
                                }
                            }
                            else
                            {
                                bError = false;
                                AddText("Remote " + cExtension + " file generated correctly", Color.DarkBlue);
                            }
                        }
                        else if (cData.IndexOf("<Result>1</Result>") != -1)
                        {
                            AddText("Invalid username/password combination", Color.Red);
                        }
                        else if (cData.IndexOf("<Result>4</Result>") != -1)
                        {
                            AddText("Unable to connect to database", Color.Red);
                        }
                        else if (cData.IndexOf("<Result>5</Result>") != -1)
                        {
                            AddText("In order to connect this server you need to update your client.", Color.Red);
                        }
                        else
                        {
                            AddText("Error creating remote " + cExtension + " file ("+cData+")", Color.Red);
                        }
                    }
                    else
                    {
                        AddText("Error creating remote " + cExtension + " file: " + Comm.LastError, Color.Red); //Error ocurred
                    }
                }
                else
                {
                    AddText("Generating local " + cExtension + " file...", Color.DarkBlue);
                    this.Refresh();

                    // Date bounds become quoted literals in unpadded year-month-day
                    // hour:minute:second form; both are optional and are joined with AND.
                    string cQueryWhere = "";
                    if (dtFrom != null)
                    {
                        DateTime dt = (DateTime)dtFrom;
                        String cDateFrom = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                        cQueryWhere = " DateOccurred>='" + cDateFrom + "' ";
                    }

                    if (dtTo != null)
                    {
                        DateTime dt = (DateTime)dtTo;
                        String cDateTo = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                        if (cQueryWhere != "")
                            cQueryWhere += " AND ";
                        cQueryWhere += " DateOccurred<='" + cDateTo + "' ";
                    }

                    //Icons used by the selected positions
                    String cQuery = "select distinct A3.ID, A3.URL  from icons A3 inner join positions A1 on A1.fk_icons_id = A3.ID ";
                    // There are three trip modes. "<None>" keeps positions without a trip, a name
                    // inner-joins that trip, and "" left-joins so positions with or without a trip
                    // are included. The icon query uses the same filter, so only icons that the
                    // selected positions use are collected.
                    if (cTripName == "<None>")
                    {
                        cQuery += "WHERE FK_Trips_ID is null";
                        if (cQueryWhere != "")
                            cQuery += " AND " + cQueryWhere;
                    }
                    else if (cTripName != "")
                    {
                        cQuery += "INNER JOIN trips A2 ON A1.FK_Trips_ID=A2.ID AND A2.Name='" + cTripName.Replace("'", "''") + "'";
                        if (cQueryWhere != "")
                            cQuery += " WHERE " + cQueryWhere;
                    }
                    else
                    {
                        cQuery += "LEFT JOIN trips A2 ON A1.FK_Trips_ID=A2.ID ";
                        if (cQueryWhere != "")
                            cQuery += " WHERE " + cQueryWhere;
                    }

                    SqlCeDataReader dr = null;
                    bError = m_DB.GetResultset(cQuery, ref dr);
                    if (bError || dr == null)
                    {
                        AddText("Error getting icons: " + m_DB.LastError, Color.Red);
                        return true;
                    }

                    // Each icon entry pairs its ID with its URL and goes to GenerateKMLFile along
                    // with the positions.
                    ArrayList aIcons = new ArrayList();
                    while (dr.Read())
                    {
                        aIcons.Add(new EntryPair(dr.GetInt32(0), dr.GetString(1)));
                    }
                    dr.Close();

                    //Positions
                    if (cTripName == "<None>")
                    {
                        cQuery = "select DateOccurred,latitude, longitude, altitude, speed, null as tripname,fk_icons_id,A1.comments,A1.imageurl from positions A1 ";
                        cQuery += "WHERE FK_Trips_ID is null ";
                        if (cQueryWhere != "")
                            cQuery += " AND " + cQueryWhere;
                    }
                    else if (cTripName != "")
                    {
                        cQuery = "select DateOccurred,latitude, longitude, altitude, speed, A2.Name as tripname, fk_icons_id,A1.comments,A1.imageurl  from positions A1 ";
                        cQuery += "INNER JOIN trips A2 ON A1.FK_Trips_ID=A2.ID AND A2.Name='" + cTripName.Replace("'", "''") + "' ";
                        if (cQueryWhere != "")
                            cQuery += " WHERE " + cQueryWhere;
                    }
                    else
                    {
                        cQuery = "select DateOccurred,latitude, longitude, altitude, speed, A2.Name as tripname,fk_icons_id,A1.comments,A1.imageurl  from positions A1 ";
                        cQuery += "LEFT JOIN trips A2 ON A1.FK_Trips_ID=A2.ID ";
                        if (cQueryWhere != "")
                            cQuery += " WHERE " + cQueryWhere;
                    }
                    // Newest positions come first.
                    cQuery += " order by dateoccurred desc";

                    bError = m_DB.GetResultset(cQuery, ref dr);
                    if (bError || dr == null)
                    {
                        AddText(m_DB.LastError, Color.Red);
                        return true;
                    }

                    // NULL columns become "" or -1 for the icon, so the KML generator never
                    // receives DBNull.
                    List<Generic.stGPSPositionExtra> aPositions = new List<Generic.stGPSPositionExtra>();
                    while (dr.Read())
                    {
                        Generic.stGPSPositionExtra stPos = new Generic.stGPSPositionExtra();
                        stPos.stBasic.dtOccurred = dr.GetDateTime(0);
                        stPos.stBasic.nLatitude = dr.GetDouble(1);
                        stPos.stBasic.nLongitude = dr.GetDouble(2);
                        stPos.stBasic.nAltitude = dr.GetDouble(3);
                        stPos.stBasic.nSpeed = dr.GetDouble(4);

                        if (!dr.IsDBNull(5))
                            stPos.cTripName = dr.GetString(5);
                        else
                            stPos.cTripName = "";

                        if (!dr.IsDBNull(6))
                            stPos.nIcon = dr.GetInt32(6);
                        else
                            stPos.nIcon = -1;

                        if (!dr.IsDBNull(7))
                            stPos.cComments = dr.GetString(7);
                        else
                            stPos.cComments = "";

                        if (!dr.IsDBNull(8))
                            stPos.cImageURL = dr.GetString(8);
                        else
                            stPos.cImageURL = "";

                        aPositions.Add(stPos);
                    }
                    dr.Close();

                    String cResult;
                    // Only KML is generated locally; a local GPX export logs an error and returns
                    // true.
                    if (nType == 0) //KML
                    {
                        cResult = Generic.GenerateKMLFile(aPositions, aIcons, m_Config.Username, Program.m_ci);
                    }
                    else
                    {
                        AddText("Unknown export file type", Color.Red);
                        return true;
                    }

                    if (!bDestRemote)
                    {
                        StreamWriter writer = File.CreateText(Generic.GetAppPath() + "\\route." + cExtension);
                        writer.WriteLine(cResult);
                        writer.Close();
                        AddText(cExtension + " file created correctly", Color.DarkBlue);
                    }
                    else
                    {
                        // bError is reset to true for the upload, and only Result:0 clears it. The
                        // file is first written to temp.ext and sent with action "kml". It is
                        // deleted after the upload call returns, whatever that call's outcome.
                        bError = true;
                        StreamWriter writer = File.CreateText(Generic.GetAppPath() + "\\temp." + cExtension);
                        writer.WriteLine(cResult);
                        writer.Close();

                        AddText("Uploading " + cExtension + " file...", Color.DarkBlue);
                        this.Refresh();

                        string cURL = m_Config.URLHeader + "/upload." + m_Config.ServerExtension;

                        //Parameters
                        System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
                        nvc["username"] = m_Config.Username;
                        nvc["password"] = m_Config.Password;
                        nvc["db"] = Program.g_nRequiredDB.ToString();
                        nvc["action"] = "kml";

                        string cResponse = "";
                        if (!Comm.UploadBinaryFile(Generic.GetAppPath() + "\\temp." + cExtension, cURL, nvc, m_Config.ConnectionTimeout * 1000, ref cResponse))
                        {
                            if (cResponse.IndexOf("Result:0") != -1)
                            {
                                AddText(cExtension + " file uploaded correctly", Color.DarkBlue);
                                bError = false;
                            }
                            else if (cResponse.IndexOf("Result:1") != -1)
                            {
                                AddText("Invalid username/password combination", Color.Red);
                            }
                            else if (cResponse.IndexOf("Result:5") != -1)
                            {
                                AddText("In order to connect this server you need to update your client.", Color.Red);
                            }
                            else if (cResponse.IndexOf("Result:6") != -1)
                            {
                                AddText("Error copying file.", Color.Red);
                            }
                            else
                            {
                                AddText("Error uploading local " + cExtension + " file ("+cResponse+")", Color.Red);
                            }
                        }
                        else
                        {
                            //Error ocurred
                            AddText("Error uploading local " + cExtension + " file: " + Comm.LastError, Color.Red);
                        }
                        File.Delete(Generic.GetAppPath() + "\\temp." + cExtension);
                    }
                }
            }
            catch (System.Exception ex)
            {
                AddText("Error Export: " + ex.Message, Color.Red);
                Files.AddLog("error.txt", "Error export: " + ex.Message);
                return true;
            }

            return bError;
        }

        /// <summary>
        /// Returns false and sets nTripID when a trip with this name already exists or was just
        /// created; otherwise returns true with the reason logged. The first lookup ignores
        /// GetScalar's result and relies on nID staying null. The insert uses m_Config.TripName,
        /// which is the value the one caller here passes as cTripName.
        /// </summary>
        private bool AddTrip(String cTripName, ref int nTripID)
        {
            object nID=null;

            //Check if trip exists
            try
            {
                m_DB.GetScalar("Select ID from Trips where name='" + cTripName.Replace("'", "''") + "'", ref nID);
                if (nID != null)
                {
                    nTripID = (int)nID;
                    return false;
                }

                String cQuery = "Insert into Trips (Name) values('"+m_Config.TripName.Replace("'", "''")+"')";
                bool bRes = m_DB.RunQuery(cQuery);
                if (bRes == false)
                {
                    // After the insert, the ID is read back by name. A failed read or a missing
                    // row becomes an exception, so the catch logs it and the method returns true.
                    bRes = m_DB.GetScalar("Select ID from Trips where name='" + cTripName.Replace("'", "''") + "'", ref nID); 
                    if (bRes == false)
                    {
                        if (nID == null)
                        {
                            throw new Exception("Unable to find new trip (" + cTripName + ")");
                        }
                        else
                        {
                            nTripID = (int)nID;
                            return false;
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to find new trip (" + m_DB.LastError + ")");
                    }
                }
                else
                {
                    throw new Exception("Unable to create trip (" + m_DB.LastError + ")");
                }
            }
            catch (Exception ex)
            {
                AddText(ex.Message);
            }

            return true;
        }

        #region Trip Functions

        /// <summary>
        /// Returns an empty string on any error. Locally the result is the trip names joined by
        /// "|", so trips A and B give "A|B". Remotely it is the raw server reply, accepted only
        /// when it starts with "Result".
        /// </summary>
        public string GetTripList(bool bRemote)
        {
            String cTrip;

            cTrip="";
            if (bRemote)
            {
                if (m_Config.Username == "" || m_Config.Password == "")
                {
                    MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return cTrip ;
                }

                string cURL;

                cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=gettriplist&username=" + m_Config.Username;
                cURL += "&password=" + m_Config.Password;
                cURL += "&db=" + Program.g_nRequiredDB.ToString();

                string cData = "";
                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                {
                    // Exact matches catch bare error codes, so a longer reply that starts with
                    // "Result" is taken as the list itself.
                    if (cData == "Result:1")
                    {
                        Generic.ShowErrorMessage("Incorrect Password for user");
                    }
                    else if (cData == "Result:2")
                    {
                        Generic.ShowErrorMessage("User didn't exist and system was unable to create it.");
                    }
                    else if (cData == "Result:3")
                    {
                        Generic.ShowErrorMessage("You need to specity a username and password for the user.");
                    }
                    else if (cData == "Result:4")
                    {
                        Generic.ShowErrorMessage("Unable to connect to database");
                    }
                    else if (cData.IndexOf("Result:5") != -1)
                    {
                        AddText("In order to connect this server you need to update your client.", Color.Red);
                    }
                    else if (cData.StartsWith("Result"))
                    {
                        cTrip = cData;
                    }
                    else
                    {
                        Generic.ShowErrorMessage("Unable to get trip list (" + cData + ")");
                    }
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to get trip list:" + Comm.LastError); //Error ocurred
                }
            }
            else
            {
                SqlCeDataReader dr = null;
                bool bError = m_DB.GetResultset("Select Name FROM Trips order by name", ref dr);

                if (bError)
                {
                    Generic.ShowErrorMessage(m_DB.LastError);
                }
                else if (dr != null)
                {
                    while (dr.Read())
                    {
                        cTrip += (dr.GetValue(dr.GetOrdinal("Name"))).ToString() + "|";
                    }

                    if (cTrip != "")
                    {
                        cTrip = cTrip.Substring(0, cTrip.Length - 1);
                    }
                    dr.Close();
                }
            }

            return cTrip;
        }

        /// <summary>
        /// Same protocol as GetTripList, but it returns true on error and passes the list through
        /// cIconList, which is cleared first so any failure leaves it empty.
        /// </summary>
        public bool GetIconList(bool bRemote, ref string cIconList)
        {
            cIconList = "";
            bool bError=true;

            if (bRemote)
            {
                if (m_Config.Username == "" || m_Config.Password == "")
                {
                    MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return true;
                }

                string cURL;

                cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=geticonlist&username=" + m_Config.Username;
                cURL += "&password=" + m_Config.Password;
                cURL += "&db=" + Program.g_nRequiredDB.ToString();

                string cData = "";
                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                {
                    if (cData == "Result:1")
                    {
                        Generic.ShowErrorMessage("Incorrect Password for user");
                    }
                    else if (cData == "Result:2")
                    {
                        Generic.ShowErrorMessage("User didn't exist and system was unable to create it.");
                    }
                    else if (cData == "Result:3")
                    {
                        Generic.ShowErrorMessage("You need to specity a username and password for the user.");
                    }
                    else if (cData == "Result:4")
                    {
                        Generic.ShowErrorMessage("Unable to connect to database");
                    }
                    else if (cData.IndexOf("Result:5") != -1)
                    {
                        AddText("In order to connect this server you need to update your client.", Color.Red);
                    }
                    else if (cData.StartsWith("Result"))
                    {
                        cIconList = cData;
                        bError=false;
                    }
                    else
                    {
                        Generic.ShowErrorMessage("Unable to get trip list (" + cData + ")");
                    }
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to get icon list:" + Comm.LastError); //Error ocurred
                }
            }
            else
            {
                SqlCeDataReader dr = null;
                bError = m_DB.GetResultset("Select Name FROM Icons order by name", ref dr);

                if (bError)
                {
                    Generic.ShowErrorMessage(m_DB.LastError);
                }
                else if (dr != null)
                {
                    while (dr.Read())
                    {
                        cIconList += dr.GetString(dr.GetOrdinal("Name")) + "|";
                    }

                    if (cIconList != "")
                    {
                        cIconList = cIconList.Substring(0, cIconList.Length - 1);
                    }
                    dr.Close();
                }
            }

            return bError;
        }
        /// <summary>
        /// Returns true on error. Locally, the trip's positions are deleted first and the trip row
        /// only if that worked. The outcome, success included, is shown in a message box.
        /// </summary>
        public bool DeleteTrip(bool bRemote, String cTripname)
        {
            bool bError = true;

            if (cTripname== "")
            {
                Generic.ShowErrorMessage("You need to specity a trip name");
                return true;
            }

            string cURL;

            if (bRemote)
            {
                if (m_Config.Username == "" || m_Config.Password == "")
                {
                    MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return true;
                }

                cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=deletetrip&username=" + m_Config.Username;
                cURL += "&password=" + m_Config.Password;
                cURL += "&tripname=" + cTripname;
                cURL += "&db=" + Program.g_nRequiredDB.ToString();

                string cData = "";
                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                {
                    if (cData.IndexOf("Result:0") != -1)
                    {
                        bError = false;
                        Generic.ShowErrorMessage("Trip and positions deleted correctly.");
                    }
                    else if (cData.IndexOf("Result:1") != -1)
                    {
                        Generic.ShowErrorMessage("Incorrect Password for user");
                    }
                    else if (cData.IndexOf("Result:2") != -1)
                    {
                        Generic.ShowErrorMessage("User didn't exist and system was unable to create it.");
                    }
                    else if (cData.IndexOf("Result:3") != -1)
                    {
                        Generic.ShowErrorMessage("You need to specity a username and password for the user.");
                    }
                    else if (cData.IndexOf("Result:4") != -1)
                    {
                        Generic.ShowErrorMessage("Unable to connect to database");
                    }
                    else if (cData.IndexOf("Result:5") != -1)
                    {
                        AddText("In order to connect this server you need to update your client.", Color.Red);
                    }
                    else if (cData.IndexOf("Result:6") != -1)
                    {
                        Generic.ShowErrorMessage("No trip name specified.");
                    }
                    else if (cData.IndexOf("Result:7") != -1)
                    {
                        Generic.ShowErrorMessage("Trip not found");
                    }
                    else
                    {
                        Generic.ShowErrorMessage("Unable to delete trip (" + cData + ")");
                    }
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to delete trip:" + Comm.LastError);
                }
            }
            else
            {
                String cQuery;
                // Positions go before the trip, so no row is left pointing at a deleted trip ID.
                cQuery = "DELETE FROM Positions WHERE (FK_Trips_ID IN (SELECT ID FROM Trips where name='" + cTripname.Replace("'", "''") + "'))";

                if (!m_DB.RunQuery(cQuery))
                {
                    cQuery = "DELETE FROM Trips where name='" + cTripname.Replace("'", "''") + "'";
                    if (!m_DB.RunQuery(cQuery))
                    {
                        Generic.ShowErrorMessage("Trip and positions deleted correctly.");
                        bError = false;
                    }
                    else
                    {
                        Generic.ShowErrorMessage("Unable to delete trip.");
                    }
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to delete GPS positions for that trip");
                }
            }

            return bError;
        }
        /// <summary>
        /// Renames by name, and both names must be non-empty. Locally this is a single UPDATE;
        /// remotely it is the renametrip action.
        /// </summary>
        public bool RenameTrip(bool bRemote, String cTripname, String cNewName)
        {
            bool bError = true;

            if (cTripname == "" || cNewName == "")
            {
                Generic.ShowErrorMessage("You need to specity a trip name");
                return true;
            }

            string cURL;

            if (bRemote)
            {
                if (m_Config.Username == "" || m_Config.Password == "")
                {
                    MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return true;
                }

                cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=renametrip&username=" + m_Config.Username;
                cURL += "&password=" + m_Config.Password;
                cURL += "&tripname=" + cTripname;
                cURL += "&db=" + Program.g_nRequiredDB.ToString();
                cURL += "&newname=" + cNewName;

                string cData = "";
                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                {
                    if (cData.IndexOf("Result:0") != -1)
                    {
                        bError = false;
                        Generic.ShowErrorMessage("Trip renamed correctly.");
                    }
                    else if (cData.IndexOf("Result:1") != -1)
                    {
                        Generic.ShowErrorMessage("Incorrect Password for user");
                    }
                    else if (cData.IndexOf("Result:2") != -1)
                    {
                        Generic.ShowErrorMessage("User didn't exist and system was unable to create it.");
                    }
                    else if (cData.IndexOf("Result:3") != -1)
                    {
                        Generic.ShowErrorMessage("You need to specity a username and password for the user.");
                    }
                    else if (cData.IndexOf("Result:4") != -1)
                    {
                        Generic.ShowErrorMessage("Unable to connect to database");
                    }
                    else if (cData.IndexOf("Result:5") != -1)
                    {
                        AddText("In order to connect this server you need to update your client.", Color.Red);
                    }
                    else if (cData.IndexOf("Result:6") != -1)
                    {
                        Generic.ShowErrorMessage("No trip name specified.");
                    }
                    else if (cData.IndexOf("Result:7") != -1)
                    {
                        Generic.ShowErrorMessage("No new name specified");
                    }
                    else
                    {
                        Generic.ShowErrorMessage("Unable to rename trip (" + cData + ")");
                    }
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to rename trip:" + Comm.LastError);
                }
            }
            else
            {
                String cQuery = "Update trips set name='" + cNewName.Replace("'", "''") + "' where name='" + cTripname.Replace("'", "''") + "'";

                if (!m_DB.RunQuery(cQuery))
                {
                    bError = false;
                    Generic.ShowErrorMessage("Trip renamed correctly.");
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to rename trip");
                }
            }

            return bError;
        }
        /// <summary>
        /// Creates a trip by name remotely or locally and reports the outcome in a message box.
        /// Unlike the private overload, it does not look up an existing trip first or return an ID.
        /// </summary>
        public bool AddTrip(bool bRemote, String cTripname)
        {
            bool bError = true;

            if (cTripname == "")
            {
                Generic.ShowErrorMessage("You need to specity a trip name");
                return true;
            }

            string cURL;

            if (bRemote)
            {
                if (m_Config.Username == "" || m_Config.Password == "")
                {
                    MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return true;
                }

                cURL = m_Config.URLHeader + "/requests." + m_Config.ServerExtension + "?action=addtrip&username=" + m_Config.Username;
                cURL += "&password=" + m_Config.Password;
                cURL += "&tripname=" + cTripname;
                cURL += "&db=" + Program.g_nRequiredDB.ToString();

                string cData = "";
                if (!Comm.ReadPage(cURL, m_Config.ConnectionTimeout * 1000, ref cData))
                {
                    if (cData.IndexOf("Result:0") != -1)
                    {
                        bError = false;
                        Generic.ShowErrorMessage("Trip created correctly.");
                    }
                    else if (cData.IndexOf("Result:1") != -1)
                    {
                        Generic.ShowErrorMessage("Incorrect Password for user");
                    }
                    else if (cData.IndexOf("Result:2") != -1)
                    {
                        Generic.ShowErrorMessage("User didn't exist and system was unable to create it.");
                    }
                    else if (cData.IndexOf("Result:3") != -1)
                    {
                        Generic.ShowErrorMessage("You need to specity a username and password for the user.");
                    }
                    else if (cData.IndexOf("Result:4") != -1)
                    {
                        Generic.ShowErrorMessage("Unable to connect to database");
                    }
                    else if (cData.IndexOf("Result:5") != -1)
                    {
                        AddText("In order to connect this server you need to update your client.", Color.Red);
                    }
                    else if (cData.IndexOf("Result:6") != -1)
                    {
                        Generic.ShowErrorMessage("No trip name specified.");
                    }
                    else
                    {
                        Generic.ShowErrorMessage("Unable to rename trip (" + cData + ")");
                    }
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to create trip:" + Comm.LastError);
                }
            }
            else
            {
                String cQuery = "insert into trips (name) values('" + cTripname.Replace("'", "''") + "')";

                if (!m_DB.RunQuery(cQuery))
                {
                    bError = false;
                    Generic.ShowErrorMessage("Trip created correctly.");
                }
                else
                {
                    Generic.ShowErrorMessage("Unable to create trip");
                }
            }

            return bError;
        }
        #endregion
        #region Menu functions
        private void menuItemAbout_Click(object sender, System.EventArgs e)
        {
            FormAbout dlgAbout = new FormAbout();
            dlgAbout.Show();
        }

        private void menuItemExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void menuItemHelp_Click(object sender, System.EventArgs e)
        {
            ShowHelp();
        }

        private void menuItemTurnOffScreen_Click(object sender, System.EventArgs e)
        {
            // Only the display is switched off; the port and timers keep their state, so tracking
            // continues.
            Utils.PowerSettings.PowerOff();

        }
        #endregion

        #region Buttons events
        private void pictureBoxStart_Click(object sender, System.EventArgs e)
        {
            Start();
        }

        private void pictureBoxStop_Click(object sender, System.EventArgs e)
        {
            Stop();
        }

        private void menuItemShowCurrentPosition_Click(object sender, System.EventArgs e)
        {
            ShowCurrentPosition();
        }

        #endregion

        #region Menu

        public void menuItemUploadOfflinePositions_Click(object sender, System.EventArgs e)
        {
            UploadOfflinePositions();
        }
        /// <summary>
        /// The old colours are saved before the dialog so forms are recoloured only when a colour
        /// changed. The config is saved only on OK, and the offline timer is re-read then.
        /// </summary>
        public void menuItemConfig_Click( object sender , System.EventArgs e)
        {
            System.Drawing.Color colorFG = this.Config.FGColor;
            System.Drawing.Color colorBG = this.Config.BGColor;


            if (m_Config.ShowConfig() == DialogResult.OK)
            {
                m_Config.SaveConfig();

                timerOfflineAuto.Enabled = m_Config.OfflineAuto;

                if (m_Config.BGColor != colorBG || m_Config.FGColor != colorFG)
                {
                    //Resetting colors
                    ChangeFormsColors();
                }
            }
        }
        public void menuItemExportData_Click(object sender, System.EventArgs e)
        {
            if (m_Export == null)
                m_Export = new FormExport(this);

            // In remote mode the destination is forced to remote only if the URL label is hidden,
            // which means the form was last set up for local mode; otherwise the user's earlier
            // choice stays. Local mode always forces a local destination.
            if (m_Config.Remote == false)
            {
                m_Export.radioButtonDestRemote.Checked = false;
            }
            else if (m_Export.labelGEURL.Visible == false)
            {
                m_Export.radioButtonDestRemote.Checked = true;
            }

            //This is here so it updates again if configuration changed
            if (m_Config.Remote == false)
            {
                m_Export.labelGEURL.Visible = false;
                m_Export.radioButtonDestLocal.Visible = false;
                m_Export.radioButtonDestRemote.Visible = false;
            }
            else
            {
                m_Export.labelGEURL.Visible = true;
                m_Export.radioButtonDestLocal.Visible = true;
                m_Export.radioButtonDestRemote.Visible = true;
            }

            if (m_Export.ShowDialog() == DialogResult.OK)
            {
                this.Refresh();

                String cTripName;
                // "<Any>" maps to "", which ExportData treats as any trip.
                if (m_Export.comboBoxTripName.Text == "<Any>")
                    cTripName = "";
                else
                    cTripName = m_Export.comboBoxTripName.Text;


                // Dates are boxed into objects so that null can mean no range.
                object dtFrom = null, dtTo = null;
                if (m_Export.checkBoxRange.Checked)
                {
                    dtFrom = m_Export.dateTimePickerFrom.Value;
                    dtTo = m_Export.dateTimePickerTo.Value;
                }

                bool bError=true;
                string cExtension=null;
                if (m_Export.checkBoxKMLGenerate.Checked)
                {
                    bError=ExportData(0, m_Config.Remote, m_Export.radioButtonDestRemote.Checked, dtFrom, dtTo, cTripName);
                    cExtension=".kml";
                }

                // When both formats are checked, bError and cExtension reflect the GPX export,
                // because it runs last.
                if (m_Export.checkBoxGPXGenerate.Checked)
                {
                    bError = ExportData(1, m_Config.Remote, m_Export.radioButtonDestRemote.Checked, dtFrom, dtTo, cTripName);
                    cExtension = ".gpx";
                }

                if (bError == false)
                {
                    if (m_Export.radioButtonDestRemote.Checked)
                    {
                        // The reported file is the remote route path or route.ext beside the
                        // executable, matching where ExportData put it.
                        string cFile = m_Config.URLHeader + "/routes/" + m_Config.Username + cExtension;
                        AddText("File " + cFile + " created.", Color.DarkBlue);
                    }
                    else
                    {
                        AddText("File " + Generic.GetAppPath() + "\\route" + cExtension + " created.", Color.DarkBlue);
                    }
                }
            }
        }

        public void menuItemSendPositionByEmail_Click(object sender, System.EventArgs e)
        {
            SendPosition(false);
        }

        public void menuItemClearLog_Click(object sender, System.EventArgs e)
        {
            listViewStatus.Items.Clear();
        }

        public void menuItemDelete_Click(object sender, System.EventArgs e)
        {
            if (m_Delete == null)
                m_Delete = new FormDelete(this);

            if (m_Delete.ShowDialog() == DialogResult.OK)
            {
                // Answering No cancels. Otherwise the deletion uses the remote or local mode from
                // the configuration.
                DialogResult res = MessageBox.Show("Are you sure that you want to delete the selected GPS positions?", "Config", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                if (res == DialogResult.No)
                    return;
                
                String cTripName;
                if (m_Delete.comboBoxTripName.Text == "<Any>")
                    cTripName = "";
                else
                    cTripName = m_Delete.comboBoxTripName.Text;


                object dtFrom = null, dtTo = null;
                if (m_Delete.checkBoxRange.Checked)
                {
                    dtFrom = m_Delete.dateTimePickerFrom.Value;
                    dtTo = m_Delete.dateTimePickerTo.Value;
                }

                this.Refresh();

                DeletePositions(m_Config.Remote, dtFrom, dtTo, cTripName);
            }
        }

        public void menuItemFindClosestBuddy_Click(object sender, System.EventArgs e)
        {
            FindClosestBuddy();
        }

        public void menuItemForceUpdateNow_Click(object sender, System.EventArgs e)
        {
            if (m_ForceUpdate == null)
                m_ForceUpdate = new FormForceUpdate(this);

            //Cannot import icons if we are not remote
            m_ForceUpdate.buttonImport.Visible = m_Config.Remote;

            if (m_ForceUpdate.ShowDialog() == DialogResult.OK)
            {
                object cIconName = null, cComments = null ,cImageURL=null;

                if (m_ForceUpdate.textBoxComments.Text != "")
                     cComments = m_ForceUpdate.textBoxComments.Text;

                // Index 0 in the icon list stands for no icon.
                if (m_ForceUpdate.comboBoxIcons.SelectedIndex != 0)
                    cIconName = m_ForceUpdate.comboBoxIcons.Items[m_ForceUpdate.comboBoxIcons.SelectedIndex].ToString();

                if (m_ForceUpdate.textBoxImage.Text != "")
                    cImageURL = m_ForceUpdate.textBoxImage.Text;

                this.Refresh();
                
                // bCheckConsecutive is false so a forced point is stored even without movement,
                // and exports still run. A true return covers no fix, too few satellites, short
                // sentences and errors.
                if(UploadLastPosition(cIconName,cComments,cImageURL,false,true))
                     AddText("No valid positions available from GPS", Color.Red);

            }
        }

        public void menuItemSendPositionBySMS_Click(object sender, EventArgs e)
        {
            SendPosition(true);
        }

        public void menuItemGFResetNotifications_Click(object sender, EventArgs e)
        {
            // RunQuery returns true on error. Resetting Notified lets every geofence alert again
            // on the next fix.
            if (!m_DB.RunQuery("Update GeoFence set Notified=0"))
            {
                AddText("Notifications have been reset", Color.DarkBlue);
            }
            else
            {
                AddText("Error resetting notifications (" + m_DB.LastError + ")", Color.Red);
            }
        }

        /// <summary>
        /// A new alert list form is created per click, and ShowList fills it before it is shown.
        /// </summary>
        public void menuItemGFShowAlerts_Click(object sender, EventArgs e)
        {
            FormGFList list = new FormGFList(this);

            list.ShowList();
            list.Show();
        }

        public void menuItemEnableAllAlerts_Click(object sender, EventArgs e)
        {
            // Only the Enabled flag changes, so fences already notified stay silent until
            // notifications are reset.
            if (!m_DB.RunQuery("Update GeoFence set Enabled=1"))
            {
                AddText("Alerts have been enabled", Color.DarkBlue);
            }
            else
            {
                AddText("Error enabling alerts (" + m_DB.LastError + ")", Color.Red);
            }
        }

        public void menuItemDisableAllAlerts_Click(object sender, EventArgs e)
        {
            if (!m_DB.RunQuery("Update GeoFence set Enabled=0"))
            {
                AddText("Alerts have been disabled.", Color.DarkBlue);
            }
            else
            {
                AddText("Error disabling alerts (" + m_DB.LastError + ")", Color.Red);
            }
        }

        #endregion
        #region Other functions

        private void AddText(string cMessage)
        {
            AddText( cMessage, this.Config.FGColor);
        }

        private void AddText(string cMessage , System.Drawing.Color color)
        {
            // Keeps the log bounded: when a line is added while more than 500 items exist, the
            // list is cleared and restarted with a marker line.
            if (listViewStatus.Items.Count > 500)
            {
                listViewStatus.Items.Clear();

                ListViewItem item=new ListViewItem("*** Previous messages have been deleted ***");
                item.BackColor = this.Config.BGColor;
                item.ForeColor = Color.Brown;
                listViewStatus.Items.Add(item);
            }
            // Every line is prefixed with the device's long time string. Each item keeps its own
            // colours, which is why SetColors revisits existing items.
            cMessage = "[" + System.DateTime.Now.ToLongTimeString() + "] " + cMessage;

            ListViewItem item2 = new ListViewItem(cMessage);
            item2.BackColor = this.Config.BGColor;
            item2.ForeColor = color;
            listViewStatus.Items.Add(item2);
            // Scrolls to the newest line.
            listViewStatus.EnsureVisible(listViewStatus.Items.Count - 1);
        }

        /// <summary>
        /// Can be called from the serial event thread: when InvokeRequired is true it re-invokes
        /// itself on the UI thread, and it then logs in the default colour.
        /// </summary>
        private void DoUpdate(string message)
        {
            if (this.InvokeRequired)
            {
                UpdateStatusDelegate del = new UpdateStatusDelegate(DoUpdate);
                object[] parms = { message };
                this.Invoke(del, parms);
            }
            else
            {
                AddText(message);
            }
        }

        private void ShowHelp()
        {
            string cPage = "http://www.melremex.example/trackme_eng.html";

            System.Diagnostics.Process.Start("IExplore", cPage);
        }

        #endregion

        #region Forms
        #region Trips management
        /// <summary>
        /// The trips form is created once and shown modelessly, and later clicks show the same
        /// instance.
        /// </summary>
        public void menuItemManageTrips_Click(object sender, System.EventArgs e)
        {
            if (m_Trips == null)
                m_Trips=new FormTrips(this);

            m_Trips.Show();
        }
        #endregion

        private void buttonConfig_Click(object sender, EventArgs e)
        {
            menuItemConfig_Click(sender, e);
        }

        private void buttonTools_Click(object sender, EventArgs e)
        {
            if (m_Tools == null)
                m_Tools = new FormTools(this);

            m_Tools.Show();
        }

        /// <summary>
        /// A new geofence options form is created on each click.
        /// </summary>
        private void buttonGeoFence_Click(object sender, EventArgs e)
        {
            FormGFOptions frm = new FormGFOptions(this);
            frm.Show();
        }

        private void buttonShowCurrentPosition_Click(object sender, EventArgs e)
        {
            ShowCurrentPosition();
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            Start();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Runs the quiet offline upload, which returns without a message when nothing is queued or
        /// the connectivity probe fails.
        /// </summary>
        private void timerOfflineAuto_Tick(object sender, EventArgs e)
        {
            UploadOfflinePositionsAuto();
        }

        #endregion

        /// <summary>
        /// Read-only access to the shared configuration object; menuItemConfig_Click edits and
        /// saves that same object.
        /// </summary>
        public Config Config
        {
            get
            {
                return m_Config;
            }
        }

    }
}
