/*
 * Runs one operation on the application component of a solution, chosen by command-line switches:
 * setup with script generation, deletion, folder import, or web publication server setup.
 * LaunchConfigurator calls Main. Main creates an ApplicationHelper, lets ReadArguments set its
 * mode flags, and lets ManageArguments open the admin connections and copy solution, database and
 * runtime settings into it. It then checks component install statuses and reads and rewrites the
 * adxinstalls and solution XML data through the helper. Most run state lives on the helper, while
 * the field i carries the argument position from ReadArguments into ParamsImportFolder. Helper
 * progress events are re-raised as this class's ProgressChanged, and LaunchConfigurator always
 * closes the four admin connections and stamps the progress end time.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Configuration;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;
using System.IO;
using System.Linq;
using System.Text;


namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// Built from the solution, the application and runtime component XML documents and the raw
    /// argument array; LaunchConfigurator is the entry point that runs Main and releases
    /// connections whatever the outcome.
    /// </summary>
    public class ApplicationConfigurator : IAdxConfigurator
    {
        /// <summary>
        /// Not readonly because Main passes it by ref to the ApplicationHelper constructor, and a
        /// readonly field can only be passed by ref inside a constructor; the helper may therefore
        /// replace this reference.
        /// </summary>
        private Config Cfg;
        private readonly IText _txtHelper;
        private readonly XmlDocument _xmlComposantApplication;
        private readonly XmlDocument _xmlComposantRuntime;
        private readonly IAdxSolution _adxSolution;
        /// <summary>
        /// _adxAdmAdxInstall is created in ConnectToApplicationAdxAdmin, the other three lazily in
        /// ManageArguments; LaunchConfigurator closes all four in its finally block.
        /// </summary>
        private IAdxAdmin _adxAdmSolution;
        private IAdxAdmin _adxAdmAdxInstall;
        private IAdxAdmin _adxAdmAdxDatabase;
        private IAdxAdmin _adxAdmAdxRuntime;
        private readonly ModuleCtrl _Ctrl;
        private ApplicationHelper _applicationServer;
        private readonly string[] Args;
        /// <summary>
        /// Shared cursor: ReadArguments leaves it on the first argument that starts with neither
        /// '/' nor '@', and ParamsImportFolder reads its positional values from that index onward,
        /// so ReadArguments must run first.
        /// </summary>
        private int i;
        /// <summary>
        /// Set by the /S switch; while true, OutPut writes nothing.
        /// </summary>
        private bool silentMode;
        private readonly bool bWarning;
        private IServer FolderRuntimeServer;
        private IServer DbReqSrv;
        /// <summary>
        /// Holds the result string of the latest step, which is compared against OK before the next
        /// step.
        /// </summary>
        private string Resu;
        /// <summary>
        /// Only assigned at the end of ManageArguments, so Main cannot use it before that call.
        /// </summary>
        private string CompoServerDirectory;
        /// <summary>
        /// Marker passed as OutPut's second argument for lines that are followed by a separate "Ok"
        /// line.
        /// </summary>
        private const string NoCr = "NOCR";
        /// <summary>
        /// Every assignment moves the ProgressChanged subscription to the new helper, so helper
        /// progress is forwarded through CatchprogresChange.
        /// </summary>
        private ApplicationHelper ApplicationHelper
        {
            get => _applicationServer;
            set
            {
                if (_applicationServer != null)
                {
                    // Detaching the previous helper keeps a replaced instance from still raising
                    // this class's event.
                    _applicationServer.ProgressChanged -= CatchprogresChange;
                }

                _applicationServer = value;
                if (_applicationServer != null)
                {
                    _applicationServer.ProgressChanged += CatchprogresChange;
                }
            }
        }
        /// <summary>
        /// Ignores its arguments and always reports success.
        /// </summary>
        public bool LaunchPreAction(List<string> args)
        {
            return true;
        }
        public void Main()
        {
            // The helper must exist before ReadArguments, because each switch writes straight into
            // it; with these defaults and no mode switch, the run is a plain setup that generates
            // scripts.
            ApplicationHelper = new ApplicationHelper(TraceHelper, _Ctrl, ref Cfg)
            {
                BAdxMain = false,
                DropSolution = false,
                BImportFolder = false,
                ConfigureHttp = false,
                GenerateScripts = true
            };
            // ReadArguments sets the mode flags and the cursor i, which ManageArguments then uses
            // to pick and run the matching parameter reader.
            ReadArguments();
            ManageArguments();
            // The working directory is emptied on each run, and it also holds the progress file
            // assigned further down.
            if (Directory.Exists(CompoServerDirectory))
            {
                Directory.Delete(CompoServerDirectory, true);
            }
            Directory.CreateDirectory(CompoServerDirectory);
            Directory.CreateDirectory(CompoServerDirectory + Config.LocalPlatformSep + "Scripts");

            TraceHelper.Info("");
            TraceHelper.Info("---------------------------------------------------------------------");
            TraceHelper.Info("Contoso Application setup " + DateTime.Now);
            TraceHelper.Info("---------------------------------------------------------------------");

            // The mode is picked in this order: folder import, then deletion, then setup, then
            // HTTP only. ManageArguments uses the same order.
            if (ApplicationHelper.BImportFolder)
            {
                TraceHelper.Info("Starting folder import");
                OutPut("", "");
                OutPut("*--- Contoso Folder Import ---*", "");
            }
            else if (ApplicationHelper.DropSolution)
            {
                TraceHelper.Info("Starting application deletion");
                OutPut("", "");
                OutPut("*--- Contoso Application deletion ---*", "");
            }
            else if (ApplicationHelper.GenerateScripts)
            {
                TraceHelper.Info("Starting application configuration");
                OutPut("", "");
                OutPut("*--- Contoso Application setup ---*", "");
            }
            else if (ApplicationHelper.ConfigureHttp)
            {
                TraceHelper.Info("Starting web publication server configuration");
                OutPut("", "");
                OutPut("*--- Contoso Web Publication Server setup ---*", "");
            }

            // Web publication work needs the HTTP directory read from the application component
            // XML.
            if (ApplicationHelper.ConfigureHttp && string.IsNullOrEmpty(ApplicationHelper.ApacheDir))
            {
                SolutionHelper.LogErrorAndExit("ERR_UNKNOWN_HTTP_DIR", TraceHelper);
            }

            // ConfigureHttp without GenerateScripts marks an /HTTP-only run, because
            // ParamsToGenerateScriptOrOther can turn ConfigureHttp on during a setup while
            // GenerateScripts stays true. These modes read solution.xml here; a setup reads it
            // later unless BAdxMain is set.
            if (ApplicationHelper.DropSolution || ApplicationHelper.BImportFolder || (ApplicationHelper.ConfigureHttp && !ApplicationHelper.GenerateScripts))
            {
                OutPut("Reading solution.xml on " + ApplicationHelper.RuntimeServer + "...", NoCr);
                Resu = ApplicationHelper.ReadSolutionXml();
                TraceHelper.Info("Information from solution.xml retrieved.");
                OutPut("Ok", "");
            }

            OutPut("Application : reading adxinstalls on " + ApplicationHelper.RuntimeServer + "...", NoCr);
            Resu = ApplicationHelper.ReadAdxInstallsXml(ApplicationHelper.FolderRuntimeServer, ApplicationHelper.FolderdName, "APPLICATION", "");
            TraceHelper.Info("Information from adxinstalls.xml on application server retrieved.");
            OutPut("Ok", "");

            // Import and HTTP-only runs need an ACTIVE application, a deletion proceeds whatever
            // the status, and a setup refuses an application that is already ACTIVE.
            if (ApplicationHelper.BImportFolder || (ApplicationHelper.ConfigureHttp && !ApplicationHelper.GenerateScripts))
            {
                if (Strings.UCase(_xmlComposantApplication.SelectSingleNode("/module/component.application.installstatus").InnerText) != "ACTIVE")
                {
                    SolutionHelper.LogErrorAndExit("ERR_APPLICATION_NOT_ACTIVE", TraceHelper);
                }
            }
            else if (ApplicationHelper.DropSolution)
            {
                OutPut("Application deletion.", "");
                TraceHelper.Warning("Warning : application not active. Deletion will be done anyway.");
            }
            else if (Strings.UCase(_xmlComposantApplication.SelectSingleNode("/module/component.application.installstatus").InnerText) == "ACTIVE")
            {
                SolutionHelper.LogErrorAndExit("ERR_COMPONENT_ACTIVE", TraceHelper);
            }

            // Computed for every mode; a status of UPDATE turns the setup into an update and
            // triggers the runtime check further down.
            ApplicationHelper.BUpdate = Strings.UCase(_xmlComposantApplication.SelectSingleNode("/module/component.application.installstatus").InnerText) == "UPDATE";

            if (ApplicationHelper.BUpdate)
            {
                OutPut("Application update.", "");
            }

            SolutionHelper x3sol = new SolutionHelper(_adxSolution, _xmlComposantRuntime, Cfg);
            // Treated as a remote-database (n-tier) setup either when SolutionHelper says so or
            // when the runtime forces a database link with ON or TRUE, in any letter case.
            ApplicationHelper.BNTiers = x3sol.IsRemoteDatabaseComponent();

            if (_xmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.forcedblink") != null)
            {
                string strForceDbLink = _xmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.forcedblink").InnerText;
                if (Strings.UCase(strForceDbLink) == "ON" || Strings.UCase(strForceDbLink) == "TRUE")
                {
                    ApplicationHelper.BNTiers = true;
                }
            }

            ApplicationHelper.DbType = _adxSolution.ComponentDatabase.Type;
            // An Oracle client home is required only when data will be generated or loaded, the
            // database is remote and the database is not disconnected.
            if (ApplicationHelper.DbHome == string.Empty && (ApplicationHelper.GenerateScripts || ApplicationHelper.BValfil) && ApplicationHelper.BNTiers && Strings.UCase(ApplicationHelper.DbType) == "ORACLE" && !x3sol.IsDisconnectedDatabase())
            {
                SolutionHelper.LogErrorAndExit("ERR_NO_DATABASE_CLIENT", TraceHelper);
            }

            OutPut("Database : reading adxinstalls on " + ApplicationHelper.DatabaseServer + "...", NoCr);
            Resu = ApplicationHelper.ReadAdxInstallsXml(ApplicationHelper.DbReqSrv, ApplicationHelper.DatabaseName, "DATABASE", "");
            TraceHelper.Info("Information from adxinstalls.xml on data server retrieved.");
            OutPut("Ok", "");

            ApplicationHelper.DbManualConf =
                _adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf");
            // Any DbPlatform value that ManageArguments took from the database admin server is
            // replaced here by the component's own platform value.
            ApplicationHelper.DbStatus = _adxSolution.ComponentDatabase.GetStringValue("component.database.installstatus").ToUpper();
            ApplicationHelper.DbType = _adxSolution.ComponentDatabase.Type;
            ApplicationHelper.DbPlatform = _adxSolution.ComponentDatabase.GetStringValue("component.database.platform").ToUpper();

            // A null DbType falls into the default branch, which only logs an error and does not
            // stop the run.
            switch (ApplicationHelper.DbType?.ToUpper())
            {
                case "ORACLE":
                    ApplicationHelper.OraSid = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.orasid");
                    ApplicationHelper.OraDirDat = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirdat");
                    ApplicationHelper.OraPort = _adxSolution.ComponentDatabase.GetStringValue("database.software.oraport");
                    // The stored internal password is decrypted before it is handed to the helper.
                    ApplicationHelper.SqlInternalPwd = AdxServer
                        .DecryptPasswd(_adxSolution.ComponentDatabase.GetStringValue("database.software.orainternalpwd"));
                    break;
                case "AZUREPOOL":
                case "SQLSERVER":
                    ApplicationHelper.SqlBase = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
                    ApplicationHelper.SqlInstance = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlinstance");
                    ApplicationHelper.SqlInternalPwd = AdxServer
                        .DecryptPasswd(_adxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));
                    break;
                case "POSTGRESQL":
                    ApplicationHelper.SqlBase = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
                    ApplicationHelper.SqlInternalPwd = AdxServer.DecryptPasswd(_adxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));
                    break;
                default:
                    TraceHelper.Error("Unknown database type  " + ApplicationHelper.DbType + ". (LibAdm.ApplicationConfigurator)");
                    break;
            }

            TraceHelper.Info("Information from adxinstalls.xml retrieved.");
            OutPut("Ok", "");

            // Every mode past this point needs an ACTIVE database component.
            if (Strings.UCase(_adxSolution.ComponentDatabase.GetStringValue("component.database.installstatus")) != "ACTIVE")
            {
                SolutionHelper.LogErrorAndExit("ERR_DATABASE_NOT_ACTIVE", TraceHelper);
            }

            // Skipped only for HTTP-only runs, which do not need the main runtime's adxinstalls
            // data.
            if (!ApplicationHelper.ConfigureHttp || ApplicationHelper.GenerateScripts)
            {
                OutPut("Main runtime : reading adxinstalls on " + ApplicationHelper.RuntimeServer + "...", NoCr);
                Resu = ApplicationHelper.ReadAdxInstallsXml(ApplicationHelper.FolderRuntimeServer, ApplicationHelper.X3RuntimeName, "RUNTIME", "main");
                TraceHelper.Info("Information from adxinstalls.xml on main runtime server retrieved.");
                OutPut("Ok", "");

                if (ApplicationHelper.GenerateScripts)
                {
                    // For a setup, a runtime that is not ACTIVE is fatal only when data loading
                    // (/VALFIL) is requested without /MAIN.
                    if (Strings.UCase(_xmlComposantRuntime.SelectSingleNode("/module/component.runtime.installstatus").InnerText) != "ACTIVE"
                        && !ApplicationHelper.BAdxMain && ApplicationHelper.BValfil)
                    {
                        SolutionHelper.LogErrorAndExit("ERR_NO_RUNTIME_FOR_VALFIL", TraceHelper);
                    }
                }
                else if (SolutionHelper.AreEqualsIC(_xmlComposantRuntime.SelectSingleNode("/module/component.runtime.installstatus").InnerText, "IDLE"))
                {
                    // Reached for deletion and import runs, where a runtime status of IDLE stops
                    // the run.
                    SolutionHelper.LogErrorAndExit("ERR_RUNTIME_NOT_ACTIVE", TraceHelper);
                }
            }

            if (ApplicationHelper.BAdxMain && !ApplicationHelper.DropSolution && ApplicationHelper.BUpdate)
            {
                // An update run with /MAIN needs the runtime to be in UPDATE status as well.
                if (Strings.UCase(_xmlComposantRuntime.SelectSingleNode("/module/component.runtime.installstatus").InnerText) != "UPDATE")
                {
                    SolutionHelper.LogErrorAndExit("ERR_RUNTIME_NOT_UPDATE", TraceHelper);
                }
            }

            if (!ApplicationHelper.DropSolution && !ApplicationHelper.BImportFolder && (!ApplicationHelper.ConfigureHttp || ApplicationHelper.GenerateScripts))
            {
                // Setup runs without /MAIN read solution.xml here; the other modes already read it
                // earlier.
                if (!ApplicationHelper.BAdxMain)
                {
                    OutPut("Reading solution.xml on " + ApplicationHelper.RuntimeServer + "...", NoCr);
                    Resu = ApplicationHelper.ReadSolutionXml();
                    TraceHelper.Info("Information from solution.xml retrieved.");
                    OutPut("Ok", "");
                }
            }

            // The null-conditional lets the message print an empty server name when the runtime
            // XML has no servername node.
            OutPut("Starting configuration from Runtime " + ApplicationHelper.X3RuntimeName + " (" + ApplicationHelper.RuntimeVersion + "), " + _xmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername")?.InnerText + ", " + ApplicationHelper.RuntimePlatform, "");

            // The progress file lives in the working directory recreated at the start of Main.
            ApplicationHelper.ProgressFile = CompoServerDirectory + Config.LocalPlatformSep + "progressfile.xml";

            if (ApplicationHelper.BImportFolder)
            {
                // Folder import skips application configuration and the adxinstalls update; its
                // result is checked just below.
                Resu = ApplicationHelper.ImportFolder();
            }
            else
            {
                Resu = ApplicationHelper.ConfigureApplication();

                OutPut("Updating AdxInstalls.xml on " + ApplicationHelper.RuntimeServer + " ...", NoCr);
                Resu = ApplicationHelper.UpdateAdxInstallsXml(ApplicationHelper.FolderRuntimeServer, ApplicationHelper.FolderdName, "APPLICATION", ApplicationHelper.Product);
                // For the configuration path, only the adxinstalls update result reaches this
                // check, because Resu is overwritten right after ConfigureApplication.
                if (Resu?.ToUpper() != "OK")
                {
                    SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
                }
                TraceHelper.Info("Update of adxinstalls.xml on application server ok.");
                OutPut("Ok", "");
            }

            // For an import, this is the only check of ImportFolder's result.
            if (Resu?.ToUpper() != AdxServer.CST_RESPONSE_OK)
            {
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }

            if (!ApplicationHelper.BImportFolder)
            {
                // A deletion marks the application idle, while data loading or an HTTP-only run
                // marks it active; otherwise Status keeps its value.
                if (ApplicationHelper.DropSolution)
                {
                    ApplicationHelper.Status = "idle";
                }
                else if (ApplicationHelper.BValfil || (ApplicationHelper.ConfigureHttp && !ApplicationHelper.GenerateScripts))
                {
                    ApplicationHelper.Status = "active";
                }
                else
                {
                    TraceHelper.Info("Info : data will not be loaded into database.");
                }

                // A deletion removes solution.xml, and every other mode rewrites it with the
                // updated status.
                if (ApplicationHelper.DropSolution)
                {
                    DropSolution();
                }
                else
                {
                    OutPut("Updating solution.xml on " + ApplicationHelper.RuntimeServer + "...", NoCr);
                    Resu = ApplicationHelper.GenSolutionXml();
                    if (Strings.UCase(Resu) != "OK")
                    {
                        // Before the failure is logged, every progress step status is set to ko so
                        // that the progress file shows the whole run as failed.
                        foreach (XmlNode node in ApplicationHelper.Xmlprogress.SelectNodes("/progress/step/status"))
                            node.InnerText = "ko";
                        SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
                    }

                    TraceHelper.Info("Update of solution.xml on application server ok.");
                    OutPut("Ok", "");
                }
            }

            // Returns early with a [Warning] trace marker instead of [End].
            if (bWarning)
            {
                OutPut("Application setup finished with warnings. Please check trace file.", "");
                TraceHelper.Info("[Warning]");
                return;
            }

            OutPut("Application setup finished.", "");
            TraceHelper.Info("[End]");
        }
        /// <summary>
        /// Removes solution.xml through the helper; on failure it sets every progress step status
        /// to ko, as the rewrite path in Main does, before logging the error.
        /// </summary>
        private void DropSolution()
        {
            OutPut("Deleting solution.xml on " + ApplicationHelper.RuntimeServer + "...", NoCr);
            Resu = ApplicationHelper.DelSolutionXml();
            if (Resu?.ToUpper() != "OK")
            {
                foreach (XmlNode node in ApplicationHelper.Xmlprogress.SelectNodes("/progress/step/status"))
                    node.InnerText = "ko";

                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }

            TraceHelper.Info("Deletion of solution.xml on application server ok.");
            OutPut("Ok", "");
        }
        /// <summary>
        /// Scans arguments from the start and stops at the first one that begins with neither '/'
        /// nor '@'. For Args {"/IMPFLD","FOLD",...}, i ends at 1, which ParamsImportFolder reads as
        /// the folder name. If every argument is a switch or file reference, i ends equal to
        /// Args.Length.
        /// </summary>
        private void ReadArguments()
        {
            if (Args.Length != 0)
            {
                int argsLenght = Args.Length - 1;
                for (i = 0; i <= argsLenght; i++)
                {
                    // Switches are compared after upper-casing, so /s and /S behave the same.
                    if (Args[i][0] == '/')
                    {
                        switch (Strings.UCase(Args[i]))
                        {
                            case "/M":
                                break;
                            case "/S":
                                silentMode = true;
                                break;
                            case "/FULL":
                                // /FULL and /MAIN have the same effect.
                                ApplicationHelper.BAdxMain = true;
                                break;
                            case "/MAIN":
                                ApplicationHelper.BAdxMain = true;
                                break;
                            case "/VALFIL":
                                ApplicationHelper.BValfil = true;
                                break;
                            case "/DROP":
                                // Deletion implies /MAIN and turns off script generation, so Main
                                // takes the deletion branch.
                                ApplicationHelper.DropSolution = true;
                                ApplicationHelper.BAdxMain = true;
                                ApplicationHelper.GenerateScripts = false;
                                break;
                            case "/IMPFLD":
                                // /IMPFLD and /IMPFLDDEF differ only in BValfil: data is loaded
                                // with the first and not with the second.
                                ApplicationHelper.BImportFolder = true;
                                ApplicationHelper.BAdxMain = false;
                                ApplicationHelper.BValfil = true;
                                ApplicationHelper.GenerateScripts = false;
                                break;
                            case "/IMPFLDDEF":
                                ApplicationHelper.BImportFolder = true;
                                ApplicationHelper.BAdxMain = false;
                                ApplicationHelper.BValfil = false;
                                ApplicationHelper.GenerateScripts = false;
                                break;
                            case "/HTTP":
                                // HTTP-only mode clears the other mode flags. The pairing
                                // ConfigureHttp with GenerateScripts false is what Main tests to
                                // recognise it.
                                ApplicationHelper.ConfigureHttp = true;
                                ApplicationHelper.BValfil = false;
                                ApplicationHelper.BAdxMain = false;
                                ApplicationHelper.GenerateScripts = false;
                                break;
                            case "/NOSVGDATA":
                                ApplicationHelper.NoSVGData = true;
                                break;
                            case "/HISTO":
                                ApplicationHelper.Histo = true;
                                break;
                            case "/MODETEST":
                                ApplicationHelper.ModeTest = true;
                                break;
                            case "/NOSUPERV":
                                ApplicationHelper.NoSupervisorInit = true;
                                break;
                            case "/USEDBIMP":
                                ApplicationHelper.UseBulkDBImport = true;
                                break;
                            case "/ORIGINALSIZESRF":
                                ApplicationHelper.OriginalSize = true;
                                break;
                            case "/VIEW":
                                ApplicationHelper.DoView = true;
                                break;
                            default:
                                // Any unrecognised switch is passed to LogErrorAndExit with code
                                // 1.
                                SolutionHelper.LogErrorAndExit(1, TraceHelper, "");
                                break;
                        }
                    }
                    else if (Args[i][0] == '@')
                    {
                        // An '@' argument right after /MAIN names the parameter file kept on the
                        // helper; any other '@' argument is only checked for existence, with code
                        // 21 or 2 on a missing file.
                        if (i > 0 && Strings.UCase(Args[i - 1]) == "/MAIN")
                        {
                            // Drops the leading '@': for "@params.txt", Len is 11, so Right keeps
                            // the last 10 characters, "params.txt".
                            string sAdxFicParams = Strings.Right(Args[i], Strings.Len(Args[i]) - 1);
                            if (!File.Exists(sAdxFicParams))
                            {
                                SolutionHelper.LogErrorAndExit(21, TraceHelper, "");
                            }
                            else
                            {
                                ApplicationHelper.AdxFicParams = sAdxFicParams;
                            }
                        }
                        else if (!File.Exists(Strings.Right(Args[i], Strings.Len(Args[i]) - 1)))
                        {
                            SolutionHelper.LogErrorAndExit(2, TraceHelper, "");
                        }
                    }
                    else
                    {
                        // The first plain argument ends switch parsing and leaves i pointing at
                        // it.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Runs the parameter reader for the chosen mode, opens the solution, database and runtime
        /// admin connections, hands them and the XML documents to the helper, and derives
        /// CompoServerDirectory.
        /// </summary>
        private void ManageArguments()
        {
            try
            {
                if (ApplicationHelper.BImportFolder)
                {
                    Resu = ParamsImportFolder();
                }
                else if (ApplicationHelper.DropSolution)
                {
                    Resu = DropParams();
                }
                else if (ApplicationHelper.GenerateScripts)
                {
                    Resu = ParamsToGenerateScriptOrOther();
                }
                else if (ApplicationHelper.ConfigureHttp)
                {
                    Resu = HttpParams();
                }
                else
                {
                    Resu = ParamsToGenerateScriptOrOther();
                }
            }
            catch (Exception)
            {
                // Any exception from a parameter reader, including a failed connection in
                // ConnectToApplicationAdxAdmin or an index past the end of Args during an import,
                // is reported as ERR_INCORRECT_PARAMETER.
                Resu = "ERR_INCORRECT_PARAMETER";
            }

            if (Strings.UCase(Resu) != "OK")
            {
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }

            // FolderRuntimeServer and DbReqSrv are set by the parameter readers, so this copy must
            // follow them.
            ApplicationHelper.FolderRuntimeServer = FolderRuntimeServer;

            if (!ApplicationHelper.DropSolution)
            {
                // DropParams never sets DbReqSrv, so the helper's value is left untouched for
                // deletions.
                ApplicationHelper.DbReqSrv = DbReqSrv;
            }

            // Created lazily, on the same server as the runtime unless the solution names a
            // dedicated admin server. Connection failures here throw outside the try above and end
            // in LaunchConfigurator's catch.
            if (_adxAdmSolution == null)
            {
                string serverName = _xmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername").InnerText;
                if (!string.IsNullOrEmpty(_adxSolution.AdxAdminServer))
                {
                    serverName = _adxSolution.AdxAdminServer;
                }

                IServer myServer = ServerProvider.GetServer(serverName, Cfg);
                _adxAdmSolution = ClientBuilder.NewAdxAdmin(myServer.GetHostName(),
                        myServer.GetPort(), myServer.GetUser(), myServer.GetPwd(), Cfg);
            }

            if (!_adxAdmSolution.IsServerConnected())
            {
                string connectProgress = _adxAdmSolution.Connect();
                if (connectProgress != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error(_txtHelper.GetText("errCantOpenServer"));
                    TraceHelper.Error(_adxAdmSolution.GetHostName());
                    TraceHelper.Error(connectProgress);
                    throw new ApplicationException();
                }
            }

            ApplicationHelper.AdxAdmSolution = _adxAdmSolution;

            // The helper gets the same solution client for both roles, separate from the
            // _adxAdmAdxInstall field.
            ApplicationHelper.AdxAdmAdxInstall = _adxAdmSolution;

            // True when the database is not marked for manual configuration, and only then is a
            // connection opened to the database server's admin service.
            bool bManualConf =
                !_adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf");

            // Folder import never connects to the database admin server, whatever manualconf says.
            if (bManualConf && ApplicationHelper.BImportFolder)
            {
                bManualConf = false;
            }

            if (bManualConf)
            {
                if (_adxAdmAdxDatabase == null)
                {
                    IServer myServer = ServerProvider.GetServer(_adxSolution.ComponentDatabase.ServerName, Cfg);
                    _adxAdmAdxDatabase = ClientBuilder.NewAdxAdmin(myServer.GetHostName(),
                        myServer.GetPort(), myServer.GetUser(), myServer.GetPwd(), Cfg);
                }

                if (!_adxAdmAdxDatabase.IsServerConnected())
                {
                    string connectProgress = _adxAdmAdxDatabase.Connect();
                    if (connectProgress != AdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Error(_txtHelper.GetText("errCantOpenServer") + "  " + _adxAdmAdxDatabase.GetHostName() + " : " + connectProgress);
                        throw new ApplicationException();
                    }
                }

                ApplicationHelper.AdxAdmAdxDatabase = _adxAdmAdxDatabase;
                ApplicationHelper.DbPlatform = _adxAdmAdxDatabase.Platform;
            }

            // Same server choice as the solution client above: the runtime server name, overridden
            // by AdxAdminServer when that is set.
            if (_adxAdmAdxRuntime == null)
            {
                string serverName = _xmlComposantRuntime
                    .SelectSingleNode("module/component.runtime.servername").InnerText;
                if (!string.IsNullOrEmpty(_adxSolution.AdxAdminServer))
                {
                    serverName = _adxSolution.AdxAdminServer;
                }

                IServer myServer = ServerProvider.GetServer(serverName, Cfg);
                _adxAdmAdxRuntime = ClientBuilder.NewAdxAdmin(myServer.GetHostName(),
                    myServer.GetPort(), myServer.GetUser(), myServer.GetPwd(), Cfg);
            }

            if (!_adxAdmAdxRuntime.IsServerConnected())
            {
                string connectProgress = _adxAdmAdxRuntime.Connect();
                if (connectProgress != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error(_txtHelper.GetText("errCantOpenServer"));
                    TraceHelper.Error(_adxAdmAdxRuntime.GetHostName());
                    TraceHelper.Error(connectProgress);
                    throw new ApplicationException();
                }
            }

            ApplicationHelper.AdxAdmAdxRuntime = _adxAdmAdxRuntime;
            ApplicationHelper.XmlComposantApplication = _xmlComposantApplication;
            ApplicationHelper.XmlComposantRuntime = _xmlComposantRuntime;
            ApplicationHelper.AdxSolution = _adxSolution;
            // Example: RuntimeServer "srv1", FolderdName "TEST" and FldType "X" with separator "/"
            // give <temp>/Components/srv1_TEST_APPLICATION_X. An import uses FoldernameToImport in
            // place of FolderdName.
            CompoServerDirectory = ResourceHelper.GetTempDirectory(Cfg) + Config.LocalPlatformSep + "Components" + Config.LocalPlatformSep + ApplicationHelper.RuntimeServer + "_" + (ApplicationHelper.BImportFolder ? ApplicationHelper.FoldernameToImport : ApplicationHelper.FolderdName) + "_APPLICATION_" + ApplicationHelper.FldType;
        }
        /// <summary>
        /// Used for setup runs. Besides connecting, it copies the runtime name, database server and
        /// base, the ODBC home and the HTTP directory onto the helper, and clears the public HTTP
        /// host, port and UNC path.
        /// </summary>
        private string ParamsToGenerateScriptOrOther()
        {
            ConnectToApplicationAdxAdmin();

            ApplicationHelper.SolutionLabel = _adxSolution.Label;
            ApplicationHelper.SolutionComment = _adxSolution.Comment;

            // Throws if /module or its name attribute is missing; inside ManageArguments that
            // becomes ERR_INCORRECT_PARAMETER.
            ApplicationHelper.X3RuntimeName = _xmlComposantRuntime.SelectSingleNode("/module").Attributes["name"].InnerText;
            ApplicationHelper.X3RuntimeHostname = _xmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername")?.InnerText;
            ApplicationHelper.DatabaseServer = _adxSolution.ComponentDatabase.ServerName;

            // Resolves the database server entry, which ManageArguments later copies onto the
            // helper as DbReqSrv.
            DbReqSrv = ServerProvider.GetServer(_adxSolution.ComponentDatabase.ServerName, Cfg);
            ApplicationHelper.DatabaseName = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
            ApplicationHelper.DbHome = _xmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.dbhome")?.InnerText;

            ApplicationHelper.ApacheDir = _xmlComposantApplication.SelectSingleNode("/module/application.http.apachedir")?.InnerText;
            // Setup also configures HTTP when the application uses Apache and has an HTTP
            // directory, so ConfigureHttp can be true while GenerateScripts stays true.
            ApplicationHelper.ConfigureHttp = SolutionHelper.UseApache(_xmlComposantApplication) && !string.IsNullOrEmpty(ApplicationHelper.ApacheDir);
            ApplicationHelper.HttpHostPublic = "";
            ApplicationHelper.HttpPortPublic = "";
            ApplicationHelper.HttpUncPath = "";
            return AdxServer.CST_RESPONSE_OK;
        }
        /// <summary>
        /// Shared first step of every parameter reader. It connects to the application's admin
        /// service, records the runtime server, platform, folder name, type and solution name on
        /// the helper, and throws when the client cannot be built or does not connect.
        /// </summary>
        private string ConnectToApplicationAdxAdmin()
        {
            // Falls back to the application component's server name when the runtime XML, or its
            // servername node, is absent; a non-empty AdxAdminServer overrides both.
            string serverName = _xmlComposantRuntime?.SelectSingleNode("/module/component.runtime.servername")?.InnerText ?? _adxSolution.ComponentApplication.ServerName;
            if (!string.IsNullOrEmpty(_adxSolution.AdxAdminServer))
            {
                serverName = _adxSolution.AdxAdminServer;
            }

            ApplicationHelper.RuntimeServer = serverName;
            FolderRuntimeServer = ServerProvider.GetServer(serverName, Cfg);
            try
            {
                _adxAdmAdxInstall =
                    ClientBuilder.NewAdxAdmin(FolderRuntimeServer.GetHostName(), FolderRuntimeServer.GetPort(),
                        FolderRuntimeServer.GetUser(), FolderRuntimeServer.GetPwd(), Cfg);
            }
            catch (Exception e)
            {
                // Logs the host and port that failed, then rethrows the original exception.
                TraceHelper.Error(_txtHelper.GetText("errCantOpenServer") + "  " + FolderRuntimeServer.GetHostName() + ":" + FolderRuntimeServer.GetPort() + " ");
                TraceHelper.Error(e);
                throw;
            }
            string connectProgress = _adxAdmAdxInstall.Connect();
            if (connectProgress != AdxServer.CST_RESPONSE_OK)
            {
                // A client that did not connect is closed before the failure is raised.
                _adxAdmAdxInstall?.Close();
                TraceHelper.Error(_txtHelper.GetText("errCantOpenServer") + "  " + FolderRuntimeServer.GetHostName() + " : " + connectProgress);
                throw new ApplicationException();
            }
            ApplicationHelper.RuntimePlatform = _adxAdmAdxInstall.Platform;
            // The folder name is the runtime module's name attribute, or the application
            // component's name when that attribute is absent.
            ApplicationHelper.FolderdName = _xmlComposantRuntime?.SelectSingleNode("/module")?.Attributes["name"]?.InnerText ?? _adxSolution.ComponentApplication.Name;

            ApplicationHelper.FldType = _adxSolution.ComponentApplication.Type;
            ApplicationHelper.SolutionName = _adxSolution.Name;
            return connectProgress;
        }
        private string DropParams()
        {
            ConnectToApplicationAdxAdmin();

            ApplicationHelper.ApacheDir = _xmlComposantApplication.SelectSingleNode("/module/application.http.apachedir")?.InnerText;
            return "OK";
        }
        /// <summary>
        /// HTTP-only runs also load the public host name, port and UNC path from the application
        /// XML; each is null when its node is missing.
        /// </summary>
        private string HttpParams()
        {
            ConnectToApplicationAdxAdmin();

            ApplicationHelper.ApacheDir = _xmlComposantApplication.SelectSingleNode("/module/application.http.apachedir")?.InnerText;

            ApplicationHelper.HttpHostPublic = _xmlComposantApplication.SelectSingleNode("/module/application.http.hostnamepublic")?.InnerText;
            ApplicationHelper.HttpPortPublic = _xmlComposantApplication.SelectSingleNode("/module/application.http.portpublic")?.InnerText;
            ApplicationHelper.HttpUncPath = _xmlComposantApplication.SelectSingleNode("/module/application.http.uncx3path")?.InnerText;

            return "OK";
        }
        /// <summary>
        /// Reads positional import values starting at Args[i]. The values up to i+13 must be
        /// present, or the index error becomes ERR_INCORRECT_PARAMETER; i+14 and i+15 are optional.
        /// </summary>
        private string ParamsImportFolder()
        {
            ConnectToApplicationAdxAdmin();

            ApplicationHelper.FoldernameToImport = Args[i];
            ApplicationHelper.FolderImportData = Args[i + 1];
            // For an absolute path, the full path is kept and only its last segment is used as the
            // data name: "C:\data\FOLD" gives FolderFullPath "C:\data\FOLD" and FolderImportData
            // "FOLD".
            if (ParseHelper.IsAbsolutePath(ApplicationHelper.FolderImportData))
            {
                ApplicationHelper.FolderFullPath = ApplicationHelper.FolderImportData;
                ApplicationHelper.FolderImportData = Path.GetFileName(ApplicationHelper.FolderImportData);
            }
            //Server data 
            ApplicationHelper.DatabaseServer = _adxSolution.ComponentDatabase.ServerName;

            DbReqSrv = ServerProvider.GetServer(_adxSolution.ComponentDatabase.ServerName, Cfg);
            ApplicationHelper.DatabaseName = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");

            // Empty data and index sizes fall back to the CommCST defaults, and an empty file
            // group falls back to "1".
            ApplicationHelper.ImpOraSizDat = Args[i + 3];
            if (string.IsNullOrEmpty(ApplicationHelper.ImpOraSizDat))
            {
                ApplicationHelper.ImpOraSizDat = CommCST.SizeData.ToString();
            }

            ApplicationHelper.ImpOraSizIdx = Args[i + 4];
            if (string.IsNullOrEmpty(ApplicationHelper.ImpOraSizIdx))
            {
                ApplicationHelper.ImpOraSizIdx = CommCST.SizeIndex.ToString();
            }

            ApplicationHelper.SqlOtherFileGroup = Args[i + 5];
            if (string.IsNullOrEmpty(ApplicationHelper.SqlOtherFileGroup))
            {
                ApplicationHelper.SqlOtherFileGroup = "1";
            }

            ApplicationHelper.LornetroUser = Args[i + 6];
            ApplicationHelper.LornetroPasswd = Args[i + 7];

            ApplicationHelper.ReferenceFolder = Args[i + 8];
            ApplicationHelper.DosCop = Args[i + 9];
            ApplicationHelper.DosDos = Args[i + 10];
            ApplicationHelper.FolderHistory = Args[i + 11];
            // Only "TRUE", in any letter case, sets these flags; every other value leaves them
            // false.
            ApplicationHelper.SvgDel = SolutionHelper.AreEqualsIC(Args[i + 12], "TRUE");
            ApplicationHelper.HistoOnly = SolutionHelper.AreEqualsIC(Args[i + 13], "TRUE");

            int iValue;

            if (Args.Length > i + 14)
            {
                // A value that does not parse gives false, because TryParse sets its out value to
                // the default on failure.
                bool.TryParse(Args[i + 14], out bool bValue);

                ApplicationHelper.MultiThreadsMode = bValue;
            }

            if (Args.Length > i + 15)
            {
                // A value that does not parse gives 0 threads, for the same reason.
                int.TryParse(Args[i + 15], out iValue);

                ApplicationHelper.NumberOfThreads = iValue;
            }

            return AdxServer.CST_RESPONSE_OK;
        }
        /// <summary>
        /// Returns OK with no other effect; LaunchConfigurator calls it on failure and ignores the
        /// result.
        /// </summary>
        private string Progression()
        {
            return AdxServer.CST_RESPONSE_OK;
        }
        /// <summary>
        /// The NoCr marker and an empty string both send the text to the Info trace. Any other
        /// value, or null, writes nothing, and silent mode suppresses everything.
        /// </summary>
        private void OutPut(string txt, string CR_LF = "")
        {
            if (!silentMode)
            {
                if (CR_LF == NoCr)
                {
                    TraceHelper.Info(txt);
                }
                else if (CR_LF?.Length == 0)
                {
                    TraceHelper.Info(txt);
                }
            }
        }
        /// <summary>
        /// Fields must be set before CreateParameters, which reads Args, the solution and both XML
        /// documents; ApplicationHelper is still null at this point and is first created in Main.
        /// </summary>
        public ApplicationConfigurator(IAdxSolution padxSol, XmlDocument pxmlCompApplication, XmlDocument pxmlCompRuntime, string[] pArgs, ModuleCtrl pCtrl, Config pConfig)
        {
            Cfg = pConfig;
            _Ctrl = pCtrl;
            _txtHelper = ResourceHelper.GetText(Cfg);
            TraceHelper = new MonitoredMemoryTrace();
            _adxSolution = padxSol;
            _xmlComposantApplication = pxmlCompApplication;
            _xmlComposantRuntime = pxmlCompRuntime;
            Args = pArgs;
            CreateParameters();
        }
        /// <summary>
        /// Builds a CRLF-separated key=value summary: the raw arguments joined by spaces (each
        /// followed by one), the solution name and server, then every child element of /module from
        /// the application XML and then the runtime XML. For Args {"/S","/VALFIL"}, the first line
        /// ends with "=/S /VALFIL ".
        /// </summary>
        public void CreateParameters()
        {
            StringBuilder parameters = new StringBuilder();
            parameters.Append("software.lornetro.parameters").Append("=");
            foreach (string param in Args)
            {
                parameters.Append(param).Append(" ");
            }
            parameters.Append("\r\n");
            parameters.Append("software.lornetro.solutionname=" + _adxSolution.Name + "\r\n");
            parameters.Append("software.lornetro.solutionsrv=" + _adxSolution.Server + "\r\n");
            // Only direct children of /module are listed; nested elements appear only through
            // their parent's InnerText.
            foreach (XmlNode node in _xmlComposantApplication.SelectNodes("/module/*"))
            {
                parameters.Append(node.LocalName).Append("=").Append(node.InnerText).Append("\r\n");
            }
            foreach (XmlNode node in _xmlComposantRuntime.SelectNodes("/module/*"))
            {
                parameters.Append(node.LocalName).Append("=").Append(node.InnerText).Append("\r\n");
            }
            ConfiguratorParameters = parameters.ToString();
        }
        public event EventHandler ProgressChanged;
        /// <summary>
        /// Null until Main has created the helper, so callers must handle a missing progress
        /// document.
        /// </summary>
        public XmlDocument XmlProgress => ApplicationHelper?.Xmlprogress ?? null;
        /// <summary>
        /// Re-raises helper progress with this configurator as the sender and empty event
        /// arguments.
        /// </summary>
        public void CatchprogresChange(object sender, EventArgs arg)
        {
            var handler = ProgressChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
        public string ConfiguratorParameters { get; private set; }
        public IMonitoredTrace ConfiguratorTrace => TraceHelper;
        public MonitoredMemoryTrace TraceHelper { get; }
        /// <summary>
        /// Any exception from Main is logged as fatal with its message, and its stack trace goes to
        /// debug; it is not rethrown.
        /// </summary>
        public void LaunchConfigurator()
        {
            try
            {
                Main();
            }
            catch (Exception e)
            {
                // Progression has no effect; the trace entries below record the failure.
                Progression();
                TraceHelper.Fatal("Configuration aborted");
                TraceHelper.Fatal(e.Message);
                TraceHelper.Debug(e.StackTrace);
            }
            finally
            {
                // Each client is closed only if it was created; the solution client handed to the
                // helper is closed once, through _adxAdmSolution.
                _adxAdmAdxInstall?.Close();
                _adxAdmSolution?.Close();
                _adxAdmAdxDatabase?.Close();
                _adxAdmAdxRuntime?.Close();
                if (XmlProgress != null)
                {
                    // Stamps the end time and raises ProgressChanged on success and on failure,
                    // but only once a helper exists. This throws if the progress document has no
                    // /progress/header/endtime node.
                    XmlProgress.SelectSingleNode("/progress/header/endtime").InnerText = DateTime.Now.ToShortTimeString();
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
