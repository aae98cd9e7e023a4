/*
 * Extension wrapper for string.IsNullOrWhiteSpace; a null receiver returns true.
 */
namespace System.Data.OscarClient
{
    internal static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
