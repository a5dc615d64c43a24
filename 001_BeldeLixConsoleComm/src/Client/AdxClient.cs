using System;
using System.Collections;
using System.Linq;
using BeldeLix.Console.Resources.Configuration;
using Newtonsoft.Json.Linq;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Session with the runtime engine of a host, on a folder: calls its programs.
    /// </summary>
    public class AdxClient : IDisposable
    {
        private readonly string _strFolder;
        private readonly string _strUser;
        private readonly string _strPwd;
        private readonly string _strLang;
        private readonly IServer _server;
        private readonly Config _cfgConfig;
        private int _nReplyTimeout;
        private bool _bConnected;

        /// <summary>
        /// Session on a folder with a runtime account; the server's port is the engine's.
        /// </summary>
        public AdxClient(string pstrFolder, string pstrUser, string pstrPwd, string pstrLang, IServer pServer, Config pConfig)
        {
            _strFolder = pstrFolder;
            _strUser = pstrUser;
            _strPwd = pstrPwd;
            _strLang = pstrLang;
            _server = pServer;
            _cfgConfig = pConfig;
            _nReplyTimeout = AdxAdmin.GetTimeout(ConfigCST.CST_MODULE_COMM_TIMEOUT_SHORT_KEY, CommCST.CST_DEFAULT_COMM_TIMEOUT);
        }

        /// <summary>When true, failures are not written to the module trace.</summary>
        public bool SilentMode { get; set; }

        /// <summary>Opens the session; returns "OK" or an error text.</summary>
        public string Connect()
        {
            string strStatus = Send(new JObject
            {
                ["op"] = "connect",
                ["folder"] = _strFolder,
                ["user"] = _strUser,
                ["pwd"] = AdxServer.DecryptPasswd(_strPwd),
                ["lang"] = _strLang
            }, out _);
            if (strStatus == "ERR_CONNECT")
            {
                strStatus += ": Can't open socket " + _server.GetHostName() + ":" + _server.GetPort();
            }
            _bConnected = strStatus == AdxServer.CST_RESPONSE_OK;
            return strStatus;
        }

        /// <summary>Replies wait the long timeout.</summary>
        public void SetLongTimeout() => _nReplyTimeout = AdxAdmin.GetTimeout(ConfigCST.CST_MODULE_COMM_TIMEOUT_LONG_KEY, CommCST.CST_DEFAULT_COMM_LONG_TIMEOUT);

        /// <summary>
        /// Calls a program with string parameters; its results replace the content of presults.
        /// </summary>
        public string SendCallRemote(string pstrProgram, ArrayList pParams, ref ArrayList presults)
        {
            string strStatus = _bConnected ? AdxServer.CST_RESPONSE_OK : Connect();
            if (strStatus != AdxServer.CST_RESPONSE_OK)
            {
                return strStatus;
            }
            strStatus = Send(new JObject
            {
                ["op"] = "call",
                ["program"] = pstrProgram,
                ["params"] = new JArray(pParams.Cast<object>().Select(p => p?.ToString()))
            }, out JObject reply);
            if (strStatus == AdxServer.CST_RESPONSE_OK)
            {
                presults.Clear();
                presults.AddRange(reply["results"].Select(r => (string)r).ToList());
            }
            return strStatus;
        }

        /// <summary>Ends the session.</summary>
        public void Dispose() => _bConnected = false;

        private string Send(JObject pRequest, out JObject pReply)
        {
            pReply = AdxAdmin.Exchange(_server.GetHostName(), _server.GetPort(), pRequest, _nReplyTimeout, _nReplyTimeout, 1 << 16);
            string strStatus = (string)pReply["status"];
            if (strStatus != AdxServer.CST_RESPONSE_OK && !SilentMode)
            {
                _cfgConfig?.MODULETRACE?.Error("Runtime " + _server.GetHostName() + ":" + _server.GetPort() + " " + pRequest["op"] + ": " + strStatus);
            }
            return strStatus;
        }
    }
}
