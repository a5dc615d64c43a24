/*
 * Loads a folder's table data into the database on a Unix host, either from per-table files or
 * from a database dump, and prepares the folder's parameter file. LaunchValfilImportUnix does one
 * of two things: in multithread mode it hands off to the PowerShell-built command, and otherwise
 * it runs the shell script that GetValFilImportCommandsUnix builds through the remote client. It
 * then grades the outcome from the response, the stderr text and the group trace file.
 * RunValfilImportFolderUnixFromDump builds one command chain per database type behind the runtime
 * profile and runs it as a single remote command. CreateFolderDefInParamIni downloads PARAM.ini,
 * rewrites selected values locally and uploads the result as PARAM.tmp. The methods share state
 * through instance fields such as FoldernameToImport and DbType, and through the remote client's
 * timeout setting.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.Traces;

using static BeldeLix.Console.Comm.SolutionHelper;

#endregion

namespace BeldeLix.Console.Solution.Configurators
{
	public partial class ApplicationHelper : ConfiguratorHelper
	{
		#region Import Functions

		/// <summary>
		/// Returns NONE, WARNING or MinorError instead of failing. A level is only ever raised: a
		/// trace whose check result starts with ERR_ turns WARNING into MinorError, and nothing
		/// lowers a level once it is set.
		/// </summary>
		private SolutionHelper.ErrorLevel LaunchValfilImportUnix(string filplatOrSvgFolder,
			SolutionHelper solutionHelper,
			string wFldDirImport, List<string> tableList, string groupName, int groupNumber)
		{
			var errorLevel = SolutionHelper.ErrorLevel.NONE;
			// With one table, the trace is named after the table, the same name the
			// generated script uses for its output file.
			if (tableList.Count == 1)
			{
				groupName = tableList[0];
			}

			// Every path below still has the long timeout in place when the method returns,
			// including the timeout-reset branch.
			AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

			if (MultiThreadsMode)
			{
				string retTrace = null;
				// Only the returned response is checked here. The trace text comes back in
				// retTrace and is not examined, and a failure is always graded MinorError.
				if (GetValFilImportCommandPowerShell(filplatOrSvgFolder, "", solutionHelper, FoldernameToImport, wFldDirImport, ref retTrace, tableList, groupName,
					    groupNumber, ".sr_") !=
				    AdxServer.CST_RESPONSE_OK)
				{
					errorLevel = SolutionHelper.ErrorLevel.MinorError;
				}
			}
			else
			{
				string valfilCmd = GetValFilImportCommandsUnix(FoldernameToImport, filplatOrSvgFolder, wFldDirImport, tableList, groupName);
				// The whole generated script runs as one remote command. stdout receives the final
				// cat of the group trace. stderr collects whatever the last valfil call of each
				// table prints there, because that call is not redirected with 2>&1.
				var result = AdxAdmSolution.AdxSadfsqCli.RunCmd(valfilCmd, out var outLog, out var errLog);

				// Any stderr output counts as a failure even when the response is OK, so the
				// import's error messages are caught here rather than in the trace file.
				if (result != AdxServer.CST_RESPONSE_OK || errLog != string.Empty)
				{
					TraceHelper.Error("Error while loading " + (!string.IsNullOrEmpty(groupName) ? (" group " + groupName + " : ") : string.Empty) +
							  string.Join(", ", tableList) +
							  " table(s) in database : " + result + ". (LibAdm.RunValfilImportFolderUnix)\r\n" + errLog);
					errorLevel = SolutionHelper.ErrorLevel.MinorError;
					// After a timeout or a missing reply, the client is set to the default timeout
					// and then straight back to the long one before any further call.
					if (result == "ERR_TIMEOUT" || result == "ERR_NO_REPLY")
					{
						AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
						AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
					}
				}
				else
				{
					// This is the same path the script writes as output_file, built with the
					// client's separator. For example, a single table ORDERS gives
					// wFldDirImport/FIL/ORDERS.tra.
					var valfilTrace = wFldDirImport + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "FIL" + AdxAdmSolution.AdxSadfsqCli.PfSeparator + groupName + ".tra";
					var result2 = AdxAdmSolution.AdxSadfsqCli.GetFileSize(valfilTrace, out var valfilSize);

					// A non-empty trace means valfil reported something. A failed size query is
					// treated the same way, so a trace that cannot be measured is never taken as
					// success.
					if (result2 != AdxServer.CST_RESPONSE_OK || valfilSize > 0)
					{
						errorLevel = SolutionHelper.ErrorLevel.WARNING;
						TraceHelper.Warning("Warning ! Following group or table could not be loaded into database : " + groupName +
								    ". (LibAdm.RunValfilImportFolderUnix)");

						// Only a check result that starts with ERR_ escalates the warning to
						// MinorError.
						if (CheckValFilTrace(valfilTrace).StartsWith("ERR_"))
						{
							errorLevel = SolutionHelper.ErrorLevel.MinorError;
						}

						AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
					}

					// The group trace is deleted after the size and content checks, whatever they
					// found. The outcome of the rm is ignored.
					AdxAdmSolution.AdxSadfsqCli.RunCmd("rm -f " + valfilTrace, out _, out _);
				}
			}

			return errorLevel;
		}

		/// <summary>
		/// Produces the text of a /bin/sh script with explicit \n line endings: environment setup,
		/// then a loop over the tables that stages definition and data files into wFldDirImport/FIL
		/// and runs the import, then a merge of the per-table traces. The method only builds text;
		/// LaunchValfilImportUnix runs it.
		/// </summary>
		private string GetValFilImportCommandsUnix(string folderToImport, string wRepFilplatSVGFolder, string wFldDirImport, List<string> tablesList, string groupName)
{
    var sb = new StringBuilder();
    // Read once here and used for every table: -h when verbose, -s otherwise.
    var verbose = SolutionHelper.ValfilVerbose();
    using (var writer = new StringWriter(sb))
    {
        writer.Write("#!/bin/sh\n");
        // The exports come after the profile is sourced, so this ADXDIR and, when set, ORACLE_SID
        // override whatever values the profile sets.
        writer.Write(". " + X3RuntimeDir + "/.profile\n");
        writer.Write("export ADXDIR=" + X3RuntimeDir + "\n");
        if (!string.IsNullOrEmpty(OraSid))
        {
            writer.Write("export ORACLE_SID=" + OraSid + "\n");
        }

        // Change current directory
        writer.Write("cd " + wRepFilplatSVGFolder + "\n");
        writer.Write(" \n");
        writer.Write("# Import " + folderToImport + " folder\n");
        writer.Write("# Source directory: " + wRepFilplatSVGFolder + "\n");
        writer.Write("# Logs: " + wFldDirImport + "/FIL/" + groupName + ".tra\n");
        writer.Write(" \n");

        // With a single table, the output file is that table's own trace, which the loop appends
        // to. The merge step below runs only when Count > 1, so the file is never concatenated
        // into itself.
        if (tablesList.Count == 1)
        {
            groupName = tablesList[0];
        }

        writer.Write("output_file=\"" + wFldDirImport + "/FIL/" + groupName + ".tra\"\n");
        // Truncating the group trace keeps messages from an earlier run out of the caller's size
        // check.
        writer.Write("> \"$output_file\"  # Empty the output file if it exists\n");

        // Declare TABLES list
        string tableString = string.Join(" ", tablesList.Select(t => t ?? ""));
        writer.Write("\n");
        // Null names become empty strings, which word splitting on the unquoted ${TABLES} drops.
        // For example, [A, null, B] gives "A  B" and the loop runs for A and B only.
        writer.Write("TABLES=\"" + tableString + "\"\n");
        writer.Write("\n");

        // Main loop for each table
        writer.Write("for TABLE in ${TABLES}\n");
        writer.Write("do\n");
        writer.Write(" echo \"" + folderToImport + "@${TABLE}\"\n" );
        writer.Write(" rm -f \"" + RemoteMainFolderdDir + "/FIL/${TABLE}.tra\"  > /dev/null 2>&1\n");

        // This block runs only when a .fde for the table is already staged in the import
        // directory. It restores the .srf and runs valfil with -n and then -d, both appending
        // stdout and stderr to the table trace, before new files are copied in.
        writer.Write(" if [ -f " + wFldDirImport + "/FIL/${TABLE}.fde ]; then\n");
        writer.Write("  cp -f \"" + GetSVGFolderPath("/") + "/${TABLE}.sr_\"  \"" + wFldDirImport + "/FIL/${TABLE}.srf\"\n");
        writer.Write("  valfil -n " + folderToImport + " ${TABLE} >> \"" + wFldDirImport + "/FIL/${TABLE}.tra\" 2>&1\n");
        writer.Write("  valfil -d " + folderToImport + " ${TABLE} >> \"" + wFldDirImport + "/FIL/${TABLE}.tra\"  2>&1\n");
        writer.Write(" fi\n");

        // With NoSVGData, only a marker comment is written and no .dat file is staged for the
        // table.
        if (NoSVGData)
        {
            writer.Write("# NODATA\n");
        }
        else
        {
            writer.Write("# Save space by creating hard or symbolic link if possible, otherwise, simple copy\n");
            // The cheapest option is tried first: a hard link, then a symbolic link if the hard
            // link fails (for example across file systems), then a full copy. The link errors are
            // silenced, so only the copy can report to stderr.
            writer.Write(" if [ -f \"" + wRepFilplatSVGFolder + "/${TABLE}.dat\" ]; then\n");
            writer.Write("  ln -f \"" + wRepFilplatSVGFolder + "/${TABLE}.dat\" \"" + wFldDirImport + "/FIL/${TABLE}.dat\" 2>/dev/null\n");
            writer.Write("  if [ $? -ne 0 ]; then\n");
            writer.Write("   ln -s \"" + wRepFilplatSVGFolder + "/${TABLE}.dat\" \"" + wFldDirImport + "/FIL/${TABLE}.dat\" 2>/dev/null\n");
            writer.Write("   if [ $? -ne 0 ]; then\n");
            writer.Write("    cp -f \"" + wRepFilplatSVGFolder + "/${TABLE}.dat\"  \"" + wFldDirImport + "/FIL/${TABLE}.dat\"\n");
            writer.Write("   fi\n");
            writer.Write("  fi\n");
            writer.Write(" fi\n");
        }

        // Definition files are copied on every iteration, whether or not a data file was staged.
        // The .sr_ source is stored under the .srf name.
        writer.Write(" cp -f \"" + GetSVGFolderPath("/") + "/${TABLE}.fde\"  \"" + wFldDirImport + "/FIL/${TABLE}.fde\"\n");
        writer.Write(" cp -f \"" + GetSVGFolderPath("/") + "/${TABLE}.sr_\"  \"" + wFldDirImport + "/FIL/${TABLE}.srf\"\n");
        // The .cfg file is optional and is copied only when present.
        writer.Write(" if [ -f " + wRepFilplatSVGFolder + "/${TABLE}.cfg ]\n");
        writer.Write("  then cp -f \"" + wRepFilplatSVGFolder + "/${TABLE}.cfg\" \"" + wFldDirImport + "/FIL/${TABLE}.cfg\"\n");
        writer.Write(" fi\n");

        if (OriginalSize)
        {
            // When not setting the original size, default number of blocks is not the same on different databases, so blank space is different, data may have different size depending on the database
            writer.Write("INITIALSTORAGE=`awk '{if(NR==4) print $2}' " + wFldDirImport + "/FIL/${TABLE}.srf`\n");
            writer.Write(" " + valfilCmd + " " + (verbose ? "-h" : "-s") + " " + (DbType == "ORACLE" ? "-t3" : "") + "  -o \"Storage (Initial $INITIALSTORAGE)\"  " +
                     folderToImport + " ${TABLE} >> " +
                     wFldDirImport + "/FIL/${TABLE}.tra\n");
        }
        else
        {
            // Without OriginalSize, the import gets only the verbosity flag: no -t3 and no storage
            // option.
            writer.Write(" " + valfilCmd + " " + (verbose ? "-h" : "-s") + " " + folderToImport + " ${TABLE} >> " + wFldDirImport + "/FIL/${TABLE}.tra\n");
        }

        // The .sr_ source is removed after each table's import, so a rerun of the script finds no
        // .sr_ to copy for tables already processed.
        writer.Write(" rm -f \"" + GetSVGFolderPath("/") + "/${TABLE}.sr_\"\n");
        writer.Write("done\n");
        writer.Write("\n");

        // Concatenate all .tra files into wFldDirImport/FIL/{groupName}.tra
        if (tablesList.Count > 1)
        {
            writer.Write("# Concatenate all .tra files into \"{wFldDirImport}/FIL/{groupName}.tra\"\n");
            writer.Write("for TABLE in ${TABLES}\n");
            writer.Write("do\n");
            writer.Write(" tra_file=\"" + wFldDirImport + "/FIL/${TABLE}.tra\"\n");
            // The -s test skips empty or missing traces. Only tables that produced messages appear
            // in the group trace, each under a "# TABLE.tra" header and followed by a blank line.
            writer.Write(" if [ -s \"$tra_file\" ]; then\n");
            writer.Write("   echo \"# ${TABLE}.tra\" >> \"$output_file\"\n");
            writer.Write("   cat \"$tra_file\" >> \"$output_file\"\n");
            writer.Write("   echo \"\" >> \"$output_file\"\n");
            writer.Write(" fi\n");
            writer.Write("done\n");
        }
        // This prints the group trace to stdout. LaunchValfilImportUnix does not use that output;
        // it checks the file's size instead.
        writer.Write("cat " + wFldDirImport + "/FIL/" + groupName + ".tra\n");


    }

    return sb.ToString();
}


		#endregion

		#region Dump functions

		/// <summary>
		/// Runs only when UseBulkDBImport is set; otherwise it just logs the elapsed time and
		/// returns OK. It builds one shell command chain per database type and runs it in a single
		/// remote call. It returns an ERR_ code on failure and WNG_CHECK_DUMP_LOGFILE when no error
		/// was detected.
		/// </summary>
		private string RunValfilImportFolderUnixFromDump(string wRepFilplat)
		{
			var dt = DateTime.Now;
			string result = AdxServer.CST_RESPONSE_OK;

			if (UseBulkDBImport)
			{
				TraceHelper.Info("Loading data from dump file ... (LibAdm.RunValfilImportFolderUnixFromDump)");
				var solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
				var oraSysLogin = solutionHelper.GetOracleSystemLogin();
				var oraSysPwd = solutionHelper.GetOracleSystemPwd();

				// logfile receives the output of imp and bcp; the impdp commands write their log
				// under DATA_PUMP_DIR instead. The ORACLE branch may replace fileDump.
				var fileDump = GetSVGFolderPath("/") + "/" + FoldernameToImport;
				var logfile = GetSVGFolderPath("/") + "/" + FoldernameToImport + ".log";

				// envHallCmd accumulates the whole script. Every branch appends its commands after
				// the profile line so they run in that environment.
				var envHallCmd = ". " + X3RuntimeDir + "/.profile\n";

				DbVersion = AdxSolution.ComponentDatabase.GetStringValue("database.software.dbver");

				string retp;
				string rett;

				switch (DbType?.ToUpper())
				{
					case "ORACLE":
						// Three ORACLE sources are tried in order: a *.dmp file in wRepFilplat,
						// then <folder>.pdmp in the SVG folder, then the listing of *.pdmp in
						// wRepFilplat.
						result = SearchFile(wRepFilplat, "*.dmp");
						TraceHelper.Info("Search dump file *.dmp in " + wRepFilplat + " : " + result);
						var dumpFilePath = wRepFilplat + AdxAdmSolution.AdxSadfsqCli.PfSeparator + result;
						if (result != "ERR_DATABASE_DUMP_FILE")
						{
							// The source schema is the file name up to its first dot. For example,
							// SEED.dmp gives SEED, and imp maps it onto the target folder schema.
							var originalSchema = result.Split('.')[0];
							result = AdxServer.CST_RESPONSE_OK;
							fileDump = dumpFilePath;
							TraceHelper.Info("Dump file found : " + fileDump + "  Original schema: " + originalSchema + "  Target schema: " + FoldernameToImport +
									 ". Tool '$ORACLE_HOME/bin/imp' will be launched.");
							envHallCmd += "$ORACLE_HOME/bin/imp  " + oraSysLogin + "/" + oraSysPwd + " file=" + fileDump + " buffer=500000  fromuser=" + originalSchema +
								      " touser=" + FoldernameToImport + " commit=yes ignore=yes grants=no > " + logfile + " 2>&1 \n";
							// imp's nonzero exit status is turned into a line on stderr, which
							// sends the run below into its error branch.
							envHallCmd += "if [ $? -ne 0 ]; then echo ERR_DATABASE_DUMP_FILE >&2; fi \n";
							break;
						}

						result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(fileDump + ".pdmp");
						if (result == AdxServer.CST_RESPONSE_OK)
						{
							fileDump += ".pdmp";
							TraceHelper.Info("Dump file found: " + fileDump + "  (LibAdm.RunValfilImportFolderUnixFromDump)");
							// A directory object named <folder>_<FolderImportData> is created over
							// wRepFilplat for impdp. Single quotes in the path are doubled so the
							// SQL string literal stays intact.
							AdxAdmSolution.AdxSadfsqCli.PutFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + "/" + "dirsql.sql",
								"create directory " + FoldernameToImport + "_" + FolderImportData + " as '" + wRepFilplat?.Replace("'", "''") + "';\r\nexit;");
							AdxAdmSolution.AdxSadfsqCli.RunCmd(envHallCmd + "sqlplus -L " + oraSysLogin + "/" + oraSysPwd + " @" + AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + "/dirsql.sql",
								out rett, out retp);
							// The temporary SQL file is removed right after sqlplus runs. The
							// sqlplus response and output are not checked.
							AdxAdmSolution.AdxSadfsqCli.DelFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + "/" + "dirsql.sql");
							envHallCmd += "$ORACLE_HOME/bin/impdp  " + oraSysLogin + "/" + oraSysPwd + " logfile=DATA_PUMP_DIR:" + FoldernameToImport + ".log directory=" +
								      FoldernameToImport + "_" + FolderImportData + " dumpfile=" + FoldernameToImport + ".pdmp schemas=" + FoldernameToImport +
								      " content=DATA_ONLY 2>&1 \n";
							// Only exit status 1 is echoed to stderr; any other status writes
							// nothing there.
							envHallCmd += "if [ $? -eq 1 ]; then echo ERR_DATABASE_DUMP_FILE >&2; fi \n";
							break;
						}

						// Last fallback: list the *.pdmp files in wRepFilplat. A failing response
						// or any stderr output (for example, no match) returns
						// ERR_DATABASE_DUMP_FILE after restoring the default timeout.
						result = AdxAdmSolution.AdxSadfsqCli.RunCmd("cd " + wRepFilplat + "\nls -1 *.pdmp", out rett, out retp);
						if (result != AdxServer.CST_RESPONSE_OK || retp != string.Empty)
						{
							TraceHelper.Error("Error when searching for dump file " + result + "  ... (LibAdm.RunValfilImportFolderUnixFromDump)");
							TraceHelper.Error(rett);
							TraceHelper.Error(retp);
							AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
							return "ERR_DATABASE_DUMP_FILE";
						}

						// The trimmed listing is used as the file name, and its existence is
						// confirmed before it is used.
						rett = rett.Trim();
						fileDump = wRepFilplat + "/" + rett;
						result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(fileDump);
						if (result != AdxServer.CST_RESPONSE_OK)
						{
							TraceHelper.Error("Error when searching for dump file " + result + "  ... (LibAdm.RunValfilImportFolderUnixFromDump)");
							TraceHelper.Error(rett);
							AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
							return "ERR_DATABASE_DUMP_FILE";
						}

						TraceHelper.Info("Dump file found: " + fileDump + "   logfile=DATA_PUMP_DIR:" + FoldernameToImport + ".log  (LibAdm.RunValfilImportFolderUnixFromDump)");
						// fileDump is reduced to the bare name, which impdp resolves against the
						// directory object. The remap source is the name up to its first dot, so
						// DEMO.pdmp remaps DEMO to the target folder.
						fileDump = rett;
						AdxAdmSolution.AdxSadfsqCli.PutFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + "/" + "dirsql.sql",
							"create directory " + FoldernameToImport + "_" + FolderImportData + " as '" + wRepFilplat?.Replace("'", "''") + "';\nexit;");
						AdxAdmSolution.AdxSadfsqCli.RunCmd(envHallCmd + "sqlplus -L " + oraSysLogin + "/" + oraSysPwd + " @" + AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + "/" + "dirsql.sql",
							out rett, out retp);
						AdxAdmSolution.AdxSadfsqCli.DelFile(AdxAdmSolution.AdxSadfsqCli.AdxDirTmp + "/" + "dirsql.sql");
						var dumpSchema = fileDump.Split('.')[0];
						envHallCmd += "$ORACLE_HOME/bin/impdp  " + oraSysLogin + "/" + oraSysPwd + " logfile=DATA_PUMP_DIR:" + FoldernameToImport + ".log directory=" +
							      FoldernameToImport + "_" + FolderImportData + " dumpfile=" + fileDump + " remap_schema=" + dumpSchema + ":" + FoldernameToImport +
							      " content=DATA_ONLY 2>&1 \n";
						envHallCmd += "if [ $? -eq 1 ]; then echo ERR_DATABASE_DUMP_FILE >&2; fi \n";
						break;
					// AZUREPOOL and SQLSERVER share this path: one bcp call per table, all
					// appended to the same script and log.
					case "AZUREPOOL":
					case "SQLSERVER":
						var dbLornetro = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
						var bcpPath = solutionHelper.GetBcpPath(TraceHelper);

						// A missing bcp executable only produces a warning; the commands are still
						// built with that path.
						if (!string.IsNullOrEmpty(bcpPath) && !solutionHelper.CheckFileExists(bcpPath))
						{
							TraceHelper.Warning("Warning: Remote filename '" + bcpPath + "' doesn't exist or not accessible on " + XmlComposantRuntime?.SelectSingleNode("/module/component.runtime.servername")?.InnerText + ".");
						}

						var localTempDir = GetLocalTempScriptPath();
						var localFilePlatFileName = GetFilPlatFileName(FoldernameToImport);
						var localFilePlatPath = localTempDir + Config.LocalPlatformSep + localFilePlatFileName;
						// The table names come from the local platform file, filtered by the .dat
						// and .dmp extensions passed in.
						var tableList = GetTableList(localFilePlatPath, new List<string> { ".dat", ".dmp" });

						foreach (var tableName in tableList)
						{
							var bulkImportDataCmd = new StringBuilder();
							var blockSize = SolutionHelper.BulkDefaultSize;

							// Each table loads from <wRepFilplat>/<table>.dmp with <table>.fmt as
							// the format file, commits every BulkDefaultSize rows (-b), uses the
							// TABLOCK hint, and appends its output to logfile.
							bulkImportDataCmd.Append("\"" + bcpPath + "\" \"" + dbLornetro + "." + FoldernameToImport + "." + tableName + "\" in \"" + wRepFilplat + "/" + tableName +
										 ".dmp\" ");
							bulkImportDataCmd.Append(string.Format("-f \"{0}/{1}.fmt\"  -b {2}  -h \"TABLOCK\" ", wRepFilplat, tableName, blockSize));
							bulkImportDataCmd.Append("-U \"" + solutionHelper.GetSqlServerLogin() + "\" -P \"" + solutionHelper.GetSqlServerPassword() + "\" ");
							bulkImportDataCmd.Append("-S " + solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance));
							bulkImportDataCmd.Append(" >> " + logfile + " 2>&1 \n");
							envHallCmd += bulkImportDataCmd.ToString();
						}
						break;
					default:
						TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.RunValfilImportFolderUnixFromDump)");
						return "ERR_UNKNOWN_DATABASE_TYPE";
				}

				TraceHelper.Info("Loading data from dump file(s) ... ");

				// Bulk in the database
				result = AdxAdmSolution.AdxSadfsqCli.RunCmd(envHallCmd, out rett, out retp);
				// The error branch needs a failing result or non-empty stderr. Anything else
				// is reported as WNG_CHECK_DUMP_LOGFILE, so callers still have to read the log.
				if (result != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(retp?.Trim()))
				{
					// A clean response with stderr output is still reported as
					// ERR_DATABASE_DUMP_FILE, the code the generated scripts echo.
					if (result == AdxServer.CST_RESPONSE_OK)
						result = "ERR_DATABASE_DUMP_FILE";
					TraceHelper.Error("Error while loading data from dump file : " + result + ". (LibAdm.RunValfilImportFolderUnixFromDump)" + Config.LocalPlatformBr + retp);
					if (!string.IsNullOrEmpty(rett))
					{
						TraceHelper.Error(rett);
					}
					TraceHelper.Error("Please check file " + logfile + ". (LibAdm.RunValfilImportFolderUnixFromDump)");
					// The log content is written as a warning so the failure details appear in the
					// trace.
					var afh = new AdxAdmFileHelper(AdxAdmAdxInstall,TraceHelper);
					TraceHelper.Warning(afh.ShowFileContains(logfile));
				}
				else
				{
					TraceHelper.Info("Execution of data loading from dump file done.");

					if (!string.IsNullOrEmpty(rett))
					{
						TraceHelper.Warning(rett);
					}

					// The success path points to the log the user must read: DATA_PUMP_DIR for
					// ORACLE, logfile for bcp. The bcp log content is shown only under
					// Config.GDEBUG.
					switch (DbType?.ToUpper())
					{
						case "ORACLE":
							TraceHelper.Warning("Please check logfile DATA_PUMP_DIR:" + FoldernameToImport + ".log");
							break;
						case "AZUREPOOL":
						case "SQLSERVER":
							TraceHelper.Warning("Please check file " + logfile + ". (LibAdm.RunValfilImportFolderUnixFromDump)");
							if (Config.GDEBUG)
							{
								var afh = new AdxAdmFileHelper(AdxAdmAdxInstall,TraceHelper);
								TraceHelper.Warning(afh.ShowFileContains(logfile));
							}
							break;
						default:
							TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.RunValfilImportFolderUnixFromDump)");
							return ("ERR_UNKNOWN_DATABASE_TYPE");
					}

					result = "WNG_CHECK_DUMP_LOGFILE";
				}

				// Both outcomes end here by restoring the default timeout and calling
				// SetTableSpaceLogging("Logging").
				AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
				SetTableSpaceLogging("Logging");
			}

			// The elapsed time covers the whole method, including the path where no bulk import
			// runs.
			var time = DateTime.Now;
			TimeSpan delay = time.Subtract(dt);
			TraceHelper.Info(string.Format("Data '{0}' imported in {1}", FoldernameToImport, delay));
			return result;
		}
		#endregion


		#region Other
		/// <summary>
		/// Creation du param.ini
		/// </summary>
		private string CreateFolderDefInParamIni(SolutionHelper solutionHelper)
		{
			// PARAM.ini is fetched from the folder's remote directory into the local temp script
			// path, rewritten locally as PARAM.tmp, and copied back beside the original, which is
			// left unchanged. A failed download returns ERR_CANT_CREATE_FOLDER_DEF.
			var tmpDirWindows = GetLocalTempScriptPath();
			var visaFileName = RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + FoldernameToImport + AdxAdmSolution.AdxSadfsqCli.PfSeparator +
							   "PARAM.ini";
			TraceHelper.Info("Read " + visaFileName);
			var result = AdxAdmSolution.AdxSadfsqCli.GetFile(visaFileName, tmpDirWindows + Config.LocalPlatformSep + string.Empty + "PARAM.ini");
			if (result != AdxServer.CST_RESPONSE_OK)
			{
				TraceHelper.Error("Error while retrieving file '" + visaFileName + "' : " + result + ". (LibAdm.CreateFolderDefInParamIni)");
				return "ERR_CANT_CREATE_FOLDER_DEF";
			}

			try
			{
				//N.B: control file encoding, folder and database are accepted on UTF8 in the X3 server
				var encoding = Encoding.Default;
				// Both streams use the same encoding: UTF-8 when the runtime is R095 or later,
				// otherwise the system default.
				if (solutionHelper.RuntimeSuperiorOrEqualsToR095())
				{
					encoding = Encoding.UTF8;
				}
				using (var reader = new StreamReader(tmpDirWindows + Config.LocalPlatformSep + "PARAM.ini", encoding))
				{
					using (var writer = new StreamWriter(tmpDirWindows + Config.LocalPlatformSep + "PARAM.tmp", false, encoding))
					{
						writer.NewLine = "\n"; // NewLine result is used to specify folder
						string line;
						// Each matched key starts a three-line block: the key, one line copied
						// unchanged, and a value line. The new value is written in place of the
						// old one, which is read and dropped. For example, CODDBA / x / 5 becomes
						// CODDBA / x / 2. A missing line at end of file concatenates as empty.
						do
						{
							line = reader.ReadLine();
							// The match is exact and case-sensitive on the whole line, so any
							// other line falls through to the verbatim copy.
							switch (line)
							{
								case "CODDBA":
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\n2");
									reader.ReadLine();
									break;
								case "ADILNG":
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\n3");
									reader.ReadLine();
									break;
								case "TRCFIL":
									// TRCFIL always gets an empty value line.
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + string.Empty);
									reader.ReadLine();
									break;
								case "VOLUME":
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\nA");
									reader.ReadLine();
									break;
								case "DOSSIER":
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + FoldernameToImport);
									reader.ReadLine();
									break;
								case "DOSREF":
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + ReferenceFolder);
									reader.ReadLine();
									break;
								case "DOSCOP":
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + DosCop);
									reader.ReadLine();
									break;
								case "GRPFIL":
									// GRPFIL is 0 for ORACLE and POSTGRESQL. For the SQL Server
									// types it is 2 when SqlOtherFileGroup is "2", otherwise 1.
									switch (DbType?.ToUpper())
									{
										case "ORACLE":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n0");
											reader.ReadLine();
											break;
										case "AZUREPOOL":
										case "SQLSERVER":
											if (SqlOtherFileGroup == "2")
											{
												writer.WriteLine(line + "\n" + reader.ReadLine() + "\n2");
											}
											else
											{
												writer.WriteLine(line + "\n" + reader.ReadLine() + "\n1");
											}
											reader.ReadLine();
											break;
										case "POSTGRESQL":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n0");
											reader.ReadLine();
											break;
										default:
											TraceHelper.Error("Unknown database type  " + DbType + ". (LibAdm.CreateFolderDefInParamIni)");
											break;
									}
									break;
								case "TYPDBA":
									switch (DbType?.ToUpper())
									{
										case "ORACLE":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n1");
											reader.ReadLine();
											break;
										case "AZUREPOOL":
										case "SQLSERVER":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n2");
											reader.ReadLine();
											break;
										case "POSTGRESQL":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n5");
											reader.ReadLine();
											break;
										default:
											TraceHelper.Error("Unknown database type  " + DbType + ". ( LibAdm.CreateFolderDefInParamIni)");
											break;
									}
									break;
								case "CODORA":
									switch (DbType?.ToUpper())
									{
										case "ORACLE":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + FoldernameToImport);
											reader.ReadLine();
											break;
										case "AZUREPOOL":
										case "SQLSERVER":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + string.Empty);
											reader.ReadLine();
											break;
										case "POSTGRESQL":
											writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + FoldernameToImport);
											reader.ReadLine();
											break;
										default:
											TraceHelper.Error("Unknown database type  " + DbType + ". (LibAdm.CreateFolderDefInParamIni)");
											break;
									}
									break;
								case "DOSHIS":
									// An empty value line is written when FolderHistory is null or
									// empty.
									writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + (!string.IsNullOrEmpty(FolderHistory) ? FolderHistory : string.Empty));
									reader.ReadLine();
									break;
								case "SIZDAT":
									// Explicit sizes are written only for ORACLE; every other type
									// gets 0.
									if (DbType?.ToUpper() == "ORACLE")
									{
										writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + ImpOraSizDat);
										reader.ReadLine();
									}
									else
									{
										writer.WriteLine(line + "\n" + reader.ReadLine() + "\n0");
										reader.ReadLine();
									}
									break;
								case "SIZIDX":
									if (DbType?.ToUpper() == "ORACLE")
									{
										writer.WriteLine(line + "\n" + reader.ReadLine() + "\n" + ImpOraSizIdx);
										reader.ReadLine();
									}
									else
									{
										writer.WriteLine(line + "\n" + reader.ReadLine() + "\n0");
										reader.ReadLine();
									}
									break;
								default:
									// ReadLine returns null at end of file. That last pass writes
									// nothing, and the while test then ends the loop.
									if (line != null)
									{
										writer.WriteLine(line);
									}
									break;
							}
						} while (line != null);
					}
				}
				
				// If the upload fails, the method returns ERR_CANT_CREATE_FOLDER_DEF and the local
				// PARAM.ini and PARAM.tmp stay in the temp path.
				result = AdxAdmSolution.AdxSadfsqCli.CopyFile(tmpDirWindows + Config.LocalPlatformSep + string.Empty + "PARAM.tmp",
				RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + FoldernameToImport + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "PARAM.tmp");

				if (result != AdxServer.CST_RESPONSE_OK)
				{
					TraceHelper.Error("Error while put file PARAM.tmp : " + result + ". (LibAdm.CreateFolderDefInParamIni)");
					return "ERR_CANT_CREATE_FOLDER_DEF";
				}
			}
			catch (Exception e)
			{
				// Any exception from reading, writing or uploading is logged and reported as
				// ERR_LOAD_PARAM_INI.
				TraceHelper.Error(e);
				return "ERR_LOAD_PARAM_INI";
			}
			return AdxServer.CST_RESPONSE_OK;
		}

		#endregion
	}
}
