/*
 * Adds runtime and folder operations to the console Launcher: unconfiguring, configuring,
 * verifying, adding, setting as default, and starting or stopping runtime components, plus
 * exporting and copying folders of the opened solution. Each long step is wrapped in a
 * configurator object (RuntimeConfigurator, FolderConfigurator or ApplicationConfigurator) and
 * handed to MonitorConfigurator. The integer status it returns decides whether the launcher exits
 * through ExitWithMessage or reports success. The methods share the launcher's openedSolution,
 * _solutionCTRL and _cfgConfig; AddNewRuntime and the parameterized CopyFolder can also change the
 * opened solution. The interactive CopyFolder gathers options from prompts, then calls the
 * parameterized overload, which copies the folder and configures the application for it, adding a
 * views configuration when an archived source folder is given.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Solution.Configurators;



using BeldeLix.Console.Modules;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Traces;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Configuration;

using BeldeLix.Console.Launcher;

namespace BeldeLix.Console.Solution
{
    public partial class Launcher : CLauncherBase
    {
        #region Runtime
        /// <summary>
        /// Unconfigure the runtime
        /// </summary>
        /// <param name="compRuntime">runtime to unconfigure</param>
        private void UnconfigureRuntime(IAdxComponent compRuntime)
        {
            // The configurator switch is the component type prefixed with a slash, so a Type of T
            // yields "/T". It is sent together with "/drop", which ConfigureRuntime does not send.
            string parameters = "/" + compRuntime.Type;

            // The runtime's own XML fills both component slots, whereas ConfigureRuntime passes
            // the application component's XML second.
            RuntimeConfigurator configurator =
                        new RuntimeConfigurator(this.openedSolution,
                                                compRuntime.ToXml(),
                                                compRuntime.ToXml(),
                                                new string[2] { parameters, "/drop" },
                                                   this._solutionCTRL, this._cfgConfig);
            // MonitorConfigurator runs the configurator and returns an integer status; only the OK
            // and auto-exit statuses count as success.
            int configurator_stat = MonitorConfigurator(configurator);
            if (configurator_stat != CONFIGURATOR_RESPONSE_OK && configurator_stat != CONFIGURATOR_AUTO_EXIT)
            {
                // Exits the launcher with the configuration error code; the return keeps the
                // success message below from being written should ExitWithMessage come back.
                this.ExitWithMessage(ExitCode.ConfigError, "Error during component unconfiguration");
                return;
            }
            else
            {
                this.WriteInfoMessage("Runtime " + compRuntime.Name + " UNCONFIGURATION succeeded");
            }
        }

        /// <summary>
        /// Configures a runtime component only after VerifRuntimeParams has loaded its server and
        /// found no verification errors; when verification fails, no configurator is created and
        /// nothing else happens here.
        /// </summary>
        private void ConfigureRuntime(IAdxComponent compRuntime)
        {
            if (VerifRuntimeParams(compRuntime))
            {
                //the database must be set for configure runtime
                IAdxComponent compDatabase = this.openedSolution.ComponentApplication;

                //create the parameters
                string parameters = "/" + compRuntime.Type;

                // The component returned by ComponentApplication supplies the second XML, and only
                // the type switch is passed, with no "/drop".
                RuntimeConfigurator configurator =
                                            new RuntimeConfigurator(this.openedSolution,
                                                                    compRuntime.ToXml(),
                                                                    compDatabase.ToXml(),
                                                                    new string[1] { parameters },
                                                                    this._solutionCTRL, this._cfgConfig);
                int configurator_stat = MonitorConfigurator(configurator);
                if (configurator_stat != CONFIGURATOR_RESPONSE_OK && configurator_stat != CONFIGURATOR_AUTO_EXIT)
                {
                    // Same exit path as unconfiguration, with its own message so the failing
                    // direction can be told apart.
                    this.ExitWithMessage(ExitCode.ConfigError, "Error during component configuration");
                    return;
                }
                else
                {
                    this.WriteInfoMessage("Runtime " + compRuntime.Name + " configuration succeeded");
                }
            }
        }
        #endregion

        /// <summary>
        /// Checks that the database component carries the credentials its type needs. AZUREPOOL and
        /// SQLSERVER need two password keys, and POSTGRESQL needs a login plus the same two
        /// passwords. Any other type returns true with nothing checked, and so does a null
        /// component, because the null-conditional yields null, which matches no case.
        /// </summary>
        private bool VerifDatabaseParams(IAdxComponent compDatabase)
        {
            var listParam = new List<string>();
            switch (compDatabase?.Type)
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    listParam.Add("database.software.sqlinternalpwd");
                    listParam.Add("database.software.sqlfolderpwd");
                    break;
                case "POSTGRESQL":
                    listParam.Add("database.software.sqlinternallogin");
                    listParam.Add("database.software.sqlinternalpwd");
                    listParam.Add("database.software.sqlfolderpwd");
                    break;
            }
            // Every missing key is reported rather than stopping at the first, so a SQLSERVER
            // component lacking both passwords prints two errors before returning false.
            bool verifReturn = true;
            foreach (string param in listParam)
            {
                // A null or empty value counts as missing.
                if (string.IsNullOrEmpty(compDatabase.GetStringValue(param)))
                {
                    PromptHelper.ShowPromptError("'" + param + "' is mandatory. Please complete this parameter value.");
                    verifReturn = false;
                }
            }
            return verifReturn;
        }

        /// <summary>
        /// Loads the runtime's server through the solution controller, then asks the controller to
        /// verify the runtime using the port stored under runtime.adxd.adxport; every returned
        /// string is an error. A failed server load returns false without printing anything here.
        /// </summary>
        private bool VerifRuntimeParams(IAdxComponent compRuntime)
        {
            //valid the componentRUntime
            var server = ServerProvider.GetServer(compRuntime.ServerName, this._cfgConfig);

            if (!this._solutionCTRL.LoadServer(server, this._cfgConfig))
            {
                //error
                return false;
            }

            //get the adxd port
            string adxdPort = compRuntime.GetStringValue("runtime.adxd.adxport");

            //verify the runtime
            List<string> resultList = this._solutionCTRL.VerifRuntime(openedSolution, adxdPort,
                                            compRuntime, server);

            //check if there is any error
            if (resultList.Count > 0)
            {
                //at least one element, let's print it
                PromptHelper.ShowPromptError("Error while checking the parameters of the main Runtime server : VerifRuntimeParams()" + Config.LocalPlatformBr);
                // Each error is printed on its own line after the header, and false is returned
                // only after all of them have been shown.
                foreach (string str in resultList)
                {
                    //error
                    PromptHelper.ShowPromptError(str);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Persists the runtime as the default through SolutionHelper, then echoes its name, server
        /// name and adxd port separated by tabs.
        /// </summary>
        private void SetRuntimeAsDefault(IAdxComponent runtimeServer)
        {
            SolutionHelper.SaveDefaultRuntimeInSettings(runtimeServer);
            PromptHelper.ShowPromptInfo("Runtime " + runtimeServer.Name + " \t " + runtimeServer.ServerName + " \t" + runtimeServer.GetStringValue("runtime.adxd.adxport") + " set as DEFAULT runtime.");
        }

        /// <summary>
        /// Connects to an AdxAdmin on a server the user names and lists its runtime installations.
        /// The user picks one by name, it is attached to the opened solution, the solution is saved
        /// and the runtime engines are displayed again. A connection error is logged and ends the
        /// method before anything is shown, saved or redisplayed.
        /// </summary>
        private void AddNewRuntime()
        {
            //the user has the possibility to input new Runtime server
            string serverName = PromptHelper.EnterValue("Enter servername : ");
            // The default port constant appears in the prompt and is passed as the fallback
            // answer, and AllowEmptyValue lets the user leave the input empty.
            string port = CommCST.CST_DEFAULT_ADXD_PORT;
            port = PromptHelper.EnterValue("Enter AdxAdmin port (Default: " + port + ")", port, PromptHelper.EnterValueOption.AllowEmptyValue);
            string user = PromptHelper.EnterValue("Enter AdxAdmin user : ");
            // The password is read through EnterPasswordValue rather than EnterValue, unlike the
            // other three inputs.
            string pwd = EnterPasswordValue("Enter AdxAdmin password : ");

            CAdxInstall runtimeList;

            //here we create a new server
            string rep = ClientBuilder.NewAdxAdmin(serverName, port, user, pwd, this._cfgConfig).GetAdxInstall(out runtimeList);
            //check if there was an error
            if (rep != AdxServer.CST_RESPONSE_OK)
            {
                //log the error
                log.Error(rep);
                return;
            }

            PromptHelper.ShowPromptInfo("Choose the new Runtime to add : ");

            //only display the runtime COnfigred or missing the adxd
            var installedRuntimes = PromptHelperLauncher.GetListComponents(runtimeList, "RUNTIME", CAdxComponentStatus.MISSING_ADXD);
            List<string> listRuntime = new List<string>();

            foreach (IAdxComponent runtime in installedRuntimes)
            {
                //display
                listRuntime.Add(runtime.Name);
                // Each candidate is shown as one table row of name, family, type, version, path
                // and status, and its name is collected as an allowed answer for the prompt below.
                PromptHelperLauncher.WriteTable(new string[] {runtime.Name,
                                                              runtime.Family,
                                                              runtime.Type,
                                                              runtime.Version,
                                                              runtime.Path,
                                                              runtime.Status.ToString()});
            }

            // A default answer exists only when exactly one runtime is offered; with zero or
            // several, defaultValue is null and the user must type one of the names in
            // listRuntime.
            var runtimeListCount = installedRuntimes.Count();

            string defaultValue = runtimeListCount == 1 ? installedRuntimes[0].Name : null;

            //enter the context
            string componentRuntimeName = PromptHelper.EnterValue("Enter the Runtime name to use " + (!string.IsNullOrEmpty(defaultValue) ? "(Default: " + defaultValue + ")" : string.Empty) + ": ", defaultValue, PromptHelper.EnterValueOption.ForceToChoose, listRuntime);

            //search for the adxcomp with this name and put it in the runtimemain field
            IAdxComponent compRuntime = installedRuntimes.Find(delegate (IAdxComponent p) { return p.Name == componentRuntimeName; });

            //did we found a components?
            if (compRuntime != null)
            {
                // The first runtime attached becomes ComponentRuntimeMain; once one exists, later
                // ones are appended to Components instead of replacing it.
                if (openedSolution.ComponentRuntimeMain == null)
                {
                    this.openedSolution.ComponentRuntimeMain = compRuntime;
                }
                else
                {
                    this.openedSolution.Components.Add(compRuntime);
                }

                // The solution is saved under the new runtime's name before success is reported.
                // An unmatched name skips saving, but RuntimeEngines still runs afterwards in both
                // cases.
                this._solutionCTRL.SaveSolution(openedSolution, compRuntime.Name, true, this._cfgConfig);
                PromptHelper.ShowPromptInfo("Runtime " + componentRuntimeName + " has been ADDED to your solution " + this.openedSolution.Name);
            }
            else
            {
                //here we have an issue because we cannot get the runtimeMain
                PromptHelper.ShowPromptInfo("Runtime " + componentRuntimeName + " NOT found");
            }

            //display the new runtimes
            this.RuntimeEngines();

        }

        /// <summary>
        /// Starts the runtime's service for action 1 or stops it otherwise, through a server object
        /// built from the runtime's service login, password and adxd port. A start request on a
        /// started service, or an action 2 request on a stopped one, only prints a warning.
        /// </summary>
        private void StartStopService(IAdxComponent runtimeServer, int action)
        {
            //create a server to start the service
            IServer server = ServerProvider.GetServer(runtimeServer.ServerName, this._cfgConfig);
            server.SetUser(runtimeServer.GetStringValue("runtime.login.adxserviceusr"));
            server.SetPwd(runtimeServer.GetStringValue("runtime.login.adxservicepwd"));
            server.SetPort(runtimeServer.GetStringValue("runtime.adxd.adxport"));

            // Without a loaded server nothing can be queried, so the text ErrCanGetRuntimeVersion
            // is printed as it stands and the method returns.
            if (!this._solutionCTRL.LoadServer(server, this._cfgConfig))
            {
                //log the error
                PromptHelper.ShowPromptError("ErrCanGetRuntimeVersion");
                return;
            }

            RuntimeHelper runtimeHelper = new RuntimeHelper(null, null, this._cfgConfig);

            // The && short-circuits, so IsRuntimeServerStarted is queried once for action 1 or 2
            // and not at all for other values, which go straight to the stop call.
            if (action == 1 && runtimeHelper.IsRuntimeServerStarted(server, this._cfgConfig))
            {
                //service already started
                PromptHelper.ShowPromptWarning(server.GetHostName() + " / " + runtimeServer.Name + " is already started.");
                return;
            }
            else if (action == 2 && !runtimeHelper.IsRuntimeServerStarted(server, this._cfgConfig))
            {
                //service already stopped
                PromptHelper.ShowPromptWarning(server.GetHostName() + " / " + runtimeServer.Name + " is already stopped.");
                return;
            }

            // Both out strings are filled by whichever call runs; the reply is compared with the
            // literal "OK" to choose between info and warning output.
            string strStart = null;
            string okversionstestres;
            string erroversionstestres;

            //start or stop the runtime
            if (action == 1)
            {
                strStart = runtimeHelper.StartRuntime(runtimeServer, server, out okversionstestres, out erroversionstestres);
            }
            else
            {
                strStart = runtimeHelper.StopRuntime(runtimeServer, server, out okversionstestres, out erroversionstestres);
            }

            if (strStart == "OK")
            {
                // Success prints OK, the started or stopped wording and, when present, the OK and
                // error test texts. The failure branch below always appends the error text, even
                // when it is empty.
                PromptHelper.ShowPromptInfo(strStart + " " + (action == 1 ? "Service " + runtimeServer.Name + " started" : "Service " + runtimeServer.Name + " stopped") + " " + (!string.IsNullOrEmpty(okversionstestres) ? " : " + okversionstestres : string.Empty) + "   " + (!string.IsNullOrEmpty(erroversionstestres) ? " : " + erroversionstestres : string.Empty));
            }
            else
            {
                //display the error
                PromptHelper.ShowPromptWarning(strStart + " " + (!string.IsNullOrEmpty(okversionstestres) ? " : " + okversionstestres : string.Empty) + " : " + erroversionstestres);
            }
        }

        /// <summary>
        /// Exports one folder of the opened solution to a directory through a FolderConfigurator,
        /// after prompting for the folder, the target directory and optional overrides. Without an
        /// opened solution it lists the solutions and returns before any prompt.
        /// </summary>
        private void ExportFolder()
        {
            if (this.openedSolution == null)
            {
                PromptHelper.ShowPromptError("No solution opened. Please open a solution first.");
                PromptHelper.ShowPromptInfo("Solutions : ");
                this.ListSolutions(null);
                return;
            }

            // The same folder list fills the display and restricts the answer, since ForceToChoose
            // is given that list.
            List<string> folders = this.GetFolders();
            foreach (var item in folders)
            {
                PromptHelper.ShowPromptInfo(item ?? "");
            }
            string folderName = PromptHelper.EnterValue("Enter foldername to export : ", PromptHelper.EnterValueOption.ForceToChoose, folders);
            // An empty answer yields "SVG"; the prompt accepts either a subfolder name or an
            // absolute path.
            string directory = PromptHelper.EnterValue("Enter export directory (Subfolder, or absolute path - Default: SVG) : ", "SVG", PromptHelper.EnterValueOption.AllowEmptyValue);
            // These defaults stand when the user declines to change options; maxThreads stays 0
            // unless multithread mode is switched on below.
            bool isNoDataOpt = false;
            bool isDbExportImportOpt = false;
            bool isCleanBeforeOpt = true;
            bool isNoDrop = false;
            bool isMultiThread = false;
            int maxThreads = 0;

            // The default runtime from SolutionHelper is preferred, and the solution's default
            // main runtime is used when none comes back. runtimeServer.Name is read below, so one
            // of the two must exist.
            IAdxComponent runtimeServer = SolutionHelper.GetDefaultRuntime(this.openedSolution) ?? this.openedSolution.DefaultMainRuntimeComponent;

            // The summary prompt shows the current defaults; its default answer is isMultiThread,
            // which is still false at this point.
            if (PromptHelper.EnterBooleanValue("Do you want to change default options ? (Default: No) " + Config.LocalPlatformBr +
                            $"Export only structure, WITHOUT data={isNoDataOpt}, " + Config.LocalPlatformBr +
                            $"Use bulk copy utility to export to .dmp files={isDbExportImportOpt}, " + Config.LocalPlatformBr +
                            $"Delete '{directory}' folder before Export={isCleanBeforeOpt}, " + Config.LocalPlatformBr +
                            "Runtime=" + runtimeServer.Name + " " + Config.LocalPlatformBr +
                            $"MultiThread={isMultiThread} {(isMultiThread ? $"{maxThreads} threads" : "")}", isMultiThread))
            {
                isNoDataOpt = PromptHelper.EnterBooleanValue("Do you want to export only structure, WITHOUT data  (Default: No) ?", false);
                isDbExportImportOpt = PromptHelper.EnterBooleanValue("Use bulk copy utility (BCP) and export .dmp files ? (Default: No) : ", false);
                isCleanBeforeOpt = PromptHelper.EnterBooleanValue("Delete '" + directory + "' folder before Export, if exists ? (Default: Yes) : ", true);
                // The runtime choice is offered only when the solution has more than one main
                // runtime. A name that GetComponentRuntimeMain cannot resolve leaves the previous
                // runtime in place through the null-coalescing fallback.
                if (this.openedSolution.ComponentRuntimeMains.Count > 1)
                {
                    List<string> runtimeList = new List<string>();

                    foreach (IAdxComponent runtime in this.openedSolution.ComponentRuntimeMains)
                    {
                        runtimeList.Add(runtime.Name);
                    }

                    string opt = PromptHelper.EnterValue("Runtime (Default: " + runtimeServer.Name + ") : ", runtimeServer.Name, PromptHelper.EnterValueOption.AllowEmptyValue, runtimeList);

                    if (!string.IsNullOrEmpty(opt))
                    {
                        runtimeServer = this.openedSolution.GetComponentRuntimeMain(opt) ?? runtimeServer;
                    }
                }
                isMultiThread = PromptHelper.EnterBooleanValue($"MultiThread mode ? (Default: {isMultiThread}) : ", isMultiThread);
                if (isMultiThread)
                {
                    // In multithread mode the entered count, defaulting to
                    // SolutionHelper.DefaultMaxMultiThreads, replaces the 0.
                    maxThreads = PromptHelper.EnterIntValue($"Max number of threads? (Default: {SolutionHelper.DefaultMaxMultiThreads}) : ", SolutionHelper.DefaultMaxMultiThreads);
                }
            }

            // Choosing the bulk copy export forces structure-only mode, so BCP true with no-data
            // false still reaches the configurator as no-data true.
            if (isDbExportImportOpt)
            {
                isNoDataOpt = true;
            }

            //create the configurator
            var configurator = new FolderConfigurator(this.openedSolution, this.openedSolution, runtimeServer.ToXml(),

                                                         1, isDbExportImportOpt, isNoDataOpt,
                                                         isNoDrop, folderName, null, directory, isCleanBeforeOpt, isMultiThread, maxThreads, this._cfgConfig);
            //launch the configurator
            int configurator_stat = MonitorConfigurator(configurator);
            //check if there was an error
            if (configurator_stat != CONFIGURATOR_RESPONSE_OK && configurator_stat != CONFIGURATOR_AUTO_EXIT)
            {
                // A status other than OK or auto-exit ends the launcher with PROGRESS_FAIL and
                // names the folder; the separator line is written only after success.
                string errorText = "Error during folder Export " + folderName + " !";
                this.ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, errorText);
                return;
            }

            this.WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Interactive front end for a folder copy. It checks that a solution is open, lets the
        /// user choose an existing source folder and name the destination, and collects options
        /// with defaults. Everything is then handed to the parameterized CopyFolder overload.
        /// </summary>
        private void CopyFolder()
        {
            if (this.openedSolution == null)
            {
                PromptHelper.ShowPromptError("No solution opened. Please open a solution first.");
                PromptHelper.ShowPromptInfo("Solutions : ");
                this.ListSolutions(null);
                return;
            }

            //list the solution
            //display the list of folder available
            PromptHelperLauncher.ShowSolutionFolders(this.openedSolution, this._solutionCTRL, this._cfgConfig);
            //here we want the user to choose the source folder and the new folder

            //here we need to display the list of folder
            List<string> folders = this.GetFolders();
            // The source must be one of the names from GetFolders, while the destination prompt is
            // given no choice list.
            string sourceFolderName = PromptHelper.EnterValue("Enter source folder to copy : ", null, PromptHelper.EnterValueOption.ForceToChoose, folders);
            string destFolderName = PromptHelper.EnterValue("Enter new foldername : ", null, PromptHelper.EnterValueOption.ForceToChoose);

            //if we can't find the sourceFolder then stop
            List<string> existingFolders = PromptHelperLauncher.ListExistingFolders(this.openedSolution, this._solutionCTRL, this._cfgConfig);
            // The source is checked again against the folders the controller reports as existing,
            // so a name offered by GetFolders but absent there stops the method before any option
            // prompt.
            if (!existingFolders.Contains(sourceFolderName))
            {
                PromptHelper.ShowPromptError("Error: Folder '" + sourceFolderName + "' doesn't exist or hasn't been found in solution " + this.openedSolution.Name + ".");
                return;
            }

            string sourceHistofoldername = null;
            bool noData = true;
            bool reducedCopy = true;
            // The save name is SVG followed by twelve digits for the local year, month, day, hour
            // and minute, so two copies started within the same minute share a name.
            string svgName = $"SVG{DateTime.Now:yyyyMMddHHmm}";
            // The data and index sizes come from CommCST and are carried as strings to the
            // application configurator.
            string strSizDat = CommCST.SizeData.ToString();
            string strSizIdx = CommCST.SizeIndex.ToString();

            bool useFileGrp = true;

            string safeX3Usr = "ADMIN";
            string safeX3Pwd = "";
            string referenceFolder = "X3";
            string strDosCop = "X3";

            // The settings return a list whose first entry is the runtime name and whose second is
            // its server name. An empty list is filled from the solution's default main runtime,
            // and a one-entry list leaves the server name null.
            var processFromRuntimeNameList = SolutionHelper.GetDefaultRuntimeInSettings(this.openedSolution.Name);
            if (processFromRuntimeNameList.Count == 0)
            {
                processFromRuntimeNameList.Add(this.openedSolution.DefaultMainRuntimeComponent.Name);
                processFromRuntimeNameList.Add(this.openedSolution.DefaultMainRuntimeComponent.ServerName);
            }
            string processFromRuntimeName = processFromRuntimeNameList.Count > 0 ? processFromRuntimeNameList[0] : null;
            string processFromRuntimeServername = processFromRuntimeNameList.Count > 1 ? processFromRuntimeNameList[1] : null;
            bool multithreads = false;
            int maxThreads = 0;

            // As in ExportFolder, the summary shows the defaults; the option labelled
            // UseDbExportImport is held in the noData variable.
            if (PromptHelper.EnterBooleanValue("Do you want to change default options ? (Default: No) " + Config.LocalPlatformBr +
                            $"UseDbExportImport={noData}, " + Config.LocalPlatformBr +
                            "ReferenceFolder=" + referenceFolder + ", CopyFolder=" + strDosCop + " " + Config.LocalPlatformBr +
                            $"Use SQL filegroups={useFileGrp}  SizeData={strSizDat}  SizeIndex={strSizIdx} {Config.LocalPlatformBr}" +
                            "Runtime=" + processFromRuntimeName + "  RuntimeServername=" + processFromRuntimeServername + " " + Config.LocalPlatformBr +
                            $"MultiThread={multithreads} {(multithreads ? $"{maxThreads} threads" : "")}", false))
            {
                noData = PromptHelper.EnterBooleanValue($"Use native DbExportImport (Default: {noData}) : ", noData);
                referenceFolder = PromptHelper.EnterValue("Reference folder (Default: " + referenceFolder + ") : ", referenceFolder, PromptHelper.EnterValueOption.ForceToChoose);
                strDosCop = PromptHelper.EnterValue("Folder copy (Default: " + strDosCop + ") : ", strDosCop, PromptHelper.EnterValueOption.ForceToChoose);
                useFileGrp = PromptHelper.EnterBooleanValue($"Use SQL filegroups (Default: {useFileGrp}) : ", useFileGrp);
                // Only the runtime name can be changed here; the server name taken from the
                // settings is kept as it was.
                if (this.openedSolution.ComponentRuntimeMains.Count > 1)
                {
                    List<string> runtimeList = new List<string>();

                    foreach (IAdxComponent runtime in this.openedSolution.ComponentRuntimeMains)
                    {
                        runtimeList.Add(runtime.Name);
                    }

                    processFromRuntimeName = PromptHelper.EnterValue("Runtime (Default: " + processFromRuntimeName + ") : ", processFromRuntimeName, PromptHelper.EnterValueOption.AllowEmptyValue, runtimeList);

                }
                multithreads = PromptHelper.EnterBooleanValue($"MultiThread mode ? (Default: {multithreads}) : ", multithreads);
                if (multithreads)
                {
                    maxThreads = PromptHelper.EnterIntValue($"Max number of threads? (Default: {SolutionHelper.DefaultMaxMultiThreads}) : ", SolutionHelper.DefaultMaxMultiThreads);
                }
            }

            // reducedCopy mirrors noData, and the call below passes reducedCopy and noData into
            // the overload's noData and usedbexportimport slots, so a single answer drives both
            // flags.
            reducedCopy = noData;

            //here we have all the information to do the copy
            CopyFolder(sourceFolderName, sourceHistofoldername, destFolderName, reducedCopy, noData, svgName, strSizDat, strSizIdx, useFileGrp, safeX3Usr, safeX3Pwd, referenceFolder, strDosCop, processFromRuntimeName, processFromRuntimeServername, multithreads, maxThreads);
        }

        /// <summary>
        /// Copies a folder, then configures the application for the new folder. It logs the chosen
        /// options, makes sure a solution and runtime are available and checks that the source
        /// folder exists. It then runs a FolderConfigurator, then an ApplicationConfigurator plus,
        /// for an archived source, a second one for views, and exits at the first failing status.
        /// </summary>
        private void CopyFolder(string sourceFoldername, string sourceHistofoldername, string destFolderName,
                                    bool noData, bool usedbexportimport, string svgName, string strSizDat,

                                    string strSizIdx, bool useGrp,
                                    string safeX3Usr, string safeX3Pwd, string referenceFolder, string strDosCop,
                                    string processFromRuntimeName, string processFromRuntimeServername, bool multithreads, int maxThreads)
        {
            // The start time is taken before logging so the reported duration covers the whole
            // process.
            DateTime startDateTime = DateTime.Now;
            bool isNoDrop = true;

            // The log lists only options that are set: empty strings and false flags are left out,
            // UseFileGroups is always shown, and a password appears as <hidden>.
            string outputLogMsg = "Starting copy folder process from runtime " + (!string.IsNullOrEmpty(processFromRuntimeName) ? processFromRuntimeName : "") + ". " + Config.LocalPlatformBr;
            outputLogMsg += "  Source folder: " + sourceFoldername + " " + Config.LocalPlatformBr;

            if (!string.IsNullOrEmpty(sourceHistofoldername))
            {
                outputLogMsg += "  Source archived folder: " + sourceHistofoldername + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(destFolderName))
            {
                outputLogMsg += "  Destination folder: " + destFolderName + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(svgName))
            {
                outputLogMsg += "  SvgName: " + svgName + " " + Config.LocalPlatformBr;
            }

            if (noData)
            {
                outputLogMsg += $"  NoData: {noData} {Config.LocalPlatformBr}";
            }
            if (usedbexportimport)
            {
                outputLogMsg += $"  UseDbExportImport: {usedbexportimport} {Config.LocalPlatformBr}";
            }

            if (!string.IsNullOrEmpty(strSizDat))
            {
                outputLogMsg += "  SizDat: " + strSizDat + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(strSizIdx))
            {
                outputLogMsg += "  SizIdx: " + strSizIdx + " " + Config.LocalPlatformBr;
            }

            outputLogMsg += $"  UseFileGroups: {useGrp}  {Config.LocalPlatformBr}";

            if (!string.IsNullOrEmpty(safeX3Usr))
            {
                outputLogMsg += "  AdxUsr: " + safeX3Usr + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(safeX3Pwd))
            {
                outputLogMsg += "  AdxPwd: <hidden> " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(referenceFolder))
            {
                outputLogMsg += "  DosRef: " + referenceFolder + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(strDosCop))
            {
                outputLogMsg += "  DosCop: " + strDosCop + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(processFromRuntimeName))
            {
                outputLogMsg += "  Runtime: " + processFromRuntimeName + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(processFromRuntimeServername))
            {
                outputLogMsg += "  Runtime servername: " + processFromRuntimeServername + " " + Config.LocalPlatformBr;
            }
            if (multithreads)
            {
                outputLogMsg += $"  MultiThreads enabled: {maxThreads} thread(s) max. {Config.LocalPlatformBr}";
            }

            // An archived source produces an archive target named H plus the destination, so
            // destination ABC gives HABC; without one, the archived name becomes an empty string
            // so no null is passed on.
            string selectedFolderH = string.Empty;
            if (string.IsNullOrEmpty(sourceHistofoldername))
            {
                sourceHistofoldername = string.Empty;
            }
            else
            {
                selectedFolderH = "H" + destFolderName;
            }

            this.WriteInfoMessage(outputLogMsg);

            // When no solution is open, the target and solution are loaded from the host, and the
            // runtime, database and application must all be ACTIVE. With a solution already open,
            // no status check is made.
            IAdxComponent runtimeServer;
            //load the solution if necessary
            if (this.openedSolution == null)
            {
                //load the target
                this.LoadTargetSolution();
                //and load the solution
                this.openedSolution = this.LoadSolutionFromHost();

                //check if the folder has been configured
                runtimeServer = SolutionHelper.GetDefaultRuntime(this.openedSolution);
                // A named runtime is looked up by name and server name; if none matches, the
                // default runtime stays selected.
                if (!string.IsNullOrEmpty(processFromRuntimeName))
                {
                    runtimeServer = this.openedSolution.GetComponentRuntimeMain(processFromRuntimeName, processFromRuntimeServername) ?? runtimeServer;
                }
                if (runtimeServer.Status != CAdxComponentStatus.ACTIVE ||
                    this.openedSolution.ComponentDatabase.Status != CAdxComponentStatus.ACTIVE ||
                    this.openedSolution.ComponentApplication.Status != CAdxComponentStatus.ACTIVE)
                {
                    // The exit message lists all three statuses so the component that is not
                    // configured can be identified.
                    this.ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, String.Format("Solution must be configured : RuntimeMain={0}  Database={1}  Application={2}", runtimeServer.Status, this.openedSolution.ComponentDatabase.Status, this.openedSolution.ComponentApplication.Status));
                    return;
                }
            }
            else
            {
                runtimeServer = SolutionHelper.GetDefaultRuntime(this.openedSolution);
                if (!string.IsNullOrEmpty(processFromRuntimeName))
                {
                    runtimeServer = this.openedSolution.GetComponentRuntimeMain(processFromRuntimeName, processFromRuntimeServername) ?? runtimeServer;
                }
            }

            //here we get the pointer right so we can copy the folder
            //before run the configurator to copy the folder, we must verify that the specified source folder
            //really exist on the remote server

            //if we can't find the sourceFolder then stop
            List<string> existingFolders = PromptHelperLauncher.ListExistingFolders(this.openedSolution, this._solutionCTRL, this._cfgConfig);
            // The existence check is repeated here so that it also covers a solution just loaded
            // from the host. A missing source ends the launcher with PROGRESS_FAIL rather than
            // only printing an error.
            if (!existingFolders.Contains(sourceFoldername))
            {
                this.ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Error: Folder " + sourceFoldername + " doesn't exist or hasn't been found in solution " + this.openedSolution.Name + ".");
                return;
            }

            //create the folder
            var configurator = new FolderConfigurator(this.openedSolution, this.openedSolution, runtimeServer.ToXml(),
                                                         2, usedbexportimport, noData, false, sourceFoldername, sourceHistofoldername, destFolderName, selectedFolderH, svgName, isNoDrop,
                                                         multithreads, maxThreads, this._cfgConfig);
            //launch the configurator
            int configurator_stat = MonitorConfigurator(configurator);
            //check if there was an error
            if (configurator_stat != CONFIGURATOR_RESPONSE_OK && configurator_stat != CONFIGURATOR_AUTO_EXIT)
            {
                // A failed folder copy stops before any application configurator is built.
                string errorText = "Error during folder copy " + sourceFoldername + " !";
                this.ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, errorText);
                return;
            }

            //here we need to configure the application
            //two cases, copy without adxhistosvg copy with adxhistosvg
            List<string> parameters = new List<string>();

            //manual configuration
            if (this.openedSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
            {
                // Switches come first: /M when the database component is flagged for manual
                // configuration, /IMPFLD always, /NOSVGDATA when either flag is set, /USEDBIMP for
                // DbExportImport, and /HISTO for an archived source.
                parameters.Add("/M");
            }
            parameters.Add("/IMPFLD");
            // The non-short-circuit | evaluates both bools, which gives the same result as ||
            // here.
            if (noData | usedbexportimport)
            {
                parameters.Add("/NOSVGDATA");
            }
            if (usedbexportimport)
            {
                parameters.Add("/USEDBIMP");
            }

            //adxhistosvg
            if (!string.IsNullOrEmpty(sourceHistofoldername))
            {
                parameters.Add("/HISTO");
            }

            // After the switches, values are positional: destination folder, save name, a flag
            // written as False, data and index sizes, filegroup flag, user, password, reference
            // and copy folders, the destination again, archive folder or empty, two false flags,
            // the multithread flag and the thread limit.
            parameters.Add(destFolderName);

            parameters.Add(svgName);

            //classic refresh scripts                     
            parameters.Add((false).ToString());
            parameters.Add(strSizDat);
            parameters.Add(strSizIdx);
            // Oracle databases never get filegroups: useGrp is cleared before the flag is written,
            // so "1" is sent, and the cleared value also reaches the view parameters built later.
            if (this.openedSolution?.ComponentDatabase.Type == "ORACLE")
            {
                useGrp = false;
            }
            // The filegroup choice is encoded as "2" when enabled and "1" otherwise.
            parameters.Add(useGrp ? "2" : "1");
            parameters.Add(safeX3Usr);
            parameters.Add(safeX3Pwd);
            parameters.Add(referenceFolder);
            parameters.Add(strDosCop);
            parameters.Add(destFolderName);
            parameters.Add(string.IsNullOrEmpty(sourceHistofoldername) ? string.Empty : selectedFolderH);
            parameters.Add("false");
            parameters.Add("false");
            // bool.ToString yields "True" or "False"; the thread limit is 0 unless multithread
            // mode was chosen.
            parameters.Add(multithreads.ToString());
            parameters.Add(maxThreads.ToString());
            // The application configurator receives the application XML first and the selected
            // runtime's XML second.
            ApplicationConfigurator appConfigurator = new ApplicationConfigurator(
                                                        this.openedSolution,
                                                        this.openedSolution.ComponentApplication.ToXml(),
                                                        runtimeServer.ToXml(),
                                                        parameters.ToArray(),
                                                        this._solutionCTRL, this._cfgConfig);
            // Prepare view creation command if necessary
            ApplicationConfigurator viewsConfigurator = null;
            // The views configurator is built only for an archived source; otherwise it stays null
            // and is handed to MonitorConfigurator as null.
            if (!string.IsNullOrEmpty(sourceHistofoldername))
            {
                List<string> parametersH = new List<string>();
                //manual configuration
                if (this.openedSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
                {
                    parametersH.Add("/M");
                }
                parametersH.Add("/IMPFLD");
                if (noData | usedbexportimport)
                {
                    parametersH.Add("/NOSVGDATA");
                }
                if (usedbexportimport)
                {
                    parametersH.Add("/USEDBIMP");
                }
                // The view list keeps the same layout, with /VIEW instead of /HISTO, the archive
                // folder instead of the destination in the first value slot, and an empty archive
                // slot.
                parametersH.Add("/VIEW");
                parametersH.Add(selectedFolderH);
                parametersH.Add(svgName);
                parametersH.Add("false");
                parametersH.Add(strSizDat);
                parametersH.Add(strSizIdx);
                parametersH.Add(useGrp ? "2" : "1");
                parametersH.Add(safeX3Usr);
                parametersH.Add(safeX3Pwd);
                parametersH.Add(referenceFolder);
                parametersH.Add(strDosCop);
                parametersH.Add(destFolderName);
                parametersH.Add("");
                parametersH.Add("false");
                parametersH.Add("false");
                parametersH.Add(multithreads.ToString());
                parametersH.Add(maxThreads.ToString());
                viewsConfigurator = new ApplicationConfigurator(
                                            this.openedSolution,
                                            this.openedSolution.ComponentApplication.ToXml(),
                                            runtimeServer.ToXml(),
                                            parametersH.ToArray(),
                                            this._solutionCTRL, this._cfgConfig);
            }

            // MonitorConfigurator yields a sequence of integer statuses; any value other than 2 or
            // 3 exits with PROGRESS_FAIL, and later statuses are not checked.
            foreach (int configuratorsStat in MonitorConfigurator(appConfigurator, viewsConfigurator))
            {
                //check if there was an error
                if (configuratorsStat != 2 && configuratorsStat != 3)
                {
                    this.ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Error during folder copy");
                    return;
                }
            }

            DateTime endDateTime = DateTime.Now;

            // The duration uses TimeSpan's default format, so 65.5 seconds prints as
            // 00:01:05.5000000.
            TimeSpan runTime = endDateTime.Subtract(startDateTime);
            this.WriteInfoMessage("Copy folder process finished in  " + runTime.ToString());
            this.WriteInfoMessage("---------------------------------------------------------------------");
        }
    }
}
