/*
 * Configures a database component for a solution in up to two phases chosen by the install type.
 * The first phase turns XSL templates into SQL and shell scripts from the component's module XML
 * and copies them to the database server. The second checks requirements, runs the scripts, checks
 * that the database is up and records the component as active. Launch drives the phases in order,
 * and anything other than ok stops the later ones, except that a warn from the requirement checks
 * still lets the scripts run. Step labels and states live in two parallel arrays that
 * CreateProgressFile turns into an XML document after every change. Remote work goes through one
 * lazily opened AdxAdmin connection to the database server, which is closed when Launch ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Configuration;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Configurators;

/// <summary>
/// Implements IAdxConfigurator as a staged database configuration whose progress is reported
/// through XmlProgress, ProgressChanged and ConfiguratorTrace.
/// </summary>
public class DatabaseConfigurator : IAdxConfigurator
{
    protected BeldeLix.Console.Resources.Configuration.Config _cfgConfig;
    /// <summary>
    /// Localized message lookup built from _cfgConfig; keys such as msgBeginDBFileGen are resolved
    /// through it.
    /// </summary>
    protected IText _txtHelper;

    protected SolutionCtrl _solutionCtrl;
    /// <summary>
    /// Module XML of the database component, with root /module and one child element per setting.
    /// It is read by XPath throughout and changed in place: LoadParameters swaps passwords to clear
    /// text, and UpdateDatabaseComponent encrypts them again before saving.
    /// </summary>
    protected XmlDocument _xmlComposantdatabase;
    protected IAdxSolution _adxSolution;
    /// <summary>
    /// Selects the phases in Launch and CreateSteps. Any value but 2 runs generation and transfer,
    /// and values above 1 run the checks and script execution, so 2 runs only the second phase and
    /// 3 runs both.
    /// </summary>
    protected int _installType;
    /// <summary>
    /// Full paths of the .xsl templates, sorted by output name; filled by CreateFilesLists.
    /// </summary>
    protected string[] _lstStrXslFiles;
    /// <summary>
    /// Output names, meaning template names without .xsl, that are shell scripts for the database
    /// platform, kept in sorted order. ExecuteFiles runs them, and CreateSteps gives each one its
    /// own step.
    /// </summary>
    protected string[] _lstStrShellFilesToExecute;
    /// <summary>
    /// Key=value text built once by CreateParameters and returned by ConfiguratorParameters.
    /// </summary>
    protected string _strParameter;
    /// <summary>
    /// Per-step state parallel to _lstStepText, holding wait, run, ok, warn or ko.
    /// </summary>
    protected string[] _lstStepState;
    protected string[] _lstStepText;
    /// <summary>
    /// Index into both step arrays of the step being run; -1 before the first step starts.
    /// </summary>
    protected int _nCurrentStep;
    protected AdxAdmin _adxAdmSolution;
    /// <summary>
    /// Shared connection to the AdxAdmin on the database server. ConnectDbAdxAdmin opens it on
    /// first use, and Launch's finally block closes it.
    /// </summary>
    protected IAdxAdmin _adxAdmDbAdxInstall;
    /// <summary>
    /// Generated script content keyed by output file name, for example create.sql. GenerateFiles
    /// fills it, and TransferFiles uploads it in key order.
    /// </summary>
    protected SortedDictionary<string, string> _tblFileCache = new SortedDictionary<string, string>();
    /// <summary>
    /// Local folder where GenerateFiles also writes each script; null or empty means the scripts
    /// exist only in _tblFileCache.
    /// </summary>
    protected string _localScriptDir;

    /// <summary>
    /// Sets only the configuration, texts, trace, module XML, controller and optional solution. The
    /// script lists, parameters and step arrays that Launch and CreateProgressFile read stay unset
    /// with this constructor.
    /// </summary>
    public DatabaseConfigurator(XmlDocument pxmlCompDatabase, SolutionCtrl psolCtrl,
        BeldeLix.Console.Resources.Configuration.Config pConfig, IAdxSolution padxSol = null)
    {
        _cfgConfig = pConfig;
        _txtHelper = ResourceHelper.GetText(_cfgConfig);
        TraceHelper = new MonitoredMemoryTrace();
        _xmlComposantdatabase = pxmlCompDatabase;
        _solutionCtrl = psolCtrl;
        _adxSolution = padxSol;
    }

    public DatabaseConfigurator(IAdxSolution padxSol, XmlDocument pxmlCompDatabase, int configurationType,
        string pstrLocalScriptDir, SolutionCtrl psolCtrl,
        BeldeLix.Console.Resources.Configuration.Config pConfig)
    {
        _solutionCtrl = psolCtrl;
        _cfgConfig = pConfig;
        _txtHelper = ResourceHelper.GetText(_cfgConfig);
        TraceHelper = new MonitoredMemoryTrace();
        _xmlComposantdatabase = pxmlCompDatabase;
        _adxSolution = padxSol;
        _installType = configurationType;
        _localScriptDir = pstrLocalScriptDir;
        // Order matters. CreateFilesLists must fill _lstStrShellFilesToExecute before CreateSteps
        // adds one step per script, and CreateProgressFile needs the step arrays. A missing script
        // folder or an empty template folder makes CreateFilesLists throw, so construction fails.
        CreateFilesLists();
        CreateParameters();
        CreateSteps();
        CreateProgressFile();
    }

    //------------------------------------------------------------------------------
    public bool LaunchPreAction(List<string> args)
    {
        // No pre-action: always reports success, whatever args holds.
        return true;
    }

    //------------------------------------------------------------------------------
    public void Launch()
    {
        try
        {
            // Running status handed from step to step; each later step checks it before running.
            string str = "ok";
            TraceHelper.Info("---------------------------------------------------------------------");
            TraceHelper.Info(_txtHelper.GetText("lblStartProgressDB"));
            TraceHelper.Info("---------------------------------------------------------------------");
            TraceHelper.Info(_txtHelper.GetText("lblStartProgress") + " " + DateTime.Now);
            // -1 marks that no step has started; each branch increments the index before marking
            // its step run.
            _nCurrentStep = -1;
            // First phase, skipped only when _installType is 2.
            if (_installType != 2)
            {
                if (str == "ok")
                {
                    _nCurrentStep = 0;
                    // Each step follows the same pattern: mark it run and publish, call the phase,
                    // store the result as its state, then publish again, so observers see both
                    // transitions.
                    _lstStepState[_nCurrentStep] = "run";
                    CreateProgressFile();
                    str = LoadParameters();
                    _lstStepState[_nCurrentStep] = str;
                    CreateProgressFile();
                }

                if (str == "ok")
                {
                    _nCurrentStep++;
                    _lstStepState[_nCurrentStep] = "run";
                    CreateProgressFile();
                    str = GenerateFiles();
                    _lstStepState[_nCurrentStep] = str;
                    CreateProgressFile();
                    // manualconf must hold true or false, because bool.Parse throws otherwise and
                    // the run lands in the catch. With manual configuration, the step under the
                    // transfer label only logs a request to run the scripts by hand.
                    if (bool.Parse(
                            _xmlComposantdatabase.SelectSingleNode("/module/component.database.manualconf").InnerText) &&
                        str == "ok")
                    {
                        _nCurrentStep++;
                        _lstStepState[_nCurrentStep] = "run";
                        CreateProgressFile();
                        TraceHelper.Info(
                            "Please execute these files to create the database before continuing the configuration in the Configuration Console.");
                        str = "ok";
                        _lstStepState[_nCurrentStep] = str;
                        CreateProgressFile();
                    }

                    // Reached only after the manual step above succeeded; it saves the component
                    // into the solution without any upload.
                    if (bool.Parse(
                            _xmlComposantdatabase.SelectSingleNode("/module/component.database.manualconf").InnerText) &&
                        str == "ok")
                    {
                        _nCurrentStep++;
                        _lstStepState[_nCurrentStep] = "run";
                        CreateProgressFile();
                        str = UpdateSolution();
                        _lstStepState[_nCurrentStep] = str;
                        CreateProgressFile();
                    }
                }

                // Automatic configuration uploads the generated scripts instead; with manual
                // configuration, nothing is sent to the server in this phase.
                if (!bool.Parse(_xmlComposantdatabase.SelectSingleNode("/module/component.database.manualconf")
                        .InnerText) && str == "ok")
                {
                    _nCurrentStep++;
                    _lstStepState[_nCurrentStep] = "run";
                    CreateProgressFile();
                    str = TransferFiles();
                    _lstStepState[_nCurrentStep] = str;
                    CreateProgressFile();
                }
            }

            // Second phase, for _installType above 1; it starts with the requirement checks.
            if (_installType > 1 && str == "ok")
            {
                _nCurrentStep++;
                _lstStepState[_nCurrentStep] = "run";
                CreateProgressFile();
                str = RequirementVerification();
                _lstStepState[_nCurrentStep] = str;
                CreateProgressFile();
            }

            // Scripts also run after a warn from the requirement checks; every other step needs
            // ok.
            if (_installType > 1 && (str == "ok" || str == "warn"))
            {
                _nCurrentStep++;
                _lstStepState[_nCurrentStep] = "run";
                CreateProgressFile();
                // ExecuteFiles moves _nCurrentStep itself, marking each script step ok and the
                // next one run. When it returns, the index already sits on the step after the last
                // script, and its result is stored there.
                str = ExecuteFiles();
                _lstStepState[_nCurrentStep] = str;
                CreateProgressFile();
            }

            if (_installType > 1 && str == "ok")
            {
                _nCurrentStep++;
                _lstStepState[_nCurrentStep] = "run";
                CreateProgressFile();
                str = VerifDatabase();
                _lstStepState[_nCurrentStep] = str;
                CreateProgressFile();
            }

            // No increment here: the AdxInstall update writes its state to the same index that
            // VerifDatabase just used.
            if (_installType > 1 && str == "ok")
            {
                _lstStepState[_nCurrentStep] = "run";
                CreateProgressFile();
                str = UpdateAdxInstalls();
                _lstStepState[_nCurrentStep] = str;
                CreateProgressFile();
            }

            if (_installType > 1 && str == "ok")
            {
                _nCurrentStep++;
                _lstStepState[_nCurrentStep] = "run";
                CreateProgressFile();
                str = UpdateSolution();
                _lstStepState[_nCurrentStep] = str;
                CreateProgressFile();
            }

            TraceHelper.Info(_txtHelper.GetText("lblEndProgress") + " " + DateTime.Now);
            TraceHelper.Info("---------------------------------------------------------------------");
            TraceHelper.Info(_txtHelper.GetText("lblEndProgressDB"));
            TraceHelper.Info("---------------------------------------------------------------------");
            // CreateProgressFile rebuilds XmlProgress with an empty endtime, so the end time is
            // set only after the last rebuild.
            XmlProgress.SelectSingleNode("/progress/header/endtime").InnerText = DateTime.Now.ToShortTimeString();
            OnProgressChanged(EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // Any exception marks the current step ko and ends the run; later steps keep their
            // wait state. The message is always traced, and the stack trace only with GDEBUG.
            _lstStepState[_nCurrentStep] = "ko";
            CreateProgressFile();
            XmlProgress.SelectSingleNode("/progress/header/endtime").InnerText = DateTime.Now.ToShortTimeString();
            OnProgressChanged(EventArgs.Empty);
            TraceHelper.Fatal("configuration aborted");
            TraceHelper.Fatal(ex.Message);
            if (BeldeLix.Console.Resources.Configuration.Config.GDEBUG)
                TraceHelper.Fatal(ex.StackTrace);
        }
        finally
        {
            // Both connections are closed whether the run ended normally or not; the
            // null-conditional calls cover connections that were never opened.
            _adxAdmDbAdxInstall?.Close();
            _adxAdmSolution?.Close();
        }
    }

    //------------------------------------------------------------------------------
    public string LoadParameters()
    {
        // Decrypts the stored passwords in place in the module XML, so the XSL templates in
        // GenerateFiles see clear text. UpdateDatabaseComponent encrypts them again before
        // anything is saved.
        TraceHelper.Info(_txtHelper.GetText("msgBeginLoadParams"));
        // Type is upper-cased, so oracle and ORACLE both match; a null type falls to default.
        switch (_adxSolution.ComponentDatabase.Type?.ToUpper())
        {
            // Oracle needs both the orainternalpwd and sqlsystempwd nodes; a missing one throws a
            // NullReferenceException on InnerText.
            case "ORACLE":
                string internalPwdEncrypt =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.software.orainternalpwd").InnerText;
                string systemPwdEncrypt =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlsystempwd").InnerText;
                _xmlComposantdatabase.SelectSingleNode("/module/database.software.orainternalpwd").InnerText =
                    AdxServer.DecryptPasswd(internalPwdEncrypt);
                _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlsystempwd").InnerText =
                    AdxServer.DecryptPasswd(systemPwdEncrypt);
                break;

            case "AZUREPOOL":
            case "SQLSERVER":
                XmlNode sqlServerPwdNode =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlinternalpwd");
                // The SQL Server password node is optional; without it, nothing is decrypted.
                if (sqlServerPwdNode == null)
                    break;
                string szPasswdEncrypt = sqlServerPwdNode.InnerText;
                sqlServerPwdNode.InnerText = AdxServer.DecryptPasswd(szPasswdEncrypt);
                break;

            case "POSTGRESQL":
                XmlNode postgreSqlSystemPwdNode =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlsystempwd");
                // PostgreSQL decrypts the system password and the internal password independently,
                // each only when its node exists.
                if (postgreSqlSystemPwdNode != null)
                    postgreSqlSystemPwdNode.InnerText = AdxServer.DecryptPasswd(postgreSqlSystemPwdNode.InnerText);
                XmlNode postgreSqlPwdNode =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlinternalpwd");
                if (postgreSqlPwdNode == null)
                    break;
                string strPasswordEncrypt = postgreSqlPwdNode.InnerText;
                postgreSqlPwdNode.InnerText = AdxServer.DecryptPasswd(strPasswordEncrypt);
                break;

            default:
                // An unknown type is only logged as an error; the step still returns ok.
                TraceHelper.Error("Unknown database type  " + _adxSolution.ComponentDatabase.Type +
                                  ". ( LibAdm.LoadParameters)");
                break;
        }

        TraceHelper.Info(_txtHelper.GetText("msgEndLoadParams"));
        return "ok";
    }

    //------------------------------------------------------------------------------
    public string GenerateFiles()
    {
        TraceHelper.Info(_txtHelper.GetText("msgBeginDBFileGen"));
        // Applies every template to the module XML, in the sorted order that CreateFilesLists
        // produced.
        foreach (string strXmlFile in _lstStrXslFiles)
        {
            FileInfo fileInfo = new FileInfo(strXmlFile);
            // Cuts the last four characters, .xsl, from the name. For example, create.sql.xsl
            // yields the cache key and file name create.sql.
            string str = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4);

            TraceHelper.Info(_txtHelper.GetText("msgDBFileGen") + " - " + (!string.IsNullOrEmpty(_localScriptDir)
                ? _localScriptDir + BeldeLix.Console.Resources.Configuration.Config.LocalPlatformSep + str
                : str));
            StringBuilder sbLine = new StringBuilder();
            System.Xml.Xsl.XslTransform xslTransform = new System.Xml.Xsl.XslTransform();
            // The first transform writes through a StringWriter into sbLine, and that text becomes
            // the cached content.
            using (StringWriter w = new StringWriter(sbLine))
            {
                xslTransform.Load(strXmlFile);
                xslTransform.Transform(_xmlComposantdatabase, (System.Xml.Xsl.XsltArgumentList)null, w, (XmlResolver)null);
            }

            // Dictionary Add throws on a key that is already present, so a second GenerateFiles
            // call on the same instance fails.
            _tblFileCache.Add(str, sbLine.ToString());

            // With a local folder, the template is applied a second time, straight into a file of
            // the same name, so the disk copy and the cached copy come from separate transforms.
            if (!string.IsNullOrEmpty(_localScriptDir))
            {
                string strFullPath = _localScriptDir + BeldeLix.Console.Resources.Configuration.Config.LocalPlatformSep + str;
                using (StreamWriter writer = new StreamWriter(strFullPath))
                {
                    xslTransform.Transform(_xmlComposantdatabase, (System.Xml.Xsl.XsltArgumentList)null, writer);
                    TraceHelper.Debug(string.Format("GenerateFiles {0} from {1}", strFullPath, writer));
                }
            }
            else
            {
                TraceHelper.Debug("GenerateFiles not saved on filesystem: _strLocalScriptDir not initialized");
            }
        }

        // From runtime R092 on, with an Oracle database, the roles script comes from the runtime
        // server when that server has it, replacing the template output.
        if (new SolutionHelper(_adxSolution, null, _cfgConfig).RuntimeSuperiorOrEqualsToR092() &&
            _adxSolution.ComponentDatabase.Type == "ORACLE")
        {
            string response;
            IAdxAdmin adminRuntime = null;
            // A failed runtime connection fails the whole step with the connection response, after
            // a warning naming the runtime server.
            if ((response = ConnectRuntimeAdxAdmin(ref adminRuntime)) != "ok")
            {
                TraceHelper.Warning("Cannot contact AdxAdmin, Runtime server " +
                                    _adxSolution.DefaultMainRuntimeComponent.GetStringValue("component.runtime.servername") +
                                    ", to get rolesOra.sql");
                return response;
            }
            // Path on the runtime host, built as <runtime path>/ebin/rolesora.sql with that host's
            // separator.
            string strFilePath =
                _adxSolution.DefaultMainRuntimeComponent.Path + adminRuntime.AdxSadfsqCli.PfSeparator + "ebin" +
                                          adminRuntime.AdxSadfsqCli.PfSeparator + "rolesora.sql";
            response = adminRuntime.AdxSadfsqCli.IsFileExist(strFilePath);
            // A missing file is not an error: the template output for rolesora.sql is kept.
            if (response == AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("Get file 'rolesora.sql' from runtime '" + strFilePath + "'");
                byte[] fileContent;
                response = adminRuntime.AdxSadfsqCli.GetFile(strFilePath, out fileContent);
                if (response == AdxServer.CST_RESPONSE_OK)
                {
                    if (!string.IsNullOrEmpty(_localScriptDir))
                    {
                        string strFullPath = _localScriptDir + BeldeLix.Console.Resources.Configuration.Config.LocalPlatformSep + "rolesora.sql";
                        TraceHelper.Debug("Overwrite file '" + strFullPath + "' with content from '" + strFilePath + "'");
                        // The local copy gets the raw bytes, without the header added below.
                        File.WriteAllBytes(strFullPath, fileContent);
                    }

                    TraceHelper.Debug("Replace content 'rolesora.sql' with content from '" + strFilePath + "'");
                    string tmp = SolutionHelper.BytesToStringConverted(fileContent);
                    // Prepends REM comment lines that name the source host, path, runtime name and
                    // runtime version. endLine follows the module's platform node, LF on UNIX and
                    // CRLF otherwise, so the header matches the target host.
                    string cmtStart = "REM";
                    string endLine = "\r\n";
                    if (_xmlComposantdatabase.SelectSingleNode("/module/component.database.platform")?.InnerText == "UNIX")
                    {
                        endLine = "\n";
                    }
                    string cmtCopying = String.Format("{0} File copied from host {1} - {2}",cmtStart,this._adxSolution.DefaultMainRuntimeComponent.ServerName, DateTime.Now) + endLine;
                    cmtCopying += cmtStart + " Source: " + strFilePath + endLine;
                    cmtCopying += cmtStart + " Solution " +this._adxSolution.DefaultMainRuntimeComponent.Name + " " + endLine;
                    cmtCopying += cmtStart + " Runtime version " +this._adxSolution.DefaultMainRuntimeComponent.GetStringValue("component.runtime.version") + endLine + endLine;
                    tmp = cmtCopying + tmp;
                    // The indexer replaces the template output, or adds the entry if no template
                    // produced rolesora.sql.
                    _tblFileCache["rolesora.sql"] = tmp;
                }
            }
            else
            {
                TraceHelper.Debug("'rolesora.sql' : " + strFilePath + " doesn't exist. Keep the default content.");
            }
        }

        TraceHelper.Info(_txtHelper.GetText("msgEndDBFileGen"));
        return "ok";
    }

    /// <summary>
    /// Removes two fixed character sequences from the text and leaves everything else; null or
    /// empty input comes back unchanged. TransferFiles applies it only to the command sent to UNIX
    /// hosts.
    /// </summary>
    private string? ConvertToAscii(string? input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        input = input.Replace("ÔÇÿ", string.Empty);
        input = input.Replace("ÔÇÖ", string.Empty);
        return input;
    }

    //------------------------------------------------------------------------------
    public string TransferFiles()
    {
        TraceHelper.Info(_txtHelper.GetText("msgBeginDBFilePut"));
        string response;
        // Opens, or reuses, the database server connection; a failure returns its response before
        // any command is built.
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        string szLineDelim;
        string pathSeparator;
        // Line ending and path separator follow the database platform setting, because the
        // commands run on that host.
        if (_adxSolution.ComponentDatabase.GetStringValue("component.database.platform") ==
            BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX)
        {
            szLineDelim = "\n";
            pathSeparator = "/";
        }
        else
        {
            szLineDelim = "\r\n";
            pathSeparator = "\\";
        }

        // Collects one mkdir line per folder the scripts need. Folder paths come from the module
        // XML, and a missing node throws.
        StringBuilder sbCmd = new StringBuilder();
        switch (_adxSolution.ComponentDatabase.Type?.ToUpper())
        {
            case "ORACLE":
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.dbdirtra").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradiridx").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirdat").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirlog1").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirlog2").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirscr").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirsys").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir ").Append(_xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirtmp")
                    .InnerText).Append(szLineDelim);
                sbCmd.Append("mkdir ")
                    .Append(_xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirundo").InnerText)
                    .Append(szLineDelim);
                sbCmd.Append("mkdir ")
                    .Append(_xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirdmp").InnerText)
                    .Append(szLineDelim);
                // The audit folder is created as a child of the dump folder, for example
                // <dmp>/audit on UNIX or <dmp>\audit on Windows.
                sbCmd.Append("mkdir ")
                    .Append(_xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirdmp").InnerText +
                            pathSeparator + "audit").Append(szLineDelim);
                break;

            // SQL Server needs the trace, data, log and script folders. Types with no case here,
            // AZUREPOOL among them, send an empty command.
            case "SQLSERVER":
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.dbdirtra").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqldirdat").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqldirlog").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqldirscr").InnerText +
                             szLineDelim);
                break;

            // PostgreSQL only needs the trace and script folders.
            case "POSTGRESQL":
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.dbdirtra").InnerText +
                             szLineDelim);
                sbCmd.Append("mkdir " +
                             _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqldirscr").InnerText +
                             szLineDelim);
                break;
        }

        string putResponse;
        string szError;
        if (_adxSolution.ComponentDatabase.GetStringValue("component.database.platform") ==
            BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX)
        {
           // Command output is discarded; only the error text is examined.
           _adxAdmDbAdxInstall.AdxSadfsqCli.RunUnixCmd(ConvertToAscii(sbCmd.ToString()), false, out string? _, out szError);
        }
        else
        {
           _adxAdmDbAdxInstall.AdxSadfsqCli.RunCmd(sbCmd.ToString(), out string? _, out szError);
        }

        // The step fails only when the error text holds both "cannot create directory" and
        // "Permission denied", ignoring case. Any other error text lets the upload go on.
        if (!string.IsNullOrEmpty(szError) && szError.IndexOf("cannot create directory", StringComparison.CurrentCultureIgnoreCase) >= 0 && szError.IndexOf("Permission denied", StringComparison.CurrentCultureIgnoreCase) >= 0)
        {
            string strMessage = "Please check read/write permissions granted to user " + this._adxSolution.DefaultMainRuntimeComponent.GetStringValue("runtime.login.adxserviceusr") + " on parent folder " + _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.dbdirtra").InnerText + ", ..";
            _adxAdmDbAdxInstall?.Close();
            TraceHelper.Error("Error while creating scripts directories. " + strMessage + " : " + szError);
            return "ko";
        }
        // Upload folder is the Oracle script folder, or the SQL script folder for the SQL Server,
        // Azure pool and PostgreSQL types. For any other type it stays null, and the paths start
        // with the separator.
        string scriptDir = null;
        switch (_adxSolution.ComponentDatabase.Type?.ToUpper())
        {
            case "ORACLE":
                scriptDir = _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirscr").InnerText;
                break;
            case "AZUREPOOL":
            case "SQLSERVER":
            case "POSTGRESQL":
                scriptDir = _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqldirscr").InnerText;
                break;
        }

        // Uploads every cached script in key order. The first failed PutFile closes the connection
        // and returns ko, so later files are not sent.
        foreach (string key in _tblFileCache.Keys)
        {
            string pwFilePath = scriptDir + pathSeparator + key;
            TraceHelper.Info(_txtHelper.GetText("msgDBFilePut") + " - " + pwFilePath);
            if ((putResponse = _adxAdmDbAdxInstall.AdxSadfsqCli.PutFile(pwFilePath, _tblFileCache[key])) !=
                AdxServer.CST_RESPONSE_OK)
            {
                _adxAdmDbAdxInstall.Close();
                TraceHelper.Error(_txtHelper.GetText("errDBFilePut") + " - " + pwFilePath);
                TraceHelper.Error(putResponse);
                return "ko";
            }
        }

        TraceHelper.Info(_txtHelper.GetText("msgEndDBFilePut"));
        return "ok";
    }

    //------------------------------------------------------------------------------
    public string VerifDatabase()
    {
        string response;
        // Opens or reuses the database server connection before any check; its failure response is
        // returned as is.
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        TraceHelper.Info(_txtHelper.GetText("msgBeginVerifDB"));
        string szDbHome = _xmlComposantdatabase.SelectSingleNode("/module/database.software.dbhome").InnerText;
        // Separator follows the database platform; it is passed on so the Oracle check builds host
        // paths and chooses its shell syntax.
        string platFormSep = _adxSolution.ComponentDatabase.GetStringValue("component.database.platform") ==
                             BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX
            ? BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX_SEP
            : BeldeLix.Console.Resources.Configuration.ConfigCST.CST_WIN32_SEP;
        // Type is matched exactly as stored here. A type with no case skips the check and returns
        // ok.
        switch (_adxSolution.ComponentDatabase.Type)
        {
            case "ORACLE":
                if ((response = VerifDatabaseOracle(platFormSep, szDbHome)) != "ok")
                    return response;
                break;
            case "AZUREPOOL":
            case "SQLSERVER":
                // The database name comes from sqlbase; a missing node passes null to the online
                // check.
                XmlNode sqlBaseNode =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqlbase");
                string sqlServerBase = sqlBaseNode == null ? null : sqlBaseNode.InnerText;
                if ((response = VerifSqlServerDatabaseOnline(sqlServerBase)) != "ok")
                    return response;
                break;
            case "POSTGRESQL":
                XmlNode pgBaseNode =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqlbase");
                string postgreSqlBase = pgBaseNode == null ? null : pgBaseNode.InnerText;
                if ((response = VerifAuroraPostgreSqlOnline(postgreSqlBase)) != "ok")
                    return response;
                break;
        }

        TraceHelper.Info(_txtHelper.GetText("msgEndVerifDB"));
        return "ok";
    }

    /// <summary>
    /// Checks the Oracle instance by running SQL*Plus on the database server with a temporary
    /// script that queries v$instance. It then looks for an output line that starts with the SID
    /// and holds both OPEN and ACTIVE.
    /// </summary>
    private string VerifDatabaseOracle(string platFormSep, string szDbHome)
    {
        string szOrasid = _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.orasid").InnerText;
        string strScriptFilePath = _adxAdmDbAdxInstall.AdxSadfsqCli.AdxDirTmp + platFormSep + "exit.sql";
        string strProgramFilePath = szDbHome + platFormSep + "bin" + platFormSep + "sqlplus";
        string sqlSystemLogin =
            _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlsystemlogin")?.InnerText;
        // Defaults to the system account when no system login is configured.
        sqlSystemLogin = String.IsNullOrEmpty(sqlSystemLogin) ? "system" : sqlSystemLogin;
        string szCmd;
        string systemPwd = AdxServer.DecryptPasswd(_xmlComposantdatabase
            .SelectSingleNode("/module/database.software.sqlsystempwd").InnerText);
        // Windows uses set and CRLF, other platforms use export and LF. On Windows, sqlplus gets
        // the .exe suffix, so the existence check below finds it.
        if (platFormSep == BeldeLix.Console.Resources.Configuration.ConfigCST.CST_WIN32_SEP)
        {
            strProgramFilePath += ".exe";
            szCmd = "set ORACLE_SID=" + szOrasid + "\r\n";
            szCmd = szCmd + "set ORACLE_HOME=" + szDbHome + "\r\n";
            szCmd = szCmd + strProgramFilePath + " -L " + sqlSystemLogin + "/" + systemPwd + " @" + strScriptFilePath + "\r\n";
        }
        else
        {
            szCmd = "export ORACLE_SID=" + szOrasid + ";\n";
            szCmd = szCmd + "export ORACLE_HOME=" + szDbHome + ";\n";
            szCmd = szCmd + strProgramFilePath + " -L " + sqlSystemLogin + "/" + systemPwd + " @" +
                    strScriptFilePath +
                    "\n";
        }

        string response;
        if ((response = _adxAdmDbAdxInstall.AdxSadfsqCli.IsFileExist(strProgramFilePath)) != AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Error(_txtHelper.GetText("errSqlPlusVerif"));
            TraceHelper.Error(strProgramFilePath);
            TraceHelper.Error(response);
            return "ko";
        }

        // The script widens the line size so instance name, status and database status stay on one
        // output line, which the line parser below relies on.
        if ((response = _adxAdmDbAdxInstall.AdxSadfsqCli.PutFile(strScriptFilePath, "set linesize 360\r\nselect instance_name, status, database_status from v$instance;\r\nexit")) !=
            AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBVerifFilePut"));
            TraceHelper.Error(response);
            return "ko";
        }

        // Command debug logging is off while the command carrying the password runs. The GDEBUG
        // trace below logs the command with the password replaced by <hidden>.
        _adxAdmDbAdxInstall.AdxSadfsqCli.LogCommandDebug = false;
        string szOut, szError;
        response = _adxAdmDbAdxInstall.AdxSadfsqCli.RunCmd(szCmd, out szOut, out szError);
        _adxAdmDbAdxInstall.AdxSadfsqCli.LogCommandDebug = true;
        if (BeldeLix.Console.Resources.Configuration.Config.GDEBUG)
            TraceHelper.Debug("Command:\n" + szCmd.Replace(systemPwd, "<hidden>"));
        // Any error text fails the check, even when the run itself reported OK.
        if (response != AdxServer.CST_RESPONSE_OK || szError != "")
        {
            TraceHelper.Error(_txtHelper.GetText("errDBVerifFile"));
            TraceHelper.Error(response);
            TraceHelper.Error(szError);
            return "ko";
        }

        // The temporary script is deleted only on this path; the failures above return before
        // reaching it.
        _adxAdmDbAdxInstall.AdxSadfsqCli.DelFile(strScriptFilePath);
        bool found = false;
        using (StringReader stringReader = new StringReader(szOut))
        {
            string str;
            while ((str = stringReader.ReadLine()) != null)
            {
                // The line start is compared case-insensitively, but OPEN and ACTIVE are matched
                // as written. For example, with SID X3, the line "x3 OPEN ACTIVE" passes and "X3
                // MOUNTED ACTIVE" returns ko.
                if (str.Trim().ToUpper().StartsWith(szOrasid.ToUpper()))
                {
                    found = true;
                    if (str.IndexOf("OPEN") < 0 || str.IndexOf("ACTIVE") < 0)
                    {
                        TraceHelper.Error(_txtHelper.GetText("errDBVerif"));
                        TraceHelper.Error(str);
                        return "ko";
                    }

                    TraceHelper.Info(_txtHelper.GetText("msgDBVerifOk"));
                    TraceHelper.Info(str);
                }
            }
        }

        // No line starting with the SID means the instance was not listed; the whole output is
        // logged.
        if (!found)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBVerif"));
            TraceHelper.Error(szOut);
            return "ko";
        }

        return "ok";
    }

    //------------------------------------------------------------------------------
    public virtual string VerifOracleNTS()
    {
        TraceHelper.Info(_txtHelper.GetText("msgBeginNTSVerif"));
        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        string szDbHome = _xmlComposantdatabase.SelectSingleNode("/module/database.software.dbhome").InnerText;
        string result = "ok";
        // Reads sqlnet.ora under <dbhome>/network/admin on the database server. A missing file
        // passes without a check, and an unreadable one gives warn.
        string strFilePath = szDbHome + _adxAdmDbAdxInstall.PfSeparator + "network" + _adxAdmDbAdxInstall.PfSeparator +
                             "admin" + _adxAdmDbAdxInstall.PfSeparator + "sqlnet.ora";
        if (_adxAdmDbAdxInstall.AdxSadfsqCli.IsFileExist(strFilePath) == AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Info(_txtHelper.GetText("msgSqlNetOraFound") + " - " + strFilePath);
            byte[] fileContent;
            if ((response = _adxAdmDbAdxInstall.AdxSadfsqCli.GetFile(strFilePath, out fileContent)) !=
                AdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Warning(_txtHelper.GetText("wngSqlNetOraVerif"));
                TraceHelper.Warning(response);
                result = "warn";
            }
            else
            {
                using (StreamReader streamReader = new StreamReader(new MemoryStream(fileContent)))
                {
                    // The Peek-based loop reads every line; lines that start with # after trimming
                    // are comments and are skipped.
                    while (streamReader.Peek() >= 0)
                    {
                        string text = streamReader.ReadLine().Trim();
                        if (!text.StartsWith("#"))
                        {
                            // Case-sensitive match. For example, "SQLNET.AUTHENTICATION_SERVICES =
                            // (NTS)" returns ko and adds a hint to use (NONE), while "= (NONE)"
                            // passes.
                            if (text.IndexOf("SQLNET.AUTHENTICATION_SERVICES") != -1 && text.IndexOf("NONE") == -1)
                            {
                                TraceHelper.Error(_txtHelper.GetText("errSqlNetOraVerif"));
                                TraceHelper.Error(text);
                                if (text.IndexOf("NTS") >= 0)
                                {
                                    string strMessage =
                                        "This error is due to parameters to be modified and added in the ‘SQLNET.ORA’ file." +
                                        BeldeLix.Console.Resources.Configuration.Config.LocalPlatformBr;
                                    string str = strMessage + "The following parameters should read in this file as follows:" +
                                                 BeldeLix.Console.Resources.Configuration.Config.LocalPlatformBr;
                                    strMessage = str + "SQLNET.AUTHENTICATION_SERVICES = (NONE)" +
                                                 BeldeLix.Console.Resources.Configuration.Config.LocalPlatformBr;
                                    TraceHelper.Warning(strMessage);
                                }

                                return "ko";
                            }

                            // A line reporting that shutdown is in progress also returns ko.
                            if (text.IndexOf("shutdown in progress - connection is not permitted",
                                    StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                TraceHelper.Error("There something wrong on your Oracle Server");
                                TraceHelper.Error(text);
                                return "ko";
                            }

                            // The shared-memory message is only logged; scanning continues and the
                            // result is unchanged.
                            if (text.IndexOf("shared memory realm does not exist",
                                    StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                TraceHelper.Error("Please, increase 'memory_target' in initORASID.ora");
                                TraceHelper.Error(text);
                            }
                        }
                    }
                }

                TraceHelper.Info(_txtHelper.GetText("msgEndSqlNetOraVerif"));
            }
        }

        TraceHelper.Info(_txtHelper.GetText("msgEndNTSVerif"));
        return result;
    }

    //------------------------------------------------------------------------------
    public string VerifyOracleDBA()
    {
        TraceHelper.Info(_txtHelper.GetText("msgBeginDBAVerif"));
        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        // The platform of the connected AdxAdmin decides the check: a SYSDBA login on UNIX, or a
        // group listing on Windows.
        response = _adxAdmDbAdxInstall.AdxSadfsqCli.Platform ==
                   BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX
            ? VerifyOracleDBAUnix()
            : VerifyOracleDBAWindows();
        TraceHelper.Info(_txtHelper.GetText("msgEndDBAVerif"));
        return response;
    }

    /// <summary>
    /// Tries a SYSDBA login through sqlplus with operating-system authentication ("/ AS SYSDBA")
    /// and a script that only exits.
    /// </summary>
    private string VerifyOracleDBAUnix()
    {
        string szDbHome = _xmlComposantdatabase.SelectSingleNode("/module/database.software.dbhome").InnerText;
        string szOrasid = _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.orasid").InnerText;
        string strScriptFilePath = _adxAdmDbAdxInstall.AdxSadfsqCli.AdxDirTmp + "/" +
                                   "exit.sql";
        string strProgramFilePath = szDbHome + "/" +
                                    "bin" + "/" + "sqlplus";
        // Commands are joined with semicolons on one line, and paths use /, since this branch
        // serves UNIX hosts.
        string szCmd = "export ORACLE_SID=" + szOrasid + ";";
        szCmd = szCmd + "export ORACLE_HOME=" + szDbHome + ";";
        szCmd = szCmd + strProgramFilePath + " -L \"/ AS SYSDBA\"  @" + strScriptFilePath;
        string response;
        if ((response = _adxAdmDbAdxInstall.AdxSadfsqCli.IsFileExist(strProgramFilePath)) != AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Error(_txtHelper.GetText("errSqlPlusVerif"));
            TraceHelper.Error(strProgramFilePath);
            TraceHelper.Error(response);
            return "ko";
        }

        if ((response = _adxAdmDbAdxInstall.AdxSadfsqCli.PutFile(strScriptFilePath, "exit")) != AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBAVerif"));
            TraceHelper.Error(response);
            return "ko";
        }

        string szOut;
        string szError;
        if ((response = _adxAdmDbAdxInstall.AdxSadfsqCli.RunCmd(szCmd, out szOut, out szError)) != AdxServer.CST_RESPONSE_OK ||
            szError != "")
        {
            TraceHelper.Error(_txtHelper.GetText("errDBAVerif"));
            TraceHelper.Error(response);
            TraceHelper.Error(szError);
            return "ko";
        }

        // Every line with an ORA- code is logged and sets ko, but scanning goes on so all errors
        // appear. A logon denied message adds a hint about the DBA group.
        _adxAdmDbAdxInstall.AdxSadfsqCli.DelFile(strScriptFilePath);
        response = "ok";
        using (StringReader stringReader = new StringReader(szOut))
        {
            string str;
            while ((str = stringReader.ReadLine()) != null)
            {
                if (str.IndexOf("ORA-") != -1)
                {
                    TraceHelper.Error(_txtHelper.GetText("errDBAVerif"));
                    TraceHelper.Error(str);
                    if (str.IndexOf("logon denied") >= 0)
                    {
                        TraceHelper.Warning(
                            "It seems that AdxAdmin user is not in DBA group. Command failed: " + szCmd);
                    }

                    response = "ko";
                }
            }
        }

        return response;
    }

    /// <summary>
    /// Lists the members of the ORA_DBA local group and looks for the AdxAdmin user among them.
    /// </summary>
    private string VerifyOracleDBAWindows()
    {
        string szCmd = "NET LOCALGROUP ORA_DBA";
        string response;
        string szOut;
        string szError;
        if ((response = _adxAdmDbAdxInstall.AdxSadfsqCli.RunCmd(szCmd, out szOut, out szError)) != AdxServer.CST_RESPONSE_OK ||
            szError != "")
        {
            TraceHelper.Error(_txtHelper.GetText("errDBAVerif"));
            TraceHelper.Error(response);
            TraceHelper.Error(szError);
            return "ko";
        }

        TraceHelper.Info(_txtHelper.GetText("msgDBAGrpList"));
        bool found = false;
        using (StringReader stringReader = new StringReader(szOut))
        {
            string str;
            while ((str = stringReader.ReadLine()) != null)
            {
                // A line matches when it equals the user name after trimming both, ignoring case;
                // for example, "  adxadmin " matches the user ADXADMIN.
                if (string.Compare(str.Trim(), _adxAdmDbAdxInstall.GetUser().Trim(), true) == 0)
                {
                    TraceHelper.Info(_txtHelper.GetText("msgDBAFound"));
                    TraceHelper.Info(str);
                    found = true;
                }
            }
        }

        if (!found)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBANotFound"));
            return "ko";
        }

        return "ok";
    }

    //------------------------------------------------------------------------------
    public string VerifOracleDBS()
    {
        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        string szDbHome = _xmlComposantdatabase.SelectSingleNode("/module/database.software.dbhome").InnerText;
        // Probes write access to <dbhome>/dbs by writing dbstest.txt and then deleting it. A
        // failed write only warns, and the method returns ok once connected.
        string strFilePath = szDbHome + _adxAdmDbAdxInstall.PfSeparator + "dbs" + _adxAdmDbAdxInstall.PfSeparator +
                             "dbstest.txt";
        TraceHelper.Info(_txtHelper.GetText("msgBeginDBSVerif") + " - " + szDbHome + _adxAdmDbAdxInstall.PfSeparator +
                         "dbs");
        response = _adxAdmDbAdxInstall.AdxSadfsqCli.PutFile(strFilePath, "dbstest");
        if (response != AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Warning(_txtHelper.GetText("wngDBSVerif"));
            TraceHelper.Warning(response);
        }

        _adxAdmDbAdxInstall.AdxSadfsqCli.DelFile(strFilePath);
        TraceHelper.Info(_txtHelper.GetText("msgEndDBSVerif"));
        return "ok";
    }

    public string VerifSqlServerDatabaseOnline(string database)
    {
        // Runs sqlcmd on the database server to read a database's status through
        // databasepropertyex. It needs an output line that starts with the database name and holds
        // ONLINE.
        SolutionHelper solutionHelper = new SolutionHelper(this._adxSolution, (XmlDocument)null, this._cfgConfig);

        TraceHelper.Info(_txtHelper.GetText("msgBeginSAVerif") + " " + solutionHelper.GetSqlServerLogin());

        // Check compliancy
        solutionHelper.DiagnoseErrorCompliancy(TraceHelper);

        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;

        string servername = _xmlComposantdatabase
            .SelectSingleNode("/module/component.database.servername").InnerText;
        string sqlInstanceFullname = servername;
        // A missing instance node counts as the default instance MSSQLSERVER, which is addressed
        // by the bare server name. Any other name gives server\instance; for example, db01 and X3
        // give db01\X3.
        string instanceName = _xmlComposantdatabase
            .SelectSingleNode("/module/database.lornetro.sqlinstance")?.InnerText.Trim() ?? "MSSQLSERVER";
        if (instanceName != null && !instanceName.Equals("MSSQLSERVER"))
            sqlInstanceFullname = servername + @"\" + instanceName;
        string cmd = string.Empty;
        string password = SolutionHelper.GetSqlServerPassword(this._xmlComposantdatabase);
        if (_adxAdmDbAdxInstall.AdxSadfsqCli.Platform != ConfigCST.CST_UNIX)
        {
            // On Windows, the batch turns echo off and switches the console to code page 65001, so
            // the output holds only the query result, in UTF-8.
            cmd = "@echo off\r\n";
            cmd += "chcp 65001>nul\r\n";
        }

        // Single quotes are doubled for the SQL string literal; for example, O'Hara becomes
        // O''Hara.
        string sqlDatabase = database?.Replace("'", "''");
        cmd = cmd + "\"" + solutionHelper.GetSqlCmdPath(this._xmlComposantdatabase) + "\" -S " +
             sqlInstanceFullname + " -U " +
              SolutionHelper.GetSqlServerLogin(this._xmlComposantdatabase) +
              " -Q ";
        // The query selects the name and its trimmed status, so an online database prints a line
        // such as "master ONLINE".
        cmd += "\"select '" + sqlDatabase + "' , rtrim (ltrim (cast (databasepropertyex ('" +
               sqlDatabase + "','status') as varchar)))\" -P \"" + password + "\"";
        this._adxAdmDbAdxInstall.AdxSadfsqCli.LogCommandDebug = false;
        string szOut;
        string szError;
        string runResponse = this._adxAdmDbAdxInstall.AdxSadfsqCli.RunCmd(cmd, out szOut, out szError);
        this._adxAdmDbAdxInstall.AdxSadfsqCli.LogCommandDebug = true;
        if (BeldeLix.Console.Resources.Configuration.Config.GDEBUG)
            this.TraceHelper.Debug("Command:\n" + cmd.Replace(password, "<hidden>"));
        if (runResponse != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(szError))
        {
            this.TraceHelper.Error(this._txtHelper.GetText("errDBVerifFile"));
            this.TraceHelper.Error(runResponse);
            this.TraceHelper.Error(szError);
            // The password is hidden only when it is non-empty, because String.Replace throws on
            // an empty search string.
            string hiddenCmd = string.IsNullOrEmpty(password) ? cmd : cmd.Replace(password, "<hidden>");
            this.GetVerifSAFriendlyMessage(sqlInstanceFullname, instanceName, szError, hiddenCmd,
                solutionHelper.GetSqlCmdPath(this._xmlComposantdatabase));
            return "ko";
        }

        bool found = false;
        using (StringReader stringReader = new StringReader(szOut))
        {
            while (stringReader.Peek() >= 0)
            {
                string str = stringReader.ReadLine().Trim();
                // Each output line is also checked for the network-interface lookup error, which
                // adds a hint about the SQL Server Browser service.
                if (str?.ToUpper().IndexOf("SQL Server Network Interfaces: Error Locating".ToUpper()) >= 0)
                {
                    TraceHelper.Error("Please, check if Service \"SQL Service Browser\" is Started on the host \"" +
                                      servername + "\"");
                }

                // StartsWith here is case-sensitive, so the name passed in must match the case of
                // the output.
                if (str != null && str.StartsWith(database))
                {
                    found = true;
                    if (str.IndexOf("ONLINE", StringComparison.CurrentCultureIgnoreCase) < 0)
                    {
                        var msg = this._txtHelper.GetText("errDBMasterVerif", database);
                        this.TraceHelper.Error(msg);
                        this.TraceHelper.Error(str);
                        return "ko";
                    }

                    this.TraceHelper.Info(this._txtHelper.GetText("msgDBVerifOk"));
                    this.TraceHelper.Info(str);
                }
            }
        }

        // No line for the database means it was not reported; the full output is logged.
        if (!found)
        {
            this.TraceHelper.Error(this._txtHelper.GetText("errDBMasterVerif", database));
            this.TraceHelper.Error(szOut);
            return "ko";
        }

        this.TraceHelper.Info(this._txtHelper.GetText("msgEndSAVerif"));
        return "ok";
    }

    public string VerifAuroraPostgreSqlOnline(string database)
    {
        // Runs psql on the database server against the given database as the system login, and
        // needs the returned row to show ONLINE.
        SolutionHelper solutionHelper = new SolutionHelper(this._adxSolution, (XmlDocument)null, this._cfgConfig);

        // The database is checked by its administrator: the login of the solution is created by the scripts.
        string sqlSystemLogin =
            _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlsystemlogin")?.InnerText;
        // Defaults to postgres when no system login is set.
        sqlSystemLogin = String.IsNullOrEmpty(sqlSystemLogin) ? "postgres" : sqlSystemLogin;
        TraceHelper.Info(_txtHelper.GetText("msgBeginSAVerif") + " " + sqlSystemLogin);

        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;

        string servername = _xmlComposantdatabase
            .SelectSingleNode("/module/component.database.servername")?.InnerText;
        // The system password is decrypted from the module XML here for the psql call.
        string password = AdxServer.DecryptPasswd(_xmlComposantdatabase
            .SelectSingleNode("/module/database.software.sqlsystempwd")?.InnerText);
        string sqlPort = _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqlport")?.InnerText;
        string cmd = string.Empty;
        // The password reaches psql through PGPASSWORD: it is set in the batch on Windows, or
        // passed as a variable prefix on UNIX. On UNIX, each single quote is written as '\'' so
        // the shell keeps it literal; for example, pa'ss becomes 'pa'\''ss'.
        if (_adxAdmDbAdxInstall.AdxSadfsqCli.Platform != ConfigCST.CST_UNIX)
        {
            cmd = "@echo off\r\n";
            cmd += "chcp 65001>nul\r\n";
            cmd += "set \"PGPASSWORD=" + password + "\"\r\n";
        }
        else
        {
            cmd = "PGPASSWORD='" + password?.Replace("'", "'\\''") + "' ";
        }

        cmd = cmd + "\"" + solutionHelper.GetPSQLCmd(this._xmlComposantdatabase) + "\" -d " + database;
        cmd = cmd + " -U " + sqlSystemLogin;
        // The port is appended only when set; otherwise psql uses its own default.
        cmd = cmd + " -h " + servername + (string.IsNullOrEmpty(sqlPort) ? "" : " -p " + sqlPort);
        // With -t and -A, psql prints rows without headers and with | between columns. An open
        // database then prints a line like postgres|ONLINE, which starts with the database name as
        // the parser below requires.
        cmd = cmd + " -t -A -c \"SELECT datname, CASE WHEN datallowconn THEN 'ONLINE' ELSE 'OFFLINE' END FROM pg_database WHERE datname = current_database()\"";
        cmd += "\r\n";
        this._adxAdmDbAdxInstall.AdxSadfsqCli.LogCommandDebug = false;
        string szOut;
        string szError;
        string runResponse = this._adxAdmDbAdxInstall.AdxSadfsqCli.RunCmd(cmd, out szOut, out szError);
        this._adxAdmDbAdxInstall.AdxSadfsqCli.LogCommandDebug = true;
        if (BeldeLix.Console.Resources.Configuration.Config.GDEBUG)
            this.TraceHelper.Debug("Command:\n" + cmd.Replace(password, "<hidden>"));
        if (runResponse != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(szError))
        {
            this.TraceHelper.Error(this._txtHelper.GetText("errDBVerifFile"));
            this.TraceHelper.Error(runResponse);
            this.TraceHelper.Error(szError);
            return "ko";
        }

        bool found = false;
        using (StringReader stringReader = new StringReader(szOut))
        {
            while (stringReader.Peek() >= 0)
            {
                string str = stringReader.ReadLine().Trim();
                if (str != null && str.StartsWith(database))
                {
                    found = true;
                    if (str.IndexOf("ONLINE", StringComparison.CurrentCultureIgnoreCase) < 0)
                    {
                        this.TraceHelper.Error(this._txtHelper.GetText("errDBMasterVerif", database));
                        this.TraceHelper.Error(str);
                        return "ko";
                    }

                    this.TraceHelper.Info(this._txtHelper.GetText("msgDBVerifOk"));
                    this.TraceHelper.Info(str);
                }
            }
        }

        if (!found)
        {
            this.TraceHelper.Error(this._txtHelper.GetText("errDBMasterVerif", database));
            this.TraceHelper.Error(szOut);
            return "ko";
        }

        this.TraceHelper.Info(this._txtHelper.GetText("msgEndSAVerif"));
        return "ok";
    }

    /// <param name="SQLInstanceFullname">the SQLInstance name used to build sqlcmd parameter</param>
    /// <param name="instanceName">the InstanceName of the server</param>
    /// <param name="strErr">the err output of the sqlcmd command.</param>
    /// <param name="command">the full command launched. Used to build debug traces.</param>
    private void GetVerifSAFriendlyMessage(string SQLInstanceFullname, string instanceName,
        string strErr, string command, string sqlCmdPath)
    {
        // Turns known sqlcmd error texts into hints: a missing sqlcmd path, a network interface
        // error (with a Browser hint when an instance name is set), or a failed login. The login
        // hint names the user but never the password.
        if (strErr?.IndexOf("system cannot find the path") >= 0)
        {
            var msg = "Please, check the path '" + sqlCmdPath + "'";
            this.TraceHelper.Warning(msg);
        }
        if(strErr?.IndexOf("SQL Server Network Interfaces") >= 0)
        {
            var msg = "Please check in 'SqlServer Configuration Manager' if TCP/IP is enabled";
            if (!string.IsNullOrEmpty(instanceName))
                msg += " and Service 'SQL Server Browser' is started";
            this.TraceHelper.Error(msg);
        }
        else if (strErr?.IndexOf("Login failed for user") >= 0)
        {
            var msg = "Please check in the user '" +
                      SolutionHelper.GetSqlServerLogin(this._xmlComposantdatabase) +
                      "' and password (<hidden>) you entered on database " +
                      SQLInstanceFullname;
            this.TraceHelper.Error(msg);
        }

        if (BeldeLix.Console.Resources.Configuration.Config.GDEBUG)
            this.TraceHelper.Debug("VerifSA() An error occured while launched command: " + command);
    }
    //------------------------------------------------------------------------------
    public string RequirementVerification()
    {
        TraceHelper.Info(_txtHelper.GetText("msgBeginVerif"));
        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        // Starts as ko, so a database type with no case below returns ko.
        string str = "ko";
        switch (_adxSolution.ComponentDatabase.Type?.ToUpper())
        {
            case "ORACLE":
                // Oracle runs the NTS, DBA and dbs checks in order, stopping at the first ko. str
                // keeps a warn from the NTS check so it reaches Launch, which still runs the
                // scripts after a warn.
                if ((str = VerifOracleNTS()) == "ko")
                    return str;
                if ((response = VerifyOracleDBA()) == "ko")
                    return response;
                if (response == "warn")
                    str = response;
                if ((response = VerifOracleDBS()) == "ko")
                    return response;
                if (response == "warn")
                {
                    str = response;
                    break;
                }

                break;

            case "AZUREPOOL":
            case "SQLSERVER":
                // SQL Server and Azure pool check that master is online, and PostgreSQL checks
                // that postgres is.
                str = VerifSqlServerDatabaseOnline("master");
                break;

            case "POSTGRESQL":
                str = VerifAuroraPostgreSqlOnline("postgres");
                break;

            default:
                break;
        }
        TraceHelper.Info(_txtHelper.GetText("msgEndVerif"));
        return str;
    }

    //------------------------------------------------------------------------------
    public virtual string ExecuteFiles()
    {
        TraceHelper.Info(_txtHelper.GetText("msgBeginScrExec"));
        // The separator follows the database platform and also decides, below, how each script is
        // run.
        string platFormSeparator = _adxSolution.ComponentDatabase.GetStringValue("component.database.platform") ==
                                   BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX
            ? BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX_SEP
            : BeldeLix.Console.Resources.Configuration.ConfigCST.CST_WIN32_SEP;
        string szDir = null;
        switch (_adxSolution.ComponentDatabase.Type?.ToUpper())
        {
            case "ORACLE":
                XmlNode oraScriptDirNode =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.oradirscr");
                string oraDir;
                // A missing script-folder node leaves szDir null; null concatenates as empty, so
                // the script paths then begin with the separator.
                switch (oraScriptDirNode?.InnerText)
                {
                    case null:
                        oraDir = null;
                        break;
                    default:
                        oraDir = oraScriptDirNode.InnerText;
                        break;
                }

                szDir = oraDir;
                break;

            case "AZUREPOOL":
            case "SQLSERVER":
            case "POSTGRESQL":
                XmlNode sqlScriptDirNode =
                    _xmlComposantdatabase.SelectSingleNode("/module/database.lornetro.sqldirscr");
                string sqlDir;
                switch (sqlScriptDirNode == null ? (string)null : sqlScriptDirNode.InnerText)
                {
                    case null:
                        sqlDir = null;
                        break;
                    default:
                        sqlDir = sqlScriptDirNode.InnerText;
                        break;
                }

                szDir = sqlDir;
                break;

            default:
                break;
        }

        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        // Scripts can run long, so the client uses a long timeout for the loop, and the default is
        // restored after the last script.
        _adxAdmDbAdxInstall.AdxSadfsqCli.SetLongTimeout();
        AdxAdmFileHelper fileHelper = new AdxAdmFileHelper(this._adxAdmDbAdxInstall, this.TraceHelper);
        foreach (string shellFile in _lstStrShellFilesToExecute)
        {
            // Scripts run from the server-side folder that TransferFiles uploaded them to.
            string szFile = szDir + platFormSeparator + shellFile;
            string filePath = szFile;
            TraceHelper.Info(_txtHelper.GetText("msgScrExec") + " - " + szFile);
            string szOut;
            string szError;
            if (platFormSeparator == BeldeLix.Console.Resources.Configuration.ConfigCST.CST_UNIX_SEP)
            {
                // On UNIX, the script is made executable first, for example "chmod 755
                // /scr/create.sh; /scr/create.sh".
                filePath = "chmod 755 " + filePath + "; " + filePath;
                response = _adxAdmDbAdxInstall.AdxSadfsqCli.RunUnixCmd(filePath, false, out szOut,out szError);
            }
            else
            {
                response = _adxAdmDbAdxInstall.AdxSadfsqCli.RunCmd(filePath, out szOut, out szError);
            }

            // Any error text, even with an OK response, stops the loop and returns ko; the
            // remaining scripts are not run.
            if (response != AdxServer.CST_RESPONSE_OK || szError != string.Empty)
            {
                TraceHelper.Error(_txtHelper.GetText("errDBFileExec") + " - " + szFile);
                TraceHelper.Error(response);
                if (!string.IsNullOrEmpty(szOut))
                {
                    TraceHelper.Warning(szOut);
                }

                TraceHelper.Error(szError);

                return "ko";
            }

            // Each script's log is read from the trace folder under the script's base name; for
            // example, create.sh gives <dbdirtra>/create.log.
            string logFilePath = _adxSolution.ComponentDatabase.GetStringValue("database.lornetro.dbdirtra") +
                          platFormSeparator + Path.GetFileNameWithoutExtension(szFile) + ".log";
            // For Oracle, AnalyzeLogsShowWarning scans the log with the ORA-0 and O/S-Error
            // patterns, a list of specific ORA codes and the value 1. For SQL Server and
            // PostgreSQL, a non-zero count from ShowFileContains adds a warning. Log findings
            // never fail the step.
            switch (_adxSolution.ComponentDatabase.Type)
            {
                case "ORACLE":
                    fileHelper.AnalyzeLogsShowWarning(logFilePath,
                        new List<string> { "ORA-0", "O/S-Error" },
                        new List<string>
                        {
                            "ORA-00942",
                            "ORA-04043", "ORA-01432", "ORA-01434",
                            "ORA-01921", "ORA-02289", "ORA-04043",
                            "ORA-29807", "ORA-29833"
                        },
                        1);
                    break;
                case "AZUREPOOL":
                case "SQLSERVER":
                    if (fileHelper.ShowFileContains(logFilePath) > 0)
                    {
                        TraceHelper.Warning("Please see traces, file " + logFilePath + " above");
                    }

                    break;
                case "POSTGRESQL":
                    if (fileHelper.ShowFileContains(logFilePath) > 0)
                    {
                        TraceHelper.Warning("Please see traces, file " + logFilePath + " above");
                    }

                    break;
            }

            // Marks the finished script's step ok and moves on to the next step, so each script
            // shows its own progress.
            _lstStepState[_nCurrentStep] = "ok";
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();
        }

        _adxAdmDbAdxInstall.AdxSadfsqCli.SetDefaultTimeout();
        TraceHelper.Info(_txtHelper.GetText("msgEndScrExec"));
        return "ok";
    }

    //------------------------------------------------------------------------------
    public virtual string UpdateAdxInstalls()
    {
        TraceHelper.Info(_txtHelper.GetText("msgBeginAdxInsUpdate"));
        string response;
        if ((response = ConnectDbAdxAdmin()) != "ok")
            return response;
        CAdxInstall adxIns;
        // Reads the AdxInstall record from the database server; a failed read returns ko before
        // anything changes.
        if ((response = _adxAdmDbAdxInstall.GetAdxInstall(out adxIns)) != AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBGetAdxInstall"));
            TraceHelper.Error(response);
            return "ko";
        }

        IAdxComponent comp = null;
        // Looks for the component whose name equals the module's name attribute and whose type
        // matches; if several match, the last one wins.
        foreach (IAdxComponent compdb in adxIns.Components)
        {
            if (compdb.Name ==
                _xmlComposantdatabase.DocumentElement.Attributes["name"].InnerText &&
                compdb.Type == _adxSolution.ComponentDatabase.Type)
            {
                comp = compdb;
            }
        }

        if (comp == null)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBCompNotFound"));
            return "ko";
        }

        // Passwords are encrypted again and the status set to active before FromXml copies the
        // module XML into the component and the record is written back.
        UpdateDatabaseComponent();
        _xmlComposantdatabase.SelectSingleNode("/module/component.database.installstatus").InnerText =
            "active";
        comp.FromXml(_xmlComposantdatabase);
        if ((response = _adxAdmDbAdxInstall.SetAdxInstall(adxIns)) != AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBPutAdxInstall"));
            TraceHelper.Error(response);
            return "ko";
        }

        TraceHelper.Info(_txtHelper.GetText("msgEndAdxInsUpdate"));
        return "ok";
    }

    //------------------------------------------------------------------------------
    private void UpdateDatabaseComponent()
    {
        // Encrypts the password nodes that LoadParameters left in clear text. A value already
        // prefixed CRYPT: is kept, so a second run does not encrypt twice.
        string input;
        XmlNode xmlNode;
        switch (_adxSolution.ComponentDatabase.Type?.ToUpper())
        {
            case "ORACLE":
                input = _xmlComposantdatabase.SelectSingleNode("/module/database.software.orainternalpwd").InnerText;
                string str = _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlsystempwd").InnerText;
                if (!input.StartsWith("CRYPT:"))
                    _xmlComposantdatabase.SelectSingleNode("/module/database.software.orainternalpwd").InnerText =
                        AdxServer.CryptPasswd(input);
                if (!str.StartsWith("CRYPT:"))
                    _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlsystempwd").InnerText =
                        AdxServer.CryptPasswd(str);
                break;

            case "AZUREPOOL":
            case "SQLSERVER":
                if ((xmlNode = _xmlComposantdatabase.SelectSingleNode("/module/database.software.sqlinternalpwd")) !=
                    null)
                {
                    string input2 = xmlNode.InnerText;
                    if (!input2.StartsWith("CRYPT:"))
                        xmlNode.InnerText = AdxServer.CryptPasswd(input2);
                }

                break;

            case "POSTGRESQL":
                // The union XPath returns whichever of the two PostgreSQL password nodes exist;
                // absent ones are simply not visited.
                foreach (XmlNode pwdNode in _xmlComposantdatabase.SelectNodes(
                             "/module/database.software.sqlinternalpwd | /module/database.software.sqlsystempwd"))
                {
                    if (!pwdNode.InnerText.StartsWith("CRYPT:"))
                        pwdNode.InnerText = AdxServer.CryptPasswd(pwdNode.InnerText);
                }

                break;

            default:
                break;
        }
    }

    //------------------------------------------------------------------------------
    public virtual string UpdateSolution()
    {
        // Applies the same re-encryption and active status as UpdateAdxInstalls, but copies the
        // module XML into the solution's database component and saves it through the solution
        // controller.
        TraceHelper.Info(_txtHelper.GetText("msgBeginSolUpdate"));
        UpdateDatabaseComponent();
        _xmlComposantdatabase.SelectSingleNode("/module/component.database.installstatus").InnerText =
            "active";
        _adxSolution.ComponentDatabase.FromXml(_xmlComposantdatabase);
        string response = _solutionCtrl.SaveSolutionXmlAndJson(_adxSolution, _cfgConfig);
        if (response != AdxServer.CST_RESPONSE_OK)
        {
            TraceHelper.Error(_txtHelper.GetText("errDBPutSolution"));
            TraceHelper.Error(response);
            return "ko";
        }

        TraceHelper.Info(_txtHelper.GetText("msgEndSolUpdate"));
        return "ok";
    }

    public string ConnectAdxAdmin(string server, ref IAdxAdmin adxAdmDbAdxInstall)
    {
        // A non-null reference counts as already connected and returns ok without reconnecting.
        // Callers pass a variable by ref, so one connection is reused across steps.
        if (adxAdmDbAdxInstall != null)
            return "ok";
        IServer adxServer = ServerProvider.GetServer(server, _cfgConfig);
        string response;
        try
        {
            // Building the client can throw; the exception is caught and reported as ko.
            adxAdmDbAdxInstall = ClientBuilder.NewAdxAdmin(adxServer, _cfgConfig);
        }
        catch (Exception ex)
        {
            TraceHelper.Error(_txtHelper.GetText("errCantOpenServer"));
            TraceHelper.Error(ex);
            return "ko";
        }

        // A client that fails to connect is closed before ko is returned.
        if ((response = adxAdmDbAdxInstall.Connect()) != AdxServer.CST_RESPONSE_OK)
        {
            adxAdmDbAdxInstall.Close();
            TraceHelper.Error(_txtHelper.GetText("errCantOpenServer"));
            TraceHelper.Error(response);
            return "ko";
        }

        return "ok";
    }
    public string ConnectDbAdxAdmin()
    {
        // Connects to the server named in component.database.servername and keeps the connection
        // in the shared _adxAdmDbAdxInstall field.
        return ConnectAdxAdmin(
            _xmlComposantdatabase.SelectSingleNode("/module/component.database.servername").InnerText,
            ref _adxAdmDbAdxInstall);
    }

    public string ConnectRuntimeAdxAdmin(ref IAdxAdmin adxAdmDbAdxInstall)
    {
        // Connects to the main runtime's server; the connection goes into the caller's variable,
        // not into a field.
        return ConnectAdxAdmin(_adxSolution.DefaultMainRuntimeComponent.GetStringValue("component.runtime.servername"),
            ref adxAdmDbAdxInstall);
    }

    public virtual void CreateParameters()
    {
        // Builds CRLF-separated key=value lines: first four keys for install type, local script
        // folder, solution name and server, then one line per child of /module. For example,
        // <component.database.type>ORACLE</component.database.type> gives
        // component.database.type=ORACLE.
        StringBuilder sb = new StringBuilder();
        sb.Append(string.Format("software.lornetro.typeconfig={0}\r\n", (object)_installType));
        sb.Append("software.lornetro.localscrdir=" + _localScriptDir + "\r\n");
        sb.Append("software.lornetro.solutionname").Append("=").Append(_adxSolution.Name).Append("\r\n");
        sb.Append("software.lornetro.solutionsrv").Append("=").Append(_adxSolution.Server).Append("\r\n");
        foreach (XmlNode selectNode in _xmlComposantdatabase.SelectNodes("/module/*"))
            sb.Append(selectNode.LocalName + "=" + selectNode.InnerText + "\r\n");
        _strParameter = sb.ToString();
    }

    public virtual void CreateSteps()
    {
        // Labels must follow the order in which Launch runs the steps, since both index the arrays
        // through _nCurrentStep.
        List<string> tStepText = new List<string>();
        if (_installType != 2)
        {
            tStepText.Add(_txtHelper.GetText("lblStepDBParLoad"));
            tStepText.Add(_txtHelper.GetText("lblStepDBFilesGen"));
            tStepText.Add(_txtHelper.GetText("lblStepDBFilesPut"));
            if (bool.Parse(
                    _xmlComposantdatabase.SelectSingleNode("/module/component.database.manualconf").InnerText))
                tStepText.Add(_txtHelper.GetText("lblStepDBSolution"));
        }

        // Example: install type 3, automatic configuration and two scripts give nine steps: load,
        // generate, put, checks, the two script names, verify, AdxInstall and solution.
        if (_installType > 1)
        {
            tStepText.Add(_txtHelper.GetText("lblStepDBVerifs"));
            foreach (string str in _lstStrShellFilesToExecute)
                tStepText.Add(str);
            tStepText.Add(_txtHelper.GetText("lblStepDBVerif"));
            tStepText.Add(_txtHelper.GetText("lblStepDBAdxinstall"));
            tStepText.Add(_txtHelper.GetText("lblStepDBSolution"));
        }

        _lstStepText = tStepText.ToArray();
        // The state array has the same length as the labels, and every step starts as wait.
        _lstStepState = new string[tStepText.Count];
        for (int index = 0; index < tStepText.Count; ++index)
            _lstStepState[index] = "wait";
    }

    public void CreateFilesLists()
    {
        // Finds the template folder <resources>/scripts/<major version>/<database
        // type>/<dbver>/<platform> and lists the .xsl files in it.
        string platform = _adxSolution.ComponentDatabase.GetStringValue("component.database.platform");
        string szDictionaryFamily = _xmlComposantdatabase
            .SelectSingleNode("/module/database.software.dbver")?.InnerText?.Trim();
        SolutionHelper solutionHelper = new SolutionHelper(_adxSolution, null, _cfgConfig);

        string szScrDir = BeldeLix.Console.Resources.ResourceHelper.GetDefaultResourcesDirectory() + BeldeLix.Console.Resources.Configuration.Config.LocalPlatformSep + "scripts" +
                          Config.LocalPlatformSep;
        string parentFolder = szScrDir;
        // The major version comes from the database component, or from the main runtime from R091
        // on.
        string forMajorVersion = ParseHelper.GetMajorX3Version(_adxSolution.ComponentDatabase.Version);
        if (solutionHelper.RuntimeSuperiorOrEqualsToR091())
        {
            forMajorVersion = ParseHelper.GetMajorX3Version(_adxSolution.DefaultMainRuntimeComponent.Version);
        }
        szScrDir += forMajorVersion
                    + Config.LocalPlatformSep
                    + _adxSolution.ComponentDatabase.Type;


        // If no folder exists for that version, SolutionCtrl.BestDictionaryDir picks another
        // version folder. If that one has no folder for the type either, an ApplicationException
        // stops construction.
        if (!Directory.Exists(szScrDir))
        {
            DirectoryInfo dirinfoScrDir = SolutionCtrl.BestDictionaryDir(parentFolder, forMajorVersion);
            szScrDir = parentFolder + dirinfoScrDir.Name + Config.LocalPlatformSep +
                       _adxSolution.ComponentDatabase.Type;
            TraceHelper.Debug("Best Dictionary file found for version " + forMajorVersion + ": " + dirinfoScrDir.Name +
                              " (3/3) : " + szScrDir);
            if (!Directory.Exists(szScrDir))
            {
                TraceHelper.Error(string.Format(_txtHelper.GetText("Dictionary \"{0}\" does not exist !"), szScrDir));
                throw new ApplicationException(_txtHelper.GetText("errLoadDict") + "[" + szScrDir + "]");
            }

            TraceHelper.Debug("Dictionary used [" + szScrDir + "]. Component [" + _adxSolution.ComponentDatabase.Family + ", " + _adxSolution.ComponentDatabase.Type +"]" );
        }

        // dbver and platform select the subfolder; a null dbver adds an empty path segment.
        szScrDir = szScrDir + Config.LocalPlatformSep + szDictionaryFamily + Config.LocalPlatformSep + platform;
        DirectoryInfo directoryInfo = new DirectoryInfo(szScrDir);
        FileInfo[] fileInfoArray = directoryInfo.GetFiles("*.xsl");
        // An empty folder raises FileNotFoundException carrying the wildcard path.
        if (fileInfoArray.Length == 0)
        {
            string fullPath = szScrDir + Config.LocalPlatformSep + "*.xsl";
            throw new FileNotFoundException(_txtHelper.GetText("lblNoFiles") + " " + fullPath, fullPath);
        }

        // Sorted by output name, which is the file name without .xsl.
        SortedList sortedList = new SortedList();
        foreach (FileInfo fileInfo in fileInfoArray)
            sortedList.Add(fileInfo.Name.Substring(0, fileInfo.Name.Length - 4), fileInfo.FullName);
        List<string> stringList = new List<string>();
        foreach (string str in sortedList.Keys)
        {
            // Shell scripts are picked by suffix: .sh on UNIX, .cmd or .bat elsewhere. For
            // example, 02_run.sh.xsl counts on UNIX, while 02_run.sql.xsl never counts.
            if (platform == ConfigCST.CST_UNIX)
            {
                if (str.EndsWith(".sh"))
                    stringList.Add(str);
            }
            else if (str.EndsWith(".cmd") || str.EndsWith(".bat"))
                stringList.Add(str);
        }

        _lstStrShellFilesToExecute = stringList.ToArray();
        // Template paths keep the same sorted order as their names.
        _lstStrXslFiles = (string[])new ArrayList(sortedList.Values).ToArray(typeof(string));
    }

    //------------------------------------------------------------------------------
    public void CreateProgressFile()
    {
        // Rebuilds the whole progress document from the step arrays: a header with empty title and
        // endtime, then one step with task and status per entry.
        StringBuilder stringBuilder = new StringBuilder(
            "<progress><header><title/><endtime/></header>");
        for (int index = 0; index < _lstStepState.Length; ++index)
        {
            stringBuilder.Append("<step>");
            stringBuilder.Append("<task>" + _lstStepText[index] + "</task>");
            stringBuilder.Append("<status>" + _lstStepState[index] + "</status>");
            stringBuilder.Append("</step>");
        }

        stringBuilder.Append("</progress>");
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(stringBuilder.ToString());
        // XmlProgress is replaced, not edited, so any value set on the previous document is gone
        // after this call.
        XmlProgress = xmlDocument;
        OnProgressChanged(EventArgs.Empty);
    }

    //------------------------------------------------------------------------------
    public event EventHandler ProgressChanged;

    protected virtual void OnProgressChanged(EventArgs e)
    {
        // Raises ProgressChanged with this configurator as sender; with no handler attached,
        // nothing happens.
        this.ProgressChanged?.Invoke(this, e);
    }

    //------------------------------------------------------------------------------
    public XmlDocument XmlProgress { get; private set; }

    //-----------------------------------------------------
    public string ConfiguratorParameters => _strParameter;

    //------------------------------------------------------------------------------
    public IMonitoredTrace ConfiguratorTrace => TraceHelper;
    /// <summary>
    /// Trace that collects every message from the run; exposed as ConfiguratorTrace.
    /// </summary>
    protected MonitoredMemoryTrace TraceHelper { get; set; }

    public void LaunchConfigurator()
    {
        // Runs Launch on the caller's thread and returns when the run has ended.
        Launch();
    }
}
