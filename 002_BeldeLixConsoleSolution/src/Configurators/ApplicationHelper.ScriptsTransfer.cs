/*
 * Prepares the scripts and file lists that set up an application folder on a remote application
 * server, sends them there, and configures the folder's main runtime. Each remote step goes
 * through AdxAdmSolution.AdxSadfsqCli, and RuntimePlatform chooses between Unix shell syntax and
 * Windows command syntax. Each step returns CST_RESPONSE_OK or a failure string, and the first
 * failure is returned to the caller as it stands. The listing methods write a directory listing
 * into a file on the server and copy that file into the local scripts path. The script generator
 * writes a local .sh file whose content depends on DbType, BUpdate and a schema check, and it may
 * wipe remote folders once the file is closed. ConfigureMainRuntime runs a RuntimeConfigurator in
 * a fresh local directory and turns its progress XML into a status code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class ApplicationHelper: ConfiguratorHelper
    {
        #region Private
        
        /// <summary>
        /// Builds two lists on the remote server: the *.dat names in wRepFilplat and the *.srf
        /// names in wRepFilPlatSys. Each list is written into the folder it describes and then
        /// copied into scriptsPath under the same file name. The method returns the code of the
        /// first command or copy that fails. For PostgreSQL it also attempts a *.pgs list, but that
        /// attempt never changes the returned value.
        /// </summary>
        private string GenerationScriptsApplilstFilPlatCommon(string scriptsPath, string wRepFilplat, string wRepFilPlatSys, string pfSep, SolutionHelper solutionHelper)
        {
            // The FILPLAT list name is derived from _MainFldName, while the FILPLATSYS list name
            // takes no argument.
            string filListFilFilePlat = GetFilPlatFileName(_MainFldName);
            string filListFilPlatSys = GetFilPlatSysFileName();


            TraceHelper.Info("Creation of " + filListFilFilePlat + " ");
            string strCmd = string.Empty;
            // The platform is upper-cased before the comparison, so "unix" and "Unix" also match.
            // A null RuntimePlatform makes the comparison false and selects the Windows syntax.
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                // The two-line shell command changes into the folder first, so ls prints bare
                // names and the relative output file lands inside that folder.
                strCmd = "cd " + wRepFilplat + "\n" +
                      "ls *.dat > " + filListFilFilePlat;
            }
            else
            {
                // The /b switch makes dir print bare file names, which matches what ls produces on
                // Unix.
                strCmd = "dir \"" + wRepFilplat + "\\*.dat\" /b > \"" +
                   wRepFilplat + pfSep + filListFilFilePlat;
            }
            string wResu;
            string strStd, strErr;
            wResu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strStd, out strErr);
            // Any text on stderr counts as a failure even when the command returns OK, so a
            // listing that only emits warnings still stops the method.
            if (wResu != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
            {
                TraceHelper.Error("Error while creating tables list from FILPLAT in main folder : " + wResu +
                    ". (LibAdm.GenerationScriptsApplilstFilPlatCommon)" +
                    Config.LocalPlatformBr + strErr);
                // When the error text says "File Not Found", no .dat file exists in the folder,
                // and an extra warning tells the user to export the data folder first.
                if (strErr.IndexOf("File Not Found", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    TraceHelper.Warning("No data in folder " + wRepFilplat + ". No file [" + wRepFilplat + pfSep + "*.dat] found." +
                        " You need to export the original data folder to be able to import it.");
                }
                return wResu;
            }
            TraceHelper.Info("Tables list from FILPLAT in main folder created. (LibAdm.GenerationScriptsApplilstFilPlatCommon)");

            // The remote path is joined with the server separator pfSep and the local path with
            // Config.LocalPlatformSep, because the two machines can use different separators.
            wResu = AdxAdmSolution.AdxSadfsqCli.GetFile(
                wRepFilplat + pfSep + filListFilFilePlat,
                scriptsPath + Config.LocalPlatformSep + filListFilFilePlat);
            if (wResu != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while retrieving tables list from FILPLAT in main folder : " + wResu + ". (LibAdm.GenerationScriptsApplilstFilPlatCommon)");
                return wResu;
            }

            TraceHelper.Info("Creation of " + filListFilPlatSys);
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                // This is the same listing pattern as above, applied to *.srf files in the
                // FILPLATSYS folder.
                strCmd = "cd " + wRepFilPlatSys + "\n" + "ls *.srf > " + filListFilPlatSys;
            }
            else
            {
                strCmd = "dir \"" + wRepFilPlatSys + "\\*.srf\" /b > \"" +
                wRepFilPlatSys + "\\" + filListFilPlatSys + "\"";
            }
            wResu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strStd, out strErr);
            if (wResu != Comm.Client.AdxServer.CST_RESPONSE_OK || strErr != string.Empty)
            {
                TraceHelper.Error("Error while creating tables list from FILPLATSYS in main folder: " + wResu +
                    ". (LibAdm.GenerationScriptsApplilstFilPlatCommon)" +
                    Config.LocalPlatformBr + strErr);
                return wResu;
            }
            TraceHelper.Info("Tables list from FILPLATSYS in main folder created. ");

            wResu = AdxAdmSolution.AdxSadfsqCli.GetFile(
                wRepFilPlatSys + pfSep + filListFilPlatSys,
                scriptsPath + Config.LocalPlatformSep + filListFilPlatSys);

            if (wResu != Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while retrieving tables list from FILPLATSYS in main folder (" + filListFilPlatSys + "): " + wResu + ". (LibAdm.GenerationScriptsApplilstFilPlatCommon)");
                return wResu;
            }

            // Only PostgreSQL runs this step. Its out values overwrite strCmd, wResu and the
            // streams, yet the method still returns OK afterwards.
            if (DbType?.ToUpper() == "POSTGRESQL") {
                CheckPGSFIles(scriptsPath, wRepFilplat, pfSep, out strCmd, out wResu, out strStd, out strErr);
            }

           
            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Lists *.pgs files from wRepFilplat into _lstfilplat.pgs.txt and copies that list into
        /// scriptsPath. If the first listing fails, for example because no .pgs file exists yet,
        /// the method calls GeneratePgsFiles and runs the same listing again. Failures are only
        /// logged at Debug level. The out parameters return the last command, its code and its
        /// output streams.
        /// </summary>
        private void CheckPGSFIles(string scriptsPath, string wRepFilplat, string pfSep, out string strCmd, out string wResu, out string strStd, out string strErr)
        {
            string resuFil = "_lstfilplat.pgs.txt";
            // Unlike the other lists, the output path here is absolute, so the Unix command writes
            // to the same place whatever directory the cd leaves it in.
            string fileDotPgsList = wRepFilplat + pfSep + resuFil;
            if (RuntimePlatform?.ToUpper() == "UNIX") {
                strCmd = "cd " +wRepFilplat + "\n ls *.pgs > "+ fileDotPgsList;
            } else { 
                strCmd = "dir \""+ wRepFilplat + pfSep+"*.pgs\" /b > \""+ fileDotPgsList + "\"";
            }
             wResu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strStd, out strErr);
            if (wResu != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
            {
                // The result of GeneratePgsFiles is overwritten at once by the retried listing, so
                // only the retry decides what follows.
                wResu = GeneratePgsFiles(pfSep);
                wResu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strStd, out strErr);
            }
            // This test sees either the first listing or the retry, whichever ran last.
            if (wResu == Comm.Client.AdxServer.CST_RESPONSE_OK && string.IsNullOrEmpty(strErr))
            {
                TraceHelper.Info(".pgs tables list generated: " + fileDotPgsList);
                wResu = AdxAdmSolution.AdxSadfsqCli.GetFile(fileDotPgsList, scriptsPath + Config.LocalPlatformSep + resuFil);
            }
            else
            {
                // This failure is logged at Debug level only, and the caller does not act on it.
                TraceHelper.Debug("Error while creating .pgs list from " + fileDotPgsList + ": " + wResu +
                ". (LibAdm.GenerationScriptsApplilstFilPlatCommon)" +
                Config.LocalPlatformBr + strErr);
            }
        }

        /// <summary>
        /// Generation scripts Ux
        /// </summary>
        private string GenerationScriptsAppliUnixAdxcreateX3Sh(string scriptsPath, string wRepFilplat, string adxCreateX3, string pfSep, SolutionHelper solutionHelper)
        {

            // This flag is set when the schema check reports that the user must be created. After
            // the script file is closed, it causes the remote FIL folder and the odbc/ora folder
            // to be wiped.
            bool cleanMainFolder = false;
            TraceHelper.Info("Creation of " + adxCreateX3 + ".sh. ");
            // Creates or overwrites scriptsPath/<adxCreateX3>.sh with the Codage_8859_1 encoding.
            // The using block closes the file on every return path, including the early error
            // returns that leave the script unfinished.
            using (StreamWriter sw = new StreamWriter(scriptsPath + Config.LocalPlatformSep + adxCreateX3 + ".sh", false, Codage_8859_1))
            {
                // Lines end with an explicit "\n" rather than WriteLine, so the script keeps Unix
                // line endings whatever the local platform.
                sw.Write("#!/bin/sh\n");
                sw.Write("#\n");
                // The usage comment documents the positional arguments used below. For Oracle, $1
                // is the system password, $2 the SYSDBA password and $3 the folder password. For
                // SQL Server, Azure pool and PostgreSQL, $1 is the admin password and $2 the
                // folder password. Any other DbType gets no usage line.
                switch (DbType?.ToUpper())
                {
                    case "ORACLE":
                        sw.Write("# Usage : " + adxCreateX3 + ".sh [system password] [SYS SYSDBA password] [Db Folder password]\n");
                        break;
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        sw.Write("# Usage : " + adxCreateX3 + ".sh [SQLAdmin password:" + solutionHelper.GetSqlServerLogin() + "] [Db Folder password]\n");
                        break;
                    case "POSTGRESQL":
                        sw.Write("# Usage : " + adxCreateX3 + ".sh [SQLAdmin password:" + solutionHelper.GetAuroraPostgreSQLLogin() + "] [Db Folder password]\n");
                        break;
                }
                sw.Write("#\n");
                // The script sources the runtime's .profile and exports ADXDIR so that the
                // ${ADXDIR} references written later resolve when the script runs.
                sw.Write(". " + X3RuntimeDir + "/.profile\n");
                sw.Write("export ADXDIR=" + X3RuntimeDir + ";\n");
                // In update mode no database-creation command is written, so the script holds only
                // the header, the profile lines and the trailing separators.
                if (!BUpdate)
                {
                    switch (DbType?.ToUpper())
                    {
                        case "ORACLE":
                            {

                                // The Oracle branch exports the SID and moves into the FILPLAT
                                // folder before the schema commands.
                                sw.Write("export ORACLE_SID=" + OraSid + "\n");
                                sw.Write("cd " + wRepFilplat + "\n");
                                sw.Write(" \n");
                                sw.Write("#\n");
                                sw.Write(" \n");

                                // The schema check drives three outcomes. "OK" means the
                                // tablespace exists and nothing is created. "ERR_USER_CREATION"
                                // means it must be created. Any other value aborts the method and
                                // is returned as it is.
                                string resuCmdSQLPLUS = RunVerifSchemaBase(ParentFldNameMain);

                                if (resuCmdSQLPLUS?.ToUpper() == "OK")
                                {
                                    // This class-level flag records that the database user already
                                    // exists.
                                    userAlreadyExists = true;
                                    TraceHelper.Info("Tablespace for folder " + ParentFldNameMain + " exists, it will not be created. (LibAdm.GenerationScriptsAppliUnix)");
                                    sw.Write("# Tablespace for folder " + ParentFldNameMain + " exists, it will not be created.\n");

                                }
                                else if (resuCmdSQLPLUS?.ToUpper() == "ERR_USER_CREATION")
                                {
                                    cleanMainFolder = true;
                           
                                    // The verbose setting adds the -v switch to the adcrap line.
                                    Boolean verboseModset = SolutionHelper.ValfilVerbose();

                                    // The base adcrap line is replaced by later variants.
                                    // Login/password variables add -u and -P $3, and R096 or later
                                    // also adds -o. Because the R096 check runs last, it wins over
                                    // the others. With verbose off and R096, the line reads
                                    // ".../ebin/adcrap  -u <login> -p $1 -P $3 -r F  -o F  -d 160
                                    // -i 80 F F" for folder F.
                                    string txtAdcrap =
                                        X3RuntimeDir + "/ebin/adcrap -p $1 -r " + ParentFldNameMain +
                             " -d 160 -i 80 " + ParentFldNameMain + " " + ParentFldNameMain + "\n";
                                    if (solutionHelper.HasLoginPasswordVariables())
                                    {
                                        txtAdcrap =
                                            X3RuntimeDir + "/ebin/adcrap " +
                                            (verboseModset ? "-v" : "") +
                                            " -u " + solutionHelper.GetOracleSystemLogin() +
                                            " -p $1" +
                                            " -P $3" +
                                            " -r " + ParentFldNameMain +
                                            " -d 160 -i " +
                                            "80" +
                                            " " + ParentFldNameMain + " " + ParentFldNameMain + "\n";
                                    }

                                    if (solutionHelper.RuntimeSuperiorOrEqualsToR096()){
                                         txtAdcrap =
                                            X3RuntimeDir + "/ebin/adcrap " +
                                            (verboseModset ? "-v" : "") +
                                            " -u " + solutionHelper.GetOracleSystemLogin() +
                                            " -p $1" +
                                            " -P $3" +
                                            " -r " + ParentFldNameMain +
                                            "  -o " + ParentFldNameMain +
                                            "  -d 160 -i " +
                                            "80" +
                                            " " + ParentFldNameMain + " " + ParentFldNameMain + "\n";
                                    }

                                    // From R092, the rolesora.sql call is written only as a
                                    // commented-out note, and the script runs just the adcrap
                                    // line.
                                    if (solutionHelper.RuntimeSuperiorOrEqualsToR092())
                                    {
                                        sw.Write("#\n");
                                        sw.Write("# Note: Execution of rolesOra.sql has been moved in scripts launch_ORASID_5.sh and cr5_base_ORASID.sql \n");
                                        sw.Write("# sqlplus \"" + solutionHelper.GetOracleInternalLogin() + "/$2 as sysdba\" @${ADXDIR}/ebin/rolesora.sql " + ParentFldNameMain + "\n");
                                        sw.Write("#\n");
                                        sw.Write("\n");

                                        sw.Write(txtAdcrap);
                                    }
                                    else
                                    {
                                        // Before R092, when ebin/rolesora.sql is missing on the
                                        // server, the script runs a roles.sql from the runtime
                                        // temp folder. That roles.sql is generated here by
                                        // Create_ADX_SYSRoles, and a generation failure aborts the
                                        // method with its code.
                                        if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(X3RuntimeDir + "/ebin/rolesora.sql") != Comm.Client.AdxServer.CST_RESPONSE_OK)
                                        {
                                            sw.Write("sqlplus \"" + solutionHelper.GetOracleInternalLogin() + "/$2 as sysdba\"  @" + GetX3RuntimeTmpDir(pfSep) + pfSep + "roles.sql \n");                                           
                                            sw.Write("\n");
                                            sw.Write(txtAdcrap);
                                            string résuInit = Create_ADX_SYSRoles(GetX3RuntimeTmpDir(pfSep) + pfSep + "roles.sql");
                                            if (résuInit != Comm.Client.AdxServer.CST_RESPONSE_OK)
                                            {
                                                TraceHelper.Error("Error in creation database roles" + résuInit + ". (LibAdm.GenerationScriptsAppliUnix)" + Config.LocalPlatformBr);
                                                return résuInit;
                                            }
                                        }
                                        else
                                        {
                                            // When the server has ebin/rolesora.sql, the script
                                            // runs it as SYSDBA with the folder name as its
                                            // argument.
                                            sw.Write("sqlplus \"" + solutionHelper.GetOracleInternalLogin() + "/$2 as sysdba\" @${ADXDIR}/ebin/rolesora.sql " + ParentFldNameMain + "\n");
                                            sw.Write("\n");
                                            sw.Write(txtAdcrap);
                                        }
                                    }
                                    TraceHelper.Info("Tablespace for folder " + ParentFldNameMain + " will be created. (LibAdm.GenerationScriptsAppliUnix)");
                                }
                                else
                                {
                                    TraceHelper.Error("Error while detecting tablespace existence for folder " + ParentFldNameMain + " : " + resuCmdSQLPLUS + ". (LibAdm.GenerationScriptsAppliUnix)");
                                    return resuCmdSQLPLUS;
                                }
                                break;
                            }
                        case "AZUREPOOL":
                        case "SQLSERVER":
                            {
                               

                                // DB_SERVERNAME and DB_NAM are exported only when an instance
                                // string is configured.
                                string dbSqlInstance = solutionHelper.GetSqlInstanceString();
                                if (!string.IsNullOrEmpty(dbSqlInstance))
                                {
                                    sw.Write("export DB_SERVERNAME=" + dbSqlInstance + "\n");
                                    sw.Write("export DB_NAM=${DB_SERVERNAME}\n");
                                }

                                // The data source name is read from runtime.odbc.dblink in the
                                // runtime component XML and falls back to X3RuntimeName. A null
                                // XML document also leads to the fallback, and when both values
                                // are empty no DATASOURCE line is written.
                                string dsn = XmlComposantRuntime?.SelectSingleNode(
                                     "/module/runtime.odbc.dblink")?.InnerText;
                                if (string.IsNullOrEmpty(dsn))
                                {
                                    dsn = X3RuntimeName;
                                }
                                if (!string.IsNullOrEmpty(dsn))
                                {
                                    sw.Write("export DATASOURCE=" + dsn + "\n");
                                }

                                sw.Write("export DOSS_REF=" + ParentFldNameMain + "\n");
                                sw.Write("cd " + wRepFilplat + "\n");

                                sw.Write(" \n");
                                sw.Write("#\n");
                                sw.Write(" \n");


                                string resuCmdSQLCMD = RunVerifSchemaBase(ParentFldNameMain);
                                // This branch compares the result with CST_RESPONSE_OK after
                                // upper-casing, whereas the Oracle branch compares it with the
                                // literal "OK".
                                if (resuCmdSQLCMD?.ToUpper() == Comm.Client.AdxServer.CST_RESPONSE_OK)
                                {
                                    userAlreadyExists = true;
                                    TraceHelper.Info("Tablespace for folder " + ParentFldNameMain + " exists, it will NOT be created. (LibAdm.GenerationScriptsAppliUnix)");
                                    sw.Write("# Tablespace for folder " + ParentFldNameMain + " exists, it will not be created.\n");

                                }
                                else if (resuCmdSQLCMD?.ToUpper() == "ERR_USER_CREATION")
                                {
                                    cleanMainFolder = true;
                                    // The base adcrapss7 line takes the database name (-s), the
                                    // SQL admin login, $1 and $2 as passwords, and the folder name
                                    // as -o, as -r and twice as positional arguments.
                                    string txtAdcrapss7 = X3RuntimeDir + "/ebin/adcrapss7 -o " + ParentFldNameMain +
                             " -s " + DatabaseName + " ";
                                    txtAdcrapss7 = txtAdcrapss7 +
                                     " -u " + solutionHelper.GetSqlServerLogin() + " -p $1" +
                                     " -P $2" +
                                     " -r " + ParentFldNameMain +
                                     "  -d 160 -i " +
                                     "80" +
                                     " " + ParentFldNameMain + " " + ParentFldNameMain + "\n";

                                    // Azure pool yields "-c YES" and SQL Server "-c NO". This
                                    // value appears only in the R095 form of the command.
                                    string useIntegratedSecurity = (DbType?.ToUpper() == "AZUREPOOL") ? "YES" : "NO";
                                    // From R095 the line is rebuilt with -x NO, -t <DbType> and
                                    // -c, and the two trailing positional folder names are
                                    // dropped.
                                    if (solutionHelper.RuntimeSuperiorOrEqualsToR095())
                                    {
                                        txtAdcrapss7 = X3RuntimeDir + "/ebin/adcrapss7 -o " + ParentFldNameMain +
                            " -s " + DatabaseName + " ";
                                        txtAdcrapss7 = txtAdcrapss7 +
                                        " -u " + solutionHelper.GetSqlServerLogin() + " -p $1" +
                                        " -P $2" +
                                        " -r " + ParentFldNameMain +
                                        " -x NO " +
                                        " -d 160 -i " +
                                        "80" +
                                        "  -t " + DbType?.ToUpper() +
                                         " -c " + useIntegratedSecurity +
                                        " \n";
                                    }
                                    sw.Write(txtAdcrapss7);
                                    TraceHelper.Info("Tablespace for folder " + ParentFldNameMain + " will be created. (LibAdm.GenerationScriptsAppliUnix)");
                                }
                                else
                                {
                                    TraceHelper.Error("Error while detecting tablespace existence for folder " + ParentFldNameMain + " : " + resuCmdSQLCMD + ". (LibAdm.GenerationScriptsAppliUnix)");
                                    return resuCmdSQLCMD;
                                }
                                break;
                            }
                        case "POSTGRESQL":
                            {
                                // The PostgreSQL branch exports the server and data source the
                                // same way as SQL Server, using the PSQL connection string.
                                string dbsqlCmd = solutionHelper.GetPSQLString();
                                if (!string.IsNullOrEmpty(dbsqlCmd))
                                {
                                    sw.Write("export DB_SERVERNAME=" + dbsqlCmd + "\n");
                                    sw.Write("export DB_NAM=${DB_SERVERNAME}\n");
                                }
                                string dsn = XmlComposantRuntime?.SelectSingleNode(
                                     "/module/runtime.odbc.dblink")?.InnerText;
                                if (string.IsNullOrEmpty(dsn))
                                {
                                    dsn = X3RuntimeName;
                                }
                                if (!string.IsNullOrEmpty(dsn))
                                {
                                    sw.Write("export DATASOURCE=" + dsn + "\n");
                                }

                                sw.Write("export DOSS_REF=" + ParentFldNameMain + "\n");
                                sw.Write("cd " + wRepFilplat + "\n");

                                sw.Write(" \n");
                                sw.Write("# \n");
                                sw.Write(" \n");

                                string resuCmdSQLCMD = RunVerifSchemaBase(ParentFldNameMain);
                                if (resuCmdSQLCMD?.ToUpper() == Comm.Client.AdxServer.CST_RESPONSE_OK)
                                {
                                    userAlreadyExists = true;
                                    TraceHelper.Info("Roles for folder " + ParentFldNameMain + " exists, it will not be created. (LibAdm.GenerationScriptsAppliUnix)");
                                    sw.Write("# Roles for folder " + ParentFldNameMain + " exists, it will not be created.\n");

                                }
                                else
                                {
                                    // Unlike the other two databases, any result other than OK
                                    // still writes the adcrappgs line. Only ERR_USER_CREATION
                                    // triggers the folder cleanup, and other results are only
                                    // logged.
                                    if (resuCmdSQLCMD?.ToUpper() == "ERR_USER_CREATION")
                                    {
                                        cleanMainFolder = true;
                                    }
                                    else
                                    {
                                        TraceHelper.Error("An error occurred while launching Schema verification "+ resuCmdSQLCMD + " (RunVerifSchemaBase(" + ParentFldNameMain + "))");
                                    }

                                    // For database D, login L and folder F the result is
                                    // ".../ebin/adcrappgs  -s D  -u L  -p $1  -P $2  -r F  -o F
                                    // F".
                                    string txtAdcrappsql = X3RuntimeDir + "/ebin/adcrappgs ";
                                    txtAdcrappsql = txtAdcrappsql + " -s " + DatabaseName + " ";
                                    txtAdcrappsql = txtAdcrappsql + " -u " + solutionHelper.GetAuroraPostgreSQLLogin() + " ";
                                    txtAdcrappsql += " -p $1 ";
                                    txtAdcrappsql += " -P $2 ";
                                    txtAdcrappsql = txtAdcrappsql + " -r " + ParentFldNameMain + " ";
                                    txtAdcrappsql = txtAdcrappsql + " -o " + ParentFldNameMain;
                                    txtAdcrappsql = txtAdcrappsql + " " + ParentFldNameMain;
                                    txtAdcrappsql += "\n";

                                    sw.Write(txtAdcrappsql);
                                    TraceHelper.Info("Roles for folder " + ParentFldNameMain + " will be created. (LibAdm.GenerationScriptsAppliUnix)");
                                }
                                break;
                            }
                    }

                }
                sw.Write(" \n");
                sw.Write("# \n");
                sw.Write(" \n");
            }
            TraceHelper.Info("Creation of '" + adxCreateX3 + ".sh' done. ");

            // Cleanup runs only after the script is closed. It empties the main folder's FIL
            // directory first and then the folder's directory under RemoteFoldersDir, and it stops
            // at the first failure.
            if (cleanMainFolder)
            {
                string strResu = CleanUpFILDirectoryCommon(pfSep, RemoteMainFolderdDir);
                if (strResu != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    return strResu;
                }

                strResu = CleanUpAdxOdbcAdxOraCommon(pfSep, RemoteFoldersDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + ParentFldNameMain + AdxAdmSolution.AdxSadfsqCli.PfSeparator);
                if (strResu != Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    return strResu;
                }
            }
            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }
        /// <summary>
        /// Deletes and recreates remoteFolder/FIL as an empty directory, retrying once. Returns OK
        /// only if the command, or its retry, reports OK with nothing on stderr; otherwise it
        /// returns CST_RESPONSE_NOK, or the first call's code if that was OK with stderr text and
        /// the retry is not reached.
        /// </summary>
        private string CleanUpFILDirectoryCommon(string plSep, string remoteFolder)
        {
            string folder;
            // A trailing separator is added when missing, so "/x3/F" with "/" becomes "/x3/F/FIL".
            if (!remoteFolder.EndsWith(plSep))
            {
                remoteFolder = remoteFolder + plSep;
            }
            

            folder = remoteFolder + "FIL";

            string strCmdClean;
            // Unix uses rm -rf followed by mkdir. Windows uses rmdir /S /Q followed by mkdir, with
            // \r\n line endings.
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                strCmdClean = "rm -rf " + folder + "\n";
                strCmdClean = strCmdClean + "mkdir " + folder + "\n";
            }
            else
            {
                strCmdClean = "rmdir /S /Q \"" + folder + "\"\r\n";
                strCmdClean = strCmdClean + "mkdir \"" + folder + "\"\r\n";
            }
            string resu = string.Empty;
            string strStd;
            string strErr;
            resu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmdClean, out strStd, out strErr);
            // On Unix with a non-root execution user, the retry goes through RunUnixCmd with its
            // flag set to true, which the log describes as running as sudoer. Otherwise the
            // identical command is simply run again.
            if (resu != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
            {                 
                if (RuntimePlatform?.ToUpper() == "UNIX"
                    && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                {
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser()+")...");
                    resu = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(strCmdClean, true, out strStd, out strErr);
                }
                else
                {
                    TraceHelper.Warning("Error while deleting and creating directory \"" + folder + "\" " + resu +
                        ". Retrying... " +
                        Config.LocalPlatformBr + strErr);
                    resu = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmdClean, out strStd, out strErr);
                }
                // If the retry still fails, any result code is normalised to CST_RESPONSE_NOK
                // before it is returned.
                if (resu != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
                {
                    TraceHelper.Error("Could not initialize directory \"" + folder +
                        "\": " + resu +
                        ". (LibAdm.CleanUpFILDirectoryCommon)" + Config.LocalPlatformBr + strErr.Replace("\n", "\r\n"));
                    resu = Comm.Client.AdxServer.CST_RESPONSE_NOK;
                }
            }
            // The success message is logged only when the final code is OK and stderr is empty.
            if (resu == Comm.Client.AdxServer.CST_RESPONSE_OK && string.IsNullOrEmpty(strErr))
            {
                TraceHelper.Info("Directory '" + folder + "' initialized. (LibAdm.CleanUpFILDirectoryCommon)");
            }
            return resu;
        }

        /// <summary>
        ///env file 
        /// </summary>
        private string TransferScriptsApplication()
        {
            // The generated files are read from the local temporary script folder.
            string pLocalTempScriptPath = GetLocalTempScriptPath(false);
            string resu;

            // X3APPLI.ini is always sent to the main folder first, and a failure here ends the
            // method.
            string wFILCAN = RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3APPLI.ini";

            string wResuCopyFile = AdxAdmSolution.AdxSadfsqCli.CopyFile(pLocalTempScriptPath + Config.LocalPlatformSep + "X3APPLI.ini", wFILCAN);
            if (wResuCopyFile == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("File '" + wFILCAN + "' sent on application server '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "'.");
            }
            else
            {
                TraceHelper.Error("Error when sending file '" + wFILCAN + "' on application server " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ": " + wResuCopyFile + ". (LibAdm.TransferScriptsApplication)");
                return wResuCopyFile;
            }

            // During creation (BValfil without BUpdate), the creation script is sent and its
            // result is returned, so X3.new is not sent. During an update, the local x3.new is
            // sent as X3.new. Otherwise only the ini file is sent.
            if (BValfil && !BUpdate)
            {
                string nCreateX3 = GetCreateUserScriptName(ParentFldNameMain);
                resu = TransferCreateX3File(pLocalTempScriptPath, nCreateX3);
                return resu;
            }
            if (BUpdate)
            {
                resu = AdxAdmSolution.AdxSadfsqCli.CopyFile(
                    pLocalTempScriptPath + Config.LocalPlatformSep + "x3.new",
                    RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "X3.new");
                if (resu == Comm.Client.AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Info("File 'X3.new' sent on application server '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "'.");
                }
                else
                {
                    TraceHelper.Error("Error when sending file 'X3.new' on application server '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "': " + resu + ". (LibAdm.TransferScriptsApplication)");
                    return resu;
                }
            }
            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Sends the creation script to the FILPLAT folder of the main folder. The name gets .sh on
        /// Unix and .bat elsewhere, on both the local and the remote side. For example, adxCreateX3
        /// "N" on Unix copies scriptsPath/N.sh to .../FILPLAT/N.sh.
        /// </summary>
        private string TransferCreateX3File(string scriptsPath, string adxCreateX3)
        {
            string remoteCreationFPath = RemoteMainFolderdDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "FILPLAT" +
                                        AdxAdmSolution.AdxSadfsqCli.PfSeparator + adxCreateX3;
            remoteCreationFPath += (RuntimePlatform?.ToUpper() == "UNIX" ? ".sh" : ".bat");
            string localFilePath = adxCreateX3 + (RuntimePlatform?.ToUpper() == "UNIX" ? ".sh" : ".bat");

            string wResuCopyFile = AdxAdmSolution.AdxSadfsqCli.CopyFile(scriptsPath + Config.LocalPlatformSep + localFilePath, remoteCreationFPath);

            if (wResuCopyFile == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("File '" + remoteCreationFPath + "' sent on application server '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "'.");
                // On Unix the copied script is made executable with chmod 755, and any stderr
                // output counts as a failure.
                if (RuntimePlatform?.ToUpper() == "UNIX")
                {
                    string strCmd = "chmod 755 " + remoteCreationFPath;
                    string strStd, strErr;
                    wResuCopyFile = AdxAdmSolution.AdxSadfsqCli.RunCmd(strCmd, out strStd, out strErr);
                    if (wResuCopyFile != Comm.Client.AdxServer.CST_RESPONSE_OK
                        || strErr != string.Empty)
                    {
                        TraceHelper.Error("Error while granting rights on file '" + remoteCreationFPath + "' : " + wResuCopyFile + ". (LibAdm.TransferScriptsApplication)" + Config.LocalPlatformBr + strErr);
                        return wResuCopyFile;
                    }
                }
            }
            else
            {
                TraceHelper.Error("Error when sending file '" + remoteCreationFPath + "' on application server '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "': " + wResuCopyFile + ". (LibAdm.TransferScriptsApplication)");
                return wResuCopyFile;
            }
            return Comm.Client.AdxServer.CST_RESPONSE_OK;
        }


        private string ConfigureMainRuntime()
        {
            RuntimeConfigurator module;
            // The local working folder is <temp>/Components/<RuntimeServer>_<X3RuntimeName>_MAIN,
            // and it is deleted and recreated so every run starts empty.
            string wRepSource = BeldeLix.Console.Resources.ResourceHelper.GetTempDirectory(Cfg) + Config.LocalPlatformSep + "Components" + Config.LocalPlatformSep + RuntimeServer + "_" + X3RuntimeName + "_MAIN";
            try
            {
                if (!Directory.Exists(wRepSource))
                {
                    Directory.CreateDirectory(wRepSource);
                }
                else
                {
                    TraceHelper.Debug("Delete " + wRepSource);
                    Directory.Delete(wRepSource, true);
                    Directory.CreateDirectory(wRepSource);
                }

                // "/MAIN" is the only argument passed to the configurator.
                string strRepArg = "/MAIN";
                string[] tblArg = { strRepArg };
                try
                {
                    module = new RuntimeConfigurator(AdxSolution, XmlComposantRuntime, XmlComposantApplication, tblArg, Ctrl, Cfg);
                    // The configurator's trace events are forwarded to MonitorRuntimeTrace.
                    module.ConfiguratorTrace.TraceWrited += new EventTraceWriteHandler(MonitorRuntimeTrace);
                    TraceHelper.Info("Launching preparation runtime configuration  ...");
                    List<string> prelaunchArmgs = new List<string>() { "non-interactive" };
                    // The pre-action runs in non-interactive mode. If it returns false, the method
                    // returns a separate error code and the configurator itself is never launched.
                    if (!module.LaunchPreAction(prelaunchArmgs))
                    {
                        return "ERR_ON_MAIN_RUNTIME_PREACTION";
                    }

                    TraceHelper.Info("Launching main runtime configuration... (LibAdm.ConfigureMainRuntime)");
                    module.LaunchConfigurator();
                }
                catch (Exception)
                {
                    TraceHelper.Error("Error while launching main runtime configuration. (LibAdm.ConfigureMainRuntime)");
                    return "ERR_ON_MAIN_RUNTIME_INSTALL";
                }
                // Step statuses are folded into one marker that starts as "[End]". A status of ko,
                // wait, run or any unknown value clears it, "warn" sets it to "[Warning]", and
                // "ok" leaves it unchanged. Later steps overwrite earlier ones, so ok, ko, warn
                // ends as Warning while ok, warn, ko ends as Error.
                string strReturn = "[End]";
                foreach (XmlNode xmlCur
                    in module.XmlProgress.SelectNodes("/progress/step/status"))
                {
                    // A null status text becomes empty, which falls into the unknown branch and
                    // counts as an error.
                    string strTmp = (xmlCur.InnerText ?? string.Empty).Trim();
                    if (strTmp.Equals("ko", StringComparison.OrdinalIgnoreCase)
                        || strTmp.Equals("wait", StringComparison.OrdinalIgnoreCase)
                        || strTmp.Equals("run", StringComparison.OrdinalIgnoreCase))
                    {
                        strReturn = string.Empty;
                    }
                    else if (strTmp.Equals("warn", StringComparison.OrdinalIgnoreCase))
                    {
                        strReturn = "[Warning]";
                    }
                    else if (!strTmp.Equals("ok", StringComparison.OrdinalIgnoreCase))
                    {
                        strReturn = string.Empty;
                        TraceHelper.Error("Unknown status : \"" + xmlCur.InnerText +
                            "\" (LibAdm.ConfigureMainRuntime)");
                    }
                }
                // The marker stays "[End]" only when every status is ok or when there are no
                // status nodes at all.
                if (strReturn.IndexOf("[End]") != -1)
                {
                    TraceHelper.Info("Main runtime configuration done. (LibAdm.ConfigureMainRuntime)");
                    TraceHelper.Info("---------------------------------------------------------------------");
                    TraceHelper.Info("Runtime setup finished with status : Ok");
                    TraceHelper.Info("---------------------------------------------------------------------");
                    return "OK";
                }
                else if (strReturn.IndexOf("[Warning]") != -1)
                {
                    TraceHelper.Warning("Warning while configurating main runtime. (LibAdm.ConfigureMainRuntime)");
                    TraceHelper.Info("---------------------------------------------------------------------");
                    TraceHelper.Info("Runtime setup finished with status : Warning");
                    TraceHelper.Info("---------------------------------------------------------------------");
                    return "WNG_ON_MAIN_RUNTIME_INSTALL";
                }
                else
                {
                    TraceHelper.Error("Error while configurating main runtime. (LibAdm.ConfigureMainRuntime)");
                    TraceHelper.Info("---------------------------------------------------------------------");
                    TraceHelper.Info("Runtime setup finished with status : Error");
                    TraceHelper.Info("---------------------------------------------------------------------");
                    return "ERR_ON_MAIN_RUNTIME_INSTALL";
                }
            }
            catch (Exception e)
            {
                // The outer catch also covers failures while recreating the working folder and
                // while reading the progress XML.
                TraceHelper.Error("Error : " + e.Message + " (LibAdm.ConfigureMainRuntime)");
                return "ERR_ON_MAIN_RUNTIME_INSTALL";
            }
        }

        #endregion Private
    }
}
