using System;
using System.Collections.Generic;
using System.Net;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Account of one host: name, port, user, password and platform.
    /// </summary>
    public class Server : IServer
    {
        private static readonly Dictionary<string, string> _tblFullHostNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly string _strHost;
        private string _strPort;
        private string _strUser;
        private string _strPwd;

        /// <summary>
        /// Account of a host.
        /// </summary>
        public Server(string pstrHost, string pstrPort, string pstrUser, string pstrPwd)
        {
            _strHost = pstrHost;
            _strPort = pstrPort;
            _strUser = pstrUser;
            _strPwd = pstrPwd;
        }

        /// <summary>Platform of the host: UNIX, WIN32 or WIN64.</summary>
        public virtual string Platform { get; set; }

        /// <summary>Path separator of the host.</summary>
        public virtual string PfSeparator => Platform == ConfigCST.CST_UNIX ? ConfigCST.CST_UNIX_SEP : ConfigCST.CST_WIN32_SEP;

        /// <summary>Line break of the host.</summary>
        public virtual string PfBreakRow => Platform == ConfigCST.CST_UNIX ? Config.Lf : Config.CrLf;

        /// <summary>Host name.</summary>
        public string GetHostName() => _strHost;

        /// <summary>Port of the server.</summary>
        public string GetPort() => _strPort;

        /// <summary>Account user.</summary>
        public string GetUser() => _strUser;

        /// <summary>Account password as set (may be "CRYPT:...").</summary>
        public string GetPwd() => _strPwd;

        /// <summary>User the commands run as: the account user.</summary>
        public virtual string GetExecutionUser() => _strUser;

        /// <summary>Sets the port.</summary>
        public void SetPort(string pstrPort) => _strPort = pstrPort;

        /// <summary>Sets the user.</summary>
        public void SetUser(string pstrUser) => _strUser = pstrUser;

        /// <summary>Sets the password (plain or "CRYPT:...").</summary>
        public void SetPwd(string pstrPwd) => _strPwd = pstrPwd;

        /// <summary>
        /// Full name of a host from DNS; the name itself when DNS does not know it.
        /// </summary>
        public static string GetFullHostName(string pstrHost, Config pConfig)
        {
            lock (_tblFullHostNames)
            {
                if (pstrHost != null && _tblFullHostNames.TryGetValue(pstrHost, out string strFullName))
                {
                    return strFullName;
                }
            }
            string strResult = pstrHost;
            try
            {
                strResult = Dns.GetHostEntry(pstrHost).HostName;
            }
            catch (Exception e)
            {
                pConfig?.MODULETRACE?.Debug("GetFullHostName(" + pstrHost + "): " + e.Message);
                return pstrHost;
            }
            lock (_tblFullHostNames)
            {
                _tblFullHostNames[pstrHost] = strResult;
            }
            return strResult;
        }
    }
}
