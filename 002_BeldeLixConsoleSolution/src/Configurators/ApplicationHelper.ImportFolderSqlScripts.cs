/*
 * Builds and runs the server-side steps that create a database schema for a folder being imported,
 * then turns the folder's .srf description files into database-specific output.
 * GenerateUserScriptImportFolderUnix writes a shell script. The script includes a creation command
 * only when BUpdate is false and the schema check does not return OK, and the outcome is recorded
 * in the shared userAlreadyExists field. RunBaseImportFolderCommon later runs that script with
 * passwords as positional arguments and reads the same field to decide whether an AdxFile must be
 * built, so generation must come first. GenerateSequencesSqlScriptImportFolder writes SQL that
 * resets each imported table's sequence, and CreateSrfFiles chooses between a Unix script and an
 * uploaded PowerShell script for the .srf step. Most methods report through string status codes,
 * with AdxServer.CST_RESPONSE_OK meaning success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.AdxComponents;
using System.Diagnostics;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        #region Création SQL script

        /// <summary>
        /// Writes {adxCreateUserWithoutExt}.sh into scriptsPath: environment exports for the
        /// database type, a cd into the import source folder and, when BUpdate is false, the
        /// command that creates the folder's schema. RunBaseImportFolderCommon fills the positional
        /// arguments. For Oracle, $1 is the system password and $3 the third argument. For SQL
        /// Server, Azure pool and PostgreSQL, $1 is SqlInternalPwd and $2 the folder password.
        /// Returns CST_RESPONSE_OK, a code from RunVerifSchemaBase or from cleanup, or
        /// ERR_UNKNOWN_DATABASE_TYPE.
        /// </summary>
        private string GenerateUserScriptImportFolderUnix(string scriptsPath, string adxCreateUserWithoutExt)
        {
            string sPfSeparator = "/";
            // Destination of the imported folder under RemoteFoldersDir; it is only used by the
            // cleanup at the end of the method.
            string importDestPath = RemoteFoldersDir + sPfSeparator + FoldernameToImport;
            string importSrcPath = GetSVGFolderPath(sPfSeparator);
            // Set only when the schema check says the user must be created; it triggers the two
            // cleanup steps after the script has been closed.
            bool needToCleanupFilDir = false;
            SolutionHelper SolHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, this.Cfg);

            TraceHelper.Info("Creation of " + adxCreateUserWithoutExt + ".sh. ");
            // Starts as success so that, when BUpdate skips the schema check and no cleanup runs,
            // the method returns CST_RESPONSE_OK.
            string strResult = BeldeLix.Console.Comm.Client.AdxServer.CST_RESPONSE_OK;
            // Overwrites any earlier script (append is false) using the Codage_8859_1 encoding;
            // every line ends in a bare \n, as a shell script on Unix expects.
            using (StreamWriter sw = new StreamWriter(scriptsPath + Config.LocalPlatformSep + adxCreateUserWithoutExt + ".sh", false, Codage_8859_1))
            {
                sw.Write("# Usage : _adxcreateuser.sh [Database administrative system password]  [X3 Folder password for X3 Folder name to create]\n");
                sw.Write("#\n");
                sw.Write(". " + X3RuntimeDir + "/.profile\n");
                sw.Write("export ADXDIR=" + X3RuntimeDir + "\n");
                // DbType is compared upper-cased, so "sqlserver" and "SqlServer" match as well; a
                // null DbType falls to the default case.
                switch (DbType?.ToUpper())
                {
                    case "ORACLE":
                        sw.Write("export ORACLE_SID=" + OraSid + "\n");
                        break;

                    case "AZUREPOOL":
                    case "SQLSERVER":
                        sw.Write("export DB_SERVERNAME=" + SolHelper.GetSqlInstanceString() + "\n");
                        sw.Write("export DB_NAM=${DB_SERVERNAME}\n");
                        // DATASOURCE takes the first non-empty of three sources: the
                        // runtime.odbc.dblink node, X3RuntimeName, then the component.runtime.name
                        // node. If all three are empty, no DATASOURCE line is written.
                        string dbInstance = XmlComposantRuntime?.SelectSingleNode("/module/runtime.odbc.dblink")?.InnerText;
                        if (string.IsNullOrEmpty(dbInstance))
                        {
                            dbInstance = X3RuntimeName;
                        }
                        if (string.IsNullOrEmpty(dbInstance))
                        {
                            // Fallback to runtime component name in case ODBC or X3 Runtime name was unavailable
                            dbInstance = XmlComposantRuntime?.SelectSingleNode("/module/component.runtime.name")?.InnerText;
                        }
                        if (!string.IsNullOrEmpty(dbInstance))
                        {
                            sw.Write("export DATASOURCE=" + dbInstance + "\n");
                        }
                        // REP_DAT is exported only when the database component holds a non-empty
                        // value for this key.
                        string ServName = AdxSolution.ComponentDatabase?.GetStringValue("database.lornetro.sqldirdat");
                        if (!string.IsNullOrEmpty(ServName))
                        {
                            sw.Write("export REP_DAT=" + ServName + "\n");
                        }

                        break;

                    case "POSTGRESQL":
                        sw.Write("export DB_SERVERNAME=" + SolHelper.GetPostgreSQLDb(AdxSolution.ComponentDatabase.ServerName) + "\n");
                        sw.Write("export DB_NAM=${DB_SERVERNAME}\n");
                        sw.Write("export PGSQL_SID=" + AdxSolution.ComponentDatabase?.GetStringValue("database.lornetro.sqlbase") + "\n");
                        break;

                    default:
                        TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.GenerateUserScriptImportFolderUnix)");
                        // Returning here leaves the using block, which closes the script with only
                        // the header lines written.
                        return ("ERR_UNKNOWN_DATABASE_TYPE");
                }


                // These lines are written for every database type and on updates too; the cd makes
                // the creation tools run from the import source folder.
                sw.Write("export DOSS_REF=" + ParentFldNameMain + "\n");
                sw.Write("cd {0}\n", importSrcPath);
                sw.Write(" \n");
                sw.Write("# \n");
                sw.Write(" \n");


                // On an update no schema check and no creation command are written, and
                // userAlreadyExists and the cleanup flag keep their values.
                if (!BUpdate)
                {
                    switch (DbType?.ToUpper())
                    {
                        case "ORACLE":
                            // An OK result means the schema exists and ERR_USER_CREATION means it
                            // must be created. Any other code stops generation and is returned to
                            // the caller.
                            strResult = RunVerifSchemaBase(FoldernameToImport);
                            if (strResult?.ToUpper() == AdxServer.CST_RESPONSE_OK)
                            {
                                userAlreadyExists = true;
                                TraceHelper.Info("Tablespace for folder " + FoldernameToImport + " exists. (LibAdm.GenScriptsImportFolderUnix)");
                            }
                            else if (strResult?.ToUpper() == "ERR_USER_CREATION")
                            {

                                needToCleanupFilDir = true;
                                TraceHelper.Info("Tablespace for folder " + FoldernameToImport + " will be created. (LibAdm.GenScriptsImportFolderUnix)");
                                bool fVerbose = SolutionHelper.ValfilVerbose();
                                // Example with fVerbose false, FoldernameToImport FOO, DosDos BAR
                                // and no login variables: "<X3RuntimeDir>/ebin/adcrap   -p $1 -r
                                // <ParentFldNameMain> -o BAR -d <ImpOraSizDat> -i <ImpOraSizIdx>
                                // FOO FOO". The -o option appears only when the two names differ,
                                // and -u with -P $3 only when HasLoginPasswordVariables is true.
                                string sCmdAdcrap = X3RuntimeDir + "/ebin/adcrap  " + (fVerbose ? "-v" : "") + " -p $1 -r " + ParentFldNameMain + " ";
                                if (FoldernameToImport != DosDos)
                                {
                                    sCmdAdcrap += "-o " + DosDos + " ";
                                }
                                if (SolHelper.HasLoginPasswordVariables())
                                {
                                    sCmdAdcrap += "-u " + SolHelper.GetOracleSystemLogin() + " -P $3 ";
                                }
                                sCmdAdcrap += "-d " + ImpOraSizDat + " -i " + ImpOraSizIdx + " " + FoldernameToImport + " " + FoldernameToImport + "\n";
                                sw.Write(sCmdAdcrap);
                            }
                            else
                            {
                                TraceHelper.Error("Error while detecting tablespace existence for folder " + FoldernameToImport + " : " + strResult + ". (LibAdm.GenScriptsImportFolderUnix)");
                                return (strResult);
                            }
                            break;

                        case "AZUREPOOL":
                        case "SQLSERVER":
                            strResult = RunVerifSchemaBase(FoldernameToImport);
                            if (strResult?.ToUpper() == AdxServer.CST_RESPONSE_OK)
                            {
                                userAlreadyExists = true;
                                TraceHelper.Info("Tablespace for folder " + FoldernameToImport + " exists. (LibAdm.GenScriptsImportFolderUnix)");
                                // Unlike the Oracle branch, an existing schema also leaves a
                                // comment line in the script, so the script still runs but creates
                                // nothing.
                                sw.Write("# Tablespace for folder " + FoldernameToImport + " already exists, it will not be created.\n");
                            }
                            else if (strResult?.ToUpper() == "ERR_USER_CREATION")
                            {
                                needToCleanupFilDir = true;
                                TraceHelper.Info("Tablespace for folder " + FoldernameToImport + " will be created. (LibAdm.GenScriptsImportFolderUnix)");
                                string homeFolder = (FoldernameToImport != DosDos) ? DosDos : FoldernameToImport;
                                // This default command is replaced below when
                                // RuntimeSuperiorOrEqualsToR095 is true. The replacement adds -x,
                                // -t and -c and drops the two trailing ParentFldNameMain
                                // arguments.
                                string userScriptCmd = X3RuntimeDir + "/ebin/adcrapss7 -o " + FoldernameToImport + "  -s " + DatabaseName + "  -u " + SolHelper.GetSqlServerLogin() + "  -p $1 -P $2  -r " + homeFolder + "  -d 160 -i 80 " + ParentFldNameMain + " " + ParentFldNameMain + "\n";
                                if (SolHelper.RuntimeSuperiorOrEqualsToR095())
                                {
                                    // Example: SqlOtherFileGroup "2" on SQLSERVER gives "-x YES -t
                                    // SQLSERVER -c NO". On AZUREPOOL the result is always "-x NO
                                    // -t AZUREPOOL -c YES", whatever SqlOtherFileGroup holds.
                                    string sqlOtherFileGroup = "NO";
                                    if (SqlOtherFileGroup == "2")
                                    {
                                        sqlOtherFileGroup = "YES";
                                    }
                                    string preventCreatingDatabaseUser = "NO";
                                    if (DbType?.ToUpper() == "AZUREPOOL")
                                    {
                                        preventCreatingDatabaseUser = "YES";
                                        sqlOtherFileGroup = "NO";
                                    }
                                    userScriptCmd = X3RuntimeDir + "/ebin/adcrapss7  -o " + FoldernameToImport + "  -s " +
                                    DatabaseName + "  -u " + SolHelper.GetSqlServerLogin() + "  -p $1  -P $2  -r " + homeFolder + "  -d 160  -i 80  -x " + sqlOtherFileGroup +
                                    "  -t " + DbType?.ToUpper() + "  -c " + preventCreatingDatabaseUser + "\n";
                                }
                                sw.Write(userScriptCmd);
                            }
                            else
                            {
                                TraceHelper.Error("Error while detecting tablespace existence for folder " + FoldernameToImport + " : " + strResult + ". (LibAdm.GenScriptsImportFolderUnix)");
                                return (strResult);
                            }
                            break;
                        case "POSTGRESQL":
                            // Unlike the other types, any result other than OK leads to a creation
                            // command. Only ERR_USER_CREATION also triggers the cleanup, while
                            // other codes are just logged as errors.
                            strResult = RunVerifSchemaBase(FoldernameToImport);
                            if (strResult?.ToUpper() == AdxServer.CST_RESPONSE_OK)
                            {
                                userAlreadyExists = true;
                                string msg = "Roles for folder '" + FoldernameToImport + "' already exists, it will not be created.";
                                TraceHelper.Info(msg + " (LibAdm.GenScriptsImportFolderUnix)");
                                sw.Write("# " + msg + "\n");
                            }
                            else
                            {
                                if (strResult?.ToUpper() == "ERR_USER_CREATION")
                                {
                                    needToCleanupFilDir = true;
                                }
                                else
                                {
                                    TraceHelper.Error("An error occurred while launching schema verification " + strResult + " (LibAdm.RunVerifSchemaBase(" + FoldernameToImport + "))");
                                }
                                TraceHelper.Info("Roles for folder '" + FoldernameToImport + "' will be created. (LibAdm.GenScriptsImportFolderUnix)");
                                string userScriptCmd = X3RuntimeDir + "/ebin/adcrappgs  -s " +
                                         DatabaseName + "  -u " + SolHelper.GetAuroraPostgreSQLLogin() + "  -p $1  -P $2  -r " + ParentFldNameMain + " -o " + FoldernameToImport + "  " + FoldernameToImport + "\n";
                                sw.Write(userScriptCmd);
                            }
                            break;
                        default:
                            TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.GenerateUserScriptImportFolderUnix)");
                            return ("ERR_UNKNOWN_DATABASE_TYPE");
                    }
                }
                sw.Write(" \n");
                sw.Write("# \n");
                sw.Write(" \n");
            }
            TraceHelper.Info("Creation of " + adxCreateUserWithoutExt + ".sh done. ");


            // Cleanup runs only when the schema will be created; the first failing step's code is
            // returned and the second step is then skipped.
            if (needToCleanupFilDir)
            {
                strResult = CleanUpFILDirectoryCommon(sPfSeparator, importDestPath);
                if (strResult != AdxServer.CST_RESPONSE_OK)
                {
                    return strResult;
                }
                strResult = CleanUpAdxOdbcAdxOraCommon(sPfSeparator, RemoteFoldersDir + sPfSeparator + FoldernameToImport + sPfSeparator);
                if (strResult != AdxServer.CST_RESPONSE_OK)
                {
                    return strResult;
                }
            }
            // Returns the status set last. For PostgreSQL this can be the non-OK code of the
            // schema check even though a creation command was written.
            return (strResult);
        }

        /// <summary>
        /// Writes a SQL script that sets each imported table's sequence to the value found in the
        /// folder's sequence list file. Tables come from the FIL platform file in scriptsPath,
        /// limited by GetTableList to .dat and .dmp entries, and each value comes from
        /// FetchSequenceValue. The first table without a value stops the method with
        /// ERR_SEQNUMBER_NOT_FOUND and dumps the list file to the trace.
        /// </summary>
        private string GenerateSequencesSqlScriptImportFolder(string scriptsPath)
        {
            // ___INITIALISATION DES FICHIERS_______
            string sequencesCmdFilename = GetSequenceFilename(FoldernameToImport, ".sql");
            string sListSequencesFilename = GetListSequencesFilename(FoldernameToImport);
            string sequencesLocalFullPath = scriptsPath + Config.LocalPlatformSep + sListSequencesFilename;
            string sTablSourceFilName = GetFilPlatFileName(FoldernameToImport);

            // Line endings follow the server platform reported by AdxSadfsqCli, not the local one:
            // \n for Unix and \r\n otherwise.
            string sCR = AdxAdmSolution.AdxSadfsqCli.Platform == ConfigCST.CST_UNIX ? "\n" : "\r\n";

            TraceHelper.Info("Creation of " + sequencesCmdFilename);

            using (StreamWriter sw = new StreamWriter(scriptsPath + Config.LocalPlatformSep + sequencesCmdFilename, false, Codage_8859_1))
            {
                // On génère un script SQL pour les tables Applicatives
                List<string> tablesDat = new List<string>();
                tablesDat.Add(".dat");
                tablesDat.Add(".dmp");
                string tablesDatPath = scriptsPath + Config.LocalPlatformSep + sTablSourceFilName;
                List<string> tablesListDat = GetTableList(tablesDatPath, tablesDat);

                // Pour chaque table, recherche de sa sequence
                foreach (var tableName in tablesListDat)
                {
                    string strSeqValue = FetchSequenceValue(sequencesLocalFullPath, tableName);
                    // Every case of the switch ends in continue, so the error lines after it run
                    // only when the sequence value is not found.
                    if (strSeqValue != "WNG_SEQNUMBER_NOT_FOUND")
                    {
                        // _______MODIFICATIONS DES TABLES DE SEQUENCES
                        if (NoSVGData && !UseBulkDBImport)
                        {
                            strSeqValue = "1";
                        }
                        switch (DbType?.ToUpper())
                        {
                            case "ORACLE":
                                //Write instruction block to update the seq table.
                                sw.Write("/* Update sequence table for {0} */" + sCR, tableName);
                                // Oracle sequences are dropped and recreated with the value as
                                // START WITH, then granted to <ParentFldNameMain>_ADX_SYS. Example
                                // for folder FOO, table T1 and value 42: "drop sequence
                                // FOO.SEQ_T1;" followed by "create sequence FOO.SEQ_T1 INCREMENT
                                // BY 1 START WITH 42;".
                                sw.Write("drop sequence {0}.SEQ_{1};" + sCR, FoldernameToImport, tableName);
                                sw.Write("commit;" + sCR);
                                sw.Write("create sequence {0}.SEQ_{1} INCREMENT BY 1 START WITH {2};" + sCR, FoldernameToImport, tableName, strSeqValue);
                                sw.Write("commit;" + sCR);
                                sw.Write("grant select on {0}.SEQ_{1} to {2}_ADX_SYS;" + sCR, FoldernameToImport, tableName, ParentFldNameMain);
                                sw.Write("commit;" + sCR);
                                continue;

                            case "AZUREPOOL":
                            case "SQLSERVER":
                                // Example for folder FOO, table T1 and value 42: "alter sequence
                                // FOO.SEQ_T1 restart with 42", followed by a separate go line.
                                sw.Write("alter sequence " + FoldernameToImport + ".SEQ_" + tableName + " restart with " + strSeqValue + sCR);
                                sw.Write("go" + sCR);
                                continue;
                            case "POSTGRESQL":
                                // PostgreSQL names are lower-cased and point at the table's rowid
                                // sequence: folder FOO, table T1 and value 42 give "alter sequence
                                // foo.t1_rowid_seq RESTART WITH 42;".
                                sw.Write("alter sequence " + FoldernameToImport.ToLower() + "." + tableName.ToLower() + "_rowid_seq RESTART WITH " + strSeqValue + ";" + sCR);
                                continue;
                            // An unknown type only logs and skips the table, so the method can
                            // still return OK with a script that holds no statements.
                            default:
                                TraceHelper.Error("Unknown database type  " + DbType + ". Table: " + tableName + "  nSeqVal: " + strSeqValue + "  (LibAdm.GenerateAdxSequencesSqlScriptImportFolder)");
                                continue;
                        }
                    }
                    TraceHelper.Error("Error while retrieving tables sequence number in " + sListSequencesFilename + " for table: " + tableName + ". (LibAdm.GenerateAdxSequencesSqlScriptImportFolder)");
                    ShowLocalFileContains(sequencesLocalFullPath);
                    return "ERR_SEQNUMBER_NOT_FOUND";
                }
                // Only the Oracle script ends with exit;, written once after all tables.
                if (DbType?.ToUpper() == "ORACLE")
                {
                    sw.Write("exit;" + sCR);
                }
            }
            TraceHelper.Info("Creation of " + sequencesCmdFilename + " done. ");
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Logs each line of the local file as a warning so the sequence list can be inspected; a
        /// missing file logs nothing.
        /// </summary>
        private void ShowLocalFileContains(string sequencesLocalFullPath)
        {
            if (File.Exists(sequencesLocalFullPath))
            {
                using (StreamReader r_reader = File.OpenText(sequencesLocalFullPath))
                {
                    string DataLine = null;
                    while ((DataLine = r_reader.ReadLine()) != null)
                    {
                        TraceHelper.Warning(DataLine);
                    }
                }
            }
        }

        #endregion

        #region lancement création schéma


        /// <summary>
        /// Runs the generated _adxcreateuser script from the import source folder with passwords as
        /// arguments and sends its output to _adxcreateuser.tra in the same folder. It then checks
        /// the schema again. It reads userAlreadyExists as left by script generation. Returns the
        /// literal "OK" on success, otherwise the first failing status.
        /// </summary>
        private string RunBaseImportFolderCommon()
        {
            string sCmd = string.Empty;
            string strAdxCreateUserTraFile;
            string strAdxCreateUserFileName = "_adxcreateuser.tra";
            // Backslash separators and a .bat script are the default; only a RuntimePlatform of
            // UNIX switches to / and .sh.
            string sPfSeparator = "\\";

            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                strAdxCreateUserTraFile = "_adxcreateuser.sh";
                sPfSeparator = "/";
            }
            else
            {
                strAdxCreateUserTraFile = "_adxcreateuser.bat";
            }

            string importSrcPath = GetSVGFolderPath(sPfSeparator);
            SolutionHelper SolHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, this.Cfg);

            // The long timeout covers the schema creation. Both paths after RunCmd restore the
            // default: one before the error return, the other before the schema check.
            AdxAdmSolution.AdxSadfsqCli.SetLongTimeout();
            TraceHelper.Info("Launching " + strAdxCreateUserTraFile + " ... (LibAdm.RunBaseImportFolderCommon)");
            // Names the tool whose log is shown if the final schema check fails; it is set per
            // database type below.
            string strAdxCrapTraFile = "adcrapss7";

            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    // Oracle gets three arguments, matching $1 and $3 in the Unix script. Only
                    // stdout is redirected, and it overwrites the .tra file.
                    sCmd = importSrcPath + sPfSeparator + strAdxCreateUserTraFile + "  " + SolHelper.GetOracleSystemPwd() + " " + SolHelper.GetOracleInternalPwd() + " " + SolHelper.GetSqlServerDbFolderPwd() + "  > " + importSrcPath + sPfSeparator + strAdxCreateUserFileName;
                    strAdxCrapTraFile = "adcrapora";
                    break;

                case "AZUREPOOL":
                case "SQLSERVER":
                    sCmd = importSrcPath + sPfSeparator + strAdxCreateUserTraFile + "  " + SqlInternalPwd + "  " + SolHelper.GetSqlServerDbFolderPwd() + " ";
                    if (RuntimePlatform?.ToUpper() == "UNIX")
                    {
                        // On Unix, stderr and stdout are both appended to the .tra file, so output
                        // of earlier runs stays in it; Windows overwrites it with stdout only.
                        // Example: "<src>/_adxcreateuser.sh  <pwd>  <pwd>
                        // 2>><src>/_adxcreateuser.tra  1>><src>/_adxcreateuser.tra".
                        sCmd += " 2>>" + importSrcPath + sPfSeparator + strAdxCreateUserFileName + "  1>>" + importSrcPath + sPfSeparator + strAdxCreateUserFileName;
                    }
                    else
                    {
                        sCmd += " > " + importSrcPath + sPfSeparator + strAdxCreateUserFileName;
                    }
                    strAdxCrapTraFile = "adcrapss7";
                    break;

                case "POSTGRESQL":
                    sCmd = importSrcPath + sPfSeparator + strAdxCreateUserTraFile + " " + SqlInternalPwd + " " + SolHelper.GetAuroraDbFolderPwd() + " ";

                    if (RuntimePlatform?.ToUpper() == "UNIX")
                    {
                        sCmd += " 2>>" + importSrcPath + sPfSeparator + strAdxCreateUserFileName + "  1>>" + importSrcPath + sPfSeparator + strAdxCreateUserFileName;
                    }
                    else
                    {
                        sCmd += " > " + importSrcPath + sPfSeparator + strAdxCreateUserFileName;
                    }

                    strAdxCrapTraFile = "adcrappgs";
                    break;

                default:
                    TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.RunBaseImportFolderCommon)");
                    break;
            }

            // The command line carries passwords, so command debug logging is switched off only
            // for this call and switched back on afterwards.
            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = false;
            string strResult = AdxAdmSolution.AdxSadfsqCli.RunCmd(sCmd, out string outputOut, out string outputErr);
            AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = true;
            // Any stderr text counts as failure, even when RunCmd reports OK.
            if (strResult != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(outputErr))
            {
                // The command is retried only on Unix and only when stderr mentions "Permission
                // denied". The retry goes through RunUnixCmd with its sudo flag set, and its
                // result and stderr replace the first ones.
                if (RuntimePlatform?.ToUpper() == "UNIX" && outputErr.IndexOf("Permission denied") >= 0)
                {
                    TraceHelper.Warning("Error while executing " + importSrcPath + sPfSeparator + strAdxCreateUserTraFile + ": " + strResult + ". " + Config.LocalPlatformBr + outputErr);
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") .....");
                    AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = false;
                    strResult = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(sCmd, true, out outputOut, out outputErr);
                    AdxAdmSolution.AdxSadfsqCli.LogCommandDebug = true;
                }

                if (strResult != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(outputErr))
                {
                    AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
                    TraceHelper.Error("Error while executing " + importSrcPath + sPfSeparator + strAdxCreateUserTraFile + ": " + strResult + ". (LibAdm.RunBaseImportFolderCommon)" + Config.LocalPlatformBr + outputErr);
                    // supression mot de passe :
                    TraceHelper.Debug("Command: \n" + importSrcPath + sPfSeparator + strAdxCreateUserTraFile + " <hidden>");
                    return strResult;
                }

            }
            else
            {
                TraceHelper.Info("Execution of " + strAdxCreateUserTraFile + " done.");
            }
            AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
            // The schema check decides success: even a script that ran without errors fails here
            // if RunVerifSchemaBase does not return OK. On failure, both the redirected trace and
            // the tool's log under the runtime temp folder, named <tool>_<folder>.log, are dumped
            // to the trace.
            strResult = RunVerifSchemaBase(FoldernameToImport);
            if (strResult?.ToUpper() != AdxServer.CST_RESPONSE_OK)
            {
                string sAdxCreateUserTrack = importSrcPath + sPfSeparator + strAdxCreateUserFileName;
                string sRepX3runtimeTmpFileName = GetX3RuntimeTmpDir(sPfSeparator) + sPfSeparator + strAdxCrapTraFile + "_" + FoldernameToImport + ".log";
                TraceHelper.Error("Error while creating database schema for '" + FoldernameToImport + "' folder. Please check files " + sAdxCreateUserTrack + " and " + sRepX3runtimeTmpFileName + " on server. (LibAdm.RunBaseImportFolderCommon)");
                AdxAdmFileHelper admFileHelper = new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper);
                TraceHelper.Info("Read " + sAdxCreateUserTrack);
                admFileHelper.ShowFileContains(sAdxCreateUserTrack);
                TraceHelper.Info("Read " + sRepX3runtimeTmpFileName);
                admFileHelper.ShowFileContains(sRepX3runtimeTmpFileName);
                return strResult;
            }

            // When the schema already existed, the script held no creation command, so the AdxFile
            // is built here, and only when HasSqlCmd is true. Oracle has no case, so strResult
            // keeps the OK from the check.
            if (userAlreadyExists && SolHelper.HasSqlCmd())
            {
                switch (DbType?.ToUpper())
                {
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        strResult = SolHelper.CreateAdxFile(FoldernameToImport, SolHelper.GetSqlServerDbFolderPwd(), TraceHelper);
                        break;
                    case "POSTGRESQL":
                        strResult = SolHelper.CreateAdxFile(FoldernameToImport, SolHelper.GetAuroraDbFolderPwd(), TraceHelper);
                        break;
                }

                if (strResult?.ToUpper() != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("An error occured while creating AdxFile for '" + FoldernameToImport + "' folder");
                    return strResult;
                }
            }

            // Returns the literal "OK", not AdxServer.CST_RESPONSE_OK.
            return ("OK");
        }



        #endregion

        #region Création des descripteurs

        /// <summary>
        /// Produces the .srf outputs for the import source folder and returns the step's status,
        /// logging the elapsed time on success. A Unix runtime outside MultiThreadsMode runs
        /// CreateSrfFileUnix; every other case uses the uploaded PowerShell script.
        /// </summary>
        string CreateSrfFiles()
        {
            DateTime tStart = DateTime.Now;
            string importSrcPath = GetSVGFolderPath(AdxAdmSolution.AdxSadfsqCli.PfSeparator);

            // The flag holds MultiThreadsMode only to choose the path below and is not changed
            // afterwards.
            bool ProcessSrfFilesError = MultiThreadsMode;
            string sCmdFileName;
            string sCmdResult;
            string sCmdOutMsg;
            string sCmdErrMsg;
            string result;
            if (RuntimePlatform?.ToUpper() == ConfigCST.CST_UNIX && !ProcessSrfFilesError)
            {
                result = CreateSrfFileUnix(importSrcPath, out sCmdFileName, out sCmdResult, out sCmdOutMsg, out sCmdErrMsg);
                // Any stdout text is treated as a problem and logged, but result is still returned
                // unchanged, so it can be OK.
                if (result != AdxServer.CST_RESPONSE_OK || sCmdOutMsg != string.Empty)
                {
                    TraceHelper.Warning("Error while launching script " + sCmdFileName +
                                        ". " + result + " (LibAdm.CreateFolderDef)" + Config.LocalPlatformBr);
                    TraceHelper.Warning(sCmdErrMsg + Config.LocalPlatformBr);
                    TraceHelper.Warning(sCmdOutMsg + Config.LocalPlatformBr);
                    TraceHelper.Warning(sCmdResult + Config.LocalPlatformBr);
                }
                else
                {
                    DateTime tEnd = DateTime.Now;
                    TimeSpan tDiff = tEnd.Subtract(tStart);
                    TraceHelper.Info("Execution of " + sCmdFileName + " done in " + tDiff);
                }
                return result;
            }
            // ---------------------------------------------------------------
            TraceHelper.Info("Processing .srf files ... ");
            result = CreateSrfFilesPowerShell();
            if (result == AdxServer.CST_RESPONSE_OK)
            {
                DateTime tEnd = DateTime.Now;
                TimeSpan tDiff = tEnd.Subtract(tStart);
                TraceHelper.Info("Execution of PowerShell script '_adxcreatesrf.ps1' done in " + tDiff);
                return result;
            }

            TraceHelper.Error("An error occurred while processing .srf files CreateSrfFilesPowerShell: " + result);
            return result;
        }

        /// <summary>
        /// Runs the PowerShell path with the default source folder, unchanged destination extension
        /// and no extra options.
        /// </summary>
        string CreateSrfFilesPowerShell()
        {
            return CreateSrfFilesPowerShell(null, null, null);
        }

        // overideSourceFolder, overrideDestinationExt et otherOptions permettent d'overider les valeurs par défaut.
        string CreateSrfFilesPowerShell(string overideSourceFolder, string overrideDestinationExt, string otherOptions)
        {
            string sPfSeparator = AdxAdmSolution.AdxSadfsqCli.PfSeparator;
            bool bSrfErrorsExists = false;
            // Any exception during upload, run or the error-file check is logged and mapped to
            // ERR_CANT_CREATE_SRF_FILES.
            try
            {
                string CstAdxCreateSrfPs1 = "_adxcreatesrf";
                string importSrcPath = GetSVGFolderPath(sPfSeparator);
                if (!string.IsNullOrEmpty(overideSourceFolder))
                {
                    importSrcPath = overideSourceFolder;
                }
                string userTraFile = string.Concat(importSrcPath, sPfSeparator, (string.Concat(CstAdxCreateSrfPs1, "-errors.tra")));
                string userTraFilePs1 = string.Concat(importSrcPath, sPfSeparator, CstAdxCreateSrfPs1, ".ps1");

                // Both scripts are embedded resources of the assembly holding ModuleSolution. They
                // are written into the source folder, with _common.ps1 placed beside
                // _adxcreatesrf.ps1, and a failed PutFile returns at once.
                string data = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._adxcreatesrf.ps1");
                string result = AdxAdmSolution.AdxSadfsqCli.PutFile(userTraFilePs1, data);
                if (result != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Could NOT put file " + userTraFilePs1 + " (CreateSrfFilesPowerShell)");
                    return result;
                }

                string commonPs1 = importSrcPath + sPfSeparator + "_common.ps1";
                string data2 = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._common.ps1");
                result = AdxAdmSolution.AdxSadfsqCli.PutFile(commonPs1, data2);
                if (result != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Could Not put file " + commonPs1 + " (CreateSrfFilesPowerShell)");
                    return result;
                }

                TraceHelper.Info("Creation of '" + userTraFilePs1 + "', '_common.ps1' done");
                TraceHelper.Info("Executing script '" + CstAdxCreateSrfPs1 + ".ps1' on '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "'");

                string sOut, sErr;
                // Example for SQLSERVER with source /data/FOO: " -Source /data/FOO -SrcExt *.srf
                // -Type 5 -ErrorFile _adxcreatesrf-errors.tra". An unknown type yields 0, which is
                // still passed.
                int DbTypeId = GetDbTypeId();
                // Source : dossier contenant les fichiers .srf de description X3
                // SrcExt : extension que doivent avoir les fichiers contenus dans le dossier source
                // ErrorFile : nom du fichier contenant les erreurs si des erreurs surviennent lors de l'exécution du script
                string sCmd = string.Format(" -Source {0} -SrcExt *.srf -Type {1}", importSrcPath, DbTypeId)
                              + " -ErrorFile " + CstAdxCreateSrfPs1 + "-errors.tra";

                if (!string.IsNullOrEmpty(overrideDestinationExt))
                {
                    // DestExt : extension que doivent avoir les fichiers .srf dans le dossier de destination (par défaut "" elles ne changent pas, par exemple .sql pour les fichiers SQL)
                    sCmd += " -DestExt " + overrideDestinationExt;
                }
                if (!string.IsNullOrEmpty(otherOptions))
                {
                    sCmd += " " + otherOptions;
                }
                // Unix servers run the script through RunPsCoreScriptFile and, on failure, retry
                // once with the sudo flag, passing sOut and sErr by ref. Other servers run
                // RunPsScriptFile with no retry.
                if (AdxAdmSolution.AdxSadfsqCli.Platform == "UNIX")
                {
                    result = AdxAdmSolution.AdxSadfsqCli.RunPsCoreScriptFile(userTraFilePs1, sCmd, out sOut, out sErr);
                    if (result != AdxServer.CST_RESPONSE_OK)
                    {
                        if (!string.IsNullOrEmpty(sErr))
                        {
                            TraceHelper.Warning(sErr);
                        }
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmSolution.AdxSadfsqCli.GetExecutionUser() + ") .....");
                        result = AdxAdmSolution.AdxSadfsqCli.RunPsCoreScriptFile(userTraFilePs1, true, sCmd, ref sOut, ref sErr);
                    }

                }
                else
                {
                    result = AdxAdmSolution.AdxSadfsqCli.RunPsScriptFile(userTraFilePs1, sCmd, out sOut, out sErr);
                }

                if (result != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Could not launch file " + userTraFilePs1 + " : " + result + " - " + sErr + " (CreateSrfFilesPowerShell)");
                    return result;
                }
                // A successful launch is not enough: a non-empty error file in the source folder
                // turns the outcome into WNG_PROCESSING_SOME_SRF_FILES, and its content is logged
                // when it can be read. A missing or empty file leaves the result at success.
                result = AdxAdmSolution.AdxSadfsqCli.IsFileExist(userTraFile);

                if (result == AdxServer.CST_RESPONSE_OK)
                {
                    AdxAdmSolution.AdxSadfsqCli.GetFileSize(userTraFile, out ulong nSize);
                    if (nSize > 0)
                    {
                        bSrfErrorsExists = true;
                        TraceHelper.Warning("Please check file " + userTraFile + ". (CreateSrfFilesPowerShell)");
                        result = AdxAdmSolution.AdxSadfsqCli.ReadFile(userTraFile, out string text2);
                        if (result == AdxServer.CST_RESPONSE_OK) TraceHelper.Warning(text2);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceHelper.Error("Error  " + ex.Message + " - " + ex.Source + " (CreateSrfFilesPowerShell)");
                return ("ERR_CANT_CREATE_SRF_FILES");
            }
            if (bSrfErrorsExists)
            {
                TraceHelper.Warning("Warning  some srf files could Not be processed. Please import concerned table manually in application. (CreateSrfFilesPowerShell)");
                return ("WNG_PROCESSING_SOME_SRF_FILES");
            }
            return (AdxServer.CST_RESPONSE_OK);
        }
        /// <summary>
        /// Maps DbType to the -Type value: ORACLE gives 3, SQLSERVER and AZUREPOOL give 5,
        /// POSTGRESQL gives 8, and anything else, including null, gives 0.
        /// </summary>
        private int GetDbTypeId()
        {
            int iDbTypeCode = 0;

            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    iDbTypeCode = 3;
                    break;

                case "AZUREPOOL":
                case "SQLSERVER":
                    iDbTypeCode = 5;
                    break;
                case "POSTGRESQL":
                    iDbTypeCode = 8;
                    break;
            }
            return (iDbTypeCode);
        }

        #endregion
    }
}
