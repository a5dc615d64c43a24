using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Resources.Configuration;
using Newtonsoft.Json.Linq;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Session with the admin server of one host: commands, files, environment and the host's
    /// installation and solution lists. Each request is one line of JSON on a new TCP connection,
    /// answered by one line; the session logs in on first use.
    /// </summary>
    public class AdxAdmin : Server, IAdxAdmin, ISadFsq, IAdxdWhat
    {
        private const string CST_ERR_CONNECT = "ERR_CONNECT";
        private const string CST_ERR_TIMEOUT = "ERR_TIMEOUT";
        private const string CST_ERR_NO_REPLY = "ERR_NO_REPLY";
        private const string CST_ERR_FILE_NOT_FOUND = "ERR_FILE_NOT_FOUND";
        private const string CST_ERR_CANT_WRITE = "ERR_CANT_WRITE";
        private const int CST_BUFFER_LONG = 1 << 20;
        private const int CST_BUFFER_SHORT = 1 << 16;

        private readonly int _nShortTimeout;
        private int _nLongTimeout;
        private int _nReplyTimeout;
        private int _nBufferSize = CST_BUFFER_SHORT;
        private bool _bConnected;
        private string _strSep;
        private string _strBr;
        private string _strHome;
        private string _strTmp;
        private string _strExecUser;

        /// <summary>
        /// Session with the admin server at a host and port, under an account.
        /// </summary>
        public AdxAdmin(string pstrHost, string pstrPort, string pstrUser, string pstrPwd, Config pConfig)
            : base(pstrHost, string.IsNullOrEmpty(pstrPort) ? CommCST.CST_DEFAULT_ADXD_PORT : pstrPort, pstrUser, pstrPwd)
        {
            ConfigContext = pConfig;
            _nShortTimeout = GetTimeout(ConfigCST.CST_MODULE_COMM_TIMEOUT_SHORT_KEY, CommCST.CST_DEFAULT_COMM_TIMEOUT);
            _nLongTimeout = GetTimeout(ConfigCST.CST_MODULE_COMM_TIMEOUT_LONG_KEY, CommCST.CST_DEFAULT_COMM_LONG_TIMEOUT);
            _nReplyTimeout = _nShortTimeout;
            LogCommandDebug = true;
        }

        /// <summary>Configuration of the client.</summary>
        public Config ConfigContext { get; }

        /// <summary>Logs the commands in debug mode when true.</summary>
        public bool LogCommandDebug { get; set; }

        /// <summary>Path of the PowerShell Core program ("pwsh" when not set).</summary>
        public string PowerShellCorePath { get; set; }

        /// <summary>Version of PowerShell Core found on the host.</summary>
        public string PowerShellCoreVersion { get; set; }

        /// <summary>File transfer and commands on the host: this session.</summary>
        public ISadFsq AdxSadfsqCli => this;

        /// <summary>Environment queries on the host: this session.</summary>
        public IAdxdWhat AdxdWhatCli => this;

        /// <summary>Platform of the host (from the login).</summary>
        public override string Platform
        {
            get
            {
                if (base.Platform == null)
                {
                    Connect();
                }
                return base.Platform;
            }
            set => base.Platform = value;
        }

        /// <summary>Path separator of the host (from the login).</summary>
        public override string PfSeparator
        {
            get
            {
                EnsureConnected();
                return _strSep;
            }
        }

        /// <summary>Line break of the host (from the login).</summary>
        public override string PfBreakRow
        {
            get
            {
                EnsureConnected();
                return _strBr;
            }
        }

        /// <summary>Temporary folder of the host.</summary>
        public string AdxDirTmp
        {
            get
            {
                EnsureConnected();
                return _strTmp;
            }
        }

        /// <summary>Home folder of the admin server.</summary>
        public string AdxAdminHomeDir
        {
            get
            {
                EnsureConnected();
                return _strHome;
            }
        }

        /// <summary>User the admin server runs the commands as.</summary>
        public override string GetExecutionUser()
        {
            EnsureConnected();
            return _strExecUser;
        }

        /// <summary>
        /// Logs in and reads the host facts; returns "OK" or an ERR_ code (ERR_NO_ACCESS for a wrong account).
        /// </summary>
        public string Connect()
        {
            JObject reply = Request(new JObject { ["op"] = "hello" });
            string strStatus = (string)reply["status"];
            _bConnected = strStatus == AdxServer.CST_RESPONSE_OK;
            if (_bConnected)
            {
                base.Platform = (string)reply["platform"];
                _strSep = (string)reply["sep"];
                _strBr = (string)reply["br"];
                _strHome = (string)reply["home"];
                _strTmp = (string)reply["tmp"];
                _strExecUser = (string)reply["execuser"];
            }
            else
            {
                ConfigContext?.MODULETRACE?.Debug("AdxAdmin " + GetHostName() + ":" + GetPort() + " connection: " + strStatus);
            }
            return strStatus;
        }

        /// <summary>True once logged in.</summary>
        public bool IsServerConnected() => _bConnected;

        /// <summary>Ends the session.</summary>
        public void Close() => _bConnected = false;

        /// <summary>Ends the session.</summary>
        public void Dispose() => Close();

        /// <summary>
        /// Value of an environment variable on the host, or an ERR_ code. Also answers on the runtime
        /// engine's port, which needs no login: the platform is then told by the value's form.
        /// </summary>
        public string AskWhat(string pstrName)
        {
            JObject reply = Exchange(GetHostName(), GetPort(), new JObject
            {
                ["op"] = "getenv",
                ["name"] = pstrName,
                ["user"] = GetUser(),
                ["pwd"] = AdxServer.DecryptPasswd(GetPwd())
            }, _nReplyTimeout, _nShortTimeout, _nBufferSize);
            string strStatus = (string)reply["status"];
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            string strValue = (string)reply["value"];
            if (base.Platform == null && !string.IsNullOrEmpty(strValue))
            {
                base.Platform = strValue.StartsWith("/") ? ConfigCST.CST_UNIX : ConfigCST.CST_WIN64;
            }
            return strValue;
        }

        /// <summary>Runs a script text with the host's shell.</summary>
        public string RunCmd(string pstrCmd, out string pstrStdOut, out string pstrStdErr)
        {
            return Run(new JObject { ["cmd"] = pstrCmd }, out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a command with the Windows shell of the host.</summary>
        public string RunDosCmd(string pstrCmd, out string pstrStdOut, out string pstrStdErr)
        {
            return RunCmd(pstrCmd, out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a command with the UNIX shell of the host, through sudo when asked.</summary>
        public string RunUnixCmd(string pstrCmd, bool pbAsSudo, out string pstrStdOut, out string pstrStdErr)
        {
            return RunCmd(pbAsSudo ? Sudo(pstrCmd) : pstrCmd, out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a script file of the host.</summary>
        public string RunScriptFile(string pstrScript, out string pstrStdOut, out string pstrStdErr)
        {
            return Run(new JObject { ["file"] = pstrScript, ["args"] = string.Empty }, out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a Windows PowerShell script file.</summary>
        public string RunPsScriptFile(string pstrScript, string pstrArgs, out string pstrStdOut, out string pstrStdErr)
        {
            return RunCmd("powershell -ExecutionPolicy Bypass -File \"" + pstrScript + "\" " + pstrArgs, out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a PowerShell Core script file.</summary>
        public string RunPsCoreScriptFile(string pstrScript, string pstrArgs, out string pstrStdOut, out string pstrStdErr)
        {
            return RunCmd(PwshFile(pstrScript, pstrArgs), out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a PowerShell Core script file, through sudo when asked.</summary>
        public string RunPsCoreScriptFile(string pstrScript, bool pbAsSudo, string pstrArgs, ref string pstrStdOut, ref string pstrStdErr)
        {
            return RunUnixCmd(PwshFile(pstrScript, pstrArgs), pbAsSudo, out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a PowerShell Core script file after a command (e.g. loading a profile).</summary>
        public string RunPsCoreScriptFile(string pstrScript, string pstrArgs, string pstrPreCommand, out string pstrStdOut, out string pstrStdErr)
        {
            return RunCmd(pstrPreCommand + PfBreakRow + PwshFile(pstrScript, pstrArgs), out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a PowerShell Core command.</summary>
        public string RunPsCoreCommand(string pstrCmd, out string pstrStdOut, out string pstrStdErr)
        {
            return RunCmd("\"" + (PowerShellCorePath ?? "pwsh") + "\" -Command \"" + pstrCmd + "\"", out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Runs a Windows PowerShell command.</summary>
        public string RunPsScriptCommand(string pstrCmd, out string pstrStdOut, out string pstrStdErr)
        {
            return RunCmd("powershell -ExecutionPolicy Bypass -Command \"" + pstrCmd + "\"", out pstrStdOut, out pstrStdErr);
        }

        /// <summary>Reads a remote file.</summary>
        public string GetFile(string pstrRemote, out byte[] pContent)
        {
            JObject reply = Request(new JObject { ["op"] = "get", ["path"] = pstrRemote });
            string strData = (string)reply["data"];
            pContent = strData == null ? null : Convert.FromBase64String(strData);
            return (string)reply["status"];
        }

        /// <summary>Downloads a remote file to a local file.</summary>
        public string GetFile(string pstrRemote, string pstrLocal)
        {
            string strStatus = GetFile(pstrRemote, out byte[] content);
            if (strStatus == AdxServer.CST_RESPONSE_OK)
            {
                File.WriteAllBytes(pstrLocal, content);
            }
            return strStatus;
        }

        /// <summary>Reads a remote text file (UTF-8, or the encoding of its byte order mark).</summary>
        public string ReadFile(string pstrRemote, out string pstrText)
        {
            return ReadFile(pstrRemote, out pstrText, AdxServer.ENCODING_UTF_8);
        }

        /// <summary>Reads a remote text file in an encoding.</summary>
        public string ReadFile(string pstrRemote, out string pstrText, string pstrEncoding)
        {
            string strStatus = GetFile(pstrRemote, out byte[] content);
            pstrText = null;
            if (strStatus == AdxServer.CST_RESPONSE_OK)
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(content), Encoding.GetEncoding(pstrEncoding), true))
                {
                    pstrText = reader.ReadToEnd();
                }
            }
            return strStatus;
        }

        /// <summary>Writes a remote text file in UTF-8 without BOM.</summary>
        public string PutFile(string pstrRemote, string pstrContent)
        {
            return PutBytes(pstrRemote, new UTF8Encoding(false).GetBytes(pstrContent));
        }

        /// <summary>Writes a remote text file in an encoding.</summary>
        public string PutFile(string pstrRemote, string pstrContent, string pstrEncoding)
        {
            return PutBytes(pstrRemote, Encoding.GetEncoding(pstrEncoding).GetBytes(pstrContent));
        }

        /// <summary>Uploads a local file.</summary>
        public string CopyFile(string pstrLocal, string pstrRemote)
        {
            return File.Exists(pstrLocal) ? PutBytes(pstrRemote, File.ReadAllBytes(pstrLocal)) : CST_ERR_FILE_NOT_FOUND;
        }

        /// <summary>
        /// Uploads a local file; as super user, it goes to the temporary folder and is copied
        /// into place through sudo.
        /// </summary>
        public string CopyFile(string pstrLocal, string pstrRemote, bool pbAsSudo)
        {
            if (!pbAsSudo)
            {
                return CopyFile(pstrLocal, pstrRemote);
            }
            string strTmp = AdxDirTmp + PfSeparator + Path.GetFileName(pstrLocal) + "." + Guid.NewGuid().ToString("N");
            string strStatus = CopyFile(pstrLocal, strTmp);
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            strStatus = RunUnixCmd("cp \"" + strTmp + "\" \"" + pstrRemote + "\"; rm -f \"" + strTmp + "\"", true, out _, out string strErr);
            return strStatus == AdxServer.CST_RESPONSE_OK && !string.IsNullOrEmpty(strErr) ? CST_ERR_CANT_WRITE : strStatus;
        }

        /// <summary>Uploads a local file, then deletes it.</summary>
        public string MoveFile(string pstrLocal, string pstrRemote)
        {
            string strStatus = CopyFile(pstrLocal, pstrRemote);
            if (strStatus == AdxServer.CST_RESPONSE_OK)
            {
                File.Delete(pstrLocal);
            }
            return strStatus;
        }

        /// <summary>Deletes a remote file.</summary>
        public string DelFile(string pstrRemote)
        {
            return (string)Request(new JObject { ["op"] = "del", ["path"] = pstrRemote })["status"];
        }

        /// <summary>Size of a remote file (0 for a folder).</summary>
        public string GetFileSize(string pstrRemote, out ulong pnSize)
        {
            JObject reply = Request(new JObject { ["op"] = "stat", ["path"] = pstrRemote });
            pnSize = (ulong?)reply["size"] ?? 0;
            return (string)reply["status"];
        }

        /// <summary>"OK" when the remote file or folder exists.</summary>
        public string IsFileExist(string pstrRemote) => GetFileSize(pstrRemote, out _);

        /// <summary>"OK" when the remote file or folder exists (Windows host).</summary>
        public string IsFileExistDos(string pstrRemote) => IsFileExist(pstrRemote);

        /// <summary>"OK" when the remote file or folder exists (UNIX host).</summary>
        public string IsFileExistUnix(string pstrRemote) => IsFileExist(pstrRemote);

        /// <summary>"OK" when the remote file or folder exists (PowerShell path).</summary>
        public string IsFileExistPs1(string pstrRemote) => IsFileExist(pstrRemote);

        /// <summary>Replies wait the short timeout.</summary>
        public void SetDefaultTimeout() => _nReplyTimeout = _nShortTimeout;

        /// <summary>Replies wait the long timeout.</summary>
        public void SetLongTimeout() => _nReplyTimeout = _nLongTimeout;

        /// <summary>Sets the long timeout (ms), and replies wait it.</summary>
        public void SetLongTimeout(int pnTimeout) => _nReplyTimeout = _nLongTimeout = pnTimeout;

        /// <summary>Long timeout (ms).</summary>
        public int GetLongTimeout() => _nLongTimeout;

        /// <summary>Current reply timeout (ms).</summary>
        public int GetReplyTimeout() => _nReplyTimeout;

        /// <summary>Timeout of opening a connection (ms): the short timeout.</summary>
        public int GetSequenceTimeout() => _nShortTimeout;

        /// <summary>Large socket buffers, for big transfers.</summary>
        public void SetBufferSizeLong() => _nBufferSize = CST_BUFFER_LONG;

        /// <summary>Small socket buffers.</summary>
        public void SetBufferSizeShort() => _nBufferSize = CST_BUFFER_SHORT;

        /// <summary>Reads the components installed on the host; ServerName defaults to this host.</summary>
        public string GetAdxInstall(out CAdxInstall pInstall)
        {
            pInstall = null;
            string strStatus = ReadXml("adxinstalls.xml", out XmlDocument xmlInstall);
            if (strStatus == CST_ERR_FILE_NOT_FOUND)
            {
                return "ERR_FILE_ADXINSTALLS_NOT_FOUND";
            }
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            pInstall = new CAdxInstall(ConfigContext);
            pInstall.FromXml(xmlInstall);
            foreach (IAdxComponent component in pInstall.Components)
            {
                if (string.IsNullOrEmpty(component.ServerName))
                {
                    component.ServerName = GetHostName();
                }
            }
            return strStatus;
        }

        /// <summary>Writes the components installed on the host.</summary>
        public string SetAdxInstall(CAdxInstall pInstall) => WriteXml("adxinstalls.xml", pInstall.ToXml());

        /// <summary>Reads the solutions registered on the host; none when the list file is missing.</summary>
        public string GetListSolutions(out CAdxSolutionList pList)
        {
            pList = new CAdxSolutionList(ConfigContext);
            string strStatus = ReadXml("ListSolutions.xml", out XmlDocument xmlList);
            if (strStatus == AdxServer.CST_RESPONSE_OK)
            {
                pList.FromXml(xmlList);
            }
            return strStatus == CST_ERR_FILE_NOT_FOUND ? AdxServer.CST_RESPONSE_OK : strStatus;
        }

        /// <summary>Writes the solutions registered on the host.</summary>
        public string SetSaveListSolutions(CAdxSolutionList pList) => WriteXml("ListSolutions.xml", pList.ToXml());

        private string EnsureConnected() => _bConnected ? AdxServer.CST_RESPONSE_OK : Connect();

        private string PwshFile(string pstrScript, string pstrArgs)
        {
            return "\"" + (PowerShellCorePath ?? "pwsh") + "\" -File \"" + pstrScript + "\" " + pstrArgs;
        }

        private string Sudo(string pstrCmd)
        {
            return GetExecutionUser() == "root" ? pstrCmd : "sudo -n sh -c '" + pstrCmd.Replace("'", "'\\''") + "'";
        }

        private string Run(JObject pRequest, out string pstrStdOut, out string pstrStdErr)
        {
            if (LogCommandDebug && Config.GDEBUG)
            {
                ConfigContext?.MODULETRACE?.Debug(GetHostName() + ": " + (pRequest["cmd"] ?? pRequest["file"]));
            }
            pRequest["op"] = "exec";
            pRequest["timeout"] = _nReplyTimeout;
            JObject reply = Request(pRequest);
            pstrStdOut = (string)reply["stdout"] ?? string.Empty;
            pstrStdErr = (string)reply["stderr"] ?? string.Empty;
            return (string)reply["status"];
        }

        private string PutBytes(string pstrRemote, byte[] pData)
        {
            return (string)Request(new JObject { ["op"] = "put", ["path"] = pstrRemote, ["data"] = Convert.ToBase64String(pData) })["status"];
        }

        private string InstFile(string pstrName) => AdxAdminHomeDir + PfSeparator + "inst" + PfSeparator + pstrName;

        private string ReadXml(string pstrName, out XmlDocument pXml)
        {
            pXml = null;
            string strStatus = EnsureConnected();
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            strStatus = GetFile(InstFile(pstrName), out byte[] content);
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            pXml = new XmlDocument();
            pXml.Load(new MemoryStream(content));
            return strStatus;
        }

        private string WriteXml(string pstrName, XmlDocument pXml)
        {
            string strStatus = EnsureConnected();
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                pXml.Save(writer);
            }
            return PutBytes(InstFile(pstrName), stream.ToArray());
        }

        /// <summary>
        /// A timeout (ms) of the global configuration, or its default.
        /// </summary>
        internal static int GetTimeout(string pstrKey, int pnDefault)
        {
            Config global = Config.GetConfig();
            return int.TryParse(global.GetValue(global.GetModuleParameter(pstrKey)), out int nTimeout) ? nTimeout : pnDefault;
        }

        /// <summary>
        /// A request to the admin server with the account, after logging in when not yet done.
        /// </summary>
        private JObject Request(JObject pRequest)
        {
            if (!_bConnected && (string)pRequest["op"] != "hello")
            {
                string strStatus = Connect();
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    return new JObject { ["status"] = strStatus };
                }
            }
            pRequest["user"] = GetUser();
            pRequest["pwd"] = AdxServer.DecryptPasswd(GetPwd());
            // A command may run up to its timeout: the reply is awaited a little longer.
            int nWait = pRequest["timeout"] == null ? _nReplyTimeout : _nReplyTimeout + 10000;
            return Exchange(GetHostName(), GetPort(), pRequest, nWait, _nShortTimeout, _nBufferSize);
        }

        /// <summary>
        /// Sends one JSON line on a new connection and reads the one-line reply. Failures come back
        /// as a reply whose status is ERR_CONNECT, ERR_TIMEOUT or ERR_NO_REPLY.
        /// </summary>
        internal static JObject Exchange(string pstrHost, string pstrPort, JObject pRequest, int pnReplyTimeout, int pnConnectTimeout, int pnBufferSize)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    if (!client.ConnectAsync(pstrHost, int.Parse(pstrPort)).Wait(pnConnectTimeout))
                    {
                        return new JObject { ["status"] = CST_ERR_CONNECT };
                    }
                }
                catch (Exception)
                {
                    return new JObject { ["status"] = CST_ERR_CONNECT };
                }
                client.ReceiveTimeout = pnReplyTimeout;
                client.SendTimeout = pnReplyTimeout;
                client.ReceiveBufferSize = pnBufferSize;
                client.SendBufferSize = pnBufferSize;
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] request = new UTF8Encoding(false).GetBytes(pRequest.ToString(Newtonsoft.Json.Formatting.None) + "\n");
                    stream.Write(request, 0, request.Length);
                    string strReply = new StreamReader(stream, new UTF8Encoding(false)).ReadLine();
                    return strReply == null ? new JObject { ["status"] = CST_ERR_NO_REPLY } : JObject.Parse(strReply);
                }
                catch (IOException e)
                {
                    bool bTimeout = (e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut;
                    return new JObject { ["status"] = bTimeout ? CST_ERR_TIMEOUT : CST_ERR_NO_REPLY };
                }
            }
        }
    }
}
