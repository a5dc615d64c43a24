using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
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
using log4net;

namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Base of a command-line program. LauncherMain reads the command line: each switch given
    /// (-name:value or /name:value, the value may be in '...', names and aliases without case)
    /// is assigned to the property that carries its CommandLineSwitchAttribute, whose setter runs the job.
    /// The switches -account, -cryptpassphrase, -logfile and the switches of properties with a getter are
    /// assigned first, then the other switches in the order of the command line.
    /// </summary>
    public abstract class CLauncherBase
    {
        /// <summary>Log of the program.</summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(CLauncherBase));

        // Switches that Config reads itself from the command line (without a value, but -confighome).
        private static readonly List<string> CST_CONFIG_SWITCHES = new List<string> { "local", "restricted", "quiet", "debug", "d", "release" };
        private const string CST_CONFIGHOME_SWITCH = "confighome";

        // Switches assigned before the others; -logfile even before the settings are read.
        private const string CST_LOGFILE_SWITCH = "logfile";
        private static readonly List<string> CST_FIRST_SWITCHES = new List<string> { "account", "cryptpassphrase", CST_LOGFILE_SWITCH };

        // Level of the trace lines of an aborted configuration.
        private const string CST_FATAL_LEVEL = " FATAL ";

        // Exit code of a command line that can't be read.
        private const int CST_EXIT_BAD_COMMAND_LINE = 19;

        /// <summary>Settings of the program (Config.GetConfig(ConfigName)).</summary>
        protected Config _cfgConfig;

        /// <summary>Texts of the language of the settings.</summary>
        protected IText _textHelper;

        /// <summary>Name of the settings of the program.</summary>
        public abstract string ConfigName { get; }

        /// <summary>The solution given by -target or -solutioninfo.</summary>
        public CAdxSolution AdxSolTargetSolution { get; set; }

        /// <summary>Admin server accounts given by -account, in their order.</summary>
        public List<IServer> AdxAccountServers { get; } = new List<IServer>();

        /// <summary>
        /// -account:'host=h1;host=h2;user=u;pass=p;port=n;': registers the account (user, password plain or "CRYPT:...", port) of each host.
        /// </summary>
        [CommandLineSwitch("account", "Admin server account: 'host=<host>;[host=<host>;]user=<user>;pass=<password>;port=<port>'")]
        public string Account
        {
            set
            {
                List<string> lstHosts = new List<string>();
                string strUser = null;
                string strPwd = null;
                string strPort = null;
                foreach (string strToken in (FormatArguments(value) ?? string.Empty).Split(';'))
                {
                    int nPos = strToken.IndexOf('=');
                    if (nPos < 0)
                    {
                        continue;
                    }
                    string strValue = strToken.Substring(nPos + 1).Trim();
                    switch (strToken.Substring(0, nPos).Trim().ToLowerInvariant())
                    {
                        case "host":
                            lstHosts.Add(strValue);
                            break;
                        case "user":
                            strUser = strValue;
                            break;
                        case "pass":
                            strPwd = strValue;
                            break;
                        case "port":
                            strPort = strValue;
                            break;
                    }
                }
                if (lstHosts.Count == 0)
                {
                    ExitWithMessage(CST_EXIT_BAD_COMMAND_LINE, "No host in -account");
                    return;
                }
                foreach (string strHost in lstHosts)
                {
                    SetServer(true, strHost, strUser, strPwd, strPort);
                }
            }
        }

        /// <summary>
        /// -cryptpassphrase:&lt;password&gt;: prints the encrypted password, as -account takes it.
        /// </summary>
        [CommandLineSwitch("cryptpassphrase", "Print the encrypted form of a password, for -account")]
        public string CryptPassphrase
        {
            set
            {
                WriteInfoMessage(AdxServer.CryptPasswd(FormatArguments(value) ?? string.Empty));
            }
        }

        /// <summary>
        /// Initialises the program once the settings are read, before the switches are assigned; 0 when it succeeds.
        /// </summary>
        public virtual int Init(string[] cmdLine)
        {
            return 0;
        }

        /// <summary>
        /// Reads the command line, the settings and the texts, calls Init, then assigns the switches; returns the exit code (0: success).
        /// An unknown switch or a wrong value ends the program with its message.
        /// </summary>
        public int LauncherMain(string[] args)
        {
            List<KeyValuePair<PropertyInfo, string>> lstSwitches = ReadCommandLine(args ?? new string[0]);

            foreach (KeyValuePair<PropertyInfo, string> pair in lstSwitches)
            {
                if (GetSwitch(pair.Key).Name.Equals(CST_LOGFILE_SWITCH, StringComparison.InvariantCultureIgnoreCase))
                {
                    AssignSwitch(pair.Key, pair.Value);
                }
            }

            _cfgConfig = Config.GetConfig(ConfigName);
            _textHelper = ResourceHelper.GetText(_cfgConfig);

            int nRet = Init(args);
            if (nRet != 0)
            {
                return nRet;
            }

            List<KeyValuePair<PropertyInfo, string>> lstActions = new List<KeyValuePair<PropertyInfo, string>>();
            foreach (KeyValuePair<PropertyInfo, string> pair in lstSwitches)
            {
                string strName = GetSwitch(pair.Key).Name;
                if (strName.Equals(CST_LOGFILE_SWITCH, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                if (pair.Key.CanRead || CST_FIRST_SWITCHES.Contains(strName.ToLowerInvariant()))
                {
                    AssignSwitch(pair.Key, pair.Value);
                }
                else
                {
                    lstActions.Add(pair);
                }
            }
            foreach (KeyValuePair<PropertyInfo, string> pair in lstActions)
            {
                AssignSwitch(pair.Key, pair.Value);
            }
            return 0;
        }

        /// <summary>
        /// Usage of the program, built from the descriptions of its switches.
        /// </summary>
        public string GetHelpMessage()
        {
            StringBuilder sbHelp = new StringBuilder();
            sbHelp.Append(Config.LocalPlatformBr + "Usage: " + AppDomain.CurrentDomain.FriendlyName + " -switch[:value] ... (or /switch[:value], value may be in '...')" + Config.LocalPlatformBr);
            foreach (PropertyInfo prop in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                CommandLineSwitchAttribute attrSwitch = GetSwitch(prop);
                if (attrSwitch == null)
                {
                    continue;
                }
                CommandLineAliasAttribute attrAlias = (CommandLineAliasAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandLineAliasAttribute));
                string strSwitch = "-" + attrSwitch.Name + (attrAlias != null ? " (-" + attrAlias.Alias + ")" : string.Empty)
                    + (prop.PropertyType == typeof(bool) ? string.Empty : prop.PropertyType == typeof(int) ? ":<number>" : ":<value>");
                sbHelp.Append("  " + strSwitch.PadRight(40) + " " + attrSwitch.Description + Config.LocalPlatformBr);
            }
            sbHelp.Append("  Settings: -quiet, -debug (-d), -local, -restricted, -release, -confighome:<directory>" + Config.LocalPlatformBr);
            return sbHelp.ToString();
        }

        /// <summary>
        /// A switch value trimmed and without its surrounding quotes ('...' or "..."); null stays null.
        /// </summary>
        protected string FormatArguments(string pstrValue)
        {
            if (pstrValue == null)
            {
                return null;
            }
            string strValue = pstrValue.Trim();
            if (strValue.Length >= 2 && ((strValue[0] == '\'' && strValue[strValue.Length - 1] == '\'') || (strValue[0] == '"' && strValue[strValue.Length - 1] == '"')))
            {
                strValue = strValue.Substring(1, strValue.Length - 2);
            }
            return strValue;
        }

        /// <summary>
        /// Registers the account of a host for the admin server clients; pbAccount adds it to AdxAccountServers.
        /// </summary>
        protected void SetServer(bool pbAccount, string pstrHost, string pstrUser, string pstrPwd, string pstrPort)
        {
            IServer server = ServerProvider.SetServer(pstrHost, pstrUser, pstrPwd, pstrPort, _cfgConfig);
            if (pbAccount)
            {
                AdxAccountServers.Add(server);
            }
        }

        /// <summary>
        /// Writes an information line on the console, in the log and in the trace file of the settings.
        /// </summary>
        protected void WriteInfoMessage(string pstrMessage)
        {
            log.Info(pstrMessage);
            WriteConsole(pstrMessage, Trace.ForegroundColorInfo);
            ITrace trace = _cfgConfig?.MODULETRACE;
            if (trace != null && trace.GetTraceType() != "console")
            {
                trace.Info(pstrMessage);
            }
        }

        /// <summary>
        /// Ends the program with the exit code pnCode and the message pstrMessage.
        /// </summary>
        protected void ExitWithMessage(int pnCode, string pstrMessage)
        {
            log.Error(pstrMessage);
            ITrace trace = _cfgConfig?.MODULETRACE;
            if (trace != null && trace.GetTraceType() != "console")
            {
                trace.Error(pstrMessage);
            }
            Config.Exit(pnCode, pstrMessage);
        }

        /// <summary>
        /// Ends the program with the exit code pnCode, the message pstrMessage and its detail pstrDetail.
        /// </summary>
        protected void ExitWithMessage(int pnCode, string pstrMessage, string pstrDetail)
        {
            ExitWithMessage(pnCode, pstrMessage + " " + pstrDetail);
        }

        /// <summary>
        /// Ends the program with the exit code pnCode, the message pstrMessage and the error pException.
        /// </summary>
        protected void ExitWithMessage(int pnCode, string pstrMessage, Exception pException)
        {
            log.Error(pstrMessage, pException);
            ExitWithMessage(pnCode, pstrMessage + Config.LocalPlatformBr + pException.Message);
        }

        /// <summary>
        /// Runs a configurator (pre-action, then the configuration), printing its trace and its steps;
        /// returns ConfigStatusCST.CST_SUCCESS when every step ended ok, CST_WARNING when some ended with a warning,
        /// EReturnStatus.ERET_SYSTEM_ERROR otherwise, or when the configurator aborted (a FATAL line in its trace).
        /// </summary>
        protected int MonitorConfigurator(IAdxConfigurator pConfigurator)
        {
            List<string> lstSteps = new List<string>();
            bool bAborted = false;
            EventTraceWriteHandler traceWrited = (sender, e) =>
            {
                bAborted |= e.StrMessage.Contains(CST_FATAL_LEVEL);
                System.Console.WriteLine(e.StrMessage);
            };
            EventHandler progressChanged = (sender, e) =>
            {
                lock (lstSteps)
                {
                    WriteSteps(pConfigurator.XmlProgress, lstSteps);
                }
            };
            IMonitoredTrace trace = pConfigurator.ConfiguratorTrace;
            if (trace != null)
            {
                trace.TraceWrited += traceWrited;
            }
            pConfigurator.ProgressChanged += progressChanged;
            try
            {
                if (!pConfigurator.LaunchPreAction(new List<string>()))
                {
                    WriteErrorMessage("The checks before the configuration failed.");
                    return (int)EReturnStatus.ERET_SYSTEM_ERROR;
                }
                pConfigurator.LaunchConfigurator();
            }
            catch (Exception e)
            {
                log.Error("Configuration failed", e);
                WriteErrorMessage("The configuration failed: " + e.Message);
                return (int)EReturnStatus.ERET_SYSTEM_ERROR;
            }
            finally
            {
                if (trace != null)
                {
                    trace.TraceWrited -= traceWrited;
                }
                pConfigurator.ProgressChanged -= progressChanged;
            }

            string strStatus = bAborted ? "ko" : "ok";
            XmlNodeList lstStatus = pConfigurator.XmlProgress?.SelectNodes("/progress/step/status");
            if (lstStatus != null)
            {
                foreach (XmlNode node in lstStatus)
                {
                    string strStep = node.InnerText.Trim().ToLowerInvariant();
                    if (strStep == "warn" && strStatus == "ok")
                    {
                        strStatus = "warn";
                    }
                    else if (strStep != "ok" && strStep != "warn")
                    {
                        strStatus = "ko";
                    }
                }
            }
            return strStatus == "ok" ? ConfigStatusCST.CST_SUCCESS
                : strStatus == "warn" ? ConfigStatusCST.CST_WARNING : (int)EReturnStatus.ERET_SYSTEM_ERROR;
        }

        /// <summary>
        /// Runs the configurators one after the other (null ones are skipped), each when its status is asked for.
        /// </summary>
        protected IEnumerable<int> MonitorConfigurator(params IAdxConfigurator[] pConfigurators)
        {
            foreach (IAdxConfigurator configurator in pConfigurators)
            {
                if (configurator != null)
                {
                    yield return MonitorConfigurator(configurator);
                }
            }
        }

        // Prints the steps of the progress document whose task or status changed.
        private void WriteSteps(XmlDocument pxmlProgress, List<string> plstSteps)
        {
            XmlNodeList lstSteps = pxmlProgress?.SelectNodes("/progress/step");
            if (lstSteps == null)
            {
                return;
            }
            for (int i = 0; i < lstSteps.Count; i++)
            {
                string strStep = "[" + lstSteps[i]["status"]?.InnerText + "] " + lstSteps[i]["task"]?.InnerText;
                if (i < plstSteps.Count && plstSteps[i] == strStep)
                {
                    continue;
                }
                if (i < plstSteps.Count)
                {
                    plstSteps[i] = strStep;
                }
                else
                {
                    plstSteps.Add(strStep);
                }
                WriteInfoMessage("Step " + (i + 1) + "/" + lstSteps.Count + " " + strStep);
            }
        }

        private void WriteErrorMessage(string pstrMessage)
        {
            log.Error(pstrMessage);
            WriteConsole(pstrMessage, Trace.ForegroundColorError);
        }

        private static void WriteConsole(string pstrMessage, ConsoleColor pColor)
        {
            ConsoleColor previousColor = System.Console.ForegroundColor;
            System.Console.ForegroundColor = pColor;
            System.Console.WriteLine(pstrMessage);
            System.Console.ForegroundColor = previousColor;
        }

        // The switches of the command line with their value (null when none), in their order; ends the program on an unknown one.
        private List<KeyValuePair<PropertyInfo, string>> ReadCommandLine(string[] pArgs)
        {
            List<KeyValuePair<PropertyInfo, string>> lstSwitches = new List<KeyValuePair<PropertyInfo, string>>();
            foreach (string strArg in pArgs)
            {
                if (string.IsNullOrEmpty(strArg))
                {
                    continue;
                }
                string strName = strArg.Substring(1);
                string strValue = null;
                int nPos = strName.IndexOf(':');
                if (nPos >= 0)
                {
                    strValue = FormatArguments(strName.Substring(nPos + 1));
                    strName = strName.Substring(0, nPos);
                }
                if (strArg[0] != '-' && strArg[0] != '/')
                {
                    ExitWithMessage(CST_EXIT_BAD_COMMAND_LINE, "Unknown argument '" + strArg + "'" + GetHelpMessage());
                }
                if ((strValue == null && CST_CONFIG_SWITCHES.Contains(strName.ToLowerInvariant()))
                    || strName.Equals(CST_CONFIGHOME_SWITCH, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                PropertyInfo prop = FindSwitch(strName);
                if (prop == null)
                {
                    ExitWithMessage(CST_EXIT_BAD_COMMAND_LINE, "Unknown switch '" + strArg + "'" + GetHelpMessage());
                }
                lstSwitches.Add(new KeyValuePair<PropertyInfo, string>(prop, strValue));
            }
            return lstSwitches;
        }

        private PropertyInfo FindSwitch(string pstrName)
        {
            foreach (PropertyInfo prop in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                CommandLineSwitchAttribute attrSwitch = GetSwitch(prop);
                if (attrSwitch == null)
                {
                    continue;
                }
                CommandLineAliasAttribute attrAlias = (CommandLineAliasAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandLineAliasAttribute));
                if (attrSwitch.Name.Equals(pstrName, StringComparison.InvariantCultureIgnoreCase)
                    || (attrAlias != null && attrAlias.Alias.Equals(pstrName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return prop;
                }
            }
            return null;
        }

        private static CommandLineSwitchAttribute GetSwitch(PropertyInfo pProp)
        {
            return (CommandLineSwitchAttribute)Attribute.GetCustomAttribute(pProp, typeof(CommandLineSwitchAttribute));
        }

        // Sets the property of a switch: a bool switch is true when given, an int switch needs a number.
        private void AssignSwitch(PropertyInfo pProp, string pstrValue)
        {
            object value = pstrValue;
            if (pProp.PropertyType == typeof(bool))
            {
                value = true;
            }
            else if (pProp.PropertyType == typeof(int))
            {
                if (!int.TryParse(pstrValue, out int nValue))
                {
                    ExitWithMessage(CST_EXIT_BAD_COMMAND_LINE, "The switch -" + GetSwitch(pProp).Name + " needs a number: '" + pstrValue + "'");
                }
                value = nValue;
            }
            try
            {
                pProp.SetValue(this, value, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
