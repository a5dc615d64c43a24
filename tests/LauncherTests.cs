using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using Xunit;

namespace BeldeLix.Console.Tests
{
    /// <summary>
    /// LauncherSolution.exe as a user runs it (Main ends through Config.Exit), against the stand-in admin server of the fixture,
    /// which the -account switch points at.
    /// </summary>
    public class LauncherTests : SolutionModuleFixture
    {
        /// <summary>Administrator of the local PostgreSQL, password alike.</summary>
        private const string CST_PG_ADMIN = "consoleadmin";

        private string Account => "-account:'host=localhost;user=adm;pass=secret;port=" + _adminServer.Port + "'";

        private string SolutionInfo => "-solutioninfo:'name=SOL1;configpath=" + _strRoot + "/SOL1;servername=localhost'";

        /// <summary>
        /// Runs the program with the arguments given, checks its exit code (when one is given) and returns what it wrote.
        /// </summary>
        private string Run(int? pnExitCode, params string[] pArgs) => RunWithInput(pnExitCode, "", pArgs);

        /// <summary>
        /// Runs the program as Run does, with the lines a user types given on its standard input.
        /// </summary>
        private string RunWithInput(int? pnExitCode, string pstrInput, params string[] pArgs)
        {
            var start = new ProcessStartInfo("mono", "LauncherSolution.exe " + string.Join(" ", pArgs))
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The console's own settings and solution list: one profile per test.
            start.EnvironmentVariables["HOME"] = Path.Combine(_strRoot, "profile");
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(pstrInput);
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string strOutput = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                Assert.True(pnExitCode == null || pnExitCode == process.ExitCode, "exit code " + process.ExitCode + ": " + strOutput);
                return strOutput;
            }
        }

