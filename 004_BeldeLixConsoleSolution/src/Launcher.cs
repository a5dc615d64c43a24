/*
 * Turns command-line switches into actions on a working solution: most switches are write-only
 * properties whose setters do their work as soon as they are assigned. String switches carry
 * semicolon-separated key=value pairs; keys match case-insensitively and unknown keys are ignored.
 * Script generation, folder export and remote import each load the target solution with
 * LoadTargetSolution then LoadSolutionFromHost, pick a main runtime, and hand the work to a
 * configurator run through MonitorConfigurator. Export and the cold path of import stop unless the
 * runtime, database and application components are all ACTIVE. Remote import also reads the source
 * solution from another host via LoadSolution, then runs an ApplicationConfigurator over the
 * imported folder.
 */
using System;
using System.IO;
using System.Timers;
using System.Xml;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;

using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Comm;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Launcher;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Configuration;
using Microsoft.Win32;

namespace BeldeLix.Console.Solution
{
	public partial class Launcher: CLauncherBase
    {
        private ModuleSolution _moduleSolution;
        /// <summary>
        /// Passed to the ApplicationConfigurator that finishes a remote import.
        /// </summary>
        private SolutionCtrl _solutionCTRL;

        bool _bmoduleInit = false;
        /// <summary>
        /// Remaining connection attempts in LoadSolution; reset to 3 on each call and counted down
        /// after every Connect.
        /// </summary>
        int tryCount;

        /// <summary>
        /// Target solution cached by ImportRemoteFolder once loaded; the export multithreads check
        /// only consults it when it is already set, and a later import reuses it without reloading.
        /// </summary>
        private IAdxSolution openedSolution;

        /// <summary>Name of the launcher's settings: those of the solution module.</summary>
        public const string CST_MODULE_NAME = SolutionCST.CST_MODULE_CONFIG_NAME;

        /// <summary>Number of Ctrl+C pressed; the third one leaves the program.</summary>
        private static int cancelPushed;

        #region module Element

        /// <summary>
        /// Settings are looked up under the solution module's configuration name, not a
        /// launcher-specific one.
        /// </summary>
        public override string ConfigName { get { return Launcher.CST_MODULE_NAME; } }

        #endregion

        #region Command line switches

        #region Mandatory switches

        /// <summary>
        /// Plain auto-property: unlike the action switches, assigning it only stores the value for
        /// later steps.
        /// </summary>
        [CommandLineSwitch("solution", "Set working solution"),
        CommandLineAlias("S")]
        public string SolutionName { get; set; }

        /// <summary>
        /// Also printed as the target server in the remote import log.
        /// </summary>
        [CommandLineSwitch("host", "Main host of working solution"),
        CommandLineAlias("H")]
        public string SolutionMainHost { get; set; }

        [CommandLineSwitch("dbhost", "Database host of working solution"),
        CommandLineAlias("B")]
        public string SolutionDatabaseHost { get; set; }

        [CommandLineSwitch("database", "Configure database"),
        CommandLineAlias("D")]
        public int DatabaseFlag 
        {
            // Write-only: the switch value is passed straight to ConfigureDatabase, so the work
            // starts as soon as the switch is assigned.
            set
            {
                this.ConfigureDatabase(value, true);
            }
        }

