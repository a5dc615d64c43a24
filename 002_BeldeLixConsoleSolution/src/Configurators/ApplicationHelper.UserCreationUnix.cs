/*
 * Builds the user-facing hints for PowerShell and SQL module failures, and drives the Unix
 * creation of the main folder's database user. RunCreateUserMainUnix runs the database-specific
 * .sh script and scans its trace and log files through CreateUserMainUnixAnalyzeErrors. It then
 * checks the schema, rebuilds the adxd file when the user already existed, and for PostgreSQL
 * finishes through GeneratePgsFiles. The file also holds helpers that emit a batch script running
 * VALFIL per table, choose import group sizes, log load progress and count file lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.AdxComponents;

using System.IO;

using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources;

namespace BeldeLix.Console.Solution.Configurators
{
  public partial class ApplicationHelper : ConfiguratorHelper
  {
    /// <summary>
    /// Matches known fragments in a script error text and returns advice to log, or an empty string
    /// when no fragment matches. The runtime's requirement for the selected runtime version
    /// supplies the minimum SqlServer module version quoted in the advice.
    /// </summary>
    public static string RequireSQLModuleFriendlyMesg(string strErr, XmlDocument xmlComposantRuntime, SolutionHelper solutionHelper, ISadFsq sadfsqCli = null)
    {
      string strFriendlyMesg = string.Empty;
      // Null or empty error text gives an empty string, so callers can pass the raw error output
      // without checking it first.
      if (string.IsNullOrEmpty(strErr))
      {
        return strFriendlyMesg;
      }
      // A missing runtime only adds a note. The null-conditional chain below then leaves the
      // requirement null, so the minimum version prints as blank instead of throwing.
      IAdxComponent selectedRuntime = solutionHelper.SelectedRuntime;
      if (selectedRuntime == null)
        strFriendlyMesg += "SelectedRuntime is Null in RequireSQLModuleFriendlyMesg()" + Config.LocalPlatformBr;

      CAdxRequirement cAdxRequirement = selectedRuntime?.Requirements?.GetRequirement(solutionHelper.GetRuntimeVersion());
      // Built once because both the missing-module branch and the certificate branch quote the
      // same install command.
      string powerShellInstallCommand = string.Format("Install-module SQLServer -Scope AllUsers -Force -MinimumVersion {0} -AllowClobber {1}", cAdxRequirement?.PowershellModulesMinVersion, Config.LocalPlatformBr);

      string cVersionStr1 = "The certificate chain was issued by an authority that is not trusted";
      string cVersionStr2 = "qui n'est pas approuv"; // The certificate chain was issued by an authority that is not trusted

      // Needs all three fragments: a .ps1 path, a #requires directive and the missing-SqlServer
      // wording. This check is separate from the if/else below, so its text can be followed by the
      // SimplySql advice.
      if (((strErr.IndexOf(".ps1") >= 0) && strErr.IndexOf("#requires", StringComparison.InvariantCultureIgnoreCase) >= 0)
        && (strErr.IndexOf("statements of the script are missing: SqlServer", StringComparison.InvariantCultureIgnoreCase) >= 0))
      {
        strFriendlyMesg += Config.LocalPlatformBr;
        strFriendlyMesg += "'SqlServer' module seems missing in your PowerShell configuration. " + Config.LocalPlatformBr;
        string ppPwshPath = xmlComposantRuntime.SelectSingleNode("/module/runtime.powershell.path")?.InnerText;
        strFriendlyMesg += "Please launch PowerShell (" + ppPwshPath + ") and enter this command : " + Config.LocalPlatformBr;
        strFriendlyMesg += powerShellInstallCommand;
      }

      // When a .ps1 #requires error mentions SimplySql, only the SimplySql install line is added,
      // and the Write-Error branch is skipped even if it would also match.
      if (((strErr.IndexOf(".ps1") >= 0) && strErr.IndexOf("#requires", StringComparison.InvariantCultureIgnoreCase) >= 0)
        && ((strErr.IndexOf("SimplySql", StringComparison.InvariantCultureIgnoreCase) >= 0)))
      {
        strFriendlyMesg += Config.LocalPlatformBr;
        strFriendlyMesg += "'SqlServer' module seems missing in your PowerShell configuration. " + Config.LocalPlatformBr;
        string ppPwshPath = xmlComposantRuntime.SelectSingleNode("/module/runtime.powershell.path")?.InnerText;
        strFriendlyMesg += "Please launch PowerShell (" + ppPwshPath + ") and enter this command : " + Config.LocalPlatformBr;
        string strToadd2 = "Install-module SimplySql -Scope AllUsers" + Config.LocalPlatformBr;
        strFriendlyMesg += strToadd2;
      }
      else if (strErr.IndexOf("Write-Error", StringComparison.InvariantCultureIgnoreCase) >= 0)
      {
        // The certificate-trust message is matched in English, or by a fragment of its French
        // wording, in any case.
        if ((strErr.IndexOf(cVersionStr1, StringComparison.InvariantCultureIgnoreCase) >= 0)
         || (strErr.IndexOf(cVersionStr2, StringComparison.InvariantCultureIgnoreCase) >= 0))
        {
          // "??" is a placeholder in the advice text, replaced below by the version reported by
          // the server when one is found.
          string installedVersion = "??";
          string strToadd = Config.LocalPlatformBr + "Please ensure the PowerShell SqlServer module is installed with the correct version." + Config.LocalPlatformBr;
          strToadd += string.Format("Installed Version: {0}, Required Version: {1}{2}", installedVersion, cAdxRequirement?.PowershellModulesMinVersion, Config.LocalPlatformBr);
          strToadd += "Example PowerShell Command:" + Config.LocalPlatformBr;
          strToadd += powerShellInstallCommand + Config.LocalPlatformBr;

          // With no client to query the server, the generic advice with "??" is appended as is.
          if (sadfsqCli != null)
          {
            // Asks PowerShell on the server for the installed SqlServer module version. The answer
            // is compared as text, so a result of "22.1.1" matches a minimum of "22.1.1" only by
            // substring.
            sadfsqCli.RunPsCoreCommand("(get-installedModule -Name SqlServer).Version", out string strResult, out string strErrorAdd);
            bool isTheRightVersion = strResult != null && cAdxRequirement?.PowershellModulesMinVersion != null
              && strResult.IndexOf(cAdxRequirement.PowershellModulesMinVersion.ToString(), StringComparison.InvariantCultureIgnoreCase) >= 0;
            // A query error is reported together with the generic advice, whatever the version
            // check gave.
            if (!string.IsNullOrEmpty(strErrorAdd))
            {
              strFriendlyMesg += Config.LocalPlatformBr + "Unable to retrieve SqlServer module installation information. Error: " + strErrorAdd + Config.LocalPlatformBr;
              strFriendlyMesg += strToadd;
            }
            else
            {
              // Nothing is appended when the installed version contains the minimum or the query
              // returned nothing. Otherwise the placeholder becomes the reported version with its
              // line breaks removed.
              if (isTheRightVersion == false && !string.IsNullOrEmpty(strResult))
              {
                strFriendlyMesg += strToadd.Replace(installedVersion, strResult.Replace(Config.LocalPlatformBr, ""));
              }
            }
          }
          else
          {
            strFriendlyMesg += strToadd;
          }
        }
      }
      return strFriendlyMesg;
    }

    /// <summary>
    /// Wraps the value in single quotes for a POSIX shell and turns each embedded quote into
    /// close-quote, double-quoted quote, reopen. For example, ab'c becomes 'ab'"'"'c'. Null becomes
    /// ''.
    /// </summary>
    private static string QuoteShellArg(string value)
    {
      return "'" + (value ?? string.Empty).Replace("'", "'\"'\"'") + "'";
    }

    /// <summary>
    /// Returns AdxServer.CST_RESPONSE_OK or the first failing step's code. Order matters: run the
    /// script, scan the logs, reset the timeout, verify the schema, optionally rebuild the adxd
    /// file, then generate the PostgreSQL files.
    /// </summary>
    private string RunCreateUserMainUnix()
    {
      // To create the tablespace, run the concerned .sh file:
      string adxCreateX3 = GetCreateUserScriptName(ParentFldNameMain); // "adcrapora" or "ad95crapora" or "adcrapss7"
      SolutionHelper helper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
      string sqlScriptCmdLine;
      string pfSep = AdxAdmSolution.AdxSadfsqCli.PfSeparator;
      TraceHelper.Info("Launching '" + RemoteMainFolderdDir + pfSep + "FILPLAT" + pfSep + adxCreateX3 + ".sh' ... (LibAdm.RunCreateUserMainUnix)");
      // The type is uppercased, so any casing selects a case. An unknown type returns before
      // anything is run on the server.
      switch (DbType?.ToUpper())
      {
        case "AZUREPOOL":
        case "SQLSERVER":
          // Each variant passes its passwords as quoted arguments and redirects the script's
          // output into a .tra file of the same name, which is scanned afterwards.
          sqlScriptCmdLine = RemoteMainFolderdDir + "/FILPLAT/" + adxCreateX3 + ".sh " + QuoteShellArg(SqlInternalPwd) + " " + QuoteShellArg(helper.GetSqlServerDbFolderPwd()) + " > " + RemoteMainFolderdDir + "/FILPLAT/" + adxCreateX3 + ".tra";
          break;
        case "ORACLE":
          sqlScriptCmdLine = RemoteMainFolderdDir + "/FILPLAT/" + adxCreateX3 + ".sh " + QuoteShellArg(helper.GetOracleSystemPwd()) + " " + QuoteShellArg(helper.GetOracleInternalPwd()) + " " + QuoteShellArg(helper.GetSqlServerDbFolderPwd()) + " > " + RemoteMainFolderdDir + "/FILPLAT/" + adxCreateX3 + ".tra";
          break;
        case "POSTGRESQL":
          sqlScriptCmdLine = RemoteMainFolderdDir + "/FILPLAT/" + adxCreateX3 + ".sh " + QuoteShellArg(SqlInternalPwd) + " " + QuoteShellArg(helper.GetAuroraDbFolderPwd()) + " > " + RemoteMainFolderdDir + "/FILPLAT/" + adxCreateX3 + ".tra";
          break;
        default:
          TraceHelper.Error("Unknown database type : " + DbType + "  (LibAdm.RunCreateUserMainUnix)");
          return "ERR_UNKNOWN_DATABASE_TYPE";
      }

      // The component.runtime.path node must exist, since it is read without a null check. A
      // non-blank runtime.adxd.tmpdir then overrides this default.
      string tmpDir = XmlComposantRuntime.SelectSingleNode(@"module/component.runtime.path").InnerText + "/tmp";
      if (!string.IsNullOrEmpty(XmlComposantRuntime.SelectSingleNode(@"module/runtime.adxd.tmpdir")?.InnerText?.Trim()))
      {
        tmpDir = XmlComposantRuntime.SelectSingleNode(@"module/runtime.adxd.tmpdir")?.InnerText?.Trim();
      }
      string traceFileToAnalyze = RemoteMainFolderdDir + pfSep + "FILPLAT" + pfSep + adxCreateX3 + ".tra";
      string result, answer, error;
      // The command's result code and its error output are both checked. A non-empty error stream
      // counts as failure even when the result is OK.
      result = AdxAdmSolution.AdxSadfsqCli.RunCmd(sqlScriptCmdLine, out answer, out error);
      AdxAdmFileHelper fileHelper = new AdxAdmFileHelper(AdxAdmAdxInstall, TraceHelper);
      // On failure the timeout is reset, the .tra file is shown and the error text is turned into
      // module advice before returning the raw result.
      if ((result != AdxServer.CST_RESPONSE_OK) || !string.IsNullOrEmpty(error))
      {
        AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
        TraceHelper.Error("Error while executing " + adxCreateX3 + ".sh : " + result + ". (LibAdm.RunCreateUserMainUnix)" + Config.LocalPlatformBr + error);
        fileHelper.ShowFileContains(traceFileToAnalyze);
        TraceHelper.Warning(ApplicationHelper.RequireSQLModuleFriendlyMesg(error, XmlComposantRuntime, helper));
        return result;
      }
      TraceHelper.Info("Execution of " + adxCreateX3 + ".sh done");

      // For SQL Server and PostgreSQL this swaps the .tra path for the database log path, so the
      // schema error below names that log.
      traceFileToAnalyze = CreateUserMainUnixAnalyzeErrors(adxCreateX3, helper, tmpDir, traceFileToAnalyze, fileHelper);

      AdxAdmSolution.AdxSadfsqCli.SetDefaultTimeout();
      // The schema check decides success, and its result is uppercased before comparison.
      result = RunVerifSchemaBase(ParentFldNameMain);
      if (result?.ToUpper() != AdxServer.CST_RESPONSE_OK)
      {
        TraceHelper.Error("Error while creating tablespace. Please check file " + traceFileToAnalyze + " on server. (LibAdm.RunCreateUserMainUnix)");
        fileHelper.ShowFileContains(traceFileToAnalyze);
        return result;
      }

      //If user already exist, we reconstruct adxd_#FolderName# to ensure it corresponds to the current X3 folder DB password
      if (userAlreadyExists && helper.HasSqlCmd())
      {
        // Oracle has no case here, so no adxd file is rebuilt for it.
        switch (DbType?.ToUpper())
        {
          case "AZUREPOOL":
          case "SQLSERVER":
            result = helper.CreateAdxFile(ParentFldNameMain, helper.GetSqlServerDbFolderPwd(), TraceHelper);
            break;
          case "POSTGRESQL":
            result = helper.CreateAdxFile(ParentFldNameMain, helper.GetAuroraDbFolderPwd(), TraceHelper);
            break;
        }
      }

      // Only PostgreSQL needs the .pgs files and SQL script, and their outcome becomes the
      // method's result.
      if (DbType?.ToUpper() == "POSTGRESQL")
      {
        return GeneratePgsFiles(pfSep);
      }
      return AdxServer.CST_RESPONSE_OK;
    }

    /// <summary>
    /// Regenerates .pgs descriptions only when the local table lists suggest they are missing or
    /// incomplete. It then uploads the schema transform SQL script if the server lacks it.
    /// </summary>
    private string GeneratePgsFiles(string pfSep)
    {
      #region Creation des fichiers .pgs via Powershell

      string pathScript = GetLocalTempScriptPath(false);
      var lstfilplatTableLst = "_lstfilplat.pgs.txt";
      string filplatPath = pathScript + Config.LocalPlatformSep + GetFilPlatFileName(_MainFldName);
      string srfPath = pathScript + Config.LocalPlatformSep + lstfilplatTableLst;
      List<string> tableLstSrf = new List<string>();
      // A missing list file leaves its list empty. An empty .pgs list forces generation.
      if (File.Exists(srfPath))
      {
        tableLstSrf = GetTableList(srfPath, ".pgs");
      }
      List<string> tableLstFie = new List<string>();
      if (File.Exists(filplatPath))
      {
        tableLstFie = GetTableList(filplatPath, ".dat");
      }
      string filPlatParentDir = RemoteMainFolderdDir + pfSep + "FILPLAT";
      // Counts are compared, not names. For example, 120 .dat tables against 118 listed .pgs files
      // triggers regeneration, and 120 against 120 does not.
      if (tableLstSrf.Count == 0 || tableLstFie.Count != tableLstSrf.Count)
      {
        TraceHelper.Info("Generate .pgs files in folder " + filPlatParentDir + ".");
        string strResult = CreateSrfFilesPowerShell(filPlatParentDir, ".pgs", null);
        TraceHelper.Info(strResult);
        string filPlatSysParentDir = RemoteMainFolderdDir + pfSep + "FILPLATSYS";
        TraceHelper.Info("Generate .pgs files in folder " + filPlatSysParentDir);
        // The FILPLATSYS pass is run with "-DontCheckData 1", unlike the FILPLAT pass.
        string strResultFilPlatSys = CreateSrfFilesPowerShell(filPlatSysParentDir, ".pgs", "-DontCheckData 1");
        TraceHelper.Info(strResultFilPlatSys);
      }
      else
      {
        TraceHelper.Info(".pgs files already exist in folder " + filPlatParentDir + ", so no need to generate them.");
      }
      #endregion

      #region --- Taking down the sql script which transforms schema ---
      string serverSqlFilePath = ParentFldNameMain + "_Misc_pgsql.sql";
      string serverSqlFullPatch = filPlatParentDir + pfSep + serverSqlFilePath;
      // Any answer other than OK is treated as absent, and the script is uploaded.
      if (AdxAdmSolution.AdxSadfsqCli.IsFileExist(serverSqlFullPatch) != AdxServer.CST_RESPONSE_OK)
      {
        // The embedded resource name is the namespace prefix plus an underscore and the file name,
        // e.g. "_ABC_Misc_pgsql.sql" for a parent folder ABC.
        var strCmd2 = ParseHelper.ReadResource(typeof(ModuleSolution), "BeldeLix.Console.Solution.Configurators._" + serverSqlFilePath);

        var result2 = AdxAdmSolution.AdxSadfsqCli.PutFile(serverSqlFullPatch, strCmd2);
        if (result2 != AdxServer.CST_RESPONSE_OK)
        {
          TraceHelper.Error("Could NOT put file '" + serverSqlFullPatch + "' (RunCreateUserMainUnix)");
          return result2;
        }
        TraceHelper.Info("File '" + serverSqlFullPatch + "' created");
      }
      #endregion
      return AdxServer.CST_RESPONSE_OK;
    }

    /// <summary>
    /// Returns the path of the file that best shows errors for the database type. The caller reuses
    /// it in its schema error message.
    /// </summary>
    private string CreateUserMainUnixAnalyzeErrors(string adxCreateX3, SolutionHelper solutionHelper, string tmpDir, string traceFileToAnalyze, AdxAdmFileHelper helper)
    {
      // Analysing Errors
      string dbType = AdxSolution.ComponentDatabase.Type;
      // Matches the configured type exactly, with no uppercasing, so a lower-case type falls to
      // the default case.
      switch (dbType)
      {
        case "ORACLE":
          // Oracle keeps the .tra path and warns only when "ERROR:" or "Unknown" is found,
          // pointing to both the .tra file and the adcrapora log.
          if (helper.AnalyzeLogsShowWarning(traceFileToAnalyze, new List<string>(new string[] { "ERROR:", "Unknown" }), 2) > 0)
          {
            string traceOracle = tmpDir + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "adcrapora_" + ParentFldNameMain + ".log";
            TraceHelper.Warning("Please check the above error(s), file '" + traceFileToAnalyze + "' and '" + traceOracle + "',  or launch manually this script to create X3 user: " + RemoteMainFolderdDir + "/FILPLAT/" + adxCreateX3 + ".sh " + "[OracleSystemPwd] [OracleInternalPwd] [DbFolderPwd] ");
          }
          break;
        case "AZUREPOOL":
        case "SQLSERVER":
          helper.AnalyzeLogsShowWarning(traceFileToAnalyze, new List<string>(new string[] { "Sqlcmd: Error:" }), 1);
          // For SQL Server the .tra file is scanned first. Then the database log becomes the file
          // to analyze, and its name depends on the runtime version.
          traceFileToAnalyze = tmpDir + "/adcrapss7_" + ParentFldNameMain + ".log";
          if (solutionHelper.RuntimeSuperiorOrEqualsToR095())
          {
            traceFileToAnalyze = tmpDir + "/create-application-sql_" + ParentFldNameMain + ".log";
          }
          if (helper.AnalyzeLogsShowWarning(traceFileToAnalyze, new List<string>(new string[] { "Sqlcmd: Error:", "Msg " }), 1) > 0)
          {
            TraceHelper.Warning("Please check the above error(s) in file " + traceFileToAnalyze + ", or launch manually this sqlscript to create X3 user: " + tmpDir + "/adcrapss7_" + ParentFldNameMain + ".sql");
          }
          break;
        case "POSTGRESQL":
          // PostgreSQL skips the .tra file and scans only its own log.
          traceFileToAnalyze = tmpDir + "/create-application-pgs_" + ParentFldNameMain + ".log";
          if (helper.AnalyzeLogsShowWarning(traceFileToAnalyze, new List<string>(new string[] { "Error:" }), 1) > 0)
          {
            TraceHelper.Warning("Please check the above error(s) in file " + traceFileToAnalyze + ", or launch manually this sqlscript to create X3 user: " + tmpDir + "/adcrappgs_" + ParentFldNameMain + ".sql");
          }
          break;

        default:
          TraceHelper.Error("Unknown database type : " + AdxSolution.ComponentDatabase.Type + "  (LibAdm.RunCreateUserMainUnix)");
          break;
      }

      // Oracle and unknown types return the .tra path they were given.
      return traceFileToAnalyze;
    }
    /// <summary>
    /// Builds a Windows batch script that imports a group of tables with VALFIL and then merges
    /// their non-empty trace files into one group trace, which it prints.
    /// </summary>
    private string GetValFilMainCommandDataNT(string filplatDirectory, List<string> tableList, string groupName, bool importData = true)
    {
      // With no group name and a single table, the table name names the group, so the trace
      // becomes <table>.tra.
      if (string.IsNullOrEmpty(groupName) && tableList.Count == 1)
      {
        groupName = tableList[0];
      }
      var sb = new StringBuilder();
      var sw = new StringWriter(sb);
      string srfExtension = GetSrfExtension();
      sw.WriteLine("@echo off");
      // Delayed expansion lets !FILETRA! and !size! read values set inside the same parenthesized
      // loop body. Plain %var% would be expanded once, before the loop runs.
      sw.WriteLine("setlocal enabledelayedexpansion");
      sw.WriteLine("REM Import " + RemoteMainFolderdDir + " folder - group " + groupName);
      sw.WriteLine("REM Set base paths");
      sw.WriteLine("set RUNTIMEDIR=" + X3RuntimeDir);
      sw.WriteLine("set BASEDIR=" + RemoteMainFolderdDir);
      sw.WriteLine("set FILFOLDER=%BASEDIR%\\FIL");
      sw.WriteLine("set PLATFOLDER=" + filplatDirectory);
      sw.WriteLine("set PARENTFOLDER=" + ParentFldNameMain);
      bool isValfilVerbose = SolutionHelper.ValfilVerbose();
      // Init
      sw.WriteLine("REM Call environment");
      sw.WriteLine("call \"%RUNTIMEDIR%\\bin\\env.bat\"");
      sw.WriteLine("cd /d \"%FILFOLDER%\"");
      sw.WriteLine("REM Output file");
      // The group trace is deleted first, so the script's output reflects only this run.
      sw.WriteLine("set TRAOUT=%FILFOLDER%\\" + groupName + ".tra");
      sw.WriteLine("if exist \"%TRAOUT%\" del /f /q \"%TRAOUT%\" >nul 2>&1");
      //Table list
      string tablesList = String.Join(" ", tableList.Select(t => t ?? ""));
      sw.WriteLine("REM List of tables to process");
      sw.WriteLine("set TABLELIST=" + tablesList);
      sw.WriteLine("for %%T in (%TABLELIST%) do (");
      sw.WriteLine(" echo %PARENTFOLDER%@%%T");
      sw.WriteLine(" del /f /q \"%FILFOLDER%\\%%T.tra\" >nul 2>&1");
      /// Important : Ne pas supprimer le .fde, comme cela est fait via UpdExlFilter
      sw.WriteLine();
      // Both VALFIL calls here run only when a .fde file already sits in FIL, and before the new
      // source files are copied over it.
      sw.WriteLine(" if EXIST \"%FILFOLDER%\\%%T.fde\" (");
      sw.WriteLine("   copy /y \"%PLATFOLDER%\\%%T" + srfExtension + "\" \"%FILFOLDER%\\%%T.srf\" >nul");
      sw.WriteLine("   VALFIL -n %PARENTFOLDER%  %%T");
      sw.WriteLine("   VALFIL -d %PARENTFOLDER% %%T");
      sw.WriteLine(" )");
      sw.WriteLine();

      // Copie des fichiers sources
      sw.WriteLine(" copy /y \"%PLATFOLDER%\\%%T" + srfExtension + "\" \"%FILFOLDER%\\%%T.srf\" >nul");
      // The .srf copy above uses the extension from GetSrfExtension, so platform-specific
      // descriptions land under the .srf name VALFIL reads.
      sw.WriteLine(" copy /y \"%PLATFOLDER%\\%%T.dat\" \"%FILFOLDER%\\%%T.dat\" >nul");
      sw.WriteLine(" copy /y \"%PLATFOLDER%\\%%T.fde\" \"%FILFOLDER%\\%%T.fde\" >nul");
      sw.WriteLine();
      // Volume par champ
      sw.WriteLine(" if exist \"%PLATFOLDER%\\%%T.cfg\" (");
      sw.WriteLine("   copy /y \"%PLATFOLDER%\\%%T.cfg\" \"%FILFOLDER%\\%%T.cfg\" >nul");
      sw.WriteLine(" )");
      // Call VALFIL 
      sw.WriteLine(" VALFIL " + (isValfilVerbose ? "-h" : "-s") + " %PARENTFOLDER% %%T >> \"%FILFOLDER%\\%%T.tra\"");
      // Each table's VALFIL output has been appended to its own .tra file, which the loop below
      // collects.
      sw.WriteLine(")");
      sw.WriteLine("");
      sw.WriteLine("REM View logs");
      // Concaténer les .tra, supprimer ceux vides
      sw.WriteLine("REM Concatenate all .tra files into \"%TRAOUT%\"");
      sw.WriteLine("for %%T in (%TABLELIST%) do (");
      sw.WriteLine("set FILETRA=%FILFOLDER%\\%%T.tra");
      sw.WriteLine(" if EXIST \"%FILFOLDER%\\%%T.tra\" (");
      sw.WriteLine("  set size=0");
      // The :filesize subroutine sets size from %~z1. An empty .tra keeps size 0, is skipped, and
      // is left on disk.
      sw.WriteLine("  call :filesize \"!FILETRA!\"");
      sw.WriteLine(" ");
      // A non-empty trace is copied under a header line naming it, followed by a blank line, and
      // then deleted.
      sw.WriteLine(" if !size! gtr 0 (");
      sw.WriteLine("   echo %%T.tra >> \"%TRAOUT%\"");
      sw.WriteLine("   type \"%FILFOLDER%\\%%T.tra\" >> \"%TRAOUT%\"");
      sw.WriteLine("   del /f /q \"%FILFOLDER%\\%%T.tra\" >nul 2>&1");
      sw.WriteLine("   echo. >> \"%TRAOUT%\"");
      sw.WriteLine("  )");
      sw.WriteLine(" )");
      sw.WriteLine(")");
      // Créé un fichier .tra vide s’il n’y en avait pas du tout
      sw.WriteLine("if exist \"%TRAOUT%\" (");
      sw.WriteLine("  type \"%TRAOUT%\" ");
      sw.WriteLine(" ) else (");
      sw.WriteLine(" type NUL > \"%TRAOUT%\" ");
      sw.WriteLine(")");
      sw.WriteLine("");
      // Stops the main flow before it falls into the :filesize label.
      sw.WriteLine("goto :eof");
      sw.WriteLine("");
      sw.WriteLine("::Set filesize of first argument in % size % variable, and return");
      sw.WriteLine(":filesize");
      sw.WriteLine("  set size=%~z1");
      sw.WriteLine("  exit /b 0");
      sw.WriteLine("endlocal");
      sw.WriteLine("");
      return sb.ToString();
    }

    /// <summary>
    /// Caches the group size in the groupedBy field on the first call. Later calls return it
    /// whatever tableCount is. For example, 150 tables give 10 in single-thread mode and 1 in
    /// multi-thread mode, and 50 tables give 1.
    /// </summary>
    private int GetGroupedBy(int tableCount)
    {
      if (groupedBy == 0)
      {
        groupedBy = 10;

        if (MultiThreadsMode)
        {
          groupedBy = 1;
        }

        // Fewer than 100 tables always gives one table per group.
        if (tableCount < 100)
        {
          groupedBy = 1;
        }

        if (MultiThreadsMode && tableCount < 200)
        {
          groupedBy = 1;
        }
      }

      return groupedBy;
    }

    //Affiche le pourcentage de progession des loadings
    public bool ShowPourcentProgression(string wTable, int totalCount, int progressCounter, int tableListGroupCount, string firstTableName)
    {
      bool traceDone = false;
      // A line is logged only when TriggerImportCommand accepts this counter, and the return value
      // tells the caller whether it was.
      if (TriggerImportCommand(progressCounter, totalCount))
      {
        int groupeCount = tableListGroupCount;
        int currentSuccessCounter = progressCounter;
        // Once the counter reaches the group size, one group's worth is subtracted as still in
        // progress. For example, counter 50 with groups of 10 gives 40 done.
        if (progressCounter >= groupeCount)
        {
          currentSuccessCounter = progressCounter - groupeCount;
        }
        // Integer percentage: 40 of 200 gives 20, which the next step bumps to 21. A result of
        // exactly 1 is shown as 0.
        int progress = (currentSuccessCounter * 100) / totalCount;
        if (progress > 1 && progress < 100)
        {
          progress = progress + 1;
        }
        if (progress == 1)
        {
          progress = 0;
        }
        int currentproc = tableListGroupCount;
        // On the last item the bump is recomputed directly. For example, total 200, counter 199
        // and group 10 give 189 done and 94+1 = 95%.
        if ((totalCount) == (progressCounter + 1))
        {
          progress = ((currentSuccessCounter * 100) / totalCount) + 1;
        }
        // The first table is shown only when it differs from the current one, followed by a dash.
        string firstTableNameStr = (!string.IsNullOrEmpty(firstTableName) && firstTableName != wTable) ? $"{firstTableName} -" : string.Empty;
        if (MultiThreadsMode)
        {
          TraceHelper.Info(string.Format("{0:0000}/{1:0000} tables loaded - {2:00}% - {3} tables are being loaded  (multi-threading mode - {4} threads)", currentSuccessCounter, totalCount, progress, currentproc, NumberOfThreads));
        }
        else
        {
          TraceHelper.Info(string.Format("{0:0000}/{1:0000} tables loaded - {2:00}% - {3} tables {4} {5} are being loaded ", currentSuccessCounter, totalCount, progress, currentproc, firstTableNameStr, wTable));
        }
        traceDone = true;
      }
      return traceDone;
    }

    /// <summary>
    /// Counts lines with ReadLine, so an empty file gives 0 and a trailing line break adds no extra
    /// line. For example, "a\nb\n" gives 2.
    /// </summary>
    private int CountLines(string fileTextPath, Encoding encoding)
    {
      int i = 0;
      using (var reader = new StreamReader(fileTextPath, encoding))
      {
        string line = reader.ReadLine();
        while (line != null)
        {
          i++;
          line = reader.ReadLine();
        }
      }
      return i;
    }
  }
}
