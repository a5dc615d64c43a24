namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Account and platform of one host.
    /// </summary>
    public interface IServer
    {
        /// <summary>Platform of the host: UNIX, WIN32 or WIN64.</summary>
        string Platform { get; set; }

        /// <summary>Path separator of the host.</summary>
        string PfSeparator { get; }

        /// <summary>Line break of the host.</summary>
        string PfBreakRow { get; }

        /// <summary>Host name.</summary>
        string GetHostName();

        /// <summary>Port of the server.</summary>
        string GetPort();

        /// <summary>Account user.</summary>
        string GetUser();

        /// <summary>Account password (may be "CRYPT:...").</summary>
        string GetPwd();

        /// <summary>User the commands run as on the host.</summary>
        string GetExecutionUser();

        /// <summary>Sets the port.</summary>
        void SetPort(string pstrPort);

        /// <summary>Sets the user.</summary>
        void SetUser(string pstrUser);

        /// <summary>Sets the password (plain or "CRYPT:...").</summary>
        void SetPwd(string pstrPwd);
    }
}
