/*
 * Drives the program's main window in remote mode against a running tracking server, then checks
 * both the program's log and the server's own records. Each test makes a fresh user name and runs
 * the window through With. GPS sentences and timer ticks are fed by hand through StartGps and
 * Track, so uploads happen only when a test asks for one. Results are read from the server over
 * HTTP (Req, Trips), from its SQLite database through the sqlite3 tool (Sql, Positions), and from
 * the program's local Offline table through App.Scalar. Dialogs are filled in through Once, which
 * defers the setup to the dialog's message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using TrackMe;
using Xunit;

namespace Tests
{
    // The remote jobs against the tracking server stand-in that run.sh starts (http_proxy, TRACKME_SERVER_DATA).
    // The server keeps its data across tests: each test has its own user.
    [Collection("TrackMe")]
    public class RemoteJobsTests
    {
        /// <summary>
        /// Base URL for the direct requests made by Req, and the prefix expected in the picture and
        /// route URLs the program reports.
        /// </summary>
        private const string Server = "http://tracking-server.example:80/trackme";

        private static string NewUser()
        {
            // Gives an 11-character name: "u" plus the first 10 hex digits of a new GUID. Names
            // left by earlier runs on the same server data therefore practically never come back.
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        // Runs a test on the main window in remote mode for the user (password "p" unless the config lines say otherwise).
        private static void With(string cUser, Action<FormMain> test, params string[] aConfig)
        {
            // Comm keeps its retry and lockout state in statics. Resetting it before and after the
            // run stops the failures of one test, such as the unreachable-server one, from
            // disabling the connection in the next.
            Utils.Comm.Reset();
            try
            {
                // The caller's config lines come first, and the remote settings are appended after
                // them.
                App.Run(test, aConfig.Concat(new string[] { "Remote=True", "Username=" + cUser, "Password=p" }).ToArray());
            }
            finally
            {
                Utils.Comm.Reset();
            }
        }

        // Starts tracking; the test ticks the upload timer itself.
        private static void StartGps(FormMain main)
        {
            // The timer is disabled after the click, so from here on uploads follow only the
            // explicit ticks in Track.
            App.Click(main, "buttonStart_Click");
            ((Timer)App.Get(main, "timerGetData")).Enabled = false;
        }

        private static void Track(FormMain main, double nLat, double nLon, int nSatellites = 8)
        {
            // One GGA sentence and then one tick, so each call leads to at most one upload
            // decision. The default of 8 satellites passes the minimum of 4 used in the skipping
            // test.
            App.Feed(App.Gga(nLat, nLon, nSatellites));
            App.Click(main, "timerGetData_Tick");
        }

        private static string Req(string cQuery)
        {
            string cData = "";
            // ReadPage returns false on success, so a failure fails the test with Comm.LastError
            // as the message. The timeout is 15000 ms.
            Assert.False(Utils.Comm.ReadPage(Server + "/requests.php?" + cQuery, 15000, ref cData), Utils.Comm.LastError);
            return cData;
        }

        private static string Trips(string cUser)
        {
            // The answer is "Result:" followed by the trip names joined by '|', as in
            // "Result:a|b". "Result:" alone means there are none.
            return Req("action=gettriplist&username=" + cUser + "&password=p");
        }

        private static void Seed(string cUser, string cTrip, string cDate, double nLat = 45, double nLon = 9)
        {
            // Uploads one position straight to the server to set up the delete and buddy tests.
            // Dates go in unpadded, like 2020-1-1 10:0:0, and "Result:0" is the only accepted
            // answer.
            Assert.Equal("Result:0", Req("action=upload&username=" + cUser + "&password=p&lat=" + nLat + "&long=" + nLon + "&tripname=" + cTrip + "&dateoccurred=" + cDate));
        }

        private static string Data(string cName)
        {
            // Path inside the server's data folder, which the TRACKME_SERVER_DATA environment
            // variable names. Routes, pictures, mail.txt and trackme.db are read from there.
            return Path.Combine(Environment.GetEnvironmentVariable("TRACKME_SERVER_DATA"), cName);
        }

        private static string Sql(string cSQL)
        {
            // The whole statement is wrapped in double quotes on the sqlite3 command line, so SQL
            // passed here must use single quotes only.
            ProcessStartInfo psi = new ProcessStartInfo("sqlite3", "\"" + Data("trackme.db") + "\" \"" + cSQL + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so the process cannot block on a
                // full output pipe.
                string cOut = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // sqlite3 prints one row per line with the columns joined by '|'. Trimming and
                // dropping \r lets several rows compare against strings like
                // "48.1|11.5|t1\n48.11|11.5|t1".
                return cOut.Trim().Replace("\r", "");
            }
        }

        // The server's positions of a user, a line each.
        private static string Positions(string cUser, string cColumns = "round(p.lat,4), round(p.lon,4), t.name")
        {
            // The left join keeps positions without a trip, whose name column then prints empty,
            // as in "48.1|11.5|". Rounding to 4 places and ordering by id give stable text in
            // upload order.
            return Sql("select " + cColumns + " from positions p join users u on u.id=p.user_id left join trips t on t.id=p.trip_id where u.name='" + cUser + "' order by p.id");
        }

        private static string Picture()
        {
            // Writes a blank 40 by 30 PNG into App.Dir, overwriting any earlier one, and returns
            // its path for the dialog's image box.
            string cPicture = Path.Combine(App.Dir, "picture.png");
            using (Bitmap bmp = new Bitmap(40, 30))
                bmp.Save(cPicture, System.Drawing.Imaging.ImageFormat.Png);
            return cPicture;
        }

        private static void AssertPicture(string cUser, string cURL)
        {
            // Only the pics/<user> prefix is checked. The file name after the last '/' is then
            // looked up in the pics directory of the server's data folder.
            Assert.StartsWith(Server + "/pics/" + cUser, cURL);
            Assert.True(File.Exists(Data("pics/" + cURL.Substring(cURL.LastIndexOf('/') + 1))));
        }

        // A dialog handler that sets the dialog up once, from the message loop, so that message boxes it opens get answered.
        private static Action<Form> Once(Action<Form> f)
        {
            // One flag per returned handler: once it is set, later calls do nothing, so the setup
            // runs once even if the handler is called again.
            bool bDone = false;
            return delegate (Form form)
            {
                if (bDone)
                    return;
                bDone = true;
                // Queued with BeginInvoke rather than run at once, so the setup happens when the
                // dialog processes messages. Setting DialogResult there closes the modal dialog.
                form.BeginInvoke((MethodInvoker)delegate { f(form); });
            };
        }

        [Fact]
        public void RemoteTrackingUploadsPositionWithTripName()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                StartGps(main);
                // One fix with 8 satellites is uploaded at once, with TripName=t1 sent along. The
                // trip list then shows that the upload alone created t1 on the server.
                Track(main, 48.1, 11.5);
                Assert.Contains("Position added correctly.", App.Log(main));
                Assert.Equal("48.1|11.5|t1", Positions(cUser));
                Assert.Equal("Result:t1", Trips(cUser));
            }, "TripName=t1");
        }

        [Fact]
        public void TrackingSkipsFewSatellitesAndShortMoves()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                StartGps(main);
                // 3 satellites against MinimumSatellites=4 is skipped, and the count is logged
                // zero-padded as "03".
                Track(main, 48.1, 11.5, 3);
                Assert.Equal("Skipped. Minimum satellites not reached (03)", App.Log(main).Last());
                // The first good fix is uploaded; the same position again is logged as "Not
                // moved".
                Track(main, 48.1, 11.5);
                Track(main, 48.1, 11.5);
                Assert.Equal("Skipped. Not moved.", App.Log(main).Last());
                // 0.0001° of latitude is about 111,200 m × 0.0001 = 11.12 m. It is logged with
                // that distance and skipped as too short.
                Track(main, 48.1001, 11.5);
                Assert.Equal("Skipped. Dist: 11.12 meters", App.Log(main).Last());
                // 0.001° north of the first upload (about 111 m) is accepted. The server then
                // holds exactly two positions, both with an empty trip column.
                Track(main, 48.101, 11.5);
                Assert.Equal("48.1|11.5|\n48.101|11.5|", Positions(cUser));
            }, "MinimumSatellites=4");
        }

        [Fact]
        public void OfflineAlwaysStoresLocallyAndStopWarns()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                StartGps(main);
                // With OfflineMode2=1 the position goes only to the local Offline table, tagged
                // with the trip name, yet the log still reads "Position added correctly."
                Track(main, 48.1, 11.5);
                Assert.Contains("Position added correctly.", App.Log(main));
                Assert.Equal(1, App.Scalar(main, "select count(*) from Offline where TripName='t1'"));
                Assert.Equal("", Positions(cUser));
                // Stopping while rows are still in Offline shows one warning box, which App.Answer
                // collects.
                Assert.Equal(new[] { "There are offline positions stored. If you want to use them now, you need to upload them." },
                    App.Answer(() => App.Click(main, "buttonStop_Click")));
            }, "OfflineMode2=1", "TripName=t1");
        }

        [Fact]
        public void RemoteJobsNeedCredentials()
        {
            With(NewUser(), main =>
            {
                // "Password=" leaves the password empty, which each remote action below refuses.
                string cNeeded = "This operation requires to use the remote server.";
                // Start is refused with a message box, and the status label stays on "No
                // Connection.".
                Assert.StartsWith(cNeeded, App.Answer(() => App.Click(main, "buttonStart_Click")).Single());
                Assert.Equal("No Connection.", App.Text(main, "labelStatus"));
                Assert.StartsWith(cNeeded, App.Answer(() => App.Click(main, "menuItemFindClosestBuddy_Click")).Single());
                // The offline upload menu reports the same text in the log instead of a message
                // box.
                App.Click(main, "menuItemUploadOfflinePositions_Click");
                Assert.Contains(cNeeded, App.Log(main));
            }, "Password=");
        }

        // A wrong password is an upload that failed: "Unable" mode stores the position offline, and uploading it later fails too.
        [Fact]
        public void WrongPasswordKeepsPositionOffline()
        {
            string cUser = NewUser();
            // Contacts the server as this user with password p before the run, so that the run's
            // password "bad" is answered as incorrect.
            Trips(cUser);
            With(cUser, main =>
            {
                StartGps(main);
                Track(main, 48.1, 11.5);
                Assert.Contains("Incorrect Password for user", App.Log(main));
                Assert.Equal(1, App.Scalar(main, "select count(*) from Offline"));
                App.Click(main, "menuItemUploadOfflinePositions_Click");
                // Two "Incorrect Password" lines: one from tracking and one from the manual
                // offline upload. The row stays in Offline afterwards.
                Assert.Equal(2, App.Log(main).Count(c => c == "Incorrect Password for user"));
                Assert.Contains("Some positions have not been uploaded", App.Log(main));
                Assert.Equal(1, App.Scalar(main, "select count(*) from Offline"));
                // The remaining offline row makes Stop show exactly one message.
                Assert.Single(App.Answer(() => App.Click(main, "buttonStop_Click")));
                Assert.Equal("", Positions(cUser));
            }, "Password=bad");
        }

        // An upload that cannot connect is stored offline ("Unable"); after RetryErrors (config.dat) failures in a row no more tries.
        [Fact]
        public void UnreachableServerStoresOfflineUntilRetryLimit()
        {
            With(NewUser(), main =>
            {
                StartGps(main);
                for (int i = 0; i < 4; i++)
                    Track(main, 48.1 + i / 100.0, 11.5);
                List<string> aErrors = App.Log(main).FindAll(c => c.StartsWith("Error uploading position: "));
                // With RetryErrors=3 the first three are ordinary connection failures. The fourth
                // names the lock instead, yet its position is still stored, so Offline holds 4
                // rows.
                Assert.Equal(4, aErrors.Count);
                Assert.DoesNotContain("disabled", aErrors[2]);
                Assert.StartsWith("Error uploading position: Connection disabled after 3 errors", aErrors[3]);
                Assert.Equal(4, App.Scalar(main, "select count(*) from Offline"));
                // No connection: the automatic upload does not start.
                int nLines = App.Log(main).Count;
                App.Click(main, "timerOfflineAuto_Tick");
                Assert.Equal(nLines, App.Log(main).Count);
            }, "ServerIP=127.0.0.1", "ServerPort=1", "RetryErrors=3", "OfflineAuto=True");
        }

        [Fact]
        public void UploadOfflinePositionsSendsAndEmptiesThem()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                StartGps(main);
                Track(main, 48.1, 11.5);
                // The two fixes are 0.01° apart, and both are stored offline with trip t1.
                Track(main, 48.11, 11.5);
                // The manual upload sends the rows in order, so server ids follow that order, and
                // Positions shows 48.1 before 48.11.
                App.Click(main, "menuItemUploadOfflinePositions_Click");
                List<string> aLog = App.Log(main);
                Assert.Equal(2, aLog.Count(c => c == "Position uploaded correctly."));
                Assert.Equal("Offline process finished.", aLog.Last());
                Assert.Equal(0, App.Scalar(main, "select count(*) from Offline"));
                Assert.Equal("48.1|11.5|t1\n48.11|11.5|t1", Positions(cUser));
                // Offline is empty now, so Stop shows no message.
                Assert.Empty(App.Answer(() => App.Click(main, "buttonStop_Click")));
            }, "OfflineMode2=1", "TripName=t1");
        }

        [Fact]
        public void OfflineAutoUploadsStoredPositions()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                // With OfflineAuto=True the timer is already enabled when the window runs, before
                // tracking starts.
                Assert.True(((Timer)App.Get(main, "timerOfflineAuto")).Enabled);
                StartGps(main);
                Track(main, 48.1, 11.5);
                // One tick uploads the stored row and empties Offline. No trip name was set, so
                // the server's trip column is empty.
                App.Click(main, "timerOfflineAuto_Tick");
                Assert.Contains("Position uploaded correctly.", App.Log(main));
                Assert.Equal(0, App.Scalar(main, "select count(*) from Offline"));
                Assert.Equal("48.1|11.5|", Positions(cUser));
                // Nothing stored: nothing done.
                int nLines = App.Log(main).Count;
                App.Click(main, "timerOfflineAuto_Tick");
                Assert.Equal(nLines, App.Log(main).Count);
            }, "OfflineMode2=1", "OfflineAuto=True");
        }

        [Fact]
        public void ForceUpdateSendsIconCommentsAndPicture()
        {
            string cUser = NewUser();
            string cPicture = Picture();
            With(cUser, main =>
            {
                StartGps(main);
                // The timer stays off, so this fix is not uploaded by tracking; it only gives the
                // forced update a GPS position. Without one, the update logs "No valid positions
                // available from GPS", as the icon fallback test shows.
                App.Feed(App.Gga(48.1, 11.5, 8));
                App.Answer(() => App.Click(main, "menuItemForceUpdateNow_Click"), Once(form =>
                {
                    FormForceUpdate f = (FormForceUpdate)form;
                    // Fetches the server's icon list into the combo box before Car is chosen.
                    App.Click(f, "buttonGetExisting_Click");
                    f.comboBoxIcons.SelectedItem = "Car";
                    f.textBoxComments.Text = "nice view";
                    f.textBoxImage.Text = cPicture;
                    f.DialogResult = DialogResult.OK;
                }));
                Assert.Contains("Position added correctly.", App.Log(main));
                // The three columns come back joined by '|', so the comment text must not contain
                // '|' for this split to hold.
                string[] aRow = Positions(cUser, "p.icon, p.comments, p.image_url").Split('|');
                Assert.Equal("Car", aRow[0]);
                Assert.Equal("nice view", aRow[1]);
                AssertPicture(cUser, aRow[2]);
            });
        }

        // A forced update stored offline keeps the picture's local path; the offline upload sends the picture first.
        [Fact]
        public void OfflineForceUpdateUploadsPictureLater()
        {
            string cUser = NewUser();
            string cPicture = Picture();
            With(cUser, main =>
            {
                StartGps(main);
                App.Feed(App.Gga(48.1, 11.5, 8));
                App.Answer(() => App.Click(main, "menuItemForceUpdateNow_Click"), Once(form =>
                {
                    ((FormForceUpdate)form).textBoxImage.Text = cPicture;
                    form.DialogResult = DialogResult.OK;
                }));
                // Offline holds the local file path, not a server URL, until the upload.
                Assert.Equal(cPicture, App.Scalar(main, "select ImageURL from Offline"));
                // The manual upload replaces the stored path with a server URL under pics/<user>,
                // which AssertPicture checks.
                App.Click(main, "menuItemUploadOfflinePositions_Click");
                Assert.Equal("Offline process finished.", App.Log(main).Last());
                AssertPicture(cUser, Positions(cUser, "p.image_url"));
            }, "OfflineMode2=1");
        }

        [Fact]
        public void ForceUpdateFallsBackToLocalIconsAndNeedsPosition()
        {
            string cUser = NewUser();
            // Contacts the server as the user with password p first, as in
            // WrongPasswordKeepsPositionOffline, so the bad password is refused.
            Trips(cUser);
            With(cUser, main =>
            {
                object[] aIcons = null;
                List<string> aMessages = App.Answer(() => App.Click(main, "menuItemForceUpdateNow_Click"), Once(form =>
                {
                    FormForceUpdate f = (FormForceUpdate)form;
                    App.Click(f, "buttonGetExisting_Click");
                    aIcons = f.comboBoxIcons.Items.Cast<object>().ToArray();
                    f.comboBoxIcons.SelectedItem = "Home";
                    f.DialogResult = DialogResult.OK;
                }));
                // Two boxes in order: the server's refusal when fetching icons, then the offer of
                // local icons. The answer to that offer leads to the list checked next.
                Assert.Equal(new[] { "Incorrect Password for user", "Do you want to try to use the icons stored locally?" }, aMessages);
                // "<Default>" comes first, followed by the locally stored icons.
                Assert.Equal(new object[] { "<Default>", "Camera", "Car", "Home" }, aIcons);
                // GPS was never started, so confirming the dialog ends with the missing-position
                // log line.
                Assert.Equal("No valid positions available from GPS", App.Log(main).Last());
            }, "Password=bad");
        }

        [Fact]
        public void ExportRemoteDataDownloadsKmlAndGpx()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                StartGps(main);
                // 45.5 and 9.25 are exact in binary, so the text of both files can be matched
                // literally.
                Track(main, 45.5, 9.25);
                App.Answer(() => App.Click(main, "menuItemExportData_Click"), Once(form =>
                {
                    FormExport f = (FormExport)form;
                    // Local destination with GPX: the KML is downloaded from the server, and the
                    // GPX is written beside it in App.Dir.
                    f.radioButtonDestLocal.Checked = true;
                    f.checkBoxGPXGenerate.Checked = true;
                    f.DialogResult = DialogResult.OK;
                }));
                Assert.Contains("kml file downloaded correctly", App.Log(main));
                Assert.Equal("File " + App.Dir + "\\route.gpx created.", App.Log(main).Last());
                // KML coordinates run longitude, latitude, altitude, while GPX gives lat and lon
                // as attributes of trkpt.
                Assert.Contains("<coordinates>9.25,45.5,545.4</coordinates>", File.ReadAllText(Path.Combine(App.Dir, "route.kml")));
                Assert.Contains("<trkpt lat=\"45.5\" lon=\"9.25\">", File.ReadAllText(Path.Combine(App.Dir, "route.gpx")));
            });
        }

        // With Remote the source is the server: a remote destination has the server make routes/<user>.kml.
        [Fact]
        public void KmlMadeOnServerAfterUploadAndOnRequest()
        {
            string cUser = NewUser();
            string cKml = Data("routes/" + cUser + ".kml");
            With(cUser, main =>
            {
                StartGps(main);
                Track(main, 45.5, 9.25);
                // KML=True makes each successful upload ask the server to regenerate
                // routes/<user>.kml, which is the last log line.
                Assert.Equal("Remote kml file generated correctly", App.Log(main).Last());
                Assert.Contains("9.25,45.5", File.ReadAllText(cKml));
                // Deleted so that the export below must create the file again.
                File.Delete(cKml);
                App.Answer(() => App.Click(main, "menuItemExportData_Click"), Once(form =>
                {
                    ((FormExport)form).radioButtonDestRemote.Checked = true;
                    form.DialogResult = DialogResult.OK;
                }));
                // A remote destination reports the server URL of the file, not a local path.
                Assert.Equal("File " + Server + "/routes/" + cUser + ".kml created.", App.Log(main).Last());
                Assert.Contains("9.25,45.5", File.ReadAllText(cKml));
            }, "KML=True");
        }

        // No menu reaches this branch of ExportData (the source follows Config.Remote): it is called as the menu would.
        [Fact]
        public void LocalKmlIsUploaded()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                // Writes one position straight into the local Positions table, so the export has
                // data without any tracking.
                main.m_DB.ClearParameters();
                Assert.False(main.m_DB.RunQuery("INSERT INTO Positions (Latitude, Longitude, Speed, Altitude, DateOccurred) VALUES (45.5, 9.25, 0, 0, '2024-01-01 10:00:00')"));
                // Returns false on success, like the DB helpers. The exported KML is uploaded and
                // lands in the server's routes folder under the user's name.
                Assert.False((bool)App.Call(main, "ExportData", 0, false, true, null, null, ""));
                Assert.Equal("kml file uploaded correctly", App.Log(main).Last());
                Assert.Contains("9.25,45.5", File.ReadAllText(Data("routes/" + cUser + ".kml")));
            });
        }

        [Fact]
        public void DeleteRemotePositionsOfATrip()
        {
            string cUser = NewUser();
            // Two positions with the same date and place, one in trip a and one in trip b, so only
            // the trip decides what is deleted.
            Seed(cUser, "a", "2020-1-1 10:0:0");
            Seed(cUser, "b", "2020-1-1 10:0:0");
            With(cUser, main =>
            {
                List<string> aMessages = App.Answer(() => App.Click(main, "menuItemDelete_Click"), Once(form =>
                {
                    FormDelete f = (FormDelete)form;
                    // Loads the server's trips into the combo box so that "a" can be selected.
                    App.Click(f, "buttonGetTrips_Click");
                    f.comboBoxTripName.SelectedItem = "a";
                    f.DialogResult = DialogResult.OK;
                }));
                Assert.Equal(new[] { "Are you sure that you want to delete the selected GPS positions?" }, aMessages);
                Assert.Equal("Positions deleted correctly.", App.Log(main).Last());
                // Seed's default 45, 9 is read back from SQLite as "45.0|9.0".
                Assert.Equal("45.0|9.0|b", Positions(cUser));
            });
        }

        [Fact]
        public void DeleteRemotePositionsInDateRange()
        {
            string cUser = NewUser();
            // Positions on days 1, 2 and 3 at 10:00; only the middle one belongs to trip a.
            Seed(cUser, "", "2020-1-1 10:0:0");
            Seed(cUser, "a", "2020-1-2 10:0:0");
            Seed(cUser, "", "2020-1-3 10:0:0");
            With(cUser, main =>
            {
                App.Answer(() => App.Click(main, "menuItemDelete_Click"), Once(form =>
                {
                    FormDelete f = (FormDelete)form;
                    f.checkBoxRange.Checked = true;
                    f.dateTimePickerFrom.Value = new DateTime(2020, 1, 1);
                    // The range runs from 1 Jan 00:00 to 2 Jan 12:00. With no trip picked it takes
                    // the first two, including the trip a one, and leaves 3 Jan 10:00.
                    f.dateTimePickerTo.Value = new DateTime(2020, 1, 2, 12, 0, 0);
                    f.DialogResult = DialogResult.OK;
                }));
                Assert.Equal("Positions deleted correctly.", App.Log(main).Last());
                // The server stores the date zero-padded, although Seed sent 2020-1-3 10:0:0.
                Assert.Equal("2020-01-03 10:00:00", Positions(cUser, "p.date_occurred"));
            });
        }

        [Fact]
        public void ManageRemoteTrips()
        {
            string cUser = NewUser();
            With(cUser, main =>
            {
                // The trips form is not shown modally. It stays visible, its buttons are clicked
                // directly, and App.Answer collects each box they show.
                App.Click(main, "menuItemManageTrips_Click");
                Form trips = (Form)App.Get(main, "m_Trips");
                Assert.True(trips.Visible);
                TextBox text = (TextBox)App.Get(trips, "textBoxTripName");
                ListBox list = (ListBox)App.Get(trips, "listBoxTrips");

                text.Text = "t1";
                // Adding creates the trip on the server at once, as the trip list confirms.
                Assert.Equal(new[] { "Trip created correctly." }, App.Answer(() => App.Click(trips, "buttonAdd_Click")));
                Assert.Equal("Result:t1", Trips(cUser));

                list.SelectedItem = "t1";
                text.Text = "t2";
                // Renaming needs the old name selected and the new one typed. Afterwards the list
                // box holds only t2.
                Assert.Equal(new[] { "Trip renamed correctly." }, App.Answer(() => App.Click(trips, "buttonRename_Click")));
                Assert.Equal(new object[] { "t2" }, list.Items.Cast<object>().ToArray());

                list.SelectedItem = "t2";
                // Delete asks first and reports afterwards, so there are two boxes.
                Assert.Equal(new[] { "Are you sure that you want to delete the trip t2 and its GPS positions?", "Trip and positions deleted correctly." },
                    App.Answer(() => App.Click(trips, "buttonDelete_Click")));
                // "Result:" with nothing after it means no trips are left.
                Assert.Equal("Result:", Trips(cUser));
                Assert.Empty(list.Items);
            });
        }

        [Fact]
        public void TripErrorsAreShown()
        {
            string cUser = NewUser();
            // Trips a and b are created by direct requests, so the form must load them with
            // Refresh.
            Req("action=addtrip&username=" + cUser + "&password=p&tripname=a");
            Req("action=addtrip&username=" + cUser + "&password=p&tripname=b");
            With(cUser, main =>
            {
                App.Click(main, "menuItemManageTrips_Click");
                Form trips = (Form)App.Get(main, "m_Trips");
                ListBox list = (ListBox)App.Get(trips, "listBoxTrips");
                App.Click(trips, "buttonRefresh_Click");
                Assert.Equal(new object[] { "a", "b" }, list.Items.Cast<object>().ToArray());

                list.SelectedItem = "a";
                ((TextBox)App.Get(trips, "textBoxTripName")).Text = "b";
                // Renaming a to the existing name b fails, and the server's result text appears in
                // the message unchanged.
                Assert.Equal(new[] { "Unable to rename trip (Result:8)" }, App.Answer(() => App.Click(trips, "buttonRename_Click")));

                list.SelectedIndex = -1;
                // With nothing selected, Delete refuses before asking; the text is matched exactly
                // as the program spells it.
                Assert.Equal(new[] { "You need to specity a trip name" }, App.Answer(() => App.Click(trips, "buttonDelete_Click")));
                // Neither failed action changed the server's trips.
                Assert.Equal("Result:a|b", Trips(cUser));
            });
        }

        [Fact]
        public void FindClosestBuddyShowsDistanceAndDate()
        {
            string cUser = NewUser();
            // Another user sits at 1.0, 170.1. 0.1° of longitude at latitude 1° is about 111.2 km
            // × 0.1 × cos 1° ≈ 11.1 km, which is logged as "11 km".
            Seed(NewUser(), "", "2020-1-1 10:0:0", 1.0, 170.1);
            With(cUser, main =>
            {
                StartGps(main);
                Track(main, 1.0, 170.0);
                // The German culture is set only after the positions were sent. The date line must
                // still read yyyy-MM-dd HH:mm:ss.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                App.Click(main, "menuItemFindClosestBuddy_Click");
                List<string> aLog = App.Log(main);
                // The result spans three log lines; i > 0 also shows that other lines come before
                // it.
                int i = aLog.IndexOf("Your closest buddy was located");
                Assert.True(i > 0);
                Assert.Equal(new[] { "11 km away", "on 2020-01-01 10:00:00" }, aLog.GetRange(i + 1, 2));
            });
        }

        // Answers 6 and 7 need a server where no other user has positions: a second stand-in of its own.
        [Fact]
        public void FindClosestBuddyWithoutPositions()
        {
            // Binding to port 0 gets a free port from the system, which is then released for the
            // server process to take.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // A new temporary data folder gives the second server no users or positions at all.
            string cDir = Path.Combine(Path.GetTempPath(), "server" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.GetFullPath(Path.Combine(App.Dir, "../../../../stubs/server.py")) + "\" " + nPort + " \"" + cDir + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            Process server = Process.Start(psi);
            try
            {
                // Waits for the server's first output line before the program connects to it.
                server.StandardOutput.ReadLine();
                With(NewUser(), main =>
                {
                    // First request: this user has no position yet.
                    App.Click(main, "menuItemFindClosestBuddy_Click");
                    Assert.Equal("No positions found for this user.", App.Log(main).Last());
                    StartGps(main);
                    Track(main, 1.0, 170.0);
                    Assert.Equal("Position added correctly.", App.Log(main).Last());
                    // Second request: the user now has one position, but no other user does.
                    App.Click(main, "menuItemFindClosestBuddy_Click");
                    Assert.Equal("No positions found from other users", App.Log(main).Last());
                }, "ServerIP=127.0.0.1", "ServerPort=" + nPort);
            }
            finally
            {
                // The server is killed and waited for, and its folder removed, even when an
                // assertion fails.
                server.Kill();
                server.WaitForExit();
                Directory.Delete(cDir, true);
            }
        }

        [Fact]
        public void SendPositionByEmailAndSmsMakesShortLinks()
        {
            With(NewUser(), main =>
            {
                App.Click(main, "menuItemSendPositionByEmail_Click");
                // Without a GPS fix, sending is refused.
                Assert.Equal("No valid positions available from GPS", App.Log(main).Last());
                StartGps(main);
                App.Feed(App.Gga(46.5, 7.25, 8));
                // Each send creates a short link on the server for the map URL. It then fails to
                // start the sending program, which is logged as an error.
                App.Click(main, "menuItemSendPositionByEmail_Click");
                App.Click(main, "menuItemSendPositionBySMS_Click");
                List<string> aLog = App.Log(main);
                Assert.Equal(2, aLog.Count(c => c == "Google Maps short links created correctly."));
                Assert.Equal(2, aLog.Count(c => c.StartsWith("Error launching Pocket Outlook (")));
                // Each send made its own row for the same URL, so the count is 2.
                Assert.Equal("2", Sql("select count(*) from short_urls where url='" + Server + "/gm.php?lat=46.5&long=7.25'"));
            });
        }

        [Fact]
        public void GeofenceInsideSendsEmailOnce()
        {
            string cUser = NewUser();
            // Each fence mails its own address; the "out" fence uses an x prefix so its mail can
            // be told apart.
            string cTo = cUser + "@mail.example";
            With(cUser, main =>
            {
                main.m_DB.ClearParameters();
                // Both fences sit 0.01° north of the track point, about 1.11 km away, inside the
                // distance of 5. "in" (FireOutside=0) fires; "out" (FireOutside=1) does not.
                Assert.False(main.m_DB.RunQuery("insert into GeoFence (Name,Enabled,Latitude,Longitude,SendEmail,Email,Distance,FireOutside) values "
                    + "('in',1,47.01,8.0,1,'" + cTo + "',5,0), ('out',1,47.01,8.0,1,'x" + cTo + "',5,1)"), main.m_DB.LastError);
                StartGps(main);
                Track(main, 47.0, 8.0);
                // The second, identical fix must not mail again, because "in" is now marked
                // Notified.
                Track(main, 47.0, 8.0);
                Assert.Single(App.Log(main), "Email request sent correctly.");
                string cMail = File.ReadAllText(Data("mail.txt"));
                // The mail the server writes to mail.txt has the user as sender and gives the
                // distance as 1.11 Km.
                Assert.Contains("From: " + cUser + "\r\nTo: " + cTo + "\r\n\r\nCurrent position located INSIDE area. (1.11 Km)", cMail);
                Assert.DoesNotContain("x" + cTo, cMail);
                // Notified in ID order: "in" is 1, while "out" stays 0.
                Assert.Equal("1,0", App.Scalar(main, "select group_concat(Notified) from (select Notified from GeoFence order by ID)"));
            });
        }
    }
}