        [CommandLineSwitch("generatescript", "Generate script to configure database, application or runtime")]
        public string GenerateScriptFlag
        {
            set
            {
                // Arguments are normalised by FormatArguments before parsing; blank or
                // whitespace-only input ends the program with a system error.
                string args = FormatArguments(value);
                if (string.IsNullOrEmpty(args?.Trim()))
                {
                    base.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, "Null value for GenerateScriptFlag not allowed");
                    return;
                }

                string family = null;
                string name = null;
                // Scripts go to the current user's desktop unless a destination= pair overrides
                // it.
                string dest = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // Pairs are split on ';'; for "Family=Database; Destination=C:\out" the key test
                // ignores case and the value keeps its case, giving family "Database" and dest
                // "C:\out".
                string[] splits = args?.Trim().Split(';');
                foreach (string split in splits)
                {
                    // StartsWith with ignoreCase true and a null culture compares under the
                    // current culture; a repeated key keeps its last value.
                    if (split.Trim().StartsWith("family=", true, null))
                    {
                        family = split.Trim().Substring("family=".Length);
                    }
                    else if (split.Trim().StartsWith("name=", true, null))
                    {
                        name = split.Trim().Substring("name=".Length);
                    }
                    else if (split.Trim().StartsWith("destination=", true, null))
                    {
                        dest = split.Trim().Substring("destination=".Length);
                    }
                }


                // The solution is loaded even when no family is given, in which case nothing
                // further happens.
                LoadTargetSolution();
                IAdxSolution solution = LoadSolutionFromHost();

                if (!string.IsNullOrEmpty(family))
                {
                    // Upper-casing makes the family match case-insensitive, so "runtime" selects
                    // the RUNTIME branch.
                    switch (family?.ToUpper())
                    {
                        case "DATABASE":
                            GenerateBatchFile(solution, solution.ComponentDatabase, dest);
                            break;
                        case "APPLICATION":
                            GenerateBatchFile(solution, solution.ComponentApplication, dest);
                            break;
                        case "RUNTIME":
                            IAdxComponent component = solution.ComponentRuntimeMain;
                            if (!string.IsNullOrEmpty(name))
                            {
                                // An unknown runtime name falls back to the main runtime instead
                                // of failing.
                                component = solution.GetComponentRuntimeMain(name) ?? solution.ComponentRuntimeMain;
                            }
                            GenerateBatchFile(solution, component, dest);
                            break;
                        case "SQLCERTIFICATE":
                            // Certificate scripts only need the destination, not a solution
                            // component.
                            GenerateCertificateBatchFile(dest);
                            break;
                        default:
                            // An unrecognised family returns without writing anything and without
                            // an error.
                            return;
                    }
                }
            }
        }

        [CommandLineSwitch("application", "Configure application"),
        CommandLineAlias("A")]
        public bool ApplicationFlag { set { this.ConfigureApplication(true); } }

        bool _reconfigureApplicationFlag;
        /// <summary>
        /// Only records the request; the value passed is ignored and the flag is always set to
        /// true.
        /// </summary>
        [CommandLineSwitch("reconfigureApplication", "Reconfigure an already-active application")]
        public bool ReconfigureApplicationFlag { set { this._reconfigureApplicationFlag = true; } }

        bool _checkDatabaseStatusFlag;
        [CommandLineSwitch("checkDatabaseStatus", "Check if the true database state is ACTIVE or IDLE")]
        public bool CheckDatabaseStatusFlag { set { this._checkDatabaseStatusFlag = true; } }

        bool _resetApplicationStatusFlag;
        [CommandLineSwitch("resetApplicationStatus", "Safely forces the adxinstalls.xml status back to IDLE")]
        public bool ResetApplicationStatusFlag { set { this._resetApplicationStatusFlag = true; } }

        bool _showExpertParameters;

        /// <summary>
        /// Value ignored; assigning the switch runs ConfigureSolution at once.
        /// </summary>
        [CommandLineSwitch("create", "Create the solution from scratch"),
        CommandLineAlias("C")]
        public bool CreateFlag { set { this.ConfigureSolution(); } }

        [CommandLineSwitch("unpublish", "Remove solution")]
        public bool Unpublish { set { this.UnpublishSolution(); } }

        #endregion

        #region Optional switches

        /// <summary>
        /// The new log file name is applied as soon as the switch is assigned.
        /// </summary>
        [CommandLineSwitch("logfile", "Log filename=[filename]"),
        CommandLineAlias("o")]
        public string Logfile { set { ChangeLogFilename(value); } }

        [CommandLineSwitch("prompt", "Prompt mode: text mode"),
        CommandLineAlias("console")]
        public bool Prompt { set { this.PromptMode(); } }

        [CommandLineSwitch("createwizard", "Create new solution Wizard"),
        CommandLineAlias("W")]
        public bool CreateWizard { set { this.CreateSolution(); } }

        [CommandLineSwitch("main", "Configure main runtime"),
        CommandLineAlias("M")]
        public bool MainFlag { set { this.ConfigureMain(true); } }

        [CommandLineSwitch("full", "Configure full runtime")]
        public bool FullFlag { set { this.ConfigureFull(true); } }

