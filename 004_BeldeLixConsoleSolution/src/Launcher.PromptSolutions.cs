/*
 * Drives the console's interactive solution commands: listing archives and folders on remote
 * servers, importing a folder, connecting to an existing solution and creating a new one. Remote
 * listings go through a Sadfsq client that runs one Unix or DOS shell command and parses its text
 * output, while solution creation queries AdxAdmin for installed components. ConnectSolution and
 * CreateSolution set the shared openedSolution, SolutionName and SolutionMainHost.
 * GetRemoteZipFilesList, GetFolders and ImportFolderFromPrompt then read openedSolution, so a
 * solution must be opened first; only ImportFolderFromPrompt checks for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Launcher;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution
{

    public partial class Launcher : CLauncherBase
    {
        /// <summary>
        /// Wraps the path in single quotes and turns each embedded quote into '\'' (close, escaped
        /// quote, reopen), so the shell sees one literal word; for example it's dir becomes
        /// 'it'\''s dir', and null becomes ''.
        /// </summary>
        static string QuoteUnixPath(string path)
        {
            return "'" + (path ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Connects to the solution's server, lists the files matching *.tar.gz.* in the
        /// application component path and returns their names. On a connection or command failure
        /// it shows the error and returns an empty list, so callers cannot tell a failure from an
        /// empty directory.
        /// </summary>
        List<string> GetRemoteZipFilesList()
        {
            List<string> lstZipFiles = new List<string>();
            ISadFsq client = ClientBuilder.NewSadfsq(ServerProvider.GetServer(openedSolution.Server, _cfgConfig), _cfgConfig);

            // Connect reports its outcome as a string, and only the CST_RESPONSE_OK value counts
            // as success.
            String retOpen = client.Connect();
            if (retOpen != AdxServer.CST_RESPONSE_OK)
            {
                PromptHelper.ShowPromptError(_textHelper?.GetText("errCanConnect")??"");
                return lstZipFiles;
            }

            string result;
            string strError;
            if (client.Platform == ConfigCST.CST_UNIX)
            {
                // ls -1 prints one name per line, which the line split below relies on; the glob
                // needs a dot after .gz, so a plain name.tar.gz is not matched.
                retOpen = client.RunUnixCmd("cd " + QuoteUnixPath(openedSolution.ComponentApplication.Path) + "; ls -1 *.tar.gz.*;", false, out result, out strError);
            }
            else
            {
                // The DOS command is sent as two lines separated by \r\n, changing directory
                // first; the path is wrapped in double quotes but not escaped.
                retOpen = client.RunDosCmd("cd \"" + openedSolution.ComponentApplication.Path + "\" \r\n dir /B *.tar.gz.* \r\n", out result, out strError);
            }
            // Any text on the error stream is treated as a failure even when the response code is
            // OK.
            if (retOpen != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strError))
            {
                // The response code is shown when it is not OK; otherwise the error-stream text is
                // shown.
                PromptHelper.ShowPromptError(retOpen != AdxServer.CST_RESPONSE_OK ? (retOpen ?? "") : strError);
                return lstZipFiles;
            }
            foreach (string str in result.Split(new char[] { '\r', '\n' }))
            {
                // This keeps only archive names and skips blank or unrelated output lines. Lines
                // may end in "\r\n" or "\n"; Trim removes any remaining whitespace.
                if (str.IndexOf(".tar.gz") >= 0)
                {
                    lstZipFiles.Add(str.Trim());
                }
            }
            return lstZipFiles;
        }

        

        /// <summary>
        /// Returns the distinct names of the folders found under the application component path,
        /// leaving out a fixed ignore list; on a connection or command failure it shows the error
        /// and returns an empty list. The server is the default runtime's server, falling back to
        /// the solution server.
        /// </summary>
        List<string> GetFolders()
        {
            List<string> lstFolders = new List<string>();
            // Folders are listed on the default runtime's server (or the solution server when there
            // is no default runtime), whereas the archive list uses the solution server. Both use
            // the application component path.
            ISadFsq client = ClientBuilder.NewSadfsq(ServerProvider.GetServer(SolutionHelper.GetDefaultRuntime(openedSolution)?.ServerName ?? openedSolution.Server, _cfgConfig), _cfgConfig);

            String retOpen = client.Connect();
            if (retOpen != AdxServer.CST_RESPONSE_OK)
            {
                PromptHelper.ShowPromptError(_textHelper?.GetText("errCanConnect")??"");
                return lstFolders;
            }

            string result;
            string strError;
            if (client.Platform == ConfigCST.CST_UNIX)
            {
                // For each entry, this prints only whichever of PARAM.ini, APL.ini and FIL exist,
                // as lines like ./SEED/APL.ini. The 2>/dev/null keeps the missing ones off the
                // error stream, which otherwise would fail the whole listing at the check below.
                string cmdListFolders = "cd " + QuoteUnixPath(openedSolution.ComponentApplication.Path) + 
                                        " ; for dir in $( ls -d *) ; do ls -1d ./$dir/PARAM.ini ./$dir/APL.ini ./$dir/FIL 2>/dev/null  ; done";
                retOpen = client.RunUnixCmd(cmdListFolders, false, out result, out strError);
            }
            else
            {
                // For each subdirectory name this echoes one line per entry it contains, as
                // .\NAME\entry, so on Windows any non-empty subdirectory is reported and no file
                // names are checked.
                retOpen = client.RunDosCmd("for /f \"delims==\" %%a IN ('dir /A:D /B \"" + openedSolution.ComponentApplication.Path + "\"') do for /f %%b IN ('dir /B \"" + openedSolution.ComponentApplication.Path + "\\%%~na\"') do echo .\\%%~na\\%%b"
                    , out result, out strError);
            }

            if (retOpen != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strError))
            {
                PromptHelper.ShowPromptError("Error while listing files from directory " + openedSolution.ComponentApplication.Path + " : " + retOpen + "  " + strError);
                return lstFolders;
            }

            // List.Contains compares strings by exact, case-sensitive equality, so a folder named
            // x3_pub would not be ignored.
            var lstFoldersToIgnore = new List<string>() { "X3_PUB", "Uninstaller" , "Solution_Backup" };
            var reader = new StringReader(result);
            string filename;
            while ((filename = reader.ReadLine()) != null)
            {
                // Each line starts with "." and a separator, so index 1 is the folder name, as
                // long as PfSeparator is the separator the command wrote; for example
                // ./SEED/APL.ini splits into ".", "SEED", "APL.ini".
                var folderName = filename.Split(client.PfSeparator.ToCharArray())[1];
                // A folder can appear on up to three lines on Unix, and on one line per entry on
                // Windows, so names already added are skipped.
                if (!lstFolders.Contains(folderName) && !lstFoldersToIgnore.Contains(folderName))
                {
                    lstFolders.Add(folderName);
                }
            }
            return lstFolders;
        }

        /// <summary>
        /// Lists the importable folders, builds an ImportOptions set of defaults, and lets the user
        /// override some of them before running ImportFolderLaunch. A result other than OK or
        /// auto-exit ends the program through ExitWithMessage.
        /// </summary>
        private void ImportFolderFromPrompt()
        {
            //Check if a solution is opened or not
            if (openedSolution == null)
            {
                // When no solution is open, the known solutions are listed for reference and
                // nothing is imported.
                PromptHelper.ShowPromptError("No solution opened. Please open a solution first.");
                PromptHelper.ShowPromptInfo("Solutions : ");
                ListSolutions(null);
                return;
            }
            //List Folders
            List<string> listFolders = GetFolders();
            // The folder list is printed before the prompt; an empty list, from a failure or from
            // no folders, still leads to the prompt.
            foreach (string folder in listFolders)
            {
                PromptHelper.ShowPromptInfo(folder??"");
            }

            // The default runtime may be null, which leaves Runtime and RuntimeServername null in
            // the options below.
            IAdxComponent defaultRuntime = SolutionHelper.GetDefaultRuntime(openedSolution);

            // The folder name is mandatory and the listed names are passed to EnterValue; the SVG
            // directory defaults to "SVG". All other fields take fixed defaults, and only some of
            // them can be changed in the optional dialog below.
            var _importOptions = new ImportOptions
            {
                FolderName = PromptHelper.EnterValue("Enter foldername to import : ",
                                                PromptHelper.EnterValueOption.MANDATORY,
                                                listFolders),
                SvgName = PromptHelper.EnterValue("Enter SVG directory (Default: SVG) : ", "SVG", PromptHelper.EnterValueOption.OPTIONAL),
                FolderHistoName = "",
                SizeData = CommCST.SizeData,
                SizeIdx = CommCST.SizeIndex,
                UseSqlFilegroups = true,
                SafeX3Usr = "ADMIN",
                SafeX3Pwd = "",
                ReferenceFolder = "X3",
                CopyFolder = "X3",
                Nodata = false,
                UseDbImport = false,
                SizeFromSrf = false,
                NoSupervisorInit = false,
                TestMode = false,
                DelSvg = false,
                OnlyHisto = false,
                Runtime = defaultRuntime?.Name,
                RuntimeServername = defaultRuntime?.ServerName,
                MultiThreadsMode = false,
                MaxNumberOfThreads = 0
            };

            // The message shows the current defaults, with Config.LocalPlatformBr as the line
            // break, so the user can decide whether to change them.
            string msg = "Do you want to change default options ? (Default: No)  " + Config.LocalPlatformBr +
                         string.Format("Don't import data={0}, Dump Import={1}, Size from Srf={2} {3}", 
                         _importOptions.Nodata, _importOptions.UseDbImport, 
                         _importOptions.SizeFromSrf, Config.LocalPlatformBr);

            // Oracle does not have fileGroup. No logging = fileGroup in other SGBD
            if (openedSolution.ComponentDatabase.Type == "ORACLE")
            {
                // For Oracle the same UseSqlFilegroups flag is shown and asked as "no logging", so
                // one option covers both database types.
                msg += string.Format("NoLogging during import={0}  ", _importOptions.UseSqlFilegroups);
            }
            else
            {
                 msg += string.Format("UseFileGroups={0}  ", _importOptions.UseSqlFilegroups);
            }
            msg += string.Format("SizeData={0}  SizeIndex={1}{2}", _importOptions.SizeData, _importOptions.SizeIdx, Config.LocalPlatformBr) +
                   "Runtime=" + _importOptions.Runtime;

            // The default answer is No, which sends the defaults built above to the import
            // unchanged.
            if (PromptHelper.EnterBooleanValue(msg, false))
            {
                // These names serve only to decide whether to ask for a runtime and to supply the
                // choices for that prompt.
                List<string> lstRuntimeMain = new List<string>();
                foreach (IAdxComponent runtimeMain in openedSolution.ComponentRuntimeMains)
                {
                    lstRuntimeMain.Add(runtimeMain.Name);
                }
            
                _importOptions.Nodata = PromptHelper.EnterBooleanValue("Don't import data, only structure ? (Default: No) : ", false);
                _importOptions.UseDbImport = PromptHelper.EnterBooleanValue("Use BCP Bulk Copy utility and read .dmp files ? (Default: No) : ", false);
                if (openedSolution.ComponentDatabase.Type == "ORACLE")
                {
                    _importOptions.UseSqlFilegroups = PromptHelper.EnterBooleanValue(
                                            string.Format("No logging during import (Default: {0}) : ", _importOptions.UseSqlFilegroups), 
                                            _importOptions.UseSqlFilegroups);
                }
                else
                {
                    _importOptions.UseSqlFilegroups = PromptHelper.EnterBooleanValue(
                                            string.Format("Use SQL filegroups (Default: {0}) : ", _importOptions.UseSqlFilegroups), 
                                            _importOptions.UseSqlFilegroups);
                }
                // The data and index sizes are asked only when filegroups (or no-logging on
                // Oracle) stay enabled; otherwise they keep the CommCST values.
                if (_importOptions.UseSqlFilegroups)
                {
                    _importOptions.SizeData = PromptHelper.EnterIntValue(string.Format("Size data (Default: {0}) : ", _importOptions.SizeData), _importOptions.SizeData);
                    _importOptions.SizeIdx = PromptHelper.EnterIntValue(string.Format("Size index (Default: {0}) : ", _importOptions.SizeIdx), _importOptions.SizeIdx);
                }
                // The runtime prompt appears only when the solution has more than one main
                // runtime; with one or none, the default runtime is kept.
                if (lstRuntimeMain.Count > 1)
                {
                    _importOptions.Runtime = PromptHelper.EnterValue("Runtime (Default: " + defaultRuntime.Name + ") : ", 
                                                            defaultRuntime.Name, PromptHelper.EnterValueOption.OPTIONAL, lstRuntimeMain);
                    if (!string.IsNullOrEmpty(_importOptions.Runtime))
                    {
                        // The lookup passes RuntimeServername, which still holds the server of the
                        // runtime chosen before this prompt. If no component matches, the previous
                        // runtime is kept, and RuntimeServername is not updated in either case.
                        defaultRuntime = openedSolution.GetComponentRuntimeMain(_importOptions.Runtime, 
                                                                        _importOptions.RuntimeServername) ?? defaultRuntime;
                    }
                }
                _importOptions.MultiThreadsMode = PromptHelper.EnterBooleanValue(
                    string.Format("Use MultiThread mode ? (Default: {0}) : ", _importOptions.MultiThreadsMode), 
                    _importOptions.MultiThreadsMode);
                if (_importOptions.MultiThreadsMode)
                {
                    // MaxNumberOfThreads stays 0 unless multi-thread mode is chosen, and then
                    // defaults to SolutionHelper.DefaultMaxMultiThreads.
                    _importOptions.MaxNumberOfThreads = PromptHelper.EnterIntValue(
                        string.Format("Number of max. threads ? (default: {0}) : ", SolutionHelper.DefaultMaxMultiThreads),
                        SolutionHelper.DefaultMaxMultiThreads);
                }
            }

            int ret = ImportFolderLaunch(_importOptions, openedSolution, defaultRuntime, false);
            // Both OK and auto-exit count as success; any other code exits with PROGRESS_FAIL and
            // a message giving the folder, the SVG name and the code.
            if (ret != CONFIGURATOR_RESPONSE_OK && ret != CONFIGURATOR_AUTO_EXIT)
            {
                ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, String.Format("Error during folder import {0}, " +
                    "SVGName: {1}.  FinalStatus: {2}  (ImportFolderFromPrompt)", 
                                _importOptions.FolderName,
                                _importOptions.SvgName, 
                                ret));
            }
            else
            {
                WriteInfoMessage("---------------------------------------------------------------------");
            }
            return;
        }

        /// <summary>
        /// Always shows the label, but returns the supplied password without prompting when it is
        /// non-empty. This lets ConnectNewSolution reuse a stored or already accepted password.
        /// </summary>
        static string EnterPasswordValue(string promptLabel, string password)
        {
            PromptHelper.ShowPromptInfo(promptLabel);
            if(!String.IsNullOrEmpty(password))
            {
                return password;
            }
            return PromptHelper.EnterPassword();
        }

        /// <summary>
        /// Unlike the other overload, this one always prompts for the password.
        /// </summary>
        static string EnterPasswordValue(string promptLabel)
        {
            PromptHelper.ShowPromptInfo(promptLabel);
            return PromptHelper.EnterPassword();
        }


        /// <summary>
        /// Solution connection
        /// </summary>
        bool ConnectSolution(string solName)
        {
            // The heading is shown even when a name was passed in and no prompt follows.
            PromptHelper.ShowPromptInfo("Enter the solution name :");

            string solutionName = solName;
            // These names are offered as choices when the name has to be typed in.
            List<string> solutions = _moduleSolution.CAdxSolutionList.SolutionsValues.Select(p => p.Name).ToList();

            // A null or empty argument makes the name mandatory input from the user.
            if (string.IsNullOrEmpty(solutionName))
            {
                solutionName = PromptHelper.EnterValue("", PromptHelper.EnterValueOption.MANDATORY, solutions);
            }
            // The match ignores case using the invariant culture, and Find returns the first
            // match, so "demo" selects a solution stored as "DEMO".
            IAdxSolution sol = _moduleSolution.CAdxSolutionList.SolutionsValues.Find(p => p.Name.Equals(solutionName, StringComparison.InvariantCultureIgnoreCase));
            if (sol == null)
            {
                PromptHelper.ShowPromptInfo("Solution '" + solutionName + "' NOT found");
                return false;
            }

            PromptHelper.ShowPromptInfo("Connecting to Solution '" + solutionName + "' " + sol.Label + " ...");
            // When loading fails, the method returns false and leaves the previously opened
            // solution and related fields unchanged.
            if (_solutionCTRL.LoadSolution(sol))
            {
                openedSolution = sol; 
                
                this.SolutionName = sol.Name;
                this.SolutionMainHost = sol.Server;
                // Only the first entry of the default-runtime settings is compared below, and with
                // ==, which is case-sensitive, to mark a runtime as (DEFAULT).
                List<string> lstDefaultRtm = SolutionHelper.GetDefaultRuntimeInSettings(sol.Name);
                PromptHelper.ShowPromptInfo(string.Format("Database component {0}   Status: {1}",
                                                          sol.ComponentDatabase.Name, sol.ComponentDatabase.Status));
                PromptHelper.ShowPromptDefault(sol.ComponentDatabase.ServerName??"");
                PromptHelper.ShowPromptInfo(string.Format("Application component {0}   Status: {1}", 
                                                          sol.ComponentApplication.Name, sol.ComponentApplication.Status));
                PromptHelper.ShowPromptDefault(sol.ComponentApplication.ServerName??"");
                foreach (var component in sol.ComponentRuntimeMains)
                {
                    // The marker is added only when the settings list is non-empty and its first
                    // name equals this component's name; otherwise the third column is empty.
                    PromptHelper.ShowPromptInfo(string.Format("Runtime component {0}    Status: {1}  {2}",
                                                              component.Name, component.Status, 
                                                              (lstDefaultRtm.Count > 0 && lstDefaultRtm[0] == component.Name) ? "(DEFAULT)" : string.Empty));
                    PromptHelper.ShowPromptDefault(component.ServerName + "  " + component.Version);
                }
                PromptHelper.ShowPromptInfo("");
                PromptHelper.ShowPromptInfo("Connected to " + solutionName + ".");
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null list means all known solutions; each solution is written as one table row of
        /// name, label and type.
        /// </summary>
        void ListSolutions(List<IAdxSolution> list)
        {
            if (list == null)
            {
                list = _moduleSolution.CAdxSolutionList.SolutionsValues;
            }
            foreach (IAdxSolution sol in list)
            {
                PromptHelperLauncher.WriteTable(new string[] { sol.Name, sol.Label, sol.Type });
            }
            // "None" is printed after the loop, so an empty list produces only this line.
            if (list.Count == 0)
            {
                PromptHelper.ShowPromptInfo("None");
            }
        }

        /// <summary>
        /// Builds a new solution interactively, makes it the opened solution, stores and saves it,
        /// then shows the solutions and its parameters before starting parameter configuration.
        /// Nothing happens if ConnectNewSolution returns null.
        /// </summary>
        void CreateSolution()
        {
            IAdxSolution sol = ConnectNewSolution();
            if (sol != null)
            {
                PromptHelper.ShowPromptInfo("Create and save solution " + sol.Name + " ... ");

                this.openedSolution = sol;
                this.SolutionName = sol.Name;
                this.SolutionMainHost = sol.Server;
                // Removing the name first means a solution already stored under that name is
                // replaced rather than added twice.
                _moduleSolution.GetSolutionList().Remove(sol.Name);
                _moduleSolution.GetSolutionList().Add(sol.Name, sol);

                // The list is saved before the parameter steps, so the solution stays stored even
                // if configuration is then abandoned.
                _moduleSolution.SaveSolutions();
                PromptHelper.ShowPromptInfo("Solution " + sol.Name + " inserted.");
                ListSolutions(null);
                ViewParameters(_showExpertParameters);
                ConfigureParameters(sol);
            }
        }

        /// <summary>
        /// Asks for an AdxAdmin server and credentials, reads its installation to let the user pick
        /// application and main runtime components, then configures the database manually or
        /// through AdxAdmin. It builds and saves a solution from these choices. Returns null when
        /// no AdxAdmin login succeeds within three tries or the database AdxAdmin query fails.
        /// </summary>
        IAdxSolution ConnectNewSolution()
    	{
            // The cached server names serve both as input choices and to decide whether stored
            // connection settings exist.
            ArrayList list = new ArrayList(ServerProvider.GetCachedServerNameList(_cfgConfig));

            string adxServeur = PromptHelper.EnterValue("Enter servername where X3 Application/MAIN Runtime are installed: ", "", 
                                                        PromptHelper.EnterValueOption.OPTIONAL, list.Cast<string>().ToList(), false);
            string adxAdminPort = CommCST.CST_DEFAULT_ADXD_PORT;
            string adxAdminUser = "";
            string adxPwd = null;
            // Only a server from the cache pre-fills port, user and password; any other name
            // starts with the default AdxAdmin port and an empty user.
            if (list.Contains(adxServeur))
            {
                var server = ServerProvider.GetServer(adxServeur, _cfgConfig);
                adxAdminPort = server.GetPort();
                adxAdminUser = server.GetUser();
                if (!String.IsNullOrEmpty(server.GetPwd())) adxPwd = server.GetPwd();              
            }

            adxAdminPort = PromptHelper.EnterValue("Enter AdxAdmin port (Default: " + adxAdminPort + ")", adxAdminPort, PromptHelper.EnterValueOption.OPTIONAL);
            adxAdminUser = PromptHelper.EnterValue("Enter AdxAdmin user  (Default: " + adxAdminUser + ")", adxAdminUser, PromptHelper.EnterValueOption.OPTIONAL);
            IAdxAdmin adxClient = null;
            string ret = "";
            string adxAdminPassword = null;
            CAdxInstall adxInstall = null;
            int count = 0;
            // This allows at most three attempts and returns null after the third failure. When a
            // stored password exists, the first attempt uses it without prompting; after a failure
            // the password is prompted for.
            while (ret != AdxServer.CST_RESPONSE_OK && count < 3)
            {
                // The label shows <HIDDEN> only when a stored password exists; that password is
                // then returned without asking.
                adxAdminPassword = EnterPasswordValue("Enter AdxAdmin password : (Default: " + (!String.IsNullOrEmpty(adxPwd) ? "<HIDDEN>" : "") +")", adxPwd);
                adxClient = ClientBuilder.NewAdxAdmin(adxServeur, adxAdminPort, adxAdminUser, adxAdminPassword, _cfgConfig);
                // Each attempt builds a new client with the same server, port and user, and on
                // success adxInstall holds the installation read by the component lists below.
                ret = adxClient.GetAdxInstall(out adxInstall);
                if (ret != AdxServer.CST_RESPONSE_OK)
                {
                    log.Error(ret);
                    count += 1;
                    adxPwd = null;
                    if (count >= 3) return null;
                }
            }

            // Application component

            PromptHelper.ShowPromptInfo("Choose the Application component to use : ");
            // Only APPLICATION components in IDLE status are offered.
            List<IAdxComponent> applicationComponentsList = PromptHelperLauncher.GetListComponents(adxInstall,
                        "APPLICATION", CAdxComponentStatus.IDLE);
            PromptHelperLauncher.WriteTable(new string[] { "Name", "Family", "Type", "Version", "Path", "Status" });
            var lstApplicationComponentsName = new List<string>();
            foreach (IAdxComponent component in applicationComponentsList)
            {
                lstApplicationComponentsName.Add(component.Name);
                PromptHelperLauncher.WriteTable(new string[] { component.Name, component.Family, component.Type, component.Version, component.Path, component.Status.ToString() });
            }

            // A default name exists only when exactly one component is offered; otherwise the user
            // must type a name.
            string defaultAppliUniqueName = (applicationComponentsList.Count == 1 ? applicationComponentsList[0].Name : null);
            string componentApplicationName = PromptHelper.EnterValue("Enter the Application name to use " +
                  (!string.IsNullOrEmpty(defaultAppliUniqueName) ? "(Default: " + defaultAppliUniqueName + ")" : string.Empty) +
                  " : ", defaultAppliUniqueName, PromptHelper.EnterValueOption.MANDATORY, lstApplicationComponentsName);
            // Find compares names exactly, including case, and the chosen component supplies the
            // solution's name, path, type and server below.
            IAdxComponent adxAppli = applicationComponentsList.Find(p => p.Name == componentApplicationName);

            string adxPath = adxAppli.Path;
            string adxSolutionName = adxAppli.Name;

            // Runtime component

            PromptHelper.ShowPromptInfo("Choose the MainRuntime component to use : ");
            // Main runtimes are filtered the same way, on RUNTIME and IDLE status.
            List<IAdxComponent> runtimeComponentslist = PromptHelperLauncher.GetListComponents(adxInstall,
                        "RUNTIME", CAdxComponentStatus.IDLE);
            var lstRuntimeComponentsName = new List<string>();
            foreach (IAdxComponent component in runtimeComponentslist)
            {
                lstRuntimeComponentsName.Add(component.Name);
                PromptHelperLauncher.WriteTable(new string[] { component.Name, component.Family, component.Type, component.Version, component.Path, component.Status.ToString() });
            }
            string defaultRuntimeUniqueName = (runtimeComponentslist.Count == 1 ? runtimeComponentslist[0].Name : null);

            string componentRuntimeName = PromptHelper.EnterValue("Enter the MainRuntime name to use " +
                  (!string.IsNullOrEmpty(defaultRuntimeUniqueName) ? "(Default: " + defaultRuntimeUniqueName + ")" : string.Empty) +
                  ": ", defaultRuntimeUniqueName, PromptHelper.EnterValueOption.MANDATORY, lstRuntimeComponentsName);
            IAdxComponent adxRuntimeMain = runtimeComponentslist.Find(p => p.Name == componentRuntimeName);

            // Database component

            int AUTO = 1;
            int MANUAL = 2;
            PromptHelper.ShowPromptInfo("Database configuration : ");
            PromptHelper.ShowPromptInfo(AUTO + ". Configuration by the Console and AdxAdmin");
            PromptHelper.ShowPromptInfo(MANUAL + ". Manual configuration");
            PromptHelper.ShowPromptInfo(" ");
            // The answer is compared with the string "2", which is also the default, so any other
            // returned value takes the AdxAdmin branch.
            string resultDbConfigChoice = PromptHelper.EnterValue(String.Format("Please choose the method to configure the solution database (Default: {0})",MANUAL),
                                                                    MANUAL.ToString(), PromptHelper.EnterValueOption.OPTIONAL);
            IAdxComponent database = null;
            if (resultDbConfigChoice == MANUAL.ToString())
            {
                // In manual mode the database component comes from ManualDbConfiguration, which
                // receives the chosen application component.
                database = ManualDbConfiguration(adxAppli);
            }
            else
            {
                PromptHelper.ShowPromptInfo("Database component : ");
                // The AdxAdmin branch defaults to the same server, port and user used above.
                var host = PromptHelper.EnterValue("Enter database servername : (Default: " + adxServeur + ")",
                                                    adxServeur, PromptHelper.EnterValueOption.OPTIONAL);
                var port = PromptHelper.EnterValue("Enter AdxAdmin port (Default : " + adxAdminPort + ") : ",
                                                    adxAdminPort, PromptHelper.EnterValueOption.OPTIONAL);
                var user = PromptHelper.EnterValue("Enter AdxAdmin username (Default: " + adxAdminUser + ") : ",
                                                    adxAdminUser, PromptHelper.EnterValueOption.OPTIONAL);
                // The password that succeeded above is reused without prompting; the prompt
                // appears only when that value is empty.
                var pwd = EnterPasswordValue("Enter AdxAdmin password (Default: *****): ", adxAdminPassword);                

                adxClient = ClientBuilder.NewAdxAdmin(host, port, user, pwd, _cfgConfig);
                CAdxInstall adxDbInstall;
                // Unlike the first login, this query gets a single try, and a failure returns null
                // without creating a solution.
                ret = adxClient.GetAdxInstall(out adxDbInstall);
                if (ret != AdxServer.CST_RESPONSE_OK)
                {
                    log.Error(ret);
                    return null;
                }
                PromptHelper.ShowPromptInfo("Choose the Database component to use : ");
                // No status filter is passed here, so database components are offered whatever
                // their status.
                List<IAdxComponent> databaseComponentslist = PromptHelperLauncher.GetListComponents(adxDbInstall, "DATABASE");
                var lstDatabaseComponentsName = new List<string>();
                foreach (IAdxComponent component in databaseComponentslist)
                {
                    lstDatabaseComponentsName.Add(component.Name);
                    PromptHelperLauncher.WriteTable(new string[] { component.Name, component.Family, component.Type, component.Version, component.Path, component.Status.ToString() });
                }

                string defaultDatabaseComponentName = (databaseComponentslist.Count == 1 ? databaseComponentslist[0].Name : null);

                string componentDatabaseName = PromptHelper.EnterValue("Enter the Database name to use " +
                      (!string.IsNullOrEmpty(defaultDatabaseComponentName) ? "(Default: " + defaultDatabaseComponentName + ")" : string.Empty) + ": ", 
                      defaultDatabaseComponentName, PromptHelper.EnterValueOption.MANDATORY, lstDatabaseComponentsName);
                database = databaseComponentslist.Find(p => p.Name == componentDatabaseName);               
            }

            // Solution

            string solutionLabel = PromptHelper.EnterValue("Enter solution label name to use " + (!string.IsNullOrEmpty(componentRuntimeName) ? 
                    "(Default: " + componentRuntimeName + ")" : string.Empty) + ": " , componentRuntimeName, PromptHelper.EnterValueOption.OPTIONAL);
         
            // The solution object comes from the application component's type, and its label
            // defaults to the chosen runtime name.
            IAdxSolution solution = CAdxSolutionFactory.GetAdxSolutionFromType(adxAppli.Type, true, _cfgConfig);         
            solution.Name = adxSolutionName;
            solution.Label = solutionLabel;
            solution.Comment = "";
            solution.Type = adxAppli.Type;
            // The solution server is the application component's server, which ConnectSolution and
            // CreateSolution later copy into SolutionMainHost.
            solution.Server = adxAppli.ServerName;
            solution.ConfigPath = adxPath;
            solution.ComponentApplication = adxAppli;
            solution.ComponentDatabase = database;
            solution.ComponentRuntimeMain = adxRuntimeMain;

            // The solution is saved here with the chosen runtime name before it is returned, and
            // CreateSolution then also saves the updated solution list.
            _solutionCTRL.SaveSolution(solution, componentRuntimeName, true, _cfgConfig);

            return solution;
        }

       
    }
}
