using System;
using System.Collections.Generic;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Admin server accounts per host: registered ones (e.g. from the command line), else the
    /// port and user of the configuration.
    /// </summary>
    public static class ServerProvider
    {
        private static readonly Dictionary<string, Server> _tblServers = new Dictionary<string, Server>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A copy of the account of a host. Port and user come from config.&lt;host&gt;.adxd.port/user,
        /// else from the global configuration, else from the defaults.
        /// </summary>
        public static IServer GetServer(string pstrHost, Config pConfig)
        {
            lock (_tblServers)
            {
                if (pstrHost != null && _tblServers.TryGetValue(pstrHost, out Server server))
                {
                    return new Server(pstrHost, server.GetPort(), server.GetUser(), server.GetPwd());
                }
            }
            return new Server(pstrHost,
                GetSetting(pConfig, CommCST.CST_MODULE_ADXD_PORT, pstrHost, ConfigCST.CST_MODULE_ADXD_PORT, CommCST.CST_DEFAULT_ADXD_PORT),
                GetSetting(pConfig, CommCST.CST_MODULE_ADXD_USER, pstrHost, ConfigCST.CST_MODULE_ADXD_USER, CommCST.CST_DEFAULT_ADXD_USER),
                null);
        }

        /// <summary>
        /// Registers the account of a host (an empty port or user is taken as in GetServer); returns a copy of it.
        /// </summary>
        public static IServer SetServer(string pstrHost, string pstrUser, string pstrPwd, string pstrPort, Config pConfig)
        {
            IServer defaults = GetServer(pstrHost, pConfig);
            lock (_tblServers)
            {
                _tblServers[pstrHost] = new Server(pstrHost, string.IsNullOrEmpty(pstrPort) ? defaults.GetPort() : pstrPort,
                    string.IsNullOrEmpty(pstrUser) ? defaults.GetUser() : pstrUser, pstrPwd);
            }
            return GetServer(pstrHost, pConfig);
        }

        /// <summary>Names of the hosts whose accounts were registered in this session.</summary>
        public static List<string> GetCachedServerNameList(Config pConfig)
        {
            lock (_tblServers)
            {
                return new List<string>(_tblServers.Keys);
            }
        }

        private static string GetSetting(Config pConfig, string pstrHostKey, string pstrHost, string pstrGlobalKey, string pstrDefault)
        {
            string strValue = pConfig?.GetValue(string.Format(pstrHostKey, pstrHost));
            if (string.IsNullOrEmpty(strValue))
            {
                Config global = Config.GetConfig();
                strValue = global.GetValue(global.GetModuleParameter(pstrGlobalKey));
            }
            return string.IsNullOrEmpty(strValue) ? pstrDefault : strValue;
        }
    }
}