        bool displayAdvancedFeatures = false;
        [CommandLineSwitch("export", "Folder export"),
        CommandLineAlias("E")]
        public string FolderExport
        {
            set
            {
                // Parsing follows the same rules as the script switch: normalise, reject blank
                // input, split on ';'.
                string args = this.FormatArguments(value);
                if (string.IsNullOrEmpty(args?.Trim()))
                {
                    base.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, "Null value for folder is not allowed");
                    return;
                }

                // Defaults used when a key is absent: folder SEED, save directory SVG, data
                // exported, save folder deleted if present, single-threaded.
                string folder = "SEED";
                string svgName = "SVG";
                bool nodata = false;
                bool flagUseDbImp = false;
                bool flagLogsBasic = false;
                bool deleteSvgFolder = true;
                string runtime = null;
                string runtimeservername = null;
                bool multiThreads = false;
                int nbMaxThreads = 0;

                string[] splits = args?.Trim().Split(';');
                foreach (string split in splits)
                {
                    if (split.Trim().StartsWith("folder=", true, null))
                    {
                        // Seven is the length of "folder=", as four is the length of "svg=" below.
                        folder = split.Trim().Substring(7);
                    }
                    else if (split.Trim().StartsWith("svg=", true, null))
                    {
                        svgName = split.Trim().Substring(4);
                    }
                    else if (split.Trim().StartsWith("deletesvgfolder=", true, null))
                    {
                        // True only when the whole token is "deletesvgfolder=1" (any case); any
                        // other value, even "deletesvgfolder=yes", turns the default true into
                        // false.
                        deleteSvgFolder = string.Compare(split.Trim(), "deletesvgfolder=1", true) == 0;
                    }
                    else if (split.Trim().StartsWith("nodata=", true, null))
                    {
                        nodata = string.Compare(split.Trim(), "nodata=1", true) == 0;
                    }
                    else if (split.Trim().StartsWith("usedbimport=", true, null))
                    {
                        flagUseDbImp = string.Compare(split.Trim(), "usedbimport=1", true) == 0;

                        // Cannot export data with the use of DBimport !!
                        if (flagUseDbImp)
                        {
                            // Forcing nodata here only holds if no later nodata= token in the same
                            // argument sets it again, since tokens are applied left to right.
                            nodata = true;
                        }
                    }
                    else if (split.Trim().StartsWith("runtime=", true, null))
                    {
                        runtime = split.Trim().Substring("runtime=".Length);
                    }
                    else if (split.Trim().StartsWith("runtimeservername=", true, null))
                    {
                        runtimeservername = split.Trim().Substring("runtimeservername=".Length);
                    }
                    else if (split.Trim().StartsWith("multithreads=", true, null))
                    {
                        // Multithreading is granted only if requested and, when a solution is
                        // already open, its default runtime reports it can export multithreaded;
                        // with no open solution the request alone decides.
                        bool optionMultiThreads = string.Compare(split.Trim(), "multithreads=1", true) == 0;
                        bool canExportMultiThreads = true;
                        if (openedSolution != null)
                        {
                            SolutionHelper solutionHelper = new SolutionHelper(openedSolution, SolutionHelper.GetDefaultRuntime(openedSolution)?.ToXml(), _cfgConfig);
                            canExportMultiThreads = solutionHelper.CanExportMultiThreaded();
                        }

                        multiThreads = optionMultiThreads && canExportMultiThreads;
                    }
                    else if (split.Trim().StartsWith("maxthreads=", true, null))
                    {
                        string strMaxThreads = split.Trim().Substring("maxthreads=".Length);
                        if (!string.IsNullOrEmpty(strMaxThreads))
                        {
                            // On a parse failure TryParse writes 0, so "maxthreads=abc" leaves
                            // nbMaxThreads at 0.
                            _ = int.TryParse(strMaxThreads, out nbMaxThreads);
                        }
                    }
                }

                LoadTargetSolution();
                IAdxSolution solution = LoadSolutionFromHost();
                // Starts from the default runtime; a runtime= pair, optionally qualified by
                // runtimeservername=, replaces it only when a match is found.
                IAdxComponent runtimeMainComponent = SolutionHelper.GetDefaultRuntime(solution);
                if (!string.IsNullOrEmpty(runtime))
                {
                    runtimeMainComponent = solution.GetComponentRuntimeMain(runtime, runtimeservername) ?? runtimeMainComponent;
                }

                // All three components must be ACTIVE; the message lists each status so the one
                // that is not can be seen.
                if ((runtimeMainComponent.Status != CAdxComponentStatus.ACTIVE) || (solution.ComponentDatabase.Status != CAdxComponentStatus.ACTIVE) || (solution.ComponentApplication.Status != CAdxComponentStatus.ACTIVE))
                {
                    string footer = string.Format("Solution must be configured : RuntimeMain={0}  Database={1}  Application={2}", runtimeMainComponent.Status, solution.ComponentDatabase.Status, solution.ComponentApplication.Status);
                    base.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, footer);
                    return;
                }

