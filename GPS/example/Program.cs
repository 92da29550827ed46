/*
 * Example for the GPS library: GPSExample <port number> <baud rate>
 * Starts GPS.Gps on COM<port>: and prints each location and device state change until it is ended
 * (Ctrl+C). Gps checks the connection with a Windows Forms timer, so a message loop runs.
 */
using System;
using System.Windows.Forms;
using GPS;

namespace GPSExample
{
    static class Program
    {
        static int Main(string[] aArgs)
        {
            if (aArgs.Length < 2)
            {
                Console.WriteLine("Usage: GPSExample <port number> <baud rate>");
                return 2;
            }

            Gps oGps = new Gps();
            oGps.SetPort(int.Parse(aArgs[0]));
            oGps.SetBaudRate(int.Parse(aArgs[1]));
            oGps.LocationChanged += new LocationChangedEventHandler(OnLocationChanged);
            oGps.DeviceStateChanged += new DeviceStateChangedEventHandler(OnDeviceStateChanged);

            if (oGps.Start())
            {
                Console.WriteLine("Error: " + oGps.LastError);
                return 1;
            }
            Console.WriteLine("Reading " + oGps.PortName + " (Ctrl+C ends)");

            Console.CancelKeyPress += delegate { oGps.Stop(); Application.Exit(); };
            Application.Run();
            return 0;
        }

        private static void OnLocationChanged(object sender, LocationChangedEventArgs args)
        {
            stLocation loc = args.Location.Copy();
            Console.WriteLine("Lat " + loc.nLatitude + " Lon " + loc.nLongitude + " Alt " + loc.nAltitude
                + " Sats " + loc.satellites + " Fix " + loc.fixType + " Speed " + loc.nSpeed + " m/s Heading " + loc.nAngle
                + " Status " + loc.GPRMCStatus);
        }

        private static void OnDeviceStateChanged(object sender, DeviceStateChangedEventArgs args)
        {
            Console.WriteLine("Device state: " + args.Status);
        }
    }
}