        /// <summary>
        /// One statement on the local PostgreSQL as its administrator; returns what psql printed, unaligned.
        /// </summary>
        private static string Psql(string pstrSql, string pstrDatabase = "postgres")
        {
            var start = new ProcessStartInfo("psql", "-h localhost -U " + CST_PG_ADMIN + " -d " + pstrDatabase + " -t -A -c \"" + pstrSql + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["PGPASSWORD"] = CST_PG_ADMIN;
            start.EnvironmentVariables["PGOPTIONS"] = "-c client_min_messages=warning";
            using (Process process = Process.Start(start))
            {
                string strOutput = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return strOutput;
            }
        }

        /// <summary>
        /// The database of the solution on the local PostgreSQL: a login and a database of the test's own, the admin's password given.
        /// </summary>
        private string UsePostgreSql(CAdxSolution psolution, string pstrSystemPwd)
        {
            string strName = "x3" + Guid.NewGuid().ToString("N").Substring(0, 12);
            IAdxComponent database = psolution.ComponentDatabase;
            database.SetOrAdd("database.software.sqlodbctools", "/usr");
            database.SetOrAdd("database.software.sqlsystemlogin", CST_PG_ADMIN);
            database.SetOrAdd("database.software.sqlsystempwd", pstrSystemPwd);
            database.SetOrAdd("database.software.sqlinternallogin", strName);
            database.SetOrAdd("database.software.sqlinternalpwd", "x3pwd");
            database.SetOrAdd("database.software.sqlfolderpwd", "folderpwd");
            database.SetOrAdd("database.lornetro.sqlbase", strName);
            database.SetOrAdd("database.lornetro.dbdirtra", _strRoot + "/db/traces");
            database.SetOrAdd("database.lornetro.sqldirscr", _strRoot + "/db/scripts");
            return strName;
        }

        /// <summary>
        /// Drops what the jobs made on the local PostgreSQL: the database, the roles of the folders (X3 and the others given)
        /// and the solution's login.
        /// </summary>
        private static void DropPostgreSql(string pstrName, params string[] pFolders)
        {
            Psql("DROP DATABASE IF EXISTS " + pstrName);
            foreach (string strFolder in pFolders.Append("x3"))
            {
                Psql("DROP ROLE IF EXISTS " + strFolder + ", " + strFolder + "_adx, " + strFolder + "_adx_sys");
            }
            Psql("DROP ROLE IF EXISTS " + pstrName);
        }

        private string WriteTarget(CAdxSolution psolution)
        {
            string strPath = Path.Combine(_strRoot, "target.xml");
            psolution.ToXml().Save(strPath);
            return "-target:'" + strPath + "'";
        }

        /// <summary>
        /// The host's state once the database, the runtime and the application of SOL1 are configured.
        /// </summary>
        private void ConfigureAll()
        {
            WriteAdxInstalls("active", "x3db");
            string strSolutionXml = Path.Combine(_strRoot, "SOL1", "solution.xml");
            File.WriteAllText(strSolutionXml, File.ReadAllText(strSolutionXml).Replace(">idle<", ">active<"));
        }

        [Fact]
        public void WithoutArgumentsTheHelpIsPrintedAndAnUnknownSwitchIsRefused()
        {
            Assert.Contains("-solutioninfo (-I):<value>", Run(0));
            Assert.Contains("Unknown switch '-nosuchswitch'", Run(19, "-nosuchswitch"));
        }

        [Fact]
        public void CreatePublishesTheSolutionAndUnpublishRemovesItFromTheHost()
        {
            WriteAdxInstalls("idle", "x3db");
            string strHostList = Path.Combine(_strRoot, "home", "inst", "ListSolutions.xml");

            // After an installation the manual-configuration key of a component may be there with no value.
            CAdxSolution solution = NewSolution("idle");
            solution.ComponentDatabase.Set("component.database.manualconf", "");
            Run(0, WriteTarget(solution), "-create", Account);
            Assert.Contains("<solution name=\"SOL1\"", File.ReadAllText(strHostList));

            // Once configured, its components are active; the files to clean are not there, so the steps end with warnings,
            // which the command counts as a failure, after the solution has left the host.
            ConfigureAll();
            Assert.Contains("SolutionInfo loaded: Name=SOL1", Run(26, SolutionInfo, "-unpublish", Account));
            Assert.DoesNotContain("name=\"SOL1\"", File.ReadAllText(strHostList));
        }

        [Fact]
        public void TargetsWithoutNameOrWithAnotherHostAreRefused()
        {
            Assert.Contains("Solution name not provided", Run(69, "-solutioninfo:'configpath=/x;servername=localhost'", "-importsolution", Account));

            CAdxSolution solution = NewSolution("idle");
            solution.ComponentRuntimeMain.ServerName = "otherhost";
            Assert.Contains("Solution hosts mismatch", Run(70, WriteTarget(solution), "-importsolution", Account));
        }

        [Fact]
        public void GenerateScriptWritesTheSolutionAndTheBatchOfTheFamily()
        {
            WriteAdxInstalls("idle", "x3db");
            Run(0, WriteTarget(NewSolution("idle")), "-create", Account);
            string strDestination = Directory.CreateDirectory(Path.Combine(_strRoot, "scripts")).FullName;

            Run(0, SolutionInfo, "-generatescript:'family=DATABASE;destination=" + strDestination + "'", Account);

            var solution = new XmlDocument();
            solution.Load(Path.Combine(strDestination, "x3ConfigureDATABASE.xml"));
            Assert.NotNull(solution.SelectSingleNode("/solution/module[@family='DATABASE']"));
            Assert.Contains("-database:3", File.ReadAllText(Path.Combine(strDestination, "x3ConfigureDATABASE.sh")));
        }

        [Fact]
        public void VerifPortRefusesThePortOfARuntimeOfTheHost()
        {
            WriteAdxInstalls("active", "x3db");

            Run(0, SolutionInfo, "-VerifPort:1802", Account);
            Assert.Contains("1801", Run(26, SolutionInfo, "-VerifPort:1801", Account));
            // The host's services file names its ports with their protocol: "ftp<TAB><TAB>21/tcp".
            Assert.Contains("The port 21 is already used", Run(26, SolutionInfo, "-VerifPort:21", Account));
        }

        [Fact]
        public void DatabaseCreatesTheLoginAndTheDatabaseOnPostgreSqlOnce()
        {
            WriteAdxInstalls("idle", "x3db");
            CAdxSolution solution = NewSolution("idle");
            Run(0, WriteTarget(solution), "-create", Account);
            // The local PostgreSQL (.ci/run starts it and makes its administrator).
            string strName = UsePostgreSql(solution, "wrong");
            try
            {
                Assert.Contains("password authentication failed for user \"" + CST_PG_ADMIN + "\"", Run(26, WriteTarget(solution), "-database:3", Account));

                solution.ComponentDatabase.SetOrAdd("database.software.sqlsystempwd", CST_PG_ADMIN);
                Assert.Contains("Database configuration succeeded", Run(0, WriteTarget(solution), "-database:3", Account));
                Assert.Equal(strName + "|" + strName, Psql("SELECT datname, pg_get_userbyid(datdba) FROM pg_database WHERE datname = '" + strName + "'"));
                Assert.True(File.Exists(_strRoot + "/db/scripts/createdb.sh"));
                Assert.Contains("<component.database.installstatus>active<", File.ReadAllText(Path.Combine(_strRoot, "home", "inst", "adxinstalls.xml")));
                Assert.Contains("Database component already configured", Run(70, WriteTarget(solution), "-database:3", Account));
            }
            finally
            {
                DropPostgreSql(strName);
            }
        }

        /// <summary>
        /// Lays the host out from stubs/Host (the runtime's programs and the application's install), with the local PostgreSQL,
        /// PowerShell and the fixture's runtime engine, then configures the solution as a user does: -create, -database:3, -main
        /// and -application, whose output it returns. The solution's files are in the application's folder.
        /// </summary>
        private string ConfigureOnStandIns(CAdxSolution psolution, out string pstrName)
        {
            string strHost = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location), "..", "..", "stubs", "Host"));
            Process.Start("cp", "-r " + strHost + "/runtime " + strHost + "/app " + _strRoot).WaitForExit();
            psolution.ConfigPath = _strRoot + "/app";
            pstrName = UsePostgreSql(psolution, CST_PG_ADMIN);
            IAdxComponent runtime = psolution.ComponentRuntimeMain;
            runtime.SetOrAdd("runtime.adxd.adxport", _adminServer.RuntimePort.ToString());
            runtime.SetOrAdd("runtime.odbc.tools", "/usr");
            runtime.SetOrAdd("runtime.login.adxserviceusr", "adm");
            runtime.SetOrAdd("runtime.login.adxservicepwd", "secret");
            runtime.SetOrAdd("runtime.powershell.path", Environment.GetEnvironmentVariable("PATH").Split(':').Select(d => Path.Combine(d, "pwsh")).First(File.Exists));
            runtime.SetOrAdd("runtime.adxd.installservice", "False");
            string strTarget = WriteTarget(psolution);
            Run(0, strTarget, "-create", Account);
            Run(0, strTarget, "-database:3", Account);
            Run(0, strTarget, "-main", Account);
            return Run(0, strTarget, "-application", Account);
        }

        [Fact]
        public void ApplicationLoadsTheMainFolderThroughTheRuntimeProgramsAndUnpublishCleansTheHost()
        {
            WriteAdxInstalls("idle", "x3db");
            string strName = null;
            try
            {
                Assert.Contains("Application configuration succeeded", ConfigureOnStandIns(NewSolution("idle"), out strName));
                Assert.Equal("2", Psql("SELECT count(*) FROM x3.tabcur", strName));
                string strSolutionInfo = "-solutioninfo:'name=SOL1;configpath=" + _strRoot + "/app;servername=localhost'";
                Assert.Contains("DB_STATUS_ACTIVE", Run(0, strSolutionInfo, "-checkDatabaseStatus", Account));
                // The mother folder may be written with a trailing separator: the schema is still its last name.
                string strSolutionXml = _strRoot + "/app/solution.xml";
                File.WriteAllText(strSolutionXml, File.ReadAllText(strSolutionXml).Replace("/app/X3<", "/app/X3/<"));
                Assert.Contains("DB_STATUS_ACTIVE", Run(0, strSolutionInfo, "-checkDatabaseStatus", Account));

                Assert.Contains("Solution SOL1 unpublished", Run(0, strSolutionInfo, "-unpublish", Account));
                Assert.False(File.Exists(_strRoot + "/app/FOLDERS.xml"));
            }
            finally
            {
                DropPostgreSql(strName);
            }
        }

        [Fact]
        public void FolderExportedWithPowerShellIsImportedAsANewFolderAndCopied()
        {
            WriteAdxInstalls("idle", "x3db");
            string strName = null;
            // Folders of this test's own: their database roles are shared by the whole PostgreSQL server.
            string strNew = "N" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            string strCopy = "C" + strNew.Substring(1);
            try
            {
                ConfigureOnStandIns(NewSolution("idle"), out strName);
                string strSolutionInfo = "-solutioninfo:'name=SOL1;configpath=" + _strRoot + "/app;servername=localhost'";

                Run(0, strSolutionInfo, "-export:'folder=X3;svg=SVGX3;multithreads=1'", Account);
                // The new folder: the export under it, with the folder's settings.
                Process.Start("sh", "-c 'mkdir " + _strRoot + "/app/" + strNew + " && cp -r " + _strRoot + "/app/X3/SVGX3 " + _strRoot + "/app/X3/APL.ini "
                    + _strRoot + "/app/X3/PARAM.ini " + _strRoot + "/app/" + strNew + "'").WaitForExit();
                // The export's sequence of a table runs ahead of its rows: the import restarts the folder's sequence there.
                File.WriteAllText(_strRoot + "/app/" + strNew + "/SVGX3/TABCUR.seq", " 100\n");
                Assert.Contains("Folder import succeeded", Run(0, strSolutionInfo, "-folder:'folder=" + strNew + ";svg=SVGX3;multithreads=1'", Account));
                Assert.Equal("USD", Psql("SELECT cur FROM " + strNew + ".tabcur WHERE rate > 1", strName));
                Assert.Equal("100", Psql("SELECT nextval('" + strNew.ToLower() + ".tabcur_rowid_seq')", strName));
                Assert.Contains("<FOLDER ID=\"" + strNew + "\" MOTH1=\"X3\">", File.ReadAllText(_strRoot + "/app/FOLDERS.xml"));

                // Its password (prompt's 15), one that the shell would read, is kept as typed: in the folder's login file and
                // by PostgreSQL, which the next change checks it against.
                const string CST_PASSWORD = "new$pwd's";
                Assert.Contains("Password changed for folder " + strNew, RunWithInput(0, "SOL1\n15\n" + strNew + "\nfolderpwd\n" + CST_PASSWORD + "\n" + CST_PASSWORD + "\n50\n", "-prompt", Account));
                Assert.Contains("password=" + CST_PASSWORD + "\n", File.ReadAllText(_strRoot + "/app/" + strNew + "/adxpgs"));
                Assert.Contains("Password changed for folder " + strNew, RunWithInput(0, "SOL1\n15\n" + strNew + "\n" + CST_PASSWORD + "\nfolderpwd\nfolderpwd\n50\n", "-prompt", Account));

                Run(0, strSolutionInfo, "-copyfolder:'sourcefolder=X3;destfolder=" + strCopy + ";nodata=0'", Account);
                Assert.Equal("3", Psql("SELECT count(*) FROM " + strCopy + ".activ", strName));
                Assert.Contains("<FOLDER ID=\"" + strCopy + "\"", File.ReadAllText(_strRoot + "/app/FOLDERS.xml"));
            }
            finally
            {
                DropPostgreSql(strName, strNew, strCopy);
            }
        }

        [Fact]
        public void MainWithASolutionInfoTakesTheDefaultRuntime()
        {
            // The runtime that -solutioninfo stands for bears the name of the solution.
            WriteAdxInstalls("idle", "x3db");
            Run(0, WriteTarget(NewSolution("idle")), "-create", Account);
            foreach (string strFile in new[] { Path.Combine(_strRoot, "home", "inst", "adxinstalls.xml"), Path.Combine(_strRoot, "SOL1", "solution.xml") })
            {
                File.WriteAllText(strFile, File.ReadAllText(strFile).Replace("\"RT1\"", "\"SOL1\""));
            }

            string strOutput = Run(0, SolutionInfo, "-main", Account);
            Assert.Contains("Creating  runtime 'SOL1' configurator.", strOutput);
            Assert.Contains("Checking the runtime parameters", strOutput);
        }

        [Fact]
        public void PromptInitializesTheFolderOfItsSessionAndReportsAFailureOfTheEngine()
        {
            // The application from stubs/Host, its folders known to the runtime engine of the fixture (volume A).
            string strHost = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location), "..", "..", "stubs", "Host"));
            Process.Start("cp", "-r " + strHost + "/app " + _strRoot).WaitForExit();
            string strConfigRuntime = Path.Combine(Directory.CreateDirectory(_strRoot + "/runtime/cfg").FullName, "configRuntime.json");
            File.WriteAllText(strConfigRuntime, "{\"sandbox\":{\"directories\":[{\"volume\":\"A\",\"path\":\"" + _strRoot + "/app\"}]}}");
            WriteAdxInstalls("idle", "x3db");
            string strInstalls = Path.Combine(_strRoot, "home", "inst", "adxinstalls.xml");
            File.WriteAllText(strInstalls, File.ReadAllText(strInstalls).Replace(">1801<", ">" + _adminServer.RuntimePort + "<"));
            CAdxSolution solution = NewSolution("idle");
            solution.ComponentRuntimeMain.SetOrAdd("runtime.adxd.adxport", _adminServer.RuntimePort.ToString());
            Run(0, WriteTarget(solution), "-create", Account);
            string strFolders = File.ReadAllText(_strRoot + "/app/FOLDERS.xml");

            // Advanced features (35), initialize (28) the folder X3, quit (50).
            const string CST_INPUT = "SOL1\n35\n28\nX3\n50\n";
            Assert.Contains("AINSTCONS:INIT_CONSOLE returns 0(OK)", RunWithInput(0, CST_INPUT, "-prompt", "-debug", Account));
            Assert.Equal(strFolders, File.ReadAllText(_strRoot + "/app/FOLDERS.xml"));

            // The engine's program fails (the runtime has no configuration): its log is read and the prompt reports the error.
            File.Delete(strConfigRuntime);
            Assert.Contains("AINSTCONS:INIT_CONSOLE returns -1(ERROR)", RunWithInput(0, CST_INPUT, "-prompt", "-debug", Account));
        }

        [Fact]
        public void ExportReachesTheFolderConfigurator()
        {
            WriteAdxInstalls("idle", "x3db");
            Run(0, WriteTarget(NewSolution("idle")), "-create", Account);
            ConfigureAll();

            // The folder SEED is not on the host: the configurator stops at its first step.
            Assert.Contains("Step 1/5 [ko] Export of folder SEED : Create the export folder",
                Run(26, SolutionInfo, "-export:'folder=SEED;svg=SVGSEED'", Account));
        }
    }
}
