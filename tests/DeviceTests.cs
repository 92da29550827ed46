/*
 * Drives FormMain through App.Run and App.Click and checks what the program sends out of itself:
 * text added to the files named by the SMS_OUTBOX, COREDLL_LOG and BROWSER_LOG environment
 * variables. Those files keep growing across tests, so each test first takes a baseline (a message
 * count or a text length) and asserts only on what was added after it. AddAlert writes a geofence
 * row straight into the database, so the GPS tick alone decides whether an SMS goes out. The class
 * is in the "TrackMe" xUnit collection, so it never runs in parallel with the other tests in that
 * collection.
 */
using System;
using System.Data;
using System.IO;
using TrackMe;
using Xunit;

namespace Tests
{
    // The jobs that reach the phone's SMS radio, power API and browser (their stand-ins write to the files
    // named by SMS_OUTBOX, COREDLL_LOG and BROWSER_LOG).
    [Collection("TrackMe")]
    public class DeviceTests
    {
        /// <summary>
        /// Returns "" when the variable is unset or its file does not exist yet, so a baseline
        /// taken before the first write is 0 instead of an exception.
        /// </summary>
        private static string ReadLog(string cVariable)
        {
            string cFile = Environment.GetEnvironmentVariable(cVariable);
            return File.Exists(cFile) ? File.ReadAllText(cFile) : "";
        }

        /// <summary>
        /// Adds one enabled, not yet notified alert with SMS on and email off, centred at 48.1/11.5
        /// with distance 2; bOutside chooses whether it fires while inside the area or only after
        /// leaving it.
        /// </summary>
        private static void AddAlert(FormMain main, bool bOutside)
        {
            main.m_DB.ClearParameters();
            main.m_DB.AddParameter("FireOutside", SqlDbType.Bit, bOutside);
            // RunQuery returns true on failure, so the assert expects false and shows LastError as
            // its message.
            Assert.False(main.m_DB.RunQuery("Insert into GeoFence (Name,Enabled,Latitude,Longitude,FireOutside,Distance,Comments,Notified,SendSMS,SMS,SendEmail) "
                + "VALUES ('home',1,48.1,11.5,@FireOutside,2,'Check the kids',0,1,'+4917612345678',0)"), main.m_DB.LastError);
        }

