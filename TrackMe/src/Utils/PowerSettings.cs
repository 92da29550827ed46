/*
 * Keeps the device awake while tracking and turns the screen off, through the Windows Mobile power API
 * in coredll.dll. Each method returns false on success and true on error.
 */
using System;
using System.Runtime.InteropServices;

namespace Utils
{
    public class PowerSettings
    {
        private const int PPN_UNATTENDEDMODE = 3;
        private const int POWER_STATE_IDLE = 0x00100000;
        private const int POWER_FORCE = 0x1000;

        [DllImport("coredll.dll")]
        private static extern int PowerPolicyNotify(int dwMessage, int dwData);

        [DllImport("coredll.dll")]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        public static bool DisableDeviceSleep()
        {
            try
            {
                return PowerPolicyNotify(PPN_UNATTENDEDMODE, 1) == 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static bool EnableDeviceSleep()
        {
            try
            {
                return PowerPolicyNotify(PPN_UNATTENDEDMODE, 0) == 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static bool PowerOff()
        {
            try
            {
                return SetSystemPowerState(null, POWER_STATE_IDLE, POWER_FORCE) != 0;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
