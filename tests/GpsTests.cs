/*
 * Tests GPS.Gps by pointing the COM7 environment variable at a temp file, so that appending NMEA
 * sentences to the file acts as serial input. xUnit builds a fresh instance for each test. The
 * constructor sets port 7 at 4800 baud and counts every LocationChanged event. Dispose stops the
 * reader and deletes the file. Each test calls Start, feeds text and then polls WaitEvents until
 * the expected number of events has arrived.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GPS;
using Xunit;

namespace Tests
{
    // GPS.Gps over the serial port stand-in, fed through a file that the test appends to.
    public class GpsTests : IDisposable
    {
        private string m_cFile;
        private Gps m_Gps;
        private int m_nEvents;
        private stLocation m_Last;

        public GpsTests()
        {
            m_cFile = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("COM7", m_cFile);
            m_Gps = new Gps();
            m_Gps.SetPort(7);
            m_Gps.SetBaudRate(4800);
            m_Gps.LocationChanged += delegate(object sender, LocationChangedEventArgs args)
            {
                // The handler copies the location and bumps the counter under a lock, because
                // events come from the reader while the test thread is sleeping.
                lock (this) { m_Last = args.Location.Copy(); m_nEvents++; }
            };
        }

        public void Dispose()
        {
            m_Gps.Stop();
            File.Delete(m_cFile);
        }

        private void Feed(string cText)
        {
            File.AppendAllText(m_cFile, cText);
        }

        private void WaitEvents(int nCount)
        {
            // Polls for up to 50 × 100 ms = 5 s, then asserts the exact count, so missing events
            // and extra events both fail.
            for (int i = 0; i < 50 && m_nEvents < nCount; i++)
                Thread.Sleep(100);
            Assert.Equal(nCount, m_nEvents);
        }

        [Fact]
        public void GgaAndRmcGiveLocation()
        {
            // Start returns false when the port opened; PortThatCannotOpen shows true together
            // with LastError.
            Assert.False(m_Gps.Start());
            Feed("$GPGGA,123519,4807.038,N,01131.324,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
            WaitEvents(1);
            // ddmm.mmm is turned into degrees: 4807.038 gives 48 + 7.038/60 = 48.1173, and
            // 01131.324 gives 11 + 31.324/60 = 11.5221.
            Assert.Equal(48.1173, (double)m_Last.nLatitude, 4);
            Assert.Equal(11.5221, (double)m_Last.nLongitude, 4);
            Assert.Equal(545.4, (double)m_Last.nAltitude, 3);
            Assert.Equal(8, m_Last.satellites);
            Assert.Equal(FixTypes.GPSFix, m_Last.fixType);

            Feed("$GPRMC,123519,A,4807.038,S,01131.000,W,010.0,084.4,230394,003.1,W*6A\r\n");
            WaitEvents(2);
            Assert.Equal("A", m_Last.GPRMCStatus);
            // The RMC speed of 10.0 knots is stored as metres per second: 10 × 0.5144 = 5.144. The
            // course of 84.4 is kept unchanged.
            Assert.Equal(5.144, (double)m_Last.nSpeed, 3);
            Assert.Equal(84.4, (double)m_Last.nAngle, 3);
        }

        [Fact]
        public void AnotherGpsLeavesThePortOpen()
        {
            Assert.False(m_Gps.Start());
            // A second Gps that is created and then finalized must not close the port that the
            // first instance holds.
            new Gps();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.True(m_Gps.Opened);
            Feed("$GPGGA,123519,4807.038,N,01131.324,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
            WaitEvents(1);
        }

        [Fact]
        public void IntegerPartInACommaCulture()
        {
            // In a culture whose decimal mark is a comma, the integer part of 48.07038 must still
            // come out as 48.
            Assert.Equal(48, GPS.Utils.Math.GetIntegerPart(48.07038, new System.Globalization.CultureInfo("de-DE")));
        }

        [Fact]
        public void SouthWestAndEmptyFields()
        {
            Assert.False(m_Gps.Start());
            // S and W make the coordinates negative. An empty satellite field reads as 0 and an
            // empty altitude as null. Fix quality 2 maps to DiffGPSFix.
            Feed("$GPGGA,123519,4807.038,S,01131.324,W,2,,0.9,,M,46.9,M,,*47\r\n");
            WaitEvents(1);
            Assert.Equal(-48.1173, (double)m_Last.nLatitude, 4);
            Assert.Equal(-11.5221, (double)m_Last.nLongitude, 4);
            Assert.Null(m_Last.nAltitude);
            Assert.Equal(0, m_Last.satellites);
            Assert.Equal(FixTypes.DiffGPSFix, m_Last.fixType);
        }

        [Fact]
        public void SentenceSplitOverTwoReads()
        {
            Assert.False(m_Gps.Start());
            // The GSV line raises no event, and the GGA line is cut in the middle of the
            // longitude. No event may fire until the rest of the line and its line end arrive.
            Feed("$GPGSV,ignored*00\r\n$GPGGA,123519,4807.038,N,011");
            Thread.Sleep(500);
            Assert.Equal(0, m_nEvents);
            Feed("31.324,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
            WaitEvents(1);
            Assert.Equal(11.5221, (double)m_Last.nLongitude, 4);
        }

        [Fact]
        public void PortThatCannotOpen()
        {
            m_Gps.SetPort(8);
            // COM8 points at a path that cannot be opened, so Start returns true and reports the
            // port name in LastError.
            Environment.SetEnvironmentVariable("COM8", "/nonexistent/gps");
            Assert.True(m_Gps.Start());
            Assert.Equal("Unable to open port COM8:", m_Gps.LastError);
        }

        [Fact]
        public void SilenceRaisesConnectionLostAndStopCloses()
        {
            ConnectionStatus? status = null;
            m_Gps.DeviceStateChanged += delegate(object sender, DeviceStateChangedEventArgs args) { status = args.Status; };
            Assert.False(m_Gps.Start());
            Assert.True(m_Gps.Opened);
            // Pumps the Windows Forms message queue while it waits up to 30 s for
            // DeviceStateChanged, since no sentence is fed and only the silence can raise it.
            DateTime dtEnd = DateTime.Now.AddSeconds(30);
            while (status == null && DateTime.Now < dtEnd)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.Equal(ConnectionStatus.ConnectionLost, status);
            m_Gps.Stop();
            Assert.False(m_Gps.Opened);
        }
    }
}
