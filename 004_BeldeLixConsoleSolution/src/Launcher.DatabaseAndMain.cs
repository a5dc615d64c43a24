using log4net;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Configuration;
using BeldeLix.Console.Launcher;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution.Configurators;

using System;
using System.Collections.Generic;
using System.IO;

namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Class Launcher - Contains all Launcher methods
    /// </summary>
    public partial class Launcher : CLauncherBase
    {
        /// <summary>
        /// Resets application status in adxinstalls.xml and solution.xml on remote server
        /// </summary>
        public bool ResetApplicationStatus()
        {
            WriteInfoMessage("---------------------------------------------------------------------");
            WriteInfoMessage("ResetApplicationStatus: Starting status reset process");
            WriteInfoMessage("---------------------------------------------------------------------");

            // Step 1: Database validation
            var dbStatus = CheckDatabaseStatus();
            // CheckDatabaseStatus returns a nullable bool: null means validation could not
            // complete, true means the database is active, and only false (idle) lets the reset go
            // on.
            if (!dbStatus.HasValue)
            {
                ExitWithMessage(ExitCode.SolutionError, "Cannot reset status: database validation failed due to preceding errors.");
                return false;
            }
            // An ACTIVE database blocks the reset, since the application status may only go back
            // to IDLE once the folder schema is gone.
            if (dbStatus.Value)
            {
                ExitWithMessage(ExitCode.SolutionError, "Cannot reset status: the database is still ACTIVE. Please drop the mother folder schema first before resetting.");
                return false;
            }

            WriteInfoMessage("");
            WriteInfoMessage("Database is IDLE. Resetting application status on remote server...");

            // Its Name is the key used below to find the application component in the remote
            // adxinstalls.xml.
            IAdxSolution targetSolution = AdxSolTargetSolution;

            // Host precedence is SolutionMainHost, then the application component's ServerName,
            // then the solution's Server; for example with SolutionMainHost null and
            // ComponentApplication.ServerName "srvA" the host is "srvA", and a null
            // ComponentApplication falls through to Server.
            string hostToContact = SolutionMainHost ?? targetSolution.ComponentApplication?.ServerName ?? targetSolution.Server;

            // Match hostToContact to AdxAccountServers if provided
            if (AdxAccountServers.Count > 0)
            {
                // The full name is computed once so each account server can be compared against
                // both the short and the full form of the host, ignoring case.
                string fullHostName = Server.GetFullHostName(hostToContact, _cfgConfig);
                bool found = false;
                // The loop has no break and only records that some account server matches; on a
                // match hostToContact keeps its own spelling rather than the server's.
                foreach (IServer server in AdxAccountServers)
                {
                    if (server.GetHostName().Equals(hostToContact, StringComparison.InvariantCultureIgnoreCase) ||
                        server.GetHostName().Equals(fullHostName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        found = true;
                    }
                }
                // With no match the first account server is used instead; for example host "srvA"
                // with account servers "srvB" and "srvC" contacts "srvB".
                if (!found)
                {
                    hostToContact = AdxAccountServers[0].GetHostName();
                }
            }

            // Checked after the account-server step because that step can replace an unmatched or
            // empty name with the first account server's name.
            if (string.IsNullOrEmpty(hostToContact))
            {
                ExitWithMessage(ExitCode.SolutionError, "Application server name not found in solution.");
                return false;
            }

            // The using block disposes the adxadmin client on every exit from it, including the
            // early returns on connect, read, lookup or write failure.
            using (var adxAdmin = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(Server.GetFullHostName(hostToContact, _cfgConfig), _cfgConfig), _cfgConfig))
            {
                // Any response other than CST_RESPONSE_OK counts as failure, and the response text
                // goes into the exit message.
                string response = adxAdmin.Connect();
                if (response != AdxServer.CST_RESPONSE_OK)
                {
                    ExitWithMessage(ExitCode.SolutionError, "Could not connect to adxadmin on " + hostToContact + ": " + response);
                    return false;
                }

                // Get current adxinstalls.xml
                string readResponse = adxAdmin.GetAdxInstall(out CAdxInstall adxInstall);
                // adxInstall, filled through the out parameter, is only used once the read reports
                // CST_RESPONSE_OK.
                if (readResponse != AdxServer.CST_RESPONSE_OK)
                {
                    ExitWithMessage(ExitCode.SolutionError, "Could not read adxinstalls.xml: " + readResponse);
                    return false;
                }

                // Find the application component and reset its status
                IAdxComponent appComponent = null;
                // Takes the first component whose name equals the solution name exactly (ordinal,
                // case-sensitive string equality) and whose family is APPLICATION.
                foreach (IAdxComponent component in adxInstall.Components)
                {
                    if (component.Name == targetSolution.Name && component.Family == CAdxComponentFamily.APPLICATION)
                    {
                        appComponent = component;
                        break;
                    }
                }

                if (appComponent == null)
                {
                    ExitWithMessage(ExitCode.SolutionError, "Application component not found in remote adxinstalls.xml.");
                    return false;
                }

                // The previous status is logged before it is overwritten so the log shows what was
                // reset.
                WriteInfoMessage($"  Current remote status: {appComponent.Status}");
                WriteInfoMessage("  Resetting to: " + CAdxComponentStatus.IDLE.ToString());
                // Only the in-memory adxInstall changes here; the server sees the new status only
                // once SetAdxInstall writes the whole structure back.
                appComponent.Status = CAdxComponentStatus.IDLE;

                // Save the updated adxinstalls.xml
                string writeResponse = adxAdmin.SetAdxInstall(adxInstall);
                // On a write failure the method returns false before the solution.xml sync is
                // attempted.
                if (writeResponse != AdxServer.CST_RESPONSE_OK)
                {
                    ExitWithMessage(ExitCode.SolutionError, "Could not write adxinstalls.xml: " + writeResponse);
                    return false;
                }

                WriteInfoMessage("  Application status reset to IDLE on remote server.");
            }

            // Also update solution.xml on remote server for consistency
            WriteInfoMessage("  Syncing status to remote solution.xml...");
            // Runs after the adxadmin client is disposed; when the host returns no solution or no
            // application component, the sync is skipped without a message and the reset still
            // succeeds.
            IAdxSolution remoteSolution = LoadSolutionFromHost();
            if (remoteSolution?.ComponentApplication != null)
            {
                remoteSolution.ComponentApplication.Status = CAdxComponentStatus.IDLE;
                // A failed save only logs a warning and the method still returns true, because
                // adxinstalls.xml already holds IDLE.
                if (_solutionCTRL.SaveSolution(remoteSolution, null, false, _cfgConfig))
                {
                    WriteInfoMessage("  Application status reset to IDLE in remote solution.xml.");
                }
                else
                {
                    WriteInfoMessage("  Warning: Failed to sync solution.xml. Reconfiguration might see stale status.");
                }
            }

            WriteInfoMessage("---------------------------------------------------------------------");
            // True is what lets ReconfigureApplication go on to configuration.
            return true;
        }
        

        /// <summary>
        /// Resets application status and then performs full reconfiguration
        /// </summary>
        public void ReconfigureApplication()
        {
            WriteInfoMessage("---------------------------------------------------------------------");
            WriteInfoMessage("ReconfigureApplication: Starting full reconfiguration pipeline");
            WriteInfoMessage("---------------------------------------------------------------------");

            // Each false return from the reset comes after ExitWithMessage, so the error is
            // already reported and reconfiguration simply stops.
            if (!ResetApplicationStatus())
            {
                return;
            }

            WriteInfoMessage("");
            WriteInfoMessage("Status reset complete. Starting standard application configuration...");
            WriteInfoMessage("---------------------------------------------------------------------");

            ConfigureApplication(true); // batch mode true to avoid interactive prompts
        }

        // ---------------------------------------------------------------------
        private void ConfigureDatabasePromtp()
        {
            // With manualconf set on the opened solution's database component, only script
            // generation is offered; if VerifDatabaseParams rejects the parameters nothing further
            // happens, since the menu branch belongs to the else.
            if (openedSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
            {
                if (VerifDatabaseParams(openedSolution.ComponentDatabase))
                {
                    // Scripts go to the user's home on Linux and to the desktop elsewhere, with no
                    // prompt for the folder.
                    string databaseDirectory = SolutionHelper.IsConsoleRunningOnLinux() ? 
                        Config.HOME : Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    // Unlike ConfigureDatabase, this path builds the configurator from
                    // openedSolution and its own database XML rather than from the solution loaded
                    // from the host.
                    DatabaseConfigurator configurator = new DatabaseConfigurator(openedSolution, 
                        openedSolution.ComponentDatabase.ToXml(), (int)CLauncherDBConfigOption.OnlyGenerateScripts,
                        databaseDirectory, _solutionCTRL, _cfgConfig);
                    // Only CST_SUCCESS is accepted; any other status exits with ConfigError.
                    int status = MonitorConfigurator(configurator);
                    if (status != ConfigStatusCST.CST_SUCCESS)
                    {
                        ExitWithMessage(ExitCode.ConfigError, "Error during Database component configuration");
                        return;
                    }
                    WriteInfoMessage("Database configuration succeeded: " + databaseDirectory);
                    return; // Manual => pas de choix
                }
            }
            else
            {
                PromptHelper.ShowPromptInfo( "1. " + DBConfigName((int)CLauncherDBConfigOption.OnlyGenerateScripts  ));
                PromptHelper.ShowPromptInfo("2. " + DBConfigName((int)CLauncherDBConfigOption.OnlyExecuteScripts    ));
                PromptHelper.ShowPromptInfo("3. " + DBConfigName((int)CLauncherDBConfigOption.GenerateExecuteScripts));

                // The default is preset, but int.TryParse sets dbConfigureType to 0 when the
                // entered text is not an integer, so ConfigureDatabase's range check then decides
                // what happens.
                int dbConfigureType = (int)CLauncherDBConfigOption.GenerateExecuteScripts;
                int.TryParse(PromptHelper.EnterValue(string.Format("Select the configuration mode : (Default: {0} - {1})",
                    dbConfigureType, DBConfigName(dbConfigureType)), dbConfigureType.ToString(), PromptHelper.EnterValueOption.Input), out dbConfigureType);

                // batchMode false makes ConfigureDatabase work on openedSolution instead of
                // reloading the target solution.
                ConfigureDatabase(dbConfigureType, false);
            }
        }

        // ---------------------------------------------------------------------
        public void ConfigureDatabase(int configureType, bool batchMode)
        {
            // The name is looked up before validation, so a bad type is logged as "Unknown" before
            // the exit message.
            string dbConfigureName = DBConfigName(configureType);
            WriteInfoMessage(string.Format("Starting Database configuration process (type: {0} = {1})",
                configureType.ToString(), dbConfigureName));

            // Accepted types run from OnlyGenerateScripts to GenerateExecuteScripts inclusive, so
            // this check depends on the enum values keeping that order.
            if (configureType < (int)CLauncherDBConfigOption.OnlyGenerateScripts ||
                configureType > (int)CLauncherDBConfigOption.GenerateExecuteScripts)
            {
                ExitWithMessage(ExitCode.SolutionError, "Wrong database configuration type ! - " + configureType);
                return;
            }
            IAdxSolution solution = null;
            // Batch runs reload the target solution file; interactive runs reuse the solution
            // already opened.
            if (batchMode)
            {
                LoadTargetSolution();
                solution = AdxSolTargetSolution;
            }
            else
            {
                solution = openedSolution;
            }

            // A default DATABASE component is attached to the source solution so the key loop
            // below has a component to read from.
            if (solution.ComponentDatabase == null)
            {
                CreateDefaultTargetComponentDatabase(solution);
            }

            // The host's solution decides the status check and supplies the template; the source
            // solution only contributes values.
            var existingSolution = LoadSolutionFromHost();

            // Only a database component that is IDLE on the host can be configured; any other
            // status exits with SolutionError.
            if (existingSolution.ComponentDatabase.Status != CAdxComponentStatus.IDLE)
            {
                ExitWithMessage(ExitCode.SolutionError, "Database component already configured !");
                return;
            }

            WriteInfoMessage("Creating database configurator.");

            // The template is rebuilt from the host database component's XML, and its Type is
            // copied across explicitly from the host component.
            System.Xml.XmlDocument xmlValueDb = this._solutionCTRL.GetXmlValueFromComponent(existingSolution.ComponentDatabase, existingSolution);
            CAdxComponent cAdxComponentDb = this._solutionCTRL.GetComponentFromXmlValue(xmlValueDb) as CAdxComponent;
            cAdxComponentDb.Type = existingSolution.ComponentDatabase.Type;

            // Keys starting with "component.database." are skipped, so those settings come from
            // the host template; every other key is copied, and the three password keys are passed
            // through CryptPasswd unless already prefixed "CRYPT:". For example sqlsystempwd
            // "secret" is stored encrypted, while "CRYPT:..." is copied as it is.
            foreach (string key in solution.ComponentDatabase.Keys())
            {
                if (!key.StartsWith("component.database."))
                {
                    if (key == "database.software.sqlinternalpwd" && !solution.ComponentDatabase.GetStringValue(key).StartsWith("CRYPT:"))
                    {
                        cAdxComponentDb[key] = AdxServer.CryptPasswd(solution.ComponentDatabase.GetStringValue(key));
                    }
                    else if (key == "database.software.sqlsystempwd" && !solution.ComponentDatabase.GetStringValue(key).StartsWith("CRYPT:"))
                    {
                        cAdxComponentDb[key] = AdxServer.CryptPasswd(solution.ComponentDatabase.GetStringValue(key));
                    }
                    else if (key == "database.software.orainternalpwd" && !solution.ComponentDatabase.GetStringValue(key).StartsWith("CRYPT:"))
                    {
                        cAdxComponentDb[key] = AdxServer.CryptPasswd(solution.ComponentDatabase.GetStringValue(key));
                    }
                    else
                    {
                        cAdxComponentDb[key] = solution.ComponentDatabase.GetStringValue(key);
                    }
                }
            }
            // Defaulting to "False" guarantees the lookup below finds a value.
            if (!cAdxComponentDb.ContainsKey("component.database.manualconf"))
                cAdxComponentDb["component.database.manualconf"] = System.Boolean.FalseString;

            string databaseDirectory = null;
            // ToUpper makes the match case-insensitive ("true", "True", "TRUE"); the value comes
            // from the host template, because the target's component.database.* keys were not
            // copied.
            if (cAdxComponentDb["component.database.manualconf"].ToUpper() == "TRUE")
            {
                WriteInfoMessage("Manual database detected");

                // If Database manualconf=true => Only scripts creation permitted
                if (configureType != (int)CLauncherDBConfigOption.OnlyGenerateScripts)
                {
                    ExitWithMessage(ExitCode.SolutionError, "Operation not permitted on manually configured database.");
                    return;
                }

                // The script folder comes from the source solution's localscriptpath; when it is
                // empty the user is prompted with a platform default.
                databaseDirectory = solution.ComponentDatabase.GetStringValue("component.database.localscriptpath");
                if (string.IsNullOrEmpty(databaseDirectory))
                {
                    string defaultDir = SolutionHelper.IsConsoleRunningOnLinux() ? "/Fabrikam/" : @"c:\temp\database";
                    databaseDirectory = PromptHelper.EnterValue("Enter local destination folder to generate scripts (" +
                        defaultDir + ")", defaultDir, PromptHelper.EnterValueOption.Input);
                }
                PromptHelper.ShowPromptInfo("Scripts will be generated in folder '" + databaseDirectory + "'");
            }

            // For a database that is not manually configured, databaseDirectory stays null.
            DatabaseConfigurator configurator = new DatabaseConfigurator(existingSolution, cAdxComponentDb.ToXml(), configureType,
                databaseDirectory, this._solutionCTRL, _cfgConfig);

            // Only CST_SUCCESS counts here, whereas the runtime configurators below also accept
            // CST_WARNING.
            int status = MonitorConfigurator(configurator);
            if (status != ConfigStatusCST.CST_SUCCESS)
            {
                ExitWithMessage(ExitCode.ConfigError, "Error during component configuration !");
                return;
            }

            WriteInfoMessage("Database configuration succeeded");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        // ---------------------------------------------------------------------
        private static string DBConfigName(int configureType)
        {
            // Maps a configuration type to its display label, with "Unknown" for any value outside
            // the three options.
            string configName = null;
            switch (configureType)
            {
                case (int)CLauncherDBConfigOption.OnlyGenerateScripts:
                    configName = "Generate scripts"; break;
                case (int)CLauncherDBConfigOption.OnlyExecuteScripts:
                    configName = "Execute scripts"; break;
                case(int)CLauncherDBConfigOption.GenerateExecuteScripts:
                    configName = "Full configuration"; break;
                default: configName = "Unknown"; break;
            }
            return configName;
        }

        //----------------------------------------------------------------------
        // Configure FULL Services
        //----------------------------------------------------------------------
        /// <summary>
        /// ConfigureFull
        /// </summary>
        /// <returns>void</returns>
        public void ConfigureFull(bool batchMode)
        {
            WriteInfoMessage("Starting Full Runtime configuration process");

            // 1. Target Solution
            LoadTargetSolution();
            // Unlike ConfigureDatabase and ConfigureMain, this reads the target solution whatever
            // batchMode is.
            CAdxSolution targetSolution = AdxSolTargetSolution;
            var existingSolution = LoadSolutionFromHost();

            // 2. Find FULL component (Default to FULL)
            IAdxComponent fullComponentSln = null;
            // The loop has no break, so with several FULL runtime components the last one wins;
            // for example FULL components A then B select B.
            foreach (IAdxComponent component in targetSolution.Components)
            {
                if (component.Family == CAdxComponentFamily.RUNTIME && component.Type == CAdxComponentType.FULL)
                {
                    fullComponentSln = component;
                }
            }

            // Without a FULL runtime definition in the parameters there is nothing to configure.
            if (fullComponentSln == null)
            {
                ExitWithMessage(ExitCode.ConfigError, "Error : FULL runtime component definition is missing from your parameters.");
                return;
            }

            // 3. Retrieve FULL component imported
            IAdxComponent fullComponentImp = null;
            // The host's FULL runtime is matched by family, type and name ignoring case; again the
            // last match is kept.
            foreach (IAdxComponent component in existingSolution.Components)
            {
                if (component.Family == CAdxComponentFamily.RUNTIME && component.Type == CAdxComponentType.FULL &&
                    component.Name.Equals(fullComponentSln.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    fullComponentImp = component;
                }
            }
            // Add FULL component definition if not found
            if (fullComponentImp == null && existingSolution.ComponentRuntimeMains.Count >= 1)
            {
                // The target definition is added to the host solution only when no FULL runtime
                // was found and the host already has at least one main runtime.
                existingSolution.Components.Add(fullComponentSln);
            }

            // "NEW" marks that no FULL runtime with this name was found on the host.
            WriteInfoMessage("Creating " + (fullComponentImp == null ? "NEW" : "") + " runtime configurator " +
                (fullComponentSln != null ? fullComponentSln.Name : null) + "  " +
                (fullComponentSln != null ? fullComponentSln.Type : null) + ".");

            // Use existing xml component as template
            System.Xml.XmlDocument xmlValueComp = this._solutionCTRL.GetXmlValueFromComponent(existingSolution.DefaultMainRuntimeComponent, existingSolution);
            // The FULL runtime's template is the host's default main runtime, so settings not
            // given in the parameters are inherited from it.
            CAdxComponent cAdxComponentFull = this._solutionCTRL.GetComponentFromXmlValue(xmlValueComp) as CAdxComponent;
            cAdxComponentFull.Type = fullComponentSln.Type;  // Type = "TEST" or "FULL"

            // Name
            cAdxComponentFull.Name = (!string.IsNullOrEmpty(fullComponentSln.Name?.Trim()))
                ? fullComponentSln.Name : existingSolution.DefaultMainRuntimeComponent.Name;

            // Every key of the target FULL component is copied, including component.* keys;
            // runtime.login.adxservicepwd is encrypted only when non-blank and not already
            // prefixed "CRYPT:", so "  " is copied as it is.
            foreach (string key in fullComponentSln.Keys())
            {
                string value = fullComponentSln.GetStringValue(key);
                if (key == "runtime.login.adxservicepwd" && !string.IsNullOrEmpty(value?.Trim()) && !value.StartsWith("CRYPT:"))
                {
                    cAdxComponentFull[key] = AdxServer.CryptPasswd(value);
                }
                else
                {
                    cAdxComponentFull[key] = value;
                }
            }

            // Run configurator
            RuntimeConfigurator configurator = new RuntimeConfigurator(existingSolution, /* for local/external Files */
                cAdxComponentFull.ToXml(), existingSolution.ComponentApplication.ToXml(), new string[] { "/FULL" }, this._solutionCTRL, _cfgConfig);

            // The configurator receives the host solution, the merged component, the host
            // application XML and the /FULL switch; CST_WARNING is accepted as success as well as
            // CST_SUCCESS.
            int status = MonitorConfigurator(configurator);
            if (status != ConfigStatusCST.CST_SUCCESS && status != ConfigStatusCST.CST_WARNING)
            {
                ExitWithMessage(ExitCode.ConfigError, "Error during component configuration !");
                return;
            }

            WriteInfoMessage("Full runtime " + fullComponentSln.Name + " configuration succeeded");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        // ---------------------------------------------------------------------
        public void AboutProgram()
        {
            WriteInfoMessage(_textHelper?.GetText("frmConsole"));
            WriteInfoMessage(_textHelper?.GetText("lblVersion") + " - " + Config.GetConsoleVersion());
            WriteInfoMessage(_textHelper.GetText("lblCopyright"));
            
            // Station details are printed by the Unix variant only when the local platform is
            // Unix; any other platform gets the Windows variant.
            if (Config.LocalPlatform == ConfigCST.CST_UNIX)
            {
                Config.StationInformationLinuxPf();
            }
            else
            {
                Config.StationInformationWindowsPf();
            }
        }

        //----------------------------------------------------------------------
        // Configure MAIN RUNTIME
        //----------------------------------------------------------------------
        /// <summary>
        /// ConfigureMain
        /// </summary>
        /// <returns>void</returns>
        public void ConfigureMain(bool batchMode)
        {
            WriteInfoMessage("Starting Main Runtime configuration process");

            IAdxSolution solution = null;
            // Batch runs reload the target solution file; interactive runs reuse openedSolution.
            if (batchMode)
            {
                LoadTargetSolution();
                solution = AdxSolTargetSolution;
            }
            else
            {
                solution = openedSolution;
            }

            IAdxComponent runtimeComponentTarget = solution.DefaultMainRuntimeComponent;
            if (runtimeComponentTarget == null) //Parameter file is erroned : no runtime component
            {
                //Create component
                CreateDefaultTargetComponentRuntime(solution);
                // The default module carries the solution name and server, so it is re-read
                // through DefaultMainRuntimeComponent after creation.
                runtimeComponentTarget = solution.DefaultMainRuntimeComponent;
            }

            // The host's solution is loaded once and the same object is shared by every
            // ConfigureMainRuntime call below.
            var existingSolution = LoadSolutionFromHost();

            // With more than one main runtime in the source solution each is configured in turn;
            // with one, or none before the default was created, only the default runtime is
            // configured. A null list makes the comparison false.
            if (solution.ComponentRuntimeMains?.Count > 1)
            {
                foreach (IAdxComponent mainRuntimeComponent in solution.ComponentRuntimeMains)
                {
                    this.ConfigureMainRuntime(mainRuntimeComponent, existingSolution);
                }
            }
            else
            {
                this.ConfigureMainRuntime(runtimeComponentTarget, existingSolution);
            }
        }

        /// <summary>
        /// Configure un runtime
        /// </summary>
        /// <param name="mainRuntimeComponent"></param>
        /// <param name="existingSolution"></param>
        private void ConfigureMainRuntime(IAdxComponent mainRuntimeComponent, IAdxSolution existingSolution)
        {
            // The host's runtime is looked up by both name and server name, so the same name on
            // two servers is two different runtimes.
            var existingMainRuntimeComponent = existingSolution.GetComponentRuntimeMain(mainRuntimeComponent.Name, mainRuntimeComponent.ServerName);
            // An unknown runtime is added to the host solution only when the host already has at
            // least one main runtime.
            if (existingMainRuntimeComponent == null && existingSolution.ComponentRuntimeMains.Count >= 1)
            {
                existingSolution.Components.Add(mainRuntimeComponent);
            }

            WriteInfoMessage("Creating " + (existingMainRuntimeComponent == null ? "NEW" : "") + " runtime '"
                + mainRuntimeComponent.Name + "' configurator.");

            // The template defaults to the host's default main runtime and is switched to the
            // matching runtime when the host has several.
            IAdxComponent existingRuntimeComponent = existingSolution.DefaultMainRuntimeComponent;

            // Retrieve specified mainRuntime
            if (existingSolution.ComponentRuntimeMains?.Count > 1)
            {
                WriteInfoMessage("Solution " + existingSolution.Name + " is a multi-main runtimes. Select Runtime "
                    + mainRuntimeComponent.Name + " - " + mainRuntimeComponent.ServerName);
                existingRuntimeComponent = existingSolution.GetComponentRuntimeMain(mainRuntimeComponent.Name, mainRuntimeComponent.ServerName);
                if (existingRuntimeComponent == null)
                {
                    ExitWithMessage(ExitCode.ConfigError, "Runtime " + mainRuntimeComponent.Name + " (" + mainRuntimeComponent.ServerName + ") not found in solution " + existingSolution.Name);
                }
            }

            // Use existing xml component as template
            System.Xml.XmlDocument xmlValueComp = this._solutionCTRL.GetXmlValueFromComponent(existingRuntimeComponent, existingSolution);
            // The template is rebuilt from the chosen host runtime's XML, and its Type is then
            // copied explicitly.
            CAdxComponent cAdxComponentRuntime = this._solutionCTRL.GetComponentFromXmlValue(xmlValueComp) as CAdxComponent;
            cAdxComponentRuntime.Type = existingRuntimeComponent.Type; // Type = "MAIN"

            // Update recorded values from target solution
            if (existingMainRuntimeComponent != null)
            {
                // Values already recorded for this runtime on the host are applied first, with
                // SetOrAdd adding keys the template lacks.
                foreach (string key in existingMainRuntimeComponent.Keys())
                {
                    string value = existingMainRuntimeComponent.GetStringValue(key);
                    // Saves value from already imported runtime
                    cAdxComponentRuntime.SetOrAdd(key, value);
                }
            }

            // VALUES FROM THE TARGET SOLUTION
            // Update values from target solution
            if (!string.IsNullOrEmpty(mainRuntimeComponent.Name?.Trim()))
                cAdxComponentRuntime.Name = mainRuntimeComponent.Name; // Name in AdxSolution Runtime can be different from SIGNATURE in adxinstalls.xml

            // Target values override next, except component.runtime.* keys that are empty and
            // component.runtime.version, which keep the host's value; for example version "R2" in
            // the target is ignored, while runtime.adxd.adxport "1234" overwrites the template. A
            // service password not yet prefixed "CRYPT:" is stored encrypted.
            foreach (string key in mainRuntimeComponent.Keys())
            {
                string value = mainRuntimeComponent.GetStringValue(key);
                if (key.StartsWith("component.runtime."))
                {
                    if (string.IsNullOrEmpty(value) || key == "component.runtime.version") // Take from refsolution runtime
                    {
                        continue;
                    }
                }
                if (key == "runtime.login.adxservicepwd" && !string.IsNullOrEmpty(value?.Trim()) && !value.StartsWith("CRYPT:"))
                {
                    cAdxComponentRuntime[key] = AdxServer.CryptPasswd(value);
                    continue;
                }

                cAdxComponentRuntime[key] = value;
            }
            // Nouveaux params
            SolutionHelper solutionHelper = new SolutionHelper(existingSolution, cAdxComponentRuntime?.ToXml(), _cfgConfig);
            // Only when the resolved install status is "update", ignoring case, are the status and
            // the resolved version written onto the component.
            var installStatus = solutionHelper.GetParameterValue("component.runtime.installstatus", cAdxComponentRuntime);
            if (installStatus?.ToLower() == "update")
            {
                cAdxComponentRuntime.SetOrAdd("component.runtime.installstatus", installStatus);
                var version = solutionHelper.GetParameterValue("component.runtime.version", cAdxComponentRuntime);
                cAdxComponentRuntime.SetOrAdd("component.runtime.version", version);
            }

            // Met à jour adxinstalls.xml pour tous les cas
            WriteInfoMessage("Updating Xml file adxinstalls.xml");
            // adxinstalls.xml is updated before the parameter checks, so it changes even when
            // VerifRuntime later reports errors.
            this._solutionCTRL.UpdateAdxInstalls(cAdxComponentRuntime);

            // The agent server comes from the target component's ServerName, while the port comes
            // from the merged component.
            IServer adxAgentServer = ServerProvider.GetServer(mainRuntimeComponent.ServerName, _cfgConfig);
            string adxagentportSol = cAdxComponentRuntime.GetStringValue("runtime.adxd.adxport");

            // Control before Configurator
            WriteInfoMessage(_textHelper.GetText("titVerifAdxParams"));
            // An empty list means the parameters passed; any message is shown as a warning and
            // this runtime is skipped without ExitWithMessage, so in the multi-runtime loop the
            // next runtime is still configured.
            List<string> resultControlSol = this._solutionCTRL.VerifRuntime(existingSolution, adxagentportSol, cAdxComponentRuntime, adxAgentServer);
            if (resultControlSol.Count > 0) // KO
            {
                WriteInfoMessage("Some errors have been found while checking Runtime parameters:");
                foreach (string message in resultControlSol)
                {
                    PromptHelper.ShowPromptWarning(message);
                }
                return;
            }

            RuntimeConfigurator configurator = new RuntimeConfigurator(existingSolution, /* for local/external Files */
                cAdxComponentRuntime.ToXml(), existingSolution.ComponentApplication.ToXml(), new string[] { "/MAIN" }, this._solutionCTRL, _cfgConfig);

            // The /MAIN switch selects main runtime configuration; CST_WARNING is accepted as
            // success as well as CST_SUCCESS.
            int status = MonitorConfigurator(configurator);
            if (status != ConfigStatusCST.CST_SUCCESS && status != ConfigStatusCST.CST_WARNING)
            {
                ExitWithMessage(ExitCode.ConfigError, "Error during component runtime configuration " + mainRuntimeComponent.Name);
                return;
            }

            WriteInfoMessage("Main runtime " + mainRuntimeComponent.Name + " configuration succeeded");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        // ---------------------------------------------------------------------
        private void CreateDefaultTargetComponentDatabase(IAdxSolution solution)
        {
            string msgErr = "Missing DATABASE component, Target solution file is incomplete. ";
            msgErr += "Add default missing balise 'module': ";

            // The solution name and server are concatenated into the XML unescaped, so characters
            // such as a quote or '<' in them make LoadXml below throw.
            string xmlDB = "<module name=\"" + solution.Name + "\" family=\"DATABASE\">\r\n";
            xmlDB += " <component.runtime.servername>" + solution.Server + "</component.runtime.servername>\r\n";
            xmlDB += "</module>";
            WriteInfoMessage(msgErr + " " + xmlDB);
            System.Xml.XmlDocument xmlSolution = new System.Xml.XmlDocument();
            xmlSolution.LoadXml(xmlDB);
            // Family, Path and ServerName are set on the object after construction from the
            // minimal XML.
            solution.ComponentDatabase = new CAdxComponent(xmlSolution, _cfgConfig)
            {
                Family = CAdxComponentFamily.DATABASE,
                Path = solution.ConfigPath,
                ServerName = solution.Server
            };
        }

        // ---------------------------------------------------------------------
        private void CreateDefaultTargetComponentRuntime(IAdxSolution solution)
        {
            string msgErr = "Missing MAIN RUNTIME component, Target solution file is incomplete. ";
            msgErr += "Add default missing balise 'module': ";

            // Builds a minimal MAIN runtime module holding only the solution name and server,
            // which ConfigureMain then uses as the default main runtime.
            string xmlRuntime = "<module name=\"" + solution.Name + "\" family=\"RUNTIME\" type=\"MAIN\">\r\n";
            xmlRuntime += " <component.runtime.servername>" + solution.Server + "</component.runtime.servername>\r\n";
            xmlRuntime += "</module>";
            WriteInfoMessage(msgErr + " " + xmlRuntime);
            System.Xml.XmlDocument xmlSolution = new System.Xml.XmlDocument();
            xmlSolution.LoadXml(xmlRuntime);
            solution.ComponentRuntimeMain = new CAdxComponent(xmlSolution, _cfgConfig);
        }

        // ---------------------------------------------------------------------
        private void CreateDefaultTargetComponentApplication(IAdxSolution solution)
        {
            string msgErr = "Missing MAIN APPLICATION component, Target solution file is incomplete. ";
            msgErr += "Add default missing balise 'module': ";

            // Builds a minimal X3 application module with no server element; the server and path
            // are set on the object instead.
            string xmlApplication = "<module name=\"" + solution.Name + "\" family=\"APPLICATION\" type=\"X3\">\r\n";
            xmlApplication += "</module>";
            WriteInfoMessage(msgErr + " " + xmlApplication);
            System.Xml.XmlDocument xmlSolution = new System.Xml.XmlDocument();
            xmlSolution.LoadXml(xmlApplication);
            solution.ComponentApplication = new CAdxComponent(xmlSolution, _cfgConfig)
            {
                Path = solution.ConfigPath,
                ServerName = solution.Server
            };
        }

        /// <summary>
        /// Import batch mode
        /// </summary>
        internal void ImportFolderFromBatch(ImportOptions importOptions)
        {
            // Builds one multi-line summary joined with Config.LocalPlatformBr; the password
            // itself is never written, only "<hidden>".
            string importInfo = "Starting Folder import process. (ImportFolderFromBatch) " + Config.LocalPlatformBr;
            importInfo += "Folder: " + importOptions.FolderName + " " + Config.LocalPlatformBr;
            if (!string.IsNullOrEmpty(importOptions.FolderHistoName))
            {
                importInfo += "  Histo: " + importOptions.FolderHistoName + " " + Config.LocalPlatformBr;
            }
            if (!string.IsNullOrEmpty(importOptions.SvgName))
            {
                importInfo += "  SvgName: " + importOptions.SvgName + " " + Config.LocalPlatformBr;
            }
            if (!string.IsNullOrEmpty(importOptions.SizeData.ToString()))
            {
                importInfo += string.Format("  SizeData: {0} {1}", importOptions.SizeData, Config.LocalPlatformBr);
            }
            if (!string.IsNullOrEmpty(importOptions.SizeIdx.ToString()))
            {
                importInfo += string.Format("  SizeIdx: {0} {1}", importOptions.SizeIdx, Config.LocalPlatformBr);
            }
            importInfo += string.Format("  UseFileGroups: {0}  {1}", importOptions.UseSqlFilegroups, Config.LocalPlatformBr);
            if (!string.IsNullOrEmpty(importOptions.SafeX3Usr))
            {
                importInfo += "  AdxUsr: " + importOptions.SafeX3Usr + " " + Config.LocalPlatformBr;
            }
            if (!string.IsNullOrEmpty(importOptions.SafeX3Pwd))
            {
                importInfo += "  AdxPwd: <hidden> " + Config.LocalPlatformBr;
            }
            if (!string.IsNullOrEmpty(importOptions.ReferenceFolder))
            {
                importInfo += "  ReferenceFolder: " + importOptions.ReferenceFolder + " " + Config.LocalPlatformBr;
            }
            if (!string.IsNullOrEmpty(importOptions.CopyFolder))
            {
                importInfo += "  CopyFolder: " + importOptions.CopyFolder + " " + Config.LocalPlatformBr;
            }
            importInfo += string.Format("  Nodata: {0}  {1}", importOptions.Nodata, Config.LocalPlatformBr);
            // The supervisor and test-mode options are only logged in debug mode.
            if (Config.GDEBUG)
            {
                importInfo += string.Format("  NoSupervisorInit: {0} {1}", importOptions.NoSupervisorInit, Config.LocalPlatformBr);
                importInfo += string.Format("  ModeTest: {0} {1}", importOptions.TestMode, Config.LocalPlatformBr);
            }
            importInfo += string.Format("  DelSvg: {0} {1}", importOptions.DelSvg, Config.LocalPlatformBr);
            importInfo += string.Format("  OnlyHisto: {0} {1}", importOptions.OnlyHisto, Config.LocalPlatformBr);
            if (importOptions.UseDbImport)
            {
                importInfo += string.Format("  DbImport: {0} {1}", importOptions.UseDbImport, Config.LocalPlatformBr);
            }
            if (importOptions.SizeFromSrf)
            {
                importInfo += string.Format("  SizeFromSrf: {0} {1}", importOptions.SizeFromSrf, Config.LocalPlatformBr);
            }
            if (!string.IsNullOrEmpty(importOptions.Runtime))
            {
                importInfo += "  Runtime: " + importOptions.Runtime + " " + Config.LocalPlatformBr;
            }
            if (!string.IsNullOrEmpty(importOptions.RuntimeServername))
            {
                importInfo += "  Runtime servername: " + importOptions.RuntimeServername + " " + Config.LocalPlatformBr;
            }
            if (importOptions.MultiThreadsMode)
            {
                importInfo += string.Format("  MultiThreadsMode / MaxNumberOfThreads: {0} {1}",
                    importOptions.MaxNumberOfThreads, Config.LocalPlatformBr);

            }
            WriteInfoMessage(importInfo);

            // 1. Target Solution
            LoadTargetSolution();
            var existingSolution = LoadSolutionFromHost();

            // Starts from the host's default runtime and switches to the named runtime only when
            // it is found; for example Runtime "RT2" that does not exist on the host leaves the
            // default in place.
            IAdxComponent runtimeComponentSln = SolutionHelper.GetDefaultRuntime(existingSolution);
            if (!string.IsNullOrEmpty(importOptions.Runtime))
            {
                // Retrieve specified runtime
                runtimeComponentSln =
                    existingSolution.GetComponentRuntimeMain(importOptions.Runtime, importOptions.RuntimeServername) ?? runtimeComponentSln;
            }

            if (importOptions.MultiThreadsMode)
            {
                WriteInfoMessage("Import mode: MultiThreaded");
                if (importOptions.MaxNumberOfThreads > 0)
                    WriteInfoMessage(string.Format("  MaxNumberOfThreads: {0}", importOptions.MaxNumberOfThreads));
            }


            // The runtime, database and application must all be ACTIVE on the host before any
            // import is attempted.
            if (runtimeComponentSln.Status != CAdxComponentStatus.ACTIVE ||
                existingSolution.ComponentDatabase.Status != CAdxComponentStatus.ACTIVE ||
                existingSolution.ComponentApplication.Status != CAdxComponentStatus.ACTIVE)
            {
                ExitWithMessage(ExitCode.ConfigError, string.Format(
                    "Solution must be configured : RuntimeMain={0}  Database={1}  Application={2}",
                    runtimeComponentSln.Status, existingSolution.ComponentDatabase.Status,
                    existingSolution.ComponentApplication.Status));
                return;
            }
            WriteInfoMessage("Creating runtime configurator.");
            // The main folder is imported unless OnlyHisto is set together with a history folder
            // name; OnlyHisto without a history name is ignored and the main import still runs.
            if (!importOptions.OnlyHisto || string.IsNullOrEmpty(importOptions.FolderHistoName))
            {
                // The last argument is false for the main folder here and true for the archived
                // folder below.
                int status = ImportFolderLaunch(importOptions, existingSolution, runtimeComponentSln, false);
                if (status != ConfigStatusCST.CST_SUCCESS && status != ConfigStatusCST.CST_WARNING)
                {
                    ExitWithMessage(ExitCode.ConfigError, string.Format("Error during folder import {0}, SVG: {1}, Runtime: {2}. FinalStatus: {3}",
                        importOptions.FolderName, importOptions.SvgName, runtimeComponentSln.Name, status));
                    return;
                }
            }

            // The archived folder runs after the main import, and a failed main import returns
            // before it is reached.
            if (!string.IsNullOrEmpty(importOptions.FolderHistoName))
            {
                int status = ImportFolderLaunch(importOptions, existingSolution, runtimeComponentSln, true);
                if (status != ConfigStatusCST.CST_SUCCESS && status != ConfigStatusCST.CST_WARNING)
                {
                    string errMessage = "Error during folder import " + importOptions.FolderHistoName + " (archived folder). ";
                    ExitWithMessage(ExitCode.ConfigError, errMessage);
                    return;
                }
            }

            WriteInfoMessage("Folder import succeeded");
            WriteInfoMessage("---------------------------------------------------------------------");
        }
    }
}
