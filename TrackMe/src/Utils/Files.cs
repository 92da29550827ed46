/*
 * File helpers: reading a text file's lines, appending dated lines to a log beside the program,
 * and scaling a picture down to a JPEG before it is uploaded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Utils
{
    public class Files
    {
        public static string[] ReadAllLines(string cFile, Encoding encoding)
        {
            return File.ReadAllLines(cFile, encoding);
        }

        public static void AddLog(string cFile, string cText)
        {
            using (StreamWriter writer = File.AppendText(Path.Combine(Generic.GetAppPath(), cFile)))
            {
                writer.WriteLine("[" + DateTime.Now.ToString() + "] " + cText);
            }
        }

        // Scales the picture to fit 640x480 and saves it as JPEG. Returns false on success.
        public static bool ResizeImage(string cSource, string cDest)
        {
            try
            {
                // Native code takes no backslash paths outside Windows.
                using (Bitmap oSource = new Bitmap(cSource.Replace('\\', Path.DirectorySeparatorChar)))
                {
                    double nScale = System.Math.Min(1.0, System.Math.Min(640.0 / oSource.Width, 480.0 / oSource.Height));
                    int nWidth = System.Math.Max(1, (int)(oSource.Width * nScale));
                    int nHeight = System.Math.Max(1, (int)(oSource.Height * nScale));
                    using (Bitmap oDest = new Bitmap(nWidth, nHeight))
                    {
                        using (Graphics g = Graphics.FromImage(oDest))
                        {
                            g.DrawImage(oSource, 0, 0, nWidth, nHeight);
                        }
                        oDest.Save(cDest.Replace('\\', Path.DirectorySeparatorChar), ImageFormat.Jpeg);
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
