namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Basic-style string functions; a null string counts as an empty one.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Upper-case copy of the string.
        /// </summary>
        public static string UCase(string pstrValue)
        {
            return (pstrValue ?? string.Empty).ToUpperInvariant();
        }

        /// <summary>
        /// Lower-case copy of the string.
        /// </summary>
        public static string LCase(string pstrValue)
        {
            return (pstrValue ?? string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// The first pnLength characters, or the whole string when it is shorter.
        /// </summary>
        public static string Left(string pstrValue, int pnLength)
        {
            string strValue = pstrValue ?? string.Empty;
            return pnLength >= strValue.Length ? strValue : strValue.Substring(0, pnLength);
        }

        /// <summary>
        /// The last pnLength characters, or the whole string when it is shorter.
        /// </summary>
        public static string Right(string pstrValue, int pnLength)
        {
            string strValue = pstrValue ?? string.Empty;
            return pnLength >= strValue.Length ? strValue : strValue.Substring(strValue.Length - pnLength);
        }

        /// <summary>
        /// Number of characters of the string.
        /// </summary>
        public static int Len(string pstrValue)
        {
            return pstrValue?.Length ?? 0;
        }

        /// <summary>
        /// The string without its leading and trailing blanks.
        /// </summary>
        public static string Trim(string pstrValue)
        {
            return (pstrValue ?? string.Empty).Trim();
        }

        /// <summary>
        /// 0-based position of pstrSearched in the string, -1 when absent.
        /// </summary>
        public static int IndexOfStr(string pstrValue, string pstrSearched)
        {
            return (pstrValue ?? string.Empty).IndexOf(pstrSearched, System.StringComparison.Ordinal);
        }
    }
}
