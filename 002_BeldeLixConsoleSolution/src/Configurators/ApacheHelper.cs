using System;
using System.IO;
using System.Text.RegularExpressions;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// The Apache web publication server of a host: its version, its port and its tuning in httpd.conf.
    /// </summary>
    public class ApacheHelper
    {
        private readonly ITrace _traceHelper;
        private readonly IAdxAdmin _adxAdmin;

        /// <summary>
        /// Helper working on the host of the admin client given.
        /// </summary>
        public ApacheHelper(ITrace pTrace, IAdxAdmin pAdxAdmin)
        {
            _traceHelper = pTrace;
            _adxAdmin = pAdxAdmin;
        }

        /// <summary>
        /// Asks the Apache of pstrApacheDir for its version (httpd -v, else apachectl -v on UNIX).
        /// pstrVersion gets the text after "Server version:", e.g. "Apache/2.4.57 (Unix)";
        /// pstrErrMsg gets the error output when no version is answered.
        /// </summary>
        public string GetApacheVersionDesc(out string pstrVersion, out string pstrErrMsg, string pstrApacheDir, string pstrSep)
        {
            pstrVersion = string.Empty;
            pstrErrMsg = string.Empty;
            string strHttpd = pstrApacheDir + pstrSep + "bin" + pstrSep + "httpd";
            string strCmd;
            if (_adxAdmin.Platform?.ToUpper() == ConfigCST.CST_UNIX)
            {
                strCmd = "\"" + strHttpd + "\" -v 2>/dev/null || httpd -v 2>/dev/null || apachectl -v";
            }
            else
            {
                strCmd = "\"" + strHttpd + ".exe\" -v";
            }
            string strStatus = _adxAdmin.AdxSadfsqCli.RunCmd(strCmd, out string strOut, out string strErr);
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            Match match = Regex.Match(strOut, @"Server version:\s*(.+)");
            if (match.Success)
            {
                pstrVersion = match.Groups[1].Value.Trim();
            }
            else
            {
                pstrErrMsg = string.IsNullOrWhiteSpace(strErr) ? "No Apache version answered by: " + strCmd : strErr.Trim();
            }
            return strStatus;
        }

        /// <summary>
        /// Service name of the Apache version described in pstrVersion ("Apache/2.4.57" gives "Apache2.4"),
        /// and its minor version in pnMinor; pstrName and pnMinor are kept when the version can't be read.
        /// </summary>
        public string GetApacheVersion(string pstrName, ref int pnMinor, string pstrVersion)
        {
            Match match = Regex.Match(pstrVersion ?? string.Empty, @"Apache/(\d+)\.(\d+)");
            if (!match.Success)
            {
                _traceHelper.Warning("Apache version not recognized in '" + pstrVersion + "' : '" + pstrName + "' is used.");
                return pstrName;
            }
            pnMinor = int.Parse(match.Groups[2].Value);
            return "Apache" + match.Groups[1].Value + "." + match.Groups[2].Value;
        }

        /// <summary>
        /// Port of the first Listen directive of the local copy of httpd.conf held in pstrLocalDir
        /// ("Listen 80", "Listen 0.0.0.0:8080", "Listen [::]:80 http"); "WNG_HTTP_PORT_NOT_FOUND" when there is none.
        /// </summary>
        public string FetchHttpPort(string pstrApacheDir, string pstrLocalDir)
        {
            string strConfFile = pstrLocalDir + Config.LocalPlatformSep + "httpd.conf";
            foreach (string strLine in File.ReadAllLines(strConfFile, ConfiguratorHelper.Codage_8859_1))
            {
                Match match = Regex.Match(strLine, @"^\s*Listen\s+(\S+)", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    string strAddress = match.Groups[1].Value;
                    string strPort = strAddress.Substring(strAddress.LastIndexOf(':') + 1);
                    _traceHelper.Info("Apache http port: " + strPort + ".");
                    return strPort;
                }
            }
            _traceHelper.Warning("No Listen directive in httpd.conf of " + pstrApacheDir + " : the http port is unknown. (LibAdm.ConfigureHttpServer)");
            return "WNG_HTTP_PORT_NOT_FOUND";
        }

        /// <summary>
        /// Appends the tuning of the multi-processing modules to the local httpd.conf, between the
        /// A_D_O_N_I_X_MPM_START and A_D_O_N_I_X_MPM_END marks that the cleaning of httpd.conf removes.
        /// Returns pbIsWarning, or true when the file can't be written.
        /// </summary>
        public bool ApacheAdvancedParams(string pstrLocalHttpdConfFile, bool pbIsWarning, IAdxComponent pApplication, string pstrBr)
        {
            string strBlock = pstrBr +
                "#A_D_O_N_I_X_MPM_START #" + pstrBr +
                "<IfModule mpm_winnt_module>" + pstrBr +
                "    ThreadsPerChild 450" + pstrBr +
                "    MaxConnectionsPerChild 0" + pstrBr +
                "</IfModule>" + pstrBr +
                "<IfModule mpm_prefork_module>" + pstrBr +
                "    StartServers 5" + pstrBr +
                "    MinSpareServers 5" + pstrBr +
                "    MaxSpareServers 10" + pstrBr +
                "    MaxRequestWorkers 250" + pstrBr +
                "    MaxConnectionsPerChild 0" + pstrBr +
                "</IfModule>" + pstrBr +
                "<IfModule mpm_worker_module>" + pstrBr +
                "    ServerLimit 16" + pstrBr +
                "    ThreadsPerChild 25" + pstrBr +
                "    MaxRequestWorkers 400" + pstrBr +
                "    MaxConnectionsPerChild 0" + pstrBr +
                "</IfModule>" + pstrBr +
                "<IfModule mpm_event_module>" + pstrBr +
                "    ServerLimit 16" + pstrBr +
                "    ThreadsPerChild 25" + pstrBr +
                "    MaxRequestWorkers 400" + pstrBr +
                "    MaxConnectionsPerChild 0" + pstrBr +
                "</IfModule>" + pstrBr +
                "#A_D_O_N_I_X_MPM_END #" + pstrBr;
            try
            {
                File.AppendAllText(pstrLocalHttpdConfFile, strBlock, ConfiguratorHelper.Codage_8859_1);
            }
            catch (IOException e)
            {
                _traceHelper.Warning("Could not add the MPM parameters of application " + pApplication.Name + " to httpd.conf : " + e.Message + ". (LibAdm.ConfigureHttpServer)");
                return true;
            }
            _traceHelper.Info("MPM parameters added to file httpd.conf. (LibAdm.ConfigureHttpServer)");
            return pbIsWarning;
        }
    }
}
