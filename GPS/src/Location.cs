/*
 * Holds the latest decoded receiver state and carries it to location listeners. Position and
 * motion values are boxed objects, so null marks a field the receiver sent empty.
 */
using System;

namespace GPS
{
    // Class that stores the status of a GPS fix
    // GPS location class, stores information about the 
    // current gps lock
    public class stLocation
    {
        public object nLatitude;
        public object nLongitude;

        // Other information
        public object nAltitude;
        public object nSpeed; // In METERS PER SECOND
        public object nAngle;

        public int satellites;
        public FixTypes fixType;

        /// <summary>
        /// Returns a field-by-field snapshot; because the parser reassigns these fields rather than
        /// altering them, a copy keeps its values while the shared instance goes on changing.
        /// </summary>
        public stLocation Copy()
        {
            stLocation c = new stLocation();
            c.nAltitude = nAltitude;
            c.nLatitude = nLatitude;
            c.nLongitude = nLongitude;
            c.fixType = fixType;
            c.satellites = satellites;

            c.nSpeed = nSpeed;
            c.GPRMCStatus = GPRMCStatus;

            c.nAngle = nAngle;
            return c;
        }

        /// <summary>
        /// Stays "V" until an RMC sentence sets it from its status field.
        /// </summary>
        public string GPRMCStatus = "V";
    }

    public class LocationChangedEventArgs : System.EventArgs
    {
        private stLocation location;
        /// <summary>
        /// Keeps the reference it is given, not a copy.
        /// </summary>
        public LocationChangedEventArgs(stLocation location)
        {
            this.location = location;
        }

        public stLocation Location
        {
            get
            {
                return location;
            }
        }
    }
}
