/*
 * Checks the local, non-remote status cycle of the main window. Starting waits for the receiver; a
 * sentence without a fix shows the satellite search; a fix with 8 satellites connects; stopping
 * resets the label and closes the serial port.
 */
using System;
using System.Windows.Forms;
using TrackMe;
using Xunit;

namespace Tests
{
    [Collection("TrackMe")]
    public class TrackingTests
    {
        [Fact]
        public void StartReadsReceiverAndStopResets()
        {
            App.Run(main =>
            {
                App.Click(main, "buttonStart_Click");
                Assert.Equal("Waiting for GPS response...", App.Text(main, "labelStatus"));
                // Fix quality 0 and 00 satellites: the receiver answers but has no fix yet. The
                // connection check runs only on these manual ticks.
                App.Feed("$GPGGA,123519,4807.038,N,01131.324,E,0,00,0.9,545.4,M,46.9,M,,*47");
                App.Click(main, "timerCheckConnection_Tick");
                Assert.Equal("Searching for satellites...", App.Text(main, "labelStatus"));
                App.Feed(App.Gga(48.1, 11.5, 8));
                App.Click(main, "timerCheckConnection_Tick");
                Assert.Equal("Connected.", App.Text(main, "labelStatus"));
                Assert.Equal("08", App.Text(main, "labelSatellites"));

                App.Click(main, "buttonStop_Click");
                Assert.Equal("No Connection.", App.Text(main, "labelStatus"));
                Assert.False(((OpenNETCF.IO.Serial.Port)App.Get(main, "m_Port")).IsOpen);
            }, "Remote=False");
        }
    }
}
