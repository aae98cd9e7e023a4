using System.Text.RegularExpressions;

namespace System.Data.OscarClient
{
    internal static class ServerVersionExtensions
    {
        private static readonly Regex VersionRegex = new Regex(@"\d+(\.\d+){1,3}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Extracts the version number from the text of <c>SELECT VERSION()</c>, for example
        /// "5.7.0" from "Oscar 5.7.0 on x86_64". Text without one is returned unchanged.
        /// </summary>
        internal static string ExtractServerVersion(this string value)
        {
            if (value == null)
            {
                return null;
            }
            Match match = VersionRegex.Match(value);
            return match.Success ? match.Value : value;
        }
    }
}
