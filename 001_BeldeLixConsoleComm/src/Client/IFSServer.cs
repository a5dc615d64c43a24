namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// A server holding a file system that the console connects to.
    /// </summary>
    public interface IFSServer : IServer
    {
        /// <summary>Temporary folder of the server.</summary>
        string AdxDirTmp { get; }

        /// <summary>Home folder of the admin server.</summary>
        string AdxAdminHomeDir { get; }

        /// <summary>Logs in; returns "OK" or an ERR_ code.</summary>
        string Connect();

        /// <summary>True once logged in.</summary>
        bool IsServerConnected();

        /// <summary>Ends the session.</summary>
        void Close();
    }
}
