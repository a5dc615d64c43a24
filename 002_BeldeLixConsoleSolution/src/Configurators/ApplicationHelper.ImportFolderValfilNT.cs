/*
 * Imports a folder's table data into a database by generating command scripts and running them on
 * the server through AdxAdmSolution.AdxSadfsqCli. ImportCreateSequencesScriptAndDumpOracleNT
 * writes a local .bat that runs a SQLPLUS sequence script. When bulk import is on, it also finds
 * an Oracle dump and adds imp or impdp lines to the caller's ref command string.
 * LaunchValfilImportNT loads one group of tables, either through uploaded PowerShell scripts
 * (GetValFilImportCommandPowerShell) or through a batch built by GetValFilImportCommandNT, and
 * then checks the .tra trace and bcp log. Timeouts on the shared client are raised for these runs
 * and reset after failures, and outcomes are returned as status strings or ErrorLevel values.
 */
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Builds the sequence batch and, for bulk import, the dump-loading commands. The .bat file
        /// only gets the env.bat call, the SQLPLUS line and spacing; the imp/impdp lines go into
        /// the ref command, which is rebuilt from scratch, and dumpFile reports the chosen dump.
        /// The method returns CST_RESPONSE_OK or "OK" on success, or "ERR_DATABASE_DUMP_FILE" when
        /// no usable dump is found.
        /// </summary>
        private string ImportCreateSequencesScriptAndDumpOracleNT(string scriptsPath, string adxFolderSeqWithoutExt, ref string dumpFile, string dumpLogFile, ref string command)
        {
            // Starts as OK so that a run without bulk import returns success after writing only
            // the sequence script.
            var result = AdxServer.CST_RESPONSE_OK;
            var strResult = string.Empty;
            var strErreur = string.Empty;

            // The same save folder holds the .sql sequence script, the .dmp/.pdmp dumps and the
            // target of the Oracle directory object created below.
            var svgFolder = GetSVGFolderPath(AdxAdmSolution.AdxSadfsqCli.PfSeparator);
            var solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            // Overwrites any previous .bat (append is false). The writer is disposed in the
            // finally block, so the file is closed even on the early "ERR_DATABASE_DUMP_FILE"
            // returns inside the try.
            var writer = new StreamWriter(scriptsPath + Config.LocalPlatformSep + adxFolderSeqWithoutExt + ".bat", false, ConfiguratorHelper.Codage_8859_1);
            const string loadFromDump = "Loading data from dump file ... (LibAdm.RunValfilImportFolderNT)";
            try
            {
                var commandTmp = @"Call """ + X3RuntimeDir + @"\bin\env.bat""";
                writer.WriteLine(commandTmp);
                // Assignment, not append: whatever the caller passed in command is discarded, and
                // every later imp/impdp line runs after env.bat.
                command = commandTmp + "\r\n";

                // The password is left as the batch's first argument (%1), so it is supplied when
                // the .bat is run rather than written into it.
                var commandTmp2 = @"SQLPLUS " + solutionHelper.GetOracleSystemLogin() + "/" + "%1" + @" @" + svgFolder + @"\" + adxFolderSeqWithoutExt + ".sql";
                writer.WriteLine(commandTmp2);
                if (UseBulkDBImport)
                {
                    writer.WriteLine(" ");
                    TraceHelper.Info(loadFromDump);
                    // import data from dump file
                    var strUserName = solutionHelper.GetOracleSystemLogin();
                    var strUserPwd = solutionHelper.GetOracleSystemPwd();
                    solutionHelper.GetDataBaseServerVersion();
                    DbVersion = AdxSolution.ComponentDatabase.GetStringValue("database.software.dbver");

                    // SearchFile returns either the bare name of the listed .dmp file or the
                    // sentinel "ERR_DATABASE_DUMP_FILE", which selects the impdp branch below.
                    result = SearchFile(svgFolder, "*.dmp");
                    TraceHelper.Info("Search dump file *.dmp in " + svgFolder + " : " + result);

                    // Extract from the file to import, exp or expdp must be specified
                    var dumpDir = svgFolder;
                    // Built unconditionally; on the sentinel path it holds a meaningless name and
                    // is reassigned in the else branch before use.
                    var dumpFromFilename = svgFolder + AdxAdmSolution.AdxSadfsqCli.PfSeparator + result;

                    // A .dmp was found, so the classic imp tool is used. The source schema is
                    // taken from the file name: "SRC.dmp" gives fromuser=SRC
                    // touser=FoldernameToImport.
                    if (result != "ERR_DATABASE_DUMP_FILE")
                    {
                        result = "OK";
                        dumpFile = dumpFromFilename;
                        var srcSchemaName = Path.GetFileNameWithoutExtension(dumpFromFilename);
                        TraceHelper.Info("Dump file found: " + dumpFromFilename + "  Original schema: " + srcSchemaName + "  Target schema: " + FoldernameToImport + ". Tool '%ORACLE_HOME%\\bin\\imp.exe' will be launched.");
                        // imp output and errors are redirected into dumpLogFile, so the caller
                        // reads the import log from that file and not from the command's output.
                        command += @"%ORACLE_HOME%\bin\imp.exe  " + strUserName + "/" + strUserPwd + " file=" + dumpFromFilename + " buffer=500000 " +
                                   "fromuser=" + srcSchemaName  + " touser=" + FoldernameToImport  + " commit=yes ignore=yes grants=no > " + dumpLogFile + " 2>&1 \r\n";
                        // "if errorlevel N" means exit code >= N, so the nested test is true only
                        // for exit code exactly 1, and the marker is echoed to stderr for the
                        // caller to detect.
                        command += "if errorlevel 1 if Not errorlevel 2 echo \"ERR_DATABASE_DUMP_FILE\" 1>&2" + "\r\n";
                    }
                    else // expdp
                    {
                        // To to use the bin\imp version modify
                        // configuration.xml  dataImport OracleHome ("database.software.dbhome")
                        // set ORACLE_HOME=d:\app\oracle\product\12.2.0.1
                        // set PATH=%ORACLE_HOME%\bin;%PATH%  before impdp command
                        var oracleHomeInConf = AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome");
                        // The null-conditional operators give null when XmlComposantRuntime or the
                        // node is missing, which makes the override condition below false.
                        var odbcHomeInConfXml = XmlComposantRuntime?.SelectSingleNode("/module/runtime.odbc.dbhome")?.InnerText;
                        var forcedbLinkOdbcOracleHome = XmlComposantRuntime?.SelectSingleNode("/module/runtime.odbc.forcedblink")?.InnerText;
                        // ORACLE_HOME and PATH are overridden only when forcedblink is "true" (any
                        // case) and both the ODBC home and the configured database home are
                        // non-empty.
                        if (!string.IsNullOrEmpty(forcedbLinkOdbcOracleHome) && forcedbLinkOdbcOracleHome.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(odbcHomeInConfXml) && !string.IsNullOrEmpty(oracleHomeInConf))
                        {
                            TraceHelper.Debug("Override ORACLE_HOME=" + oracleHomeInConf + " to launch impdp in the same version.");
                            command += "set ORACLE_HOME=" + oracleHomeInConf + "\r\n";
                            command += "set PATH=" + oracleHomeInConf + "\\bin;%PATH%\r\n";
                        }
                        // Check .pdmp extension to allow .dmp and .pdmp existing in the same folder
                        dumpFromFilename = dumpDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + FoldernameToImport;
                        result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(dumpFromFilename + ".pdmp");
                        if (result == AdxServer.CST_RESPONSE_OK)
                        {
                            dumpFromFilename = dumpFromFilename + ".pdmp";
                            dumpFile = dumpFromFilename;
                            TraceHelper.Info("Found dump file " + dumpFromFilename + "  (LibAdm.RunValfilImportFolderNT)");
                            // Writes a temporary SQL script that creates an Oracle directory
                            // object named FoldernameToImport_FolderImportData, pointing at the
                            // save folder; impdp reads dumps only through such a directory object.
                            AdxAdmSolution.AdxSadfsqCli.PutFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "dirsql.sql", "create directory " + FoldernameToImport + "_" + FolderImportData + @" as '" + svgFolder + @"';" + "\r\nexit;");
                            // Prefixing command runs env.bat and any ORACLE_HOME override before
                            // sqlplus, so the directory is created with the same Oracle home that
                            // impdp will use.
                            AdxAdmSolution.AdxSadfsqCli.RunCmd(command + "sqlplus -L " + strUserName + "/" + strUserPwd + " @" + AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + @"\dirsql.sql", out strResult, out strErreur);
                            AdxAdmSolution.AdxSadfsqCli.DelFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "dirsql.sql");
                            // Same-named schema, so no remap is needed; content=DATA_ONLY loads
                            // rows into tables that already exist in the target schema.
                            command += @"%ORACLE_HOME%\bin\impdp.exe  " + strUserName + "/" + strUserPwd + " logfile=" + FoldernameToImport + ".log  directory=" + FoldernameToImport + "_" + FolderImportData + " dumpfile=" + FoldernameToImport + ".pdmp schemas=" + FoldernameToImport + " content=DATA_ONLY 2>&1 \r\n";
                            command += "if errorlevel 1 if not errorlevel 2 echo \"ERR_DATABASE_DUMP_FILE\" 1>&2" + "\r\n";
                        }
                        else
                        {
                            // Fallback: lists every .pdmp in the dump folder, bare names only, to
                            // find one whose name differs from the target folder.
                            result = AdxAdmSolution.AdxSadfsqCli.RunCmd("dir /b " + dumpDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "*.pdmp", out strResult, out strErreur);

                            // A non-OK status or any stderr text, such as the shell's message when
                            // nothing matches, aborts. The default timeout is restored and the
                            // writer is still closed by the finally block.
                            if (result != AdxServer.CST_RESPONSE_OK || strErreur != string.Empty)
                            {
                                TraceHelper.Error("Error when searching for dump file " + result + "  ... (LibAdm.RunValfilImportFolderNT)");
                                TraceHelper.Error(strResult);
                                TraceHelper.Error(strErreur);
                                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                                return "ERR_DATABASE_DUMP_FILE";
                            }

                            // The trailing line break from dir is removed so the name can be
                            // appended to a path and used in the impdp arguments.
                            strResult = strResult.Trim();
                            dumpFromFilename = dumpDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + strResult;
                            result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(dumpFromFilename);
                            if (result == AdxServer.CST_RESPONSE_OK)
                            {
                                TraceHelper.Info("Found dump file " + dumpFromFilename + " (LibAdm.RunValfilImportFolderNT)");
                                // From here on only the bare file name is kept, because impdp
                                // resolves dumpfile relative to the directory object, not as a
                                // full path.
                                dumpFromFilename = strResult;
                                AdxAdmSolution.AdxSadfsqCli.PutFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "dirsql.sql", "create directory " + FoldernameToImport + "_" + FolderImportData + @" as '" + svgFolder + @"';" + "\r\nexit;");
                                AdxAdmSolution.AdxSadfsqCli.RunCmd(command + "sqlplus -L " + strUserName + "/" + strUserPwd + " @" + AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + @"\dirsql.sql", out strResult, out strErreur);
                                AdxAdmSolution.AdxSadfsqCli.DelFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "dirsql.sql");

                                // The source schema is the name up to the first dot, e.g.
                                // "SRC.pdmp" gives remap_schema=SRC:FOLDER, so rows are loaded
                                // into the target folder's schema.
                                var toImport = dumpFromFilename.Split('.')[0];
                                command += @"%ORACLE_HOME%\bin\impdp.exe " + strUserName + "/" + strUserPwd + " logfile=" + FoldernameToImport + ".log directory=" + FoldernameToImport + "_" + FolderImportData + " dumpfile=" + dumpFromFilename + " remap_schema=" + toImport + ":" + FoldernameToImport + " content=DATA_ONLY 2>&1 \r\n";
                                command += "if errorlevel 1 if not errorlevel 2 echo \"ERR_DATABASE_DUMP_FILE\" 1>&2" + "\r\n";
                            }
                            else
                            {
                                TraceHelper.Error("Error when searching for dump file " + result + "  ... (LibAdm.RunValfilImportFolderNT)");
                                TraceHelper.Error(strResult);
                                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                                return "ERR_DATABASE_DUMP_FILE";
                            }
                        }
                    }
                    writer.WriteLine(" ");
                }
            }
            finally
            {
                writer?.Dispose();
            }

            // Returns "OK" for a .dmp, CST_RESPONSE_OK for a .pdmp found by either lookup, or the
            // initial OK when bulk import is off.
            return result;
        }

        /// <summary>
        /// Lists files matching fileToSearch in remoteFolder on the server's platform and confirms
        /// that the listed name exists. Returns that bare name, or "ERR_DATABASE_DUMP_FILE" after
        /// resetting the default timeout.
        /// </summary>
        private string SearchFile(string remoteFolder, string fileToSearch)
        {
            string result;
            string strResult, strErreur;

            // On UNIX the cd and ls are sent as two lines of one command. ls -1 prints one name
            // per line, like dir /b on Windows.
            if (AdxAdmSolution.AdxSadfsqCli.Platform == "UNIX")  // server_unix
                result = AdxAdmSolution.AdxSadfsqCli.RunCmd("cd " + remoteFolder + "\nls -1 " + fileToSearch, out strResult, out strErreur);
            else // Windows
                result = AdxAdmSolution.AdxSadfsqCli.RunCmd("dir /b " + remoteFolder + AdxAdmSolution.AdxSadfsqCli.PfSeparator + fileToSearch, out strResult, out strErreur);
            // Stderr text counts as failure even with an OK status, so a pattern with no match,
            // which both shells report on stderr, ends here.
            if (result != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErreur))
            {
                TraceHelper.Error("Error when searching for dump file " + result + " ... (LibAdm.SearchFileWin)");
                TraceHelper.Error(strResult);
                TraceHelper.Error(strErreur);
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                return "ERR_DATABASE_DUMP_FILE";
            }


            // At least on Linux, the new line should be removed to use this name
            // afterwards on SQL commands!
            strResult = strResult.Trim();
            var dumpFromFilename = remoteFolder + AdxAdmSolution.AdxSadfsqCli.PfSeparator + strResult;
            // Checking existence of folder + separator + listed name confirms that the listing
            // gave exactly one usable file name.
            result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(dumpFromFilename);
            if (result == AdxServer.CST_RESPONSE_OK)
            {
                // Only the bare name is returned; callers rebuild the full path with their own
                // folder and separator.
                dumpFromFilename = strResult;
                return dumpFromFilename;
            }
            else
            {
                TraceHelper.Error("Error when searching for dump file " + result + "  ... (LibAdm.SearchFileWin)");
                TraceHelper.Error(strResult);
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                return "ERR_DATABASE_DUMP_FILE";
            }
        }


        /// <summary>
        /// Loads one group of tables and maps the outcome to an ErrorLevel. NONE means success.
        /// ERROR means the run failed and the trace gave no ERR_ code. WARNING means a multi-thread
        /// failure, an ERR_ code in the trace, or bcp log errors. The long timeout is set on the
        /// shared client before the run.
        /// </summary>
        private SolutionHelper.ErrorLevel LaunchValfilImportNT(string wRepFilplat, string dumpLogFile, SolutionHelper solutionHelper, string wFldDirImport, ref string strBcpPath, List<string> tableList, string groupName, int groupNumber)
        {
            SolutionHelper.ErrorLevel result = SolutionHelper.ErrorLevel.NONE;

            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

            // A single table with no group name is treated as a group of that name, so the trace
            // path below matches the table's own .tra file written by the batch.
            if (string.IsNullOrEmpty(groupName) && tableList.Count == 1)
            {
                groupName = tableList[0];
            }

            string strParse = string.Empty;
            string strErreur = string.Empty;
            var strResult2 = string.Empty;
            // For multi-table groups, GetValFilImportCommandNT concatenates per-table traces into
            // this same groupName.tra, which CheckValFilTrace reads afterwards.
            string tableTraceFilename = wFldDirImport + "\\FIL\\" + groupName + ".tra";
            string command = string.Empty;
            if (MultiThreadsMode /* Valfil V12 63.9 */)
            {
                // The PowerShell path gets twice the current long timeout.
                // GetValFilImportCommandPowerShell calls SetLongTimeout() again before running its
                // script.
                AdxAdmSolution.AdxSadfsqCli.SetLongTimeout(AdxAdmSolution.AdxSadfsqCli.GetLongTimeout() * 2);

                // Only the first group logs the timeout. For example, a reply timeout of 5,400,000
                // ms gives 90 minutes, logged as "90 minutes (1h 30min)"; 45 minutes stays "(0h
                // 45min)".
                if (groupNumber == 0)
                {
                    var minutes = (int)(AdxAdmSolution.AdxSadfsqCli.GetReplyTimeout() / 1000 / 60);
                    var hours = 0;
                    var remainder = minutes;
                    if (minutes >= 60)
                    {
                        hours = minutes / 60;
                        remainder = minutes % 60;
                    }
                    TraceHelper.Info(string.Format(@"Timeout set to {0} minutes ({1}h {2}min)", minutes, hours, remainder));
                }
                // Returns only OK or NOK; strResult2 stays empty here, so only strParse decides
                // failure for this path.
                strParse = GetValFilImportCommandPowerShell(wRepFilplat, dumpLogFile, solutionHelper, FoldernameToImport, wFldDirImport, ref strBcpPath, tableList, groupName, groupNumber);
            }
            else // Valfil V11 6.4
            {
                if (groupNumber == 0)
                {
                    TraceHelper.Info(string.Format(@"Timeout: {0} minutes", AdxAdmSolution.AdxSadfsqCli.GetReplyTimeout() / 1000 / 60));
                }
                command = GetValFilImportCommandNT(wRepFilplat, dumpLogFile, solutionHelper, wFldDirImport, ref strBcpPath, tableList, groupName);
                // A missing bcp executable only produces a warning; the batch is still run and any
                // bcp failure shows up in dumpLogFile.
                if (!string.IsNullOrEmpty(strBcpPath) && !solutionHelper.CheckFileExists(strBcpPath))
                {
                    TraceHelper.Warning("Warning ! Remote filename '" + strBcpPath + "' doesn't exist or not accessible.");
                }
                // The second out value lands in strResult2, and any text there is treated as a
                // failure by the test below.
                strParse = AdxAdmSolution.AdxSadfsqCli.RunDosCmd(command, out strErreur, out strResult2);
            }

            if (strParse != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strResult2))
            {
                TraceHelper.Warning("Error while loading " + (!string.IsNullOrEmpty(groupName) ? " group " + groupName + " : " : string.Empty) + string.Join(", ", tableList) + " table(s) in database : " + strParse + ". (LibAdm.LaunchValfilImportNT)" + "\r\n" + strResult2);
                result = SolutionHelper.ErrorLevel.ERROR;
                // After a timeout or lost reply, both the default and long timeouts are reset so
                // that later calls on the shared client start from standard values.
                if (strParse == "ERR_TIMEOUT" || strParse == "ERR_NO_REPLY")
                {
                    AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                    AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                }
                // Multi-thread failures are downgraded to WARNING. In single-thread mode the
                // result stays ERROR unless the trace file reports an ERR_ code.
                if (MultiThreadsMode /* Valfil V12 63.9 */)
                {
                    result = SolutionHelper.ErrorLevel.WARNING;
                }
                else // Valfil V11 6.4
                {
                    strParse = CheckValFilTrace(tableTraceFilename);
                    if (strParse != AdxServer.CST_RESPONSE_OK && strParse.StartsWith("ERR_"))
                        result = SolutionHelper.ErrorLevel.WARNING;
                }
            }
            else
            {
                if (!MultiThreadsMode) /* Valfil V11 6.4 */
                {
                    // Even when the batch itself succeeded, the per-group trace is checked; a
                    // non-OK result logs the group, and an ERR_ code makes it a WARNING.
                    strParse = CheckValFilTrace(tableTraceFilename);
                    if (strParse != AdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Warning("Warning ! Following group or table could NOT be loaded into database : " + groupName + ". (LibAdm.RunValfilImportFolderNT)");
                        if (strParse.StartsWith("ERR_"))
                            result = SolutionHelper.ErrorLevel.WARNING;
                        AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                    }
                }
                if (UseBulkDBImport)
                {
                    // Only SQL Server and Azure pool imports write bcp output into dumpLogFile, so
                    // only they are checked here; other database types fall through.
                    switch (DbType?.ToUpper())
                    {
                        case "AZUREPOOL":
                        case "SQLSERVER":
                            var fileHelper = new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper);
                            // Counts lines in the bcp log that match either error pattern; any hit
                            // returns WARNING at once, which also skips deleting the trace file
                            // below.
                            var listError = fileHelper.AnalyzeLogsShowWarning(dumpLogFile, new List<string> { "Error =", @"Syntax error at line 2 column 0 in xml format file" }, 1);
                            if (listError > 0)
                            {
                                // The password is masked before logging the failed command. In
                                // multi-thread mode command is still empty, so nothing is logged.
                                TraceHelper.Debug("Command executed with failure(s) : " + command.Replace(solutionHelper.GetSqlServerPassword(), "<hidden>"));
                                TraceHelper.Warning("Some error(s) have been detected while importing data with bcp (" + strBcpPath + "). ");
                                TraceHelper.Warning("Be careful, version of the bcp utility (" + strBcpPath + ") used to read the format file must be the same than Bcp which created the .dmp file.");
                                TraceHelper.Warning("Please check your password for user " + solutionHelper.GetSqlServerLogin() + " too. ");
                                return SolutionHelper.ErrorLevel.WARNING;
                            }
                            break;
                    }
                }

                // strParse here holds the trace check result, so the trace is deleted only after a
                // clean check, and only in single-thread mode where this batch created it.
                if (strParse == AdxServer.CST_RESPONSE_OK && !MultiThreadsMode) /* Valfil V11 6.4 */
                {
                    AdxAdmSolution.AdxSadfsqCli.RunCmd("del /F /Q " + tableTraceFilename + " > NUL 2>&1", out strErreur, out strResult2);
                }
            }


            return result;
        }

        /// <summary>
        /// Runs the PowerShell import for one group. On the first group (groupNumber &lt;= 0) it
        /// uploads three embedded scripts to wRepFilplat; later groups reuse them. It then passes
        /// every setting as named script parameters and runs the main script. Returns
        /// CST_RESPONSE_OK or CST_RESPONSE_NOK, and may set strBcpPath through ref.
        /// </summary>
        private string GetValFilImportCommandPowerShell(string wRepFilplat, string dumpLogFile, SolutionHelper solutionHelper, string folderName, string wFldDirImport, 
                                                        ref string strBcpPath, List<string> tablesList, string groupName, int groupNumber, 
                                                        string srfSourceExtension = ".sr_", bool asynchron = true)
        {
            // Linux runtimes use forward slashes and single-quoted parameters; Windows uses
            // backslashes and double quotes.
            var separatorPath = solutionHelper.IsLinuxRuntimePlatform() ? "/" : @"\";
            // An outside string is surrounded by single quote (') when nested within an non-outside string surrounded by a double quote (")
            // An outside string is surrounded by double quote (") when nested within an non-outside string surrounded by a single quote (')
            var quote = solutionHelper.IsLinuxRuntimePlatform() ? "'" : "\"";

            var jsBatch = "_valfilmanager.import.ps1";
            string PWBATCH = wRepFilplat + separatorPath + jsBatch;
            
            string command, strResult, strErreur, strParse;
            string hiddenPassword = null;

            // Any failed upload returns NOK before anything runs, so the main script is never
            // executed without both helper libraries beside it.
            if (groupNumber <= 0)
            {
                // Resources are read by their full name under the Configurators namespace, so
                // renaming or moving a .ps1 resource breaks this lookup.
                var jsBatchContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + jsBatch);
                command = AdxAdmSolution.AdxSadfsqCli.PutFile(PWBATCH, jsBatchContent);
                TraceHelper.Info("Script '" + PWBATCH + "' generated.");
                if (command != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error while creation file " + PWBATCH + Config.LocalPlatformBr + command);
                    return AdxServer.CST_RESPONSE_NOK;
                }

                //------------------------ common functions library
                var jsCommons = "_common.ps1";
                string PWBATCH_JSCOMMONS = wRepFilplat + separatorPath + jsCommons;
                var jsCommonsContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + jsCommons);
                command = AdxAdmSolution.AdxSadfsqCli.PutFile(PWBATCH_JSCOMMONS, jsCommonsContent);
                if (command != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error while creation file " + PWBATCH_JSCOMMONS + Config.LocalPlatformBr + command);
                    return AdxServer.CST_RESPONSE_NOK;
                }

                //------------------------ common functions library for Import
                var jsJscommon = "_valfil.import.ps1";
                string PWBATCH_JSCOMMOJS = wRepFilplat + separatorPath + jsJscommon;
                var jsJscommonContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + jsJscommon);
                command = AdxAdmSolution.AdxSadfsqCli.PutFile(PWBATCH_JSCOMMOJS, jsJscommonContent);
                if (command != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error while creation file " + PWBATCH_JSCOMMOJS + Config.LocalPlatformBr + command);
                    return AdxServer.CST_RESPONSE_NOK;
                }
            }

            TraceHelper.Debug($"Executing script '{PWBATCH}' on host '{AdxAdmSolution.AdxSadfsqCli.GetHostName()}', {tablesList.Count} table(s)");
            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

            // Flags are sent as 0/1. For example, NoSVGData true gives "-NoData 1", and
            // groupNumber 2 gives "-AppendLogFile 1" while the first group sends 0.
            command = "-SVGDirectory "  + quote + wRepFilplat  + quote +
                                                            "  -FolderName "         + quote + folderName + quote +
                                                            "  -FolderRootDirectory "+ quote + wFldDirImport + quote +
                                                            " " + string.Format(" -NoData {0} ", NoSVGData ? 1 : 0) +
                                                            " -RuntimeDirectory " + quote + X3RuntimeDir + quote + 
                                                            "   -GroupName "        + quote + groupName + quote + 
                                                            "  -SrfExtension "      + quote + srfSourceExtension + quote + 
                                                            " " + string.Format(" -AppendLogFile {0}", groupNumber > 0 ? 1 : 0) +
                                                            " -DbType "             + quote + DbType + quote + 
                                                            " " + string.Format(" -UseDBImport {0}", UseBulkDBImport ? 1 : 0) +
                                                            string.Format(" -Async {0}", asynchron ? 1 : 0);
            // MaxThreads is omitted when NumberOfThreads is zero or negative.
            if (NumberOfThreads > 0)
            {
                command += string.Format(" -MaxThreads {0}", NumberOfThreads);
            }

            if (Config.GDEBUG)
            {
                command += " -Debug ";
            }


            if (UseBulkDBImport)
            {
                // This switch compares DbType exactly, unlike the ToUpper switches elsewhere in
                // this file, so DB parameters are added only for upper-case values.
                switch (DbType)
                {
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        // The bcp path is resolved only when the caller gave none, and it is
                        // written back through ref.
                        if (string.IsNullOrEmpty(strBcpPath))
                            strBcpPath = solutionHelper.GetBcpPath(TraceHelper);
                        command += " -BcpPath " + quote + strBcpPath + quote +
                                "  -Database " + quote + AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase") + quote + 
                                "  -DbLogin " + quote + solutionHelper.GetSqlServerLogin() + quote +
                                "  -DbPassword " + quote + solutionHelper.GetSqlServerPassword() + quote +
                                "  -DbConnectionStr " + quote + solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance, true) + quote + " ";
                        break;
                    case "POSTGRESQL":
                        // For PostgreSQL the psql command always replaces strBcpPath and is passed
                        // under the same -BcpPath parameter.
                        strBcpPath = solutionHelper.GetPSQLCmd();
                        command += " -BcpPath " + quote + strBcpPath + quote + " ";
                        // The password is kept in a variable so it can be masked in the error log
                        // below.
                        hiddenPassword = solutionHelper.GetAuroraDbFolderPwd();
                       
                        command += " -Database " + quote + AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase")    + quote +
                                             "  -DbLogin " + quote + solutionHelper.GetAuroraPostgreSQLLogin()                      + quote +
                                          "  -DbPassword " + quote + hiddenPassword                                                 + quote +
                                  "  -DbConnectionStr " + quote + solutionHelper.GetPSQLString()                          + quote + " ";
                        break;
                }
            }
            // On Linux the runtime's .profile is sourced first so the script sees the runtime
            // environment; Windows runs the script directly.
            if (solutionHelper.IsLinuxRuntimePlatform())
                strParse = AdxAdmSolution.AdxSadfsqCli.RunPsCoreScriptFile(PWBATCH, command, ". " + X3RuntimeDir + "/.profile", out strResult, out strErreur);
            else
                strParse = AdxAdmSolution.AdxSadfsqCli.RunPsScriptFile(PWBATCH, command, out strResult, out strErreur);
            // Any stderr output counts as failure even when the run status is OK.
            if (strParse != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErreur))
            {
                // Both the SQL Server and the PostgreSQL passwords are replaced with "<hidden>"
                // before the command line is logged.
                var loggedCommand = command.Replace(solutionHelper.GetSqlServerPassword(), "<hidden>");
                if (!string.IsNullOrEmpty(hiddenPassword))
                    loggedCommand = loggedCommand.Replace(hiddenPassword, "<hidden>");
                TraceHelper.Error(PWBATCH + " " + loggedCommand + " : " + strErreur + Config.LocalPlatformBr + strParse);
                TraceHelper.Warning(strResult ?? "");
                return AdxServer.CST_RESPONSE_NOK;
            }

            return AdxServer.CST_RESPONSE_OK;
        }

        
        /// <summary>
        /// Builds, but does not run, a Windows batch that loads each table of the group: it
        /// refreshes existing structures with VALFIL, copies the .dat, .fde, .srf and optional .cfg
        /// files into FIL, and runs valfilCmd with output to a .tra file. It can also add a bcp
        /// load per table. LaunchValfilImportNT runs the returned text with RunDosCmd.
        /// </summary>
        private string GetValFilImportCommandNT(string wRepFilplat, string dumpLogFile, SolutionHelper solutionHelper, string wFldDirImport, 
                                                ref string strBcpPath, List<string> tablesList, string groupName)
        {
            // The StringWriter writes into this StringBuilder, so result.ToString() returns
            // everything written.
            StringBuilder result = new StringBuilder();
            
            StringWriter writer = new StringWriter(result);


            writer.WriteLine(@"Call """ + X3RuntimeDir + @"\bin\env.bat""");
            // The embedded "\n" plus WriteLine leaves blank lines after each REM header; these
            // lines are informational only.
            writer.WriteLine("REM Import " + FoldernameToImport + " folder\n");
            writer.WriteLine("REM Source directory: " + wRepFilplat + "\n");
            writer.WriteLine("REM Logs: " + wFldDirImport + "/FIL/" + groupName + ".tra\n");
            writer.WriteLine(string.Empty);

            writer.WriteLine("set FOLDER=" + FoldernameToImport);
            writer.WriteLine("set BASEPATH=" + wFldDirImport);
            // Null table names become empty strings, so TABLES keeps one space-separated slot per
            // list entry.
            var tableList = string.Join(" ", tablesList.Select(t => t ?? ""));
            writer.WriteLine("set TABLES=" + tableList);
            writer.WriteLine("");
            writer.WriteLine("Cd \"" + wFldDirImport + "\\FIL\"");
            var loopTableIdx = 0;
            foreach (var table in tablesList)
            {
                writer.WriteLine("Echo " + FoldernameToImport + "@" + table);
                // When a table's .fde already exists in FIL, the new .srf is copied first and
                // VALFIL -n then -d run on it before the fresh files are copied in.
                writer.WriteLine("If Exist \"" + wFldDirImport + "\\FIL\\" + table + ".fde\" (");
                writer.WriteLine(" Copy \"" + GetSVGFolderPath(@"\") + @"\" + table + ".sr_\" \"" + wFldDirImport + "\\FIL\\" + table + ".srf\"");
                writer.WriteLine(" VALFIL -n " + FoldernameToImport + " " + table);
                writer.WriteLine(" VALFIL -d " + FoldernameToImport + " " + table);
                writer.WriteLine(")");
                writer.WriteLine(string.Empty);
                // With NoSVGData no .dat is copied, and a REM marks the spot in the batch.
                if (NoSVGData)
                {
                    writer.WriteLine("REM NODATA");
                }
                else
                {
                    writer.WriteLine("Copy \"" + wRepFilplat + @"\" + table + ".dat\" \"" + wFldDirImport + "\\FIL\\" + table + ".dat\"");
                }
                writer.WriteLine("Copy \"" + GetSVGFolderPath(@"\") + "\\" + table + ".fde\" \"" + wFldDirImport + "\\FIL\\" + table + ".fde\"");
                // The .sr_ from the save folder is stored as .srf in FIL; this copy runs whether
                // or not the If Exist block ran.
                writer.WriteLine("Copy \"" + GetSVGFolderPath(@"\") + "\\" + table + ".sr_\" \"" + wFldDirImport + "\\FIL\\" + table + ".srf\"");

                writer.WriteLine("If Exist \"" + wRepFilplat + "\\" + table + ".cfg\" Copy \"" + wRepFilplat + "\\" + table + ".cfg\" \"" + wFldDirImport + "\\FIL\\" + table + ".cfg\"");
                if (OriginalSize)
                {
                    writer.WriteLine(@"set ""INITIALSTORAGE=""");
                    // Reads the .srf skipping 3 lines, splitting on tabs and taking field 2; "if
                    // not defined" keeps only the first value. For example, a fourth line
                    // "X<tab>1024<tab>..." sets INITIALSTORAGE=1024. %% is the batch-file form of
                    // the loop variable.
                    writer.WriteLine("for /F \"skip=3 tokens=2 delims=\t\" %%i in (" + wFldDirImport + "\\FIL\\" + table + ".srf) do ( if not defined INITIALSTORAGE set \"INITIALSTORAGE=%%i\")");
                    // Oracle also gets -t3; the initial storage is passed to valfilCmd as a
                    // Storage clause, and output goes to the table's .tra.
                    writer.WriteLine(valfilCmd + " -s " + ((DbType == "ORACLE") ? @"-t3" : @"") + " -o \"Storage (Initial %INITIALSTORAGE%)\"  " + FoldernameToImport + " " + table + " > " + wFldDirImport + "\\FIL\\" + table + ".tra 2>&1");
                }
                else
                {
                    writer.WriteLine(valfilCmd + " -s " + FoldernameToImport + " " + table + " > " + wFldDirImport + "\\FIL\\" + table + ".tra 2>&1");
                }

                // For multi-table groups, per-table traces are merged into groupName.tra. For
                // tables A, B in group G: A.tra > G.tra (create), then B.tra >> G.tra (append),
                // each per-table trace deleted after.
                if (tablesList.Count > 1)
                {
                    writer.WriteLine("TYPE " + wFldDirImport + "\\FIL\\" + table + ".tra  " + (loopTableIdx == 0 ? ">" : ">>") + "  " + wFldDirImport + "\\FIL\\" + groupName + ".tra  2> nul");
                    writer.WriteLine("Del /F /Q " + wFldDirImport + "\\FIL\\" + table + ".tra > NUL 2>&1");
                }
                // The .sr_ is removed from the save folder after it has been copied as .srf.
                writer.WriteLine("Del /F /Q \"" + GetSVGFolderPath(@"\") + "\\" + table + ".sr_\" > NUL 2>&1");
                writer.WriteLine(" ");

                // use importing DB with bcp
                if (UseBulkDBImport)
                {
                    var databaseName = String.Empty;
                    switch (DbType?.ToUpper())
                    {
                        case "AZUREPOOL":
                        case "SQLSERVER":
                            databaseName = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
                            // Only null triggers lookup here; an empty strBcpPath is kept as is.
                            if (strBcpPath == null)
                                strBcpPath = solutionHelper.GetBcpPath(TraceHelper);
                            StringBuilder command = new StringBuilder();
                            // bcp loads database.folder.table from the table's .dmp using its .fmt
                            // format file, in batches of BulkDefaultSize rows.
                            command.Append("\"" + strBcpPath + "\" \"" + databaseName + "." + FoldernameToImport + "." + table + "\" in \"" + wRepFilplat + @"\" + table + ".dmp\" ");
                            command.Append(string.Format(@"-f ""{0}\{1}.fmt"" -b {2}  -U ""{3}"" -P ""{4}"" ", wRepFilplat, table, SolutionHelper.BulkDefaultSize, solutionHelper.GetSqlServerLogin(), solutionHelper.GetSqlServerPassword()));
                            command.Append(@"-S " + solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance, false));
                            // bcp output is appended to dumpLogFile, which LaunchValfilImportNT
                            // scans for "Error =" and format-file errors after the run.
                            command.Append(" >> " + dumpLogFile + " 2>&1 ");
                            writer.WriteLine(command.ToString());
                            writer.WriteLine(" ");
                            break;
                    }
                }

                loopTableIdx += 1;
            }

            if (tablesList.Count > 1)
            {
                // Prints the merged group trace to the batch's output once all tables are done.
                writer.WriteLine("TYPE " + wFldDirImport + "\\FIL\\" + groupName + ".tra 2>&1");
            }

            return result.ToString();
        }
    }
}
