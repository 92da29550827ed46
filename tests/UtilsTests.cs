/*
 * Unit tests for the helper library: DB against a fresh SQL Server Compact file for each test,
 * Generic's distance and KML code, and Comm's HTTP requests against a small HttpListener server.
 * DB and Comm calls return true on failure and leave the reason in LastError, so success is
 * checked with Assert.False.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Utils;
using Xunit;

namespace Tests
{
    public class DBTests : IDisposable
    {
        private string m_cFile;
        private DB m_DB;

        public DBTests()
        {
            // Each test gets its own temporary file, created here and deleted in Dispose.
            m_cFile = Path.Combine(Path.GetTempPath(), "dbtest" + Guid.NewGuid().ToString("N") + ".sdf");
            App.MakeDatabase(m_cFile);
            m_DB = new DB();
            // A Data Source with backslashes, as FormMain builds it, opens the same file.
            string cPath = m_cFile.Substring(0, m_cFile.LastIndexOf('/')) + "\\" + Path.GetFileName(m_cFile);
            Assert.False(m_DB.Connect(cPath), m_DB.LastError);
        }

        public void Dispose()
        {
            // The connection is closed first, then the file is deleted.
            m_DB.Disconnect();
            File.Delete(m_cFile);
        }

        private void Insert(DateTime dt, object nTrip)
        {
            // Clears the parameters left over from any earlier query.
            m_DB.ClearParameters();
            // nTrip is an object so that DBNull.Value can stand for no trip.
            m_DB.AddParameter("FK_Trips_ID", SqlDbType.Int, nTrip);
            m_DB.AddParameter("Latitude", SqlDbType.Float, 48.5);
            m_DB.AddParameter("DateOccurred", SqlDbType.DateTime, dt);
            // "Unused" has no placeholder in the statement, yet the insert still succeeds, so
            // extra parameters are tolerated.
            m_DB.AddParameter("Unused", SqlDbType.NVarChar, "ignored");
            Assert.False(m_DB.RunQuery("Insert into Positions (FK_Trips_ID,Latitude,DateOccurred) VALUES (@FK_Trips_ID,@Latitude,@DateOccurred)"), m_DB.LastError);
        }

        [Fact]
        public void ParametersReadBackWithCallersTypes()
        {
            // The trip is created first so that the position can refer to a real trip ID.
            Assert.False(m_DB.RunQuery("insert into trips (name) values('a')"));
            object nID = null;
            Assert.False(m_DB.GetScalar("Select ID from Trips where name='a'", ref nID));
            Insert(new DateTime(2026, 12, 5, 9, 3, 0), (int)nID);

            object nCount = null;
            Assert.False(m_DB.GetScalar("Select count(*) from Positions", ref nCount));
            // count(*) comes back as an int.
            Assert.Equal(1, (int)nCount);

            SqlCeDataReader dr = null;
            Assert.False(m_DB.GetResultset("select FK_Trips_ID, Latitude, DateOccurred, Comments from Positions", ref dr));
            Assert.True(dr.Read());
            // Each value reads back with the type it was added as: Int as int, Float as double,
            // and DateTime to the second. Comments was never set and reads back as NULL.
            Assert.Equal((int)nID, dr.GetInt32(0));
            Assert.Equal(48.5, dr.GetDouble(1));
            Assert.Equal(new DateTime(2026, 12, 5, 9, 3, 0), dr.GetDateTime(2));
            Assert.True(dr.IsDBNull(3));
            dr.Close();

            m_DB.ClearParameters();
            // A Bit parameter taken from a C# bool is stored as true. Notified was not given and
            // reads back false.
            m_DB.AddParameter("Enabled", SqlDbType.Bit, true);
            Assert.False(m_DB.RunQuery("Insert into GeoFence (Name,Enabled) VALUES ('g',@Enabled)"));
            Assert.False(m_DB.GetResultset("Select * FROM GeoFence", ref dr));
            Assert.True(dr.Read());
            Assert.True(dr.GetBoolean(dr.GetOrdinal("Enabled")));
            Assert.False(dr.GetBoolean(dr.GetOrdinal("Notified")));
            dr.Close();
        }

        [Fact]
        public void DateLiteralsCompareAsDates()
        {
            // Three rows with no trip: 5 Dec 09:03, 5 Dec 11:00 and 20 Dec 08:00.
            Insert(new DateTime(2026, 12, 5, 9, 3, 0), DBNull.Value);
            Insert(new DateTime(2026, 12, 5, 11, 0, 0), DBNull.Value);
            Insert(new DateTime(2026, 12, 20, 8, 0, 0), DBNull.Value);

            object nCount = null;
            // Unpadded literals such as '2026-12-5 9:3:0' must compare as dates, so only the 09:03
            // row lies between 09:03 and 10:00.
            Assert.False(m_DB.GetScalar("Select count(*) from Positions WHERE DateOccurred>='2026-12-5 9:3:0' AND DateOccurred<='2026-12-5 10:0:0'", ref nCount));
            Assert.Equal(1, (int)nCount);

            // Deleting from 5 Dec 10:00 to 31 Dec 00:00 removes the 11:00 and 20 Dec rows and
            // leaves one. Compared as text, '2026-12-20' would sort before '2026-12-5'.
            Assert.False(m_DB.RunQuery("DELETE FROM Positions WHERE FK_Trips_ID is null and DateOccurred>='2026-12-5 10:0:0' and DateOccurred<='2026-12-31 0:0:0' "));
            Assert.False(m_DB.GetScalar("Select count(*) from Positions", ref nCount));
            Assert.Equal(1, (int)nCount);
        }

        [Fact]
        public void ErrorsGoToLastError()
        {
            // A failing statement returns true and names the table in LastError.
            Assert.True(m_DB.RunQuery("select * from NoSuchTable"));
            Assert.Contains("NoSuchTable", m_DB.LastError);
            DB oMissing = new DB();
            // Connecting to a missing file fails with its own message, and a query on that DB then
            // reports "Database not open".
            Assert.True(oMissing.Connect("/nonexistent/local.sdf"));
            Assert.Equal("Database file not found", oMissing.LastError);
            object o = null;
            Assert.True(oMissing.GetScalar("select 1", ref o));
            Assert.Equal("Database not open", oMissing.LastError);
        }
    }

    public class GenericTests
    {
        [Fact]
        public void DistanceInMeters()
        {
            // One thousandth of a degree of latitude is about 111 m.
            Assert.InRange(Generic.DistanceTo(48.0, 11.0, 48.001, 11.0), 110.0, 112.5);
            // A distance of several hundred kilometres must land between 505 and 510 km.
            Assert.InRange(Generic.DistanceTo(48.1173, 11.5167, 52.52, 13.405), 505000, 510000);
            Assert.Equal(0.0, Generic.DistanceTo(48.1, 11.5, 48.1, 11.5));
            // 1 mile is 1.609344 km, so 10 miles is 16.09344 km, compared to 5 decimals.
            Assert.Equal(16.09344, Generic.MilesToKilometers(10), 5);
        }

        [Fact]
        public void KMLHasPlacemarkPerPositionWithItsIcon()
        {
            List<Generic.stGPSPositionExtra> aPositions = new List<Generic.stGPSPositionExtra>();
            Generic.stGPSPositionExtra st = new Generic.stGPSPositionExtra();
            st.stBasic.dtOccurred = new DateTime(2026, 12, 5, 9, 3, 0);
            st.stBasic.nLatitude = 48.5;
            st.stBasic.nLongitude = -11.25;
            st.stBasic.nAltitude = 520;
            st.cTripName = "trip <1>";
            st.nIcon = 2;
            st.cComments = "nice view";
            st.cImageURL = "http://x.example/pics/a.jpg";
            aPositions.Add(st);
            // st is added again with icon -1 and an empty trip and comments. The first entry keeps
            // icon 2, as the single styleUrl shows.
            st.nIcon = -1;
            st.cTripName = "";
            st.cComments = "";
            aPositions.Add(st);
            ArrayList aIcons = new ArrayList();
            // Only icon 2 has an image URL, and it becomes the style's href.
            aIcons.Add(new EntryPair(2, "http://x.example/car.png"));

            // An en-US culture is passed so numbers are written with a decimal point, as
            // "-11.25,48.5,520" expects.
            string cKML = Generic.GenerateKMLFile(aPositions, aIcons, "bob", new CultureInfo("en-US"));
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(cKML);
            Assert.Equal(2, doc.GetElementsByTagName("Placemark").Count);
            Assert.Equal(1, doc.GetElementsByTagName("styleUrl").Count);
            Assert.Equal("#icon2", doc.GetElementsByTagName("styleUrl")[0].InnerText);
            Assert.Equal("http://x.example/car.png", doc.GetElementsByTagName("href")[0].InnerText);
            // Coordinates are written longitude first, then latitude and altitude.
            Assert.Equal("-11.25,48.5,520", doc.GetElementsByTagName("coordinates")[0].InnerText);
            // The trip name containing '<' and '>' survives XML parsing, so it is escaped in the
            // output.
            Assert.Contains("trip <1>", doc.GetElementsByTagName("name")[1].InnerText);
            string cDescription = doc.GetElementsByTagName("description")[0].InnerText;
            Assert.Contains("nice view", cDescription);
            Assert.Contains("http://x.example/pics/a.jpg", cDescription);
        }
    }

    // Comm keeps its retry state in statics: these run with the program's tests, not beside them.
    [Collection("TrackMe")]
    public class CommTests : IDisposable
    {
        private HttpListener m_Listener;
        private string m_cURL;
        /// <summary>
        /// Body of the most recent request. The listener thread writes it, and the test reads it
        /// after the call has returned.
        /// </summary>
        public string m_cLastBody;

        public CommTests()
        {
            // A port between 18000 and 18999.
            int nPort = 18000 + new Random().Next(1000);
            m_cURL = "http://127.0.0.1:" + nPort + "/";
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(m_cURL);
            m_Listener.Start();
            // Answers every request with "Result:0 ", the HTTP method and the path with its query,
            // so tests can see exactly what was sent.
            Thread t = new Thread(delegate ()
            {
                // GetContext throws once Dispose stops the listener, which ends the loop quietly.
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = m_Listener.GetContext();
                        m_cLastBody = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        byte[] a = Encoding.UTF8.GetBytes("Result:0 " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
                        ctx.Response.OutputStream.Write(a, 0, a.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            // A background thread, so a blocked GetContext cannot keep the process alive.
            t.IsBackground = true;
            t.Start();
            // In these tests, two failures in a row lock requests for 60000 ms; Reset clears any
            // count left by earlier tests.
            Comm.SetRetryConfig(2, 60000);
            Comm.Reset();
        }

        public void Dispose()
        {
            m_Listener.Stop();
            // Restores 2 errors and a 180000 ms (three minute) lock, then clears the state, before
            // the next test in the collection runs.
            Comm.SetRetryConfig(2, 3 * 60 * 1000);
            Comm.Reset();
        }

        [Fact]
        public void ReadPageAndUploadFile()
        {
            string cData = "";
            Assert.False(Comm.ReadPage(m_cURL + "requests.php?action=x", 5000, ref cData), Comm.LastError);
            // The listener echoes the method and path, so the GET and its query are checked
            // exactly.
            Assert.Equal("Result:0 GET /requests.php?action=x", cData);

            string cFile = Path.GetTempFileName();
            File.WriteAllText(cFile, "<kml/>");
            NameValueCollection nvc = new NameValueCollection();
            nvc["username"] = "bob";
            nvc["action"] = "kml";
            Assert.False(Comm.UploadBinaryFile(cFile, m_cURL + "upload.php", nvc, 5000, ref cData), Comm.LastError);
            Assert.StartsWith("Result:0 POST", cData);
            // Form fields go out as multipart parts: name="…", a blank line, then the value. The
            // file content follows in the same body.
            Assert.Contains("name=\"username\"\r\n\r\nbob\r\n", m_cLastBody);
            Assert.Contains("name=\"action\"\r\n\r\nkml\r\n", m_cLastBody);
            Assert.Contains("<kml/>", m_cLastBody);
            File.Delete(cFile);
        }

        [Fact]
        public void FailuresInARowLockOutUntilReset()
        {
            string cData = "";
            string cDead = "http://127.0.0.1:1/";
            // Port 1 refuses the connection, giving the first and second failures in a row.
            Assert.True(Comm.ReadPage(cDead, 2000, ref cData));
            Assert.True(Comm.ReadPage(cDead, 2000, ref cData));
            // Locked now: even a good server is not asked.
            Assert.True(Comm.ReadPage(m_cURL, 2000, ref cData));
            Assert.Contains("disabled", Comm.LastError);
            // Reset lifts the lock at once, so the good server answers again.
            Comm.Reset();
            Assert.False(Comm.ReadPage(m_cURL, 2000, ref cData));

            // The lock ends once the time has passed; a success clears the count.
            Comm.SetRetryConfig(2, 300);
            // Two failures lock for 300 ms; after sleeping 400 ms the good server is asked again
            // and answers.
            Assert.True(Comm.ReadPage(cDead, 2000, ref cData));
            Assert.True(Comm.ReadPage(cDead, 2000, ref cData));
            Thread.Sleep(400);
            Assert.False(Comm.ReadPage(m_cURL, 2000, ref cData));
            // That success cleared the count, so this single failure does not lock, and the next
            // request goes through.
            Assert.True(Comm.ReadPage(cDead, 2000, ref cData));
            Assert.False(Comm.ReadPage(m_cURL, 2000, ref cData));
        }
    }
}
