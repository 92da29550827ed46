/*
 * Helpers shared by the forms: the program's folder, error messages, form colours, distances and units,
 * the position records read from the receiver, and the KML document made from stored positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace Utils
{
    public class Generic
    {
        public enum OfflineMode
        {
            FailureOnly = 0,
            Always = 1,
            Never = 2
        }

        public enum MeasurementUnit
        {
            Kilometers = 0,
            Miles = 1
        }

        public struct stGPSPosition
        {
            public string cGPSMessage;
            public DateTime dtOccurred;
            public double nLatitude;
            public double nLongitude;
            public double nAltitude;
            public double nSpeed;
        }

        /// <summary>
        /// A stored position with its extras. In GenerateKMLFile an nIcon of -1 gives no style
        /// link, and a trip name, comment or image URL that is null or empty is left out of the
        /// description.
        /// </summary>
        public struct stGPSPositionExtra
        {
            public stGPSPosition stBasic;
            public string cTripName;
            public int nIcon;
            public string cComments;
            public string cImageURL;
        }

        public static string GetAppPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static void ShowErrorMessage(string cMessage)
        {
            MessageBox.Show(cMessage, "TrackMe", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        // Buttons keep their own colours: the colour buttons of the configuration hold the chosen colours.
        public static void ChangeControlsBGColor(Control.ControlCollection aControls, Color color)
        {
            // Recurses into every control's children, a button's included, so controls nested in
            // panels take the colour while the buttons themselves do not.
            foreach (Control oControl in aControls)
            {
                if (!(oControl is Button))
                    oControl.BackColor = color;
                ChangeControlsBGColor(oControl.Controls, color);
            }
        }

        public static void ChangeControlsFGColor(Control.ControlCollection aControls, Color color)
        {
            foreach (Control oControl in aControls)
            {
                if (!(oControl is Button))
                    oControl.ForeColor = color;
                ChangeControlsFGColor(oControl.Controls, color);
            }
        }

        // Great-circle distance in meters between two points given in degrees.
        public static double DistanceTo(double nLat1, double nLon1, double nLat2, double nLon2)
        {
            double nRad = System.Math.PI / 180.0;
            // Haversine formula: the differences are taken in radians and nA is the squared
            // half-chord. With the Earth's mean radius of 6371000 m, one degree of latitude at
            // equal longitude gives nA ≈ 7.615e-5, an angle of 0.017453 rad and about 111195 m.
            double nDLat = (nLat2 - nLat1) * nRad;
            double nDLon = (nLon2 - nLon1) * nRad;
            double nA = System.Math.Sin(nDLat / 2) * System.Math.Sin(nDLat / 2)
                + System.Math.Cos(nLat1 * nRad) * System.Math.Cos(nLat2 * nRad) * System.Math.Sin(nDLon / 2) * System.Math.Sin(nDLon / 2);
            // Atan2 of both square roots stays accurate when nA is near 1, that is for nearly
            // opposite points.
            return 6371000.0 * 2 * System.Math.Atan2(System.Math.Sqrt(nA), System.Math.Sqrt(1 - nA));
        }

        public static double MilesToKilometers(double nMiles)
        {
            // International mile: 10 miles give 16.09344 km.
            return nMiles * 1.609344;
        }

        // A KML document with a style for each icon (EntryPair: icon ID, icon URL) and a placemark for each position.
        public static string GenerateKMLFile(List<stGPSPositionExtra> aPositions, ArrayList aIcons, string cUsername, CultureInfo ci)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
            sb.Append("<kml xmlns=\"http://earth.google.com/kml/2.1\">\r\n<Document>\r\n");
            sb.Append("<name>" + SecurityElement.Escape(cUsername) + "</name>\r\n");

            // Each icon becomes a shared style whose id is "icon" plus its key. The placemark's
            // styleUrl builds the same text from nIcon, so icon 3 is referenced as #icon3.
            foreach (EntryPair oIcon in aIcons)
            {
                sb.Append("<Style id=\"icon" + oIcon.nKey.ToString(ci) + "\"><IconStyle><Icon><href>" + SecurityElement.Escape(oIcon.cValue) + "</href></Icon></IconStyle></Style>\r\n");
            }

            foreach (stGPSPositionExtra stPos in aPositions)
            {
                string cTime = stPos.stBasic.dtOccurred.ToString("yyyy-MM-dd HH:mm:ss", ci);
                string cDescription = "Time: " + cTime;
                if (stPos.cTripName != null && stPos.cTripName != "")
                    cDescription += "<br/>Trip: " + stPos.cTripName;
                if (stPos.cComments != null && stPos.cComments != "")
                    cDescription += "<br/>" + stPos.cComments;
                if (stPos.cImageURL != null && stPos.cImageURL != "")
                    cDescription += "<br/><img src=\"" + stPos.cImageURL + "\"/>";

                // The placemark name is the time alone when the trip name is empty, and otherwise
                // the trip name, a space and the time, escaped for XML.
                sb.Append("<Placemark>\r\n<name>" + SecurityElement.Escape(stPos.cTripName == "" ? cTime : stPos.cTripName + " " + cTime) + "</name>\r\n");
                // In this custom pattern T is not a format letter, so it is copied as the
                // separator KML expects. No time-zone suffix is written.
                sb.Append("<TimeStamp><when>" + stPos.stBasic.dtOccurred.ToString("yyyy-MM-ddTHH:mm:ss", ci) + "</when></TimeStamp>\r\n");
                // The description goes in a CDATA section, so its br and img tags reach the viewer
                // as HTML without escaping.
                sb.Append("<description><![CDATA[" + cDescription + "]]></description>\r\n");
                if (stPos.nIcon != -1)
                    sb.Append("<styleUrl>#icon" + stPos.nIcon.ToString(ci) + "</styleUrl>\r\n");
                // KML orders coordinates as longitude, latitude, altitude. The commas between them
                // assume that ci writes numbers with a dot, as en-US does.
                sb.Append("<Point><coordinates>" + stPos.stBasic.nLongitude.ToString(ci) + "," + stPos.stBasic.nLatitude.ToString(ci) + "," + stPos.stBasic.nAltitude.ToString(ci) + "</coordinates></Point>\r\n");
                sb.Append("</Placemark>\r\n");
            }

            sb.Append("</Document>\r\n</kml>");
            return sb.ToString();
        }
    }
}
