using System;
using System.IO;
using System.Text.RegularExpressions;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Parsing of versions and paths, and reading of embedded resources.
    /// </summary>
    public static class ParseHelper
    {
        /// <summary>
        /// First version-like number of a text: 1 to 4 dotted numbers ("R096.3.12", "Release 19.0.0.0.0", "...\150\Tools").
        /// </summary>
        private static readonly Regex CST_VERSION_REGEX = new Regex(@"\d+(\.\d+){0,3}");

        /// <summary>
        /// Version found in a text ("R099" gives 99.0, "V12.0.31" gives 12.0.31); null when there is none.
        /// </summary>
        public static Version ExtractVersion(string pstrText)
        {
            return GetVersionFromString(pstrText, null);
        }

        /// <summary>
        /// Version matched in a text by the regex (by default the first version-like number); null when there is none.
        /// </summary>
        public static Version GetVersionFromString(string pstrText, Regex pRegex)
        {
            if (string.IsNullOrEmpty(pstrText))
            {
                return null;
            }
            Match match = (pRegex ?? CST_VERSION_REGEX).Match(pstrText);
            if (!match.Success)
            {
                return null;
            }
            string strVersion = match.Value;
            if (strVersion.IndexOf('.') < 0)
            {
                strVersion += ".0";
            }
            Version version;
            return Version.TryParse(strVersion, out version) ? version : null;
        }

        /// <summary>
        /// True when the path is absolute on Windows ("C:\..", "\\server\..") or on Unix ("/..").
        /// </summary>
        public static bool IsAbsolutePath(string pstrPath)
        {
            return !string.IsNullOrEmpty(pstrPath) && Regex.IsMatch(pstrPath, @"^([A-Za-z]:[\\/]|[\\/])");
        }

        /// <summary>
        /// Release name of a version, without its patch levels: "R096.3.12" gives "R096"; empty when there is no version.
        /// </summary>
        public static string GetMajorX3Version(string pstrVersion)
        {
            Version version = ExtractVersion(pstrVersion);
            return version == null ? string.Empty : "R" + version.Major.ToString("D3");
        }

        /// <summary>
        /// Text of a resource embedded in the assembly of the anchor type.
        /// </summary>
        public static string ReadResource(Type pAnchor, string pstrManifestName)
        {
            return ReadResource(pAnchor, pstrManifestName, false);
        }

        /// <summary>
        /// Text of a resource embedded in the assembly of the anchor type; with pbUnixLineEnds, its line breaks become "\n" (shell scripts).
        /// </summary>
        public static string ReadResource(Type pAnchor, string pstrManifestName, bool pbUnixLineEnds)
        {
            Stream stream = pAnchor.Assembly.GetManifestResourceStream(pstrManifestName);
            if (stream == null)
            {
                throw new FileNotFoundException("Resource " + pstrManifestName + " not found in " + pAnchor.Assembly.GetName().Name);
            }
            string strContent;
            using (StreamReader reader = new StreamReader(stream))
            {
                strContent = reader.ReadToEnd();
            }
            return pbUnixLineEnds ? strContent.Replace("\r\n", "\n") : strContent;
        }
    }
}
