/*
 * Checks on the database server that a schema exists and that its storage is usable, for Oracle
 * (tablespaces and datafiles) or for SQL Server (roles and filegroups). Each check follows the
 * same path: build a SQL script and a shell or batch command file, upload both into the runtime
 * tmp directory through AdxSadfsqCli, run the command file remotely with sqlplus or sqlcmd, copy
 * the output back into the local temp directory and parse it. The SQL Server path reads
 * DatabaseServer, SqlInstance, SqlInternalPwd, SqlOtherFileGroup and _MainFldName, and overwrites
 * DbVersion. Results are strings: a success value or one of the ERR_ codes. Temporary remote files
 * are deleted unless Config.GDEBUG is set.
 */
using System;
using System.IO;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// Class to create tables and base
    /// </summary>
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Prefix of the system role that SchemaBaseMSSqlServerOK expects on the schema's rows,
        /// compared as prefix + "_ADX_SYS".
        /// </summary>
        private string _MainFldName;

        /// <summary>
        /// Version of database.software current selection
        /// </summary>
        public string DbVersion { get; set; }

        /// <summary>
        /// The instance of SQL server to use (may be null or empty)
        /// </summary>
        public string SqlInstance { get; set; }

        /// <summary>
        /// Name or IP address of the SQL Server/Oracle instance
        /// </summary>
        public string DatabaseServer { get; set; }

        /// <summary>
        /// Password currently used by Intégration LorneTro to connect to Oracle or MS SQL Server.
        /// </summary>
        public string SqlInternalPwd { get; set; }

        /// <summary>
        /// Return database information for other filegroup : V6/V12
        /// </summary>
        public string SqlOtherFileGroup { get; set; }

        /// <summary>
        /// To monitor runtime trace
        /// </summary>
        /// <param name="sender">ServerHelper sender </param>
        /// <param name="ex">AdxTrace event args</param>
        public void MonitorRuntimeTrace(object sender, TraceWriteEventArgs ex)
        {
            // Forwards each trace event's message text to the info log.
            TraceHelper.Info(ex.StrMessage);
        }


        /// <summary>
        /// Check oracle user login/password
        /// </summary>
        /// <param name="pstrSchema">Schema name</param>
        /// <returns>String indicating success or error type</returns>
        private string RunVerifSchemaBaseOracle(string pstrSchema)
        {
            // Holds the status of each remote call in turn; every step compares it with
            // AdxServer.CST_RESPONSE_OK.
            string result;

            // Supplies the Oracle system login and password for the sqlplus line and the
            // remote-component test used for the ORA-12547 hint.
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            // Receives the script's standard output, which is searched for ORA-12547 below and
            // then handed to SchemaBaseOracleOK for its error messages.
            string devNull = string.Empty;
            string errMsg;
            // Remote tmp directory with a trailing separator, so the file names below can be
            // appended directly.
            string strTmpRuntimeDir = GetX3RuntimeTmpDir(AdxAdmSolution.PfSeparator) + AdxAdmSolution.PfSeparator;
            string strSqlFile = strTmpRuntimeDir + GetTestUserFileName(pstrSchema, ".sql");
            // The command file is a .sh script on Unix and a .cmd batch file on every other
            // platform.
            string strCmdFile = strTmpRuntimeDir + GetTestUserFileName(pstrSchema, (AdxAdmSolution.Platform == ConfigCST.CST_UNIX) ? ".sh" : ".cmd");

            // Generate spool file name for sql files
            string SpoolFile = strTmpRuntimeDir + "user_" + pstrSchema + "_tablespaces.log";
            // The spool exists twice: sqlplus writes the remote path on the database server, and
            // SchemaBaseOracleOK copies it to this local path before parsing it.
            string localSpoolFile = ResourceHelper.GetTempDirectory(Cfg) + Config.LocalPlatformSep + "user_" + pstrSchema + "_tablespaces.log";

            //Sql file
            string strSQL = GetSchemaScriptOracle(pstrSchema, SpoolFile);

            // The SQL script is uploaded first; on failure nothing else has been written remotely,
            // so the method returns without cleanup.
            result = AdxAdmSolution.AdxSadfsqCli.PutFile(strSqlFile, strSQL);
            if (result != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error(@"Error sending sql file for tablespace checking. " + result + @" (LibAdm.RunVerifSchemaBaseOracle)");
                return "ERR_CHECK_TABLESPACE";
            }

            // Command file
            string strCmd = string.Empty;

            // Environment preamble: the runtime's own profile is sourced when it exists, otherwise
            // ORACLE_HOME and ORACLE_SID are set directly from DbHome and OraSid.
            if (AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
            {
                //Unix : Get .profile from runtime directory (runtime 2)
                result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(X3RuntimeDir + @"/.profile");
                if (result == AdxServer.CST_RESPONSE_OK)
                {
                    strCmd = strCmd + ". " + X3RuntimeDir + "/.profile" + "\n";
                }
                else
                {
                    // Unix lines end with "\n"; the Windows branch below uses "\r\n".
                    strCmd = strCmd + "export ORACLE_HOME=" + DbHome + "\n";
                    strCmd = strCmd + "export ORACLE_SID=" + OraSid + "\n";

                    // With BNTiers a full connect descriptor is built, e.g. DatabaseServer
                    // "dbhost", OraPort 1521 and OraSid "X3" give HOST = dbhost, PORT = 1521 and
                    // SERVICE_NAME = X3.
                    if (BNTiers)
                    {
                        //Set TWO_TASK variable when more than one machine
                        strCmd = strCmd + "export TWO_TASK=\"(DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = " + DatabaseServer + ")(PORT = " + OraPort + ")))(CONNECT_DATA = (SERVICE_NAME = " + OraSid + ")))\"\n";
                    }
                }
            }
            else
            {
                //NT : Get env.bat from runtime directory (runtime 2)
                result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(X3RuntimeDir + @"\bin\env.bat");
                if (result == AdxServer.CST_RESPONSE_OK)
                {
                    strCmd = strCmd + "call " + X3RuntimeDir + @"\bin\env.bat" + "\r\n";
                }
                else
                {
                    strCmd = strCmd + "set ORACLE_HOME=" + DbHome + "\r\n";
                    strCmd = strCmd + "set ORACLE_SID=" + OraSid + "\r\n";

                    // Windows carries the same descriptor in the LOCAL variable instead of
                    // TWO_TASK.
                    if (BNTiers)
                    {
                        //Set LOCAL variable when more than one machine
                        strCmd = strCmd + "set LOCAL=(DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = " + DatabaseServer + ")(PORT = " + OraPort + ")))(CONNECT_DATA = (SERVICE_NAME = " + OraSid + ")))\r\n";
                    }
                }
            }

            // When DbHome is set, sqlplus is prefixed with DbHome/bin/; when it is empty, only a
            // warning is logged and sqlplus is called without a directory.
            if (!string.IsNullOrEmpty(DbHome))
                strCmd = strCmd + DbHome + AdxAdmSolution.PfSeparator + "bin" + AdxAdmSolution.PfSeparator;
            else
                TraceHelper.Warning(@"There something wrong with DbHome: value is empty.");

            // Builds "sqlplus -L login/password @script"; -L makes sqlplus try the logon once
            // instead of prompting again after a failure.
            strCmd = strCmd + "sqlplus -L " +
                     solutionHelper.GetOracleSystemLogin() + "/" + solutionHelper.GetOracleSystemPwd() +
                     " @" + strSqlFile;

            if (AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
            {
                // Command debug logging is switched off only while the file holding the system
                // password is uploaded, then switched back on.
                AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = false;
                result = AdxAdmSolution.AdxSadfsqCli.PutFile(strCmdFile, strCmd);
                AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = true;
                if (result != AdxServer.CST_RESPONSE_OK)
                {
                    // The SQL script is already on the server, so it is removed before returning.
                    AdxAdmSolution.AdxSadfsqCli.DelFile(strSqlFile);
                    TraceHelper.Error(@"Error sending command file for tablespace checking. " + result + @" (LibAdm.RunVerifSchemaBaseOracle)");
                    return "ERR_CHECK_TABLESPACE";
                }

                //Unix : set execute rights (needed by cpll)
                result = AdxAdmSolution.AdxSadfsqCli.RunCmd(@"chmod 755 " + strCmdFile, out devNull, out errMsg);
                // Any text on standard error counts as a failure even when the call status is OK.
                if (result != AdxServer.CST_RESPONSE_OK || errMsg != string.Empty)
                {
                    AdxAdmSolution.AdxSadfsqCli.DelFile(strSqlFile);
                    TraceHelper.Error(@"Error sending command file for tablespace checking. " + result + @" (LibAdm.RunVerifSchemaBaseOracle)" + Config.LocalPlatformBr + errMsg);
                    return "ERR_CHECK_TABLESPACE";
                }

                //Unix : script execution
                result = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmdFile, out devNull, out errMsg);
            }
            else
            {
                //NT : Command line in cmd file
                AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = false;
                result = AdxAdmSolution.AdxSadfsqCli.PutFile(strCmdFile, strCmd);
                AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = true;
                if (result != AdxServer.CST_RESPONSE_OK)
                {
                    AdxAdmSolution.AdxSadfsqCli.DelFile(strSqlFile);
                    TraceHelper.Error(@"Error sending command file for tablespace checking. " + result + @" (LibAdm.RunVerifSchemaBaseOracle)");
                    return "ERR_CHECK_TABLESPACE";
                }

                //NT : script execution
                result = AdxAdmSolution.AdxSadfsqCli.RunScriptFile(strCmdFile, out devNull, out errMsg);
            }

            //Delete Command and Sql Script files.
            if (!Config.GDEBUG)
            {
                // Deletion happens before the run status is checked, so both files are removed on
                // success and on failure; with GDEBUG they stay on the server.
                AdxAdmSolution.AdxSadfsqCli.DelFile(strCmdFile);
                AdxAdmSolution.AdxSadfsqCli.DelFile(strSqlFile);
            }

            // The run fails if the status is not OK or if standard error holds any text.
            if (result != AdxServer.CST_RESPONSE_OK || errMsg != string.Empty)
            {
                TraceHelper.Error(@"Error lauching sql file for tablespace checking. " + result + @" (LibAdm.RunVerifSchemaBaseOracle)" + Config.LocalPlatformBr + devNull + Config.LocalPlatformBr + errMsg);
                return "ERR_CHECK_TABLESPACE";
            }
            else
            {
                // On a successful run, ORA-12547 together with "TNS:lost contact" only adds a
                // warning when the database component is not remote; the result still comes from
                // the spool file.
                if (devNull.IndexOf("ORA-12547") >= 0 && devNull.IndexOf(@"TNS:lost contact", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    if (!solutionHelper.IsRemoteDatabaseComponent())
                        TraceHelper.Warning(@"Please check your connection to Oracle and/or force the remote connection to Oracle in advanced settings of your Runtime, parameter 'runtime.odbc.forcedblink'.");
                }
            }

            // From here the outcome depends only on the spool file content.
            return SchemaBaseOracleOK(pstrSchema, SpoolFile, localSpoolFile, devNull);
        }

        /// <summary>
        /// Check Oracle user base depending on verif sql file return
        /// </summary>
        /// <param name="pstrSchema">Schema to check</param>
        /// <param name="spoolFile">File used with script and without dir</param>
        /// <param name="localSpoolFile">Config.X3RuntimeDir\tmp\spoolfile</param>
        /// <param name="strOut">Full result string of sql script</param>
        /// <returns>String indicating success or error type</returns>
        private string SchemaBaseOracleOK(string pstrSchema, string spoolFile, string localSpoolFile, string strOut)
        {
            string shResult;
            ulong spoolSize;

            //Check spoolfile size on database server
            shResult = AdxAdmSolution.AdxSadfsqCli.GetFileSize(spoolFile, out spoolSize);
            // The remote spool size is read first; if it cannot be read, the check fails with
            // ERR_CHECK_TABLESPACE.
            if (shResult != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error(@"Error getting file for tablespace checking. " + shResult + @" (LibAdm.RunVerifSchemaBaseOracle)" + Config.LocalPlatformBr + strOut);
                return "ERR_CHECK_TABLESPACE";
            }
            else
            {
                // A zero-byte spool skips parsing and falls through to ERR_USER_CREATION at the
                // end of the method.
                if (spoolSize > 0)
                {
                    //Get spoolfile from database server
                    shResult = AdxAdmSolution.AdxSadfsqCli.GetFile(spoolFile, localSpoolFile);
                    // The copy to localSpoolFile failed, so the remote spool cannot be parsed.
                    if (shResult != AdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Error(@"Error getting file for tablespace checking. " + shResult + @" (LibAdm.RunVerifSchemaBaseOracle)" + Config.LocalPlatformBr + strOut);

                        // strOut may be null; the null-conditional call then yields null, the
                        // comparison is false, and no hint is logged.
                        if (strOut?.IndexOf(@"ORA-12541: TNS:no listener", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            TraceHelper.Warning(@"TNS:no listener found. Please check Listener Status with ""lsnrctl status"" on Oracle Host, and start the Listener if necessary.");
                        }
                        return "ERR_CHECK_TABLESPACE";
                    }
                    else
                    {
                        // The remote spool is removed once copied, unless GDEBUG is set; the local
                        // copy is kept.
                        if (!Config.GDEBUG)
                        {
                            AdxAdmSolution.AdxSadfsqCli.DelFile(spoolFile);
                        }

                        //Read spoolfile content
                        bool bOK = true;
                        // bOK turns false on any bad or malformed row; i counts the non-empty rows
                        // read.
                        var i = 0;
                        try
                        {
                            // The using block closes the reader on the early returns inside it as
                            // well.
                            using (StreamReader stSpool = new StreamReader(localSpoolFile))
                            {
                                // The first pass reads the whole file to spot an empty result or a
                                // connection error before rows are parsed.
                                var readLine = stSpool.ReadToEnd().Trim();
                                if (readLine == string.Empty)
                                {
                                    TraceHelper.Info(@"No tablespaces or datafiles found (LibAdm.RunVerifSchemaBaseOracle)");
                                    return "ERR_USER_CREATION";
                                }

                                // SP2-0640 or ORA-01031 means the script did not run as SYS, so
                                // the result is a check failure rather than a tablespace error.
                                if ((readLine.IndexOf(@"SP2-0640") > -1) || (readLine.IndexOf(@"ORA-01031") > -1))
                                {
                                    TraceHelper.Error(@"User SYS cannot connect to database : " + readLine + @" (LibAdm.RunVerifSchemaBaseOracle)");
                                    TraceHelper.Error(@"Please check that a listener is running and file $ORACLE_HOME/dbs/orapw" + OraSid + @" on database server  (LibAdm.RunVerifSchemaBaseOracle)");
                                    TraceHelper.Error(@"Could not check database schema creation.  (LibAdm.RunVerifSchemaBaseOracle)");
                                    return "ERR_CHECK_TABLESPACE"; // Return failed to avoid wrong warning.
                                }

                                // Rewinds the underlying stream so the same reader rereads the
                                // file line by line.
                                stSpool.BaseStream.Seek(0, SeekOrigin.Begin);
                                readLine = stSpool.ReadLine();
                                while (readLine != null)
                                {
                                    readLine = readLine.Trim();
                                    if (readLine != string.Empty)
                                    {
                                        //is it an error ?
                                        string[] sTrabLib = readLine.Trim().Split('*');
                                        if (sTrabLib.Length == 4 && (string.Compare(sTrabLib[1].Trim(), @"ONLINE") != 0 || string.Compare(sTrabLib[3].Trim(), @"AVAILABLE") != 0))
                                        {
                                            bOK = false;
                                            // When both statuses are wrong, only the tablespace
                                            // message is logged.
                                            if (string.Compare(sTrabLib[1].Trim(), @"ONLINE") != 0)
                                                TraceHelper.Info(@"Tablespace " + sTrabLib[0].Trim() + @" is not online !");
                                            else
                                                TraceHelper.Info(@"Datafile " + sTrabLib[2].Trim() + @" is not available !");
                                        }
                                        else if (sTrabLib.Length != 4)
                                        {
                                            // A row that does not split into exactly four fields
                                            // is logged as an error and fails the check.
                                            TraceHelper.Error(@"Error in checking user tablespaces : " + readLine + @" (LibAdm.RunVerifSchemaBaseOracle))");
                                            bOK = false;
                                        }

                                        // i also counts malformed rows, so it is the number of
                                        // non-empty lines, not of valid tablespaces.
                                        i++; // Increment tablespace number
                                    }
                                    readLine = stSpool.ReadLine();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Covers open and read errors on the local copy.
                            TraceHelper.Error(@"Error opening file for tablespace checking. " + e.Message + @" (LibAdm.RunVerifSchemaBaseOracle)");
                            return "ERR_CHECK_TABLESPACE";
                        }

                        // Success needs at least one row and no bad row; e.g. three
                        // ONLINE/AVAILABLE rows give bOK true and i = 3.
                        if (bOK && i > 0)
                        {
                            TraceHelper.Info(@"Database schema " + pstrSchema + @" is available and tablespace are online (LibAdm.RunVerifSchemaBaseOracle)");
                            return AdxServer.CST_RESPONSE_OK;
                        }

                        TraceHelper.Error(@"Error with tablespace or data files for schema " + pstrSchema + @".  (LibAdm.RunVerifSchemaBaseOracle)");
                        // Rows were found, but at least one was offline, unavailable or malformed.
                        return "ERR_TABLESPACE_CREATION";
                    }
                }

                // Reached only when the spool size is zero.
                TraceHelper.Info(@"No tablespaces or datafiles found (LibAdm.RunVerifSchemaBaseOracle)");
                return "ERR_USER_CREATION";
            }
        }

        /// <summary>
        /// Get SQL Oracle script listing the schema tablespaces and datafiles
        /// </summary>
        /// <param name="pstrSchema">Schema name</param>
        /// <param name="strSpoolFile">File generated by script</param>
        /// <returns>Script SQL</returns>
        private static string GetSchemaScriptOracle(string pstrSchema, string strSpoolFile)
        {
            // The script spools to the remote file with headers and feedback off, '*' as column
            // separator, and wide lines without wrap so each row is one line; it lists every
            // tablespace where the schema has a quota, with each datafile and both statuses. The
            // schema is quote-escaped and null becomes empty, so "O'X" is written as 'O''X'.
            string strSQL = "spool " + strSpoolFile + "     \n"
                            + "set head off     \n"
                            + "set feed off     \n"
                            + "set linesize 360     \n"
                            + "set colsep '*'     \n"
                            + "column tablespace_name FORMAT A50     \n"
                            + "column status FORMAT A50     \n"
                            + "column file_name FORMAT A150     \n"
                            + "column status FORMAT A50     \n"
                            + "set wrap off     \n"
                            + "SELECT     \n"
                            + "   dt.tablespace_name,     \n"
                            + "   dt.status,     \n"
                            + "   df.file_name,     \n"
                            + "   df.status     \n"
                            + "FROM     \n"
                            + "   dba_data_files df,     \n"
                            + "   dba_ts_quotas tq,     \n"
                            + "   dba_tablespaces dt     \n"
                            + "where     \n"
                            + "   tq.username = '" + (pstrSchema ?? string.Empty).Replace("'", "''") + "'     \n"
                            + "   and dt.tablespace_name = tq.tablespace_name     \n"
                            + "   and df.tablespace_name = tq.tablespace_name     \n"
                            + "ORDER BY     \n"
                            + "   dt.tablespace_name,     \n"
                            + "   df.file_name ;     \n"
                            + "set feed on     \n"
                            + "set head on     \n"
                            + "spool off     \n"
                            + "quit     \n";

            return strSQL;
        }

        /// <summary>
        /// Check MSSqlServer user base depending on verif sql file return
        /// </summary>
        /// <param name="schemaName">Schema to check</param>
        /// <param name="sqlServerType">SQL Server type</param>
        /// <returns>String indicating success or error type</returns>
        private string RunVerifSchemaBaseMSSqlServer(string schemaName, string sqlServerType)
        {
            // Supplies the sqlcmd path, login, instance string and the helper passed on to
            // AnalyzeTestUserLogs.
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            string strTmpRuntimeDir = GetX3RuntimeTmpDir(AdxAdmSolution.PfSeparator) + AdxAdmSolution.PfSeparator;
            string strSqlFile = strTmpRuntimeDir + GetTestUserFileName(schemaName, ".sql");
            // sqlcmd writes its results to this remote .log file through -o; it is copied to
            // localSpoolFile afterwards.
            string strOutFile = strTmpRuntimeDir + GetTestUserFileName(schemaName, ".log");
            string strCmdFile = strTmpRuntimeDir + GetTestUserFileName(schemaName, (AdxAdmSolution.Platform == ConfigCST.CST_UNIX) ? ".sh" : ".cmd");
            string localSpoolFile = ResourceHelper.GetTempDirectory(Cfg) + Config.LocalPlatformSep + GetTestUserFileName(schemaName, ".log");
            // DbVersion is overwritten from the component configuration on every call.
            DbVersion = AdxSolution.ComponentDatabase.GetStringValue("database.software.dbver").Trim();
            string strOut, strErr;
            string groupFile;
            // Only the value "2" turns on the filegroup check; any other value, null included,
            // gives "NO".
            if (SqlOtherFileGroup == "2")
            {
                groupFile = "YES";
            }
            else
            {
                groupFile = "NO";
            }

            // Sql file
            string strSQL = GetSchemaScriptSQLServer(schemaName, groupFile);

            // A failed upload here returns ERR_CHECK_FILEGROUP, while a failed command-file upload
            // further down returns ERR_CHECK_TABLESPACE.
            string result = AdxAdmSolution.AdxSadfsqCli.PutFile(strSqlFile, strSQL);
            if (result != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error(@"Error while sending sql file for storage checking (" + strSqlFile + @") : " + result + @" (RunVerifSchemaBaseSqlServer)");

                return "ERR_CHECK_FILEGROUP";
            }


            // Command file
            string strCmd = string.Empty;
            // The login script is .profile on Unix and bin\env.bat elsewhere; when it does not
            // exist, no preamble is written.
            string loginFilePath = X3RuntimeDir + AdxAdmSolution.PfSeparator
                                                + ((AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
                                                    ? ".profile"
                                                    : "bin" + AdxAdmSolution.PfSeparator + "env.bat");
            if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(loginFilePath) == AdxServer.CST_RESPONSE_OK)
            {
                if (AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
                {
                    // strCmd is still empty here, so assigning is the same as appending.
                    strCmd = ". " + loginFilePath + "\n";
                }
                else
                {
                    strCmd = strCmd + "call " + loginFilePath + "\r\n";
                }
            }

            //sqlcmd arguments
            string sqlInstanceString = solutionHelper.GetSqlInstanceString(DatabaseServer, SqlInstance, false);
            if (AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
            {
                // Backslashes are doubled because the instance string is unquoted on the shell
                // line, so "host\INST" becomes "host\\INST" and the shell passes one backslash to
                // sqlcmd.
                sqlInstanceString = sqlInstanceString.Replace("\\", "\\\\");
            }

            // Unix runs sqlcmd through exec; Windows adds "-s *" so columns are separated by '*',
            // which SchemaBaseMSSqlServerOK splits on.
            strCmd = strCmd + ((AdxAdmSolution.Platform == ConfigCST.CST_UNIX) ? "exec " : string.Empty)
                            + "\"" + solutionHelper.GetSqlCmdPath() + "\" "
                            + ((AdxAdmSolution.Platform == ConfigCST.CST_UNIX) ? string.Empty : " -s * ") + " ";
            // -b makes sqlcmd exit with an error status when a SQL error occurs.
            strCmd += " -b ";
            // -w 5000 widens output lines so long rows are not wrapped before parsing.
            strCmd = strCmd + " -w 5000 -U " + solutionHelper.GetSqlServerLogin() + " -S " + sqlInstanceString + " ";
            strCmd = strCmd + " -d " + SqlBase + " -i " + strSqlFile + " -o " + strOutFile + " ";
            // The password is quoted on the command line, which is why the upload below runs with
            // command debug logging off.
            strCmd = strCmd + " -P \"" + SqlInternalPwd + "\" ";
            // -C makes sqlcmd trust the server certificate.
            strCmd += " -C ";
            // Unix lines get a trailing "; " before the line end.
            strCmd += (AdxAdmSolution.Platform == ConfigCST.CST_UNIX) ? "; " : string.Empty;
            strCmd += "\r\n";

            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = false;
            result = AdxAdmSolution.AdxSadfsqCli.PutFile(strCmdFile, strCmd);
            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = true;
            if (result != AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error(@"Error sending command file for tablespace checking. " + result + @" (RunVerifSchemaBaseSqlServer)");
                // In debug mode the command is logged with the password replaced by <hidden> (if
                // one is set) and the SQL file is kept; otherwise the SQL file is deleted.
                if (Config.GDEBUG)
                {
                    TraceHelper.Error(("Error while sending file: " + strCmdFile + "  command: " +
                                           (string.IsNullOrEmpty(SqlInternalPwd) ? strCmd : strCmd.Replace(SqlInternalPwd, "<hidden>")) + ". Check file " + strSqlFile +
                                           ". (LibAdm.RunVerifSchemaBaseSqlServer)"));
                }
                else
                {
                    AdxAdmSolution.AdxSadfsqCli.DelFile(strSqlFile);
                }
                return "ERR_CHECK_TABLESPACE";
            }

            //Unix : set script rights (needed by cpll)
            if (AdxAdmSolution.Platform == ConfigCST.CST_UNIX)
            {
                // Unix only: makes the command file executable before it is run.
                result = AdxAdmSolution.AdxSadfsqCli.RunCmd(@"chmod 755 " + strCmdFile, out strOut, out strErr);
            }
            //Script execution
            result = AdxAdmSolution.AdxSadfsqCli.RunScriptFile(strCmdFile, out strOut, out strErr);

            //Delete Command and Sql Script files.
            if (!Config.GDEBUG)
            {
                // Both scripts are removed before the status is checked, unless GDEBUG is set; the
                // output file is handled separately below.
                AdxAdmSolution.AdxSadfsqCli.DelFile(strSqlFile);
                AdxAdmSolution.AdxSadfsqCli.DelFile(strCmdFile);
            }

            // Any text on standard error counts as a failure even when the run status is OK.
            if (result != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
            {
                TraceHelper.Error(@"Error launching sql file for storage checking. " + result + @" (RunVerifSchemaBaseSqlServer)" + Config.LocalPlatformBr + strErr);
                TraceHelper.Error(strOut);
                TraceHelper.Error(strErr);
                if (Config.GDEBUG)
                {
                    TraceHelper.Error(strCmdFile);
                    TraceHelper.Error(strSqlFile);
                }

                // Display sql error file
                AdxAdmFileHelper fileHelper = new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper);
                fileHelper.ShowFileContains(strOutFile);

                // strErr may be null; the null-conditional call then skips the hint. A "path not
                // found" message points to the sqlcmd location settings.
                if (strErr?.IndexOf(@"The system cannot find the path specified",
                        StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    TraceHelper.Warning(
                        @"Please, check path """ + solutionHelper.GetSqlCmdPath() + @""" and parameters ""runtime.odbc.tools"", ""runtime.odbc.dbhome"" and ""database.software.sqlodbctools"".");
                }
                return "ERR_CHECK_FILEGROUP";
            }
            else
            {
                // Get user base verification file.
                result = AdxAdmSolution.AdxSadfsqCli.GetFile(strOutFile, localSpoolFile);

                // The remote output file is deleted whether or not the copy succeeded, unless
                // GDEBUG is set.
                if (!Config.GDEBUG)
                {
                    // Delete sql verif file.
                    AdxAdmSolution.AdxSadfsqCli.DelFile(strOutFile);
                }

                //Check if success
                if (result != AdxServer.CST_RESPONSE_OK)
                {
                    // Without the local copy there is nothing to parse, so the captured output and
                    // errors are logged instead.
                    TraceHelper.Error(@"Error getting file for storage checking. " + result + @" (RunVerifSchemaBaseSqlServer)");
                    if (!string.IsNullOrEmpty(strOut))
                    {
                        TraceHelper.Error(strOut);
                    }

                    if (!string.IsNullOrEmpty(strErr))
                    {
                        TraceHelper.Error(strErr);
                    }

                    return "ERR_CHECK_FILEGROUP";
                }


                // The remote output path is passed as spoolFile for AnalyzeTestUserLogs; the rows
                // are parsed from the local copy.
                return SchemaBaseMSSqlServerOK(schemaName, solutionHelper, strOutFile, localSpoolFile, groupFile);
            }
        }

        /// <summary>
        /// Check MSSqlServer user base depending on verif sql file return
        /// </summary>
        /// <param name="pstrSchema">Schema to check</param>
        /// <param name="solutionHelper">Solution helper to manage component</param>
        /// <param name="spoolFile">File used with script and without dir</param>
        /// <param name="localSpoolFile">Config.X3RuntimeDir\tmp\spoolfile</param>
        /// <param name="groupFile">True is we analyze the new sql server SE database format</param>
        /// <returns>Success or an error code indicating the error</returns>
        private string SchemaBaseMSSqlServerOK(string pstrSchema, SolutionHelper solutionHelper, string spoolFile, string localSpoolFile, string groupFile)
        {
            // Declared outside try so the finally block can close it on every exit path.
            StreamReader spoolFileStream = null;

            try
            {
                spoolFileStream = new StreamReader(localSpoolFile);
                string strOut = spoolFileStream.ReadToEnd();

                // AnalyzeTestUserLogs sees the whole text first, and any non-OK code it gives is
                // returned unchanged.
                string testErrorCode = AnalyzeTestUserLogs(strOut, solutionHelper, spoolFile);

                if (testErrorCode != AdxServer.CST_RESPONSE_OK)
                {
                    return testErrorCode;
                }

                // Check if User and mirror ROLE_ADX exist
                StringReader outLines = new StringReader(strOut);
                // All three must be found on the schema's rows: the system role, the ALTER grant
                // and the CONTROL grant.
                bool okMainRole = false;
                bool okMainRoleAlter = false;
                bool okMainRoleControl = false;
                while (true)
                {
                    string rOut = outLines.ReadLine();
                    if (rOut == null)
                        break;

                    rOut = rOut.Trim();

                    // Splitting on '*' and spaces with empty entries removed turns padded sqlcmd
                    // columns into tokens, e.g. "SCH * SCH_ADX * ALTER * SCH" gives [SCH, SCH_ADX,
                    // ALTER, SCH]; rows with fewer than four tokens are ignored.
                    string[] sRow = rOut.Split(new[]{'*', ' '}, StringSplitOptions.RemoveEmptyEntries);

                    if (sRow.Length > 3)
                    {
                        // The first token must equal the schema name exactly, with case-sensitive
                        // comparison.
                        if (sRow[0] == pstrSchema)
                        {
                            // e.g. with _MainFldName "X3" the expected token is "X3_ADX_SYS".
                            if (sRow[1] == _MainFldName + "_ADX_SYS")
                            {
                                if (Config.GDEBUG)
                                {
                                    TraceHelper.Info(@"found : " + rOut);
                                }

                                okMainRole = true;
                            }
                            else if (sRow[1] == pstrSchema + "_ADX")
                            {
                                // The ALTER grant counts only when the fourth token is the schema
                                // itself.
                                if (sRow[2] == "ALTER" && sRow[3] == pstrSchema)
                                {
                                    if (Config.GDEBUG)
                                    {
                                        TraceHelper.Info(@"found ALTER: " + rOut);
                                    }

                                    okMainRoleAlter = true;
                                }
                                else
                                {

                                    // Likewise, CONTROL counts only when the fourth token is the
                                    // schema.
                                    if (sRow[2] == "CONTROL")
                                    {
                                        if (sRow[3] == pstrSchema)
                                        {
                                            if (Config.GDEBUG)
                                            {
                                                TraceHelper.Info(@"found CONTROL: " + rOut);
                                            }

                                            okMainRoleControl = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // If any of the three is missing, the result is ERR_USER_CREATION; the full output
                // and per-item status go to the debug log only.
                if (!okMainRole || !okMainRoleAlter || !okMainRoleControl)
                {
                    string strInfoMsg = _MainFldName + "_ADX_SYS : " + (okMainRole ? "OK" : "Not found") + " \n";
                    strInfoMsg = strInfoMsg + pstrSchema + "_ADX  ALTER : " + (okMainRoleAlter ? "OK" : "Not found") + " \n";
                    strInfoMsg = strInfoMsg + pstrSchema + "_ADX  CONTROL : " + (okMainRoleControl ? "OK" : "Not found") + " \n";
                    TraceHelper.Info(@"Database schema checked : user '" + pstrSchema + @"' and roles '" + pstrSchema + @"_ADX' not found (RunVerifSchemaBaseSqlServer)");
                    TraceHelper.Debug(strOut);
                    TraceHelper.Debug(strInfoMsg);
                    return "ERR_USER_CREATION";
                }

                // Checking Group File group existence
                if (groupFile == "YES")
                {
                    // The same output text is scanned again, and only when the filegroup check is
                    // enabled.
                    StringReader stGroup = new StringReader(strOut);
                    while (true)
                    {
                        string line = stGroup.ReadLine();

                        if (line == null)
                        {
                            break;
                        }

                        line = line.Trim();
                        // Only lines starting with schema_DAT or schema_IDX are checked, and they
                        // must end with ONLINE; e.g. "SCH_DAT ... OFFLINE" fails. The first such
                        // line ends the method.
                        if (!line.StartsWith(pstrSchema + "_DAT") && !line.StartsWith(pstrSchema + "_IDX") || line.EndsWith("ONLINE"))
                        {
                            continue;
                        }
                        TraceHelper.Error(@"Storage is not online :  (LibAdm.RunVerifSchemaBaseSqlServer)");
                        TraceHelper.Error(line);
                        TraceHelper.Error(@"Database filegroups check failed.  (LibAdm.RunVerifSchemaBaseSqlServer)");
                        if (Config.GDEBUG)
                        {
                            TraceHelper.Error(strOut);
                        }

                        return "ERR_FILEGROUP_CREATION";
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception while reading or parsing is reported as ERR_CHECK_FILEGROUP.
                TraceHelper.Error(@"Error opening file for for storage checking. " + e.Message + @" (LibAdm.RunVerifSchemaBaseSqlServer)");
                return "ERR_CHECK_FILEGROUP";
            }
            finally
            {
                // Closes the local reader on every return, including the early ones inside try.
                if (spoolFileStream != null)
                {
                    spoolFileStream.Close();
                }
            }
            TraceHelper.Info(@"Database schema " + pstrSchema + @" is available and storages are online  (RunVerifSchemaBaseSqlServer)");
            // Success here returns the literal "OK" after all role and filegroup checks pass.
            return @"OK";

        }

    }
}
