/*
 * Builds the shell environment scripts for the runtime server: a Windows env.bat, and a Unix
 * "profile" in one of three variants for Oracle, SQL Server or PostgreSQL. Each generator writes
 * the script into a local temporary folder with the Codage_8859_1 encoding, closes it, then hands
 * it to the remote file client (CopyFile or CopyProfileToRemoteUnix) and returns that transfer's
 * result string. Every generator reads the shared instance state (Cfg, XmlComposantRuntime,
 * AdxSolution, DbType, DbHome, X3RuntimeDir and so on). GenerateProfileUnixOracle also writes
 * DatabaseMajorVersion and DatabaseMinorVersion from the sqlplus banner, and other generators emit
 * DBVER from whatever DatabaseMajorVersion holds when they run. The Unix generators return
 * "ERR_SGBD_CLIENT_VERSION" and copy nothing when the database client probe fails.
 */
namespace BeldeLix.Console.Solution.Configurators
{
    using System;
    using BeldeLix.Console.Comm;
    using BeldeLix.Console.Comm.Client;
    using BeldeLix.Console.Resources.Configuration;

    /// <summary>
    /// Some helper methods to manage Runtime server
    /// </summary>
    public partial class RuntimeHelper : ConfiguratorHelper
    {
        /// <summary>
        /// Génère un script NT
        /// </summary>
        /// <returns>Retour HTTP</returns>
        private string GenerateEnvNT()
        {
            // Staging folder on the local machine; env.bat is written here first and only then
            // pushed to the runtime's bin folder by CopyFile below.
            string localTmpFile = GetLocalTempScriptPath();

            // The helper supplies the tool paths and instance or server strings used by the SQL
            // Server and PostgreSQL branches; the Oracle branch does not use it.
            BeldeLix.Console.Comm.SolutionHelper solutionHelper = new BeldeLix.Console.Comm.SolutionHelper(this.AdxSolution, this.XmlComposantRuntime, this.Cfg);

            string adxServerDir = this.X3RuntimeDir;
            string dbHome = this.DbHome;

            // With append set to false, any earlier env.bat in the staging folder is overwritten.
            // The using block closes and flushes the file before CopyFile reads it.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(localTmpFile + Config.LocalPlatformSep + "env.bat", false, Codage_8859_1))
            {
                file.WriteLine("@echo off");

                // When Config.GDEBUG is set, the generated script switches the console code page
                // to 65001 (UTF-8) before anything else runs.
                if (Config.GDEBUG)
                {
                    file.WriteLine("REM Change CHCP to UTF-8");
                    file.WriteLine("chcp 65001");
                }

                // ADXDIR must come first because later lines refer to %ADXDIR% (TMPDIR, REP_TMP,
                // REP_RUN).
                file.WriteLine("SET ADXDIR=" + adxServerDir);
                file.WriteLine(string.Empty);
                file.WriteLine("REM Put your local stuff in file %ADXDIR%\\bin\\local_env.bat");
                // local_env.bat is called before the generated SET lines, so any variable it sets
                // that is also set below ends up with the generated value.
                file.WriteLine("IF EXIST " + adxServerDir + "\\bin\\local_env.bat CALL " + adxServerDir + "\\bin\\local_env.bat");
                file.WriteLine(string.Empty);
                file.WriteLine("SET ADXGEN=TRUE");

                ////  config.runtimeX.configuration.runtime.adxsdc
                string runtimeUseSdcKey = this.Cfg.GetModuleParameter(CST_MODULE_RUNTIME_USEADXSDC_ENABLED_KEY);

                // protect cast
                if (Comm.Strings.UCase(this.X3RuntimeType) == "FULL" && this.Cfg.ContainsKey(runtimeUseSdcKey))
                {
                    // The value is trimmed and upper-cased, so " true " or "On" enable ADXSDC,
                    // while "1", "yes" or any other text writes nothing. The line is only
                    // considered for a FULL runtime, compared case-insensitively.
                    string runtimeUseSdcIsActive = this.Cfg.GetValue(runtimeUseSdcKey).Trim().ToUpper();

                    if (runtimeUseSdcIsActive == "TRUE" || runtimeUseSdcIsActive == "ON")
                    {
                        file.WriteLine("SET ADXSDC=1");
                    }
                }

                ////  config.runtimeX.configuration.runtime.adxnoar
                string runtimeUseadxnoarKey = this.Cfg.GetModuleParameter(CST_MODULE_RUNTIME_ADXNOAR_ENABLED_KEY);

                // Disable target connection test
                // protect cast
                if (this.Cfg.ContainsKey(runtimeUseadxnoarKey))
                {
                    // Same TRUE/ON rule as ADXSDC, but ADXNOAR does not depend on the runtime
                    // type.
                    string runtimeUseadxnoarIsActive = this.Cfg.GetValue(runtimeUseadxnoarKey).Trim().ToUpper();

                    if (runtimeUseadxnoarIsActive == "TRUE" || runtimeUseadxnoarIsActive == "ON")
                    {
                        file.WriteLine("SET ADXNOAR=1");
                    }
                }

                // Lookup order: the runtime module's XML node text, then the default main runtime
                // component setting. The result is null when both are missing or the XML document
                // itself is null.
                string powershellPath = this.XmlComposantRuntime?.SelectSingleNode("/module/runtime.powershell.path")?.InnerText ?? this.AdxSolution.DefaultMainRuntimeComponent?.GetStringValue("runtime.powershell.path");

                string exePwshPath = powershellPath;
                string powershellRootPath = null;
                // The check uses a case-sensitive IndexOf, while the cut uses a case-insensitive
                // LastIndexOf. For example, C:\Tools\PowerShell\7\pwsh.exe gives the root
                // C:\Tools\PowerShell\7\, which is added to PATH below. A path such as
                // powershell.exe, or one spelled PWSH.EXE, adds nothing to PATH.
                if (!string.IsNullOrEmpty(exePwshPath) && exePwshPath.IndexOf("pwsh") >= 0)
                {
                    powershellRootPath = exePwshPath.Substring(0, exePwshPath.LastIndexOf("pwsh", StringComparison.InvariantCultureIgnoreCase));
                }

                // Repertoire temporaire
                if (!string.IsNullOrEmpty(this.GetX3RuntimeTmpDir("/")))
                {
                    // A non-empty runtime tmp dir is written as returned by
                    // GetX3RuntimeTmpDir("/"); otherwise the script falls back to the tmp folder
                    // under ADXDIR. REP_TMP below follows the same rule.
                    file.WriteLine("SET TMPDIR=" + this.GetX3RuntimeTmpDir("/"));
                }
                else
                {
                    file.WriteLine("SET TMPDIR=%ADXDIR%\\tmp");
                }

                file.WriteLine("SET SHELL=%SystemRoot%\\System32\\CMD.exe");

                file.WriteLine(string.Empty);

                // Variables NT Service
                file.WriteLine("SET AE_SERVICE=" + this.X3RuntimePort);
                // Service variables: the port and name come from the runtime settings, and the
                // destination and script format are fixed.
                file.WriteLine("SET AE_SERVICE_NAME=" + this.X3RuntimeName);
                file.WriteLine("SET AE_SERVICE_DEST=%windir%\\System32\\");
                file.WriteLine("SET AE_SERVICE_FORMAT=ADXD.bat");

                file.WriteLine(string.Empty);

                // STUSIZE is written only for runtime versions that RuntimeV6 accepts.
                if (this.RuntimeV6(this.RuntimeVersion))
                {
                    file.WriteLine("SET STUSIZE=3");
                }

                file.WriteLine("SET NLS_SORT=BINARY");

                if (Comm.Strings.UCase(this.X3RuntimeType) == "FULL")
                {
                    // In a batch file, "SET ADXHSD=" with no value removes the variable. For a
                    // FULL runtime this clears any ADXHSD inherited from the parent environment or
                    // from local_env.bat.
                    file.WriteLine("SET ADXHSD=");
                }

                // DOSS_REF comes from the application type mapping in GetRootFolder. DBVER is the
                // current DatabaseMajorVersion, which in this file is assigned only by
                // GenerateProfileUnixOracle.
                file.WriteLine("SET DOSS_REF=" + this.GetRootFolder());
                file.WriteLine("SET DBVER=" + this.DatabaseMajorVersion);
                if (!string.IsNullOrEmpty(this.GetX3RuntimeTmpDir("/")))
                {
                    file.WriteLine("SET REP_TMP=" + this.GetX3RuntimeTmpDir("/"));
                }
                else
                {
                    file.WriteLine("SET REP_TMP=%ADXDIR%\\tmp");
                }

                // DbType is compared upper-cased. Any type other than the four listed writes no
                // database section, and PATH is left unchanged.
                switch (Strings.UCase(this.DbType))
                {
                    case "ORACLE":
                        // Put sid
                        file.WriteLine("SET PATH=" + dbHome + "\\bin;" + adxServerDir + "\\bin;" + adxServerDir + "\\ebin;" + adxServerDir + "\\lib;" + (string.IsNullOrEmpty(powershellRootPath) ? string.Empty : powershellRootPath + ";") + "%PATH%");
                        // The Oracle branch puts the client bin folder ahead of the runtime
                        // folders in PATH, then writes the SID and the data path from the database
                        // component.
                        file.WriteLine("SET ORACLE_SID=" + this.OraSid);
                        file.WriteLine("SET DATA_PATH=" + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirdat"));

                        // For BNTiers, LOCAL carries the ODBC or dblink name and TNS_ADMIN points
                        // at the runtime folder. Otherwise LOCAL is set to an empty value, which
                        // clears it.
                        if (this.BNTiers)
                        {
                            // Dblink ODBC name
                            file.WriteLine("SET LOCAL=" + this.DbLinkODBCName);
                            file.WriteLine("SET TNS_ADMIN=" + adxServerDir);
                        }
                        else
                        {
                            file.WriteLine("SET LOCAL=");
                        }

                        // Easy-connect form: DbServer "db1", OraPort "1521" and OraSid "SID1" give
                        // CONNECTSTR=//db1:1521/SID1.
                        if (this.BNTiers)
                        {
                            // Connection string for multi-database
                            file.WriteLine("SET CONNECTSTR=//" + this.DbServer + ":" + this.OraPort + "/" + this.OraSid);
                        }

                        // The separator follows the database server's platform, not the runtime's:
                        // "/" when DbPlatform is UNIX in any case, and a backslash otherwise.
                        if (Strings.UCase(this.DbPlatform) == "UNIX")
                        {
                            file.WriteLine("SET DBSEP_PATH=/");
                        }
                        else
                        {
                            file.WriteLine("SET DBSEP_PATH=\\");
                        }

                        // Variables Oracle
                        file.WriteLine("SET ORACLE_HOME=" + dbHome);
                        // cmd treats SET and set alike, so the lower-case keyword has the same
                        // effect.
                        file.WriteLine("set NLS_LANG=AMERICAN_AMERICA.AL32UTF8");
                        file.WriteLine("SET EXE_SQL=\"" + dbHome + "\\bin\\sqlplus\"");

                        // Add Oracle paths
                        file.WriteLine("SET DATA_PATH=" + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirdat"));
                        file.WriteLine("SET INDEX_PATH=" + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradiridx"));

                        // DB_NAM is only for SQlServer type
                        file.WriteLine("SET MAX_SIZE=8191");
                        break;
                    // AZUREPOOL shares the SQL Server branch but skips the EXE_OSQL line, which
                    // the check below limits to SQLSERVER.
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        // The tools directory feeds both the PATH entry and SQLS7_SQLCMD, so both
                        // point at the same client tools.
                        string odbcToolsDirectory = solutionHelper.GetOdbcToolsDirectory();
                        file.WriteLine("SET PATH=" + dbHome + "\\binn;" + odbcToolsDirectory + "\\binn;" + adxServerDir + "\\bin;" + adxServerDir + "\\ebin;" + adxServerDir + "\\lib;" + (string.IsNullOrEmpty(powershellRootPath) ? string.Empty : powershellRootPath + ";") + "%PATH%");
                        file.WriteLine("SET DATASOURCE=" + this.DbLinkODBCName);
                        file.WriteLine("SET SQLS7_SID=" + this.SqlBase);
                        file.WriteLine("SET SQLS7_OSQL=" + dbHome);
                        file.WriteLine("SET SQLS7_SQLCMD=" + odbcToolsDirectory);
                        // CONNECTSTR is the helper's instance string, then "#", then the database
                        // name in SqlBase.
                        string sqlInstanceString = "SET CONNECTSTR=" + solutionHelper.GetSqlInstanceString(this.DbServer, this.SqlInstance, false) + "#" + this.SqlBase;
                        file.WriteLine(sqlInstanceString);

                        // CONNECTSTR_OPTIONS is added only when the helper reports runtime R096 or
                        // later. WriteValueToEnvironmentFile formats the line.
                        if (solutionHelper.RuntimeSuperiorOrEqualsToR096())
                        {
                            this.WriteValueToEnvironmentFile("CONNECTSTR_OPTIONS", this.GetConnectStrOptions(false), file);
                        }

                        // EXE_OSQL normally points at osql under DbHome's Binn folder. When DbHome
                        // is empty, it points at the sqlcmd path instead, so the variable never
                        // holds a path with a missing root.
                        if (Strings.UCase(this.DbType) == "SQLSERVER")
                        {
                            string exeOsqlValueString = "SET EXE_OSQL=\"" + dbHome + "\\Binn\\osql\"";
                            if (string.IsNullOrEmpty(dbHome))
                            {
                                exeOsqlValueString = "SET EXE_OSQL=\"" + solutionHelper.GetSqlCmdPath() + "\"";
                            }

                            file.WriteLine(exeOsqlValueString);
                        }

                        file.WriteLine("SET EXE_SQLCMD=\"" + solutionHelper.GetSqlCmdPath() + "\"");

                        // DB_NAM expands %DB_SERVERNAME% when the script runs, so this line must
                        // come before it.
                        file.WriteLine("SET DB_SERVERNAME=" + solutionHelper.GetSqlInstanceString());
                        file.WriteLine("SET DB_NAM=%DB_SERVERNAME%");

                        file.WriteLine("SET REP_RUN=\"%ADXDIR%\"");
                        file.WriteLine("SET REP_DAT=" + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqldirdat"));
                        break;
                    // The PostgreSQL branch takes its port from the database component and writes
                    // a fixed SSL_MODE of Require. The Unix profile reads sslmode from the
                    // component instead.
                    case "POSTGRESQL":
                        // POSTGRESQL
                        file.WriteLine("REM Aurora Postgresql on MS Windows");
                        file.WriteLine("SET PATH=" + dbHome + "\\binn;" + adxServerDir + "\\bin;" + adxServerDir + "\\ebin;" + adxServerDir + "\\lib;" + (string.IsNullOrEmpty(powershellRootPath) ? string.Empty : powershellRootPath + ";") + "%PATH%");

                        // CONNECTSTR
                        string connectstring = "SET CONNECTSTR=" + solutionHelper.GetPostgreSQLDb(this.DbServer) + "#" + this.SqlBase;
                        file.WriteLine(connectstring);

                        // PGSQL_SID
                        file.WriteLine("SET PGSQL_SID=" + this.SqlBase);

                        // Path of the sql+ command
                        file.WriteLine("SET EXE_PSQL=" + solutionHelper.GetPSQLCmd());

                        file.WriteLine("SET DB_SERVERNAME=" + solutionHelper.GetPSQLString());
                        file.WriteLine("SET DB_NAM=%DB_SERVERNAME%");

                        // Port number
                        file.WriteLine("SET DB_PORT=" + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlport"));
                        // The REM lines do nothing when run; they only leave debug switches in the
                        // file for manual use.
                        file.WriteLine("REM SET X3_DEBUG_MODE=true   REM Temporary");
                        file.WriteLine("SET SSL_MODE=Require");
                        file.WriteLine("REM SET SADPGS_TRACE=648  REM Temporary");
                        break;
                }

                // This is the same lookup as the PATH logic above. Here, though, any non-empty
                // path is written in full and quoted as EXE_PWSH, whether or not it contains
                // "pwsh".
                string portableExecutablePowerShellPath = this.XmlComposantRuntime?.SelectSingleNode("/module/runtime.powershell.path")?.InnerText ?? this.AdxSolution.DefaultMainRuntimeComponent?.GetStringValue("runtime.powershell.path");

                string exePwshValueString = portableExecutablePowerShellPath;
                if (!string.IsNullOrEmpty(exePwshValueString))
                {
                    file.WriteLine($"set EXE_PWSH=\"{exePwshValueString}\"");
                }
            }

            // The remote temp folder is created before the copy. A failure there only logs a
            // warning and does not stop the copy.
            this.CreateRuntimeTmpDir();

            // The CopyFile result is the method's return value; CST_RESPONSE_OK means success.
            string retCopyEnv = this.AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(localTmpFile + Config.LocalPlatformSep + "env.bat", this.X3RuntimeDir + "\\bin\\env.bat");

            if (retCopyEnv == Comm.Client.AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("Transfer of file " + this.X3RuntimeDir + "\\bin\\env.bat, " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " ok.");
            }
            else
            {
                // A failed transfer is logged and its error string is still returned, so callers
                // must compare the result themselves.
                TraceHelper.Error("Error while transfering file " + this.X3RuntimeDir + "\\bin\\env.bat, " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " : " + retCopyEnv + ". (LibAdm.GenEnvNT)");
            }

            return retCopyEnv;
        }

        /// <summary>
        /// Creates the folder named by the runtime.adxd.tmpdir node, and does nothing when that
        /// node is missing or empty.
        /// </summary>
        private void CreateRuntimeTmpDir()
        {
            string runtimeTmpFolderPath = this.XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.tmpdir")?.InnerText;

            if (!string.IsNullOrEmpty(runtimeTmpFolderPath))
            {
                TraceHelper.Info("Creating temporary folder '" + runtimeTmpFolderPath + "'");

                // PsCore or Ps script
                string createDirCmd = @"if (-Not (Test-Path -Path """ + runtimeTmpFolderPath + @""")) { ";
                // The PowerShell script runs New-Item only when Test-Path finds nothing, so
                // repeated runs leave an existing folder alone. The path is double-quoted, so
                // spaces are allowed.
                createDirCmd += @"New-Item -ItemType Directory -Path """ + runtimeTmpFolderPath + @""" ";
                createDirCmd += "}";
                string retCmd; 
                string retCmdOutput;
                string retCmdErrorMessage;
                // Unix hosts run the script through RunPsCoreCommand; every other platform uses
                // RunPsScriptCommand.
                if (this.AdxAdmAdxInstall.AdxSadfsqCli.Platform == ConfigCST.CST_UNIX)
                {
                    retCmd = this.AdxAdmAdxInstall.AdxSadfsqCli.RunPsCoreCommand(createDirCmd, out retCmdOutput, out retCmdErrorMessage);
                }
                else
                {
                    retCmd = this.AdxAdmAdxInstall.AdxSadfsqCli.RunPsScriptCommand(createDirCmd, out retCmdOutput, out retCmdErrorMessage);
                }

                // A non-OK status or any error text only produces a warning. The method returns
                // nothing, so callers cannot see the failure.
                if (retCmd != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(retCmdErrorMessage))
                {
                    TraceHelper.Warning("Issue with temporary folder '" + runtimeTmpFolderPath + "'. " + retCmdErrorMessage);
                }
            }
        }

        /// <summary>
        /// Returns the x3 DOSS_REF (maximum 3 characters)
        /// </summary>
        /// <returns>The 3 characters</returns>
        private string GetRootFolder()
        {
            // Types are matched exactly and case-sensitively. For example "ABE" gives "ABELX3" and
            // "INN" gives "PAIE", and an unlisted type such as "XYZ" is returned unchanged.
            switch (this.AdxSolution.ComponentApplication.Type)
            {
                case "X3":
                case "ADX":
                    return "X3";
                case "ABE":
                    return "ABELX3";
                case "INN":
                    return "PAIE";
                case "GEO":
                    return "GX";
                default:
                    return this.AdxSolution.ComponentApplication.Type;
            }
        }

        /// <summary>
        /// Génère un profile UNIX
        /// </summary>
        /// <returns>Retour</returns>
        private string GenerateProfileUnixOracle()
        {
            // The Oracle Unix profile goes to a local file named "profile"; after success it is
            // handed to CopyProfileToRemoteUnix.
            string localTmpFile = this.GetLocalTempScriptPath() + Config.LocalPlatformSep + "profile";

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(localTmpFile, false, Codage_8859_1))
            {
                // The file uses Write with explicit "\n" rather than WriteLine. This gives LF line
                // endings whatever the local platform, which the Unix shell needs.
                file.Write("#\n");
                file.Write("# Sage X3 Runtime Profile\n");
                file.Write("#\n");
                file.Write("ADXDIR=" + this.X3RuntimeDir + "\n");
                file.Write(string.Empty + "\n");
                file.Write("# Put your local stuff in file $ADXDIR/.local_profile\n");
                // .local_profile is sourced near the top, so any assignment the profile makes
                // later overrides values set there.
                file.Write("if [ -f $ADXDIR/.local_profile ]\n");
                file.Write("then\n");
                file.Write("    . $ADXDIR/.local_profile\n");
                file.Write("fi\n");
                file.Write(string.Empty + "\n");
                file.Write("################\n");

                file.Write("DBTYP=" + Strings.UCase(this.DbType) + "\n");

                file.Write("unset BASH_ENV\n");

                // When .oracle/oracle_params exists, it is sourced, PATH includes
                // ${ORACLE_HOME}/bin, and ORACLE_HOME and ORACLE_SID are exported. The values come
                // from that file, not from this code.
                file.Write("if [ -f ${ADXDIR}/.oracle/oracle_params ]\n");
                file.Write("then\n");
                file.Write("    . ${ADXDIR}/.oracle/oracle_params\n");
                // Both PATH variants replace PATH entirely instead of appending to the inherited
                // PATH.
                string path1 = "    PATH=/usr/bin:/usr/local/bin/:/bin:${ORACLE_HOME}/bin:${ADXDIR}/bin:${ADXDIR}/ebin";
                string path2 = "    PATH=/usr/bin:/usr/local/bin/:/bin:${ADXDIR}/bin:${ADXDIR}/ebin";

                string powershellPath = this.XmlComposantRuntime?.SelectSingleNode("/module/runtime.powershell.path")?.InnerText ?? this.AdxSolution.DefaultMainRuntimeComponent?.GetStringValue("runtime.powershell.path");

                string exePwshPath = powershellPath;
                if (!string.IsNullOrEmpty(exePwshPath) && exePwshPath.IndexOf("pwsh") >= 0)
                {
                    // some client has powershell ONLY accessible by BASH : /usr/local/bin/pwsh 
                    string exePwshRoot = exePwshPath.Substring(0, exePwshPath.LastIndexOf("pwsh", StringComparison.InvariantCultureIgnoreCase)); // eg. /usr/local/bin/
                    path1 = path1 + ":" + exePwshRoot; // => PATH=/usr/bin:/usr/local/bin/:/bin:${ORACLE_HOME}/bin:${ADXDIR}/bin:${ADXDIR}/ebin:/usr/local/bin/
                    path2 = path2 + ":" + exePwshRoot; // => PATH=/usr/bin:/usr/local/bin/:/bin:${ADXDIR}/bin:${ADXDIR}/ebin:/usr/local/bin/
                }

                file.Write(path1 + "\n");
                file.Write("    export ORACLE_HOME ORACLE_SID\n");
                file.Write("else\n");
                file.Write(path2 + "\n");
                file.Write("fi\n");

                // TMPDIR uses the configured runtime tmp dir when it is non-empty, and
                // ${ADXDIR}/tmp otherwise.
                if (!string.IsNullOrEmpty(this.GetX3RuntimeTmpDir("/")))
                {
                    file.Write("TMPDIR=" + this.GetX3RuntimeTmpDir("/") + "\n");
                }
                else
                {
                    file.Write("TMPDIR=${ADXDIR}/tmp\n");
                }

                // The backticks run when the profile is sourced and replace dots with underscores,
                // so TERM=xterm.256 gives ADXTERM=xterm_256.
                file.Write("ADXTERM=`echo ${TERM} | tr . _`\n");
                file.Write("ADXGEN=TRUE\n");

                // Unlike env.bat, EXE_PWSH is written unquoted here.
                if (!string.IsNullOrEmpty(powershellPath))
                {
                    file.Write("export EXE_PWSH=" + powershellPath + "\n");
                }

                // Same TRUE/ON rule as in env.bat, limited to FULL runtimes; ADXNOAR below applies
                // to any runtime type.
                string runtimeUseSdcKey = this.Cfg.GetModuleParameter(CST_MODULE_RUNTIME_USEADXSDC_ENABLED_KEY);

                // protect cast
                if (Comm.Strings.UCase(this.X3RuntimeType) == "FULL" && this.Cfg.ContainsKey(runtimeUseSdcKey))
                {
                    string runtimeUseSdcIsActive = this.Cfg.GetValue(runtimeUseSdcKey).Trim().ToUpper();

                    if (runtimeUseSdcIsActive == "TRUE" || runtimeUseSdcIsActive == "ON")
                    {
                        file.Write("export ADXSDC=1\n");
                    }
                }

                string runtimeUseadxnoarKey = this.Cfg.GetModuleParameter(CST_MODULE_RUNTIME_ADXNOAR_ENABLED_KEY);

                // Disable target connection test
                // protect cast
                if (this.Cfg.ContainsKey(runtimeUseadxnoarKey))
                {
                    string runtimeUseadxnoarIsActive = this.Cfg.GetValue(runtimeUseadxnoarKey).Trim().ToUpper();

                    if (runtimeUseadxnoarIsActive == "TRUE" || runtimeUseadxnoarIsActive == "ON")
                    {
                        file.Write("export ADXNOAR=1\n");
                    }
                }

                // ADXORAOPT and SIZREQ are fixed values for every Oracle profile.
                file.Write("export ADXORAOPT=2 \n");
                file.Write("export SIZREQ=1400\n");
                if (this.RuntimeV6(this.RuntimeVersion))
                {
                    file.Write("export STUSIZE=3\n");
                }

                // DBTYP, ADXDIR, PATH, TMPDIR, ADXTERM and ADXGEN were assigned without export
                // above; this line is what puts them into the environment.
                file.Write("export DBTYP ADXDIR PATH TMPDIR ADXTERM ADXGEN \n");

                // For BNTiers, TWO_TASK carries the same ODBC or dblink name that env.bat puts in
                // LOCAL.
                if (this.BNTiers)
                {
                    file.Write("TWO_TASK=" + this.DbLinkODBCName + "\n");
                    file.Write("TNS_ADMIN=" + this.X3RuntimeDir + "\n");
                    file.Write("export TWO_TASK TNS_ADMIN\n");
                }

                if (Comm.Strings.UCase(this.X3RuntimeType) == "FULL")
                {
                    file.Write("export ADXHSD=\n");
                }

                file.Write("export NLS_SORT=BINARY\n");

                file.Write("NLS_LANG=AMERICAN_AMERICA.AL32UTF8\n");
                file.Write("export NLS_LANG\n");

                // Compute the DB client version
                string cmdVersion = "export ORACLE_HOME=" + this.DbHome + "\n";
                // The probe is a three-line shell script: export ORACLE_HOME, export
                // LD_LIBRARY_PATH, then run sqlplus -L with placeholder credentials. Only the
                // banner text it returns is used, to read the client version.
                cmdVersion += "export LD_LIBRARY_PATH=" + this.DbHome + "/lib\n";
                cmdVersion += this.DbHome + "/bin/sqlplus -L " + "nouser/nopasswd";

                // This command return something like >>> SQL*Plus: Release 12.1.0.2.0 Production on Mon Aug 15 18:42:47 2016
                string retCmdVersion;
                string errorOutputCmdVersion;
                // Failure means either a non-OK status or any text on stderr. The method then
                // returns early. The using block still closes the partly written local file, but
                // it is never copied.
                if (this.AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(cmdVersion, out retCmdVersion, out errorOutputCmdVersion) != Comm.Client.AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(errorOutputCmdVersion))
                {
                    TraceHelper.Error("Error retreiving sgbd client version. (LibAdm.GenProfileUnix)" + Config.LocalPlatformBr + errorOutputCmdVersion);

                    // Both substrings are matched case-insensitively. Only when both appear does
                    // the log add hints about the missing shared library.
                    if (errorOutputCmdVersion.IndexOf("libaio.so", StringComparison.InvariantCultureIgnoreCase) >= 0 && errorOutputCmdVersion.IndexOf("error while loading shared libraries", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        TraceHelper.Warning("Unable to launch 'sqlplus' with command : " + Config.LocalPlatformBr + cmdVersion + Config.LocalPlatformBr);
                        TraceHelper.Warning("It seems that the 'libaio.so' library is missing from server " + this.AdxAdmAdxInstall.AdxSadfsqCli.GetHostName());
                        TraceHelper.Warning("You can install it with the command 'yum install libaio'");
                    }

                    return "ERR_SGBD_CLIENT_VERSION";
                }

                Version clientDbVersion;
                // A banner below the minimum Oracle version returns the same error code as a
                // failed probe.
                if (!RequirementHelper.HasMinOracleVersion(retCmdVersion, this.TraceHelper))
                {
                    this.TraceHelper.Error("Error retrieving sgbd client version. (LibAdm.GenProfileUnix)" + Config.LocalPlatformBr + retCmdVersion);
                    return "ERR_SGBD_CLIENT_VERSION";
                }
                else
                {
                    // The parsed version is stored on the instance. This is a side effect that
                    // later generators see, for example as DBVER in env.bat.
                    clientDbVersion = ParseHelper.GetVersionFromString(retCmdVersion, null);
                    this.DatabaseMajorVersion = clientDbVersion.Major;
                    this.DatabaseMinorVersion = clientDbVersion.Minor;

                    // Majors 19 and 18 write the same three variables, 12 writes two, and 11
                    // writes one. Any other major, such as 10 or 21, falls back to ORA_NLS33 under
                    // ocommon. For example, a banner parsed as 19.x exports ORA_NLS19, ORA_NLS12
                    // and ORA_NLS11.
                    switch (this.DatabaseMajorVersion)
                    {
                        case 19:
                            file.Write("ORA_NLS19=${ORACLE_HOME}/nls/data; export ORA_NLS19\n");
                            file.Write("ORA_NLS12=${ORACLE_HOME}/nls/data; export ORA_NLS12\n");
                            file.Write("ORA_NLS11=${ORACLE_HOME}/nls/data; export ORA_NLS11\n");
                            break;
                        case 18:
                            file.Write("ORA_NLS19=${ORACLE_HOME}/nls/data; export ORA_NLS19\n");
                            file.Write("ORA_NLS12=${ORACLE_HOME}/nls/data; export ORA_NLS12\n");
                            file.Write("ORA_NLS11=${ORACLE_HOME}/nls/data; export ORA_NLS11\n");
                            break;
                        case 12:
                            file.Write("ORA_NLS12=${ORACLE_HOME}/nls/data; export ORA_NLS12\n");
                            file.Write("ORA_NLS11=${ORACLE_HOME}/nls/data; export ORA_NLS11\n");
                            break;
                        case 11:
                            file.Write("ORA_NLS11=${ORACLE_HOME}/nls/data; export ORA_NLS11\n");
                            break;
                        default:
                            file.Write("ORA_NLS33=${ORACLE_HOME}/ocommon/nls/admin/data; export ORA_NLS33\n");
                            break;
                    }
                }

                // The connect string has the same //server:port/sid form as in env.bat.
                if (this.BNTiers)
                {
                    // conn STRING
                    file.Write("\n");
                    file.Write("export CONNECTSTR=//" + this.DbServer + ":" + this.OraPort + "/" + this.OraSid + "\n");
                    file.Write("\n");
                }

                // umask 000 means files created by processes started from this profile keep full
                // permissions for all users.
                file.Write("umask 000\n");

                // Both LD_LIBRARY_PATH and LIBPATH are set, the latter being the AIX name, so the
                // Oracle and runtime libraries resolve on either platform.
                file.Write("export LD_LIBRARY_PATH=${ORACLE_HOME}/lib:/usr/lib:" + this.X3RuntimeDir + "/lib\n");
                file.Write("export LIBPATH=${ORACLE_HOME}/lib:/usr/lib:" + this.X3RuntimeDir + "/lib\n");
            }

            // Only reached when the version probe succeeded; the copy result becomes the return
            // value.
            return this.CopyProfileToRemoteUnix(localTmpFile);
        }

        /// <summary>
        /// Generates the linux profile for MS SqlServer
        /// </summary>
        /// <returns>The retour code</returns>
        private string GenerateProfileUnixSqlServer()
        {
            // The SQL Server Unix profile writes the shared header first, then probes sqlcmd, then
            // writes the database variables.
            string localTempScriptPath = this.GetLocalTempScriptPath();

            BeldeLix.Console.Comm.SolutionHelper solutionHelper = new BeldeLix.Console.Comm.SolutionHelper(this.AdxSolution, this.XmlComposantRuntime, this.Cfg);

            // Despite the variable name, this value comes from component.runtime.path, or from the
            // default runtime component's Path, and is passed as is to GenerateCommonProfileUnix.
            string powershellPath = this.XmlComposantRuntime?.SelectSingleNode("/module/component.runtime.path")?.InnerText ?? this.AdxSolution.DefaultMainRuntimeComponent?.Path;

            string odbcToolsDirectory = string.Empty;

            string localTmpFile = localTempScriptPath + Config.LocalPlatformSep + "profile";

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(localTmpFile, false, Codage_8859_1))
            {
                // The tools directory is resolved once, then passed to the common header and
                // reused by the sqlcmd probe below.
                odbcToolsDirectory = solutionHelper.GetOdbcToolsDirectory();
                this.GenerateCommonProfileUnix(solutionHelper, odbcToolsDirectory, powershellPath, file);

                file.Write("# MS SqlServer on Linux\n");

                // Compute the DB client version
                // export SQLSERVER_HOME=/mssql-tools/opt/mssql-tools/bin
                string cmdVersion = string.Empty;
                // An export of SQLSERVER_HOME is added to the probe only when DbHome is set. The
                // probe then runs sqlcmd "-?", which only needs to succeed without stderr output.
                if (!string.IsNullOrEmpty(this.DbHome))
                {
                    cmdVersion += "export SQLSERVER_HOME=" + this.DbHome + "\n";
                }

                cmdVersion += odbcToolsDirectory + "/bin/sqlcmd \"-?\"";

                string retCmdVersion;
                string errorOutputCmdVersion;
                // Any non-OK status or non-empty stderr aborts with ERR_SGBD_CLIENT_VERSION. The
                // local file is closed but never copied.
                if (this.AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd(cmdVersion, false, out retCmdVersion, out errorOutputCmdVersion) != Comm.Client.AdxServer.CST_RESPONSE_OK || errorOutputCmdVersion != string.Empty)
                {
                    TraceHelper.Error("Error retreiving sgbd client version. Command '" + odbcToolsDirectory + "/bin/sqlcmd' returned an error (LibAdm.GenProfileUnixSqlServer)" + Config.LocalPlatformBr + errorOutputCmdVersion);
                    // When the error text says "No such file or directory", the log adds a hint to
                    // check the tools path.
                    if (errorOutputCmdVersion.IndexOf("No such file or directory", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        TraceHelper.Warning("'sqlcmd' has not been found: check the path " + odbcToolsDirectory + " and verify your installation. " + Config.LocalPlatformBr + "To install sqlcmd and bcp on Linux, use 'sudo yum install mssql-tools' on Linux RedHat " + Config.LocalPlatformBr);
                    }

                    return "ERR_SGBD_CLIENT_VERSION";
                }
                else
                {
                    // DBVER uses the current DatabaseMajorVersion, which this method does not set.
                    file.Write("DOSS_REF=" + this.GetRootFolder() + "\n");
                    file.Write("DBVER=" + this.DatabaseMajorVersion.ToString() + "\n");

                    file.Write("export DATASOURCE=" + this.DbLinkODBCName + "\n");
                    file.Write("export SQLS7_SID=" + this.SqlBase + "\n");
                    file.Write("export SQLS7_OSQL=" + this.DbHome + "\n");
                    file.Write("export SQLS7_SQLCMD=" + solutionHelper.GetOdbcToolsDirectory() + "\n");
                    // Backslashes are doubled because an unquoted backslash escapes the next
                    // character in a shell assignment. For example, srv\INST is written as
                    // srv\\INST and the shell reads it back as srv\INST.
                    file.Write("export CONNECTSTR=" + solutionHelper.GetSqlInstanceString(this.DbServer, this.SqlInstance, false).Replace("\\", "\\\\") + "#" + this.SqlBase + "\n");

                    if (solutionHelper.RuntimeSuperiorOrEqualsToR096())
                    {
                        this.WriteValueToEnvironmentFile("CONNECTSTR_OPTIONS", this.GetConnectStrOptions(false), file);
                    }

                    file.Write("export EXE_OSQL=\"" + this.DbHome + "/bin/osql\"\n");
                    file.Write("export EXE_SQLCMD=\"" + solutionHelper.GetSqlCmdPath() + "\"\n");

                    string dbServerNameString = solutionHelper.GetSqlInstanceString();
                    // Same doubling for DB_SERVERNAME. The IndexOf guard only skips a Replace that
                    // would change nothing.
                    if (dbServerNameString.IndexOf("\\") >= 0)
                    {
                        dbServerNameString = dbServerNameString.Replace("\\", "\\\\");
                    }

                    file.Write("export DB_SERVERNAME=" + dbServerNameString + "\n");
                    file.Write("export DB_NAM=${DB_SERVERNAME}\n");
                    // REP_DAT is assigned here but not exported, and gets the same backslash
                    // doubling.
                    file.Write("REP_DAT=" + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqldirdat").Replace("\\", "\\\\") + "\n");
                }
            }

            return this.CopyProfileToRemoteUnix(localTmpFile);
        }

        /// <summary>
        /// The PostgreSQL Unix profile has no client probe, so once the file is written it is
        /// always copied. It passes an empty tools directory to the common header.
        /// </summary>
        private string GenerateProfileUnixAuroraPostGreSQL()
        {
            string localTempScriptPath = this.GetLocalTempScriptPath();

            BeldeLix.Console.Comm.SolutionHelper solutionHelper = new BeldeLix.Console.Comm.SolutionHelper(this.AdxSolution, this.XmlComposantRuntime, this.Cfg);

            string powershellPath = this.XmlComposantRuntime?.SelectSingleNode("/module/component.runtime.path")?.InnerText ?? this.AdxSolution.DefaultMainRuntimeComponent?.Path;

            string odbcToolsDirectory = string.Empty;

            string localTmpFile = localTempScriptPath + Config.LocalPlatformSep + "profile";

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(localTmpFile, false, Codage_8859_1))
            {
                this.GenerateCommonProfileUnix(solutionHelper, odbcToolsDirectory, powershellPath, file);

                file.Write("# Aurora PostgreSQL on Linux\n");
                // CONNECTSTR is the helper's database string for DbServer, then "#", then the
                // database name.
                string connectstring = "export CONNECTSTR=" + solutionHelper.GetPostgreSQLDb(this.DbServer) + "#" + this.SqlBase;
                file.Write(connectstring + "\n");
                file.Write("export PGSQL_SID=" + this.SqlBase + "\n");
                file.Write("export DATASOURCE=" + this.SqlBase + " # DATASOURCE is used by Adcrap pwsh scripts\n");
                file.Write("export EXE_PSQL=" + solutionHelper.GetPSQLCmd() + "\n");
                file.Write("export DB_SERVERNAME=" + solutionHelper.GetPSQLString() + "\n");
                file.Write("export DB_NAM=${DB_SERVERNAME}\n");
                file.Write("export DB_PORT=" + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlport") + "\n");
                // sslmode comes from the database component, and a null or empty value becomes
                // Require. The trailing shell comment lists the accepted modes inside the profile
                // itself.
                string sslMode = this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sslmode");
                if (string.IsNullOrEmpty(sslMode))
                {
                    sslMode="Require";
                }

                file.Write("export SSL_MODE=" + sslMode + "  # \"Disable,Prefer,Require,VerifyCA,VerifyFull\" \n");
                // These commented-out exports do nothing when sourced; they only keep debug
                // switches available for manual use.
                file.Write("# export X3_DEBUG_MODE=true  # Temporary\n");
                file.Write("# export SADPGS_TRACE=648 # Debug valfil - Temporary\n");
            }

            // Returns the CopyProfileToRemoteUnix result unchanged.
            return this.CopyProfileToRemoteUnix(localTmpFile);
        }
    }
}
