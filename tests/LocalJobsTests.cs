/*
 * Runs each local job (Remote=False) through FormMain's own handlers and the dialogs they open,
 * then checks the database, config.dat and the files in App.Dir. App.Answer runs an action, lets a
 * callback fill the dialog it opens, answers any message boxes and returns their texts. Track
 * starts tracking with the timer stopped, so only the test's own Tick calls take positions. Seed
 * gives a fixed set of trips and dated positions that the export and delete tests filter by trip
 * and date range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TrackMe;
using Xunit;

namespace Tests
{
    // The local jobs (Remote=False), each through the program's own handlers and dialogs.
    [Collection("TrackMe")]
    public class LocalJobsTests
    {
        /// <summary>
        /// config.dat in App.Dir is the file the program loads its settings from and saves them
        /// back to.
        /// </summary>
        static string Config { get { return Path.Combine(App.Dir, "config.dat"); } }

        static string Read(string cFile) { return File.ReadAllText(Path.Combine(App.Dir, cFile)); }

        /// <summary>
        /// Convert.ToInt32 accepts whichever numeric type Scalar returns.
        /// </summary>
        static int Int(FormMain main, string cSQL) { return Convert.ToInt32(App.Scalar(main, cSQL)); }

        static void Sql(FormMain main, string cSQL)
        {
            main.m_DB.ClearParameters();
            Assert.False(main.m_DB.RunQuery(cSQL), main.m_DB.LastError);
        }

        /// <summary>
        /// Gives the remaining position IDs in ascending order, e.g. "1,2,3,4" right after Seed.
        /// </summary>
        static string Ids(FormMain main)
        {
            return (string)App.Scalar(main, "SELECT group_concat(ID) FROM (SELECT ID FROM Positions ORDER BY ID)");
        }

        /// <summary>
        /// Last() picks the most recently opened form of that type.
        /// </summary>
        static T Shown<T>() where T : Form { return Application.OpenForms.Cast<Form>().OfType<T>().Last(); }

        static Timer GetData(FormMain main) { return (Timer)App.Get(main, "timerGetData"); }

        static void Tick(FormMain main) { App.Click(main, "timerGetData_Tick"); }

        // Starts tracking (timer stopped: only the test ticks it) and feeds one GGA line.
        static void Track(FormMain main, double nLat, double nLon, int nSats = 8)
        {
            App.Click(main, "buttonStart_Click");
            // Right after Start the timer runs every 5000 ms. Stopping it keeps real ticks from
            // adding positions between the test's own ticks.
            Assert.Equal(5000, GetData(main).Interval);
            GetData(main).Stop();
            App.Feed(App.Gga(nLat, nLon, nSats));
        }

        // Trips a (1), b (2); positions 1, 2 in a (2 with icon 1), 3 in b, 4 without trip (icon 3).
        static void Seed(FormMain main)
        {
            // Dates used by the range tests: position 1 on Jan 1, 2 on Jan 3, 3 on Jan 2 at 10:00,
            // 4 on Jan 2 at 12:00.
            Sql(main, "INSERT INTO Trips (Name) VALUES ('a'), ('b'); INSERT INTO Positions (FK_Trips_ID, FK_Icons_ID, Latitude, Longitude, "
                + "Speed, Altitude, DateOccurred) VALUES (1, NULL, 10, 20, 0, 0, '2024-01-01 10:00:00'), (1, 1, 11, 21, 0, 0, '2024-01-03 10:00:00'), "
                + "(2, NULL, 12, 22, 0, 0, '2024-01-02 10:00:00'), (NULL, 3, 13, 23, 0, 0, '2024-01-02 12:00:00')");
        }

        // FormExport or FormDelete with a trip ("Get trips" fills the list) and an optional date range.
        static List<string> Choose(FormMain main, string cHandler, string cTrip, DateTime? dtFrom = null, DateTime? dtTo = null,
            DialogResult answer = DialogResult.Yes)
        {
            // The list must be filled with Get trips before cTrip can be selected. The range box
            // is ticked only when dtFrom is given, and then dtTo must be given as well. Returns
            // the message box texts, each answered with `answer`.
            return App.Answer(() => App.Click(main, cHandler), f =>
            {
                App.Click(f, "buttonGetTrips_Click");
                ((ComboBox)App.Get(f, "comboBoxTripName")).SelectedItem = cTrip;
                ((CheckBox)App.Get(f, "checkBoxRange")).Checked = dtFrom != null;
                if (dtFrom != null)
                {
                    ((DateTimePicker)App.Get(f, "dateTimePickerFrom")).Value = dtFrom.Value;
                    ((DateTimePicker)App.Get(f, "dateTimePickerTo")).Value = dtTo.Value;
                }
                f.DialogResult = DialogResult.OK;
            }, answer);
        }

        // The coordinates of the placemarks of route.kml made by the export.
        static string Export(FormMain main, string cTrip, DateTime? dtFrom = null, DateTime? dtTo = null)
        {
            // Deleting first means a failed export makes Read throw instead of returning an older
            // route.kml.
            File.Delete(Path.Combine(App.Dir, "route.kml"));
            Choose(main, "menuItemExportData_Click", cTrip, dtFrom, dtTo);
            string cKml = Read("route.kml");
            // KML coordinates are longitude,latitude,altitude, joined in file order, e.g. "21,11,0
            // 20,10,0" for positions 2 and 1.
            return string.Join(" ", Regex.Matches(cKml, "<coordinates>(.*?)</coordinates>").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ConfigIsEditedSavedAndLoadedOnNextStart()
        {
            int nBG = Color.FromArgb(10, 20, 30).ToArgb();
            string cShown = null;
            string[] aSaved = null;
            App.Run(main =>
            {
                // Opening the trips window before the config edit shows that a new background
                // colour also reaches a window that is already open.
                Sql(main, "INSERT INTO Trips (Name) VALUES ('a')");
                App.Click(main, "menuItemManageTrips_Click");
                App.Answer(() => App.Click(main, "menuItemConfig_Click"), f =>
                {
                    FormConfig fc = (FormConfig)f;
                    // Later calls of the callback do nothing, so only the first config dialog is
                    // edited and confirmed.
                    if (cShown != null)
                        return;
                    fc.radioButtonLocal.Checked = true;
                    App.Click(fc, "buttonGetTrips_Click");
                    // With Local chosen, AutoStart is hidden. The trip list holds <None> plus trip
                    // a, and the text still shows the trip name from config ("old").
                    cShown = fc.checkBoxAutoStart.Visible + "|" + string.Join(",", fc.comboBoxTripName.Items.Cast<string>()) + "|" + fc.comboBoxTripName.Text;
                    fc.textBoxUsername.Text = "bob";
                    fc.comboBoxTripName.Text = "trip1";
                    fc.checkBoxHideAdvanced.Checked = false;
                    // Saved as hex: 10, 20, 30 give #0A141E.
                    fc.buttonBG.BackColor = Color.FromArgb(10, 20, 30);
                    fc.textBoxConsecutive.Text = "75";
                    App.Click(fc, "menuItemOK_Click");
                });
                Assert.Equal("False|<None>,a|old", cShown);
                aSaved = File.ReadAllLines(Config);
                Assert.Subset(new HashSet<string>(aSaved), new HashSet<string> { "Remote=False", "Username=bob", "TripName=trip1",
                    "ConsecutiveDistance=75", "HideAdvanced=False", "BGColor=#0A141E" });
                Assert.Equal(nBG, ((Control)App.Get(main, "panelInfo")).BackColor.ToArgb());
                Assert.Equal(nBG, ((Form)App.Get(main, "m_Trips")).BackColor.ToArgb());
            }, "TripName=old");

            // The second run starts from the lines saved by the first, so the edited values must
            // come back after a restart.
            App.Run(main =>
            {
                Assert.Equal("False|trip1|bob|75", main.Config.Remote + "|" + main.Config.TripName + "|" + main.Config.Username + "|" + main.Config.ConsecutiveDistance);
                Assert.Equal(nBG, ((Control)App.Get(main, "panelInfo")).BackColor.ToArgb());
                App.Answer(() => App.Click(main, "buttonConfig_Click"), f =>
                {
                    FormConfig fc = (FormConfig)f;
                    cShown = fc.checkBoxAutoStart.Visible + "|" + fc.radioButtonLocal.Checked + "|" + fc.comboBoxTripName.Text + "|" + (fc.BackColor.ToArgb() == nBG);
                    fc.textBoxUsername.Text = "eve";
                    // Cancel must discard "eve": the value in memory and the line in config.dat
                    // both stay "bob".
                    fc.DialogResult = DialogResult.Cancel;
                });
                Assert.Equal("True|True|trip1|True", cShown);
                Assert.Equal("bob", main.Config.Username);
                Assert.Contains("Username=bob", File.ReadAllLines(Config));
            }, aSaved);
        }

        [Fact]
        public void ConfigShowsEverySettingAndSavesItBack()
        {
            // Lists every setting. Pressing OK without changes must write back exactly these lines
            // in this order, so the order here matches the order the program saves in.
            string[] aConfig = { "ConnectionTimeout=20", "RetryErrors=3", "RetryMinutes=4", "TripName=tt", "Remote=False", "Username=u", "Password=p",
                "COMPort=9", "BaudRate=9600", "GPSPowerSave=True", "HideAdvanced=False", "AutoStart=True", "ClearTripName=False", "Unit=1",
                "LogGPSPositions=True", "MinimumSatellites=4", "AutomaticTrip=True", "UploadMinutes=2", "UploadSeconds=5", "OfflineMode2=2",
                "OfflineAuto=False", "Consecutive=False", "ConsecutiveDistance=60", "ServerIP=h.example", "ServerFolder=/f", "ServerExtension=asp",
                "ServerPort=81", "FGColor=#102030", "BGColor=#405060", "KML=True", "GPX=True" };
            App.Run(main =>
            {
                App.Answer(() => App.Click(main, "menuItemConfig_Click"), f => App.Click(f, "menuItemOK_Click"));
                Assert.Equal(aConfig, File.ReadAllLines(Config));
            }, aConfig);
        }

        [Fact]
        public void LocalTrackingStoresPositionsUnderTrip()
        {
            App.Run(main =>
            {
                Track(main, 48.1, 11.5);
                Tick(main);
                Assert.Contains("Position added correctly.", App.Log(main));
                // After a stored position the interval is 80000 ms, which matches UploadMinutes=1
                // and UploadSeconds=20 (60000 + 20000).
                Assert.Equal(80000, GetData(main).Interval);
                App.Feed(App.Gga(48.101, 11.5, 8));
                Tick(main);
                // Trip x is created on first use and then reused, so both positions hang under one
                // Trips row.
                Assert.Equal(1, Int(main, "SELECT count(*) FROM Trips WHERE Name='x'"));
                Assert.Equal(2, Int(main, "SELECT count(*) FROM Positions WHERE FK_Trips_ID=(SELECT ID FROM Trips WHERE Name='x')"));
                Assert.Equal(1, Int(main, "SELECT count(*) FROM Positions WHERE ID=1 AND abs(Latitude-48.1)<1e-6 AND abs(Longitude-11.5)<1e-6"));
                // LogGPSPositions is not set, so no raw sentence log is written.
                Assert.False(File.Exists(Path.Combine(App.Dir, "gpspositions.txt")));
            }, "Remote=False", "TripName=x", "UploadMinutes=1", "UploadSeconds=20");
        }

        [Fact]
        public void LocalTrackingSkipsFewSatellitesAndNearPositions()
        {
            App.Run(main =>
            {
                // 4 satellites are fewer than the 5 required. The log shows the count as two
                // digits ("04"), and the interval stays at 5000.
                Track(main, 48.1, 11.5, 4);
                Tick(main);
                Assert.Equal("Skipped. Minimum satellites not reached (04)", App.Log(main).Last());
                Assert.Equal(5000, GetData(main).Interval);
                App.Feed(App.Gga(48.1, 11.5, 8));
                Tick(main);
                Assert.Equal(10000, GetData(main).Interval);
                // No TripName is set, so the position is stored without a trip and no Trips row is
                // created. KML=True also writes route.kml.
                Assert.Equal(1, Int(main, "SELECT count(*) FROM Positions WHERE FK_Trips_ID IS NULL"));
                Assert.Equal(0, Int(main, "SELECT count(*) FROM Trips"));
                Assert.Contains("<coordinates>11.5,48.1,", Read("route.kml"));
                // The same fix again is skipped as not moved.
                Tick(main);
                Assert.Equal("Skipped. Not moved.", App.Log(main).Last());
                // 0.0002° of latitude is about 22 m, which is logged as too short and skipped.
                App.Feed(App.Gga(48.1002, 11.5, 8));
                Tick(main);
                Assert.Matches(@"^Skipped\. Dist: 22\.\d+ meters$", App.Log(main).Last());
                // 0.0005° (about 55 m) is stored as ID 2.
                App.Feed(App.Gga(48.1005, 11.5, 8));
                Tick(main);
                Assert.Equal("1,2", Ids(main));
            }, "Remote=False", "MinimumSatellites=5", "UploadMinutes=0", "UploadSeconds=3", "KML=True");
        }

        [Fact]
        public void ExportWritesKmlOfTrip()
        {
            App.Run(main =>
            {
                Seed(main);
                // Only trip a's positions 1 and 2 are exported, 2 first; position 2's icon 1 shows
                // up as a style reference.
                Assert.Equal("21,11,0 20,10,0", Export(main, "a"));
                Assert.Contains("<styleUrl>#icon1</styleUrl>", Read("route.kml"));
                Assert.Equal("File " + App.Dir + "\\route.kml created.", App.Log(main).Last());
            }, "Remote=False");
        }

        [Fact]
        public void ExportFiltersNoTripAndDateRange()
        {
            App.Run(main =>
            {
                Seed(main);
                // <None> exports only position 4, the one without a trip, and defines its icon 3
                // style.
                Assert.Equal("23,13,0", Export(main, "<None>"));
                Assert.Contains("<Style id=\"icon3\">", Read("route.kml"));
                // Jan 2 from 00:00 to 23:00 catches positions 3 and 4 from any trip.
                Assert.Equal("23,13,0 22,12,0", Export(main, "<Any>", new DateTime(2024, 1, 2), new DateTime(2024, 1, 2, 23, 0, 0)));
                // Trip a between Jan 2 and Jan 4 keeps position 2 (Jan 3) and drops position 1
                // (Jan 1).
                Assert.Equal("21,11,0", Export(main, "a", new DateTime(2024, 1, 2), new DateTime(2024, 1, 4)));
            }, "Remote=False");
        }

        [Fact]
        public void DeleteRemovesPositionsOfTripAfterConfirmation()
        {
            App.Run(main =>
            {
                Seed(main);
                // One confirmation removes trip a's positions 1 and 2 and leaves 3 and 4.
                Assert.Equal(new[] { "Are you sure that you want to delete the selected GPS positions?" }, Choose(main, "menuItemDelete_Click", "a"));
                Assert.Equal("3,4", Ids(main));
                Assert.Equal("Positions deleted correctly.", App.Log(main).Last());
            }, "Remote=False");
        }

        [Fact]
        public void DeleteByNoTripAnyTripDateRangeAndNo()
        {
            App.Run(main =>
            {
                Seed(main);
                // Answering No leaves all four positions in place.
                Choose(main, "menuItemDelete_Click", "<None>", answer: DialogResult.No);
                Assert.Equal("1,2,3,4", Ids(main));
                Choose(main, "menuItemDelete_Click", "<None>");
                Assert.Equal("1,2,3", Ids(main));
                // From Jan 1 12:00 to Jan 3 00:00 only position 3 (Jan 2 10:00) is still left in
                // range: 4 is already gone, 1 is before the start and 2 is after the end.
                Choose(main, "menuItemDelete_Click", "<Any>", new DateTime(2024, 1, 1, 12, 0, 0), new DateTime(2024, 1, 3));
                Assert.Equal("1,2", Ids(main));
            }, "Remote=False");
        }

        [Fact]
        public void TripsAreListedAddedRenamedAndDeleted()
        {
            App.Run(main =>
            {
                Seed(main);
                App.Click(main, "menuItemManageTrips_Click");
                FormTrips trips = (FormTrips)App.Get(main, "m_Trips");
                ListBox list = (ListBox)App.Get(trips, "listBoxTrips");
                TextBox name = (TextBox)App.Get(trips, "textBoxTripName");
                Func<string> items = () => string.Join(",", list.Items.Cast<string>());
                App.Click(trips, "buttonRefresh_Click");
                // Refresh lists the seeded trips by name.
                Assert.Equal("a,b", items());
                name.Text = "c";
                Assert.Equal(new[] { "Trip created correctly." }, App.Answer(() => App.Click(trips, "buttonAdd_Click")));
                Assert.Equal("a,b,c", items());
                list.SelectedItem = "b";
                // Selecting a trip copies its name into the text box, which Rename then reads.
                Assert.Equal("b", name.Text);
                name.Text = "d";
                Assert.Equal(new[] { "Trip renamed correctly." }, App.Answer(() => App.Click(trips, "buttonRename_Click")));
                Assert.Equal("a,c,d", items());
                // Renaming keeps the trip's ID, so position 3 now belongs to trip d.
                Assert.Equal(1, Int(main, "SELECT count(*) FROM Positions WHERE FK_Trips_ID=(SELECT ID FROM Trips WHERE Name='d')"));
                list.SelectedItem = "a";
                Assert.Equal(new[] { "Are you sure that you want to delete the trip a and its GPS positions?", "Trip and positions deleted correctly." },
                    App.Answer(() => App.Click(trips, "buttonDelete_Click")));
                Assert.Equal("c,d", items());
                // Deleting trip a also deletes its positions 1 and 2.
                Assert.Equal("3,4", Ids(main));
            }, "Remote=False");
        }

        [Fact]
        public void GeoFenceAlertsAreCreatedEditedAndDeleted()
        {
            App.Run(main =>
            {
                // Tracking first gives the edit dialog a current position to assign.
                Track(main, 48.1, 11.5);
                App.Click(main, "menuItemGFShowAlerts_Click");
                FormGFList list = Shown<FormGFList>();
                ListView view = (ListView)App.Get(list, "listViewAlerts");
                App.Answer(() => App.Click(list, "menuItemNew_Click"), f =>
                {
                    FormGFEdit edit = (FormGFEdit)f;
                    edit.textBoxName.Text = "home";
                    App.Click(edit, "buttonAssignCurrentPosition_Click");
                    edit.textBoxDistance.Text = "2";
                    edit.checkBoxEnabled.Checked = true;
                    edit.DialogResult = DialogResult.OK;
                });
                // Distance comes back as 2.0, and FireOutside defaults to 0 when the radio button
                // is untouched.
                Assert.Equal("home|1|2.0|0|48.1|11.5", App.Scalar(main, "SELECT Name || '|' || Enabled || '|' || Distance || '|' || FireOutside || '|' || "
                    + "round(Latitude, 4) || '|' || round(Longitude, 4) FROM GeoFence"));
                Assert.Equal("home Yes No", string.Join(" ", view.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(i => i.Text)));

                string cShown = null;
                view.Items[0].Selected = true;
                App.Answer(() => App.Click(list, "menuItemEdit_Click"), f =>
                {
                    FormGFEdit edit = (FormGFEdit)f;
                    cShown = edit.textBoxName.Text + "|" + edit.textBoxDistance.Text;
                    edit.textBoxName.Text = "work";
                    ((RadioButton)App.Get(edit, "radioButtonOutside")).Checked = true;
                    edit.DialogResult = DialogResult.OK;
                });
                // The edit dialog opens filled with the selected alert's saved name and distance.
                Assert.Equal("home|2", cShown);
                Assert.Equal("work|1|2.0|1", App.Scalar(main, "SELECT group_concat(Name || '|' || Enabled || '|' || Distance || '|' || FireOutside) FROM GeoFence"));
                Assert.Equal("work", view.Items[0].Text);

                view.Items[0].Selected = true;
                Assert.Equal(new[] { "Are you sure that you want to delete the selected alert?" }, App.Answer(() => App.Click(list, "menuItemDelete_Click")));
                // Both the table and the list view must be empty after the delete.
                Assert.Equal(0, Int(main, "SELECT count(*) FROM GeoFence") + view.Items.Count);
                list.Close();
            }, "Remote=False");
        }

        [Fact]
        public void GeoFenceRejectsTextAndKeepsSixDecimals()
        {
            App.Run(main =>
            {
                App.Click(main, "menuItemGFShowAlerts_Click");
                FormGFList list = Shown<FormGFList>();
                // A latitude that is not a number brings up exactly one message and saves no row.
                Assert.Single(App.Answer(() => App.Click(list, "menuItemNew_Click"), f => { ((FormGFEdit)f).textBoxLat.Text = "north"; f.DialogResult = DialogResult.OK; }));
                Assert.Equal(0, Int(main, "SELECT count(*) FROM GeoFence"));
                App.Answer(() => App.Click(list, "menuItemNew_Click"), f => { ((FormGFEdit)f).textBoxLat.Text = "48.123456"; f.DialogResult = DialogResult.OK; });
                // The six decimals must survive the save unchanged.
                Assert.Equal(1, Int(main, "SELECT count(*) FROM GeoFence WHERE Latitude = 48.123456"));
                list.Close();
            }, "Remote=False");
        }

        // The edit fields hold numbers in the device's culture (ShowRecord, SaveRecord), so must the assigned position.
        [Fact]
        public void GeoFenceCurrentPositionIsSavedUnderDeviceCulture()
        {
            App.Run(main =>
            {
                // Under de-DE the fields use a decimal comma, yet the stored position must still
                // equal 48.1/11.5.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Track(main, 48.1, 11.5);
                App.Click(main, "menuItemGFShowAlerts_Click");
                FormGFList list = Shown<FormGFList>();
                App.Answer(() => App.Click(list, "menuItemNew_Click"), f => { App.Click(f, "buttonAssignCurrentPosition_Click"); f.DialogResult = DialogResult.OK; });
                Assert.Equal("48.1|11.5", App.Scalar(main, "SELECT round(Latitude, 4) || '|' || round(Longitude, 4) FROM GeoFence"));
                list.Close();
            }, "Remote=False");
        }

        [Fact]
        public void GeoFenceEnableDisableResetFromMenuAndOptions()
        {
            // Gives "enabled count|notified count" over all alerts.
            const string Sums = "SELECT sum(Enabled) || '|' || sum(Notified) FROM GeoFence";
            App.Run(main =>
            {
                Sql(main, "INSERT INTO GeoFence (Name, Enabled, Notified) VALUES ('a', 0, 1), ('b', 1, 1)");
                App.Click(main, "buttonGeoFence_Click");
                FormGFOptions options = Shown<FormGFOptions>();
                App.Click(options, "buttonEnableAllAlerts_Click");
                // The options window disposes itself once one of its buttons has run.
                Assert.True(options.IsDisposed);
                Assert.Equal("Alerts have been enabled", App.Log(main).Last());
                // Enabling leaves Notified alone, so the sum stays 2.
                Assert.Equal("2|2", App.Scalar(main, Sums));
                App.Click(main, "menuItemDisableAllAlerts_Click");
                Assert.Equal("Alerts have been disabled.", App.Log(main).Last());
                Assert.Equal("0|2", App.Scalar(main, Sums));
                App.Click(main, "buttonGeoFence_Click");
                App.Click(Shown<FormGFOptions>(), "buttonResetNotifications_Click");
                Assert.Equal("Notifications have been reset", App.Log(main).Last());
                Assert.Equal("0|0", App.Scalar(main, Sums));

                App.Click(main, "buttonGeoFence_Click");
                App.Click(Shown<FormGFOptions>(), "buttonShowAlerts_Click");
                FormGFList list = Shown<FormGFList>();
                Assert.Equal(new[] { "a", "b" }, ((ListView)App.Get(list, "listViewAlerts")).Items.Cast<ListViewItem>().Select(i => i.Text));
                list.Close();
            }, "Remote=False");
        }

        [Fact]
        public void ForceUpdateStoresPositionWithLocalIconAndComments()
        {
            string cShown = null;
            App.Run(main =>
            {
                // Without a GPS fix the forced update only logs the error.
                App.Answer(() => App.Click(main, "menuItemForceUpdateNow_Click"), f => f.DialogResult = DialogResult.OK);
                Assert.Equal("No valid positions available from GPS", App.Log(main).Last());
                Track(main, 48.1, 11.5);
                Tick(main);
                App.Answer(() => App.Click(main, "menuItemForceUpdateNow_Click"), f =>
                {
                    FormForceUpdate fu = (FormForceUpdate)f;
                    App.Click(fu, "buttonGetExisting_Click");
                    // In local mode the import button is hidden, and the icons list offers
                    // <Default> plus the icon names.
                    cShown = fu.buttonImport.Visible + "|" + string.Join(",", fu.comboBoxIcons.Items.Cast<string>());
                    fu.comboBoxIcons.SelectedItem = "Home";
                    fu.textBoxComments.Text = "at home";
                    fu.DialogResult = DialogResult.OK;
                });
                Assert.Equal("False|<Default>,Camera,Car,Home", cShown);
                // Not moved, but stored: a forced position skips the distance check.
                Assert.Equal("1,2", Ids(main));
                Assert.Equal(1, Int(main, "SELECT count(*) FROM Positions WHERE ID=2 AND Comments='at home' AND FK_Icons_ID=(SELECT ID FROM Icons WHERE Name='Home') "
                    + "AND FK_Trips_ID=(SELECT ID FROM Trips WHERE Name='t')"));
            }, "Remote=False", "TripName=t");
        }

        [Fact]
        public void GpsPowerSaveClosesPortAfterPositionAndReopensOnTick()
        {
            App.Run(main =>
            {
                OpenNETCF.IO.Serial.Port port = (OpenNETCF.IO.Serial.Port)App.Get(main, "m_Port");
                Track(main, 48.1, 11.5);
                Tick(main);
                Assert.Equal("1", Ids(main));
                // With GPSPowerSave, a stored position closes the port and the timer waits 30000
                // ms for the reconnect.
                Assert.Equal("False|Waiting for reconnect...|30000", port.IsOpen + "|" + App.Text(main, "labelStatus") + "|" + GetData(main).Interval);
                Tick(main);
                // The next tick reopens the port and goes back to the 5000 ms polling interval.
                Assert.Equal("True|Waiting for GPS response...|5000", port.IsOpen + "|" + App.Text(main, "labelStatus") + "|" + GetData(main).Interval);
            }, "Remote=False", "GPSPowerSave=True");
        }

        [Fact]
        public void GpsPositionsAndErrorsAreLogged()
        {
            App.Run(main =>
            {
                Track(main, 48.1, 11.5);
                Tick(main);
                // Each line of the GPS log holds the raw sentence, then the parsed latitude and
                // longitude, separated by "|".
                Assert.Contains(App.Gga(48.1, 11.5, 8) + "|48.1|11.5|", Read("gpspositions.txt"));
                // A latitude field with letters in it makes the position job fail. The error goes
                // to the on-screen log and to error.txt.
                App.Feed("$GPGGA,123520,48xx.0000,N,01130.0000,E,1,08,0.9,545.4,M,46.9,M,,*47");
                Tick(main);
                Assert.StartsWith("Error UploadLastPosition: ", App.Log(main).Last());
                Assert.Contains("Error UploadLastPosition: ", Read("error.txt"));
            }, "Remote=False", "LogGPSPositions=True");
        }

        [Fact]
        public void ToolsWindowRunsJobAndLogIsCleared()
        {
            App.Run(main =>
            {
                App.Click(main, "buttonTools_Click");
                Form tools = (Form)App.Get(main, "m_Tools");
                Assert.True(tools.Visible);
                // Starting a job from the tools window hides that window and opens the job's own
                // window.
                App.Click(tools, "buttonManageTrips_Click");
                Assert.False(tools.Visible);
                Assert.True(((Form)App.Get(main, "m_Trips")).Visible);
                Assert.NotEmpty(App.Log(main));
                App.Click(main, "menuItemClearLog_Click");
                Assert.Empty(App.Log(main));
            }, "Remote=False");
        }
    }
}
