/*
 * Configures and unconfigures the Apache server that publishes a solution over HTTP, and drops the
 * main runtime. ConfigureHttpServer and UnconfigureHttpServer follow the same path: detect the
 * Apache version to get the service name, find httpd.conf on the remote server, download it to a
 * local temp copy with a .bak backup, strip the solution's alias block and any MPM block with
 * CleanHttpConf, then upload the result and restart Apache through RestartApache. Configuration
 * also adds a new alias and optional MPM settings before uploading, and writes the alias, port,
 * URL and BO entries back into the application component XML. DeleteMainRuntime launches a
 * RuntimeConfigurator in drop mode and turns the statuses in its progress XML into an OK, warning
 * or error code.
 */
using System;
using System.Xml;
using System.Resources;
using BeldeLix.Console.Traces;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using System.IO;
using System.Diagnostics;
using System.Security.Permissions;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Runtime.InteropServices;
using Path = System.IO.Path;
using File = System.IO.File;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using static BeldeLix.Console.Comm.Client.AdxServer;
using System.Windows.Forms;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        #region Methods

        #region Http server
        /// <summary> Update http.conf to add the alias to Lornetro_<solution.name>. </summary>
        /// <example>Apache\conf\httpd.conf is updated with the following lines:
        /// #A_D_O_N_I_X_Solution_Alias_START : MySolution #
        /// Alias /Lornetro_MySolution C:\LornetroBasix\Lornetro_MySolution>
        /// Order allow,deny
        /// Allow from all
        /// AllowOverride None
        /// </Directory>
        /// #A_D_O_N_I_X_Solution_Alias_END : MySolution #
        /// </example>
        private string ConfigureHttpServer()
        {
            // Local working copy of httpd.conf: the remote file is downloaded here, edited in
            // place by CleanHttpConf, AddApacheAlias and ApacheAdvancedParams, then uploaded back.
            string LocalHttpdConfFile = GetLocalTempScriptPath(true) + Config.LocalPlatformSep + "httpd.conf";

            // Defaults used when the version lookup fails; GetApacheVersion may replace both, and
            // sV ends up as the service name passed to RestartApache while iN goes to
            // AddApacheAlias.
            string sV = "Apache2";
            int iN = 4;
            bool bIsWarning = false;
            // added for industrialisation
            IAdxComponent BoServer = null;     // Apache BO Server
            string SysBoProxy = null;                       // BO Proxy that will be configured in solution.json
            // The APPLICATION component is loaded from the current application XML so its typed
            // getters (mpm_config, useapache and so on) read the settings being applied.
            IAdxComponent AdxAppliComp_Server = CAdxComponentFactory.GetAdxComponentFromType("APPLICATION", true, Cfg);
            AdxAppliComp_Server.FromXml(XmlComposantApplication);
            ApacheHelper LibApache = new ApacheHelper(TraceHelper, AdxAdmSolution);
            string sStatut = LibApache.GetApacheVersionDesc(out string Version, out string ErrMsg, ApacheDir, AdxAdmSolution.AdxSadfsqCli.PfSeparator);
            // A failed version lookup is only a warning: the defaults stay in place, the method
            // carries on, and the final result becomes WNG_CONFIGURE_HTTP instead of OK.
            if (sStatut != CST_RESPONSE_OK || !string.IsNullOrEmpty(ErrMsg))
            {
                string messages = "Error while retrieving Apache version '" + sV + "' on " +
                    AdxAdmSolution.AdxSadfsqCli.GetHostName() + " : " + sStatut + ". (LibAdm.ConfigureHttpServer)" +
                    Config.LocalPlatformBr + ErrMsg;
                TraceHelper.Warning(messages);
                bIsWarning = true;
            }
            else
            {
                sV = LibApache.GetApacheVersion(sV, ref iN, Version);
            }

            // Line separator for the lines that AddApacheAlias and ApacheAdvancedParams write: LF
            // on UNIX, CRLF on any other platform, including when RuntimePlatform is null.
            string sSep = RuntimePlatform?.ToUpper() == "UNIX" ? "\n" : "\r\n";

            // The trailing separator is trimmed so the joins below do not double it, e.g.
            // "/opt/apache/" becomes "/opt/apache" and then "/opt/apache/conf/httpd.conf".
            if (ApacheDir.EndsWith(AdxAdmSolution.PfSeparator))
            {
                ApacheDir = ApacheDir.Substring(0, ApacheDir.Length - 1);
            }
            string RemoteHttpdConfFile = ApacheDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "conf" + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "httpd.conf";
            sStatut = AdxAdmSolution.AdxSadfsqCli.IsFileExist(RemoteHttpdConfFile);
            // conf/httpd.conf is tried first, then httpd.conf directly under ApacheDir; if neither
            // exists the method returns before anything is downloaded or changed.
            if (sStatut != CST_RESPONSE_OK)
            {
                RemoteHttpdConfFile = ApacheDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "httpd.conf";
                sStatut = AdxAdmSolution.AdxSadfsqCli.IsFileExist(RemoteHttpdConfFile);
                if (sStatut != CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Could not find file " + RemoteHttpdConfFile + " : " + sStatut + ". (LibAdm.ConfigureHttpServer)");
                    return "WNG_CANT_CONFIGURE_HTTP";
                }

            }

            // From here on all edits happen on the local copy; the remote file is only replaced by
            // the upload further down.
            sStatut = AdxAdmSolution.AdxSadfsqCli.GetFile(RemoteHttpdConfFile, LocalHttpdConfFile);

            if (sStatut != CST_RESPONSE_OK)
            {
                TraceHelper.Error("Could not read file " + RemoteHttpdConfFile + " : " + sStatut + ". (LibAdm.ConfigureHttpServer)");
                return "WNG_CANT_CONFIGURE_HTTP";
            }

            TraceHelper.Info("File " + RemoteHttpdConfFile + " retrieved.");

            // Back up the previous configuration file httpd.conf
            string LocalHttpdConfFileBak = LocalHttpdConfFile + ".bak";
            // The backup is overwritten on each run and holds the file exactly as downloaded,
            // before any edit.
            File.Copy(LocalHttpdConfFile, LocalHttpdConfFileBak, true);

            // HTTP_PORT : it's the port parameter in httpd.conf
            // search value corresponding to the httpd.conf Listen instruction
            HttpPort = LibApache.FetchHttpPort(ApacheDir, GetLocalTempScriptPath(false));
            // FetchHttpPort reports failure by returning a code starting with WNG_ instead of a
            // port number; the method stops before any upload, so the remote file is unchanged.
            if (HttpPort.StartsWith("WNG_"))
            {
                return "WNG_CANT_CONFIGURE_HTTP";
            }

            // Read before CleanHttpConf strips the old MPM block; it decides whether
            // ApacheAdvancedParams writes a new one after the alias.
            bool boolHttpAdvParam = AdxAppliComp_Server.GetBoolValue("application.http.mpm_config");



            // HTTP_ALIAS : it's the name of the alias for the solution.name, it must be unique.
            // browse http.conf and check if the alias Lornetro_xxxx is already defined
            //  -> If yes, it is replaced
            //  -> If no, a new alias is created
            bool CAST = CleanHttpConf(LocalHttpdConfFile, ref bIsWarning, AdxAppliComp_Server);

            // True means a start marker for this solution had no end marker, so the local copy has
            // lost everything after that start line; returning here keeps that truncated file from
            // being uploaded.
            if (CAST)
            {
                TraceHelper.Error("Could not find end of section #A_D_O_N_I_X_Solution_Alias_END : " + SolutionName + " # (LibAdm.ConfigureHttpServer)" + Config.LocalPlatformBr);
                return "WNG_CANT_CONFIGURE_HTTP";
            }

            string AliasDesc = null;
            // When the solution is dropped, the old alias block is removed and none is added, so
            // the upload only deletes it; AliasDesc and BoServer then stay null, which skips the
            // manual-edit hints and clears the BO nodes.
            if (!DropSolution)
            {
                // AddApacheAlias appends the new alias block to the local file, returns its text
                // for the manual-edit hints below, and may set BoServer through the ref argument.
                AliasDesc = AddApacheAlias(LocalHttpdConfFile, iN, ref BoServer, sSep);
            }

            if (boolHttpAdvParam)
            {
                // ApacheAdvancedParams returns the updated warning flag rather than a status code.
                bIsWarning = LibApache.ApacheAdvancedParams(LocalHttpdConfFile, bIsWarning, AdxAppliComp_Server, sSep);
            }

            // Upload the file and after update the application configuration file
            sStatut = AdxAdmSolution.AdxSadfsqCli.CopyFile(LocalHttpdConfFile, RemoteHttpdConfFile); 
            // On UNIX as a non-root user, the upload is retried by copying to the runtime temp
            // directory and then running cp with the elevated flag; only the status of that cp
            // decides the outcome. On other platforms, or as root, the status is still that of the
            // first CopyFile.
            if (sStatut != CST_RESPONSE_OK) 
            {
                string RemoteHttpd_TMP = GetX3RuntimeTmpDir("/")+"/httpd.conf";
                if (RuntimePlatform?.ToUpper() == "UNIX" && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                {
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                    sStatut = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(LocalHttpdConfFile, RemoteHttpd_TMP);
                    // QuoteUnixArg keeps each path a single shell word even when it contains
                    // spaces or single quotes.
                    sStatut = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("cp " + QuoteUnixArg(RemoteHttpd_TMP) + " " + QuoteUnixArg(RemoteHttpdConfFile), true, out string cmdOut, out string cmdErr);
                }
                
                if(sStatut != CST_RESPONSE_OK )
                {
                    TraceHelper.Error("Error when sending file " + RemoteHttpdConfFile + " on application server " +
                        AdxAdmSolution.AdxSadfsqCli.GetHostName() + ": " + sStatut + ". (LibAdm.ConfigureHttpServer)");
                
                    // The manual instructions only make sense when an alias was built, so with
                    // DropSolution the user just gets the error.
                    if (!string.IsNullOrEmpty(AliasDesc))
                    {
                        TraceHelper.Warning("Apache configuration file '" + RemoteHttpdConfFile + "' couldn't be saved on server " +
                            AdxAdmSolution.AdxSadfsqCli.GetHostName());
                        TraceHelper.Warning("You can edit this file manually and add the following lines: ");
                        TraceHelper.Warning(AliasDesc);
                        TraceHelper.Warning("Please restart the httpd service after editing the configuration file");
                        // The component XML still records the alias, port and URL that the manual
                        // edit would produce, even though the file could not be saved; the BO
                        // nodes are not touched on this path.
                        XmlComposantApplication.SelectSingleNode("/module/application.http.alias").InnerText = HttpAlias;
                        XmlComposantApplication.SelectSingleNode("/module/application.http.port").InnerText = HttpPort;
                        XmlComposantApplication.SelectSingleNode("/module/application.http.url").InnerText = AdxAdmSolution.GetHostName() + ":" + HttpPort + HttpAlias;
                        if (RuntimePlatform?.ToUpper() == "UNIX")
                        {
                            TraceHelper.Warning("sudo systemctl restart httpd");
                        }
                    }
                    return "WNG_CANT_CONFIGURE_HTTP";
                }
            }

            // BoServer is non-null only when AddApacheAlias set it; otherwise both BO nodes are
            // emptied. Missing nodes are created under the document element first, since
            // SelectSingleNode would return null and setting InnerText on it would throw.
            if (BoServer != null)
            {
                if (XmlComposantApplication.SelectSingleNode("/module/application.bo.proxypass") == null)
                {
                    XmlComposantApplication.DocumentElement.AppendChild(XmlComposantApplication.CreateElement("application.bo.proxypass"));
                }
                XmlComposantApplication.SelectSingleNode("/module/application.bo.proxypass").InnerText = SysBoProxy;

                if (XmlComposantApplication.SelectSingleNode("/module/application.bo.systeme") == null)
                {
                    XmlComposantApplication.DocumentElement.AppendChild(XmlComposantApplication.CreateElement("application.bo.systeme"));
                }
                // For example ServerName "bosrv" and busobj.cms.port "6400" give "bosrv:6400".
                XmlComposantApplication.SelectSingleNode("/module/application.bo.systeme").InnerText = BoServer.ServerName + ":" + BoServer.GetStringValue("busobj.cms.port");
            }
            else
            {
                if (XmlComposantApplication.SelectSingleNode("/module/application.bo.proxypass") == null)
                {
                    XmlComposantApplication.DocumentElement.AppendChild(XmlComposantApplication.CreateElement("application.bo.proxypass"));
                }
                XmlComposantApplication.SelectSingleNode("/module/application.bo.proxypass").InnerText = string.Empty;

                if (XmlComposantApplication.SelectSingleNode("/module/application.bo.systeme") == null)
                {
                    XmlComposantApplication.DocumentElement.AppendChild(XmlComposantApplication.CreateElement("application.bo.systeme"));
                }
                XmlComposantApplication.SelectSingleNode("/module/application.bo.systeme").InnerText = string.Empty;
            }

            // Unlike the BO nodes, these three nodes are expected to exist already; a missing one
            // makes SelectSingleNode return null and the assignment throw NullReferenceException.
            XmlComposantApplication.SelectSingleNode("/module/application.http.alias").InnerText = HttpAlias;
            XmlComposantApplication.SelectSingleNode("/module/application.http.port").InnerText = HttpPort;
            // For example, HttpPort 8080 and HttpAlias /Lornetro_Demo give host:8080/Lornetro_Demo.
            XmlComposantApplication.SelectSingleNode("/module/application.http.url").InnerText = AdxAdmSolution.GetHostName() + ":" + HttpPort + HttpAlias;

            // RestartApache returns true on success; a failed restart only downgrades the result
            // to a warning, since the new file is already on the server.
            if (!RestartApache(sV))
            {
                bIsWarning = true;
            }

            if (!bIsWarning)
            {
                TraceHelper.Info("Apache web publication server configured with success.");
                // The check URL is built from "/Lornetro_" and SolutionName directly, not from
                // HttpAlias.
                TraceHelper.Info("Check the url http://" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ":" + HttpPort + "/Lornetro_" + SolutionName + "/solution.json");
                return CST_RESPONSE_OK;
            }
            else
            {
                TraceHelper.Info("Apache web publication server configured with warnings. (LibAdm.ConfigureHttpServer)");
                return "WNG_CONFIGURE_HTTP";
            }
        }

        /// <summary>
        /// Removes the solution's alias block and any MPM block from the remote httpd.conf and
        /// restarts Apache, following the same steps as ConfigureHttpServer but without adding
        /// content or updating the component XML. Returns CST_RESPONSE_OK, WNG_UNCONFIGURE_HTTP or
        /// WNG_CANT_UNCONFIGURE_HTTP.
        /// </summary>
        private string UnconfigureHttpServer()
        {
            string LocalHttpdConfFile = GetLocalTempScriptPath(false) + Config.LocalPlatformSep + "httpd.conf";
            
            string sV = "Apache2";
            int iN = 4;
            bool bIsWarning = false;
            // added for industrialisation
            IAdxComponent AdxAppliComp_Server = CAdxComponentFactory.GetAdxComponentFromType("APPLICATION", true, Cfg);
            AdxAppliComp_Server.FromXml(XmlComposantApplication);
            ApacheHelper LibApache = new ApacheHelper(TraceHelper, AdxAdmSolution);
            // With no Apache directory nothing can be edited; the result depends on useapache:
            // true gives a warning, false gives OK because Apache was never expected to be
            // configured.
            if (string.IsNullOrEmpty(ApacheDir))
            {
                string message = "Apache directory hasn't been configured. Http unconfiguration skipped. " + Config.LocalPlatformBr +
                    "Parameter application.http.apachedir: " + (string.IsNullOrEmpty(AdxAppliComp_Server.GetStringValue("application.http.apachedir")) ? "empty" : AdxAppliComp_Server.GetStringValue("application.http.apachedir")) +
                    ", application.http.useapache: " + AdxAppliComp_Server.GetStringValue("application.http.useapache") + Config.LocalPlatformBr;
                if (AdxAppliComp_Server.GetBoolValue("application.http.useapache"))
                {
                    TraceHelper.Warning(message);
                    return "WNG_UNCONFIGURE_HTTP";
                }
                else
                {
                    TraceHelper.Info(message);
                    return CST_RESPONSE_OK;
                }
            }

            string sStatut = LibApache.GetApacheVersionDesc(out string Version, out string ErrMsg, ApacheDir, AdxAdmSolution.AdxSadfsqCli.PfSeparator);
            // As in ConfigureHttpServer, a failed version lookup keeps the defaults and only turns
            // the final result into a warning.
            if (sStatut != CST_RESPONSE_OK || !string.IsNullOrEmpty(ErrMsg))
            {
                string messages = "Error while retrieving Apache version " + sV + " on " +
                    AdxAdmSolution.AdxSadfsqCli.GetHostName() + " : " + sStatut + ". (LibAdm.ConfigureHttpServer)" +
                    Config.LocalPlatformBr + ErrMsg;
                TraceHelper.Warning(messages);
                bIsWarning = true;

            }
            else
            {
                sV = LibApache.GetApacheVersion(sV, ref iN, Version);
            }


            // Update http.conf file
            if (ApacheDir.EndsWith(AdxAdmSolution.PfSeparator))
            {
                ApacheDir = ApacheDir.Substring(0, ApacheDir.Length - 1);
            }
            string RemoteHttpdConfFile = ApacheDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "conf" + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "httpd.conf";
            sStatut = AdxAdmSolution.AdxSadfsqCli.IsFileExist(RemoteHttpdConfFile);
            // Same lookup order as in ConfigureHttpServer: conf/httpd.conf first, then httpd.conf
            // at the root of ApacheDir.
            if (sStatut != CST_RESPONSE_OK)
            {
                RemoteHttpdConfFile = ApacheDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "httpd.conf";
                sStatut = AdxAdmSolution.AdxSadfsqCli.IsFileExist(RemoteHttpdConfFile);
                if (sStatut != CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Could not find file " + RemoteHttpdConfFile + " : " + sStatut + ". (LibAdm.UnconfigureHttpServer)");
                    return "WNG_CANT_UNCONFIGURE_HTTP";
                }
            }
            sStatut = AdxAdmSolution.AdxSadfsqCli.GetFile(RemoteHttpdConfFile, LocalHttpdConfFile);
            if (sStatut != CST_RESPONSE_OK)
            {
                TraceHelper.Error("Could not read file " + RemoteHttpdConfFile + " : " + sStatut + ". (LibAdm.UnconfigureHttpServer)");
                return "WNG_CANT_UNCONFIGURE_HTTP";
            }

            TraceHelper.Info("File " + RemoteHttpdConfFile + " retrieved.");

            // Back up the previous configuration file httpd.conf
            string LocalHttpdConfFileBak = LocalHttpdConfFile + ".bak";
            File.Copy(LocalHttpdConfFile, LocalHttpdConfFileBak, true);

            // Remove section for alias
            bool CAST = CleanHttpConf(LocalHttpdConfFile, ref bIsWarning, AdxAppliComp_Server);

            // The truncated local file is not uploaded, so the remote httpd.conf stays as it was.
            if (CAST)
            {
                TraceHelper.Error("Could not find end of section #A_D_O_N_I_X_Solution_Alias_END : " + SolutionName + " # (LibAdm.UnconfigureHttpServer)" + Config.LocalPlatformBr);
                return "WNG_CANT_UNCONFIGURE_HTTP";
            }

            // Upload the file and after update the application configuration file
            sStatut = AdxAdmSolution.AdxSadfsqCli.CopyFile(LocalHttpdConfFile, RemoteHttpdConfFile); 
            // Same retry as in ConfigureHttpServer: on UNIX as non-root the file goes to the
            // runtime temp directory and is then copied into place with the elevated flag.
            if (sStatut != CST_RESPONSE_OK)
            {
                string RemoteHttpd_TMP = GetX3RuntimeTmpDir("/") + "/httpd.conf";
                if (RuntimePlatform?.ToUpper() == "UNIX" && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))

                {
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                    sStatut = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(LocalHttpdConfFile, RemoteHttpd_TMP);
                    sStatut = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("cp " + QuoteUnixArg(RemoteHttpd_TMP) + " " + QuoteUnixArg(RemoteHttpdConfFile), true, out string cmdOut, out string cmdErr);
                }
                if (sStatut != CST_RESPONSE_OK) 
                {
                    TraceHelper.Error("Error when sending file " + RemoteHttpdConfFile + " on application server " +
                        AdxAdmSolution.AdxSadfsqCli.GetHostName() + ": " + sStatut + ". (LibAdm.UnconfigureHttpServer)");
                    TraceHelper.Warning("Apache configuration file '" + RemoteHttpdConfFile + "' couldn't be saved on server " +
                        AdxAdmSolution.AdxSadfsqCli.GetHostName() );
                    // The manual source differs by platform: on UNIX the copy already placed in
                    // the server's temp directory, elsewhere the edited local file.
                    if (RuntimePlatform?.ToUpper() == "UNIX")
                    {
                        TraceHelper.Warning("You can copy the file manually from " + RemoteHttpd_TMP + " to " + RemoteHttpdConfFile + " with the following command: ");
                        TraceHelper.Warning("sudo cp " + RemoteHttpd_TMP + " " + RemoteHttpdConfFile);
                    }
                    else
                    {
                        TraceHelper.Warning("You can copy the file manually from " + LocalHttpdConfFile + " to " + RemoteHttpdConfFile);
                    }
                    TraceHelper.Warning("Please restart the httpd service after editing the configuration file");
                    if (RuntimePlatform?.ToUpper() == "UNIX")
                    {
                        TraceHelper.Warning("sudo systemctl restart httpd");
                    }
                    return "WNG_CANT_UNCONFIGURE_HTTP";
                }
            }
            // A failed restart only downgrades the result to a warning, since the cleaned file is
            // already on the server.
            if (!RestartApache(sV))
            {
                bIsWarning = true;
            }

            if (!bIsWarning)
            {
                TraceHelper.Info("Apache web publication server unconfigured with success.");
                return CST_RESPONSE_OK;
            }
            else
            {
                TraceHelper.Info("Apache web publication server unconfigured with warnings. (LibAdm.UnconfigureHttpServer)");
                return "WNG_UNCONFIGURE_HTTP";
            }
        }

        /// <summary>
        /// Rewrites the local file in place, dropping the lines from this solution's alias START
        /// marker through its END marker and every line from any MPM_START to the next MPM_END;
        /// each end marker line is written as an empty line. Returns true when a START marker had
        /// no END before end of file.
        /// </summary>
        private bool CleanHttpConf(string localHttpdConfFile, ref bool isWarning, IAdxComponent adxAppliComp)
        {
            // The original is moved aside to .tmp and deleted, so the writer, although opened in
            // append mode, starts from an empty file.
            File.Copy(localHttpdConfFile, localHttpdConfFile + ".tmp", true);
            File.Delete(localHttpdConfFile);
            bool Delete = false;
            using (StreamReader sw = new StreamReader(localHttpdConfFile + ".tmp", Codage_8859_1))
            {
                using (StreamWriter sw_http_nouv = new StreamWriter(localHttpdConfFile, true, Codage_8859_1))
                {
                    bool boolMPMParam = false;
                    // Peek returns -1 only at end of stream, so the loop reads every line,
                    // including a final one without a line break.
                    while (sw.Peek() != -1) //file not finished
                    {
                        string Li_http = sw.ReadLine();
                        // Substring match on the exact marker text and solution name; blocks for
                        // other solutions are kept.
                        if (Li_http.IndexOf("#A_D_O_N_I_X_Solution_Alias_START : " + SolutionName + " #") != -1)
                        {
                            Delete = true;
                        }
                        if (Li_http.IndexOf("A_D_O_N_I_X_MPM_START") != -1)
                        {
                            boolMPMParam = true;
                        }
                        // The END marker counts only inside an open block; an END for this
                        // solution without a START is written through unchanged. A matched END
                        // line is blanked, so the block START, Alias, END leaves one empty line
                        // behind.
                        if (Delete && Li_http.IndexOf("#A_D_O_N_I_X_Solution_Alias_END : " + SolutionName + " #") != -1)
                        {
                            Delete = false;
                            Li_http = string.Empty;
                        }
                        // MPM_END is blanked whenever it appears, even with no MPM_START before
                        // it.
                        if (Li_http.IndexOf("A_D_O_N_I_X_MPM_END") != -1)
                        {
                            boolMPMParam = false;
                            Li_http = string.Empty;
                        }
                        if (!Delete && !boolMPMParam)
                        {
                            // ReadLine strips the original line endings, so every written line
                            // ends with the remote platform's PfBreakRow; a file with CRLF endings
                            // comes out with LF endings when PfBreakRow is LF.
                            sw_http_nouv.Write(Li_http+ AdxAdmSolution.AdxSadfsqCli.PfBreakRow);
                        }

                    }
                }
            }
            File.Delete(localHttpdConfFile + ".tmp");
            // Delete is still true only when end of file was reached inside an alias block, in
            // which case every line after its START was dropped.
            return Delete;
        }

        /// <summary>
        /// Despite the local name, true means success: it starts true and is set to false on each
        /// failed step, and callers treat false as a warning. A platform other than WIN32, WIN64 or
        /// UNIX runs nothing and returns true.
        /// </summary>
        private bool RestartApache(string wServiceName)
        {
            bool bIsWarning = true;

            switch (RuntimePlatform?.ToUpper())
            {
                // Windows restarts by stopping and then starting the service; a failed stop is
                // recorded but the start is still attempted.
                case "WIN32":
                case "WIN64":
                    // Stop Apache
                    string wCmd = "net stop " + QuoteWindowsArg(wServiceName);
                    string cmdOut; string cmdErr;
                    string sStatut = AdxAdmSolution.AdxSadfsqCli.RunCmd(wCmd, out cmdOut, out cmdErr);
                    if (sStatut != CST_RESPONSE_OK || cmdErr != string.Empty)
                    {
                        TraceHelper.Warning("Error while stopping MS Windows service '" + wServiceName + "' on  " +
                            AdxAdmSolution.AdxSadfsqCli.GetHostName() + " : " +
                            sStatut + ". (LibAdm.ConfigureHttpServer)" +
                            Config.LocalPlatformBr + cmdErr);
                        // Dont stop for stopping
                        bIsWarning = false;
                    }
                    else
                    {
                        TraceHelper.Info("MS Microsoft Service '" + wServiceName + "' stopped on " +
                            AdxAdmSolution.AdxSadfsqCli.GetHostName() + ". ");
                    }

                    // Start Apache
                    wCmd = "net start " + QuoteWindowsArg(wServiceName);
                    sStatut = AdxAdmSolution.AdxSadfsqCli.RunCmd(wCmd, out cmdOut, out cmdErr);
                    if (sStatut != CST_RESPONSE_OK || !string.IsNullOrEmpty(cmdErr))
                    {
                        TraceHelper.Warning("Error while starting MS Windows service '" + wServiceName + "' on  " +
                            AdxAdmSolution.AdxSadfsqCli.GetHostName() + " : " +
                            sStatut + ". (LibAdm.ConfigureHttpServer)" +
                            Config.LocalPlatformBr + cmdErr);
                        
                        // Matches the French and English texts of the invalid-service error and
                        // suggests installing the service; the suggested command always names
                        // 'Apache2.4', whatever wServiceName is.
                        if (cmdErr.Contains("Le nom de service n'est pas valide") || cmdErr.Contains("The service name is invalid"))
                        {
                            TraceHelper.Warning("Apache service '" + wServiceName + "' is not valid or not installed. " +
                                Config.LocalPlatformBr + "To create Apache service 'Apache2.4', launch: " +
                               Config.LocalPlatformBr + " " + ApacheDir + "\\bin\\httpd.exe -k install -n \"Apache2.4\"");
                        }
                        bIsWarning = false;
                        break;
                    }
                    TraceHelper.Info("MS Windows Service '" + wServiceName + "' started on " +
                        AdxAdmSolution.AdxSadfsqCli.GetHostName() + ". ");
                    

                    break;
                // On UNIX wServiceName appears only in messages; the command always restarts the
                // httpd unit, first without and then with the elevated flag.
                case "UNIX":
                    // systemctl restart httpd
                    string wUnixCmd = "systemctl restart httpd";
                    sStatut = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wUnixCmd, false, out cmdOut, out cmdErr);
                    if (sStatut != CST_RESPONSE_OK || !string.IsNullOrEmpty(cmdErr))
                    {
                        TraceHelper.Warning(cmdErr);
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                        sStatut = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wUnixCmd, true, out cmdOut, out cmdErr);
                        if (sStatut != CST_RESPONSE_OK || !string.IsNullOrEmpty(cmdErr))
                        {
                            TraceHelper.Debug("Command failed: " + wUnixCmd + "  Error: " + cmdErr);
                            TraceHelper.Warning("Error while restart service " + wServiceName + " : " +
                                sStatut + ". (LibAdm.ConfigureHttpServer)" +
                                Config.LocalPlatformBr + cmdErr);
                            TraceHelper.Warning("Apache server listener should be restarted manually on " +
                                AdxAdmSolution.AdxSadfsqCli.GetHostName() + ". " +
                                Config.LocalPlatformBr + "ex: '" + wUnixCmd + "' ");
                            bIsWarning = false;
                        }
                    }
                    // Reached after either attempt, so the success message appears whether the
                    // first run or the retry worked.
                    if (sStatut == CST_RESPONSE_OK && string.IsNullOrEmpty(cmdErr))
                    {
                        TraceHelper.Info("Service '" + wServiceName + "' restarted on " +
                            AdxAdmSolution.AdxSadfsqCli.GetHostName() + ".");
                    }
                    break;
            }
            return bIsWarning;
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' so the shell
        /// sees one literal word, e.g. it's becomes 'it'\''s'; null gives ''.
        /// </summary>
        private static string QuoteUnixArg(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Strips embedded double quotes and wraps the rest in double quotes, e.g. Apache2.4
        /// becomes "Apache2.4" and a"b becomes "ab"; null gives "".
        /// </summary>
        private static string QuoteWindowsArg(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }
        #endregion Http server


        #region DropRuntime main
        /// <summary>Drop the main runtime</summary>
        private string DeleteMainRuntime()
        {
            RuntimeConfigurator LibRuntimeServer;
            // For example RuntimeServer "srv1" and X3RuntimeName "RT" give
            // <temp>\Components\srv1_RT_MAIN.
            string LocalTempDir = ResourceHelper.GetTempDirectory(Cfg) + Config.LocalPlatformSep + "Components" + Config.LocalPlatformSep + RuntimeServer + "_" + X3RuntimeName + "_MAIN";

            // The directory is always left empty: one left over from a previous run is deleted and
            // recreated.
            if (!Directory.Exists(LocalTempDir))
            {
                Directory.CreateDirectory(LocalTempDir);
            }
            else
            {
                Directory.Delete(LocalTempDir, true);
                Directory.CreateDirectory(LocalTempDir);
            }

            try
            {
                // get execution io folder server name
                string RuntimeFolderServerName = XmlComposantRuntime.SelectSingleNode("module/component.runtime.servername").InnerText;
                // Sets the shared FolderRuntimeServer field, whose host, port and credentials are
                // passed to the drop configurator.
                FolderRuntimeServer = ServerProvider.GetServer(RuntimeFolderServerName, Cfg);

                // The positions are fixed: the /MAIN and /DROP flags, then host, port, the user and
                // password, the runtime name and the solution name.
                string[] startingParams = new string[8] { "/MAIN", "/DROP", FolderRuntimeServer.GetHostName(), FolderRuntimeServer.GetPort(), FolderRuntimeServer.GetUser(), FolderRuntimeServer.GetPwd(), X3RuntimeName, SolutionName };
                LibRuntimeServer = new RuntimeConfigurator(AdxSolution, XmlComposantRuntime, XmlComposantApplication, startingParams, Ctrl, Cfg);
                // The handler is attached before launch so the configurator's trace lines are
                // relayed while it runs.
                LibRuntimeServer.ConfiguratorTrace.TraceWrited += MonitorRuntimeTrace;
                TraceHelper.Info("Execution order of runtime " + X3RuntimeName + " deletion ok. (LibAdm.DeleteMainRuntime)");
                LibRuntimeServer.LaunchConfigurator();
            }
            catch (Exception)
            {
                // Any exception from the server lookup, the configurator construction or the
                // launch ends here with an error code; the exception itself is not logged.
                TraceHelper.Error("Error in execution order of runtime " + X3RuntimeName + " deletion. (LibAdm.DeleteMainRuntime)");
                return "ERR_ON_MAIN_RUNTIME_INSTALL";
            }

            // Read the progress file (onlines)
            string MsgEnd = "[End]";
            // Each status that is not ok overwrites MsgEnd, so the last such status decides: ok,
            // warn, ok gives [Warning]; ok, ko, warn also gives [Warning]; warn, ko gives an
            // error. With no steps, or only ok steps, MsgEnd stays [End].
            foreach (XmlNode xnStatus in LibRuntimeServer.XmlProgress.SelectNodes("/progress/step/status"))
            {
                if (xnStatus.InnerText == "ko")
                {
                    MsgEnd = string.Empty;
                }
                else if (xnStatus.InnerText == "wait")
                {
                    MsgEnd = string.Empty;
                }
                else if (xnStatus.InnerText == "run")
                {
                    MsgEnd = string.Empty;
                }
                else if (xnStatus.InnerText == "warn")
                {
                    MsgEnd = "[Warning]";
                }
                else if (xnStatus.InnerText != "ok")
                {
                    MsgEnd = string.Empty;
                    TraceHelper.Error("Unknown status : \"" + xnStatus.InnerText + "\" (LibAdm.ConfigureMainRuntime)");
                }
            }


            if (MsgEnd.IndexOf("[End]") != -1)
            {
                TraceHelper.Info("Main runtime " + X3RuntimeName + " deleted from solution. (LibAdm.DeleteMainRuntime)");
                TraceHelper.Info("---------------------------------------------------------------------");
                TraceHelper.Info("Runtime " + X3RuntimeName + " setup finished with status : Ok");
                TraceHelper.Info("---------------------------------------------------------------------");
                return "OK";

            }
            // [Warning] is set only by a final warn among the statuses that are not ok, and maps
            // to WNG_ON_MAIN_RUNTIME_DROP.
            if (MsgEnd.IndexOf("[Warning]") != -1)
            {
                TraceHelper.Warning("Warning while deleting main runtime " + X3RuntimeName + ". (LibAdm.DeleteMainRuntime)");
                TraceHelper.Info("---------------------------------------------------------------------");
                TraceHelper.Info("Runtime " + X3RuntimeName + " setup finished with status : Warning");
                TraceHelper.Info("---------------------------------------------------------------------");
                return "WNG_ON_MAIN_RUNTIME_DROP";

            }
            // Reached when the last status that was not ok was ko, wait, run or an unknown value.
            TraceHelper.Error("Error while deleting main runtime " + X3RuntimeName + ". (LibAdm.DeleteMainRuntime)");
            TraceHelper.Info("---------------------------------------------------------------------");
            TraceHelper.Info("Runtime " + X3RuntimeName + " setup finished with status : Error");
            TraceHelper.Info("---------------------------------------------------------------------");
            return "ERR_ON_MAIN_RUNTIME_DROP";
        }
        #endregion DropRuntime main

        #endregion
    }
}
