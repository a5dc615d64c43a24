/*
 * Builds and applies a runtime's server-side configuration. This covers the Windows registry key,
 * generated as .reg text and imported remotely; the services file entry mapping the runtime name
 * to its TCP port; the application folder or symbolic link; and environment file lines. It also
 * drives the Unix removal sequence, where each step marks its slot in _lstStepState as "run", then
 * "ok", "warn" or "ko" through UpdateStep, rewriting the progress file each time. Steps return
 * "OK", a "WNG_" warning code or an error code, and an error code makes UpdateStep throw, which
 * ends the sequence.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using System.Windows.Forms;
using System.IO;

using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.Policy;
using ApiConst = BeldeLix.Console.Comm.Client.AdxServer;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class RuntimeHelper : ConfiguratorHelper
    {
        #region REMOVE ALL

        /// <summary>
        /// Runs the stop step, then file removal, each only when IsStatusOK accepts the latest
        /// result; the caller's wResu gates the first step. The step order must match the
        /// _lstStepState slots, because UpdateStep moves _nCurrStep forward after each step.
        /// </summary>
        private string DropSolutionStepsUnix(string wResu)
        {


            if (IsStatusOK(wResu))
            {
                // The "run" state is written to the progress file before the step starts, so the
                // file shows the step as running while it executes.
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = StopAdxdRuntimeUnix();
                UpdateStep(wResu);
            }


            // Suppression des répertoires et fichiers

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = RemoveFilesUnix();
                UpdateStep(wResu);
            }


            return wResu;
        }

        // updates the state of the current step
        private void UpdateStep(string res)
        {
            // Example: "OK" gives "ok" and "WNG_CLEAN_FILES" gives "warn", comparing
            // case-insensitively. "ERR_X" or a raw server code gives "ko": the progress file is
            // written and an ApplicationException carrying the code is thrown, so _nCurrStep stays
            // on the failed step.
            if (Strings.UCase(res) == "OK")
                _lstStepState[_nCurrStep] = "ok";
            else if (Strings.Left(Strings.UCase(res), 4) == "WNG_")
            {
                _lstStepState[_nCurrStep] = "warn";
            }
            else
            {
                _lstStepState[_nCurrStep] = "ko";
                CreateProgressFile();
                // last status update before exit
                throw new ApplicationException(res);
            }
            CreateProgressFile();
            // Only "ok" and "warn" reach this point and move on to the next slot.
            _nCurrStep = _nCurrStep + 1;
        }

        /// <summary>
        /// Puts the three encryption settings from ValidateEncryptionParams into an anonymous
        /// object and serializes it with Json.NET. The result looks like
        /// {"encrypt":...,"TrustServerCertificate":...,"hostnameInCertificate":...}, with property
        /// names taken from the variable names. With appendEscapeSequences true, the JSON is also
        /// escaped for use inside a quoted .reg string value.
        /// </summary>
        private string GetConnectStrOptions(bool appendEscapeSequences)
        {
            ValidateEncryptionParams(out string encrypt, out string TrustServerCertificate, out string hostnameInCertificate);
            var notSerializableForRegistryKey = new { encrypt, TrustServerCertificate, hostnameInCertificate };

            if(appendEscapeSequences == false)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(notSerializableForRegistryKey);
            }
            return EscapeJsonForReg(Newtonsoft.Json.JsonConvert.SerializeObject(notSerializableForRegistryKey));
        }

        private void WriteRegistryKey(string wKey, string value, StringWriter ftxt)
        {
            // The value is inserted as is, so callers must already have escaped backslashes and
            // quotes for .reg syntax.
            string regLine = "\"" + wKey + "\"=\"" + value + "\"";

            ftxt.WriteLine(regLine);

            // The whole line, value included, goes to the debug trace.
            TraceHelper.Debug($"Registry key made with the following value: {regLine}");
        }


        private string EscapeJsonForReg(string input)
        {
            // Backslashes are doubled before quotes are escaped; the other order would double the
            // backslashes just added. Example: {"a":"x\y"} becomes {\"a\":\"x\\y\"}.
            return input.Replace(@"\", @"\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Update Registry
        /// </summary>
        /// <returns>OK or error code</returns>
        private string SetupRegistry()
        {
            // Generates a .reg document in memory for the runtime's key, covering runtime type,
            // directories, database connection, service account, shell, tmp dir and PATH. It then
            // imports the document remotely with Ctrl.AdxRegistryImport. Paths have their
            // backslashes doubled, as .reg string values require. A failure to read WINDIR or to
            // import returns an error code. In local or restricted mode, however, an import
            // failure leaves the file on the server for manual import and returns OK.
            string pwsh = null;

            string ipc_path = string.Empty;
            string io = string.Empty;

            string key;
            string value;
            string shellpath;

            // sql server
            var mySolutionHelper = new BeldeLix.Console.Comm.SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            TraceHelper.Info("Starting registry update process on " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + ". (LibAdm.SetupRegistry)");
            string runtimePath = X3RuntimeDir;
            string dbPath = DbHome;

            string wWindir = AdxAdmAdxInstall.AdxdWhatCli.AskWhat("WINDIR");
            if (wWindir.StartsWith(CommCST.CST_ERR_MESSAGE_PREFIX))
            {
                TraceHelper.Error("Error while retrieving value for WINDIR : " + wWindir + ". (LibAdm.SetupRegistry)");
                //Warning displayed to make user aware that registry couldn't be updated
                return "ERR_ADDING_SERVICE";
            }
            // The SHELL value written below points to cmd.exe under the server's Windows
            // directory.
            pwsh = wWindir + @"\system32\cmd.exe";
            shellpath = pwsh;

            StringWriter ftxt = new StringWriter();

            // RegistryHeader opens the document, followed by a blank line and the key section
            // whose path ends in the upper-cased runtime name. All value lines that follow belong
            // to that key.
            ftxt.WriteLine(RegistryHeader);
            ftxt.WriteLine();
            ftxt.WriteLine(@"[HKEY_LOCAL_MACHINE\SOFTWARE\LORNETRO\X3RUNTIME\" + Strings.UCase(X3RuntimeName) + "]");

            // ADXHSD (used only in FULL runtime, for JAVA, as host of a shared database)
            // Must be written BEFORE any other ADX that java code can read because Java manage optimization if ADX<something> was already read
            // Before Lornetro Runtime R09.08.012 - 30/11/2020, a runtime was missing ADXHSD and the DBSequences were broken. A fix was made for SequenceChecker and it's deprecated, see all usages of ChangeHshd in SequenceChecker*
            if (Strings.UCase(X3RuntimeType) == "FULL")
            {

                // Full
                // at this state X3RuntimeName is ALREADY "FULL-something", so we don't need the serializer
                ftxt.WriteLine("\"" + "ADXHSD" + "\"=\"" + string.Empty + "\"");
            }


            // Example: D:\Runtime is written as "ADXDIR"="D:\\Runtime", since .reg string values
            // treat backslash as an escape.
            ftxt.WriteLine("\"" + "ADXDIR" + "\"=\"" + X3RuntimeDir.Replace(@"\", @"\\") + "\"");
            // SQL Server and Azure pool share the DBTYP value SQLS7. A null or unknown DbType
            // falls to default, which only logs an error; no DBTYP line is written, but the file
            // is still built.
            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    ftxt.WriteLine("\"ADXORAOPT\"=\"2\"");
                    ftxt.WriteLine("\"DBTYP\"=\"ORACLE\"");
                    break;

                case "AZUREPOOL":
                case "SQLSERVER":
                    ftxt.WriteLine("\"DBTYP\"=\"SQLS7\"");
                    break;

                case "POSTGRESQL":
                    ftxt.WriteLine("\"DBTYP\"=\"" + DbType?.ToUpper() + "\"");
                    break;

                default:
                    TraceHelper.Error("Unknown database type  " + DbType + ". (LibAdm.SetupRegistry)");
                    break;
            }

            // Following validation: instances installed on DB come with NLS_SORT=FRENCH_CI
            // The default value must be BINARY as opposite to what is in the DB
            ftxt.WriteLine("\"NLS_SORT\"=\"BINARY\"");

            // CAREFULLY escape server service user name as it can contain dollar characters
            // like default gMSA username Contoso\\SageX3Adminbedded$
            if (AdxServiceUsr == string.Empty)
            {
                // An empty user falls back to localsystem. Otherwise the name's backslashes are
                // doubled, e.g. DOMAIN\svc becomes DOMAIN\\svc.
                ftxt.WriteLine("\"" + "UserService" + "\"=\"" + "localsystem" + "\"");
            }
            else
            {
                key = "UserService";
                value = AdxServiceUsr;
                value = value.Replace(@"\", @"\\");
                ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");
            }

            // ADX service user password normally is stored BASE64-ENCODED-encrypted-by-runtime...
            string AdxServicePwdValue = string.Empty;
            // Only passwords longer than one character are encrypted with CryptPasswd, and the
            // first six characters of the result are dropped before writing. An empty or
            // one-character password writes an empty UserServicePwd. Any exception, including a
            // null AdxServicePwd failing on Length, clears the field and also leaves the written
            // value empty.
            try
            {
                // if Modification of the Service User Password
                if (AdxServicePwd.Length > 1)
                {
                    // just encrypted. make sure there is no adxinst: at the beginning. Encode entire stuff
                    AdxServicePwdValue = BeldeLix.Console.Comm.Client.AdxServer.CryptPasswd(AdxServicePwd);
                    AdxServicePwdValue = AdxServicePwdValue.Substring(6, AdxServicePwdValue.Length - 6);
                }
            }
            catch (Exception)
            {
                AdxServicePwd = string.Empty;
            }
            ftxt.WriteLine("\"" + "UserServicePwd" + "\"=\"" + AdxServicePwdValue + "\"");
            // SIZREQ is written with the fixed value 1400.
            ftxt.WriteLine("\"" + "SIZREQ" + "\"=\"1400\"");


            // PowerShell V2 Update (2017-11)
            string BinnPath = null;


            // The PowerShell path comes from the runtime component XML, falling back to the
            // solution's default main runtime component. If both are missing, EXE_PWSH is left out
            // below.
            string wPwshPath = XmlComposantRuntime?.SelectSingleNode("/module/runtime.powershell.path")?.InnerText;
            if(wPwshPath == null)
            {
                wPwshPath = AdxSolution.DefaultMainRuntimeComponent?.GetStringValue("runtime.powershell.path");
            }

            string SHELL_PWSH = wPwshPath;

            switch (Strings.UCase(DbType))
            {
                case "ORACLE":
                    key = "ORACLE_HOME";
                    value = dbPath;
                    value = value.Replace(@"\", @"\\");
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    key = "ORACLE_SID";
                    value = OraSid;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    key = "ORACLE_VER";
                    value = this.DatabaseMajorVersion.ToString() + string.Empty;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    key = "ORACLE_SVER";
                    value = this.DatabaseMinorVersion.ToString() + string.Empty;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    // In BNTiers mode LOCAL holds the ODBC link name and TNS_ADMIN points at the
                    // runtime directory, where RemoveFilesNT later deletes tnsnames.ora. Otherwise
                    // LOCAL is written empty and TNS_ADMIN is not written.
                    if (BNTiers)
                    {
                        key = "LOCAL";
                        value = DbLinkODBCName;
                        ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                        key = "TNS_ADMIN";
                        value = runtimePath;
                        value = value.Replace(@"\", @"\\");
                        ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    }
                    else
                    {
                        key = "LOCAL";
                        value = string.Empty;
                        ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");
                    }

                    key = "NLS_LANG";
                    value = "AMERICAN_AMERICA.AL32UTF8";
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    if (BNTiers)
                    {
                        key = "CONNECTSTR";
                        // Example: server db1, port 1521 and SID X3 give //db1:1521/X3.
                        value = "//" + DbServer + ":" + OraPort + "/" + OraSid;
                        ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");
                    }
                    break;
                case "AZUREPOOL":
                case "SQLSERVER":
                    key = "SQLS7_OSQL";
                    value = dbPath.Replace(@"\", @"\\");
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    key = "SQLS7_SQLCMD";
                    value = mySolutionHelper.GetOdbcToolsDirectory().Replace(@"\", @"\\");
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    // BinnPath keeps the ODBC tools directory unescaped so it can be added to PATH
                    // below. Only SQL Server and Azure pool set it.
                    BinnPath = mySolutionHelper.GetOdbcToolsDirectory();

                    key = "SQLS7_SID";
                    value = SqlBase;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    key = "DATASOURCE";
                    value = DbLinkODBCName;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    key = "SQL_INSTANCE";
                    value = SqlInstance.Replace(@"\", @"\\");
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    // if TRUE, get nodename\instancename else only the nodename.
                    key = "CONNECTSTR";
                    // The database name follows a # separator, and backslashes in the whole value
                    // are doubled only when the line is written.
                    value = mySolutionHelper.GetSqlInstanceString(DbServer, SqlInstance, false) + "#" + SqlBase;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value.Replace(@"\", @"\\") + "\"");

                    // CONNECTSTR_OPTIONS, the escaped JSON from GetConnectStrOptions, is written
                    // only when RuntimeSuperiorOrEqualsToR096 is true.
                    if (mySolutionHelper.RuntimeSuperiorOrEqualsToR096())
                    {
                        WriteRegistryKey("CONNECTSTR_OPTIONS", GetConnectStrOptions(true), ftxt);
                    }
                    break;
                case "POSTGRESQL":
                    key = "PSQL_SID";
                    value = SqlBase;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

                    key = "CONNECTSTR";
                    value = mySolutionHelper.GetPSQLString() + "#" + SqlBase;
                    ftxt.WriteLine("\"" + key + "\"=\"" + value.Replace(@"\", @"\\") + "\"");
                    break;
            }

            // PowerShell V2 Update (2017-11)
            if (!string.IsNullOrEmpty(SHELL_PWSH))
            {
                key = "EXE_PWSH";
                value = SHELL_PWSH.Replace(@"\", @"\\");
                ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");
            }

            // Port and Service are written raw, without escaping.
            ftxt.WriteLine("\"" + "Port" + "\"=\"" + X3RuntimePort + "\"");
            ftxt.WriteLine("\"" + "Service" + "\"=\"" + X3RuntimeName + "\"");

            key = "SHELL";
            value = shellpath.Replace(@"\", @"\\");
            ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

            key = "TMPDIR";
            value = runtimePath + @"\Tmp";

            // When TMPDIR already exist in registry, we reuse it, in case of an update by example

            if (!string.IsNullOrEmpty(GetX3RuntimeTmpDir(@"\")))
                value = GetX3RuntimeTmpDir(@"\");

            // When GetX3RuntimeTmpDir with "\" returns a non-empty value, it replaces the default
            // runtimePath\Tmp before escaping.
            value = value.Replace(@"\", @"\\");
            ftxt.WriteLine("\"" + key + "\"=\"" + value + "\"");

            // STUSIZE is added only when RuntimeV6 is true for RuntimeVersion.
            if (RuntimeV6(this.RuntimeVersion))
            {
                ftxt.WriteLine("\"" + "STUSIZE" + "\"=\"" + "3" + "\"");
            }
            // PERFCNT, like ADXGEN below, is written unconditionally with a fixed value.
            ftxt.WriteLine("\"" + "PERFCNT" + "\"=\"" + string.Empty + "\"");

            // when the open X3 runtime is a SDC Runtime ; the Java code will manage Registry <=> Database synchronization so we need to tell him to do it !
            var propsForX3Runtype = Cfg.GetModuleParameter(CST_MODULE_RUNTIME_USEADXSDC_ENABLED_KEY);
            // ADXSDC is written only for FULL runtimes whose module parameter is TRUE or ON after
            // trimming and upper-casing. A missing key or any other value writes nothing.
            if (Strings.UCase(X3RuntimeType) == "FULL" && Cfg.ContainsKey(propsForX3Runtype))
            {
                string val = Cfg.GetValue(propsForX3Runtype).Trim().ToUpper();
                if(val == "TRUE" || val == "ON")
                {
                    // at this state X3RuntimeName is ALREADY "FULL-something", so we don't need the serializer
                    ftxt.WriteLine("\"" + "ADXSDC" + "\"=\"" + string.Empty + "\"");
                }
            }

            // ADXNOAR
            var propsNOAR = Cfg.GetModuleParameter(CST_MODULE_RUNTIME_ADXNOAR_ENABLED_KEY);
            // ADXNOAR follows the same TRUE/ON rule for every runtime type and is written as 1.
            if (Cfg.ContainsKey(propsNOAR))
            {
                string val = Cfg.GetValue(propsNOAR).Trim().ToUpper();
                if (val == "TRUE" || val == "ON")
                {
                    ftxt.WriteLine("\"" + "ADXNOAR" + "\"=\"" + "1" + "\"");
                }
            }

            ftxt.WriteLine("\"" + "ADXGEN" + "\"=\"" + "TRUE" + "\"");

            // Example: SQLSERVER, DbHome C:\Sql, X3RuntimeDir D:\R and tools dir C:\Tools give
            // C:\Sql\binn;D:\R\bin;D:\R\ebin;C:\Tools;D:\R\lib;%PATH%. With an empty DbHome the
            // database folder is skipped.
            string new_path = dbPath;
            if (!string.IsNullOrEmpty(new_path))
            {
                switch (DbType?.ToUpper())
                {
                    case "ORACLE":
                        new_path = new_path + @"\bin" + ";";
                        break;
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        new_path = new_path + @"\binn" + ";";
                        break;
                    case "POSTGRESQL":
                        new_path = new_path + @"\bin" + ";";
                        break;
                    default:
                        TraceHelper.Error("Unknown database type  " + DbType + ". (LibAdm.SetupRegistry)");
                        break;
                }
            }

            new_path = new_path + X3RuntimeDir + @"\bin" + ";" + X3RuntimeDir + @"\ebin" + ";";
            if (!string.IsNullOrEmpty(BinnPath))
            {
                new_path = new_path + BinnPath + ";";
            }
            new_path = new_path + X3RuntimeDir + @"\lib" + ";%PATH%";
            key = "PATH";
                        // PATH is written as hex(2), the .reg form of an expandable string, so
                        // %PATH% is expanded when read instead of being stored literally. ToHex
                        // receives the key prefix only to size the first wrapped line.
                        value = "hex(2):" + ToHex(new_path, "\"" + key + "\"=");


            ftxt.WriteLine("\"" + key + "\"=" + value);

            ftxt.Close();

            // wWindir is reused to hold the import result. The architecture argument is
            // ArchitecturePredef when HasSqlCmd is true, else ArchitecturePlus32b.
            wWindir = Ctrl.AdxRegistryImport(AdxAdmAdxInstall.AdxSadfsqCli, ftxt.ToString(), mySolutionHelper.HasSqlCmd() ? ModuleCtrl.Architecture.ArchitecturePredef : ModuleCtrl.Architecture.ArchitecturePlus32b, Cfg, "regfile.reg");

            if (wWindir != ApiConst.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error in distant registry configuration : " + wWindir + ". (LibAdm.SetupRegistry)" + Config.LocalPlatformBr + ipc_path + Config.LocalPlatformBr + io);
                TraceHelper.Warning("Check if user " + AdxAdmAdxInstall.AdxSadfsqCli.GetUser() + " - " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + " has enough privileges to update registry as a Windows Service.");

                // In local or restricted mode an import failure is not fatal. The generated text
                // is written in UTF-8 to regfileEnv.reg in the server's AdxDirTmp, the user is
                // asked to run reg import on it, and the method returns OK.
                if(Config.LocalMode || Config.RestrictedMode)
                {
                    // the regfile already exists in the temporary folder, but it may not be complete, let's override it
                    string tmpRegfilePath = AdxAdmAdxInstall.AdxSadfsqCli.AdxDirTmp + @"\regfileEnv.reg";
                    AdxAdmAdxInstall.AdxSadfsqCli.PutFile(tmpRegfilePath, ftxt.ToString(), ApiConst.ENCODING_UTF_8);
                    TraceHelper.Warning("RestrictedMode: ignore error");
                    TraceHelper.Warning("WARNING: Please launch manually this command to import entries in your registry:" + Config.LocalPlatformBr + "reg import " + tmpRegfilePath + Config.LocalPlatformBr);
                    return ApiConst.CST_RESPONSE_OK;
                }
                else
                {
                    TraceHelper.Warning("Launch the Console in restricted mode if needed: " + Config.LocalPlatformBr + "console.exe -restricted" + Config.LocalPlatformBr);
                    return wWindir;
                }
            }
            TraceHelper.Info("Distant registry configuration finished.");
            return ApiConst.CST_RESPONSE_OK;
                

            
        }

        /// <summary>
        /// Converts a string into its hexadecimal string representation.
        /// </summary>
        /// <param name="str">The string to convert.</param>
        /// <param name="keyName">The registry keyname used to format subsequent lines.</param>
        private static string ToHex(string str, string keyName)
        {
            // Each character becomes its code in lowercase hex followed by a 00 byte, and
            // ",00,00,00" closes the value. Example: "AB" gives 41,00,42,00,00,00. A null or empty
            // string returns an empty string.
            string sHex = string.Empty;

            if (String.IsNullOrEmpty(str))
                return sHex;

            foreach (char s in str.ToCharArray())
            {
                if (!string.IsNullOrEmpty(sHex))
                    sHex += ",00,";

                int l_Val = Convert.ToInt32(s);

                sHex += $"{l_Val:x}";
            }

            sHex += ",00,00,00";


            string[] vHexList = sHex.Split(',');

            string line = "";

            string finalString = "";

            // add to defaultline
            string defaultLine = keyName + "hex(2):";
            line = defaultLine;

            // Tokens are appended while the line stays under 79 characters. Otherwise the line
            // gets a trailing backslash and CRLF, the .reg continuation form, and the next line
            // starts with two spaces. The first line starts with keyName plus hex(2): so its width
            // counts the prefix the caller writes.
            for (int i = 0; i < vHexList.Length; i++)
            {
                string currentChar = vHexList[i] + ((i < vHexList.Length - 1) ? "," : string.Empty);

                //do not add next value if it overflows the max line size, add a backslash to signal the break
                if (line.Length + currentChar.Length < 79)
                {
                    line += currentChar;
                }
                else
                {
                    line += "\\\r\n";
                    finalString += line;
                    line = "  ";
                    line += currentChar;

                }
            }
            //add the last line
            finalString += line;
            // The temporary prefix is cut off, because the caller writes the key name and
            // "hex(2):" itself.
            finalString = finalString.Substring(defaultLine.Length);
            return finalString;
        }

        /// <summary>
        ///     Create the Console shared folder on the host Unix or Windows, to be used via SMB
        /// </summary>
        /// <returns> X3 return code</returns>
        private string CreateSharedFolder()
        {
            // Checks, and on Windows creates, the application folder path used by a non-FULL
            // runtime. With a UNC path, the application path is made a directory symbolic link to
            // it with mklink /D. Without one, an existing link's target is read back into
            // component.application.uncpath. Failures return ERR_ codes; otherwise the application
            // component is registered back into the solution.
            TraceHelper.Info("Check application folders on " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName());

            // Type, name and server come from the runtime component XML when present, else from
            // the solution's default main runtime component.
            string wRuntimeType = XmlComposantRuntime?.DocumentElement.Attributes["type"]?.InnerText ?? AdxSolution.DefaultMainRuntimeComponent.Type;
            string wRuntimeName = XmlComposantRuntime?.DocumentElement.Attributes["name"]?.InnerText ?? AdxSolution.DefaultMainRuntimeComponent.Name;
            string wRuntimeServName = XmlComposantRuntime?.SelectSingleNode("/module/component.runtime.servername")?.InnerText ?? AdxSolution.DefaultMainRuntimeComponent.ServerName;
            // FULL runtimes skip every folder check and return OK at once; the comparison ignores
            // case.
            if (wRuntimeType.Equals(CST_RUNTIME_FULL, System.StringComparison.CurrentCultureIgnoreCase))
            {
                TraceHelper.Info("Runtime '" + wRuntimeName + "', server " + wRuntimeServName + " is a '" + wRuntimeType + "' type : No 'folders' directory to check.");
                return ApiConst.CST_RESPONSE_OK;
            }

            // If apache configuration, we need a test on the apachedir value. Other values are not needful
            if (XmlComposantApplication.SelectSingleNode("/module/application.http.useapache")?.InnerText == "true")
            {
                // apachedir is required only when useapache is "true"; an empty value gives
                // ERR_CHECK_APACHEDIR.
                string apachedir = XmlComposantApplication.SelectSingleNode("/module/application.http.apachedir")?.InnerText;
                if (string.IsNullOrEmpty(apachedir))
                {
                    TraceHelper.Error("Error: Parameter 'application.http.apachedir' has no value.");
                    return "ERR_CHECK_APACHEDIR";
                }
            }
            // Checking network path or application path
            string wUncPath = XmlComposantApplication.SelectSingleNode("/module/component.application.uncpath")?.InnerText;
            string wAppliPath = AdxSolution.ComponentApplication.GetStringValue("component.application.path");

            if (string.IsNullOrEmpty(wAppliPath))
            {
                TraceHelper.Error("Error: Parameter 'component.application.path' has no value.");
                return "ERR_CHECK_SHAREDFOLDER";
            }

            string wRtn = ApiConst.CST_RESPONSE_OK;

            // The unexpanded ${network_path.directory.path} placeholder counts as no UNC path for
            // this existence check. The Windows branch below tests only whether the value is
            // empty.
            if (string.IsNullOrEmpty(wUncPath) || wUncPath.Equals("${network_path.directory.path}", StringComparison.InvariantCultureIgnoreCase))
            {
                TraceHelper.Info("Application path: " + wAppliPath + ". Parameter 'component.application.uncpath' is empty : no UNC path specified. ");

                // Verfication that console application direcory exists
                wRtn = AdxAdmAdxInstall.AdxSadfsqCli.IsFileExist(wAppliPath);
                if (wRtn != ApiConst.CST_RESPONSE_OK)
                {
                    TraceHelper.Error("Error while verifying application path " + wAppliPath + " : " + wRtn + ". (LibAdm.CreateSharedFolder)");
                    return "ERR_CHECK_SHAREDFOLDER";
                }
            }


            // Création du lien symbolique pour l'application sur la machine locale
            // Symbolic Links in Unix should not be present

            if (Strings.UCase(AdxPlatform) == "UNIX")
            {
                // Nothing to do. In unix everything is shared thanks to Samba share. 
            }
            else
            // Windows : create the symbolic link
            {
                if (!string.IsNullOrEmpty(wUncPath))
                {
                    // A non-OK answer from IsFileExistPs1 is read as the path being absent, which
                    // triggers link creation.
                    wRtn = AdxAdmAdxInstall.AdxSadfsqCli.IsFileExistPs1(wAppliPath);
                    // path does not exist : we can try to create it
                    if (wRtn != ApiConst.CST_RESPONSE_OK)
                    {
                        TraceHelper.Info("Creating symbolic link to application path " + wAppliPath + " => " + wUncPath + ". (LibAdm.CreateSharedFolder)");

                        // create the Parent folder , as "mklink" requires the parent to exist first.
                        string parentPath = wAppliPath.LastIndexOf('\\') > 0 ? wAppliPath.Substring(0, wAppliPath.LastIndexOf('\\')) : null;
                        // Example: D:\Apps\Folders has parent D:\Apps, which is created first
                        // because mklink needs it. A path with no backslash after its first
                        // character gives null, and no parent is created. A mkdir failure is not
                        // reported; the mklink result decides.
                        if (!string.IsNullOrEmpty(parentPath))
                        {
                            wRtn = AdxAdmAdxInstall.AdxSadfsqCli.IsFileExistPs1(parentPath);
                            // create parent folder if it does not exist
                            if (wRtn != ApiConst.CST_RESPONSE_OK)
                            {
                                string createParentStdout, createParentStderr;
                                wRtn = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd("mkdir \"" + parentPath + "\"", out createParentStdout, out createParentStderr);
                                if (wRtn == ApiConst.CST_RESPONSE_OK && string.IsNullOrEmpty(createParentStderr))
                                {
                                    TraceHelper.Info($"Subdirectory  {parentPath} created");
                                }
                            }
                        }

                        // mklink /D makes wAppliPath a directory symbolic link to wUncPath.
                        // Success requires an OK code and empty stderr.
                        string wCmd = "mklink /D \"" + wAppliPath + "\" \"" + wUncPath + "\"";
                        string wOutput;
                        wRtn = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(wCmd, out wOutput, out string wError);
                        TraceHelper.Debug(wOutput);
                        if (wRtn == ApiConst.CST_RESPONSE_OK && string.IsNullOrEmpty(wError))
                        {
                            TraceHelper.Info("Symbolic link to application path " + wAppliPath + " => " + wUncPath + " created");
                        }
                        else
                        {
                            TraceHelper.Error("Error while creating Symbolic link to application path " + wAppliPath + " => " + wUncPath + " created : " + wOutput + "  " + wError);
                            TraceHelper.Warning(@"Cannot create link " + wAppliPath + " on server '" + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + "', as user '" + AdxAdmAdxInstall.AdxSadfsqCli.GetUser() + "'");
                            TraceHelper.Warning("The command '" + wCmd + "' failed. Please run the command manually or check your configuration and restart the process");

                            // If the "network path / UNC path" is found locally : It means that the component.apllication is not relevant here
                            if (wAppliPath.IndexOf(":") > 0)
                            {
                                // Example: D:\Apps gives drive D:. If "if exist D:\" prints "does
                                // not exist" on the server, extra warnings explain that every
                                // runtime must use the same application path.
                                string drive = wAppliPath.Substring(0, wAppliPath.IndexOf(":") + 1);

                                wCmd = "if exist " + drive + "\\ (     echo exists ) else (     echo does not exist )";

                                wRtn = AdxAdmAdxInstall.AdxSadfsqCli.RunCmd(wCmd, out wOutput, out wError);

                                if (wRtn == ApiConst.CST_RESPONSE_OK && string.IsNullOrEmpty(wError) && wOutput?.IndexOf("does not exist", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    TraceHelper.Warning("");
                                    TraceHelper.Warning("The drive '" + drive + "' doesn't seem to exist on the host " + AdxAdmAdxInstall.AdxSadfsqCli.GetHostName() + ".");
                                    TraceHelper.Warning("Each Runtime must use the same path '" + wAppliPath + "' to access to the X3 Application folder, with a symbolic link or not.");
                                    TraceHelper.Warning("Make sure the network path and the installation path are the same for all Runtimes stations.");
                                }
                            }

                            return "ERR_CREATE_SHAREDFOLDER";
                        }
                    }
                    // Folder already exists : we assume everything is correct : no action is made.
                    else
                    {
                        TraceHelper.Info("Directory '" + wAppliPath + "' already exists. No action made. UNC path: " + wUncPath);


                        // An existing directory is kept. If IsItSymbolicLinkPath reports
                        // notsymlink, only a warning is logged, since it may be the real folder.
                        wRtn = BeldeLix.Console.Comm.SolutionHelper.IsItSymbolicLinkPath(wAppliPath, AdxAdmAdxInstall.AdxSadfsqCli, out string result);
                        if (wRtn == ApiConst.CST_RESPONSE_OK && result.Equals("notsymlink", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            // this is not a Symbolic link. This could be ok because it could be the "real" path. 
                            TraceHelper.Warning("Directory '" + wAppliPath + "' is NOT a symbolic link but there is a value in UNC path (" + wUncPath + "). Please check if it's coherent.");
                        }

                    }
                }
                // CASE 2a (Reverse Symbolic Link creation)
                // UNC Path is empty and solution is running on the same server than the Runtime
                else
                {

                    //Check that application path is a symbolic link
                    wRtn = BeldeLix.Console.Comm.SolutionHelper.IsItSymbolicLinkPath(wAppliPath, AdxAdmAdxInstall.AdxSadfsqCli, out string result);
                    // Without a UNC path, an existing symbolic link's target is stored as
                    // component.application.uncpath. Verification errors are logged, but wRtn is
                    // then forced to OK, so this branch never fails the step.
                    if (wRtn != ApiConst.CST_RESPONSE_OK)
                    {
                        TraceHelper.Error("Error while verifying path " + wAppliPath + " : " + wRtn + ". "+result+" (LibAdm.CreateSharedFolder)");
                    }
                    else if (result.IndexOf("itssymlink", System.StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {

                        wRtn = BeldeLix.Console.Comm.SolutionHelper.GetSymbolicLink(wAppliPath, AdxAdmAdxInstall.AdxSadfsqCli, out result);
                        TraceHelper.Info(wAppliPath + " is a symbolic link to " + result);

                        AdxSolution.ComponentApplication.SetOrAdd("component.application.uncpath", result);

                    }
                    else
                    {
                        TraceHelper.Info(wAppliPath + " checked.");
                    }
                    wRtn = ApiConst.CST_RESPONSE_OK;
                }
            }

            // register values
            AdxSolution.UpdateApplicationComponent(XmlComposantApplication);

            TraceHelper.Info("Check application folders done");
            return wRtn;
        }

        /// <summary>
        ///     Add X3 service in the services file
        /// </summary>
        /// <returns> X3 return code</returns>
        private string UpdateServicesFile()
        {
            // Makes sure the server's services file holds one entry mapping X3RuntimeName to
            // X3RuntimePort/tcp. The file is downloaded to a local temp folder and rewritten into
            // servicesnew, which is copied back only when the entry was missing. Results are "OK",
            // "WNG_UPDATE_SERVICE_FILE" when the file could not be written, or
            // "ERR_ADDING_SERVICE" when it cannot be read or the port belongs to another service.
            string wServicesUnix;

            bool bUsePORT = false;
            string rtn;
            string NomPrec;

            string wTMP = GetLocalTempScriptPath();

            if (Strings.UCase(AdxPlatform) == "UNIX")
            {
                wServicesUnix = "/etc/services";
                // NomPrec is the line ending re-added to every copied line, since ReadLine strips
                // it. This normalizes the whole file to "\n" on Unix or "\r\n" on Windows.
                NomPrec = "\n";
            }
            else
            {
                rtn = AdxAdmAdxInstall.AdxdWhatCli.AskWhat("WINDIR");
                if (rtn.StartsWith(CommCST.CST_ERR_MESSAGE_PREFIX))
                {
                    TraceHelper.Error("Error while retrieving value for WINDIR : " + rtn + ". (LibAdm.UpdServicesFile)");
                    //Warning displayed to make user aware that registry couldn't be updated
                    return "ERR_ADDING_SERVICE";
                }
                wServicesUnix = rtn + @"\system32\drivers\etc\Services";
                NomPrec = "\r\n";
            }

            // The server file lands locally as "services"; the rewritten copy is "servicesnew" in
            // ISO-8859-1.
            rtn = AdxAdmAdxInstall.AdxSadfsqCli.GetFile(wServicesUnix, wTMP + Config.LocalPlatformSep + "services");
            if (rtn != ApiConst.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while retrieving Services file : " + rtn + ". (LibAdm.UpdServicesFile)");
                return "ERR_ADDING_SERVICE";
            }



            // The new entry holds the name, four spaces, port/tcp and a comment ending with the
            // solution name, then NomPrec. Example: name X3RT and port 1801 start the line with
            // "X3RT    1801/tcp".
            string newLine = X3RuntimeName + "    " + X3RuntimePort + "/tcp    #Sage X3 Solution" + AdxSolution.Name + NomPrec;

            bool wSame = false;
            bool wPortUsed = false;

            using (StreamWriter sw = new StreamWriter(wTMP + Config.LocalPlatformSep + "servicesnew", false, Encoding.GetEncoding("ISO-8859-1")))
            {
                using (StreamReader sr = new StreamReader(wTMP + Config.LocalPlatformSep + "services"))
                {
                    // Recopiage Server X3
                    string line = sr.ReadLine();

                    while (line != null)
                    {
                        // Each line is handled as follows, using case-sensitive matching. An exact
                        // non-comment name+port match is kept and sets wSame. The same name with
                        // another port is dropped, so the new entry replaces it. Another name with
                        // this port is dropped and sets wPortUsed. Everything else, including
                        // comments and lines with fewer than two tokens, is copied.
                        string[] serviceLineSplit = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (serviceLineSplit.Length > 1)
                        {
                            // trim and check lowercase/uppercase
                            if (!line.Trim().StartsWith("#") && X3RuntimeName == serviceLineSplit[0].Trim() && serviceLineSplit[1].Trim() == X3RuntimePort + "/tcp")
                            {
                                wSame = true;
                                sw.Write(line + NomPrec);
                            }
                            else if (!line.Trim().StartsWith("#") && X3RuntimeName == serviceLineSplit[0].Trim())
                            {
                                // do not output this line
                                if (!wPortUsed)
                                {
                                    // This warning is skipped once a port conflict has been seen
                                    // on an earlier line.
                                    TraceHelper.Warning("Service name " + X3RuntimeName + " already used in Services file " + wServicesUnix + ". Port assigned to service will be updated.");
                                    TraceHelper.Warning(line ?? "");
                                }
                            }
                            else if (!line.Trim().StartsWith("#") && serviceLineSplit[1].Trim() == X3RuntimePort + "/tcp")
                            {
                                wPortUsed = true;
                                TraceHelper.Error("Port number " + X3RuntimePort + " is already used in Services file " + wServicesUnix + " : ");
                                TraceHelper.Error(line ?? "");
                                TraceHelper.Warning("Please use a different port than " + X3RuntimePort + " : this port is already reserved on your server for an other service. ");
                                TraceHelper.Warning("For example, ports 20100, 20101, 20102 or 20200 are generally available. Check the file " + wServicesUnix + ".");
                            }
                            else
                            {
                                sw.Write(line + NomPrec);
                            }
                        }
                        else
                        {
                            sw.Write(line + NomPrec);
                        }
                        line = sr.ReadLine();
                    }
                }
                // write new line
                if (!wSame && !wPortUsed)
                {
                    // The entry is appended only when no exact entry exists and the port is free.
                    sw.Write(newLine);
                }
            }

            // If port has been found in same server at the end of the file, give a warning and exit (No Change)
            if(wPortUsed)
            {
                // After a port conflict the local rewrite is never copied, so the server file
                // stays unchanged.
                return "ERR_ADDING_SERVICE";
            }

            // If not same, and not port exists in server
            if (!wSame && !wPortUsed)
            {
                // The copy back happens only when the entry was added. When wSame is true, lines
                // dropped locally for the same name with another port are not written back either.
                rtn = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(wTMP + Config.LocalPlatformSep + "servicesnew", wServicesUnix, false);

                if (rtn != ApiConst.CST_RESPONSE_OK)
                {
                    // use sudo for authorization for Unix in that case
                    // Use a sudo command instead
                    if (Strings.UCase(AdxPlatform) == "UNIX" && !AdxAdmSolution.AdxSadfsqCli.GetExecutionUser().Equals("root"))
                    {
                        // Non-root Unix users stage the file in the runtime tmp dir, then cp it
                        // over with RunUnixCmd's sudo flag. Root and Windows get no retry.
                        TraceHelper.Warning("Retrying as sudoer (" + AdxAdmAdxInstall.AdxSadfsqCli.GetExecutionUser() + ")...");
                        string tmpFileName = GetX3RuntimeTmpDir(AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator) + AdxAdmAdxInstall.AdxSadfsqCli.PfSeparator + "services";
                        rtn = AdxAdmAdxInstall.AdxSadfsqCli.CopyFile(wTMP + Config.LocalPlatformSep + "servicesnew", tmpFileName);
                        if (rtn == ApiConst.CST_RESPONSE_OK)
                        {
                            rtn = AdxAdmAdxInstall.AdxSadfsqCli.RunUnixCmd(@"cp """ + tmpFileName + @""" """ + wServicesUnix + @"""", true, out string asstdin, out string asstderr);
                        }
                    }

                    if (rtn != ApiConst.CST_RESPONSE_OK)
                    {
                        TraceHelper.Warning("Could not update Services file '" + wServicesUnix + "', using port number instead of service name to start service . (LibAdm.UpdateServicesFile)");
                        TraceHelper.Warning("or add manually the following line to '" + wServicesUnix + "': ");
                        TraceHelper.Warning(newLine);
                        // bUsePORT turns the outcome into WNG_UPDATE_SERVICE_FILE, and the user is
                        // shown the line to add by hand.
                        bUsePORT = true;
                    }
                }
            }

            if (!bUsePORT)
            {
                if (wSame)
                {
                    TraceHelper.Info("Services file '" + wServicesUnix + "' contains '" + X3RuntimeName + "  " + X3RuntimePort + "/tcp': File not modified. (LibAdm.UpdateServicesFile)");
                }
                else
                {
                    TraceHelper.Info("Services file '" + wServicesUnix + "' updated. (LibAdm.UpdateServicesFile)");
                }

                return "OK";
            }
            else
            {
                TraceHelper.Info("Services file updated with warnings. (LibAdm.UpdateServicesFile)");
                return "WNG_UPDATE_SERVICE_FILE";
            }
        }



        /// <summary>
        ///     Write key/value pair separated in Env XML config file
        /// </summary>
        /// <param name="environmentVariable"> Environment variable key</param>
        /// <param name="value">Environment value</param>
        /// <param name="ftxt">Pointer to file</param>
        private void WriteValueToEnvironmentFile(string environmentVariable, string value, StreamWriter ftxt)
        {
            // Opens a new ISadFsq client to AdxServer only to read its Platform, and disposes it
            // before writing. Example: key ADXDIR with value /x3/rt gives export ADXDIR='/x3/rt'
            // on Unix and SET ADXDIR=/x3/rt on Windows.
            string wResu;

            using (ISadFsq adxsadfsq = ClientBuilder.NewSadfsq(ServerProvider.GetServer(AdxServer, Cfg), Cfg))
            {
                bool wIsUnix = adxsadfsq.Platform == ConfigCST.CST_UNIX;
                // Ecriture dans le fichier temporaire. Selon le serveur distant :

                if (wIsUnix)
                {
                    // * cas Unix
                    wResu = "export " + environmentVariable + "='" + value + "'";

                }
                else
                {
                    // * cas Windows
                    wResu = "SET " + environmentVariable + "=" + value;
                }
            }
            // The line ends with the StreamWriter's own newline, whatever the server platform.
            ftxt.WriteLine(wResu);

        }

        #endregion ---------- LibSetupreg ----------
    }
}
