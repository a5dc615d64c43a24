using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Admin sessions of a solution's hosts, and the components installed there.
    /// </summary>
    public class AdxAdminHelper
    {
        private readonly string _strRuntimeHost;
        private readonly Config _cfgConfig;
        private readonly Dictionary<string, IAdxAdmin> _tblAdmins = new Dictionary<string, IAdxAdmin>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CAdxInstall> _tblInstalls = new Dictionary<string, CAdxInstall>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Helper for a solution and its selected runtime (a &lt;module&gt; document; the solution's
        /// server when it is null or names no host).
        /// </summary>
        public AdxAdminHelper(IAdxSolution padxSolution, XmlDocument pxmlRuntime, Config pcfgConfig)
        {
            _strRuntimeHost = pxmlRuntime?.SelectSingleNode("/module/component.runtime.servername")?.InnerText;
            if (string.IsNullOrEmpty(_strRuntimeHost))
            {
                _strRuntimeHost = padxSolution?.Server;
            }
            _cfgConfig = pcfgConfig;
        }

        /// <summary>
        /// Connected admin session of the runtime's host; null when it cannot connect.
        /// </summary>
        public IAdxAdmin GetAdxAdmAdxInstall() => GetAdxAdmin(_strRuntimeHost);

        /// <summary>
        /// The entry of the host's installation (the component's host, else the runtime's) with the
        /// component's name, family and type; null when there is none.
        /// </summary>
        public IAdxComponent GetAdxInstallComponent(IAdxComponent pComponent)
        {
            if (pComponent == null)
            {
                return null;
            }
            string strHost = string.IsNullOrEmpty(pComponent.ServerName) ? _strRuntimeHost : pComponent.ServerName;
            if (strHost == null)
            {
                return null;
            }
            if (!_tblInstalls.TryGetValue(strHost, out CAdxInstall install))
            {
                IAdxAdmin admin = GetAdxAdmin(strHost);
                if (admin == null || admin.GetAdxInstall(out install) != AdxServer.CST_RESPONSE_OK)
                {
                    return null;
                }
                _tblInstalls[strHost] = install;
            }
            return install.Components.FirstOrDefault(c => SameText(c.Name, pComponent.Name) && SameText(c.Family, pComponent.Family) && SameText(c.Type, pComponent.Type));
        }

        private static bool SameText(string pstrA, string pstrB) => string.Equals(pstrA, pstrB, StringComparison.OrdinalIgnoreCase);

        private IAdxAdmin GetAdxAdmin(string pstrHost)
        {
            if (pstrHost == null)
            {
                return null;
            }
            if (!_tblAdmins.TryGetValue(pstrHost, out IAdxAdmin admin))
            {
                admin = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(pstrHost, _cfgConfig), _cfgConfig);
                string strStatus = admin.Connect();
                if (strStatus != AdxServer.CST_RESPONSE_OK)
                {
                    _cfgConfig?.MODULETRACE?.Error("AdxAdmin " + pstrHost + ":" + admin.GetPort() + " connection: " + strStatus);
                    return null;
                }
                _tblAdmins[pstrHost] = admin;
            }
            return admin;
        }
    }
}
