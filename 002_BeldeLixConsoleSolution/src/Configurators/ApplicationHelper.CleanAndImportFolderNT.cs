/*
 * Generates and applies the Windows-side steps for importing a folder, cleans a solution's
 * application files on the server, and appends a solution's Apache alias block to httpd.conf.
 * Every step reports a string result that is compared with AdxServer.CST_RESPONSE_OK, and remote
 * work goes through AdxAdmSolution.AdxSadfsqCli. ImportFolder fills the parallel step-text and
 * step-state arrays, then calls CreateProgressFile and ThreadImportFolder.
 * GenScriptsImportFolderNT first has GenScriptsImportFolderNTAdxcreateuser write
 * _adxcreateuser.bat locally. It then builds the .dat table list on the server, fetches it,
 * launches the sequence scripts, uploads the batch file, generates the ini and creates empty
 * .users and .passwd files, stopping at the first failing step. FetchSequenceValue reads one
 * table's sequence value from a local list file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;
using Strings = BeldeLix.Console.Comm.Strings;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper

    {
        #region Private Methods


        /// <summary>
        /// Builds the whole alias block in a StringWriter, appends it to localHttpdConfFile with
        /// Codage_8859_1, and returns the same text. platformBr ends every line. compBusObj is set
        /// through ref to the first component whose Family is "BUSOBJ", and it is left as passed if
        /// there is none. An apacheMinorVersion of 2 selects the older access directives, and any
        /// other value selects the newer one.
        /// </summary>
        private string AddApacheAlias(string localHttpdConfFile, int apacheMinorVersion, ref AdxComponents.IAdxComponent compBusObj, string platformBr)
        {
            // HttpAlias is set here as a side effect, e.g. SolutionName "ABC" gives
            // "/Lornetro_ABC". The directives below reuse it.
            HttpAlias = "/Lornetro_" + SolutionName;
            string tomcatPort;
            string businessObjectAlias;
            StringWriter stringWriter = new StringWriter();
            stringWriter.Write(platformBr);
            // The block opens with a START marker line carrying SolutionName and closes with a
            // matching END marker, so each solution's section is delimited inside httpd.conf.
            stringWriter.Write("#A_D_O_N_I_X_Solution_Alias_START : " + SolutionName + " #" + platformBr);
            stringWriter.Write("#" + platformBr);
            // Maps HttpAlias onto the X3_PUB directory under RemoteFoldersDir, joined with the
            // server's PfSeparator; the Directory section below grants access to the same path.
            stringWriter.Write("Alias \"" + HttpAlias + "\" \"" + RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3_PUB\"" + platformBr);
            foreach (AdxComponents.IAdxComponent aComponent in AdxSolution.Components)
            {
                // Reset on every pass, but only the BUSOBJ pass uses it, because the loop breaks
                // right after writing that component's section.
                businessObjectAlias = "/businessobjects/";
                if (aComponent.Family == "BUSOBJ")
                {
                    compBusObj = aComponent;
                    stringWriter.Write("#" + platformBr);
                    // The LoadModule lines sit inside a negated IfModule, so the proxy modules are
                    // loaded only when mod_proxy is not already present. The Location section
                    // below is written inside a positive IfModule and so only takes effect with
                    // the module loaded.
                    stringWriter.Write("<IfModule !mod_proxy.c>" + platformBr);
                    stringWriter.Write("    LoadModule proxy_module modules/mod_proxy.so" + platformBr);
                    stringWriter.Write("    LoadModule proxy_connect_module modules/mod_proxy_connect.so" + platformBr);
                    stringWriter.Write("    LoadModule proxy_http_module modules/mod_proxy_http.so" + platformBr);
                    stringWriter.Write("    LoadModule proxy_ftp_module modules/mod_proxy_ftp.so" + platformBr);
                    stringWriter.Write("</IfModule>" + platformBr);
                    stringWriter.Write("<IfModule mod_proxy.c>" + platformBr);
                    // When the CMS version key exists, is not "R2" and is not blank, the proxy is
                    // mounted under the alias. For example, HttpAlias "/Lornetro_ABC" gives
                    // "/Lornetro_ABC/businessobjects/", forwarded to the root of the component's
                    // Tomcat port. When the key is missing, is "R2" or is blank, the plain
                    // "/businessobjects/" path is used instead.
                    if (compBusObj.ContainsKey("busobj.cms.version") && compBusObj.GetStringValue("busobj.cms.version") != "R2" && compBusObj.GetStringValue("busobj.cms.version").Trim() != string.Empty)
                    {
                        tomcatPort = compBusObj.GetStringValue("busobj.tomcat.port");
                        businessObjectAlias = HttpAlias + businessObjectAlias;
                        stringWriter.Write("    <Location " + businessObjectAlias + ">" + platformBr);
                        stringWriter.Write("        AddDefaultCharset Off" + platformBr);
                        stringWriter.Write("        ProxyPass http://" + aComponent.ServerName + ":" + tomcatPort + "/" + platformBr);
                        stringWriter.Write("        ProxyPassReverse http://" + aComponent.ServerName + ":" + tomcatPort + "/" + platformBr);
                        // The cookie domain is rewritten from the component's server:port to this
                        // host name and HttpPort, and the cookie path "/" becomes the alias path,
                        // so the browser sends the proxied cookies back through the alias.
                        stringWriter.Write("        ProxyPassReverseCookieDomain \"" + aComponent.ServerName + ":" + tomcatPort + "\" \"" + AdxAdmSolution.GetHostName() + ":" + HttpPort + "\"" + platformBr);
                        stringWriter.Write("        ProxyPassReverseCookiePath \"/\" \"" + businessObjectAlias + "\"" + platformBr);
                    }
                    else
                    {
                        // This branch writes only a forward ProxyPass to the same
                        // /businessobjects/ path, with no reverse mapping or cookie rewriting.
                        tomcatPort = aComponent.GetStringValue("busobj.tomcat.port");
                        stringWriter.Write("    <Location " + businessObjectAlias + ">" + platformBr);
                        stringWriter.Write("        AddDefaultCharset Off" + platformBr);
                        stringWriter.Write("        ProxyPass http://" + aComponent.ServerName + ":" + tomcatPort + "/businessobjects/" + platformBr);
                    }
                    stringWriter.Write("    </Location>" + platformBr);
                    stringWriter.Write("</IfModule>" + platformBr);
                    stringWriter.Write("#" + platformBr);
                    break;
                }
            }
            stringWriter.Write("#" + platformBr);
            stringWriter.Write("   <Directory \"" + RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3_PUB\">" + platformBr);
            stringWriter.Write("      Options FollowSymlinks MultiViews" + platformBr);
            stringWriter.Write("      AllowOverride None" + platformBr);
            // A version of 2 writes the Order/Allow pair used by Apache 2.2; any other value
            // writes "Require all granted" as used by Apache 2.4.
            if (apacheMinorVersion == 2)
            {
                stringWriter.Write("      Order allow,deny" + platformBr);
                stringWriter.Write("      Allow from all" + platformBr);
            }
            else
            {
                stringWriter.Write("      Require all granted" + platformBr);
            }

            stringWriter.Write("      AddType text/x-component .htc" + platformBr);

            // The null-conditional keeps a null RuntimePlatform from throwing; in that case the
            // EnableSendfile line is not written.
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                stringWriter.Write("      EnableSendfile Off" + platformBr);
            }
            stringWriter.Write("      AddDefaultCharset Off" + platformBr);
            stringWriter.Write("   </Directory>" + platformBr);
            stringWriter.Write("#" + platformBr);
            stringWriter.Write("#A_D_O_N_I_X_Solution_Alias_END : " + SolutionName + " #" + platformBr);
            // Opening with append set to true adds the block after the existing content, so each
            // call adds another copy of the block.
            using (StreamWriter bat = new StreamWriter(localHttpdConfFile, true, Codage_8859_1))
            {
                bat.Write(stringWriter.ToString());
            }
            TraceHelper.Info("Solution alias added to file httpd.conf. (LibAdm.ConfigureHttpServer)");
            if (Resources.Configuration.Config.GDEBUG)
            {
                TraceHelper.Debug("Temporary file httpd.conf written: " + localHttpdConfFile);
            }
            // The returned text is the same string written to the file, so callers can reuse it
            // without reading the file back.
            return stringWriter.ToString();
        }

        /// <summary>
        /// Cleans up the application files, beyond the the folder creation.
        /// Returns "OK" or "WNG_CLEAN_FILES".
        /// </summary>
        /// <returns>"OK" or "WNG_CLEAN_FILES".</returns>
        private string CleanApplicationFiles()
        {
            string resultat;
            string dosCommande = string.Empty;
            bool bLastCleanFilesFailed = false;
            // Only UNIX, WIN32 and WIN64 set a command. The pattern _*.* targets files in FILPLAT
            // whose names start with an underscore.
            switch (Strings.UCase(RuntimePlatform))
            {
                case "UNIX":
                    dosCommande = "rm " + RemoteMainFolderdDir + "/FILPLAT/_*.*";
                    break;
                case "WIN32":
                case "WIN64":
                    dosCommande = "del \"" + RemoteMainFolderdDir + "\\FILPLAT\\_*.*\"";
                    break;
            }
            string output;
            string outputCmdError;
            resultat = AdxAdmSolution.AdxSadfsqCli.RunCmd(dosCommande, out output, out outputCmdError);
            // A step counts as failed on a non-OK result or on any error output. A failure only
            // sets the flag and logs a warning, so every later cleanup step still runs.
            if (resultat != AdxServer.CST_RESPONSE_OK || outputCmdError != string.Empty)
            {
                TraceHelper.Warning("Could not delete files _*.* in FILPLAT directory on server : " + resultat + ". (LibAdm.CleanApplicationFiles)" + Config.LocalPlatformBr + outputCmdError);
                bLastCleanFilesFailed = true;
            }
            switch (RuntimePlatform?.ToUpper())
            {
                case "UNIX":
                    dosCommande = "rm " + RemoteMainFolderdDir + "/FILPLATSYS/_*.*";
                    break;
                case "WIN32":
                case "WIN64":
                    dosCommande = "del \"" + RemoteMainFolderdDir + "\\FILPLATSYS\\_*.*\"";
                    break;
            }
            resultat = AdxAdmSolution.AdxSadfsqCli.RunCmd(dosCommande, out output, out outputCmdError);
            // For FILPLATSYS, a failure is retried through RunUnixCmd with its second argument set
            // to true when the server is UNIX and the execution user is not root. The inner check
            // then tests the retry's result, or the first result when no retry ran.
            if (resultat != AdxServer.CST_RESPONSE_OK || outputCmdError != string.Empty)
            {
                if (AdxAdmSolution.AdxSadfsqCli.Platform == "UNIX"
                    && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                {
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                    resultat = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(dosCommande, true, out output, out outputCmdError);
                }
                if (resultat != AdxServer.CST_RESPONSE_OK || outputCmdError != string.Empty)
                {
                    TraceHelper.Warning("Could not delete files _*.* in FILPLATSYS directory on server : " + resultat + ". (LibAdm.CleanApplicationFiles)" + Config.LocalPlatformBr + outputCmdError);
                    bLastCleanFilesFailed = true;
                }
            }
            // .users is removed with DelFile first. The shell rm fallback under the same UNIX and
            // non-root rule is used only when DelFile reports a failure.
            resultat = AdxAdmSolution.AdxSadfsqCli.DelFile(RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + ".users");
            if (resultat != AdxServer.CST_RESPONSE_OK)
            {
                if (AdxAdmSolution.AdxSadfsqCli.Platform == "UNIX"
                    && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                {
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                    resultat = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd("rm " + RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + ".users", true, out output, out outputCmdError);
                }
                if (resultat != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(outputCmdError))
                {
                    TraceHelper.Warning("Could not delete file .users : " + resultat + ". (LibAdm.CleanApplicationFiles)" + Config.LocalPlatformBr + outputCmdError);
                    bLastCleanFilesFailed = true;
                }
            }
            resultat = AdxAdmSolution.AdxSadfsqCli.DelFile(RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + ".passwd");
            if (resultat != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Could not delete file .passwd : " + resultat + ". (LibAdm.CleanApplicationFiles)" + Config.LocalPlatformBr + outputCmdError);
                bLastCleanFilesFailed = true;
            }
            string TemptDosCmd = RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3APPLI.ini";
            // X3APPLI.ini is deleted only when IsFileExist returns OK, so an absent file raises no
            // warning.
            resultat = AdxAdmSolution.AdxSadfsqCli.IsFileExist(TemptDosCmd);
            if (resultat == AdxServer.CST_RESPONSE_OK)
            {
                resultat = AdxAdmSolution.AdxSadfsqCli.DelFile(RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3APPLI.ini");
                if (resultat != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Could not delete file X3APPLI.ini : " + resultat + ". (LibAdm.CleanApplicationFiles)" + Config.LocalPlatformBr + outputCmdError);
                    bLastCleanFilesFailed = true;
                }
            }
            // FOLDERS.xml sits under RemoteFoldersDir, not RemoteMainFolderdDir. Its fallback uses
            // rm -f, so a file that has already vanished gives no error output.
            resultat = AdxAdmSolution.AdxSadfsqCli.DelFile(RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "FOLDERS.xml");
            if (resultat != AdxServer.CST_RESPONSE_OK)
            {
                if (AdxAdmSolution.AdxSadfsqCli.Platform == "UNIX"
                    && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                {
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                    resultat = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd("rm -f " + RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "FOLDERS.xml", true, out output, out outputCmdError);
                }
                if (resultat != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(outputCmdError))
                {
                    TraceHelper.Warning("Could not delete file FOLDERS.xml : " + resultat + ". (LibAdm.CleanApplicationFiles)" + Config.LocalPlatformBr + outputCmdError);
                    bLastCleanFilesFailed = true;
                }
            }
            TemptDosCmd = RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3.new";
            // X3.new follows the same pattern as X3APPLI.ini: it is deleted only when present.
            resultat = AdxAdmSolution.AdxSadfsqCli.IsFileExist(TemptDosCmd);
            if (resultat == AdxServer.CST_RESPONSE_OK)
            {
                resultat = AdxAdmSolution.AdxSadfsqCli.DelFile(RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3.new");
                if (resultat != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Could not delete file X3.new : " + resultat + ". (LibAdm.CleanApplicationFiles)" + Config.LocalPlatformBr + outputCmdError);
                    bLastCleanFilesFailed = true;
                }
            }

            // The HTTP server is unconfigured last, and its result only feeds the warning flag.
            resultat = UnconfigureHttpServer();
            if (resultat != AdxServer.CST_RESPONSE_OK)
            {
                bLastCleanFilesFailed = true;
            }
            // "OK" is returned only when no step set the flag. Any single failure turns the whole
            // result into "WNG_CLEAN_FILES", and nothing is thrown for cleanup failures.
            if (!bLastCleanFilesFailed)
            {
                TraceHelper.Info("File cleaning process performed with success. (LibAdm.CleanApplicationFiles)");
                return "OK";
            }
            TraceHelper.Info("File cleaning process performed with warnings. (LibAdm.CleanApplicationFiles)");
            return "WNG_CLEAN_FILES";
        }
        public string ImportFolder()
        {
            List<string> lstSteps = new List<string>();
            string strFolderImportText = "Folder import " + FoldernameToImport + " :";
            // When BValfil is set, four data steps precede the definition step, giving five steps
            // in total; otherwise there is only the single definition step.
            if (BValfil)
            {
                lstSteps.Add(strFolderImportText + " Folder scripts generation");
                lstSteps.Add(strFolderImportText + " Database user creation");
                lstSteps.Add(strFolderImportText + " Srf files generation");
                lstSteps.Add(strFolderImportText + " Data loading into database " + DatabaseName);
            }
            lstSteps.Add(strFolderImportText + " Folder definition generation");
            // Both arrays are built from the same list, so they share a length and index i names
            // the same step in each. The state copy starts as the step texts and is then
            // overwritten with "wait" from the last index down to 0.
            _lstStepText = lstSteps.ToArray();
            _lstStepState = lstSteps.ToArray();
            for (int i = lstSteps.Count - 1, loopTo = 0; i >= loopTo; i -= 1)
                _lstStepState[i] = "wait";
            // Both arrays are filled before CreateProgressFile and ThreadImportFolder are called.
            // OK is returned without reading any result from either call.
            CreateProgressFile();
            ThreadImportFolder();
            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }
        /// <summary>
        /// The target server is Windows here, so pfSep is fixed to a backslash instead of using the
        /// server's PfSeparator.
        /// </summary>
        private string GenScriptsImportFolderNT()
        {
            string scriptsPath = GetLocalTempScriptPath(false);
            string adxCreateUser = "_adxcreateuser";

            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            string pfSep = "\\";
            string filPlatPath = GetSVGFolderPath(pfSep);
            string filPlatFileName = GetFilPlatFileName(FoldernameToImport);
            string wFldDirImport = RemoteFoldersDir + pfSep + FoldernameToImport;

            string resultat;
            string resultatCmd = "OK";


            // Any earlier <folder>.log in the FILPLAT path is deleted first, and the result of
            // that delete is ignored.
            string tableListFileName = filPlatPath + pfSep + FoldernameToImport + ".log";
            AdxAdmSolution.AdxSadfsqCli.DelFile(tableListFileName);
            // The batch file is generated locally before any remote listing is done. A non-OK
            // result, such as a failed schema check or an unknown database type, ends the import
            // here.
            string scriptGenResult = GenScriptsImportFolderNTAdxcreateuser(scriptsPath, adxCreateUser, solutionHelper, pfSep, wFldDirImport);
            if (scriptGenResult != AdxServer.CST_RESPONSE_OK)
            {
                return scriptGenResult;
            }
            // dir /b writes only the bare .dat file names into filPlatFileName on the server. In
            // MultiThreadsMode, /o-s orders them by size with the largest first.
            string dosCmd = "dir \"" + filPlatPath + "\\*.dat\" /b > \"" + filPlatPath + "\\" + filPlatFileName + "\"";
            if (MultiThreadsMode)
            {
                dosCmd = "dir \"" + filPlatPath + "\\*.dat\" /b /o-s  > \"" + filPlatPath + "\\" + filPlatFileName + "\"";
            }
            string output, outputCmdError;
            resultat = AdxAdmSolution.AdxSadfsqCli.RunCmd(dosCmd, out output, out outputCmdError);
            // Error output alone fails this step even when RunCmd returns OK; in that case the
            // non-OK resultat is still what gets returned.
            if (resultat != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(outputCmdError))
            {
                TraceHelper.Error("Error while creating tables list for folder to import from " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + " : " + resultat + ". (LibAdm.GenScriptsImportFolderNT)" + Config.LocalPlatformBr + outputCmdError);
                TraceHelper.Warning("FilPlat directory: " + filPlatPath + "   Destination file: " + filPlatPath + "\\" + filPlatFileName);
                TraceHelper.Warning("Command launched:" + Config.LocalPlatformBr + dosCmd + "  " + Config.LocalPlatformBr);
                return resultat;
            }
            else
            {
                TraceHelper.Info("Tables list for folder to import created. (LibAdm.GenScriptsImportFolderNT)");
            }
            // The list is copied to the local scripts folder. The step after it receives the same
            // remote path and file name as this copy.
            resultat = AdxAdmSolution.AdxSadfsqCli.GetFile(filPlatPath + pfSep + filPlatFileName, scriptsPath + Config.LocalPlatformSep + filPlatFileName);
            if (resultat?.ToUpper() != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while retrieving tables list for folder to import : " + resultat + ". (LibAdm.GenScriptsImportFolderNT)");
                return resultat;
            }
            resultat = LaunchScriptSequencesPowerShell(pfSep, filPlatPath, filPlatFileName);
            if (resultat != AdxServer.CST_RESPONSE_OK)
            {
                return resultat;
            }
            // _adxcreateuser.bat is uploaded to the FILPLAT path only after the sequence scripts
            // have been launched.
            resultat = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + adxCreateUser + ".bat", filPlatPath + pfSep + adxCreateUser + ".bat");
            if (resultat == AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("File '" + filPlatPath + pfSep + adxCreateUser + ".bat' sent on application server.");
            }
            else
            {
                TraceHelper.Error("Error when sending file '" + adxCreateUser + ".bat' on application server : " + resultat + ". (LibAdm.GenScriptsImportFolderNT)");
                return resultat;
            }
            resultat = GenerateAplIniImportFolder(pfSep, wFldDirImport);
            if (resultat != AdxServer.CST_RESPONSE_OK)
            {
                return resultat;
            }
            // Each type NUL > line creates an empty file, or truncates an existing one. Both
            // commands are sent in one RunCmd call, separated by newlines.
            dosCmd = "type NUL > \"" + wFldDirImport + "\\.users\"" + Environment.NewLine;
            dosCmd += "type NUL > \"" + wFldDirImport + "\\.passwd\"" + Environment.NewLine;
            resultat = AdxAdmSolution.AdxSadfsqCli.RunCmd(dosCmd, out output, out outputCmdError);
            if (resultat != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(outputCmdError))
            {
                TraceHelper.Error("Error while creating files .users and .passwd : " + resultat + ". (LibAdm.GenScriptsImportFolderNT)" + Config.LocalPlatformBr + outputCmdError);
                // When RunCmd returned OK but wrote error output, CST_RESPONSE_NOK is returned, so
                // the caller never receives OK for this failure.
                return resultat != AdxServer.CST_RESPONSE_OK ? resultat : AdxServer.CST_RESPONSE_NOK;
            }
            return resultatCmd;
        }
        /// <summary>
        /// Rewrites scriptsPath\_adxcreateuser.bat, starting with a call to the runtime's env.bat.
        /// Only when BUpdate is false, RunVerifSchemaBase decides per database type whether a
        /// user-creation line is written. OK means the storage exists and sets userAlreadyExists;
        /// "ERR_USER_CREATION" writes the creation call and marks cleanup. An early return inside
        /// the using block still disposes the writer, leaving the lines written so far in the file.
        /// </summary>
        private string GenScriptsImportFolderNTAdxcreateuser(string scriptsPath, string adxCreateUser, SolutionHelper solutionHelper, string pfSep, string wFldDirImport)
        {
            string resultat;
            bool bLauch_cleanup = false;
            TraceHelper.Info("Starting creation of " + scriptsPath + Config.LocalPlatformSep + adxCreateUser + ".bat.");
            using (StreamWriter bat = new StreamWriter(scriptsPath + Config.LocalPlatformSep + adxCreateUser + ".bat", false, Codage_8859_1))
            {
                bat.WriteLine("Call \"{0}\\bin\\env.bat\"", X3RuntimeDir);
                bat.WriteLine(" ");
                bat.WriteLine("Rem *****************************************************");
                bat.WriteLine(" ");
                if (BUpdate == false)
                {
                    switch (DbType?.ToUpper())
                    {
                        case "ORACLE":
                            // The result is upper-cased before matching. The OK case is a pattern
                            // with a when clause comparing against AdxServer.CST_RESPONSE_OK.
                            resultat = RunVerifSchemaBase(FoldernameToImport);
                            switch (resultat?.ToUpper())
                            {
                                case var @case when @case == AdxServer.CST_RESPONSE_OK:
                                    {
                                        userAlreadyExists = true;
                                        TraceHelper.Info("Tablespace for folder " + FoldernameToImport + " exists.");
                                        break;
                                    }

                                case "ERR_USER_CREATION":
                                    {
                                        bLauch_cleanup = true;
                                        TraceHelper.Info("Tablespace for folder " + FoldernameToImport + " will be created.");
                                        // Arguments are the data size, the index size, the folder
                                        // name, then DosDos. For example, folder "SEED" with
                                        // DosDos "X3" gives "... SEED X3 ".
                                        string dosCmd = "Call \"" + X3RuntimeDir + "\\ebin\\adcrapora.bat\" " + ImpOraSizDat + " " + ImpOraSizIdx + " " + FoldernameToImport + " ";
                                        if (FoldernameToImport != DosDos)
                                        {
                                            dosCmd += DosDos + " ";
                                        }
                                        else
                                        {
                                            dosCmd += FoldernameToImport + " ";
                                        }
                                        // %1, %2 and %3 are batch parameters filled when
                                        // _adxcreateuser.bat runs. Without login/password
                                        // variables, only %1 is used. With them, the Oracle system
                                        // login is placed before %1 and %3 is appended after the
                                        // temp dir.
                                        if (!solutionHelper.HasLoginPasswordVariables())
                                        {
                                            dosCmd += " %1 " + FoldernameToImport + " " + OraSid + " \"" + GetX3RuntimeTmpDir(pfSep) + "\"";
                                        }
                                        else
                                        {
                                            dosCmd = dosCmd + " " + solutionHelper.GetOracleSystemLogin() + " %1 " + FoldernameToImport + " " + OraSid + " \"" + GetX3RuntimeTmpDir(pfSep) + "\" %3";
                                        }
                                        bat.WriteLine(dosCmd);
                                        break;
                                    }

                                default:
                                    {
                                        // Any result other than OK or "ERR_USER_CREATION" stops
                                        // generation and is returned unchanged.
                                        TraceHelper.Error("Error while detecting tablespace existence for folder " + FoldernameToImport + "  " + resultat + ". (LibAdm.GenerationScriptsAppliUnix)");
                                        return resultat;
                                    }
                            }

                            break;

                        case "SQLSERVER":
                        case "AZUREPOOL":
                            // Only a SqlOtherFileGroup of "2" gives "YES"; any other value, null
                            // included, gives "NO".
                            string someotherfilegroup = SqlOtherFileGroup == "2" ? "YES" : "NO";
                            resultat = RunVerifSchemaBase(FoldernameToImport);
                            switch (resultat?.ToUpper())
                            {
                                case var @case1 when @case1 == AdxServer.CST_RESPONSE_OK:
                                    {
                                        userAlreadyExists = true;
                                        TraceHelper.Info("Storage for folder " + FoldernameToImport + " exists. (LibAdm.GenScriptsImportFolderNT)");
                                        break;
                                    }

                                case "ERR_USER_CREATION":
                                    {
                                        bLauch_cleanup = true;
                                        TraceHelper.Info("Tablespace for folder " + FoldernameToImport + " will be created. (LibAdm.GenScriptsImportFolderNT)");
                                        // The file group is always the DosDos value: when the
                                        // names differ it is DosDos, and when they are equal the
                                        // folder name is the same text.
                                        string FileGroupName = FoldernameToImport != DosDos ? DosDos : FoldernameToImport;
                                        string userTmp = GetX3RuntimeTmpDir(pfSep) ?? "";
                                        string paramsScriptCreateFolder;
                                        // Three argument layouts are possible. Without login
                                        // variables: folder, base, temp dir, file group, "%1",
                                        // other-filegroup flag, then sizes. With login variables
                                        // on R095 or later: a Rem usage line, then the SQL Server
                                        // login, "%1", "%2", sizes, the upper-cased DbType and the
                                        // Azure flag. On older runtimes: the login, "%1" and "%2",
                                        // but no type or Azure arguments.
                                        if (!solutionHelper.HasLoginPasswordVariables())
                                        {
                                            paramsScriptCreateFolder = "Call \"" + X3RuntimeDir + "\\ebin\\adcrapss7.bat\" " + FoldernameToImport + " " + SqlBase + " \"" + userTmp + "\" " + FileGroupName + " \"%1\" " + someotherfilegroup + " " + ImpOraSizDat + " " + ImpOraSizIdx;
                                        }
                                        else if (solutionHelper.RuntimeSuperiorOrEqualsToR095())
                                        {
                                            string isAzurePool = "NO";
                                            // An Azure pool forces the other-filegroup flag to
                                            // "NO" whatever SqlOtherFileGroup held, and passes
                                            // "YES" as isAzurePool.
                                            if (DbType?.ToUpper() == "AZUREPOOL")
                                            {
                                                isAzurePool = "YES";
                                                someotherfilegroup = "NO";
                                            }
                                            string cmd = "Rem Usage : _adxcreateuser.bat [Database administrative system password]  [X3 Folder password for X3 Folder name to create]";
                                            bat.WriteLine(cmd);
                                            if (solutionHelper.RuntimeSuperiorOrEqualsToR096())
                                            {
                                                paramsScriptCreateFolder = "Call \"" + X3RuntimeDir + "" + "\\" + "ebin" + "\\" + "adcrapss7.bat\" ";
                                                paramsScriptCreateFolder += FoldernameToImport + " " + SqlBase + " \"" + userTmp + "\"  " + FileGroupName + " " + solutionHelper.GetSqlServerLogin() + " \"%1\" \"%2\" ";
                                                paramsScriptCreateFolder += " " + someotherfilegroup + " " + ImpOraSizDat + " " + ImpOraSizIdx + " " + DbType?.ToUpper() + " " + isAzurePool;
                                            }
                                            else
                                            {
                                                paramsScriptCreateFolder = "Call \"" + X3RuntimeDir + "" + "\\" + "ebin" + "\\" + "adcrapss7.bat\" ";
                                                paramsScriptCreateFolder += FoldernameToImport + " " + SqlBase + " \"" + userTmp + "\"  " + FileGroupName + " " + solutionHelper.GetSqlServerLogin() + " \"%1\" \"%2\" ";
                                                paramsScriptCreateFolder += " " + someotherfilegroup + " " + ImpOraSizDat + " " + ImpOraSizIdx + " " + DbType?.ToUpper() + " " + isAzurePool + "";
                                            }
                                        }
                                        else
                                        {
                                            paramsScriptCreateFolder = "Call \"" + X3RuntimeDir + "\\ebin\\adcrapss7.bat\" " + FoldernameToImport + " " + SqlBase + " \"" + GetX3RuntimeTmpDir(pfSep) + "\" " + FileGroupName + " " + solutionHelper.GetSqlServerLogin() + " \"%1\" \"%2\"  " + someotherfilegroup + " " + ImpOraSizDat + " " + ImpOraSizIdx;
                                        }
                                        bat.WriteLine(paramsScriptCreateFolder);
                                        break;
                                    }
                                default:
                                    {
                                        TraceHelper.Error("Error While detecting storage existence For folder " + FoldernameToImport + "  " + resultat + ". (LibAdm.GenScriptsImportFolderNT)");
                                        return resultat;
                                    }
                            }

                            break;

                        case "POSTGRESQL":
                            // PostgreSQL writes a call to adcrappgs.bat with the Aurora PostgreSQL
                            // login and batch parameters %1 and %2. This switch has no default
                            // branch, so any other result writes no line, leaves bLauch_cleanup
                            // false, and continues to return OK.
                            resultat = RunVerifSchemaBase(FoldernameToImport);
                            switch (resultat?.ToUpper())
                            {
                                case var case2 when case2 == AdxServer.CST_RESPONSE_OK:
                                    {
                                        userAlreadyExists = true;
                                        TraceHelper.Info("Storage for folder " + FoldernameToImport + " exists. (LibAdm.GenScriptsImportFolderNT)");
                                        break;
                                    }

                                case "ERR_USER_CREATION":
                                    {
                                        bLauch_cleanup = true;
                                        TraceHelper.Info("Roles for folder " + FoldernameToImport + " will be created. (LibAdm.GenScriptsImportFolderNT)");
                                        string DbNameTmp = GetX3RuntimeTmpDir(pfSep) ?? "";
                                        string FileGroupName = FoldernameToImport != DosDos ? DosDos : FoldernameToImport;
                                        string paramsScriptCreateFolder = "Call \"" + X3RuntimeDir + "\\ebin\\adcrappgs.bat\" ";
                                        paramsScriptCreateFolder += FoldernameToImport + " " + SqlBase + " \"" + DbNameTmp + "\"  " + FileGroupName + " " + solutionHelper.GetAuroraPostgreSQLLogin() + " \"%1\" \"%2\" ";
                                        bat.WriteLine(paramsScriptCreateFolder);
                                        break;
                                    }
                            }

                            break;

                        default:
                            // An unrecognised DbType, null included, returns
                            // "ERR_UNKNOWN_DATABASE_TYPE". The batch file keeps only the lines
                            // written before this point.
                            TraceHelper.Error("Unknown database type " + DbType + ". (LibAdm.GenScriptsImportFolderNTAdxcreateuser)");
                            return "ERR_UNKNOWN_DATABASE_TYPE";
                    }
                }
                bat.WriteLine(" ");
                bat.WriteLine("REM *****************************************************");
                bat.WriteLine(" ");
            }
            TraceHelper.Info("Creation of " + adxCreateUser + ".bat done. ");

            // Cleanup runs only when a creation line was written. The FIL directory of the
            // imported folder is cleaned first, then the ODBC/Oracle cleanup runs with a trailing
            // separator on the folder path. A failure in that second cleanup is reported as
            // CST_RESPONSE_NOK instead of its own result.
            if (bLauch_cleanup)
            {
                string resultatCmd = CleanUpFILDirectoryCommon(pfSep, wFldDirImport);
                if (resultatCmd != AdxServer.CST_RESPONSE_OK)
                {
                    return resultatCmd;
                }
                resultat = CleanUpAdxOdbcAdxOraCommon(pfSep, RemoteFoldersDir + pfSep + FoldernameToImport + pfSep);
                if (resultat != AdxServer.CST_RESPONSE_OK)
                {
                    return AdxServer.CST_RESPONSE_NOK;
                }
            }
            return AdxServer.CST_RESPONSE_OK;
        }
        /// <summary>
        /// Scans the local file for the first line that starts with tabname + ".SEQ", ignoring
        /// case. On a UNIX server the value is the third colon-separated field of that line, so
        /// that line must have at least three fields; for example "T1.SEQ:A:B" gives "B". On other
        /// platforms the line after the match is returned as read. If nothing matches,
        /// "WNG_SEQNUMBER_NOT_FOUND" is returned.
        /// </summary>
        private string FetchSequenceValue(string fLstFilSeq, string tabname)
        {
            int nbline = 0;
            using (StreamReader reader = new StreamReader(fLstFilSeq, Codage_8859_1))
            {
                // Only the first line is upper-cased without trimming; every later line is also
                // TrimEnd-ed before the prefix test.
                string lineRead = reader.ReadLine()?.ToUpper();
                while (lineRead != null)
                {
                    string searchFor = tabname + ".SEQ";
                    if (lineRead.IndexOf(searchFor, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (AdxAdmSolution.AdxSadfsqCli.Platform == ConfigCST.CST_UNIX)
                        {
                            return lineRead.Split(':')[2];
                        }
                        return reader.ReadLine();
                    }
                    lineRead = reader.ReadLine()?.TrimEnd().ToUpper();
                    // nbline counts the lines read without a match, so it ends at 1 exactly when
                    // the file held a single line and at 0 for an empty file.
                    nbline++;
                }
            }
            // A single-line file on a UNIX server is read again and, when that line splits into
            // exactly two fields, the upper-cased second field is returned; for example "T1:7"
            // gives "7".
            if (nbline == 1 && AdxAdmSolution.AdxSadfsqCli.Platform == ConfigCST.CST_UNIX)
            {
                using (StreamReader reader = new StreamReader(fLstFilSeq, Codage_8859_1))
                {
                    string lineRead = reader.ReadLine()?.ToUpper();
                    string[] FldSeqSpl = lineRead?.Split(':');
                    if (FldSeqSpl?.Length == 2)
                    {
                        return FldSeqSpl[1];
                    }
                }
            }
            return "WNG_SEQNUMBER_NOT_FOUND";
        }
        #endregion Private Methods
    }
}