                string loginfo = "Starting Folder Export process from runtime " + runtimeMainComponent.Name + ". " + Config.LocalPlatformBr;
                loginfo += ("Folder: " + folder + " ") + Config.LocalPlatformBr;
                // The Nodata line is left out when database import is used, because nodata was
                // forced to true in that case.
                if (!flagUseDbImp)
                    loginfo += string.Format("  Nodata: {0}  {1}", nodata, Config.LocalPlatformBr);
                loginfo += string.Format("  UseDbImport: {0}  {1}", flagUseDbImp, Config.LocalPlatformBr);
                loginfo += ("  SvgDirectory: " + svgName + " ") + Config.LocalPlatformBr;
                loginfo += string.Format("  Delete {0} folder if exist: {1} {2}", svgName, deleteSvgFolder, Config.LocalPlatformBr);

                if (!string.IsNullOrEmpty(runtime))
                    loginfo += "  Runtime " + (!string.IsNullOrEmpty(runtimeservername) ? runtimeservername + " / " : string.Empty) + runtime + " " + Config.LocalPlatformBr;

                this.WriteInfoMessage(loginfo);

                // The same solution is passed as both source and target because export works
                // within one solution.
                FolderConfigurator configurator = new FolderConfigurator(solution, solution, runtimeMainComponent.ToXml(), 1, flagUseDbImp, nodata, flagLogsBasic, folder, null, svgName, deleteSvgFolder, multiThreads, nbMaxThreads, _cfgConfig);
                int ret = this.MonitorConfigurator(configurator);
                // A warning result still counts as success; any other non-OK code ends the
                // program.
                if (ret != (int)EReturnStatus.ERET_OK && ret != (int)EReturnStatus.ERET_WARNING)
                {
                    string loginfo2 = "Error during folder Export " + folder + " !";
                    this.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, loginfo2);
                    return;
                }

                this.WriteInfoMessage("---------------------------------------------------------------------");
            }
        }

        [CommandLineSwitch("remoteimport", "Remote folder import"),
        CommandLineAlias("R")]
        public string RemoteImport
        {
            set
            {
                // The whole argument is rejected if blank before any solution is loaded.
                string args = this.FormatArguments(value);
                if (string.IsNullOrEmpty(args?.Trim()))
                {
                    base.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, "Null value for folder is not allowed");
                    return;
                }

                string[] splits = args?.Trim().Split(';');

                // The loaded solution is not kept here; ImportRemoteFolder loads it again when
                // openedSolution is still null.
                LoadTargetSolution();
                LoadSolutionFromHost();

                string sourceSolutionName = null;
                string sourceport = null;
                string sourceUser = null;
                string sourcePassword = null;
                string sourceServerName = null;
                string sourceConfigPath = null;
                string sourceFldName = null;
                string targetFolder = null;

                string targetSvgName = "SVG";

                // Defaults for every import option; pairs parsed below override individual fields.
                ImportOptions importOptions = new ImportOptions
                {
                    UseSqlFilegroups = true,
                    SizeData = CommCST.SizeData,
                    SizeIdx = CommCST.SizeIndex,
                    SafeX3Usr = "ADMIN",
                    SafeX3Pwd = "",
                    ReferenceFolder = "X3",
                    CopyFolder = "X3",
                    Nodata = false,
                    UseDbImport = false,
                    DelSvg = false,
                    SizeFromSrf = false,
                    OnlyHisto = false,
                    MultiThreadsMode = false,
                    MaxNumberOfThreads = 0
                };

                if (splits != null)
                {
                    foreach (string split in splits)
                    {
                        // The first five keys are each tested with a separate if, while
                        // sourceconfigpath through usedbimport form one else-if chain; every key
                        // has a distinct prefix, so each token still lands in one branch.
                        if (split.Trim().StartsWith("sourcesolutionname=", true, null))
                        {
                            sourceSolutionName = split.Trim().Substring("sourcesolutionname=".Length);
                        }
                        if (split.Trim().StartsWith("sourceservername=", true, null))
                        {
                            sourceServerName = split.Trim().Substring("sourceservername=".Length);
                        }
                        if (split.Trim().StartsWith("sourceuser=", true, null))
                        {
                            sourceUser = split.Trim().Substring("sourceuser=".Length);
                        }
                        if (split.Trim().StartsWith("sourcepassword=", true, null))
                        {
                            sourcePassword = split.Trim().Substring("sourcepassword=".Length);
                        }
                        if (split.Trim().StartsWith("sourceport=", true, null))
                        {
                            sourceport = split.Trim().Substring("sourceport=".Length);
                        }
                        if (split.Trim().StartsWith("sourceconfigpath=", true, null))
                        {
                            sourceConfigPath = split.Trim().Substring("sourceconfigpath=".Length);
                        }
                        else if (split.Trim().StartsWith("sourcefolder=", true, null))
                        {
                            sourceFldName = split.Trim().Substring("sourcefolder=".Length);
                        }
                        else if (split.Trim().StartsWith("sourcesvg=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            targetSvgName = split.Trim().Substring("sourcesvg=".Length);
                            if (string.IsNullOrEmpty(targetSvgName))
                            {
                                // An empty sourcesvg= value is replaced by "SVG" plus a
                                // minute-precision timestamp in yyyyMMddHHmm form, so repeated
                                // imports get distinct save names.
                                targetSvgName = "SVG" + DateTime.Now.ToString("yyyyMMddHHmm");
                            }
                        }
                        else if (split.Trim().StartsWith("sourcetransferhistfolder=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string VALUE = split.Trim().Substring("sourcetransferhistfolder=".Length);
                            // An empty value leaves FolderHistoName unset, which skips the
                            // transfer-history handling in ImportRemoteFolder.
                            if (!string.IsNullOrEmpty(VALUE))
                            {
                                importOptions.FolderHistoName = VALUE;
                            }
                        }
                        else if (split.Trim().StartsWith("targetfolder=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            targetFolder = split.Trim().Substring("targetfolder=".Length);
                        }
                        else if (split.Trim().StartsWith("nodata=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Only the exact token "nodata=1" (any case) enables it; any other
                            // value disables it.
                            importOptions.Nodata = string.Compare(split.Trim(), "nodata=1", true) == 0;
                        }
                        else if (split.Trim().StartsWith("usegrp=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            importOptions.UseSqlFilegroups = string.Compare(split.Trim(), "usegrp=1", true) == 0;
                        }
                        else if (split.Trim().StartsWith("data=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Sizes change only when the value parses, so "data=big" keeps the
                            // CommCST default.
                            if (int.TryParse(split.Trim().Substring("data=".Length), out int VALUE))
                            {
                                importOptions.SizeData = VALUE;
                            }
                        }
                        else if (split.Trim().StartsWith("index=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (int.TryParse(split.Trim().Substring("index=".Length), out int VALUE))
                            {
                                importOptions.SizeIdx = VALUE;
                            }
                        }
                        else if (split.Trim().StartsWith("usedbimport=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Unlike export, enabling database import here does not force Nodata.
                            importOptions.UseDbImport = string.Compare(split.Trim(), "usedbimport=1", true) == 0;
                        }
                    }
                }

                this.ImportRemoteFolder(sourceSolutionName, sourceport, sourceUser, sourcePassword, sourceServerName, sourceConfigPath, sourceFldName, targetSvgName, targetFolder, importOptions);
            }
        }

        private void ImportRemoteFolder(string sourceSolutionName, string sourceport, string sourceUser, string sourcePassword, string sourceServerName, string sourceConfigPath, string sourceFldName, string targetSvgName, string targetFolder, ImportOptions importOptions)
        {
            // With no targetfolder= pair the imported folder keeps the source folder name.
            string folder = targetFolder;
            if (string.IsNullOrEmpty(folder))
            {
                folder = sourceFldName;
            }
            // Fixed run settings for import: advanced logs on, basic logs off, no thread limit
            // given.
            bool generateLogsAdvanced = true;
            int nbMaxThreads = 0;
            bool flagLogsBasic = false;
            // Start time for the elapsed-time message printed at the end.
            DateTime heureDebut = DateTime.Now;

            string logInfo = "Starting copy remote folder process. " + Config.LocalPlatformBr;
            logInfo += "  Source serverName: " + sourceServerName + " " + Config.LocalPlatformBr;
            logInfo += "  Source User: " + sourceUser + " " + Config.LocalPlatformBr;
            // The password is masked in the log; only its presence is shown.
            logInfo += "  Source Password: <hidden> " + Config.LocalPlatformBr;
            logInfo += "  Source Port: " + sourceport + " " + Config.LocalPlatformBr;
            logInfo += "  Source ConfigPath: " + sourceConfigPath + " " + Config.LocalPlatformBr;
            logInfo += "  Source solution: " + sourceSolutionName + " " + Config.LocalPlatformBr;

            logInfo += "  Source folder: " + sourceFldName + " " + Config.LocalPlatformBr;
            logInfo += "  Source FolderHistoName: " + importOptions.FolderHistoName + " " + Config.LocalPlatformBr;

            logInfo += "  Target serverName: " + SolutionMainHost + " " + Config.LocalPlatformBr;

            if (!string.IsNullOrEmpty(folder))
            {
                logInfo += "  Target folder: " + folder + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(targetSvgName))
            {
                logInfo += "  SvgName: " + targetSvgName + " " + Config.LocalPlatformBr;
            }

            logInfo += string.Format("  Nodata: {0}  {1}", importOptions.Nodata, Config.LocalPlatformBr);
            logInfo += string.Format("  UseFileGroups: {0}  {1}", importOptions.UseSqlFilegroups, Config.LocalPlatformBr);

            if (importOptions.UseSqlFilegroups)
            {
                if (!string.IsNullOrEmpty(importOptions.SizeData.ToString()))
                {
                    logInfo += string.Format("  SizeData: {0} {1}", importOptions.SizeData, Config.LocalPlatformBr);
                }

                if (!string.IsNullOrEmpty(importOptions.SizeIdx.ToString()))
                {
                    logInfo += string.Format("  SizeIdx: {0} {1}", importOptions.SizeIdx, Config.LocalPlatformBr);
                }
            }

            if (!string.IsNullOrEmpty(importOptions.SafeX3Usr))
            {
                logInfo += "  AdxUsr: " + importOptions.SafeX3Usr + " " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(importOptions.SafeX3Pwd))
            {
                logInfo += "  AdxPwd: <hidden> " + Config.LocalPlatformBr;
            }

            if (!string.IsNullOrEmpty(importOptions.ReferenceFolder))
            {
                logInfo += "  ReferenceFolder: " + importOptions.ReferenceFolder + " " + Config.LocalPlatformBr;
            }

            if (importOptions.UseDbImport)
            {
                logInfo += string.Format("  Use BulkCopy: {0} {1}", importOptions.UseDbImport, Config.LocalPlatformBr);
            }

            if (!string.IsNullOrEmpty(importOptions.Runtime))
                logInfo += "Runtime=" + importOptions.Runtime + Config.LocalPlatformBr;

            if (!string.IsNullOrEmpty(importOptions.RuntimeServername))
                logInfo += "Runtime server=" + importOptions.RuntimeServername + Config.LocalPlatformBr;

            this.WriteInfoMessage(logInfo);

            IAdxComponent targetRuntimeMainComponent;
            // On a cold start the target solution is loaded and checked for three ACTIVE
            // components; when it is already cached, only the runtime is re-selected and no status
            // check is made.
            if (openedSolution == null)
            {
                LoadTargetSolution();
                openedSolution = LoadSolutionFromHost();
                targetRuntimeMainComponent = SolutionHelper.GetDefaultRuntime(openedSolution);
                if (!string.IsNullOrEmpty(importOptions.Runtime))
                {
                    // Runtime and RuntimeServername are never filled in by the remoteimport switch
                    // parser, so unless set elsewhere the default runtime is used.
                    targetRuntimeMainComponent = openedSolution.GetComponentRuntimeMain(importOptions.Runtime, importOptions.RuntimeServername) ?? targetRuntimeMainComponent;
                }

                if ((targetRuntimeMainComponent.Status != CAdxComponentStatus.ACTIVE) || (openedSolution.ComponentDatabase.Status != CAdxComponentStatus.ACTIVE) || (openedSolution.ComponentApplication.Status != CAdxComponentStatus.ACTIVE))
                {
                    string footer = string.Format("Solution must be configured : RuntimeMain={0}  Database={1}  Application={2}", targetRuntimeMainComponent.Status, openedSolution.ComponentDatabase.Status, openedSolution.ComponentApplication.Status);
                    this.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, footer);
                    return;
                }
            }
            else
            {
                targetRuntimeMainComponent = SolutionHelper.GetDefaultRuntime(openedSolution);
                if (!string.IsNullOrEmpty(importOptions.Runtime))
                {
                    targetRuntimeMainComponent = openedSolution.GetComponentRuntimeMain(importOptions.Runtime, importOptions.RuntimeServername) ?? targetRuntimeMainComponent;
                }
            }

            // Connects to the source host with the given credentials and reads its solution
            // description.
            IAdxSolution sourceSolution = this.LoadSolution(sourceServerName, sourceport, sourceConfigPath, sourceUser, sourcePassword, sourceSolutionName);

            // Empty string rather than null, so the value can be appended to the argument list
            // below.
            string folderHistoName = string.IsNullOrEmpty(importOptions.FolderHistoName) ? "" : importOptions.FolderHistoName;
            //TransferHist management
            if (!string.IsNullOrEmpty(importOptions.FolderHistoName))
            {
                //TRANSFERHIST : the name must be changed to avoid conflicts in working solution
                folderHistoName = folder != sourceFldName ? folder : importOptions.FolderHistoName;
            }

            // Both the history name given on the command line and the adjusted one are passed,
            // alongside the source and target folder names.
            var configurator = new FolderConfigurator(sourceSolution, this.openedSolution, targetRuntimeMainComponent.ToXml(), (int)EFolderPurpose.IMPORT_TARGETFOLDER, importOptions.UseDbImport, importOptions.Nodata, flagLogsBasic, sourceFldName, importOptions.FolderHistoName, folder, folderHistoName, targetSvgName, generateLogsAdvanced, flagLogsBasic, nbMaxThreads, _cfgConfig);
            int ret = this.MonitorConfigurator(configurator);
            // As with export, warnings from the folder copy are accepted.
            if (ret != (int)EReturnStatus.ERET_OK && ret != (int)EReturnStatus.ERET_WARNING)
            {
                string loginfo = "Error during RemoteImport, folder " + sourceFldName + ", from " + sourceServerName + ", solution " + sourceSolutionName;
                this.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, loginfo);
                return;
            }


            // Optional flags are added first: /M when the target database component is configured
            // manually, then /IMPFLD always, then /NOSVGDATA and /USEDBIMP as selected.
            var transformStepSetup = new List<string>();
            if (openedSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
            {
                transformStepSetup.Add("/M");
            }
            transformStepSetup.Add("/IMPFLD");
            if (importOptions.Nodata)
            {
                transformStepSetup.Add("/NOSVGDATA");
            }
            if (importOptions.UseDbImport)
            {
                transformStepSetup.Add("/USEDBIMP");
            }
            // After the flags, the values follow in a fixed order; the target folder appears
            // twice, and the file-group choice is passed as "2" when enabled and "1" otherwise.
            transformStepSetup.Add(folder);
            transformStepSetup.Add(targetSvgName);
            transformStepSetup.Add(false.ToString());
            transformStepSetup.Add(importOptions.SizeData.ToString());
            transformStepSetup.Add(importOptions.SizeIdx.ToString());
            transformStepSetup.Add(importOptions.UseSqlFilegroups ? "2" : "1");
            transformStepSetup.Add(importOptions.SafeX3Usr);
            transformStepSetup.Add(importOptions.SafeX3Pwd);
            transformStepSetup.Add(importOptions.ReferenceFolder);
            transformStepSetup.Add(importOptions.CopyFolder);
            transformStepSetup.Add(folder);
            transformStepSetup.Add(folderHistoName);
            transformStepSetup.Add(false.ToString());
            transformStepSetup.Add(false.ToString());
            transformStepSetup.Add(flagLogsBasic.ToString());
            transformStepSetup.Add(nbMaxThreads.ToString());

            ApplicationConfigurator confApp = new ApplicationConfigurator(this.openedSolution, openedSolution.ComponentApplication.ToXml(), targetRuntimeMainComponent.ToXml(), transformStepSetup.ToArray(), _solutionCTRL, _cfgConfig);
            ret = this.MonitorConfigurator(confApp);
            // This step must return exactly OK; unlike the folder copy, a warning is treated as
            // failure.
            if (ret != (int)EReturnStatus.ERET_OK)
            {
                string loginfo = "Error during RemoteImport, folder " + sourceFldName + ", from " + sourceServerName + ", solution " + sourceSolutionName;
                this.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, loginfo);
                return;
            }

            DateTime heureRetour = DateTime.Now;
            // TimeSpan.ToString prints hh:mm:ss with fractional seconds, e.g. 00:12:34.5678901.
            TimeSpan delai = heureRetour.Subtract(heureDebut);
            this.WriteInfoMessage("Remote import process finished in  " + delai.ToString());
            this.WriteInfoMessage("---------------------------------------------------------------------");
        }

        /// <summary>
        /// Builds a solution object for a remote host: connect with retries, download its
        /// solution.xml into a temporary file, parse it, then delete the copy; on failure it
        /// reports through ExitWithMessage and returns null.
        /// </summary>
        private IAdxSolution LoadSolution(string hostname, string port, string configPath, string user, string password, string sourceSolutionName)
        {
            // Name, config path and server are needed before loading because ConfigPath locates
            // solution.xml on the host.
            IAdxSolution solution = new CAdxSolution(_cfgConfig)
            {
                Name = sourceSolutionName,
                ConfigPath = configPath,
                Server = hostname,
                Label = string.Empty
            };

            // Passes the source host and credentials to the base class before the admin client is
            // created.
            base.SetServer(false, hostname, user, password, port);
            // The using block disposes the admin connection even when a failure return leaves
            // early.
            using (IAdxAdmin adminAdxAdmin = ClientBuilder.NewAdxAdmin(hostname, port, user, password, _cfgConfig))
            {
                string ret = "Nok";
                this.tryCount = 3;
                // Three attempts at most: the first runs immediately, each retry waits 60 seconds
                // first; tryCount goes 3, 2, 1, 0, so the worst case adds two minutes of waiting.
                while (ret != AdxServer.CST_RESPONSE_OK && tryCount > 0)
                {
                    if (this.tryCount != 3)
                    {
                        Thread.Sleep(60000);
                        this.WriteInfoMessage("Waiting for connection on target host: " + hostname);
                    }
                    ret = adminAdxAdmin.Connect();
                    --this.tryCount;
                }
                if (ret != AdxServer.CST_RESPONSE_OK)
                {
                    base.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, "Could not connect to host " + hostname + ". ", ret);
                    return null;
                }

                // The remote path uses the host's own separator, while the local temporary path
                // uses the local one.
                string temporaryFile2 = solution.ConfigPath + adminAdxAdmin.PfSeparator + "solution.xml";
                // A random file name in the temp directory keeps concurrent runs from overwriting
                // each other's copy.
                string localFile2 = ResourceHelper.GetTempDirectory(_cfgConfig) + Config.LocalPlatformSep + ResourceHelper.getRandomTmpName() + ".xml";

                ret = adminAdxAdmin.AdxSadfsqCli.GetFile(temporaryFile2, localFile2);
                if (ret != AdxServer.CST_RESPONSE_OK)
                {
                    base.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, "Could not get solution from host " + solution.Server, ret);
                    return null;
                }

                XmlDocument solutionXml = new XmlDocument();

                try
                {
                    solutionXml.Load(localFile2);
                    // FromXml returns the solution read from the file, which replaces the object
                    // built from the arguments.
                    solution = solution.FromXml(solutionXml);
                }
                catch (Exception e)
                {
                    base.ExitWithMessage((int)EReturnStatus.ERET_SYSTEM_ERROR, "Could not load solution file !", e);
                    return null;
                }

                // A failed delete is only traced; the loaded solution is still returned.
                try
                {
                    File.Delete(localFile2);
                }
                catch (Exception e)
                {
                    _cfgConfig.MODULETRACE.Error(e);
                }
            }

            return solution;
        }

        #endregion

        #endregion
    }
}
