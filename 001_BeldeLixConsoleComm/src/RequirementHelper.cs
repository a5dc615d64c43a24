using System;
using System.Collections.Generic;
using System.Linq;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Database versions and ODBC drivers that the solutions support.
    /// </summary>
    public static class RequirementHelper
    {
        /// <summary>
        /// An ODBC driver: its name in the ODBC settings and the file of its library.
        /// </summary>
        public class DriverVersion
        {
            /// <summary>
            /// Name of the driver, as ODBC lists it.
            /// </summary>
            public string DriverName { get; set; }

            /// <summary>
            /// Full path of the library of the driver.
            /// </summary>
            public string Filename { get; set; }
        }

        /// <summary>
        /// Modern SQL Server ODBC drivers, newest first: name and library file (in the system directory).
        /// </summary>
        private static readonly string[,] CST_SQL_ODBC_DRIVERS =
        {
            { "ODBC Driver 18 for SQL Server", "msodbcsql18.dll" },
            { "ODBC Driver 17 for SQL Server", "msodbcsql17.dll" },
            { "ODBC Driver 13 for SQL Server", "msodbcsql13.dll" },
            { "ODBC Driver 11 for SQL Server", "msodbcsql11.dll" },
            { "SQL Server Native Client 11.0", "sqlncli11.dll" }
        };

        /// <summary>
        /// Aurora PostgreSQL versions a database may have.
        /// </summary>
        public static IEnumerable<Version> GetRequiredAuroraVersions()
        {
            return new List<Version> { new Version(17, 0) };
        }

        /// <summary>
        /// Oracle versions a database may have, oldest first (11gR2, 12cR1, 12cR2, 19c).
        /// </summary>
        public static IEnumerable<Version> GetRequiredMinOracleVersions()
        {
            return new List<Version> { new Version(11, 2), new Version(12, 1), new Version(12, 2), new Version(19, 0) };
        }

        /// <summary>
        /// SQL Server versions, oldest first: public version (year) and internal version.
        /// </summary>
        public static Dictionary<int, Version> GetSQLVersions()
        {
            return new Dictionary<int, Version>
            {
                { 2014, new Version(12, 0) },
                { 2016, new Version(13, 0) },
                { 2017, new Version(14, 0) },
                { 2019, new Version(15, 0) },
                { 2022, new Version(16, 0) },
                { 2025, new Version(17, 0) }
            };
        }

        /// <summary>
        /// Internal version of a SQL Server public version (2019 gives 15.0); null when unknown.
        /// </summary>
        public static Version GetInternalSQLVersion(int pnPublicMajor)
        {
            Version version;
            return GetSQLVersions().TryGetValue(pnPublicMajor, out version) ? version : null;
        }

        /// <summary>
        /// Public version (year) of a SQL Server internal version (15 gives "2019"); the version itself when unknown.
        /// </summary>
        public static string GetPublicSQLVersion(Version pInternalVersion)
        {
            foreach (KeyValuePair<int, Version> sqlVersion in GetSQLVersions())
            {
                if (sqlVersion.Value.Major == pInternalVersion.Major)
                {
                    return sqlVersion.Key.ToString();
                }
            }
            return pInternalVersion.ToString();
        }

        /// <summary>
        /// True when the output of a "sqlplus" command shows a client version at least the oldest supported Oracle version.
        /// </summary>
        public static bool HasMinOracleVersion(string pstrCmdOut, ITrace pTrace)
        {
            Version version = ParseHelper.GetVersionFromString(pstrCmdOut, null);
            Version minVersion = GetRequiredMinOracleVersions().First();
            if (version == null)
            {
                pTrace.Error("No Oracle client version found in: " + pstrCmdOut);
                return false;
            }
            pTrace.Debug("Oracle client version " + version + " (minimum " + minVersion + ")");
            return version >= minVersion;
        }

        /// <summary>
        /// The SQL Server driver of every Windows host ("SQL Server", SQLSRV32.dll).
        /// </summary>
        public static DriverVersion GetLegacySQLOdbcDriver(string pstrWindir)
        {
            return new DriverVersion { DriverName = "SQL Server", Filename = pstrWindir + @"\system32\SQLSRV32.dll" };
        }

        /// <summary>
        /// Newest modern SQL Server ODBC driver installed on the host, null when there is none.
        /// Driver 18 encrypts by default, which only runtimes from R096 on can configure, so it is left out for older runtimes.
        /// </summary>
        public static DriverVersion GetBestSQLOdbcDriver(string pstrWindir, bool pbRuntimeR096, ISadFsq pSadFsq, ITrace pTrace)
        {
            for (int i = pbRuntimeR096 ? 0 : 1; i < CST_SQL_ODBC_DRIVERS.GetLength(0); i++)
            {
                string strFilename = pstrWindir + @"\system32\" + CST_SQL_ODBC_DRIVERS[i, 1];
                string strResult = pSadFsq.IsFileExistDos(strFilename);
                pTrace.Debug("SQL ODBC driver '" + CST_SQL_ODBC_DRIVERS[i, 0] + "' (" + strFilename + "): " + strResult);
                if (strResult == AdxServer.CST_RESPONSE_OK)
                {
                    return new DriverVersion { DriverName = CST_SQL_ODBC_DRIVERS[i, 0], Filename = strFilename };
                }
            }
            return null;
        }
    }
}
