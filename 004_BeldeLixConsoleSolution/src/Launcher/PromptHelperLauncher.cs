using System.Collections.Generic;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution;

namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Lists of the prompt mode: solutions, folders and components, shown as tables.
    /// </summary>
    public static class PromptHelperLauncher
    {
        private const int CST_COLUMN_WIDTH = 20;

        /// <summary>
        /// Shows one row of a table, one column per value.
        /// </summary>
        public static void WriteTable(string[] pColumns)
        {
            string strRow = string.Empty;
            foreach (string strColumn in pColumns)
            {
                strRow += (strColumn ?? string.Empty).PadRight(CST_COLUMN_WIDTH) + " ";
            }
            PromptHelper.ShowPromptDefault(strRow.TrimEnd());
        }

        /// <summary>
        /// The components of the family pstrFamily installed on a host.
        /// </summary>
        public static List<IAdxComponent> GetListComponents(CAdxInstall pInstall, string pstrFamily)
        {
            List<IAdxComponent> lstComponents = new List<IAdxComponent>();
            foreach (IAdxComponent component in pInstall.Components)
            {
                if (string.Equals(component.Family, pstrFamily, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    lstComponents.Add(component);
                }
            }
            return lstComponents;
        }

        /// <summary>
        /// The components of the family pstrFamily installed on a host that are configured (ACTIVE) or in the status pStatus.
        /// </summary>
        public static List<IAdxComponent> GetListComponents(CAdxInstall pInstall, string pstrFamily, CAdxComponentStatus pStatus)
        {
            return GetListComponents(pInstall, pstrFamily).FindAll(p => p.Status == CAdxComponentStatus.ACTIVE || p.Status == pStatus);
        }

        /// <summary>
        /// Shows the solutions of a list (name, label, type) and returns their names.
        /// </summary>
        public static List<string> ShowSolutionFolders(CAdxSolutionList pSolutions, Config pConfig)
        {
            List<string> lstNames = new List<string>();
            foreach (IAdxSolution solution in pSolutions.SolutionsValues)
            {
                lstNames.Add(solution.Name);
                WriteTable(new[] { solution.Name, solution.Label, solution.Type });
            }
            return lstNames;
        }

        /// <summary>
        /// Shows the folders of a solution, read from its application host.
        /// </summary>
        public static void ShowSolutionFolders(IAdxSolution pSolution, SolutionCtrl pSolutionCtrl, Config pConfig)
        {
            XmlNodeList lstFolders = pSolutionCtrl.LoadFoldersListFromAdxAdmin(pSolution, pConfig)?.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER");
            if (lstFolders == null || lstFolders.Count == 0)
            {
                PromptHelper.ShowPromptInfo("No folder");
                return;
            }
            foreach (XmlNode node in lstFolders)
            {
                WriteTable(new[] { node.Attributes["ID"]?.InnerText, node["ORIGINE"]?.InnerText, (node["NEWVER"] ?? node["VERSION"])?.InnerText,
                    node["RELEASE"]?.InnerText, node["UPDATE"]?.InnerText, node["LANGS"]?.InnerText });
            }
        }

        /// <summary>
        /// Names of the folders of a solution, read from its application host.
        /// </summary>
        public static List<string> ListExistingFolders(IAdxSolution pSolution, SolutionCtrl pSolutionCtrl, Config pConfig)
        {
            List<string> lstNames = new List<string>();
            XmlNodeList lstFolders = pSolutionCtrl.LoadFoldersListFromAdxAdmin(pSolution, pConfig)?.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER");
            if (lstFolders != null)
            {
                foreach (XmlNode node in lstFolders)
                {
                    lstNames.Add(node.Attributes["ID"]?.InnerText);
                }
            }
            return lstNames;
        }
    }
}
