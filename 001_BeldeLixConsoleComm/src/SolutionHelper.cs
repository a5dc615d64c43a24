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
  public class SolutionHelper
  {
    private readonly Config cfgConfig;
    private AdxAdminHelper adxAdminHelper;
    public const string PSQLCMD = "psql";
    public const string SQLCMD = "sqlcmd";
    public const string OSQL = "osql";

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

    public IAdxComponent SelectedRuntime { get; private set; }

    public static int BulkDefaultSize => 10000;

    public SolutionHelper(IAdxSolution padxSolution, XmlDocument xmlComposantRuntime, Config pcfgConfig)
    {
      AdxSolution = padxSolution;
      cfgConfig = pcfgConfig;
      SelectedRuntime = padxSolution?.GetComponentRuntime(xmlComposantRuntime?.SelectSingleNode("/module")?.Attributes["name"]?.InnerText, xmlComposantRuntime?.SelectSingleNode("/module/component.runtime.servername")?.InnerText, xmlComposantRuntime?.SelectSingleNode("/module")?.Attributes["type"]?.InnerText);
      if (SelectedRuntime == null)
        SelectedRuntime = AdxSolution?.DefaultMainRuntimeComponent;
    }

    public static bool AreNotEqualsIC(string string1, string string2)
    {
      return !SolutionHelper.AreEqualsIC(string1, string2);
    }

    public static bool AreEqualsIC(string string1, string string2)
    {
      return string1 != null && string1.Equals(string2, StringComparison.InvariantCultureIgnoreCase);
    }

    public bool IsUpdateMode(IAdxComponent componentSolution)
    {
      IAdxComponent adxComponent = componentSolution;
      if (componentSolution == null)
        adxComponent = SelectedRuntime;
      string adxInstallValue = GetAdxInstallValue("component." + adxComponent.Family?.ToLower() + ".installstatus", adxComponent);
      bool flag = false;
      if (adxInstallValue != null)
        flag = adxInstallValue.Equals("UPDATE", StringComparison.CurrentCultureIgnoreCase);
      return flag;
    }

    public bool IsIdleMode(IAdxComponent componentSolution)
    {
      IAdxComponent adxComponent = componentSolution;
      if (componentSolution == null)
        adxComponent = SelectedRuntime;
      string adxInstallValue = GetAdxInstallValue("component." + adxComponent.Family?.ToLower() + ".installstatus", adxComponent);
      bool flag = false;
      if (adxInstallValue != null)
        flag = adxInstallValue.Equals("IDLE", StringComparison.CurrentCultureIgnoreCase);
      return flag;
    }

    public static bool NeedKerberosMode(string login, Config config)
    {
      bool flag = false;
      if (login?.IndexOf("\\") > 0)
      {
        string parameterKey = config.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_AUTHENTICATION_MODE);
        if (config.ContainsKey(parameterKey))
        {
          string value = config.GetValue(parameterKey);
          if (!string.IsNullOrEmpty(value) && value.Equals("kerberos", StringComparison.CurrentCultureIgnoreCase))
            flag = true;
        }
      }
      return flag;
    }

    public static int DefaultMaxMultiThreads => 8;

    public bool CanExportMultiThreaded()
    {
      bool flag = true;
      if (IsLinuxRuntimePlatform())
        flag = this.RuntimeSuperiorOrEqualsToR095();
      return flag;
    }

    public bool CanImportMultiThreaded()
    {
      bool flag = true;
      if (IsLinuxRuntimePlatform())
        flag = this.RuntimeSuperiorOrEqualsToR095();
      return flag;
    }

    public static bool ValfilVerbose()
    {
      Config config = Config.GetConfig("solution");
      if (config.ContainsKey(config.GetModuleParameter(ConfigCST.CST_MODULE_VERBOSE_VALFIL)))
      {
        string str = config.GetValue(config.GetModuleParameter(ConfigCST.CST_MODULE_VERBOSE_VALFIL));
        if (!string.IsNullOrEmpty(str) && (str.Equals("true", StringComparison.InvariantCultureIgnoreCase) || str.Equals("yes", StringComparison.InvariantCultureIgnoreCase)))
          return true;
      }
      return false;
    }

    public static IAdxComponent GetDefaultRuntime(IAdxSolution adxSolution)
    {
      IAdxComponent adxComponent = adxSolution.DefaultMainRuntimeComponent;
      if (adxSolution.ComponentRuntimeMains?.Count > 1)
      {
        List<string> defaultRuntimeInSettings = SolutionHelper.GetDefaultRuntimeInSettings(adxSolution.Name);
        if (defaultRuntimeInSettings?.Count > 0)
          adxComponent = adxSolution.GetComponentRuntimeMain(defaultRuntimeInSettings[0], defaultRuntimeInSettings.Count > 1 ? defaultRuntimeInSettings[1] : null) ?? adxSolution.DefaultMainRuntimeComponent;
      }
      return adxComponent;
    }

    public static List<string> GetDefaultRuntimeInSettings(string solutionName)
    {
      Config instance = Config.GetConfig("solution");
      List<string> defaultRuntimeInSettings = new List<string>();
      string str1 = null;
      if (instance.ContainsKey(instance.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME)))
        str1 = instance.GetValue(instance.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME));
      if (str1?.IndexOf(";") > 0)
      {
        string str2 = ((IEnumerable<string>) str1.Split(';')).ToList<string>().FindLast((Predicate<string>) (p => p.StartsWith(solutionName + ":")));
        str1 = !string.IsNullOrEmpty(str2) ? str2.Substring(str2.IndexOf(":") + 1) : null;
      }
      if (!string.IsNullOrEmpty(str1))
      {
        if (str1.IndexOf(',') >= 0)
        {
          foreach (string str3 in str1.Split(new char[1]
          {
            ','
          }, StringSplitOptions.RemoveEmptyEntries))
            defaultRuntimeInSettings.Add(str3);
        }
        else
          defaultRuntimeInSettings.Add(str1.Trim());
      }
      return defaultRuntimeInSettings;
    }

    public static void SaveDefaultRuntimeInSettings(
      IAdxComponent selectedRuntime)
    {
      Config instance = Config.GetConfig("solution");
      string str1 = selectedRuntime.Solution.Name + ":" + selectedRuntime.Name + "," + selectedRuntime.ServerName;
      string str2 = instance.GetValue(instance.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME));
      if (str2?.IndexOf(";") > 0)
      {
        List<string> stringList = new List<string>(((IEnumerable<string>) str2.Split(new char[1]
        {
          ';'
        }, StringSplitOptions.RemoveEmptyEntries)).ToList<string>());
        string str3 = ((IEnumerable<string>) stringList).ToList<string>().FindLast((Predicate<string>) (p => p.StartsWith(selectedRuntime.Solution.Name + ":")));
        if (!string.IsNullOrEmpty(str3))
          stringList.Remove(str3);
        stringList.Add(str1);
        instance.SetValue(string.Format(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME, "solution"), string.Join(";", (IEnumerable<string>) stringList));
        instance.SetValue(ConfigCST.CST_MODULE_ALL_DEFAULT_RUNTIME, str1);
      }
      else
        instance.SetValue(string.Format(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME, "solution"), str1 + ";");
      instance.SaveConfig();
    }

    public bool HasSqlCmd()
    {
      return this.RuntimeSuperiorOrEqualsToR091();
    }

    public static bool HasSqlCmd(System.Version runtimeVersion)
    {
      return runtimeVersion?.Major >= 91 && runtimeVersion?.Major < 140;
    }

    public static bool HasSqlCmd(string runtimeVersionStr)
    {
      return SolutionHelper.HasSqlCmd(ParseHelper.ExtractVersion(runtimeVersionStr));
    }

    public bool HasLoginPasswordVariables()
    {
      return this.RuntimeSuperiorOrEqualsToR091();
    }

    public bool RuntimeSuperiorOrEqualsToR091()
    {
      return this.IsRuntimeSuperiorOrEqualsTo(91);
    }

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

    public bool UseApache(IAdxComponent applicationComponant)
    {
      string parameterValue = this.GetParameterValue("application.http.useapache", (IAdxComponent) applicationComponant);
      if (string.IsNullOrEmpty(parameterValue) && applicationComponant.Status == CAdxComponentStatus.NOK)
        return false;
      return parameterValue != null && parameterValue.Equals("true", StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrEmpty(parameterValue);
    }

    public static bool UseApache(XmlDocument xmlComposantApplication)
    {
      string innerText = xmlComposantApplication.SelectSingleNode("/module/application.http.useapache")?.InnerText;
      return innerText != null && innerText.Equals("true", StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrEmpty(innerText);
    }

    public System.Version ApplicationVersion(string folderId)
    {
      string input = this.GetParameterValue("component.application.version", this.AdxSolution.ComponentApplication);
      ISadFsq sadfsqClient = this.GetSadfsqClient();
      string xpath = "/INFOFOLDERS/ACTUAL/FOLDER[@ID='" + folderId + "']";
      XmlNode xmlNode = ConfigReadWriteHelper.ReadFoldersXml(this.AdxSolution.ComponentApplication.Path, sadfsqClient.GetHostName(), sadfsqClient, true)?.SelectSingleNode(xpath);
      if (xmlNode != null)
        input = xmlNode.SelectSingleNode("./VERSION")?.InnerText;
      return ParseHelper.ExtractVersion(input);
    }

    public string GetPSQLString()
    {
      return this.AdxSolution.ComponentDatabase.ServerName;
    }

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
      if (forceUseServerFullName || this.IsRemoteDatabaseComponent() || this.AdxSolution.ComponentRuntimeMains?.Count > 1 || this.AdxSolution.ComponentRuntimesFull?.Count > 0)
      {
        sqlInstanceString = dbServerName + ("MSSQLSERVER".Equals(instanceName, StringComparison.CurrentCultureIgnoreCase) ? "" : "\\" + instanceName);
        if (!string.IsNullOrEmpty(this.GetDatabasePort(dbServerName)))
        {
          string str = dbServerName.Substring(0, dbServerName.IndexOf(","))?.Trim();
          string databasePort = this.GetDatabasePort(dbServerName);
          if (!"MSSQLSERVER".Equals(instanceName, StringComparison.CurrentCultureIgnoreCase))
            sqlInstanceString = str + "\\" + instanceName + "," + databasePort;
        }
      }
      return sqlInstanceString;
    }

    public string GetSqlInstanceString(bool forceUseServerFullName)
    {
      return GetSqlInstanceString(this.AdxSolution.ComponentDatabase.ServerName, this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlinstance") ?? "MSSQLSERVER", forceUseServerFullName);
    }

    public string GetSqlInstanceString()
    {
      return GetSqlInstanceString(false);
    }

    public string GetPostgreSQLDb(string serverName)
    {
      if (!string.IsNullOrEmpty(this.GetDatabasePort(serverName)))
      {
        string str = serverName.Substring(0, serverName.IndexOf(","))?.Trim();
        this.GetDatabasePort(serverName);
        return str;
      }
      return serverName;
    }

    private string GetDatabasePort(string serverName)
    {
      return serverName != null && serverName.Contains(",") ? serverName.Substring(serverName.IndexOf(",") + 1)?.Trim() : string.Empty;
    }

    public static bool IsConsoleRunningOnWindows()
    {
      return SolutionHelper.IsWindows(LocalPlatform);
    }

    public static bool IsConsoleRunningOnLinux()
    {
      return SolutionHelper.IsLinux(LocalPlatform);
    }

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

    public bool IsWinRuntimePlatform()
    {
      return !this.IsLinuxRuntimePlatform();
    }

    public bool IsLinuxRuntimePlatform()
    {
      string stringValue = this.SelectedRuntime.GetStringValue("component.runtime.platform");
      if (!string.IsNullOrEmpty(stringValue))
        return SolutionHelper.IsLinux(stringValue);
      if (this.adxAdminHelper == null)
        this.adxAdminHelper = new AdxAdminHelper(this.AdxSolution, this.SelectedRuntime?.ToXml(), this.cfgConfig);
      return SolutionHelper.IsLinux(this.adxAdminHelper.GetAdxAdmAdxInstall()?.Platform);
    }

    public static bool IsWindows(string value)
    {
      return !string.IsNullOrEmpty(value) && (string.Compare(value, ConfigCST.CST_WIN64, true) == 0 || string.Compare(value, ConfigCST.CST_WIN32, true) == 0);
    }

    public static bool IsLinux(string value)
    {
      return !string.IsNullOrEmpty(value) && string.Compare(value, ConfigCST.CST_UNIX, true) == 0;
    }

    public bool IsRemoteDatabaseComponent()
    {
      return SolutionHelper.IsRemoteDb(this.AdxSolution.ComponentApplication?.ServerName, this.AdxSolution.ComponentDatabase?.ServerName, this.cfgConfig);
    }

    public static bool IsRemoteDb(
      string serverApplicationName,
      string serverDbName,
      Config cfgConfig)
    {
      return !string.IsNullOrEmpty(Server.GetFullHostName(serverApplicationName, cfgConfig)) && !string.IsNullOrEmpty(Server.GetFullHostName(serverDbName, cfgConfig)) && !Server.GetFullHostName(serverApplicationName, cfgConfig).Equals(Server.GetFullHostName(serverDbName, cfgConfig), StringComparison.CurrentCultureIgnoreCase);
    }

    public bool IsDisconnectedDatabase()
    {
      return this.AdxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf");
    }

    public string GetParameterValue(string paramName, IAdxComponent componentSolution)
    {
      string str = null;
      if (this.cfgConfig != null && (this.IsUpdateMode(componentSolution) || this.IsIdleMode(componentSolution)))
        str = this.GetAdxInstallValue(paramName, componentSolution);
      if (string.IsNullOrEmpty(str))
        str = (object) componentSolution != null ? componentSolution.GetStringValue(paramName) : null;
      return str;
    }

    private string GetAdxInstallValue(string paramName, IAdxComponent componentSolutions)
    {
      if (this.adxAdminHelper == null)
        this.adxAdminHelper = new AdxAdminHelper(this.AdxSolution, this.SelectedRuntime?.ToXml(), this.cfgConfig);
      return this.adxAdminHelper.GetAdxInstallComponent(componentSolutions)?.GetStringValue(paramName)?.Trim();
    }

    public string GetOracleSystemLogin()
    {
      string stringValue = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlsystemlogin");
      if (!string.IsNullOrEmpty(stringValue))
        return stringValue;
      return "system";
    }

    public string GetOracleSystemPwd()
    {
      return AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlsystempwd"));
    }

    public string GetOracleInternalLogin()
    {
      string stringValue = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.orainternallogin");
      if (!string.IsNullOrEmpty(stringValue))
        return stringValue;
      return "SYS";
    }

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

    public string GetAuroraPostgreSQLLogin()
    {
      string stringValue = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternallogin");
      if (!string.IsNullOrEmpty(stringValue))
        return stringValue;
      return "postgres";
    }

    public static string GetAuroraPostgreSQLLogin(XmlDocument configComponentDatabase)
    {
      return configComponentDatabase.SelectSingleNode("/module/database.software.sqlinternallogin")?.InnerText.Trim();
    }

    public string GetSqlServerPassword()
    {
      return AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));
    }

    public static string GetSqlServerPassword(XmlDocument configComponentDatabase)
    {
      return AdxServer.DecryptPasswd(configComponentDatabase.SelectSingleNode("/module/database.software.sqlinternalpwd").InnerText);
    }

    public static string GetAuroraPostgreSQLPassword(XmlDocument configComponentDatabase)
    {
      return AdxServer.DecryptPasswd(configComponentDatabase.SelectSingleNode("/module/database.software.sqlinternalpwd").InnerText);
    }

    public string GetAdxServerLogin()
    {
      return this.SelectedRuntime.GetStringValue("runtime.login.adxserviceusr");
    }

    public string GetAdxServerPwd()
    {
      return AdxServer.DecryptPasswd(this.SelectedRuntime.GetStringValue("runtime.login.adxservicepwd"));
    }

    public string GetSqlServerDbFolderPwd()
    {
      string str = AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlfolderpwd"));
      if (!string.IsNullOrEmpty(str))
        return str;
      return "tiger";
    }

    public string GetAuroraDbFolderPwd()
    {
      string str = AdxServer.DecryptPasswd(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlfolderpwd"));
      if (!string.IsNullOrEmpty(str))
        return str;
      return "tiger";
    }

    public string GetRawRuntimeVersion()
    {
      return this.GetParameterValue("component.runtime.version", this.SelectedRuntime);
    }

    public System.Version GetRuntimeVersion()
    {
      string input = this.GetParameterValue("component.runtime.version", this.SelectedRuntime);
      return ParseHelper.ExtractVersion(input);
    }

    public string GetOdbcToolsDirectory()
    {
      string str1 = null;
      if (this.HasSqlCmd())
      {
        str1 = this.GetParameterValue("runtime.odbc.tools", this.SelectedRuntime)?.Trim();
        if (string.IsNullOrEmpty(str1))
          str1 = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlodbctools")?.Trim();
        if (string.IsNullOrEmpty(str1))
          throw new Exception(this.DiagnoticMSSqlServerOdbcToolsParameter());
      }
      string odbcToolsDirectory = this.GetParameterValue("runtime.odbc.dbhome", this.SelectedRuntime)?.Trim();
      if (string.IsNullOrEmpty(odbcToolsDirectory))
        odbcToolsDirectory = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome")?.Trim();
      string str2 = str1;
      if (string.IsNullOrEmpty(str1))
          str2 = odbcToolsDirectory;
      return str2;
    }

    public string DiagnoticMSSqlServerOdbcToolsParameter()
    {
      string str = this.CheckRuntimeODBCTools();
      if (string.IsNullOrEmpty(str))
        str = this.CheckDbComponentRemoteSQLServer();
      if (string.IsNullOrEmpty(str))
        str = this.CheckDbComponentSqlOdbcTools();
      string text = Resources.ResourceHelper.GetText(this.cfgConfig).GetText("errSqlODBCToolsRequired");
      string mesgsql = text + str;
      return mesgsql;
    }

    public string DiagnoticPostgreSqlOdbcToolsParameter()
    {
      string mesgpsql = this.CheckRuntimePsqlODBCTools();
      mesgpsql = Resources.ResourceHelper.GetText(this.cfgConfig).GetText("errSqlODBCToolsRequired") + mesgpsql;
      return mesgpsql;
    }

    private string CheckParamValueFriendlyMesg(
      string paramName,
      IAdxComponent component)
    {
      string str = string.Empty;
      if (string.IsNullOrEmpty(this.GetParameterValue(paramName, component)))
      {
        string usedComponentLabel = (object) component == (object) SelectedRuntime ? "Runtime" : ((object) component == (object) (IAdxComponent)this.AdxSolution.ComponentApplication ? "Application" : "Database");
        str = str + Config.LocalPlatformBr + "Parameter '" + paramName + "' is missing or empty, " + usedComponentLabel + " component.";
      }
      return str;
    }

    public string CheckMandatoryParametersSQLServer()
    {
      string mesg = string.Empty;
      mesg += this.CheckParamValueFriendlyMesg("component.runtime.version", this.SelectedRuntime);
      if (this.HasSqlCmd())
      {
        if (this.IsRemoteDatabaseComponent())
          mesg += this.CheckParamValueFriendlyMesg("runtime.odbc.tools", this.SelectedRuntime);
        else
          mesg += this.CheckParamValueFriendlyMesg("database.software.sqlodbctools", (IAdxComponent)this.AdxSolution.ComponentDatabase);
      }
      if (!string.IsNullOrEmpty(mesg))
        mesg = mesg + "\nYou can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'" + Config.LocalPlatformBr;
      return mesg;
    }

    public string CheckMandatoryParametersAuroraPostgresql()
    {
      string mesg = string.Empty;
      mesg += this.CheckParamValueFriendlyMesg("component.runtime.version", this.SelectedRuntime);
      mesg += this.CheckParamValueFriendlyMesg("runtime.odbc.tools", this.SelectedRuntime);
      if (!string.IsNullOrEmpty(mesg))
        mesg = mesg + "\nYou can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'" + Config.LocalPlatformBr;
      return mesg;
    }

    private string CheckRuntimeODBCTools()
    {
      string runtimeOdbcWarningMesg = string.Empty;
      string paramName = "runtime.odbc.tools";
      string stringValue = this.GetParameterValue(paramName, this.SelectedRuntime);
      if (this.IsRemoteDatabaseComponent() && string.IsNullOrEmpty(stringValue))
        runtimeOdbcWarningMesg = Config.LocalPlatformBr + "Please enter a value for parameter '" + paramName + "', Runtime component. You can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'. " + Config.LocalPlatformBr;
      return runtimeOdbcWarningMesg;
    }

    private string CheckRuntimePsqlODBCTools()
    {
      string msgpsql = string.Empty;
      string paramName = "runtime.odbc.tools";
      string stringValue = this.GetParameterValue(paramName, this.SelectedRuntime);
      if (this.IsRemoteDatabaseComponent() && string.IsNullOrEmpty(stringValue))
        msgpsql = Config.LocalPlatformBr + "Please enter a value for parameter '" + paramName + "', Runtime component. You can switch to 'Expert mode' with the treeview mode, or edit file solution.xml with menu 'Solutions / Edit file solution.xml'. " + Config.LocalPlatformBr;
      return msgpsql;
    }

    private string CheckDbComponentRemoteSQLServer()
    {
      string dbComponentOdbcWarningMesg = string.Empty;
      if (this.IsDisconnectedDatabase() && string.IsNullOrEmpty(this.GetParameterValue("database.software.sqlodbctools", (IAdxComponent) this.AdxSolution.ComponentDatabase)))
        dbComponentOdbcWarningMesg = Config.LocalPlatformBr + "Please  enter a value for parameter 'database.software.sqlodbctools'. You can also edit the file solution.xml with menu 'Solutions / Edit file solution.xml'. " + Config.LocalPlatformBr;
      return dbComponentOdbcWarningMesg;
    }

    private string CheckDbComponentSqlOdbcTools()
    {
      string dbComponentOdbcWarningMesg = string.Empty;
      if (string.IsNullOrEmpty(this.GetParameterValue("database.software.sqlodbctools", (IAdxComponent) this.AdxSolution.ComponentDatabase)))
        dbComponentOdbcWarningMesg = Config.LocalPlatformBr + "Please  enter a value for parameter 'database.software.sqlodbctools'. ";
      return dbComponentOdbcWarningMesg;
    }

    public void DiagnoseErrorCompliancy(IMonitoredTrace traceHelper)
    {
      string upper = this.AdxSolution.ComponentDatabase.Type?.ToUpper();
      if (!(upper == "SQLSERVER") || this.HasLoginPasswordVariables())
        return;
      System.Version dbServerVersion = this.GetDataBaseServerVersion();
      if (dbServerVersion?.Major > 13)
        traceHelper.Warning(string.Format("Be careful your Runtime version is '{0}' and Database server is V{1} (SQL Server {2}) : you cannot use MS SQLServer superior to V13 (MS SQLServer 2016) if your runtime is previous to R091.", this.GetRuntimeVersion(), (object) dbServerVersion.Major, (object) RequirementHelper.GetPublicSQLVersion(dbServerVersion)));
      if (this.GetSqlServerLogin().Equals("sa"))
        return;
      traceHelper.Warning(string.Format("Be careful your Runtime version is '{0}' : you cannot use an other user than 'sa'  as sysadmin and a customized password, if your Runtime is previous to R091.", this.GetRuntimeVersion()));
    }

    public string GetPostgreSQLToolsDirectory()
    {
      string parameterValue = this.GetParameterValue("runtime.odbc.tools", this.SelectedRuntime)?.Trim();
      if (string.IsNullOrEmpty(parameterValue))
        throw new Exception(this.DiagnoticPostgreSqlOdbcToolsParameter());
      string postgreSqlToolsDirectory = this.GetParameterValue("runtime.odbc.dbhome", this.SelectedRuntime)?.Trim();
      if (string.IsNullOrEmpty(postgreSqlToolsDirectory))
        postgreSqlToolsDirectory = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome")?.Trim();
      string str = parameterValue;
      if (string.IsNullOrEmpty(parameterValue))
        str = postgreSqlToolsDirectory;
      return str;
    }

    public string GetPSQLCmd(XmlDocument configComponentDatabase)
    {
      string str = configComponentDatabase.SelectSingleNode("/module/database.software.sqlodbctools")?.InnerText.Trim();
      if (string.IsNullOrEmpty(str))
        str = this.SelectedRuntime?.GetStringValue("runtime.odbc.tools")?.Trim();
      string pfSeparator = this.IsLinuxRuntimePlatform() ? "/" : "\\";
      string separator = this.IsLinuxDbClientPlatform() ? "/" : "\\";
      if (separator != pfSeparator && !string.IsNullOrEmpty(str) && str.IndexOf(separator) >= 0)
        pfSeparator = separator;
      string psqlCmd = str;
      if (!string.IsNullOrEmpty(psqlCmd))
      {
        if (!psqlCmd.EndsWith(pfSeparator))
          psqlCmd += pfSeparator;
        psqlCmd = psqlCmd + "bin" + pfSeparator + PSQLCMD;
      }
      return psqlCmd;
    }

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

    public string GetSqlCmdPath(XmlDocument configComponentDatabase)
    {
      string str1 = null;
      if (this.HasSqlCmd())
      {
        str1 = configComponentDatabase.SelectSingleNode("/module/database.software.sqlodbctools")?.InnerText.Trim();
        if (string.IsNullOrEmpty(str1))
          str1 = this.SelectedRuntime?.GetStringValue("runtime.odbc.tools")?.Trim();
      }
      string str2 = configComponentDatabase.SelectSingleNode("/module/database.software.dbhome")?.InnerText.Trim();
      if (string.IsNullOrEmpty(str2))
        str2 = this.SelectedRuntime?.GetStringValue("runtime.odbc.dbhome")?.Trim();
      string pfSeparator = this.IsLinuxRuntimePlatform() ? "/" : "\\";
      string separator = this.IsLinuxDbClientPlatform() ? "/" : "\\";
      if (separator != pfSeparator && !string.IsNullOrEmpty(str1) && str1.IndexOf(separator) >= 0)
        pfSeparator = separator;
      string sqlCmdPath = str1;
      if (string.IsNullOrEmpty(str1) && !string.IsNullOrEmpty(str2))
        sqlCmdPath = str2;
      if (!string.IsNullOrEmpty(sqlCmdPath))
      {
        if (!sqlCmdPath.EndsWith(pfSeparator))
          sqlCmdPath += pfSeparator;
        sqlCmdPath = sqlCmdPath + (pfSeparator == "/" ? "bin" + pfSeparator : "binn" + pfSeparator) + (this.HasSqlCmd() ? "sqlcmd" : "osql");
      }
      return sqlCmdPath;
    }

    public bool CheckOdbcDatasource(string dbSourceName, IMonitoredTrace traceHelper)
    {
      bool flag = true;
      if (this.IsLinuxDbClientPlatform())
      {
        traceHelper.Info(("Check Odbc datasource " + dbSourceName + ", server " + this.SelectedRuntime.ServerName));
        flag = this.CheckLinuxOdbcDataSource(dbSourceName, traceHelper);
      }
      return flag;
    }

    private bool CheckLinuxOdbcDataSource(string dbSourceName, IMonitoredTrace traceHelper)
    {
      bool flag = false;
      string dataSources = this.GetLinuxOdbcDataSources(traceHelper);
      if (!string.IsNullOrEmpty(dataSources) && dataSources.IndexOf("[" + dbSourceName + "]", StringComparison.InvariantCultureIgnoreCase) >= 0)
        flag = true;
      return flag;
    }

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

    public string GetLinuxOdbcDataSources(IMonitoredTrace traceHelper)
    {
      string datasources = null;
      string str1 = "/etc/odbc.ini";
      ISadFsq sadfsqClient = this.GetSadfsqClient();
      string resp1;
      if ((resp1 = sadfsqClient.IsFileExistUnix(str1)) == AdxServer.CST_RESPONSE_OK)
      {
        byte[] src;
        resp1 = sadfsqClient.GetFile(str1, out src);
        if (resp1 != AdxServer.CST_RESPONSE_OK)
          traceHelper.Error(("Error while getting file '" + str1 + "' : " + resp1 + ". (CreateSqlOdbcLinux)"));
        datasources = Encoding.UTF8.GetString(src);
      }
      return datasources;
    }

    public static string BytesToStringConverted(byte[] bytes)
    {
      using (MemoryStream memoryStream = new MemoryStream(bytes))
      {
        using (StreamReader streamReader = new StreamReader((Stream) memoryStream))
          return streamReader.ReadToEnd();
      }
    }

    public System.Version GetPowerShellVersion()
    {
      string powerShellCoreVersion = this.GetSadfsqClient().PowerShellCoreVersion;
      return ParseHelper.ExtractVersion(powerShellCoreVersion);
    }

    public System.Version GetDataBaseServerVersion()
    {
      string input = this.GetParameterValue("database.software.dbver", (IAdxComponent) this.AdxSolution.ComponentDatabase);
      return ParseHelper.ExtractVersion(input);
    }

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

    public bool CheckFileExists(string sadfsqRemotefullname)
    {
      return this.GetSadfsqClient()?.IsFileExist(sadfsqRemotefullname) == CST_RESPONSE_OK;
    }

    private ISadFsq GetSadfsqClient()
    {
      if (this.adxAdminHelper == null)
        this.adxAdminHelper = new AdxAdminHelper(this.AdxSolution, this.SelectedRuntime?.ToXml(), this.cfgConfig);
      return this.adxAdminHelper.GetAdxAdmAdxInstall()?.AdxSadfsqCli;
    }

    public string GetBcpPath(IMonitoredTrace traceHelper)
    {
      if (this.HasSqlCmd())
      {
        string parameterKey = "runtime.odbc.tools";
        string str1 = this.SelectedRuntime.GetStringValue(parameterKey)?.Trim();
        if (string.IsNullOrEmpty(str1))
        {
          parameterKey = "database.software.sqlodbctools";
          str1 = this.AdxSolution.ComponentDatabase.GetStringValue(parameterKey)?.Trim();
        }
        if (!string.IsNullOrEmpty(str1))
        {
          string str2 = str1 + "\\Binn\\bcp.exe";
          if (this.IsLinuxRuntimePlatform())
            str2 = str1 + "/bin/bcp";
          traceHelper.Info(("Bcp path built from key '" + parameterKey + "', runtime " + this.SelectedRuntime?.Name + ": " + str1));
          return str2;
        }
        traceHelper.Info(("Key '" + parameterKey + "' is missing in configurations.xml"));
      }
      ISadFsq sadfsqClient = this.GetSadfsqClient();
      string stdOut1;
      string StdErr1;
      if (sadfsqClient != null && sadfsqClient.RunCmd("where bcp", out stdOut1, out StdErr1) == AdxServer.CST_RESPONSE_OK && !string.IsNullOrEmpty(stdOut1) && string.IsNullOrEmpty(StdErr1))
      {
        string str = new StringReader(stdOut1).ReadLine();
        if (!string.IsNullOrEmpty(str))
        {
          traceHelper.Info(("Bcp path built from system PATH variable : " + str));
          return str;
        }
      }
      return this.GetBcpPathLegacy(traceHelper);
    }

    private string GetBcpPathLegacy(IMonitoredTrace traceHelper)
    {
      string str1 = this.SelectedRuntime.GetStringValue("runtime.odbc.dbhome")?.Trim();
      if (string.IsNullOrEmpty(str1))
        str1 = this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome");
      int result;
      if (!int.TryParse(this.AdxSolution.ComponentDatabase.GetStringValue("database.software.dbver"), out result))
        result = 14;
      string str2 = str1.Substring(0, str1.Length - 9) ?? "";
      string str3 = str2 + (str2.EndsWith("\\") ? string.Empty : "\\");
      string str4;
      if (result == 13 || result == 14)
        str4 = str3 + "Client SDK\\ODBC\\130\\Tools\\Binn\\bcp.exe";
      else if (result == 16 || result == 17 || result == 15)
        str4 = str3 + "Client SDK\\ODBC\\170\\Tools\\Binn\\bcp.exe";
      else
        str4 = str1 + "\\Binn\\bcp.exe";
      traceHelper.Info(string.Format("Bcp path : {0}   DbHome: {1}  DbVersion: {2}", str4, str1, result));
      return str4;
    }

    public string CreateAdxFile(string folderName, string folderPwd, IMonitoredTrace traceHelper)
    {
      IText text = Resources.ResourceHelper.GetText(this.cfgConfig);
      traceHelper.Info(text.GetText("msgBeginPwdAdx"));
      string path = this.SelectedRuntime.Path;
      string str1 = null;
      string str2 = "";
      string systemPwd = null;
      string quotedPwd = this.IsLinuxRuntimePlatform() ? "'" + folderPwd?.Replace("'", "'\\''") + "'" : "\"" + folderPwd + "\"";
      switch (this.AdxSolution.ComponentDatabase.Type?.ToUpper())
      {
        case "ORACLE":
          if (this.IsLinuxRuntimePlatform())
          {
            str1 = ". " + path + "/.profile\n";
          }
          else
          {
            string systemLogin = this.GetOracleSystemLogin();
            systemPwd = this.GetOracleSystemPwd();
            str1 = "Call " + path + "\\bin\\env.bat\r\n";
            str1 = str1 + "sqlplus " + systemLogin + "/" + systemPwd + "  @%TMPDIR%\\" + folderName + ".sql\r\n";
          }
          string tableSpace = this.GetOracleTableSpace(folderName, traceHelper);
          traceHelper.Debug(("CreateAdxFile(folder: " + folderName + ", pwd : <hidden>)  Tablespace found : '" + tableSpace + "'. "));
          str2 = "adxora";
          str1 = str1 + "adxora -b " + this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.orasid") + " -u " + folderName + " -p " + quotedPwd + (!string.IsNullOrEmpty(tableSpace) ? " -d " + tableSpace + " " : string.Empty) + " " + folderName;
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          str2 = "adxodbc";
          if (this.IsLinuxRuntimePlatform())
          {
            str1 = ". " + path + "/.profile\n";
            str1 = str1 + "adxodbc -b ${SQLS7_SID} -u " + folderName + " -p " + quotedPwd + " -d ${DATASOURCE} " + folderName;
            break;
          }
          str1 = "Call " + path + "\\bin\\env.bat\r\n";
          str1 = str1 + "adxodbc -b %SQLS7_SID% -u " + folderName + " -p " + quotedPwd + " -d %DATASOURCE% " + folderName;
          break;
        case "POSTGRESQL":
          str2 = "adxpgs";
          string str3 = "Require";
          if (!string.IsNullOrEmpty(this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sslmode")))
            str3 = this.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sslmode");
          if (this.IsLinuxRuntimePlatform())
          {
            str1 = ". " + path + "/.profile\n";
            str1 = str1 + "adxpgs -h ${DB_SERVERNAME}  -n ${DB_PORT} -b ${PGSQL_SID} -u " + folderName.ToLower() + " -p " + quotedPwd + " ";
            if (str3.Equals("Require", StringComparison.InvariantCultureIgnoreCase))
              str1 += " -m require ";
            str1 += folderName;
            break;
          }
          str1 = "Call " + path + "\\bin\\env.bat\r\n";
          str1 = str1 + "adxpgs -h %DB_SERVERNAME%  -n %DB_PORT% -b %PGSQL_SID% -u " + folderName.ToLower() + " -p " + quotedPwd + " ";
          if (str3.Equals("Require", StringComparison.InvariantCultureIgnoreCase))
            str1 += " -m require ";
          str1 += folderName;
          break;
        default:
          traceHelper.Error(("Unknown database type  " + this.AdxSolution.ComponentDatabase.Type + ". (LibAdm.CreateAdxFile)"));
          break;
      }
      string logCommand = str1?.Replace(quotedPwd, "<hidden>").Replace(folderPwd, "<hidden>");
      if (!string.IsNullOrEmpty(systemPwd))
        logCommand = logCommand?.Replace(systemPwd, "<hidden>");
      traceHelper.Debug(("Creating '" + str2 + "' file. Command: " + logCommand));
      string stdOut;
      string StdErr;
      string str4 = this.GetSadfsqClient().RunCmd(str1, out stdOut, out StdErr);
      if (str4 != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
      {
        if (this.IsLinuxRuntimePlatform() && StdErr.IndexOf("Unable to open") >= 0)
        {
          traceHelper.Warning(("Retrying as sudoer (" + this.GetSadfsqClient().GetExecutionUser() + ")..."));
          str4 = this.GetSadfsqClient().RunUnixCmd(str1, true, out stdOut, out StdErr);
        }
        if (str4 != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
        {
          traceHelper.Error((text.GetText("errExecSQL") + Config.LocalPlatformBr + str4 + Config.LocalPlatformBr + stdOut + Config.LocalPlatformBr + StdErr));
          return AdxServer.CST_RESPONSE_NOK;
        }
      }
      traceHelper.Info(text.GetText("msgEndPwdAdx"));
      return CST_RESPONSE_OK;
    }

    public int GetOracleDbBlockSize(ITrace traceHelper, out int maxTableSpaceMb)
    {
      maxTableSpaceMb = -1;
      string str1 = "show parameter db_block_size";
      string str2 = string.Empty;
      string path = this.SelectedRuntime.Path;
      if (this.IsLinuxRuntimePlatform())
      {
        str2 = str2 + ". " + path + "/.profile\n";
        str2 += "cd  ${TMPDIR}\n";
        str2 = str2 + "echo " + str1 + " \\; | sqlplus -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\n";
      }
      else
      {
        str2 = str2 + "call " + path + "\\bin\\env.bat\r\n";
        str2 += "cd /d  %TMPDIR%\r\n";
        str2 = str2 + "echo " + str1 + "; | %EXE_SQL% -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\r\n";
      }
      string stdOut;
      string StdErr;
      if (this.GetSadfsqClient().RunCmd(str2, out stdOut, out StdErr) != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
      {
        traceHelper.Error(stdOut);
        traceHelper.Error(("Error in GetOracleDbBlockSize(). Message : " + StdErr));
        return -1;
      }
      if (stdOut.IndexOf("ERROR", StringComparison.InvariantCultureIgnoreCase) >= 0)
      {
        traceHelper.Error(("Error in GetOracleDbBlockSize(). Message : " + stdOut));
        return -1;
      }
      string strDbSize = null;
      using (StringReader stringReader = new StringReader(stdOut))
      {
        string str3;
        while ((str3 = stringReader.ReadLine()) != null)
        {
          if (!string.IsNullOrEmpty(str3) && str3.StartsWith("db_block_size"))
            strDbSize = str3;
        }
      }
      int dbBlockSize = -2;
      foreach (string input in (strDbSize ?? string.Empty).Split(new char[2]
      {
        '\t',
        ' '
      }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (Regex.IsMatch(input, "^\\d+$") && int.TryParse(input, out dbBlockSize))
          break;
      }
      if (dbBlockSize > 0)
      {
        double num = 4194.303;
        maxTableSpaceMb = (int) (num * (double) dbBlockSize) / 1024;
      }
      return dbBlockSize;
    }

    public string GetOracleTableSpace(string foldername, IMonitoredTrace traceHelper)
    {
      string str1 = "select DEFAULT_TABLESPACE from dba_users where USERNAME=" + (this.IsLinuxRuntimePlatform() ? "\\" : string.Empty) + "'" + foldername + (this.IsLinuxRuntimePlatform() ? "\\" : string.Empty) + "'";
      string str2 = string.Empty;
      string path = this.SelectedRuntime.Path;
      if (this.IsLinuxRuntimePlatform())
      {
        str2 = str2 + ". " + path + "/.profile\n";
        str2 += "cd ${TMPDIR}\n";
        str2 = str2 + "echo " + str1 + " \\; | sqlplus -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\n";
      }
      else
      {
        str2 = str2 + "call " + path + "\\bin\\env.bat\r\n";
        str2 += "cd /d %TMPDIR%\r\n";
        str2 = str2 + "echo " + str1 + "; | %EXE_SQL% -S -L " + this.GetOracleSystemLogin() + "/" + this.GetOracleSystemPwd() + "\r\n";
      }
      string stdOut;
      string StdErr;
      if (this.GetSadfsqClient().RunCmd(str2, out stdOut, out StdErr) != CST_RESPONSE_OK || !string.IsNullOrEmpty(StdErr))
      {
        traceHelper.Error(stdOut);
        traceHelper.Error(("Error in GetOracleTableSpace(). Message : " + StdErr));
        return null;
      }
      if (stdOut.IndexOf("ERROR", StringComparison.InvariantCultureIgnoreCase) >= 0)
      {
        traceHelper.Error(("Error in GetOracleTableSpace(). Message : " + stdOut));
        return null;
      }
      string oracleTableSpace = null;
      using (StringReader stringReader = new StringReader(stdOut))
      {
        string str3;
        while ((str3 = stringReader.ReadLine()) != null)
        {
          if (!string.IsNullOrEmpty(str3) && !str3.StartsWith("DEFAULT_TABLESPACE") && !str3.StartsWith("----"))
            oracleTableSpace = str3;
        }
      }
      return oracleTableSpace;
    }

    public string CheckPassword(
      string folderNameUserName,
      string folderPassword,
      out string strOut,
      out string strErr)
    {
      string str1 = string.Empty;
      string quotedPassword = "'" + folderPassword?.Replace("'", "'\\''") + "'";
      switch (this.AdxSolution.ComponentDatabase.Type?.ToUpper())
      {
        case "ORACLE":
          if (this.IsLinuxRuntimePlatform())
          {
            str1 = ". " + this.SelectedRuntime.Path + "/.profile\n";
            str1 = str1 + "echo exit | sqlplus -S -L " + folderNameUserName + "/" + quotedPassword + "\n";
            break;
          }
          str1 = "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat\r\n";
          str1 = str1 + "echo exit | %EXE_SQL% -S -L \"" + folderNameUserName + "/" + folderPassword + "\"\r\n";
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          if (this.IsLinuxRuntimePlatform())
          {
            str1 = ". " + this.SelectedRuntime.Path + "/.profile\n";
            str1 = str1 + this.GetSqlCmdOrOSqlVAR() + " -U " + folderNameUserName + " -S ${DB_NAM} -d ${SQLS7_SID} -Q \"exit\" -P " + quotedPassword + "\n";
            break;
          }
          str1 = "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat\r\n";
          str1 = str1 + this.GetSqlCmdOrOSqlVAR() + " -U " + folderNameUserName + " -S %DB_NAM% -d %SQLS7_SID% -Q \"exit\" -P \"" + folderPassword + "\"\r\n";
          break;
        case "POSTGRESQL":
          if (this.IsLinuxRuntimePlatform())
          {
            str1 = ". " + this.SelectedRuntime.Path + "/.profile\n";
            str1 = str1 + "PGPASSWORD=" + quotedPassword + " " + this.GetPGSqlVar() + " -h ${DB_SERVERNAME} -p ${DB_PORT} -d ${PGSQL_SID} -U " + folderNameUserName?.ToLower() + " -c \"\\q\"\n";
            break;
          }
          str1 = "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat\r\n";
          str1 = str1 + "set \"PGPASSWORD=" + folderPassword + "\"\r\n" + this.GetPGSqlVar() + " -h %DB_SERVERNAME% -p %DB_PORT% -d %PGSQL_SID% -U " + folderNameUserName?.ToLower() + " -c \"\\q\"\r\n";
          break;
      }
      if (adxAdminHelper == null)
        adxAdminHelper = new AdxAdminHelper(AdxSolution, SelectedRuntime?.ToXml(), cfgConfig);
      string msgResponse = GetSadfsqClient().RunCmd(str1, out strOut, out strErr);
      if (msgResponse == "OK" && strOut.IndexOf("ERROR") >= 0 && string.IsNullOrEmpty(strErr))
        strErr = strOut;
      return msgResponse;
    }

    public bool WarningPowerShellVersion(CAdxRequirement requirement, ref string messageTitle, ref string message)
    {
      if (!this.RuntimeSuperiorOrEqualsToR095())
        return false;
      if (requirement.PowershellMinVersion == null)
        return false;
      string parameterValue = GetParameterValue("runtime.powershell.path", SelectedRuntime);
      ISadFsq sadfsqClient = GetSadfsqClient();
      sadfsqClient.PowerShellCorePath = parameterValue;
      string stdOut;
      string StdErr;
      string cmd = sadfsqClient.RunCmd("\"" + parameterValue + "\" -Version", out stdOut, out StdErr);
      System.Version powerShellVersion = this.GetPowerShellVersion();
      if (powerShellVersion == null)
      {
        StringReader stringReader = new StringReader(stdOut);
        string str = null;
        bool flag = false;
        while (!flag && (str = stringReader.ReadLine()) != null)
        {
          if (str.IndexOf("PowerShell", StringComparison.InvariantCultureIgnoreCase) >= 0)
            flag = true;
        }
        powerShellVersion = !string.IsNullOrEmpty(str) ? ParseHelper.GetVersionFromString(str, (Regex) null) : null;
      }
      string pwshversion = (powerShellVersion != null ? powerShellVersion.ToString() : null) ?? "Unknown";
      string pwshMinVersion = requirement.PowershellMinVersion?.ToString();
      System.Version pwshSqlModuleMinVersion = requirement.PowershellModulesMinVersion;
      messageTitle = "MS PowerShell Core";
      string pwshSqlModuleCurrentVersionStr = "Unknown";
      message = BuildWarningMessage(message, pwshversion, pwshMinVersion, pwshSqlModuleMinVersion, pwshSqlModuleCurrentVersionStr);
      if (cmd != "OK" || !string.IsNullOrEmpty(StdErr))
        return true;
      sadfsqClient.PowerShellCoreVersion = (powerShellVersion != null ? powerShellVersion.ToString() : null);
      if (!(powerShellVersion != null) || !(requirement.PowershellMinVersion != null) || !(powerShellVersion >= requirement.PowershellMinVersion))
        return true;
      switch (AdxSolution.ComponentDatabase.Type?.ToUpper())
      {
        case "AZUREPOOL":
        case "SQLSERVER":
          cmd = sadfsqClient.RunCmd("\"" + parameterValue + "\" -command \"Get-InstalledModule\"", out stdOut, out StdErr);
          StringReader stringReader1 = new StringReader(stdOut);
          string str1 = null;
          bool flag1 = false;
          while (!flag1 && (str1 = stringReader1.ReadLine()) != null)
          {
            if (str1.IndexOf(requirement.PowershellModules, StringComparison.InvariantCultureIgnoreCase) >= 0)
              flag1 = true;
          }
          if (!flag1)
            return true;
          System.Version version = !string.IsNullOrEmpty(str1) ? ParseHelper.GetVersionFromString(str1, (Regex) null) : null;
          if (!(version != null) || !(pwshSqlModuleMinVersion != null) || !(version < pwshSqlModuleMinVersion))
            return false;
          pwshSqlModuleCurrentVersionStr = version.ToString();
          message = BuildWarningMessage(message, pwshversion, pwshMinVersion, pwshSqlModuleMinVersion, pwshSqlModuleCurrentVersionStr);
          return true;
        case "POSTGRESQL":
          cmd = sadfsqClient.RunCmd("\"" + parameterValue + "\" -command \"Get-InstalledModule\"", out stdOut, out StdErr);
          StringReader stringReader3 = new StringReader(stdOut);
          string str3 = null;
          bool flag3 = false;
          while (!flag3 && (str3 = stringReader3.ReadLine()) != null)
          {
            if (str3.IndexOf("SimplySql", StringComparison.InvariantCultureIgnoreCase) >= 0)
              flag3 = true;
          }
          if (!flag3)
            message = "SimplySql pwsh module not found.\r\n Launch this command to install it: sudo pwsh -command \"Install-module SimplySql -Scope AllUsers\"\r\n";
          return !flag3;
      }
      return false;
    }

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
                                                                    "runtime.powershell.path=" + GetParameterValue("runtime.powershell.path", (IAdxComponent) SelectedRuntime), 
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
                                                                  "runtime.powershell.path=" + GetParameterValue("runtime.powershell.path", (IAdxComponent) SelectedRuntime))
                                 .Trim();
          break;
      }
      return message;
    }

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
      string s = adxAdminSadfsq.Platform == "UNIX" ? ". " + this.SelectedRuntime.Path + "/.profile" + adxAdminSadfsq.PfBreakRow : "Call " + this.SelectedRuntime.Path + "\\bin\\env.bat" + adxAdminSadfsq.PfBreakRow;
      string cmd = s + "\"" + detectedDbHome + adxAdminSadfsq.PfSeparator + "bin" + adxAdminSadfsq.PfSeparator + "sqlplus\" -Version";
      string stdOut;
      string StdErr;
      if (adxAdminSadfsq.RunCmd(cmd, out stdOut, out StdErr) != "OK" || !string.IsNullOrEmpty(StdErr))
        return true;
      System.Version OracleBinVersion = null;
      StringReader stringReader = new StringReader(stdOut);
      string str;
      while ((str = stringReader.ReadLine()) != null)
      {
        if (str.IndexOf("SQL*Plus", StringComparison.OrdinalIgnoreCase) >= 0)
        {
          OracleBinVersion = ParseHelper.GetVersionFromString(str?.Trim(), (Regex) null);
          if (OracleBinVersion != null)
            break;
        }
      }
      System.Version local1 = OracleBinVersion;
      int? nullable2 = local1 != null ? new int?(local1.Major) : new int?();
      System.Version oracleVersion1 = requirement.OracleVersion;
      int? nullable3 = oracleVersion1 != null ? new int?(oracleVersion1.Major) : new int?();
      if (nullable2.GetValueOrDefault() >= nullable3.GetValueOrDefault() & nullable2.HasValue & nullable3.HasValue)
        return false;
      return true;
    }

    public static string IsItSymbolicLinkPath(string applicationPath, ISadFsq sadfsqCli, out string stdOut)
    {
      string str = "OK";
      stdOut = string.Empty;
      if (sadfsqCli.Platform != "UNIX")
      {
        string cmd = "@echo off\r\n" + "set file_to_test=" + applicationPath + "\r\n" + "for %%i in (\"%file_to_test%\") do set attribute=%%~ai\r\n" + "set attribute=%attribute:~8,1%\r\n" + "if \"%attribute%\" == \"l\" (\r\n" + "    echo itssymlink\r\n" + ") else (\r\n" + "    echo notsymlink\r\n" + ")\r\n";
        string StdErr;
        str = sadfsqCli.RunCmd(cmd, out stdOut, out StdErr);
        stdOut = stdOut?.Trim();
      }
      return str;
    }

    public static string GetSymbolicLink(
      string applicationPath,
      ISadFsq sadfsqCli,
      out string stdOut)
    {
      string str = "OK";
      stdOut = string.Empty;
      if (sadfsqCli.Platform != "UNIX" && applicationPath.LastIndexOf("\\") >= 0)
      {
        string input1 = applicationPath.Substring(0, applicationPath.LastIndexOf("\\"));
        string input2 = applicationPath.Substring(applicationPath.LastIndexOf("\\") + 1);
        string cmd = "@echo off\r\n" + "for /f \"tokens=2 delims=[]\" %%H in  ('dir /al " + input1 + " ^| findstr /i /c:\"" + input2 + "\"') do (  echo %%H );";
        string StdErr;
        str = sadfsqCli.RunCmd(cmd, out stdOut, out StdErr);
        stdOut = stdOut?.Trim();
      }
      return str;
    }

    public static bool CheckTcpPortFromConsole(string address, string port, out string errorMessage)
    {
      errorMessage = null;
      bool flag = true;
      try
      {
        int num = int.Parse(port);
        using (TcpClient tcpClient = new TcpClient(address, num))
          new StreamWriter((Stream) tcpClient.GetStream()).AutoFlush = true;
      }
      catch (Exception ex)
      {
        errorMessage = ex.Message;
        flag = false;
      }
      return flag;
    }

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

    public void SaveBatch(
      string destDir,
      List<IAdxComponent> adxComponentRuntimes,
      string targetFileName,
      string batbatchFilename,
      string logbatch)
    {
      if (adxComponentRuntimes == null || adxComponentRuntimes.Count == 0)
        return;
      bool flag = SolutionHelper.IsConsoleRunningOnWindows();
      string str1 = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Config.LocalPlatformSep + "LauncherSolution.exe";
      string str2 = !flag ? "mono " : "";
      string str3 = !flag ? "#" : "REM";
      string str4 = "ENTER_THE_ACCOUNT_PASSWORD";
      IAdxAdmin adminClient = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(this.AdxSolution?.Server, this.cfgConfig), this.cfgConfig);
      string str5 = string.Empty + str3 + " Configure " + adxComponentRuntimes[0].Family + " '" + string.Join(", ", (IEnumerable<string>) ((IEnumerable<IAdxComponent>) adxComponentRuntimes).Select<IAdxComponent, string>((Func<IAdxComponent, string>) (item => item.Name)).ToList<string>()) + "', ";
      string str6 = str5 + "server(s) " + string.Join(", ", (IEnumerable<string>) ((IEnumerable<IAdxComponent>) adxComponentRuntimes).Select<IAdxComponent, string>((Func<IAdxComponent, string>) (item => item.ServerName)).ToList<string>()) + " " + Config.LocalPlatformBr;
      string str7 = str6 + str3 + " Please, replace the value '" + str4 + "' by the '" + adminClient.GetUser() + "' password." + Config.LocalPlatformBr;
      string str8 = str7 + str3 + " " + Config.LocalPlatformBr;
      string str9 = str8 + str3 + " To crypt your password, please enter the command: " + Config.LocalPlatformBr;
      string str10 = str9 + str3 + " " + str2 + "\"" + str1 + "\" -cryptpassphrase:" + str4 + " -quiet  -logfile:'encrypt.tra'" + Config.LocalPlatformBr;
      string str11 = str10 + str3 + " " + Config.LocalPlatformBr;
      string str12 = str11 + str3 + " " + str2 + "\"" + str1 + "\" ";
      string str13 = str12 + "-target:'" + targetFileName + "' ";
      if (adxComponentRuntimes[0].Family.Equals("RUNTIME", StringComparison.InvariantCultureIgnoreCase) && adxComponentRuntimes[0].Type.Equals("MAIN", StringComparison.InvariantCultureIgnoreCase))
        str13 += "/main ";
      string str14 = str13 + "-account:'";
      string empty = string.Empty;
      foreach (IAdxComponent adxComponentRuntime in adxComponentRuntimes)
      {
        if (!adxComponentRuntime.ServerName.Equals(empty, StringComparison.InvariantCultureIgnoreCase))
          str14 = str14 + "host=" + adxComponentRuntime.ServerName + ";";
        empty = adxComponentRuntime.ServerName;
      }
      string str15 = str14 + "user=" + adminClient.GetUser() + ";pass=" + str4 + ";port=" + adminClient.GetPort() + ";' ";
      string str16 = str15 + "-logfile:'" + logbatch + "'";
      System.IO.File.WriteAllText(Path.Combine(destDir, batbatchFilename), str16);
    }

    public void SaveBatch(
      string destDir,
      IAdxComponent adxComponent,
      string targetFileName,
      string batbatchFilename,
      string logbatch)
    {
      bool flag = SolutionHelper.IsConsoleRunningOnWindows();
      string str1 = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Config.LocalPlatformSep + "LauncherSolution.exe";
      string str2 = !flag ? "mono " : "";
      string str3 = !flag ? "#" : "REM";
      string str4 = !flag ? "\\" : "^";
      string str5 = "ENTER_THE_ACCOUNT_PASSWORD";
      IAdxAdmin adminClient = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(this.AdxSolution?.Server, this.cfgConfig), this.cfgConfig);
      string str6 = string.Empty + str3 + " Configure " + adxComponent.Family + " '" + adxComponent.Name + "', server " + adxComponent.ServerName + " " + Config.LocalPlatformBr;
      string str7 = str6 + str3 + " Please, replace the value '" + str5 + "' by the '" + adminClient.GetUser() + "' password." + Config.LocalPlatformBr;
      string str8 = str7 + str3 + " " + Config.LocalPlatformBr;
      string str9 = str8 + str3 + " To crypt your password, please enter the command: " + Config.LocalPlatformBr;
      string str10 = str9 + str3 + " " + str2 + "\"" + str1 + "\" -cryptpassphrase:" + str5 + " -quiet  -logfile:'encrypt.tra'" + Config.LocalPlatformBr;
      string str11 = str10 + str3 + " " + Config.LocalPlatformBr;
      string str12 = str11 + str3 + " " + str2 + "\"" + str1 + "\" ";
      string str13 = str12 + "-target:'" + Path.Combine(destDir, targetFileName) + "' ";
      if (adxComponent.Family.Equals("RUNTIME", StringComparison.InvariantCultureIgnoreCase))
      {
        if (adxComponent.Type.Equals("MAIN", StringComparison.InvariantCultureIgnoreCase))
          str13 += "-main ";
        if (adxComponent.Type.Equals("FULL", StringComparison.InvariantCultureIgnoreCase))
          str13 += "-full ";
      }
      else if (adxComponent.Family.Equals("APPLICATION", StringComparison.InvariantCultureIgnoreCase))
        str13 += "-application ";
      else if (adxComponent.Family.Equals("DATABASE", StringComparison.InvariantCultureIgnoreCase))
        str13 += "-database:3 ";
      string str14 = str13 + str4 + Config.LocalPlatformBr;
      string str15 = str14 + str3 + " -account:'host=" + adminClient.GetHostName() + ";user=" + adminClient.GetUser() + ";pass=" + str5 + ";port=" + adminClient.GetPort() + ";' ";
      string str16 = str15 + "-logfile:'" + logbatch + "'";
      System.IO.File.WriteAllText(Path.Combine(destDir, batbatchFilename), str16);
    }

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
        solutionElementXml.AppendChild((XmlNode) element);
        foreach (string str1 in adxComponentRuntime.Keys())
        {
          string str2 = adxComponentRuntime.GetStringValue(str1);
          XmlElement xmlElement = newxmlComp.CreateElement(str1);
          xmlElement.InnerText = str2;
          element.AppendChild((XmlNode) xmlElement);
        }
      }
      newxmlComp.Save(Path.Combine(destDir, targetName));
    }

    public void SaveSolutionXml(string destDir, IAdxComponent adxComponent, string targetName)
    {
      XmlDocument newxmlComp;
      XmlElement solutionElementXml;
      this.GenerateSolutionXmlHeader(out newxmlComp, out solutionElementXml);
      List<string> stringList = new List<string>()
      {
        "component.runtime.installstatus",
        "component.runtime.version"
      };
      foreach (IAdxComponent component in AdxSolution.Components)
      {
        if (component.Name == adxComponent.Name && component.Family == adxComponent.Family)
        {
          XmlElement element = newxmlComp.CreateElement("module");
          element.SetAttribute("name", component.Name);
          element.SetAttribute("family", component.Family);
          element.SetAttribute("type", component.Type);
          solutionElementXml.AppendChild((XmlNode) element);
          foreach (string str1 in component.Keys())
          {
            if (!stringList.Contains(str1))
            {
              string str2 = component.GetStringValue(str1);
              XmlElement xmlElement = newxmlComp.CreateElement(str1);
              xmlElement.InnerText = str2;
              element.AppendChild((XmlNode) xmlElement);
            }
          }
        }
      }
      newxmlComp.Save(Path.Combine(destDir, targetName));
    }

    private void GenerateSolutionXmlHeader(
      out XmlDocument newxmlComp,
      out XmlElement solutionElementXml)
    {
      newxmlComp = new XmlDocument();
      solutionElementXml = newxmlComp.CreateElement("solution");
      solutionElementXml.SetAttribute("name", this.AdxSolution.Name);
      solutionElementXml.SetAttribute("type", this.AdxSolution.Type);
      newxmlComp.AppendChild((XmlNode) solutionElementXml);
      XmlElement element1 = newxmlComp.CreateElement("label");
      element1.InnerText = this.AdxSolution.Label;
      solutionElementXml.AppendChild((XmlNode) element1);
      XmlElement element2 = newxmlComp.CreateElement("comment");
      element2.InnerText = this.AdxSolution.Comment;
      solutionElementXml.AppendChild((XmlNode) element2);
      XmlElement element3 = newxmlComp.CreateElement("servername");
      element3.InnerText = this.AdxSolution.Server;
      solutionElementXml.AppendChild((XmlNode) element3);
      XmlElement element4 = newxmlComp.CreateElement("configpath");
      element4.InnerText = this.AdxSolution.ConfigPath;
      solutionElementXml.AppendChild((XmlNode) element4);
    }

    public static string LogErrorAndExit(
      string errorMessageCONST,
      IMonitoredTrace traceHelper,
      string errorString = "")
    {
      return SolutionHelper.LogErrorAndExit(SolutionHelper.GetErrorCode(errorMessageCONST), traceHelper, errorString);
    }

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
      SolutionHelper.OutPut(mesg, traceHelper);
      traceHelper.Info(mesg);
      if (!string.IsNullOrEmpty(errorString) && errorCode == 99)
      {
        SolutionHelper.OutPut("Error code : " + errorString, traceHelper);
        traceHelper.Error(("Error code : " + errorString));
      }
      traceHelper.Error("[Error]");
      throw new ApplicationException(mesg);
    }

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

    private static void OutPut(string txt, IMonitoredTrace traceHelper, string CR_LF = "")
    {
      if (CR_LF == "NOCR")
        traceHelper.Info(txt);
      if (!(CR_LF == ""))
        return;
      traceHelper.Info(txt);
    }

    public static string DecodePassword(SecureString securedPassword)
    {
      return new NetworkCredential(string.Empty, securedPassword).Password;
    }

    public static void ShowError(string frienlyMesg, string title, ITrace traceHelper)
    {
      traceHelper.Error(frienlyMesg);
      switch (Trace.RunMode)
      {
        case Trace.RunningMode.CONSOLE:
        case Trace.RunningMode.HIDDEN:
          break;
        default:
          int num = (int) MessageBox.Show(frienlyMesg, title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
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
