// C#
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using log4net;
using log4net.Config;
using Newtonsoft.Json.Linq;
using ConfigCST = BeldeLix.Console.Resources.Configuration.ConfigCST;
using Strings = BeldeLix.Console.Comm.Strings;
using Config = BeldeLix.Console.Resources.Configuration.Config;
using ResourceHelper = BeldeLix.Console.Resources.ResourceHelper;
using XmlDocument = System.Xml.XmlDocument;
using AdxClient = BeldeLix.Console.Comm.Client.AdxClient;
using ClientAdxServer = BeldeLix.Console.Comm.Client.AdxServer;
using IServer = BeldeLix.Console.Comm.Client.IServer;
using SolutionHelper = BeldeLix.Console.Comm.SolutionHelper;


////
////Description : This class is supposed to contain all functions specific to the configuration of a runtime module (ADXNOAR...)
////
namespace BeldeLix.Console.Solution.Configurators
{
    public partial class RuntimeHelper : ConfiguratorHelper
    {

        /// <summary>
        /// Writes the body of a Unix shell profile for the runtime to the caller's stream. Every
        /// line ends with a bare "\n" whatever the local platform, so the script stays valid for a
        /// Unix shell. The caller owns the writer and any header or trailing content. ADXDIR is
        /// assigned first because the later PATH, REP_TMP and REP_RUN lines refer to it.
        /// </summary>
        private void GenerateCommonProfileUnix(SolutionHelper solutionHelper, string odbcDirectory, string runtimePath, StreamWriter ftxt)
        {
            ftxt.Write("#" + "\n");
            ftxt.Write("# Sage X3 Runtime Profile" + "\n");
            ftxt.Write("#" + "\n");
            ftxt.Write("ADXDIR=" + X3RuntimeDir + "\n");
            ftxt.Write(string.Empty + "\n");
            ftxt.Write("# Put your local stuff In file $ADXDIR/.local_profile" + "\n");
            // The local profile is sourced before the generated settings. Any variable it sets
            // that is assigned again further down, such as PATH, which is rebuilt from scratch, is
            // overwritten by the generated value.
            ftxt.Write("if [ -f $ADXDIR/.local_profile ]" + "\n");
            ftxt.Write("then" + "\n");
            ftxt.Write("    . $ADXDIR/.local_profile" + "\n");
            ftxt.Write("fi" + "\n");
            ftxt.Write(string.Empty + "\n");
            ftxt.Write("# " + "\n");
            // DbType is upper-cased, so a value of "oracle" is exported as DBTYP=ORACLE.
            ftxt.Write("export DBTYP=" + Strings.UCase(DbType) + "\n");
            ftxt.Write("unset BASH_ENV" + "\n");
            // The PowerShell path comes first from the runtime component's own XML. It falls back
            // to the solution's default main runtime component only when the XML, or the node in
            // it, is missing (null). A node whose text is empty does not trigger the fallback.
            var powerShellPath = XmlComposantRuntime?.SelectSingleNode("/module/" + @"runtime.powershell.path")?.InnerText;
            if (null == powerShellPath)
            {
                powerShellPath = AdxSolution.DefaultMainRuntimeComponent?.GetStringValue(@"runtime.powershell.path");
            }
            // PATH is written without a line ending so that the PowerShell directory can be
            // appended after a colon. The newline that follows closes the line in both cases.
            ftxt.Write("PATH=/usr/bin:/usr/local/bin/:/bin:" + X3RuntimeDir + "/bin:" + X3RuntimeDir + "/ebin:" + odbcDirectory + "/bin:" +
                       runtimePath + "/bin");
            // select path from PowerShell Component to build search path
            if (!string.IsNullOrEmpty(powerShellPath) && powerShellPath.IndexOf(@"pwsh") >= 0)
            {
                // Keeps everything before the last "pwsh", found case-insensitively, including the
                // trailing separator. For example "/usr/bin/pwsh" yields "/usr/bin/". The guard
                // above requires a lowercase "pwsh" somewhere in the path before this runs.
                var powerShellSearchPath = powerShellPath.Substring(0, powerShellPath.LastIndexOf(@"pwsh", StringComparison.InvariantCultureIgnoreCase));
                ftxt.Write(":" + powerShellSearchPath);
            }
            ftxt.Write("\n");
            // When no runtime temp directory is configured, TMPDIR falls back to the tmp folder
            // under the runtime directory, written as an already expanded path.
            if (!string.IsNullOrEmpty(GetX3RuntimeTmpDir("/")))
            {
                ftxt.Write("export TMPDIR=" + GetX3RuntimeTmpDir("/") + "\n");
            }
            else
            {
                ftxt.Write("export TMPDIR=" + X3RuntimeDir + "/tmp\n");
            }
            // This is evaluated by the shell at login and turns dots in TERM into underscores, so
            // "vt100.ext" becomes "vt100_ext".
            ftxt.Write("ADXTERM=`echo ${TERM} | tr . _`" + "\n");
            ftxt.Write("export ADXGEN=TRUE" + "\n");
            // ADXSDC is emitted only for a FULL runtime, and only when the module parameter exists
            // and holds TRUE or ON. The value is trimmed and upper-cased first, so " on " also
            // counts. A missing key or any other value writes nothing.
            var useAdxSdcKeyName = Cfg.GetModuleParameter(CST_MODULE_RUNTIME_USEADXSDC_ENABLED_KEY);
            if ((Strings.UCase(X3RuntimeType) == @"FULL") && Cfg.ContainsKey(useAdxSdcKeyName))
            {
                var useAdxSdcStatus = Cfg.GetValue(useAdxSdcKeyName).Trim().ToUpper();
                if ((useAdxSdcStatus == @"TRUE") || (useAdxSdcStatus == @"ON"))
                {
                    ftxt.Write("export ADXSDC=1" + "\n");
                }
            }
            // Unlike ADXSDC, ADXNOAR does not depend on the runtime type; it follows only its own
            // module parameter, using the same TRUE/ON test.
            var useAdxNoArKeyName = Cfg.GetModuleParameter(CST_MODULE_RUNTIME_ADXNOAR_ENABLED_KEY);
            if (Cfg.ContainsKey(useAdxNoArKeyName))
            {
                var adxNoArStatus = Cfg.GetValue(useAdxNoArKeyName).Trim().ToUpper();
                if (adxNoArStatus == @"TRUE" || adxNoArStatus == @"ON")
                {
                    ftxt.Write("export ADXNOAR=1" + "\n");
                }
            }
            ftxt.Write("export SIZREQ=1400" + "\n");
            // ADXDIR, PATH and ADXTERM were assigned without export above, so they are exported
            // here to reach child processes.
            ftxt.Write("export ADXDIR PATH ADXTERM" + "\n");
            if (Strings.UCase(X3RuntimeType) == @"FULL")
            {
                // For a FULL runtime, ADXHSD is exported with an empty value.
                ftxt.Write("export ADXHSD=" + "\n");
            }
            ftxt.Write("umask 000" + "\n");
            // LD_LIBRARY_PATH keeps whatever value it already had by appending $LD_LIBRARY_PATH.
            // LIBPATH is replaced outright by the database, system and runtime lib folders.
            ftxt.Write("export LD_LIBRARY_PATH=" + DbHome + "/lib:/usr/lib:" + X3RuntimeDir + "/lib:$LD_LIBRARY_PATH" + "\n");
            ftxt.Write("export LIBPATH=" + DbHome + "/lib:/usr/lib:" + X3RuntimeDir + "/lib" + "\n");
            ftxt.Write("NLS_SORT=BINARY" + "\n");
            // Setting the PowerShell executable path if valid
            if (!string.IsNullOrEmpty(powerShellPath))
            {
                // EXE_PWSH is written whenever a PowerShell path is set, even when it does not
                // contain "pwsh" and was therefore not added to PATH.
                ftxt.Write("export " + @"EXE_PWSH" + "=" + powerShellPath + "\n");
            }
            // REP_TMP follows the same rule as TMPDIR, but its fallback is written as
            // ${ADXDIR}/tmp, so the shell expands it when the profile is sourced.
            if (!string.IsNullOrEmpty(GetX3RuntimeTmpDir("/")))
            {
                ftxt.Write("REP_TMP=" + GetX3RuntimeTmpDir("/") + "\n");
            }
            else
            {
                ftxt.Write("REP_TMP=" + @"${ADXDIR}" + "/tmp" + "\n");
            }
            ftxt.Write("REP_RUN=" + @"${ADXDIR}" + "\n");
        }
        ////Description : Transfer configuration file to target profile file on remote machine
        ////Parameter   : 
        ////Return      : Operation status. Return OK or NOK and log into trace level if issue encountered.

