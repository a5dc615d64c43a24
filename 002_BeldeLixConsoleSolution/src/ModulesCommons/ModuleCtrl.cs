using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Solution;
using BeldeLix.Console.Traces;
using Newtonsoft.Json;

namespace BeldeLix.Console.ModulesCommons
{
    /// <summary>
    /// Base controller of a console module: the work on the hosts that its screens and configurators share.
    /// </summary>
    public class ModuleCtrl
    {
        /// <summary>The console hosting the module.</summary>
        protected IConsole _console;

        /// <summary>Settings of the module.</summary>
        protected Config _cfgConfig;

        /// <summary>Texts of the module.</summary>
        protected IText _textHelper;

        /// <summary>Trace of the module.</summary>
        public ITrace TraceHelper { get; set; }

        /// <summary>Gives the console's list of solutions (set by the module's controller).</summary>
        public static Func<CAdxSolutionList> getSolutionListDelegate;

        /// <summary>
        /// Controller with no module (the configurators only use its work on the hosts).
        /// </summary>
        public ModuleCtrl()
        {
        }

        /// <summary>
        /// Controller of a module: its console is the one of the scope pane.
        /// </summary>
        public ModuleCtrl(ModuleSolution pModuleSolution, SolutionScopePane pScopePane, Config pConfig)
        {
            _console = pScopePane.Console;
            _cfgConfig = pConfig;
            TraceHelper = pConfig.MODULETRACE;
            _textHelper = ResourceHelper.GetText(pConfig);
        }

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
        /// Logs in to the admin server of a host with the port and account set on pServer; the platform of the host
        /// is then set on pServer. False, with an error in the trace and the status bar, when the host refuses.
        /// </summary>
        public bool LoadServer(IServer pServer, Config pConfig)
        {
            using (IAdxAdmin adxAdmin = ClientBuilder.NewAdxAdmin(pServer, pConfig))
            {
                string strStatus = adxAdmin.Connect();
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error(ResourceHelper.GetText(pConfig).GetText("errCantOpenServer") + " " + pServer.GetHostName() + ":" + pServer.GetPort() + " - " + strStatus);
                    _console?.SetStatusText(ResourceHelper.GetText(pConfig).GetText("errCantOpenServer") + " " + pServer.GetHostName());
                    return false;
                }
                pServer.Platform = adxAdmin.Platform;
            }
            return true;
        }

        /// <summary>
        /// Null for a null or blank text, else the text.
        /// </summary>
        public string NullOrValue(string pstrValue)
        {
            return string.IsNullOrWhiteSpace(pstrValue) ? null : pstrValue;
        }

