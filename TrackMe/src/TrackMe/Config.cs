/*
 * Holds the tracker's settings in fields, fills them with built-in defaults when constructed, and
 * then overlays them from a key=value text file in LoadConfig. SaveConfig writes every setting
 * back in the same key=value form. ShowConfig copies the fields into one reused FormConfig dialog
 * and copies the edited controls back only when the user confirms with OK. Retry settings are
 * pushed to Utils.Comm, and URLHeader is rebuilt from server IP, port and folder, after defaults,
 * after a load and after an OK in the dialog. The constructor applies only defaults, so the file
 * is read only when LoadConfig is called.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace TrackMe
{
    public class Config
    {
        /// <summary>
        /// One dialog instance is created per Config and reused by every ShowConfig call, so any
        /// items added to its trip-name list stay there for later calls.
        /// </summary>
        FormConfig m_FormConfig;
        /// <summary>
        /// Path given to the constructor; LoadConfig reads this file and SaveConfig overwrites it.
        /// </summary>
        string m_cConfigFile;

        int m_nConnectionTimeout;
        /// <summary>
        /// RetryErrors and RetryMinutes are kept here in whole minutes but are handed to
        /// Utils.Comm.SetRetryConfig in milliseconds.
        /// </summary>
        int m_nRetryErrors;
        int m_nRetryMinutes;
        /// <summary>
        /// An empty string means no trip; LoadConfig and ShowConfig may replace an empty name with
        /// an Auto_ name built from the current time.
        /// </summary>
        string m_cTripName;

        string m_cUsername;
        string m_cPassword;
        /// <summary>
        /// One-based port number; ShowConfig maps it to combo index COMPort - 1.
        /// </summary>
        int m_nCOMPort;
        int m_nBaudRate;
        bool m_bGPSPowerSave;
        /// <summary>
        /// When true, ShowConfig hides the advanced controls and panels of the dialog.
        /// </summary>
        bool m_bHideAdvanced;
        bool m_bAutoStart;
        bool m_bClearTripName;

        /// <summary>
        /// Holds a Utils.Generic.MeasurementUnit value cast to int, and is also used directly as
        /// the selected index of comboBoxUnit in the dialog.
        /// </summary>
        int m_nUnit; // 0 = meters, 1 = feet
        bool m_bLogGPSPositions;
        int m_nMinimumSatellites;
        bool m_bAutomaticTrip;
        bool m_bRemote;
        /// <summary>
        /// The upload interval is split into minutes and seconds; LoadConfig raises the seconds to
        /// 10 when the minutes are 0.
        /// </summary>
        int m_nUploadMinutes;
        int m_nUploadSeconds;
        /// <summary>
        /// Stored in the file under the key OfflineMode2 and set from Utils.Generic.OfflineMode
        /// values.
        /// </summary>
        int m_nOfflineMode; //0 = Unable, 1= Always, 2 = Never
        bool m_bOfflineAuto;
        bool m_bConsecutive;
        /// <summary>
        /// Shown in the dialog with a meters or feet label that is chosen from m_nUnit.
        /// </summary>
        int m_nConsecutiveDistance;
        string m_cServerIP;

        System.Drawing.Color m_FGColor;
        System.Drawing.Color m_BGColor;
        string m_cServerFolder;
        string m_cServerExtension;
        string m_cURLHeader;
        int m_nServerPort;

        /// <summary>
        /// Flags shown as the KML and GPX generate checkboxes in the dialog.
        /// </summary>
        bool m_bKML;
        bool m_bGPX;

        /// <summary>
        /// Applies only defaults here; the file at cConfigFile is not read until LoadConfig is
        /// called.
        /// </summary>
        public Config(string cConfigFile)
        {
            m_cConfigFile = cConfigFile;
            m_FormConfig = new FormConfig();
            LoadDefaultConfig();
        }
        /// <summary>
        /// Disposes the dialog created by the constructor when the garbage collector finalizes this
        /// object.
        /// </summary>
        ~Config()
        {
            m_FormConfig.Dispose();
        }
        public string ConfigFile
        {
            get
            {
                return m_cConfigFile;
            }
        }
        public string URLHeader
        {
            get
            {
                return m_cURLHeader;
            }
        }
        public string TripName
        {
            get
            {
                return m_cTripName;
            }
            set
            {
                m_cTripName = value;
            }
        }
        public string Username
        {
            get
            {
                return m_cUsername;
            }
            set
            {
                m_cUsername = value;
            }
        }
        public string Password
        {
            get
            {
                return m_cPassword;
            }
            set
            {
                m_cPassword = value;
            }
        }
        public int COMPort
        {
            get
            {
                return m_nCOMPort;
            }
            set
            {
                m_nCOMPort = value;
            }
        }
        public int BaudRate
        {
            get
            {
                return m_nBaudRate;
            }
            set
            {
                m_nBaudRate = value;
            }
        }
        /// <summary>
        /// Several settings from here on are read-only through properties and change only through
        /// LoadDefaultConfig, LoadConfig or ShowConfig.
        /// </summary>
        public bool GPSPowerSave
        {
            get
            {
                return m_bGPSPowerSave;
            }
        }
        public bool HideAdvanced
        {
            get
            {
                return m_bHideAdvanced;
            }
        }
        public bool AutoStart
        {
            get
            {
                return m_bAutoStart;
            }
        }
        public bool ClearTripName
        {
            get
            {
                return m_bClearTripName;
            }
        }
        public int Unit
        {
            get
            {
                return m_nUnit;
            }
        }
        public bool LogGPSPositions
        {
            get
            {
                return m_bLogGPSPositions;
            }
        }
        public int MinimumSatellites
        {
            get
            {
                return m_nMinimumSatellites;
            }
        }

        public bool AutomaticTrip
        {
            get
            {
                return m_bAutomaticTrip;
            }
        }

        public bool Consecutive
        {
            get
            {
                return m_bConsecutive;
            }
        }

        public int ConsecutiveDistance
        {
            get
            {
                return m_nConsecutiveDistance;
            }
            set
            {
                m_nConsecutiveDistance = value;
            }
        }

        public string ServerIP
        {
            get
            {
                return m_cServerIP;
            }
            set
            {
                m_cServerIP = value;
            }
        }

        public int ServerPort
        {
            get
            {
                return m_nServerPort;
            }
            set
            {
                m_nServerPort = value;
            }
        }

        public string ServerFolder
        {
            get
            {
                return m_cServerFolder;
            }
            set
            {
                m_cServerFolder = value;
            }
        }
        public System.Drawing.Color FGColor
        {
            get
            {
                return m_FGColor;
            }
            set
            {
                m_FGColor = value;
            }
        }
        public System.Drawing.Color BGColor
        {
            get
            {
                return m_BGColor;
            }
            set
            {
                m_BGColor = value;
            }
        }

        public string ServerExtension
        {
            get
            {
                return m_cServerExtension;
            }
            set
            {
                m_cServerExtension = value;
            }
        }
        public int ConnectionTimeout
        {
            get
            {
                return m_nConnectionTimeout;
            }
            set
            {
                m_nConnectionTimeout = value;
            }
        }
        public int RetryErrors
        {
            get
            {
                return m_nRetryErrors;
            }
            set
            {
                m_nRetryErrors = value;
            }
        }
        public int RetryMinutes
        {
            get
            {
                return m_nRetryMinutes;
            }
            set
            {
                m_nRetryMinutes = value;
            }
        }
        public bool KML
        {
            get
            {
                return m_bKML;
            }
        }
        public bool GPX
        {
            get
            {
                return m_bGPX;
            }
        }
        public int OfflineMode
        {
            get
            {
                return m_nOfflineMode;
            }
        }

        public bool OfflineAuto
        {
            get
            {
                return m_bOfflineAuto;
            }
        }

        public int UploadSeconds
        {
            get
            {
                return m_nUploadSeconds;
            }
            set
            {
                m_nUploadSeconds = value;
            }
        }
        public int UploadMinutes
        {
            get
            {
                return m_nUploadMinutes;
            }
            set
            {
                m_nUploadMinutes = value;
            }
        }
        public bool Remote
        {
            get
            {
                return m_bRemote;
            }
        }

        /// <summary>
        /// Resets every field to its built-in value and pushes the retry settings to Utils.Comm.
        /// With 2 errors and 3 minutes, SetRetryConfig receives 2 and 3 * 60 * 1000 = 180000
        /// milliseconds. Calling it after a load or an edit discards those values.
        /// </summary>
        public void LoadDefaultConfig()
        {
            m_nConnectionTimeout = 15;
            m_nRetryErrors = 2;
            m_nRetryMinutes = 3;
            Utils.Comm.SetRetryConfig(m_nRetryErrors, m_nRetryMinutes * 60 * 1000);
            m_cTripName = "";
            m_cUsername = "";
            m_cPassword = "";
            
            m_bRemote = true;
            m_nCOMPort = 4;
            m_nBaudRate = 4800;
            m_bGPSPowerSave = false;
            m_bHideAdvanced = true;
            m_bAutoStart = false;
            m_bClearTripName = false;

            // Kilometers is the default unit, and ShowConfig labels the consecutive distance in
            // meters for it.
            m_nUnit = (int)Utils.Generic.MeasurementUnit.Kilometers;
            m_bLogGPSPositions = false;
            m_nMinimumSatellites = 1;
            m_bAutomaticTrip = false;
            m_nUploadMinutes = 0;
            m_nOfflineMode = (int)Utils.Generic.OfflineMode.FailureOnly;
            m_bOfflineAuto = false;
            m_nUploadSeconds = 30;
            m_bConsecutive = true;
            m_nConsecutiveDistance = 50;

            m_cServerIP = "tracking-server.example";
            m_nServerPort = 80;
            m_cServerExtension = "php";
            m_cServerFolder = "/trackme";

            m_FGColor = System.Drawing.Color.Black;
            m_BGColor = System.Drawing.Color.White;

            m_cURLHeader = "http://" + m_cServerIP + ":" + m_nServerPort + m_cServerFolder;

            m_bKML = false;
            m_bGPX = false;
        }
        /// <summary>
        /// Reads every line of the file, then looks up each known key with LoadValue and overwrites
        /// a field only when its key is present, so missing keys keep their current values. Returns
        /// false on success. When any exception is caught it shows the message and returns true;
        /// fields parsed before the failing key keep their new values, later ones stay unchanged,
        /// and URLHeader is not rebuilt.
        /// </summary>
        public bool LoadConfig()
        {
            string cValue;
            string[] aValues;
            try
            {
                // The whole file is read once as ASCII; if reading throws, control goes straight
                // to the catch block with no field changed.
                aValues = Utils.Files.ReadAllLines(m_cConfigFile, Encoding.ASCII);
                cValue = LoadValue(aValues, "Username");
                if (cValue != null)
                {
                    m_cUsername = cValue;
                }
                cValue = LoadValue(aValues, "Password");
                if (cValue != null)
                {
                    m_cPassword = cValue;
                }
                cValue = LoadValue(aValues, "ConnectionTimeout");
                if (cValue != null)
                {
                    // int.Parse and bool.Parse throw on text they cannot read, and that ends the
                    // load at that key.
                    m_nConnectionTimeout = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "RetryErrors");
                if (cValue != null)
                {
                    m_nRetryErrors = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "RetryMinutes");
                if (cValue != null)
                {
                    m_nRetryMinutes = int.Parse(cValue);
                }
                // Called after both retry keys are read so that Utils.Comm gets the loaded pair;
                // for example, RetryMinutes 5 becomes 300000 milliseconds.
                Utils.Comm.SetRetryConfig(m_nRetryErrors, m_nRetryMinutes * 60 * 1000);
                cValue = LoadValue(aValues, "TripName");
                if (cValue != null)
                {
                    m_cTripName = cValue;
                }
                cValue = LoadValue(aValues, "AutomaticTrip");
                if (cValue != null)
                {
                    m_bAutomaticTrip = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "ClearTripName");
                if (cValue != null)
                {
                    m_bClearTripName = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "Unit");
                if (cValue != null)
                {
                    m_nUnit = int.Parse(cValue);
                }
                // Runs only after TripName, ClearTripName and AutomaticTrip have all been read, so
                // a saved trip name is dropped whenever ClearTripName is true, whatever the order
                // of lines in the file.
                if (m_bClearTripName)
                {
                    m_cTripName = "";
                }
                // When the name is empty and AutomaticTrip is on, the name becomes Auto_ plus the
                // current local date and time, with '/' and ':' turned into '.' and spaces into
                // '_'. The result therefore contains none of those three separators.
                if (m_bAutomaticTrip && m_cTripName == "")
                {
                    m_cTripName = "Auto_" + DateTime.Now.ToString();
                    m_cTripName = m_cTripName.Replace("/", ".");
                    m_cTripName = m_cTripName.Replace(":", ".");
                    m_cTripName = m_cTripName.Replace(" ", "_");
                }
                cValue = LoadValue(aValues, "Remote");
                if (cValue != null)
                {
                    m_bRemote = bool.Parse(cValue);
                }
                
                cValue = LoadValue(aValues, "COMPort");
                if (cValue != null)
                {
                    m_nCOMPort = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "BaudRate");
                if (cValue != null)
                {
                    m_nBaudRate = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "GPSPowerSave");
                if (cValue != null)
                {
                    m_bGPSPowerSave = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "HideAdvanced");
                if (cValue != null)
                {
                    m_bHideAdvanced = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "AutoStart");
                if (cValue != null)
                {
                    m_bAutoStart = bool.Parse(cValue);
                }

                cValue = LoadValue(aValues, "MinimumSatellites");
                if (cValue != null)
                {
                    m_nMinimumSatellites = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "LogGPSPositions");
                if (cValue != null)
                {
                    m_bLogGPSPositions = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "UploadMinutes");
                if (cValue != null)
                {
                    m_nUploadMinutes = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "UploadSeconds");
                if (cValue != null)
                {
                    m_nUploadSeconds = int.Parse(cValue);
                }
                // Sets a 10-second floor only when there are no whole minutes: 0 min 5 s becomes 0
                // min 10 s, while 1 min 0 s is left as it is.
                if (m_nUploadMinutes == 0 && m_nUploadSeconds < 10)
                {
                    m_nUploadSeconds = 10;
                }
                // The key is OfflineMode2, which matches what SaveConfig writes; the two names
                // have to stay the same for the value to be read back.
                cValue = LoadValue(aValues, "OfflineMode2");
                if (cValue != null)
                {
                    m_nOfflineMode = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "OfflineAuto");
                if (cValue != null)
                {
                    m_bOfflineAuto = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "Consecutive");
                if (cValue != null)
                {
                    m_bConsecutive = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "ConsecutiveDistance");
                if (cValue != null)
                {
                    m_nConsecutiveDistance = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "ServerIP");
                if (cValue != null)
                {
                    m_cServerIP = cValue;
                }
                cValue = LoadValue(aValues, "ServerFolder");
                if (cValue != null)
                {
                    m_cServerFolder = cValue;
                }
                cValue = LoadValue(aValues, "FGColor");
                if (cValue != null)
                {
                    // Colors are parsed from the HTML form that SaveConfig writes with
                    // ColorTranslator.ToHtml.
                    m_FGColor = OpenNETCF.Drawing.ColorTranslator.FromHtml(cValue);
                }
                cValue = LoadValue(aValues, "BGColor");
                if (cValue != null)
                {
                    m_BGColor = OpenNETCF.Drawing.ColorTranslator.FromHtml(cValue);
                }
                cValue = LoadValue(aValues, "ServerExtension");
                if (cValue != null)
                {
                    m_cServerExtension = cValue;
                }
                cValue = LoadValue(aValues, "ServerPort");
                if (cValue != null)
                {
                    m_nServerPort = int.Parse(cValue);
                }
                cValue = LoadValue(aValues, "KML");
                if (cValue != null)
                {
                    m_bKML = bool.Parse(cValue);
                }
                cValue = LoadValue(aValues, "GPX");
                if (cValue != null)
                {
                    m_bGPX = bool.Parse(cValue);
                }
                // Rebuilt here because ServerIP, ServerPort and ServerFolder may all have changed
                // above; ServerExtension is not part of it.
                m_cURLHeader = "http://" + m_cServerIP + ":" + m_nServerPort + m_cServerFolder;
            }
            catch (Exception e)
            {
                Utils.Generic.ShowErrorMessage(e.Message);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Overwrites the file with one key=value line per setting, using the key names LoadConfig
        /// searches for, so the order of lines does not matter when loading. Bools are written with
        /// ToString as True or False, which bool.Parse reads back. URLHeader is not written,
        /// because LoadConfig derives it. Errors raised while writing are shown as a message
        /// instead of being returned.
        /// </summary>
        public void SaveConfig()
        {
            // CreateText sits outside the try block, so an exception while opening the file goes
            // to the caller rather than to the message box.
            StreamWriter sw = File.CreateText(m_cConfigFile);

            try
            {
                sw.WriteLine("ConnectionTimeout=" + ConnectionTimeout.ToString());
                sw.WriteLine("RetryErrors=" + m_nRetryErrors.ToString());
                sw.WriteLine("RetryMinutes=" + m_nRetryMinutes.ToString());
                sw.WriteLine("TripName=" + TripName);
                sw.WriteLine("Remote=" + m_bRemote.ToString());
                sw.WriteLine("Username=" + Username);
                sw.WriteLine("Password=" + Password);
                sw.WriteLine("COMPort=" + COMPort.ToString());
                sw.WriteLine("BaudRate=" + BaudRate.ToString());
                sw.WriteLine("GPSPowerSave=" + m_bGPSPowerSave.ToString());
                sw.WriteLine("HideAdvanced=" + m_bHideAdvanced.ToString());
                sw.WriteLine("AutoStart=" + m_bAutoStart.ToString());
                sw.WriteLine("ClearTripName=" + m_bClearTripName.ToString());
                sw.WriteLine("Unit=" + m_nUnit.ToString());
                sw.WriteLine("LogGPSPositions=" + m_bLogGPSPositions.ToString());
                sw.WriteLine("MinimumSatellites=" + m_nMinimumSatellites.ToString());
                sw.WriteLine("AutomaticTrip=" + m_bAutomaticTrip.ToString());
                sw.WriteLine("UploadMinutes=" + UploadMinutes.ToString());
                sw.WriteLine("UploadSeconds=" + UploadSeconds.ToString());
                sw.WriteLine("OfflineMode2=" + OfflineMode.ToString());
                sw.WriteLine("OfflineAuto=" + m_bOfflineAuto.ToString());
                sw.WriteLine("Consecutive=" + Consecutive.ToString());
                sw.WriteLine("ConsecutiveDistance=" + ConsecutiveDistance.ToString());
                sw.WriteLine("ServerIP=" + ServerIP);
                sw.WriteLine("ServerFolder=" + ServerFolder);
                sw.WriteLine("ServerExtension=" + ServerExtension);
                sw.WriteLine("ServerPort=" + ServerPort.ToString());
                sw.WriteLine("FGColor=" + OpenNETCF.Drawing.ColorTranslator.ToHtml(m_FGColor));
                sw.WriteLine("BGColor=" + OpenNETCF.Drawing.ColorTranslator.ToHtml(m_BGColor));
                sw.WriteLine("KML=" + m_bKML.ToString());
                sw.WriteLine("GPX=" + m_bGPX.ToString());
                // Close flushes the buffered lines to the file. The catch block also closes the
                // writer, so the file is released after a failed write.
                sw.Close();
            }
            catch (Exception e)
            {
                sw.Close();
                Utils.Generic.ShowErrorMessage(e.Message);
            }
        }
        /// <summary>
        /// Splits each line at the first '=' only, so a value may itself contain '='; a line
        /// Password=a=b yields a=b. Keys are compared exactly, case-sensitively and without
        /// trimming. The first matching line wins, and null is returned when no line has the key,
        /// which callers use as the signal to keep the current value.
        /// </summary>
        private string LoadValue(string[] aValues, string cValue)
        {
            string[] aSplit;

            foreach (string cEntry in aValues)
            {
                aSplit = cEntry.Split(new char[] { '=' }, 2);
                if (aSplit[0] == cValue)
                {
                    return aSplit[1];
                }
            }
            return null;
        }

        /// <summary>
        /// Copies every field into the shared dialog, hides the advanced controls when HideAdvanced
        /// is set, and shows the dialog modally. Only on OK does it parse the controls back into
        /// the fields, push the retry settings and rebuild URLHeader. For any other result the
        /// fields stay as they were. The DialogResult is returned as given.
        /// </summary>
        public DialogResult ShowConfig()
        {
            m_FormConfig.radioButtonRemote.Checked = m_bRemote;
            m_FormConfig.radioButtonLocal.Checked = !m_bRemote;
            DialogResult dr;
            bool lFound = false;
            // The first entry is selected before the search so that it stays selected when
            // TripName is empty.
            m_FormConfig.comboBoxTripName.SelectedIndex = 0;

            if (TripName != "")
            {
                // The loop has no break, so if the name appears more than once, the last matching
                // index ends up selected.
                for (int nIndex = 0; nIndex < m_FormConfig.comboBoxTripName.Items.Count; nIndex++)
                {
                    if (m_FormConfig.comboBoxTripName.Items[nIndex].ToString() == TripName)
                    {
                        m_FormConfig.comboBoxTripName.SelectedIndex = nIndex;
                        lFound = true;
                    }
                }
                // A name that is not in the list is appended and selected; because the dialog is
                // reused, it stays in the list on later calls.
                if (!lFound)
                {
                    m_FormConfig.comboBoxTripName.Items.Add(TripName);
                    m_FormConfig.comboBoxTripName.SelectedIndex = m_FormConfig.comboBoxTripName.Items.Count - 1;
                }
            }
            
            m_FormConfig.textBoxConnectionTimeout.Text = ConnectionTimeout.ToString();
            m_FormConfig.textBoxRetryErrors.Text = m_nRetryErrors.ToString();
            m_FormConfig.textBoxRetryMinutes.Text = m_nRetryMinutes.ToString();
            m_FormConfig.textBoxUsername.Text = Username;
            m_FormConfig.textBoxPassword.Text = Password;
            // COMPort is one-based and the combo index is zero-based, so COMPort 4 selects index
            // 3.
            m_FormConfig.comboBoxPort.SelectedIndex = COMPort - 1;

            // Baud rates are matched by their text; if none matches, the combo keeps whatever
            // selection it already had.
            for (int nIndex = 0; nIndex < m_FormConfig.comboBoxBaudRate.Items.Count; nIndex++)
            {
                if (m_FormConfig.comboBoxBaudRate.Items[nIndex].ToString() == BaudRate.ToString())
                {
                    m_FormConfig.comboBoxBaudRate.SelectedIndex = nIndex;
                }
            }
            m_FormConfig.checkBoxGPSPowerSave.Checked = m_bGPSPowerSave;
            m_FormConfig.checkBoxHideAdvanced.Checked = m_bHideAdvanced;
            m_FormConfig.checkBoxAutoStart.Checked = m_bAutoStart;
            m_FormConfig.checkBoxClearTripName.Checked = m_bClearTripName;

            // m_nUnit is used directly as the combo index, so the order of the combo's items has
            // to match the MeasurementUnit values.
            m_FormConfig.comboBoxUnit.SelectedIndex = m_nUnit;
            m_FormConfig.checkBoxLogGPSPositions.Checked = m_bLogGPSPositions;
            m_FormConfig.textBoxMinimumSatellites.Text = m_nMinimumSatellites.ToString();
            m_FormConfig.checkBoxAutomaticTrip.Checked = m_bAutomaticTrip;
            // The distance label reflects the unit when the dialog opens: Kilometers gives meters,
            // and any other unit gives feet.
            if (m_nUnit == (int)Utils.Generic.MeasurementUnit.Kilometers)
            {
                m_FormConfig.labelConsecutive.Text = "meters";
            }
            else
            {
                m_FormConfig.labelConsecutive.Text = "feet";
            }
            m_FormConfig.textBoxUploadMinutes.Text = UploadMinutes.ToString();
            m_FormConfig.textBoxUploadSeconds.Text = UploadSeconds.ToString();
            // A value that matches none of the three modes leaves the offline radio buttons as
            // they were.
            switch(OfflineMode)
            {
                case (int)Utils.Generic.OfflineMode.FailureOnly:
                    m_FormConfig.radioButtonOfflineUnable.Checked = true;
                    break;
                case (int)Utils.Generic.OfflineMode.Always:
                    m_FormConfig.radioButtonOfflineAlways.Checked = true;
                    break;
                case (int)Utils.Generic.OfflineMode.Never:
                    m_FormConfig.radioButtonOfflineNever.Checked = true;
                    break;
            }
            m_FormConfig.checkBoxOfflineAuto.Checked = m_bOfflineAuto;
            m_FormConfig.checkBoxConsecutive.Checked = Consecutive;
            m_FormConfig.textBoxConsecutive.Text = ConsecutiveDistance.ToString();
            m_FormConfig.checkBoxKMLGenerate.Checked = m_bKML;
            m_FormConfig.checkBoxGPXGenerate.Checked = m_bGPX;
            
            m_FormConfig.textBoxServerIP.Text = ServerIP;
            m_FormConfig.textBoxServerPort.Text = ServerPort.ToString();
            m_FormConfig.textBoxServerFolder.Text = m_cServerFolder;
            m_FormConfig.textBoxServerExtension.Text = m_cServerExtension;

            // Each advanced control below is hidden when HideAdvanced is true, but its value is
            // still copied back on OK.
            m_FormConfig.textBoxConnectionTimeout.Visible = !m_bHideAdvanced;
            m_FormConfig.labelConnectionTimeout.Visible = !m_bHideAdvanced;
            m_FormConfig.checkBoxAutomaticTrip.Visible = !m_bHideAdvanced;
            m_FormConfig.labelAutomaticTrip.Visible = !m_bHideAdvanced;
            
            m_FormConfig.panelServer.Visible = !m_bHideAdvanced;
            m_FormConfig.panelOffline.Visible = !m_bHideAdvanced;
            
            m_FormConfig.checkBoxAutoStart.Visible = !m_bHideAdvanced;
            m_FormConfig.checkBoxClearTripName.Visible = !m_bHideAdvanced;
            m_FormConfig.checkBoxLogGPSPositions.Visible = !m_bHideAdvanced;
            m_FormConfig.textBoxMinimumSatellites.Visible = !m_bHideAdvanced;
            m_FormConfig.labelMinimumSatellites.Visible = !m_bHideAdvanced;
            m_FormConfig.checkBoxGPSPowerSave.Visible = !m_bHideAdvanced;
            m_FormConfig.labelGPSPowerSave.Visible = !m_bHideAdvanced;
            m_FormConfig.labelRetry1.Visible = !m_bHideAdvanced;
            m_FormConfig.labelRetry2.Visible = !m_bHideAdvanced;
            m_FormConfig.labelRetry3.Visible = !m_bHideAdvanced;
            m_FormConfig.textBoxRetryMinutes.Visible = !m_bHideAdvanced;
            m_FormConfig.textBoxRetryErrors.Visible = !m_bHideAdvanced;
            // The remote tab follows the Remote radio button set at the start of this method.
            if (!m_FormConfig.radioButtonRemote.Checked)
            {
                m_FormConfig.HideTab(m_FormConfig.tabPageRemote);
            }
            else
            {
                m_FormConfig.ShowTab(m_FormConfig.tabPageRemote);
            }

            // The colors are applied to the dialog and also stored as the color buttons'
            // background colors, which is where they are read back from on OK.
            m_FormConfig.SetColors(m_BGColor,m_FGColor);

            m_FormConfig.buttonFG.BackColor = m_FGColor;
            m_FormConfig.buttonBG.BackColor = m_BGColor;
            
            dr = m_FormConfig.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // Each int.Parse below throws on non-numeric text and the exception leaves this
                // method; fields assigned before that point keep their new values.
                ConnectionTimeout = int.Parse(m_FormConfig.textBoxConnectionTimeout.Text);
                m_nRetryMinutes = int.Parse(m_FormConfig.textBoxRetryMinutes.Text);
                m_nRetryErrors = int.Parse(m_FormConfig.textBoxRetryErrors.Text);
                // Pushed right away so the new retry settings take effect without a reload; 2
                // errors and 3 minutes become 2 and 180000 milliseconds.
                Utils.Comm.SetRetryConfig(m_nRetryErrors, m_nRetryMinutes * 60 * 1000);

                // The literal entry <None> means no trip was chosen. With AutomaticTrip checked,
                // an Auto_ name is generated as in LoadConfig and appended to the list; otherwise
                // the name is cleared.
                if (m_FormConfig.comboBoxTripName.Text != "<None>")
                {
                    m_cTripName = m_FormConfig.comboBoxTripName.Text;
                }
                else
                {
                    if (m_FormConfig.checkBoxAutomaticTrip.Checked)
                    {
                        m_cTripName = "Auto_" + DateTime.Now.ToString();
                        m_cTripName = m_cTripName.Replace("/", ".");
                        m_cTripName = m_cTripName.Replace(":", ".");
                        m_cTripName = m_cTripName.Replace(" ", "_");
                        m_FormConfig.comboBoxTripName.Items.Add(m_cTripName);
                    }
                    else
                    {
                        m_cTripName = "";
                    }
                }
                Username = m_FormConfig.textBoxUsername.Text;
                Password = m_FormConfig.textBoxPassword.Text;
                // Converts the zero-based combo index back to a one-based port, so index 3 gives
                // COMPort 4.
                COMPort = m_FormConfig.comboBoxPort.SelectedIndex + 1;
                // Reads the combo's text, so the selected item must be a whole number.
                BaudRate = int.Parse(m_FormConfig.comboBoxBaudRate.Text);
                m_bGPSPowerSave = m_FormConfig.checkBoxGPSPowerSave.Checked;
                m_bHideAdvanced = m_FormConfig.checkBoxHideAdvanced.Checked;
                m_bAutoStart = m_FormConfig.checkBoxAutoStart.Checked;
                m_bClearTripName = m_FormConfig.checkBoxClearTripName.Checked;
                m_nUnit = m_FormConfig.comboBoxUnit.SelectedIndex;
                m_bLogGPSPositions = m_FormConfig.checkBoxLogGPSPositions.Checked;
                m_nMinimumSatellites = int.Parse(m_FormConfig.textBoxMinimumSatellites.Text);
                m_bAutomaticTrip = m_FormConfig.checkBoxAutomaticTrip.Checked;
                // Remote is derived from the Local radio button: any state other than Local
                // checked counts as remote.
                m_bRemote = !m_FormConfig.radioButtonLocal.Checked;
                UploadMinutes = int.Parse(m_FormConfig.textBoxUploadMinutes.Text);
                // Stored as entered; the 10-second floor exists only in LoadConfig, so it applies
                // on the next load.
                UploadSeconds = int.Parse(m_FormConfig.textBoxUploadSeconds.Text);
                // The radio buttons are checked in the order Unable, then Always; if neither is
                // checked, the mode is set to Never.
                if (m_FormConfig.radioButtonOfflineUnable.Checked)
                {
                    m_nOfflineMode = (int)Utils.Generic.OfflineMode.FailureOnly;
                }
                else
                {
                    if (m_FormConfig.radioButtonOfflineAlways.Checked)
                    {
                        m_nOfflineMode = (int)Utils.Generic.OfflineMode.Always;
                    }
                    else
                    {
                        m_nOfflineMode = (int)Utils.Generic.OfflineMode.Never;
                    }
                }
                m_bOfflineAuto = m_FormConfig.checkBoxOfflineAuto.Checked;
                m_bConsecutive = m_FormConfig.checkBoxConsecutive.Checked;
                m_nConsecutiveDistance = int.Parse(m_FormConfig.textBoxConsecutive.Text);
                m_bKML = m_FormConfig.checkBoxKMLGenerate.Checked;
                m_bGPX = m_FormConfig.checkBoxGPXGenerate.Checked;

                ServerIP = m_FormConfig.textBoxServerIP.Text;
                ServerPort = int.Parse(m_FormConfig.textBoxServerPort.Text);
                m_cServerFolder = m_FormConfig.textBoxServerFolder.Text;
                m_cServerExtension = m_FormConfig.textBoxServerExtension.Text;

                // The chosen colors are taken from the two buttons' background colors, the same
                // place they were put before the dialog was shown.
                m_BGColor = m_FormConfig.buttonBG.BackColor;
                m_FGColor = m_FormConfig.buttonFG.BackColor;

                // Rebuilt so that URLHeader matches the edited server IP, port and folder.
                m_cURLHeader = "http://" + m_cServerIP + ":" + m_nServerPort + m_cServerFolder;
            }
            return dr;
        }
    }
}
