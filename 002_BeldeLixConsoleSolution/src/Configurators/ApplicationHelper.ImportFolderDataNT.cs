/*
 * Prepares and runs the server-side steps that import a folder's data into its database through
 * the admin client `AdxAdmSolution.AdxSadfsqCli`. `CreateSrfFileUnix` uploads and runs an embedded
 * shell script, and `CheckedDataFilesPowershell` runs an embedded PowerShell check and reads its
 * "KEY: value" output. `RunValfilImportFolderNT` drives the Windows import in this order: data
 * check, valfil test, runtime connection test, grouped table loads, then a sequence-creation batch
 * file that is built locally, copied to the server and run. For Oracle in native dump mode it then
 * loads the dump. Timeouts are raised for the load phases and reset afterwards. Tablespace logging
 * is switched off before loading and switched back on only on the final return paths.
 */
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Writes the embedded `_adxcreatesrf.sh` into `wRepFilplat`, marks it executable and runs
        /// it with `/bin/sh`. The returned code is the response of the last command run, and the
        /// out parameters hold that command's stdout, stderr and command line.
        /// </summary>
        private string CreateSrfFileUnix(string wRepFilplat, out string createSrfFile, out string strOut, out string strErr, out string strComm)
        {
            // Set first, so the caller gets the script name even when the upload later fails.
            createSrfFile = "_adxcreatesrf.sh";
            string folderHelpersContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._adxcreatesrf.sh", true);
            string pathSeparator = AdxAdmSolution.AdxSadfsqCli.PfSeparator;
            string localPath = wRepFilplat + pathSeparator + createSrfFile;
            string resp = AdxAdmSolution.AdxSadfsqCli.PutFile(localPath, folderHelpersContent);
            // When the direct write is refused, the script is written to the runtime temp
            // directory and then moved into place by a command that logs it runs as the sudoer.
            // The response of that temp upload is replaced by the response of the move.
            if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") .....");
                string tempPath = GetX3RuntimeTmpDir(pathSeparator) + pathSeparator + createSrfFile;
                resp = AdxAdmSolution.AdxSadfsqCli.PutFile(tempPath, folderHelpersContent);
                resp = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd("mv \"" + tempPath + "\" \"" + localPath + "\"", true, out strOut, out strErr); ;
            }

            // The response of the upload or move is not checked again here; this chmod response
            // replaces it.
            resp = AdxAdmSolution.AdxSadfsqCli.RunCmd("chmod 755 " + localPath, out strOut, out strErr);
            // Any text on stderr counts as a failure, even when the response code is OK.
            if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") .....");
                resp = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd("chmod 755 " + localPath, true, out strOut, out strErr);
                if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
                {
                    // The rights error is only logged; the method still goes on and runs the
                    // script.
                    TraceHelper.Error("Error while granting rights on file " + localPath + " : " +
                        resp + ". (LibAdm.CreateFolderDef)" +
                        Config.LocalPlatformBr +
                        strErr);
                }
            }

            TraceHelper.Info("Processing srf files ... (LibAdm.CreateSrfFiles)");
            int dbtype = GetDbTypeId();
            // Arguments are the folder path (quoted), the database type id and the runtime
            // directory. For example, wRepFilplat "/data/FOLD", dbtype 2 and runtime "/rt" give
            // `/bin/sh /data/FOLD/_adxcreatesrf.sh "/data/FOLD"  2  /rt`.
            strComm = string.Format("/bin/sh {0} \"{1}\"  {2}  {3}",
                localPath, wRepFilplat, dbtype, X3RuntimeDir);
            resp = AdxAdmSolution.AdxSadfsqCli.RunCmd(strComm, out strOut, out strErr);
            // The sudoer retry happens only for a "Permission denied" failure; other failures are
            // returned as they are.
            if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK && strErr.IndexOf("Permission denied") >= 0)
            {
                TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") .....");
                resp = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(strComm, true, out strOut, out strErr);
            }

            return resp;
        }

        /// <summary>
        /// Checks the exported data files in the SVG folder with a PowerShell script and logs their
        /// total size, file count, free space and any warning. In native dump mode nothing is
        /// checked and OK is returned at once.
        /// </summary>
        private string CheckedDataFilesPowershell(string wFldDirImport)
        {
            if (UseBulkDBImport)
                return Comm.Client.AdxServer.CST_RESPONSE_OK;

            string pathSeparator = AdxAdmSolution.AdxSadfsqCli.PfSeparator;
            string fileName = "_checkdata";
            string localPath = GetSVGFolderPath(pathSeparator) + pathSeparator + fileName + ".ps1";
            string folderHelpersContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._checkdata.ps1");
            string resp = AdxAdmSolution.AdxSadfsqCli.PutFile(localPath, folderHelpersContent);
            // An upload failure is only a warning; the launch below is still tried, and its
            // response decides the result.
            if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning("Could Not put file " + localPath + " (LibAdm.CheckedDataFiles)");
            }

            // The script reads the data from the SVG folder and writes its errors to
            // `_checkdata-errors.tra`.
            string args = " -Source " + GetSVGFolderPath(pathSeparator) + "  -ErrorFile " + fileName + "-errors.tra";

            string strOut;
            string strErr;

            // Unix servers run the script with PowerShell Core, and only they get a sudoer retry.
            // The retry passes the outputs by ref, so the first attempt's text stays available to
            // it.
            if (((Comm.Client.IServer)AdxAdmSolution.AdxSadfsqCli).Platform == "UNIX")
            {
                resp = AdxAdmSolution.AdxSadfsqCli.RunPsCoreScriptFile(localPath ?? "", args, out strOut, out strErr);
                if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    if (!string.IsNullOrEmpty(strErr))
                        TraceHelper.Warning(strErr);
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") .....");
                    resp = AdxAdmSolution.AdxSadfsqCli.RunPsCoreScriptFile(localPath ?? "", true, args, ref strOut, ref strErr);
                }
            }
            else
            {
                resp = AdxAdmSolution.AdxSadfsqCli.RunPsScriptFile(localPath ?? "", args, out strOut, out strErr);
            }
            if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Could not launch file " + localPath + " : " +
                    resp + " - " + strErr +
                    " (LibAdm.CheckedDataFiles)");
                return resp;
            }
            // Each output line is split on ':' and only the first two parts are kept. For example,
            // "TOTALSIZE : 5242880" gives key "TOTALSIZE" and value "5242880", while "WARNING:
            // disk C: low" keeps only "disk C". Lines without a colon are ignored, and for a
            // repeated key the first value wins.
            Dictionary<string, string> hTableau = new Dictionary<string, string>();
            using (StringReader reader = new StringReader(strOut))
            {
                string line;
                while ((line = reader.ReadLine()) != null) // Read each line
                {
                    string[] parts = line.Split(':');
                    if (parts.Length >= 2)
                    {
                        string key = parts[0]?.Trim();
                        if (hTableau.ContainsKey(key) == false)
                        {
                            hTableau.Add(key, parts[1]?.Trim());
                        }
                    }
                }
            }

            // A zero total size means there are no .dat contents to import. If the value does not
            // parse, totalSize stays 0 but the else branch runs and logs 0 KB.
            if (hTableau.ContainsKey("TOTALSIZE") && hTableau["TOTALSIZE"] != null)
            {
                long totalSize;

                if (long.TryParse(hTableau["TOTALSIZE"], out totalSize) && totalSize == 0)
                {
                    TraceHelper.Warning("Be carreful, you don't have any data to import (.dat files) or data size are empty.");
                    TraceHelper.Warning("This folder probably contains data in native dump, or you didn't export data.");
                    TraceHelper.Warning("Please, check " + GetSVGFolderPath(pathSeparator) + ", server " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ".");
                }
                else
                {
                    TraceHelper.Info("Data from '" + GetSVGFolderPath(pathSeparator) + "', server '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "' checked. ");
                    // KB uses integer division and the custom format pads to nine digits with
                    // literal spaces, so 5242880 bytes gives 5120 KB, shown as "000 005 120". This
                    // branch reads FILESCOUNT from the same output.
                    TraceHelper.Info(((long)(totalSize / 1024)).ToString("000 000 000", CultureInfo.InvariantCulture) + " KB data to import, " + hTableau["FILESCOUNT"] + " .dat file(s)");
                }

            }

            if (hTableau.ContainsKey("FREESPACE") && hTableau["FREESPACE"] != null)
            {
                long freeSpace;
                if (long.TryParse(hTableau["FREESPACE"], out freeSpace))
                {
                    TraceHelper.Info(((long)(freeSpace / 1024)).ToString("000 000 000", CultureInfo.InvariantCulture) + " KB of free space.");
                }
            }

            // A WARNING reported by the script is only logged; it does not change the "OK" result.
            if (hTableau.ContainsKey("WARNING") && hTableau["WARNING"] != null)
            {
                TraceHelper.Warning(hTableau["WARNING"]);
            }

            return "OK";
        }

        /// <summary>
        /// Imports the folder on a Windows server and returns OK, a WNG_ or ERR_ code, or the
        /// response of the step that failed. Paths are built with a fixed backslash separator.
        /// </summary>
        private string RunValfilImportFolderNT()
        {
            DateTime StartDate = DateTime.Now;
            String pathSeparator = "\\";
            string valFile = string.Empty;
            string wFldDir = GetSVGFolderPath(pathSeparator);
            // The import log lives in the SVG folder and is named after the folder, for example
            // `<svg>\FOLD.log`. The Oracle dump step reads it back on failure.
            string remoteLog = wFldDir + pathSeparator + FoldernameToImport + ".log";

            var solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            string LocalTempScriptPath = GetLocalTempScriptPath();

            SolutionHelper.ErrorLevel code = SolutionHelper.ErrorLevel.NONE;

            // The local copy of the folder's file list is read twice: once for the line count and
            // once for the table names.
            string fnTxt = GetFilPlatFileName(FoldernameToImport);
            string localFropPath = Convert.ToString(LocalTempScriptPath + Config.LocalPlatformSep + fnTxt);
            string wFldDir_Import = RemoteFoldersDir + pathSeparator + FoldernameToImport;

            //Perform pre-import control on data files
            string resp = CheckedDataFilesPowershell(wFldDir_Import);

            // Valfil control on module folder
            resp = CheckValfilCommon(FoldernameToImport, RemoteFoldersDir + pathSeparator + FoldernameToImport, FolderImportData, GetSVGFolderPath(pathSeparator));
            // A failed valfil test stops the import before any table is loaded, and points the
            // user to `_valfiltest.tra` in the SVG folder.
            if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while performing valfil test : " + resp + ". (LibAdm.RunValfilImportFolderNT)");
                TraceHelper.Error("Please check file on server : " + wFldDir + "\\_valfiltest.tra. (LibAdm.RunValfilImportFolderNT)");
                return resp;
            }
            else
                TraceHelper.Info("Valfil test performed with success. (LibAdm.RunValfilImportFolderNT)");

            var comp_runtime = AdxSolution.GetComponentRuntimeMain(X3RuntimeName, X3RuntimeHostname);
            TraceHelper.Info("Testing connection to Runtime " + comp_runtime.Name + ", host '" + comp_runtime.ServerName + ":" + comp_runtime.GetStringValue("runtime.adxd.adxport") + "' ...");
            bool trouble;
            string conn_info;
            // TestRuntimeConnection returns true when there is a problem. In that case the
            // connection message itself becomes the return value.
            trouble = TestRuntimeConnection("ENG", comp_runtime, out conn_info);
            TraceHelper.Info("Connection to Runtime " + comp_runtime.ServerName + ":" + comp_runtime.GetStringValue("runtime.adxd.adxport") + " " + (trouble ? "ERROR" : "OK") + " " + (trouble ? " : " + conn_info : string.Empty));
            if (trouble)
            {
                return conn_info;
            }

            // Logging is switched off for the load. Only the two final branches of this method
            // switch it back on; earlier returns leave it off.
            SetTableSpaceLogging("Nologging");

            TraceHelper.Info("Loading " + DbType + " database '" + DatabaseName + "' (" + solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance) + ") from " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + " " + (UseBulkDBImport ? "  (Native dump mode)" : " (Standard SVG mode)") + " ... ");
            // The long timeout covers the table loads and stays in force until the sequence step
            // resets it.
            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

            // Loop for each table to import with valfil
            string locfilename = null;
            // read number of lines and execute valfil for each
            int CurrentCursor = 0;
            int Total_Cursor;

            // Total_Cursor is the number of lines in the list file and is the denominator for
            // progress and the final percentage. The loop itself only goes through entries kept by
            // the .dat/.dmp filter.
            Total_Cursor = CountLines(localFropPath, Codage_8859_1);
            TraceHelper.Info(Total_Cursor.ToString() + " table(s) found");

            // Files are collected into groups. Each group is loaded by one valfil call when
            // TriggerImportCommand says the group is due, and modeleated counts the groups sent so
            // far for naming.
            var filesSimultaneous = new List<string>();
            int modeleated = 0;
            var listTables = GetTableList(LocalTempScriptPath + Config.LocalPlatformSep + fnTxt, new List<string> { ".dat", ".dmp" });
            string filenameLast = string.Empty;
            bool boolfirst = true;
            foreach (var filerec in listTables)
            {
                CurrentCursor++;

                // When the previous progress call returned true, this file is remembered as
                // filenameLast and passed to later progress calls.
                if (boolfirst)
                    filenameLast = filerec;
                filesSimultaneous.Add(filerec);

                boolfirst = ShowPourcentProgression(filerec, Total_Cursor, CurrentCursor, filesSimultaneous.Count, filenameLast);

                // Execute valfil if reach the number of files simultaneous to import
                if (TriggerImportCommand(CurrentCursor, Total_Cursor) == true)
                {
                    // Get group name with list of files
                    string groupName = GetGroupName(filesSimultaneous, modeleated);

                    SolutionHelper.ErrorLevel code_tmp = LaunchValfilImportNT(wFldDir, remoteLog, solutionHelper, wFldDir_Import, ref locfilename, filesSimultaneous, groupName, modeleated);
                    // Merges group results so that a worse level is never lost. NONE never clears
                    // an earlier WARNING, and once ERROR is set it stays. For example, WARNING
                    // then NONE stays WARNING, and WARNING then ERROR becomes ERROR.
                    if (code_tmp != SolutionHelper.ErrorLevel.NONE && code != SolutionHelper.ErrorLevel.ERROR) code = code_tmp;

                    modeleated++;

                    // Clear files to create new groups
                    filesSimultaneous = new List<string>();
                }
                // The first ERROR stops the loop; the remaining tables are not loaded.
                if (code == SolutionHelper.ErrorLevel.ERROR) // stop if error
                {
                    TraceHelper.Error("Database loading encountered some errors: process stopped: " + code + " - Last table: " + filerec);
                    break;
                }
            }

            // Integer percentage: 45 of 60 tables gives 75. After a break, CurrentCursor includes
            // the table that failed.
            var nbPercent = CurrentCursor * 100 / Total_Cursor;
            TraceHelper.Info(string.Format("{0:0000}/{1:0000} tables loaded - {2:00}%  - End of database load. (LibAdm.RunValfilImportFolderNT)", CurrentCursor, Total_Cursor, nbPercent));

            if (code == SolutionHelper.ErrorLevel.ERROR)
            {
                return "ERR_VALFIL";
            }

            // Create and execute sql for creating sequences
            string sqlSequenceName = GetSequenceFilename(FoldernameToImport);

            string resultFileName = null;
            // Build command line to create sequences
            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    resp = ImportCreateSequencesScriptAndDumpOracleNT(LocalTempScriptPath, sqlSequenceName, ref resultFileName, remoteLog, ref valFile);
                    if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
                    {
                        return resp;
                    }

                    break;

                case "AZUREPOOL":
                case "SQLSERVER":
                    // The .bat file is overwritten each time (append is false) and written in the
                    // same 8859-1 encoding used to read the list file.
                    using (StreamWriter write = new StreamWriter(LocalTempScriptPath + Config.LocalPlatformSep + sqlSequenceName + ".bat", false, Codage_8859_1))
                    {
                        write.WriteLine(" ");
                        // The password is left as `%1` in the file and is supplied as the first
                        // argument when the batch file runs. An example line: `"...\sqlcmd.exe"
                        // -S SRV\INST  -U login  -P %1  -d BASE  -i "<svg>\SEQ.sql"`.
                        write.WriteLine("\"" + solutionHelper.GetSqlCmdPath() + "\"" +
                                        "  -S " + solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance) +
                                        "  -U " + solutionHelper.GetSqlServerLogin() + "  -P %1" +
                                        "  -d " + SqlBase +
                                        "  -i \"" + wFldDir + "\\" + sqlSequenceName + ".sql\"");
                    }
                    break;

                case "POSTGRESQL":
                    using (StreamWriter write = new StreamWriter(LocalTempScriptPath + Config.LocalPlatformSep + sqlSequenceName + ".bat", false, Codage_8859_1))
                    {
                        TraceHelper.Error("TODO: database type " + DbType + ". (LibAdm.RunValfilImportFolderNT)");

                        write.WriteLine(" ");
                        string dbport = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlport");
                        // The command is prefixed with "exec " only when the platform equals the
                        // Unix constant, and the port option is added only when a port is
                        // configured.
                        string cmdlin = ((((Comm.Client.IServer)AdxAdmSolution).Platform == BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX) ? "exec " : string.Empty) +
                                " \"" + solutionHelper.GetPSQLCmd() + "\"" +
                                 "  -h " + solutionHelper.GetPSQLString() + " " +
                                 (!string.IsNullOrEmpty(dbport) ? " -p " + dbport + " " : "") +
                                 " -d " + SqlBase +
                                 "  -U " + solutionHelper.GetAuroraPostgreSQLLogin() +
                                 "  -f \"" + wFldDir + pathSeparator + sqlSequenceName + ".sql\"";

                        write.WriteLine(cmdlin);
                    }

                    break;

                default:
                    TraceHelper.Error("Unknown database type " + DbType + ". (LibAdm.RunValfilImportFolderNT)");
                    return "ERR_UNKNOWN_DATABASE_TYPE";
            }

            TraceHelper.Info("Creation of " + sqlSequenceName + ".bat ... ");

            // The load is over, so the normal timeout applies to the copy and the sequence run.
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();

            // Reconnects if the link dropped during the long load. A failed connect is only
            // logged; the CopyFile response below decides whether to go on.
            if (!((Comm.Client.IFSServer)AdxAdmSolution.AdxSadfsqCli).IsServerConnected())
            {
                resp = ((Comm.Client.IFSServer)AdxAdmSolution.AdxSadfsqCli).Connect();
                string strline = "AdxAdmin " + ((Comm.Client.IServer)AdxAdmSolution.AdxSadfsqCli).GetHostName() +
                        ":" + ((Comm.Client.IServer)AdxAdmSolution.AdxSadfsqCli).GetPort() + " connection : " + resp;
                if (resp == Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Info(strline);
                }
                else
                {
                    TraceHelper.Error(strline);
                }
            }

            // The batch file is sent into the SVG folder, next to the `.sql` file its command line
            // refers to.
            resp = AdxAdmSolution.AdxSadfsqCli.CopyFile(LocalTempScriptPath + Config.LocalPlatformSep + sqlSequenceName + ".bat",
                wFldDir + pathSeparator + sqlSequenceName + ".bat");
            if (resp == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("File '" + wFldDir + pathSeparator + sqlSequenceName + ".bat' sent on application server. ");
            }
            else
            {
                TraceHelper.Error("Error when sending file '" + wFldDir + pathSeparator + sqlSequenceName + ".bat' on application server " +
                    " " + resp + ". (LibAdm.RunValfilImportFolderNT)");
                return resp;
            }

            // Execute create sequence command
            TraceHelper.Info("Launching " + sqlSequenceName + ".bat ... (LibAdm.RunValfilImportFolderNT)");
            string cmd = "";
            switch (DbType?.ToUpper())
            {
                // The password is given as the batch file's first argument, and the output is
                // redirected to a `.tra` file beside the batch file.
                case "ORACLE":
                    // Build command line to create sequences
                    cmd = "\"" + wFldDir + pathSeparator + sqlSequenceName + ".bat\" " +
                          solutionHelper.GetOracleSystemPwd() + " > \"" + wFldDir + pathSeparator + sqlSequenceName + ".tra\"";
                    break;

                case "AZUREPOOL":
                case "SQLSERVER":
                    cmd = "\"" + wFldDir + pathSeparator + sqlSequenceName + ".bat\" " +
                          SqlInternalPwd + " > \"" + wFldDir + pathSeparator + sqlSequenceName + ".tra\"";
                    break;

                default:
                    TraceHelper.Error("Unknown database type " + DbType + ". (LibAdm.RunValfilImportFolderNT)");
                    return "ERR_UNKNOWN_DATABASE_TYPE";
            }

            // The command line contains a password, so the debug message below replaces both known
            // passwords with `<hidden>` before logging it.
            resp = AdxAdmSolution.AdxSadfsqCli.RunCmd(cmd, out string strOut, out string strErr);
            if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                TraceHelper.Error("Error while executing " + sqlSequenceName + ".bat " +
                    " " + resp + ". (LibAdm.RunValfilImportFolderNT)" +
                    Config.LocalPlatformBr +
                    strErr);
                if (Config.GDEBUG == true)
                {
                    TraceHelper.Debug("Command failed: " + cmd.Replace(solutionHelper.GetOracleSystemPwd(), "<hidden>").Replace(SqlInternalPwd, "<hidden>") + "  Error: " + strErr);
                }
                return resp;
            }
            TraceHelper.Info("Execution of " + sqlSequenceName + ".bat done.");

            // Native Oracle dump mode loads the data with the command prepared in valFile. This
            // branch returns WNG_CHECK_DUMP_LOGFILE both on success and on an import that reports
            // warnings, so the user is always sent to check the log.
            if (UseBulkDBImport && DbType?.ToUpper() == "ORACLE")
            {
                // Load data from dump file
                TraceHelper.Info("Loading data from dump file " + resultFileName + " ... ");
                AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                resp = AdxAdmSolution.AdxSadfsqCli.RunCmd(valFile, out strOut, out strErr);
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                if (resp != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    // The failure is classed by the server log, not by the response code. If the
                    // log contains "Import terminated successfully with warnings" (any case), the
                    // step counts as a warning; otherwise the error response is returned.
                    string content_log = new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper).GetFileContains(remoteLog);
                    TraceHelper.Warning(content_log);

                    TraceHelper.Warning("Command launched: " + Config.LocalPlatformBr + valFile.Replace(solutionHelper.GetOracleSystemPwd(), "<hidden>"));

                    if (content_log.IndexOf("Import terminated successfully with warnings", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        TraceHelper.Warning("Warnings while loading data from dump file " + resultFileName + ": " +
                            resp + ". (LibAdm.RunValfilImportFolderNT)" +
                            Config.LocalPlatformBr +
                            strErr);
                        TraceHelper.Warning("Please check file " + remoteLog + " on " + comp_runtime.ServerName + ". ");

                        resp = "WNG_CHECK_DUMP_LOGFILE";

                    }
                    else
                    {
                        TraceHelper.Error("Error while loading data from dump file " + resultFileName + ": " +
                            resp + ". (LibAdm.RunValfilImportFolderNT)" +
                            Config.LocalPlatformBr +
                            strErr);
                        TraceHelper.Error("Please check file " + remoteLog + " on " + comp_runtime.ServerName + ". ");

                        return resp;
                    }

                }
                else
                {
                    TraceHelper.Info("Execution of data loading from dump file " + resultFileName + " done. ");
                    TraceHelper.Warning("Please check file " + remoteLog + " on " + comp_runtime.ServerName + ". ");

                    resp = "WNG_CHECK_DUMP_LOGFILE";
                }
                TraceHelper.Info("Folder '" + FoldernameToImport + "' imported by Runtime " + X3RuntimeName +
                             " - " + comp_runtime.ServerName + " in " + DateTime.Now.Subtract(StartDate).ToString());

                SetTableSpaceLogging("Logging");
                return resp;
            }
            else
            {
                // Standard mode maps the merged group level to the result: a WARNING from any
                // group gives WNG_CHECK_VALFILS, and NONE gives OK.
                TimeSpan elapsedTime = DateTime.Now.Subtract(StartDate);
                TraceHelper.Info("Folder '" + FoldernameToImport + "' imported by Runtime " + X3RuntimeName +
                             " - " + comp_runtime.ServerName + " in " + elapsedTime);
                AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();

                SetTableSpaceLogging("Logging");

                if (code == SolutionHelper.ErrorLevel.ERROR)
                    return "ERR_CHECK_VALFILS";
                else if (code == SolutionHelper.ErrorLevel.WARNING)
                    return "WNG_CHECK_VALFILS";

                return Comm.Client.AdxServer.CST_RESPONSE_OK;
            }
        }

        // Return path on client side
        private string GetLocalTempScriptPath(bool createIfNotExists = false)
        {
            string path = ResourceHelper.GetTempDirectory(Cfg) +
                Config.LocalPlatformSep +
                "Components" +
                Config.LocalPlatformSep +
                RuntimeServer + "_" + FolderdName + "_APPLICATION_" + FldType +
                Config.LocalPlatformSep + "Scripts";

            if (createIfNotExists == true && Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

    }
}
