// Stand-in for the admin server of a host and for the runtime engine: the entry point that reads
// the command-line options, starts the two listeners on 127.0.0.1 and serves until killed. Not the real server.
using System;
using System.Threading;

namespace BeldeLix.Console.Stubs
{
    /// <summary>
    /// Entry point of the stand-in admin server.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the stand-in: --home dir [--port 1895] [--runtime-port 1801] [--user Administrator] [--password admin].
        /// </summary>
        public static int Main(string[] pArgs)
        {
            string strHome = null;
            int nPort = 1895;
            int nRuntimePort = 1801;
            string strUser = "Administrator";
            string strPassword = "admin";
            for (int i = 0; i + 1 < pArgs.Length; i += 2)
            {
                switch (pArgs[i])
                {
                    case "--home": strHome = pArgs[i + 1]; break;
                    case "--port": nPort = int.Parse(pArgs[i + 1]); break;
                    case "--runtime-port": nRuntimePort = int.Parse(pArgs[i + 1]); break;
                    case "--user": strUser = pArgs[i + 1]; break;
                    case "--password": strPassword = pArgs[i + 1]; break;
                    default:
                        System.Console.Error.WriteLine("unknown option " + pArgs[i]);
                        return 2;
                }
            }
            if (strHome == null || pArgs.Length % 2 != 0)
            {
                System.Console.Error.WriteLine("usage: AdminServer.exe --home <dir> [--port 1895] [--runtime-port 1801] [--user Administrator] [--password <pwd>]");
                return 2;
            }
            AdminServer server = AdminServer.Start(strHome, nPort, nRuntimePort, strUser, strPassword);
            System.Console.WriteLine("AdminServer listening on 127.0.0.1:" + server.Port + " (runtime " + server.RuntimePort + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
