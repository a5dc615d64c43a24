/*
 * Runs two solution configurators end to end against an AdminServer on this machine and checks
 * what they leave on disk. Each test builds a scratch root holding the server home, a runtime
 * directory whose .profile points TMPDIR at runtime/tmp and puts root/bin first on PATH, and small
 * shell tools in bin that append their name and arguments to log/calls.txt. Assertions read the
 * configurator's XmlProgress, its trace text, the generated scripts and that call log. Each test
 * stops the server and deletes the root in finally, so a failed assertion still cleans up.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.Stubs;
using Xunit;

// The tests that start a stand-in admin server register it in the process-wide ServerProvider
// under the same host name ("localhost"): they must not run at the same time.

namespace BeldeLix.Console.Tests
{
    public class ConfiguratorTests
    {
        private const string CST_USER = "adm";
        private const string CST_PWD = "secret";

        [Fact]
        public void ImportArgumentsInThePanelOrderNameTheFolderSaveAndDatabase()
        {
            Config cfg = Config.GetConfig();
            string root = NewRoot();
            AdminServer server = StartServer(root, cfg);
            try
            {
                // POSTGRESQL here, so the load step names the database from
                // database.lornetro.sqlbase, x3db, as the fourth task asserts.
                CAdxSolution solution = NewSolution(root, "POSTGRESQL", cfg);
                // Same order as SolutionFoldersPanel: flags, then folder, save folder, "False", data size,
                // index size, file groups, user, password, reference folder, copied folder, folder,
                // history folder, "False", only history, multi-thread mode, threads.
                string[] args = { "/IMPFLD", "/NOSVGDATA", "SEED", "SVG1", "False", "1200", "600", "1", "ADMIN", "adminpwd",
                    "X3", "X3", "SEED", "", "False", "False", "False", "0" };
                // Both XML arguments come from the same solution's components, and args is passed
                // in the exact positional order shown above, so moving one value shifts every
                // later field.
                var configurator = new ApplicationConfigurator(solution, solution.ComponentApplication.ToXml(),
                    solution.ComponentRuntimeMain.ToXml(), args, null, cfg);

                configurator.LaunchConfigurator();

                // The trace is compared as plain text, so a change to the wording of the start
                // message breaks this assertion.
                Assert.Contains("Starting folder import", configurator.TraceHelper.ToString());
                string[] tasks = configurator.XmlProgress.SelectNodes("/progress/step/task").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
                // Exactly five task entries are expected for this argument set, all prefixed with
                // the folder name; index 3 is the database load step.
                Assert.Equal(5, tasks.Length);
                Assert.All(tasks, t => Assert.StartsWith("Folder import SEED :", t));
                Assert.EndsWith("Data loading into database x3db", tasks[3]);
                // The user-creation script sits under the console's temp directory in a folder
                // named host_folder_family_type, here localhost_SEED_APPLICATION_X3; its cd line
                // shows the save folder SVG1 resolved under root/app/SEED.
                string userScript = Path.Combine(ResourceHelper.GetTempDirectory(cfg), "Components", "localhost_SEED_APPLICATION_X3", "Scripts", "_adxcreateuser.sh");
                Assert.Contains("cd " + root + "/app/SEED/SVG1\n", File.ReadAllText(userScript));
            }
            finally
            {
                server.Stop();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void FolderPasswordChangeRunsItsSqlThroughTheHost()
        {
            Config cfg = Config.GetConfig();
            string root = NewRoot();
            AdminServer server = StartServer(root, cfg);
            try
            {
                // ORACLE makes the password change go through sqlplus and adxora, the two tools
                // the call log is checked for.
                CAdxSolution solution = NewSolution(root, "ORACLE", cfg);
                var configurator = new FolderConfigurator(solution, solution.ComponentRuntimeMain.ToXml(), "SEED", "N3wPwd",
                    FolderConfigurator.CST_CHANGE_PASSWD_FOLDER, cfg);

                configurator.LaunchConfigurator();

                string[] statuses = configurator.XmlProgress.SelectNodes("/progress/step/status").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
                // Three steps with these exact statuses; the middle one is upper-case OK, and
                // Assert.Equal compares case-sensitively, so the case must match what the
                // configurator writes.
                Assert.Equal(new[] { "ok", "OK", "ok" }, statuses);
                // A non-empty endtime in the header shows the run reached its end and did not stop
                // partway.
                Assert.NotEqual(string.Empty, configurator.XmlProgress.SelectSingleNode("/progress/header/endtime").InnerText);
                // The copy kept by the test's sqlplus holds the exact SQL; set define off comes
                // first so that sqlplus does not treat an ampersand in the password as a
                // substitution variable.
                Assert.Equal("set define off\nalter user \"SEED\" identified by \"N3wPwd\" ;\ncommit;\nexit", File.ReadAllText(Path.Combine(root, "log", "SEED.sql")));
                // The script exists only as the log copy: the file under runtime/tmp, where TMPDIR
                // points, is no longer there after the run.
                Assert.False(File.Exists(Path.Combine(root, "runtime", "tmp", "SEED.sql")));
                string calls = File.ReadAllText(Path.Combine(root, "log", "calls.txt"));
                // sqlplus gets the decrypted system password and the script path under TMPDIR; the
                // trailing newline matches the one echo adds in the tool.
                Assert.Contains("sqlplus system/manager @" + root + "/runtime/tmp/SEED.sql\n", calls);
                // adxora gets the SID from database.lornetro.orasid, the folder name as user and
                // the new password, in that order.
                Assert.Contains("adxora -b ORCL -u SEED -p N3wPwd SEED\n", calls);
            }
            finally
            {
                server.Stop();
                Directory.Delete(root, true);
            }
        }

        private static string NewRoot()
        {
            // GetRandomFileName gives a new directory for each test, and FullName is absolute, so
            // the paths written into .profile and the tools are absolute too.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        // Starts the stand-in admin server and registers it as the host "localhost"; the runtime's
        // .profile puts the fake database tools of bin/ on the PATH.
        private static AdminServer StartServer(string pstrRoot, Config pConfig)
        {
            // The home is placed under the root, so the recursive delete in finally removes it;
            // the ports are read back from server.Port.
            AdminServer server = AdminServer.Start(Path.Combine(pstrRoot, "home"), 0, 0, CST_USER, CST_PWD);
            ServerProvider.SetServer("localhost", CST_USER, CST_PWD, server.Port.ToString(), pConfig);
            Directory.CreateDirectory(Path.Combine(pstrRoot, "runtime", "tmp"));
            Directory.CreateDirectory(Path.Combine(pstrRoot, "log"));
            Directory.CreateDirectory(Path.Combine(pstrRoot, "bin"));
            // TMPDIR points temporary scripts at runtime/tmp, the directory the password test then
            // checks for a leftover SEED.sql.
            File.WriteAllText(Path.Combine(pstrRoot, "runtime", ".profile"),
                "TMPDIR=" + pstrRoot + "/runtime/tmp; export TMPDIR\nPATH=" + pstrRoot + "/bin:$PATH; export PATH\n");
            // Test helpers: each tool logs its arguments, sqlplus also keeps the @script it was given.
            WriteTool(pstrRoot, "sqlplus", "for a in \"$@\"; do case \"$a\" in @*) cp \"${a#@}\" " + pstrRoot + "/log/ ;; esac; done\n");
            // adxora and psql have no body beyond the logging lines, so each exits after logging
            // and prints nothing.
            WriteTool(pstrRoot, "adxora", string.Empty);
            WriteTool(pstrRoot, "psql", string.Empty);
            return server;
        }

        private static void WriteTool(string pstrRoot, string pstrName, string pstrBody)
        {
            string strPath = Path.Combine(pstrRoot, "bin", pstrName);
            // Every tool first reads and discards stdin, so a caller that pipes input never blocks
            // on it, then appends one "name args" line to log/calls.txt before running its own
            // body.
            File.WriteAllText(strPath, "#!/bin/sh\ncat > /dev/null\necho \"" + pstrName + " $*\" >> " + pstrRoot + "/log/calls.txt\n" + pstrBody);
            // chmod 755 makes the script executable, and WaitForExit ensures the mode is set
            // before any configurator can call the tool.
            Process.Start("chmod", "755 " + strPath).WaitForExit();
        }

        /// <summary>
        /// Builds one application, one database of the given type and one main runtime, all ACTIVE
        /// on "localhost" and UNIX, with the root-based paths the tools and assertions rely on;
        /// both database passwords are stored through CryptPasswd.
        /// </summary>
        private static CAdxSolution NewSolution(string pstrRoot, string pstrDbType, Config pConfig)
        {
            var solution = new CAdxSolution("SOL1", pConfig) { Type = "X3", Server = "localhost", ConfigPath = pstrRoot + "/SOL1" };
            var application = new CAdxComponent(pConfig) { Name = "SOL1", Family = CAdxComponentFamily.APPLICATION, Type = "X3" };
            application.ServerName = "localhost";
            application.Path = pstrRoot + "/app";
            application.Version = "R096.3.12";
            application.Status = CAdxComponentStatus.ACTIVE;
            application.Add("application.folders.flddirmain", pstrRoot + "/app/folders/X3");
            var database = new CAdxComponent(pConfig) { Name = "DB1", Family = CAdxComponentFamily.DATABASE, Type = pstrDbType };
            database.ServerName = "localhost";
            database.Status = CAdxComponentStatus.ACTIVE;
            database.Add("component.database.platform", "UNIX");
            database.Add("database.software.sqlsystempwd", AdxServer.CryptPasswd("manager"));
            database.Add("database.software.sqlinternalpwd", AdxServer.CryptPasswd("manager"));
            database.Add("database.lornetro.orasid", "ORCL");
            database.Add("database.lornetro.sqlbase", "x3db");
            var runtime = new CAdxComponent(pConfig) { Name = "RT1", Family = CAdxComponentFamily.RUNTIME, Type = CAdxComponentType.MAIN };
            runtime.ServerName = "localhost";
            runtime.Path = pstrRoot + "/runtime";
            runtime.Version = "R096.3.12";
            runtime.Status = CAdxComponentStatus.ACTIVE;
            runtime.Add("component.runtime.platform", "UNIX");
            runtime.Add("runtime.adxd.adxport", "1801");
            solution.ComponentApplication = application;
            solution.ComponentDatabase = database;
            solution.ComponentRuntimeMain = runtime;
            return solution;
        }
    }
}
