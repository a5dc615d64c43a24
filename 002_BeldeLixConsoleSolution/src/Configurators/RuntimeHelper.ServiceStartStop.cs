/*
 * Installs, starts and stops the adxd runtime listener. On Linux it either writes and enables a
 * systemd unit, or writes a startadxd script and launches it through a nohup wrapper as the
 * service account. On Windows it stops the service with net stop and removes it with gessrv.exe
 * -d. Most Linux steps run a command, retry it with the RunUnixCmd flag set to true, and treat a
 * non-OK result or any stderr text as failure, returning a warning or error code plus manual
 * instructions in the trace. After a start or stop, IsRuntimeServerStarted probes the runtime port
 * to confirm the outcome. StopAdxdRuntimeUnix reads XmlComposantRuntime, which
 * StopStartRuntimeServer fills in, so that field must be set before it runs.
 */
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources.Configuration;
using System;
using System.Diagnostics;
using System.Threading;

namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// Sets library classes specific with M3 module for X3 runtime updating.
    /// </summary>
    public partial class RuntimeHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Installs X3 Runtime Listener service including integration in systemd infrastructure, 
        /// for auto-starting during machine boot operations.
        /// </summary>
        private string InstallSystemtlcServiceLinux()
        {
            // Shared by every command below; each RunUnixCmd call overwrites both values.
            string logOut      = null;
            string logErr      = null;
            string filePathSep = "/";
            string strLine   = "# Sage X3 Runtime for " + SolutionName + " Solution" + "\n";
            strLine += "[Unit]\n";
            // StartLimitIntervalSec=0 removes systemd's start rate limit. Together with
            // Restart=always and RestartSec=60, a dying adxd is restarted every 60 seconds with no
            // cap.
            strLine += "StartLimitIntervalSec=0\n";
            strLine += "Description=Sage X3 Runtime " + X3RuntimeName + " Listener - Port " + X3RuntimePort + " \n";
            strLine += "After=network-online.target\n";
            strLine += "\n";
            strLine += "[Service]\n";
            strLine += "Restart=always\n";
            strLine += "RestartSec=60\n";
            // The shell sources .profile, then exec replaces itself with adxd, so systemd tracks
            // adxd as the main process. adxd is launched with -s and the runtime name, the form
            // that the first ps pass in StopLegacyServiceLinux matches.
            strLine += "ExecStart=/bin/sh -c '. \"" + X3RuntimeDir + "/.profile\" && exec \"" + X3RuntimeDir + "/bin/adxd\" -s " + X3RuntimeName + "'\n";
            strLine += "WorkingDirectory=" + X3RuntimeDir + "\n";
            // The listener runs under the service account, not the installer's user.
            strLine += "User=" + AdxServiceUsr + "\n";
            // Exit codes 1, 2, 8 and 15 are counted as clean stops alongside 0.
            strLine += "SuccessExitStatus=1 2 8 15\n";
            strLine += "\n";
            strLine += "[Install]\n";
            // WantedBy is what systemctl enable uses to hook the unit into both boot targets.
            strLine += "WantedBy=multi-user.target graphical.target\n";

            string linuxServiceNameFull = LinuxServiceName + ".service";
            string strFileServicePath = @"/etc/systemd/system/" + linuxServiceNameFull;
            string strResult;
            // This existence check decides two things: whether the unit file is written, and later
            // whether enable runs. An existing unit is neither rewritten nor re-enabled.
            string strSrvExists = AdxAdmAdxInstall.AdxSadfsqCli.IsFileExist(strFileServicePath);

            if (strSrvExists != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("Creating service '" + linuxServiceNameFull + "' (" + strFileServicePath + ")");
                // Writes straight into /etc/systemd/system, ISO-8859-1 encoded.
                string createServiceResult = AdxAdmAdxInstall.AdxSadfsqCli.PutFile(strFileServicePath, strLine, Comm.Client.AdxServer.ENCODING_ISO_8859_1);
                // Staging path in the runtime tmp directory, used only if the direct write fails.
                string tmpCreateServicePath = this.GetX3RuntimeTmpDir(filePathSep) + filePathSep + linuxServiceNameFull;
                if (createServiceResult != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    #region Retry with sudoer

                    TraceHelper.Warning("Retrying as sudoer (" + this.AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                    // Const : the user running the installer should be sudoer to run the transfers
                    createServiceResult = AdxAdmAdxInstall.AdxSadfsqCli.PutFile(tmpCreateServicePath, strLine, Comm.Client.AdxServer.ENCODING_ISO_8859_1);

                    // The staging write's result is overwritten here, so only the cp result
                    // decides success.
                    createServiceResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("cp " + tmpCreateServicePath + " " + strFileServicePath, true, out logOut, out logErr);

                    #endregion Retry with sudoer
                }

                // On failure, the unit text and manual commands are logged, and
                // WNG_CANT_CREATE_SERVICE is returned before any start is attempted.
                if (createServiceResult != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error when creating file '" + strFileServicePath + "': " + createServiceResult + ". (LibAdm.StartAdxdUnix)");
                    TraceHelper.Warning("Temporary file created: " + tmpCreateServicePath + "'");

                    TraceHelper.Warning("You can create the service '" + linuxServiceNameFull + "' manually with the creation of file '" + strFileServicePath + "' on server " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " : ");
                    TraceHelper.Warning(Config.LocalPlatformBr + strLine);
                    TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl start " + linuxServiceNameFull + "' after creation of " + strFileServicePath + " on " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName());
                    TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl enable " + linuxServiceNameFull + "' to ensure that the service starts whenever the system boots");

                    return "WNG_CANT_CREATE_SERVICE";
                }
                else
                    TraceHelper.Info("Service '" + linuxServiceNameFull + "' created on " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName());
            }
            TraceHelper.Info("Starting service '" + LinuxServiceName + "' ");

            // The first try passes false; the retry below repeats the same command with true.
            strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl start " + LinuxServiceName, false, out logOut, out logErr);
            if (strResult != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                #region Retry with sudoer

                if (!String.IsNullOrEmpty(logErr))
                    TraceHelper.Debug(logErr);

                TraceHelper.Warning("Retrying as sudoer (" + this.AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                // Const : the user running the installer should be sudoer to run the transfers
                strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl start " + LinuxServiceName, true, out logOut, out logErr);

                #endregion Retry with sudoer
            }
            // Any stderr text fails the start even when the result is OK, and enable is then
            // skipped.
            if ((strResult != Comm.Client.AdxServer.CST_RESPONSE_OK) || (!String.IsNullOrEmpty(logErr)))
            {
                TraceHelper.Error(logErr);

                TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl start " + LinuxServiceName + "' to launch the service");
                TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl enable " + LinuxServiceName + "' to ensure that the service starts whenever the system boots");
                return "WNG_CANT_START_SERVICE";
            }
            else
            {
                TraceHelper.Info("Service '" + LinuxServiceName + "' started on " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName());
            }

            #region Enable service

            // Enable service. If it was already existing, previous enabling command will not generate errors
            if (strSrvExists != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                // Runs only when this call created the unit file.
                TraceHelper.Info("Enable service '" + LinuxServiceName + "' to ensure that the service starts whenever the system boots");

                strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl enable " + LinuxServiceName, false, out logOut, out logErr);
                if (strResult != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    #region Retry with sudoer

                    if (!String.IsNullOrEmpty(logErr))
                        TraceHelper.Debug(logErr);

                    TraceHelper.Warning("Retrying as sudoer (" + this.AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                    // Const : the user running the installer should be sudoer to run the transfers
                    strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl enable " + LinuxServiceName, true, out logOut, out logErr);

                    #endregion Retry with sudoer
                }
                // Enable counts as failed only when the result is non-OK and stderr contains
                // "Error" or "Failed" in any case. The non-short-circuit & still evaluates both
                // bools. For example, a non-OK result whose stderr has neither word is logged as
                // enabled.
                bool isFailed = !String.IsNullOrEmpty(logErr) && ((logErr.IndexOf("Error", StringComparison.CurrentCultureIgnoreCase) >= 0) || (logErr.IndexOf("Failed", StringComparison.CurrentCultureIgnoreCase) >= 0));

                if ((strResult != Comm.Client.AdxServer.CST_RESPONSE_OK) & isFailed)
                {
                    TraceHelper.Error(logErr);
                    TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl enable " + LinuxServiceName + "' to ensure that the service starts whenever the system boots");
                }
                else
                    TraceHelper.Info("Service '" + LinuxServiceName + "' enabled on " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName());
            }

            #endregion Enable service

            // An enable failure is only logged; the method still returns "OK" once the start
            // succeeded.
            return "OK";
        }

        /// <summary>
        /// Installs legacy X3 Runtime Listener service, using startadxd file, to start runtime './adxd -s runtimeport'.
        /// </summary>
        private string InstallLegacyRuntimeService(string pfSep)
        {
            string tmpPath = null;
            // The script puts DbHome/lib before the runtime's lib on both library paths, unsets
            // BASH_ENV so a non-interactive bash reads no extra startup file, and backgrounds
            // adxd.
            string strStartCmd = "export LIBPATH=" + this.DbHome + "/lib:" + this.X3RuntimeDir + "/lib\n";
            strStartCmd += "export LD_LIBRARY_PATH=" + this.DbHome + "/lib:" + this.X3RuntimeDir + "/lib\n";
            strStartCmd += "unset BASH_ENV\n";
            // Launches with -s and the port, not the name used by the systemd unit; the second ps
            // pass in StopLegacyServiceLinux matches this form.
            strStartCmd += this.X3RuntimeDir + "/bin/adxd -s " + this.X3RuntimePort + " &\n";

            TraceHelper.Info("AdxName " + X3RuntimeName + ". (LibAdm.StartAdxdUnix)");
            string fileScript = this.GetX3RuntimeTmpDir(pfSep) + pfSep + "startadxd";

            // The script is written only when it is absent; an existing startadxd is reused as-is,
            // whatever paths it holds.
            if (AdxAdmAdxInstall.AdxSadfsqCli.IsFileExist(fileScript) != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                string strResult = AdxAdmAdxInstall.AdxSadfsqCli.PutFile(fileScript, strStartCmd, Comm.Client.AdxServer.ENCODING_ISO_8859_1);

                if (strResult != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error when sending file startadxd : " + strResult + ". (LibAdm.StartAdxdUnix)");
                    TraceHelper.Warning("Error service did not start properly. \r\n Try starting service manually on server : " + this.X3RuntimeName + " or activate the new X3 Runtime parameter 'runtime.adxd.installservice' to launch the standard Linux service with systemctl.");
                    return "WNG_CANT_START_SERVICE";
                }

                strStartCmd = "chmod 775 " + fileScript;
                string strLogErr;
                // The chmod is retried with the flag set to true, and a second failure returns
                // WNG_CANT_START_SERVICE before any launch.
                strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd(strStartCmd, false, out tmpPath, out strLogErr);
                if ((strResult != Comm.Client.AdxServer.CST_RESPONSE_OK) || (!string.IsNullOrEmpty(strLogErr)))
                {
                    if (!string.IsNullOrEmpty(strLogErr))
                        TraceHelper.Warning(strLogErr);

                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                    strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd(strStartCmd, true, out tmpPath, out strLogErr);

                    if ((strResult != Comm.Client.AdxServer.CST_RESPONSE_OK) || (!string.IsNullOrEmpty(strLogErr)))
                    {
                        TraceHelper.Warning("Error while granting rights on file " + fileScript + " : " + strResult + " (" + strLogErr + ")");
                        TraceHelper.Warning("Error service did not start properly. Try starting service manually on server : " + this.X3RuntimeName + ". (LibAdm.StartAdxdUnix)");
                        return "WNG_CANT_START_SERVICE";
                    }
                }
            }

            // Command to run the startadxd command. Nothing directly or it will not start the service. & stands for background run.
            // Starting a script in shell mode '&'

            var srvProcess = ServerProvider.GetServer(AdxServer, Cfg);
            // A new client under the service account's credentials runs the launch command.
            srvProcess.SetUser(AdxServiceUsr);
            srvProcess.SetPwd(AdxServicePwd);
            using (ISadFsq fsqServer = ClientBuilder.NewSadfsq(srvProcess, Cfg))
            {
                string unique = Resources.Configuration.Config.RANDOM_GENERATOR.Next().ToString();
                string strTmpPath = GetX3RuntimeTmpDir("/") + "/startadxd";
                // echo writes fileScript followed by a literal & into startadxd<unique>. The
                // wrapper is made executable, the shell enters the runtime directory and sources
                // its .profile, moves into its tmp subdirectory, and runs the wrapper under nohup,
                // which backgrounds startadxd.
                strStartCmd = "echo " + fileScript + " \\& > " + strTmpPath + unique + " ; chmod u+x " + strTmpPath + unique + "; cd " + X3RuntimeDir + ";. "
                                      + X3RuntimeDir + "/.profile;cd tmp;nohup " + strTmpPath + unique;

                // strLogErr is declared inline here and reused by the retry.
                string strResult = fsqServer.RunUnixCmd(strStartCmd, false, out tmpPath, out string strLogErr);
                if ((strResult != Comm.Client.AdxServer.CST_RESPONSE_OK) || !String.IsNullOrEmpty(strLogErr))
                {
                    if (!string.IsNullOrEmpty(strLogErr))
                        TraceHelper.Warning(strLogErr);

                    TraceHelper.Warning("Retrying as sudoer (" + fsqServer.GetExecutionUser() + ") ...");
                    strResult = fsqServer.RunUnixCmd(strStartCmd, true, out tmpPath, out strLogErr);

                    if ((strResult != Comm.Client.AdxServer.CST_RESPONSE_OK) || (!String.IsNullOrEmpty(strLogErr)))
                    {
                        TraceHelper.Warning("Error while starting 'adxd' service on Linux server " + fsqServer.GetHostName() + ": " + strResult + ". (LibAdm.StartAdxdUnix)" + Config.LocalPlatformBr + strLogErr);

                        TraceHelper.Warning("- Socket is still in use. Kill every potential processes still running (lornetro or sad* processes) and wait a minute to re-execute the operation");
                        TraceHelper.Warning("  Check opened sockets with command 'netstat -an | grep " + X3RuntimePort + "',  ." );

                        TraceHelper.Warning("- Check 'adxd' running processes. '" + X3RuntimeName + "' and '" + X3RuntimePort + "' arguments not found in processes: ");
                        TraceHelper.Warning("- Check if the user '" + srvProcess.GetUser() + "' has suffisant privileges to stop the service if 'adxd " + X3RuntimeName + "' runs as a different user than '" + srvProcess.GetUser() + "'.");

                        TraceHelper.Warning("You can launch this command manually to start the Runtime " + X3RuntimeName + " : ");

                        string serviceNameViaCmd = LinuxServiceName + ".service";
                        string serviceFilePathSystemCtrl = @"/etc/systemd/system/" + serviceNameViaCmd;
                        // The hint depends on mode: the systemctl command when the service mode is
                        // on, otherwise the manual sh/adxd line.
                        if (UseLinuxRuntimeService)
                        {
                            TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl start " + serviceNameViaCmd + "'" + Config.LocalPlatformBr);
                            TraceHelper.Warning("Check the file " + serviceFilePathSystemCtrl);
                        }
                        else
                        {
                            TraceHelper.Warning("/bin/sh -c '. " + X3RuntimeDir + "/.profile && exec " + X3RuntimeDir + "/bin/adxd -s " + X3RuntimeName + "' &");
                            TraceHelper.Warning("");

                            TraceHelper.Warning("It may require being connected with the account that was setup for running the runtime engine. '" + srvProcess.GetUser() + "' is currently specified.");
                            TraceHelper.Warning("If you're using a service to launch the " + X3RuntimeName + " runtime, launch the command :");
                            TraceHelper.Warning("'sudo systemctl start " + serviceNameViaCmd + "'" + Config.LocalPlatformBr);
                        }

                        return "WNG_CANT_START_SERVICE";
                    }
                }
                else
                {
                    TraceHelper.Info("Order to start adxd listener process executed. (LibAdm.StartAdxdUnix)");
                }

                Thread.Sleep(2000);                                 // Time for service reservation
                // The probe targets X3RuntimePort, the port passed to adxd -s in the script.
                srvProcess.SetPort(X3RuntimePort);
                // A listener that does not answer gives ERR_CANT_START_SERVICE, distinct from the
                // WNG_ code used when the command itself failed.
                if (!IsRuntimeServerStarted(srvProcess, Cfg))
                {
                    TraceHelper.Warning("Error service did not start properly. Try starting service " + X3RuntimeName + " manually on server " + fsqServer.GetHostName() + ". (LibAdm.StartAdxdUnix)");
                    return "ERR_CANT_START_SERVICE";
                }
                else
                    TraceHelper.Info("Start service " + Comm.Strings.UCase(X3RuntimeName) + " on " + fsqServer.GetHostName() + " ok.");
            }
            return "OK";
        }

        private string UninstallGesSrv()
        {
            // Windows path built with backslashes; the service name is uppercased and
            // double-quoted.
            string strCmd = X3RuntimeDir + "\\bin\\gessrv.exe -d \"" + Comm.Strings.UCase(X3RuntimeName) + "\"";

            string retCmd, strOut, error;
            retCmd = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(strCmd, out strOut, out error);

            // Fails if the result is non-OK or error is any value other than the empty string; the
            // raw result is returned either way.
            if ((retCmd != Comm.Client.AdxServer.CST_RESPONSE_OK) || (error != string.Empty))
                TraceHelper.Error("Error while deleting " + Comm.Strings.UCase(X3RuntimeName) + " service, " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " : " + retCmd + ". (LibAdm.UninstallGesSrv)" + Config.LocalPlatformBr + error);
            else
                TraceHelper.Info("Service deletion " + Comm.Strings.UCase(X3RuntimeName) + ", " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " ok. (LibAdm.UninstallGesSrv)");

            return retCmd;
        }

        private string StopAdxdNT(bool bRunTimeMustExist)
        {
            string portSolut = string.Empty;
            string strStopCmd = "net stop " + X3RuntimeName;
            string strTmp, strLogOut, strLogErr;

            strTmp = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(strStopCmd, out strLogOut, out strLogErr);
            // When bRunTimeMustExist is false, a net stop failure is ignored and the port probe
            // alone decides the outcome.
            if (bRunTimeMustExist)
            {
                if ((strTmp != Comm.Client.AdxServer.CST_RESPONSE_OK) || !string.IsNullOrEmpty(strLogErr))
                {
                    TraceHelper.Error("Error while stopping service on " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + ": " + strTmp + ". (LibAdm.StopAdxdNT)" + Config.LocalPlatformBr + strLogErr);
                    return strTmp;
                }
            }

            // Looks up the matching RUNTIME component for its configured port. Type is compared
            // against X3RuntimeType uppercased, and break keeps the first match.
            foreach (CAdxComponent adxComposant in AdxSolution.Components)
            {
                if ((adxComposant.Name == X3RuntimeName) &&
                    (adxComposant.Family == "RUNTIME") &&
                    (adxComposant.Type == Comm.Strings.UCase(X3RuntimeType)) &&
                    (adxComposant.ServerName == AdxServer))
                {
                    portSolut = adxComposant.GetStringValue("runtime.adxd.adxport");
                    break;
                }
            }
            // No matching component or an empty port falls back to X3RuntimePort.
            if (string.IsNullOrEmpty(portSolut))
                portSolut = X3RuntimePort;

            var srv = ServerProvider.GetServer(AdxServer, Cfg);
            srv.SetPort(portSolut);
            try
            {
                // A listener still answering on that port means the stop did not take effect.
                if (IsRuntimeServerStarted(srv, Cfg))
                {
                    TraceHelper.Error("Error service did not stop. Try stopping service manually on server " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + ": " + X3RuntimeName + ": " + portSolut + ". (LibAdm.StopAdxdNT)");
                    return "WNG_CANT_STOP_SERVICE";
                }
            }
            catch (Exception ex)
            {
                // An exception from the probe gives ERROR_CANT_STOP_SERVICE, unlike the WNG_ code
                // for a listener that still answers.
                TraceHelper.Error("Error in checking " + X3RuntimeName + " service status : " + ex.Message + ". (LibAdm.StopAdxdNT)");
                return "ERROR_CANT_STOP_SERVICE";
            }

            TraceHelper.Info("Stop service " + X3RuntimeName + " ok on " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + ". (LibAdm.StopAdxdNT)");
            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }

        private string StopAdxdRuntimeUnix()
        {
            var srvRun = ServerProvider.GetServer(AdxServer, Cfg);
            string strExistingPort = null;
            foreach (IAdxComponent adxComposant in AdxSolution.Components)
            {
                // Matches components on XmlComposantRuntime's attributes and its
                // component.runtime.servername node. There is no break, so the last match wins.
                if ((adxComposant.Name == XmlComposantRuntime.DocumentElement.GetAttribute("name"))
                    && (adxComposant.Type == XmlComposantRuntime.DocumentElement.GetAttribute("type"))
                    && (adxComposant.Family == XmlComposantRuntime.DocumentElement.GetAttribute("family"))
                    && (adxComposant.ServerName == XmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername").InnerText))
                {
                    strExistingPort = adxComposant.GetStringValue("runtime.adxd.adxport");
                }
            }
            if (string.IsNullOrEmpty(strExistingPort))
                strExistingPort = X3RuntimePort;

            // Keeps the client's original port; StopLegacyServiceLinux switches back to it for its
            // shell connection.
            string strOldPort = srvRun.GetPort();
            srvRun.SetPort(strExistingPort);

            // Nothing listening returns OK without running any stop command.
            if (!IsRuntimeServerStarted(srvRun, Cfg))
                return "OK";
                
            if (UseLinuxRuntimeService)
            {
                string strRet, logOut, logErr;
                // The first try passes false; the retry repeats the same command with true.
                strRet = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl stop " + LinuxServiceName, false, out logOut, out logErr);

                if (strRet != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    if (!String.IsNullOrEmpty(logErr))
                        TraceHelper.Debug(logErr);

                    #region Retry with sudoer

                    TraceHelper.Warning("Retrying as sudoer (" + this.AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                    // Const : the user running the installer should be sudoer to run the transfers
                    strRet = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl stop " + LinuxServiceName, true, out logOut, out logErr);

                    #endregion Retry with sudoer
                }
                // Any stderr text after the retry also fails the stop.
                if ((strRet != Comm.Client.AdxServer.CST_RESPONSE_OK) || (!String.IsNullOrEmpty(logErr)))
                {
                    TraceHelper.Error(logErr);

                    TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl stop " + LinuxServiceName + "' to launch the service");
                    return "WNG_CANT_START_SERVICE";
                }
            }
            else
                return StopLegacyServiceLinux(srvRun, strExistingPort, strOldPort);

            // The systemd path returns OK without probing the port again.
            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Stops the X3 Runtime Listener process manually for a historic service running.
        /// </summary>
        private string StopLegacyServiceLinux(IServer srvRun, string portRunSol, string strOldPort)
        {
            string strOut = string.Empty;
            string logErr;

            // The shell client connects on the original port as the service account; the runtime
            // port is restored only for the final probe.
            srvRun.SetPort(strOldPort);
            srvRun.SetUser(AdxServiceUsr);
            srvRun.SetPwd(AdxServicePwd);
            using (ISadFsq fsqServer = ClientBuilder.NewSadfsq(srvRun.GetHostName(), srvRun.GetPort(), srvRun.GetUser(), srvRun.GetPwd(), Cfg))
            {
                string strRet = Comm.Client.AdxServer.CST_RESPONSE_OK;
                // Two passes: adxd started with -s <name> (systemd unit) and with -s <port>
                // (legacy script).
                foreach (string optArg in new string[] { X3RuntimeName, portRunSol })
                {
                    string strCmd = "ps -ef | grep \"adxd\"";
                    // The C# literal gives the shell "\\-s arg", which reaches grep as \-s arg;
                    // grep -v drops the grep processes from the list.
                    strCmd = strCmd + "| grep \"\\\\-s " + optArg + "\"";
                    strCmd += " | grep -v \"grep\" | awk '{print $2}'";

                    strRet = fsqServer.RunUnixCmd(strCmd, false, out strOut, out logErr);
                    if ((strRet != Comm.Client.AdxServer.CST_RESPONSE_OK) || !string.IsNullOrEmpty(logErr))
                    {
                        TraceHelper.Warning(logErr);

                        TraceHelper.Warning("Retrying as sudoer (" + fsqServer.GetExecutionUser() + ") ...");

                        // If the retry also fails, the loop stops, leaving strRet non-OK and
                        // skipping the remaining pass.
                        strRet = fsqServer.RunUnixCmd(strCmd, true, out strOut, out logErr); ;
                        if ((strRet != Comm.Client.AdxServer.CST_RESPONSE_OK) || !string.IsNullOrEmpty(logErr))
                            break;
                    }
                    if ((strRet == Comm.Client.AdxServer.CST_RESPONSE_OK) && string.IsNullOrEmpty(logErr))
                    {
                        // Empty output means no process for this pass, and the loop moves on.
                        if (!String.IsNullOrEmpty(strOut.Trim()))
                        {
                            // All pids found are killed at once: "101\n202" becomes kill -9 101
                            // 202.
                            string pids = strOut.Trim().Replace("\r", " ").Replace("\n", " ");
                            strRet = fsqServer.RunUnixCmd("kill -9 " + pids, false, out strOut, out logErr);
                            if (!string.IsNullOrEmpty(logErr))
                                TraceHelper.Warning(logErr);

                            TraceHelper.Warning("Retrying as sudoer (" + fsqServer.GetExecutionUser() + ") ...");
                            // The kill is repeated with the flag true only when the first attempt
                            // failed or wrote to stderr.
                            if ((strRet != Comm.Client.AdxServer.CST_RESPONSE_OK) || !String.IsNullOrEmpty(logErr))
                                strRet = fsqServer.RunUnixCmd("kill -9 " + pids, true, out strOut, out logErr);

                            if ((strRet != Comm.Client.AdxServer.CST_RESPONSE_OK) || !String.IsNullOrEmpty(logErr))
                                break;
                        }
                    }
                }

                srvRun.SetPort(portRunSol);

                try
                {
                    // A listener still answering gives an error, even when the kills reported OK;
                    // the full adxd process list is logged first.
                    if (IsRuntimeServerStarted(srvRun, Cfg))
                    {
                        TraceHelper.Error("Error service did not stop. Try stopping service manually on server : " + X3RuntimeName + ". (LibAdm.StopAdxdUnix)");
                        TraceHelper.Warning("Check if the user '" + srvRun.GetUser() + "' has suffisant privileges to stop the service if 'adxd " + X3RuntimeName + "' runs as a different user than '" + srvRun.GetUser() + "'.");

                        TraceHelper.Warning("Please check 'adxd' running processes. " + "'" + X3RuntimeName + "' and '" + portRunSol + "' arguments not found in processes: ");
                        strRet = fsqServer.RunUnixCmd("ps -ef | grep \"adxd\"", true, out strOut, out logErr);
                        if ((strRet == Comm.Client.AdxServer.CST_RESPONSE_OK) && string.IsNullOrEmpty(logErr))
                            TraceHelper.Warning(strOut);

                        return "ERROR_CANT_STOP_SERVICE";
                    }
                }
                catch (Exception ex)
                {
                    TraceHelper.Error("Error in checking service status : " + ex.Message + ". (LibAdm.StopAdxdNT)");
                    return "ERROR_CANT_STOP_SERVICE";
                }

                // strRet holds the last command result from the loop, so a failed search or kill
                // still returns an error after a clean probe.
                if (strRet != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Error while killing adxd listener process : " + strRet + ". (LibAdm.StopAdxdUnix)");
                    return "ERROR_CANT_STOP_SERVICE";
                }
            }
            // Logged after the client is disposed, on the success path only.
            TraceHelper.Info("Order to kill adxd listener process executed. (LibAdm.StopAdxdUnix)");

            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Starts the X3 Runtime service with command adxd.
        /// </summary>
        public string StartRuntime(IAdxComponent server, IServer runtime, out string strOut, out string strErr)
        {
            // Action 1 selects the start branch; the result is OK, NOK or WNG_CANT_START_SERVICE.
            return StopStartRuntimeServer(server, 1, runtime, out strOut, out strErr);
        }

        /// <summary>
        /// Stops the X3 Runtime service with command adxd.
        /// </summary>
        public string StopRuntime(IAdxComponent server, IServer runtime, out string strOut, out string strErr)
        {
            // Action 2 selects the stop branch, which returns OK when no adxd process is found.
            return StopStartRuntimeServer(server, 2, runtime, out strOut, out strErr);
        }
    }
}
