/*
 * Runs the console launcher's solution-level actions: interactive manual setup of a database
 * component, unpublishing a solution, creating a solution from a target file, database and
 * runtime-port checks, and exporting lists of values read from a host to a file.
 * ManualDbConfiguration asks for the database type, server, platform, version and paths, then
 * passes the answers to a builder method that fills a DATABASE component from the factory with
 * keyed settings. Most public actions call LoadTargetSolution first. On failure they report
 * through ExitWithMessage and return. The list exporters share ConnectClient, which retries the
 * remote connection.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Configuration;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution.Configurators;

namespace BeldeLix.Console.Solution
{
    public partial class Launcher : BeldeLix.Console.Launcher.CLauncherBase
    {
        /// <summary>
        /// Configuration manuelle du composant Database.
        /// </summary>
        private IAdxComponent ManualDbConfiguration(IAdxComponent adxComponentApplication)
        {
            // The allowed database types. The answer selects every later branch, and in the final
            // switch it selects which builder runs.
            List<string> serverDbTypeExists = new List<string> { "SQLSERVER", "ORACLE", "AZUREPOOL", "POSTGRESQL" };
            string serverDbType = PromptHelper.EnterValue("Type of database (Default: SQLSERVER) - " + string.Join(", ", serverDbTypeExists), "SQLSERVER", PromptHelper.EnterValueOption.IsAllowedValue, serverDbTypeExists);
            // Default platform offered in the next prompt. It starts as WIN64 and becomes UNIX
            // only for POSTGRESQL. The user can still override it.
            string SADWinPlat = "WIN64";
            string dbServerNameQuestion = "Name of server hosting database (Syntax: 'DbServerHostname.domain.com, DbPort') - DbPort: optional";

            // Only the help text differs between the two branches. The question shown is the same
            // in both.
            if (serverDbType == "POSTGRESQL")
            {
                SADWinPlat = "UNIX";
                PromptHelper.ShowPromptInfo(dbServerNameQuestion);
                PromptHelper.ShowPromptDefault(_textHelper.GetText("tbDatabasePostgreSQL_tooltip"));
            }
            else
            {
                PromptHelper.ShowPromptInfo(dbServerNameQuestion);
                PromptHelper.ShowPromptDefault(_textHelper.GetText("tbDatabaseServer_tooltip"));
            }
            // Accepted as typed. The host and an optional ", port" suffix are split only by
            // GetComponentAuroraPsql, so for other types the whole string becomes the server name.
            string dbServerName = PromptHelper.EnterValue(dbServerNameQuestion);
            // IsAllowedValue limits the answer to WIN64 or UNIX. Later, UNIX switches path
            // separators to "/".
            string platformType = PromptHelper.EnterValue("Type of db platform (Default: " + SADWinPlat + ")", SADWinPlat, PromptHelper.EnterValueOption.IsAllowedValue, new List<string> { "WIN64", "UNIX" });
            
            string dbName = null;
            List<string> versionsDb = new List<string>();
            string dbVersion;
            if (serverDbType == "POSTGRESQL")
            {
                // Only POSTGRESQL asks for a database name. The default is the application
                // component's name in lower case, and it is null when that name is null.
                dbName = adxComponentApplication.Name?.ToLower();
                dbName = PromptHelper.EnterValue("Name of the database (Default: " + dbName + ")", dbName);
                // Each version is shown in full, but only its major number is kept as an accepted
                // answer. For example, a listed 15.4 is displayed as "15.4" while the allowed
                // value is "15".
                foreach (Version psqlStringVersion in RequirementHelper.GetRequiredAuroraVersions())
                {
                    PromptHelper.ShowPromptDefault($"{psqlStringVersion}");
                    versionsDb.Add(psqlStringVersion.Major.ToString());
                }
                // The default offered is the last entry collected, so the order of the helper's
                // list decides the default. The answer must be one of the collected entries.
                dbVersion = PromptHelper.EnterValue("DBMS version (Default: " + versionsDb.Last() + ")", versionsDb.Last(), PromptHelper.EnterValueOption.IsAllowedValue, versionsDb);
            }
            else if (serverDbType == "ORACLE")
            {
                // For Oracle the full version string is both shown and accepted, unlike the
                // major-only values used for PostgreSQL.
                foreach (Version oraStringVersion in RequirementHelper.GetRequiredMinOracleVersions())
                {
                    PromptHelper.ShowPromptDefault($"{oraStringVersion}");
                    versionsDb.Add(oraStringVersion.ToString());
                }
                dbVersion = PromptHelper.EnterValue("DBMS version (Default: " + versionsDb.Last() + ")", versionsDb.Last(), PromptHelper.EnterValueOption.IsAllowedValue, versionsDb);
            }
            else
            {
                // Both AZUREPOOL and SQLSERVER come here. Each pair is shown as "key:version", but
                // only the version text is stored as an allowed answer.
                foreach (KeyValuePair<int, Version> sqlStringVersion in RequirementHelper.GetSQLVersions())
                {
                    PromptHelper.ShowPromptDefault(string.Format("{0}:{1}", sqlStringVersion.Key, sqlStringVersion.Value));
                    versionsDb.Add(sqlStringVersion.Value.ToString());
                }
                dbVersion = PromptHelper.EnterValue("DBMS version (Default: " + versionsDb.Last() + ")", versionsDb.Last(), PromptHelper.EnterValueOption.IsAllowedValue, versionsDb);
            }

            // The three values below keep these defaults when a type skips the matching prompt.
            // POSTGRESQL keeps an empty install path. Oracle keeps a null tool path and SSL mode.
            string dbmsInstallationPath = string.Empty;
            string odbcToolPath = null;
            string activeSslMode = null;

            // The DBMS installation path is asked for every type except POSTGRESQL.
            if (serverDbType != "POSTGRESQL")
            {
                const string dbmsInstallationPathQuestion = "DBMS installation path";
                PromptHelper.ShowPromptInfo(dbmsInstallationPathQuestion);
                PromptHelper.ShowPromptDefault(_textHelper.GetText("tbDbmsInstallationPath_tooltip"));
                dbmsInstallationPath = PromptHelper.EnterValue(dbmsInstallationPathQuestion);              
            }

            if (serverDbType == "POSTGRESQL")
            {
                // Suggests the first client-tools folder found on the application server through
                // its remote client. If the lookup returns null or nothing, the suggestion is null
                // and the prompt shows an empty default.
                string folderInstallOdbcTool = ((ModuleCtrl)_solutionCTRL).GetODBCToolsAuroraPsqlDirectory(_solutionCTRL.GetClientSadFsq(adxComponentApplication.ServerName))?.FirstOrDefault();
                string odbcToolPathQuestion = "Client tool path (Default: " + folderInstallOdbcTool + ")";
                PromptHelper.ShowPromptInfo(odbcToolPathQuestion);
                PromptHelper.ShowPromptDefault(_textHelper.GetText("tbDatabaseOdbcToolsAuroraPsql_tooltip"));
                odbcToolPath = PromptHelper.EnterValue(odbcToolPathQuestion, folderInstallOdbcTool);
                // The SSL mode is asked only for POSTGRESQL and stored as given in
                // database.lornetro.sslmode. "Require" is used when the user keeps the default.
                List<string> sslModeExists = new List<string>() { "Disable", "Prefer", "Require", "VerifyCA", "VerifyFull" };
                string activeSslModeDefault = "Require";
                // This call passes default(EnterValueOption) rather than IsAllowedValue together
                // with the list of modes.
                activeSslMode = PromptHelper.EnterValue("SSL mode required (Default: " + activeSslModeDefault + ") ?", activeSslModeDefault, default(PromptHelper.EnterValueOption), sslModeExists);
            }
            else if (serverDbType != "ORACLE")
            {
                string folderInstallOdbcTool = ((ModuleCtrl)_solutionCTRL).GetODBCToolsDirectory(_solutionCTRL.GetClientSadFsq(adxComponentApplication.ServerName))?.FirstOrDefault();
                string odbcToolPathQuestion = "ODBC tool path (Default: " + folderInstallOdbcTool + ")";
                PromptHelper.ShowPromptInfo(odbcToolPathQuestion);
                PromptHelper.ShowPromptDefault(_textHelper.GetText("tbDatabaseOdbcTools_tooltip"));
                odbcToolPath = PromptHelper.EnterValue(odbcToolPathQuestion, folderInstallOdbcTool);
            }
            
            string pathDatabaseFiles = string.Empty;
            // Only ORACLE and SQLSERVER ask for a database files folder. AZUREPOOL and POSTGRESQL
            // leave it empty.
            if (serverDbType == "ORACLE" || serverDbType == "SQLSERVER")
            {
                const string pathDatabaseFilesQuestion = "Path of the database files";
                PromptHelper.ShowPromptInfo(pathDatabaseFilesQuestion);
                // The default is a "database" sibling of the application folder. For example, an
                // application path D:\apps\sol\runtime gives D:\apps\sol\database.
                string defaultPathDatabaseFiles = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(adxComponentApplication.Path), "database");
                // On UNIX the backslashes produced by Path.Combine are turned into "/". The answer
                // must pass the MustExist option.
                if (platformType == "UNIX") defaultPathDatabaseFiles = defaultPathDatabaseFiles.Replace(@"\", "/");
                PromptHelper.ShowPromptDefault(_textHelper.GetText("tbDatabase_tooltip"));
                pathDatabaseFiles = PromptHelper.EnterValue(pathDatabaseFilesQuestion + ". Default: " + defaultPathDatabaseFiles, defaultPathDatabaseFiles, PromptHelper.EnterValueOption.MustExist);
            }

            // Selects the builder for the chosen type. AZUREPOOL gets the literal pool name
            // "elasticPoolName". The ORACLE case returns null instead of a component. SQLSERVER
            // falls to default.
            switch (serverDbType) {
                case "AZUREPOOL":
                    return GetComponentSQLServerAzure("elasticPoolName", dbServerName, platformType, dbVersion, dbmsInstallationPath, odbcToolPath, pathDatabaseFiles, adxComponentApplication);
                case "POSTGRESQL":
                    return GetComponentAuroraPsql(dbName, dbServerName, platformType, dbVersion, odbcToolPath, activeSslMode, adxComponentApplication);
                case "ORACLE":
                    return null;
                default:
                    return SQLDatabaseDictionary(dbServerName, platformType, dbVersion, dbmsInstallationPath, odbcToolPath, pathDatabaseFiles, adxComponentApplication);
            }
            
        }


        /// <summary>
        /// Renvoi une instance SQLSERVER configurée.
        /// </summary>
        /// <returns>Renvoi une instance SQLSERVER configurée.</returns>
        private IAdxComponent SQLDatabaseDictionary(string dbServerName, string platformType, string dbVersion, string dbmsInstallationPath, string odbcToolPath, string pathDatabaseFiles, IAdxComponent compApplication)
        {
            // Separator for the four derived sub-folders. SolutionHelper.IsLinux decides from the
            // platform answer.
            var separatorPath = SolutionHelper.IsLinux(platformType) ? "/" : @"\";
            // Starts from a new DATABASE component built by the factory with the current
            // configuration, then overwrites its identity fields and adds settings by key.
            IAdxComponent _adxComponentDatabase = CAdxComponentFactory.GetAdxComponentFromType("DATABASE", true, _cfgConfig);
            // The value stored as database.lornetro.sqlbase comes from this expression and the
            // next line. When the factory component has no name, it uses the application name in
            // lower case. When the factory component has a name, it stores an empty string.
            string _dbName = _adxComponentDatabase.Name?.ToLower();
            _dbName = string.IsNullOrEmpty(_dbName) ? compApplication.Name?.ToLower() : string.Empty;
            _adxComponentDatabase.Add("database.lornetro.sqlbase", _dbName);
            // The component is named after the application with a "_DATABASE" suffix. For example,
            // application SOL1 gives SOL1_DATABASE. It also takes the application's version.
            _adxComponentDatabase.Name = compApplication.Name + "_DATABASE";
            _adxComponentDatabase.Family = "DATABASE";
            _adxComponentDatabase.Type = "SQLSERVER";
            _adxComponentDatabase.ServerName = dbServerName;
            _adxComponentDatabase.Version = compApplication.Version;
            // Built locally as NOT_PUBLISHED and flagged manualconf so later steps can tell it
            // came from manual answers.
            _adxComponentDatabase.Status = CAdxComponentStatus.NOT_PUBLISHED;
            _adxComponentDatabase.Add("component.database.path", pathDatabaseFiles);
            _adxComponentDatabase.Add("component.database.platform", platformType);
            _adxComponentDatabase.Add("component.database.manualconf", bool.TrueString);
            // new Version throws if the text cannot be parsed, unlike the TryParse used in the
            // Azure builder.
            Version dbKeyVersion = new Version(dbVersion);
            // Majors above 100 are converted through GetInternalSQLVersion, so only its major is
            // stored in dbver. For example, "2019.0" has major 2019 and is converted, while "15.0"
            // stays as 15. dbsver is always "0".
            if (dbKeyVersion.Major > 100)
                dbKeyVersion = RequirementHelper.GetInternalSQLVersion(dbKeyVersion.Major);
            _adxComponentDatabase.Add("database.software.dbver", dbKeyVersion.Major.ToString());
            _adxComponentDatabase.Add("database.software.dbsver", "0");
            _adxComponentDatabase.Add("database.software.dbhome", dbmsInstallationPath);
            _adxComponentDatabase.Add("database.software.sqlodbctools", odbcToolPath);
            // Each working folder is built under the files path. For example, D:\db with WIN64
            // gives D:\db\traces, D:\db\data, D:\db\logs and D:\db\scripts. Under UNIX the
            // separator is "/". An empty path yields "\traces" and similar.
            _adxComponentDatabase.Add("database.lornetro.dbdirtra", pathDatabaseFiles + separatorPath + "traces");
            _adxComponentDatabase.Add("database.lornetro.sqldirdat", pathDatabaseFiles + separatorPath + "data");
            _adxComponentDatabase.Add("database.lornetro.sqldirlog", pathDatabaseFiles + separatorPath + "logs");
            _adxComponentDatabase.Add("database.lornetro.sqldirscr", pathDatabaseFiles + separatorPath + "scripts");
            return _adxComponentDatabase;
        }

        /// <summary>
        /// Renvoi une instance SQLSERVERAZURE configurée.
        /// </summary>
        /// <returns>Renvoi une instance SQLSERVERAZURE configurée.</returns>
        private IAdxComponent GetComponentSQLServerAzure(string elasticPoolName, string dbServerName, string platformType, string dbVersion, string dbmsInstallationPath, string odbcToolPath, string pathDatabaseFiles, IAdxComponent compApplication)
        {
            // Fills the same base fields as SQLDatabaseDictionary, with the same sqlbase rule. The
            // type is AZUREPOOL and the server name is lower-cased. It also stores the elastic
            // pool name. It does not add the four traces/data/logs/scripts folders.
            IAdxComponent adxComponentDatabase = CAdxComponentFactory.GetAdxComponentFromType("DATABASE", true, _cfgConfig);
            string dbName = adxComponentDatabase.Name?.ToLower();
            dbName = string.IsNullOrEmpty(dbName) ? compApplication.Name?.ToLower() : string.Empty;
            adxComponentDatabase.Add("database.lornetro.sqlbase", dbName);
            adxComponentDatabase.Name = compApplication.Name + "_DATABASE";
            adxComponentDatabase.Family = "DATABASE";
            adxComponentDatabase.Type = "AZUREPOOL";
            adxComponentDatabase.ServerName = dbServerName.ToLower();
            adxComponentDatabase.Version = compApplication.Version;
            adxComponentDatabase.Status = CAdxComponentStatus.NOT_PUBLISHED;
            adxComponentDatabase.Add("component.database.elasticpoolname", elasticPoolName);
            adxComponentDatabase.Add("component.database.path", pathDatabaseFiles);
            adxComponentDatabase.Add("component.database.platform", platformType);
            adxComponentDatabase.Add("component.database.manualconf", bool.TrueString);

            // TryParse makes an unparsable version non-fatal here. In that case dbver is simply
            // not added, and majors above 100 are converted as in the SQL Server builder.
            if (Version.TryParse(dbVersion, out Version dbKeyVersion))
            {
                if (dbKeyVersion.Major > 100)
                    dbKeyVersion = RequirementHelper.GetInternalSQLVersion(dbKeyVersion.Major);
                adxComponentDatabase.Add("database.software.dbver", dbKeyVersion.Major.ToString());
            }

            adxComponentDatabase.Add("database.software.dbsver", "0");
            adxComponentDatabase.Add("database.software.dbhome", dbmsInstallationPath);
            adxComponentDatabase.Add("database.software.sqlodbctools", odbcToolPath);
            return adxComponentDatabase;
        }

        /// <summary>
        /// Renvoi une instance AuroraPsql configurée.
        /// </summary>
        /// <returns>Renvoi une instance AuroraPsql configurée.</returns>
        private IAdxComponent GetComponentAuroraPsql(string dbName, string dbServerName, string platformType, string dbVersion, string odbcToolPath, string activeSslMode, IAdxComponent compApplication)
        {
            // Builds a POSTGRESQL component. The server answer may carry a port after a comma.
            IAdxComponent adxComponentDatabase = CAdxComponentFactory.GetAdxComponentFromType("DATABASE", true, _cfgConfig);
            string tempServerName = dbServerName;
            string dbServerHostName = dbServerName;
            // Used when the answer has no comma.
            string dbPort = "5432"; // PostgreSQL Default Port
            // Vérification de la présence d'un numéro de port
            if (dbServerHostName.IndexOf(",") >= 0)
            {
                // Splits at the first comma and trims both parts. For example, "pg.example.com,
                // 5433" gives host pg.example.com and port 5433. "pg.example.com" alone keeps port
                // 5432.
                tempServerName = dbServerHostName.Substring(0, dbServerHostName.IndexOf(","))?.Trim();
                dbPort = dbServerHostName.Substring(dbServerHostName.IndexOf(",") + 1)?.Trim();
            }

            adxComponentDatabase.Name = compApplication.Name + "_DATABASE";
            adxComponentDatabase.Family = "DATABASE";
            adxComponentDatabase.Type = "POSTGRESQL";
            // Only the host part is stored as the server name, in lower case. The port goes to its
            // own key on the next line.
            adxComponentDatabase.ServerName = tempServerName.ToLower();
            adxComponentDatabase.Add("database.lornetro.sqlport", dbPort);
            adxComponentDatabase.Status = CAdxComponentStatus.NOT_PUBLISHED;
            adxComponentDatabase.Add("component.database.platform", platformType);
            adxComponentDatabase.Add("component.database.manualconf", bool.TrueString);
            // Unlike the SQL Server builders, this one does not copy the application's version to
            // Version. It stores the fixed component version "R090" under a key instead.
            adxComponentDatabase.Add("component.database.version", "R090");
            // dbver gets the major-only text chosen in the prompt, with no conversion. The
            // database name and SSL mode are stored as entered.
            adxComponentDatabase.Add("database.software.dbver", dbVersion);
            adxComponentDatabase.Add("database.lornetro.sqlbase", dbName);
            adxComponentDatabase.Add("database.lornetro.sslmode", activeSslMode);
            
            return adxComponentDatabase;
        }

        /// <summary>
        /// Prompts for each database-related setting in a fixed order through EditParameter on the
        /// given solution, then saves the solution through the controller.
        /// </summary>
        private void ConfigureParameters(IAdxSolution solution)
        {
            PromptHelper.ShowPromptInfo("");
            PromptHelper.ShowPromptInfo("Please, enter the following parameters to configure the database component: ");

            // Keys are edited in this order: server name, instance, internal login and password,
            // folder password, DBMS home, then ODBC tools.
            List<string> listPathKeyToAskFor = new List<string>();
            listPathKeyToAskFor.Add("component.database.servername");
            listPathKeyToAskFor.Add("database.lornetro.sqlinstance");
            listPathKeyToAskFor.Add("database.software.sqlinternallogin");
            listPathKeyToAskFor.Add("database.software.sqlinternalpwd");
            listPathKeyToAskFor.Add("database.software.sqlfolderpwd");
            listPathKeyToAskFor.Add("database.software.dbhome");
            listPathKeyToAskFor.Add("database.software.sqlodbctools");

            foreach (string temp in listPathKeyToAskFor)
                this.EditParameter(temp, solution);

            // Saving happens only after every key has been edited, so all answers are written
            // together.
            _solutionCTRL.SaveSolution(solution, null, true, _cfgConfig);
        }

        /// <summary>
        /// Supprime une solution.
        /// </summary>
        public void UnpublishSolution()
        {
            // Drops the solution on its host and then removes it from the locally known list.
            WriteInfoMessage("Unpublish Solution process");
            LoadTargetSolution();

            // The solution as stored on the host supplies the server and the components passed to
            // the configurator, not the target file.
            IAdxSolution adxSolutionHost = LoadSolutionFromHost();

            // Unpublish solution
            IServer srvTarget = ServerProvider.GetServer(adxSolutionHost.Server, _cfgConfig);
            // The controller must authenticate against the host's server before the drop runs. On
            // failure it exits with PROGRESS_FAIL.
            if (!((ModuleCtrl)_solutionCTRL).LoadServer(srvTarget, _cfgConfig))
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Cannot authenticate with " + adxSolutionHost.Server);

            try
            {
                // The "/drop" argument makes the application configurator remove the solution. It
                // receives the XML of both the application and the main runtime components.
                var argumentConfigurator = new string[] { "/drop" };
                var applicationConfigurator = new ApplicationConfigurator(adxSolutionHost, adxSolutionHost.ComponentApplication.ToXml(), adxSolutionHost.ComponentRuntimeMain.ToXml(), argumentConfigurator, (ModuleCtrl)_solutionCTRL, _cfgConfig);
                // MonitorConfigurator's result must equal Ended. Any other status is treated as a
                // failed unpublish.
                if (!MonitorConfigurator((IAdxConfigurator)applicationConfigurator).Equals((int)ICfgConfigurator.ResultStatus.Ended))
                {
                    string OutMessage = "Error during Unpublishing solution " + adxSolutionHost.Name + ", from " + adxSolutionHost.Server;
                    ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, OutMessage);
                    return;
                }
            }
            catch (Exception exception)
            {
                // An exception from the configurator is logged with the localized title and
                // failure text before exiting.
                log.Error(_textHelper.GetText("titAppliConfiguration"));
                log.Error(_textHelper.GetText("errProgressEchec") + Config.LocalPlatformBr + exception.Message);
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Error during Unpublishing solution " + adxSolutionHost.Name + ", from " + adxSolutionHost.Server, exception);
                return;
            }
            // Reached only when the drop ended normally. The name is removed only if present, and
            // the list is saved in both cases.
            if (_moduleSolution.GetSolutionList().Contains(adxSolutionHost.Name))
                _moduleSolution.GetSolutionList().Remove(adxSolutionHost.Name);
            _moduleSolution.SaveSolutions();
            WriteInfoMessage("Solution " + adxSolutionHost.Name + " unpublished");
        }

        ///<summary>
        /// Méthode qui exécute la configuration de la Solution
        ///</summary>
        public void ConfigureSolution()
        {
            // Creates or updates the solution on its host from the loaded target file.
            WriteInfoMessage("Starting Solution creation process");
            LoadTargetSolution();

            // All three components (main runtime, application, database) must be in the target
            // file before anything is created.
            if (AdxSolTargetSolution.ComponentRuntimeMain == null || AdxSolTargetSolution.ComponentApplication == null || AdxSolTargetSolution.ComponentDatabase == null)
            {
                ExitWithMessage((int)ExitCodes.INVALID_SOLUTION_FILE, "Missing component, Target solution file is incomplete !");
                return;
            }

            // Create or update Application
            int ret = _solutionCTRL.CreateSolutionFromTarget(AdxSolTargetSolution);
            if (ret != (int)ExitCodes.NO_ERROR)
            {
                ExitWithMessage(ret, "Solution " + AdxSolTargetSolution.Name + " not created on host " + AdxSolTargetSolution.Server);
                return;
            }

            WriteInfoMessage("Solution " + AdxSolTargetSolution.Name + " created on host " + AdxSolTargetSolution.Server);
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Méthode qui exécute les vérifications liées à la base de données de la Solution
        /// </summary>
        public void DoVerifDB(int checkId)
        {
            // Runs one database check chosen by checkId and succeeds only when the check returns
            // "ok".
            WriteInfoMessage("Check Database configuration");
            LoadTargetSolution();

            // Exits through Config.Exit when the target has no database component, before the
            // configurator reads it.
            VerifyTargetComponentDatabase(AdxSolTargetSolution);
            var databaseConfigurator = new DatabaseConfigurator(AdxSolTargetSolution.ComponentDatabase.ToXml(), _solutionCTRL, _cfgConfig, AdxSolTargetSolution);

            string ret = null;
            // 1 checks Oracle DBS, 2 checks that the SQL Server "master" database is online, and 3
            // checks Oracle NTS. Any other value, including 0, runs the Oracle DBA check.
            switch (checkId)
            {
                case 1:
                    WriteInfoMessage("Check Oracle DBS");
                    ret = databaseConfigurator.VerifOracleDBS();
                    break;
                case 2:
                    WriteInfoMessage("Verify SqlServer SuperAdmin.");
                    ret = databaseConfigurator.VerifSqlServerDatabaseOnline("master");
                    break;
                case 3:
                    WriteInfoMessage("Verify Oracle NTS.");
                    ret = databaseConfigurator.VerifOracleNTS();
                    break;
                default:
                    WriteInfoMessage("Check Oracle DBA");
                    ret = databaseConfigurator.VerifyOracleDBA();
                    break;
            }
            // Every check reports success as the exact string "ok". Any other value ends with a
            // generic PROGRESS_FAIL message.
            if (ret != "ok")
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Internal error !");
                return;
            }

            WriteInfoMessage("Database configuration checked");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        ///     Vérifie la validité du composant database
        /// </summary>
        /// <param name="solution">la solution a vérifier</param>
        private void VerifyTargetComponentDatabase(IAdxSolution solution)
        {
            // When the database component is missing, the message is logged as fatal and the
            // process ends with INVALID_SOLUTION_FILE through Config.Exit.
            if (solution.ComponentDatabase == null)
            {
                string message = "Missing Database component, Target solution file is incomplete !";
                log.Fatal(message);
                WriteInfoMessage("---------------------------------------------------------------------");
                Config.Exit((int)ExitCodes.INVALID_SOLUTION_FILE, message);
            }
        }

        /// <summary>
        /// Méthode qui exécute la vérification d'un port libre pour la Solution
        /// </summary>
        public void DoVerifPort(int pnPort)
        {
            // Checks that a given port is free on the server of the main runtime component.
            string _OutMessage = null;
            WriteInfoMessage(string.Format("Starting Verify Runtime Port {0} Available process", pnPort));
            LoadTargetSolution();

            // When the target lacks a main runtime, a default one is created first, so the check
            // below always has a runtime component and a server name.
            if (AdxSolTargetSolution.ComponentRuntimeMain == null)
            {
                CreateDefaultTargetComponentRuntime(AdxSolTargetSolution);
            }

            // The port is sent as text along with the runtime and its server. Any reply other than
            // CST_RESPONSE_OK is used as the failure message.
            if ((_OutMessage = _solutionCTRL.VerifRuntimePortAvailable(pnPort.ToString(), AdxSolTargetSolution.ComponentRuntimeMain, ServerProvider.GetServer(AdxSolTargetSolution.ComponentRuntimeMain.ServerName, _cfgConfig))) != AdxServer.CST_RESPONSE_OK)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, _OutMessage);
                return;
            }

            WriteInfoMessage(string.Format("Verify Runtime Port {0} Available succeeded !", pnPort));
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Save Paramètre application.http.apachedir dans fichier
        /// </summary>
        /// <param name="pstrFileDest"></param>
        public void GetApacheDirList(string pstrFileDest)
        {
            // Filled by ApachedirList with key/value pairs, then written as "key;value" lines.
            // Hashtable enumeration order is unspecified, so the line order is not fixed.
            Hashtable DicData = new Hashtable();

            WriteInfoMessage("Starting Parameter Helper process for parameter application.http.apachedir");

            // The values are read from the solution's main host. Without one the action stops.
            if (SolutionMainHost == null)
            {
                ExitWithMessage((int)ExitCodes.INVALID_SOLUTION_FILE, "Missing Main host of working solution, Target solution file is incomplete !");
                return;
            }

            IServer _srvSol = ServerProvider.GetServer(SolutionMainHost, _cfgConfig);
            ISadFsq _OutIsadFsq = ConnectClient(_srvSol);
            // ConnectClient has already reported the failure, so the method only returns.
            if (_OutIsadFsq is null) return;

            if (((ModuleCtrl)_solutionCTRL).ApachedirList(_OutIsadFsq, DicData, _cfgConfig) != AdxServer.CST_RESPONSE_OK)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during the values retrieving ! - " + _srvSol.GetHostName());
                return;
            }

            try
            {
                // File.Delete does not fail when the file is absent, so each run starts the output
                // fresh. The file is then built one AppendAllText call per entry.
                System.IO.File.Delete(pstrFileDest);
                foreach (string _key in DicData.Keys)
                {
                    System.IO.File.AppendAllText(pstrFileDest, _key + ";" + DicData[_key] + Environment.NewLine);
                }
            }
            catch (Exception exception)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during result file saving ! ", exception);
                return;
            }
            WriteInfoMessage("Parameters retrieving ended with success");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Save Sql Instance List dans fichier
        /// </summary>
        /// <param name="pstrFileDest"></param>
        public void GetSQLInstanceList(string pstrFileDest)
        {
            // Filled by SQLInstanceList with one entry per instance. Each entry becomes its own
            // line, without the "key;value" form used by the other exporters.
            var dicData = new List<string>();
            string _OutMessage = null;

            WriteInfoMessage("Starting Parameter Helper process for parameter database.lornetro.sqlinstance");

            // Instances are read from the solution's database host. Without one the action stops.
            if (SolutionDatabaseHost == null)
            {
                ExitWithMessage((int)ExitCodes.INVALID_SOLUTION_FILE, "Missing Database host of working solution, Target solution file is incomplete !");
                return;
            }

            IServer _srvSol = ServerProvider.GetServer(SolutionDatabaseHost, _cfgConfig);
            ISadFsq _OutIsadFsq = ConnectClient(_srvSol);
            if (_OutIsadFsq is null) return;

            // The controller's reply message is passed to ExitWithMessage along with the host name
            // when it is not CST_RESPONSE_OK.
            if ((_OutMessage = _solutionCTRL.SQLInstanceList(_OutIsadFsq, dicData, _cfgConfig)) != AdxServer.CST_RESPONSE_OK)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during the values retrieving ! - " + _srvSol.GetHostName(), _OutMessage);
                return;
            }

            try
            {
                // As in the other exporters, the destination is removed first, then written line
                // by line.
                System.IO.File.Delete(pstrFileDest);
                foreach (string _data in dicData)
                {
                    System.IO.File.AppendAllText(pstrFileDest, _data + Environment.NewLine);
                }
            }
            catch (Exception exception)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during result file saving ! ", exception);
                return;
            }
            WriteInfoMessage("Parameters retrieving ended with success !");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Se connecte sur le serveur en paramètre et renvoi un SAD dessus.
        /// </summary>
        /// <param name="srvSol"></param>
        /// <returns>Renvoi un SAD.</returns>
        private ISadFsq ConnectClient(IServer srvSol)
        {
            // Makes up to three connection attempts on a new client for the server and returns it
            // once Connect replies CST_RESPONSE_OK. The attempt counter is the tryCount field, not
            // a local variable.
            ISadFsq _OutIsadFsq = ClientBuilder.NewSadfsq(srvSol, _cfgConfig);
            // Any value other than the OK response forces the first attempt.
            string _OutMessage = "Nok";
            tryCount = 3;
            while (_OutMessage != AdxServer.CST_RESPONSE_OK && tryCount > 0)
            {
                // No wait before the first attempt. Each retry first sleeps 60 s, so a host that
                // never answers costs two minutes of waiting.
                if (tryCount != 3)
                {
                    Thread.Sleep(60000);         // Attente retour du serveur
                    WriteInfoMessage("Waiting for connection on target host " + srvSol.GetHostName());
                }
                _OutMessage = ((IFSServer)_OutIsadFsq).Connect();
                tryCount--;
            }

            // After the attempts run out, the last reply is reported and null is returned. Every
            // caller here checks for null and returns.
            if (_OutMessage != AdxServer.CST_RESPONSE_OK)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "2-Could not connect to host " + srvSol.GetHostName() + " ! - ", _OutMessage);
                return null;
            }
            return _OutIsadFsq;
        }

        /// <summary>
        /// Save Sql Client Path List dans fichier
        /// </summary>
        /// <param name="pstrFileDest"></param>
        public void GetSQLClientPathList(string pstrFileDest)
        {
            // Filled by SqlClientPath with key/value pairs and written as "key;value" lines, in
            // Hashtable order.
            Hashtable DicData = new Hashtable();
            string _OutMessage = null;

            WriteInfoMessage("Starting Parameter Helper process for parameter database.software.dbhome");

            // The client paths are read from the solution's database host. Without one the action
            // stops.
            if (SolutionDatabaseHost == null)
            {
                ExitWithMessage((int)ExitCodes.INVALID_SOLUTION_FILE, "Missing Database host of working solution, Target solution file is incomplete !");
                return;
            }

            IServer _srvSol = ServerProvider.GetServer(SolutionDatabaseHost, _cfgConfig);
            ISadFsq _OutIsadFsq = ConnectClient(_srvSol);
            if (_OutIsadFsq is null) return;

            // A reply other than CST_RESPONSE_OK is reported together with the host name and that
            // reply.
            if ((_OutMessage = _solutionCTRL.SqlClientPath(_OutIsadFsq, DicData, _cfgConfig)) != AdxServer.CST_RESPONSE_OK)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during the values retrieving ! - " + _srvSol.GetHostName(), _OutMessage);
                return;
            }

            try
            {
                // The destination is cleared and rewritten, and any file error ends the action
                // with its exception.
                System.IO.File.Delete(pstrFileDest);
                foreach (string _key in DicData.Keys)
                {
                    System.IO.File.AppendAllText(pstrFileDest, _key + ";" + DicData[_key] + Environment.NewLine);
                }
            }
            catch (Exception exception)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during result file saving ! ", exception);
                return;
            }
            WriteInfoMessage("Parameters retrieving ended with success");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Save Oracle Home List dans fichier
        /// </summary>
        /// <param name="pstrFileDest"></param>
        public void GetOraHomeList(string pstrFileDest)
        {
            // Filled by OracleHomeList, then written as "key;value" lines like the other
            // exporters, but held in a typed Dictionary.
            Dictionary<string,string> DicData = new Dictionary<string, string>();
            string _OutMessage = null;

            WriteInfoMessage("Starting Parameter Helper process for parameter 'database.software.dbhome'");

            // Oracle homes are read from the solution's database host, which must be set.
            if (SolutionDatabaseHost == null)
            {
                ExitWithMessage((int)ExitCodes.INVALID_SOLUTION_FILE, "Missing Database host of working solution, Target solution file is incomplete !");
                return;
            }

            IServer _srvSol = ServerProvider.GetServer(SolutionDatabaseHost, _cfgConfig);
            ISadFsq _OutIsadFsq = ConnectClient(_srvSol);
            if (_OutIsadFsq is null) return;
            
            // A reply other than CST_RESPONSE_OK is reported with the host name and the reply.
            if ((_OutMessage = _solutionCTRL.OracleHomeList(_OutIsadFsq, DicData, _cfgConfig)) != AdxServer.CST_RESPONSE_OK)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during the values retrieving " + _srvSol.GetHostName(), _OutMessage);
                return;
            }

            try
            {
                // The output file is deleted and then written one entry per line. A write error
                // stops the action through ExitWithMessage.
                System.IO.File.Delete(pstrFileDest);
                foreach (string key in DicData.Keys)
                {
                    System.IO.File.AppendAllText(pstrFileDest, key + ";" + DicData[key] + Environment.NewLine);
                }
            }
            catch (Exception exception)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "An error occurred during result file saving ! ", exception);
                return;
            }
            WriteInfoMessage("Parameters retrieving ended with success");
            WriteInfoMessage("---------------------------------------------------------------------");
        }
    }
}
