/*
 * Starts and stops the adxd runtime listener on the host named by an IServer, and checks whether a
 * listener answers. StopStartRuntimeServer picks a path from the remote shell's platform. On Unix
 * it either drives a systemd unit or, in legacy mode, launches adxd under nohup or finds its pid
 * with ps and signals it. Elsewhere it runs net start or net stop. IsRuntimeServerStarted asks the
 * listener for its directory and treats only connection failures as "not started". The two quoting
 * helpers wrap names and paths that are spliced into shell command lines.
 */
namespace BeldeLix.Console.Solution.Configurators
{
    #region Using Directives

    using BeldeLix.Console.AdxComponents;
    using BeldeLix.Console.Comm;
    using BeldeLix.Console.Comm.Client;
    
    using BeldeLix.Console.Resources.Configuration;

    using System;

    #endregion Using Directives

    public partial class RuntimeHelper : ConfiguratorHelper
    {
        /// <summary>
        /// The integer codes are set explicitly: Yes is 0, No is 1, STRICT is 2.
        /// </summary>
        private enum enumEncryptionOptions
        {
            Yes = 0
            ,
            No = 1
            ,
            STRICT = 2,
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' (close the
        /// span, add an escaped quote, reopen the span). For example, it's becomes 'it'\''s', and
        /// null becomes ''.
        /// </summary>
        private static string QuoteUnixArgument(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Wraps the value in double quotes and removes any embedded double quotes instead of
        /// escaping them. For example, a"b becomes "ab", and null becomes "".
        /// </summary>
        private static string QuoteDosArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// When running under Linux, a special command must be used to stop or start the runtime as a service
        /// %1: The list of runtime requests/defaults
        /// %2: 1 to start, 2 to stop adxd
        /// %3: the qualified runtime object
        /// Use the command
        /// systemctl start x3erp
        /// systemctl stop x3erp
        /// </summary>
        private string StopStartRuntimeServer(IAdxComponent runtimeServer, int action, IServer runtime, out string strOut, out string strErr)
        {
            // Starts as NOK, so on Unix an action other than 1 or 2 falls through the default case
            // and returns NOK.
            string strResult = BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_NOK;
            strOut = null;
            strErr = null;

            // Let us initialize the component with some info, saves us tons of parameter passing!
            if (this.XmlComposantRuntime == null)
            {
                // Cached only while null, so later calls with a different component keep the first
                // document. StopAdxdRuntimeUnix reads the name, type, family and server name from
                // this XML.
                this.XmlComposantRuntime = runtimeServer.ToXml();
            }

            // Shell client for the runtime's own host; its Platform decides between the Unix
            // branch and the net start/stop branch.
            ISadFsq srvShell = ClientBuilder.NewSadfsq(ServerProvider.GetServer(runtime.GetHostName(), this.Cfg), this.Cfg);
            if (srvShell.Platform == ConfigCST.CST_UNIX)
            {
                switch (action)
                {
                    case 1:
                        if (this.UseLinuxRuntimeService)
                        {
                            // The systemd commands go through AdxAdmAdxInstall.AdxSadfsqCli rather
                            // than srvShell, with the service name single-quoted.
                            strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl start " + QuoteUnixArgument(this.LinuxServiceName), true, out strOut, out strErr);
                            if (strResult != BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK)
                            {
                                if (!string.IsNullOrEmpty(strErr))
                                {
                                    TraceHelper.Debug(strErr);
                                }
                                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                                // The retry prefixes the command with sudo explicitly.
                                strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("sudo systemctl start " + QuoteUnixArgument(this.LinuxServiceName), true, out strOut, out strErr);
                            }
                            // Any stderr text counts as failure, even when the result is OK.
                            if (strResult != BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
                            {
                                TraceHelper.Error(strErr);
                                TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl start " + this.LinuxServiceName + "' to launch the service");
                                return ("WNG_CANT_START_SERVICE");
                            }
                            break;
                        }
                        // The random suffix gives each start its own wrapper script name, such as
                        // startadxd12345 in the runtime tmp directory.
                        string strRnd = Convert.ToString(Config.RANDOM_GENERATOR.Next());
                        string wishfileName = this.GetX3RuntimeTmpDir("/") + "/startadxd";
                        string pathNotifFileName = this.GetX3RuntimeTmpDir("/") + "/pwdpath";
                        #region cmd to launch adxd

                        // WITHOUT "nohup" adxd could be stopped after the parent close its connection
                        string cmds = "echo " + QuoteUnixArgument(runtimeServer.Path + wishfileName) + " \\& > " + wishfileName + strRnd + " ; chmod u+x " + wishfileName + strRnd +
                           "; cd " + QuoteUnixArgument(runtimeServer.Path) + ";. " + QuoteUnixArgument(runtimeServer.Path + "/.profile") +
                           "; echo $PWD >> " + pathNotifFileName +
                           "; cd " + this.GetX3RuntimeTmpDir("/") +
                           ";nohup " + wishfileName + strRnd;

                        #endregion cmd to launch adxd
                        // The chain works in steps. First, echo writes one line into
                        // startadxd<rnd>: the quoted path followed by a literal & (escaped so the
                        // outer shell does not background echo). chmod then makes that file
                        // executable. The shell enters runtimeServer.Path, sources its .profile
                        // and appends the working directory to pwdpath. Finally it changes to the
                        // tmp directory and runs the wrapper under nohup, so adxd starts in the
                        // background with the profile's environment.
                        strResult = srvShell.RunUnixCmd(cmds, true, out strOut, out strErr);
                        break;
                    case 2:

                        //pid of the holder is the 2nd parameter found in "ps -ef" command 
                        // return of stop adxd is ok even if adxd not already running

                        if (this.UseLinuxRuntimeService)
                        {
                            // The first attempt passes false; the retry repeats the same command
                            // passing true.
                            strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl stop " + QuoteUnixArgument(this.LinuxServiceName), false, out strOut, out strErr);
                            if (strResult != BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK)
                            {
                                if (!string.IsNullOrEmpty(strErr))
                                {
                                    TraceHelper.Debug(strErr);
                                }
                                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                                strResult = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd("systemctl stop " + QuoteUnixArgument(this.LinuxServiceName), true, out strOut, out strErr);
                            }
                            if (strResult != BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
                            {
                                TraceHelper.Error(strErr);
                                TraceHelper.Warning(Config.LocalPlatformBr + "Launch the command 'sudo systemctl stop " + this.LinuxServiceName + "' to launch the service");
                                return ("WNG_CANT_START_SERVICE");
                            }
                            break;
                        }

                        // Column 2 of ps -ef is the pid. The filter keeps lines containing "adxd"
                        // and the quoted component name.
                        string cmdAdxdPid = "ps -ef | grep \"adxd\" | grep " + QuoteUnixArgument(runtimeServer.Name) + " | awk '{print $2}'";
                        strResult = srvShell.RunUnixCmd(cmdAdxdPid, true, out strOut, out strErr);
                        // A non-OK result or any stderr text gives NOK, and no signal is sent.
                        if (strResult != BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK || strErr.Trim() != "")
                        {
                            strResult = BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_NOK;
                            break;
                        }

                        //case where only the attribute 'name' of the process is taken in account
                        if (string.IsNullOrEmpty(strOut))
                        {
                            // Falls back to matching the listener's port. The backslash in '\-s
                            // 1234' stops grep from reading -s as one of its own options.
                            cmdAdxdPid = "ps -ef | grep \"adxd\" | grep " + QuoteUnixArgument("\\-s " + runtimeServer.GetStringValue("runtime.adxd.adxport")) + " | awk '{print $2}'";
                            strResult = srvShell.RunUnixCmd(cmdAdxdPid, true, out strOut, out strErr);
                            if (strResult != BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK || strErr.Trim() != "")
                            {
                                strResult = BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_NOK;
                                break;
                            }
                        }

                        // Neither search found a pid, so the last search's OK result is returned
                        // unchanged.
                        if (string.IsNullOrEmpty(strOut?.Trim()))
                        {
                            break;
                        }

                        string idToKill = strOut?.Trim();
                        // Only the first pid is signaled: "4321\n4400" gives "4321". The index is
                        // tested with > 0 because the output was already trimmed and cannot start
                        // with a newline.
                        if (idToKill.IndexOf("\n") > 0)
                        {
                            idToKill = idToKill.Substring(0, idToKill.IndexOf("\n")).Trim();
                        }

                        // Sends SIGUSR1 to that pid, and first appends the shell's working
                        // directory to /tmp/pwdpath.
                        string cmdStopAdxd = "echo $PWD >> /tmp/pwdpath ; kill -USR1 " + idToKill;
                        strResult = srvShell.RunUnixCmd(cmdStopAdxd, true, out strOut, out strErr);
                        if (strResult != BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK || strErr.Trim() != "")
                        {
                            strResult = BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_NOK;
                        }
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Here action 1 starts and any other value stops, unlike the Unix branch, where
                // unknown actions run nothing.
                strResult = srvShell.RunDosCmd("net " + (action == 1 ? "start" : "stop") + " " + QuoteDosArgument(runtimeServer.Name), out strOut, out strErr);

            }
            return strResult;
        }

        /// <summary>
        /// Returns true by default. Exceptions from creating the client or from AskWhat are not
        /// caught here; StopAdxdNT and StopLegacyServiceLinux wrap their calls in try/catch.
        /// </summary>
        public bool IsRuntimeServerStarted(IServer psrvRuntime, Config pConfig)
        {
            bool adxdStarted = true;
            using (IAdxdWhat csAdxd = ClientBuilder.NewAdxdWhat(psrvRuntime.GetHostName(), psrvRuntime.GetPort(), psrvRuntime.GetUser(), psrvRuntime.GetPwd(), pConfig))
            {
                string strResult = csAdxd.AskWhat(CommCST.CST_ADXDIR);
                if (strResult.StartsWith(CommCST.CST_ERR_MESSAGE_PREFIX))
                {
                    // The listener answered, but the account could not open a session; this still
                    // counts as started.
                    if (strResult == "ERR_CANT_LAUNCH")
                    {
                        TraceHelper.Warning("Service started but account " + psrvRuntime.GetUser() + " could not connect : " + strResult + ". (LibAdm.StopAdxdNT)");
                        TraceHelper.Warning("Please check the account " + psrvRuntime.GetUser() + " for a valid account");
                    }
                    // Only these two errors mean nothing is listening; any other ERR-prefixed
                    // reply still returns true.
                    if (strResult == "ERR_CONNECT" || strResult == "ERR_CANT_OPEN")
                    {
                        adxdStarted = false;
                    }
                }
                else
                {
                    // Side effect: a successful reply copies the detected platform onto the
                    // caller's IServer.
                    psrvRuntime.Platform = csAdxd.Platform;
                }
            }
            return adxdStarted;
        }
    }
}
