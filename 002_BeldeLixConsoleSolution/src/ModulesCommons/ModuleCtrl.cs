using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using Newtonsoft.Json;

namespace BeldeLix.Console.ModulesCommons
{
    /// <summary>
    /// Base controller of a console module: the work on the hosts that its screens and configurators share.
    /// </summary>
    public class ModuleCtrl : UserControl
    {
        /// <summary>
        /// Registry view a .reg file is imported into on a Windows host.
        /// </summary>
        public enum Architecture
        {
            /// <summary>The view of the reg program (the host's own).</summary>
            ArchitecturePredef,
            /// <summary>The host's own view, then the 32-bit view too.</summary>
            ArchitecturePlus32b,
            /// <summary>The 32-bit view only.</summary>
            Arch32
        }

        /// <summary>
        /// Writes solution.xml and its JSON twin solution.json into the solution's ConfigPath on its admin server.
        /// </summary>
        public string SaveSolutionXmlAndJson(IAdxSolution padxSolution, Config pConfig)
        {
            string strServer = string.IsNullOrEmpty(padxSolution.AdxAdminServer) ? padxSolution.Server : padxSolution.AdxAdminServer;
            using (IAdxAdmin adxAdmin = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(strServer, pConfig), pConfig))
            {
                string strStatus = adxAdmin.Connect();
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    return strStatus;
                }
                XmlDocument xmlSolution = padxSolution.ToXml();
                string strPath = padxSolution.ConfigPath + adxAdmin.AdxSadfsqCli.PfSeparator;
                strStatus = adxAdmin.AdxSadfsqCli.PutFile(strPath + "solution.xml", GetXmlText(xmlSolution));
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    return strStatus;
                }
                return adxAdmin.AdxSadfsqCli.PutFile(strPath + "solution.json", JsonConvert.SerializeXmlNode(xmlSolution, Newtonsoft.Json.Formatting.Indented));
            }
        }

        /// <summary>
        /// Imports a .reg text into the registry of a Windows host: the text is put in the host's temp folder as pstrFileName and run by reg import.
        /// </summary>
        public string AdxRegistryImport(ISadFsq pSadFsq, string pstrRegContent, Architecture pArchitecture, Config pConfig, string pstrFileName)
        {
            string strRegFile = pSadFsq.AdxDirTmp + pSadFsq.PfSeparator + pstrFileName;
            string strStatus = pSadFsq.PutFile(strRegFile, pstrRegContent);
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            List<string> lstViews = new List<string>();
            if (pArchitecture != Architecture.Arch32)
            {
                lstViews.Add(string.Empty);
            }
            if (pArchitecture != Architecture.ArchitecturePredef)
            {
                lstViews.Add(" /reg:32");
            }
            foreach (string strView in lstViews)
            {
                strStatus = pSadFsq.RunCmd("reg import \"" + strRegFile + "\"" + strView, out _, out string strErr);
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    return strStatus;
                }
                if (!string.IsNullOrWhiteSpace(strErr))
                {
                    return strErr.Trim();
                }
            }
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Tells whether a value exists under a registry key of a Windows host (reg query); the errors of the query go into pFailureData.
        /// </summary>
        public string AdxTestRegistry(ISadFsq pSadFsq, List<string> pFailureData, string pstrKey, string pstrValueName, out bool pbExist, Config pConfig)
        {
            pbExist = false;
            string strStatus = pSadFsq.RunCmd("reg query \"" + pstrKey + "\" /v \"" + pstrValueName + "\"", out string strOut, out string strErr);
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                pFailureData.Add(strStatus);
                return strStatus;
            }
            pbExist = strOut.IndexOf(pstrValueName, System.StringComparison.OrdinalIgnoreCase) >= 0;
            if (!pbExist && !string.IsNullOrWhiteSpace(strErr))
            {
                // reg query answers an error when the key or the value is not there
                pFailureData.Add(strErr.Trim());
            }
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Indented text of an XML document, UTF-8 declaration included.
        /// </summary>
        private static string GetXmlText(XmlDocument pxmlDocument)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    pxmlDocument.Save(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
