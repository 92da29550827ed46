/*
 * Entry point that records an en-US culture and a required database number, then runs the main
 * form until it closes.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

using System.Reflection;

namespace TrackMe
{
	static class Program
	{
        public static CultureInfo m_ci;
		public static FormMain g_Main;
		public static int g_nRequiredDB;

		[MTAThread]
		static void Main()
		{
            m_ci = new CultureInfo("en-US");

			System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			g_nRequiredDB = ver.Build;

			g_Main = new FormMain();
			Application.Run(g_Main);
		}
	}
}
