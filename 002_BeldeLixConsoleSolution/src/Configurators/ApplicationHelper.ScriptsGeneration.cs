/*
 * Generates the administration scripts and marker files that set up an application folder on a
 * remote runtime server, with one entry path for Windows hosts and one for Unix hosts. Each path
 * fetches or writes X3APPLI.ini first. Unless BUpdate is set, it then writes a database-specific
 * user creation script, runs the shared file-list step, and finally creates empty .users/.passwd
 * files remotely (or a local upgrade marker when BUpdate is set). Every step returns
 * AdxServer.CST_RESPONSE_OK or an error code string, and the callers stop at the first non-OK
 * value and pass it back unchanged. Remote commands and file transfers all go through
 * AdxAdmSolution.AdxSadfsqCli, and local scripts are written with Codage_8859_1 into the local
 * temporary script folder.
 */
using log4net;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Traces;
using System;
using System.IO;


namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// Classe de réalisation des scripts d'administration
    /// </summary>
    public partial class ApplicationHelper : ConfiguratorHelper
    {
        #region "Functions applicationScriptGenerator"

        /// <summary>
        /// Windows entry path. The steps run in a fixed order: X3APPLI.ini, then the create-user
        /// .bat (skipped when BUpdate is true), then the common file lists, then the password/users
        /// files. It returns the first non-OK code met, or CST_RESPONSE_OK when all steps succeed.
        /// </summary>
        private string GenerationScriptsAppliNT()
        {
            string localTempPath = GetLocalTempScriptPath(false);
            // The separator is hard-coded to a backslash here, whereas the Unix path asks the
            // remote client for PfSeparator.
            string pfSep = "\\";
            // scriptPath and sysapPath are the remote FILPLAT and FILPLATSYS subfolders handed to
            // the common file-list step; for example, a main dir D:\Folders\ABC gives
            // D:\Folders\ABC\FILPLAT.
            string scriptPath = RemoteMainFolderdDir + pfSep + "FILPLAT";
            string sysapPath = RemoteMainFolderdDir + pfSep + "FILPLATSYS";
            // Base name of the create-user script; each database-specific writer appends ".bat" to
            // it and names it in its usage line.
            string adxCreateX3 = GetCreateUserScriptName(ParentFldNameMain);

            // A single SolutionHelper is shared by all later steps, which use it to answer
            // runtime-version and login questions.
            SolutionHelper scriptGenHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            string result = GenerationScriptsX3AppliCreateX3APPLIini(localTempPath, pfSep);
            if (result != AdxServer.CST_RESPONSE_OK)
            {
                return result;
            }

            if (!BUpdate)
            {
                // DbType is upper-cased, so its case does not matter. A null DbType yields null
                // through ?. and falls to the default branch, which returns
                // ERR_UNKNOWN_DATABASE_TYPE. AZUREPOOL shares the SQL Server writer, which tells
                // the two apart itself.
                switch (DbType?.ToUpper())
                {
                    case "ORACLE":
                        result = GenerationScriptsAppliNTCreateX3ScriptBatOracle(localTempPath, pfSep, adxCreateX3, scriptGenHelper);
                        break;

                    case "AZUREPOOL":
                    case "SQLSERVER":
                        result = GenerationScriptsAppliNTCrUsrBatSQLServer(localTempPath, pfSep, adxCreateX3, scriptGenHelper);
                        break;

                    case "POSTGRESQL":
                        result = GenerationScriptsAppliNTCrUsrBatAuroraPostgreSQL(localTempPath, pfSep, adxCreateX3, scriptGenHelper);
                        break;

                    default:
                    {
                        TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.GenerationScriptsAppliNT)");
                        return "ERR_UNKNOWN_DATABASE_TYPE";
                    }
                }

                // A single check covers the result of whichever database branch ran.
                if (result != AdxServer.CST_RESPONSE_OK)
                {
                    return result;
                }
            }

            result = GenerationScriptsApplilstFilPlatCommon(localTempPath, scriptPath, sysapPath, pfSep, scriptGenHelper);
            if (result != AdxServer.CST_RESPONSE_OK)
            {
                return result;
            }

            // The password/users step runs last, after every script has been generated locally.
            result = GenerationScriptsAppliNTPassword(localTempPath, scriptGenHelper);
            if (result != AdxServer.CST_RESPONSE_OK)
            {
                return result;
            }

            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Generate password and users file
        /// </summary>
        /// <param name="scriptsPath">local temporary script path</param>
        /// <param name="solutionHelper">solution helper</param>
        /// <returns></returns>
        private string GenerationScriptsAppliNTPassword(string scriptsPath, SolutionHelper solutionHelper)
        {
            // In update mode no remote files are created here; instead a local file x3.New holding
            // one space is written. The X3_PUB .users step below still runs in both modes.
            if (BUpdate)
            {
                //Création d'un fichier d'upgrade avec un caractère non 'saisi sur la console'
                using (var oSw = new StreamWriter(scriptsPath + Resources.Configuration.Config.LocalPlatformSep + "x3.New", false, Codage_8859_1))
                {
                    oSw.Write(" ");
                }
            }
            else
            {
                // On Windows, "type NUL > file" creates an empty file or truncates an existing
                // one. Both commands are sent as one CRLF-separated batch through a single RunCmd
                // call.
                string createPassFile = "type NUL > \"" + RemoteMainFolderdDir + "\\.users\"\r\n";
                createPassFile += "type NUL > \"" + RemoteMainFolderdDir + "\\.passwd\"\r\n";
                string result = AdxAdmSolution.AdxSadfsqCli.RunCmd(createPassFile, out var stdOutput, out var stdError);
                // A non-OK code and any text on standard error are both treated as failure and
                // logged along with the stderr text.
                if (result != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(stdError))
                {
                    TraceHelper.Error("Error when creating files .users And .passwd in main folder  " + result + ". (LibAdm.GenerationScriptsAppliNT)" + Resources.Configuration.Config.LocalPlatformBr + stdError);
                    return result;
                }
            }

            // This .users file lives under RemoteFoldersDir\X3_PUB, not under the main folder, and
            // is created whether or not BUpdate is set.
            string createUsersFile = "type NUL > \"" + RemoteFoldersDir + "\\X3_PUB\\.users\"\r\n";
            TraceHelper.Debug("Launching " + createUsersFile);
            string resultUsersFile = AdxAdmSolution.AdxSadfsqCli.RunCmd(createUsersFile, out var stdOutputUsersFile, out var stdErrorUsersFile);
            if (resultUsersFile != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(stdErrorUsersFile))
            {
                TraceHelper.Info("Error when creating file .users in X3_PUB  " + resultUsersFile + ". (LibAdm.GenerationScriptsAppliNT)" + Resources.Configuration.Config.LocalPlatformBr + stdErrorUsersFile);
                return resultUsersFile;
            }

            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Generation of the script for folder creation on Oracle DB
        /// </summary>
        /// <param name="scriptsPath">local temporary script path</param>
        /// <param name="pfSep">Separator (\ or /)</param>
        /// <param name="adxCreateX3">name of the file</param>
        /// <param name="solutionHelper">solution helper</param>
        /// <returns></returns>
        private string GenerationScriptsAppliNTCreateX3ScriptBatOracle(string scriptsPath, string pfSep, string adxCreateX3, SolutionHelper solutionHelper)
        {
            // The generated batch takes positional arguments: %1 is the system password, %2 the
            // SYSDBA password and %3 the folder password; %3 is used only in the login-variables
            // form of the call.
            TraceHelper.Info("Creation of " + adxCreateX3 + ".bat. ");

            using (var oScriptFile = new StreamWriter(scriptsPath + Resources.Configuration.Config.LocalPlatformSep + adxCreateX3 + ".bat", false, Codage_8859_1))
            {
                oScriptFile.WriteLine("REM");
                oScriptFile.WriteLine("REM Usage : " + adxCreateX3 + ".sh [system password] [SYSDBA password] [Db Folder password]");
                oScriptFile.WriteLine("REM");
                oScriptFile.WriteLine("Call \"" + X3RuntimeDir + "\\bin\\env.bat\"");
                oScriptFile.WriteLine("Cd \"" + RemoteMainFolderdDir + "\\FIL\"");
                oScriptFile.WriteLine(" ");
                oScriptFile.WriteLine("Rem *****************************************************");
                oScriptFile.WriteLine(" ");

                // RunVerifSchemaBase decides the content. "OK" (compared upper-cased) means the
                // tablespace exists, so only a rem line is written. "ERR_USER_CREATION" means it
                // must be created. Any other value aborts and is returned, leaving the .bat with
                // only what was written so far.
                string administratorSocParentFldNameMain = RunVerifSchemaBase(ParentFldNameMain);
                if (administratorSocParentFldNameMain?.ToUpper() == "OK")
                {
                    TraceHelper.Info("Tablespace for folder " + ParentFldNameMain + " exists, it will not be created. (LibAdm.GenerationScriptsAppliNT)");
                    oScriptFile.WriteLine("rem Tablespace for folder " + ParentFldNameMain + " exists, it will not be created.");
                }
                else
                {
                    if (administratorSocParentFldNameMain?.ToUpper() == "ERR_USER_CREATION")
                    {
                        // Default call layout: adcrapora.bat 250 120, the folder name twice, %1,
                        // the folder name, OraSid, and the quoted runtime temp dir. For example,
                        // folder ABC with SID ORCL gives "... 250 120 ABC ABC %1 ABC ORCL
                        // \"tmp\"".
                        string appel = "Call \"" + X3RuntimeDir + "\\ebin\\adcrapora.bat\" 250 120 " + ParentFldNameMain +
                                        " " + ParentFldNameMain + " %1 " + ParentFldNameMain + " " + OraSid + " " +
                                        "\"" + GetX3RuntimeTmpDir("\\") + "\"";
                        // When login/password variables exist, the system login is inserted before
                        // %1 and %3 is appended, so the folder password is passed as its own
                        // argument.
                        if (solutionHelper.HasLoginPasswordVariables())
                        {
                            appel = "Call \"" + X3RuntimeDir + "\\ebin\\adcrapora.bat\" 250 120 " + ParentFldNameMain + " " +
                                        ParentFldNameMain + " " + solutionHelper.GetOracleSystemLogin() + " %1 " +
                                        ParentFldNameMain + " " + OraSid + " " + "\"" + GetX3RuntimeTmpDir("\\") + "\" %3";
                        }

                        // For runtimes at R092 or later, the sqlplus rolesora.sql line is emitted
                        // only as a REM, so appel is the only active command.
                        if (solutionHelper.RuntimeSuperiorOrEqualsToR092())
                        {
                            oScriptFile.WriteLine("REM ");
                            oScriptFile.WriteLine("REM Note: Execution of rolesOra.sql has been moved in scripts cr6_base_ORASID.cmd and cr6_base_ORASID.sql");
                            oScriptFile.WriteLine("REM sqlplus \"" + solutionHelper.GetOracleInternalLogin() + "/%2 as sysdba\" @" + X3RuntimeDir + "\\ebin\\rolesora.sql " + ParentFldNameMain);
                            oScriptFile.WriteLine("REM ");
                            oScriptFile.WriteLine(appel);
                        }
                        else
                        {
                            // Older runtimes: when ebin\rolesora.sql is absent on the remote host,
                            // the script runs a roles.sql from the runtime temp dir instead. That
                            // file is uploaded just below, after the batch lines are written. The
                            // sqlplus line comes before appel so the roles exist before the user
                            // is created.
                            if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(X3RuntimeDir + "\\ebin\\rolesora.sql") != AdxServer.CST_RESPONSE_OK)
                            {
                                oScriptFile.Write("sqlplus \"" + solutionHelper.GetOracleInternalLogin() + "/%2 as sysdba\" @" + GetX3RuntimeTmpDir("\\") + "\\roles.sql\r\n");
                                oScriptFile.Write("\r\n");
                                oScriptFile.WriteLine(appel);
                                // The variable is reused to hold the upload result; a failed
                                // upload aborts with that code even though the batch lines are
                                // already written.
                                administratorSocParentFldNameMain = Create_ADX_SYSRoles(GetX3RuntimeTmpDir("\\") + "\\roles.sql");
                                if (administratorSocParentFldNameMain != AdxServer.CST_RESPONSE_OK)
                                {
                                    TraceHelper.Error("Error in creation database roles" + administratorSocParentFldNameMain + ". (LibAdm.GenerationScriptsAppliNT)" + Resources.Configuration.Config.LocalPlatformBr);
                                    return administratorSocParentFldNameMain;
                                }
                            }
                            else
                            {
                                // The existing rolesora.sql receives the folder name as its
                                // argument and runs as SYSDBA with %2 before appel.
                                oScriptFile.Write("sqlplus \"" + solutionHelper.GetOracleInternalLogin() + "/%2 as sysdba\" @" + X3RuntimeDir + "\\ebin\\rolesora.sql " + ParentFldNameMain + "\r\n");
                                oScriptFile.Write("\r\n");
                                oScriptFile.WriteLine(appel);
                            }
                        }

                        TraceHelper.Info("Tablespace for folder " + ParentFldNameMain + " will be created.");
                    }
                    else
                    {
                        TraceHelper.Error("Error while detecting tablespace existence for folder " + ParentFldNameMain + " : " + administratorSocParentFldNameMain + ". (LibAdm.GenerationScriptsAppliNT)");
                        return administratorSocParentFldNameMain;
                    }
                }

                // The footer is reached only in the branches that did not return early.
                oScriptFile.WriteLine(" ");
                oScriptFile.WriteLine("Rem *****************************************************");
                oScriptFile.WriteLine(" ");
            }

            TraceHelper.Info("Creation of " + adxCreateX3 + ".bat done. ");
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Generation of the script for folder creation on SQL DB
        /// </summary>
        /// <param name="scriptsPath">local temporary script path</param>
        /// <param name="pfSep">Separator (\ or /)</param>
        /// <param name="adxCreateX3">name of the file</param>
        /// <param name="solutionHelper">solution helper</param>
        /// <returns></returns>
        private string GenerationScriptsAppliNTCrUsrBatSQLServer(string scriptsPath, string pfSep, string adxCreateX3, SolutionHelper solutionHelper)
        {
            // Remote FILPLAT path with a trailing backslash, used below to build the .end marker
            // path.
            string remoteX3FPlat = RemoteMainFolderdDir + "\\FILPLAT\\";

            using (var oScriptFile = new StreamWriter(scriptsPath + Resources.Configuration.Config.LocalPlatformSep + adxCreateX3 + ".bat", false, Codage_8859_1))
            {
                oScriptFile.WriteLine("REM ");
                // In this batch, %1 is the SQL admin password and %2 the folder password; the
                // usage line shows the SQL Server login the helper returns.
                oScriptFile.WriteLine("REM Usage : " + adxCreateX3 + ".bat [SQLAdmin password (" + solutionHelper.GetSqlServerLogin() + ")] [Db folder password]");
                oScriptFile.WriteLine("REM ");
                // The format overload of WriteLine puts X3RuntimeDir in place of {0}.
                oScriptFile.WriteLine("Call \"{0}\\bin\\env.bat\"", X3RuntimeDir);
                string administratorSocParentFldNameMain = RunVerifSchemaBase(ParentFldNameMain);
                // As in the Oracle writer, an existing user gives only a rem line,
                // ERR_USER_CREATION writes the creation call, and any other value is returned as
                // the error.
                if (administratorSocParentFldNameMain?.ToUpper() == AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Info("User for folder " + _MainFldName + " exists, it will not be created. (LibAdm.GenerationScriptsAppliNT)");
                    oScriptFile.WriteLine("rem User for folder " + _MainFldName + " exists, it will not be created.");
                }
                else
                {
                    if (administratorSocParentFldNameMain?.ToUpper() == "ERR_USER_CREATION")
                    {
                        // %ADXDIR% is left for the batch to expand at run time, not resolved here.
                        string tempScriptsDir = "%ADXDIR%\\tmp";
                        // For example, DbType "azurepool" gives "YES". The flag is passed,
                        // together with the upper-cased DbType, only in the R095+ call form.
                        string azurePool = DbType?.ToUpper() == "AZUREPOOL" ? "YES" : "NO";

                        // Three argument layouts. Without login variables, only %1 is passed. With
                        // them on R095+ runtimes, the login, %1, %2, the DbType and the pool flag
                        // are passed. With them on older runtimes, the login, %1 and %2 are passed
                        // without the last two.
                        if (!solutionHelper.HasLoginPasswordVariables())
                        {
                            oScriptFile.WriteLine("Call \"" + X3RuntimeDir + "\\ebin\\adcrapss7.bat\" " + _MainFldName + " " + SqlBase + " " + tempScriptsDir + " " + _MainFldName + " \"%1\" NO 100 100");
                        }
                        else if (solutionHelper.RuntimeSuperiorOrEqualsToR095())
                        {
                            oScriptFile.WriteLine("Call \"" + X3RuntimeDir + "\\ebin\\adcrapss7.bat\" " + _MainFldName + " " + SqlBase + " " + tempScriptsDir + " " + _MainFldName + "  " + solutionHelper.GetSqlServerLogin() + " \"%1\" \"%2\" NO 100 100 " + DbType?.ToUpper() + " " + azurePool + " ");
                        }
                        else
                        {
                            oScriptFile.WriteLine("Call \"" + X3RuntimeDir + "\\ebin\\adcrapss7.bat\" " + _MainFldName + " " + SqlBase + " " + tempScriptsDir + " " + _MainFldName + " " + solutionHelper.GetSqlServerLogin() + " \"%1\" \"%2\" NO 100 100");
                        }

                        TraceHelper.Info("User for folder " + _MainFldName + " will be created. (LibAdm.GenerationScriptsAppliNT)");
                    }
                    else
                    {
                        TraceHelper.Error("Error while detecting user existence for folder " + _MainFldName + " : " + administratorSocParentFldNameMain + ". (LibAdm.GenerationScriptsAppliNT)");
                        return administratorSocParentFldNameMain;
                    }
                }

                // The last batch line echoes the script name into <name>.end in FILPLAT, so that
                // file appears only if the batch runs to its end. This line is written whether or
                // not the user already existed.
                oScriptFile.WriteLine("Echo " + adxCreateX3 + ".bat > " + remoteX3FPlat + adxCreateX3 + ".end");
            }

            TraceHelper.Info("Creation of " + adxCreateX3 + ".bat done. ");
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Generation of the script for folder creation on PostgreSQL DB
        /// </summary>
        /// <param name="scriptsPath">local temporary script path</param>
        /// <param name="pfSep">Separator (\ or /)</param>
        /// <param name="adxCreateX3">name of the file</param>
        /// <param name="solutionHelper">solution helper</param>
        /// <returns></returns>
        private string GenerationScriptsAppliNTCrUsrBatAuroraPostgreSQL(string scriptsPath, string pfSep, string adxCreateX3, SolutionHelper solutionHelper)
        {
            TraceHelper.Error("POSTGRESQL: TODO GenerationScriptsAppliNTCrUsrBatPostgreSQL");

            // The existence check runs before any file is opened. When the user exists, the
            // userAlreadyExists field is set and no .bat is written at all, unlike the Oracle and
            // SQL Server writers, which always produce a file.
            string administratorSocParentFldNameMain = RunVerifSchemaBase(ParentFldNameMain);
            if (administratorSocParentFldNameMain?.ToUpper() == AdxServer.CST_RESPONSE_OK)
            {
                userAlreadyExists = true;
                TraceHelper.Info("User for folder " + _MainFldName + " exists, it will NOT be created. (LibAdm.GenerationScriptsAppliNT)");

                return AdxServer.CST_RESPONSE_OK;
            }

            // %TMPDIR% is expanded by the batch at run time.
            string tempScriptsDir = "%TMPDIR%";
            using (var oScriptFile = new StreamWriter(scriptsPath + Resources.Configuration.Config.LocalPlatformSep + adxCreateX3 + ".bat", false, Codage_8859_1))
            {
                oScriptFile.WriteLine("REM ");
                oScriptFile.WriteLine("REM Usage : " + adxCreateX3 + ".bat [SQLAdmin password (" + solutionHelper.GetAuroraPostgreSQLLogin() + ")] [Db folder password]");
                oScriptFile.WriteLine("REM ");
                oScriptFile.WriteLine("Call \"{0}\\bin\\env.bat\"", X3RuntimeDir);
                // Only ERR_USER_CREATION produces the adcrappgs call. Any other value returns that
                // code, leaving a batch that holds only its header lines.
                if (administratorSocParentFldNameMain?.ToUpper() == "ERR_USER_CREATION")
                {
                    // The call passes the login, then %1 (admin password) and %2 (folder
                    // password), each quoted.
                    oScriptFile.WriteLine("Call \"" + X3RuntimeDir + "\\ebin\\adcrappgs.bat\" " + _MainFldName + " " + SqlBase + " " + tempScriptsDir + " " + _MainFldName + "  " + solutionHelper.GetAuroraPostgreSQLLogin() + " \"%1\" \"%2\" ");

                    TraceHelper.Info("User for folder " + _MainFldName + " will be created. (LibAdm.GenerationScriptsAppliNT)");
                }
                else
                {
                    TraceHelper.Error("Error while detecting user existence for folder " + _MainFldName + " : " + administratorSocParentFldNameMain + ". (LibAdm.GenerationScriptsAppliNT)");
                    return administratorSocParentFldNameMain;
                }
            }

            TraceHelper.Info("Creation of '" + scriptsPath + Resources.Configuration.Config.LocalPlatformSep + adxCreateX3 + ".bat' done. ");
            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Clean up the Application Files adxodbc,
        /// adxpgs,
        /// adxora,
        /// </summary>
        /// <param name="pfSep">The separator</param>
        /// <param name="remoteFolder">Remote folder</param>
        /// <returns>"OK" on success, error code otherwise</returns>
        private string CleanUpAdxOdbcAdxOraCommon(string pfSep, string remoteFolder)
        {
            // A trailing separator is added so file names can be appended directly; for example,
            // "/u/fld" becomes "/u/fld/", while "/u/fld/" is left as is.
            if (!remoteFolder.EndsWith(pfSep))
            {
                remoteFolder += pfSep;
            }

            // On the remote side
            string cmdRmFiles;
            // Each delete is guarded by an existence test ([ -f ] on Unix, IF EXIST on Windows),
            // so a missing file produces neither an error nor stderr output.
            if (RuntimePlatform?.ToUpper() == "UNIX")
            {
                cmdRmFiles = "[ -f \"" + remoteFolder + "adxodbc\" ]  &&  rm -f " + remoteFolder + "adxodbc\n";
                cmdRmFiles += "[ -f \"" + remoteFolder + "adxora\" ]  &&  rm -f " + remoteFolder + "adxora\n";
                cmdRmFiles += "[ -f \"" + remoteFolder + "adxpgs\" ]  &&  rm -f " + remoteFolder + "adxpgs\n";
            }
            else
            {
                cmdRmFiles = "IF EXIST \"" + remoteFolder + "adxora\"  DEL /F /Q \"" + remoteFolder + "adxora\"\r\n";
                cmdRmFiles += "IF EXIST \"" + remoteFolder + "adxodbc\"  DEL /F /Q \"" + remoteFolder + "adxodbc\"\r\n";
                cmdRmFiles += "IF EXIST \"" + remoteFolder + "adxpgs\"  DEL /F /Q \"" + remoteFolder + "adxpgs\"\r\n";
            }

            string result;
            result = AdxAdmSolution.AdxSadfsqCli.RunCmd(cmdRmFiles, out var stdOutput, out var stdError);
            // Any stderr output counts as failure, just like a non-OK code.
            if (result != AdxServer.CST_RESPONSE_OK || stdError != string.Empty)
            {
                // On Unix, when the remote execution user is not root, the same commands are
                // retried once through RunUnixCmd with its flag set to true; the warning labels
                // this a sudoer retry.
                if (RuntimePlatform?.ToUpper() == "UNIX" && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                {
                    TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                    result = AdxAdmSolution.AdxSadfsqCli.RunUnixCmd(cmdRmFiles, true, out stdOutput, out stdError);
                }

                // This re-checks either the retry result or, when no retry happened, the original
                // result.
                if (result != AdxServer.CST_RESPONSE_OK || stdError != string.Empty)
                {
                    TraceHelper.Error("Error while deleting existing files adxodbc, adxora or adxpgs. (LibAdm.CleanUpAdxOdbcAdxOraCommon)" + Resources.Configuration.Config.LocalPlatformBr + stdError);
                    return result;
                }
            }

            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Create the X3APPLI.ini file inside the folder.
        ///
        /// This file will be used to launch the server and define server's parameters.
        /// </summary>
        /// <param name="pfSep"></param>
        private string GenerationScriptsX3AppliCreateX3APPLIini(string scriptsPath, string pfSep)
        {
            string strType;
            string databaseName = string.Empty;
            // Local path of the ini file inside the temporary script folder.
            string x3Appli = scriptsPath + Resources.Configuration.Config.LocalPlatformSep + "X3APPLI.ini";

            // The local copy is removed first, so that the file present afterwards is either the
            // one just retrieved or the one just written.
            if (File.Exists(x3Appli))
            {
                File.Delete(x3Appli);
            }

            // The remote X3APPLI.ini takes precedence. If it transfers successfully it is kept
            // unchanged and DbType is not checked at all; only otherwise is a new file built.
            if (AdxAdmSolution.AdxSadfsqCli.GetFile(RemoteMainFolderdDir + pfSep + "X3APPLI.ini", x3Appli)?.ToUpper() == AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("File '" + RemoteMainFolderdDir + pfSep + "X3APPLI.ini' retrieved from '" + AdxAdmSolution.AdxSadfsqCli.GetHostName() + "'. (LibAdm.GenerationScriptsX3AppliCreateX3APPLIini)");
            }
            else
            {
                using (var oScriptFile = new StreamWriter(x3Appli, false, Codage_8859_1))
                {
                    // This picks the type label and database name. Oracle appends DbVersion and
                    // uses OraSid, so DbVersion "19" gives "CR Oracle19". SQL Server, Azure pool
                    // and PostgreSQL use SqlBase. An unknown type returns an error after the
                    // writer has already created an empty local file.
                    switch (DbType?.ToUpper())
                    {
                        case "ORACLE":
                            strType = "CR Oracle" + DbVersion;
                            databaseName = OraSid;
                            break;

                        case "AZUREPOOL":
                        case "SQLSERVER":
                            strType = "SQL Server";
                            databaseName = SqlBase;
                            break;

                        case "POSTGRESQL":
                            strType = "PostgreSQL";
                            databaseName = SqlBase;
                            break;

                        default:
                        {
                            TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.GenerationScriptsX3AppliCreateX3APPLIini)");
                            return "ERR_UNKNOWN_DATABASE_TYPE";
                        }
                    }

                    // Writes one line of '#'-separated fields: folder, server, port, remote main
                    // dir, type label, X73, folder again, database name, then five empty fields.
                    // Example: "ABC#srv#1234#D:\F\ABC#SQL Server#X73#ABC#db#####".
                    oScriptFile.WriteLine(ParentFldNameMain + "#" + RuntimeServer + "#" + X3RuntimePort + "#" + RemoteMainFolderdDir + "#" + strType + "#X73#" + ParentFldNameMain + "#" + databaseName +
                                                 "#####");
                }

                TraceHelper.Info("Creation of '" + RemoteMainFolderdDir + pfSep + "X3APPLI.ini' done.");
            }

            return AdxServer.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Builds an SQL*Plus script that defines DOSSREF as the folder name and creates the role
        /// &amp;DOSSREF._ADX_SYS. The period ends the substitution variable, so folder ABC yields
        /// role ABC_ADX_SYS. The script grants session/DDL privileges and select rights on
        /// dictionary tables, v_$ views and DBA views to that role, grants the DBA views to SYSTEM
        /// with grant option, and ends with exit so sqlplus returns. Lines are padded with spaces
        /// and end with CRLF.
        /// </summary>
        private string GetADXSysRolesScript()
        {
            string stContent = "";

            stContent = stContent + "DEFINE DOSSREF=" + ParentFldNameMain + "                                         \r\n" +
                        "                                                                            \r\nCREATE ROLE &DOSSREF._ADX_SYS;                                              \r\n" +
                        "                                                                            \r\ngrant                                                                       \r\n" +
                        "        create session,                                                     \r\n" +
                        "        create table,                                                       \r\n" +
                        "        create view,                                                        \r\n" +
                        "        create trigger,                                                     \r\n" +
                        "        create ANY trigger,                                                     \r\n" +
                        "        create sequence,                                                    \r\n" +
                        "        create procedure,                                                   \r\n" +
                        "        alter session                                                       \r\n" +
                        "        to &DOSSREF._ADX_SYS ;                                              \r\n" +
                        "                                                                            \r\n" +
                        "grant select on sys.obj$ to &DOSSREF._ADX_SYS ;                             \r\n" +
                        "grant select on sys.ind$ to &DOSSREF._ADX_SYS ;                             \r\n" +
                        "grant select on sys.col$ to &DOSSREF._ADX_SYS ;                             \r\n" +
                        "grant select on sys.icol$ to &DOSSREF._ADX_SYS ;                            \r\n" +
                        "grant select on sys.user$ to &DOSSREF._ADX_SYS ;                            \r\n" +
                        "                                                                            \r\n" +
                        "grant select on v_$session to &DOSSREF._ADX_SYS ;                           \r\n" +
                        "grant select on v_$process to &DOSSREF._ADX_SYS ;                           \r\n" +
                        "grant select on v_$parameter to &DOSSREF._ADX_SYS ;                         \r\n" +
                        "                                                                            \r\n" +
                        "REM --------------------------                                              \r\n" +
                        "REM                                                                         \r\n" +
                        "                                                                            \r\n" +
                        "grant select on v_$database to &DOSSREF._ADX_SYS;                           \r\n" +
                        "grant select on v_$instance to &DOSSREF._ADX_SYS;                           \r\n" +
                        "                                                                            \r\n" +
                        "REM --------------------------                                              \r\n" +
                        "grant select on v_$sgainfo to &DOSSREF._ADX_SYS;                            \r\n" +
                        "                                                                            \r\n" +
                        "grant select on v_$pgastat to &DOSSREF._ADX_SYS;                            \r\n" +
                        "grant select on v_$sgastat to &DOSSREF._ADX_SYS;                            \r\n" +
                        "grant select on v_$statname to &DOSSREF._ADX_SYS ;                          \r\n" +
                        "grant select on v_$sesstat  to &DOSSREF._ADX_SYS ;                          \r\n" +
                        "grant select on v_$sqltext_with_newlines  to &DOSSREF._ADX_SYS ;            \r\n" +
                        "grant select on v_$LOCK   to &DOSSREF._ADX_SYS ;                            \r\n" +
                        "                                                                            \r\n" +
                        "REM --------------------------                                              \r\n" +
                        "REM This rights need to be set on users too                                 \r\n" +
                        "                                                                            \r\n" +
                        "grant select on DBA_OBJECTS  to &DOSSREF._ADX_SYS ;                         \r\n" +
                        "grant select on dba_tab_privs to &DOSSREF._ADX_SYS;                         \r\n" +
                        "grant select on dba_role_privs to &DOSSREF._ADX_SYS;                        \r\n" +
                        "grant select on dba_roles to &DOSSREF._ADX_SYS;                             \r\n" +
                        "                                                                            \r\n" +
                        "REM ------------------------------------------;                             \r\n" +
                        "REM GRANT FOR SYSTEM                                                        \r\n" +
                        "REM ------------------------------------------;                             \r\n" +
                        "                                                                            \r\n" +
                        "grant select on DBA_OBJECTS  to SYSTEM with grant option ;                  \r\n" +
                        "grant select on dba_tab_privs to SYSTEM with grant option;                  \r\n" +
                        "grant select on dba_role_privs to SYSTEM with grant option;                 \r\n" +
                        "grant select on dba_roles to SYSTEM with grant option;                      \r\n" +
                        "                                                                            \r\n" +
                        "                                                                            \r\nexit                                                                        \r\n";
            return stContent;
        }

        /// <summary>
        /// Create the script to create admistration roles and grants
        /// </summary>
        /// <param name="remoteSqlFilename"></param>
        /// <returns></returns>
        private string Create_ADX_SYSRoles(string remoteSqlFilename)
        {
            // Uploads the generated role script text to the given remote path and returns
            // PutFile's code, which the Oracle writer compares with CST_RESPONSE_OK.
            return AdxAdmSolution.AdxSadfsqCli.PutFile(remoteSqlFilename, GetADXSysRolesScript());
        }

        /// <summary>
        /// Unix entry path. It uses the same step order as the Windows path, but takes the
        /// separator from the remote client and uses a single create-user writer with no DbType
        /// dispatch here.
        /// </summary>
        private string GenerationScriptsAppliUnix()
        {
            string localTempPath = GetLocalTempScriptPath(false);
            string pfSep = AdxAdmSolution.AdxSadfsqCli.PfSeparator;
            string scriptPath = RemoteMainFolderdDir + pfSep + "FILPLAT";
            string sysapPath = RemoteMainFolderdDir + pfSep + "FILPLATSYS";
            string adxCreateX3 = GetCreateUserScriptName(ParentFldNameMain);

            SolutionHelper scriptGenHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            string result;

            string appliGenResult = GenerationScriptsX3AppliCreateX3APPLIini(localTempPath, pfSep);
            if (appliGenResult != AdxServer.CST_RESPONSE_OK)
            {
                return appliGenResult;
            }

            if (!BUpdate)
            {
                // Runs only when BUpdate is false; a single .sh writer covers every database type
                // on Unix.
                appliGenResult = GenerationScriptsAppliUnixAdxcreateX3Sh(localTempPath, scriptPath, adxCreateX3, pfSep,
                    scriptGenHelper);
                if (appliGenResult != AdxServer.CST_RESPONSE_OK)
                {
                    return appliGenResult;
                }
            }

            appliGenResult = GenerationScriptsApplilstFilPlatCommon(localTempPath, scriptPath, sysapPath, pfSep, scriptGenHelper);
            if (appliGenResult != AdxServer.CST_RESPONSE_OK)
            {
                return appliGenResult;
            }

            // In update mode a local x3.new marker containing one space is written, and the remote
            // .users/.passwd creation is skipped.
            if (BUpdate)
            {
                //Création d'un fichier d'upgrade avec un caractère non 'saisi sur la console'
                using (var oSw = new StreamWriter(localTempPath + "\\x3.new", false, Codage_8859_1))
                {
                    oSw.Write(" ");
                }
            }
            else
            {
                // touch creates missing files but leaves existing ones' content intact and only
                // updates their timestamps. The stdout of this and the next call lands in result,
                // which is not used afterwards.
                string cmdTouch = "touch " + RemoteMainFolderdDir + "/.users\n";
                cmdTouch = cmdTouch + "touch " + RemoteMainFolderdDir + "/.passwd\n";
                appliGenResult = AdxAdmSolution.AdxSadfsqCli.RunCmd(cmdTouch, out result, out var stdError2);
                if (appliGenResult != AdxServer.CST_RESPONSE_OK || stdError2 != string.Empty)
                {
                    TraceHelper.Error("Error when creating files .users and .passwd in main folder : " + appliGenResult + ". (LibAdm.GenerationScriptsAppliUnix)" + Resources.Configuration.Config.LocalPlatformBr + stdError2);
                    return appliGenResult;
                }
            }

            {
                // The X3_PUB .users file is touched in both modes; the inner block keeps cmdTouch2
                // and stdError3 local to this step.
                string cmdTouch2 = "touch " + RemoteFoldersDir + "/X3_PUB/.users\n";
                appliGenResult = AdxAdmSolution.AdxSadfsqCli.RunCmd(cmdTouch2, out result, out var stdError3);
                if (appliGenResult != AdxServer.CST_RESPONSE_OK || stdError3 != string.Empty)
                {
                    TraceHelper.Error("Error when creating file .users in X3_PUB : " + appliGenResult + ". (LibAdm.GenerationScriptsAppliUnix)" + Resources.Configuration.Config.LocalPlatformBr + stdError3);
                    return appliGenResult;
                }
            }

            return AdxServer.CST_RESPONSE_OK;
        }
        #endregion

    }
}
