/*
 * Loads a database from exported platform files by having the Sadfsq client run valfil commands on
 * the server, then runs a per-database Misc SQL script. RunValFilMain first runs a valfil test on
 * the FILPLAT folder. It then splits the .dat table list into groups, builds a Unix shell or NT
 * command for each group, runs each one remotely and folds every outcome into shared warning and
 * error flags through CheckValFilErrors. Next it imports all FILPLATSYS SRF tables as a single
 * group. The client timeout is held long during the load and reset to default at the end, and the
 * two flags choose the returned status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using log4net;

using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Returns "OK" when every group loaded cleanly, "WNG_CHECK_VALFILS" when only warnings
        /// occurred and "ERR_CHECK_VALFILS" when any ERR_ result was seen. The error check runs
        /// first, so errors outrank warnings. If the initial valfil test fails, the result of
        /// CheckValfilCommon is returned as is and nothing is loaded.
        /// </summary>
        private string RunValFilMain()
        {
            // Start time, subtracted at the end to log how long the whole load took.
            DateTime wDte = DateTime.Now;
            //
            string wRepFilplat = GetLocalTempScriptPath(false);
            // strOut is reused both for the command text and for the output that RunCmd returns.
            // C# reads the argument value before the out parameter overwrites it.
            string strOut; string strErr;
            //
            string ptSep = (RuntimePlatform?.ToUpper() == "UNIX") ? "/" : "\\";
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            //
            bool useValFilPowserShell = false;
            bool useValFilPowserShellMisc = false;

            // Every branch of this switch assigns false to the PowerShell flags, whatever the
            // database type.
            switch (DbType?.ToUpper())
            {
                case "SQLSERVER":
                    useValFilPowserShell = false; // SQLSERVER only
                    break;
                case "POSTGRESQL":
                    useValFilPowserShell = false;
                    useValFilPowserShellMisc = false;
                    break;
                default:
                    useValFilPowserShell = false;
                    useValFilPowserShellMisc = false;
                    break;
            }
            string wResu;
            //
            // Valfil test sur folder principal (necessite un seul folder wFldDirImport) 
            wResu = CheckValfilCommon(ParentFldNameMain, RemoteMainFolderdDir, "FILPLAT", $"{RemoteMainFolderdDir}{ptSep}FILPLAT");
            if (wResu != "OK")
            {
                // The test writes its trace to _valfiltest.tra in FILPLAT on the server. The
                // content of that file is shown so the operator can see the cause of the failure.
                string errorFile = $"{RemoteMainFolderdDir}{ptSep}FILPLAT{ptSep}_valfiltest.tra";
                TraceHelper.Error($"Error while performing valfil test : {wResu}.");
                TraceHelper.Error($"Please check file on server : {errorFile}");

                var admFileHelper = new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper);
                admFileHelper.ShowFileContains(errorFile);
                return wResu;
            }
            TraceHelper.Info($"Valfil test performed with success.");
            //
            TraceHelper.Info($"Database '{SqlBase}' loading... ");

            //
            // Lancement Valfil main
            string wFld;
            string wFld0 = $"{RemoteMainFolderdDir}{ptSep}FILPLAT";
            string wFld1 = $"{RemoteMainFolderdDir}{ptSep}FILPLATSYS";
            // The FILPLAT list file is read from the local temp script directory, not from the
            // server. It provides both the table count and the table names.
            string wFile = GetFilPlatFileName(_MainFldName);
            bool isWarning = false;
            bool isError = false;
            int prog = 0;

            // totalCount drives the grouping and the last-group flush in TriggerImportCommand. The
            // loop below only flushes the final group when prog reaches this count, so it must
            // match the number of entries in tableList.
            int totalCount = CountLines(wRepFilplat + $"{Config.LocalPlatformSep}{wFile}", Encoding.UTF8);
            TraceHelper.Info($"{totalCount} table(s) found");
            List<string> validTableList = new List<string>();

            int progCounter = 0;
            var tableList = GetTableList(wRepFilplat + $"{Config.LocalPlatformSep}{wFile}", ".dat");
            // Switches to the long timeout before any import command is sent; the default is
            // restored only after both sections have finished.
            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

            if (useValFilPowserShell) // SQLSERVER only
            {
                string supplFile = "";
                string msgError = null;

                wFld = $"{RemoteMainFolderdDir}{ptSep}FILPLAT";
                string logFile = $"{wFld}{ptSep}{_MainFldName}.log";
                string wDirImport = $"{RemoteFoldersDir}{ptSep}{ParentFldNameMain}";
                string formatSrf = GetSrfExtension();
                wResu = GetValFilImportCommandPowerShell(wFld, logFile, solutionHelper, ParentFldNameMain, wDirImport, ref msgError, tableList, supplFile, progCounter, formatSrf, true);
                if (wResu != AdxServer.CST_RESPONSE_OK)
                {
                    // Only the first three table names are put in the error message, followed by
                    // ",... ", which keeps the log line short.
                    string s = String.Join(", ", tableList.Take(3)) + ",... ";
                    TraceHelper.Error(@$"Error while loading '{s}' table(s) in database '{SqlBase}' : {wResu}. (LibAdm.RunValFilMain){Config.LocalPlatformBr}");

                    isError = true;
                    // On a timeout or no reply, the client timeout is reset to its default and
                    // then set back to long, so the next command starts with the long timeout
                    // again.
                    if(wResu=="ERR_TIMEOUT" || wResu == "ERR_NO_REPLY")
                    {
                        AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                        AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                    }
                }
            }
            else // all DBs
            {
                string tableSrfNames = string.Empty;
                bool isFirst = true;
                // Tables build up in validTableList until TriggerImportCommand signals a group
                // boundary. The accumulated group is then turned into one script, run, and the
                // list is cleared for the next group.
                foreach (var fileToLoad in tableList)
                {
                    string tableNames = fileToLoad;
                    prog++;
                    if (isFirst)
                    {
                        // tableSrfNames keeps the first table name of the current run for the
                        // progress display. ShowPourcentProgression decides through its return
                        // value when isFirst is set again.
                        tableSrfNames = fileToLoad;
                        isFirst = false;
                    }
                    validTableList.Add(fileToLoad);
                    isFirst = ShowPourcentProgression(fileToLoad, totalCount, prog, validTableList.Count, tableSrfNames);

                    if (TriggerImportCommand(prog, totalCount))
                    {
                        // progCounter numbers the groups from 0. GetGroupName uses it together
                        // with the tables of the group to name the group, and that name also names
                        // the .tra trace file that CheckValFilErrors reads.
                        tableNames = GetGroupName(validTableList, progCounter);
                        if (RuntimePlatform?.ToUpper() == "UNIX")
                        {
                            strOut = GetValFilMainCommandsUnix(ParentFldNameMain, wFld0, RemoteMainFolderdDir, validTableList, tableNames);
                        }
                        else
                        {
                            strOut = GetValFilMainCommandDataNT(wFld0, validTableList, tableNames, true);
                        }
                        progCounter++;
                        validTableList = new List<string>();
                    }
                    else
                    {
                        // No command is sent on iterations that do not close a group; a null
                        // strOut skips the RunCmd below.
                        strOut = null;
                    }

                    if (!string.IsNullOrEmpty(strOut))
                    {
                        AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

                        // The command text goes in, and the remote stdout replaces it in strOut.
                        // stderr and the response code are passed to CheckValFilErrors.
                        wResu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strOut, out strOut, out strErr);
                        CheckValFilErrors(strOut, strErr, ptSep, ref wResu, ref isWarning, ref isError, tableNames);
                    }
                }
            }
            if (!isError) TraceHelper.Info($"{totalCount} table(s) imported");
            //
            #region FILPLATSYS
            SolutionHelper.ValfilVerbose();

            // FILPLATSYS tables are read from a separate list file with the .srf extension and are
            // imported as one group, with no splitting.
            wFld = $"{RemoteMainFolderdDir}{ptSep}FILPLATSYS";
            string wFile1 = GetFilPlatSysFileName();
            var tableList1 = GetTableList($"{wRepFilplat}{Config.LocalPlatformSep}{wFile1}", ".srf");
            TraceHelper.Info($"Copying SRF and importing {tableList1.Count} table(s) from FILPLATSYS");

            if (useValFilPowserShellMisc)
            {
                string wCmdPwsh1 = "";
                string msgError = null;
                wFld = $"{RemoteMainFolderdDir}{ptSep}FILPLATSYS";
                string wLogFile = $"{wFld}{ptSep}{_MainFldName}.log";
                string wDirImport = $"{RemoteFoldersDir}{ptSep}{ParentFldNameMain}";
                wResu = GetValFilImportCommandPowerShell(wFld, wLogFile, solutionHelper, ParentFldNameMain, wDirImport, ref msgError, tableList1, wCmdPwsh1, progCounter, ".sr_", true);
                if (wResu != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error($"Error while loading {tableList1} table in database {SqlBase} : {wResu}. (LibAdm.RunValFilMain){Config.LocalPlatformBr}");
                    isWarning = true;
                    // In this branch a non-OK answer is always a warning; only an answer
                    // containing "ERR_" also sets the error flag.
                    if (wResu?.IndexOf("ERR_") >= 0)
                    {
                        isError = true;
                    }

                    if (wResu == "ERR_TIMEOUT" || wResu == "ERR_NO_REPLY")
                    {
                        AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                        AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                    }
                }
            }
            else // all DBs
            {
                // After the main loop, progCounter equals the number of groups already run, so the
                // SRF group gets the next index.
                string tableNames = GetGroupName(tableList1, progCounter);
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    // importData is false here, so the Unix script only copies SRF and cfg files
                    // and runs the final valfil step, with no -n or -d load of .dat data.
                    strOut = GetValFilMainCommandsUnix(ParentFldNameMain, wFld1, RemoteMainFolderdDir, tableList1, tableNames, false);
                }
                else
                {
                    strOut = GetValFilMainCommandDataNT(wFld1, tableList1, tableNames, false);
                }
                AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

                wResu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strOut, out strOut, out strErr);
                CheckValFilErrors(strOut, strErr, ptSep, ref wResu, ref isWarning, ref isError, tableNames);
            }
            if (!isError) TraceHelper.Info($"{tableList1.Count} table(s) and SRF generated");
            #endregion

            //
            DateTime wDte2 = DateTime.Now;
            TimeSpan wDteDif = wDte2.Subtract(wDte);
            // Restores the default client timeout that was raised at the start of the load.
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            TraceHelper.Info($"Database '{SqlBase}' loaded in {wDteDif}");
            //
            switch (DbType?.ToUpper())
            {
                // The Misc script is launched from FILPLAT for AZUREPOOL, SQLSERVER and POSTGRESQL
                // only. Its result is only logged and does not change the status this method
                // returns.
                case "AZUREPOOL":
                case "SQLSERVER":
                    LaunchMiscScript(wFld0);
                    break;
                case "POSTGRESQL":
                    LaunchMiscScript(wFld0);
                    break;
                case "ORACLE":
                    break;
            }
            //
            if (isError)
            {
                TraceHelper.Warning($"Error(s) detected in '{SqlBase}' database loading. (LibAdm.RunValFilMain)");
                return "ERR_CHECK_VALFILS";
            }

            if (isWarning)
            {
                TraceHelper.Warning($"Error(s) or warning(s) detected in '{SqlBase}' database loading. (LibAdm.RunValFilMain)");
                return "WNG_CHECK_VALFILS";
            }

            TraceHelper.Info($"All tables loaded into database '{SqlBase}' with no errors. (LibAdm.RunValFilMain)");
            return "OK";
        }

        /// <summary>
        /// Updates the shared flags from one RunCmd result. A non-OK code or any non-blank stderr
        /// counts as a warning. Timeouts are logged and the client timeout is reset without setting
        /// isError, while other answers containing "ERR_" set isError. When the command itself
        /// succeeded, the group .tra trace decides instead, and wResu is overwritten with its
        /// result.
        /// </summary>
        private void CheckValFilErrors(string strOut, string strErr, string ptSep, ref string wResu, ref bool isWarning, ref bool isError, string groupName)
        {

            if (wResu != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr?.Trim()))
            {
                isWarning = true;
                if(wResu=="ERR_TIMEOUT" || wResu == "ERR_NO_REPLY")
                {
                    TraceHelper.Error(@$"Error : no answer returned while loading group {groupName} in database '{SqlBase}': {wResu}. {Config.LocalPlatformBr}{strErr}");
                    // Logs the current reply and sequence timeouts next to the output, because a
                    // timeout is judged against these values.
                    TraceHelper.Debug($"{strOut}  SadfsqClient reply timeout: {AdxAdmSolution.AdxSadfsqCli.GetReplyTimeout()}  sequence timeout: {AdxAdmSolution.AdxSadfsqCli.GetSequenceTimeout()}");
                    AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                    AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                }
                else if (wResu?.IndexOf("ERR_") >= 0)
                {
                    TraceHelper.Error(@$"Error while loading group {groupName} in database '{SqlBase}': {wResu}. {Config.LocalPlatformBr}{strErr}");
                    isError = true;
                }
            }
            else
            {
                // The group trace path is the one the Unix script fills:
                // RemoteMainFolderdDir/FIL/<group>.tra, holding the merged per-table traces.
                var wFile2 = $"{RemoteMainFolderdDir}{ptSep}FIL{ptSep}{groupName}.tra";
                wResu = CheckValFilTrace(wFile2);
                if (wResu != AdxServer.CST_RESPONSE_OK)
                {
                    isWarning = true;
                    if (wResu?.IndexOf("ERR_") >= 0)
                    {
                        isError = true;
                    }

                    TraceHelper.Warning($"Warning ! Following group or table could not be loaded into database : {groupName}. (LibAdm.RunValFilMain)");
                    AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                }
            }
        }

        /// <summary>
        /// Decides whether the table at 1-based position progressCounter closes a group. For
        /// example, if GetGroupedBy returned 4 for 10 tables, wDiv is 2, so positions 2, 4 and 6
        /// close groups. Position 8 is past 2*3 and 10%4 is not 0, so it is held back, and position
        /// 10 closes the last group. The groups are then 1-2, 3-4, 5-6 and 7-10.
        /// </summary>
        private bool TriggerImportCommand(int progressCounter, int totalCount)
        {
            if (progressCounter == 0) return false;
            var wGroupedBy = GetGroupedBy(totalCount);
            var wDiv = totalCount / wGroupedBy;
            bool isDivisibleByTotal = progressCounter % (totalCount / wGroupedBy) == 0;
            bool isGreatherThanTotal = progressCounter > (wDiv * (wGroupedBy - 1));
            bool isValidProgress = (progressCounter > 0) && isDivisibleByTotal;
            // The last table always closes a group, so the remaining tables are never left unsent.
            if (progressCounter == totalCount) { isValidProgress = true; return isValidProgress; } // write the last file
            // When the count does not split evenly, boundaries after the first wGroupedBy-1 groups
            // are suppressed, so the remainder joins the last group and no extra group is created.
            if ((totalCount % wGroupedBy != 0) && isGreatherThanTotal) { isValidProgress = false; }
            return isValidProgress; ;
        }

        /// <summary>
        /// Builds a /bin/sh script that loops over the tables. For each one it clears the old
        /// trace, optionally loads data with valfil -n and -d, copies the SRF, .dat, .fde and .cfg
        /// files into FIL, and runs valfil -h or -s. Output goes to a per-table .tra file in FIL.
        /// For example, tables ABC and DEF give TABLES="ABC DEF".
        /// </summary>
        private string GetValFilMainCommandsUnix(
            string folderToImport,
            string filplatDir,
            string wFldDirImport,
            List<string> tableList,
            string groupName,
            bool importData = true)
        {

            // With one table and no group name, the group name becomes the table name, so the
            // group trace and the table trace are the same file.
            if (string.IsNullOrEmpty(groupName) && (tableList.Count == 1))
            {
                groupName = tableList[0];
            }

            // Verbose mode selects valfil -h for the final step instead of -s.
            var valfilverbose = SolutionHelper.ValfilVerbose();

            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                sw.Write("#!/bin/sh\n");
                sw.Write(". " + X3RuntimeDir + "/.profile\n");
                sw.Write("export ADXDIR=" + X3RuntimeDir + "\n");
                // ORACLE_SID is exported only when OraSid is set; ORACLE_HOME is exported as
                // inherited from the sourced profile.
                if (!string.IsNullOrEmpty(OraSid))
                    sw.Write("export ORACLE_SID=" + OraSid + "\n");
                sw.Write("export ORACLE_HOME\n");
                sw.Write("cd " + wFldDirImport + "/FIL\n");
                sw.Write(" \n");
                sw.Write("# Import " + folderToImport + " folder\n");
                sw.Write("# Source directory: " + filplatDir + "\n");
                sw.Write("# Logs: " + wFldDirImport + "/FIL/" + groupName + ".tra\n");
                sw.Write(" \n");
                var tables = string.Join(" ",
                                    tableList.Select(t =>
                                        (t ?? "")
                                        ));
                sw.Write($"output_file=\"{wFldDirImport}/FIL/{groupName}.tra\"\n");
                // Truncates the group trace so that a rerun does not append to an earlier result.
                sw.Write("> \"$output_file\"  # Empty the output file if it exists\n");
                sw.Write("\n");
                sw.Write($"TABLES=\"{tables}\"\n");
                sw.Write("\n");
                sw.Write("for TABLE in ${TABLES}\n");
                sw.Write("do\n");
                sw.Write("  echo \"" + folderToImport + "@${TABLE}\"\n");
                sw.Write($"  rm -f \"{wFldDirImport}/FIL/${{TABLE}}.tra\"  > /dev/null 2>&1\n");
                if (importData)
                {
                    // The -n and -d valfil steps run only when the table's .fde file is already
                    // present in FIL.
                    sw.Write($"  if [ -f {wFldDirImport}/FIL/${{TABLE}}.fde ]; then\n");
                    sw.Write(CopySrfFilesToFilDirCommon(filplatDir, wFldDirImport, "${TABLE}"));
                    sw.Write("   valfil -n " + folderToImport + " ${TABLE} >> \"" + wFldDirImport + "/FIL/${TABLE}.tra\" 2>&1\n");
                    sw.Write("   valfil -d " + folderToImport + " ${TABLE} >> \"" + wFldDirImport + "/FIL/${TABLE}.tra\"  2>&1\n");
                    sw.Write("  fi\n");
                    sw.Write("\n");
                    sw.Write(CopySrfFilesToFilDirCommon(filplatDir, wFldDirImport, "${TABLE}"));
                    sw.Write("# Save space by creating hard link if possible, otherwise simple copy\n");
                    sw.Write(" if [ -f \"" + filplatDir + "/${TABLE}.dat\" ]; then\n");
                    // A hard link avoids duplicating the .dat file. If ln fails, for example
                    // across file systems, the script falls back to a plain copy.
                    sw.Write("  ln -f \"" + filplatDir + "/${TABLE}.dat\" \"" + wFldDirImport + "/FIL/${TABLE}.dat\" 2>/dev/null\n");
                    sw.Write("  if [ $? -ne 0 ]; then\n");
                    sw.Write("  cp -f \"" + filplatDir + "/${TABLE}.dat\"  \"" + wFldDirImport + "/FIL/${TABLE}.dat\"\n");
                    sw.Write("  fi\n");
                    sw.Write(" fi\n");
                    // This Write overload formats its arguments, so {0}, {1} and {2} become the
                    // source directory, the shell variable ${TABLE} and the import folder.
                    sw.Write("  cp -f \"{0}/{1}.fde\"  \"{2}/FIL/{1}.fde\"\n", filplatDir, "${TABLE}", wFldDirImport);
                }
                else
                {
                    sw.Write(CopySrfFilesToFilDirCommon(filplatDir, wFldDirImport, "${TABLE}"));
                }
                sw.Write("  if [ -f {0}/{1}.cfg ]\n", filplatDir, "${TABLE}");
                sw.Write("  then cp -f \"{0}/{1}.cfg\"  \"{2}/FIL/{1}.cfg\"\n", filplatDir, "${TABLE}", wFldDirImport);
                sw.Write("  fi\n");
                sw.Write("  valfil " + (valfilverbose ? "-h" : "-s") + "  " + folderToImport + " ${TABLE}  >>  \"" + wFldDirImport + "/FIL/${TABLE}.tra\"\n");
                sw.Write("done\n");
                sw.Write("\n");
                // Merges each non-empty per-table trace, headed by its file name, into the group
                // trace; this is needed only when more than one table shares the group.
                if (tableList.Count > 1)
                {
                    sw.Write("for TABLE in ${TABLES}\n");
                    sw.Write("do\n");
                    sw.Write($" tra_file=\"{wFldDirImport}/FIL/${{TABLE}}.tra\"\n");
                    sw.Write(" if [ -s \"$tra_file\" ]; then\n");
                    sw.Write(" echo \"# ${TABLE}.tra\" >> \"$output_file\"\n");
                    sw.Write(" cat \"$tra_file\" >> \"$output_file\"\n");
                    sw.Write(" echo \"\" >> \"$output_file\"\n");
                    sw.Write(" fi\n");
                    sw.Write("done\n");
                }
                // Printing the group trace makes it part of the RunCmd output returned to the
                // caller.
                sw.Write($"cat {wFldDirImport}/FIL/{groupName}.tra\n");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Runs the Misc SQL command built by CallMiscSqlScript and only logs the outcome. Output
        /// containing "Msg 208" or "Invalid" (any case) is reported as a warning even when the
        /// response code is OK.
        /// </summary>
        private string LaunchMiscScript(string wRepFilplat)
        {
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            var wSqlFilename = string.Empty;
            string wResu = CallMiscSqlScript(wRepFilplat, (solutionHelper.IsLinuxRuntimePlatform() ? "/" : "\\"), solutionHelper, ref wSqlFilename);
            TraceHelper.Info(@$"Launching '{wSqlFilename}'. (LibAdm.LaunchMisc)");
            // Command debug logging is turned off around RunCmd because the command line carries
            // the database password, and it is turned back on right after.
            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = false;
            string wRes = AdxAdmSolution.AdxSadfsqCli.RunCmd(wResu, out string wOut, out string err);
            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = true;
            if (Config.GDEBUG)
            {
                // In debug mode the command is logged with SqlInternalPwd replaced by "<hidden>".
                TraceHelper.Debug("Command:\n" + wResu.Replace(SqlInternalPwd, "<hidden>"));
            }
            if (wRes != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(err))
            {
                TraceHelper.Error(@$"Error while launching {wSqlFilename} : {wRes}. (LibAdm.LaunchMisc){Config.LocalPlatformBr}{err}");
                if(wRes=="ERR_TIMEOUT" || wRes == "ERR_NO_REPLY")
                {
                    AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                    AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(wOut))
                {
                    if (Config.GDEBUG)
                        TraceHelper.Debug($"{wSqlFilename} output : {wOut}");
                    if (wOut.IndexOf("Msg 208", StringComparison.CurrentCultureIgnoreCase) >= 0 || wOut.IndexOf("Invalid", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        TraceHelper.Warning(@$"Error while executing script {wSqlFilename}: {Config.LocalPlatformBr} {wOut}");
                    }
                    else
                    {
                        TraceHelper.Info(@$"{wSqlFilename} executed.");
                    }
                }
                else
                {
                    TraceHelper.Info(@$"{wSqlFilename} executed successfully. (LibAdm.LaunchMisc)");
                }
            }

            return wRes;
        }

        /// <summary>
        /// Returns the command line for the database type and sets sqlFilename to the script it
        /// runs. For any other type, such as ORACLE, it returns an empty string and leaves
        /// sqlFilename unchanged.
        /// </summary>
        private string CallMiscSqlScript(string wRepFilplat, string pfSep, SolutionHelper solutionHelper, ref string sqlFilename)
        {
            string wResult = string.Empty;
            string wCmd0; string wCmd1; string wCmd; string wCmdMisc; string wCmdSql;
            switch (DbType?.ToUpper())
            {
                case "AZUREPOOL":
                    wCmd0 = $"\"{solutionHelper.GetSqlCmdPath()}\" ";
                    wCmd0 = $"{wCmd0} -S {solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance, false)} ";
                    wCmd0 += $"-U {solutionHelper.GetSqlServerLogin()} -P \"{SqlInternalPwd}\" ";
                    wCmd0 += $"-d {SqlBase} -i ";
                    wCmdMisc = $"{wRepFilplat}{pfSep}{_MainFldName}_Misc_full.sql";
                    // Prefers _Misc_full.sql when the server has it, otherwise falls back to
                    // _Misc.sql.
                    if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(wCmdMisc) != AdxServer.CST_RESPONSE_OK)
                        wCmdMisc = $"{wRepFilplat}{pfSep}{_MainFldName}_Misc.sql";
                    wResult = $"{wCmd0} \"{wCmdMisc}\"";
                    sqlFilename = wCmdMisc;
                    break;
                case "SQLSERVER":
                    string wInstance = solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance, false);
                    if (RuntimePlatform?.ToUpper() == "UNIX")
                        wInstance = wInstance.Replace("\\", "\\\\");
                    wCmd0 = $"\"{solutionHelper.GetSqlCmdPath()}\" -S {wInstance} ";
                    wCmd0 += " -b ";
                    wCmd0 += $" -U {solutionHelper.GetSqlServerLogin()} ";
                    wCmd0 += $" -P \"{SqlInternalPwd}\" -d {SqlBase} ";
                    wCmd0 += " -C ";
                    wCmd0 += " -i ";
                    wCmdMisc = $"{wRepFilplat}{pfSep}{_MainFldName}_Misc.sql";
                    string wContained = solutionHelper.GetParameterValue("database.lornetro.contained", solutionHelper.AdxSolution.ComponentApplication);
                    // A contained database, with the parameter equal to "True" in any case, uses
                    // _Misc_partial.sql when the server has it; otherwise _Misc.sql is kept.
                    if (!string.IsNullOrEmpty(wContained) && wContained.Equals("True", StringComparison.CurrentCultureIgnoreCase))
                    {
                        wCmdMisc = $"{wRepFilplat}{pfSep}{_MainFldName}_Misc_partial.sql";
                        if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(wCmdMisc) != AdxServer.CST_RESPONSE_OK)
                            wCmdMisc = $"{wRepFilplat}{pfSep}{_MainFldName}_Misc.sql";
                    }
                    wResult = $"{wCmd0} \"{wCmdMisc}\"";
                    sqlFilename = wCmdMisc;
                    break;
                case "POSTGRESQL":
                    wCmdSql = $"{wRepFilplat}{pfSep}{_MainFldName}_Misc_pgsql.sql";
                    // The password is passed through the PGPASSWORD environment variable, and a
                    // newline separates the export line from the psql call so that both run as one
                    // script.
                    wCmd0 = $"export PGPASSWORD=\"{SqlInternalPwd}\"\n";
                    string wPort = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlport");
                    // The -p switch is added only when a SQL port is configured; otherwise psql
                    // uses its default port.
                    wCmd1 = $"\"{solutionHelper.GetPSQLCmd()}\" -h {solutionHelper.GetPSQLString()} "
                            + $"{(string.IsNullOrEmpty(wPort) ? "" : $" -p {wPort} ")}"
                            + $"-d {SqlBase} -U {solutionHelper.GetAuroraPostgreSQLLogin()} -f \"{wCmdSql}\" ";
                    wCmd = $"{wCmd0}{wCmd1}";
                    wResult = wCmd;
                    sqlFilename = wCmdSql;
                    break;
            }
            return wResult;
        }
    }
}
