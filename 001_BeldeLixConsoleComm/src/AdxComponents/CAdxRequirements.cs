using System;
using System.Collections.Generic;
using System.Xml;
using BeldeLix.Console.Comm;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// Requirements of a component by runtime version, read from its dictionary:
    /// &lt;requirements&gt;&lt;requirement runtime="R096.2"&gt;&lt;oracleversion&gt;19.3&lt;/oracleversion&gt;&lt;powershellminversion&gt;7.2&lt;/powershellminversion&gt;
    /// &lt;powershellmodules&gt;SqlServer&lt;/powershellmodules&gt;&lt;powershellmodulesminversion&gt;21.1&lt;/powershellmodulesminversion&gt;&lt;/requirement&gt;...&lt;/requirements&gt;
    /// under the dictionary's root.
    /// </summary>
    public class CAdxRequirements
    {
        private readonly List<CAdxRequirement> _lstRequirements = new List<CAdxRequirement>();

        /// <summary>
        /// Adds the requirements of a dictionary (/*/requirements/requirement); versions are read as ParseHelper.ExtractVersion reads them.
        /// </summary>
        public void LoadRequirements(XmlDocument pxmlDictionary)
        {
            foreach (XmlElement requirement in pxmlDictionary.SelectNodes("/*/requirements/requirement"))
            {
                _lstRequirements.Add(new CAdxRequirement
                {
                    RuntimeVersion = ParseHelper.ExtractVersion(requirement.GetAttribute("runtime")),
                    OracleVersion = ParseHelper.ExtractVersion(requirement["oracleversion"]?.InnerText),
                    PowershellMinVersion = ParseHelper.ExtractVersion(requirement["powershellminversion"]?.InnerText),
                    PowershellModules = requirement["powershellmodules"]?.InnerText,
                    PowershellModulesMinVersion = ParseHelper.ExtractVersion(requirement["powershellmodulesminversion"]?.InnerText)
                });
            }
        }

        /// <summary>
        /// Requirement of the highest runtime version not above the given one; null when none applies.
        /// </summary>
        public CAdxRequirement GetRequirement(Version pRuntimeVersion)
        {
            CAdxRequirement best = null;
            foreach (CAdxRequirement requirement in _lstRequirements)
            {
                if (pRuntimeVersion != null && requirement.RuntimeVersion != null && requirement.RuntimeVersion <= pRuntimeVersion
                    && (best == null || requirement.RuntimeVersion > best.RuntimeVersion))
                {
                    best = requirement;
                }
            }
            return best;
        }
    }
}
