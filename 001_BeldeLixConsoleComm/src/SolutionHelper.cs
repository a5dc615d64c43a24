/*
 * Answers questions about a solution's selected runtime, database and application components, and
 * builds the command lines, tool paths and files used to configure them. The constructor picks the
 * selected runtime from a module XML, or falls back to the solution's default main runtime. Many
 * instance methods then read settings through GetParameterValue. It prefers the AdxAdmin install
 * record while the component is in UPDATE or IDLE state, and the component's own value otherwise.
 * A lazily created AdxAdminHelper is shared state: it supplies install records, the runtime
 * platform when the component names none, and the remote command client that runs scripts on the
 * runtime server. Runtime version gates (major 91, 95, 96, below 140) choose between sqlcmd and
 * osql, allow multithreading on Linux and enable PowerShell checks, while static helpers persist
 * default-runtime settings, map error codes to exceptions, and write batch and solution XML files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;
using static BeldeLix.Console.Resources.Configuration.ConfigCST;
using static BeldeLix.Console.Comm.Client.AdxServer;
using System.Security;
using System.Net;
using System.Windows.Forms;
using System.Net.Sockets;
using static BeldeLix.Console.Resources.Configuration.Config;

namespace BeldeLix.Console.Comm
{
  /// <summary>
  /// Each instance is bound to one solution and one selected runtime for its whole life; both
  /// properties have private setters and are assigned only in the constructor.
  /// </summary>
  public class SolutionHelper
  {
    /// <summary>
    /// Configuration passed at construction. It may be null, in which case GetParameterValue skips
    /// the install-record lookup and reads only component values.
    /// </summary>
    private readonly Config cfgConfig;
    /// <summary>
    /// Created on first use from the solution, the selected runtime's XML and cfgConfig, then
    /// reused, so install lookups, platform checks and every remote command go through the same
    /// helper.
    /// </summary>
    private AdxAdminHelper adxAdminHelper;
    /// <summary>
    /// Client executable names; GetPSQLCmd(XmlDocument) appends PSQLCMD after the bin folder, and
    /// GetSqlCmdPath chooses between the sqlcmd and osql names by runtime version.
    /// </summary>
    public const string PSQLCMD = "psql";
    public const string SQLCMD = "sqlcmd";
    public const string OSQL = "osql";

    /// <summary>
    /// Runtime version markers; each getter builds a new Version, so callers may compare against
    /// them freely, e.g. a runtime of 96.3 is at least Runtime96_2 but below Runtime96_4.
    /// </summary>
    public static System.Version Runtime91
    {
      get => new System.Version(91, 0);
    }

    public static System.Version Runtime95
    {
      get => new System.Version(95, 0);
    }

    public static System.Version Runtime96
    {
      get => new System.Version(96, 0);
    }

    public static System.Version Runtime96_2
    {
      get => new System.Version(96, 2);
    }

    public static System.Version Runtime96_3
    {
      get => new System.Version(96, 3);
    }

    public static System.Version Runtime96_4
    {
      get => new System.Version(96, 4);
    }

    public IAdxSolution AdxSolution { get; private set; }

    /// <summary>
    /// The runtime component that version, platform, path, credential and remote-command queries
    /// refer to; set once in the constructor.
    /// </summary>
    public IAdxComponent SelectedRuntime { get; private set; }

    public static int BulkDefaultSize => 10000;

    public SolutionHelper(IAdxSolution padxSolution, XmlDocument xmlComposantRuntime, Config pcfgConfig)
    {
      AdxSolution = padxSolution;
      cfgConfig = pcfgConfig;
      // Looks the runtime up by the module's name attribute, its component.runtime.servername
      // element and its type attribute; each step is null-conditional, so a null XML passes null
      // keys and a null solution leaves the result null.
      SelectedRuntime = padxSolution?.GetComponentRuntime(xmlComposantRuntime?.SelectSingleNode("/module")?.Attributes["name"]?.InnerText, xmlComposantRuntime?.SelectSingleNode("/module/component.runtime.servername")?.InnerText, xmlComposantRuntime?.SelectSingleNode("/module")?.Attributes["type"]?.InnerText);
      // When nothing matches, the solution's default main runtime is used, so a missing or
      // unmatched module XML still yields a runtime whenever the solution has one.
      if (SelectedRuntime == null)
        SelectedRuntime = AdxSolution?.DefaultMainRuntimeComponent;
    }

    /// <summary>
    /// Negation of AreEqualsIC, so two null strings count as not equal: AreNotEqualsIC(null, null)
    /// is true.
    /// </summary>
    public static bool AreNotEqualsIC(string string1, string string2)
    {
      return !SolutionHelper.AreEqualsIC(string1, string2);
    }

    /// <summary>
    /// Invariant, case-insensitive equality that is false whenever string1 is null: ("Win64",
    /// "WIN64") is true, (null, null) is false.
    /// </summary>
    public static bool AreEqualsIC(string string1, string string2)
    {
      return string1 != null && string1.Equals(string2, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// A null argument means SelectedRuntime. The status is read from the AdxAdmin install record,
    /// not from the component's own settings.
    /// </summary>
    public bool IsUpdateMode(IAdxComponent componentSolution)
    {
      IAdxComponent adxComponent = componentSolution;
      if (componentSolution == null)
        adxComponent = SelectedRuntime;
      // The key is built from the lower-cased family, e.g. family RUNTIME gives
      // component.runtime.installstatus.
      string adxInstallValue = GetAdxInstallValue("component." + adxComponent.Family?.ToLower() + ".installstatus", adxComponent);
      bool isUpdateMode = false;
      // A missing status counts as not updating; the comparison ignores case, so "update" matches.
      if (adxInstallValue != null)
        isUpdateMode = adxInstallValue.Equals("UPDATE", StringComparison.CurrentCultureIgnoreCase);
      return isUpdateMode;
    }

    /// <summary>
    /// Same lookup as IsUpdateMode, true only when the install status reads IDLE in any case.
    /// </summary>
    public bool IsIdleMode(IAdxComponent componentSolution)
    {
      IAdxComponent adxComponent = componentSolution;
      if (componentSolution == null)
        adxComponent = SelectedRuntime;
      string adxInstallValue = GetAdxInstallValue("component." + adxComponent.Family?.ToLower() + ".installstatus", adxComponent);
      bool isIdleMode = false;
      if (adxInstallValue != null)
        isIdleMode = adxInstallValue.Equals("IDLE", StringComparison.CurrentCultureIgnoreCase);
      return isIdleMode;
    }

    public static bool NeedKerberosMode(string login, Config config)
    {
      bool needKerberos = false;
      if (login?.IndexOf("\\") > 0)
      {
        // The authentication-mode key must exist and its value must equal kerberos, case ignored;
        // an absent key or any other value leaves the result false.
        string parameterKey = config.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_AUTHENTICATION_MODE);
        if (config.ContainsKey(parameterKey))
        {
          string value = config.GetValue(parameterKey);
          if (!string.IsNullOrEmpty(value) && value.Equals("kerberos", StringComparison.CurrentCultureIgnoreCase))
            needKerberos = true;
        }
      }
      return needKerberos;
    }

    public static int DefaultMaxMultiThreads => 8;

    /// <summary>
    /// On a Windows runtime platform multithreaded export is always allowed. On Linux the runtime
    /// major version must be 95 to 139, so 94.x or an unreadable version disables it.
    /// </summary>
    public bool CanExportMultiThreaded()
    {
      bool canExportMultiThreaded = true;
      if (IsLinuxRuntimePlatform())
        canExportMultiThreaded = this.RuntimeSuperiorOrEqualsToR095();
      return canExportMultiThreaded;
    }

    /// <summary>
    /// Same rule as CanExportMultiThreaded, applied to import.
    /// </summary>
    public bool CanImportMultiThreaded()
    {
      bool canImportMultiThreaded = true;
      if (IsLinuxRuntimePlatform())
        canImportMultiThreaded = this.RuntimeSuperiorOrEqualsToR095();
      return canImportMultiThreaded;
    }

    /// <summary>
    /// Reads the verbose flag from the solution configuration; only true or yes, case ignored,
    /// enable it, and an absent key or any other value gives false.
    /// </summary>
    public static bool ValfilVerbose()
    {
      Config config = Config.GetConfig("solution");
      if (config.ContainsKey(config.GetModuleParameter(ConfigCST.CST_MODULE_VERBOSE_VALFIL)))
      {
        string verboseValue = config.GetValue(config.GetModuleParameter(ConfigCST.CST_MODULE_VERBOSE_VALFIL));
        if (!string.IsNullOrEmpty(verboseValue) && (verboseValue.Equals("true", StringComparison.InvariantCultureIgnoreCase) || verboseValue.Equals("yes", StringComparison.InvariantCultureIgnoreCase)))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Settings are consulted only when the solution has more than one main runtime; with zero or
    /// one, the default main runtime is returned directly.
    /// </summary>
    public static IAdxComponent GetDefaultRuntime(IAdxSolution adxSolution)
    {
      IAdxComponent adxComponent = adxSolution.DefaultMainRuntimeComponent;
      if (adxSolution.ComponentRuntimeMains?.Count > 1)
      {
        List<string> defaultRuntimeInSettings = SolutionHelper.GetDefaultRuntimeInSettings(adxSolution.Name);
        // The first setting item is the runtime name and the optional second one its server; if no
        // main runtime matches, the default is kept. Example: [RT2, srv2] selects main runtime RT2
        // on srv2.
        if (defaultRuntimeInSettings?.Count > 0)
          adxComponent = adxSolution.GetComponentRuntimeMain(defaultRuntimeInSettings[0], defaultRuntimeInSettings.Count > 1 ? defaultRuntimeInSettings[1] : null) ?? adxSolution.DefaultMainRuntimeComponent;
      }
      return adxComponent;
    }

    /// <summary>
    /// Parses the default-runtime setting of the solution configuration into a list holding a
    /// runtime name and an optional server name.
    /// </summary>
    public static List<string> GetDefaultRuntimeInSettings(string solutionName)
    {
      Config solutionConfig = Config.GetConfig("solution");
      List<string> defaultRuntimeInSettings = new List<string>();
      string defaultRuntimeSetting = null;
      if (solutionConfig.ContainsKey(solutionConfig.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME)))
        defaultRuntimeSetting = solutionConfig.GetValue(solutionConfig.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME));
      // A semicolon after the first character marks the multi-solution form
      // "SOL1:RT1,srv1;SOL2:RT2,srv2". The last entry starting with this solution's name plus a
      // colon wins, and the text after its first colon is kept. With no matching entry the value
      // becomes null and the list stays empty.
      if (defaultRuntimeSetting?.IndexOf(";") > 0)
      {
        string solutionEntry = defaultRuntimeSetting.Split(';').ToList().FindLast(p => p.StartsWith(solutionName + ":"));
        defaultRuntimeSetting = !string.IsNullOrEmpty(solutionEntry) ? solutionEntry.Substring(solutionEntry.IndexOf(":") + 1) : null;
      }
      // Example: "RT1,srv1" gives [RT1, srv1] and "RT1" gives [RT1]. Items split on commas are not
      // trimmed, while a single value is, so spaces around commas stay in the names.
      if (!string.IsNullOrEmpty(defaultRuntimeSetting))
      {
        if (defaultRuntimeSetting.IndexOf(',') >= 0)
        {
          foreach (string runtimeItem in defaultRuntimeSetting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            defaultRuntimeInSettings.Add(runtimeItem);
        }
        else
          defaultRuntimeInSettings.Add(defaultRuntimeSetting.Trim());
      }
      return defaultRuntimeInSettings;
    }

    /// <summary>
    /// Stores the selected runtime as "Solution:Runtime,Server" in the solution configuration and
    /// saves it.
    /// </summary>
    public static void SaveDefaultRuntimeInSettings(
      IAdxComponent selectedRuntime)
    {
      Config solutionConfig = Config.GetConfig("solution");
      string runtimeEntry = selectedRuntime.Solution.Name + ":" + selectedRuntime.Name + "," + selectedRuntime.ServerName;
      string defaultRuntimeSetting = solutionConfig.GetValue(solutionConfig.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME));
      // With existing multi-solution entries, this solution's last entry is removed, the new one
      // appended at the end and the list rejoined with semicolons; the same entry is also written
      // under the all-solutions default key. Example: "A:R1,s1;B:R2,s2" saving B:R3,s3 gives
      // "A:R1,s1;B:R3,s3".
      if (defaultRuntimeSetting?.IndexOf(";") > 0)
      {
        List<string> solutionEntries = new List<string>(defaultRuntimeSetting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList());
        string previousEntry = solutionEntries.ToList().FindLast(p => p.StartsWith(selectedRuntime.Solution.Name + ":"));
        if (!string.IsNullOrEmpty(previousEntry))
          solutionEntries.Remove(previousEntry);
        solutionEntries.Add(runtimeEntry);
        solutionConfig.SetValue(string.Format(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME, "solution"), string.Join(";", solutionEntries));
        solutionConfig.SetValue(ConfigCST.CST_MODULE_ALL_DEFAULT_RUNTIME, runtimeEntry);
      }
      else
        solutionConfig.SetValue(string.Format(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME, "solution"), runtimeEntry + ";");
      // Without such entries the value is replaced by the single entry plus a trailing semicolon,
      // which sends the next read through the multi-solution branch; the file is saved in both
      // cases.
      solutionConfig.SaveConfig();
    }

    /// <summary>
    /// Instance form: sqlcmd is taken as available when the selected runtime's major version is 91
    /// to 139; older runtimes use osql.
    /// </summary>
    public bool HasSqlCmd()
    {
      return this.RuntimeSuperiorOrEqualsToR091();
    }

    /// <summary>
    /// Null-safe: a null version makes both lifted comparisons false. Example: 96.4 gives true,
    /// 90.x gives false, 140.0 gives false.
    /// </summary>
    public static bool HasSqlCmd(System.Version runtimeVersion)
    {
      return runtimeVersion?.Major >= 91 && runtimeVersion?.Major < 140;
    }

    /// <summary>
    /// Parses the text with ParseHelper.ExtractVersion before applying the same 91 to 139 range.
    /// </summary>
    public static bool HasSqlCmd(string runtimeVersionStr)
    {
      return SolutionHelper.HasSqlCmd(ParseHelper.ExtractVersion(runtimeVersionStr));
    }

    /// <summary>
    /// Login and password variables share the major-91 threshold with sqlcmd.
    /// </summary>
    public bool HasLoginPasswordVariables()
    {
      return this.RuntimeSuperiorOrEqualsToR091();
    }

    public bool RuntimeSuperiorOrEqualsToR091()
    {
      return this.IsRuntimeSuperiorOrEqualsTo(91);
    }

    /// <summary>
    /// The upper bound of 140 keeps majors of 140 and above out of every threshold check, and a
    /// null version gives false. Example: major 95 checked against 92 is true.
    /// </summary>
    private bool IsRuntimeSuperiorOrEqualsTo(int majorVersion)
    {
      System.Version runtimeVersion = this.GetRuntimeVersion();
      return runtimeVersion?.Major >= majorVersion && runtimeVersion?.Major < 140;
    }

    public bool RuntimeSuperiorOrEqualsToR092()
    {
      return this.IsRuntimeSuperiorOrEqualsTo(92);
    }

    public bool RuntimeSuperiorOrEqualsToR095()
    {
      return this.IsRuntimeSuperiorOrEqualsTo(95);
    }

    public bool RuntimeSuperiorOrEqualsToR096()
    {
      return this.IsRuntimeSuperiorOrEqualsTo(96);
    }

    /// <summary>
    /// Reads application.http.useapache through GetParameterValue. An empty value on a component
    /// whose status is NOK means false, any other empty value means true, and a set value must
    /// equal true, case ignored.
    /// </summary>
    public bool UseApache(IAdxComponent applicationComponant)
    {
      string parameterValue = this.GetParameterValue("application.http.useapache", applicationComponant);
      if (string.IsNullOrEmpty(parameterValue) && applicationComponant.Status == CAdxComponentStatus.NOK)
        return false;
      return parameterValue != null && parameterValue.Equals("true", StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrEmpty(parameterValue);
    }

    /// <summary>
    /// XML variant without the status rule: a missing or empty element means true, "TRUE" in any
    /// case means true, anything else false.
    /// </summary>
    public static bool UseApache(XmlDocument xmlComposantApplication)
    {
      string innerText = xmlComposantApplication.SelectSingleNode("/module/application.http.useapache")?.InnerText;
      return innerText != null && innerText.Equals("true", StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrEmpty(innerText);
    }

    public System.Version ApplicationVersion(string folderId)
    {
      string versionText = this.GetParameterValue("component.application.version", this.AdxSolution.ComponentApplication);
      ISadFsq sadfsqClient = this.GetSadfsqClient();
      string xpath = "/INFOFOLDERS/ACTUAL/FOLDER[@ID='" + folderId + "']";
      XmlNode xmlNode = ConfigReadWriteHelper.ReadFoldersXml(this.AdxSolution.ComponentApplication.Path, sadfsqClient.GetHostName(), sadfsqClient, true)?.SelectSingleNode(xpath);
      if (xmlNode != null)
        versionText = xmlNode.SelectSingleNode("./VERSION")?.InnerText;
      return ParseHelper.ExtractVersion(versionText);
    }

    /// <summary>
    /// Returns the database server name unchanged, including any ",port" suffix.
    /// </summary>
    public string GetPSQLString()
    {
      return this.AdxSolution.ComponentDatabase.ServerName;
    }

    /// <summary>
    /// Builds a SQL Server instance address. Locally the default instance is ".", a named instance
    /// is ".\NAME", and with a port in dbServerName it is ".\NAME,port". Example: ("dbsrv,1433",
    /// "X3") gives ".\X3,1433".
    /// </summary>
    public string GetSqlInstanceString(string dbServerName, string sqlInstanceName, bool forceUseServerFullName = false)
    {
      string sqlInstanceString = ".";
      string instanceName = string.IsNullOrEmpty(sqlInstanceName) ? "MSSQLSERVER" : sqlInstanceName;
      if (!"MSSQLSERVER".Equals(instanceName))
      {
        sqlInstanceString = ".\\" + instanceName;
        if (!string.IsNullOrEmpty(this.GetDatabasePort(dbServerName)))
        {
          string databasePort = this.GetDatabasePort(dbServerName);
          sqlInstanceString = ".\\" + instanceName + "," + databasePort;
        }
      }
      // The server name replaces "." when forced, when the database is on a different host from
      // the application, or when the solution has several main runtimes or any full runtime.
      // Example: ("dbsrv", "X3") gives "dbsrv\X3", and with the default instance "dbsrv,1433"
      // stays "dbsrv,1433".
      if (forceUseServerFullName || this.IsRemoteDatabaseComponent() || this.AdxSolution.ComponentRuntimeMains?.Count > 1 || this.AdxSolution.ComponentRuntimesFull?.Count > 0)
      {
        sqlInstanceString = dbServerName + ("MSSQLSERVER".Equals(instanceName, StringComparison.CurrentCultureIgnoreCase) ? "" : "\\" + instanceName);
        if (!string.IsNullOrEmpty(this.GetDatabasePort(dbServerName)))
        {
          // The host is the text before the first comma, so the port moves after the instance
          // name: ("dbsrv,1433", "X3") gives "dbsrv\X3,1433".
          string serverHost = dbServerName.Substring(0, dbServerName.IndexOf(","))?.Trim();
          string databasePort = this.GetDatabasePort(dbServerName);
          if (!"MSSQLSERVER".Equals(instanceName, StringComparison.CurrentCultureIgnoreCase))
            sqlInstanceString = serverHost + "\\" + instanceName + "," + databasePort;
        }
      }
      return sqlInstanceString;
    }

    /// <summary>
    /// Takes the instance from database.lornetro.sqlinstance and uses the default instance name
    /// when the key is absent.
    /// </summary>
    public string GetSqlInstanceString(bool forceUseServerFullName)
    {
      return GetSqlInstanceString(this.AdxSolution.ComponentDatabase.ServerName, this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlinstance") ?? "MSSQLSERVER", forceUseServerFullName);
    }

    public string GetSqlInstanceString()
    {
      return GetSqlInstanceString(false);
    }

    /// <summary>
    /// Strips a ",port" suffix and returns the trimmed host, e.g. "pgsrv, 5432" gives "pgsrv"; a
    /// name without a comma is returned as is.
    /// </summary>
    public string GetPostgreSQLDb(string serverName)
    {
      if (!string.IsNullOrEmpty(this.GetDatabasePort(serverName)))
      {
        string serverHost = serverName.Substring(0, serverName.IndexOf(","))?.Trim();
        this.GetDatabasePort(serverName);
        return serverHost;
      }
      return serverName;
    }

    /// <summary>
    /// The port is the trimmed text after the first comma: "srv, 1433" gives "1433". A null name or
    /// one without a comma gives an empty string, which callers treat as no port.
    /// </summary>
    private string GetDatabasePort(string serverName)
    {
      return serverName != null && serverName.Contains(",") ? serverName.Substring(serverName.IndexOf(",") + 1)?.Trim() : string.Empty;
    }

    /// <summary>
    /// Checks the machine running this console, not the runtime server, through
    /// Config.LocalPlatform.
    /// </summary>
    public static bool IsConsoleRunningOnWindows()
    {
      return SolutionHelper.IsWindows(LocalPlatform);
    }

    public static bool IsConsoleRunningOnLinux()
    {
      return SolutionHelper.IsLinux(LocalPlatform);
    }

    /// <summary>
    /// For a manually configured database, the client platform is the platform of the runtime's
    /// AdxAdmin install; otherwise it is the database component's component.database.platform. An
    /// empty value counts as not Linux.
    /// </summary>
    public bool IsLinuxDbClientPlatform()
    {
      if (this.IsDisconnectedDatabase())
      {
        if (this.adxAdminHelper == null)
          this.adxAdminHelper = new AdxAdminHelper(this.AdxSolution, this.SelectedRuntime?.ToXml(), this.cfgConfig);
        return SolutionHelper.IsLinux(this.adxAdminHelper.GetAdxAdmAdxInstall().Platform);
      }
      return SolutionHelper.IsLinux(this.AdxSolution.ComponentDatabase.GetStringValue("component.database.platform"));
    }

    /// <summary>
    /// Anything not recognised as Linux, including an unknown platform, is treated as Windows.
    /// </summary>
    public bool IsWinRuntimePlatform()
    {
      return !this.IsLinuxRuntimePlatform();
    }

    /// <summary>
    /// Prefers the runtime's own component.runtime.platform. Only when that is empty does it ask
    /// the AdxAdmin install record, and a missing record gives false.
    /// </summary>
    public bool IsLinuxRuntimePlatform()
    {
      string stringValue = this.SelectedRuntime.GetStringValue("component.runtime.platform");
      if (!string.IsNullOrEmpty(stringValue))
        return SolutionHelper.IsLinux(stringValue);
      if (this.adxAdminHelper == null)
        this.adxAdminHelper = new AdxAdminHelper(this.AdxSolution, this.SelectedRuntime?.ToXml(), this.cfgConfig);
      return SolutionHelper.IsLinux(this.adxAdminHelper.GetAdxAdmAdxInstall()?.Platform);
    }

    /// <summary>
    /// Case-insensitive match against the WIN64 or WIN32 constants; null or empty gives false.
    /// </summary>
    public static bool IsWindows(string value)
    {
      return !string.IsNullOrEmpty(value) && (string.Compare(value, ConfigCST.CST_WIN64, true) == 0 || string.Compare(value, ConfigCST.CST_WIN32, true) == 0);
    }

    /// <summary>
    /// Case-insensitive match against the UNIX constant; null or empty gives false.
    /// </summary>
    public static bool IsLinux(string value)
    {
      return !string.IsNullOrEmpty(value) && string.Compare(value, ConfigCST.CST_UNIX, true) == 0;
    }

    /// <summary>
    /// Compares the full host names of the application and database servers.
    /// </summary>
    public bool IsRemoteDatabaseComponent()
    {
      return SolutionHelper.IsRemoteDb(this.AdxSolution.ComponentApplication?.ServerName, this.AdxSolution.ComponentDatabase?.ServerName, this.cfgConfig);
    }

    /// <summary>
    /// Remote only when both names resolve to non-empty full host names that differ, case ignored.
    /// If either one resolves empty, the database counts as local; names resolving to srv1 and SRV1
    /// are also local.
    /// </summary>
    public static bool IsRemoteDb(
      string serverApplicationName,
      string serverDbName,
      Config cfgConfig)
    {
      return !string.IsNullOrEmpty(Server.GetFullHostName(serverApplicationName, cfgConfig)) && !string.IsNullOrEmpty(Server.GetFullHostName(serverDbName, cfgConfig)) && !Server.GetFullHostName(serverApplicationName, cfgConfig).Equals(Server.GetFullHostName(serverDbName, cfgConfig), StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// True when the database component's component.database.manualconf flag is set;
    /// IsLinuxDbClientPlatform then takes the platform from the runtime side.
    /// </summary>
    public bool IsDisconnectedDatabase()
    {
      return this.AdxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf");
    }

    /// <summary>
    /// Central setting lookup. While cfgConfig exists and the install status is UPDATE or IDLE, the
    /// install record's value is tried first. An empty result falls back to the component's own
    /// value, and a null component then gives null.
    /// </summary>
    public string GetParameterValue(string paramName, IAdxComponent componentSolution)
    {
      string parameterValue = null;
      // A call makes up to three install-record lookups: the status for update, the status for
      // idle, then the parameter itself.
      if (this.cfgConfig != null && (this.IsUpdateMode(componentSolution) || this.IsIdleMode(componentSolution)))
        parameterValue = this.GetAdxInstallValue(paramName, componentSolution);
      if (string.IsNullOrEmpty(parameterValue))
        parameterValue = componentSolution != null ? componentSolution.GetStringValue(paramName) : null;
      return parameterValue;
    }

    /// <summary>
    /// Builds the shared AdxAdminHelper on first use, then reads the parameter from the install
    /// record matching the component and trims it; a missing record or key gives null.
    /// </summary>
    private string GetAdxInstallValue(string paramName, IAdxComponent componentSolutions)
    {
      if (this.adxAdminHelper == null)
        this.adxAdminHelper = new AdxAdminHelper(this.AdxSolution, this.SelectedRuntime?.ToXml(), this.cfgConfig);
      return this.adxAdminHelper.GetAdxInstallComponent(componentSolutions)?.GetStringValue(paramName)?.Trim();
    }

    /// <summary>
    /// Uses database.software.sqlsystemlogin when set, otherwise a fixed default system login.
    /// </summary>
    public string GetOracleSystemLogin()
    {
      string stringValue = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlsystemlogin");
      if (!string.IsNullOrEmpty(stringValue))
        return stringValue;
      return "system";
    }

    /// <summary>
    /// Decrypts the stored value with AdxServer.DecryptPasswd; no default applies.
    /// </summary>
    public string GetOracleSystemPwd()
    {
      return AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlsystempwd"));
    }

    /// <summary>
    /// Uses database.software.orainternallogin when set, otherwise a fixed internal login.
    /// </summary>
    public string GetOracleInternalLogin()
    {
      string stringValue = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.orainternallogin");
      if (!string.IsNullOrEmpty(stringValue))
        return stringValue;
      return "SYS";
    }

    /// <summary>
    /// XML variant reading /module/database.software.orainternallogin, trimmed, with the same
    /// fallback.
    /// </summary>
    public static string GetOracleInternalLogin(XmlDocument configComponentDatabase)
    {
      string innerText = configComponentDatabase.SelectSingleNode("/module/database.software.orainternallogin")?.InnerText.Trim();
      if (!string.IsNullOrEmpty(innerText))
        return innerText;
      return "SYS";
    }

    public string GetOracleInternalPwd()
    {
      return AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.orainternalpwd"));
    }

    /// <summary>
    /// AZUREPOOL databases fall back to their own fixed login when
    /// database.software.sqlinternallogin is empty; every other type falls back to "sa".
    /// </summary>
    public string GetSqlServerLogin()
    {
      string stringValue = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternallogin");
      if (this.AdxSolution.ComponentDatabase.Type == "AZUREPOOL")
      {
        if (!string.IsNullOrEmpty(stringValue))
          return stringValue;
        return "yoursa";
      }
      if (!string.IsNullOrEmpty(stringValue))
        return stringValue;
      return "sa";
    }

    /// <summary>
    /// XML variant. The type comes from the type attribute of the /module element, which must
    /// exist.
    /// </summary>
    public static string GetSqlServerLogin(XmlDocument configComponentDatabase)
    {
      string innerText = configComponentDatabase.SelectSingleNode("/module/database.software.sqlinternallogin")?.InnerText.Trim();
      if (configComponentDatabase.SelectSingleNode("/module").Attributes["type"].InnerText == "AZUREPOOL")
      {
        if (!string.IsNullOrEmpty(innerText))
          return innerText;
        return "yoursa";
      }
      if (!string.IsNullOrEmpty(innerText))
        return innerText;
      return "sa";
    }

    /// <summary>
    /// Falls back to a fixed postgres login when database.software.sqlinternallogin is unset.
    /// </summary>
    public string GetAuroraPostgreSQLLogin()
    {
      string stringValue = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternallogin");
      if (!string.IsNullOrEmpty(stringValue))
        return stringValue;
      return "postgres";
    }

    /// <summary>
    /// XML variant with no fallback: a missing element gives null and an empty one gives an empty
    /// string.
    /// </summary>
    public static string GetAuroraPostgreSQLLogin(XmlDocument configComponentDatabase)
    {
      return configComponentDatabase.SelectSingleNode("/module/database.software.sqlinternallogin")?.InnerText.Trim();
    }

    public string GetSqlServerPassword()
    {
      return AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));
    }

    /// <summary>
    /// Reads and decrypts /module/database.software.sqlinternalpwd; the element must exist.
    /// </summary>
    public static string GetSqlServerPassword(XmlDocument configComponentDatabase)
    {
      return AdxServer.DecryptPasswd(configComponentDatabase.SelectSingleNode("/module/database.software.sqlinternalpwd").InnerText);
    }

    /// <summary>
    /// Reads the same element as GetSqlServerPassword(XmlDocument), here for the PostgreSQL
    /// internal password.
    /// </summary>
    public static string GetAuroraPostgreSQLPassword(XmlDocument configComponentDatabase)
    {
      return AdxServer.DecryptPasswd(configComponentDatabase.SelectSingleNode("/module/database.software.sqlinternalpwd").InnerText);
    }

    /// <summary>
    /// The runtime service login is read directly from the selected runtime, without the
    /// install-record lookup.
    /// </summary>
    public string GetAdxServerLogin()
    {
      return this.SelectedRuntime.GetStringValue("runtime.login.adxserviceusr");
    }

    public string GetAdxServerPwd()
    {
      return AdxServer.DecryptPasswd(this.SelectedRuntime.GetStringValue("runtime.login.adxservicepwd"));
    }

    /// <summary>
    /// Decrypted folder password; a fixed default is returned when the stored value decrypts to
    /// empty.
    /// </summary>
    public string GetSqlServerDbFolderPwd()
    {
      string folderPwd = AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlfolderpwd"));
      if (!string.IsNullOrEmpty(folderPwd))
        return folderPwd;
      return "tiger";
    }

    /// <summary>
    /// Same key and fallback as GetSqlServerDbFolderPwd.
    /// </summary>
    public string GetAuroraDbFolderPwd()
    {
      string folderPwd = AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlfolderpwd"));
      if (!string.IsNullOrEmpty(folderPwd))
        return folderPwd;
      return "tiger";
    }

    /// <summary>
    /// Raw version text read through GetParameterValue, so an updating or idle runtime reports the
    /// install record's version.
    /// </summary>
    public string GetRawRuntimeVersion()
    {
      return this.GetParameterValue("component.runtime.version", this.SelectedRuntime);
    }

    /// <summary>
    /// The parsed form; the version gates above treat a null result as below every threshold.
    /// </summary>
    public System.Version GetRuntimeVersion()
    {
      string versionText = this.GetParameterValue("component.runtime.version", this.SelectedRuntime);
      return ParseHelper.ExtractVersion(versionText);
    }

    /// <summary>
    /// Returns the SQL client tools folder. On runtimes with sqlcmd (major 91 to 139) a tools
    /// folder is mandatory, read from runtime.odbc.tools and then database.software.sqlodbctools.
    /// If neither is set, it throws with the text from DiagnoticMSSqlServerOdbcToolsParameter.
    /// </summary>
    public string GetOdbcToolsDirectory()
    {
      string odbcTools = null;
      if (this.HasSqlCmd())
      {
        odbcTools = this.GetParameterValue("runtime.odbc.tools", this.SelectedRuntime)?.Trim();
        if (string.IsNullOrEmpty(odbcTools))
          odbcTools = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlodbctools")?.Trim();
        if (string.IsNullOrEmpty(odbcTools))
          throw new Exception(this.DiagnoticMSSqlServerOdbcToolsParameter());
      }
      // The database home, from runtime.odbc.dbhome and then database.software.dbhome, is returned
      // only when no tools folder was read, which happens on runtimes below 91.
      string odbcToolsDirectory = this.GetParameterValue("runtime.odbc.dbhome", this.SelectedRuntime)?.Trim();
      if (string.IsNullOrEmpty(odbcToolsDirectory))
        odbcToolsDirectory = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome")?.Trim();
      string toolsDirectory = odbcTools;
      if (string.IsNullOrEmpty(odbcTools))
          toolsDirectory = odbcToolsDirectory;
      return toolsDirectory;
    }

    /// <summary>
    /// Builds the error text: the first non-empty result of the runtime tools check, the
    /// manually-configured database check and the database tools check is appended to the localized
    /// errSqlODBCToolsRequired text.
    /// </summary>
    public string DiagnoticMSSqlServerOdbcToolsParameter()
    {
      string diagnosticMesg = this.CheckRuntimeODBCTools();
      if (string.IsNullOrEmpty(diagnosticMesg))
        diagnosticMesg = this.CheckDbComponentRemoteSQLServer();
      if (string.IsNullOrEmpty(diagnosticMesg))
        diagnosticMesg = this.CheckDbComponentSqlOdbcTools();
      string text = Resources.ResourceHelper.GetText(this.cfgConfig).GetText("errSqlODBCToolsRequired");
      string mesgsql = text + diagnosticMesg;
      return mesgsql;
    }

    /// <summary>
    /// PostgreSQL variant that runs only the runtime tools check.
    /// </summary>
    public string DiagnoticPostgreSqlOdbcToolsParameter()
    {
      string mesgpsql = this.CheckRuntimePsqlODBCTools();
      mesgpsql = Resources.ResourceHelper.GetText(this.cfgConfig).GetText("errSqlODBCToolsRequired") + mesgpsql;
      return mesgpsql;
    }

    /// <summary>
    /// Returns a line naming the missing parameter, or an empty string when GetParameterValue finds
    /// a value. The label compares references: SelectedRuntime gives Runtime, the application
    /// component gives Application, and any other component is reported as Database.
    /// </summary>
    private string CheckParamValueFriendlyMesg(
      string paramName,
      IAdxComponent component)
    {
      string friendlyMesg = string.Empty;
      if (string.IsNullOrEmpty(this.GetParameterValue(paramName, component)))
      {
        string usedComponentLabel = component == SelectedRuntime ? "Runtime" : (component == this.AdxSolution.ComponentApplication ? "Application" : "Database");
        friendlyMesg = friendlyMesg + Config.LocalPlatformBr + "Parameter '" + paramName + "' is missing or empty, " + usedComponentLabel + " component.";
      }
      return friendlyMesg;
    }

    /// <summary>
    /// Always checks the runtime version. On sqlcmd runtimes it also checks runtime.odbc.tools for
    /// a remote database, or database.software.sqlodbctools for a local one. Any finding gets the
    /// editing hint appended, and no finding returns an empty string.
    /// </summary>
    public string CheckMandatoryParametersSQLServer()
    {
      string mesg = string.Empty;
      mesg += this.CheckParamValueFriendlyMesg("component.runtime.version", this.SelectedRuntime);
      if (this.HasSqlCmd())
      {
        if (this.IsRemoteDatabaseComponent())
          mesg += this.CheckParamValueFriendlyMesg("runtime.odbc.tools", this.SelectedRuntime);
        else
          mesg += this.CheckParamValueFriendlyMesg("database.software.sqlodbctools", this.AdxSolution.ComponentDatabase);
      }
      if (!string.IsNullOrEmpty(mesg))
        mesg = mesg + "\nYou can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'" + Config.LocalPlatformBr;
      return mesg;
    }

    /// <summary>
    /// Checks the runtime version and runtime.odbc.tools whether or not the database is remote.
    /// </summary>
    public string CheckMandatoryParametersAuroraPostgresql()
    {
      string mesg = string.Empty;
      mesg += this.CheckParamValueFriendlyMesg("component.runtime.version", this.SelectedRuntime);
      mesg += this.CheckParamValueFriendlyMesg("runtime.odbc.tools", this.SelectedRuntime);
      if (!string.IsNullOrEmpty(mesg))
        mesg = mesg + "\nYou can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'" + Config.LocalPlatformBr;
      return mesg;
    }

    /// <summary>
    /// Only a remote database requires runtime.odbc.tools; a local one returns an empty string
    /// here.
    /// </summary>
    private string CheckRuntimeODBCTools()
    {
      string runtimeOdbcWarningMesg = string.Empty;
      string paramName = "runtime.odbc.tools";
      string stringValue = this.GetParameterValue(paramName, this.SelectedRuntime);
      if (this.IsRemoteDatabaseComponent() && string.IsNullOrEmpty(stringValue))
        runtimeOdbcWarningMesg = Config.LocalPlatformBr + "Please enter a value for parameter '" + paramName + "', Runtime component. You can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'. " + Config.LocalPlatformBr;
      return runtimeOdbcWarningMesg;
    }

    /// <summary>
    /// Same rule and message as CheckRuntimeODBCTools, used in the PostgreSQL diagnostic.
    /// </summary>
    private string CheckRuntimePsqlODBCTools()
    {
      string msgpsql = string.Empty;
      string paramName = "runtime.odbc.tools";
      string stringValue = this.GetParameterValue(paramName, this.SelectedRuntime);
      if (this.IsRemoteDatabaseComponent() && string.IsNullOrEmpty(stringValue))
        msgpsql = Config.LocalPlatformBr + "Please enter a value for parameter '" + paramName + "', Runtime component. You can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'. " + Config.LocalPlatformBr;
      return msgpsql;
    }

    /// <summary>
    /// Reports a missing database.software.sqlodbctools only when the database is manually
    /// configured.
    /// </summary>
    private string CheckDbComponentRemoteSQLServer()
    {
      string dbComponentOdbcWarningMesg = string.Empty;
      if (this.IsDisconnectedDatabase() && string.IsNullOrEmpty(this.GetParameterValue("database.software.sqlodbctools", this.AdxSolution.ComponentDatabase)))
        dbComponentOdbcWarningMesg = Config.LocalPlatformBr + "Please  enter a value for parameter 'database.software.sqlodbctools'. You can also edit the file solution.xml with menu 'Solutions / Edit file solution.xml'. " + Config.LocalPlatformBr;
      return dbComponentOdbcWarningMesg;
    }

    /// <summary>
    /// Checks database.software.sqlodbctools unconditionally; it is the last step in
    /// DiagnoticMSSqlServerOdbcToolsParameter.
    /// </summary>
    private string CheckDbComponentSqlOdbcTools()
    {
      string dbComponentOdbcWarningMesg = string.Empty;
      if (string.IsNullOrEmpty(this.GetParameterValue("database.software.sqlodbctools", this.AdxSolution.ComponentDatabase)))
        dbComponentOdbcWarningMesg = Config.LocalPlatformBr + "Please  enter a value for parameter 'database.software.sqlodbctools'. ";
      return dbComponentOdbcWarningMesg;
    }

    /// <summary>
    /// Writes warnings only for a SQLSERVER database on a runtime below 91, i.e. without login and
    /// password variables; AZUREPOOL and all other types return at once.
    /// </summary>
    public void DiagnoseErrorCompliancy(IMonitoredTrace traceHelper)
    {
      string databaseType = this.AdxSolution.ComponentDatabase.Type?.ToUpper();
      if (!(databaseType == "SQLSERVER") || this.HasLoginPasswordVariables())
        return;
      // A database server major above 13, read from database.software.dbver, triggers the first
      // warning; a null version skips it.
      System.Version dbServerVersion = this.GetDataBaseServerVersion();
      if (dbServerVersion?.Major > 13)
        traceHelper.Warning(string.Format("Be careful your Runtime version is '{0}' and Database server is V{1} (SQL Server {2}) : you cannot use MS SQLServer superior to V13 (MS SQLServer 2016) if your runtime is previous to R091.", this.GetRuntimeVersion(), dbServerVersion.Major, RequirementHelper.GetPublicSQLVersion(dbServerVersion)));
      // The second warning fires whenever the configured or default login is not exactly "sa",
      // case included.
      if (this.GetSqlServerLogin().Equals("sa"))
        return;
      traceHelper.Warning(string.Format("Be careful your Runtime version is '{0}' : you cannot use an other user than 'sa'  as sysadmin and a customized password, if your Runtime is previous to R091.", this.GetRuntimeVersion()));
    }

    /// <summary>
    /// Returns the trimmed runtime.odbc.tools value and throws the PostgreSQL diagnostic when it is
    /// empty.
    /// </summary>
    public string GetPostgreSQLToolsDirectory()
    {
      string parameterValue = this.GetParameterValue("runtime.odbc.tools", this.SelectedRuntime)?.Trim();
      if (string.IsNullOrEmpty(parameterValue))
        throw new Exception(this.DiagnoticPostgreSqlOdbcToolsParameter());
      string postgreSqlToolsDirectory = this.GetParameterValue("runtime.odbc.dbhome", this.SelectedRuntime)?.Trim();
      if (string.IsNullOrEmpty(postgreSqlToolsDirectory))
        postgreSqlToolsDirectory = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome")?.Trim();
      string toolsDirectory = parameterValue;
      if (string.IsNullOrEmpty(parameterValue))
        toolsDirectory = postgreSqlToolsDirectory;
      return toolsDirectory;
    }

    /// <summary>
    /// Reads the tools folder from the XML's database.software.sqlodbctools first, then from the
    /// runtime's runtime.odbc.tools. An empty result is returned as is, without bin or psql.
    /// </summary>
    public string GetPSQLCmd(XmlDocument configComponentDatabase)
    {
      string odbcTools = configComponentDatabase.SelectSingleNode("/module/database.software.sqlodbctools")?.InnerText.Trim();
      if (string.IsNullOrEmpty(odbcTools))
        odbcTools = this.SelectedRuntime?.GetStringValue("runtime.odbc.tools")?.Trim();
      // The separator follows the runtime platform unless the database client platform's separator
      // differs and already appears in the path. Example: Windows runtime, Linux client and
      // "/usr/pgsql" give "/usr/pgsql/bin/psql".
      string pfSeparator = this.IsLinuxRuntimePlatform() ? "/" : "\\";
      string separator = this.IsLinuxDbClientPlatform() ? "/" : "\\";
      if (separator != pfSeparator && !string.IsNullOrEmpty(odbcTools) && odbcTools.IndexOf(separator) >= 0)
        pfSeparator = separator;
      string psqlCmd = odbcTools;
      if (!string.IsNullOrEmpty(psqlCmd))
      {
        if (!psqlCmd.EndsWith(pfSeparator))
          psqlCmd += pfSeparator;
        psqlCmd = psqlCmd + "bin" + pfSeparator + PSQLCMD;
      }
      return psqlCmd;
    }

    /// <summary>
    /// Applies the same separator rule to the mandatory folder from GetPostgreSQLToolsDirectory, so
    /// a missing folder throws instead of returning empty.
    /// </summary>
    public string GetPSQLCmd()
    {
      string psqlCmd = this.GetPostgreSQLToolsDirectory();
      string pfSeparator = this.IsLinuxRuntimePlatform() ? "/" : "\\";
      string separator = this.IsLinuxDbClientPlatform() ? "/" : "\\";
      if (separator != pfSeparator && psqlCmd.IndexOf(separator) >= 0)
        pfSeparator = separator;
      if (!psqlCmd.EndsWith(pfSeparator))
        psqlCmd += pfSeparator;
      psqlCmd = psqlCmd + "bin" + pfSeparator + "psql";
      return psqlCmd;
    }

    /// <summary>
    /// Appends bin for "/" paths and binn for "\" paths, then sqlcmd or osql by runtime version.
    /// Example: "C:\tools" on a 96 runtime gives "C:\tools\binn\sqlcmd"; "/opt/tools" on Linux
    /// gives "/opt/tools/bin/sqlcmd".
    /// </summary>
    public string GetSqlCmdPath()
    {
      string sqlCmdPath = this.GetOdbcToolsDirectory();
      string pfSeparator = this.IsLinuxRuntimePlatform() ? "/" : "\\";
      string separator = this.IsLinuxDbClientPlatform() ? "/" : "\\";
      if (separator != pfSeparator && sqlCmdPath.IndexOf(separator) >= 0)
        pfSeparator = separator;
      if (!sqlCmdPath.EndsWith(pfSeparator))
        sqlCmdPath += pfSeparator;
      sqlCmdPath = sqlCmdPath + (pfSeparator == "/" ? "bin" + pfSeparator : "binn" + pfSeparator) + (this.HasSqlCmd() ? "sqlcmd" : "osql");
      return sqlCmdPath;
    }

    /// <summary>
    /// XML-first variant. On sqlcmd runtimes the tools folder comes from the XML's
    /// database.software.sqlodbctools, then runtime.odbc.tools. When it is empty, the database home
    /// from the XML or runtime.odbc.dbhome is used, and with neither the empty value comes back
    /// unchanged.
    /// </summary>
    public string GetSqlCmdPath(XmlDocument configComponentDatabase)
    {
      string odbcTools = null;
      if (this.HasSqlCmd())
      {
        odbcTools = configComponentDatabase.SelectSingleNode("/module/database.software.sqlodbctools")?.InnerText.Trim();
        if (string.IsNullOrEmpty(odbcTools))
          odbcTools = this.SelectedRuntime?.GetStringValue("runtime.odbc.tools")?.Trim();
      }
      string dbHome = configComponentDatabase.SelectSingleNode("/module/database.software.dbhome")?.InnerText.Trim();
      if (string.IsNullOrEmpty(dbHome))
        dbHome = this.SelectedRuntime?.GetStringValue("runtime.odbc.dbhome")?.Trim();
      string pfSeparator = this.IsLinuxRuntimePlatform() ? "/" : "\\";
      string separator = this.IsLinuxDbClientPlatform() ? "/" : "\\";
      // Only the tools folder is checked for the client separator, so a database-home path keeps
      // the runtime platform's separator.
      if (separator != pfSeparator && !string.IsNullOrEmpty(odbcTools) && odbcTools.IndexOf(separator) >= 0)
        pfSeparator = separator;
      string sqlCmdPath = odbcTools;
      if (string.IsNullOrEmpty(odbcTools) && !string.IsNullOrEmpty(dbHome))
        sqlCmdPath = dbHome;
      if (!string.IsNullOrEmpty(sqlCmdPath))
      {
        if (!sqlCmdPath.EndsWith(pfSeparator))
          sqlCmdPath += pfSeparator;
        sqlCmdPath = sqlCmdPath + (pfSeparator == "/" ? "bin" + pfSeparator : "binn" + pfSeparator) + (this.HasSqlCmd() ? "sqlcmd" : "osql");
      }
      return sqlCmdPath;
    }

    /// <summary>
    /// Windows database clients are not checked and report true. On a Linux client the data source
    /// must appear as a bracketed section name in /etc/odbc.ini on the runtime server.
    /// </summary>
    public bool CheckOdbcDatasource(string dbSourceName, IMonitoredTrace traceHelper)
    {
      bool dataSourceExists = true;
      if (this.IsLinuxDbClientPlatform())
      {
        traceHelper.Info("Check Odbc datasource " + dbSourceName + ", server " + this.SelectedRuntime.ServerName);
        dataSourceExists = this.CheckLinuxOdbcDataSource(dbSourceName, traceHelper);
      }
      return dataSourceExists;
    }

    /// <summary>
    /// The match is a case-insensitive substring search for "[name]", so "X3DB" matches a "[x3db]"
    /// header anywhere in the file; an absent file gives false.
    /// </summary>
    private bool CheckLinuxOdbcDataSource(string dbSourceName, IMonitoredTrace traceHelper)
    {
      bool dataSourceFound = false;
      string dataSources = this.GetLinuxOdbcDataSources(traceHelper);
      if (!string.IsNullOrEmpty(dataSources) && dataSources.IndexOf("[" + dbSourceName + "]", StringComparison.InvariantCultureIgnoreCase) >= 0)
        dataSourceFound = true;
      return dataSourceFound;
    }

    /// <summary>
    /// Defaults to the selected runtime's name. SQL Server, Azure pool and PostgreSQL use
    /// runtime.odbc.dblink whenever it is set; Oracle uses it only when runtime.odbc.forcedblink is
    /// also true; other types keep the runtime name.
    /// </summary>
    public string DbLinkODBCName()
    {
      string name = this.SelectedRuntime.Name;
      switch (this.AdxSolution.ComponentDatabase.Type)
      {
        case "AZUREPOOL":
        case "SQLSERVER":
        case "POSTGRESQL":
          if (!string.IsNullOrEmpty(this.SelectedRuntime.GetStringValue("runtime.odbc.dblink")))
          {
            name = this.SelectedRuntime.GetStringValue("runtime.odbc.dblink");
            break;
          }
          break;
        case "ORACLE":
          if (this.SelectedRuntime.GetBoolValue("runtime.odbc.forcedblink") && !string.IsNullOrEmpty(this.SelectedRuntime.GetStringValue("runtime.odbc.dblink")))
          {
            name = this.SelectedRuntime.GetStringValue("runtime.odbc.dblink");
            break;
          }
          break;
      }
      return name;
    }

    /// <summary>
    /// Reads /etc/odbc.ini through the remote command client and returns it as UTF-8 text, or null
    /// when the file is absent. A failed download is logged before the content is decoded.
    /// </summary>
    public string GetLinuxOdbcDataSources(IMonitoredTrace traceHelper)
    {
      string datasources = null;
      string odbcIniPath = "/etc/odbc.ini";
      ISadFsq sadfsqClient = this.GetSadfsqClient();
      string response;
      if ((response = sadfsqClient.IsFileExistUnix(odbcIniPath)) == AdxServer.CST_RESPONSE_OK)
      {
        byte[] odbcIniContent;
        response = sadfsqClient.GetFile(odbcIniPath, out odbcIniContent);
        if (response != AdxServer.CST_RESPONSE_OK)
          traceHelper.Error("Error while getting file '" + odbcIniPath + "' : " + response + ". (CreateSqlOdbcLinux)");
        datasources = Encoding.UTF8.GetString(odbcIniContent);
      }
      return datasources;
    }

    /// <summary>
    /// StreamReader decodes the bytes as UTF-8 unless a byte order mark names another encoding.
    /// </summary>
    public static string BytesToStringConverted(byte[] bytes)
    {
      using (MemoryStream memoryStream = new MemoryStream(bytes))
      {
        using (StreamReader streamReader = new StreamReader(memoryStream))
          return streamReader.ReadToEnd();
      }
    }

    /// <summary>
    /// Parses the PowerShellCoreVersion property of the remote client, which
    /// WarningPowerShellVersion writes after a successful version command.
    /// </summary>
    public System.Version GetPowerShellVersion()
    {
      string powerShellCoreVersion = this.GetSadfsqClient().PowerShellCoreVersion;
      return ParseHelper.ExtractVersion(powerShellCoreVersion);
    }

    /// <summary>
    /// Parses database.software.dbver through GetParameterValue, so install-record values win for
    /// components being updated.
    /// </summary>
    public System.Version GetDataBaseServerVersion()
    {
      string versionText = this.GetParameterValue("database.software.dbver", this.AdxSolution.ComponentDatabase);
      return ParseHelper.ExtractVersion(versionText);
    }

    /// <summary>
    /// Linux runtimes always get ${EXE_SQLCMD}. Windows gets %EXE_OSQL% below 91 and %EXE_SQLCMD%
    /// from 91. The names resolve in scripts that first load the runtime environment, as
    /// CheckPassword does.
    /// </summary>
    public string GetSqlCmdOrOSqlVAR()
    {
      if (this.IsLinuxRuntimePlatform())
        return "${EXE_SQLCMD}";
      return !this.HasSqlCmd() ? "%EXE_OSQL%" : "%EXE_SQLCMD%";
    }

    public string GetPGSqlVar()
    {
      return !this.IsLinuxRuntimePlatform() ? "%EXE_PSQL%" : "${EXE_PSQL}";
    }

    /// <summary>
    /// A null client gives null, which differs from the OK constant, so the result is false.
    /// </summary>
    public bool CheckFileExists(string sadfsqRemotefullname)
    {
      return this.GetSadfsqClient()?.IsFileExist(sadfsqRemotefullname) == CST_RESPONSE_OK;
    }

    /// <summary>
    /// Returns the remote command client of the selected runtime's AdxAdmin install, or null when
    /// no install is found.
    /// </summary>
    private ISadFsq GetSadfsqClient()
    {
      if (this.adxAdminHelper == null)
        this.adxAdminHelper = new AdxAdminHelper(this.AdxSolution, this.SelectedRuntime?.ToXml(), this.cfgConfig);
      return this.adxAdminHelper.GetAdxAdmAdxInstall()?.AdxSadfsqCli;
    }

    /// <summary>
    /// Finds bcp in three steps. First, on sqlcmd runtimes, from runtime.odbc.tools or
    /// database.software.sqlodbctools. Otherwise, or when both are empty, from "where bcp" on the
    /// runtime server. Last, from GetBcpPathLegacy.
    /// </summary>
    public string GetBcpPath(IMonitoredTrace traceHelper)
    {
      if (this.HasSqlCmd())
      {
        string parameterKey = "runtime.odbc.tools";
        string odbcTools = this.SelectedRuntime.GetStringValue(parameterKey)?.Trim();
        if (string.IsNullOrEmpty(odbcTools))
        {
          parameterKey = "database.software.sqlodbctools";
          odbcTools = this.AdxSolution.ComponentDatabase.GetStringValue(parameterKey)?.Trim();
        }
        if (!string.IsNullOrEmpty(odbcTools))
        {
          // Example: tools "C:\tools" gives "C:\tools\Binn\bcp.exe" on Windows, and tools
          // "/opt/tools" on Linux gives "/opt/tools/bin/bcp".
          string bcpPath = odbcTools + "\\Binn\\bcp.exe";
          if (this.IsLinuxRuntimePlatform())
            bcpPath = odbcTools + "/bin/bcp";
          traceHelper.Info("Bcp path built from key '" + parameterKey + "', runtime " + this.SelectedRuntime?.Name + ": " + odbcTools);
          return bcpPath;
        }
        traceHelper.Info("Key '" + parameterKey + "' is missing in configurations.xml");
      }
      ISadFsq sadfsqClient = this.GetSadfsqClient();
      string stdOut;
      string StdErr;
      // The PATH lookup counts only when the command succeeds, prints something and writes nothing
      // to stderr; the first output line is taken, since where may list several matches.
      if (sadfsqClient != null && sadfsqClient.RunCmd("where bcp", out stdOut, out StdErr) == AdxServer.CST_RESPONSE_OK && !string.IsNullOrEmpty(stdOut) && string.IsNullOrEmpty(StdErr))
      {
        string bcpPath = new StringReader(stdOut).ReadLine();
        if (!string.IsNullOrEmpty(bcpPath))
        {
          traceHelper.Info("Bcp path built from system PATH variable : " + bcpPath);
          return bcpPath;
        }
      }
      return this.GetBcpPathLegacy(traceHelper);
    }

    /// <summary>
    /// Drops the last nine characters of the database home to reach a root, then picks an ODBC
    /// client folder by database.software.dbver, which defaults to 14 when it is not an integer.
    /// dbHome must be non-null and at least nine characters long, or Substring throws.
    /// </summary>
    private string GetBcpPathLegacy(IMonitoredTrace traceHelper)
    {
      string dbHome = this.SelectedRuntime.GetStringValue("runtime.odbc.dbhome")?.Trim();
      if (string.IsNullOrEmpty(dbHome))
        dbHome = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome");
      int dbVersion;
      if (!int.TryParse(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbver"), out dbVersion))
        dbVersion = 14;
      string sqlServerRoot = dbHome.Substring(0, dbHome.Length - 9) ?? "";
      string sqlServerRootDir = sqlServerRoot + (sqlServerRoot.EndsWith("\\") ? string.Empty : "\\");
      string bcpPath;
      // Example: dbHome "D:\Base\130\Tools" gives root "D:\Base\", and version 15 then yields
      // "D:\Base\Client SDK\ODBC\170\Tools\Binn\bcp.exe". Versions 13 and 14 use the 130 folder;
      // other versions use dbHome\Binn\bcp.exe.
      if (dbVersion == 13 || dbVersion == 14)
        bcpPath = sqlServerRootDir + "Client SDK\\ODBC\\130\\Tools\\Binn\\bcp.exe";
      else if (dbVersion == 16 || dbVersion == 17 || dbVersion == 15)
        bcpPath = sqlServerRootDir + "Client SDK\\ODBC\\170\\Tools\\Binn\\bcp.exe";
      else
        bcpPath = dbHome + "\\Binn\\bcp.exe";
      traceHelper.Info(string.Format("Bcp path : {0}   DbHome: {1}  DbVersion: {2}", bcpPath, dbHome, dbVersion));
      return bcpPath;
    }

    /// <summary>
    /// Runs the database-specific adx tool on the runtime server to create the folder's file. Each
    /// command first loads the runtime environment (.profile on Linux, bin\env.bat on Windows), so
    /// later variables such as %SQLS7_SID% or ${PGSQL_SID} resolve.
    /// </summary>
    public string CreateAdxFile(string folderName, string folderPwd, IMonitoredTrace traceHelper)
    {
      IText text = Resources.ResourceHelper.GetText(this.cfgConfig);
      traceHelper.Info(text.GetText("msgBeginPwdAdx"));
      string path = this.SelectedRuntime.Path;
      string command = null;
      string adxTool = "";
      string systemPwd = null;
      // Linux wraps the password in single quotes and rewrites each embedded quote as '\'' so the
      // shell keeps it literal: pa'ss becomes 'pa'\''ss'. Windows only surrounds it with double
      // quotes.
      string quotedPwd = this.IsLinuxRuntimePlatform() ? "'" + folderPwd?.Replace("'", "'\\''") + "'" : "\"" + folderPwd + "\"";
      switch (this.AdxSolution.ComponentDatabase.Type?.ToUpper())
      {
        // Oracle on Windows first runs %TMPDIR%\<folder>.sql through sqlplus with the system
        // login. On both platforms the folder's default tablespace, when found, is passed with -d.
        case "ORACLE":
          if (this.IsLinuxRuntimePlatform())
          {
            command = ". " + path + "/.profile\n";
          }
          else
          {
            string systemLogin = this.GetOracleSystemLogin();
            systemPwd = this.GetOracleSystemPwd();
            command = "Call " + path + "\\bin\\env.bat\r\n";
            command = command + "sqlplus " + systemLogin + "/" + systemPwd + "  @%TMPDIR%\\" + folderName + ".sql\r\n";
          }
          string tableSpace = this.GetOracleTableSpace(folderName, traceHelper);
          traceHelper.Debug("CreateAdxFile(folder: " + folderName + ", pwd : <hidden>)  Tablespace found : '" + tableSpace + "'. ");
          adxTool = "adxora";
          command = command + "adxora -b " + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.orasid") + " -u " + folderName + " -p " + quotedPwd + (!string.IsNullOrEmpty(tableSpace) ? " -d " + tableSpace + " " : string.Empty) + " " + folderName;
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          adxTool = "adxodbc";
          if (this.IsLinuxRuntimePlatform())
          {
            command = ". " + path + "/.profile\n";
            command = command + "adxodbc -b ${SQLS7_SID} -u " + folderName + " -p " + quotedPwd + " -d ${DATASOURCE} " + folderName;
            break;
          }
          command = "Call " + path + "\\bin\\env.bat\r\n";
          command = command + "adxodbc -b %SQLS7_SID% -u " + folderName + " -p " + quotedPwd + " -d %DATASOURCE% " + folderName;
          break;
        // PostgreSQL lower-cases the user name and adds -m require unless
        // database.lornetro.sslmode holds a value other than Require; Require is the default.
        case "POSTGRESQL":
          adxTool = "adxpgs";
          string sslMode = "Require";
          if (!string.IsNullOrEmpty(this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sslmode")))
            sslMode = this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sslmode");
          if (this.IsLinuxRuntimePlatform())
          {
            command = ". " + path + "/.profile\n";
            command = command + "adxpgs -h ${DB_SERVERNAME}  -n ${DB_PORT} -b ${PGSQL_SID} -u " + folderName.ToLower() + " -p " + quotedPwd + " ";
            if (sslMode.Equals("Require", StringComparison.InvariantCultureIgnoreCase))
              command += " -m require ";
            command += folderName;
            break;
          }
          command = "Call " + path + "\\bin\\env.bat\r\n";
          command = command + "adxpgs -h %DB_SERVERNAME%  -n %DB_PORT% -b %PGSQL_SID% -u " + folderName.ToLower() + " -p " + quotedPwd + " ";
          if (sslMode.Equals("Require", StringComparison.InvariantCultureIgnoreCase))
            command += " -m require ";
          command += folderName;
          break;
        // An unknown type only logs an error and leaves command null.
        default:
          traceHelper.Error("Unknown database type  " + this.AdxSolution.ComponentDatabase.Type + ". (LibAdm.CreateAdxFile)");
          break;
      }
      // The logged command has the quoted and raw password, and the Oracle system password when
      // one was read, replaced by <hidden>.
      string logCommand = command?.Replace(quotedPwd, "<hidden>").Replace(folderPwd, "<hidden>");
      if (!string.IsNullOrEmpty(systemPwd))
        logCommand = logCommand?.Replace(systemPwd, "<hidden>");
      traceHelper.Debug("Creating '" + adxTool + "' file. Command: " + logCommand);
      string stdOut;
      string StdErr;
      string response = this.GetSadfsqClient().RunCmd(command, out stdOut, out StdErr);
      // A non-OK response or any stderr output is a failure. On Linux, stderr containing "Unable
      // to open" triggers one retry through RunUnixCmd with true as its second argument, logged as
      // running as sudoer. If that also fails, the NOK constant is returned.
      if (response != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
      {
        if (this.IsLinuxRuntimePlatform() && StdErr.IndexOf("Unable to open") >= 0)
        {
          traceHelper.Warning("Retrying as sudoer (" + this.GetSadfsqClient().GetExecutionUser() + ")...");
          response = this.GetSadfsqClient().RunUnixCmd(command, true, out stdOut, out StdErr);
        }
        if (response != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
        {
          traceHelper.Error(text.GetText("errExecSQL") + Config.LocalPlatformBr + response + Config.LocalPlatformBr + stdOut + Config.LocalPlatformBr + StdErr);
          return AdxServer.CST_RESPONSE_NOK;
        }
      }
      traceHelper.Info(text.GetText("msgEndPwdAdx"));
      return CST_RESPONSE_OK;
    }

    /// <summary>
    /// Queries db_block_size through sqlplus on the runtime server and returns it. maxTableSpaceMb
    /// stays -1 unless a positive size is found. A command failure, stderr output, or any ERROR
    /// text in the output returns -1.
    /// </summary>
    public int GetOracleDbBlockSize(ITrace traceHelper, out int maxTableSpaceMb)
    {
      maxTableSpaceMb = -1;
      string sqlQuery = "show parameter db_block_size";
      string command = string.Empty;
      string path = this.SelectedRuntime.Path;
      if (this.IsLinuxRuntimePlatform())
      {
        command = command + ". " + path + "/.profile\n";
        command += "cd  ${TMPDIR}\n";
        // On Linux the semicolon is backslash-escaped so echo passes it to sqlplus instead of the
        // shell ending the command there.
        command = command + "echo " + sqlQuery + " \\; | sqlplus -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\n";
      }
      else
      {
        command = command + "call " + path + "\\bin\\env.bat\r\n";
        command += "cd /d  %TMPDIR%\r\n";
        command = command + "echo " + sqlQuery + "; | %EXE_SQL% -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\r\n";
      }
      string stdOut;
      string StdErr;
      if (this.GetSadfsqClient().RunCmd(command, out stdOut, out StdErr) != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
      {
        traceHelper.Error(stdOut);
        traceHelper.Error("Error in GetOracleDbBlockSize(). Message : " + StdErr);
        return -1;
      }
      if (stdOut.IndexOf("ERROR", StringComparison.InvariantCultureIgnoreCase) >= 0)
      {
        traceHelper.Error("Error in GetOracleDbBlockSize(). Message : " + stdOut);
        return -1;
      }
      string strDbSize = null;
      using (StringReader stringReader = new StringReader(stdOut))
      {
        string line;
        while ((line = stringReader.ReadLine()) != null)
        {
          // The last line starting with db_block_size is kept.
          if (!string.IsNullOrEmpty(line) && line.StartsWith("db_block_size"))
            strDbSize = line;
        }
      }
      int dbBlockSize = -2;
      // The first all-digit token of that line is the size. Example: "db_block_size   integer
      // 8192" gives 8192. With no such token the result stays -2.
      foreach (string token in (strDbSize ?? string.Empty).Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (Regex.IsMatch(token, "^\\d+$") && int.TryParse(token, out dbBlockSize))
          break;
      }
      if (dbBlockSize > 0)
      {
        // Example with 8192: 4194.303 * 8192 = 34359730.176. It is truncated to 34359730 before
        // the integer division by 1024, which gives 33554.
        double maxDataFileKiloBlocks = 4194.303;
        maxTableSpaceMb = (int) (maxDataFileKiloBlocks * (double) dbBlockSize) / 1024;
      }
      return dbBlockSize;
    }

    /// <summary>
    /// Reads the user's DEFAULT_TABLESPACE from dba_users with the system login. On Linux the
    /// quotes around the name are backslash-escaped so the shell passes them on to sqlplus.
    /// </summary>
    public string GetOracleTableSpace(string foldername, IMonitoredTrace traceHelper)
    {
      string sqlQuery = "select DEFAULT_TABLESPACE from dba_users where USERNAME=" + (this.IsLinuxRuntimePlatform() ? "\\" : string.Empty) + "'" + foldername + (this.IsLinuxRuntimePlatform() ? "\\" : string.Empty) + "'";
      string command = string.Empty;
      string path = this.SelectedRuntime.Path;
      if (this.IsLinuxRuntimePlatform())
      {
        command = command + ". " + path + "/.profile\n";
        command += "cd ${TMPDIR}\n";
        command = command + "echo " + sqlQuery + " \\; | sqlplus -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\n";
      }
      else
      {
        command = command + "call " + path + "\\bin\\env.bat\r\n";
        command += "cd /d %TMPDIR%\r\n";
        command = command + "echo " + sqlQuery + "; | %EXE_SQL% -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\r\n";
      }
      string stdOut;
      string StdErr;
      // Same failure rules as GetOracleDbBlockSize, returning null instead of -1.
      if (this.GetSadfsqClient().RunCmd(command, out stdOut, out StdErr) != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
      {
        traceHelper.Error(stdOut);
        traceHelper.Error("Error in GetOracleTableSpace(). Message : " + StdErr);
        return null;
      }
      if (stdOut.IndexOf("ERROR", StringComparison.InvariantCultureIgnoreCase) >= 0)
      {
        traceHelper.Error("Error in GetOracleTableSpace(). Message : " + stdOut);
        return null;
      }
      string oracleTableSpace = null;
      using (StringReader stringReader = new StringReader(stdOut))
      {
        string line;
        while ((line = stringReader.ReadLine()) != null)
        {
          // Header and dash lines are skipped and the last remaining non-empty line wins. Example:
          // the lines "DEFAULT_TABLESPACE", "------------------" and "USERS" give "USERS".
          if (!string.IsNullOrEmpty(line) && !line.StartsWith("DEFAULT_TABLESPACE") && !line.StartsWith("----"))
            oracleTableSpace = line;
        }
      }
      return oracleTableSpace;
    }

    /// <summary>
    /// Tests a login by running a client session that exits at once, using the given credentials on
    /// the runtime server. Returns RunCmd's response and passes stdout and stderr back through the
    /// out parameters.
    /// </summary>
    public string CheckPassword(
      string folderNameUserName,
      string folderPassword,
      out string strOut,
      out string strErr)
    {
      string command = string.Empty;
      // Linux commands use this shell-quoted form; Windows commands embed the raw password inside
      // double quotes.
      string quotedPassword = "'" + folderPassword?.Replace("'", "'\\''") + "'";
      switch (this.AdxSolution.ComponentDatabase.Type?.ToUpper())
      {
        case "ORACLE":
          if (this.IsLinuxRuntimePlatform())
          {
            command = ". " + this.SelectedRuntime.Path + "/.profile\n";
            command = command + "echo exit | sqlplus -S -L " + folderNameUserName + "/" + quotedPassword + "\n";
            break;
          }
          command = "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat\r\n";
          command = command + "echo exit | %EXE_SQL% -S -L \"" + folderNameUserName + "/" + folderPassword + "\"\r\n";
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          if (this.IsLinuxRuntimePlatform())
          {
            command = ". " + this.SelectedRuntime.Path + "/.profile\n";
            command = command + this.GetSqlCmdOrOSqlVAR() + " -U " + folderNameUserName + " -S ${DB_NAM} -d ${SQLS7_SID} -Q \"exit\" -P " + quotedPassword + "\n";
            break;
          }
          command = "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat\r\n";
          command = command + this.GetSqlCmdOrOSqlVAR() + " -U " + folderNameUserName + " -S %DB_NAM% -d %SQLS7_SID% -Q \"exit\" -P \"" + folderPassword + "\"\r\n";
          break;
        // PostgreSQL passes the password through PGPASSWORD and lower-cases the user name; psql's
        // -c "\q" quits right after connecting.
        case "POSTGRESQL":
          if (this.IsLinuxRuntimePlatform())
          {
            command = ". " + this.SelectedRuntime.Path + "/.profile\n";
            command = command + "PGPASSWORD=" + quotedPassword + " " + this.GetPGSqlVar() + " -h ${DB_SERVERNAME} -p ${DB_PORT} -d ${PGSQL_SID} -U " + folderNameUserName?.ToLower() + " -c \"\\q\"\n";
            break;
          }
          command = "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat\r\n";
          command = command + "set \"PGPASSWORD=" + folderPassword + "\"\r\n" + this.GetPGSqlVar() + " -h %DB_SERVERNAME% -p %DB_PORT% -d %PGSQL_SID% -U " + folderNameUserName?.ToLower() + " -c \"\\q\"\r\n";
          break;
      }
      if (adxAdminHelper == null)
        adxAdminHelper = new AdxAdminHelper(AdxSolution, SelectedRuntime?.ToXml(), cfgConfig);
      string msgResponse = GetSadfsqClient().RunCmd(command, out strOut, out strErr);
      // A run that returns OK but whose stdout contains ERROR (case-sensitive) with empty stderr
      // is marked as failed by copying stdout into strErr; the returned response itself stays OK.
      if (msgResponse == "OK" && strOut.IndexOf("ERROR") >= 0 && string.IsNullOrEmpty(strErr))
        strErr = strOut;
      return msgResponse;
    }

    /// <summary>
    /// Returns true when a PowerShell warning applies, and fills messageTitle and message. Runtimes
    /// below 95, and requirements without a minimum PowerShell version, return false at once.
    /// </summary>
    public bool WarningPowerShellVersion(CAdxRequirement requirement, ref string messageTitle, ref string message)
    {
      if (!this.RuntimeSuperiorOrEqualsToR095())
        return false;
      if (requirement.PowershellMinVersion == null)
        return false;
      string parameterValue = GetParameterValue("runtime.powershell.path", SelectedRuntime);
      ISadFsq sadfsqClient = GetSadfsqClient();
      // The configured runtime.powershell.path is stored on the shared remote client before
      // "<path> -Version" runs.
      sadfsqClient.PowerShellCorePath = parameterValue;
      string stdOut;
      string StdErr;
      string cmd = sadfsqClient.RunCmd("\"" + parameterValue + "\" -Version", out stdOut, out StdErr);
      // The version cached on the client is tried first. When it is absent, the first stdout line
      // mentioning PowerShell is parsed, e.g. "PowerShell 7.2.6" gives 7.2.6.
      System.Version powerShellVersion = this.GetPowerShellVersion();
      if (powerShellVersion == null)
      {
        StringReader stringReader = new StringReader(stdOut);
        string line = null;
        bool powerShellFound = false;
        while (!powerShellFound && (line = stringReader.ReadLine()) != null)
        {
          if (line.IndexOf("PowerShell", StringComparison.InvariantCultureIgnoreCase) >= 0)
            powerShellFound = true;
        }
        powerShellVersion = !string.IsNullOrEmpty(line) ? ParseHelper.GetVersionFromString(line, null) : null;
      }
      string pwshversion = (powerShellVersion != null ? powerShellVersion.ToString() : null) ?? "Unknown";
      string pwshMinVersion = requirement.PowershellMinVersion?.ToString();
      System.Version pwshSqlModuleMinVersion = requirement.PowershellModulesMinVersion;
      messageTitle = "MS PowerShell Core";
      string pwshSqlModuleCurrentVersionStr = "Unknown";
      // The message is built before any check, with the module version shown as Unknown, so the
      // early true returns still carry text.
      message = BuildWarningMessage(message, pwshversion, pwshMinVersion, pwshSqlModuleMinVersion, pwshSqlModuleCurrentVersionStr);
      // A failed version command or any stderr output warns before anything is cached.
      if (cmd != "OK" || !string.IsNullOrEmpty(StdErr))
        return true;
      // Caches the detected version on the client for GetPowerShellVersion; then an unknown
      // version, or one below the minimum, warns.
      sadfsqClient.PowerShellCoreVersion = (powerShellVersion != null ? powerShellVersion.ToString() : null);
      if (!(powerShellVersion != null) || !(requirement.PowershellMinVersion != null) || !(powerShellVersion >= requirement.PowershellMinVersion))
        return true;
      switch (AdxSolution.ComponentDatabase.Type?.ToUpper())
      {
        case "AZUREPOOL":
        case "SQLSERVER":
          // SQL Server and Azure pool search Get-InstalledModule output for
          // requirement.PowershellModules, and a missing module warns. A found module warns only
          // when its parsed version is below the minimum, e.g. 21.1 against 22.0, and the message
          // is then rebuilt with that version.
          cmd = sadfsqClient.RunCmd("\"" + parameterValue + "\" -command \"Get-InstalledModule\"", out stdOut, out StdErr);
          StringReader modulesReader = new StringReader(stdOut);
          string moduleLine = null;
          bool sqlModuleFound = false;
          while (!sqlModuleFound && (moduleLine = modulesReader.ReadLine()) != null)
          {
            if (moduleLine.IndexOf(requirement.PowershellModules, StringComparison.InvariantCultureIgnoreCase) >= 0)
              sqlModuleFound = true;
          }
          if (!sqlModuleFound)
            return true;
          System.Version sqlModuleVersion = !string.IsNullOrEmpty(moduleLine) ? ParseHelper.GetVersionFromString(moduleLine, null) : null;
          if (!(sqlModuleVersion != null) || !(pwshSqlModuleMinVersion != null) || !(sqlModuleVersion < pwshSqlModuleMinVersion))
            return false;
          pwshSqlModuleCurrentVersionStr = sqlModuleVersion.ToString();
          message = BuildWarningMessage(message, pwshversion, pwshMinVersion, pwshSqlModuleMinVersion, pwshSqlModuleCurrentVersionStr);
          return true;
        case "POSTGRESQL":
          // PostgreSQL only needs the SimplySql module listed; if it is absent, the message is
          // replaced by install instructions and true is returned. Oracle and other types return
          // false.
          cmd = sadfsqClient.RunCmd("\"" + parameterValue + "\" -command \"Get-InstalledModule\"", out stdOut, out StdErr);
          StringReader simplySqlReader = new StringReader(stdOut);
          string simplySqlLine = null;
          bool simplySqlFound = false;
          while (!simplySqlFound && (simplySqlLine = simplySqlReader.ReadLine()) != null)
          {
            if (simplySqlLine.IndexOf("SimplySql", StringComparison.InvariantCultureIgnoreCase) >= 0)
              simplySqlFound = true;
          }
          if (!simplySqlFound)
            message = "SimplySql pwsh module not found.\r\n Launch this command to install it: sudo pwsh -command \"Install-module SimplySql -Scope AllUsers\"\r\n";
          return !simplySqlFound;
      }
      return false;
    }

    /// <summary>
    /// Formats a localized PowerShell warning by database type. SQL Server and Azure pool use six
    /// arguments: server, current version, minimum, the path setting, a -MinimumVersion clause and
    /// the current module version. Oracle and PostgreSQL share the Oracle template with the first
    /// four; other types return message unchanged.
    /// </summary>
    private string BuildWarningMessage(string message, string currentPwshVersionStr, string pwshMinVersion, System.Version pwshSqlModuleMinVersion, string pwshSqlModuleCurrentVersionStr)
    {
      IText text = ResourceHelper.GetText(cfgConfig);
      switch (AdxSolution.ComponentDatabase.Type?.ToUpper())
      {
        case "AZUREPOOL":
        case "SQLSERVER":
          message = string.Format(text.GetText("wngPowerShellRequirements"), 
                                                                    SelectedRuntime.ServerName, 
                                                                    currentPwshVersionStr, 
                                                                    pwshMinVersion, 
                                                                    "runtime.powershell.path=" + GetParameterValue("runtime.powershell.path", SelectedRuntime), 
                                                                    string.Format(" -MinimumVersion {0}", pwshSqlModuleMinVersion), 
                                                                    pwshSqlModuleCurrentVersionStr)
                                  .Trim();
          break;
       case "ORACLE":
          message = string.Format(text.GetText("wngPowerShellRequirementsOracle"), 
                                                                  SelectedRuntime.ServerName, 
                                                                  currentPwshVersionStr, 
                                                                  pwshMinVersion, 
                                                                  "runtime.powershell.path=" + GetParameterValue("runtime.powershell.path", SelectedRuntime))
                                 .Trim();
          break;
        case "POSTGRESQL":
          message = string.Format(text.GetText("wngPowerShellRequirementsOracle"), 
                                                                   SelectedRuntime.ServerName, 
                                                                   currentPwshVersionStr, 
                                                                   pwshMinVersion, 
                                                                  "runtime.powershell.path=" + GetParameterValue("runtime.powershell.path", SelectedRuntime))
                                 .Trim();
          break;
      }
      return message;
    }

    /// <summary>
    /// Warns only for a local Oracle database whose version from database.software.dbver compares
    /// below requirement.OracleVersion through VersionExtensions.CompareTo with 2 as its third
    /// argument. A null requirement or version returns false, and so does runtime.odbc.forcedblink
    /// set to true in any case.
    /// </summary>
    public bool WarningDbVersionNotCompliantWithRuntimeLocalDb(
      CAdxRequirement requirement,
      ref string messageTitle,
      ref string message)
    {
      if (!(Strings.UCase(this.AdxSolution.ComponentDatabase.Type) == "ORACLE") || this.IsRemoteDatabaseComponent())
        return false;
      System.Version dataBaseServerVersion = this.GetDataBaseServerVersion();
      if (requirement == null || dataBaseServerVersion == null)
        return false;
      if (VersionExtensions.CompareTo(dataBaseServerVersion, requirement.OracleVersion, 2) >= 0 || Strings.UCase(this.SelectedRuntime.GetStringValue("runtime.odbc.forcedblink")) == "TRUE")
        return false;
      string minVersion = requirement.OracleVersion?.ToString();
      string currentVersion = GetDataBaseServerVersion()?.ToString();
      IText text = ResourceHelper.GetText(cfgConfig);
      messageTitle = text.GetText("wngRuntimeOracleVersionMonoTiersTitle")?.Trim();
      message = text.GetText("wngRuntimeOracleVersionMonoTiers")?.Trim();
      message = string.Format(message, this.GetRuntimeVersion(), minVersion, currentVersion);
      return true;
    }

    /// <summary>
    /// Remote Oracle check. A database below the required version warns unless the sqlplus under
    /// runtime.odbc.dbhome reports a major version at least equal to the required one; an empty
    /// dbhome returns false.
    /// </summary>
    public bool WarningDbVersionNotCompliantWithRuntimeRemoteDb(
      CAdxRequirement requirement,
      ref string messageTitle,
      ref string message)
    {
      if (!(Strings.UCase(this.AdxSolution.ComponentDatabase.Type) == "ORACLE") || !this.IsRemoteDatabaseComponent())
        return false;
      System.Version dataBaseServerVersion = this.GetDataBaseServerVersion();
      if (requirement == null || dataBaseServerVersion == null)
        return false;
      if (VersionExtensions.CompareTo(dataBaseServerVersion, requirement.OracleVersion, 2) >= 0)
        return false;
      string detectedDbHome = this.GetParameterValue("runtime.odbc.dbhome", this.SelectedRuntime);
      if (string.IsNullOrEmpty(detectedDbHome))
        return false;
      string minVersion = requirement.OracleVersion?.ToString();
      string currentVersion = this.GetDataBaseServerVersion()?.ToString();
      IText text = ResourceHelper.GetText(cfgConfig);
      message = text.GetText("wngRuntimeOracleVersionRemoteDb")?.Trim();
      message = string.Format(message, this.GetRuntimeVersion(), minVersion, currentVersion);
      ISadFsq adxAdminSadfsq = this.GetSadfsqClient();
      // The command uses the AdxAdmin platform's shell: UNIX sources .profile and any other
      // platform calls env.bat, with the client's line break and path separator.
      string envCommand = adxAdminSadfsq.Platform == "UNIX" ? ". " + this.SelectedRuntime.Path + "/.profile" + adxAdminSadfsq.PfBreakRow : "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat" + adxAdminSadfsq.PfBreakRow;
      string cmd = envCommand + "\"" + detectedDbHome + adxAdminSadfsq.PfSeparator + "bin" + adxAdminSadfsq.PfSeparator + "sqlplus\" -Version";
      string stdOut;
      string StdErr;
      if (adxAdminSadfsq.RunCmd(cmd, out stdOut, out StdErr) != "OK" || !string.IsNullOrEmpty(StdErr))
        return true;
      System.Version OracleBinVersion = null;
      StringReader stringReader = new StringReader(stdOut);
      string line;
      // Takes the first SQL*Plus line with a version that parses. Example: binary 19.3 against
      // required 19.0 compares majors 19 and 19, so no warning; an unparsed version makes the test
      // false and returns true.
      while ((line = stringReader.ReadLine()) != null)
      {
        if (line.IndexOf("SQL*Plus", StringComparison.OrdinalIgnoreCase) >= 0)
        {
          OracleBinVersion = ParseHelper.GetVersionFromString(line?.Trim(), null);
          if (OracleBinVersion != null)
            break;
        }
      }
      System.Version binVersion = OracleBinVersion;
      int? binMajorVersion = binVersion != null ? new int?(binVersion.Major) : new int?();
      System.Version requiredOracleVersion = requirement.OracleVersion;
      int? requiredMajorVersion = requiredOracleVersion != null ? new int?(requiredOracleVersion.Major) : new int?();
      if (binMajorVersion.GetValueOrDefault() >= requiredMajorVersion.GetValueOrDefault() & binMajorVersion.HasValue & requiredMajorVersion.HasValue)
        return false;
      return true;
    }

    /// <summary>
    /// On Windows, runs a batch that reads the path's attribute string with %%~ai and checks
    /// whether the character at offset 8 is "l". It prints itssymlink or notsymlink into stdOut. On
    /// UNIX nothing runs, and the result is OK with an empty stdOut.
    /// </summary>
    public static string IsItSymbolicLinkPath(string applicationPath, ISadFsq sadfsqCli, out string stdOut)
    {
      string response = "OK";
      stdOut = string.Empty;
      if (sadfsqCli.Platform != "UNIX")
      {
        string cmd = "@echo off\r\n" + "set file_to_test=" + applicationPath + "\r\n" + "for %%i in (\"%file_to_test%\") do set attribute=%%~ai\r\n" + "set attribute=%attribute:~8,1%\r\n" + "if \"%attribute%\" == \"l\" (\r\n" + "    echo itssymlink\r\n" + ") else (\r\n" + "    echo notsymlink\r\n" + ")\r\n";
        string StdErr;
        response = sadfsqCli.RunCmd(cmd, out stdOut, out StdErr);
        stdOut = stdOut?.Trim();
      }
      return response;
    }

    /// <summary>
    /// On Windows, lists the links in the parent folder with dir /al, filters them by the last path
    /// segment with findstr, and prints the text between square brackets, where dir shows the link
    /// target. Example: "D:\apps\data" searches "D:\apps" for "data". UNIX platforms and paths
    /// without a backslash return OK with an empty stdOut.
    /// </summary>
    public static string GetSymbolicLink(
      string applicationPath,
      ISadFsq sadfsqCli,
      out string stdOut)
    {
      string response = "OK";
      stdOut = string.Empty;
      if (sadfsqCli.Platform != "UNIX" && applicationPath.LastIndexOf("\\") >= 0)
      {
        string parentDirectory = applicationPath.Substring(0, applicationPath.LastIndexOf("\\"));
        string linkName = applicationPath.Substring(applicationPath.LastIndexOf("\\") + 1);
        string cmd = "@echo off\r\n" + "for /f \"tokens=2 delims=[]\" %%H in  ('dir /al " + parentDirectory + " ^| findstr /i /c:\"" + linkName + "\"') do (  echo %%H );";
        string StdErr;
        response = sadfsqCli.RunCmd(cmd, out stdOut, out StdErr);
        stdOut = stdOut?.Trim();
      }
      return response;
    }

    /// <summary>
    /// Opens a TCP connection from the console machine. A non-numeric port, or a refused or
    /// unreachable address, ends in false with the exception message.
    /// </summary>
    public static bool CheckTcpPortFromConsole(string address, string port, out string errorMessage)
    {
      errorMessage = null;
      bool isPortOpen = true;
      try
      {
        int portNumber = int.Parse(port);
        using (TcpClient tcpClient = new TcpClient(address, portNumber))
          new StreamWriter(tcpClient.GetStream()).AutoFlush = true;
      }
      catch (Exception ex)
      {
        errorMessage = ex.Message;
        isPortOpen = false;
      }
      return isPortOpen;
    }

    /// <summary>
    /// Builds a tnsnames entry that addresses the server and port over TCP with oraSid as
    /// SERVICE_NAME; br sets the line break written between lines.
    /// </summary>
    public static string GetTnsNameContent(
      string dbServer,
      string oraSid,
      string oraPort,
      string szTnsAlias,
      string br)
    {
      string tnsNameContent = szTnsAlias + " =" + br + "  (DESCRIPTION =" + br + "    (ADDRESS_LIST =" + br + "      (ADDRESS = (PROTOCOL = TCP)(HOST = " + dbServer + ")(PORT = " + oraPort + "))" + br + "    )" + br + "    (CONNECT_DATA =" + br + "      (SERVICE_NAME = " + oraSid + ")" + br + "    )" + br + "  )" + br;
      return tnsNameContent;
    }

    /// <summary>
    /// Writes a script for several components of one family. Every line, the launcher call
    /// included, starts with the comment prefix, so the user must put in the password and uncomment
    /// the call before running it. Nothing is written for a null or empty list.
    /// </summary>
    public void SaveBatch(
      string destDir,
      List<IAdxComponent> adxComponentRuntimes,
      string targetFileName,
      string batbatchFilename,
      string logbatch)
    {
      if (adxComponentRuntimes == null || adxComponentRuntimes.Count == 0)
        return;
      bool isWindows = SolutionHelper.IsConsoleRunningOnWindows();
      // The launcher is LauncherSolution.exe in the entry assembly's folder. On non-Windows
      // consoles it is prefixed with mono, and comments use "#" instead of REM.
      string launcherPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Config.LocalPlatformSep + "LauncherSolution.exe";
      string monoPrefix = !isWindows ? "mono " : "";
      string commentPrefix = !isWindows ? "#" : "REM";
      string passwordPlaceholder = "ENTER_THE_ACCOUNT_PASSWORD";
      // The AdxAdmin client for the solution's server supplies the user and port written into the
      // account option.
      IAdxAdmin adminClient = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(this.AdxSolution?.Server, this.cfgConfig), this.cfgConfig);
      string batchHeader = string.Empty + commentPrefix + " Configure " + adxComponentRuntimes[0].Family + " '" + string.Join(", ", adxComponentRuntimes.Select(item => item.Name).ToList()) + "', ";
      string batchWithServers = batchHeader + "server(s) " + string.Join(", ", adxComponentRuntimes.Select(item => item.ServerName).ToList()) + " " + Config.LocalPlatformBr;
      string batchWithPasswordHint = batchWithServers + commentPrefix + " Please, replace the value '" + passwordPlaceholder + "' by the '" + adminClient.GetUser() + "' password." + Config.LocalPlatformBr;
      string batchWithBlankLine = batchWithPasswordHint + commentPrefix + " " + Config.LocalPlatformBr;
      string batchWithCryptHint = batchWithBlankLine + commentPrefix + " To crypt your password, please enter the command: " + Config.LocalPlatformBr;
      string batchWithCryptCommand = batchWithCryptHint + commentPrefix + " " + monoPrefix + "\"" + launcherPath + "\" -cryptpassphrase:" + passwordPlaceholder + " -quiet  -logfile:'encrypt.tra'" + Config.LocalPlatformBr;
      string batchWithSecondBlankLine = batchWithCryptCommand + commentPrefix + " " + Config.LocalPlatformBr;
      string batchWithLauncher = batchWithSecondBlankLine + commentPrefix + " " + monoPrefix + "\"" + launcherPath + "\" ";
      string batchWithTarget = batchWithLauncher + "-target:'" + targetFileName + "' ";
      // Only a MAIN runtime in the first element adds "/main"; the family and type of the other
      // elements are not inspected.
      if (adxComponentRuntimes[0].Family.Equals("RUNTIME", StringComparison.InvariantCultureIgnoreCase) && adxComponentRuntimes[0].Type.Equals("MAIN", StringComparison.InvariantCultureIgnoreCase))
        batchWithTarget += "/main ";
      string batchWithAccount = batchWithTarget + "-account:'";
      string previousServerName = string.Empty;
      // A host entry is added when the server name differs from the previous element's, so only
      // consecutive duplicates collapse: servers a, a, b, a give "host=a;host=b;host=a;".
      foreach (IAdxComponent adxComponentRuntime in adxComponentRuntimes)
      {
        if (!adxComponentRuntime.ServerName.Equals(previousServerName, StringComparison.InvariantCultureIgnoreCase))
          batchWithAccount = batchWithAccount + "host=" + adxComponentRuntime.ServerName + ";";
        previousServerName = adxComponentRuntime.ServerName;
      }
      string batchWithCredentials = batchWithAccount + "user=" + adminClient.GetUser() + ";pass=" + passwordPlaceholder + ";port=" + adminClient.GetPort() + ";' ";
      string batchContent = batchWithCredentials + "-logfile:'" + logbatch + "'";
      // targetFileName is written as given, unlike the single-component overload, which joins it
      // to destDir.
      System.IO.File.WriteAllText(Path.Combine(destDir, batbatchFilename), batchContent);
    }

    /// <summary>
    /// Single-component script with the same commented layout. The flag after -target follows the
    /// family and type (-main, -full, -application or -database:3). A line continuation then
    /// precedes the commented -account line, which carries the AdxAdmin host, user, port and fixed
    /// password text to replace.
    /// </summary>
    public void SaveBatch(
      string destDir,
      IAdxComponent adxComponent,
      string targetFileName,
      string batbatchFilename,
      string logbatch)
    {
      bool isWindows = SolutionHelper.IsConsoleRunningOnWindows();
      string launcherPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Config.LocalPlatformSep + "LauncherSolution.exe";
      string monoPrefix = !isWindows ? "mono " : "";
      string commentPrefix = !isWindows ? "#" : "REM";
      string lineContinuation = !isWindows ? "\\" : "^";
      string passwordPlaceholder = "ENTER_THE_ACCOUNT_PASSWORD";
      IAdxAdmin adminClient = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(this.AdxSolution?.Server, this.cfgConfig), this.cfgConfig);
      string batchHeader = string.Empty + commentPrefix + " Configure " + adxComponent.Family + " '" + adxComponent.Name + "', server " + adxComponent.ServerName + " " + Config.LocalPlatformBr;
      string batchWithPasswordHint = batchHeader + commentPrefix + " Please, replace the value '" + passwordPlaceholder + "' by the '" + adminClient.GetUser() + "' password." + Config.LocalPlatformBr;
      string batchWithBlankLine = batchWithPasswordHint + commentPrefix + " " + Config.LocalPlatformBr;
      string batchWithCryptHint = batchWithBlankLine + commentPrefix + " To crypt your password, please enter the command: " + Config.LocalPlatformBr;
      string batchWithCryptCommand = batchWithCryptHint + commentPrefix + " " + monoPrefix + "\"" + launcherPath + "\" -cryptpassphrase:" + passwordPlaceholder + " -quiet  -logfile:'encrypt.tra'" + Config.LocalPlatformBr;
      string batchWithSecondBlankLine = batchWithCryptCommand + commentPrefix + " " + Config.LocalPlatformBr;
      string batchWithLauncher = batchWithSecondBlankLine + commentPrefix + " " + monoPrefix + "\"" + launcherPath + "\" ";
      string batchWithTarget = batchWithLauncher + "-target:'" + Path.Combine(destDir, targetFileName) + "' ";
      if (adxComponent.Family.Equals("RUNTIME", StringComparison.InvariantCultureIgnoreCase))
      {
        if (adxComponent.Type.Equals("MAIN", StringComparison.InvariantCultureIgnoreCase))
          batchWithTarget += "-main ";
        if (adxComponent.Type.Equals("FULL", StringComparison.InvariantCultureIgnoreCase))
          batchWithTarget += "-full ";
      }
      else if (adxComponent.Family.Equals("APPLICATION", StringComparison.InvariantCultureIgnoreCase))
        batchWithTarget += "-application ";
      else if (adxComponent.Family.Equals("DATABASE", StringComparison.InvariantCultureIgnoreCase))
        batchWithTarget += "-database:3 ";
      // The continuation character is "\" outside Windows and "^" on Windows, placed at the end of
      // the target line.
      string batchWithContinuation = batchWithTarget + lineContinuation + Config.LocalPlatformBr;
      string batchWithAccount = batchWithContinuation + commentPrefix + " -account:'host=" + adminClient.GetHostName() + ";user=" + adminClient.GetUser() + ";pass=" + passwordPlaceholder + ";port=" + adminClient.GetPort() + ";' ";
      string batchContent = batchWithAccount + "-logfile:'" + logbatch + "'";
      System.IO.File.WriteAllText(Path.Combine(destDir, batbatchFilename), batchContent);
    }

    /// <summary>
    /// Writes a solution document with one module element per component. Each setting key becomes a
    /// child element name, so keys must be valid XML names or CreateElement throws.
    /// </summary>
    public void SaveSolutionXml(string destDir, List<IAdxComponent> adxComponentRuntimes, string targetName)
    {
      XmlDocument newxmlComp;
      XmlElement solutionElementXml;
      this.GenerateSolutionXmlHeader(out newxmlComp, out solutionElementXml);
      foreach (IAdxComponent adxComponentRuntime in adxComponentRuntimes)
      {
        XmlElement element = newxmlComp.CreateElement("module");
        element.SetAttribute("name", adxComponentRuntime.Name);
        element.SetAttribute("family", adxComponentRuntime.Family);
        element.SetAttribute("type", adxComponentRuntime.Type);
        solutionElementXml.AppendChild(element);
        foreach (string key in adxComponentRuntime.Keys())
        {
          string value = adxComponentRuntime.GetStringValue(key);
          XmlElement xmlElement = newxmlComp.CreateElement(key);
          xmlElement.InnerText = value;
          element.AppendChild(xmlElement);
        }
      }
      newxmlComp.Save(Path.Combine(destDir, targetName));
    }

    /// <summary>
    /// Copies each solution component that matches the given one, leaving out its install status
    /// and version keys, under a fresh solution header.
    /// </summary>
    public void SaveSolutionXml(string destDir, IAdxComponent adxComponent, string targetName)
    {
      XmlDocument newxmlComp;
      XmlElement solutionElementXml;
      this.GenerateSolutionXmlHeader(out newxmlComp, out solutionElementXml);
      List<string> excludedKeys = new List<string>()
      {
        "component.runtime.installstatus",
        "component.runtime.version"
      };
      foreach (IAdxComponent component in AdxSolution.Components)
      {
        // Both name and family must match, so a runtime and an application that share a name stay
        // apart.
        if (component.Name == adxComponent.Name && component.Family == adxComponent.Family)
        {
          XmlElement element = newxmlComp.CreateElement("module");
          element.SetAttribute("name", component.Name);
          element.SetAttribute("family", component.Family);
          element.SetAttribute("type", component.Type);
          solutionElementXml.AppendChild(element);
          foreach (string key in component.Keys())
          {
            if (!excludedKeys.Contains(key))
            {
              string value = component.GetStringValue(key);
              XmlElement xmlElement = newxmlComp.CreateElement(key);
              xmlElement.InnerText = value;
              element.AppendChild(xmlElement);
            }
          }
        }
      }
      newxmlComp.Save(Path.Combine(destDir, targetName));
    }

    /// <summary>
    /// Creates the document and its solution root, with name and type attributes followed by label,
    /// comment, servername and configpath children taken from AdxSolution.
    /// </summary>
    private void GenerateSolutionXmlHeader(
      out XmlDocument newxmlComp,
      out XmlElement solutionElementXml)
    {
      newxmlComp = new XmlDocument();
      solutionElementXml = newxmlComp.CreateElement("solution");
      solutionElementXml.SetAttribute("name", this.AdxSolution.Name);
      solutionElementXml.SetAttribute("type", this.AdxSolution.Type);
      newxmlComp.AppendChild(solutionElementXml);
      XmlElement labelElement = newxmlComp.CreateElement("label");
      labelElement.InnerText = this.AdxSolution.Label;
      solutionElementXml.AppendChild(labelElement);
      XmlElement commentElement = newxmlComp.CreateElement("comment");
      commentElement.InnerText = this.AdxSolution.Comment;
      solutionElementXml.AppendChild(commentElement);
      XmlElement serverNameElement = newxmlComp.CreateElement("servername");
      serverNameElement.InnerText = this.AdxSolution.Server;
      solutionElementXml.AppendChild(serverNameElement);
      XmlElement configPathElement = newxmlComp.CreateElement("configpath");
      configPathElement.InnerText = this.AdxSolution.ConfigPath;
      solutionElementXml.AppendChild(configPathElement);
    }

    /// <summary>
    /// Maps the symbolic error name to a code and delegates; it never returns normally.
    /// </summary>
    public static string LogErrorAndExit(
      string errorMessageCONST,
      IMonitoredTrace traceHelper,
      string errorString = "")
    {
      return SolutionHelper.LogErrorAndExit(SolutionHelper.GetErrorCode(errorMessageCONST), traceHelper, errorString);
    }

    /// <summary>
    /// Logs the message for the code and always throws ApplicationException with it, so no value is
    /// ever returned. An unmapped code logs and throws an empty message.
    /// </summary>
    public static string LogErrorAndExit(int errorCode, IMonitoredTrace traceHelper, string errorString = "")
    {
      string mesg = string.Empty;
      switch (errorCode)
      {
        case 1:
          mesg = "Incorrect parameters.";
          break;
        case 2:
          mesg = "Inexistent parameters file.";
          break;
        case 3:
          mesg = "Error while trying to read Config.xml.";
          break;
        case 4:
          mesg = "Component already configured.";
          break;
        case 5:
          mesg = "File AdxInstalls.xml not found.";
          break;
        case 6:
          mesg = "Could not find module in file adxinstalls.xml.";
          break;
        case 10:
          mesg = "Could not find solution in solutions list.";
          break;
        case 11:
          mesg = "File ListSolutions.xml not found.";
          break;
        case 12:
          mesg = "File Solution.xml not found.";
          break;
        case 13:
          mesg = "Could not find database in solution.";
          break;
        case 14:
          mesg = "DBMS client install path not specified.";
          break;
        case 15:
          mesg = "Network Oracle alias not specified.";
          break;
        case 16:
          mesg = "Sql Server ODBC source not specified.";
          break;
        case 17:
          mesg = "Have not access rights to remote server.";
          break;
        case 18:
          mesg = "Runtime AdxAdmin is not running.";
          break;
        case 19:
          mesg = "Unable to detect runtime AdxAdmin.";
          break;
        case 20:
          mesg = "File not found.";
          break;
        case 21:
          mesg = "Inexistent parameters file for main runtime.";
          break;
        case 22:
          mesg = "Database not configured.";
          break;
        case 23:
          mesg = "Runtime already configured.";
          break;
        case 24:
          mesg = "Runtime not available for update.";
          break;
        case 25:
          mesg = "Could not find runtime in solution.";
          break;
        case 26:
          mesg = "Could not find application in solution.";
          break;
        case 27:
          mesg = "Main folder is mandatory for the first installation.";
          break;
        case 28:
          mesg = "Unknown database type.";
          break;
        case 29:
          mesg = "There is no main runtime for loading data into database.";
          break;
        case 30:
          mesg = "Unspecified runtime type.";
          break;
        case 31:
          mesg = "Web Publication Server should be configured.";
          break;
        case 32:
          mesg = "Runtime must be configured.";
          break;
        case 33:
          mesg = "Cannot remove a main runtime without deleting the solution.";
          break;
        case 34:
          mesg = "Application must be configured.";
          break;
        case 99:
          mesg = "Problem during configuration. Process is aborted.";
          break;
      }
      // OutPut with its default argument also logs at Info, so the message appears twice at Info
      // before the [Error] line; for code 99 a non-empty error string is logged as well.
      SolutionHelper.OutPut(mesg, traceHelper);
      traceHelper.Info(mesg);
      if (!string.IsNullOrEmpty(errorString) && errorCode == 99)
      {
        SolutionHelper.OutPut("Error code : " + errorString, traceHelper);
        traceHelper.Error("Error code : " + errorString);
      }
      traceHelper.Error("[Error]");
      throw new ApplicationException(mesg);
    }

    /// <summary>
    /// Names are matched after ToUpper, so case is ignored; null or unknown names give 99. Codes 2,
    /// 3 and 21 have messages but no name, so only the int overload reaches them.
    /// </summary>
    private static int GetErrorCode(string errorMessageCONST)
    {
      int errorCode;
      switch (errorMessageCONST?.ToUpper())
      {
        case "ERR_INCORRECT_PARAMETER":
          errorCode = 1;
          break;
        case "ERR_COMPONENT_ACTIVE":
          errorCode = 4;
          break;
        case "ERR_FILE_ADXINSTALLS_NOT_FOUND":
          errorCode = 5;
          break;
        case "ERR_MODULE_NOT_FOUND":
          errorCode = 6;
          break;
        case "ERR_SOLUTION_NOT_FOUND":
          errorCode = 10;
          break;
        case "ERR_FILE_LISTSOLUTIONS_NOT_FOUND":
          errorCode = 11;
          break;
        case "ERR_FILE_SOLUTION_NOT_FOUND":
          errorCode = 12;
          break;
        case "ERR_DATABASE_NOT_IN_SOLUTION":
          errorCode = 13;
          break;
        case "ERR_NO_DATABASE_CLIENT":
          errorCode = 14;
          break;
        case "ERR_NO_DATABASE_ALIAS":
          errorCode = 15;
          break;
        case "ERR_NO_DATABASE_ODBC":
          errorCode = 16;
          break;
        case "ERR_NO_ACCESS":
          errorCode = 17;
          break;
        case "ERR_ADXADMIN_NOT_RUNNING":
          errorCode = 18;
          break;
        case "ERR_NO_ADXADMIN_FOUND":
          errorCode = 19;
          break;
        case "ERR_FILE_NOT_FOUND":
          errorCode = 20;
          break;
        case "ERR_DATABASE_NOT_ACTIVE":
          errorCode = 22;
          break;
        case "ERR_RUNTIME_NOT_IDLE":
          errorCode = 23;
          break;
        case "ERR_RUNTIME_NOT_UPDATE":
          errorCode = 24;
          break;
        case "ERR_RUNTIME_NOT_IN_SOLUTION":
          errorCode = 25;
          break;
        case "ERR_APPLICATION_NOT_IN_SOLUTION":
          errorCode = 26;
          break;
        case "ERR_NO_MAIN_FOLDER":
          errorCode = 27;
          break;
        case "ERR_UNKNOWN_DATABASE_TYPE":
          errorCode = 28;
          break;
        case "ERR_NO_RUNTIME_FOR_VALFIL":
          errorCode = 29;
          break;
        case "ERR_ADXTYPE_NOT_SPECIFIED":
          errorCode = 30;
          break;
        case "ERR_WEB_NOT_ACTIVE":
          errorCode = 31;
          break;
        case "ERR_RUNTIME_NOT_ACTIVE":
          errorCode = 32;
          break;
        case "ERR_CANNOT_REMOVE_MAIN":
          errorCode = 33;
          break;
        case "ERR_APPLICATION_NOT_ACTIVE":
          errorCode = 34;
          break;
        default:
          errorCode = 99;
          break;
      }
      return errorCode;
    }

    /// <summary>
    /// "NOCR" logs once and returns, the empty default logs once, and any other value logs nothing.
    /// </summary>
    private static void OutPut(string txt, IMonitoredTrace traceHelper, string CR_LF = "")
    {
      if (CR_LF == "NOCR")
        traceHelper.Info(txt);
      if (!(CR_LF == ""))
        return;
      traceHelper.Info(txt);
    }

    /// <summary>
    /// NetworkCredential converts the SecureString into a plain string.
    /// </summary>
    public static string DecodePassword(SecureString securedPassword)
    {
      return new NetworkCredential(string.Empty, securedPassword).Password;
    }

    /// <summary>
    /// Always logs the error; a message box is shown only when the run mode is neither CONSOLE nor
    /// HIDDEN.
    /// </summary>
    public static void ShowError(string frienlyMesg, string title, ITrace traceHelper)
    {
      traceHelper.Error(frienlyMesg);
      switch (Trace.RunMode)
      {
        case Trace.RunningMode.CONSOLE:
        case Trace.RunningMode.HIDDEN:
          break;
        default:
          MessageBox.Show(frienlyMesg, title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
          break;
      }
    }

    public enum ErrorLevel
    {
      NONE,
      ERROR,
      WARNING,
      MinorError,
    }
  }
}
