using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TrackMe;
using Xunit;

// Windows Forms under Mono runs one message loop at a time: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Builds the main window as Program.Main does, in the program's folder (the tests' output folder), with a
    // fresh local.sdf from schema.sql and the given config.dat lines; the GPS port is COM9, fed through a file.
    public static class App
    {
        public static string Dir { get { return Utils.Generic.GetAppPath(); } }
        public static string GpsFile { get { return Path.Combine(Dir, "gps9.txt"); } }

        public static FormMain Start(params string[] aConfig)
        {
            foreach (string cFile in new string[] { "local.sdf", "config.dat", "route.kml", "route.gpx", "gpspositions.txt", "error.txt", "gps9.txt" })
                File.Delete(Path.Combine(Dir, cFile));
            MakeDatabase(Path.Combine(Dir, "local.sdf"));
            List<string> aLines = new List<string>(aConfig);
            aLines.Add("COMPort=9");
            File.WriteAllLines(Path.Combine(Dir, "config.dat"), aLines.ToArray());
            File.WriteAllText(GpsFile, "");
            Environment.SetEnvironmentVariable("COM9", GpsFile);

            Type tProgram = typeof(FormMain).Assembly.GetType("TrackMe.Program");
            tProgram.GetField("m_ci").SetValue(null, new CultureInfo("en-US"));
            tProgram.GetField("g_nRequiredDB").SetValue(null, typeof(FormMain).Assembly.GetName().Version.Build);
            FormMain main = new FormMain();
            tProgram.GetField("g_Main").SetValue(null, main);
            main.Show();
            Pump(100);
            return main;
        }

        // Runs a test on a new main window; the test may change the culture (the device's), which is restored.
        public static void Run(Action<FormMain> test, params string[] aConfig)
        {
            CultureInfo ci = CultureInfo.CurrentCulture;
            FormMain main = Start(aConfig);
            try { test(main); }
            finally { Close(main); Thread.CurrentThread.CurrentCulture = ci; }
        }

        // A database file made from schema.sql, as the build makes local.sdf.
        public static void MakeDatabase(string cFile)
        {
            ProcessStartInfo psi = new ProcessStartInfo("sqlite3", "\"" + cFile + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(File.ReadAllText(Path.Combine(Dir, "schema.sql")));
                p.StandardInput.Close();
                p.WaitForExit();
            }
        }

        public static void Close(FormMain main)
        {
            Answer(delegate { main.Close(); });
            main.Dispose();
            // Config's finalizer would dispose its form on the finalizer thread.
            GC.SuppressFinalize(main.Config);
        }

        public static void Pump(int nMillis)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nMillis);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < dtEnd);
        }

        public static object Get(object o, string cName)
        {
            return o.GetType().GetField(cName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static object Call(object o, string cName, params object[] aArgs)
        {
            foreach (MethodInfo m in o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (m.Name == cName && m.GetParameters().Length == aArgs.Length)
                    return m.Invoke(o, aArgs);
            }
            throw new MissingMethodException(cName);
        }

        public static void Click(object o, string cHandler)
        {
            Call(o, cHandler, o, EventArgs.Empty);
        }

        public static string Text(object o, string cControl)
        {
            return ((Control)Get(o, cControl)).Text;
        }

        // The log lines of the main window, without their time.
        public static List<string> Log(FormMain main)
        {
            List<string> aLog = new List<string>();
            foreach (ListViewItem item in ((ListView)Get(main, "listViewStatus")).Items)
                aLog.Add(item.Text.Substring(item.Text.IndexOf("] ") + 2));
            return aLog;
        }

        // Runs an action while a timer answers every modal window: message boxes get bAnswer (Yes/OK), other
        // dialogs go to onDialog, which sets their controls and DialogResult. Returns the message boxes' texts.
        public static List<string> Answer(Action action, Action<Form> onDialog = null, DialogResult answer = DialogResult.Yes)
        {
            List<string> aMessages = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    if (!form.Modal || !form.Visible)
                        continue;
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        aMessages.Add((string)Get(form, "msgbox_text"));
                        form.DialogResult = answer;
                    }
                    else if (onDialog != null)
                        onDialog(form);
                    else
                        form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return aMessages;
        }

        private static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
                yield return form;
        }

        // Appends NMEA lines to the fed port and waits until the main window has read them.
        public static void Feed(params string[] aLines)
        {
            File.AppendAllText(GpsFile, string.Join("\r\n", aLines) + "\r\n");
            Pump(700);
        }

        public static string Gga(double nLat, double nLon, int nSatellites)
        {
            return string.Format(CultureInfo.InvariantCulture, "$GPGGA,123519,{0:0000.0000},N,{1:00000.0000},E,1,{2:00},0.9,545.4,M,46.9,M,,*47",
                Math.Floor(nLat) * 100 + (nLat - Math.Floor(nLat)) * 60, Math.Floor(nLon) * 100 + (nLon - Math.Floor(nLon)) * 60, nSatellites);
        }

        public static object Scalar(FormMain main, string cSQL)
        {
            object o = null;
            main.m_DB.ClearParameters();
            Assert.False(main.m_DB.GetScalar(cSQL, ref o), main.m_DB.LastError);
            return o;
        }
    }
}
