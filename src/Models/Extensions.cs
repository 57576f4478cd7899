using System;
using System.Globalization;

namespace SoldaNex.Models 
{
    public static class Extensions
    {
        /// <summary>
        /// To the on off string.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <returns>System.String.</returns>
        public static string ToOnOffString(this bool value)
        {
            return value ? "On" : "Off";
        }

        /// <summary>
        /// Converts the string to a double.
        /// </summary>
        /// <param name="double_string">The double_string.</param>
        /// <returns>System.Double.</returns>
        public static double ConvertStringToDouble(this string double_string)
        {
            // Spaces and leading zeros in signs and exponents are removed before parsing, e.g.
            // "1.5E+003" becomes "1.5E3" and "-05" becomes "-5". Parsing uses the invariant
            // culture that files are written in.
            return Convert.ToDouble(double_string.Trim().Replace(" ", "").Replace("-0", "-").Replace("+00", "").Replace("+0", ""), CultureInfo.InvariantCulture);
        }
    }
}
