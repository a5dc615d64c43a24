using System;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Asks a host (admin server or runtime engine) for an environment value.
    /// </summary>
    public interface IAdxdWhat : IServer, IDisposable
    {
        /// <summary>Value of an environment variable on the host, or an ERR_ code.</summary>
        string AskWhat(string pstrName);
    }
}
