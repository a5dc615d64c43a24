using System;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// What a component needs on its host from a given runtime version on.
    /// </summary>
    public class CAdxRequirement
    {
        /// <summary>Runtime version from which the requirement applies.</summary>
        public Version RuntimeVersion { get; set; }

        /// <summary>Lowest Oracle server version.</summary>
        public Version OracleVersion { get; set; }

        /// <summary>Lowest PowerShell version.</summary>
        public Version PowershellMinVersion { get; set; }

        /// <summary>PowerShell module that the database scripts need (SqlServer...).</summary>
        public string PowershellModules { get; set; }

        /// <summary>Lowest version of that PowerShell module.</summary>
        public Version PowershellModulesMinVersion { get; set; }
    }
}