        private static int Alerts()
        {
            // Splitting on the recipient header gives one more piece than there are matches, so "-
            // 1" turns it into a message count: two messages give three pieces, which gives 2.
            return ReadLog("SMS_OUTBOX").Split(new string[] { "To: +4917612345678" }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void GeofenceSmsInsideOnceUntilReset()
        {
            App.Run(main =>
            {
                // The fix 48.101/11.501 is 0.001° from the alert centre on each axis, so it counts
                // as inside.
                AddAlert(main, false);
                int nBefore = Alerts();
                App.Click(main, "buttonStart_Click");
                App.Feed(App.Gga(48.101, 11.501, 8));
                App.Click(main, "timerGetData_Tick");

                Assert.Equal(nBefore + 1, Alerts());
                string cOutbox = ReadLog("SMS_OUTBOX");
                Assert.Contains("Current position located INSIDE area.", cOutbox);
                Assert.Contains("PC map: http://tinyurl.com/", cOutbox);
                Assert.Contains("Mobile map: http://tinyurl.com/", cOutbox);
                Assert.Contains("Check the kids", cOutbox);
                Assert.Contains("SMS sent correctly.", App.Log(main));
                // Notified is set to 1 once the SMS has gone out; this flag keeps the next tick
                // from sending again.
                Assert.Equal(1, Convert.ToInt32(App.Scalar(main, "select Notified from GeoFence")));

                App.Click(main, "timerGetData_Tick");
                // The second tick is still inside but Notified=1, so the count stays the same.
                Assert.Equal(nBefore + 1, Alerts());

                // Resetting notifications clears the flag, so the next tick sends a second
                // message.
                App.Click(main, "menuItemGFResetNotifications_Click");
                App.Click(main, "timerGetData_Tick");
                Assert.Equal(nBefore + 2, Alerts());
            }, "Remote=False");
        }

        [Fact]
        public void GeofenceSmsOutsideOnlyWhenLeft()
        {
            App.Run(main =>
            {
                AddAlert(main, true);
                int nBefore = Alerts();
                App.Click(main, "buttonStart_Click");
                App.Feed(App.Gga(48.101, 11.501, 8));
                App.Click(main, "timerGetData_Tick");
                // With FireOutside set, a fix inside the area must send nothing.
                Assert.Equal(nBefore, Alerts());

                // Moving 0.1° north and 0.2° east puts the fix outside, and exactly one message
                // follows.
                App.Feed(App.Gga(48.2, 11.7, 8));
                App.Click(main, "timerGetData_Tick");
                Assert.Equal(nBefore + 1, Alerts());
                Assert.Contains("Current position located OUTSIDE area.", ReadLog("SMS_OUTBOX"));
            }, "Remote=False");
        }

        [Fact]
        public void ShowPositionOnMapFromMenuAndButton()
        {
            App.Run(main =>
            {
                App.Click(main, "buttonStart_Click");
                // With tracking started but no sentence fed yet, the menu only logs the
                // missing-position error and opens no browser.
                App.Click(main, "menuItemShowCurrentPosition_Click");
                Assert.Contains("No valid positions available from GPS", App.Log(main));

                App.Feed(App.Gga(48.5, 11.25, 8));
                App.Click(main, "buttonShowCurrentPosition_Click");
                // Gives the program a second before BROWSER_LOG is read. The expected address
                // carries the fed latitude and longitude as query values, in invariant decimal
                // form.
                App.Pump(1000);
                Assert.Contains("http://tracking-server.example:80/trackme/gm.php?lat=48.5&long=11.25", ReadLog("BROWSER_LOG"));
            }, "Remote=True", "Username=u", "Password=p");
        }

        [Fact]
        public void PowerKeptAwakeWhileTrackingAndScreenOff()
        {
            App.Run(main =>
            {
                // Only text written after this point is compared, so earlier tests' lines in the
                // shared log do not matter.
                int nLength = ReadLog("COREDLL_LOG").Length;
                App.Click(main, "buttonStart_Click");
                App.Click(main, "buttonStop_Click");
                App.Click(main, "menuItemTurnOffScreen_Click");
                // The expected lines come in click order: one power call from Start, one from
                // Stop, then the system power state call from the turn-off-screen menu.
                Assert.Equal("PowerPolicyNotify 3 1\nPowerPolicyNotify 3 0\nSetSystemPowerState (null) 0x00100000 0x1000\n", ReadLog("COREDLL_LOG").Substring(nLength));
            }, "Remote=False");
        }

        [Fact]
        public void HelpAndAboutLinksOpenBrowser()
        {
            App.Run(main =>
            {
                int nLength = ReadLog("BROWSER_LOG").Length;
                App.Click(main, "menuItemHelp_Click");
                App.Click(main, "menuItemAbout_Click");
                // App.Click does not return the dialog it opens, so the About form is found among
                // the open forms.
                FormAbout about = null;
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                    if (form is FormAbout)
                        about = (FormAbout)form;
                // The label must begin with the product name and a version whose third part is the
                // build number of FormMain's assembly.
                Assert.StartsWith("TrackMe (V1.0." + typeof(FormMain).Assembly.GetName().Version.Build, App.Text(about, "labelText"));
                App.Click(about, "linkLabelDonate_Click");
                App.Click(about, "linkLabel1_Click");
                App.Click(about, "linkLabel2_Click");
                App.Click(about, "menuItemDone_Click");
                App.Pump(1500);
                // Trim drops the final newline so that Split gives exactly one entry per opened
                // address: help, donate and the two links make 4.
                string[] aURLs = ReadLog("BROWSER_LOG").Substring(nLength).Trim().Split('\n');
                Assert.Equal(4, aURLs.Length);
                Assert.Contains("http://www.melremex.example/trackme_eng.html", aURLs);
                Assert.Contains("http://author.example/bin/trackme/TrackMe.CAB", aURLs);
            }, "Remote=False");
        }
    }
}
