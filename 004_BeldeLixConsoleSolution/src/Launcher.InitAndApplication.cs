/*
 * Turns command-line switches into console actions and holds the launcher's start-up and
 * solution-maintenance steps. Each switch setter runs its action as soon as the parser assigns it:
 * copying or importing a folder from a semicolon-separated key=value option string, registering
 * the host's solution, listing installed database and web software, or running environment checks.
 * Init sets trace colours and prompt events, then calls InitModule, which loads the solution
 * module once and fills _moduleSolution and _solutionCTRL. ImportSolution and ConfigureApplication
 * depend on those fields. The copy, folder, import, configure and status-check paths all call
 * LoadTargetSolution and then LoadSolutionFromHost. CheckDatabaseStatus writes a temporary SQL
 * script on the runtime server, runs it, and reads a one-word marker from its output.
 */
using log4net;
using log4net.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

using BeldeLix.Console.Launcher;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution {
    public partial class Launcher : CLauncherBase {

#region Switches

        /// <summary>
        /// The value is reformatted by FormatArguments and read as options such as
        /// "destfolder=TEST;nodata=0;maxthreads=4". Keys match without regard to case. Unknown keys
        /// are ignored, and when a key repeats, the later value wins because options are applied
        /// left to right.
        /// </summary>
        [CommandLineSwitch("copyfolder", "Copy folder"),
        CommandLineAlias("U")]
        public string DuplicateFolder {
            set {
                // An empty or whitespace-only argument ends the run with ConfigError; the return
                // keeps the setter from going on if ExitWithMessage comes back.
                string cmd = FormatArguments(value);
                if (String.IsNullOrEmpty(cmd?.Trim())) {
                    ExitWithMessage(ExitCode.ConfigError, "Null value for copy folder is not allowed");
                    return;
                }

                // A trailing or doubled ';' gives empty entries, which match no prefix and are
                // skipped.
                string[] buildOptions = cmd?.Trim().Split(';');

                // Retrieve selected solution from host
                LoadTargetSolution();
                // The target solution is loaded before it is read from the host, the same order
                // every solution-based switch here follows; prmSolution is used further down to
                // pick the runtime.
                IAdxSolution prmSolution = LoadSolutionFromHost();

                string strSrcFolder = null;
                string strSrcHistoFolder = null;
                string strDstFolder = null;
                // Data is left out by default. Only an explicit nodata= option changes this, and
                // any value other than "1" (for example "nodata=0" or "nodata=yes") turns data
                // copying on.
                bool bNodata = true;
                bool bUseDbXportImport = false;
                // The default save name is "SVG" followed by 12 digits of local year, month, day,
                // hour and minute, so two runs in the same minute get the same default name.
                string strSvg = "SVG" + DateTime.Now.ToString("yyyyMMddHHmm");
                // Data and index sizes stay as strings and go to CopyFolder unparsed, unlike the
                // folder switch, which parses them to int.
                string strSizeData = CommCST.SizeData.ToString();
                string strSizeIdx = CommCST.SizeIndex.ToString();
                bool bUseSqlGrp = true;
                string strSafeX3Usr = "ADMIN";
                string strSafeX3Pwd = "";
                string strReferenceFolder = "X3";
                string strCopyFolder = "X3";
                string strMainRuntimeName = null;
                string strMainRuntimeServerName = null;
                bool bMultiThreadsMode = false;
                int iMaxNumberOfThreads = 0;

                if (buildOptions != null)
                {
                    foreach (string option in buildOptions)
                    {
                        // sourcefolder= and sourcehistofolder= are tested by standalone ifs, and
                        // destfolder= starts the else-if chain. No later prefix matches either of
                        // these keys, so each option still sets at most one value.
                        if (option.Trim().StartsWith("sourcefolder=", true, null))
                        {
                            strSrcFolder = option.Trim().Substring("sourcefolder=".Length);
                        }
                        if (option.Trim().StartsWith("sourcehistofolder=", true, null))
                        {
                            strSrcHistoFolder = option.Trim().Substring("sourcehistofolder=".Length);
                        }
                        if (option.Trim().StartsWith("destfolder=", true, null))
                        {
                            strDstFolder = option.Trim().Substring("destfolder=".Length);
                        }
                        else if (option.Trim().StartsWith("svg=", true, null))
                        {
                            strSvg = option.Trim().Substring("svg=".Length);
                        }
                        else if (option.Trim().StartsWith("nodata=", true, null))
                        {
                            // The whole trimmed option is compared with "nodata=1" ignoring case.
                            // "NODATA=1" gives true, while "nodata=0" or "nodata= 1" give false.
                            bNodata = String.Compare(option.Trim(), "nodata=1", true) == 0;
                        }
                        else if (option.Trim().StartsWith("usegrp=",StringComparison.InvariantCultureIgnoreCase))
                        {
                            bUseSqlGrp = String.Compare(option.Trim(), "usegrp=1", true) == 0;
                        }
                        else if (option.Trim().StartsWith("usedbexportimport=", true, null))
                        {
                            // Choosing dbexport/dbimport sets bNodata back to true at this point
                            // in the list, since this mode copies structure only.
                            bUseDbXportImport = String.Compare(option.Trim(), "usedbexportimport=1", true) == 0;
                            if (bUseDbXportImport)
                                bNodata = true; //Duplication with data not allowed in SQL dbexport/dbimport 
                        }
                        else if (option.Trim().StartsWith("data=", true, null))
                        {
                            strSizeData = option.Trim().Substring("data=".Length);
                        }
                        else if (option.Trim().StartsWith("index=", true, null))
                        {
                            strSizeIdx = option.Trim().Substring("index=".Length);
                        }
                        else if (option.Trim().StartsWith("dosref=", true, null))
                        {
                            strReferenceFolder = option.Trim().Substring("dosref=".Length);
                        }
                        else if (option.Trim().StartsWith("doscop=", true, null))
                        {
                            strCopyFolder = option.Trim().Substring("doscop=".Length);
                        }
                        else if (option.Trim().StartsWith("x3user=", true, null))
                        {
                            strSafeX3Usr = option.Trim().Substring("x3user=".Length);
                        }
                        else if (option.Trim().StartsWith("x3pwd=", true, null))
                        {
                            strSafeX3Pwd = option.Trim().Substring("x3pwd=".Length);
                        }
                        else if (option.Trim().StartsWith("runtime=", true, null))
                        {
                            strMainRuntimeName = option.Trim().Substring("runtime=".Length);
                        }
                        else if (option.Trim().StartsWith("runtimeservername=", true, null))
                        {
                            strMainRuntimeServerName = option.Trim().Substring("runtimeservername=".Length);
                        }
                        else if (option.Trim().StartsWith("multithreads=", true, null))
                        {
                            // The user's request is the first of three conditions. The other two
                            // come from the solution, and all three must hold.
                            bool bUserWantsMultiThreadsMode = (String.Compare(option.Trim(), "multithreads=1", true) == 0);
                            bool bSolImportMultiThreadsMode = true;
                            bool bSolExportMultiThreadsMode = true;
                            // Solution must be loaded first
                            if (openedSolution != null)
                            {
                                // Capabilities are read from openedSolution and its default
                                // runtime. When no solution is open, both flags stay true and the
                                // user's choice alone decides.
                                var solution = new SolutionHelper(openedSolution, SolutionHelper.GetDefaultRuntime(openedSolution)?.ToXml(), _cfgConfig);
                                bSolExportMultiThreadsMode = solution.CanExportMultiThreaded();
                                bSolImportMultiThreadsMode = solution.CanImportMultiThreaded();
                            }
                            // User demand and Solution technical constraints are linked with 'and' operator 
                            bMultiThreadsMode = bUserWantsMultiThreadsMode && bSolImportMultiThreadsMode && bSolExportMultiThreadsMode;
                        }
                        else if (option.Trim().StartsWith("maxthreads=", true, null))
                        {
                            // A value that doesn't parse leaves iMaxNumberOfThreads at 0, because
                            // TryParse writes 0 on failure. A parsed value, negative ones
                            // included, is passed on unchanged.
                            string val = option.Trim().Substring("maxthreads=".Length);
                            if (!String.IsNullOrEmpty(val))
                            {
                                Int32.TryParse(val, out iMaxNumberOfThreads);
                            }
                        }
                    }
                }
                // Get Runtime component that will be used for Export Import
                // Use Default Main Runtime if no 'runtime' argument given by User
                IAdxComponent mainRuntimeComponent = SolutionHelper.GetDefaultRuntime(prmSolution);
                // With a runtime= name, the main runtime is looked up by name and optional server
                // name. A null result falls back to the solution's default main runtime.
                if (!String.IsNullOrEmpty(strMainRuntimeName))
                {
                    mainRuntimeComponent = prmSolution.GetComponentRuntimeMain(strMainRuntimeName, strMainRuntimeServerName) ?? mainRuntimeComponent;
                }

                // Only the chosen runtime's name and server name reach CopyFolder, together with
                // every parsed option in a fixed positional order.
                CopyFolder(strSrcFolder, strSrcHistoFolder, strDstFolder, bNodata, bUseDbXportImport,
                    strSvg, strSizeData, strSizeIdx, bUseSqlGrp, strSafeX3Usr, strSafeX3Pwd, strReferenceFolder,
                    strCopyFolder, mainRuntimeComponent.Name, mainRuntimeComponent.ServerName, bMultiThreadsMode, iMaxNumberOfThreads);
            }
        }

        /// <summary>
        /// Takes the same ';'-separated key=value format as copyfolder, but collects the values
        /// into an ImportOptions object whose initializer holds the defaults. For example,
        /// "folder=DEMO;nodata=1" imports folder DEMO without data and keeps every other default.
        /// </summary>
        [CommandLineSwitch("folder", "Folder import"),
        CommandLineAlias("F")]
        public string FolderImport {
            set {
                string cmd = FormatArguments(value);
                if (String.IsNullOrEmpty(cmd?.Trim())) {
                    // An empty argument stops the run with ConfigError before any solution is
                    // loaded.
                    ExitWithMessage(ExitCode.ConfigError, "Null value for argment 'folder' is not allowed");
                    return;
                }
                // default values
                ImportOptions option = new ImportOptions
                {
                    FolderName = "SEED", FolderHistoName = "",
                    SvgName = "SVG", SizeData = CommCST.SizeData, SizeIdx = CommCST.SizeIndex, UseSqlFilegroups=true,
                    SafeX3Usr = "ADMIN", SafeX3Pwd = "", ReferenceFolder = "X3", CopyFolder = "X3",
                    Nodata = false, UseDbImport = false, DelSvg = false, SizeFromSrf = false,
                    NoSupervisorInit = false, TestMode = false, OnlyHisto = false,
                    MultiThreadsMode = false
                };
                string[] sOptions = cmd?.Trim().Split(';');

                // Retrieve selected solution from host
                LoadTargetSolution();
                // The solution is loaded here for the same ordering reason as in copyfolder,
                // although prmSolution is not read again in this setter.
                IAdxSolution prmSolution = LoadSolutionFromHost();

                if (sOptions != null) {
                    foreach (string sOption in sOptions) {
                        // This switch uses ordinal ignore-case comparison for some keys and the
                        // culture-based overload for others; either way, key case does not matter.
                        if (sOption.Trim().StartsWith("folder=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.FolderName = sOption.Trim().Substring("folder=".Length);
                        } else if (sOption.Trim().StartsWith("histo=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.FolderHistoName = sOption.Trim().Substring("histo=".Length);
                        } else if (sOption.Trim().StartsWith("svg=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.SvgName = sOption.Trim().Substring("svg=".Length);
                        } else if (sOption.Trim().StartsWith("data=", StringComparison.InvariantCultureIgnoreCase)) {
                            int sizeData;
                            // A non-numeric size such as "data=big" fails TryParse, so SizeData
                            // keeps the CommCST default instead of becoming 0.
                            if (Int32.TryParse(sOption.Trim().Substring("data=".Length), out sizeData)) {
                                option.SizeData = sizeData;
                            }
                        } else if (sOption.Trim().StartsWith("index=", StringComparison.InvariantCultureIgnoreCase)) {
                            int sizeIdx;
                            if (Int32.TryParse(sOption.Trim().Substring("index=".Length), out sizeIdx)) {
                                option.SizeIdx = sizeIdx;
                            }
                        } else if (sOption.Trim().StartsWith("x3user=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.SafeX3Usr = sOption.Trim().Substring("x3user=".Length);
                        } else if (sOption.Trim().StartsWith("x3pwd=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.SafeX3Pwd = sOption.Trim().Substring("x3pwd=".Length);
                        } else if (sOption.Trim().StartsWith("dosref=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.ReferenceFolder = sOption.Trim().Substring("dosref=".Length);
                        } else if (sOption.Trim().StartsWith("doscop=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.CopyFolder = sOption.Trim().Substring("doscop=".Length);
                        } else if (sOption.Trim().StartsWith("nodata=", StringComparison.InvariantCultureIgnoreCase)) {
                            // The boolean flags below all follow the same rule: only the exact
                            // text key=1 (case ignored) sets true, and any other value sets false.
                            option.Nodata = String.Compare(sOption.Trim(), "nodata=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("usegrp=",StringComparison.InvariantCultureIgnoreCase)) {
                            option.UseSqlFilegroups = String.Compare(sOption.Trim(), "usegrp=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("nosuperv=", StringComparison.InvariantCultureIgnoreCase)) {
                            option.NoSupervisorInit = String.Compare(sOption.Trim(), "nosuperv=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("modetest=", true, null)) {
                            option.TestMode = String.Compare(sOption.Trim(), "modetest=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("delsvg=", true, null)) {
                            option.DelSvg = String.Compare(sOption.Trim(), "delsvg=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("histonly=", true, null)) {
                            option.OnlyHisto = String.Compare(sOption.Trim(), "histonly=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("usedbimport=", true, null)) {
                            option.UseDbImport = String.Compare(sOption.Trim(), "usedbimport=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("originalsize=", true, null)) {
                            option.SizeFromSrf = String.Compare(sOption.Trim(), "originalsize=1", true) == 0;
                        } else if (sOption.Trim().StartsWith("runtime=", true, null)) {
                            // Runtime and RuntimeServername are not in the initializer, so they
                            // keep whatever default ImportOptions gives them unless these keys are
                            // supplied.
                            option.Runtime = sOption.Trim().Substring("runtime=".Length);
                        } else if (sOption.Trim().StartsWith("runtimeservername=", true, null)) {
                            option.RuntimeServername = sOption.Trim().Substring("runtimeservername=".Length);
                        } else if (sOption.Trim().StartsWith("multithreads=", true, null)) {
                            // Import needs only the solution's import capability, whereas
                            // copyfolder also requires export. When no solution is open, the
                            // user's preference alone decides.
                            bool bUserPreference = (String.Compare(sOption.Trim(), "multithreads=1", true) == 0);
                            bool bSolImportMultiThreadsMode = true;
                            // Solution must be loaded first
                            if (openedSolution != null) {
                                var solution = new SolutionHelper(openedSolution, SolutionHelper.GetDefaultRuntime(openedSolution)?.ToXml(), _cfgConfig);
                                bSolImportMultiThreadsMode = solution.CanImportMultiThreaded();
                            }
                            // User preference AND Solution constraints must be OK
                            option.MultiThreadsMode = bUserPreference && bSolImportMultiThreadsMode;
                        } else if (sOption.Trim().StartsWith("maxthreads=", true, null)) {
                            // The thread count is overridden only by a positive number.
                            // "maxthreads=0", a negative value or text leaves ImportOptions' own
                            // default in place.
                            int iMaxNumberOfThreads = 0; // default value = not initialized
                            string val = sOption.Trim().Substring("maxthreads=".Length);
                            if (!String.IsNullOrEmpty(val)) {
                                Int32.TryParse(val, out iMaxNumberOfThreads);
                            }
                            if (iMaxNumberOfThreads > 0) {
                                option.MaxNumberOfThreads = iMaxNumberOfThreads;
                            }
                        }
                    }
                }

                // All options are gathered before the import starts, so their order on the command
                // line only matters for repeated keys.
                ImportFolderFromBatch(option);
            }
        }

        /// <summary>
        /// The switch value is not read. The host's solution is stored in the module's list under
        /// its name, and the list is saved to disk.
        /// </summary>
        [CommandLineSwitch("importsolution", "Import Solution in the Console environment")]
        public string ImportSolution {
            set {
                // Retrieve selected solution from host
                LoadTargetSolution();
                IAdxSolution imported = LoadSolutionFromHost();
                // If the host returns no solution, nothing is stored and no message is written.
                if (imported != null)
                {
                    // An entry with the same name is removed before the add, so a re-import
                    // replaces it. This relies on _moduleSolution having been set by InitModule.
                    if (_moduleSolution.GetSolutionList().Contains(imported.Name))
                    {
                        _moduleSolution.GetSolutionList().Remove(imported.Name);
                    }
                    _moduleSolution.GetSolutionList().Add(imported.Name, imported);
                    // save solutions to disk
                    _moduleSolution.SaveSolutions();
                    WriteInfoMessage("Solution '" + imported.Name + "', server '" + imported.Server + "' has been imported");
                }
            }
        }

        [CommandLineSwitch("ApacheDirList", "Directory list of installed Apache Servers")]
        public string ApacheDirList {
            set {
                // The raw switch value is passed straight through; the listing helpers decide how
                // to use it.
                GetApacheDirList(value);
            }
        }

        [CommandLineSwitch("SQLInstanceList", "Retrieve list of running SQLServer Instance")]
        public string SQLInstanceList {
            set {
                GetSQLInstanceList(value);
            }
        }

        [CommandLineSwitch("SQLClientPathList", "Retrieve list of installed SQLServer client software")]
        public string SQLClientPathList {
            set {
                GetSQLClientPathList(value);
            }
        }

        [CommandLineSwitch("OraHomeList", "Retrieve list of installed Oracle client software")]
        public string OraHomeList {
            set {
                GetOraHomeList(value);
            }
        }

        [CommandLineSwitch("VerifSQLNet", "Verification of file SQLNET.ora")]
        public bool VerifSQLNet {
            // The boolean value is ignored, and the switch only selects which fixed check code
            // goes to DoVerifDB.
            set { DoVerifDB(3); }
        }

        [CommandLineSwitch("VerifORADba", "Verification of DBA Rights")]
        public bool VerifORADba {
            set { DoVerifDB(0); }
        }

        [CommandLineSwitch("VerifOraDBS", "Verification of Dbs directory")]
        public bool VerifOraDBS {
            set { DoVerifDB(1); }
        }

        [CommandLineSwitch("VerifPort", "Verify Runtime port available")]
        public int VerifPort {
            // The integer value is the port number handed to DoVerifPort.
            set { DoVerifPort(value); }
        }

        [CommandLineSwitch("VerifSA", "Verification of sa user")]
        public bool VerifSA {
            set { DoVerifDB(2); }
        }

#endregion        
    

        /// <summary>
        /// Triggered when escape is hit
        /// </summary>
        void EscapePushed() {
            // The process exits with code -1 right after the prompt text, from inside the prompt's
            // event handler.
            PromptHelper.ShowPromptInfo("Exit");
            Environment.Exit(-1);
        }

        void BackPushed()
        {
            // Because the exception is thrown inside an event handler, it propagates out of
            // PromptHelper's event raise into whichever prompt call is running.
            throw new BackException("Back to main menu");
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        /// <param name="cmdLine"></param>
        /// <returns></returns>
        public override int Init(string[] cmdLine) {
            // The trace mode and colours are set before the first message, so the banner already
            // uses them.
            Trace.RunMode = Trace.RunningMode.USER;
            // The current foreground colour is recorded as the default so that messages can return
            // to it.
            Trace.ForegroundColorDefault = System.Console.ForegroundColor;
            //If console has light background, we ajust info and warning color
            if (System.Console.BackgroundColor == ConsoleColor.White)
            {
                Trace.ForegroundColorInfo = ConsoleColor.Blue;
                Trace.ForegroundColorWarning = ConsoleColor.DarkYellow;
            }
            // Escape and Back on any later prompt are routed to the two handlers above.
            PromptHelper.Instance.EscapeClicked += EscapePushed;
            PromptHelper.Instance.BackClicked   += BackPushed;

            // PromptHelper gets the same configuration object the base launcher supplied.
            PromptHelper.Config = _cfgConfig; // Config given by base launcher

            // The banner shows the "frmConsole" text, the console version and the current time. A
            // null _textHelper leaves that slot empty, because String.Format renders a null
            // argument as nothing.
            WriteInfoMessage(String.Format("{0} {1} {2}  ",
                _textHelper?.GetText("frmConsole"),
                Resources.Configuration.Config.GetConsoleVersion(),
                DateTime.Now
            ));

            if (log.IsDebugEnabled) {
                log.Debug(MethodBase.GetCurrentMethod().Name + ": " +
                    "[cmdLine=\"" + cmdLine + "\"]"
                );
            }

            // The result of InitModule is not checked, so Init returns 0 whether or not the module
            // loaded.
            InitModule();

            return (0);
        }

        /// <summary>
        /// Loads and initializes the solution module only while _bmoduleInit is false. The flag
        /// becomes true only after a successful load and init, so a failed attempt is retried on
        /// the next call. A call made after success skips the block and returns false.
        /// </summary>
        public bool InitModule() {
            bool boolRet = false;
            // pour tester si module chargé 
            if (!_bmoduleInit) {
                try {
                    // A fresh virtual console is handed to ModuleInit for the module's output.
                    CVirtualConsole csl = new CVirtualConsole();
                    _moduleSolution = new ModuleSolution();
                    boolRet = _moduleSolution.ModuleLoad();
                    if (boolRet) {
                        boolRet = _moduleSolution.ModuleInit(csl);
                        // _solutionCTRL is taken from the module even when ModuleInit reports
                        // false.
                        _solutionCTRL = _moduleSolution.SolutionCtrl;
                    }
                }
                catch (Exception ex) {
                    // Any exception during load or init gives false and is logged only when error
                    // logging is enabled.
                    boolRet = false;
                    if (log.IsErrorEnabled) {
                        log.Error("Could not load module solution");
                        log.Error(ex);
                    }
                }
                _bmoduleInit = boolRet;
            }

            return boolRet;
        }

#region Application/database configuration

        /// <summary>
        /// Configure Application
        /// </summary>
        public void ConfigureApplication(bool batchMode)
        {
            // Batch mode reads the target solution from the host, while interactive mode uses the
            // solution already open in the console.
            WriteInfoMessage("Starting Application configuration process");
            // Retrieve solution
            IAdxSolution sol = null;
            if (batchMode)
            {
                // Retrieve selected solution from host
                LoadTargetSolution();
                sol = AdxSolTargetSolution;
            }
            else
            {
                sol = openedSolution;
            }
            // Create component
            if (sol.ComponentApplication == null)
            {
                // A solution without an application component gets a default one before the later
                // checks run.
                CreateDefaultTargetComponentApplication(sol);
            }
            // check used components are configured
            // Retrieve released solution (avoid changes not saved)
            IAdxSolution relsol = LoadSolutionFromHost();
            // Check application component not already configured
            if (relsol.ComponentApplication.Status != CAdxComponentStatus.IDLE)
            {
                // Only an application in IDLE status is configured; any other status ends with
                // SolutionError.
                ExitWithMessage(ExitCode.SolutionError, "Application component is already configured. No action needed.");
                return;
            }
            // Check runtime is configured
            var rt = relsol.DefaultMainRuntimeComponent;
            // Only a runtime that exists and is IDLE stops the run here. A missing default runtime
            // passes this test, but its ToXml call is needed further down.
            if (rt?.Status == CAdxComponentStatus.IDLE)
            {
                ExitWithMessage(ExitCode.SolutionError, "Runtime component NOT configured. Please configure the MAIN Runtime first.");
                return;
            }
            // The configurator receives this single fixed option.
            string[] aOptions = { "/valfil" };

            WriteInfoMessage("Creating Application configurator.");

            // Get compoment description from source solution
            // - Clone source solution with attributes
            // - Remove all application options
            // - Load options from given solution
            // - Create solution from cloned solution (attributes+application options)
            XmlDocument xml = _solutionCTRL.GetXmlValueFromComponent(relsol.ComponentApplication, relsol);
            // The host's application component is serialized and rebuilt, so the copy starts from
            // saved values and not from unsaved edits. Its Type is copied separately.
            CAdxComponent cAdxComponentApplication = (CAdxComponent) _solutionCTRL.GetComponentFromXmlValue(xml);
            cAdxComponentApplication.Type = relsol.ComponentApplication.Type;

            // Every key of the in-memory component that does not start with
            // "component.application." overwrites the copy. For example,
            // "application.folders.flddirmain" is carried over, while
            // "component.application.status" keeps the host's value.
            foreach (string key in sol.ComponentApplication.Keys())
            {
                if (!key.StartsWith("component.application."))
                {
                    cAdxComponentApplication[key] = sol.ComponentApplication.GetStringValue(key);
                }
            }

            // launch configurator to apply params
            var appConf = new ApplicationConfigurator(
                relsol,
                cAdxComponentApplication.ToXml(),
                relsol.DefaultMainRuntimeComponent.ToXml(),
                aOptions,
                _solutionCTRL, _cfgConfig
            );

            // Only a result of exactly 2 from MonitorConfigurator counts as success; any other
            // value ends with ConfigError.
            if (MonitorConfigurator(appConf) != 2)
            {
                ExitWithMessage(ExitCode.ConfigError, "Error during component configuration !");
                return;
            }
            WriteInfoMessage("Application configuration succeeded");
            WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Check database status by querying the actual remote database
        /// - If ADOVAL table exists in database schema → database is ACTIVE
        /// - If not → database is IDLE
        /// Does NOT modify adxinstalls.xml
        /// </summary>
        /// <returns>true if ACTIVE, false if IDLE, null on error</returns>
        public bool? CheckDatabaseStatus()
        {
            // Reads the solution from the host and asks the database whether the schema and its
            // ADOVAL table exist. It returns true for ACTIVE, false for IDLE, and null after
            // ExitWithMessage on every failure path.
            WriteInfoMessage("---------------------------------------------------------------------");
            WriteInfoMessage("CheckDatabaseStatus: Checking actual database state");
            WriteInfoMessage("---------------------------------------------------------------------");

            // Retrieve selected solution from host
            LoadTargetSolution();
            // The host copy is the one checked, so local unsaved edits have no effect on the
            // result.
            IAdxSolution prmSolution = LoadSolutionFromHost();

            // Check that application component exists
            if (prmSolution.ComponentApplication == null)
            {
                // Each precondition failure below calls ExitWithMessage and then returns null, in
                // case control comes back.
                ExitWithMessage(ExitCode.SolutionError, "Application component is not found. Cannot validate.");
                return null;
            }

            // Check database type
            string dbType = prmSolution.ComponentDatabase?.Type?.ToUpper();
            // The type is upper-cased so the switch below matches it whatever its case in the
            // solution. A missing database component also gives an empty type here.
            if (string.IsNullOrEmpty(dbType))
            {
                ExitWithMessage(ExitCode.SolutionError, "Database type is missing from solution. Cannot validate.");
                return null;
            }

            // Initialize solution helper
            SolutionHelper solHelper = new SolutionHelper(prmSolution, prmSolution.ComponentDatabase?.ToXml(), _cfgConfig);

            // --- Information extraction ---
            string motherFolder = prmSolution.ComponentApplication.GetStringValue("application.folders.flddirmain");
            // The mother folder path is the source of the schema name, so the check cannot go on
            // without it.
            if (string.IsNullOrEmpty(motherFolder))
            {
                ExitWithMessage(ExitCode.SolutionError, "Could not read application.folders.flddirmain from solution.");
                return null;
            }

            string runtimeServerName = prmSolution.DefaultMainRuntimeComponent?.ServerName;
            // The runtime's server is both where the script runs and where the file service
            // connects.
            if (string.IsNullOrEmpty(runtimeServerName))
            {
                ExitWithMessage(ExitCode.SolutionError, "Runtime server name not found in solution.");
                return null;
            }

            // Connect to server
            IServer server = ServerProvider.GetServer(runtimeServerName, this._cfgConfig);
            // ConnectClient returning null ends the check with null, and this method writes no
            // message of its own.
            ISadFsq sadFsq = ConnectClient(server);
            if (sadFsq == null)
            {
                return null;
            }

            // Derive schema name from mother folder path (last folder segment, lowercase, a trailing separator aside)
            string schemaName = motherFolder.TrimEnd(sadFsq.PfSeparator.ToCharArray());
            schemaName = schemaName.Substring(schemaName.LastIndexOf(sadFsq.PfSeparator) + 1).ToLower();
            WriteInfoMessage("  Mother folder path  : " + motherFolder);
            WriteInfoMessage("  Schema name         : " + schemaName);

            // Schema name is embedded in SQL and shell commands: only plain identifiers are accepted
            if (!Regex.IsMatch(schemaName, "^[A-Za-z0-9_]*$"))
            {
                // A name with any other character, such as "my-folder", stops the check before any
                // script is built.
                ExitWithMessage(ExitCode.SolutionError, "Invalid schema name '" + schemaName + "'. Cannot validate.");
                return null;
            }

            // Get DB connection details
            string sDBServer = prmSolution.ComponentDatabase.ServerName;
            // The PostgreSQL branch uses these login values, and the password is decrypted from
            // the stored value first. The other branches get their own credentials from
            // SolutionHelper.
            string sDBName = prmSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
            string sDbLogin = prmSolution.ComponentDatabase.GetStringValue("database.software.sqlinternallogin");
            string sDbPwd = AdxServer.DecryptPasswd(prmSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));

            WriteInfoMessage("  Database server     : " + sDBServer);
            WriteInfoMessage("  Database name       : " + sDBName);
            WriteInfoMessage("  Database user       : " + sDbLogin);

            // --- Check original status ---
            string sOriginalAppStatus = prmSolution.ComponentApplication.Status.ToString();
            // The installer file's statuses are only displayed for comparison and are never
            // written back.
            string sOriginalDbStatus = prmSolution.ComponentDatabase.Status.ToString();

            WriteInfoMessage("  Current app status  : " + sOriginalAppStatus + " (from adxinstalls.xml)");
            WriteInfoMessage("  Current db status   : " + sOriginalDbStatus + " (from adxinstalls.xml)");

            // --- Connect to remote server and execute check script ---
            string sUserDir = prmSolution.DefaultMainRuntimeComponent.Path;
            // The script goes into the runtime's tmp directory; for example, "/opt/rt" gives
            // "/opt/rt/tmp".
            string sDataPath = sUserDir + sadFsq.PfSeparator + "tmp";
            // Unix is detected purely from the path separator, and this flag decides the script
            // syntax, the escaping and the chmod step.
            bool bUnix = (sadFsq.PfSeparator == "/");

            // --- Check database status on remote server ---
            string scriptFile;
            string scriptBody;
            string cmdLine;

            // A GUID in "N" format adds 32 hex digits, so parallel runs do not overwrite each
            // other's script. The extension follows the platform: .sh or .cmd.
            scriptFile = "validate_db_status_" + Guid.NewGuid().ToString("N") + (bUnix ? ".sh" : ".cmd");
            string remoteScript = sDataPath + sadFsq.PfSeparator + scriptFile;

            switch (dbType)
            {
                case "POSTGRESQL":
                    string pgUser = sDbLogin;
                    string pgPwd = sDbPwd;
                    // The query prints a single word, DB_STATUS_ACTIVE or DB_STATUS_IDLE, which is
                    // the only output the parser below accepts.
                    string pgQuery = "SELECT CASE WHEN EXISTS (SELECT 1 FROM pg_namespace WHERE nspname = '" + schemaName + "') " +
                                     "AND EXISTS (SELECT 1 FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace " +
                                     "WHERE n.nspname = '" + schemaName + "' AND c.relname = 'adoval' AND c.relkind = 'r') " +
                                     "THEN 'DB_STATUS_ACTIVE' ELSE 'DB_STATUS_IDLE' END AS db_status;";

                    if (bUnix)
                    {
                        // Backslashes are doubled before quotes are escaped, so the backslashes
                        // added for quotes are not doubled again. For example, a"b\ becomes
                        // a\"b\\. The password is passed as the script's first argument, so it is
                        // not written into the script body.
                        string escapedPgPwd = pgPwd.Replace("\\", "\\\\").Replace("\"", "\\\"");
                        cmdLine = "\"" + remoteScript + "\" \"" + escapedPgPwd + "\"";
                        // The script exports $1 as PGPASSWORD for psql, and the -t -A options give
                        // unaligned output with tuples only, so just the marker word is printed.
                        scriptBody = "#!/bin/bash\n" +
                                     "export PGPASSWORD=\"$1\"\n" +
                                     solHelper.GetPSQLCmd() + " -h " + sDBServer + " -U " + pgUser + " -d " + sDBName + " -t -A -c \"" + pgQuery + "\"\n" +
                                     "unset PGPASSWORD\n";
                    }
                    else
                    {
                        // cmd.exe needs % doubled and quotes doubled inside a quoted argument. The
                        // script reads the argument with %~1, which removes the surrounding
                        // quotes.
                        string escapedPgPwd = pgPwd.Replace("%", "%%").Replace("\"", "\"\"");
                        cmdLine = "\"" + remoteScript + "\" \"" + escapedPgPwd + "\"";
                        scriptBody = "@echo off\r\n" +
                                     "set \"PGPASSWORD=%~1\"\r\n" +
                                     solHelper.GetPSQLCmd() + " -h " + sDBServer + " -U " + pgUser + " -d " + sDBName + " -t -A -c \"" + pgQuery + "\"\r\n" +
                                     "set PGPASSWORD=\r\n";
                    }
                    break;

                case "SQLSERVER":
                    // SQL Server uses the login and password from SolutionHelper, not the internal
                    // login read above.
                    string ssSqlCmdPath = solHelper.GetSqlCmdPath();

                    string ssUserName = solHelper.GetSqlServerLogin();
                    string ssPwd = solHelper.GetSqlServerPassword();
                    string sqlInst = solHelper.GetSqlInstanceString(sDBServer, prmSolution.ComponentDatabase.GetStringValue("database.software.sqlinstance"), false);

                    if (bUnix)    
                    {
                        // On Unix the instance string goes into the bash script unquoted. Doubling
                        // backslashes lets bash pass "HOST\\INST" to sqlcmd as "HOST\INST".
                        sqlInst = sqlInst.Replace("\\", "\\\\");
                    }

                    // NOCOUNT removes the rows-affected line, and -h -1 on the command line
                    // removes the header, so the output is just the marker.
                    string ssQuery = "SET NOCOUNT ON; " +
                                     "SELECT CASE " +
                                     "WHEN EXISTS (SELECT 1 FROM sys.schemas WHERE name = '" + schemaName + "') " +
                                     "AND EXISTS (SELECT 1 FROM sys.tables t JOIN sys.schemas s ON t.schema_id = s.schema_id " +
                                     "WHERE s.name = '" + schemaName + "' AND t.name = 'ADOVAL') " +
                                     "THEN 'DB_STATUS_ACTIVE' ELSE 'DB_STATUS_IDLE' END AS db_status;";

                    if (bUnix)
                    {
                        string escapedSqlServerPwd = ssPwd.Replace("\\", "\\\\").Replace("\"", "\\\"");
                        cmdLine = "\"" + remoteScript + "\" \"" + escapedSqlServerPwd + "\"";
                        scriptBody = "#!/bin/bash\n" +
                                     ssSqlCmdPath + " -s * -b -w 5000 -S " + sqlInst +
                                     " -U " + ssUserName + " -P \"$1\" -d " + sDBName + " -Q \"" + ssQuery + "\" -h -1\n";
                    }
                    else
                    {
                        string escapedSqlServerPwd = ssPwd.Replace("%", "%%").Replace("\"", "\"\"");
                        cmdLine = "\"" + remoteScript + "\" \"" + escapedSqlServerPwd + "\"";
                        scriptBody = "@echo off\r\n" +
                                     "\"" + ssSqlCmdPath + "\" -b -w 5000 -S " + sqlInst +
                                     " -U " + ssUserName + " -P \"%~1\" -d " + sDBName + " -Q \"" + ssQuery + "\" -h -1\r\n";
                    }
                    break;

                case "ORACLE":
                    string oraSysLogin = solHelper.GetOracleSystemLogin();
                    string oraSysPwd = solHelper.GetOracleSystemPwd();
                    // Oracle keeps unquoted user and table names in upper case, so the schema is
                    // compared in upper case against all_users and all_tables.
                    string schemaUpper = schemaName.ToUpper();

                    string oraQuery = "SET HEADING OFF FEEDBACK OFF ECHO OFF PAGESIZE 0;\n" +
                                      "SELECT CASE WHEN EXISTS (SELECT 1 FROM all_users WHERE username = '" + schemaUpper + "') " +
                                      "AND EXISTS (SELECT 1 FROM all_tables WHERE owner = '" + schemaUpper + "' AND table_name = 'ADOVAL') " +
                                      "THEN 'DB_STATUS_ACTIVE' ELSE 'DB_STATUS_IDLE' END FROM DUAL;\n" +
                                      "EXIT;\n";

                    if (bUnix)
                    {
                        string escapedOraPwd = oraSysPwd.Replace("\\", "\\\\").Replace("\"", "\\\"");
                        cmdLine = "\"" + remoteScript + "\" \"" + escapedOraPwd + "\"";
                        // The runtime user's .profile is sourced before sqlplus runs. The query is
                        // piped to sqlplus -S -L, which runs silently and tries the logon only
                        // once.
                        scriptBody = "#!/bin/bash\n" +
                                     ". " + sUserDir + "/.profile\n" +
                                     "echo \"" + oraQuery + "\" | sqlplus -S -L " + oraSysLogin + "/\"$1\"@" + sDBServer + "\n";
                    }
                    else
                    {
                        string escapedOraPwd = oraSysPwd.Replace("%", "%%").Replace("\"", "\"\"");
                        cmdLine = "\"" + remoteScript + "\" \"" + escapedOraPwd + "\"";
                        // env.bat is called first. Newlines in the query become spaces and ";"
                        // becomes " ;", so the whole query goes through a single echo line.
                        scriptBody = "@echo off\r\n" +
                                     "call " + sUserDir + "\\bin\\env.bat\r\n" +
                                     "echo " + oraQuery.Replace("\n", " ").Replace(";", " ;") + " | sqlplus -S -L " + oraSysLogin + "/\"%~1\"@" + sDBServer + "\r\n";
                    }
                    break;
                default:
                    // Any other type stops the check before a script is pushed.
                    ExitWithMessage(ExitCode.SolutionError, "Unsupported database type: " + dbType);
                    return null;
            }

            // Push, Run, and Delete
            WriteInfoMessage("");
            WriteInfoMessage("  Pushing validation script to remote server...");
            // The script body is written as a file on the remote server, and any answer other than
            // CST_RESPONSE_OK stops the check.
            string pushResult = sadFsq.PutFile(remoteScript, scriptBody);
            if (pushResult != AdxServer.CST_RESPONSE_OK)
            {
                ExitWithMessage(ExitCode.SolutionError, "Failed to push validation script: " + pushResult);
                return null;
            }

            if (bUnix)
            {
                string chmodOut, chmodErr;
                // The script is made executable for its owner only; the chmod result is not
                // checked.
                sadFsq.RunCmd("chmod 700 \"" + remoteScript + "\"", out chmodOut, out chmodErr);
            }

            WriteInfoMessage("  Executing validation script...");
            // The script is deleted right after it runs, before the result is examined, so it is
            // removed on both success and failure.
            string sRes = sadFsq.RunCmd(cmdLine, out string sOut, out string sErr);
            sadFsq.DelFile(remoteScript);

            if (sRes != AdxServer.CST_RESPONSE_OK)
            {
                WriteInfoMessage("  WARNING: Script execution returned: " + sRes);
                WriteInfoMessage("  stdout: " + sOut);
                WriteInfoMessage("  stderr: " + sErr);
                ExitWithMessage(ExitCode.SolutionError, "Failed to execute validation script: " + sRes);
                return null;
            }

            // Parse result
            string dbStatus = sOut?.Trim();

            if (dbStatus != "DB_STATUS_ACTIVE" &&
                dbStatus != "DB_STATUS_IDLE")
            {
                WriteInfoMessage("  WARNING: Script execution returned unexpected output.");
                WriteInfoMessage("  stdout: " + sOut);
                WriteInfoMessage("  stderr: " + sErr);
                ExitWithMessage(ExitCode.SolutionError, "Failed to correctly validate database status. Expected ACTIVE or IDLE, got: '" + dbStatus + "'");
                return null;
            }
            else
            {
                // When the marker is valid, text on standard error only produces a warning and
                // does not change the result.
                if (!string.IsNullOrWhiteSpace(sErr))
                {
                    WriteInfoMessage("  WARNING: Script execution returned standard error output.");
                    WriteInfoMessage("  stderr: " + sErr);
                }
            }
            var bDbExists = (dbStatus == "DB_STATUS_ACTIVE");
            // Display results
            WriteInfoMessage("");
            WriteInfoMessage("  Validation result   : " + dbStatus);

            if (bDbExists)
            {
                WriteInfoMessage("  Schema '" + schemaName + "' exists with ADOVAL table -> Database is ACTIVE");
                WriteInfoMessage("");
                WriteInfoMessage("  The database is in an ACTIVE state.");
                WriteInfoMessage("  (Note: adxinstalls.xml remains unmodified)");
            }
            else
            {
                WriteInfoMessage("  Schema '" + schemaName + "' or ADOVAL table is missing -> Database is IDLE");
                WriteInfoMessage("");
                WriteInfoMessage("  The database is in an IDLE state.");
                WriteInfoMessage("  (Note: adxinstalls.xml remains unmodified. The application is ready to be reset/reconfigured.)");
            }

            WriteInfoMessage("---------------------------------------------------------------------");
            // The installer file is never changed here, so the caller decides what to do with the
            // status.
            return bDbExists;
        }
        #endregion
    }
}
