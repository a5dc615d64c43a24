// Stand-in for the admin server of a host and for the runtime engine: it listens on 127.0.0.1,
// works on real paths of this machine, runs commands with /bin/sh and answers the wire protocol
// of the console's client (one JSON line in, one JSON line out); the engine logs the calls, and a
// folder's initialization adds the folder to the application's FOLDERS.xml. Not the real server.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldeLix.Console.Stubs
{
    /// <summary>
    /// Stand-in admin server (login, host facts, files, commands, environment) and runtime engine (getenv, connect, call).
    /// </summary>
    public class AdminServer
    {
        private readonly string m_strHome;
        private readonly string m_strUser;
        private readonly string m_strPassword;
        private readonly TcpListener m_adminListener;
        private readonly TcpListener m_runtimeListener;
        private volatile bool m_bStopped;
        private int m_nCallCount;
        private volatile string m_strSessionFolder;

        [DllImport("libc")]
        private static extern int kill(int pnPid, int pnSignal);

        private AdminServer(string pstrHome, int pnPort, int pnRuntimePort, string pstrUser, string pstrPassword)
        {
            m_strHome = Path.GetFullPath(pstrHome);
            m_strUser = pstrUser;
            m_strPassword = pstrPassword;
            m_adminListener = new TcpListener(IPAddress.Loopback, pnPort);
            m_runtimeListener = new TcpListener(IPAddress.Loopback, pnRuntimePort);
        }

        /// <summary>
        /// Real port of the admin listener.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)m_adminListener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Real port of the runtime-engine listener.
        /// </summary>
        public int RuntimePort
        {
            get { return ((IPEndPoint)m_runtimeListener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Creates home/tmp and home/inst and starts both listeners (port 0 picks a free port).
        /// </summary>
        public static AdminServer Start(string pstrHome, int pnPort, int pnRuntimePort, string pstrUser, string pstrPassword)
        {
            AdminServer server = new AdminServer(pstrHome, pnPort, pnRuntimePort, pstrUser, pstrPassword);
            Directory.CreateDirectory(Path.Combine(server.m_strHome, "tmp"));
            Directory.CreateDirectory(Path.Combine(server.m_strHome, "inst"));
            server.Listen(server.m_adminListener, server.HandleAdmin);
            server.Listen(server.m_runtimeListener, server.HandleRuntime);
            return server;
        }

        /// <summary>
        /// Stops both listeners.
        /// </summary>
        public void Stop()
        {
            m_bStopped = true;
            m_adminListener.Stop();
            m_runtimeListener.Stop();
        }

        private void Listen(TcpListener pListener, Func<JObject, JObject> pHandler)
        {
            pListener.Start();
            Thread thread = new Thread(() =>
            {
                while (!m_bStopped)
                {
                    TcpClient client;
                    try
                    {
                        client = pListener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        if (m_bStopped)
                        {
                            return;
                        }
                        throw;
                    }
                    Thread worker = new Thread(() => Serve(client, pHandler));
                    worker.IsBackground = true;
                    worker.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        // Reads one JSON line, writes one JSON line, closes.
        private void Serve(TcpClient pClient, Func<JObject, JObject> pHandler)
        {
            using (pClient)
            {
                NetworkStream stream = pClient.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                string strLine = reader.ReadLine();
                if (strLine == null)
                {
                    return;
                }
                JObject reply;
                try
                {
                    reply = pHandler(JObject.Parse(strLine));
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("AdminServer error: " + e.Message);
                    reply = new JObject { ["status"] = "ERR_SERVER", ["stderr"] = e.Message };
                }
                byte[] bytes = new UTF8Encoding(false).GetBytes(reply.ToString(Formatting.None) + "\n");
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
        }

        private JObject HandleAdmin(JObject pRequest)
        {
            if ((string)pRequest["user"] != m_strUser || (string)pRequest["pwd"] != m_strPassword)
            {
                return Status("ERR_NO_ACCESS");
            }
            string strOp = (string)pRequest["op"];
            switch (strOp)
            {
                case "hello":
                    return new JObject
                    {
                        ["status"] = "OK",
                        ["platform"] = "UNIX",
                        ["sep"] = "/",
                        ["br"] = "\n",
                        ["home"] = m_strHome,
                        ["tmp"] = Path.Combine(m_strHome, "tmp"),
                        ["execuser"] = Environment.UserName
                    };
                case "get":
                    {
                        string strPath = FullPath(pRequest);
                        if (!File.Exists(strPath))
                        {
                            return Status("ERR_FILE_NOT_FOUND");
                        }
                        JObject reply = Status("OK");
                        reply["data"] = Convert.ToBase64String(File.ReadAllBytes(strPath));
                        return reply;
                    }
                case "put":
                    {
                        string strPath = FullPath(pRequest);
                        try
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                            File.WriteAllBytes(strPath, Convert.FromBase64String((string)pRequest["data"]));
                        }
                        catch (Exception e)
                        {
                            JObject reply = Status("ERR_CANT_WRITE");
                            reply["stderr"] = e.Message;
                            return reply;
                        }
                        return Status("OK");
                    }
                case "del":
                    {
                        string strPath = FullPath(pRequest);
                        if (File.Exists(strPath))
                        {
                            File.Delete(strPath);
                        }
                        else if (Directory.Exists(strPath))
                        {
                            Directory.Delete(strPath, true);
                        }
                        else
                        {
                            return Status("ERR_FILE_NOT_FOUND");
                        }
                        return Status("OK");
                    }
                case "stat":
                    {
                        string strPath = FullPath(pRequest);
                        long nSize;
                        if (File.Exists(strPath))
                        {
                            nSize = new FileInfo(strPath).Length;
                        }
                        else if (Directory.Exists(strPath))
                        {
                            nSize = 0;
                        }
                        else
                        {
                            return Status("ERR_FILE_NOT_FOUND");
                        }
                        JObject reply = Status("OK");
                        reply["size"] = nSize;
                        return reply;
                    }
                case "exec":
                    return Exec(pRequest);
                case "getenv":
                    return GetEnv(pRequest);
                default:
                    throw new InvalidOperationException("unknown op " + strOp);
            }
        }

        private JObject HandleRuntime(JObject pRequest)
        {
            System.Console.WriteLine("runtime: " + pRequest.ToString(Formatting.None));
            string strOp = (string)pRequest["op"];
            switch (strOp)
            {
                case "getenv":
                    return GetEnv(pRequest);
                case "connect":
                    m_strSessionFolder = (string)pRequest["folder"];
                    return Status("OK");
                case "call":
                    {
                        string strProgram = (string)pRequest["program"];
                        string strLog = Path.Combine(m_strHome, "tmp",
                            "call_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Interlocked.Increment(ref m_nCallCount) + ".log");
                        StringBuilder sb = new StringBuilder();
                        sb.Append("call ").Append(strProgram).Append('\n');
                        JArray parameters = (JArray)pRequest["params"] ?? new JArray();
                        foreach (JToken param in parameters)
                        {
                            sb.Append("param ").Append((string)param).Append('\n');
                        }
                        string strResult = "1";
                        if ((strProgram == "AINSTCONS:INIT_CONSOLE" || strProgram == "INSTALL:AINSTALL") && parameters.Count > 0)
                        {
                            try
                            {
                                // An empty target folder is the folder of the session.
                                string strFolder = (string)parameters[0];
                                sb.Append(AddFolder(string.IsNullOrEmpty(strFolder) ? m_strSessionFolder : strFolder)).Append('\n');
                            }
                            catch (Exception e)
                            {
                                sb.Append("Error: ").Append(e.Message).Append('\n');
                                strResult = "0";
                            }
                        }
                        File.WriteAllText(strLog, sb.ToString());
                        JObject reply = Status("OK");
                        reply["results"] = new JArray(strProgram, strResult, strLog);
                        return reply;
                    }
                default:
                    throw new InvalidOperationException("unknown op " + strOp);
            }
        }

        // A folder's initialization declares it in the FOLDERS.xml of the application of the runtime served on this port:
        // adxinstalls.xml gives the runtime's path, its cfg/configRuntime.json the application volume A. The new entry
        // takes the details of the first folder, and as its mother (MOTH1) the first adxmother of its APL.ini, else that folder.
        private string AddFolder(string pstrFolder)
        {
            XDocument install = XDocument.Load(Path.Combine(m_strHome, "inst", "adxinstalls.xml"));
            string strRuntime = install.Descendants("module")
                .Where(m => (string)m.Attribute("family") == "RUNTIME" && (string)m.Element("runtime.adxd.adxport") == RuntimePort.ToString())
                .Select(m => (string)m.Element("component.runtime.path")).FirstOrDefault()
                ?? throw new InvalidOperationException("no runtime on port " + RuntimePort + " in adxinstalls.xml");
            JObject config = JObject.Parse(File.ReadAllText(Path.Combine(strRuntime, "cfg", "configRuntime.json")));
            string strVolume = (string)config["sandbox"]["directories"].First(d => (string)d["volume"] == "A")["path"];
            string strFolders = Path.Combine(strVolume, "FOLDERS.xml");
            XDocument folders = XDocument.Load(strFolders);
            XElement actual = folders.Root.Element("ACTUAL");
            if (actual.Elements("FOLDER").Any(f => (string)f.Attribute("ID") == pstrFolder))
            {
                return "folder " + pstrFolder + " already in " + strFolders;
            }
            XElement first = actual.Elements("FOLDER").First();
            string strApl = Path.Combine(strVolume, pstrFolder, "APL.ini");
            string strMother = (File.Exists(strApl) ? File.ReadLines(strApl) : Enumerable.Empty<string>())
                .Select(l => Regex.Match(l, "^adxmother\\(0\\)\\s*=\\s*\"([^\"]+)\"")).Where(m => m.Success)
                .Select(m => m.Groups[1].Value).FirstOrDefault() ?? (string)first.Attribute("ID");
            actual.Add(new XElement("FOLDER", new XAttribute("ID", pstrFolder), new XAttribute("MOTH1", strMother), first.Elements()));
            folders.Save(strFolders);
            return "folder " + pstrFolder + " added to " + strFolders;
        }

        private static JObject GetEnv(JObject pRequest)
        {
            string strValue = Environment.GetEnvironmentVariable((string)pRequest["name"]);
            if (strValue == null)
            {
                return Status("ERR_CANT_OPEN");
            }
            JObject reply = Status("OK");
            reply["value"] = strValue;
            return reply;
        }

        // Runs /bin/sh -c cmd or /bin/sh file args in home, in its own process group, so a timeout kills all of it.
        private JObject Exec(JObject pRequest)
        {
            string strCmd = (string)pRequest["cmd"];
            string strArguments = strCmd != null
                ? "/bin/sh -c " + Quote(strCmd)
                : "/bin/sh " + Quote(FullPath((string)pRequest["file"])) + " " + (string)pRequest["args"];
            int nTimeout = (int?)pRequest["timeout"] ?? 0;
            ProcessStartInfo info = new ProcessStartInfo("setsid", strArguments)
            {
                WorkingDirectory = m_strHome,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Close();
                var stdout = process.StandardOutput.ReadToEndAsync();
                var stderr = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(nTimeout > 0 ? nTimeout : Timeout.Infinite))
                {
                    kill(-process.Id, 9);
                    process.WaitForExit();
                    return Status("ERR_TIMEOUT");
                }
                process.WaitForExit();
                JObject reply = Status("OK");
                reply["stdout"] = stdout.Result;
                reply["stderr"] = stderr.Result;
                reply["exit"] = process.ExitCode;
                return reply;
            }
        }

        // Quotes one argument for the command line that Mono splits like a shell does.
        private static string Quote(string pstrText)
        {
            return "'" + pstrText.Replace("'", "'\\''") + "'";
        }

        private string FullPath(JObject pRequest)
        {
            return FullPath((string)pRequest["path"]);
        }

        private string FullPath(string pstrPath)
        {
            return Path.IsPathRooted(pstrPath) ? pstrPath : Path.Combine(m_strHome, pstrPath);
        }

        private static JObject Status(string pstrStatus)
        {
            return new JObject { ["status"] = pstrStatus };
        }
    }
}
