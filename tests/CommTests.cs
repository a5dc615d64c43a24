/*
 * Exercises the admin server client end to end: each test starts an AdminServer in a fresh
 * temporary home, registers it in ServerProvider as the host "localhost", then drives
 * ClientBuilder, ConfigReadWriteHelper and SolutionHelper against it. xUnit builds a new instance
 * for each test, so the constructor and Dispose bracket every test with its own server and
 * directory. The server runs on this machine, so the files the tests write or look for under
 * _strHome are the ones the host side sees, such as app/FOLDERS.xml and inst/adxinstalls.xml.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Stubs;
using BeldeLix.Console.Traces;
using Xunit;

namespace BeldeLix.Console.Tests
{
    /// <summary>
    /// The admin server client against the stand-in, through the first commit's helpers.
    /// </summary>
    public class CommTests : IDisposable
    {
        /// <summary>
        /// Credentials the server is started with; the constructor registers the same user for
        /// "localhost", and WrongPasswordIsRefusedAtConnect relies on any other password being
        /// refused.
        /// </summary>
        private const string CST_USER = "tester";
        private const string CST_PWD = "secret";

        private readonly string _strHome;
        private readonly AdminServer _adminServer;
        private readonly Config _cfg;

        public CommTests()
        {
            // The GUID in the name keeps each instance's home apart; Dispose removes the whole
            // tree, including everything the tests wrote into it.
            _strHome = Path.Combine(Path.GetTempPath(), "commtests_" + Guid.NewGuid().ToString("N"));
            // Both ports are passed as 0, and every later use reads the real port back from
            // _adminServer.Port, so no test depends on a fixed number.
            _adminServer = AdminServer.Start(_strHome, 0, 0, CST_USER, CST_PWD);
            _cfg = Config.GetConfig();
            // The account of the -account switch; the password is stored encrypted.
            ServerProvider.SetServer("localhost", CST_USER, AdxServer.CryptPasswd(CST_PWD), _adminServer.Port.ToString(), _cfg);
        }

        public void Dispose()
        {
            // Stop comes before the recursive delete, so the home is removed only after the server
            // has been told to stop serving from it.
            _adminServer.Stop();
            Directory.Delete(_strHome, true);
        }

        [Fact]
        public void FoldersXmlIsReadFromTheHost()
        {
            string strAppDir = Path.Combine(_strHome, "app");
            Directory.CreateDirectory(strAppDir);
            // The client is asked for the file by host name, and the host is this machine, so the
            // file written here at strAppDir is the one the host side reads.
            File.WriteAllText(Path.Combine(strAppDir, "FOLDERS.xml"),
                "<INFOFOLDERS><ACTUAL><FOLDER ID=\"SEED\"><VERSION>12.0.31</VERSION></FOLDER></ACTUAL></INFOFOLDERS>");

            using (ISadFsq client = ClientBuilder.NewSadfsq(ServerProvider.GetServer("localhost", _cfg), _cfg))
            {
                XmlDocument folders = ConfigReadWriteHelper.ReadFoldersXml(strAppDir, "localhost", client, false);

                Assert.Equal("12.0.31", folders.SelectSingleNode("/INFOFOLDERS/ACTUAL/FOLDER[@ID='SEED']/VERSION").InnerText);
            }
        }

        [Fact]
        public void CheckFileExistsAsksTheRuntimeHost()
        {
            SolutionHelper helper = new SolutionHelper(NewSolution(), null, _cfg);

            // The test never creates inst itself, so the True result relies on it existing once
            // AdminServer.Start has run; nosuchfile is never created, so it must report False.
            Assert.True(helper.CheckFileExists(Path.Combine(_strHome, "inst")));
            Assert.False(helper.CheckFileExists(Path.Combine(_strHome, "nosuchfile")));
        }

        [Fact]
        public void OracleBlockSizeIsParsedFromTheCommandOutput()
        {
            // The runtime's profile brings a sqlplus that answers for the decrypted system account only.
            string strRuntimeDir = Path.Combine(_strHome, "runtime");
            Directory.CreateDirectory(strRuntimeDir);
            // The sqlplus shell function swallows stdin before answering, so a caller that pipes
            // input does not block; any argument list without the system account gets the
            // ORA-01017 line, which would make the parse fail.
            File.WriteAllText(Path.Combine(strRuntimeDir, ".profile"),
                "TMPDIR=" + _strHome + "/tmp; export TMPDIR\n" +
                "sqlplus() { cat >/dev/null; case \"$*\" in *system/manager*) echo \"db_block_size   integer   8192\";; *) echo \"ERROR: ORA-01017\";; esac; }\n");
            SolutionHelper helper = new SolutionHelper(NewSolution(strRuntimeDir), null, _cfg);

            // The out value is the maximum tablespace size in megabytes, derived from the block
            // size parsed from the sqlplus output.
            int nBlockSize = helper.GetOracleDbBlockSize(new MonitoredMemoryTrace(), out int nMaxTableSpaceMb);

            Assert.Equal(8192, nBlockSize);
            // Worked value: 4194.303 × 8192 = 34359730.176, the int cast truncates it to 34359730,
            // and integer division by 1024 gives 33554.
            Assert.Equal((int)(4194.303 * 8192) / 1024, nMaxTableSpaceMb);
        }

        [Fact]
        public void WrongPasswordIsRefusedAtConnect()
        {
            using (IAdxAdmin admin = ClientBuilder.NewAdxAdmin("localhost", _adminServer.Port.ToString(), CST_USER, "wrong", _cfg))
            {
                // Connect reports failure as an error code string instead of throwing; with the
                // wrong password the code is ERR_NO_ACCESS and the client stays unconnected.
                Assert.Equal("ERR_NO_ACCESS", admin.Connect());
                Assert.False(admin.IsServerConnected());
            }
        }

        [Fact]
        public void AdxInstallIsWrittenAndReadBack()
        {
            CAdxInstall install = new CAdxInstall(_cfg);
            // The runtime gets a name and a path but no ServerName, which gives the ServerName
            // check after the read-back its meaning.
            install.Components.Add(new CAdxComponent(_cfg) { Name = "RT1", Family = CAdxComponentFamily.RUNTIME, Type = CAdxComponentType.MAIN, Path = "/opt/rt1" });

            using (IAdxAdmin admin = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer("localhost", _cfg), _cfg))
            {
                Assert.Equal(AdxServer.CST_RESPONSE_OK, admin.SetAdxInstall(install));
                // The file under inst shows SetAdxInstall wrote the install on the host side and
                // did not just keep it in memory.
                Assert.True(File.Exists(Path.Combine(_strHome, "inst", "adxinstalls.xml")));

                Assert.Equal(AdxServer.CST_RESPONSE_OK, admin.GetAdxInstall(out CAdxInstall readBack));
                IAdxComponent runtime = readBack.Components.Single();
                Assert.Equal("RT1", runtime.Name);
                Assert.Equal("/opt/rt1", runtime.Path);
                // ServerName was never set on the written component, so the read-back object has
                // it filled with the host name of the connection.
                Assert.Equal("localhost", runtime.ServerName);
            }
        }

        /// <summary>
        /// Builds a minimal solution on "localhost": a main runtime at the given path (null when a
        /// test needs no profile) and an Oracle database whose system password is stored through
        /// CryptPasswd, the form SolutionHelper has to turn back into system/manager.
        /// </summary>
        private IAdxSolution NewSolution(string pstrRuntimeDir = null)
        {
            IAdxSolution solution = new CAdxSolution("SOL", _cfg) { Server = "localhost" };
            solution.Components.Add(new CAdxComponent(_cfg) { Name = "RT1", Family = CAdxComponentFamily.RUNTIME, Type = CAdxComponentType.MAIN, ServerName = "localhost", Path = pstrRuntimeDir });
            IAdxComponent database = new CAdxComponent(_cfg) { Name = "DB", Family = CAdxComponentFamily.DATABASE, Type = "ORACLE", ServerName = "localhost" };
            database.Add("database.software.sqlsystempwd", AdxServer.CryptPasswd("manager"));
            solution.Components.Add(database);
            return solution;
        }
    }
}
