/*
 * Opens a serial port to the receiver, rebuilds the incoming text into CRLF-terminated NMEA lines,
 * and decodes GGA and RMC sentences into one shared location object that is passed to
 * LocationChanged after each decoded sentence. Start clears the line buffer, opens the port and
 * arms a 15-second timer. Each data callback stamps the tick count, and the timer raises
 * ConnectionLost whenever that stamp is more than 10 seconds old. Port name and baud rate set
 * through SetPort and SetBaudRate are used by the next Start. Errors from opening or parsing are
 * stored in LastError instead of being thrown.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OpenNETCF.IO.Serial;
using System.Globalization;

namespace GPS
{
    // Enumeration for GPS fix types
    public enum FixTypes
    {
        /// <summary>
        /// Values follow the GGA fix-quality field: 0, 1 and 2 map directly, and any other text
        /// becomes Unknown.
        /// </summary>
        Invalid = 0,
        GPSFix = 1,
        DiffGPSFix = 2,
        Unknown= 3
    }

    // Enumeration for connection status from the GPS device
    public enum ConnectionStatus
    {
        /// <summary>
        /// Gps itself only raises ConnectionLost; the other values are left for callers.
        /// </summary>
        Disconnected = 0,
        Connected = 1,
        ConnectionLost = 2,
    }

    // Event handlers for location and device state changes
    public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);
    public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs args);

    public class DeviceStateChangedEventArgs : System.EventArgs
    {
        private ConnectionStatus status;
        public DeviceStateChangedEventArgs(ConnectionStatus status)
        {
            this.status = status;
        }

        public ConnectionStatus Status
        {
            get
            {
                return status;
            }
        }
    }

    // GPS class, handles communications and parsing of GPS information
    public class Gps
    {
        #region Events

        public event LocationChangedEventHandler LocationChanged;
        public event DeviceStateChangedEventHandler DeviceStateChanged;
        #endregion

        #region Variables and constants

        /// <summary>
        /// Holds the last open or parse error; it is emptied only by the constructor.
        /// </summary>
        private string m_cLastError;
        /// <summary>
        /// Holds the text received after the last CRLF until the rest of its sentence arrives.
        /// </summary>
        private string m_cGPSBufferRemaining;
        /// <summary>
        /// Environment.TickCount in milliseconds at the last data callback or Start; the connection
        /// check compares against it.
        /// </summary>
        private int m_LastRead;
        /// <summary>
        /// The port this Gps instance opens, reads and closes.
        /// </summary>
        private Port m_Port;
        /// <summary>
        /// Fixed en-US culture, so '.' is the decimal separator when NMEA numbers are parsed,
        /// whatever the device locale; it is static and is reset by every constructor.
        /// </summary>
        public static CultureInfo m_ci;
        #endregion

        #region GPSLib object methods (inits, constructors, destructors etc)
        /// <summary>
        /// Single instance updated in place by every sentence and handed to listeners as it is.
        /// </summary>
        private stLocation m_Location;
        private System.Windows.Forms.Timer m_Timer;

        // Class constructor
        public Gps()
        {
            m_ci = new CultureInfo("en-US");
            
            // Initialize location
            m_Location = new stLocation();
            m_cLastError = "";

            // This program uses the COM4: port
            m_Port = new Port("COM4:");

            // Default settings for the GPS
            m_Port.Settings.Parity = OpenNETCF.IO.Serial.Parity.none;
            m_Port.Settings.StopBits = OpenNETCF.IO.Serial.StopBits.one;

            // Add handler for the COM port data received
            m_Port.DataReceived += new Port.CommEvent(port_DataReceived);

            // Setup timer for device connection checking
            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Tick += new EventHandler(this.OnCheckConnection);
            // Ticks every 15 s against a 10 s silence limit, so a lost connection is reported
            // between 10 and 25 s after the last data. While no data arrives, ConnectionLost
            // repeats on every tick, and only when someone is subscribed.
            m_Timer.Interval = 15000;
        }

        // Class destructor - clean up before die
        ~Gps()
        {
            m_Timer.Enabled = false;
            m_Timer.Dispose();

            // Ensure COM port is closed
            Stop();

            // Destroy the OpenNETCF COM port
            m_Port.Dispose();
        }
        #endregion

        #region Properties for class - last error, port open etc

        // Property for last error
        public string LastError
        {
            get { return m_cLastError; }
        }

        // Did the port successfully open?
        public bool Opened
        {
            get { return m_Port.IsOpen; }
        }

        public string PortName
        {
            get { return m_Port.PortName; }
        }
        #endregion

        // Set the COM port to be opened on the GPS
        public void SetPort(int port)
        {
            // For example, 2 gives "COM2:".
            m_Port.PortName = "COM" + port.ToString(System.Globalization.CultureInfo.CurrentCulture) + ":";
        }

        // Checks GPS connection health
        private void OnCheckConnection(Object myObject, EventArgs myEventArgs)
        {
            // Check for NULL
            if (DeviceStateChanged == null)
                return;

            // Check when the last GPS data was read, in MS
            // If it's greater than 10 seconds then it's gone wrong
            if (Environment.TickCount - m_LastRead > 10000)
            {
                // Connection to the GPS has probably been lost..
                DeviceStateChanged(this, new DeviceStateChangedEventArgs(ConnectionStatus.ConnectionLost));
            }
        }

        // Set the baud rate to be used on the GPS
        public void SetBaudRate(int baudRate)
        {

            // Only the listed rates are recognised; any other value, including 4800 itself or
            // 115200, selects 4800 baud.
            switch (baudRate)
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
                case 19200:
                    m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_19200;
                    break;
                case 38400:
                    m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_38400;
                    break;
                case 56000:
                    m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_56000;
                    break;
                case 57600:
                    m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_57600;
                    break;
                default:
                    m_Port.Settings.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_4800;
                    break;
            }
        }

        /// <summary>
        /// Returns false when the port opened and true when opening failed, with the reason left in
        /// LastError.
        /// </summary>
        public bool Start()
        {
            // Open the COM port
            try
            {
                // Close before opening
                Stop();

                // Clear the buffer
                m_cGPSBufferRemaining = "";
                // Stop has already closed any open port, so Start can be called again. The buffer
                // is cleared before opening so that a partial sentence from an earlier session is
                // not joined to new data.
                m_Port.Open();

                // Enable the connecting checker
                m_Timer.Enabled = true;
                // Stamped after opening so that the first timer tick does not measure silence from
                // before Start.
                m_LastRead = Environment.TickCount;
            }
            catch (Exception e)
            {
                // A CreateFile failure during opening is reported with the port name; other errors
                // keep their own message.
                if (e.Message.StartsWith("CreateFile Failed"))
                    m_cLastError = "Unable to open port " + m_Port.PortName;
                else
                    m_cLastError = e.Message;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the port is not open, and the timer is disabled only in the open case.
        /// </summary>
        public void Stop()
        {
            if (m_Port.IsOpen)
            {
                m_Timer.Enabled = false;
                m_Port.Close();
            }
        }

        // Delegate method called whenever the serial associated with this control object
        // receives at least 1 character.
        private void port_DataReceived()
        {
            // Callbacks with nothing buffered return here and do not refresh m_LastRead.
            if (m_Port.InBufferCount <= 0)
                return;

            try
            {
                Byte[] data = m_Port.Input;

                // Appending lets a sentence split across two callbacks be rejoined.
                m_cGPSBufferRemaining += Encoding.ASCII.GetString(data, 0, data.Length);

                string cBuffer;

                // Look for \r\n in the buffer
                int i = m_cGPSBufferRemaining.IndexOf("\r\n");
                // Each complete line is cut from the front of the buffer before it is parsed, so
                // text after the last CRLF waits for the next callback; for example,
                // "x*42\r\n$GPR" handles the first line and keeps "$GPR".
                while (i != -1)
                {
                    // Copy out the data up to the \r\n
                    cBuffer = m_cGPSBufferRemaining.Substring(0, i);

                    // Remove the data from the main buffer
                    m_cGPSBufferRemaining = m_cGPSBufferRemaining.Substring(i + 2, m_cGPSBufferRemaining.Length - i - 2);

                    string[] cData;

                    // Lines other than GGA and RMC sentences are dropped.
                    if (cBuffer.StartsWith(@"$GPGGA"))
                    {
                        // Format: GGA
                        // Global position
                        // Format:$GPGGA,123519,4807.038,N,01131.324,E,1,08,0.9,545.4,M,46.9,M,,*42

                        cData = cBuffer.Split(new char[] { ',' });

                        // At least 10 fields are needed because altitude is read from field 9;
                        // field 7 is the satellite count and field 6 the fix quality.
                        if (cData.Length >= 10)
                        {

                            // Try and extract information from this
                            if (cData[7] != "")
                                m_Location.satellites = int.Parse(cData[7]);
                            else
                                m_Location.satellites = 0;
                            
                            if (cData[6] == "0")
                                m_Location.fixType = FixTypes.Invalid;
                            else if (cData[6] == "1")
                                m_Location.fixType = FixTypes.GPSFix;
                            else if (cData[6] == "2")
                                m_Location.fixType = FixTypes.DiffGPSFix;
                            else
                                m_Location.fixType = FixTypes.Unknown;

                            // Latitude
                            if (cData[2] != "")
                            {
                                // The value is ddmm.mmmm: 4807.038 / 100 gives 48 degrees,
                                // 4807.038 − 4800 gives 7.038 minutes, and 48 + 7.038 / 60 is
                                // about 48.1173.
                                double nLatitude = double.Parse(cData[2], m_ci);
                                int nDeg = GPS.Utils.Math.GetIntegerPart(nLatitude / 100, m_ci);
                                double nMin = nLatitude - (100 * nDeg);
                                nLatitude = nDeg + (nMin / 60.0);
                                // South latitudes become negative.
                                if (cData[3] == "S")
                                    nLatitude = -nLatitude;

                                m_Location.nLatitude = nLatitude;
                            }
                            else
                                m_Location.nLatitude = null;

                            // Longitude
                            if (cData[4] != "")
                            {
                                // The same conversion on dddmm.mmmm: 01131.324 gives 11 + 31.324 /
                                // 60, about 11.5221; West longitudes become negative.
                                double nLongitude = double.Parse(cData[4], m_ci);
                                int nDeg = GPS.Utils.Math.GetIntegerPart(nLongitude / 100, m_ci);
                                double nMin = nLongitude - (100 * nDeg);
                                nLongitude = nDeg + (nMin / 60.0);
                                if (cData[5] == "W")
                                    nLongitude = -nLongitude;
                                m_Location.nLongitude = nLongitude;
                            }
                            else
                                m_Location.nLongitude = null;

                            // Altitude
                            if (cData[9] != "")
                                m_Location.nAltitude = double.Parse(cData[9], m_ci);
                            else
                                m_Location.nAltitude = null;

                            // Listeners get the shared object itself, so its fields may change
                            // under them with the next sentence; Copy keeps a snapshot. Speed,
                            // heading and status keep whatever the last RMC set.
                            if (LocationChanged != null)
                                LocationChanged(this, new LocationChangedEventArgs(m_Location));
                        }

                    }
                    else if (cBuffer.StartsWith(@"$GPRMC"))
                    {
                        // Format:   RMC
                        // Recommended minimum specific GPS/Transit data
                        // Format:   $GPRMC,081836,A,3751.65,S,14507.36,E,000.0,360.0,130998,011.3,E*62

                        cData = cBuffer.Split(new char[] { ',' });
                        // Field 8, the heading, is the highest one read, so at least 9 fields are
                        // required.
                        if (cData.Length >= 9)
                        {

                            // Field 2 is the RMC status, A for valid data and V for void.
                            m_Location.GPRMCStatus = cData[2];

                            // RMC Speed
                            if (cData[7] != "")
                            {
                                // RMC speed is in knots, and 0.514444444 converts it to m/s, so 10
                                // knots gives about 5.144.
                                m_Location.nSpeed = double.Parse(cData[7], m_ci) * 0.514444444;
                            }
                            else
                                m_Location.nSpeed = null;

                            // RMC Angle
                            if (cData[8] != "")
                            {
                                // Heading in degrees from field 8, stored as given.
                                m_Location.nAngle = double.Parse(cData[8], m_ci);
                            }
                            else
                                m_Location.nAngle = null;

                            // Fires separately from the GGA event, so a receiver sending both
                            // sentences causes two events per cycle; position, altitude and fix
                            // fields keep their GGA values.
                            if (LocationChanged != null)
                                LocationChanged(this, new LocationChangedEventArgs(m_Location));
                        }
                    }

                    // Do any more \r\ns in the buffer?
                    i = m_cGPSBufferRemaining.IndexOf("\r\n");
                }
            }
            catch (Exception e2)
            {
                // A parse failure ends the loop. The failing line is already removed, while later
                // complete lines stay buffered until the next callback.
                m_cLastError = e2.Message;
            }
            // Runs even after a parse error, so malformed data still counts as the receiver being
            // alive for the connection check.
            m_LastRead = Environment.TickCount;
        }
    }
}
