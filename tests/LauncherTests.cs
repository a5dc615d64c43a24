using System;
using System.Diagnostics;
using System.IO;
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
        private string Account => "-account:'host=localhost;user=adm;pass=secret;port=" + _adminServer.Port + "'";

        private string SolutionInfo => "-solutioninfo:'name=SOL1;configpath=" + _strRoot + "/SOL1;servername=localhost'";

        /// <summary>
        /// Runs the program with the arguments given, checks its exit code (when one is given) and returns what it wrote.
        /// </summary>
        private string Run(int? pnExitCode, params string[] pArgs)
        {
            var start = new ProcessStartInfo("mono", "LauncherSolution.exe " + string.Join(" ", pArgs))
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The console's own settings and solution list: one profile per test.
            start.EnvironmentVariables["HOME"] = Path.Combine(_strRoot, "profile");
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                string strOutput = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                Assert.True(pnExitCode == null || pnExitCode == process.ExitCode, "exit code " + process.ExitCode + ": " + strOutput);
                return strOutput;
            }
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

            Run(0, WriteTarget(NewSolution("idle")), "-create", Account);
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
