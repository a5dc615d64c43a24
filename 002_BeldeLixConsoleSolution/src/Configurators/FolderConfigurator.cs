/*
 * Exports, imports, duplicates or re-keys a solution folder on remote hosts by generating shell,
 * batch, SQL and PowerShell scripts and running them through ISadFsq clients on the source or
 * destination server. A constructor fixes the mode in _typeConfig and builds the step captions,
 * their states and the progress XML. LaunchConfigurator then runs either LaunchFolderConfiguration
 * (password change) or Launch. Launch walks the steps in a fixed order: SVG folder, table list,
 * table data, sequences, srf files, optional database dump, then archive, transfer or copy, and
 * expand. It stops at the first step whose result is not "ok" (or "warn" for the archive steps).
 * Both clients are opened lazily, cached in fields, shared by every step and closed in the
 * launchers' finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections;
using System.IO;

using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Configuration;
using BeldeLix.Console.Traces;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Resources;
using static System.Math;
using BeldeLix.Console.Resources.Texts;

using static BeldeLix.Console.Resources.Configuration.ConfigCST;
using static BeldeLix.Console.Comm.Client.AdxServer;

namespace BeldeLix.Console.Solution.Configurators {
  /// <summary>
  /// FolderConfigurator
  /// </summary>
  public class FolderConfigurator : IAdxConfigurator {
    /// <summary>
    /// Source-host client. It stays null until SadfsqConnectSrc opens it; after that every step
    /// reuses it, and the finally block of Launch or LaunchFolderConfiguration closes it.
    /// </summary>
    private ISadFsq _sadfsqSolutionSrc;
    /// <summary>
    /// Destination-host client, opened on first use by SadfsqConnectDest. Only TransferFolder and
    /// the ArchiveExpand methods use it.
    /// </summary>
    private ISadFsq _sadfsqSolutionDest;
    /// <summary>
    /// Folder being processed. It is also the directory name under ConfigPath and the schema or
    /// owner name put into the generated SQL and dump commands.
    /// </summary>
    private readonly string _parameterFolderName;
    /// <summary>
    /// Full SVG path when the caller passed an absolute one, otherwise null. When it is set, the
    /// scripts get -FolderRootDirectory and CopyFolder leaves the SVG folder in place.
    /// </summary>
    private readonly string _SVGAbsPath;
    /// <summary>
    /// New folder password, used only in the password-change mode.
    /// </summary>
    private readonly string _parameterPwdFolder;
    /// <summary>
    /// SVG subfolder as a relative name. When the caller gave an absolute path, only its last
    /// segment is kept here; Launch joins it under the folder path.
    /// </summary>
    private readonly string _parameterSVGFolder;
    /// <summary>
    /// Historical folder. When it is non-empty, Launch runs every step a second time for this
    /// folder.
    /// </summary>
    private readonly string _parameterFolderHisto;
    /// <summary>
    /// SVG subfolder name used for the historical folder; the constructor sets it to the same value
    /// as _parameterSVGFolder.
    /// </summary>
    private readonly string _parameterSVGFolderHisto;
    /// <summary>
    /// Target name of the folder on import. ArchiveExpand and CopyFolder rename the folder to it
    /// when it differs from the source name.
    /// </summary>
    private readonly string _parameterNewFolder;
    /// <summary>
    /// Target name of the historical folder on import; it plays the same part as
    /// _parameterNewFolder.
    /// </summary>
    private readonly string _parameterNewFolderHisto;
    /// <summary>
    /// Native dump mode. It adds the database export step (CreateSteps and Launch agree on this),
    /// adds database arguments to the PowerShell export, and stops the "echo 1" shortcut for
    /// sequences.
    /// </summary>
    private readonly bool _UseDbImport;
    /// <summary>
    /// When true, table data is not exported: the Unix script writes empty .dat files, and sequence
    /// files hold 1 unless native dump mode is on.
    /// </summary>
    private readonly bool _SVGNoData;
    /// <summary>
    /// Passed through unchanged to ExtractTables and its platform variants.
    /// </summary>
    private readonly bool _originalSize;
    /// <summary>
    /// Database admin password read from the database component. Every use goes through
    /// DecryptPasswd before it is put into a command.
    /// </summary>
    private readonly string _DBAdminPasswd;
    private readonly Config _cfgConfig;
    private readonly MonitoredMemoryTrace _traceHelper;
    private readonly IText _txtHelper;
    private readonly IAdxSolution _adxSolutionSrc;
    private readonly IAdxSolution _adxSolutionDest;
    /// <summary>
    /// Defaults to true; only the export constructor overwrites it. CreateSVG uses it to decide
    /// whether an existing SVG folder is removed and recreated.
    /// </summary>
    private readonly bool _deleteSvgFolder = true;
    /// <summary>
    /// Thread count given to the multi-thread PowerShell export. It is appended as -MaxThreads only
    /// when greater than zero.
    /// </summary>
    private int NumberOfThreads;

    /// <summary>
    /// Selects the multi-thread PowerShell scripts. It also makes ExportDatabaseDump skip the
    /// separate bcp export for SQL Server.
    /// </summary>
    private bool MultiThreadsMode;

    // To store the user selected folder configuration runtime.  Do not store the complete _adxSolutionSrc because it contains double link with its componants.
    private readonly System.Xml.XmlDocument DestXmlRuntimeComponant;
    /* -- TYPE_EXPORT -- */
    public const int CST_EXPORT_FOLDER = 1;
    /* -- TYPE_IMPORT -- */
    public const int CST_REMOTEIMPORT_OR_DUP_FOLDER = 2;
    /* -- TYPE_IMPORT -- */
    public const int CST_IMPORT_FOLDER = 3;
    /* -- TYPE_PASS -- */
    public const int CST_CHANGE_PASSWD_FOLDER = 5;
    /* -- TYPE_CONFIG -- */
    private readonly int _typeConfig = -1;
    /// <summary>
    /// Status of each step, kept in parallel with _lstStepText: "wait" at first, "run" while
    /// executing, then the step's own return value ("ok", "ko", "warn", or a response code).
    /// </summary>
    private string[] _lstStepState;
    /// <summary>
    /// Step captions shown in the progress XML; the index of each caption is the index Launch
    /// increments through.
    /// </summary>
    private string[] _lstStepText;
    /// <summary>
    /// Index of the running step. The launchers start it at -1 and pre-increment it, so a step's
    /// index depends on how many earlier steps actually started.
    /// </summary>
    private int _nCurrentStep;

    /// <summary>
    /// initialize FolderConfigurator (CST_CHANGE_PASSWD_FOLDER)
    /// </summary>
    public FolderConfigurator(IAdxSolution padxSol, XmlDocument selectedCompRuntime, string folderName, string pstrNewPwd, int actionConfig, Config pConfig) {
      // Password-change constructor. Source and destination point to the same solution, so
      // GetSrcRuntimePath and GetSrcRuntimeServerName read the selected runtime XML instead of the
      // solution's main runtime.
      _cfgConfig = pConfig;
      _txtHelper = ResourceHelper.GetText(_cfgConfig);
      _traceHelper = new MonitoredMemoryTrace();

      // The selected runtime XML drives path, server name and temp-dir lookups whenever source and
      // destination are the same object.
      DestXmlRuntimeComponant = selectedCompRuntime;

      _adxSolutionSrc = padxSol;
      _adxSolutionDest = padxSol;

      // The admin password key depends on the database type. Any other type leaves _DBAdminPasswd
      // null, and CreateParameters then writes an empty value.
      switch (padxSol.ComponentDatabase.Type?.ToUpper()) {
        case "ORACLE":
          _DBAdminPasswd = padxSol.ComponentDatabase.GetStringValue("database.software.sqlsystempwd");
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          _DBAdminPasswd = padxSol.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd");
          break;
      }

      // The SVG and historical fields stay null in this mode. String concatenation in
      // CreateParameters turns them into empty values.
      _parameterFolderName = folderName;
      _parameterPwdFolder = pstrNewPwd;
      _typeConfig = actionConfig;

      // Order matters: CreateSteps must fill both step arrays before CreateProgressFile reads
      // them.
      CreateParameters();
      CreateSteps();
      CreateProgressFile();
    }


    /// <summary>
    /// initialize FolderConfigurator (CST_IMPORT_FOLDER)
    /// </summary>
    public FolderConfigurator(IAdxSolution padxSolSrc, IAdxSolution padxSolDest, XmlDocument srcRuntime, int pstrConfig, bool pbUseImp, bool pbSVGNoData, bool compressData, string pstrFolder, string pstrFolderHisto, string pstrNewFolder, string pstrNewFolderHisto, string pstrSVG, bool deleteSvgFolder, bool multiThreadMode, int maxThreads, Config pConfig)
      : this(padxSolSrc, padxSolDest, srcRuntime, pstrConfig, pbUseImp, pbSVGNoData, compressData, pstrFolder, pstrFolderHisto, pstrSVG, deleteSvgFolder, multiThreadMode, maxThreads, pConfig) {

      // Import constructor. The chained export constructor has already built steps and progress
      // once, while these names were still null. Building them again puts _parameterNewFolder into
      // the "lblStepExplArch" caption.
      _parameterNewFolder = pstrNewFolder;
      _parameterNewFolderHisto = pstrNewFolderHisto;

      // Rebuilding replaces the whole step and status arrays, so all states go back to "wait". No
      // step has run yet at this point.
      CreateSteps();
      CreateProgressFile();
    }

    /// <summary>
    /// initialize FolderConfigurator (CST_EXPORT_FOLDER or CST_REMOTEIMPORT_OR_DUP_FOLDER)
    /// </summary>
    public FolderConfigurator(IAdxSolution padxSolSrc, IAdxSolution adxSolDest, XmlDocument selectedSrcRuntime, int actionConfig, bool useDbImp, bool SVGNoData, bool originalSize, string folderName, string folderHisto, string pstrSVG, bool deleteSvgFolder, bool multiThreadsMode, int maxThreads, Config pConfig) {
      // Export, duplication and chained import constructor. It is the only constructor that sets
      // the SVG, dump and threading options.
      _cfgConfig = pConfig;
      _txtHelper = ResourceHelper.GetText(_cfgConfig);
      _traceHelper = new MonitoredMemoryTrace();

      DestXmlRuntimeComponant = selectedSrcRuntime;

      _adxSolutionSrc = padxSolSrc;
      _adxSolutionDest = adxSolDest;

      _typeConfig = actionConfig;
      _UseDbImport = useDbImp;
      _SVGNoData = SVGNoData;
      _originalSize = originalSize;

      // Oracle uses the system password key; every other type, PostgreSQL included, uses the
      // internal password key. The comparison is case-sensitive, unlike the ToUpper switch in the
      // password constructor.
      if (padxSolSrc.ComponentDatabase.Type == "ORACLE") {
        _DBAdminPasswd = padxSolSrc.ComponentDatabase.GetStringValue("database.software.sqlsystempwd");
      } else {
        _DBAdminPasswd = padxSolSrc.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd");
      }
      _parameterFolderName = folderName;
      _parameterFolderHisto = folderHisto;
      // Both SVG names start as the given value. For an absolute path they are cut below to the
      // last segment: "/data/exp/SVGX" gives _SVGAbsPath "/data/exp/SVGX" and SVG folder names
      // "SVGX".
      _parameterSVGFolder = pstrSVG;
      _parameterSVGFolderHisto = pstrSVG;
      if (ParseHelper.IsAbsolutePath(pstrSVG)) {
        _SVGAbsPath = pstrSVG;
        _parameterSVGFolder = System.IO.Path.GetFileName(pstrSVG);
        _parameterSVGFolderHisto = System.IO.Path.GetFileName(pstrSVG);
      }
      // Threading options are stored as given; validation happens only where they are used, for
      // example the "> 0" test before -MaxThreads.
      _deleteSvgFolder = deleteSvgFolder;
      MultiThreadsMode = multiThreadsMode;
      NumberOfThreads = maxThreads;

      CreateParameters();
      CreateSteps();
      CreateProgressFile();
    }

    /// <summary>
    /// LaunchPreAction
    /// </summary>
    public bool LaunchPreAction(List<string> args) {
      // Has no pre-action work; it always reports success and ignores args.
      bool ret = true;

      return ret;
    }

    public void LaunchConfigurator() {
      // Only the password mode uses LaunchFolderConfiguration. Modes 1, 2 and 3 all go through
      // Launch, which branches on _typeConfig itself.
      if (_typeConfig == CST_CHANGE_PASSWD_FOLDER) {
        LaunchFolderConfiguration();
      } else {
        Launch();
      }
    }

    #region event

    /// <summary>
    /// ProgressChanged event handler
    /// </summary>
    public event EventHandler ProgressChanged;

    /// <summary>
    /// OnProgressChanged
    /// </summary>
    protected void OnProgressChanged(EventArgs e) {
      // The null-conditional call means no handler is needed. Every state change and the final
      // end-time update go through here.
      ProgressChanged?.Invoke(this, e);

    }

    #endregion

    #region implements IConfigurator

    /// <summary>
    /// IConfigurator.XmlProgress
    /// </summary>
    public XmlDocument XmlProgress { get; private set; }

    /// <summary>
    /// IConfigurator.ConfiguratorParameters
    /// </summary>
    public string ConfiguratorParameters { get; private set; }

    /// <summary>
    /// IConfigurator.ConfiguratorTrace
    /// </summary>
    public IMonitoredTrace ConfiguratorTrace {
      // Exposes the same trace object that every method writes to, so callers can read all
      // messages after or during a run.
      get { return _traceHelper; }
    }

    #endregion

    /// <summary>
    /// CreateProgressFile
    /// </summary>
    public void CreateProgressFile() {
      // The document has the shape progress/header(title, endtime) followed by one step(task,
      // status) per entry. Launch later fills /progress/header/endtime through SelectSingleNode.
      StringBuilder sbProgress = new StringBuilder("<progress><header><title/><endtime/></header>");
      // Loops over _lstStepState but indexes _lstStepText with the same i, so the two arrays must
      // have equal length; CreateSteps guarantees this.
      for (int i = 0; i < _lstStepState.Length; i++) {
        sbProgress.Append("<step>");
        sbProgress.Append("<task>" + _lstStepText[i] + "</task>");
        sbProgress.Append("<status>" + _lstStepState[i] + "</status>");
        sbProgress.Append("</step>");
      }
      sbProgress.Append("</progress>");

      var xmlDocument = new XmlDocument();

      // The XML is built as text and parsed here, so captions and statuses end up as element text.
      xmlDocument.LoadXml(sbProgress.ToString());

      // A new document replaces the previous one each time rather than editing it, so listeners
      // always see a complete snapshot.
      XmlProgress = xmlDocument;

      OnProgressChanged(EventArgs.Empty);
    }

    /// <summary>
    /// CreateParameters
    /// </summary>
    public void CreateParameters() {
      // Builds "key=value" lines separated by CRLF describing the run. Null values become empty
      // after the equals sign, and a boolean is written as True or False.
      StringBuilder sbParameters = new StringBuilder();
      // The mode number comes first, for example "software.lornetro.typeconfig=3" for an import.
      sbParameters.Append(string.Format("software.lornetro.typeconfig={0}{1}", _typeConfig, "\r\n"));
      sbParameters.Append("software.lornetro.solution.source.name=" + _adxSolutionSrc.Name + "\r\n");
      sbParameters.Append("software.lornetro.solution.source.server=" + _adxSolutionSrc.Server + "\r\n");
      // Reads ComponentApplication.Version on both solutions, so each must have an application
      // component or this throws inside the constructor.
      sbParameters.Append("software.lornetro.solution.source.version=" + _adxSolutionSrc.ComponentApplication.Version + "\r\n");
      sbParameters.Append("software.lornetro.solution.dest.name=" + _adxSolutionDest.Name + "\r\n");
      sbParameters.Append("software.lornetro.solution.dest.server=" + _adxSolutionDest.Server + "\r\n");
      sbParameters.Append("software.lornetro.solution.dest.version=" + _adxSolutionDest.ComponentApplication.Version + "\r\n");
      sbParameters.Append("software.lornetro.parameter.folder=" + _parameterFolderName + "\r\n");
      sbParameters.Append("software.lornetro.parameter.histo=" + _parameterFolderHisto + "\r\n");
      sbParameters.Append("software.lornetro.parameter.svg=" + _parameterSVGFolder + "\r\n");
      sbParameters.Append(string.Format("software.lornetro.paramter.useimp={0}{1}", _UseDbImport, "\r\n"));
      sbParameters.Append("software.lornetro.parameter.dbpass=" + _DBAdminPasswd + "\r\n");
      ConfiguratorParameters = sbParameters.ToString();
    }

    /// <summary>
    /// CreateSteps
    /// </summary>
    public void CreateSteps() {
      // Captions are built in the same order Launch runs the steps. Adding or removing a caption
      // here without matching Launch shifts every later status.
      List<string> lstSteps = new List<string>();

      // TYPE_EXPORT (1) or TYPE_DUPLICATION (2)
      if (_typeConfig == CST_EXPORT_FOLDER || _typeConfig == CST_REMOTEIMPORT_OR_DUP_FOLDER) {
        // Each caption starts with the localized "titExportDossiers" text and the folder name, for
        // example "<title> FOLD : <step text>".
        string strFirstPart = _txtHelper.GetText("titExportDossiers") + " " + _parameterFolderName + " : ";
        lstSteps.Add(strFirstPart + _txtHelper.GetText("lblStepCreSVG"));
        lstSteps.Add(strFirstPart + _txtHelper.GetText("lblStepGetTblLst"));
        lstSteps.Add(strFirstPart + _txtHelper.GetText("lblStepExportTables"));
        lstSteps.Add(strFirstPart + _txtHelper.GetText("lblStepExportSeq"));
        lstSteps.Add(strFirstPart + _txtHelper.GetText("lblStepExportSrf"));
        if (_UseDbImport) {
          // The database type is shown in brackets, for example " (ORACLE)". The null-conditional
          // leaves the brackets empty when the component has no type.
          lstSteps.Add(strFirstPart + _txtHelper.GetText("lblStepExportDB") + " (" + _adxSolutionSrc.ComponentDatabase?.Type + ")");
        }
      }
      // TYPE_IMPORT (3) or TYPE_DUPLICATION (2)
      if (_typeConfig == CST_REMOTEIMPORT_OR_DUP_FOLDER || _typeConfig == CST_IMPORT_FOLDER) {
        lstSteps.Add(_txtHelper.GetText("titExportDossiers") + " " + _parameterFolderName + " : " + _txtHelper.GetText("lblStepCreArch"));
        lstSteps.Add(_txtHelper.GetText("titExportDossiers") + " " + _parameterFolderName + " : " + _txtHelper.GetText("lblStepTranArch"));
        // The expand step names the target folder, which is why the import constructor rebuilds
        // the steps after setting _parameterNewFolder.
        lstSteps.Add(_txtHelper.GetText("titImpDossiers") + " " + _parameterNewFolder + " : " + _txtHelper.GetText("lblStepExplArch"));
      }

      // The password mode has exactly three steps, consumed in order by LaunchFolderConfiguration.
      if (_typeConfig == CST_CHANGE_PASSWD_FOLDER) {
        lstSteps.Add(_txtHelper.GetText("lblStepDBPwd"));
        lstSteps.Add(_txtHelper.GetText("lblStepAdxFile"));
        lstSteps.Add(_txtHelper.GetText("lblStepAdxFileBatch"));
      }

      _lstStepText = lstSteps.ToArray();

      // Every step starts as "wait"; the launchers move a step to "run" and then to its return
      // value.
      _lstStepState = new string[lstSteps.Count];
      for (int i = 0; i < lstSteps.Count; i++) {
        _lstStepState[i] = "wait";
      }
    }

    /// <summary>
    /// SadfsqConnectSrc
    /// </summary>
    /// <param name="psadfsqCli"></param>
    /// <returns></returns>
    private bool SadfsqConnectSrc(ref ISadFsq psadfsqCli) {
      // Opens or reuses the source client against the source runtime server.
      return SadfsqConnect(ref psadfsqCli, _adxSolutionSrc, false);
    }

    /// <summary>
    /// SadfsqConnectDest
    /// </summary>
    /// <param name="psadfsqCli"></param>
    /// <returns></returns>
    private bool SadfsqConnectDest(ref ISadFsq psadfsqCli) {
      // Passing true makes SadfsqConnect target the destination runtime server name.
      return SadfsqConnect(ref psadfsqCli, _adxSolutionDest, true);
    }


    /// <summary>
    /// SadfsqConnect
    /// </summary>
    /// <param name="sadfsqClient"></param>
    /// <returns></returns>
    private bool SadfsqConnect(ref ISadFsq sadfsqClient, IAdxSolution adxSolution, bool destination) {
      // An already-created client counts as connected, so the cached field is reused without
      // reconnecting. Callers pass the field by ref so it gets filled here.
      if (sadfsqClient != null)
        return true;


      string strRuntimeServerName = null;
      string strPort = null;

      // Retrieval of the componant
      if (adxSolution != null && adxSolution.Server != null) {
        try {


          // The source name is always computed first, and the destination name replaces it when
          // destination is true.
          strRuntimeServerName = GetSrcRuntimeServerName();
          if (destination) {
            strRuntimeServerName = GetDestRuntimeServerName();
          }
          IServer server = ServerProvider.GetServer(strRuntimeServerName, _cfgConfig);
          // The port is fetched before the client is built only so the error trace can show
          // "server:port".
          strPort = server.GetPort();
          sadfsqClient = ClientBuilder.NewSadfsq(server, _cfgConfig);
          // Opens an sadfs session if is not.
          if (sadfsqClient.Connect() != CST_RESPONSE_OK) {
            sadfsqClient = null;
            return false;
          }
        } catch (Exception ex) {
          // Any exception, including one from name lookup, is traced with the server and port
          // found so far and turned into false.
          _traceHelper.Error(_txtHelper.GetText("errCreateSadfq") + Config.LocalPlatformBr + "Server: " + strRuntimeServerName + ":" + strPort + Config.LocalPlatformBr + ex.Message);
          return false;
        }
      } else {
        return false;
      }

      return true;
    }


    /// <summary>
    /// SuperDeletefile
    /// </summary>
    /// <returns></returns>
    public string SuperDeletefile(string pstrFile, ISadFsq psadfsqCli) {
      // Returns OK when the file is already absent. Otherwise it deletes the file and checks
      // existence again: OK only if the file is really gone, NOK if it survived, or the raw delete
      // error.
      string strRetVal = psadfsqCli.IsFileExist(pstrFile);
      if (strRetVal == CST_RESPONSE_OK) {
        strRetVal = psadfsqCli.DelFile(pstrFile);
        if (strRetVal == CST_RESPONSE_OK) {
          strRetVal = psadfsqCli.IsFileExist(pstrFile);
          return (strRetVal != CST_RESPONSE_OK ? CST_RESPONSE_OK : CST_RESPONSE_NOK);
        } else
          return strRetVal;
      }
      return CST_RESPONSE_OK;
    }


    /// <summary>
    /// GetListTables
    /// </summary>
    public string GetListTables(string folderPath, List<string> tablesList, List<string> plstTablesView) {
      // Lists the *.fde and *.viw files under folderPath/FIL on the source host. Each name is
      // sorted into tablesList or plstTablesView, and "ok" or "ko" is returned.
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginLstTbl"));
      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        string strRetVal;
        // Temporary result file name: "tablesList", up to the first eight digits of a random
        // integer, then ".txt". For example 123456789 gives tablesList12345678.txt, placed in the
        // remote AdxDirTmp.
        string strFileName = Config.RANDOM_GENERATOR.Next().ToString();
        strFileName = "tablesList" + strFileName.Substring(0, Math.Min(strFileName.Length, 8)) + ".txt";
        string strFileRes = _sadfsqSolutionSrc.AdxDirTmp + _sadfsqSolutionSrc.PfSeparator + strFileName;
        string strCommand;
        // A leading "/" marks a Unix path. The Unix command changes into FIL and lists bare names,
        // while dir /b also prints bare names; ExtractFromList strips paths either way.
        if (folderPath.StartsWith("/", StringComparison.Ordinal)) {
          strCommand = "cd " + folderPath + "/FIL" + "\n";
          strCommand += "ls -1 *.fde > " + strFileRes;
        } else {
          strCommand = "dir /b " + folderPath + "\\FIL\\*.fde > " + strFileRes;
        }
        _traceHelper.Info(_txtHelper.GetText("msgLaunchLstTbl") + " - "  + folderPath);
        string strOut;
        string strErr;
        strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
        // Any text on stderr counts as failure even when the response is OK.
        if (strRetVal != CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr)) {
          _traceHelper.Error(_txtHelper.GetText("errLaunchLstTbl") + " - "  + folderPath + _sadfsqSolutionSrc.PfSeparator + "FIL" + _sadfsqSolutionSrc.PfSeparator + "*.fde" + Config.LocalPlatformBr + " " + strErr + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }
        _traceHelper.Info(_txtHelper.GetText("msgGetLstTbl") ?? "");
        // strFileName is reused as the out variable and now holds the file content, not a name.
        strRetVal = _sadfsqSolutionSrc.ReadFile(strFileRes, out strFileName);
        // The remote file is deleted whether or not the read succeeded, so no listing is left in
        // the temp directory.
        _sadfsqSolutionSrc.DelFile(strFileRes);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errGetLstTbl") + " - "  + strFileRes + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }

        List<string> lstsSqlTableNames = ExtractSqlTablesList(strFileName);

        // Find also VIEWS
        if (folderPath.StartsWith("/", StringComparison.Ordinal)) {
          strCommand = "ls -1 " + folderPath + "/FIL/*.viw > " + strFileRes;
        } else {
          strCommand = "dir /b " + folderPath + "\\FIL\\*.viw > " + strFileRes;
        }
        _sadfsqSolutionSrc.DelFile(strFileRes);
        _traceHelper.Info(_txtHelper.GetText("msgLaunchLstViw") + " - "+ folderPath);
        strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
        _traceHelper.Info(_txtHelper.GetText("msgGetLstViw") ?? "");
        strRetVal = _sadfsqSolutionSrc.ReadFile(strFileRes, out strFileName);
        _sadfsqSolutionSrc.DelFile(strFileRes);

        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errGetLstViw") + " - " + strFileRes + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }

        // View names come from the .viw files, for example "ABC.VIW" gives "ABC".
        List<string> lsViewNames = ExtractViewsTableList(strFileName);

        // Remove views TBALES
        foreach (string table in lstsSqlTableNames) {
          if (lsViewNames.Contains(table)) {
            plstTablesView.Add(table);
          } else {
            tablesList.Add(table);
          }
        }
        // The count traced is all .fde names, views included.
        _traceHelper.Info(String.Format(_txtHelper.GetText("msgLstTblFound"), lstsSqlTableNames.Count));
      }

      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info(_txtHelper.GetText("msgEndLstTbl") + "  (" + diffTime.ToString() + ")");
      return "ok";

    }

    // Extract what we are interested in .fde or .view  list.
    // Input:  fde list (multiline)
    // Output: list of tables.
    private List<string> ExtractSqlTablesList(string strFileLst) {
      // Table names are the uppercased .fde file names without extension.
      return ExtractFromList(strFileLst, ".FDE");
    }

    private List<string> ExtractViewsTableList(string strFileLst) {
      return ExtractFromList(strFileLst, ".VIW");
    }

    /// <summary>
    /// ExtractFromList
    /// </summary>
    /// <returns>List of tables names identified in the multiline_string</returns>
    private List<string> ExtractFromList(string strFileList, string filterExtension) {
      // Each trimmed, uppercased line ending with the extension yields one name; other lines are
      // traced at debug level and skipped.
      List<string> result = new List<string>();

      // Read lines
      using (StringReader itReader = new StringReader(strFileList)) {
        while (itReader.Peek() > 1) {
          // Uppercasing is why the filters are ".FDE" and ".VIW" and why all returned names are in
          // capitals.
          string lineOut = itReader.ReadLine().Trim().ToUpper();
          _traceHelper.Debug("Read line: " + lineOut);


          if (lineOut.EndsWith(filterExtension)) {
            string fileNameWithoutPath = null;
            // The path is cut at the last "/" if there is one, otherwise at the last "\". For
            // example "/sol/FOLD/FIL/abank.fde" gives "ABANK.FDE".
            if (lineOut.IndexOf("/") > -1) {
              fileNameWithoutPath = lineOut.Substring(lineOut.LastIndexOf("/") + 1);
            } else if (lineOut.IndexOf("\\") > -1) {
              fileNameWithoutPath = lineOut.Substring(lineOut.LastIndexOf("\\") + 1);
            } else {
              fileNameWithoutPath = lineOut;
            }
            // Cuts at the first occurrence of the extension; "ABANK.FDE" gives "ABANK".
            string tableName = fileNameWithoutPath.Substring(0, fileNameWithoutPath.IndexOf(filterExtension));
            result.Add(tableName);
            _traceHelper.Debug("Add " + filterExtension + " " + tableName);
          } else {
            _traceHelper.Debug("Ignoring line " + lineOut);
          }
        }
      }
      return result;
    }


    /// <summary>
    /// CreateSVG
    /// </summary>
    public string CreateSVG(string svgFolderFullPath, bool deleteSvgFolder) {
      // Prepares the SVG folder on the source host and returns "ok" or "ko".
      _traceHelper.Info(_txtHelper.GetText("msgBeginCreSVG"));
      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        string strCommand = "";
        string strRetVal = _sadfsqSolutionSrc.IsFileExist(svgFolderFullPath);

        // PATH not empty  and Server Exists
        if (strRetVal == CST_RESPONSE_OK & deleteSvgFolder) {
          _traceHelper.Info("Delete directory '" + svgFolderFullPath + "'");
          if (svgFolderFullPath.StartsWith("/", StringComparison.Ordinal)) {
            // The removal command is kept in strCommand so it runs in the same remote call as the
            // mkdir added below.
            strCommand = "rm -rf " + svgFolderFullPath + "\n";
          } else {
            strCommand = "rmdir /S /Q " + svgFolderFullPath + "\r\n";
          }
        } else if (strRetVal == CST_RESPONSE_OK && deleteSvgFolder == false) {
            _traceHelper.Info("Directory '" + svgFolderFullPath + "' exists, NOT deleted.");
        }
        // PATH is empty  OR  Server Does not exists
        if (strRetVal != CST_RESPONSE_OK || deleteSvgFolder) {
          strCommand += "mkdir " + svgFolderFullPath;
          _traceHelper.Info(_txtHelper.GetText("msgCreFold") + " " + svgFolderFullPath + " - " + _sadfsqSolutionSrc.GetHostName());
          string strOut;
          string strErr;
          string strCr;
          strCr = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
          // Any stderr text fails the step, including messages from a successful rmdir.
          if (strCr != CST_RESPONSE_OK || strErr != "") {
            _traceHelper.Error(_txtHelper.GetText("errCreFold") + " - " + svgFolderFullPath + Config.LocalPlatformBr + strErr + Config.LocalPlatformBr + strCr);
            return "ko";
          }
        }
      } else {
        return "ko";
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndCreSVG"));
      return "ok";
    }

    /// <summary>
    /// ExtractTables
    /// </summary>
    public string ExtractTables(string folderName, string folderPath, string folderPathSVG, List<string> plstTables, List<string> plstViews, bool pbSVGNoData, bool originalSize) {
      // Picks the extraction method from the folder path platform and returns that method's
      // result.
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginExtractTables") + " - " + folderName + " - " + _adxSolutionSrc?.ComponentDatabase.Type + " - " + (_UseDbImport ? "Native dump mode" : "Standard SVG mode"));

      _traceHelper.Debug(String.Format("ExtractTables - FolderName: {0}  FolderPath: {1}  SVG: {2} Tables: {3} Views: {4}  Mode: {5}   NoData: {6}  OriginalSize: {7}", folderName, folderPath, folderPathSVG, plstTables?.Count, plstViews?.Count, _UseDbImport ? "Native dump mode" : "Standard SVG mode", pbSVGNoData, originalSize));

      string strRetVal;
      // Unix folders use PowerShell only when the runtime is R095 or later and multi-thread mode
      // is on. Otherwise they use the generated shell script.
      if (folderPath.StartsWith("/", StringComparison.Ordinal)) {
        // (AWK for Powershell support added from KO 9.5.x)
        if (new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig).RuntimeSuperiorOrEqualsToR095() && MultiThreadsMode) {
          //  Unix Powershell Ascii version
          strRetVal = ExtractTablesPowerShell(folderName, folderPath, folderPathSVG, plstTables, plstViews, pbSVGNoData, originalSize);
        } else {
          //  Unix - ADX_CONSOLE_UTIL / adxmv+adxgz - AWK
          strRetVal = ExtractTablesUnix(folderName, folderPath, folderPathSVG, plstTables, plstViews, pbSVGNoData, originalSize);
        }
      } else {
        // Powershell - AWK
        strRetVal = ExtractTablesPowerShell(folderName, folderPath, folderPathSVG, plstTables, plstViews, pbSVGNoData, originalSize);
      }

      // The elapsed time is traced whatever the result.
      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info(_txtHelper.GetText("msgEndExtractTables") + "  (" + diffTime.ToString() + ")");

      return strRetVal;
    }

    private string ExtractTablesUnix(string folderName, string pstrFolderPath, string pstrFolderPathSVG, List<string> tableList, List<string> plstViews, bool pbSVGNoData, bool originalSize) {
      // Builds one sh script that exports every table with valfil and copies view definitions. It
      // runs the script on the source host with the long timeout.
      _traceHelper.Info(_txtHelper.GetText("msgBeginExtractTables") + " - " + folderName + " - Unix - " + _adxSolutionSrc?.ComponentDatabase.Type);

      string result = "ok";
      StringBuilder command = new StringBuilder();
      string pfSep = ConfigCST.CST_UNIX_SEP;
      // Verbose selects valfil's "-h" flag instead of "-s".
      bool verbose = SolutionHelper.ValfilVerbose();

      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {

        string solutionPath = GetSrcRuntimePath();

        // The shebang is needed because the script uses brace expansion.
        command.Append("#!/bin/sh\n"); // Since we are using brace expansion "{}", we need a proper shell.
        // Sourcing the runtime .profile puts valfil and the runtime variables on the path before
        // anything else runs.
        command.Append(". " + solutionPath + "/.profile\n");
        command.Append(" \n");

        command.Append("# Export " + folderName + " folder\n");
        command.Append("# Target directory: " + pstrFolderPathSVG + "\n");
        command.Append($"# {tableList.Count} table(s) to export\n");
        command.Append($"# {plstViews.Count} view(s) to export\n");

        command.Append(" \n");

        // Only printing files extensions, the others extensions are under the responsibility of the ETL to consume/upload them.
        string outputFile = ApplicationHelper.GetGroupName(tableList, 0) ?? "";
        command.Append($"output_file=\"{pstrFolderPathSVG}/{outputFile}.tra\"\n");
        // Truncates the combined log so lines from a previous run are not mixed in.
        command.Append($"> \"$output_file\"  # Empty the output file if it exists\n");
        command.Append("exit_code=0\n");

        // Table names are space-separated in one shell variable, so the loop relies on names
        // without spaces. Null entries become empty strings.
        string tables = String.Join(" ", tableList.Select(t => t ?? ""));
        command.Append($"TABLES=\"{tables}\"\n");
        command.Append("\n");
        // cache Cleanup
        command.Append("for TABLE in ${TABLES}\n");
        command.Append("do\n");
        // Removes cached files of each table for nine extensions, so no stale output from an
        // earlier export stays in the SVG folder.
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.cfg\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.cfg\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.dat\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.dat\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.fde\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.fde\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.ora\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.ora\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.seq\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.seq\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.srf\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.srf\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.sr_\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.sr_\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.ss7\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.ss7\" \n fi\n");
        command.Append($" if [ -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.viw\" ]\n then rm -f \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.viw\" \n fi\n");
        // The .cfg is copied only if it exists. The .srf is always copied, but as .sr_, so
        // CreateSrf can later rewrite it into the final .srf.
        command.Append($" if [ -f {pstrFolderPath}{pfSep}FIL{pfSep}${{TABLE}}.cfg ]\n then cp \"{pstrFolderPath}{pfSep}FIL{pfSep}${{TABLE}}.cfg\"  \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.cfg\"  \nfi\n");
        command.Append($" cp \"{pstrFolderPath}{pfSep}FIL{pfSep}${{TABLE}}.srf\"   \"{pstrFolderPathSVG}{pfSep}${{TABLE}}.sr_\" \n");
        // No-data mode creates an empty .dat instead of calling valfil.
        if (pbSVGNoData) {
          command.Append($" touch \"{pstrFolderPathSVG}/${{TABLE}}.dat\" \n");
        } else {
          // valfil writes each table's output and errors to its own SVG/<TABLE>.tra. The "-c -t2"
          // options and the dotted arguments are passed as they stand.
          command.Append($" valfil {(verbose ? "-h" : "-s")} -c -t2 {folderName} {folderName}.${{TABLE}} {folderName}.{pstrFolderPathSVG}/${{TABLE}}  >>  \"{pstrFolderPathSVG}/${{TABLE}}.tra\"  2>&1 \n");
        }
        command.Append("\n");
        // rc holds the status of the last command of the iteration, touch or valfil. A non-zero rc
        // is kept in exit_code and reported on stderr, which later makes the C# side fail.
        command.Append(" rc=$?\n");
        command.Append(" if [ $rc -ne 0 ]; then \n");
        command.Append("   exit_code=$rc\n");
        command.Append($"   echo \"An error occurred while exporting table ${{TABLE}} - folder {folderName}. Error code $exit_code \" >&2\n");
        command.Append(" fi\n");
        command.Append("done\n");
        command.Append("\n");


        // Output logs (To include them in the single log file (Traces, andstore it together with application logs))
        if (tableList.Count > 1) {
          command.Append("for TABLE in ${TABLES}\n");
          command.Append("do\n");
          command.Append($" tra_file=\"{pstrFolderPathSVG}/${{TABLE}}.tra\"\n");
          command.Append($" if [ -s \"$tra_file\" ] ; then\n");
          command.Append($"   echo \"# ${{TABLE}}.tra\" >> \"$output_file\"\n");
          command.Append($"   cat \"$tra_file\" >> \"$output_file\"\n");
          command.Append($"   echo \"\" >> \"$output_file\"\n");
          command.Append($" else\n");
          command.Append($"   rm -f \"$tra_file\"  > /dev/null 2>&1\n");
          command.Append($" fi\n");
          command.Append("done\n");

        }

        command.Append("# View logs\n");
        // Prints the combined log so its content comes back in the command's stdout.
        command.Append("cat ${output_file}\n");



        command.Append("\n");

        // Views
        string views = String.Join(" ", plstViews.Select(t => t ?? ""));
        command.Append($"VIEWS=\"{views}\"\n");
        command.Append("\n");
        command.Append("for VIEW in ${VIEWS}\n");
        command.Append("do\n");
        command.Append($" if [ -f {pstrFolderPath}{pfSep}FIL{pfSep}${{VIEW}}.cfg ]\n then cp \"{pstrFolderPath}{pfSep}FIL{pfSep}${{VIEW}}.cfg\"  \"{pstrFolderPathSVG}{pfSep}${{VIEW}}.cfg\" \n fi\n");
        command.Append($" cp \"{pstrFolderPath}{pfSep}FIL{pfSep}${{VIEW}}.fde\"   \"{pstrFolderPathSVG}{pfSep}${{VIEW}}.fde\" \n");
        command.Append($" cp \"{pstrFolderPath}{pfSep}FIL{pfSep}${{VIEW}}.srf\"   \"{pstrFolderPathSVG}{pfSep}${{VIEW}}.srf\" \n");
        command.Append($" cp \"{pstrFolderPath}{pfSep}FIL{pfSep}${{VIEW}}.viw\"   \"{pstrFolderPathSVG}{pfSep}${{VIEW}}.viw\" \n");
        command.Append("done\n");
        command.Append("\n");

        // The script exits with the last non-zero table status, so one failing table fails the
        // whole run after all tables were tried.
        command.Append("if [ \"$exit_code\" -ne 0 ]; then\n");
        command.Append($" echo \"An error occurred while exporting {folderName} folder (Error code $exit_code). Check the logs: ${{output_file}} \"  >&2 \n");
        command.Append(" exit $exit_code\n");
        command.Append("fi\n");


        string unixCommand = command.ToString();

        _traceHelper.Info($"Script generated, {tableList.Count} table(s) - {plstViews.Count} view(s) - (LibAdm.ExtractTablesUnix)");
        _traceHelper.Info("Executing script on '" + _sadfsqSolutionSrc.GetHostName() + "' to extract tables data");

        // The long timeout covers the whole export and is set back to the default right after the
        // call.
        _sadfsqSolutionSrc.SetLongTimeout();
        string out1;
        string out2;
        result = _sadfsqSolutionSrc.RunUnixCmd(unixCommand, false, out out1, out out2);
        _sadfsqSolutionSrc.SetDefaultTimeout();

        // Failure means a non-OK response or any stderr text. The script sends each table error to
        // stderr, so a single failed table is enough.
        if (result != CST_RESPONSE_OK || !string.IsNullOrEmpty(out2)) {
          _traceHelper.Error(_txtHelper.GetText("errExpTbl") + Config.LocalPlatformBr + result + Config.LocalPlatformBr + out2);
          if (!string.IsNullOrEmpty(out1)) {
            _traceHelper.Warning(out1);
          }
          // A "Sandbox management" message gets an extra hint that the SVG folder must be writable
          // in the runtime's configRuntime.json.
          if (!string.IsNullOrEmpty(out2) && out2.IndexOf("Sandbox management", StringComparison.InvariantCultureIgnoreCase) >= 0) {
            _traceHelper.Warning("Please, make sure you set the folder '" + pstrFolderPathSVG + "' as 'Writable' in Json file '" + GetSrcRuntimePath() + "\\cfg\\configRuntime.json', server " + _sadfsqSolutionSrc.GetHostName());
          }

          if (_adxSolutionSrc!=null && _adxSolutionSrc.ComponentDatabase.Type == "POSTGRESQL")
          {
            _traceHelper.Error("TODO: POSTGRESQL => We ignore the " + result + " on POSTGRESQL for the moment (ExtractTablesUnix)");
            return "ok";
          }
          return "ko";
        }
      } else {
        return "ko";
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndExtractTablesUx"));
      return "ok";
    }

    private string ExtractTablesPowerShell
    (string folderName, string folderPath, string folderPathSVG, List<string> lstTables, List<string> plstViews, bool pbSVGNoData, bool originalSize) {
      // Runs the PowerShell export scripts, copied from embedded resources into the SVG folder,
      // and returns "ok" or "ko".
      if (!SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        return "ko";
      }
      _traceHelper.Info(String.Format(_txtHelper.GetText("msgBeginExtractTablesWin"), folderName, folderPathSVG) + " - " + _sadfsqSolutionSrc.Platform + " " + (MultiThreadsMode ? $"- multi-threading mode - {NumberOfThreads} thread(s)" : ""));

      SolutionHelper solutionHelper = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);

      // multi-threading support added from KO 9.5.x
      string pfSep = _sadfsqSolutionSrc.PfSeparator;
      string strCommand;
      string strRetVal;
      string strErr;
      string ps1Support;
      string ps1Common;
      string ps1Mngr;
      string dbPassword = null;
      // Multi-thread mode uploads three scripts: a shared module, a per-table export script and
      // the manager that is executed. Any failed upload returns "ko" before anything runs.
      if (MultiThreadsMode) {
        ps1Common = "_common.ps1";
        string common = folderPathSVG + pfSep + ps1Common;
        //    Support multi-threading for 9.5.x+
        string commonContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + ps1Common);
        strRetVal = _sadfsqSolutionSrc.PutFile(common, commonContent);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errPutFile") + " - " + common + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }
        ps1Support = "_valfil.export.ps1";
        string strFileName = folderPathSVG + pfSep + ps1Support;
        string strValfilMgrContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + ps1Support);
        strRetVal = _sadfsqSolutionSrc.PutFile(strFileName, strValfilMgrContent);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errPutFile") + " - " + strFileName + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }
        ps1Mngr = "_valfilmanager.export.ps1";
        strFileName = folderPathSVG + pfSep + ps1Mngr;
        string strManagerContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + ps1Mngr);
        strRetVal = _sadfsqSolutionSrc.PutFile(strFileName, strManagerContent);
        _traceHelper.Info($"Script '{strFileName}', {ps1Support}, {ps1Common} generated.");
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errPutFile") + " - " + strFileName + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }
        // Script
        string parmsSep = solutionHelper.IsLinuxRuntimePlatform() ? "'" : "\"";
        _traceHelper.Info($"Executing script '{strFileName}' on host {_sadfsqSolutionSrc.GetHostName()}, {lstTables.Count} table(s) - {plstViews.Count} view(s)");
        string strSolutionPath = GetSrcRuntimePath();
        _sadfsqSolutionSrc.SetLongTimeout();
        string smallPrefix = string.Empty;

        // With an absolute SVG path, the script also gets the folder's own directory as
        // -FolderRootDirectory.
        if (!string.IsNullOrEmpty(_SVGAbsPath)) {
          smallPrefix = " -FolderRootDirectory " + parmsSep + folderPath + parmsSep + " ";
        }
        // Native dump mode adds bcp (SQL Server) or psql (PostgreSQL) paths and connection values.
        // For Oracle nothing is added, and -UseDBImport is forced to 0 below.
        if (_UseDbImport) {
          switch (_adxSolutionSrc.ComponentDatabase.Type?.ToUpper()) {
            case "AZUREPOOL":
            case "SQLSERVER":
              string bcpToolPath = solutionHelper.GetBcpPath(_traceHelper);
              smallPrefix += " -BcpPath "+ parmsSep + bcpToolPath + parmsSep + " ";
              smallPrefix += " -Database "+ parmsSep + _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlbase") + parmsSep + " ";
              smallPrefix += " -DbLogin "+ parmsSep + solutionHelper.GetSqlServerLogin() + parmsSep + " ";
              // The plain database password is kept in dbPassword so HidePassword can mask it in
              // the debug trace of the command.
              dbPassword = solutionHelper.GetSqlServerPassword();
              smallPrefix += " -DbPassword "+ parmsSep + dbPassword + parmsSep + " ";
              smallPrefix += " -DbConnectionStr " + parmsSep + solutionHelper.GetSqlInstanceString(false) + parmsSep + " ";
              break;
            case "POSTGRESQL":
              bcpToolPath = solutionHelper.GetPSQLCmd();
              smallPrefix += " -BcpPath "+ parmsSep + bcpToolPath + parmsSep + " ";
              smallPrefix += " -Database " + parmsSep + _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlbase") + parmsSep + " ";
              smallPrefix += " -DbLogin "+ parmsSep + solutionHelper.GetAuroraPostgreSQLLogin() + parmsSep + " ";
              dbPassword = solutionHelper.GetAuroraDbFolderPwd();
              smallPrefix += " -DbPassword "+ parmsSep + dbPassword + parmsSep + " ";
              smallPrefix += " -DbConnectionStr " + parmsSep + solutionHelper.GetPSQLString() + parmsSep + " ";
              break;
          }
        }

        if (NumberOfThreads > 0) {
          smallPrefix += string.Format(" -MaxThreads {0}", NumberOfThreads);
        }

        if (Config.GDEBUG) {
            smallPrefix += " -Debug ";
        }

        // Always-present parameters. With an absolute path, -FolderName can be given twice.
        // Example: DbType ORACLE, no data, native mode gives "-NoData 1" and "-UseDBImport 0".
        string parms = " -DbType " + parmsSep + _adxSolutionSrc.ComponentDatabase.Type + parmsSep + "  -SVGDirectory " + parmsSep + folderPathSVG + parmsSep + "  -FolderName " + parmsSep + folderName + parmsSep + " " + $" -NoData {(pbSVGNoData ? 1 : 0)} " + $" -RuntimeDirectory {parmsSep}{strSolutionPath}{parmsSep} " + $" -UseDBImport {((_UseDbImport && _adxSolutionSrc.ComponentDatabase.Type?.ToUpper() != "ORACLE") ? 1 : 0)}" + " -Async 1  " + smallPrefix;

        // Unix hosts run the script through PowerShell Core after sourcing .profile; other hosts
        // use the Windows runner. Both return the actual command line and stderr.
        if (_sadfsqSolutionSrc.Platform == "UNIX") {
          strRetVal = _sadfsqSolutionSrc.RunPsCoreScriptFile(strFileName ?? "", parms, ". " + strSolutionPath + "/.profile", out strCommand, out strErr);
        } 
        else {
          strRetVal = _sadfsqSolutionSrc.RunPsScriptFile(strFileName, parms, out strCommand, out strErr);
        }
      } else {
        // Single-thread mode uploads one script and passes unquoted parameters. With an absolute
        // SVG path, it adds the folder root and name.
        ps1Mngr = "_valfilbat.export.ps1";
        string strFileName = folderPathSVG + pfSep + ps1Mngr;
        string strManagerContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + ps1Mngr);
        strRetVal = _sadfsqSolutionSrc.PutFile(strFileName, strManagerContent);
        _traceHelper.Info($"Script '{strFileName}' generated.");

        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errPutFile") + " - " + strFileName + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }

        _traceHelper.Info($"Executing script '{strFileName}' on host {_sadfsqSolutionSrc.GetHostName()}, {lstTables.Count} table(s) - {plstViews.Count} view(s)");
        string strSolutionPath = GetSrcRuntimePath();
        _sadfsqSolutionSrc.SetLongTimeout();
        string smallPrefix = string.Empty;

        if (!string.IsNullOrEmpty(_SVGAbsPath)) {
          smallPrefix = "-FolderRootDirectory " + folderPath + "  -FolderName " + folderName;
        }
        //  valfilbat.export.ps1 for less than 9.5.x.
        string parms = $" -SVGDirectory {folderPathSVG} -NoData {(pbSVGNoData ? 1 : 0)}  -RuntimeDirectory {strSolutionPath}  {smallPrefix}";

        if (_sadfsqSolutionSrc.Platform == "UNIX") {
          strRetVal = _sadfsqSolutionSrc.RunPsCoreScriptFile(strFileName ?? "", parms, ". " + strSolutionPath + "/.profile", out strCommand, out strErr);
        }
        else {
          strRetVal = _sadfsqSolutionSrc.RunPsScriptFile(strFileName, parms, out strCommand, out strErr);
        }
      }

      // The command line is traced at debug level with the database password masked; in
      // single-thread mode dbPassword is null and nothing is masked.
      if (!string.IsNullOrEmpty(strCommand)) {
        _traceHelper.Debug(HidePassword(strCommand, dbPassword) + $" ({nameof(ExtractTablesPowerShell)})");
      }

      // Stderr text is checked before the response code, so any script error output fails the step
      // even when the runner reports OK.
      if (!string.IsNullOrEmpty(strErr)) {
        _traceHelper.Error(strErr + $" ({nameof(ExtractTablesPowerShell)})");
        _traceHelper.Warning("Command failed: " + Config.LocalPlatformBr + ps1Mngr + " ");

        if (strErr.IndexOf("Sandbox management", StringComparison.InvariantCultureIgnoreCase) >= 0) {
          _traceHelper.Warning("Please, make sure you set the folder '" + folderPathSVG + "' as 'Writable' in Json file '" + GetSrcRuntimePath() + "\\cfg\\configRuntime.json', server " + _sadfsqSolutionSrc.GetHostName());
        }
        return "ko";
      }
      if (strRetVal != CST_RESPONSE_OK) {
        _traceHelper.Error("Error while executing " + ps1Mngr + Config.LocalPlatformBr + strRetVal);
        return "ko";
      }

      _traceHelper.Info(ps1Mngr + " execution done");

      return "ok";
    }

    /// <summary>
    /// Replaces the password by a placeholder in a text meant for the traces.
    /// </summary>
    private static string HidePassword(string text, string password) {
      // Returns the text unchanged when either value is null or empty. This matters because
      // String.Replace throws on an empty old value.
      if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(password)) {
        return text;
      }
      // Every occurrence is replaced; for example "-P abc -x abc" with password "abc" gives "-P
      // <hidden> -x <hidden>".
      return text.Replace(password, "<hidden>");
    }

    /// <summary>
    /// ExtractSequence
    /// </summary>
    public string ExtractSequence(string folderName, string pstrDbAdminPass, string pstrFolderPathSVG, List<string> plstTables, List<string> plstViews, bool SVGNoData, bool useDbImp) {
      _traceHelper.Info(_txtHelper.GetText("msgBeginExtractSeq"));

      _traceHelper.Info(_txtHelper.GetText("msgExtractSeq") + " - " + folderName);
      string result = null;
      // The remote platform is inferred from the SVG path: a leading "/" means UNIX, anything else
      // WIN64.
      string platformRemote = (pstrFolderPathSVG.StartsWith("/", StringComparison.Ordinal) ? "UNIX" : "WIN64");

      // The database type is matched case-insensitively. An unknown or null type is traced and
      // returns the NOK constant instead of "ko".
      var databaseType = _adxSolutionSrc.ComponentDatabase.Type?.ToUpper();
      switch (databaseType) {
        case "ORACLE":
          result = ExtractSequenceOracle(folderName, pstrDbAdminPass, pstrFolderPathSVG, plstTables, plstViews, SVGNoData, useDbImp, platformRemote);
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          result = ExtractSequenceSqlServer(folderName, pstrFolderPathSVG, plstTables, plstViews, SVGNoData, useDbImp, platformRemote);
          break;
        case "POSTGRESQL":
          result = ExtractSequencePostgreSQL(folderName, pstrFolderPathSVG, plstTables, plstViews, SVGNoData, useDbImp, platformRemote);
          break;
        default:
          _traceHelper.Error("Unknown database type " + databaseType + ". (LibAdm.ExtractSequence)");
          return CST_RESPONSE_NOK;
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndExtractTables"));

      return result;
    }

    public string ExtractSequenceOracle(string folderName, string dbAdminPass, string folderPathSVG, List<string> plstTables, List<string> plstViews, bool pbSVGNoData, bool pbUseDbImp, string platForm) {
      // Writes one <table>.seq file per non-view table, holding the next value of the table's
      // sequence (or 1 in no-data mode), through a sqlplus script.
      _traceHelper.Info(_txtHelper.GetText("msgBeginExtractSeq") + " - " + (platForm == "UNIX" ? "Unix" : "MS Windows") + " / Oracle");

      // platform variables
      string fileSep = (platForm == "UNIX" ? "/" : "\\");
      string strBreakRow = (platForm == "UNIX" ? "\n" : "\r\n");

      string strRetVal = "ok";
      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        SolutionHelper solutionHelper = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);

        // Generation of the subscripts
        StringBuilder tablesSeqFile = new StringBuilder();
        // These SET options make sqlplus spool only the bare value, with no headers, feedback or
        // trailing blanks.
        tablesSeqFile.Append("SET ECHO OFF NEWP 0 SPA 0 PAGES 0 FEED OFF HEAD OFF TRIMS ON").Append(strBreakRow);
        int nTables = 0;
        foreach (string tblname in plstTables) {
          nTables++;
          if (!plstViews.Contains(tblname)) {
            tablesSeqFile.Append(strBreakRow);
            tablesSeqFile.Append("spool " + folderPathSVG + fileSep + tblname + ".seq").Append(strBreakRow);
            // With no data and no native dump, "1" is written instead of taking nextval, so the
            // source sequences are not advanced.
            if (pbSVGNoData && !pbUseDbImp) {
              tablesSeqFile.Append("select to_char(1) from dual;").Append(strBreakRow);
            } else {
              // Taking nextval advances the source sequence by one each time this runs.
              tablesSeqFile.Append("select to_char(" + folderName + ".SEQ_" + tblname + ".nextval) from dual;").Append(strBreakRow);
            }
            tablesSeqFile.Append("spool off").Append(strBreakRow);
          }
        }
        tablesSeqFile.Append("quit").Append(strBreakRow);

        // The script is written locally under a random name and then copied. AppendAllText creates
        // the file if it is missing, in ASCII.
        string fileName = Config.RANDOM_GENERATOR.Next().ToString() + ".sql";
        string fileRes = ResourceHelper.GetTempDirectory(_cfgConfig) + Config.LocalPlatformSep + fileName;
        // On Unix the script goes into the remote temp directory, on Windows into the SVG folder.
        string strRemoteFileRes = (platForm == "UNIX" ? _sadfsqSolutionSrc.AdxDirTmp + fileSep + fileName : folderPathSVG + _sadfsqSolutionSrc.PfSeparator + fileName);
        File.AppendAllText(fileRes, tablesSeqFile.ToString(), Encoding.ASCII);

        string strSolutionPath = GetSrcRuntimePath();

        // Preparing command line script
        StringBuilder command = new StringBuilder();
        if (platForm == "UNIX") {
          command.Append(". " + strSolutionPath + fileSep + ".profile\n");
        } else {
          command.Append("Call ").Append(strSolutionPath).Append("\\bin\\env.bat").Append(strBreakRow);
        }
        // sqlplus runs the uploaded script with the system login; -L stops it from prompting again
        // after a failed logon.
        command.Append("sqlplus -L " + solutionHelper.GetOracleSystemLogin() + "/" + solutionHelper.GetOracleSystemPwd() + " @" + strRemoteFileRes + strBreakRow);
        string strCommand = command.ToString();

        // Send file
        string result = _sadfsqSolutionSrc.CopyFile(fileRes, strRemoteFileRes);
        if (result != CST_RESPONSE_OK) {
          _traceHelper.Info(_txtHelper.GetText((platForm == "UNIX" ? "errPutSqlSeqUx" : "errPutSqlSeqWxo")) + " - " + result);
          return "ko";
        }

        // Run script on remote server
        string strOut;
        string strErr;
        if (platForm == "UNIX") {
          result = _sadfsqSolutionSrc.RunUnixCmd(strCommand, false, out strOut, out strErr);
        } else {
          result = _sadfsqSolutionSrc.RunDosCmd(strCommand, out strOut, out strErr);
        }

        // The remote script is deleted before the result is checked, so it is removed on failure
        // too.
        _sadfsqSolutionSrc.DelFile(strRemoteFileRes);

        if (result != CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr)) {
          _traceHelper.Info(_txtHelper.GetText((platForm == "UNIX" ? "errExecSqlSeqUx" : "errExecSqlSeqWxo")) + " - " + result + Config.LocalPlatformBr + strErr);

          return "ko";
        }

        // Verify the result (the first tables should be enough) and quit
        string firsTableSeqPath = folderPathSVG + fileSep + plstTables[0] + ".seq";
        result = _sadfsqSolutionSrc.IsFileExist(firsTableSeqPath);
        if (result != CST_RESPONSE_OK) {
          _traceHelper.Info(_txtHelper.GetText((platForm == "UNIX" ? "errExecSqlSeqUx" : "errExecSqlSeqWxo")) + " - " + result + Config.LocalPlatformBr);
          return "ko";
        }
      } else {
        return "ko";
      }
      _traceHelper.Info(_txtHelper.GetText((platForm == "UNIX" ? "msgEndExtractSeqUx" : "msgEndExtractSeqWxo")));

      return strRetVal;
    }

    private string ExtractSequenceSqlServer(string folderName, string folderPathSVG, List<string> plstTables, List<string> plstViews, bool pbSVGNoData, bool useDbImp, string platform) {
      // Builds one batch or shell script that runs sqlcmd once per non-view table, each writing
      // the next sequence value into <table>.seq.
      _traceHelper.Info(_txtHelper.GetText("msgBeginExtractSeq") + " - " + platform + " / SqlServer");
      DateTime intBeginTime = DateTime.Now;

      string fileSep = (platform == "UNIX" ? "/" : "\\");
      string strBreakRow = (platform == "UNIX" ? "\n" : "\r\n");

      string strRetVal = "ok";
      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        SolutionHelper solutionHelper = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);
        string solutionPath = GetSrcRuntimePath();

        // Preparing command line script
        StringBuilder command = new StringBuilder();

        // Environment runtime variables
        if (platform == "UNIX") {
          command.Append(". " + solutionPath + "/.profile" + strBreakRow);
        } else {
          command.Append("Call " + solutionPath + "\\bin\\env.bat" + strBreakRow);
        }

        int nTables = 0;
        string sqlcmdPath = solutionHelper.GetSqlCmdPath();
        string instance = solutionHelper.GetSqlInstanceString();
        string dbName = _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
        // On Windows, HasSqlCmd chooses between "-S instance" and "-D %DATASOURCE% -n" for the
        // server option.
        bool useSqlcmd = solutionHelper.HasSqlCmd();
        foreach (string tblname in plstTables) {
          if (!plstViews.Contains(tblname)) {
            command.Append(strBreakRow);
            // NoData: Default behavior, if native_dump_import false => NoData must be 0
            if (pbSVGNoData && !useDbImp) {
              command.Append("echo 1 > " + folderPathSVG + fileSep + tblname + ".seq" + strBreakRow);
            } else if (platform == "UNIX") {
              command.Append("\"" + sqlcmdPath + "\" ");
              command.Append(" -S " + instance + " ");
              command.Append(" -d " + dbName + " -U " + solutionHelper.GetSqlServerLogin() + " -P \"" + DecryptPasswd(_DBAdminPasswd) + "\"");
              // -h-1 drops headers and the T-SQL prints only the trimmed number; for example, a
              // sequence at 41 makes "next value" return 42 and the file holds "42".
              command.Append(" -h-1 -Q \"set nocount on; declare @myVar numeric(38,0); set @myVar=next value for " + folderName + ".SEQ_" + tblname + "; PRINT RTRIM(CAST(@myVar AS varchar(20)));\"  -o ");
              command.Append(folderPathSVG + fileSep + tblname + ".seq" + strBreakRow);
            } else {
              command.Append("\"" + sqlcmdPath + ".exe\" ");
              if (useSqlcmd) {
                command.Append(" -S " + instance + " ");
              } else {
                command.Append(" -D %DATASOURCE% -n ");
              }
              // The Windows variant takes the database from %SQLS7_SID%, set by env.bat, instead
              // of the configured database name used on Unix.
              command.Append(" -d %SQLS7_SID% -U " + solutionHelper.GetSqlServerLogin() + " -P \"" + DecryptPasswd(_DBAdminPasswd) + "\"");
              command.Append(" -h-1 -Q \"set nocount on; declare @myVar numeric(38,0); set @myVar=next value for " + folderName + ".SEQ_" + tblname + "; PRINT RTRIM(CAST(@myVar AS varchar(20)));\"  -o ");
              command.Append(folderPathSVG + fileSep + tblname + ".seq" + strBreakRow);
            }
          }
          // nTables counts every entry, views included, so the trace reports the input size, not
          // the number of queries.
          nTables++;
        }

        _traceHelper.Info($"Sequence file stream generated, {nTables} tables -  (LibAdm.ExtractSequenceSqlServer)");
        string strCommand = command.ToString();

        string strOut;
        string strErr;
        // Command logging by the client is turned off while the password is in the command text
        // and turned back on right after.
        _sadfsqSolutionSrc.LogCommandDebug = false;
        if (platform == "UNIX") {
          strRetVal = _sadfsqSolutionSrc.RunUnixCmd(strCommand, false, out strOut, out strErr);
        } else {
          strRetVal = _sadfsqSolutionSrc.RunDosCmd(strCommand, out strOut, out strErr);
        }
        _sadfsqSolutionSrc.LogCommandDebug = true;

        if (Config.GDEBUG) {
          // The debug copy masks the decrypted admin password.
          _traceHelper.Debug("Command:\n" + strCommand.Replace(DecryptPasswd(_DBAdminPasswd), "<hidden>"));
        }

        if (strRetVal != CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr)) {
          _traceHelper.Debug("Error while executing command: \n" + strCommand.Replace(DecryptPasswd(_DBAdminPasswd), "<hidden>"));
          _traceHelper.Info(_txtHelper.GetText(platform == "UNIX" ? "errExecSqlSeqWxs" : "errExecSqlSeqWxs") + " - " + strRetVal + Config.LocalPlatformBr + strErr);
          return "ko";
        }

        // Verify the result (the first tables should be enough) and quit
        string firstTableSeqPath = folderPathSVG + fileSep + plstTables[0] + ".seq";
        if (platform == "UNIX") {
          strRetVal = _sadfsqSolutionSrc.IsFileExistUnix(firstTableSeqPath);
        } else {
          strRetVal = _sadfsqSolutionSrc.IsFileExistDos(firstTableSeqPath);
        }
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Info(_txtHelper.GetText(platform == "UNIX" ? "errExecSqlSeqUx" : "errExecSqlSeqWxs") + " - " + strRetVal + Config.LocalPlatformBr + strErr + Config.LocalPlatformBr + strOut);
          return "ko";
        }

        // Trace installation command line error.
        AdxAdmFileHelper helper = new AdxAdmFileHelper(_sadfsqSolutionSrc, _traceHelper);
        if (helper.AnalyzeLogsShowWarning(firstTableSeqPath, new List<string> { "Error:" }, 1) > 0) {
          _traceHelper.Warning("There are some errors in Sequences files. Please check the error(s) below (" + firstTableSeqPath + ")");
        }
      } else {
        return "ko";
      }
      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info($"{_txtHelper.GetText(platform == "UNIX" ? "msgEndExtractSeqUx" : "msgEndExtractSeqWxs")}  ({diffTime})");
      return "ok";
    }

    private string ExtractSequencePostgreSQL(string folderName, string folderPathSVG, List<string> plstTables, List<string> plstViews, bool pbSVGNoData, bool pbUseDbImp, string platForm) {
      // PostgreSQL variant: psql is called once per non-view table, and the password is passed
      // through PGPASSWORD.
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginExtractSeq") + " - Aurora PostgreSql - " + GetSrcRuntimeServerName());

      string fileSep = "\\";
      string strBreakRow = "\r\n";
      if (platForm == "UNIX") {
        fileSep = "/";
        strBreakRow = "\n";
      }
      string strRetVal = "ok";
      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        SolutionHelper solutionHelper = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);
        string solutionPath = GetSrcRuntimePath();

        // Preparing command line script
        StringBuilder command = new StringBuilder();
        if (platForm == "UNIX") {
          // Script de chaque table
          command.Append($"# Extract sequences from {plstTables.Count} tables, folder {folderName}" + strBreakRow);
          command.Append(". " + solutionPath + fileSep + ".profile" + strBreakRow);
        } else {
          command.Append("Call " + solutionPath + fileSep + "bin" + fileSep + "env.bat" + strBreakRow);
        }
        command.Append(strBreakRow);



        int nTables = 0;
        string psqlCmd = solutionHelper.GetPSQLCmd();
        string postgresqlProxyOrAuroraEndPoint = solutionHelper.GetPSQLString();
        string postgresqlProxyPort = _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlport");
        string dbName = _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
        // Reads the internal password key directly from the database component, not
        // _DBAdminPasswd.
        var dbPassword = DecryptPasswd(_adxSolutionSrc.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));

        if (platForm == "UNIX") {
          // The password is set as an environment variable in the same script, so psql does not
          // prompt.
          command.Append($"export PGPASSWORD={dbPassword}" + strBreakRow);
        } else {
          command.Append($"set PGPASSWORD={dbPassword}" + strBreakRow);
        }

        foreach (string tblname in plstTables) {
          if (!plstViews.Contains(tblname)) {
            // NoData: Default behavior, if native_dump_import false => NoData must be 0
            if (pbSVGNoData && !pbUseDbImp) {
              command.Append("echo 1 > " + folderPathSVG + fileSep + tblname + ".seq" + strBreakRow);
            } else {
              command.Append("\"" + psqlCmd + "\" ");
              command.Append("-h " + postgresqlProxyOrAuroraEndPoint + " ");
              // The port option is added only when the component has a port value.
              command.Append((!string.IsNullOrEmpty(postgresqlProxyPort) ? " -p " + postgresqlProxyPort + " " : ""));
              command.Append("-U " + solutionHelper.GetAuroraPostgreSQLLogin() + " ");
              command.Append("-d " + dbName + " ");
              command.Append("--tuples-only ");
              // Identifiers are lowercased, so folder FOLD and table ABANK read sequence
              // "fold.abank_rowid_seq". The format mask and trim leave only the digits, and
              // --tuples-only drops headers.
              command.Append("-c \"SELECT trim(to_char(nextval('" + folderName.ToLower() + "." + tblname.ToLower() + "_rowid_seq'), '99999999999999999999'))\"");
              command.Append("  > " + folderPathSVG + fileSep + tblname + ".seq" + strBreakRow);
            }
          }
          nTables++;
        }

        _traceHelper.Info($"Sequence file stream generated, {nTables} tables -  (LibAdm.ExtractSequencePostgreSQL)");
        string strCommand = command.ToString();

        string strOut;
        string strErr;
        _sadfsqSolutionSrc.LogCommandDebug = false;
        // RunCmd is used for both platforms here, unlike the SQL Server variant, which picks the
        // Unix or DOS runner.
        strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
        _sadfsqSolutionSrc.LogCommandDebug = true;

        if (Config.GDEBUG) {
          // Both the admin password and the PostgreSQL password are masked before the command is
          // traced.
          _traceHelper.Debug("Command:\n" + HidePassword(strCommand.Replace(DecryptPasswd(_DBAdminPasswd), "<hidden>"), dbPassword));
        }

        AdxAdmFileHelper helper = new AdxAdmFileHelper(_sadfsqSolutionSrc, _traceHelper);

        if (strRetVal != CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr)) {
          string errorMessage = "Error while executing command: " + HidePassword(strCommand.Replace(DecryptPasswd(_DBAdminPasswd), "<hidden>"), dbPassword);
          if (Config.GDEBUG) {
            _traceHelper.Debug(errorMessage);
          }
          // Only an excerpt of the masked command goes to the warning trace; the full text goes to
          // debug when GDEBUG is on.
          _traceHelper.Warning(helper.Excerpt(errorMessage));
          _traceHelper.Info(_txtHelper.GetText("errExecSqlSeqWxs") + " - " + strRetVal + Config.LocalPlatformBr + strErr);
          return "ko";
        }

        // Verify the result (the first tables should be enough) and quit

        strRetVal = (platForm == "UNIX") ? _sadfsqSolutionSrc.IsFileExistUnix(folderPathSVG + fileSep + plstTables[0] + ".seq") : _sadfsqSolutionSrc.IsFileExistDos(folderPathSVG + fileSep + plstTables[0] + ".seq");
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Info(_txtHelper.GetText("errExecSqlSeqWxs") + " - " + strRetVal + Config.LocalPlatformBr + strErr + Config.LocalPlatformBr + strOut);
          return "ko";
        }

        // Trace installation command line error.
        string firstTablePath = folderPathSVG + fileSep + plstTables[0] + ".seq";
        if (helper.AnalyzeLogsShowWarning(firstTablePath, new List<string> { "Error:" }, 1) > 0) {
          _traceHelper.Warning("There are some errors in Sequences files. Please check the error(s) below (" + firstTablePath + ")");
        }
      } else {
        return "ko";
      }

      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info($"{_txtHelper.GetText("msgEndExtractSeqWxs")}  ({diffTime})");

      return "ok";
    }

    /// <summary>
    /// CreateSrf
    /// </summary>
    public string CreateSrf(string folderName, string SVGFolderName, string pstrFolderPathSVG, List<string> plstTables, List<string> plstViews, bool SVGNoData) {
      // Picks the srf creation method. This dereferences _sadfsqSolutionSrc without connecting, so
      // an earlier step must have opened the source client.
      string strRetVal = "ko";
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginCreateSrf"));
      _traceHelper.Info(_txtHelper.GetText("msgCreateSrf") + " - " + pstrFolderPathSVG);
      // Unix runtimes from R095 on use PowerShell; older Unix runtimes use the awk rewrite;
      // Windows always uses PowerShell.
      if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
        // (AWK for Powershell support added from KO 9.5.x)
        if (new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig).RuntimeSuperiorOrEqualsToR095()) {
          //  Unix Powershell Ascii version
          strRetVal = CreateSrfPowerShell(folderName, pstrFolderPathSVG, SVGNoData);
        } else {
          //  Unix - ADX_CONSOLE_UTIL / adxmv+adxgz - AWK
          strRetVal = CreateSrfLinuxAdxSrf(folderName, SVGFolderName, pstrFolderPathSVG, plstTables, plstViews, SVGNoData);
        }
      } else {
        // Powershell - AWK
        strRetVal = CreateSrfPowerShell(folderName, pstrFolderPathSVG, SVGNoData);
      }

      // A failure returns the method's own value, which can be a response code rather than "ko";
      // Launch treats anything but "ok" as failure.
      if (strRetVal != CST_RESPONSE_OK) {
        return strRetVal;
      }

      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info(_txtHelper.GetText("msgEndCreateSrf") + "  (" + diffTime.ToString() + ")");
      return "ok";
    }

    /// <summary>
    /// Uploads three scripts into the SVG folder and runs the _adxcreatesrfvalfil one. It returns
    /// the runner's response code, so stderr text is traced but does not change the result.
    /// </summary>
    private string CreateSrfPowerShell(string folderName, string folderPathSVG, bool SVGNoData) {
      string pfSep = _sadfsqSolutionSrc.PfSeparator;
      string strFileName = "_adxcreatesrf.ps1";
      string strFile = folderPathSVG + pfSep + strFileName;
      string strAdxSrfContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + strFileName);
      string strRetVal = _sadfsqSolutionSrc.PutFile(strFile, strAdxSrfContent);
      if (strRetVal != CST_RESPONSE_OK) {
        // All three upload errors name strFile, the first script, whichever upload failed.
        _traceHelper.Error($"Could Not put file {strFile} ({nameof(CreateSrfPowerShell)})");
        return strRetVal;
      }
      // multi-threading support added KO 9.5.x
      string strFileName0 = "_common.ps1";
      string commonFile = folderPathSVG + pfSep + strFileName0;
      string commonContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + strFileName0);
      strRetVal = _sadfsqSolutionSrc.PutFile(commonFile, commonContent);
      if (strRetVal != CST_RESPONSE_OK) {
        _traceHelper.Error($"Could Not put file {strFile} ({nameof(CreateSrfPowerShell)})");
        return strRetVal;
      }
      string strFileName1 = "_adxcreatesrfvalfil.export.ps1";
      string valfilMngrFile = folderPathSVG + pfSep + strFileName1;
      string valfilMgmtContent = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators." + strFileName1);
      strRetVal = _sadfsqSolutionSrc.PutFile(valfilMngrFile, valfilMgmtContent);
      if (strRetVal != CST_RESPONSE_OK) {
        _traceHelper.Error($"Could Not put file {strFile} ({nameof(CreateSrfPowerShell)})");
        return strRetVal;
      }
      // Launch srf 
      string strSolutionPath = GetSrcRuntimePath();
      _sadfsqSolutionSrc.SetLongTimeout();
      string smallPrefix = string.Empty;
      // With an absolute SVG path, the folder root is computed from the solution ConfigPath plus
      // the folder name.
      if (!string.IsNullOrEmpty(_SVGAbsPath)) {
        string strFolderRootDir = _adxSolutionSrc.ConfigPath + _sadfsqSolutionSrc.PfSeparator + folderName;
        smallPrefix = "-FolderRootDirectory " + strFolderRootDir + "  -FolderName " + folderName;
      }
      _traceHelper.Info("Executing script '" + valfilMngrFile + "' on host '" + _sadfsqSolutionSrc.GetHostName() + "'");
      string strCommand;
      string strErr;
      //  _adxcreatesrfvalfil.export.ps1 for 9.5.x+
      string parms = $" -SVGDirectory {folderPathSVG} -NoData {(SVGNoData ? 1 : 0)}  -RuntimeDirectory {strSolutionPath}  {smallPrefix}";
      if (_sadfsqSolutionSrc.Platform == "UNIX") {
        // On Unix the script runs through PowerShell Core after sourcing the runtime .profile.
        strRetVal = _sadfsqSolutionSrc.RunPsCoreScriptFile(valfilMngrFile, parms, ". " + strSolutionPath + "/.profile", out strCommand, out strErr);
      } else {
        strRetVal = _sadfsqSolutionSrc.RunPsScriptFile(valfilMngrFile, parms, out strCommand, out strErr);
      }
      if (Config.GDEBUG && !string.IsNullOrEmpty(strCommand)) {
        _traceHelper.Debug(strCommand + $" ({nameof(CreateSrfPowerShell)})");
      }
      if (!string.IsNullOrEmpty(strErr)) {
        _traceHelper.Error(strErr + $" ({nameof(CreateSrfPowerShell)})");
      }
      return strRetVal;
    }

    private string CreateSrfLinuxAdxSrf(string pstrFolder, string folderSvg, string pstrFolderPathSVG, List<string> plstTables, List<string> plstViews, bool SVGNoData) {
      // Older-Unix path: one shell script rewrites each table's .sr_ into .srf with awk,
      // optionally runs valfil -n, and deletes the .sr_.
      StringBuilder sbCommand = new StringBuilder();
      string pfSep = "/";
      string commandLinePart1 = "awk";
      string strBreakRow = "\n";

      if (!SadfsqConnectSrc(ref _sadfsqSolutionSrc))
        return "ko";

      string strSolutionPath = GetSrcRuntimePath();
      bool verbose = SolutionHelper.ValfilVerbose();
      sbCommand.Append(". ").Append(strSolutionPath).Append("/.profile").Append(strBreakRow);

      // Views are skipped, and a null view list skips every table.
      foreach (string tblname in plstTables) {
        if (plstViews != null && !plstViews.Contains(tblname)) {
          // Reformating the .sr_ and create the .srf
          string strFileIn = pstrFolderPathSVG + pfSep + tblname + ".sr_";
          string strFileOut = pstrFolderPathSVG + pfSep + tblname + ".srf";
          // The size written into the .srf comes from the table's .dat. It stays "1K" when the
          // file is empty or its size cannot be read.
          ulong ulSize = 0;
          string strSize = "1K";
          // Getting the real file size.
          _sadfsqSolutionSrc.GetFileSize(pstrFolderPathSVG + pfSep + tblname + ".dat", out ulSize);
          // If greater than zero.
          if (ulSize > 0) {
            // Above 10 MiB (10 << 20 = 10,485,760 bytes) the size is given in megabytes; for
            // example 20,971,520 bytes gives "20M".
            if (ulSize > (10 << 20)) {
              // If less than 2Giga and More than 10Mo
              if (ulSize >= (1L << 31)) {
                // Bigger than 2Giga => OracleLimitation of 2047 Mo
                ulSize = 2047;
              } else {
                // Convert to Mo
                ulSize = (ulong)Math.Ceiling(ulSize / 1048576d);
              }
              strSize = ulSize.ToString() + "M";
            } else {
              // Convert to Ko
              ulSize = (ulong)Math.Ceiling(ulSize / 1024d);
              strSize = ulSize.ToString() + "K";
            }
          }
          sbCommand.Append(strBreakRow);
          // Get the folder point to the folder Name.
          string folder = "2";
          sbCommand.Append(commandLinePart1).Append(" \"/AdxFJ/ {print FILENAME >> (FILENAME \\\".v130\\\");}{ if (NR == 4 ) { print \\\"" + folder + "\\t" + strSize + "\\t\\t\\\" ;} else print \\$0 }\" ").Append(strFileIn).Append(" > ").Append(strFileOut).Append(strBreakRow);
          sbCommand.Append(strBreakRow);
          // NO DATA: Function vetfil deleted, createSrf for all case
          if (SVGNoData) {
            // In no-data mode valfil -n runs after the .srf is created; the same verbose switch as
            // the export picks -h or -s.
            sbCommand.Append("valfil " + (verbose ? "-h" : "-s") + " -n " + pstrFolder + " " + pstrFolder + "." + pstrFolderPathSVG + pfSep + tblname + strBreakRow);
          }
          sbCommand.Append("rm -f " + strFileIn + strBreakRow);
          sbCommand.Append(strBreakRow);
        }
      }

      string scriptCommandLine = sbCommand.ToString();
      string strOut;
      string strErr;
      // Any stderr output fails the step, as does a non-OK response.
      if (_sadfsqSolutionSrc.RunCmd(scriptCommandLine, out strOut, out strErr) != CST_RESPONSE_OK || strErr != "") {
        _traceHelper.Error(_txtHelper.GetText("errPutSrfAwk"));
        return "ko";
      }

      return CST_RESPONSE_OK;
    }

    /// <summary>
    /// Create an import / export datatabase
    /// </summary>
    public string ExportDatabaseDump(string folderName, string dbAdminPass, string folderPathSVG, List<string> tablesList, List<string> viewsList, bool SVGNoData, bool useNativeDbImport) {

      // Exports the folder's database schema when native dump mode is on. Oracle uses exp/expdp,
      // SQL Server uses bcp, and other types return NOK.
      _traceHelper.Info(_txtHelper.GetText("msgBeginExpDBase"));
      _traceHelper.Info(_txtHelper.GetText("msgExpDBase") + " - " + folderName + ((useNativeDbImport) ? "  (" + _adxSolutionSrc.ComponentDatabase.Type + " Native dump mode)" : " (Standard SVG mode)"));

      string strRetVal;
      switch (_adxSolutionSrc.ComponentDatabase.Type?.ToUpper()) {
        case "ORACLE":
          // export with remote ssh
          strRetVal = ExpDBaseOracle(folderName, folderPathSVG, tablesList, viewsList, SVGNoData, true);
          //remote export dmp failed, one more try with local expdp
          if (strRetVal != "ok" && (_adxSolutionSrc.ComponentDatabase.ServerName.Equals(GetSrcRuntimeServerName()) || _adxSolutionDest.ComponentDatabase.ServerName.Equals(_adxSolutionDest.DefaultMainRuntimeComponent.ServerName))) {
            _traceHelper.Info($"Try to export data with 'expdp' tool from {_sadfsqSolutionSrc.GetHostName()} ... ");
            strRetVal = ExpDBaseOracle(folderName, folderPathSVG, tablesList, viewsList, SVGNoData, false);
          }
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          // In multi-thread mode the PowerShell export already got -UseDBImport 1 and the bcp
          // arguments, so nothing more runs here.
          if (MultiThreadsMode) {
            // Pas de dump natif sur SQLServer
            return "ok";
          }
          return ExportDatabaseSqlServerBcp(folderName, dbAdminPass, folderPathSVG, tablesList, viewsList, SVGNoData);
        default:
          _traceHelper.Error($"Unknown database type  {_adxSolutionSrc.ComponentDatabase.Type}. (LibAdm.ExportDatabase)");
          return CST_RESPONSE_NOK;
      }

      return strRetVal;
    }


    /// <summary>
    /// Create an import/export local dabase for ORACLE
    /// </summary> 
    private string ExpDBaseOracle(string folderName, string folderPathSVG, List<string> tablesList, List<string> viewsList, bool pbSVGNoData, bool nTierRemoteRUntime) {      
      // Builds and runs an Oracle export command. nTierRemoteRUntime true uses exp, false uses
      // expdp; the dump file's existence decides the result.
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginExpDBaseOra"));
      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        string strRetVal;
        string strCommand;
        string strErr;
        string pfSep = "/";
        string platformBr = "\n";
        string solutionPath = GetSrcRuntimePath();
        // Platform from the connected client: Unix sources .profile, Windows calls env.bat. The
        // chosen separator and line break are passed to the command builders.
        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
          strCommand = ". " + solutionPath + "/.profile" + platformBr;
        } else {
          platformBr = "\r\n";
          pfSep = "\\";
          strCommand = "Call " + solutionPath + "\\bin\\env.bat" + platformBr;
        }
        SolutionHelper solutionHelperSrc = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);
        // The destination helper is needed only by the expdp variant, which compares the source
        // and destination database versions.
        SolutionHelper solutionHelperDest = new SolutionHelper(_adxSolutionDest, DestXmlRuntimeComponant, _cfgConfig);
        Version dbVersionAdxSolutionSrc = solutionHelperSrc.GetDataBaseServerVersion();

        string dumpFile;
        string utilityName;
        if (nTierRemoteRUntime) {
          strCommand = SetExpCommand(folderName, folderPathSVG, strCommand, pfSep, platformBr, solutionHelperSrc, dbVersionAdxSolutionSrc, out dumpFile, out utilityName);
        }
        // Local DB in the automated test
        else {
          strCommand = SetExpDpCommand(folderName, folderPathSVG, strCommand, pfSep, platformBr, solutionHelperSrc, solutionHelperDest, dbVersionAdxSolutionSrc, out dumpFile, out utilityName);
        }
        _traceHelper.Info($"Launching tool '{utilityName}' from {_sadfsqSolutionSrc.GetHostName()} to export dump file {dumpFile} ... ");

        _sadfsqSolutionSrc.SetLongTimeout();
        strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out string strOut, out strErr);
        // Fake error
        if (strRetVal != CST_RESPONSE_OK && strErr?.IndexOf("Export terminated successfully") >= 0) {
          strRetVal = CST_RESPONSE_OK;
        }        
        _sadfsqSolutionSrc.SetDefaultTimeout();
        if (strRetVal != CST_RESPONSE_OK) {
          // A failure with empty stderr does not return here; it falls through to the dump-file
          // check below.
          if (!string.IsNullOrEmpty(strErr?.Trim())) {
            _traceHelper.Error("Error while running '" + utilityName + "'. " + Config.LocalPlatformBr + strOut + " " + Config.LocalPlatformBr + " " + strErr);
            // A "not recognized" or "command not found" message adds a hint on how to find the
            // Oracle tool on the host.
            if (strErr?.IndexOf("is not recognized as an internal or external command") >= 0 || strErr?.IndexOf("command not found") >= 0) {
              _traceHelper.Warning($"Oracle tool '{utilityName}' doesn't seem to be installed on your host '{GetSrcRuntimeServerName()}'." +
              $"{Config.LocalPlatformBr}Please, prefer using the ‘exp/imp/expdp/impdp’ tools from Oracle fat and full Client than using tools provided by Oracle InstantClient. " +
              $"{Config.LocalPlatformBr}To check 'Oracle InstantClient', and PATH variable. " +
              $"{Config.LocalPlatformBr}please enter the command '{(_sadfsqSolutionSrc.Platform == CST_UNIX ? "whereis" : "where")} {utilityName}'. {Config.LocalPlatformBr}");
            }
            return "ko";
          }
        }
        _traceHelper.Info($"{utilityName} executed");

        // An expdp dump on Unix is written to SVG/TEMP, the directory object's target, so it is
        // copied up to the SVG folder, made group-writable and TEMP is removed.
        if (dumpFile.EndsWith(".pdmp")) {
          if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
            _sadfsqSolutionSrc.RunCmd(
            "cp " + folderPathSVG + "/TEMP/" + folderName + ".pdmp " + folderPathSVG + "\n" +
            "chmod 664 " + folderPathSVG + "/" + folderName + ".pdmp \n" +
            "rm -rf " + folderPathSVG + "/TEMP",
            out strOut, out strErr);
          } else {
            // The Windows branch changes to the drive (first two characters of the path, for
            // example "D:"), enters the SVG folder and renames the dump to its own name.
            strCommand = folderPathSVG.Substring(0, 2) + "\r\n";
            strCommand += "cd " + folderPathSVG + "\r\n";
            strCommand += "ren " + folderName + ".pdmp " + folderName + ".pdmp";
            _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
          }
        }

        // On vérifie que le fichier pdmp a été correctement généré
        strRetVal = _sadfsqSolutionSrc.IsFileExist(dumpFile);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Warning(_txtHelper.GetText("errExpDBaseSql") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr + Config.LocalPlatformBr + strOut);
          _traceHelper.Warning($"Launch the command on host {GetSrcRuntimeServerName()} : " + Config.LocalPlatformBr + strCommand.Replace(DecryptPasswd(_DBAdminPasswd), "<hidden>"));
          // A no-reply response or a timeout message adds the current long timeout in ms and
          // minutes, for example 3,600,000 ms is 60 min.
          if (strRetVal == "ERR_NO_REPLY" || strErr?.IndexOf("is equal or longer than the timeout value") >= 0) {
            _traceHelper.Warning($"The current value for long timeout is {_sadfsqSolutionSrc.GetLongTimeout()} ms ({_sadfsqSolutionSrc.GetLongTimeout() / 1000 / 60} min). You could increase the value to avoid this error.");
          }

          return "ko";
        }
        _traceHelper.Info($"Dump done with {utilityName} : {dumpFile}");
        _traceHelper.Info(strOut);
        _traceHelper.Info(strErr);
        _traceHelper.Info($"Dump file : {dumpFile}");
      } else {
        return "ko";
      }
      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info(_txtHelper.GetText("msgEndExpDBaseOra") + "  (" + diffTime.ToString() + ")");
      return "ok";
    }

    /// <summary>
    /// Builds the expdp command, after creating an Oracle directory object named
    /// &lt;folder&gt;_&lt;svg&gt; that points at the dump location.
    /// </summary>
    private string SetExpDpCommand(string folderName, string folderPathSVG, string strCommand, string pfSep, string platformBr, SolutionHelper solutionHelperSrc, SolutionHelper solutionHelperDest, Version dbVersionAdxSolutionSrc, out string dumpFile, out string utilityName) {

      // Override env vars ORACLE_HOME and PATH for expdp to force expdp to get Oracle version from the value environment var destination (lornetro.xml)
      string oracleClientPathDest    = _adxSolutionDest.ComponentDatabase.GetStringValue("database.software.dbhome");
      string oracleServerPathSrc     = DestXmlRuntimeComponant?.SelectSingleNode("/module/runtime.odbc.dbhome")?.InnerText;
      string useOracleClientDest     = DestXmlRuntimeComponant?.SelectSingleNode("/module/runtime.odbc.forcedblink")?.InnerText;

      // When the selected runtime forces the database link and both homes are set, ORACLE_HOME and
      // PATH are switched to the destination database home before expdp runs.
      if (!string.IsNullOrEmpty(useOracleClientDest) && useOracleClientDest.Equals("true", StringComparison.InvariantCultureIgnoreCase) &&
          !string.IsNullOrEmpty(oracleServerPathSrc) && !string.IsNullOrEmpty(oracleClientPathDest)) {
        _traceHelper.Debug("Override ORACLE_HOME=" + oracleClientPathDest + " to launch expdp in the same version.");

        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
            strCommand = strCommand + "export ORACLE_HOME=" + oracleClientPathDest + platformBr;
            strCommand = strCommand + "export PATH=" + oracleClientPathDest + "/bin:$PATH" + platformBr;
        } else {
            strCommand = strCommand + "set ORACLE_HOME=" + oracleClientPathDest + platformBr; 
            strCommand = strCommand + "set PATH=" + oracleClientPathDest + "\\bin;%PATH%" + platformBr; 
        }
      }


      utilityName = "expdp";
      _traceHelper.Info(String.Format("Use '{0}' Oracle utility to build the dump (Local Oracle database {1})", utilityName, dbVersionAdxSolutionSrc));

      // The directory object name joins folder and SVG names, for example FOLD and SVG gives
      // FOLD_SVG.
      string directoryName = folderName + "_" + _parameterSVGFolder;
      string strOut;
      string strErr;
        
        
        
      if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
        // On Unix, TEMP is created world-writable and setgid so the database server can write the
        // dump there.
        _sadfsqSolutionSrc.RunCmd(strCommand + "mkdir " + folderPathSVG + "/TEMP\nchmod o+w " + folderPathSVG + "/TEMP\nchmod g+s " + folderPathSVG + "/TEMP\n", out strOut, out strErr);
        _sadfsqSolutionSrc.PutFile(_sadfsqSolutionSrc.AdxDirTmp + pfSep + "dirsql.sql", "create directory " + directoryName + " as '" + folderPathSVG + "/TEMP';\r\nexit;");
      }
      else {
        _sadfsqSolutionSrc.PutFile(_sadfsqSolutionSrc.AdxDirTmp + pfSep + "dirsql.sql", "create directory " + directoryName + " as '" + folderPathSVG + "';" + platformBr + "exit;");
      }
     
      // The directory is created through a throwaway sqlplus script in the remote temp directory;
      // its output is not checked, and the script is deleted right after.
      _sadfsqSolutionSrc.RunCmd(strCommand + "sqlplus -L " + solutionHelperSrc.GetOracleSystemLogin() + "/" + DecryptPasswd(_DBAdminPasswd) + "  @" + _sadfsqSolutionSrc.AdxDirTmp + pfSep + "dirsql.sql", out strOut, out strErr);
      _sadfsqSolutionSrc.DelFile(_sadfsqSolutionSrc.AdxDirTmp + pfSep + "dirsql.sql");

      Version dbVersionNewAdxSolutionDest = solutionHelperDest.GetDataBaseServerVersion();

      // Both versions at 11 or later add REUSE_DUMPFILES=yes and SILENT=all; otherwise the basic
      // form is used.
      if (dbVersionAdxSolutionSrc.Major >= 11 && dbVersionNewAdxSolutionDest.Major >= 11) {
        strCommand = strCommand + "expdp " + solutionHelperSrc.GetOracleSystemLogin() + "/" + DecryptPasswd(_DBAdminPasswd) + " REUSE_DUMPFILES=yes directory=" + directoryName + " dumpfile=" + folderName + ".pdmp logfile=" + folderName + "_expdp.log schemas=" + folderName + " SILENT=all" + platformBr;
      } else {
        strCommand = strCommand + "expdp " + solutionHelperSrc.GetOracleSystemLogin() + "/" + DecryptPasswd(_DBAdminPasswd) + " directory=" + directoryName + " dumpfile=" + folderName + ".pdmp logfile=" + folderName + "_expdp.log schemas=" + folderName + platformBr;
      }
      // The returned dump path is always SVG/<folder>.pdmp. On Unix ExpDBaseOracle moves the file
      // there from TEMP before checking it.
      dumpFile = folderPathSVG + pfSep + folderName + ".pdmp";

      return strCommand;
    }

    private string SetExpCommand(string folderName, string folderPathSVG, string command, string pfSep, string platformBr, SolutionHelper solutionHelperSrc, Version dbVersionAdxSolutionSrc, out string dumpFile, out string utilityName) {
      // Builds the exp command, which writes <folder>.dmp into the SVG folder.
      utilityName = "exp";

      string utilityPath;
      if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
        utilityPath = "$ORACLE_HOME/bin/" + utilityName;
      } else {
        utilityPath = "%ORACLE_HOME%\\bin\\" + utilityName;
      }

      dumpFile = folderPathSVG + pfSep + folderName + ".dmp";
      // Exports only the folder's schema (OWNER=folder) with direct path, 32768 buffer and record
      // length, and no statistics.
      command = command + utilityPath + " " + solutionHelperSrc.GetOracleSystemLogin() + "/" + DecryptPasswd(_DBAdminPasswd) + "  file=" + dumpFile + " STATISTICS=NONE  DIRECT=Y BUFFER=32768  RECORDLENGTH=32768  OWNER=" + folderName + platformBr;

      _traceHelper.Info(String.Format("Use '{0}' Oracle utility to build the dump '{1}' (Remote Oracle database {2})", utilityPath, dumpFile, dbVersionAdxSolutionSrc));
      // The command is traced with the decrypted admin password masked.
      _traceHelper.Info("Command: " + Config.LocalPlatformBr + command.Replace(DecryptPasswd(_DBAdminPasswd), "<hidden>"));

      return command;
    }

    /// <summary>
    /// Create an import/export SQLServer dabase bdatabase 
    /// with BCP utility
    /// </summary>    
    private string ExportDatabaseSqlServerBcp(string folderName, string dbAdminPass, string folderPathSVG, List<string> plstTables, List<string> plstViews, bool pbSVGNoData) {
      // Runs bcp per non-view table, writing data as <table>.dmp and a format file as <table>.fmt
      // into the SVG folder.
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginExpDBaseSql"));
      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        SolutionHelper helperSolution = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);

        string strCommand;
        string strRetVal;

        string instance = helperSolution.GetSqlInstanceString();
        string dbName = _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
        string dbPassword = DecryptPasswd(_DBAdminPasswd);

        string bcpPath = helperSolution.GetBcpPath(_traceHelper);

        if (!string.IsNullOrEmpty(bcpPath)) {
          // A missing bcp executable only produces a warning; the command still runs and fails
          // later.
          if (!helperSolution.CheckFileExists(bcpPath)) {
            string compoName = GetSrcRuntimeComponent()?.SelectSingleNode("/module/component.runtime.servername")?.InnerText ?? _adxSolutionSrc.DefaultMainRuntimeComponent.ServerName;
            _traceHelper.Warning($"Warning: Remote filename '{bcpPath}' doesn't exist or not accessible on {compoName}.");
          }
        }

        // Export des tables
        string strSolutionPath = GetSrcRuntimePath();
        StringBuilder command = new StringBuilder();

        // Macro du Runtime
        // Set vars SQLSRV_HOME
        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
          command.Append(". " + strSolutionPath + _sadfsqSolutionSrc.PfSeparator + ".profile\n");
        } else {
          // The Windows call line has no line break of its own; the loop adds line breaks before
          // each table.
          command.Append("Call " + strSolutionPath + "\\bin\\env.bat");
        }

        // Call BCP for all tables except VIEWS
        foreach (string tblname in plstTables) {
          if (!plstViews.Contains(tblname)) {
            command.Append(_sadfsqSolutionSrc.PfBreakRow);
            command.Append(_sadfsqSolutionSrc.PfBreakRow);
            command.Append("echo \"Start dump SQL table " + dbName + "." + folderName + "." + tblname + "  Destination file: " + folderPathSVG + _sadfsqSolutionSrc.PfSeparator + tblname + ".dmp\" " + _sadfsqSolutionSrc.PfBreakRow);
            // Data goes out in native format (-N) with the helper's default batch size.
            command.Append("\"" + bcpPath + "\" \"" + dbName + "." + folderName + "." + tblname + "\" out \"" + folderPathSVG + _sadfsqSolutionSrc.PfSeparator + tblname + ".dmp\" ");
            command.Append("-U \"" + helperSolution.GetSqlServerLogin() + "\" -P \"" + dbPassword + "\" -S \"" + instance + "\" -N  -b " + SolutionHelper.BulkDefaultSize + " ");
            command.Append(_sadfsqSolutionSrc.PfBreakRow);
            // http://msdn.microsoft.com/fr-fr/library/ms162802(v=sql.105).aspx
            command.Append("\"" + bcpPath + "\" \"" + dbName + "." + folderName + "." + tblname + "\" format nul -f \"" + folderPathSVG + _sadfsqSolutionSrc.PfSeparator + tblname + ".fmt\" ");
            command.Append("-U \"" + helperSolution.GetSqlServerLogin() + "\" -P \"" + dbPassword + "\" -S \"" + instance + "\" -N");
            command.Append(_sadfsqSolutionSrc.PfBreakRow);
          }
        }
        strCommand = command.ToString();

        string strOut;
        string strErr;
        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
          strRetVal = _sadfsqSolutionSrc.RunUnixCmd(strCommand, false, out strOut, out strErr);
        } else {
          strRetVal = _sadfsqSolutionSrc.RunDosCmd(strCommand, out strOut, out strErr);
        }

        // Any stderr text fails the step, and the debug trace masks the password.
        if (strRetVal != CST_RESPONSE_OK || strErr != string.Empty) {
          _traceHelper.Warning(_txtHelper.GetText("errExpDBaseSql") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr);
          _traceHelper.Debug("Error while ExpDBaseSqlServer.  Command launched: " + Config.LocalPlatformBr + strCommand.Replace(dbPassword, "<hidden>") + " " + Config.LocalPlatformBr + "Result: " + strRetVal + "  " + Config.LocalPlatformBr + "Error: " + strErr);
          return "ko";
        }
        // bcp errors reported in stdout as "Error =" also fail the step, with a hint to check the
        // login's password.
        if (!string.IsNullOrEmpty(strOut) && strOut.IndexOf("Error =") >= 0) {
          _traceHelper.Debug("Command executed with failure(s) : " + strCommand.Replace(helperSolution.GetSqlServerPassword(), "<hidden>"));
          _traceHelper.Warning("Some error(s) have been detected while exporting data with bcp (" + bcpPath + "). ");
          _traceHelper.Warning("Please check your password for user " + helperSolution.GetSqlServerLogin() + ". ");
          _traceHelper.Warning(strOut);
          return "ko";
        }

      } else {
        return "ko";
      }

      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info($"{_txtHelper.GetText("msgEndExpDBaseSql")}  ({diffTime})");
      return "ok";
    }

    /// <summary>
    /// ArchiveCreate
    /// </summary>
    public string ArchiveCreate(string folderName, string SVGFolder) {
      // Archives only when source and destination solutions have different names; for the same
      // name, Launch copies with CopyFolder instead.
      _traceHelper.Info(_txtHelper.GetText("msgBeginCreArch"));

      if (_adxSolutionDest.Name != _adxSolutionSrc.Name) {
        _traceHelper.Info(_txtHelper.GetText("msgCreArch") + " - " + folderName);

        // The archiver is chosen from the source ConfigPath: a leading "/" means Unix.
        if (_adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal)) {
          return ArchiveCreateUnix(folderName, SVGFolder);
        }

        return ArchiveCreateWin32(folderName, SVGFolder);
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndCreArch"));
      return "ok";
    }

    /// <summary>
    /// ArchiveCreateWin32
    /// </summary>
    private string ArchiveCreateWin32(string folderName, string SVGFolder) {
      // Packs the folder and X3_PUB/<folder> with 7za into gzip volumes of 500 MB named
      // <folder>.tar.gz.001, .002 and so on, then removes the SVG subfolder from the source.
      _traceHelper.Info(_txtHelper.GetText("msgBeginCreArchWx"));

      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        // 7za.exe is uploaded from the local config home into ConfigPath for this run and deleted
        // after success.
        string remoteFile7za = _adxSolutionSrc.ConfigPath + _sadfsqSolutionSrc.PfSeparator + "7za.exe";
        string localFile7za = Config.DEFAULTCONFIGHOME + Config.LocalPlatformSep + "7za.exe";
        string remoteFolderArch = _adxSolutionSrc.ConfigPath + _sadfsqSolutionSrc.PfSeparator + folderName + ".tar.gz";

        /*
          m = { 0 | 1 | 3 | 5 | 7 | 9 }
          0 : -mx0 store. At this level no compression will be done it simply stores the file.
          1 : -mx1 fastest. Compression level 1 gives fast and poor compression.
          3 : -mx3 fast
          5 : -mx5 normal
          7 : -mx7 maximum
          9 : -mx9 (PPMd) or -mx9 (LZMA) is called ultra. 
        */
        // default value
        string strCompressLevel = "-mx7";

        // decompression only
        String strNoCompress = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_SOLUTION_NOCOMPRESSION_KEY));
        // custom compression level
        String strChoiceCompress = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_SOLUTION_COMPRESSIONLEVEL_KEY));

        // Only these digits are accepted as a custom level: "5" gives -mx5, while "4" or "x" keeps
        // the default -mx7.
        ArrayList comprlevelAvail = new ArrayList { "1", "3", "5", "7", "9" };

        // A no-compression value of "TRUE" (any case, trimmed) forces -mx0, store only, and takes
        // precedence over a custom level.
        if (strNoCompress != null && "TRUE".Equals(strNoCompress.Trim().ToUpper())) {
          strCompressLevel = "-mx0";
        } else if (strChoiceCompress != null) {
          if (comprlevelAvail.Contains(strChoiceCompress.Trim())) {
            strCompressLevel = "-mx" + strChoiceCompress.Trim();
          }
        }

        string strRetVal = _sadfsqSolutionSrc.CopyFile(localFile7za, remoteFile7za);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errPutSrfTar"));
          return "ko";
        }

        string strSolutionPath = GetSrcRuntimePath();

        // creating of the remote script
        var strCommand = "Call " + strSolutionPath + "\\bin\\env.bat\r\n";
        // The first two characters of ConfigPath, for example "D:", switch the batch session to
        // the right drive before cd.
        strCommand += _adxSolutionSrc.ConfigPath.Substring(0, 2) + "\r\n";
        strCommand += "cd " + _adxSolutionSrc.ConfigPath + "\r\n";

        // Purge of the remote archive folder
        strCommand += "if exist " + remoteFolderArch + ".001  ( \r\n";
        strCommand += "del /F /Q " + remoteFolderArch + ".* \r\n";
        strCommand += ")\r\n";

        // The first 7za writes a tar of both directories to stdout, and the second reads it, gzips
        // it and splits it into volumes.
        strCommand += remoteFile7za + " a dummy -ttar -bd -ssw -so " + folderName + "/";
        strCommand += " X3_PUB/" + folderName + "/";
        strCommand += " 2>tar2.log | " + remoteFile7za + " a " + remoteFolderArch + " -bd -si -tgzip " + strCompressLevel + " -v500m";
        strCommand += " > tar.log 2>&1 \r\n";
        // On a non-zero errorlevel the script prints both 7za logs to stderr, which the C# side
        // treats as failure.
        strCommand += "if not errorlevel 1 goto END \r\n";
        strCommand += "echo \"ERRORS in 7za !\" 1>&2  \r\n";
        strCommand += "type tar2.log 1>&2  \r\n";
        strCommand += "type tar.log 1>&2  \r\n";
        strCommand += ":END  \r\n";
        if (!Config.GDEBUG) {
          strCommand += "del /f tar2.log  \r\n";
          strCommand += "del /f tar.log  \r\n";
        }

        // The first volume, .001, is the proof that the archive exists.
        string tstRemoteFolderArch = remoteFolderArch + ".001";

        _sadfsqSolutionSrc.SetLongTimeout();
        string strOut;
        string strErr;
        strRetVal = _sadfsqSolutionSrc.RunDosCmd(strCommand, out strOut, out strErr);
        _sadfsqSolutionSrc.SetDefaultTimeout();
        // Any stderr text fails here, so the archive is not checked.
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _traceHelper.Error(_txtHelper.GetText("errCreArchWx") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr);
          if (Config.GDEBUG) {
            _traceHelper.Debug("Error while zip command: " + strCommand + "  Error: " + strErr);
          }

          // Friendly error mesg
          AddFriendlyMesgIfPossible(strErr, tstRemoteFolderArch, _adxSolutionSrc.Server);

          return "ko";
        }
        if (strErr.Contains("WARNINGS") || strErr.Contains("ERRORS") || strErr.Contains("System error:")) {
          _traceHelper.Error(_txtHelper.GetText("errCreArchWx") + "\r\n" + strRetVal);
          _traceHelper.Error(strOut);
          _traceHelper.Error(strErr);

          // Friendly error mesg
          AddFriendlyMesgIfPossible(strErr, tstRemoteFolderArch, _adxSolutionSrc.Server);

          return "ko";
        }

        // Deleting the remote executable
        _sadfsqSolutionSrc.DelFile(remoteFile7za);

        // Verification of the result (the existence of remote archive File.)
        strRetVal = _sadfsqSolutionSrc.IsFileExist(tstRemoteFolderArch);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errCreArchWx") + "\r\n" + strRetVal);
          _traceHelper.Error(strOut);
          _traceHelper.Error(strErr);
          if (Config.GDEBUG) {
            _traceHelper.Debug("remoteFolderArch: " + tstRemoteFolderArch + " exists ? Result: " + strRetVal);
          }
          return "ko";
        }

        // Croping the Source (SRC) folder
        strCommand = "Call " + strSolutionPath + "\\bin\\env.bat\r\n";
        strCommand += _adxSolutionSrc.ConfigPath.Substring(0, 2) + "\r\n";
        strCommand += "cd " + _adxSolutionSrc.ConfigPath + "\r\n";
        strCommand += "cd " + folderName + "\r\n";
        strCommand += "rmdir /S /Q " + SVGFolder + "\r\n";

        strRetVal = _sadfsqSolutionSrc.RunDosCmd(strCommand, out strOut, out strErr);
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _traceHelper.Warning(_txtHelper.GetText("wngDelFile"));
          _traceHelper.Warning(strRetVal);
          _traceHelper.Warning(strOut);
          _traceHelper.Warning(strErr);
          return "warn";
        }

        _traceHelper.Info(_txtHelper.GetText("msgCreArchCompOk"));
      } else {
        return "ko";
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndCreArchWx"));
      return "ok";
    }

    /// <summary>
    /// Adds a hint only for 7za's multi-volume update error, naming the first volume and the host.
    /// </summary>
    private void AddFriendlyMesgIfPossible(string strErr, string archive000Name, string hostName) {
      if (strErr?.IndexOf("Updating for multivolume archives is not implemented", StringComparison.CurrentCultureIgnoreCase) >= 0) {
        _traceHelper.Warning($"Zip has detected existing archives {archive000Name}, ...\r\nPlease delete files {archive000Name}, (..) on filesystem (Server: {hostName}) and restart the process please.");
      }
    }


    /// <summary>
    /// ArchiveCreateUnix
    /// </summary>
    public string ArchiveCreateUnix(string folderName, string SVGFolder) {
      // Unix counterpart: tar, gzip and split produce 500 MB pieces named <folder>.tar.gz.aaaa,
      // .aaab and so on.
      _traceHelper.Info(_txtHelper.GetText("msgBeginCreArchUx"));


      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        string fileSep = "/";
        string newFolderName = folderName + fileSep;
        string folderSVGPath = "X3_PUB" + fileSep + folderName + fileSep;
        string folderArch = _adxSolutionSrc.ConfigPath + fileSep + folderName + ".tar.gz";

        /*
         * -c%d, --fast[%d]  
         * Regulate the speed of compression using the specified digit #, where -1 or --fast indicates the fastest compression method (less compression) and -9 or --best indicates the slowest compression method (best compression). The default compression level is -6 (that is, biased towards high compression at expense of speed).  
         * 
         * http://linux.die.net/man/1/gzip
         * man 3 gzip
         */
        // default value
        string strCompressLevel = "-c9";

        // decompression only
        String strNoCompress = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_SOLUTION_NOCOMPRESSION_KEY));
        // custom compression level
        String strChoiceCompress = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_SOLUTION_COMPRESSIONLEVEL_KEY));

        ArrayList comprlevelAvail = new ArrayList { "1", "3", "5", "7", "9" };

        // No-compression mode still compresses at the fastest level, -c1, because gzip sits in the
        // pipe.
        if (strNoCompress != null && "TRUE".Equals(strNoCompress.Trim().ToUpper())) {
          strCompressLevel = "-c1";
        } else if (strChoiceCompress != null) {
          if (comprlevelAvail.Contains(strChoiceCompress.Trim())) {
            strCompressLevel = "-c" + strChoiceCompress.Trim();
          }
        }

        string strSolutionPath = GetSrcRuntimePath();

        // creating of the remote script
        var strCommand = ". " + strSolutionPath + "/.profile\n";
        strCommand += "cd " + _adxSolutionSrc.ConfigPath + "\n";

        strCommand += "tar -cf - " + newFolderName + " " + folderSVGPath;
        // split -a4 gives four-letter suffixes, so TransferFolder later converts them to 7za
        // numbering when the target is Windows.
        strCommand += " | gzip " + strCompressLevel + " | split -a4 -b500m - " + folderArch + ".";
        strCommand += "\n";

        _sadfsqSolutionSrc.SetLongTimeout();
        string strOut;
        string strErr;
        var strRetVal = _sadfsqSolutionSrc.RunUnixCmd(strCommand, false, out strOut, out strErr);
        _sadfsqSolutionSrc.SetDefaultTimeout();
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _traceHelper.Error(_txtHelper.GetText("errCreArchUx") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr);
          return "ko";
        }

        // Verification of the result (the existence of remote archive File.)
        strRetVal = _sadfsqSolutionSrc.IsFileExist(folderArch + ".aaaa");
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errCreArchUx") + "\r\n" + strRetVal + "\r\n" + strErr + "\r\n" + strOut);
          return "ko";
        }

        // Suppression dossier SRC
        strCommand = ". " + strSolutionPath + "/.profile\n";
        strCommand += "cd " + _adxSolutionSrc.ConfigPath + "\n";
        // Deletes <folder>/<SVG> relative to ConfigPath; a failure returns "warn".
        strCommand += "rm -rf " + newFolderName + SVGFolder + "\n";

        strRetVal = _sadfsqSolutionSrc.RunUnixCmd(strCommand, false, out strOut, out strErr);
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _traceHelper.Warning(_txtHelper.GetText("wngDelFile"));
          _traceHelper.Warning(strRetVal);
          _traceHelper.Warning(strOut);
          _traceHelper.Warning(strErr);
          return "warn";
        }

        _traceHelper.Info(_txtHelper.GetText("msgCreArchCompOk"));
      } else {
        return "ko";
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndCreArchUx"));
      return "ok";
    }

    /// <summary>
    /// GetRuntimePath 
    /// </summary>
    private string GetSrcRuntimePath() {
      // Different solution objects use the source's main runtime path. The same object (password
      // mode or a same-solution run) uses the selected runtime XML, falling back to the main
      // runtime.
      if (_adxSolutionSrc != _adxSolutionDest) {
        return _adxSolutionSrc.DefaultMainRuntimeComponent.Path;
      } else {
        return DestXmlRuntimeComponant?.SelectSingleNode("/module/component.runtime.path")?.InnerText ?? _adxSolutionSrc.DefaultMainRuntimeComponent.Path;
      }
    }

    /// <summary>
    /// GetRuntimeTmpDir
    /// </summary>
    private string GetSrcRuntimeTmpDir() {
      // The separator comes from the main runtime's platform, even when the selected runtime XML
      // supplies the path.
      var fileSep = _adxSolutionSrc.DefaultMainRuntimeComponent.GetStringValue("component.runtime.platform") == "UNIX" ? "/" : "\\";
      if (_adxSolutionSrc != _adxSolutionDest) {
        // A configured tmpdir wins; otherwise the path is <runtime path>/tmp, for example
        // "/sol/runtime/tmp" on Unix.
        string tmpDir = _adxSolutionSrc.DefaultMainRuntimeComponent.GetStringValue("runtime.adxd.tmpdir")?.Trim();
        if (!string.IsNullOrEmpty(tmpDir)) {
          return tmpDir;
        } else {
          return _adxSolutionSrc.DefaultMainRuntimeComponent.Path + fileSep + "tmp";
        }
      } else {
        string tmpDir = DestXmlRuntimeComponant?.SelectSingleNode("/module/runtime.adxd.tmpdir")?.InnerText?.Trim();
        if (!string.IsNullOrEmpty(tmpDir)) {
          return tmpDir;
        } else {
          return (DestXmlRuntimeComponant?.SelectSingleNode("/module/component.runtime.path")?.InnerText ?? _adxSolutionSrc.DefaultMainRuntimeComponent.Path) + fileSep + "tmp";
        }
      }
    }

    /// <summary>
    /// GetRuntimeServerName
    /// </summary>
    private string GetSrcRuntimeServerName() {

      // A configured AdxAdminServer overrides both the main and the selected runtime server.
      if (!string.IsNullOrEmpty(_adxSolutionSrc.AdxAdminServer)) {
        return _adxSolutionSrc.AdxAdminServer;
      }
      if (_adxSolutionSrc != _adxSolutionDest) {
        return _adxSolutionSrc.DefaultMainRuntimeComponent.ServerName;
      } else {
        return DestXmlRuntimeComponant?.SelectSingleNode("/module/component.runtime.servername")?.InnerText ?? _adxSolutionSrc.DefaultMainRuntimeComponent.ServerName;
      }
    }

    private string GetDestRuntimeServerName() {
      // Same override for the destination. Without it the selected runtime XML is read first, even
      // when the solutions differ.
      if (!string.IsNullOrEmpty(_adxSolutionDest.AdxAdminServer)) {
        return _adxSolutionDest.AdxAdminServer;
      }
      return DestXmlRuntimeComponant?.SelectSingleNode("/module/component.runtime.servername")?.InnerText ?? _adxSolutionDest.DefaultMainRuntimeComponent.ServerName;
    }

    /// <summary>
    /// GetRuntimePath
    /// </summary>
    private string GetDestRuntimePath() {
      // Prefers the selected runtime's path and falls back to the destination's main runtime.
      return DestXmlRuntimeComponant?.SelectSingleNode("/module/component.runtime.path")?.InnerText ?? _adxSolutionDest.DefaultMainRuntimeComponent.Path;
    }

    private XmlDocument GetSrcRuntimeComponent() {
      if (_adxSolutionSrc != _adxSolutionDest) {
        _adxSolutionSrc.DefaultMainRuntimeComponent.ToXml();
      }
      // Returns the selected runtime XML when there is one, otherwise the source main runtime's
      // XML.
      return DestXmlRuntimeComponant ?? _adxSolutionSrc.DefaultMainRuntimeComponent.ToXml();
    }

    /// <summary>
    /// TransferFolder
    /// </summary>
    private string TransferFolder(string pstrFolder) {
      // Moves every archive piece from the source host to the destination host through a local
      // temp file, one piece at a time.
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginTransfertFolder") + " (LibAdm.TransferFolder)");
      _traceHelper.Info(_txtHelper.GetText("msgTransfertFolder") + " - " + pstrFolder);

      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        _sadfsqSolutionSrc.SetLongTimeout();

        string strRetVal = null;

        // Archive base path under the source ConfigPath, with the separator chosen by its leading
        // "/".
        string strFileName = _adxSolutionSrc.ConfigPath + ((_adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + pstrFolder + ".tar.gz";

        // Verification of the result (the existence of remote archive File.)
        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
          strRetVal = _sadfsqSolutionSrc.IsFileExist(strFileName + ".aaaa");
        } else {
          strRetVal = _sadfsqSolutionSrc.IsFileExist(strFileName + ".001");
        }
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errGetArch") + Config.LocalPlatformBr + strRetVal);
          return "ko";
        }

        // Getting the list of the splitted archives, and transfert them one by one...
        string strCommand;
        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
          strCommand = "cd " + _adxSolutionSrc.ConfigPath + "\n";
          // Lists all pieces by glob; only stdout is parsed, one name per line.
          strCommand += "ls -1 " + pstrFolder + ".tar.gz.*";
        } else {
          strCommand = _adxSolutionSrc.ConfigPath.Substring(0, 1) + ":" + "\r\n";
          strCommand += "cd " + _adxSolutionSrc.ConfigPath + "\r\n";
          strCommand += "dir /B " + pstrFolder + ".tar.gz.*";
        }

        string strOut;
        string strErr;
        strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _traceHelper.Error(_txtHelper.GetText("errGetArch") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr);
          return "ko";
        }
        List<string> lstArch = new List<string>();
        using (StringReader itReader = new StringReader(strOut)) {
          while (itReader.Peek() != -1) {
            string strLine = itReader.ReadLine().Trim();
            // if the file is not the master
            if (string.Compare(strLine, pstrFolder + ".tar.gz", true) != 0) {
              lstArch.Add(strLine);
            }
          }
        }

        // Connection to the second server.
        if (SadfsqConnectDest(ref _sadfsqSolutionDest)) {
          _sadfsqSolutionDest.SetLongTimeout();
          // Both clients switch to long buffers for the large files and go back to short buffers
          // after the loop.
          _sadfsqSolutionDest.SetBufferSizeLong();
          // Reading of the Archives destination previously feed by the writing activities of fsq server (same machine)
          _sadfsqSolutionSrc.SetBufferSizeLong();
          foreach (string obj in lstArch) {
            string strCurrArcNam = (string) obj;
            string strRemoteFileRes = _adxSolutionSrc.ConfigPath + ((_adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + strCurrArcNam;
            string strRemoteFileDes = _adxSolutionDest.ConfigPath + ((_adxSolutionDest.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + strCurrArcNam;
            string strTempFile = ResourceHelper.GetTempDirectory(_cfgConfig) + Config.LocalPlatformSep + strCurrArcNam;

            _traceHelper.Info(_txtHelper.GetText("msgGetArch"));
            _traceHelper.Info(strRemoteFileRes + " (" + _adxSolutionSrc.Server + ")  ->  " + strTempFile);
            // Each piece is downloaded into the local temp directory under its own name.
            strRetVal = _sadfsqSolutionSrc.GetFile(strRemoteFileRes, strTempFile);
            if (strRetVal != CST_RESPONSE_OK) {
              _sadfsqSolutionSrc.SetBufferSizeShort();
              _traceHelper.Error(_txtHelper.GetText("errGetArch") + Config.LocalPlatformBr + strRetVal);
              return "ko";
            }

            // Delete source archive
            if (!Config.GDEBUG) {
              // Unless in debug, each source piece is deleted right after a successful download.
              _sadfsqSolutionSrc.DelFile(strRemoteFileRes);
            }

            // Getting the file number (suffix)
            if (_sadfsqSolutionDest.Platform != CST_UNIX && _sadfsqSolutionSrc.Platform == CST_UNIX) {
              char[] tabSuffix = strCurrArcNam.Substring((pstrFolder + ".tar.gz.").Length).ToCharArray();
              Array.Reverse(tabSuffix);
              int strFileNumber = 1;
              for (int tabNbr = 0; tabNbr < tabSuffix.Length; tabNbr++) {
                strFileNumber += (tabSuffix[tabNbr] - 97) * (int) Pow(26, tabNbr);
              }
              strRemoteFileDes = _adxSolutionDest.ConfigPath + ((_adxSolutionDest.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + pstrFolder + ".tar.gz." + strFileNumber.ToString("d3");
            }

            _traceHelper.Info(_txtHelper.GetText("msgPutArch"));
            _traceHelper.Info(strTempFile + " -> " + strRemoteFileDes + "  (" + _adxSolutionDest.Server + ")");
            // The destination connection is renewed before each upload, since the downloads can
            // take a long time.
            strRetVal = _sadfsqSolutionDest.Connect();
            _sadfsqSolutionDest.SetLongTimeout();
            // MoveFile sends the local temp file to the destination path.
            strRetVal = _sadfsqSolutionDest.MoveFile(strTempFile, strRemoteFileDes);

            // On retente le transfert une fois
            if (strRetVal != CST_RESPONSE_OK) {
              string prevErr = strRetVal;
              _traceHelper.Warning("Error while transferring the archive to " + strRemoteFileDes + ", " + _sadfsqSolutionDest.GetHostName() + Config.LocalPlatformBr + prevErr);

              _traceHelper.Info("Retry " + strTempFile + " -> " + strRemoteFileDes + "  (" + _adxSolutionDest.Server + ")");
              strRetVal = _sadfsqSolutionDest.Connect();
              if (strRetVal != CST_RESPONSE_OK) {
                _traceHelper.Warning("Error while connecting to " + _sadfsqSolutionDest.GetHostName() + ":" + _sadfsqSolutionDest.GetPort() + " " + Config.LocalPlatformBr + strRetVal);
              }
              _sadfsqSolutionDest.SetLongTimeout();
              strRetVal = _sadfsqSolutionDest.MoveFile(strTempFile, strRemoteFileDes);

              if (strRetVal != CST_RESPONSE_OK) {
                _sadfsqSolutionDest.SetBufferSizeShort();
                _traceHelper.Error(_txtHelper.GetText("errPutArch") + Config.LocalPlatformBr + strRetVal);
                return "ko";
              }
            }
          }
          // Set back the native buffer size to defaut value (ATX193338_SetBackSmallestBufSize)
          _sadfsqSolutionDest.SetBufferSizeShort();
          _sadfsqSolutionSrc.SetBufferSizeShort();
        } else {
          return "ko";
        }
      } else {
        return "ko";
      }
      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info($"{_txtHelper.GetText("msgEndTransfertFolder")}  ({diffTime})");
      return "ok";
    }

    /// <summary>
    /// CopyFolder
    /// </summary>
    public string CopyFolder(string srcFolder, string newFolder, string folderPathSVG) {
      // Same-solution case: copies the folder and X3_PUB/<folder> to the new names on the source
      // host, then removes the SVG folder.
      DateTime intBeginTime = DateTime.Now;
      _traceHelper.Info(_txtHelper.GetText("msgBeginTransfertFolder"));
      _traceHelper.Info(_txtHelper.GetText("msgTransfertFolder") + " - " + srcFolder);

      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        string strRemoteFileSrcFolder = _adxSolutionSrc.ConfigPath + ((_adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + srcFolder;
        // Destination paths end with a separator, so cp copies into the directory and xcopy treats
        // the target as a directory.
        string strRemoteFileDestFolder = _adxSolutionDest.ConfigPath + ((_adxSolutionDest.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + newFolder + ((_adxSolutionDest.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\");

        _sadfsqSolutionSrc.SetLongTimeout();
        string strCommand;
        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
          strCommand = "";
          strCommand += "mkdir -p " + strRemoteFileDestFolder + "\n";
          // mkdir -p creates the target if needed, and cp -rf overwrites existing files. On
          // Windows, xcopy /E copies subfolders, including empty ones, with /Y overwriting.
          strCommand += "cp -rf " + strRemoteFileSrcFolder + "/* " + strRemoteFileDestFolder + "\n";
          strCommand = strCommand ?? "";
        } else {
          strCommand = "xcopy " + strRemoteFileSrcFolder + " " + strRemoteFileDestFolder + " /E /Q /H /Y";
          strCommand = strCommand ?? "";
        }
        _traceHelper.Info($"Copying '{strRemoteFileSrcFolder}'  to  '{strRemoteFileDestFolder}'  from {_sadfsqSolutionSrc.GetHostName()}");

        string strOut;
        string strErr;
        var strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
        // Any stderr text fails the copy.
        if (strRetVal != CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr)) {
          _traceHelper.Error(_txtHelper.GetText("errGetArch") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr+ strErr);
          return "ko";
        }



        strRemoteFileSrcFolder = _adxSolutionSrc.ConfigPath + ((_adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + "X3_PUB" + ((_adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + srcFolder;
        strRemoteFileDestFolder = _adxSolutionDest.ConfigPath + ((_adxSolutionDest.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + "X3_PUB" + ((_adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\") + newFolder + ((_adxSolutionDest.ConfigPath.StartsWith("/", StringComparison.Ordinal)) ? "/" : "\\");

        if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
          strCommand = "";
          strCommand += "mkdir -p " + strRemoteFileDestFolder + "\n";
          strCommand += "cp -rf " + strRemoteFileSrcFolder + "/* " + strRemoteFileDestFolder + "\n";
          strCommand = strCommand ?? "";
        } else {
          strCommand = "xcopy " + strRemoteFileSrcFolder + " " + strRemoteFileDestFolder + " /E /Q /H /Y";
          strCommand = strCommand ?? "";
        }
        _traceHelper.Info($"Copying '{strRemoteFileSrcFolder}'  to  '{strRemoteFileDestFolder}'  from {_sadfsqSolutionSrc.GetHostName()}");

        strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _traceHelper.Error(_txtHelper.GetText("errGetArch") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr);
          return "ko";
        }

        // Delete source folder
        if (string.IsNullOrEmpty(_SVGAbsPath)) {
          if (_sadfsqSolutionSrc.Platform != CST_UNIX) {
            // The Windows variant switches drive using the first two characters of the SVG path.
            strCommand = folderPathSVG.Substring(0, 2) + "\r\n";
            strCommand += "cd " + folderPathSVG + "\r\n";
            strCommand += "cd ..\r\n";
            strCommand += "rmdir /S /Q " + folderPathSVG;
            strCommand = strCommand ?? "";
          } else {
            strCommand = "cd " + folderPathSVG + "\n";
            strCommand += "cd ..\n";
            strCommand += "rm -rf " + folderPathSVG;
            strCommand = strCommand ?? "";
          }
          _traceHelper.Info($"Deleting '{folderPathSVG}'  from {_sadfsqSolutionSrc.GetHostName()}");
          strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
          // A deletion failure returns "warn", which Launch still lets through to ArchiveExpand.
          if (strRetVal != CST_RESPONSE_OK || strErr != "") {
            _traceHelper.Warning(_txtHelper.GetText("wngDelFile"));
            _traceHelper.Warning(strRetVal);
            _traceHelper.Warning(strOut);
            _traceHelper.Warning(strErr);
            return "warn";
          }
        }
        
      } else {
        return "ko";
      }
      TimeSpan diffTime = DateTime.Now.Subtract(intBeginTime);
      _traceHelper.Info($"{_txtHelper.GetText("msgEndTransfertFolder")}  ({diffTime})");
      return "ok";
    }

    /// <summary>
    /// ArchiveExpand
    /// </summary>
    public string ArchiveExpand(string pstrFolder, string pstrNewFolder, string pstrFolderPathSVG, bool pbUseImp) {
      // Expands only when solution names differ. The destination client's platform, not a path
      // prefix, picks the Unix or Windows method.
      _traceHelper.Info(_txtHelper.GetText("msgBeginArchExp") + " (LibAdm.ArchiveExpand)");

      if (_adxSolutionDest.Name != _adxSolutionSrc.Name) {
        _traceHelper.Info(_txtHelper.GetText("msgArchExp") + " - " + pstrFolder);
        if (SadfsqConnectDest(ref _sadfsqSolutionDest)) {
          // Operating system detection on the destination SERVER of the remote (administrator) SAdxF.
          if (_sadfsqSolutionDest.Platform == CST_UNIX) {
            return ArchiveExpandUnix(pstrFolder, pstrNewFolder, pstrFolderPathSVG, pbUseImp);
          }

          return ArchiveExpandWin32(pstrFolder, pstrNewFolder, pstrFolderPathSVG, pbUseImp);
        }
        return "ko";
      }
      _traceHelper.Info(_txtHelper.GetText("msgEndArchExp"));
      return "ok";
    }

    /// <summary>
    /// ArchiveExpandWin32
    /// </summary>
    public string ArchiveExpandWin32(string pstrFolder, string pstrNewFolder, string pstrFolderPathSVG, bool pbUseImp) {
      // Unpacks the 7za volumes in the destination ConfigPath, renaming the folders when a new
      // name was given.
      _traceHelper.Info(_txtHelper.GetText("msgBeginExpArchWx"));

      if (SadfsqConnectDest(ref _sadfsqSolutionDest)) {
        _sadfsqSolutionDest.SetLongTimeout();

        string remoteFile7za = _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + "7za.exe";
        string localFile7za = Config.DEFAULTCONFIGHOME + Config.LocalPlatformSep + "7za.exe";
        string remoteFolderTarFile = _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + pstrFolder + ".tar";
        string remoteFolderArch = _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + pstrFolder + ".tar.gz";
        // 7za.exe is uploaded into the destination ConfigPath for this run; it is deleted on
        // failure and on success.
        string strRetVal = _sadfsqSolutionDest.CopyFile(localFile7za, remoteFile7za);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errPutSrfTar"));
          return "ko";
        }

        string strSolutionPath = GetDestRuntimePath();

        // creating de remote script
        var strCommand = "Call " + strSolutionPath + "\\bin\\env.bat\r\n";
        strCommand += _adxSolutionDest.ConfigPath.Substring(0, 2) + "\r\n";
        strCommand += "cd " + _adxSolutionDest.ConfigPath + "\r\n";

        /*
         * Unzip the tar files
         */
        string folderTempExpand = Config.RANDOM_GENERATOR.Next().ToString();

        // With a new name, the archive is extracted into the temporary directory; otherwise it is
        // extracted in place with -y overwriting existing files.
        if (pstrFolder != pstrNewFolder) {
          strCommand += "mkdir " + folderTempExpand + "\r\n";
          // The first 7za reads the gzip volumes starting at .001 and streams the tar, and the
          // second unpacks it.
          strCommand += remoteFile7za + " x -so " + remoteFolderArch + ".001 -bd 2>tar2.log | ";
          strCommand += remoteFile7za + " x -si -ttar -o" + folderTempExpand + "\\ -bd ";
        } else {
          strCommand += remoteFile7za + " x -so " + remoteFolderArch + ".001 -bd 2>tar2.log | ";
          strCommand += remoteFile7za + " x -si -ttar -bd -y ";
        }
        strCommand += " > tar.log 2>&1 \r\n";
        strCommand += "if not errorlevel 1 goto END \r\n";
        strCommand += "echo \"ERRORS in 7za !\" 1>&2  \r\n";
        strCommand += "type tar2.log 1>&2  \r\n";
        strCommand += "type tar.log 1>&2  \r\n";
        strCommand += ":END  \r\n";
        if (!Config.GDEBUG) {
          strCommand += "del /f tar2.log  \r\n";
          strCommand += "del /f tar.log  \r\n";
        }

        /*
         * Removing the previous version of the folders from the target
         */
        if (pstrFolder != pstrNewFolder) {
          // Removing the target remote folders
          strCommand += "if exist .\\" + pstrNewFolder + " ( \r\n";
          strCommand += " rmdir /Q /S  .\\" + pstrNewFolder + " \r\n";
          strCommand += ")\r\n";
          strCommand += "if exist  .\\X3_PUB\\" + pstrNewFolder + " (\r\n";
          strCommand += " rmdir /Q /S  .\\X3_PUB\\" + pstrNewFolder + " \r\n";
          strCommand += ")\r\n";

          // Reset the destination folders
          strCommand += "move /Y " + folderTempExpand + _sadfsqSolutionDest.PfSeparator + pstrFolder + " " + pstrNewFolder + "\r\n";
          strCommand += "move /Y " + folderTempExpand + _sadfsqSolutionDest.PfSeparator + "X3_PUB" + _sadfsqSolutionDest.PfSeparator + pstrFolder + " X3_PUB" + _sadfsqSolutionDest.PfSeparator + pstrNewFolder + "\r\n";

          // Cleanup the temporary bin folder
          strCommand += "rmdir /Q /S " + folderTempExpand + "\r\n";
        }

        string strOut;
        string strErr;
        strRetVal = _sadfsqSolutionDest.RunDosCmd(strCommand, out strOut, out strErr);
        // On any failure 7za.exe is removed, but the archive volumes are kept.
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _sadfsqSolutionDest.DelFile(remoteFile7za);
          _traceHelper.Error(_txtHelper.GetText("errExpArchWnx") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr);
          return "ko";
        }

        _traceHelper.Info("Removing archives " + remoteFile7za + " - " + _sadfsqSolutionDest.GetHostName());
        _sadfsqSolutionDest.DelFile(remoteFile7za);
        // Unless in debug, the .tar.gz, the .tar and every volume are removed after success.
        if (!Config.GDEBUG) {
          _sadfsqSolutionDest.DelFile(remoteFolderArch);
          _sadfsqSolutionDest.DelFile(remoteFolderTarFile);
          _sadfsqSolutionDest.RunDosCmd("del /F /Q " + remoteFolderArch + ".*", out strOut, out strErr);
        }

        _traceHelper.Info(_txtHelper.GetText("msgDeCompArchOk"));
      } else {
        return "ko";
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndExpArchWx"));
      return "ok";
    }

    /// <summary>
    /// ArchiveExpandUnix
    /// </summary>
    public string ArchiveExpandUnix(string pOrigFolderName, string pNewFolderName, string pstrFolderPathSVG, bool pbUseImp) {
      // Unix expansion: concatenates the pieces, gunzips and untars them, with umask 002 so new
      // files stay group-writable.
      _traceHelper.Info(_txtHelper.GetText("msgBeginExpArchUx"));

      if (SadfsqConnectDest(ref this._sadfsqSolutionDest)) {
        this._sadfsqSolutionDest.SetLongTimeout();

        string remoteFolderArch = _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + pOrigFolderName + ".tar.gz";

        string strSolutionPath = GetDestRuntimePath();

        // creating de remote script
        var strCommand = ". " + strSolutionPath + "/.profile\n";

        strCommand += "umask 002 \n";
        strCommand += "cd " + _adxSolutionDest.ConfigPath + "\n";

        /*
         * The folders won't be removed if they already exist on the target
         * Only the SVG sub folder will be replaced by the transfered SVG sub folder. (ADEONIX - DEPLOYMENT - 20130307)
         * 
         * The previous version of the folders have to be removed manually from the target if it's need.
         */


        /*
         * Removing the previous version of the folders from the target
         */
        if (pOrigFolderName != pNewFolderName) {
          // Unzip the archives
          string strFolderRandom = Config.RANDOM_GENERATOR.Next().ToString();

          strCommand += "mkdir " + strFolderRandom + "\n";
          strCommand += "cd " + strFolderRandom + "\n";
          // The glob sorts pieces alphabetically (.aaaa, .aaab, ...), which is the order split
          // wrote them, so cat rebuilds the stream correctly.
          strCommand += "cat ../" + pOrigFolderName + ".tar.gz.* | gzip -d | tar -xvf - > tar.log 2>&1 \n";
          // On a tar failure the log goes to stderr, the random directory is removed, and the
          // script exits 1.
          strCommand += "if [ $? -ne 0 ]; then cat tar.log >&2; rm -f tar.log;cd ..; rm -rf " + strFolderRandom + ";exit 1; fi \n";

          // Reset the destination folders
          strCommand += "cd ..\n";
          strCommand += "mv \"" + _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + strFolderRandom + _sadfsqSolutionDest.PfSeparator + pOrigFolderName + "\"   \"" + _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + pNewFolderName + "\" \n";
          strCommand += "mv \"" + _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + strFolderRandom + _sadfsqSolutionDest.PfSeparator + "X3_PUB" + _sadfsqSolutionDest.PfSeparator + pOrigFolderName + "\"   \"" + _adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + "X3_PUB" + _sadfsqSolutionDest.PfSeparator + pNewFolderName + "\" \n";

          // Cleanup the bin folder
          strCommand += "rm -rf " + strFolderRandom + "\n";
        }
        /*
         * Unzip the archives without renaming the folders
         */
        else {
          // Without renaming, the archive is extracted straight into ConfigPath, on top of any
          // existing folder.
          strCommand += "cat " + pOrigFolderName + ".tar.gz.* | gzip -d | tar -xvf - > tar.log 2>&1 \n";
          strCommand += "if [ $? -ne 0 ]; then cat tar.log >&2; rm -f tar.log; exit 1; fi \n rm -f tar.log \n";
        }

        string strOut;
        string strErr;
        var strRetVal = this._sadfsqSolutionDest.RunUnixCmd(strCommand, false, out strOut, out strErr);
        // Either a non-OK response or any stderr text fails the step.
        if (strRetVal != CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr)) {
          _traceHelper.Error(_txtHelper.GetText("errExpArchUnx") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strErr);
          return "ko";
        }

        // Delete archives
        _traceHelper.Info("Removing archives " + remoteFolderArch + " - " + _sadfsqSolutionDest.GetHostName());
        // The archive and its pieces are removed after success; the results of these calls are not
        // checked.
        _sadfsqSolutionDest.DelFile(this._adxSolutionDest.ConfigPath + _sadfsqSolutionDest.PfSeparator + pOrigFolderName + ".tar");
        _sadfsqSolutionDest.RunUnixCmd("rm -rf " + remoteFolderArch + ".*", false, out strOut, out strErr);

        _traceHelper.Info(this._txtHelper.GetText("msgExpArchCompOk"));
      } else {
        return "ko";
      }

      _traceHelper.Info(_txtHelper.GetText("msgEndExpArchUx"));
      return "ok";
    }


    /// <summary>
    /// ChangeFolderPassword
    /// </summary>
    public string ChangeFolderPassword(string pstrFolder, string pstrPwd) {
      // Sets a new password for the folder's database login with a temporary SQL file and the
      // database's command-line client, and returns "ok" or "ko".
      _traceHelper.Info(_txtHelper.GetText("msgBeginDbPwd"));
      SolutionHelper helperSolution = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);

      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        string strRetVal;
        string strDataBaseRuntimePath = GetSrcRuntimePath();
        string strTempRuntimePath = GetSrcRuntimeTmpDir();

        string strSQLFile = null;
        string strCommand = null;
        string fileSep = (_sadfsqSolutionSrc.Platform == CST_UNIX) ? "/" : "\\";
        string strOut;
        string strErr;

        // The admin password chosen per database type is what gets masked in the debug trace.
        string dbaPassword = null; // Can be null to test running command line login/password
        switch (_adxSolutionSrc.ComponentDatabase.Type?.ToUpper()) {
          case "ORACLE":
            // Oracle values are embedded in double quotes, so both must pass IsOracleQuotable; the
            // folder name is uppercased inside the quotes.
            if (!IsOracleQuotable(pstrFolder) || !IsOracleQuotable(pstrPwd)) {
              _traceHelper.Error(_txtHelper.GetText("errExecSQL") + Config.LocalPlatformBr + "Invalid folder name or password for Oracle.");
              return "ko";
            }
            // "set define off" stops sqlplus from treating "&" in the password as a substitution
            // variable.
            strSQLFile = "set define off\nalter user \"" + pstrFolder.ToUpperInvariant() + "\" identified by \"" + pstrPwd + "\" ;\ncommit;\nexit";
            dbaPassword = helperSolution.GetOracleSystemPwd();
            if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
              strCommand = ". " + strDataBaseRuntimePath + "/.profile\n";
              // On Unix the script path uses ${TMPDIR} and on Windows %TMPDIR%, while the file is
              // uploaded to GetSrcRuntimeTmpDir, so the runtime environment must point to the same
              // directory.
              strCommand += "sqlplus " + helperSolution.GetOracleSystemLogin() + "/" + dbaPassword + " @${TMPDIR}/" + pstrFolder + ".sql\n";
              break;
            }

            strCommand = "Call " + strDataBaseRuntimePath + "\\bin\\env.bat\r\n";
            strCommand += "sqlplus " + helperSolution.GetOracleSystemLogin() + "/" + dbaPassword + " @%TMPDIR%\\" + pstrFolder + ".sql\r\n";
            break;
          case "AZUREPOOL":
          case "SQLSERVER":

            dbaPassword = helperSolution.GetSqlServerPassword();

            if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
              // Single quotes are doubled for the T-SQL literals, so a password of ab'c becomes
              // 'ab''c'.
              strSQLFile = "exec sp_password @new = '" + pstrPwd?.Replace("'", "''") + "', @loginame = '" + pstrFolder?.Replace("'", "''") + "' \nGO\n";
              strCommand = ". " + strDataBaseRuntimePath + "/.profile\n";
              strCommand += "\"" + helperSolution.GetSqlCmdPath() + "\"  -S " + helperSolution.GetSqlInstanceString() + "  -U " + helperSolution.GetSqlServerLogin() + "  -d " + _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlbase") + " -C  -i " + strTempRuntimePath + "/" + pstrFolder + ".sql  -P " + dbaPassword + "\n";
            } else {
              strSQLFile = "exec sp_password @new = '" + pstrPwd?.Replace("'", "''") + "', @loginame = '" + pstrFolder?.Replace("'", "''") + "' \r\nGO\r\n";
              strCommand = "Call " + strDataBaseRuntimePath + "\\bin\\env.bat\r\n";
              strCommand += "\"" + helperSolution.GetSqlCmdPath() + "\"  -S " + helperSolution.GetSqlInstanceString() + "  -U " + helperSolution.GetSqlServerLogin() + "  -d " + _adxSolutionSrc.ComponentDatabase.GetStringValue("database.lornetro.sqlbase") + " -C  -i " + strTempRuntimePath + "\\" + pstrFolder + ".sql  -P " + dbaPassword + "\r\n";

            }
            break;
          case "POSTGRESQL":
            // The folder's login is the role named after the folder; the values go to psql as variables.
            strSQLFile = "ALTER ROLE :\"fld\" PASSWORD :'pwd';\n";
            dbaPassword = SolutionHelper.GetAuroraPostgreSQLPassword(_adxSolutionSrc.ComponentDatabase.ToXml());
            // The folder role is lowercased. On Unix the password is single-quoted with each '
            // written as '\'' (ab'c gives 'ab'\''c'). ON_ERROR_STOP makes psql return an error
            // status.
            string psqlArgs = " -U " + helperSolution.GetAuroraPostgreSQLLogin() + " -v ON_ERROR_STOP=1 -v fld=" + pstrFolder?.ToLowerInvariant() + " -v pwd=" + (_sadfsqSolutionSrc.Platform == CST_UNIX ? "'" + pstrPwd.Replace("'", "'\\''") + "'" : "\"" + pstrPwd + "\"") + " -f " + strTempRuntimePath + fileSep + pstrFolder + ".sql";
            if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
              strCommand = ". " + strDataBaseRuntimePath + "/.profile\n";
              // PGPASSWORD set on the same line applies only to that psql run, and host, port and
              // database come from the runtime environment.
              strCommand += "PGPASSWORD=\"" + dbaPassword + "\" \"" + helperSolution.GetPSQLCmd() + "\" -q -h ${DB_SERVERNAME} -p ${DB_PORT} -d ${PGSQL_SID}" + psqlArgs + "\n";
              break;
            }
            strCommand = "Call " + strDataBaseRuntimePath + "\\bin\\env.bat\r\n";
            strCommand += "set \"PGPASSWORD=" + dbaPassword + "\"\r\n\"" + helperSolution.GetPSQLCmd() + "\" -q -h %DB_SERVERNAME% -p %DB_PORT% -d %PGSQL_SID%" + psqlArgs + "\r\n";
            break;
          default:
            _traceHelper.Error($"Unknown database type  {_adxSolutionSrc.ComponentDatabase.Type}. (LibAdm.ReadAdxInstallsXml)");
            return "ko";
        }

        // Placing the file SQL into the remote system
        strRetVal = _sadfsqSolutionSrc.PutFile(strTempRuntimePath + fileSep + pstrFolder + ".sql", strSQLFile);
        if (strRetVal != CST_RESPONSE_OK) {
          _traceHelper.Error(_txtHelper.GetText("errPutSql") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strTempRuntimePath + fileSep + pstrFolder + ".sql");
          return "ko";
        }
        // Client-side command logging is off while the admin password is in the command text.
        _sadfsqSolutionSrc.LogCommandDebug = false;
        strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
        _sadfsqSolutionSrc.LogCommandDebug = true;
        if (Config.GDEBUG) {
          _traceHelper.Debug("Command: \n" + strCommand.Replace(dbaPassword, "<hidden>"));
        }
        // The SQL file, which holds the new password, is deleted before the result is checked, so
        // it is removed on failure too.
        _sadfsqSolutionSrc.DelFile(strTempRuntimePath + fileSep + pstrFolder + ".sql");
        if (strRetVal != CST_RESPONSE_OK || strErr != "") {
          _traceHelper.Error(_txtHelper.GetText("errExecSQL") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strOut + Config.LocalPlatformBr + strErr);
          _traceHelper.Debug($"Error in ChangeFolderPassword(pstrFolder:{pstrFolder}, newPassword:<hidden>) while launched command: {HidePassword(strCommand?.Replace(helperSolution.GetSqlServerPassword(), "<hidden>"), dbaPassword)}   Error: {strErr}");
          return "ko";
        }

      } else {
        return "ko";
      }
      _traceHelper.Info(_txtHelper.GetText("msgEndDbPwd"));
      return "ok";
    }


    /// <summary>
    /// Tells whether a value can be written as an Oracle double-quoted name or password.
    /// </summary>
    private static bool IsOracleQuotable(string value) {
      // Rejects null or empty values and any value with a double quote, CR, LF or NUL. For example
      // ab"c gives false, since the quote would end the quoted name.
      return !string.IsNullOrEmpty(value) && value.IndexOfAny(new[] { '"', '\r', '\n', '\0' }) < 0;
    }

    /// <summary>
    /// CreateAdxFile
    /// </summary>
    public string CreateAdxFile(string folderName, string pstrPwd) {
      SolutionHelper helperSolution = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);
      // Delegates to SolutionHelper.CreateAdxFile for the source solution and selected runtime,
      // and returns its result unchanged.
      return helperSolution.CreateAdxFile(folderName, pstrPwd, _traceHelper);
    }

    /// <summary>
    /// AdxFileBatch
    /// </summary>
    public string AdxFileBatch(string pstrFolder, string pstrPwd) {
      // Updates the batch server's password file only when the folder is the main folder. The
      // batch directory comes from ABATPAR through a SQL query.
      _traceHelper.Info(_txtHelper.GetText("msgBeginAdxFileBatch"));

      if (SadfsqConnectSrc(ref _sadfsqSolutionSrc)) {
        string strCommand = null;
        string folder = _adxSolutionSrc.ComponentApplication.GetStringValue("application.folders.flddirmain");
        // The main folder name is the last segment of the configured main folder path, split with
        // the source host's separator.
        string folderName = folder.Substring(folder.LastIndexOf(_sadfsqSolutionSrc.PfSeparator) + 1);

        SolutionHelper helperSolution = new SolutionHelper(_adxSolutionSrc, GetSrcRuntimeComponent(), _cfgConfig);
        string strSolutionPath = GetSrcRuntimePath();

        // For any other folder nothing is done, and the method returns "ok" after tracing
        // "msgNotFldMain".
        if (folderName == pstrFolder) {
          // Method OCI or ODBC
          switch (_adxSolutionSrc.ComponentDatabase.Type?.ToUpper()) {
            case "ORACLE":
              if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
                strCommand = ". " + strSolutionPath + "/.profile\n";
                // The folder's own login and new password run the query. On Unix the login string
                // is single-quoted with ' written as '\''.
                strCommand += "echo select APPLI_0 from ABATPAR where rownum=1 \\; | sqlplus -S -L '" + pstrFolder + "/" + pstrPwd.Replace("'", "'\\''") + "'\n";
              } else {
                strCommand = "Call " + strSolutionPath + "\\bin\\env.bat\r\n";
                strCommand += "echo select APPLI_0 from ABATPAR where rownum=1 ; | %EXE_SQL% -S -L \"" + pstrFolder + "/" + pstrPwd + "\"\r\n";
              }
              break;
            case "AZUREPOOL":
            case "SQLSERVER":
              if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
                strCommand = ". " + strSolutionPath + "/.profile\n";
                strCommand += helperSolution.GetSqlCmdOrOSqlVAR() + " -U " + helperSolution.GetSqlServerLogin() + " -S %DB_NAM% -d %SQLS7_SID% -Q \"SET NOCOUNT ON select top 1 APPLI_0 from " + pstrFolder + ".ABATPAR\" -P \"" + helperSolution.GetSqlServerPassword() + "\" \r\n";
              } else {
                strCommand = "Call " + strSolutionPath + "\\bin\\env.bat\r\n";
                strCommand += helperSolution.GetSqlCmdOrOSqlVAR() + " -U " + helperSolution.GetSqlServerLogin() + " -S %DB_NAM% -d %SQLS7_SID% -Q \"SET NOCOUNT ON select top 1 APPLI_0 from " + pstrFolder + ".ABATPAR\" -P \"" + helperSolution.GetSqlServerPassword() + "\" \r\n";
              }
              break;
            default:
              _traceHelper.Error($"Unknown database type : {_adxSolutionSrc.ComponentDatabase.Type?.ToUpper()}. ( LibAdm.AdxFileBatch)");
              // An unknown type returns a dedicated code rather than "ko", so the step's status
              // shows that code.
              return "ERR_UNKNOWN_DATABASE_TYPE";
          }

          // Check/find the remote Batch file path
          string strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out string strOut, out var strErr);
          if (strRetVal != CST_RESPONSE_OK || strErr != "") {
            _traceHelper.Error(_txtHelper.GetText("errFindBatchSrv") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strOut + Config.LocalPlatformBr + strErr);
            return "ko";
          }

          string strLine = null;
          using (StringReader itReader = new StringReader(strOut)) {
            string readLine;
            while ((readLine = itReader.ReadLine()) != null) {
              // The value is read from the line right after the first line starting with "------",
              // the column separator under the header in the query output.
              if (readLine.Trim().StartsWith("------", StringComparison.Ordinal)) {
                strLine = itReader.ReadLine();
                break;
              }
            }
          }
          if (strLine == null) {
            _traceHelper.Error(_txtHelper.GetText("errNoFindBatchSrv") + Config.LocalPlatformBr + strOut);
            return "ko";
          }

          strLine = strLine.Trim();
          // The query result is treated as a path relative to the runtime path.
          string strBatchPath = strSolutionPath + _sadfsqSolutionSrc.PfSeparator + strLine;

          // APL.ini checked
          strRetVal = _sadfsqSolutionSrc.IsFileExist(strBatchPath + _sadfsqSolutionSrc.PfSeparator + "APL.ini");
          // APL.ini doesn't exists
          if (strRetVal != CST_RESPONSE_OK) {
            // With no APL.ini, X3 or GX folders with application major version from 80 to below
            // 130 return "ok"; any other case only warns and falls through to "warn".
            Version solutionVersion = helperSolution.ApplicationVersion(pstrFolder);
            if ((pstrFolder.Equals("X3") || pstrFolder.Equals("GX")) && solutionVersion?.Major >= 80 && solutionVersion?.Major < 130) {
              _traceHelper.Info($"'{pstrFolder}' application version '{solutionVersion}': No Batch file (APL.ini) to update.");
              _traceHelper.Info(this._txtHelper.GetText("msgEndAdxFileBatch"));
              return "ok";
            }
            _traceHelper.Warning(_txtHelper.GetText("errNoFindBatchSrv") + Config.LocalPlatformBr + strLine);
          }
          // APL.ini exists 
          else {
            // Update APL.ini + .adx file 
            string pwdAdx = _adxSolutionSrc.ComponentDatabase.Type == "ORACLE" ? "adxora " : "adxodbc ";
            if (_sadfsqSolutionSrc.Platform == CST_UNIX) {
              strCommand = "cp -f ";
            } else {
              strCommand = "copy /Y ";
            }
            strCommand += _adxSolutionSrc.ComponentApplication.Path + _sadfsqSolutionSrc.PfSeparator + pstrFolder + _sadfsqSolutionSrc.PfSeparator + pwdAdx + strBatchPath;
            // Launch command
            strRetVal = _sadfsqSolutionSrc.RunCmd(strCommand, out strOut, out strErr);
            if (strRetVal != CST_RESPONSE_OK || strErr != "") {
              _traceHelper.Error(_txtHelper.GetText("errUpdBatchSrv") + Config.LocalPlatformBr + strRetVal + Config.LocalPlatformBr + strOut + Config.LocalPlatformBr + strErr);
              return "ko";
            }
            //All OK
            _traceHelper.Warning(_txtHelper.GetText("msgBatchUpdOk") + Config.LocalPlatformBr + _txtHelper.GetText("msgRestartBatchSrv"));
          }
          _traceHelper.Info(_txtHelper.GetText("msgEndAdxFileBatch"));
          return "warn";
        }
        _traceHelper.Info(_txtHelper.GetText("msgNotFldMain"));
      } else {
        return "ko";
      }
      _traceHelper.Info(_txtHelper.GetText("msgEndAdxFileBatch"));
      return "ok";
    }

    #region launch

    /// <summary>
    /// LaunchFolderConfiguration
    /// </summary>
    public void LaunchFolderConfiguration() {
      try {
        string strRetVal = "ok";
        
         _traceHelper.Info("---------------------------------------------------------------------");
        _traceHelper.Info(_txtHelper.GetText("lblStartPgFold"));
        _traceHelper.Info("---------------------------------------------------------------------");

        _traceHelper.Info(_txtHelper.GetText("lblStartProgress") + " " + DateTime.Now.ToString());

        // Steps follow the three captions from CreateSteps. Each runs only while the previous
        // result is exactly "ok", compared case-insensitively.
        _nCurrentStep = -1;

        // Etape 1 : Changer le passwd folder,  creer le .adx et le fichier batch
        if (strRetVal.Equals("ok", StringComparison.OrdinalIgnoreCase)) {
          _nCurrentStep++;
          _lstStepState[_nCurrentStep] = "run";
          CreateProgressFile();

          // Changer le PASSWD
          strRetVal = this.ChangeFolderPassword(this._parameterFolderName, this._parameterPwdFolder);

          // The step's return value becomes its status, so "warn" or a code appears in the
          // progress XML as is.
          _lstStepState[_nCurrentStep] = strRetVal;
          CreateProgressFile();
        }
        // Etape 2 : update the ADX File / add application
        if (strRetVal.Equals("ok", StringComparison.OrdinalIgnoreCase)) {

          _nCurrentStep++;
          _lstStepState[_nCurrentStep] = "run";
          CreateProgressFile();

          // Create ADX File
          strRetVal = this.CreateAdxFile(this._parameterFolderName, this._parameterPwdFolder);

          _lstStepState[_nCurrentStep] = strRetVal;
          CreateProgressFile();
        }
        // Etape 3 : Update the batch file APL.ini
        if (strRetVal.Equals("ok", StringComparison.OrdinalIgnoreCase)) {

          _nCurrentStep++;
          _lstStepState[_nCurrentStep] = "run";
          CreateProgressFile();

          // Update the batch file
          strRetVal = this.AdxFileBatch(this._parameterFolderName, this._parameterPwdFolder);

          _lstStepState[_nCurrentStep] = strRetVal;
          CreateProgressFile();
        }
        _traceHelper.Info(_txtHelper.GetText("lblEndProgress") + " "+ DateTime.Now.ToString());

        _traceHelper.Info("---------------------------------------------------------------------");
        _traceHelper.Info(_txtHelper.GetText("lblEndProgressDB"));
        _traceHelper.Info("---------------------------------------------------------------------");
      } catch (Exception ex) {
        // The step that threw is marked "ko". _nCurrentStep points at it because it is incremented
        // before any work.
        _lstStepState[_nCurrentStep] = "ko";
        CreateProgressFile();

        _traceHelper.Fatal("configuration aborted");
        _traceHelper.Fatal(ex.Message);
        if (Config.GDEBUG) {
          _traceHelper.Fatal(ex.StackTrace);
        }
      } finally {
        // Try to close the socket with SADFSQ
        _sadfsqSolutionDest?.Close();
        _sadfsqSolutionSrc?.Close();

        // The end time is written into the current progress document, and listeners get a final
        // notification.
        this.XmlProgress.SelectSingleNode("/progress/header/endtime").InnerText = DateTime.Now.ToShortTimeString();

        OnProgressChanged(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Launch
    /// </summary>
    public void Launch() {
      try {
        string strRetVal = "ok";

        DateTime begin_time = DateTime.Now;

        _traceHelper.Info("---------------------------------------------------------------------");
        _traceHelper.Info(_txtHelper.GetText("lblStartPgFold"));
        _traceHelper.Info("---------------------------------------------------------------------");

        // The source runtime XML is used only to trace which runtime the run starts from.
        XmlDocument srcComponent = GetSrcRuntimeComponent();
        _traceHelper.Info("Starting configuration from Runtime " + srcComponent?.SelectSingleNode("/module").Attributes["name"]?.InnerText + @" '" + srcComponent?.SelectSingleNode("/module/component.runtime.servername")?.InnerText + "',  " + srcComponent?.SelectSingleNode("/module/component.runtime.platform")?.InnerText);

        // Is the source folder located on the same location as the listened Runtime ? From solution point of view
        string fileSep = (this._adxSolutionSrc.ConfigPath.StartsWith("/", StringComparison.Ordinal) ? "/" : "\\");

        // The solutions
        string folderSVGHisto_Histo = null;
        string folderSVG_Histo = null;
        bool bHisto = false;

        // The histo folders are only manage on source server.
        // The SVG folders are always the same relative to the solution. 
        List<string> lstTables_NotHisto = new List<string>();
        List<string> lstTables_Histo = null;

        List<string> lstCandidatesViews_NotHisto = new List<string>();
        List<string> lstCandidatesViews_Histo = null;

        string strFolderPath_NotHisto = this._adxSolutionSrc.ConfigPath + fileSep + this._parameterFolderName;

        // Default SVG location is <ConfigPath>/<folder>/<SVG>; an absolute path given to the
        // constructor replaces it.
        string strFolderAndSVGPath_NoHisto = this._adxSolutionSrc.ConfigPath + fileSep + this._parameterFolderName + fileSep + this._parameterSVGFolder;
        // In case of absolute path.       
        if (!string.IsNullOrEmpty(_SVGAbsPath)) {
          strFolderAndSVGPath_NoHisto = _SVGAbsPath;
        }


        // Get the informations for Historical folders
        if (!string.IsNullOrEmpty(this._parameterFolderHisto)) {
          bHisto = true;
          folderSVG_Histo = this._adxSolutionSrc.ConfigPath + fileSep + this._parameterFolderHisto;
          folderSVGHisto_Histo = this._adxSolutionSrc.ConfigPath + fileSep + this._parameterFolderHisto + fileSep + this._parameterSVGFolderHisto;
          lstTables_Histo = new List<string>();
          lstCandidatesViews_Histo = new List<string>();
        }

        // _nCurrentStep advances once per started step, in the order CreateSteps used; the histo
        // pass shares the step of its main pass.
        _nCurrentStep = -1;
        // TYPE_EXPORT (1) or TYPE_DUPLICATOR (2)
        if (_typeConfig == CST_EXPORT_FOLDER || _typeConfig == CST_REMOTEIMPORT_OR_DUP_FOLDER) {


          // Etape 1 : Create SRC folder and SVG folder if not exist in SRC and COMMON
          if (strRetVal == "ok") {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();

            // The historical pass runs only when the main pass returned "ok", and its result
            // replaces the main one.
            strRetVal = this.CreateSVG(strFolderAndSVGPath_NoHisto, this._deleteSvgFolder);
            if (strRetVal == "ok"  & bHisto == true) {
              strRetVal = this.CreateSVG(folderSVGHisto_Histo, this._deleteSvgFolder);
            }

            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
          // Etape 2 : Retrieving the list of SQL Tables
          if (strRetVal == "ok") {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();

            // The lists filled here drive every later export step; the historical folder gets
            // separate lists.
            strRetVal = this.GetListTables(strFolderPath_NotHisto, lstTables_NotHisto, lstCandidatesViews_NotHisto);
            if (strRetVal == "ok"  & bHisto == true) {
              strRetVal = this.GetListTables(folderSVG_Histo, lstTables_Histo, lstCandidatesViews_Histo);
            }

            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
          // Etape 3 : Export tables
          if (strRetVal == "ok") {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();
            // Table data is extracted for the main folder and then, if present and successful, for
            // the historical folder.
            strRetVal = this.ExtractTables(_parameterFolderName, strFolderPath_NotHisto, strFolderAndSVGPath_NoHisto, lstTables_NotHisto, lstCandidatesViews_NotHisto, _SVGNoData, _originalSize);
            if (strRetVal == "ok" && bHisto) {
              strRetVal = this.ExtractTables(_parameterFolderHisto, folderSVG_Histo, folderSVGHisto_Histo, lstTables_Histo, lstCandidatesViews_Histo, _SVGNoData, _originalSize);
            }

            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
          // Etape 4 : Extracting the sequences
          if (strRetVal == "ok") {
            // Dereferences the source client directly, relying on earlier steps having opened it.
            _sadfsqSolutionSrc.SetLongTimeout();
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();

            strRetVal = this.ExtractSequence(_parameterFolderName, _DBAdminPasswd, strFolderAndSVGPath_NoHisto, lstTables_NotHisto, lstCandidatesViews_NotHisto, _SVGNoData, this._UseDbImport);
            if (strRetVal == "ok"  & bHisto == true) {
              strRetVal = this.ExtractSequence(_parameterFolderHisto, folderSVG_Histo, folderSVGHisto_Histo, lstTables_Histo, lstCandidatesViews_Histo, _SVGNoData, this._UseDbImport);
            }
            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
          // Etape 5 : Extracting the srf
          if (strRetVal == "ok") {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();

            // The srf step takes the relative SVG name and the full path; the relative name is
            // used only by the old Unix awk variant.
            strRetVal = this.CreateSrf(_parameterFolderName, _parameterSVGFolder, strFolderAndSVGPath_NoHisto, lstTables_NotHisto, lstCandidatesViews_NotHisto, _SVGNoData);
            if (strRetVal == "ok"  & bHisto == true) {
              strRetVal = this.CreateSrf(_parameterFolderHisto, _parameterSVGFolderHisto, folderSVGHisto_Histo, lstTables_Histo, lstCandidatesViews_Histo, _SVGNoData);
            }

            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
          // Etape 6 : Export the database if any
          if (strRetVal == "ok" && this._UseDbImport) {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();

            strRetVal = this.ExportDatabaseDump(_parameterFolderName, _DBAdminPasswd, strFolderAndSVGPath_NoHisto, lstTables_NotHisto, lstCandidatesViews_NotHisto, _SVGNoData, this._UseDbImport);
            if (strRetVal == "ok" & bHisto == true) {
              strRetVal = this.ExportDatabaseDump(_parameterFolderHisto, _DBAdminPasswd, folderSVGHisto_Histo, lstTables_Histo, lstCandidatesViews_Histo, _SVGNoData, this._UseDbImport);
            }
            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }

        }

        // TYPE_IMPORT (3) ou TYPE_DUPLICATION (2)
        if (_typeConfig == CST_IMPORT_FOLDER || _typeConfig == CST_REMOTEIMPORT_OR_DUP_FOLDER) {
          // Etape 6 : Create the remote archive from SRC part
          if (strRetVal == "ok") {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();
            // In case of CST_REMOTEIMPORT_OR_DUP_FOLDER, we need to locally create the archive for embedded components (RCO, SLM) in legacy SOLUTION (IE for SOLUTION < 90).
            // This method launches remote commands into each Source component.
            strRetVal = this.ArchiveCreate(_parameterFolderName, _parameterSVGFolder);
            if ((strRetVal == "ok" || strRetVal == "warn") & bHisto == true) {
              strRetVal = this.ArchiveCreate(_parameterFolderHisto, _parameterSVGFolderHisto);
            }

            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
          // Etape 7 : Transfert the remote archive or create a local archive if Source et Destination componant runtimes are located on the same box
          if (strRetVal == "ok" || strRetVal == "warn") {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();
            // Different solutions move archive pieces between hosts; the same solution copies
            // folders directly under the new name.
            if (this._adxSolutionDest.Name != this._adxSolutionSrc.Name) {
              strRetVal = this.TransferFolder(this._parameterFolderName);
            } else {
              strRetVal = this.CopyFolder(this._parameterFolderName, this._parameterNewFolder, strFolderAndSVGPath_NoHisto);
            }

            // test if histo folder exists
            if ((strRetVal == "ok" || strRetVal == "warn") & bHisto) {
              if (this._adxSolutionDest.Name != this._adxSolutionSrc.Name) {
                strRetVal = this.TransferFolder(this._parameterFolderHisto);
              } else {
                strRetVal = this.CopyFolder(this._parameterFolderHisto, this._parameterNewFolderHisto, folderSVGHisto_Histo);
              }
            }

            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
          // Etape 8 : Expanding the archive
          if (strRetVal == "ok" || strRetVal == "warn") {
            _nCurrentStep++;
            _lstStepState[_nCurrentStep] = "run";
            CreateProgressFile();

            // Expansion runs only for different solutions; ArchiveExpand returns "ok" right away
            // for the same solution.
            strRetVal = this.ArchiveExpand(_parameterFolderName, _parameterNewFolder, this._parameterSVGFolder, this._UseDbImport);
            if ((strRetVal == "ok" || strRetVal == "warn") & bHisto == true) {
              strRetVal = this.ArchiveExpand(_parameterFolderHisto, _parameterNewFolderHisto, this._parameterSVGFolderHisto,this._UseDbImport);
            }

            _lstStepState[_nCurrentStep] = strRetVal;
            CreateProgressFile();
          }
        }

        TimeSpan diffTime = DateTime.Now.Subtract(begin_time);
        _traceHelper.Info(_txtHelper.GetText("lblEndProgress") + $"  ({diffTime})");

        _traceHelper.Info("---------------------------------------------------------------------");
        _traceHelper.Info(_txtHelper.GetText("lblEndProgressDB"));
        _traceHelper.Info("---------------------------------------------------------------------");
      } catch (Exception ex) {
        // Marks the step that threw as "ko" and rebuilds the progress XML before tracing the
        // exception.
        _lstStepState[_nCurrentStep] = "ko";
        CreateProgressFile();

        _traceHelper.Fatal("configuration aborted");
        _traceHelper.Fatal(ex.Message);
        if (Config.GDEBUG) {
          _traceHelper.Fatal(ex.StackTrace);
        }
      } finally {
        // Try to close the socket with SADFSQ
        _sadfsqSolutionDest?.Close();
        _sadfsqSolutionSrc?.Close();

        // The end time is written into the final progress document, and listeners get one last
        // notification.
        this.XmlProgress.SelectSingleNode("/progress/header/endtime").InnerText = DateTime.Now.ToShortTimeString();

        OnProgressChanged(EventArgs.Empty);
      }
    }
    #endregion
  }
}
