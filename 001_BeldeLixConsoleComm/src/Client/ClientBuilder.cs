using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Makes the clients of a host's admin server.
    /// </summary>
    public static class ClientBuilder
    {
        /// <summary>Admin session for an account.</summary>
        public static IAdxAdmin NewAdxAdmin(IServer pServer, Config pConfig)
        {
            return NewAdxAdmin(pServer.GetHostName(), pServer.GetPort(), pServer.GetUser(), pServer.GetPwd(), pConfig);
        }

        /// <summary>Admin session for a host, port and account.</summary>
        public static IAdxAdmin NewAdxAdmin(string pstrHost, string pstrPort, string pstrUser, string pstrPwd, Config pConfig)
        {
            return new AdxAdmin(pstrHost, pstrPort, pstrUser, pstrPwd, pConfig);
        }

        /// <summary>File and command client for an account.</summary>
        public static ISadFsq NewSadfsq(IServer pServer, Config pConfig)
        {
            return NewSadfsq(pServer.GetHostName(), pServer.GetPort(), pServer.GetUser(), pServer.GetPwd(), pConfig);
        }

        /// <summary>File and command client for a host, port and account.</summary>
        public static ISadFsq NewSadfsq(string pstrHost, string pstrPort, string pstrUser, string pstrPwd, Config pConfig)
        {
            return new AdxAdmin(pstrHost, pstrPort, pstrUser, pstrPwd, pConfig);
        }

        /// <summary>Environment client for a host and port (admin server or runtime engine).</summary>
        public static IAdxdWhat NewAdxdWhat(string pstrHost, string pstrPort, string pstrUser, string pstrPwd, Config pConfig)
        {
            return new AdxAdmin(pstrHost, pstrPort, pstrUser, pstrPwd, pConfig);
        }
    }
}
