/*
 * Removes a runtime's traces from a remote server and installs the runtime as a Windows service.
 * The cleaning methods return "OK", a "WNG_" code when a step failed but cleaning went on, or
 * another server code on a hard failure, so callers can tell warnings from errors by prefix.
 * CleanRegistryNT uploads an embedded PowerShell script and runs it on the server. RemoveFilesNT
 * and RemoveFilesUnix delete runtime files, then strip the runtime's name/port entry from the
 * services file by downloading it, filtering it locally and copying it back. InstallGesService
 * generates a batch script that registers the service, sets recovery and description, then checks
 * that the listener is reachable.
 */
using System;
using System.IO;
using log4net;
using System.Net;
using BeldeLix.Console.Comm;

namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// Functions for installing the X3 Runtime
    /// </summary>
    public partial class RuntimeHelper : ConfiguratorHelper
    {
        #region Clean

        /// <summary>
        /// Writes the _cleanregistry.ps1 resource into the server's AdxDirTmp, then runs it there
        /// with the upper-cased runtime name and, for SQL Server or Azure pool databases, the ODBC
        /// data source. A failed upload returns the server code as an error. A failed script run
        /// only downgrades to WNG_CLEAN_REGISTRY, so removal can continue.
        /// </summary>
        private string CleanRegistryNT()
        {
            // Put file on server
            string lScriptPath = Path.Combine(AdxAdmSolution.AdxDirTmp, "_cleanregistry.ps1");
            // The script text is read from the embedded resources of the ModuleSolution assembly
            // by its full resource name.
            string lScriptContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._cleanregistry.ps1");
            string lRetCode = AdxAdmSolution.AdxSadfsqCli.PutFile(lScriptPath, lScriptContent);

            // Without the uploaded script the run below cannot happen, so this failure returns the
            // raw code instead of a warning.
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Could Not put file '" + lScriptPath + "' (CleanRegistryNT)");
                return lRetCode;
            }
            if (Resources.Configuration.Config.GDEBUG) TraceHelper.Info("Creation of '" + lScriptPath + "' done");

            //runtime
            string lParam = "-RuntimeName " + Strings.UCase(X3RuntimeName);
            //azure
            switch (Strings.UCase(DbType))
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    // Example: runtime x3rt with DSN X3DSN gives "-RuntimeName X3RT
                    // -OdbcDataSource X3DSN ". With an empty DSN only the -RuntimeName part is
                    // passed, and other database types never get the data source argument.
                    if (!string.IsNullOrEmpty(DbLinkODBCName))
                        lParam += " -OdbcDataSource " + DbLinkODBCName + " ";
                    break;
            }

            // Execute clean registry
            string sOut, sErr;
            // Success is judged by the return code alone; sErr is only logged when that code is
            // not OK.
            lRetCode = AdxAdmSolution.AdxSadfsqCli.RunPsScriptFile(lScriptPath, lParam, out sOut, out sErr);
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Error while cleaning runtime information in distant registry: " + lRetCode + " (LibAdm.CleanRegistryNT)");
                TraceHelper.Warning(sErr);
                // The WNG_ prefix marks this as a warning, so the step is not treated as a hard
                // failure.
                return "WNG_CLEAN_REGISTRY";
            }
            else
            {
                TraceHelper.Info("Registry information about Runtime '" + X3RuntimeName + "' cleaned with success");
                return lRetCode;
            }
        }

        /// <summary>
        /// Deletes runtime files on a Windows server through the AdxAdmAdxInstall client, then
        /// cleans the services file. Each failure is logged and sets lError but never stops later
        /// steps. The result is "OK" if nothing was flagged, else "WNG_CLEAN_FILES".
        /// </summary>
        private string RemoveFilesNT()
        {
            string lErr, lSto;
            string lCmd;
            bool lError = false;

            // Local folder where the services file is downloaded and rewritten by
            // ReadWriteNewServicesNT.
            string lScriptsPath = GetLocalTempScriptPath();

            // X3 : clean bin/env.bat
            string lFilePath = X3RuntimeDir + @"\bin\env.bat";
            // Only this delete and the tnsnames.ora, .serialisation, Tmp and services steps can
            // set lError.
            string lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(lFilePath);
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Error while deleting file " + lFilePath + ", " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " : " + lRetCode + ". (LibAdm.RemoveFilesNT)");
                lError = true;
            }
            // The return codes of these three deletes are overwritten without being inspected, so
            // a failure on adxvolumes, configRuntime.json or semaphore.dat never produces a
            // warning.
            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "adxvolumes");
            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + @"cfg\configRuntime.json");

            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + @"sem\semaphore.dat");


            // X3 : clean tnsnames.ora for Oracle if we cleanning files in BN 3 tier mode
            if (Strings.UCase(DbType) == "ORACLE" && BNTiers)
            {
                // This delete runs only when the database is Oracle and BNTiers is set.
                lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "tnsnames.ora");
                if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error while deleting file tnsnames.ora, " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " : " + lRetCode + ". (LibAdm.RemoveFilesNT)");
                    lError = true;
                }
            }

            // ae_rmdir on .serialisation runs for MAIN and TEST runtimes. Its failure counts as a
            // warning only when RuntimePreviousToV8WithAdxFiles is true for RuntimeVersion;
            // otherwise the result is ignored.
            if (Strings.UCase(X3RuntimeType) == "MAIN" || Strings.UCase(X3RuntimeType) == "TEST")
            {
                lCmd = "ae_rmdir \"" + X3RuntimeDir + @"\.serialisation""";
                lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(lCmd, out lSto, out lErr);
                if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion))
                {
                    if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || lErr != string.Empty)
                    {
                        TraceHelper.Warning("Error while deleting directory .serialisation : " + lRetCode + ". (LibAdm.RemoveFilesNT)" + Resources.Configuration.Config.LocalPlatformBr + lErr);
                        lError = true;
                    }
                }
            }

            // X3 : Clean tmp files
            lCmd = "del /Q \"" + X3RuntimeDir + @"\Tmp\*.*""";
            // /Q stops del from asking for confirmation on *.*. Any stderr text, not only a bad
            // return code, marks this cleanup as a warning.
            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(lCmd, out lSto, out lErr);
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || lErr != string.Empty)
            {
                TraceHelper.Warning("Error while cleaning Tmp directory : " + lRetCode + ". (LibAdm.RemoveFilesNT)" + Resources.Configuration.Config.LocalPlatformBr + lErr);
                lError = true;
            }

            // Retrieve windows drive
            string lWinDrive = AdxAdmAdxInstall.AdxdWhatCli.AskWhat("WINDIR");
            // AskWhat reports failure as a string starting with CST_ERR_MESSAGE_PREFIX, so the
            // prefix is the check used here.
            if (!lWinDrive.StartsWith(Comm.CommCST.CST_ERR_MESSAGE_PREFIX))
            {
                // The call is placed before "|| lError" so that it always runs. Written the other
                // way round, short-circuit evaluation would skip the services cleanup once an
                // earlier step had failed.
                lError = ReadWriteNewServicesNT(lScriptsPath, lWinDrive) || lError;
            }
            else
            {
                TraceHelper.Warning("Error while retrieving value for WINDIR : " + lWinDrive + ". (LibAdm.RemoveFilesNT)");
                lError = true;
            }


            if (!lError)
            {
                TraceHelper.Info("File cleaning process performed with success. (LibAdm.RemoveFilesNT)");
                return "OK";
            }
            else
            {
                TraceHelper.Info("File cleaning process performed with warnings. (LibAdm.RemoveFilesNT)");
                return "WNG_CLEAN_FILES";
            }
        }

        /// <summary>
        /// get file Services from the server then update file Services
        /// </summary>
        /// <param name="scriptsPath"></param>
        /// <param name="winDrive"></param>
        /// <returns></returns>
        private bool ReadWriteNewServicesNT(string scriptsPath, string winDrive)
        {
            // Returns true when an error occurred. The services file under
            // winDrive\system32\drivers\etc is fetched into scriptsPath as "services" and filtered
            // into "servicesnew" (ISO-8859-1). The new file is copied back only when a matching
            // entry was dropped.
            bool lError = false;
            string lFileServices = winDrive + @"\system32\drivers\etc\Services";
            string lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.GetFile(lFileServices, scriptsPath + Resources.Configuration.Config.LocalPlatformSep + "services");
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Error while retrieving Services file : " + lRetCode + ". (LibAdm.RemoveFilesNT)");
                lError = true;
            }
            else
            {
                bool requiresRewrite = false;
                using (StreamReader sr = new StreamReader(scriptsPath + Resources.Configuration.Config.LocalPlatformSep + "services"))
                using (StreamWriter sw = new StreamWriter(scriptsPath + Resources.Configuration.Config.LocalPlatformSep + "servicesnew", false, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    string sLine;
                    sLine = sr.ReadLine();
                    while (sLine != null)
                    {
                        // Splitting on spaces and tabs, with empty entries removed, turns
                        // "X3RT\t1801/tcp  # c" into X3RT, 1801/tcp, #, c. With X3RuntimeName X3RT
                        // and port 1801 the first two tokens match, so the line is left out. Lines
                        // with fewer than two tokens, such as blank lines, are copied unchanged.
                        // Matching is case-sensitive.
                        string[] sServices = sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (sServices.Length > 1)
                        {
                            // writeLine always use Environment.Newline on windows it's \r\n
                            if ((X3RuntimeName == sServices[0].Trim()) && (sServices[1].Trim() == X3RuntimePort + @"/tcp"))
                                requiresRewrite = true;
                            else
                                sw.WriteLine(sLine);
                        }
                        else
                            sw.WriteLine(sLine);

                        sLine = sr.ReadLine();
                    }
                }
                // When no line matched, the server's file is not rewritten.
                if (requiresRewrite)
                {
                    // Send Services back
                    lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(scriptsPath + Resources.Configuration.Config.LocalPlatformSep + "servicesnew", lFileServices);
                    if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Warning("Error while sending Services file : " + lRetCode + ". (LibAdm.RemoveFilesNT)");
                        lError = true;
                    }
                    else TraceHelper.Info("Services file updated with success. (LibAdm.RemoveFilesNT)");
                }
            }
            return lError;
        }

        /// <summary>
        /// Unix counterpart of RemoveFilesNT. It deletes .profile, runtime files, tnsnames.ora,
        /// .oracle and tmp files, then strips the runtime's entry from /etc/services. Steps that
        /// may need root first run as the connected user, then retry through RunUnixCmd with its
        /// second argument true, which the log reports as retrying as sudoer. Every failure becomes
        /// a warning, so the result is "OK" or "WNG_CLEAN_FILES".
        /// </summary>
        private string RemoveFilesUnix()
        {
            bool lError = false;
            string lScriptsPath = GetLocalTempScriptPath();

            // X3 : clean .profile
            string lFilePath = X3RuntimeDir + "/.profile";
            string lCmd = "rm " + lFilePath;
            var lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(lCmd, out string lSto, out string lErr);
            // A non-empty stderr also counts as failure, because rm reports problems such as a
            // missing file there.
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(lErr))
            {
                // Try as sudoer
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                // The retry goes through the AdxAdmSolution client, while the first attempt used
                // AdxAdmAdxInstall.
                lRetCode = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(lCmd, true, out lSto, out lErr);
                if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(lErr))
                {
                    TraceHelper.Warning("Error while deleting file " + lFilePath + " : " + lRetCode + ". (LibAdm.RemoveFilesUnix)" + Resources.Configuration.Config.LocalPlatformBr + lErr);
                    lError = true;
                }
            }
            // As in RemoveFilesNT, these three deletes do not affect lError.
            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "adxvolumes");

            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "cfg" + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "configRuntime.json");

            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "sem" + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "semaphore.dat");


            // X3 : clean tnsnames.ora if we cleanning files in BN 3 tier mode
            if (BNTiers)
            {
                // Unlike the Windows path, tnsnames.ora is deleted in BNTiers mode whatever the
                // database type.
                lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.DelFile(X3RuntimeDir + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "tnsnames.ora");
                if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error while deleting file tnsnames.ora : " + lRetCode + ". (LibAdm.RemoveFilesUnix)");
                    lError = true;
                }
            }

            if (Strings.UCase(X3RuntimeType) == "MAIN" || Strings.UCase(X3RuntimeType) == "TEST" )
            {
                lCmd = "ae_rmdir \"" + X3RuntimeDir + @"/.serialisation""";
                lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(lCmd, out lSto, out lErr);
                if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion))
                {
                    if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || lErr != string.Empty)
                    {
                        TraceHelper.Warning("Error while deleting directory .serialisation : " + lRetCode + ". (LibAdm.RemoveFilesUnix)" + Resources.Configuration.Config.LocalPlatformBr + lErr);
                        lError = true;
                    }
                }
            }

            // X3 : clean .oracle directory
            if (Strings.UCase(DbType) == "ORACLE")
            {
                // The .oracle directory is removed only for Oracle databases; this step has no
                // Windows counterpart.
                lCmd = "ae_rmdir \"" + X3RuntimeDir + @"/.oracle""";
                lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(lCmd, out lSto, out lErr);
                if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(lErr))
                {
                    TraceHelper.Warning("Error while deleting directory " + X3RuntimeDir + @"/.oracle : " + lRetCode + ". (LibAdm.RemoveFilesUnix)" + Resources.Configuration.Config.LocalPlatformBr + lErr);
                    lError = true;
                }
            }

            // X3 : Clean tmp files
            lCmd = "rm " + GetX3RuntimeTmpDir("/") + @"/*";
            // Clears the runtime tmp directory returned by GetX3RuntimeTmpDir with "/" as
            // separator. Stderr output alone is enough to record a warning.
            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(lCmd, out lSto, out lErr);
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || lErr != string.Empty)
            {
                TraceHelper.Warning("Error while cleaning " + GetX3RuntimeTmpDir("/") + " directory" + " : " + lRetCode + ". (LibAdm.RemoveFilesUnix)" + Resources.Configuration.Config.LocalPlatformBr + lErr);
                lError = true;
            }

            // Clean service
            string lFileServices = "/etc/services";
            // If the direct download of /etc/services is refused, the fallback copies the file
            // with sudo into the runtime tmp dir and downloads that copy. If both routes fail, the
            // user is told to remove the entry by hand.
            lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.GetFile(lFileServices, lScriptsPath + Resources.Configuration.Config.LocalPlatformSep + "services");
            if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                // Try as sudoer
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("cp " + lFileServices + " " + GetX3RuntimeTmpDir("/") + "/services", true, out lSto, out lErr);
                if (lRetCode == Comm.Client.AdxServer.CST_RESPONSE_OK)
                    lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.GetFile(GetX3RuntimeTmpDir("/") + "/services", lScriptsPath + Resources.Configuration.Config.LocalPlatformSep + "services");
                if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error while retrieving services file " + lFileServices + ": " + lRetCode + ". (LibAdm.RemoveFilesUnix)");
                    TraceHelper.Warning("Please edit the file " + lFileServices + " manually to remove item " + X3RuntimeName + " " + X3RuntimePort);
                    lError = true;
                }
            }
            // Filtering runs only if one of the download routes ended OK, which leaves the copy at
            // lScriptsPath/services.
            if (lRetCode == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                bool requiresRewrite = false;
                using (StreamReader sr = new StreamReader(lScriptsPath + Resources.Configuration.Config.LocalPlatformSep + "services"))
                using (StreamWriter sw = new StreamWriter(lScriptsPath + Resources.Configuration.Config.LocalPlatformSep + "servicesnew", false, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    string sLine;
                    sLine = sr.ReadLine();
                    while (sLine != null)
                    {
                        string[] sServices = sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (sServices.Length > 1)
                        {
                            // Commented-out lines never match. Each kept line is written with a
                            // bare "\n" so the rewritten file keeps Unix line endings whatever the
                            // local newline is.
                            if (!sLine.Trim().StartsWith("#") && (X3RuntimeName == sServices[0].Trim()) && (sServices[1].Trim() == X3RuntimePort + @"/tcp"))
                                requiresRewrite = true;
                            else
                                sw.Write(sLine + "\n");
                        }
                        else
                            sw.Write(sLine + "\n");

                        sLine = sr.ReadLine();
                    }
                }
                if (requiresRewrite)
                {
                    // Send Services back
                    lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(lScriptsPath + Resources.Configuration.Config.LocalPlatformSep + "servicesnew", lFileServices);
                    if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK)
                    {
                        // Try as sudoer
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") ...");
                        // Fallback for a refused write: the new file is staged in the runtime tmp
                        // dir, then copied over /etc/services with the sudo-flagged RunUnixCmd.
                        // Only the result and stderr of that second step decide the warning.
                        lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(lScriptsPath + Resources.Configuration.Config.LocalPlatformSep + "servicesnew", GetX3RuntimeTmpDir("/") + "/servicesnew");
                        lRetCode = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("cp " + GetX3RuntimeTmpDir("/") + "/servicesnew  " + lFileServices, true, out lSto, out lErr);
                        if (lRetCode != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(lErr))
                        {
                            TraceHelper.Warning("Error while sending Services file " + lFileServices + " : " + lRetCode + ". (LibAdm.RemoveFilesUnix)");
                            TraceHelper.Warning("Please edit the file " + lFileServices + " manually to remove item " + X3RuntimeName + " " + X3RuntimePort);
                            lError = true;
                        }
                    }
                    else TraceHelper.Info("Services file '" + lFileServices + "' updated with success. (LibAdm.RemoveFilesUnix)");
                }
            }

            if (!lError)
            {
                TraceHelper.Info("File cleaning process performed with success. (LibAdm.RemoveFilesUnix)");
                return "OK";
            }
            else
            {
                TraceHelper.Warning("File cleaning process performed with warnings. (LibAdm.RemoveFilesUnix)");
                return "WNG_CLEAN_FILES";
            }
        }

        #endregion

        #region Service install

        /// <summary>
        /// Install and starts the Runtime Windows service
        /// </summary>
        private string InstallGesService()
        {
            // The empty user is replaced in the field itself, so later code and messages in this
            // method see "localsystem".
            if (AdxServiceUsr == string.Empty) AdxServiceUsr = "localsystem";

            // Builds a batch script that RunCmd runs on the server: gessrv.exe installs the
            // service, then sc sets failure recovery and the description. Afterwards the runtime
            // port is probed through a server object and then from the console host. Results are
            // "OK", "WNG_CREATE_SERVICE" when the service was installed but the console cannot
            // reach the port or must be installed by hand, or an error code.
            string lGessrvParam;
            string lComName = "Lornetro/X3RUNTIME/" + Strings.UCase(X3RuntimeName);
            // The local system account needs no credentials and is matched case-insensitively. Any
            // other account is passed with -u and -p, with the password run through EncodePass so
            // it survives batch quoting.
            if (Strings.LCase(AdxServiceUsr) == "localsystem")
                lGessrvParam = "-a -i ";
            else
                lGessrvParam = "-a -i -u  \"" + AdxServiceUsr + "\"  -p \"" + EncodePass(AdxServicePwd) + "\"";

            string lGessrvTra = GetX3RuntimeTmpDir("\\") + @"\gessrv.tra";
            TraceHelper.Info(String.Format("Starting service '{0}' on '{1}'. (LibAdm.InstallGessrv)", X3RuntimeName, AdxServer));
            // Escape slash in deploy/back, because gessrv use it to call XXXX\bin\echolanX
            lGessrvParam = lGessrvParam.Replace(@"\""", @"\\""") + " " + X3RuntimeName + "  \"Sage X3 Runtime " + X3RuntimeName + "\" " +
                "\"" + X3RuntimeDir + @"\bin\adxdsrv.exe -r " + lComName + " -v -s " + X3RuntimePort + " -e " + AdxLan + "\"";
            string lTotalParams = "@echo off\r\n";
            // chcp 65001 switches the console to the UTF-8 code page so non-ASCII names and paths
            // in the script are read correctly; >nul keeps its message out of the captured output.
            lTotalParams += "chcp 65001>nul\r\n";
            // gessrv output goes to gessrv.tra in the runtime tmp dir on the server. That file is
            // displayed when the service later fails to answer.
            lTotalParams += X3RuntimeDir + @"\bin\gessrv.exe " + lGessrvParam + " > \"" + lGessrvTra + "\"";
            //Service recovery options
            int lServiceActionDelay = 60000;
            TraceHelper.Info(string.Format("Configure service '{0}' for recovery. Restart delay after failure: {1}", X3RuntimeName, lServiceActionDelay));
            // With the 60000 ms delay, string.Join yields
            // actions=restart/60000/restart/60000/none/0. The service restarts after one minute on
            // the first two failures and does nothing after that. reset=0 sets the failure-count
            // reset period to zero.
            lTotalParams += string.Format("{0}{1}",
                    "\r\n",
                    string.Format(@"sc failure ""{0}"" reset={1} actions={2}", X3RuntimeName, 0, string.Join("/", "restart", lServiceActionDelay, "restart", lServiceActionDelay, "none", 0))
            );
            lTotalParams += "\r\nsc description \"" + X3RuntimeName + "\" \"Sage X3 Runtime " + X3RuntimeName + " listener - Port " + X3RuntimePort + "\"";
            // The password is masked before the script is logged.
            if (Resources.Configuration.Config.GDEBUG) TraceHelper.Debug(string.IsNullOrEmpty(AdxServicePwd) ? lTotalParams : lTotalParams.Replace(AdxServicePwd, "<hidden>"));
            // Turning off the client's command logging keeps the unmasked password out of its
            // debug output. Logging is turned back on right after the call.
            AdxAdmAdxInstall.AdxSadfsqCli.LogCommandDebug = false;
            string lRC = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(lTotalParams, out string lSto, out string lErr);
            AdxAdmAdxInstall.AdxSadfsqCli.LogCommandDebug = true;
            if (lRC != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(lErr))
            {
                TraceHelper.Error("Error when creating service " + X3RuntimeName + " on " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " : " + lRC + ". (LibAdm.InstallGessrv)");
                // Output naming OpenService together with "refus" or "denied" is treated as
                // missing rights. In local or restricted mode the script is logged with a password
                // placeholder for manual execution and the step ends as a warning. Otherwise a
                // hint about restricted mode is logged and the raw code is returned.
                if (lSto.IndexOf("OpenService") >= 0)
                {
                    if (lSto.IndexOf("refus", StringComparison.InvariantCultureIgnoreCase) > 0 || lSto.IndexOf("denied", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        if (Resources.Configuration.Config.LocalMode || Resources.Configuration.Config.RestrictedMode)
                        {
                            TraceHelper.Warning("RestrictedMode: ignore error");
                            string lCmd = Resources.Configuration.Config.LocalPlatformBr + Resources.Configuration.Config.LocalPlatformBr;
                            lCmd += (string.IsNullOrEmpty(AdxServicePwd) ? lTotalParams : lTotalParams.Replace(AdxServicePwd, "ENTER_THE_ACCOUNT_PASSWORD")) + Resources.Configuration.Config.LocalPlatformBr;
                            TraceHelper.Warning("WARNING: Please launch manually this command to install the service: " + lCmd);
                            return "WNG_CREATE_SERVICE";
                        }
                        else
                        {
                            TraceHelper.Warning("Launch the Console in restricted mode if needed: " + Resources.Configuration.Config.LocalPlatformBr + "console.exe -restricted" + Resources.Configuration.Config.LocalPlatformBr);
                        }
                    }
                }
                return lRC;
            }

            // Wait some time to start
            System.Threading.Thread.Sleep(2000);
            // A separate server object set to X3RuntimePort is used so IsRuntimeServerStarted
            // tests the runtime listener itself.
            Comm.Client.IServer lServerObj = Comm.ServerProvider.GetServer(AdxServer, Cfg);
            lServerObj.SetPort(X3RuntimePort);
            if (!IsRuntimeServerStarted(lServerObj, Cfg))
            {
                TraceHelper.Error("Error service '" + X3RuntimeName + "' did not start properly or cannot contact " + lServerObj.GetHostName() + ":" + lServerObj.GetPort() +
                    ". Please check trace file on server : " + lGessrvTra + " (LibAdm.InstallGessrv)");
                new Comm.AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper).ShowFileContains(lGessrvTra);
                TraceHelper.Warning(Resources.Configuration.Config.LocalPlatformBr + "Please check the user '" + AdxServiceUsr + "' password, and run 'Local Security Policy' ('secpol.msc')  and check if the user " + AdxServiceUsr + " have required rights to 'Log on as a service'.");
                return "ERR_CREATE_SERVICE";
            }
            //check again that the server is reachable from the console's hostname through the Runtime port
            if (!Comm.SolutionHelper.CheckTcpPortFromConsole(AdxServer, X3RuntimePort, out string lMessage))
            {
                TraceHelper.Warning("Error while testing port '" + AdxServer + ":" + X3RuntimePort + "'. Message : " + lMessage);
                TraceHelper.Warning("The Runtime service '" + X3RuntimeName + "' is running correctly on '" + AdxServer + "', BUT the local station '" + Dns.GetHostName() +
                        "' CANNOT connect to TCP port '" + AdxServer + ":" + X3RuntimePort + "'. ");
                TraceHelper.Warning("Please check the Firewall on the host '" + AdxServer + "', or change the port " + X3RuntimePort + " for your Runtime");
                TraceHelper.Warning("You can test the port with 'Ncat' for example. " + Resources.Configuration.Config.LocalPlatformBr + " Ex:  nc -zv " + AdxServer + " " + X3RuntimePort + " from " + Dns.GetHostName() + "");
                return "WNG_CREATE_SERVICE";
            }
            else
            {
                TraceHelper.Info("Runtime service '" + X3RuntimeName + "' has been started");
                TraceHelper.Info("Test connect to '" + AdxServer + ":" + X3RuntimePort + "' from local host " + Dns.GetHostName() + " : TCP connection to port " + X3RuntimePort + " OK");
            }
            return "OK";
        }

        private string EncodePass(string pass)
        {
            // Example: pa%s"x becomes pa%%s""x. cmd expands %...% in batch files, and the value
            // sits inside double quotes, so both characters are doubled.
            pass = pass.Replace(@"%", @"%%");
            pass = pass.Replace(@"""", @"""""");
            return pass;
        }

        /// <summary>
        /// Re-evaluated on every access by calling InstallLinuxServiceParam.
        /// </summary>
        bool UseLinuxRuntimeService => InstallLinuxServiceParam();

        /// <summary>
        /// The runtime name is appended as is, with no case change.
        /// </summary>
        private string LinuxServiceName => "sage_x3_runtime_" + X3RuntimeName;
        private string InstallServiceStartAdxdUnix()
        {
            // Passed as the lCd argument of InstallLegacyRuntimeService; the other branch does not
            // use it.
            string lCd = "/";
            if (UseLinuxRuntimeService)
            {
                return InstallSystemtlcServiceLinux();
            }
            else
            {
                return InstallLegacyRuntimeService(lCd);
            }
        }

        #endregion
    }
}
