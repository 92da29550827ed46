/*
 * Takes a value's integer part by formatting it in the given culture and parsing the text before
 * that culture's decimal separator; for 48.07038 this gives 48.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace GPS.Utils
{
    // Utility functions for the software
    public class Math
    {
        // Return the integer part of a decimal number
        public static int GetIntegerPart(double nValue, CultureInfo ci)
        {
            string cTemp = nValue.ToString(ci);
            string[] cArray = cTemp.Split(new string[] { ci.NumberFormat.NumberDecimalSeparator }, StringSplitOptions.None);
            return int.Parse(cArray[0], ci);
        }
    }
}
