/*
 * Sets up or drops a solution runtime on its host. The leading switches and optional connection
 * arguments are parsed first. The code then connects to the admin servers of the runtime host and
 * the solution, and hands the resulting settings to RuntimeHelper, which reads adxinstalls.xml and
 * solution.xml, configures the runtime and writes both files back. Progress lives in
 * RuntimeHelper's progress document and is relayed as ProgressChanged, with a one-step fallback
 * document used until the helper exists. Separately, the configurator lists and runs per-database
 * update scripts on the runtime host through the admin client's remote command channel.
 * Connections are cached in fields and closed in finally blocks, so each public entry point
 * reconnects as needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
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


namespace BeldeLix.Console.Solution.Configurators
{
    /// <summary>
    /// Configures (or drops, with /DROP) a runtime of a solution on its host through RuntimeHelper.
    /// </summary>
    public class RuntimeConfigurator : IAdxConfigurator
    {
        /// <summary>
        /// Configuration passed to every client builder, server lookup, temp-directory call and to
        /// RuntimeHelper.
        /// </summary>
        private Config Cfg;
        private readonly IText _txtHelper;
        /// <summary>
        /// Runtime component document: specific /module nodes (servername, path, dbhome, service
        /// login) are read here, and every child of /module is also copied into
        /// ConfiguratorParameters.
        /// </summary>
        private readonly XmlDocument _xmlComposantRuntime;
        private readonly XmlDocument _xmlComposantApplication;
        /// <summary>
        /// Fallback progress document with a single step; it is reported before RuntimeHelper
        /// exists and marked "ko" when a failure happens before the helper has its own document.
        /// </summary>
        private readonly XmlDocument _xmlProgress;
        private readonly IAdxSolution _adxSolution;
        /// <summary>
        /// Admin client of the solution server, created lazily in ParamsRuntime and reused if
        /// already set; LaunchConfigurator closes it.
        /// </summary>
        private IAdxAdmin _adxAdmSolution;
        /// <summary>
        /// Admin client of the runtime host, created once by ConnectToRuntimeAdxAdmin and
        /// reconnected whenever it is not connected; each public entry point closes it in finally,
        /// so the next call reconnects the same object.
        /// </summary>
        private IAdxAdmin _adxAdmAdxInstall;
        private readonly ModuleCtrl _Ctrl;
        private RuntimeHelper _runtimeServer;
        private readonly string[] Args;
        /// <summary>
        /// Shared cursor: ReadArguments leaves it on the first argument not starting with '/', or
        /// at Args.Length, and ManageArguments reads the positional values from there.
        /// </summary>
        private int i;
        /// <summary>
        /// These six stay null unless positional arguments are given; null makes
        /// ConnectToRuntimeAdxAdmin and ParamsRuntime fall back to the component document and the
        /// solution.
        /// </summary>
        private string _runtimeHost;
        private string _runtimePort;
        private string _runtimeUser;
        private string _runtimePwd;
        private string _runtimeName;
        private string _solutionName;
        /// <summary>
        /// Result of the last step; success is "OK", compared after upper-casing, so "ok" also
        /// passes.
        /// </summary>
        private string Resu;
        /// <summary>
        /// Local working directory per server, runtime name and type; set by ParamsRuntime and
        /// recreated empty by Main.
        /// </summary>
        private string CompoServerDirectory;
        private RuntimeHelper RuntimeHelper
        {
            get => _runtimeServer;
            set
            {
                // Moving the subscription with the value means only the current helper's progress
                // is relayed, and a replaced helper no longer calls back into this object.
                if (_runtimeServer != null)
                {
                    _runtimeServer.ProgressChanged -= CatchprogresChange;
                }

                _runtimeServer = value;
                if (_runtimeServer != null)
                {
                    _runtimeServer.ProgressChanged += CatchprogresChange;
                }
            }
        }

        /// <summary>
        /// Checks that the admin server of the runtime host answers; false stops the configuration before it starts.
        /// </summary>
        public bool LaunchPreAction(List<string> args)
        {
            // Any exception from creating or connecting the runtime host's admin client turns into
            // false; the connection is closed even on success, and Main reconnects later.
            try
            {
                ConnectToRuntimeAdxAdmin();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _adxAdmAdxInstall?.Close();
            }
        }

        /// <summary>
        /// Runs the runtime configuration or deletion; throws on error.
        /// </summary>
        public void Main()
        {
            // The helper must exist before ReadArguments because switches are written straight
            // into it; assigning the property also subscribes to its progress. DropSolution and
            // BUpdate start false and change only through /DROP and the Status read from
            // adxinstalls.xml.
            RuntimeHelper = new RuntimeHelper(TraceHelper, _Ctrl, Cfg)
            {
                DropSolution = false,
                BUpdate = false
            };
            ReadArguments();
            ManageArguments();
            // The directory is deleted recursively and recreated, with a Scripts subfolder, so
            // every run starts empty, e.g. <temp>/Components/host1_RT1_MAIN.
            if (Directory.Exists(CompoServerDirectory))
            {
                Directory.Delete(CompoServerDirectory, true);
            }
            Directory.CreateDirectory(CompoServerDirectory);
            Directory.CreateDirectory(CompoServerDirectory + Config.LocalPlatformSep + "Scripts");

            TraceHelper.Info("");
            TraceHelper.Info("---------------------------------------------------------------------");
            TraceHelper.Info("Contoso Runtime setup " + DateTime.Now);
            TraceHelper.Info("---------------------------------------------------------------------");

            if (RuntimeHelper.DropSolution)
            {
                TraceHelper.Info("Starting runtime " + RuntimeHelper.X3RuntimeName + " deletion");
            }
            else
            {
                TraceHelper.Info("Starting runtime " + RuntimeHelper.X3RuntimeName + " configuration");
            }

            TraceHelper.Info("Runtime : reading adxinstalls on " + RuntimeHelper.AdxServer + "...");
            // adxinstalls.xml is read first because its Status decides BUpdate, which
            // UpdateAdxInstallsXml receives later.
            Resu = RuntimeHelper.ReadAdxInstallsXML();
            if (Strings.UCase(Resu) != "OK")
            {
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }
            TraceHelper.Info("Information from adxinstalls.xml on runtime server retrieved.");

            // BUpdate is true only when the Status read from adxinstalls.xml is UPDATE in any
            // letter case.
            RuntimeHelper.BUpdate = Strings.UCase(RuntimeHelper.Status) == "UPDATE";
            if (RuntimeHelper.BUpdate)
            {
                TraceHelper.Info("Runtime update.");
            }

            TraceHelper.Info("Reading solution.xml on " + RuntimeHelper.FldServer + "...");
            Resu = RuntimeHelper.ReadSolutionXML();
            if (Strings.UCase(Resu) != "OK")
            {
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }
            TraceHelper.Info("Information from solution.xml retrieved.");

            TraceHelper.Info("Starting configuration of Runtime " + RuntimeHelper.X3RuntimeName + " (" + RuntimeHelper.RuntimeVersion + "), " + RuntimeHelper.AdxServer + ", " + RuntimeHelper.AdxPlatform);
            // An ApplicationException from ConfigureRuntime carries the failing step's code; its
            // message becomes Resu so it follows the same error path as a returned code. Other
            // exception types reach LaunchConfigurator.
            try
            {
                Resu = RuntimeHelper.ConfigureRuntime();
            }
            catch (ApplicationException e)
            {
                // RuntimeHelper stops at the first step in error with the step's code
                Resu = e.Message;
            }
            if (Strings.UCase(Resu) != "OK")
            {
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }

            TraceHelper.Info("Updating AdxInstalls.xml on " + RuntimeHelper.AdxServer + " ...");
            Resu = RuntimeHelper.UpdateAdxInstallsXml(RuntimeHelper.BUpdate);
            if (Strings.UCase(Resu) != "OK")
            {
                // When writing adxinstalls.xml fails after configuration ran, every step status is
                // set to "ko", including steps that had succeeded.
                foreach (XmlNode node in RuntimeHelper.Xmlprogress.SelectNodes("/progress/step/status"))
                    node.InnerText = "ko";
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }
            TraceHelper.Info("Update of adxinstalls.xml on runtime server ok.");

            TraceHelper.Info("Updating solution.xml on " + RuntimeHelper.FldServer + "...");
            Resu = RuntimeHelper.UpdateSolutionXML();
            if (Strings.UCase(Resu) != "OK")
            {
                // Same marking as for adxinstalls.xml: a failed solution.xml update makes every
                // step show "ko".
                foreach (XmlNode node in RuntimeHelper.Xmlprogress.SelectNodes("/progress/step/status"))
                    node.InnerText = "ko";
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }

            // Any step left in status 'warn' ends the trace with the [Warning] marker instead of
            // [End].
            if (RuntimeHelper.Xmlprogress.SelectNodes("/progress/step[status='warn']").Count > 0)
            {
                TraceHelper.Info("Runtime setup finished with warnings. Please check trace file.");
                TraceHelper.Info("[Warning]");
                return;
            }

            TraceHelper.Info("Runtime setup finished.");
            TraceHelper.Info("[End]");
        }
        private void ReadArguments()
        {
            // Leading arguments beginning with '/' are switches, matched case-insensitively; the
            // first non-switch ends the loop with i on it. Example: {"/FULL","/DROP","host1",...}
            // gives type FULL, DropSolution true and i = 2.
            if (Args.Length != 0)
            {
                int argsLenght = Args.Length - 1;
                for (i = 0; i <= argsLenght; i++)
                {
                    if (Args[i][0] == '/')
                    {
                        switch (Strings.UCase(Args[i]))
                        {
                            case "/MAIN":
                                RuntimeHelper.X3RuntimeType = "MAIN";
                                break;
                            case "/FULL":
                                RuntimeHelper.X3RuntimeType = "FULL";
                                break;
                            case "/TEST":
                                RuntimeHelper.X3RuntimeType = "TEST";
                                break;
                            case "/DROP":
                                RuntimeHelper.DropSolution = true;
                                break;
                            // Any other switch is reported through LogErrorAndExit with code 1.
                            default:
                                SolutionHelper.LogErrorAndExit(1, TraceHelper, "");
                                break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // One of /MAIN, /FULL or /TEST is required; if several are given, the last one wins.
            if (string.IsNullOrEmpty(RuntimeHelper.X3RuntimeType))
            {
                SolutionHelper.LogErrorAndExit("ERR_ADXTYPE_NOT_SPECIFIED", TraceHelper);
            }
        }
        private void ManageArguments()
        {
            try
            {
                // Six positional values are read from i; fewer makes the indexing throw, and that
                // exception, like any from ParamsRuntime, becomes ERR_INCORRECT_PARAMETER. With no
                // positional arguments, all six stay null.
                if (i < Args.Length)
                {
                    // host, port, user, password, runtime name, solution name
                    _runtimeHost = Args[i];
                    _runtimePort = Args[i + 1];
                    _runtimeUser = Args[i + 2];
                    _runtimePwd = Args[i + 3];
                    _runtimeName = Args[i + 4];
                    _solutionName = Args[i + 5];
                }
                Resu = ParamsRuntime();
            }
            catch (Exception)
            {
                Resu = "ERR_INCORRECT_PARAMETER";
            }

            if (Strings.UCase(Resu) != "OK")
            {
                SolutionHelper.LogErrorAndExit(Resu, TraceHelper, Resu);
            }
        }
        private string ParamsRuntime()
        {
            // AdxServer is the explicit host when one was given, otherwise the name
            // ConnectToRuntimeAdxAdmin resolved.
            RuntimeHelper.AdxServer = ConnectToRuntimeAdxAdmin();
            RuntimeHelper.AdxPlatform = _adxAdmAdxInstall.Platform;
            RuntimeHelper.AdxAdmAdxInstall = _adxAdmAdxInstall;

            // The solution's admin server is its AdxAdminServer when set, otherwise the solution
            // server itself.
            string serverName = string.IsNullOrEmpty(_adxSolution.AdxAdminServer) ? _adxSolution.Server : _adxSolution.AdxAdminServer;
            if (_adxAdmSolution == null)
            {
                _adxAdmSolution = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(serverName, Cfg), Cfg);
            }

            // Connects only when not already connected; a response other than CST_RESPONSE_OK is
            // traced and thrown, which ManageArguments turns into ERR_INCORRECT_PARAMETER.
            if (!_adxAdmSolution.IsServerConnected())
            {
                string connectProgress = _adxAdmSolution.Connect();
                if (connectProgress != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error(_txtHelper.GetText("errCantOpenServer") + "  " + _adxAdmSolution.GetHostName() + " : " + connectProgress);
                    throw new ApplicationException();
                }
            }

            RuntimeHelper.AdxAdmSolution = _adxAdmSolution;
            RuntimeHelper.FldServer = _adxSolution.Server;
            RuntimeHelper.AdxSolution = _adxSolution;
            // An explicit solution name or runtime name from the arguments overrides the
            // solution's name and the component's name attribute.
            RuntimeHelper.SolutionName = _solutionName ?? _adxSolution.Name;
            RuntimeHelper.XmlComposantRuntime = _xmlComposantRuntime;
            RuntimeHelper.XmlComposantApplication = _xmlComposantApplication;
            RuntimeHelper.X3RuntimeName = _runtimeName ?? _xmlComposantRuntime.SelectSingleNode("/module").Attributes["name"].InnerText;
            RuntimeHelper.DbHome = _xmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.dbhome")?.InnerText;
            RuntimeHelper.AdxServiceUsr = _xmlComposantRuntime.SelectSingleNode("/module/runtime.login.adxserviceusr")?.InnerText ?? string.Empty;
            // The component stores the service password encrypted, and it is decrypted here; a
            // missing node passes an empty string to DecryptPasswd.
            RuntimeHelper.AdxServicePwd = AdxServer.DecryptPasswd(_xmlComposantRuntime.SelectSingleNode("/module/runtime.login.adxservicepwd")?.InnerText ?? string.Empty);
            // the serial files are read from the local configuration folder
            RuntimeHelper.AdxSerialPath = Config.CONFIGHOME;
            // Built after X3RuntimeName and X3RuntimeType are set, because both are part of the
            // directory name.
            CompoServerDirectory = ResourceHelper.GetTempDirectory(Cfg) + Config.LocalPlatformSep + "Components" + Config.LocalPlatformSep + RuntimeHelper.AdxServer + "_" + RuntimeHelper.X3RuntimeName + "_" + RuntimeHelper.X3RuntimeType;
            return AdxServer.CST_RESPONSE_OK;
        }
        private string ConnectToRuntimeAdxAdmin()
        {
            // Host resolution order: an explicit host wins; otherwise the solution's
            // AdxAdminServer if set; otherwise the component's servername. Example: no host and
            // AdxAdminServer "adm1" gives "adm1".
            string serverName = _runtimeHost ?? _xmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername").InnerText;
            if (_runtimeHost == null && !string.IsNullOrEmpty(_adxSolution.AdxAdminServer))
            {
                serverName = _adxSolution.AdxAdminServer;
            }

            // An explicit host is used with the given port, user and password; otherwise the
            // server is looked up by name through ServerProvider. Creation errors are traced and
            // rethrown.
            if (_adxAdmAdxInstall == null)
            {
                try
                {
                    _adxAdmAdxInstall = _runtimeHost != null
                        ? ClientBuilder.NewAdxAdmin(_runtimeHost, _runtimePort, _runtimeUser, _runtimePwd, Cfg)
                        : ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(serverName, Cfg), Cfg);
                }
                catch (Exception e)
                {
                    TraceHelper.Error(_txtHelper.GetText("errCantOpenServer") + "  " + serverName + " ");
                    TraceHelper.Error(e);
                    throw;
                }
            }

            // A response other than CST_RESPONSE_OK is traced with the host name and thrown as an
            // ApplicationException without a message.
            if (!_adxAdmAdxInstall.IsServerConnected())
            {
                string connectProgress = _adxAdmAdxInstall.Connect();
                if (connectProgress != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error(_txtHelper.GetText("errCantOpenServer") + "  " + _adxAdmAdxInstall.GetHostName() + " : " + connectProgress);
                    throw new ApplicationException();
                }
            }
            return serverName;
        }

        /// <summary>
        /// Update scripts of the runtime for a database type: the .sql and .ps1 files (and the .json wizard scripts when asked) of
        /// &lt;runtime&gt;/ebin/updates/&lt;database type&gt; on the runtime host, full paths in name order.
        /// </summary>
        public List<string> GetUpdateScripts(string dbType, bool withWizardScripts)
        {
            // Every failure, including a missing folder reported on stderr, yields the empty or
            // partial list instead of an exception.
            List<string> scripts = new List<string>();
            try
            {
                ConnectToRuntimeAdxAdmin();
                ISadFsq sadfsq = _adxAdmAdxInstall.AdxSadfsqCli;
                string sep = sadfsq.PfSeparator;
                // Built with the remote host's separator and the upper-cased database type, e.g.
                // "/opt/rt" + "/ebin/updates/ORACLE".
                string dir = _xmlComposantRuntime.SelectSingleNode("/module/component.runtime.path").InnerText + sep + "ebin" + sep + "updates" + sep + Strings.UCase(dbType);
                // Lists bare file names, one per line: ls -1 on Unix, dir /b otherwise.
                string cmd = sadfsq.Platform == ConfigCST.CST_UNIX ? "ls -1 \"" + dir + "\"" : "dir /b \"" + dir + "\"";
                Resu = sadfsq.RunCmd(cmd, out string strOut, out string strErr);
                if (Resu != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr?.Trim()))
                {
                    TraceHelper.Info("No update script in " + dir + " : " + (string.IsNullOrEmpty(strErr?.Trim()) ? Resu : strErr.Trim()));
                    return scripts;
                }

                // Splitting on both CR and LF handles either line ending; the extension is
                // lower-cased, so "A.SQL" is kept.
                foreach (string line in strOut.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string ext = Path.GetExtension(line.Trim()).ToLower();
                    if (ext == ".sql" || ext == ".ps1" || (withWizardScripts && ext == ".json"))
                    {
                        scripts.Add(dir + sep + line.Trim());
                    }
                }
                // Ordinal case-insensitive sort on the full path gives name order, e.g. "01_a.sql"
                // before "02_b.ps1", which is the order ExecuteUpdateScripts runs them in.
                scripts.Sort(StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                TraceHelper.Error("Error while reading update scripts : " + e.Message);
            }
            finally
            {
                _adxAdmAdxInstall?.Close();
            }
            return scripts;
        }

        /// <summary>
        /// Runs the .sql and .ps1 update scripts on the runtime host in the runtime's environment, stopping at the first in error
        /// (false, the error in message); the .json wizard scripts are not run, the message lists them.
        /// </summary>
        public bool ExecuteUpdateScripts(List<string> sqlScripts, List<string> wizardScripts, SolutionHelper solutionHelper, ref string message)
        {
            try
            {
                ConnectToRuntimeAdxAdmin();
                ISadFsq sadfsq = _adxAdmAdxInstall.AdxSadfsqCli;
                bool bUnix = sadfsq.Platform == ConfigCST.CST_UNIX;
                string runtimeDir = _xmlComposantRuntime.SelectSingleNode("/module/component.runtime.path").InnerText;
                // Puts the runtime environment in place before each tool runs: sourcing .profile
                // on Unix, calling bin\env.bat on Windows. On Unix it is also handed to
                // RunPsCoreScriptFile for .ps1 files.
                string envCmd = bUnix ? ". " + runtimeDir + "/.profile" : "call " + runtimeDir + @"\bin\env.bat";
                string dbType = Strings.UCase(_adxSolution.ComponentDatabase.Type);

                foreach (string script in sqlScripts)
                {
                    string strOut;
                    string strErr;
                    TraceHelper.Info("Running update script " + script + " ...");
                    // Command debug logging is switched off while the script runs, because the SQL
                    // command line built below contains database passwords; it is switched back on
                    // afterwards.
                    sadfsq.LogCommandDebug = false;
                    if (script.EndsWith(".ps1", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Resu = bUnix
                            ? sadfsq.RunPsCoreScriptFile(script, string.Empty, envCmd, out strOut, out strErr)
                            : sadfsq.RunPsScriptFile(script, string.Empty, out strOut, out strErr);
                    }
                    else
                    {
                        Resu = sadfsq.RunCmd(envCmd + sadfsq.PfBreakRow + GetSqlScriptCommand(script, dbType, solutionHelper, bUnix, sadfsq.PfBreakRow), out strOut, out strErr);
                    }
                    sadfsq.LogCommandDebug = true;
                    TraceHelper.Debug(strOut);

                    // A script fails on a non-OK result or any non-blank stderr; for Oracle, also
                    // on ORA- or SP2- in stdout, where sqlplus prints its errors. The first
                    // failure returns false and later scripts are not run.
                    if (Resu != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr?.Trim())
                        || (dbType == "ORACLE" && (strOut.Contains("ORA-") || strOut.Contains("SP2-"))))
                    {
                        message = "Error while running update script " + script + " : " + (string.IsNullOrEmpty(strErr?.Trim()) ? Resu + Config.LocalPlatformBr + strOut : strErr.Trim());
                        TraceHelper.Error(message);
                        return false;
                    }
                    TraceHelper.Info("Update script " + script + " executed.");
                }

                // Wizard scripts are only named in the message and the result stays true; with
                // none, message is left unchanged.
                if (wizardScripts.Count > 0)
                {
                    message = "Wizard scripts not run by the console : " + string.Join(", ", wizardScripts);
                }
                return true;
            }
            catch (Exception e)
            {
                message = "Error while running update scripts : " + e.Message;
                TraceHelper.Error(message);
                return false;
            }
            finally
            {
                _adxAdmAdxInstall?.Close();
            }
        }
        private string GetSqlScriptCommand(string script, string dbType, SolutionHelper solutionHelper, bool bUnix, string breakRow)
        {
            // The database name comes from the solution's database component and is used by the
            // SQL Server and PostgreSQL commands.
            string sqlBase = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
            switch (dbType)
            {
                case "ORACLE":
                    // sqlplus -L makes a single logon attempt with the system login, then runs the
                    // script with @.
                    return "sqlplus -L " + solutionHelper.GetOracleSystemLogin() + "/" + solutionHelper.GetOracleSystemPwd() + " @" + script;
                case "AZUREPOOL":
                case "SQLSERVER":
                    // sqlcmd -b ends with an error exit code when the script fails, and -r1 sends
                    // messages to stderr, which the caller treats as failure.
                    return "\"" + solutionHelper.GetSqlCmdPath() + "\" -S " + solutionHelper.GetSqlInstanceString() + " -U " + solutionHelper.GetSqlServerLogin()
                        + " -P \"" + solutionHelper.GetSqlServerPassword() + "\" -d " + sqlBase + " -b -r1 -i \"" + script + "\"";
                case "POSTGRESQL":
                    string sqlPort = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlport");
                    // The password goes through the PGPASSWORD environment variable, set on its
                    // own command line; the port is added only when configured, and
                    // ON_ERROR_STOP=1 makes psql stop at the first error with a nonzero exit.
                    return (bUnix ? "export PGPASSWORD=\"" + solutionHelper.GetSqlServerPassword() + "\"" : "set PGPASSWORD=" + solutionHelper.GetSqlServerPassword()) + breakRow
                        + "\"" + solutionHelper.GetPSQLCmd() + "\" -h " + solutionHelper.GetPostgreSQLDb(solutionHelper.GetPSQLString())
                        + (string.IsNullOrEmpty(sqlPort) ? "" : " -p " + sqlPort) + " -U " + solutionHelper.GetAuroraPostgreSQLLogin()
                        + " -d " + sqlBase + " -v ON_ERROR_STOP=1 -f \"" + script + "\"";
                // Any other type throws; ExecuteUpdateScripts catches it and returns false with
                // the message.
                default:
                    throw new ApplicationException("Unknown database type " + dbType);
            }
        }

        /// <summary>
        /// Runtime configurator: runtime component first, then the application component; pArgs: /MAIN, /FULL or /TEST,
        /// optional /DROP, then optionally host, port, user, password, runtime name and solution name.
        /// </summary>
        public RuntimeConfigurator(IAdxSolution padxSol, XmlDocument pxmlCompRuntime, XmlDocument pxmlCompApplication, string[] pArgs, ModuleCtrl pCtrl, Config pConfig)
        {
            // Cfg must be set before ResourceHelper.GetText, and Args and both documents must be
            // set before CreateParameters reads them.
            Cfg = pConfig;
            _Ctrl = pCtrl;
            _txtHelper = ResourceHelper.GetText(Cfg);
            TraceHelper = new MonitoredMemoryTrace();
            _adxSolution = padxSol;
            _xmlComposantRuntime = pxmlCompRuntime;
            _xmlComposantApplication = pxmlCompApplication;
            Args = pArgs;
            _xmlProgress = new XmlDocument();
            // The single step starts as "wait"; the empty endtime is filled by LaunchConfigurator.
            _xmlProgress.LoadXml("<progress><header><title/><endtime/></header><step><task>Runtime configuration</task><status>wait</status></step></progress>");
            CreateParameters();
        }
        /// <summary>
        /// Builds ConfiguratorParameters from the arguments, the solution and both components.
        /// </summary>
        public void CreateParameters()
        {
            // First line: "software.lornetro.parameters=" followed by each argument plus a space,
            // e.g. "/MAIN /DROP ". Then come the solution name and server, then each direct child
            // of /module as LocalName=InnerText, runtime component before application. Lines end
            // with CRLF, and repeated names appear once per node.
            StringBuilder parameters = new StringBuilder();
            parameters.Append("software.lornetro.parameters").Append("=");
            foreach (string param in Args)
            {
                parameters.Append(param).Append(" ");
            }
            parameters.Append("\r\n");
            parameters.Append("software.lornetro.solutionname=" + _adxSolution.Name + "\r\n");
            parameters.Append("software.lornetro.solutionsrv=" + _adxSolution.Server + "\r\n");
            foreach (XmlNode node in _xmlComposantRuntime.SelectNodes("/module/*"))
            {
                parameters.Append(node.LocalName).Append("=").Append(node.InnerText).Append("\r\n");
            }
            foreach (XmlNode node in _xmlComposantApplication.SelectNodes("/module/*"))
            {
                parameters.Append(node.LocalName).Append("=").Append(node.InnerText).Append("\r\n");
            }
            ConfiguratorParameters = parameters.ToString();
        }
        /// <summary>Raised when the progress document changes.</summary>
        public event EventHandler ProgressChanged;
        /// <summary>Steps of RuntimeHelper once built, else one "Runtime configuration" step.</summary>
        public XmlDocument XmlProgress => RuntimeHelper?.Xmlprogress ?? _xmlProgress;
        /// <summary>Relays RuntimeHelper's ProgressChanged.</summary>
        public void CatchprogresChange(object sender, EventArgs arg)
        {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // null it; the sender is replaced by this configurator.
            var handler = ProgressChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>Parameters of the configuration, one "key=value" a line.</summary>
        public string ConfiguratorParameters { get; private set; }
        /// <summary>Trace of the configuration.</summary>
        public IMonitoredTrace ConfiguratorTrace => TraceHelper;
        /// <summary>Trace of the configuration.</summary>
        public MonitoredMemoryTrace TraceHelper { get; }
        /// <summary>
        /// Runs the configuration; errors end in the trace (Fatal) and the progress document, never as an exception.
        /// </summary>
        public void LaunchConfigurator()
        {
            try
            {
                Main();
            }
            catch (Exception e)
            {
                // The fallback step is marked "ko" only when the helper's document is missing;
                // otherwise the helper's own step statuses are kept.
                if (RuntimeHelper?.Xmlprogress == null)
                {
                    _xmlProgress.SelectSingleNode("/progress/step/status").InnerText = "ko";
                }
                TraceHelper.Fatal("Configuration aborted");
                TraceHelper.Fatal(e.Message);
                TraceHelper.Debug(e.StackTrace);
            }
            finally
            {
                // Both connections are closed and the end time is stamped on whichever progress
                // document is current. ProgressChanged is raised once more, so listeners see the
                // final state even after a failure.
                _adxAdmAdxInstall?.Close();
                _adxAdmSolution?.Close();
                XmlProgress.SelectSingleNode("/progress/header/endtime").InnerText = DateTime.Now.ToShortTimeString();
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
