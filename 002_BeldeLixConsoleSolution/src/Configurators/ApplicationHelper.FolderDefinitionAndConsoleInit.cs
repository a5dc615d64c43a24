/*
 * Prepares an imported folder on the server in a fixed order. It first sets up the folder
 * definition in PARAM.ini, then runs an optional user init script, drops the folder's database
 * views according to DbType, optionally empties the SVGCACHE folder, and finally calls a remote
 * init program through the runtime. CreateFolderDef drives this sequence and folds every step into
 * one status string: CST_RESPONSE_OK, a WNG_ code for warnings, or an ERR_ code. The cleaning
 * steps are shell or batch text built by the CleanViews* and CleanSVGFolder helpers. That text is
 * run on the server with AdxSadfsqCli.RunCmd, and its syntax follows the client's Platform.
 * InitConsole goes through TestRuntimeConnection, which retries, may start the runtime and checks
 * the TCP port, before it opens its own AdxClient for the remote call.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Comm;
using BeldeLix.Console.AdxComponents;

using BeldeLix.Console.Comm.Client;

using BeldeLix.Console.Resources;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
	/// ApplicationHelper
	/// </summary>
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        #region UpdateHistFolderDefInParamIni

        /// <summary>
        /// Updates the history folder definition in PARAM.ini
        /// </summary>
        /// <returns></returns>
        private string UpdateHistFolderDefInParamIni()
        {
            const string METHODNAME = " (LibAdm.UpdateHistFolderDefInParamIni)";
            // Local temp directory used as the working area for the downloaded PARAM.ini and the
            // rewritten PARAM.tmp.
            string localTempScriptPath = GetLocalTempScriptPath(false);
            // The remote path is joined with the server's PfSeparator and the local path with
            // Config.LocalPlatformSep, because the server and this machine may use different
            // separators.
            string wResu = AdxAdmSolution.AdxSadfsqCli.GetFile(RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + DosDos + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "PARAM.ini", localTempScriptPath + Config.LocalPlatformSep + string.Empty + "PARAM.ini");
            // Any response other than CST_RESPONSE_OK stops here, before any local file is opened,
            // and the caller receives ERR_CANT_CREATE_FOLDER_DEF.
            if (wResu != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while retrieving file PARAM.ini : " + wResu + "." + METHODNAME);
                return "ERR_CANT_CREATE_FOLDER_DEF";
            }
            try
            {
                // The reader and the writer both use Encoding.Default, so the lines are decoded
                // and re-encoded with the same code page on this machine.
                using (StreamReader sr = new StreamReader(localTempScriptPath + Config.LocalPlatformSep + "PARAM.ini", Encoding.Default))
                {
                    // The false argument truncates any PARAM.tmp left by an earlier run instead of
                    // appending to it.
                    using (StreamWriter sw = new StreamWriter(Convert.ToString(localTempScriptPath + Config.LocalPlatformSep + "PARAM.tmp"), false, Encoding.Default))
                    {
                        // Lines are ended with "\n" on every local platform, which matches the
                        // "\n" separators embedded in the rewritten DOSHIS block below.
                        sw.NewLine = "\n";
                        string line;
                        // The do-while loop ends on the first null from ReadLine, and the else-if
                        // keeps that null from being written as an extra line.
                        do
                        {
                            line = sr.ReadLine();
                            // The match is exact and case-sensitive. The marker and the line after
                            // it are kept, FoldernameToImport is written, and the next original
                            // line is read and dropped. Example: DOSHIS / A / OLD / B becomes
                            // DOSHIS / A / NEWFOLD / B. If the file ends right after the marker,
                            // the null reads concatenate as empty text.
                            if (line == "DOSHIS")
                            {
                                sw.WriteLine(line + "\n" + sr.ReadLine() + "\n" + FoldernameToImport);
                                sr.ReadLine();
                            }
                            else if (line != null)
                            {
                                sw.WriteLine(line);
                            }
                        } while (line != null);
                    }
                }
                // The rewritten file is uploaded as PARAM.tmp next to the original in the same
                // remote folder. This method does not overwrite the server's PARAM.ini itself.
                wResu = AdxAdmSolution.AdxSadfsqCli.CopyFile(localTempScriptPath + Config.LocalPlatformSep + string.Empty + "PARAM.tmp", RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + DosDos + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "PARAM.tmp");
                if (wResu != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error while put file PARAM.tmp : " + wResu + "." + METHODNAME);
                    return "ERR_CANT_CREATE_FOLDER_DEF";
                }
            }
            catch (Exception ex)
            {
                // Local read or write failures, or exceptions from CopyFile, end here with
                // ERR_LOAD_PARAM_INI, a code distinct from the transfer failures above.
                TraceHelper.Error(ex);
                return "ERR_LOAD_PARAM_INI";
            }
            return AdxServer.CST_RESPONSE_OK;
        }
        #endregion

        #region CreateFolderDef

        /// <summary>
        /// CreateFolderDef
        /// </summary>
        /// <returns></returns>
		private string CreateFolderDef()
        {
			// strRet holds the latest step's response. bWarningCreatFol decides an ERR result and
			// bWarningDbClean a WNG result. Most steps after the folder definition only set a flag
			// and carry on, so the later cleaning steps still run.
			string strRet = string.Empty;
			string strCmd;
			string strOut;
			string strErr = string.Empty;
			bool bWarningCreatFol = false;
			bool bWarningDbClean = false;
			// ENG is kept unless the configuration gives a resource language; the value ends up as
			// the session language of the AdxClient in InitConsole.
			string wLanguage = "ENG";

            // One SolutionHelper is shared by the hidden-folder definition and by the Oracle
            // command builders, which read the system login from it.
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

			try
			{
                // The null-conditional ToUpper leaves null when no language is configured, and the
                // IsNullOrEmpty check then keeps the default.
                string _CfgLang = Cfg.GetValue(Cfg.GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY))?.ToUpper();
                if (!string.IsNullOrEmpty(_CfgLang))
                {
                    wLanguage = _CfgLang;
                }

				// When the imported folder is DosDos itself, the definition is created in
				// PARAM.ini. For any other folder, PARAM.ini is only changed when HistoOnly is
				// set. Failures here return at once, unlike the later steps.
				if (FoldernameToImport == DosDos)
				{
					//Hidden folder
					strRet = CreateFolderDefInParamIni(solutionHelper);
                    if (strRet != AdxServer.CST_RESPONSE_OK)
					{
                        TraceHelper.Error("Error while creating file PARAM.tmp : " + strRet + ". (LibAdm.CreateFolderDef)");
						return "ERR_CANT_CREATE_FOLDER_DEF";
					}
				}
				else
				{
					//Normal folder
					if (HistoOnly)
					{
						strRet = UpdateHistFolderDefInParamIni();
						if (strRet != AdxServer.CST_RESPONSE_OK)
						{
                            TraceHelper.Error("Error while creating file PARAM.tmp : " + strRet + ". (LibAdm.CreateFolderDef)");
							return "ERR_CANT_CREATE_FOLDER_DEF";
						}
					}
				}

                // Builds the path of the optional user script in the folder's directory:
                // init_console.sh when Platform is UNIX (compared in upper case), and
                // init_console.cmd otherwise, including when Platform is null.
                string strParam = RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + FoldernameToImport + AdxAdmSolution.AdxSadfsqCli.PfSeparator + (AdxAdmSolution.AdxSadfsqCli.Platform?.ToUpper() == "UNIX" ? "init_console.sh" : "init_console.cmd");
				TraceHelper.Info("Checking user script file " + strParam + " on server. (LibAdm.CreateFolderDef)");
				// A missing script is not a failure; it is only logged.
				if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(strParam) == AdxServer.CST_RESPONSE_OK)
				{
					TraceHelper.Info("User script file " + strParam + " found on server, launching ... (LibAdm.CreateFolderDef)" + Config.LocalPlatformBr + strErr);
					// The long timeout applies only around the user script and is restored right
					// after, so the later RunCmd calls use the default timeout.
					AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                    strRet = AdxAdmSolution.AdxSadfsqCli.RunCmd(strParam, out strOut, out strErr);
                    // Any text on stderr counts as a failure even when the response is OK. A
                    // failure here only raises the warning flag.
                    if (strRet != AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
					{
						bWarningDbClean = true;
						TraceHelper.Warning("Error launching user script file.  " + strRet + " (LibAdm.CreateFolderDef)" + Config.LocalPlatformBr + strErr);
						TraceHelper.Warning(strErr);
						TraceHelper.Warning(strOut);
					}
					AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
				}
				else
				{
					TraceHelper.Info("No user script " + strParam + " on server.");
				}

                string strSQLFile;
                string strSQLSpoolFile;

				/*
				Suppression des vues Oracle
				*/
				switch (DbType)
				{
					// The Oracle branch works in two stages with SQL files in the server's
					// AdxDirTmp. One file is a generator script, and the other is its spool
					// output, which is then run as a script itself.
					case "ORACLE":

						string strSql = string.Empty;
						// Single quotes are doubled so the folder name can sit inside the SQL
						// string literal below. The null-conditional keeps null when there is no
						// folder name.
						string sqlFolder = FoldernameToImport?.Replace("'", "''");

                        strSQLFile = AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "drop_views1.sql";
						strSQLSpoolFile = AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "drop_views2.sql";

						// With headings and feedback off, the spool receives only bare statements.
						// For each view owned by the folder's schema it gets a DROP VIEW and a
						// DROP SEQUENCE named SEQ_ plus the view name, followed by an exit line.
						// Example: owner DEMO with view ITM yields DROP VIEW DEMO.ITM; and DROP
						// SEQUENCE DEMO.SEQ_ITM;.
						strSql += "set head off\n";
						strSql += "set feed off\n";
						strSql += "spool " + strSQLSpoolFile + "\n";
						strSql += "select 'DROP VIEW " + sqlFolder + ".'||VIEW_NAME||';','DROP SEQUENCE " + sqlFolder + ".SEQ_'||VIEW_NAME||';' from dba_views where owner = '" + sqlFolder + "';\n";
						strSql += "select 'exit' from dual;\n";
						strSql += "spool off\n";
						strSql += "exit\n";

						// Writes the generator script text to the server path so that the sqlplus
						// calls built next can read it.
						AdxAdmSolution.AdxSadfsqCli.PutFile(strSQLFile, strSql);

						// A UNIX platform gets the shell variant, and every other value, including
						// null, gets the batch variant.
						switch (AdxAdmSolution.AdxSadfsqCli.Platform?.ToUpper())
						{
							case "UNIX":
                                strCmd = CleanViewsOracleUnix(solutionHelper, strSQLFile, strSQLSpoolFile);
								break;

							default:
                                strCmd = CleanViewsOracleNT(solutionHelper, strSQLFile, strSQLSpoolFile);
								break;
						}
						TraceHelper.Info("Launching database cleaning script file. (LibAdm.CreateFolderDef)");
                        strRet = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strOut, out strErr);
                        if (strRet != AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
						{
							bWarningDbClean = true;
							if (Config.GDEBUG)
							{
								TraceHelper.Debug("Error while launching cmd for " + strSQLFile + "  strErr: " + strErr);
							}
							TraceHelper.Warning("Error launching database cleaning script file. - " + strRet + " (LibAdm.CreateFolderDef)" + Config.LocalPlatformBr + strErr);
							TraceHelper.Warning(strErr);
							TraceHelper.Warning(strOut);
						}
						// In debug mode both SQL files are left on the server for inspection.
						if (!Config.GDEBUG)
						{
							AdxAdmSolution.AdxSadfsqCli.DelFile(strSQLFile);
							AdxAdmSolution.AdxSadfsqCli.DelFile(strSQLSpoolFile);
						}
						break;

					// SQL Server, Azure pool and PostgreSQL all drop views with valfil, driven by
					// the .viw files in the folder, instead of with SQL.
					case "AZUREPOOL":
					case "SQLSERVER":
						strCmd = CleanViewsWithValfil();
						TraceHelper.Info("Launching database cleaning script file. (LibAdm.CreateFolderDef)");
                        strRet = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strOut, out strErr);
                        if (strRet != AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
						{
							bWarningDbClean = true;
							TraceHelper.Debug("Error while launching cmd: " + strCmd + "  strErr: " + strErr);
							TraceHelper.Warning("Error launching database cleaning script file. - " + strRet + " (LibAdm.CreateFolderDef)" + Config.LocalPlatformBr + strErr);
							TraceHelper.Warning(strErr);
							TraceHelper.Warning(strOut);
						}
                        // In debug mode stdout is also logged when the command succeeds.
                        if (Config.GDEBUG && !string.IsNullOrEmpty(strOut))
						{
                            TraceHelper.Debug(strOut ?? "");
						}
						break;
					case "POSTGRESQL":
						strCmd = CleanViewsWithValfil();
						TraceHelper.Info("Launching database cleaning script file. (LibAdm.CreateFolderDef)");
                        strRet = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strOut, out strErr);
                        if (strRet != AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
						{
							bWarningDbClean = true;
							TraceHelper.Debug("Error while launching cmd: " + strCmd + "  strErr: " + strErr);
							TraceHelper.Warning("Error launching database cleaning script file. - " + strRet + " (LibAdm.CreateFolderDef)" + Config.LocalPlatformBr + strErr);
							TraceHelper.Warning(strErr);
							TraceHelper.Warning(strOut);
						}
                        if (Config.GDEBUG && !string.IsNullOrEmpty(strOut))
						{
                            TraceHelper.Debug(strOut ?? "");
						}
						break;
					default:
						// An unknown DbType is only logged. No flag is set, so it does not change
						// the returned status.
						TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.CreateFolderDef)");
						break;
				}

				//Delete contents of SVGCACHE folder name
				if (SvgDel)
				{
					// Removes the whole SVGCACHE directory on the server; a failure only raises
					// the warning flag.
					strCmd = CleanSVGFolder();
					TraceHelper.Info("Cleaning working files ...");
                    strRet = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strOut, out strErr);
                    if (strRet != AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
					{
						bWarningDbClean = true;
						TraceHelper.Warning("Error deleting working files. - " + strRet + " (LibAdm.CreateFolderDef)");
						TraceHelper.Warning(strErr);
						TraceHelper.Warning(strOut);
					}
				}

                // The init program runs unless Histo or NoSupervisorInit is set. Its result maps
                // as follows: -1 raises the error flag, 1 raises the warning flag, and 0 changes
                // nothing.
                if (!Histo && !NoSupervisorInit)
                {
                    // 0 si OK, 1 si warnings, -1 en erreur
                    int nbErr = InitConsole(wLanguage);

                    if (nbErr == -1)
                    {
				        bWarningCreatFol = true;
				    }
                    else if (nbErr == 1)
				    {
                        bWarningDbClean = true;
                    }
                }

				// The error flag outranks the warning flag. With neither set, control falls
				// through to the OK return at the end.
				if (bWarningCreatFol)
				{
					return "ERR_CANT_CREATE_FOLDER_DEF";
				}
				else
				{
					if (bWarningDbClean)
					{
						return "WNG_CANT_CREATE_FOLDER_DEF";
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception logs the localised message, the exception and its stack trace, and
				// always ends with ERR_CANT_CREATE_FOLDER_DEF.
				TraceHelper.Error(ResourceHelper.GetText(Cfg).GetText("errBoSupInitEx") + " (LibAdm.CreateFolderDef)");
                TraceHelper.Error("Error : " + ex.Message + ex.Source + " (LibAdm.CreateFolderDef)" + Config.LocalPlatformBr + ex.Message);
                Config.GLOBALTRACE.Error(ex);
                Config.GLOBALTRACE.Error(ex.StackTrace);
				return "ERR_CANT_CREATE_FOLDER_DEF";
			}

			return AdxServer.CST_RESPONSE_OK;
		}

        /// <summary>
        /// Same as InitConsole(language), but it calls the INSTALL:AINSTALL program and keeps the
        /// same 0, 1, -1 result.
        /// </summary>
        private int InitConsoleFoldersSupervisor(string language)
        {
            // 0 si OK, 1 si warnings, -1 en erreur
            int nbErr = InitConsole(language, "INSTALL:AINSTALL");

            return nbErr;
        }

        /// <summary>
        /// Calls AINSTCONS:INIT_CONSOLE, which is also the fallback that the two-argument overload
        /// uses when progName is null or empty.
        /// </summary>
        private int InitConsole(string language)
        {
            // 0 si OK, 1 si warnings, -1 en erreur
            int nbErr = InitConsole(language, "AINSTCONS:INIT_CONSOLE");

            return nbErr;
        }


        /// <summary>
        /// Initialise la console. <br/>
        /// Lance le pgm d'initialisation depuis la Console (sur le RUNTIME) <br/>
        /// Le dossier doit avoir été créée préalablement
        /// </summary>
        /// <param name="language"></param>
        /// <param name="progName"></param>
        /// <returns>0 si OK, 1 si warnings, -1 en erreur</returns>
        public int InitConsole(string language, string progName)
        {
            // The elapsed time is taken after the remote call returns, so it includes the
            // connection test and any runtime restart.
            DateTime start = DateTime.Now;
            TimeSpan elapsed = new TimeSpan();

            if (string.IsNullOrEmpty(progName))
            {
                progName = "AINSTCONS:INIT_CONSOLE";
            }

            bool bWarningWarnings = false;

            // The main runtime is picked by X3RuntimeName and X3RuntimeHostname. Its ServerName
            // and runtime.adxd.adxport give the endpoint used for both the test and the call.
            IAdxComponent rtComp = AdxSolution.GetComponentRuntimeMain(X3RuntimeName, X3RuntimeHostname);

            TraceHelper.Info(ResourceHelper.GetText(Cfg).GetText("lblStepInitializingSupervisor", rtComp.ServerName + " / " + rtComp?.Name + ":" + rtComp.GetStringValue("runtime.adxd.adxport")));

			//Check runtime connection ; restart runtime if needed
			bool bWarningCreatFol = TestRuntimeConnection(language, rtComp, out string wResu);

            // A new endpoint and client are built for the call, because the client in
            // TestRuntimeConnection is disposed when that method returns. A failed test still goes
            // on to the call, but it already forces the -1 result.
            IServer srv = ServerProvider.GetServer(rtComp.ServerName, Cfg);
            srv.SetPort(rtComp.GetStringValue("runtime.adxd.adxport"));

			//Launching INIT_CONSOLE program
            using (AdxClient adxClient = new AdxClient(ParentFldNameMain, LornetroUser, LornetroPasswd, language, srv, Cfg))
            {
                wResu = adxClient.Connect();
                // The long timeout is set after connecting and before the remote program call.
                adxClient.SetLongTimeout();

                ArrayList wParams = new ArrayList();
                ArrayList wResults = new ArrayList();

                wParams.Add(DosDos ?? string.Empty);    // Dossier cible
                wParams.Add(string.Empty);              // Orign (vide)
                wParams.Add(string.Empty);              // SQL file (vide)

                wResu = adxClient.SendCallRemote(progName, wParams, ref wResults);

                elapsed = DateTime.Now.Subtract(start);

                // The response is compared in upper case. A null response fails the comparison and
                // counts as an error.
                if (wResu?.ToUpper() != AdxServer.CST_RESPONSE_OK)
                {
                    bWarningCreatFol = true;
                    TraceHelper.Warning(ResourceHelper.GetText(Cfg).GetText("errBoSupInit") + " (LibAdm.CreateFolderDef)");
                    TraceHelper.Warning("Could not launch pgm inits " + progName + " - (LibAdm.CreateFolderDef)");
                    TraceHelper.Warning(wResu);
                }
                else
                {
                    // A successful call must return exactly three results. Index 1 holds the
                    // program's status, where only "1" means success, and index 2 holds the path
                    // of its log. Any other count counts as an error.
                    if (wResults == null || wResults.Count != 3)
                    {
                        bWarningCreatFol = true;
                        TraceHelper.Warning("pgm inits " + progName + " execution error - (LibAdm.CreateFolderDef)");

                        if (wResults != null)
                        {
                            TraceHelper.Warning(ResourceHelper.GetText(Cfg).GetText("errBoSupInit") + " (LibAdm.CreateFolderDef)");

                            foreach (string s in wResults)
                            {
                                TraceHelper.Warning(s);
                            }
                        }
                    }
                    else
                    {
                        // A non-string status becomes null through the as cast and takes the
                        // warning path, just like any value other than "1".
                        if (wResults[1] as string != "1")
                        {
                            bWarningWarnings = true;
                            TraceHelper.Warning(ResourceHelper.GetText(Cfg).GetText("errBoSupInit"));
                            TraceHelper.Warning("Error during pgm inits " + progName + " - (LibAdm.CreateFolderDef)");

                            string cheminLog = wResults[2] as string;
                            TraceHelper.Warning("Please check file " + cheminLog);

                            // The log is shown in full and then scanned for "Erreur" or "Error".
                            // Any hit raises the result from a warning (1) to an error (-1).
                            AdxAdmFileHelper fh = new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper);
                            fh.ShowFileContains(cheminLog);

                            int nbErr = fh.AnalyzeLogsShowWarning(cheminLog, new List<string> { "Erreur", "Error" }, 1);
                            if (nbErr > 0)
                            {
                                bWarningCreatFol = true;
                            }
                        }
                    }
                }
            }

            // The success message is written whenever there is no error, including when only
            // warnings were raised. The returns below rank -1 above 1 above 0.
            if (!bWarningCreatFol)
            {
                TraceHelper.Info(ResourceHelper.GetText(Cfg).GetText("msgSupervisorInitializationOk") + $" ({elapsed})");
            }

            if (bWarningCreatFol)
            {
                return -1;
            }

            if (bWarningWarnings)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns true when the runtime could not be reached or started, and false otherwise. The
        /// out wResu holds the last Connect response, which stays a failure response when the
        /// runtime had to be started.
        /// </summary>
        private bool TestRuntimeConnection(string language, IAdxComponent runtime, out string wResu)
        {
            bool bWarningCreatFol = false;
            IServer srv = ServerProvider.GetServer(runtime.ServerName, Cfg);
            srv.SetPort(runtime.GetStringValue("runtime.adxd.adxport"));

            using (AdxClient adxClient = new AdxClient(ParentFldNameMain, LornetroUser, LornetroPasswd, language, srv, Cfg))
            {
                // Silent mode is set on the client in every run mode except CONSOLE.
                if (Trace.RunMode != Trace.RunningMode.CONSOLE)
                {
                    adxClient.SilentMode = true;
                }

                wResu = adxClient.Connect();

                const int waitTime = 3 * 1000;              // attente de 3sec => 3 * 1000 en ms

                // A first failed connect gets one retry after the fixed wait.
                if (wResu != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Cannot connect to Runtime for pgm processes. Host: " + srv.GetHostName() + " Port: " + srv.GetPort() + " ");
                    TraceHelper.Warning($"Retrying in {waitTime / 1000} s ...");
                    Thread.Sleep(waitTime);

                    wResu = adxClient.Connect();
                }

                // After the second failure the cause is diagnosed. If the service is down, it is
                // started; this counts as success only for "OK" with empty stderr, and no
                // reconnect follows. If the service is up, the TCP port is checked from this
                // machine: an unreachable port is an error, and a reachable one earns a third
                // connect after another wait.
                if (wResu != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Warning("Cannot connect to Runtime for pgm processes. Host: " + srv.GetHostName() + " Port: " + srv.GetPort() + " (LibAdm.TestRuntimeConnection)");

                    RuntimeHelper rtHelper = new RuntimeHelper(TraceHelper, Ctrl, Cfg);

                    if (!rtHelper.IsRuntimeServerStarted(srv, Cfg))
                    {
                        TraceHelper.Warning("Runtime service " + runtime.Name + " is not started on host " + srv.GetHostName()
                            + " or the Runtime " + runtime.Name + ":" + runtime.GetStringValue("runtime.adxd.adxport") + " doesn't respond");
                        TraceHelper.Warning("Trying to start Runtime service " + runtime.Name + ", " + srv.GetHostName() + " ... ");
                        string warningMessageRt1 = rtHelper.StartRuntime(runtime, srv, out string strOut, out string strErr);

                        if (warningMessageRt1 == "OK" && string.IsNullOrEmpty(strErr))
                        {
                            TraceHelper.Info("Runtime service " + runtime.Name + " started, " + srv.GetHostName() + " " + srv.GetPort());
                        }
                        else
                        {
                            TraceHelper.Warning("Error: Could NOT start runtime service " + runtime.Name + ", " + srv.GetHostName() + " " + srv.GetPort() + ". Mesg : " + warningMessageRt1 + "  - " + strErr + " ");

                            TraceHelper.Warning(ResourceHelper.GetText(Cfg).GetText("errBoSupInit") + " (LibAdm.TestRuntimeConnection)");
                            TraceHelper.Warning(warningMessageRt1 + " (LibAdm.TestRuntimeConnection)");
                            bWarningCreatFol = true;
                        }
                    }
                    else
                    {
                        // A running service whose port this station cannot open is reported with
                        // firewall and port-test hints and counts as an error.
                        if (!SolutionHelper.CheckTcpPortFromConsole(srv.GetHostName(), srv.GetPort(), out string erreur))
                        {
                            TraceHelper.Warning("Error while testing port '" + srv.GetHostName() + ":" + X3RuntimePort + "'. Message : " + erreur);
                            TraceHelper.Warning("The Runtime service '" + X3RuntimeName + "' is running correctly on '" + srv.GetHostName() + "', BUT the local station '"
                                + System.Net.Dns.GetHostName() + "' CANNOT connect to TCP port '" + srv.GetHostName() + ":" + X3RuntimePort + "'. ");
                            TraceHelper.Warning("Please check the Firewall on the host '" + srv.GetHostName() + "', or change the port " + X3RuntimePort + " for your Runtime");
                            TraceHelper.Warning("You can test the port with 'Ncat' for example. " + Config.LocalPlatformBr + " Ex:  nc -zv " + srv.GetHostName() + " " + X3RuntimePort + " from " + System.Net.Dns.GetHostName());

                            TraceHelper.Warning(ResourceHelper.GetText(Cfg).GetText("errBoSupInit") + " (LibAdm.TestRuntimeConnection)");
                            TraceHelper.Warning(wResu + " (LibAdm.TestRuntimeConnection)");
                            bWarningCreatFol = true;
                        }
                        else
                        {
                            Thread.Sleep(waitTime);
                            wResu = adxClient.Connect();

                            if (wResu != AdxServer.CST_RESPONSE_OK)
                            {
                                TraceHelper.Warning(ResourceHelper.GetText(Cfg).GetText("errBoSupInit") + " (LibAdm.TestRuntimeConnection)");
                                TraceHelper.Warning(wResu + " (LibAdm.TestRuntimeConnection)");
                                bWarningCreatFol = true;
                            }
                            else
                            {
                                TraceHelper.Info("Finally, Runtime service " + runtime.Name + " is responding, " + srv.GetHostName() + " " + srv.GetPort() + "  (LibAdm.TestRuntimeConnection)");
                            }
                        }
                    }
                }
            }

            return bWarningCreatFol;
        }

        /// <summary>
        /// CleanSVGFolder
        /// </summary>
        /// <returns></returns>
		private string CleanSVGFolder()
		{
			string strCmd;
			//Delete contents of SVGCACHE folder name
            if (Strings.UCase(AdxAdmSolution.AdxSadfsqCli.Platform) == "UNIX")
			{
				// On Unix the runtime's .profile is sourced before rm -rf. On Windows env.bat is
				// called before rmdir /S /Q. The SVG path is built with the separator that matches
				// the platform.
				strCmd = ". " + X3RuntimeDir + "/.profile\n";
				strCmd += "rm -rf " + GetSVGFolderPath("/") + "\n";
			}
			else
			{
				strCmd = "Call \"" + X3RuntimeDir + "\\bin\\env.bat\"\r\n";
				strCmd += "rmdir /S /Q " + GetSVGFolderPath("\\") + "\r\n";

			}

			return strCmd;
		}

		/// <summary>
		/// CleanViewsOracleNT
		/// </summary>
		/// <param name="solutionHelper"></param>
		/// <param name="strSQLFile"></param>
		/// <param name="strSQLSpoolFile"></param>
		private string CleanViewsOracleNT(SolutionHelper solutionHelper, string strSQLFile, string strSQLSpoolFile)
		{
            // env.bat prepares the runtime environment. sqlplus then runs twice: first the
            // generator script, which writes the spool file, then the spool file, which executes
            // the drops.
            string strCmd = "Call \"" + X3RuntimeDir + "\\bin\\env.bat\"\r\n";

			// Force code table encoding for request on Oracle database
			strCmd += "set NLS_LANG=AMERICAN_AMERICA.AL32UTF8\r\n";

			strCmd += "%ORACLE_HOME%\\bin\\sqlplus " + solutionHelper.GetOracleSystemLogin()
				+ "/" + solutionHelper.GetOracleSystemPwd() + " @\"" + strSQLFile + "\"\r\n";

			strCmd += "%ORACLE_HOME%\\bin\\sqlplus " + solutionHelper.GetOracleSystemLogin()
				+ "/" + solutionHelper.GetOracleSystemPwd() + " @\"" + strSQLSpoolFile + "\"\r\n";

			// The first two characters of RemoteFoldersDir are emitted as a command to switch
			// drives, because cmd's cd does not change the current drive. Example: D:\apps\folders
			// yields D:. This needs a path of at least two characters.
			strCmd += RemoteFoldersDir.Substring(0, 2) + "\r\n";

			strCmd += "cd " + RemoteFoldersDir + "\\" + FoldernameToImport + "\\FIL\r\n";
			// For each .viw file in FIL, every file sharing its base name is deleted; ITM.viw
			// gives del ITM.*. The %% doubling is what batch files need for loop variables.
			strCmd += "for %%i in (*.viw) do del /q /f %%~ni.*\r\n";
			strCmd += string.Empty + "\r\n";

			return strCmd;
		}

        /// <summary>
        /// CleanViewsOracleUnix
        /// </summary>
        /// <param name="strSQLFile"></param>
        /// <param name="strSQLSpoolFile"></param>
        /// <param name="solutionHelper"></param>
        private string CleanViewsOracleUnix(SolutionHelper solutionHelper, string strSQLFile, string strSQLSpoolFile)
        {
            string strCmd = ". " + X3RuntimeDir + "/.profile\n";

			// Force code table encoding for request on Oracle database
			strCmd += "export NLS_LANG=AMERICAN_AMERICA.AL32UTF8\n";

            strCmd += "${ORACLE_HOME}/bin/sqlplus " + solutionHelper.GetOracleSystemLogin()
                + "/" + solutionHelper.GetOracleSystemPwd() + " @" + strSQLFile + "\n";
            strCmd += "${ORACLE_HOME}/bin/sqlplus " + solutionHelper.GetOracleSystemLogin()
                + "/" + solutionHelper.GetOracleSystemPwd() + " @" + strSQLSpoolFile + "\n";

            // The view cleanup works inside the folder's FIL directory.
            strCmd += "cd " + RemoteFoldersDir + "/" + FoldernameToImport + "/FIL\n";

            // This generates clean_views.sh. find lists every .viw under FIL with its full path,
            // sed turns .viw into .*, and awk prefixes rm -f. For example, /f/FIL/ITM.viw gives rm
            // -f /f/FIL/ITM.*, and the glob expands when the script runs.
            strCmd += "echo \"#!/bin/sh\" > clean_views.sh \n";
            strCmd += "echo >> clean_views.sh \n";
            strCmd += "for files in $( find $PWD -name '*.viw' ) ; do echo $files | sed 's/\\.viw/.*/g' | awk '{print \"rm -f \" $0; }' >> clean_views.sh ; done\n";
            strCmd += "/bin/sh clean_views.sh\n";
            // In debug mode the generated script is kept on the server.
            if (!Config.GDEBUG)
            {
                strCmd += "rm -f clean_views.sh\n";
            }

            return strCmd;
        }

        /// <summary>
        /// Supprime les vues des tables via valfil.
        /// </summary>
        private string CleanViewsWithValfil()
        {
            string strCmd = string.Empty;
            // The Unix branch writes a script that runs valfil -d with the folder and the view
            // name for each .viw file, and echoes each deletion.
            if (Strings.UCase(AdxAdmSolution.AdxSadfsqCli.Platform) == "UNIX")
            {
                strCmd = ". " + X3RuntimeDir + "/.profile\n";
                strCmd += "cd " + RemoteFoldersDir + "/" + FoldernameToImport + "/FIL\n";
                strCmd += "echo \"#!/bin/sh\" > clean_views.sh \n";
                // The generated script sources .profile itself because it runs in a separate
                // /bin/sh process.
                strCmd += "echo \". " + X3RuntimeDir + "/.profile\" >> clean_views.sh\n";
                strCmd += "echo >> clean_views.sh \n";
                // -printf "%f\n" yields bare file names, and sed then strips .viw, so ITM.viw
                // gives valfil -d FOLDER ITM.
                strCmd += "for files in $( find $PWD -name '*.viw' -printf \"%f\\n\"); ";
                strCmd += "do echo $files | sed 's/\\.viw//g' | awk '{print \"valfil -d " + FoldernameToImport + " \" $0\"; echo Delete view " + FoldernameToImport + ".\" $0\";\" }' >> clean_views.sh ; done\n";
                strCmd += "/bin/sh clean_views.sh\n";
                if (!Config.GDEBUG)
                {
                    strCmd += "rm -f clean_views.sh\n";
                }
            }
            else
            {
                strCmd = "Call \"" + X3RuntimeDir + "\\bin\\env.bat\"\r\n";
                strCmd += RemoteFoldersDir.Substring(0, 2) + "\r\n";
                strCmd += "cd " + RemoteFoldersDir + "\\" + FoldernameToImport + "\\FIL\r\n";
                // %%~ni is the file's base name without extension. Each view is removed with
                // valfil first, and the loop on the next line then deletes the files sharing that
                // base name.
                strCmd += "for %%i in (*.viw) do valfil.exe -d " + FoldernameToImport + " %%~ni\r\n";
                strCmd += "for %%i in (*.viw) do del /q /f %%~ni.*\r\n";
                strCmd += string.Empty + "\r\n";

                return strCmd;
            }

            return strCmd;
        }

        #endregion

    }
}
