/*
 * Chooses Persian or English from the current UI culture and gives the rest of setup matching text
 * and message-box layout.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Ixdavo.Setup
{
    public static class Lang
    {
        public static string Code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fa" ? "fa" : "en";

        /// <summary>
        /// Matches "fa" or "en" without regard to case, so "EN" gives "en", while "de" or null give
        /// null.
        /// </summary>
        public static string Parse(string code) => new[] { "fa", "en" }.FirstOrDefault(known => known == code?.ToLowerInvariant());

        public static string T(string persian, string english) => Code == "fa" ? persian : english;

        public static MessageBoxOptions BoxOptions => Code == "fa" ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
    }
}
