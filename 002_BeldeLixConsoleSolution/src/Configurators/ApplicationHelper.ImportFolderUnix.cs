/*
 * Loads an exported folder into the database through remote commands that use "/" paths.
 * RunValfilImportFolderUnix checks the folder and tests the runtime connection. It then switches
 * Oracle tablespaces to nologging, imports tables in groups with LaunchValfilImportUnix, runs the
 * sequence script, optionally loads native dumps and switches logging back on. The tablespace
 * change, the schema revert and the valfil option probe each write or run commands on the server
 * through AdxSadfsqCli, after sourcing the runtime's .profile on Unix or calling env.bat
 * otherwise. SetTableSpaceLogging is called with "Nologging" before the load and "Logging"
 * afterwards, and does real work only on ORACLE with nologging enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        #region internal methods
        /// <summary>
        /// Switches the folder's Oracle data and index tablespaces to pstrLoggingMode, either
        /// "Logging" or "Nologging". When switching back to "Logging" it also runs a script that
        /// sets the schema's tables and non-LOB indexes to logging. It returns
        /// AdxServer.CST_RESPONSE_OK when there is nothing to do or on success, and otherwise an
        /// ERR_ code from one of the steps.
        /// </summary>
        private string SetTableSpaceLogging(string pstrLoggingMode) //("Logging" / "Nologging")
        {
            // Default tablespace names are the folder name plus a suffix, so folder SEED gives
            // SEED_DAT and SEED_IDX. ReadTablespaceName replaces them only when the adxora file
            // holds both names.
            var wSchemaDatName = FoldernameToImport + "_DAT";
            var wSchemaIdxName = FoldernameToImport + "_IDX";

            var useNoLoggingMode = false;

            // The helper supplies the Oracle system login and password placed on the sqlplus
            // command lines below.
            var wSolutionHelper = new SolutionHelper(this.AdxSolution, this.XmlComposantRuntime, this.Cfg);
            // Location of the folder's adxora file on the remote server, built with the server's
            // own path separator.
            var wAdxoraFolder = this.RemoteFoldersDir +
                                ((IServer) AdxAdmSolution).PfSeparator + FoldernameToImport +
                                ((IServer) AdxAdmSolution).PfSeparator + "adxora";
            // Temporary script for the revert step. ChangeTablespaceOracleLoggingMode uses the
            // same file name in AdxDirTmp, and each call deletes the file after sqlplus has run.
            var adxTmpLoggingModeSql =
                ((IFSServer) AdxAdmSolution).AdxDirTmp + ((IServer) AdxAdmSolution).PfSeparator + "loggingmode.sql";

            // A SqlOtherFileGroup value of "2" enables nologging without consulting the
            // configuration.
            if (SqlOtherFileGroup == "2")
            {
                useNoLoggingMode = true;
            }

            // The configuration key is read only when nologging is not already on. bool.TryParse
            // leaves the flag false for any value other than "true" or "false", in any letter
            // case.
            if (!useNoLoggingMode && this.Cfg.ContainsKey("config.solution.imports.usenologgingmode"))
            {
                bool.TryParse(this.Cfg.GetValue("config.solution.imports.usenologgingmode"), out useNoLoggingMode);
            }

            // Non-Oracle databases, or nologging turned off, skip every step and return OK for
            // both modes.
            if ((this.DbType == "ORACLE") & useNoLoggingMode)
            {
                this.TraceHelper.Info("Init " + this.DbType + " " + pstrLoggingMode + " mode ...");

                // Only the ref names matter after this call: when the adxora file is missing or
                // unreadable, the default _DAT/_IDX names built above stay in place.
                var resReadTablespaceName = ReadTablespaceName(wAdxoraFolder, ref wSchemaDatName, ref wSchemaIdxName);

                this.TraceHelper.Info("Data tablespace is " + wSchemaDatName);
                this.TraceHelper.Info("Index tablespace is " + wSchemaIdxName);

                // Any code other than OK from the tablespace change is returned unchanged and
                // stops the method.
                resReadTablespaceName = ChangeTablespaceOracleLoggingMode(wSchemaDatName, wSchemaIdxName,
                    pstrLoggingMode, wSolutionHelper);
                if (resReadTablespaceName != AdxServer.CST_RESPONSE_OK)
                    return resReadTablespaceName;

                this.TraceHelper.Info("Mode '" + pstrLoggingMode + "' set on tablespace " + wSchemaDatName + "/" +
                                      wSchemaIdxName);

                if (pstrLoggingMode == "Nologging")
                {
                    this.TraceHelper.Info("Checking whether valfil accepting nologging mode ... ");

                    // Returns "OK" when valfil's output lists a -g option, "NOOK" when it does
                    // not, or an ERR_ code when valfil cannot run. Only "OK" changes valfilCmd;
                    // otherwise the field keeps its earlier value.
                    var useOptionNologOracle = ValfilNologCompliant();

                    if (useOptionNologOracle == "OK")
                    {
                        valfilCmd = "valfil -g ";
                    }
                }
                else
                {
                    this.TraceHelper.Info("Revert tables and indexes to logging mode ...");

                    // The folder name is pasted into the revert SQL as the schema owner and into
                    // the ALTER statements, so it must match the identifier pattern first.
                    if (!IsSafeSqlIdentifier(FoldernameToImport))
                    {
                        this.TraceHelper.Error("Invalid schema name '" + FoldernameToImport +
                                               "'. (LibAdm.SetTableSpaceLogging)");
                        return "ERR_INVALID_SCHEMA_NAME";
                    }

                    // The returned PL/SQL text is uploaded as the temporary script and then run by
                    // sqlplus below.
                    var revertTableToLoginMode = RevertTablesToLoginModeOracle();

                    var resPutFile = this.AdxAdmSolution.AdxSadfsqCli.PutFile(adxTmpLoggingModeSql,
                        revertTableToLoginMode);

                    if (resPutFile != AdxServer.CST_RESPONSE_OK)
                    {
                        this.TraceHelper.Error("Error while sending sql file : " + resPutFile +
                                               ". (LibAdm.SetTableSpaceLogging)");
                        return "ERR_CANT_WRITE_SQL_FILE";
                    }

                    // The command sources the runtime environment and then runs sqlplus -L
                    // user/password @script. The Unix form uses LF line ends and the Windows form
                    // uses CRLF with env.bat.
                    var wFixSchemaRightCmd = "";
                    if (((IServer) this.AdxAdmSolution).Platform == ConfigCST.CST_UNIX)
                    {
                        wFixSchemaRightCmd = wFixSchemaRightCmd + ". " + this.X3RuntimeDir + "/.profile\n";
                        wFixSchemaRightCmd = wFixSchemaRightCmd + "sqlplus -L " + wSolutionHelper.GetOracleSystemLogin() +
                                             "/" + wSolutionHelper.GetOracleSystemPwd() + " @" + adxTmpLoggingModeSql +
                                             "\n";
                    }
                    else
                    {
                        wFixSchemaRightCmd = wFixSchemaRightCmd + "Call \"" + this.X3RuntimeDir + "\\bin\\env.bat\"\r\n";
                        wFixSchemaRightCmd = wFixSchemaRightCmd + "sqlplus -L " + wSolutionHelper.GetOracleSystemLogin() +
                                             "/" + wSolutionHelper.GetOracleSystemPwd() + " @" + adxTmpLoggingModeSql +
                                             "\r\n";
                    }

                    string strResRunCmd, strErrRunCmd;
                    resPutFile = this.AdxAdmSolution.AdxSadfsqCli.RunCmd(wFixSchemaRightCmd, out strResRunCmd,
                        out strErrRunCmd);
                    // The script is deleted right after the run and before the result check, so it
                    // is removed whether or not the run worked.
                    this.AdxAdmSolution.AdxSadfsqCli.DelFile(adxTmpLoggingModeSql);
                    // Any text on standard error counts as a failure, even when RunCmd itself
                    // returned OK.
                    if (resPutFile != AdxServer.CST_RESPONSE_OK || (strErrRunCmd != string.Empty))
                    {
                        this.TraceHelper.Error("Error launching sqlplus command : " + Config.LocalPlatformBr +
                                               resPutFile + Config.LocalPlatformBr + strResRunCmd + Config.LocalPlatformBr +
                                               strErrRunCmd + ". (LibAdm.SetTableSpaceLogging)");
                        return "ERR_CANT_LAUNCH_SQL_FILE";
                    }

                    this.TraceHelper.Info("'" + pstrLoggingMode + "' mode restored on schema '" + FoldernameToImport +
                                          "'");
                    this.TraceHelper.Debug(strResRunCmd);
                }
            }
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Writes a three-statement sqlplus script that alters both tablespaces to pstrLoggingMode
        /// and then queries their state, runs it on the server and deletes it. It returns
        /// ERR_INVALID_TABLESPACE_NAME, ERR_CANT_WRITE_SQL_FILE or ERR_CANT_LAUNCH_SQL_FILE on
        /// failure, and otherwise RunCmd's OK result.
        /// </summary>
        private string ChangeTablespaceOracleLoggingMode(string wTBSdat, string wTBSidx, string pstrLoggingMode,
            SolutionHelper solutionHelper)
        {
            // Both names go straight into ALTER TABLESPACE statements and into quoted literals, so
            // each must match the identifier pattern.
            if (!IsSafeSqlIdentifier(wTBSdat) || !IsSafeSqlIdentifier(wTBSidx))
            {
                this.TraceHelper.Error("Invalid tablespace name " + wTBSdat + "/" + wTBSidx +
                                       ". (LibAdm.SetTableSpaceLogging)");
                return "ERR_INVALID_TABLESPACE_NAME";
            }

            var adxLoggingModeSql =
                ((IFSServer) this.AdxAdmSolution).AdxDirTmp + ((IServer) this.AdxAdmSolution).PfSeparator +
                "loggingmode.sql";
            var resChanges = string.Empty;

            // Each statement ends with the remote platform's PfBreakRow. The select on
            // DBA_TABLESPACES prints LOGGING and FORCE_LOGGING for both tablespaces, so the logged
            // sqlplus output shows the state after the change. The final exit makes sqlplus return
            // so that RunCmd can finish.
            resChanges = resChanges + "alter tablespace " + wTBSdat + " " + pstrLoggingMode + ";" +
                         ((IServer) this.AdxAdmSolution.AdxSadfsqCli).PfBreakRow;
            resChanges = resChanges + "alter tablespace " + wTBSidx + " " + pstrLoggingMode + ";" +
                         ((IServer) this.AdxAdmSolution.AdxSadfsqCli).PfBreakRow;

            resChanges = resChanges + "select TABLESPACE_NAME, LOGGING, FORCE_LOGGING from DBA_TABLESPACES where TABLESPACE_NAME='" +
                         wTBSdat + "' or TABLESPACE_NAME='" + wTBSidx + "';" +
                         ((IServer) this.AdxAdmSolution.AdxSadfsqCli).PfBreakRow;
            resChanges += "exit\n";

            this.TraceHelper.Info("Setting '" + pstrLoggingMode + "' mode to the tablespaces " + wTBSdat + "/" + wTBSidx +
                                  "... ");

            var resPutFile = this.AdxAdmSolution.AdxSadfsqCli.PutFile(adxLoggingModeSql, resChanges);

            if (resPutFile != AdxServer.CST_RESPONSE_OK)
            {
                this.TraceHelper.Error("Error while sending sql file : " + resPutFile +
                                       ". (LibAdm.SetTableSpaceLogging)");
                return "ERR_CANT_WRITE_SQL_FILE";
            }

            var setTableSpaceModeSchemaCmd = "";
            // Same environment sourcing as in SetTableSpaceLogging: .profile with LF on Unix,
            // env.bat with CRLF otherwise.
            if (((IServer) this.AdxAdmSolution).Platform == ConfigCST.CST_UNIX)
            {
                setTableSpaceModeSchemaCmd = setTableSpaceModeSchemaCmd + ". " + this.X3RuntimeDir + "/.profile\n";
                setTableSpaceModeSchemaCmd = setTableSpaceModeSchemaCmd + "sqlplus -L " +
                                             solutionHelper.GetOracleSystemLogin() + "/" +
                                             solutionHelper.GetOracleSystemPwd() + "  @" + adxLoggingModeSql + "\n";
            }
            else
            {
                setTableSpaceModeSchemaCmd = setTableSpaceModeSchemaCmd + "Call \"" + this.X3RuntimeDir + "\\bin\\env.bat\"\r\n";
                setTableSpaceModeSchemaCmd = setTableSpaceModeSchemaCmd + "sqlplus -L " +
                                             solutionHelper.GetOracleSystemLogin() + "/" +
                                             solutionHelper.GetOracleSystemPwd() + "  @" + adxLoggingModeSql + "\r\n";
            }

            string strResRunCmd, strErrRunCmd;
            resPutFile = this.AdxAdmSolution.AdxSadfsqCli.RunCmd(setTableSpaceModeSchemaCmd, out strResRunCmd,
                out strErrRunCmd);
            // The script is removed before the result is checked, so it does not stay in AdxDirTmp
            // after a failed run.
            this.AdxAdmSolution.AdxSadfsqCli.DelFile(adxLoggingModeSql);
            // Here stderr is tested with IsNullOrEmpty, so a null error string is also accepted as
            // success.
            if (resPutFile != AdxServer.CST_RESPONSE_OK || (!string.IsNullOrEmpty(strErrRunCmd)))
            {
                this.TraceHelper.Error("Error launching sqlplus command : " + Config.LocalPlatformBr + resPutFile +
                                       ((IServer) this.AdxAdmSolution.AdxSadfsqCli).PfBreakRow + strResRunCmd +
                                       Config.LocalPlatformBr + strErrRunCmd + ". (LibAdm.SetTableSpaceLogging)");
                return "ERR_CANT_LAUNCH_SQL_FILE";
            }

            // The sqlplus output, including the tablespace query result, is logged at Info level.
            this.TraceHelper.Info(strResRunCmd);

            return resPutFile;
        }

        /// <summary>
        /// Reads the tablespace names from the adxora file: line index 3 holds the data tablespace
        /// and line index 4 the index tablespace. It returns the IsFileExist code when the file is
        /// absent, ERR_CANT_READ_ADXORA_FILE when reading fails, and otherwise the ReadFile result.
        /// wTBSdat and wTBSidx change only when both names are found.
        /// </summary>
        private string ReadTablespaceName(string wFolderAdxora, ref string wTBSdat, ref string wTBSidx)
        {
            var resExistAdxoraFile = this.AdxAdmSolution.AdxSadfsqCli.IsFileExist(wFolderAdxora);
            if (resExistAdxoraFile == AdxServer.CST_RESPONSE_OK)
            {
                this.TraceHelper.Info("Adxora file " + wFolderAdxora + " found. (LibAdm.SetTableSpaceLogging)");

                string adxoraFileContains;
                resExistAdxoraFile = this.AdxAdmSolution.AdxSadfsqCli.ReadFile(wFolderAdxora, out adxoraFileContains);
                if (resExistAdxoraFile != AdxServer.CST_RESPONSE_OK)
                {
                    this.TraceHelper.Error("Error while retrieving file adxora  " + resExistAdxoraFile +
                                           ". (LibAdm.SetTableSpaceLogging)");
                    return "ERR_CANT_READ_ADXORA_FILE";
                }

                string wTbsDataFound = null;
                string wTbsIdxFound = null;
                using (StringReader reader = new StringReader(adxoraFileContains))
                {
                    var line = reader.ReadLine(); //0 
                    line = reader.ReadLine(); //1
                    line = reader.ReadLine(); //2
                    line = reader.ReadLine(); //3
                    if (line != string.Empty)
                        wTbsDataFound = line;

                    line = reader.ReadLine(); //4
                    if (line != string.Empty)
                        wTbsIdxFound = line;
                }

                // A line holding a single NUL character is treated as having no name.
                if (wTbsDataFound == "\0")
                {
                    wTbsDataFound = null;
                }

                if (wTbsIdxFound == "\0")
                {
                    wTbsIdxFound = null;
                }

                //is it ORACLE path + DB name: if yes extract it
                if (!string.IsNullOrEmpty(wTbsDataFound) && !string.IsNullOrEmpty(wTbsIdxFound) &&
                    wTbsDataFound.Length > 2)
                {
                    // When the data line is longer than two characters, its first two characters
                    // are read as counts by their character codes and added together. That many
                    // characters after them are then dropped. For example, a 12-character line
                    // whose first codes are 4 and 0 gives offset 4, and Substring(6) keeps its
                    // last 6 characters. An offset of zero, or one larger than the line allows,
                    // leaves the line as it is.
                    var pathNameDimension = Convert.ToInt32(wTbsDataFound[0]);
                    var dimensionRest = Convert.ToInt32(wTbsDataFound[1]);
                    var pathNameOffset = pathNameDimension + dimensionRest;
                    if (pathNameOffset > 0 && wTbsDataFound.Length >= 2 + pathNameOffset)
                    {
                        wTbsDataFound = wTbsDataFound.Substring(2 + pathNameOffset);
                    }
                }

                // Both names must be present. A single name is not used, so a file with only one
                // of them keeps both defaults.
                if (!string.IsNullOrEmpty(wTbsDataFound) && !string.IsNullOrEmpty(wTbsIdxFound))
                {
                    wTBSidx = wTbsIdxFound;
                    wTBSdat = wTbsDataFound;
                    this.TraceHelper.Info("Data and Index tablespace extracted from " + wFolderAdxora + ".");
                }
                else
                {
                    this.TraceHelper.Info("Data and Index tablespace NOT extracted or not found in " + wFolderAdxora +
                                          ". Use default names " + wTBSdat + "/" + wTBSidx + ".");
                }
            }
            else
            {
                this.TraceHelper.Info("No adxora file found.");
            }

            return resExistAdxoraFile;
        }

        /// <summary>
        /// Runs valfil with no arguments in the runtime environment and scans its output for a line
        /// starting with "-g ". It returns "OK" if such a line is found and "NOOK" if not. When the
        /// command fails or writes to stderr, it returns ERR_CANT_LAUNCH_SQL_FILE instead.
        /// </summary>
        private string ValfilNologCompliant()
        {
            var valfilNologCmd = string.Empty;
            if (((IServer) this.AdxAdmSolution).Platform == ConfigCST.CST_UNIX)
            {
                valfilNologCmd = valfilNologCmd + ". " + this.X3RuntimeDir + "/.profile\n";
                valfilNologCmd += "valfil";
            }
            else
            {
                valfilNologCmd = valfilNologCmd + "Call \"" + this.X3RuntimeDir + "\\bin\\env.bat\"\r\n";
                valfilNologCmd += "valfil";
            }

            string strResRunCmd, strErrRunCmd;
            var resPutFile = this.AdxAdmSolution.AdxSadfsqCli.RunCmd(valfilNologCmd, out strResRunCmd, out strErrRunCmd);
            if (resPutFile != AdxServer.CST_RESPONSE_OK || (strErrRunCmd != string.Empty))
            {
                this.TraceHelper.Error("Error checking valfil command : " + Config.LocalPlatformBr + resPutFile +
                                       Config.LocalPlatformBr + strResRunCmd + Config.LocalPlatformBr + strErrRunCmd +
                                       ". (LibAdm.SetTableSpaceLogging)");
                return "ERR_CANT_LAUNCH_SQL_FILE";
            }

            var ret = "NOOK";

            using (StringReader reader = new StringReader(strResRunCmd))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    // Lines are trimmed first, so indented option lists still match. The scan
                    // continues to the end of the output even after a match.
                    line = line.Trim();
                    if (line.StartsWith("-g "))
                    {
                        this.TraceHelper.Info("Option NOLOGGING Oracle found (valfil -g)");
                        ret = "OK";
                    }
                    line = reader.ReadLine();
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds an anonymous PL/SQL block with two loops. The first alters every index owned by
        /// the folder's schema to logging, except indexes of type LOB; the second does the same for
        /// every table. The "/" line makes sqlplus run the block and exit ends the session. Callers
        /// check FoldernameToImport with IsSafeSqlIdentifier before using this text.
        /// </summary>
        private string RevertTablesToLoginModeOracle()
        {
            // ORACLE ONLY
            var sqlForLoginMode = "begin\n" +

                                  "for r in (select index_name from dba_indexes where owner='" +
                                  FoldernameToImport + "' and index_type<>'LOB') loop\n" +
                                  "execute immediate 'alter index " + FoldernameToImport + ".' || r.index_name || ' logging';\n" +
                                  "end loop;\n" +

                                  "for t in (select table_name from dba_tables where owner='" + FoldernameToImport + "') loop\n" +
                                  "execute immediate 'alter table " + FoldernameToImport + ".' || t.table_name || ' logging';\n" +
                                  "end loop;\n" +

                                  "end;\n" +
                                  "/\n" +
                                  "exit\n";

            return sqlForLoginMode;
        }

        /// <summary>
        /// Accepts a letter followed only by letters, digits, "_", "$" or "#". For example,
        /// SEED_DAT passes, while SEED.DAT, a name with a space or quote, null and "" all fail.
        /// </summary>
        private static bool IsSafeSqlIdentifier(string identifier)
        {
            return !string.IsNullOrEmpty(identifier) && Regex.IsMatch(identifier, "^[A-Za-z][A-Za-z0-9_$#]*$");
        }

        /// <summary>
        /// Wraps the value in single quotes for a POSIX shell, turning each embedded quote into
        /// '\'' (close the quote, add an escaped quote, reopen). For example, ab'c becomes
        /// 'ab'\''c', and null becomes ''.
        /// </summary>
        private static string QuoteShellArgument(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Imports the folder and returns AdxServer.CST_RESPONSE_OK, a WNG_CHECK_VALFILS warning or
        /// an error. The import checks the files, tests the runtime and switches to nologging. It
        /// then loads tables group by group, runs the sequence script, optionally loads dumps, and
        /// restores the timeout and logging mode.
        /// </summary>
        private string RunValfilImportFolderUnix()
        {
            var timeStart = DateTime.Now;

            var wFilSep = "/";

            // Server folder that holds the valfil test trace and the generated scripts;
            // LaunchScriptSequencesUnix also runs its script from here.
            var repFolderTemp = GetSVGFolderPath(wFilSep);
            var localTempScriptPath = GetLocalTempScriptPath(false);

            // In multi-thread mode the data files are checked by CheckedDataFilesPowershell before
            // the common valfil test.
            if (this.MultiThreadsMode)
            {
                CheckedDataFilesPowershell(RemoteFoldersDir +wFilSep + FoldernameToImport);
            }
            //Common test for filplat
            var wRunResult = this.CheckValfilCommon(FoldernameToImport, RemoteFoldersDir +wFilSep + FoldernameToImport, FolderImportData, GetSVGFolderPath(wFilSep));
            // A failed test prints the server-side _valfiltest.tra to the trace and returns the
            // test's code without touching logging or timeouts.
            if (wRunResult != AdxServer.CST_RESPONSE_OK)
            {
                var testLogFilename = repFolderTemp + wFilSep + "_valfiltest.tra";
                this.TraceHelper.Error("Error while performing valfil test : " + wRunResult + ". (LibAdm.RunValfilImportFolderUnix)");
                this.TraceHelper.Error("Please check file on server : " + testLogFilename + ".");
                new AdxAdmFileHelper(this.AdxAdmAdxInstall, this.TraceHelper).ShowFileContains(testLogFilename);
                return wRunResult;
            }

            this.TraceHelper.Info("Valfil test performed with success. (LibAdm.RunValfilImportFolderUnix)");

            // Set Log offline to database schema
            var wCRuntime = this.AdxSolution.GetComponentRuntimeMain(this.X3RuntimeName, this.X3RuntimeHostname);
            this.TraceHelper.Info("Testing connection to Runtime " + wCRuntime.Name + ", host '" + wCRuntime.ServerName + ":" + wCRuntime.GetStringValue("runtime.adxd.adxport") + "' ...");
            // A true result means the connection failed, and wErrMsg then holds the reason.
            var testRuntimeConnextionError = this.TestRuntimeConnection("ENG", wCRuntime, out var wErrMsg);
            this.TraceHelper.Info("Connection to Runtime " + wCRuntime.ServerName + ":" + wCRuntime.GetStringValue("runtime.adxd.adxport") + " " + (testRuntimeConnextionError ? "ERROR" : "OK") + " " + (testRuntimeConnextionError ? " : " + wErrMsg : string.Empty));

            // On POSTGRESQL a failed connection is only logged and the import continues. Other
            // databases return the error message text itself as the result.
            if (testRuntimeConnextionError)
            {
                if (this.DbType?.ToUpper() == "POSTGRESQL")
                {
                    this.TraceHelper.Error("TODO: POSTGRESQL => We ignore the Connection Error on POSTGRESQL for the moment (RunValfilImportFolderUnix)");
                }
                else
                {
                    return wErrMsg;
                }
            }

            var wSolutionHelper = new SolutionHelper(this.AdxSolution, this.XmlComposantRuntime, this.Cfg);
            // Tablespaces switch to nologging before the long load. The ERR_VALFIL exit and the
            // normal end call SetTableSpaceLogging("Logging") again.
            SetTableSpaceLogging("Nologging");

            this.TraceHelper.Info("Loading " + DbType + " database '" + DatabaseName + "' from " + ((IServer) this.AdxAdmSolution.AdxSadfsqCli).GetHostName() + " " + (this.UseBulkDBImport ? "  (Native dump mode)" : " (Standard SVG mode)") + " ... ");
            
            // The long timeout covers the load. It is reset with SetDefaultTimeout on the
            // ERR_VALFIL exit and at the end.
            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();

            var bErr = SolutionHelper.ErrorLevel.NONE;

            var filPlatName = this.GetFilPlatFileName(FoldernameToImport);

            var pathFilplat = RemoteFoldersDir + wFilSep + FoldernameToImport;
            //Init local valfil list files
            var tablesList = GetTableList(localTempScriptPath + Config.LocalPlatformSep +filPlatName, new List<string>() { ".dat", ".dmp" });
            // Table names come from the local copy of the folder's filplat list, with .dat and
            // .dmp endings trimmed and lowercase names dropped.
            var nbTables = tablesList.Count;
            this.TraceHelper.Info(String.Format("{0} table(s) found", nbTables));
            var nbTablesCount = 0;
            var tablesListGroup = new List<string>();
            var groupNumber = 0;
            string firstTableName = string.Empty;
            var isFirstTable = true;
            // Each table joins the current group. ShowPourcentProgression's return value decides
            // whether the next table is recorded as firstTableName for the progress display.
            foreach (var tableItem in tablesList)
            {
                nbTablesCount += 1;

                if (isFirstTable)
                {
                   firstTableName = tableItem;
                }
                tablesListGroup.Add(tableItem);
                isFirstTable = ShowPourcentProgression(tableItem, nbTables, nbTablesCount, tablesListGroup.Count, firstTableName);

                // When TriggerImportCommand accepts the current count and total, the group is
                // loaded by LaunchValfilImportUnix under the name from GetGroupName. A new,
                // numbered group then starts.
                if (TriggerImportCommand(nbTablesCount, nbTables))
                {   
                    var sqlActionFilename = GetGroupName(tablesListGroup, groupNumber);
                    var resValfil = this.LaunchValfilImportUnix(repFolderTemp, wSolutionHelper, pathFilplat, tablesListGroup, sqlActionFilename, groupNumber);
                    // ERROR always stays once set; any other non-NONE level replaces the current
                    // one. So WARNING followed by NONE stays WARNING, and WARNING followed by
                    // ERROR becomes ERROR.
                    if (resValfil != SolutionHelper.ErrorLevel.NONE && bErr != SolutionHelper.ErrorLevel.ERROR)
                    {
                        bErr = resValfil;
                    }

                    //prepare a new group of tables
                    groupNumber += 1;
                    tablesListGroup = new List<string>();
                }

                // ERROR stops the loop, except on POSTGRESQL, where it is reset to NONE and
                // loading goes on with the next table.
                if (bErr == SolutionHelper.ErrorLevel.ERROR)
                {
                    this.TraceHelper.Error(string.Format("Database loading encountered some errors: process stopped: {0} - Last table: {1}",bErr, tableItem));
                    if (this.DbType?.ToUpper() == "POSTGRESQL")
                    {
                        this.TraceHelper.Error(string.Format("{0} - TODO: POSTGRESQL => We ignore the {1} on POSTGRESQL for the moment (RunValfilImportFolderUnix)", bErr, bErr));
                        bErr = SolutionHelper.ErrorLevel.NONE;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Share of tables processed. A loop stopped at table 30 of 120 gives 30*100/120 = 25,
            // and an empty list gives 0 instead of a division by zero.
            var pourcentValue = nbTables > 0 ? nbTablesCount * 100 / nbTables : 0;
            this.TraceHelper.Info(string.Format("{0:0000}/{1:0000} tables loaded - {2:00}%  - End of database load. (LibAdm.RunValfilImportFolderUnix)", nbTablesCount, nbTables, pourcentValue));

            // On any database but POSTGRESQL, a load error restores the timeout and logging and
            // returns ERR_VALFIL before the sequence script runs.
            if (bErr == SolutionHelper.ErrorLevel.ERROR)
            {
                if (this.DbType?.ToUpper() == "POSTGRESQL")
                {
                    this.TraceHelper.Error(string.Format("{0} - TODO: POSTGRESQL => We ignore the ERR_VALFIL on POSTGRESQL for the moment (RunValfilImportFolderUnix)", bErr));
                }
                else
                {
                    AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                    SetTableSpaceLogging("Logging");
                    return "ERR_VALFIL";
                }
            }

            // The sequence script runs only after every table group has been processed; a failure
            // returns its code at once.
            wRunResult = this.LaunchScriptSequencesUnix(wFilSep, repFolderTemp);
            if (wRunResult != AdxServer.CST_RESPONSE_OK)
            {
                return wRunResult;
            }

            if (this.UseBulkDBImport)
            {
                var continueWithSvgDataInsert = true;
                // continueWithSvgDataInsert stays true for ORACLE, POSTGRESQL and any unlisted
                // type. SQLSERVER and AZUREPOOL load the dump only outside multi-thread mode.
                switch (this.DbType?.ToUpper())
                {
                    case "ORACLE":
                        continueWithSvgDataInsert = true;
                        break;

                    case "AZUREPOOL":
                    case "SQLSERVER":
                        continueWithSvgDataInsert = !this.MultiThreadsMode;
                        break;

                    case "POSTGRESQL":
                        this.TraceHelper.Error("TODO: " + this.DbType + ". (LibAdm.RunValfilImportFolderUnix)");
                        break;

                }
                if (continueWithSvgDataInsert)
                {
                    wRunResult = this.RunValfilImportFolderUnixFromDump(repFolderTemp);

                    if (wRunResult != AdxServer.CST_RESPONSE_OK)
                    {
                        // Dump results are mapped by prefix: WNG_ becomes WARNING and ERR_ becomes
                        // ERROR. Any other non-OK code leaves bErr as it was.
                        if (wRunResult.StartsWith("WNG_"))
                        {
                            bErr = SolutionHelper.ErrorLevel.WARNING;
                        }
                        else if (wRunResult.StartsWith("ERR_"))
                        {
                            //RunValfilImportFolderUnixFromDump should log the Trace Errors ...
                            bErr = SolutionHelper.ErrorLevel.ERROR;
                            this.TraceHelper.Error("Error while performing RunValfilImportFolderUnixFromDump: " + wRunResult + ". (LibAdm.RunValfilImportFolderUnix)");
                        }
                    }
                }
            }
            var timeEnd = DateTime.Now;
            var elapsedTime = timeEnd.Subtract(timeStart);
            this.TraceHelper.Info("Folder '" + FoldernameToImport + "' imported by Runtime " + this.X3RuntimeName + " in " + elapsedTime);

            // Timeout and logging mode are restored before the final error level is turned into a
            // result code.
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            SetTableSpaceLogging("Logging");

            // ERROR gives ERR_CHECK_VALFILS, or WNG_CHECK_VALFILS on POSTGRESQL. WARNING gives
            // WNG_CHECK_VALFILS, and NONE gives OK.
            if (bErr == SolutionHelper.ErrorLevel.ERROR)
            {
                if (this.DbType?.ToUpper() == "POSTGRESQL")
                {
                    this.TraceHelper.Error(string.Format("{0} - TODO: POSTGRESQL => We ignore the ERR_CHECK_VALFILS on POSTGRESQL for the moment (RunValfilImportFolderUnix)", bErr));

                    return "WNG_CHECK_VALFILS";
                }
                else
                {
                    return "ERR_CHECK_VALFILS";
                }
            }

            if (bErr == SolutionHelper.ErrorLevel.WARNING)
            {
                return "WNG_CHECK_VALFILS";
            }

            return AdxServer.CST_RESPONSE_OK;
        }
        /// <summary>
        ///     Runs the sequence script of the imported folder on the server and writes its report next to it
        /// </summary>
        private string LaunchScriptSequencesUnix(string pfSep, string wRepFilplat)
        {
            // Script and report names follow GetSequenceFilename, so folder SEED gives
            // _adxseedseq.sh and _adxseedseq.tra in wRepFilplat.
            var wScriptListSequenceRemote = this.GetSequenceFilename(FoldernameToImport, ".sh");
            var wReportListSequenceRemote = this.GetSequenceFilename(FoldernameToImport, ".tra");

            this.TraceHelper.Info("Launching " + wScriptListSequenceRemote + " ...");

            string wScriptRemoteCommand;
            // The command passes one decrypted password as a single quoted argument: sqlsystempwd
            // for ORACLE and sqlinternalpwd for SQLSERVER, AZUREPOOL and POSTGRESQL. Both stdout
            // and stderr go into the report file. An unknown type returns
            // ERR_UNKNOWN_DATABASE_TYPE without running anything.
            switch (this.DbType?.ToUpper())
            {
                case "ORACLE":
                    wScriptRemoteCommand = wRepFilplat + pfSep + wScriptListSequenceRemote + " " +
                           QuoteShellArgument(AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlsystempwd"))) + " > " +
                           wRepFilplat + pfSep + wReportListSequenceRemote + " 2>&1";
                    break;

                case "AZUREPOOL":
                case "SQLSERVER":
                    wScriptRemoteCommand = wRepFilplat + pfSep + wScriptListSequenceRemote + " " +
                           QuoteShellArgument(AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"))) + " > " +
                           wRepFilplat + pfSep + wReportListSequenceRemote + " 2>&1";
                    break;

                case "POSTGRESQL":
                    wScriptRemoteCommand = wRepFilplat + pfSep + wScriptListSequenceRemote + " " +
                           QuoteShellArgument(AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"))) + " > " +
                           wRepFilplat + pfSep + wReportListSequenceRemote + " 2>&1";
                    break;
                default:
                    this.TraceHelper.Error("Unknown database type: " + this.DbType + ". (LibAdm.RunValfilImportFolderUnix)");
                    return "ERR_UNKNOWN_DATABASE_TYPE";
            }
            

            string wRunResult, wResCmdOut, wResCmdErr;
            wRunResult = this.AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(wScriptRemoteCommand, false, out wResCmdOut, out wResCmdErr);
            // A non-OK code or any stderr text is logged as an error after the timeout is reset.
            // Either way, the method returns RunUnixCmd's code.
            if (wRunResult != AdxServer.CST_RESPONSE_OK || (wResCmdErr != string.Empty))
            {
                this.AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                if (Config.GDEBUG)
                {
                    this.TraceHelper.Debug("Error in cmd: " + wRepFilplat + pfSep + wScriptListSequenceRemote + "  strOut: " + wResCmdOut);
                }
                this.TraceHelper.Error("Error while executing " + wRepFilplat + "/" + wScriptListSequenceRemote + " : " + wRunResult + ". (LibAdm.RunValfilImportFolderUnix)" + Config.LocalPlatformBr + wResCmdErr);
            }
            else
            {
                this.TraceHelper.Info("Execution of " + wScriptListSequenceRemote + " done.");
            }
            return wRunResult;
        }

        /// <summary>
        /// Uploads the embedded _listsequences.ps1 and _common.ps1 into the SVG folder, then runs
        /// _listsequences.ps1 to generate the folder's sequences SQL file. It returns the first
        /// failing upload code, or the script run's code.
        /// </summary>
        private string LaunchScriptSequencesPowerShell(string pfSep, string wRepFilplat, string wLstFilPlat)
        {
            var wScriptListSequence = GetSVGFolderPath(pfSep) + pfSep + "_listsequences.ps1";
            var wContentUpdate = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._listsequences.ps1");
            var wResPutFile = this.AdxAdmSolution.AdxSadfsqCli.PutFile(wScriptListSequence, wContentUpdate);
            if (wResPutFile != AdxServer.CST_RESPONSE_OK)
            {
                this.TraceHelper.Error("Could Not put file " + wScriptListSequence + " (GenScriptsImportFolderNT)");
                return wResPutFile;
            }

            var sFileCommon = "_common.ps1";
            var wScriptListSequenceCommon = GetSVGFolderPath(pfSep) + pfSep + sFileCommon;
            wContentUpdate = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._common.ps1");
            wResPutFile = this.AdxAdmSolution.AdxSadfsqCli.PutFile(wScriptListSequenceCommon, wContentUpdate);
            if (wResPutFile != AdxServer.CST_RESPONSE_OK)
            {
                this.TraceHelper.Error("Could Not put file " + wScriptListSequenceCommon + " (GenScriptsImportFolderNT)");
                return wResPutFile;
            }

            this.TraceHelper.Info("Creation of " + wScriptListSequence + ", " + sFileCommon + " done");

            // The switches passed are -Source, -LstFilPlat, -FolderName, -ParentFolderName,
            // -DbType, -DestSqlFile and -NoData. -NoData is 1 only when NoSVGData is set and
            // UseBulkDBImport is not.
            var parameters = "-Source \"" + GetSVGFolderPath(pfSep) + "\" ";
            parameters = parameters + " -LstFilPlat \"" + wRepFilplat + pfSep + wLstFilPlat + "\" ";
            parameters = parameters + " -FolderName " + FoldernameToImport + " ";
            parameters = parameters + " -ParentFolderName " + ParentFldNameMain +" ";
            parameters = parameters + " -DbType " + DbType + " ";
            parameters = parameters + " -DestSqlFile " + wRepFilplat + pfSep + this.GetSequenceFilename(FoldernameToImport, ".sql");
            parameters = parameters + string.Format(" -NoData {0}", this.NoSVGData && !this.UseBulkDBImport ? 1 : 0);

            string wResCmdOut;
            string wResCmdErr;
            // A server platform of "UNIX" runs the script with the PowerShell Core runner; other
            // platforms use RunPsScriptFile.
            if (((IServer)this.AdxAdmSolution.AdxSadfsqCli).Platform == "UNIX")
            {
                wResPutFile = this.AdxAdmSolution.AdxSadfsqCli.RunPsCoreScriptFile(wScriptListSequence ?? "", parameters, out wResCmdOut, out wResCmdErr);
            }
            else
            {
                wResPutFile = this.AdxAdmSolution.AdxSadfsqCli.RunPsScriptFile(wScriptListSequence, parameters, out wResCmdOut, out wResCmdErr);
            }
            // On failure, stderr is logged together with the script's _listsequences-errors.tra,
            // if that file has content.
            if (wResPutFile != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(wResCmdErr))
            {
                var wLibFileAdm = new AdxAdmFileHelper(this.AdxAdmSolution, this.TraceHelper);
                this.TraceHelper.Error("Error occured while executing _listsequences.ps1 (GenScriptsImportFolderNT)");
                this.TraceHelper.Error(wResCmdErr);

                var wTraceFileName = GetSVGFolderPath(pfSep) + pfSep + "_listsequences-errors.tra";
                var wTraceFileContent = wLibFileAdm.GetFileContains(wTraceFileName);
                if (!string.IsNullOrEmpty(wTraceFileContent))
                {
                    this.TraceHelper.Error(wTraceFileContent);
                }

                return wResPutFile;
            }

            this.TraceHelper.Info("Sequences SQL script " + wRepFilplat + pfSep + this.GetSequenceFilename(FoldernameToImport, ".sql") + " generated");
            return wResPutFile;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds "_adx" + lowercase folder + "seq" + extension. A null folder gives "_adxseq", and
        /// a null or empty extension adds nothing.
        /// </summary>
        private string GetSequenceFilename(string folderName, string extension = null)
        {
            return "_adx" + folderName?.ToLower() + "seq" + (!string.IsNullOrEmpty(extension) ? extension : "");
        }

        /// <summary>
        /// Name of the sequence list file, for example _lstfilseqseed.txt for folder SEED.
        /// </summary>
        private string GetListSequencesFilename(string folderName)
        {
            return "_lstfilseq" + folderName?.ToLower() + ".txt";
        }

        private string GetTestUserFileName(string schemaName, string extension)
        {
            return "test_user_" + schemaName?.ToLower() + extension;
        }

        /// <summary>
        /// Name of the folder's table list that RunValfilImportFolderUnix reads from the local
        /// script directory, for example _lstfilseed.txt.
        /// </summary>
        private string GetFilPlatFileName(string folderName)
        {
            return "_lstfil" + folderName?.ToLower() + ".txt";
        }

        private string GetFilPlatSysFileName()
        {
            return "_lstfilplatsys.txt";
        }
        #endregion

        #region static methods
        /// <summary>
        /// Uses the table's own name for a one-table group; otherwise it is the zero-padded group
        /// number with the first and last table, e.g. group 3 with ABC, DEF, XYZ gives
        /// "0003-ABC-XYZ". An empty list throws on index 0, but callers only pass groups with at
        /// least one table.
        /// </summary>
        public static string GetGroupName(List<string> tablesListGroup, int groupNumber)
        {
            if (tablesListGroup.Count == 1)
            {
                return tablesListGroup[0];
            }

            return String.Format("{0:0000}-{1}-{2}", groupNumber, tablesListGroup[0], tablesListGroup[tablesListGroup.Count - 1]);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Single-extension form of the list reader below.
        /// </summary>
        private List<string> GetTableList(string localFilPlatFilename, string extToTrim)
        {
            return GetTableList(localFilPlatFilename,new List<string>(){extToTrim});
        }

        /// <summary>
        /// Reads the local list file line by line with the Codage_8859_1 encoding and returns the
        /// trimmed upper-case names in file order.
        /// </summary>
        private List<string> GetTableList(string localFilPlatFilename, List<string> extsToTrim)
        {
            var result = new List<string>();
            using (StreamReader streamReader = new StreamReader(localFilPlatFilename, ConfiguratorHelper.Codage_8859_1))
            {
                while (streamReader.Peek() >= 0)
                {
                    var contents = streamReader.ReadLine();
                    foreach (var ext in extsToTrim)
                    {
                        // TrimEnd removes any trailing run of the extension's characters, not the
                        // exact suffix. "ITMMASTER.dat" becomes "ITMMASTER", and upper-case names
                        // are never eaten because the trimmed characters are lower case.
                        contents = contents.TrimEnd(ext.ToCharArray());
                    }

                    // Names that contain lower-case letters are skipped with a warning. Blank
                    // lines pass the case check and are then dropped without a message.
                    if (contents != contents.ToUpper())
                    {
                        this.TraceHelper.Warning("Wrong casing for file " + contents + string.Join(",", extsToTrim) + ", table " + contents.ToUpper() + " could not be loaded !");
                        continue;
                    }

                    if (!string.IsNullOrEmpty(contents))
                    {
                        result.Add(contents);
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