        /// <summary>
        /// Reads the components installed on a host (its adxinstalls.xml); false, with an error in the trace, when it can't.
        /// </summary>
        public bool LoadAdxInstall(ref CAdxInstall padxInstall, IServer pServer)
        {
            using (IAdxAdmin adxAdmin = ClientBuilder.NewAdxAdmin(pServer, _cfgConfig))
            {
                string strStatus = adxAdmin.Connect();
                if (strStatus == AdxServer.CST_RESPONSE_OK)
                {
                    strStatus = adxAdmin.GetAdxInstall(out padxInstall);
                }
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Cannot read the components installed on " + pServer.GetHostName() + " - " + strStatus);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a component into the components installed on its host (the entry of the same name, family and type).
        /// </summary>
        public void UpdateAdxInstalls(IAdxComponent pComponent)
        {
            using (IAdxAdmin adxAdmin = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(pComponent.ServerName, _cfgConfig), _cfgConfig))
            {
                string strStatus = adxAdmin.Connect();
                CAdxInstall adxInstall = null;
                if (strStatus == AdxServer.CST_RESPONSE_OK)
                {
                    strStatus = adxAdmin.GetAdxInstall(out adxInstall);
                }
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Cannot read the components installed on " + pComponent.ServerName + " - " + strStatus);
                    return;
                }
                IAdxComponent compInstalled = FindComponent(adxInstall, pComponent);
                if (compInstalled == null)
                {
                    TraceHelper.Warning("Component " + pComponent.Name + " is not installed on " + pComponent.ServerName);
                    return;
                }
                compInstalled.FromXml(pComponent.ToXml());
                strStatus = adxAdmin.SetAdxInstall(adxInstall);
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Cannot write the components installed on " + pComponent.ServerName + " - " + strStatus);
                }
            }
        }

        /// <summary>
        /// Takes the version of a component from its host: a version that differs is set on the component and its change
        /// is appended to pstrDiffVersions. With pbShowError, a host that can't be read is also shown to the user.
        /// </summary>
        public void GetComponentVersion(IAdxComponent pComponent, ref string pstrDiffVersions, bool pbShowError, Config pConfig)
        {
            CAdxInstall adxInstall = null;
            if (!LoadAdxInstall(ref adxInstall, ServerProvider.GetServer(pComponent.ServerName, pConfig)))
            {
                if (pbShowError)
                {
                    SolutionHelper.ShowError("Cannot read the version of " + pComponent.Name + " on " + pComponent.ServerName, pComponent.Name, TraceHelper);
                }
                return;
            }
            IAdxComponent compInstalled = FindComponent(adxInstall, pComponent);
            if (compInstalled != null && compInstalled.Version != pComponent.Version)
            {
                pstrDiffVersions += pComponent.Family + " " + pComponent.Name + ": " + pComponent.Version + " -> " + compInstalled.Version + Config.LocalPlatformBr;
                pComponent.Version = compInstalled.Version;
            }
        }

        private static IAdxComponent FindComponent(CAdxInstall padxInstall, IAdxComponent pComponent)
        {
            foreach (IAdxComponent component in padxInstall.Components)
            {
                if (component.Name == pComponent.Name && component.Family == pComponent.Family && component.Type == pComponent.Type)
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// Names of the sub-keys of a key of HKEY_LOCAL_MACHINE of a Windows host (reg query); plstSubKeys gets a new list.
        /// </summary>
        public string GetRegistrySubKeys(ISadFsq pSadFsq, string pstrKey, ref List<string> plstSubKeys)
        {
            plstSubKeys = new List<string>();
            string strFullKey = CST_HKLM + pstrKey;
            string strStatus = RunRegQuery(pSadFsq, "reg query \"" + strFullKey + "\"", out string strOut);
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            foreach (string strLine in strOut.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (strLine.StartsWith(strFullKey + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    plstSubKeys.Add(strLine.Substring(strFullKey.Length + 1).Trim());
                }
            }
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Data of a value of a key of HKEY_LOCAL_MACHINE of a Windows host (reg query); plstValues gets a new list.
        /// </summary>
        public string GetRegistryValue(ISadFsq pSadFsq, string pstrKey, string pstrName, ref List<string> plstValues)
        {
            plstValues = new List<string>();
            return AdxReadRegistry(pSadFsq, plstValues, CST_HKLM + pstrKey, pstrName);
        }

        /// <summary>
        /// Adds to plstDest the data of a value of a registry key of a Windows host (full key name, reg query).
        /// </summary>
        public string AdxReadRegistry(ISadFsq pSadFsq, List<string> plstDest, string pstrFullKey, string pstrName)
        {
            string strStatus = RunRegQuery(pSadFsq, "reg query \"" + pstrFullKey + "\" /v \"" + pstrName + "\"", out string strOut);
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            foreach (Match match in Regex.Matches(strOut, @"^\s+(.+?)\s+REG_\w+\s+(.*?)\s*$", RegexOptions.Multiline))
            {
                if (match.Groups[1].Value.Equals(pstrName, StringComparison.OrdinalIgnoreCase))
                {
                    plstDest.Add(match.Groups[2].Value);
                }
            }
            return AdxServer.CST_RESPONSE_OK;
        }

        private const string CST_HKLM = @"HKEY_LOCAL_MACHINE\";

        /// <summary>
        /// Runs a reg query; a query that fails answers its error output.
        /// </summary>
        private static string RunRegQuery(ISadFsq pSadFsq, string pstrCmd, out string pstrOut)
        {
            string strStatus = pSadFsq.RunCmd(pstrCmd, out pstrOut, out string strErr);
            if (strStatus == AdxServer.CST_RESPONSE_OK && string.IsNullOrWhiteSpace(pstrOut) && !string.IsNullOrWhiteSpace(strErr))
            {
                strStatus = strErr.Trim();
            }
            return strStatus;
        }

        /// <summary>
        /// ODBC tools folders of SQL Server on a host (the folders holding bin/sqlcmd, binn\sqlcmd.exe); null without a client.
        /// </summary>
        public List<string> GetODBCToolsDirectory(ISadFsq pSadFsq)
        {
            return GetProgramHomes(pSadFsq, "ls -d /opt/mssql-tools*/bin/sqlcmd 2>/dev/null; which sqlcmd 2>/dev/null", "/bin/sqlcmd",
                "where sqlcmd.exe", @"\binn\sqlcmd.exe");
        }

        /// <summary>
        /// ODBC tools folder of a version of the SQL Server ODBC driver on a host (pstrDbVer "17" reads ...\ODBC\170\Tools\ClientSetup
        /// on Windows); on UNIX the first folder holding bin/sqlcmd.
        /// </summary>
        public string GetODBCToolsDirectory(string pstrDbVer, ISadFsq pSadFsq)
        {
            if (pSadFsq.Platform == ConfigCST.CST_UNIX)
            {
                List<string> lstFolders = GetODBCToolsDirectory(pSadFsq);
                return lstFolders.Count > 0 ? lstFolders[0] : null;
            }
            List<string> lstPaths = new List<string>();
            AdxReadRegistry(pSadFsq, lstPaths, CST_HKLM + @"SOFTWARE\Microsoft\Microsoft SQL Server\Client SDK\ODBC\" + pstrDbVer + @"0\Tools\ClientSetup", "Path");
            return lstPaths.Count > 0 ? lstPaths[0].TrimEnd('\\') : null;
        }

        /// <summary>
        /// PostgreSQL client folders of a host (the folders holding bin/psql, bin\psql.exe); null without a client.
        /// </summary>
        public List<string> GetODBCToolsAuroraPsqlDirectory(ISadFsq pSadFsq)
        {
            return GetProgramHomes(pSadFsq, "ls -d /usr/lib/postgresql/*/bin/psql /usr/pgsql-*/bin/psql 2>/dev/null; which psql 2>/dev/null", "/bin/psql",
                "where psql.exe", @"\bin\psql.exe");
        }

        /// <summary>
        /// Apache folders of a host (the folders holding bin/httpd, bin\httpd.exe), each one as its own label in ptblValues.
        /// </summary>
        public string ApachedirList(ISadFsq pSadFsq, Hashtable ptblValues, Config pConfig)
        {
            List<string> lstFolders = GetProgramHomes(pSadFsq, "ls -d /usr/local/apache2/bin/httpd /opt/*/bin/httpd 2>/dev/null; which httpd 2>/dev/null", "/bin/httpd",
                "where httpd.exe", @"\bin\httpd.exe");
            if (lstFolders == null)
            {
                return ResourceHelper.GetText(pConfig).GetText("errCantOpenServer");
            }
            foreach (string strFolder in lstFolders)
            {
                ptblValues[strFolder] = strFolder;
            }
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Folders above the program paths that a command lists on a host (pstrTail is cut from each path that ends with it).
        /// </summary>
        private static List<string> GetProgramHomes(ISadFsq pSadFsq, string pstrUnixCmd, string pstrUnixTail, string pstrWinCmd, string pstrWinTail)
        {
            if (pSadFsq == null)
            {
                return null;
            }
            bool bUnix = pSadFsq.Platform == ConfigCST.CST_UNIX;
            string strTail = bUnix ? pstrUnixTail : pstrWinTail;
            List<string> lstFolders = new List<string>();
            if (pSadFsq.RunCmd(bUnix ? pstrUnixCmd : pstrWinCmd, out string strOut, out _) != AdxServer.CST_RESPONSE_OK)
            {
                return lstFolders;
            }
            foreach (string strLine in strOut.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string strPath = strLine.Trim();
                if (strPath.EndsWith(strTail, StringComparison.OrdinalIgnoreCase))
                {
                    string strFolder = strPath.Substring(0, strPath.Length - strTail.Length);
                    if (!lstFolders.Contains(strFolder))
                    {
                        lstFolders.Add(strFolder);
                    }
                }
            }
            return lstFolders;
        }

        /// <summary>
        /// Default choices of a parameter of a dictionary: the datatype that its param names, under pstrPrefix/datatypes.
        /// </summary>
        public XmlNode GetDatatypeForParam(XmlDocument pxmlDocDico, string pstrPrefix, XmlNode pxmlNodeParam, string pstrNodeId, Config pConfig)
        {
            XmlNode xmlType = pxmlDocDico.SelectSingleNode(pstrPrefix + "/params/param[@id='" + pstrNodeId + "']/datatype");
            return xmlType == null ? null : pxmlDocDico.SelectSingleNode(pstrPrefix + "/datatypes/datatype[@id='" + xmlType.InnerText + "']");
        }

        /// <summary>
        /// Choices of the Apache folder: the Apache folders of the parameter's host (ApachedirList).
        /// </summary>
        public XmlNode GetDatatypeForParamApachedir(XmlDocument pxmlDocDico, string pstrPrefix, XmlNode pxmlNodeParam, string pstrNodeId, Config pConfig)
        {
            IServer server = ServerProvider.GetServer(pxmlNodeParam.SelectSingleNode("./servername").InnerText, pConfig);
            if (!LoadServer(server, pConfig))
            {
                return null;
            }
            _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));
            Hashtable tblValues = new Hashtable();
            using (ISadFsq sadFsq = ClientBuilder.NewSadfsq(server, pConfig))
            {
                sadFsq.Connect();
                ApachedirList(sadFsq, tblValues, pConfig);
            }
            _console.FastDialog.CloseAlert();
            string strLang = _textHelper.GetLang().ToLower();
            XmlDocument xmlValues = new XmlDocument();
            xmlValues.LoadXml("<datatype><type>ME</type></datatype>");
            foreach (DictionaryEntry entry in tblValues)
            {
                XmlElement option = xmlValues.CreateElement("option");
                option.SetAttribute("value", (string)entry.Value);
                option.AppendChild(xmlValues.CreateElement(strLang)).InnerText = (string)entry.Key;
                xmlValues.DocumentElement.AppendChild(option);
            }
            return xmlValues.DocumentElement;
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