        private string CopyProfileToRemoteUnix(string localFilename)
        {
            // The profile is uploaded as "profile" and then renamed to ".profile" in a second
            // remote command. Each step's status is returned as soon as that step fails. Full
            // success returns the literal "OK".
            string remoteFilename;
            string request;
            string status;
            string command;
            string errorMessage;
            string executionUser;
            // creating runtime temp dir if needed
            CreateRuntimeTmpDir();
            remoteFilename = X3RuntimeDir + @"/profile";
            // CopyFile is tried first as the normal user. Only a non-OK answer leads to a second
            // attempt with the elevated flag set.
            status = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(localFilename, remoteFilename);
            if (status != ClientAdxServer.CST_RESPONSE_OK)
            {
                // retry as super user
                executionUser = ((IServer)AdxAdmSolution.AdxSadfsqCli).GetExecutionUser();
                // The user shown in this warning comes from the solution's client, while both copy
                // attempts go through the installation's client.
                TraceHelper.Warning("Retrying as sudoer ( " + executionUser + " ) .....");
                status = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(localFilename, remoteFilename, true);
            }
            if (status == ClientAdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Info("Creation and transfer of file " + X3RuntimeDir + "/.profile done. (LibAdm.CopyProfileToRemoteUnix)");
            }
            else
            {
                TraceHelper.Error("Error while transfering file " + X3RuntimeDir + "/.profile : " +
                                            status + ". (LibAdm.CopyProfileToRemoteUnix)");
                return status;
            }
            // mv replaces any existing .profile. Output on the error stream counts as a failure
            // even when the command status is OK.
            command = "mv " + remoteFilename + ' ' + X3RuntimeDir + "/.profile";
            status = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(command, out request, out errorMessage);
            if (status != ClientAdxServer.CST_RESPONSE_OK || errorMessage != string.Empty)
            {
                TraceHelper.Error("Error while renaming profile into .profile: " +
                                            status + ". (LibAdm.CopyProfileToRemoteUnix)" + Config.LocalPlatformBr + errorMessage);
                return status;
            }
            status = @"OK";
            
            return status;
        }

        private string GetLocalTempScriptPath()
        {
            // Builds a local path of the form <temp>/Components/<server>_<name>_<type>/Scripts
            // with the local separator. For example, server "srv1", name "RT1" and type "FULL"
            // give .../Components/srv1_RT1_FULL/Scripts. Only the string is built; no folder is
            // created.
            return ResourceHelper.GetTempDirectory(Cfg) + Config.LocalPlatformSep
                   + @"Components" + Config.LocalPlatformSep + AdxServer + '_'
                   + X3RuntimeName + '_' + X3RuntimeType + Config.LocalPlatformSep
                   + @"Scripts";
        }
    
        /// <summary>
        /// Runtimes that still use adxvolumes get that file only when it is absent. Newer runtimes
        /// get configRuntime.json: it is created when missing, patched in place for version 18 or
        /// 17 from minor 219, and otherwise left as it is. The runtime version is read by running
        /// lornetro -v on the remote host.
        /// </summary>
        private string GenerateAdxvolumesAndConfigRuntime()
        {
            string fileContent;
            string request;
            // The remote platform's separator is used because every path built here is on the
            // target host, not on the console machine.
            string sep = ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfSeparator;
            int majorVersion = 0;
            int minorVersion = 0;
            string status = ClientAdxServer.CST_RESPONSE_OK;
            
            // adxvolumes configuration for runtime version <= v8
            if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion))
            {
                // Any non-OK answer from IsFileExist is treated as "file absent". An existing
                // adxvolumes file is therefore never overwritten.
                status = AdxAdmAdxInstall.AdxSadfsqCli.IsFileExist(X3RuntimeDir + sep + @"adxvolumes");
                if (status != ClientAdxServer.CST_RESPONSE_OK)
                {
                    // Two volume lines are written: "0" maps to the runtime directory and "A" to
                    // the folders directory. For example: "0:/rt" and "A:/folders", each ending in
                    // "\n". The file is sent as ISO-8859-1.
                    fileContent = "0:" + X3RuntimeDir + '\n';
                    fileContent = fileContent + "A:" + FolderDir + '\n';
                    status = AdxAdmAdxInstall.AdxSadfsqCli.PutFile(X3RuntimeDir + sep + @"adxvolumes", fileContent, ClientAdxServer.ENCODING_ISO_8859_1);
                    if (status == ClientAdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Info(@"Creation and transfer of file adxvolumes (LibAdm.GenerateAdxvolumes)");
                    }
                    else
                    {
                        TraceHelper.Error(@"Error when sending file adxvolumes : " + status + ". (LibAdm.GenerateAdxvolumes)");
                        return status;
                    }
                }
                else
                {
                    TraceHelper.Info(@"Keeping existing file for adxvolumes. (LibAdm.GenerateAdxvolumes)");
                }
            }
            // configRuntime.json configuration for runtime version > v8
            else
            {
                string runLornetroCommand;
                // lornetro needs the runtime's lib folder to start. On Unix that folder goes on
                // LD_LIBRARY_PATH; on Windows it is prepended to PATH with a CRLF line end. The
                // version command then runs on the next line.
                if (((IServer)AdxAdmAdxInstall.AdxSadfsqCli).Platform.Equals(ConfigCST.CST_UNIX))
                {
                    runLornetroCommand = "export LD_LIBRARY_PATH=" + X3RuntimeDir + sep + @"lib" + '\n';
                }
                else
                {
                    runLornetroCommand = @"set PATH=" + X3RuntimeDir + sep + @"lib;%PATH%" + ConfigCST.CST_CRLF;
                }
                runLornetroCommand = runLornetroCommand + X3RuntimeDir + sep + @"bin" + sep + @"lornetro -v";
                string result, errorMessage;
                status = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(runLornetroCommand, out result, out errorMessage);
                if (status != ClientAdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error when reading runtime version. Result: '" + status + "'. (LibAdm.GenerateAdxvolumes)");
                    TraceHelper.Error("The following command failed: " + ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfBreakRow + runLornetroCommand);
                    TraceHelper.Error(errorMessage);
                    return status;
                }
                // Output without "Version " cannot be parsed, so NOK is returned before any file
                // is touched.
                if (result.IndexOf("Version ") < 0)
                {
                    TraceHelper.Error("Error when reading runtime version : " + result + ". (LibAdm.GenerateAdxvolumes)");
                    return ClientAdxServer.CST_RESPONSE_NOK;
                }
                if (result.Contains("r."))
                {
                    // Fixed offsets assume the output begins with "Version " (8 characters), then
                    // a two-digit major, "r.", and a three-digit minor. For example, "Version
                    // 17r.219" gives "17r.219", major 17 and minor 219. Output in any other layout
                    // makes int.Parse throw or yields wrong numbers.
                    result = result.Substring(8, 7);
                    majorVersion = int.Parse(result.Substring(0, 2));
                    minorVersion = int.Parse(result.Substring(4, 3));
                }
                else
                {
                    // Output without "r." is treated as 19.1. That is new enough for the pattern
                    // and spawn sections when the file is created, but because 19 is not 18, an
                    // existing file is kept unchanged.
                    majorVersion = 19;
                    minorVersion = 1;
                }
                // checking the existing configRuntime.json file
                string remoteTargetFilename = X3RuntimeDir + sep + "cfg" + sep + "configRuntime.json";
                // When configRuntime.json is absent it is generated from scratch. A failed upload
                // is only logged, and its status is returned at the end of the method.
                status = AdxAdmAdxInstall.AdxSadfsqCli.IsFileExist(remoteTargetFilename);
                if (status != ClientAdxServer.CST_RESPONSE_OK)
                {
                    fileContent = ConfigRuntimeContent(
                        majorVersion, minorVersion, remoteTargetFilename);
                    status = AdxAdmAdxInstall.AdxSadfsqCli.PutFile(remoteTargetFilename, fileContent, ClientAdxServer.ENCODING_UTF_8);
                    if (status == ClientAdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Info(@"Creation and transfer of file configRuntime.json, " + 
                                         ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).GetHostName() + " (LibAdm.configRuntime)");

                    }
                    else
                    {
                        TraceHelper.Error(@"Error when sending file configRuntime.json, " + ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).GetHostName() 
                                          + " : " + status + ". (LibAdm.configRuntime)");
                    }
                }
                else if (majorVersion == 18 || (majorVersion == 17 && minorVersion >= 219))
                {
                    // read configRuntime
                    status = AdxAdmAdxInstall.AdxSadfsqCli.ReadFile(remoteTargetFilename, out string fileContentRead, ClientAdxServer.ENCODING_UTF_8);
                    if (status == ClientAdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Info(@"Reading file configRuntime.json, " + ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).GetHostName() 
                                         + " (LibAdm.configRuntime)");
                    }
                    else
                    {
                        TraceHelper.Error(@"Error when reading file configRuntime.json : " + status 
                            + ", " + ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).GetHostName() + ". (LibAdm.configRuntime)");
                        return status;
                    }
                    // This branch patches an existing file only for major 18, or major 17 with
                    // minor 219 or more. 17r.218 and the 19.1 default fall through to the keep
                    // branch. The file is parsed twice: one copy is only read, and the other
                    // receives the inserts, so reads never see shifted indexes.
                    var parsedConfigRuntime = JObject.Parse(fileContentRead);
                    var cumulatedConfigRuntime = JObject.Parse(fileContentRead);
                    // The existing file must contain a sandbox object with a directories array;
                    // without them the lookups below throw.
                    var sandboxNode = parsedConfigRuntime["sandbox"];

                    // The default spawn rule that the generator writes is added only when spawn is
                    // missing. An existing spawn array is left untouched.
                    if (sandboxNode["spawn"] == null)
                    {
                        var spawn = new JArray();
                        JObject spawnPattern = new JObject
                        {
                            ["pattern"] = ".*",
                            ["path"] = "*"
                        };
                        spawn.Add(spawnPattern);
                        cumulatedConfigRuntime["sandbox"]["spawn"] = spawn;
                    }

                    // read the directories array in the sandbox node.
                    var directoriesArray = sandboxNode["directories"] as JArray;
                    // The loop walks from the last entry to the first. An insert after entry i-1
                    // in the mutable copy shifts only entries already handled, so indexes below it
                    // still match the read-only copy.
                    var directoriesArraySizeInReverse = directoriesArray.Count;
                    for (int i = directoriesArraySizeInReverse; i >= 1; i--)
                    {
                        // Only entries whose volume starts with a non-digit are candidates, such
                        // as "A". Entries with no volume, an empty volume, or a volume such as "0"
                        // are skipped.
                        var volumeSpecif = parsedConfigRuntime["sandbox"]["directories"][i-1]["volume"];
                        if (volumeSpecif == null)
                        {
                            continue;
                        }
                        var volumeSpecifValue = volumeSpecif?.ToString();
                        if (string.IsNullOrEmpty(volumeSpecifValue) || Char.IsDigit(volumeSpecifValue[0]))
                        {
                            continue;
                        }
                        var theFolderPath = parsedConfigRuntime["sandbox"]["directories"][i-1]["path"]?.ToString();
                        // An entry is patched only when another entry follows it. A lettered
                        // volume that is the last element of the array gets no pattern entry.
                        var theNextFolder = i < directoriesArray.Count ? parsedConfigRuntime["sandbox"]["directories"][i] : null;
                        if (theNextFolder == null)
                        {
                            continue;
                        }
                        
                        var theNextfolderPath = parsedConfigRuntime["sandbox"]["directories"][i]["path"]?.ToString();
                        // If the following entry has the same path, for example the pattern entry
                        // a previous run inserted, nothing is added. Running the patch twice
                        // therefore does not stack duplicates.
                        if (string.Equals(theFolderPath, theNextfolderPath))
                            continue;
                        
                        // The inserted entry carries the same five source and stc patterns, and
                        // the same writable and secured flags, that ConfigRuntimeContent writes
                        // for new files. The C# "\\." becomes a single backslash in the JSON
                        // value.
                        JObject cumulate = new JObject();
                        cumulate["path"] = theFolderPath;
                        JArray thePattern = new JArray();
                        thePattern.Add("^[A-Z1-9]*/TRT/[YZ][A-Z1-9_]*\\.src$");
                        thePattern.Add("^[A-Z1-9]*/TRT/(SPE|SPV|SUBY|SUBZ|CNSY|CNSZ)[A-Z1-9_]*\\.src$");
                        thePattern.Add("^[A-Z1-9]*/TRT/[A-Z1-9_]*(_CSPE|_CSPV|_CVER)\\.src$");
                        thePattern.Add("^[A-Z1-9]*/TRT/CNS[A-Z1-9_]*SPE\\.src$");
                        thePattern.Add("^[A-Z1-9]*/STC/(C_Y|C_Z|R_Y|R_Z)[A-Z1-9_]*\\.stc$");
                        JArray sandboxPattern = thePattern;
                        cumulate["pattern"] = sandboxPattern;
                        cumulate["writable"] = true;
                        cumulate["secured"] = true;
                        cumulatedConfigRuntime["sandbox"]["directories"][i-1].AddAfterSelf(cumulate);
                    }

                    // time to compose json structure
                    string jsonFile = cumulatedConfigRuntime.ToString();
                    // The patched JSON replaces the remote file. A failed upload is logged and its
                    // status returned.
                    status = AdxAdmAdxInstall.AdxSadfsqCli.PutFile(remoteTargetFilename, jsonFile, ClientAdxServer.ENCODING_UTF_8);
                    if (status == ClientAdxServer.CST_RESPONSE_OK)
                    {
                        TraceHelper.Info(@"Creation and transfer of file configRuntime (LibAdm.GenerateAdxvolumes)");
                    }
                    else
                    {
                        TraceHelper.Error(@"Error when sending file configRuntime : " + status + ". (LibAdm.GenerateAdxvolumes)");
                    }

                }
                else
                {
                    TraceHelper.Info(@"Keeping existing file configRuntime. (LibAdm.GenerateAdxvolumes)");
                }
            }

            return status;
        }

        /// <summary>
        /// Builds configRuntime.json as raw text. The cfg folder comes first, limited to json files
        /// and not writable. Non-FULL runtimes then get sem, optional serialisation, transaction
        /// and Oracle trace folders. The runtime (volume 0), folders (volume A), optional pattern
        /// and tmp entries follow. configRuntimeFile is used only in a debug message.
        /// </summary>
        private string ConfigRuntimeContent(int majorVersion, int minorVersion, string configRuntimeFile)
        {
            string adxVolumesFileContent = @"{" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"	""allowConsole"" : false," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"	""sandbox"":" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"	{" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"		""directories"": [" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""path"": """ + X3RuntimeDir + ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfSeparator + @"cfg""," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""extensions"": [""json""]" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;

            // Only runtimes whose type is not FULL receive the sem, serialisation, dbdirtra and
            // Oracle trace entries.
            if (Strings.UCase(X3RuntimeType) != @"FULL")
            {
                adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			""path"": """ + X3RuntimeDir + ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfSeparator + @"sem""," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			""writable"": true," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			""extensions"": [""map"", ""dat""]" + ConfigCST.CST_LF;
                adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;

                // The match is exact and case-sensitive on "V170".
                if (RuntimeVersion.Equals(@"V170"))
                {
                    adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
                    adxVolumesFileContent += @"			""path"": """ + X3RuntimeDir + ((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfSeparator + @".serialisation""," + ConfigCST.CST_LF;
                    adxVolumesFileContent += @"			""extensions"": [""*""]" + ConfigCST.CST_LF;
                    adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;
                }

                // The folder path comes from the database component's database.lornetro.dbdirtra
                // value and is added only when that key exists.
                if (AdxSolution.ComponentDatabase.ContainsKey(@"database.lornetro.dbdirtra"))
                {
                    adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
                    adxVolumesFileContent += @"			""path"": """ + AdxSolution.ComponentDatabase.GetStringValue(@"database.lornetro.dbdirtra") + @"""," + ConfigCST.CST_LF;
                    adxVolumesFileContent += @"			""writable"": true," + ConfigCST.CST_LF;
                    adxVolumesFileContent += @"			""extensions"": [""*""]" + ConfigCST.CST_LF;
                    adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;
                }

                // The Oracle trace folder is looked up only when the database is not flagged by
                // BNTiers. When it is flagged, the trace folder is on another server, so it is
                // only noted in a debug message.
                if(Strings.UCase(AdxSolution.ComponentDatabase.Type) == @"ORACLE" && !this.BNTiers)
                {
                    string oracleTraceDir = null;
                    string traceStatus;
                    // Versions 10 and 11 read USER_DUMP_DEST through a script. Every other value,
                    // including 12 and above, queries V$DIAG_INFO for 'Diag Trace'.
                    switch (DatabaseMajorVersion)
                    {
                        case 10: // Version 10 is to be grouped with 11
                        case 11:
                            traceStatus = GetOracleV11TraceDirectory(((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfSeparator, ref oracleTraceDir);
                            break;
                        default:
                            traceStatus = GetOracleV12TraceDirectory(((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfSeparator, ref oracleTraceDir);
                            break;
                    }

                    // The entry is added only for an OK status and a non-empty path. The v12
                    // lookup returns null on failure, which lands in the warning branch. A missing
                    // trace folder never stops file generation.
                    if (ClientAdxServer.CST_RESPONSE_OK == traceStatus && !string.IsNullOrEmpty(oracleTraceDir))
                    {
                        adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
                        adxVolumesFileContent += @"			""path"": """ + oracleTraceDir + @"""," + ConfigCST.CST_LF;
                        adxVolumesFileContent += @"			""writable"": true," + ConfigCST.CST_LF;
                        adxVolumesFileContent += @"			""extensions"": [""*""]" + ConfigCST.CST_LF;
                        adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;
                        TraceHelper.Debug(@"Oracle trace directory '" + oracleTraceDir + "' added to " + configRuntimeFile);
                    }
                    else
                    {
                        TraceHelper.Warning("Error while processing Oracle trace directory: " + traceStatus);
                    }
                }
                else if (Strings.UCase(AdxSolution.ComponentDatabase.Type) == @"ORACLE" && this.BNTiers)
                {
                    TraceHelper.Debug($@"NTier architecture architecture.  Oracle {DatabaseMajorVersion} runs on remote server {AdxSolution.ComponentDatabase.ServerName}. Oracle trace directory NOT added in configRuntime.json ('user_dump_dest/Diag Trace').");
                }
            }

            // Every directory entry ends with "},", and the tmp entry closes the array with "}]".
            // This keeps the commas valid whichever optional entries were added above.
            adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""path"": """ + X3RuntimeDir + @"""," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""volume"": ""0""," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""writable"": true," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""extensions"": [""*""]" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""path"": """ + FolderDir + @"""," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""writable"": true," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""volume"": ""A""," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""extensions"": [""*""]" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;

            // Applies to 18 and later, or 17 from minor 219. The same gate adds the spawn array
            // below, which starts with a comma because it continues the sandbox object after the
            // directories array.
            if (majorVersion >= 18 || (majorVersion == 17 && minorVersion >= 219))
            {
                adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			""path"": """ + FolderDir + @"""," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			""pattern"":[" + ConfigCST.CST_LF;
                adxVolumesFileContent += @"				""^[A-Z1-9]*/TRT/[YZ][A-Z1-9_]*\.src$""," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"				""^[A-Z1-9]*/TRT/(SPE|SPV|SUBY|SUBZ|CNSY|CNSZ)[A-Z1-9_]*\.src$""," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"				""^[A-Z1-9]*/TRT/[A-Z1-9_]*(_CSPE|_CSPV|_CVER)\.src$""," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"				""^[A-Z1-9]*/TRT/CNS[A-Z1-9_]*SPE\.src$""," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"				""^[A-Z1-9]*/STC/(C_Y|C_Z|R_Y|R_Z)[A-Z1-9_]*\.stc$""" + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			]," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			""writable"": true," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"			""secured"": true        " + ConfigCST.CST_LF;
                adxVolumesFileContent += @"		}," + ConfigCST.CST_LF;
            }

            adxVolumesFileContent += @"		{" + ConfigCST.CST_LF;
            // The tmp path is built with the remote platform's separator, because the runtime
            // reads this file on the target host.
            adxVolumesFileContent += @"			""path"": """ + GetX3RuntimeTmpDir(((IServer)AdxAdmAdxInstall.AdxSadfsqCli).PfSeparator) + @"""," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""writable"": true," + ConfigCST.CST_LF;
            adxVolumesFileContent += @"			""extensions"": [""*""]" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"		}]" + ConfigCST.CST_LF;
            if (majorVersion >= 18 || (majorVersion == 17 && minorVersion >= 219))
            {
                adxVolumesFileContent += @"		," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"		""spawn"": [" + ConfigCST.CST_LF;
                adxVolumesFileContent += @"				{ " + ConfigCST.CST_LF;
                adxVolumesFileContent += @"					""pattern"":"".*""," + ConfigCST.CST_LF;
                adxVolumesFileContent += @"					""path"":""" + @"*""" + ConfigCST.CST_LF;
                adxVolumesFileContent += @"		}]					" + ConfigCST.CST_LF;

            }
            adxVolumesFileContent += @"	}" + ConfigCST.CST_LF;
            adxVolumesFileContent += @"}" + ConfigCST.CST_LF;

            // Doubling every backslash turns Windows paths into valid JSON escapes, and makes each
            // "\." in the patterns reach the runtime as a single backslash. The text is otherwise
            // not escaped.
            adxVolumesFileContent = adxVolumesFileContent.Replace(@"\", @"\\");
            return adxVolumesFileContent;
        }

        private string GetOracleV12TraceDirectory(string pfSep, ref string UDDPath)
        {
            // Starts a remote shell or batch session that loads the runtime environment, moves to
            // TMPDIR, and pipes the query into sqlplus in silent (-S), single-login (-L) mode. It
            // returns null on a failed command or an error in the output, and OK otherwise. On OK,
            // UDDPath is filled only if a value line was found.
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            string command = string.Empty;
            // The environment is loaded from the runtime component's component.runtime.path,
            // falling back to the default main runtime component's Path when the XML or the node
            // is missing.
            string home = 
            XmlComposantRuntime?.SelectSingleNode("/module/" + @"component.runtime.path")?.InnerText ?? AdxSolution.DefaultMainRuntimeComponent.Path;
            
            // Oracle >= V12 requires a login for running SQL queries          
            if (((IServer)AdxAdmAdxInstall.AdxSadfsqCli).Platform == ConfigCST.CST_UNIX)
            {
                string localTmpDir = @"${TMPDIR}";
                // On Unix the query passes through echo: \$ stops the shell from expanding
                // $DIAG_INFO, \' keeps the quotes, and the escaped semicolon reaches sqlplus as
                // the statement terminator instead of ending the shell command.
                string queryToExecute = @"SELECT VALUE FROM V\$DIAG_INFO WHERE NAME = \'Diag Trace\'";
                command = command + @". " + home + @"/.profile" + ConfigCST.CST_LF;   // executing the user profile
                command = command + @"cd " + localTmpDir + ConfigCST.CST_LF;
                command = command + @"echo " + queryToExecute + @" \; " +
                    @"| sqlplus -S -L " + solutionHelper.GetOracleSystemLogin() + @"/" + solutionHelper.GetOracleSystemPwd() + ConfigCST.CST_LF;
            }
            else
            {
                string localTmpDir = @"%TMPDIR%";
                string queryToExecute = @"SELECT VALUE FROM V$DIAG_INFO WHERE NAME = 'Diag Trace'";
                // On Windows, env.bat is called first so that TMPDIR and EXE_SQL are defined when
                // the next lines expand %TMPDIR% and %EXE_SQL%.
                command = command + @"call " + home + @"\bin\env.bat" + ConfigCST.CST_CRLF;   // executing the user profile
                command = command + @"cd /d " + localTmpDir + ConfigCST.CST_CRLF;
                command = command + @"echo " + queryToExecute + @"; " + 
                    @"| %EXE_SQL% -S -L " + solutionHelper.GetOracleSystemLogin() + @"/" + solutionHelper.GetOracleSystemPwd() + ConfigCST.CST_CRLF;
            }

            string result;
            string errorMessage;
            string status = AdxAdmSolution.AdxSadfsqCli.RunCmd(command, out result, out errorMessage);
            // Any text on the error stream is treated as a failure even when the command itself
            // reports OK.
            if (status != ClientAdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(errorMessage))
            {
                TraceHelper.Error(result);
                TraceHelper.Error("Error in GetOracleV12TraceDirectory(). Message : " + errorMessage);
                return null;
            }
            // A successful run can still print database errors in its output, so any "ERROR", in
            // any case, fails the lookup.
            if (result.IndexOf("ERROR", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                TraceHelper.Error("Error while trying to read 'Diag Trace' - GetOracleV12TraceDirectory(). Message : " + result);
                // A lost-contact ORA-12547 against a database that is not remote leads to a hint
                // to force a remote connection through runtime.odbc.forcedblink.
                if (result.IndexOf("ORA-12547", StringComparison.CurrentCultureIgnoreCase) >= 0 &&
                    result.IndexOf("lost contact", StringComparison.CurrentCultureIgnoreCase) >= 0 &&
                    !solutionHelper.IsRemoteDatabaseComponent())
                {
                    TraceHelper.Warning("Please check you connection to Oracle and/or force the remote connection to Oracle in advanced settings of your Runtime, parameter 'runtime.odbc.forcedblink' to avoid BEQ protocol connection.");
                }
                return null;
            }
            // parse result string
            using (var strReader = new StringReader(result))
            {
                string thisLine;
                while ((thisLine = strReader.ReadLine()) != null)
                {
                    // Blank lines, the VALUE header and its dashed underline are skipped, and the
                    // last remaining line wins. When no such line exists, UDDPath keeps its
                    // incoming value, null from the caller, and OK is still returned.
                    if ((!string.IsNullOrEmpty(thisLine)) && (!thisLine.StartsWith("VALUE")) && (!thisLine.StartsWith("----")))
                    {
                        UDDPath = thisLine;
                    }
                }
            }
            return ClientAdxServer.CST_RESPONSE_OK;
        }

        private string GetOracleV11TraceDirectory(string pfSep, ref string result)
        {
            string parameterName = "user_dump_";   // Oracle database v11.xx  is not case sensitive for this parameter
            string scriptName = "USER_DUMP_DEST.sql";
            // Uploads a sqlplus script into the runtime temp folder, runs it from that folder by
            // bare name, deletes it, and takes the value from the first output line beginning with
            // "user_dump_". The value is returned through the ref parameter, and the status is the
            // return value.
            SolutionHelper solutionHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);
            // The script path uses the remote separator, and the command later changes into the
            // same temp folder, so running it by name finds this file.
            string sqlFileName = GetX3RuntimeTmpDir(pfSep) + pfSep + scriptName;
            string status = CreateOracle11UserDumpDest(sqlFileName, DatabaseMajorVersion);
            if (status != ClientAdxServer.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error when creating script for reading the parameter " + Path.GetFileNameWithoutExtension(scriptName) + " : " +
                                            status + ". (LibAdm.configRuntime)");
                TraceHelper.Debug("Error while executing SQL script '" + scriptName + "' ");
                return status;
            }

            string command = string.Empty;
            if (((IServer)AdxAdmAdxInstall.AdxSadfsqCli).Platform == ConfigCST.CST_UNIX)
            {
                // Unlike the v12 lookup, the environment here comes from the runtime directory's
                // own .profile or bin\env.bat.
                command = command + @". " + X3RuntimeDir + @"/.profile" + ConfigCST.CST_LF;
                command = command + @"cd " + GetX3RuntimeTmpDir("/") + ConfigCST.CST_LF;
                command = command + @"sqlplus -L " + solutionHelper.GetOracleSystemLogin() + @"/" + solutionHelper.GetOracleSystemPwd() +
                          @" @" + scriptName + ConfigCST.CST_LF;
            }
            else
            {
                command = command + @"call " + X3RuntimeDir + @"\bin\env.bat" + ConfigCST.CST_CRLF;
                command = command + @"cd /d " + GetX3RuntimeTmpDir("\\") + ConfigCST.CST_CRLF;
                command = command + @"sqlplus -L " + solutionHelper.GetOracleSystemLogin() + @"/" + solutionHelper.GetOracleSystemPwd() +
                          @" @" + scriptName + ConfigCST.CST_CRLF;
            }
            string request, errorMessage;
            status = AdxAdmSolution.AdxSadfsqCli.RunCmd(command, out request, out errorMessage);
            // The script is deleted right after the run and before the status is checked, so it is
            // removed whether sqlplus succeeded or not. The delete's own status is not checked.
            AdxAdmSolution.AdxSadfsqCli.DelFile(sqlFileName);

            // As with the v12 lookup, a non-empty error stream fails the read even if the command
            // status is OK.
            if (status != ClientAdxServer.CST_RESPONSE_OK || errorMessage != string.Empty)
            {
                TraceHelper.Error("Error when reading the parameter " + parameterName + " : " +
                                 status + ". (LibAdm.configRuntime)");
                TraceHelper.Error(request);
                TraceHelper.Error(errorMessage);
                return status;
            }
            // look for USER_DUMP_DEST in result
            using (StringReader rdr = new StringReader(request))
            {
                string thisLine;
                do
                {
                    thisLine = rdr.ReadLine();
                    // Reaching the end of the output without a matching line returns NOK after
                    // logging the full output.
                    if (thisLine == null)
                    {
                        TraceHelper.Error(@"Error when reading the parameter " + parameterName + " : NOT_FOUND. (LibAdm.configRuntime)");
                        TraceHelper.Error(request);
                        return ClientAdxServer.CST_RESPONSE_NOK;
                    }

                }
                while (!thisLine.StartsWith(parameterName));
                result = thisLine.Split('*')[2];   // trim command characters
                return ClientAdxServer.CST_RESPONSE_OK;
            }
        }

        private string CreateOracle11UserDumpDest(
            string sqlFile, int databaseVersion)
        {
            // Builds a sqlplus script that prints only the USER_DUMP_DEST row, in a layout
            // GetOracleV11TraceDirectory can split. It then uploads the script as UTF-8 to the
            // given remote path and returns PutFile's status. databaseVersion does not change the
            // script.
            string userDumpDestScriptContent = string.Empty;
            // Turning headings and feedback off leaves the parameter row as the only output line
            // of interest.
            userDumpDestScriptContent += @"set head off" + ConfigCST.CST_LF;
            userDumpDestScriptContent += @"set feed off" + ConfigCST.CST_LF;
            userDumpDestScriptContent += @"set linesize 1000" + ConfigCST.CST_LF;
            // The '*' column separator is what the caller splits on to isolate the value.
            userDumpDestScriptContent += @"set colsep '*'     " + ConfigCST.CST_LF;
            userDumpDestScriptContent = userDumpDestScriptContent + string.Empty + ConfigCST.CST_LF;
            // A10 with wrap off truncates "user_dump_dest" to its first ten characters,
            // "user_dump_". That is why the caller searches for that prefix rather than the full
            // name.
            userDumpDestScriptContent += @"column NAME_COL_PLUS_SHOW_PARAM FORMAT A10" + ConfigCST.CST_LF;
            userDumpDestScriptContent += @"column TYPE FORMAT A10" + ConfigCST.CST_LF;
            // The wide value column and the 1000-character line size keep long paths on one line.
            userDumpDestScriptContent += @"column VALUE_COL_PLUS_SHOW_PARAM FORMAT A500" + ConfigCST.CST_LF;
            userDumpDestScriptContent = userDumpDestScriptContent + string.Empty + ConfigCST.CST_LF;
            userDumpDestScriptContent += @"set wrap off" + ConfigCST.CST_LF;
            userDumpDestScriptContent = userDumpDestScriptContent + string.Empty + ConfigCST.CST_LF;
            userDumpDestScriptContent += @"show parameter USER_DUMP_DEST" + ConfigCST.CST_LF;
            userDumpDestScriptContent = userDumpDestScriptContent + string.Empty + ConfigCST.CST_LF;
            userDumpDestScriptContent += @"set head on" + ConfigCST.CST_LF;
            userDumpDestScriptContent += @"set feed on" + ConfigCST.CST_LF;
            userDumpDestScriptContent = userDumpDestScriptContent + string.Empty + ConfigCST.CST_LF;
            // quit ends sqlplus after the script, so the remote command returns instead of waiting
            // for input.
            userDumpDestScriptContent += @"quit" + ConfigCST.CST_LF;
            // export the SQL script
            return AdxAdmAdxInstall.AdxSadfsqCli.PutFile(sqlFile, userDumpDestScriptContent, ClientAdxServer.ENCODING_UTF_8);
        }
    }
}
