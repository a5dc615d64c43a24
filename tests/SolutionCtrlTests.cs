/*
 * Sets up a solution module that works against an admin server whose home folder sits under a
 * fresh temporary folder, then checks the solution controller against that setup. The fixture
 * constructor runs before each test. It switches tracing to console mode, starts the server,
 * registers it as host "localhost", and loads and initializes the module. Dispose undoes these
 * steps and puts the trace mode back. The host's install file and the console's solution object
 * are built from the same XML module builders, so both copies of SOL1 agree unless a test passes
 * different values.
 */
using System;
using System.IO;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution;
using BeldeLix.Console.Stubs;
using Xunit;
using Trace = BeldeLix.Console.Traces.Trace;

namespace BeldeLix.Console.Tests
{
    /// <summary>
    /// The solution module as the launcher joins it (ModuleSolution on a CVirtualConsole), against the stand-in admin server
    /// registered as the host "localhost"; the solution SOL1 has its files under a new folder.
    /// </summary>
    public abstract class SolutionModuleFixture : IDisposable
    {
        private const string CST_USER = "adm";
        private const string CST_PWD = "secret";

        /// <summary>
        /// Captured before the constructor changes the run mode, so Dispose can restore it. xUnit
        /// builds a new instance for each test, so each test saves and restores the mode.
        /// </summary>
        private readonly Trace.RunningMode _runMode = Trace.RunMode;
        protected readonly string _strRoot;
        protected readonly AdminServer _adminServer;
        protected readonly ModuleSolution _module;

        protected readonly Config _cfg;
        protected readonly SolutionCtrl _ctrl;

        protected SolutionModuleFixture()
        {
            // As the launcher: errors go to the trace, not to message boxes.
            Trace.RunMode = Trace.RunningMode.CONSOLE;
            // A random folder name under the temp path keeps each test's host home, solution
            // folder and component paths apart. Dispose deletes the whole tree recursively.
            _strRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            _adminServer = AdminServer.Start(Path.Combine(_strRoot, "home"), 0, 0, CST_USER, CST_PWD);
            _cfg = Config.GetConfig();
            // Registers the server under the name that the solutions and every component's
            // servername use, with its port, so controller calls for SOL1 go to this server. The
            // password goes through AdxServer.CryptPasswd first.
            ServerProvider.SetServer("localhost", CST_USER, AdxServer.CryptPasswd(CST_PWD), _adminServer.Port.ToString(), _cfg);
            _module = new ModuleSolution();
            // The module is loaded before it is initialized with a CVirtualConsole, and
            // SolutionCtrl is read only after both steps.
            _module.ModuleLoad();
            _module.ModuleInit(new CVirtualConsole());
            _ctrl = _module.SolutionCtrl;
            // SOL1 is the solution's ConfigPath, and home/inst is where these tests write
            // adxinstalls.xml and read ListSolutions.xml, so both folders must exist first.
            Directory.CreateDirectory(Path.Combine(_strRoot, "SOL1"));
            Directory.CreateDirectory(Path.Combine(_strRoot, "home", "inst"));
        }

        public void Dispose()
        {
            // SOL1 is in the console list only if the test put it there. Removing it and saving
            // keeps the saved console list, which the create test reads under Config.CONFIGHOME,
            // from carrying SOL1 into later tests.
            if (_module.GetSolutionList().Contains("SOL1"))
            {
                _module.GetSolutionList().Remove("SOL1");
                _module.SaveSolutions();
            }
            // The server is stopped before the recursive delete, because the temp tree also holds
            // the server's home folder.
            _adminServer.Stop();
            Directory.Delete(_strRoot, true);
            Trace.RunMode = _runMode;
        }

        /// <summary>
        /// The host's adxinstalls.xml: the application, the database and the main runtime of SOL1 with the status given.
        /// </summary>
        protected void WriteAdxInstalls(string pstrStatus, string pstrSqlBase)
        {
            // Uses the same module builders as NewSolution. With the same status and "x3db", the
            // host file matches the console solution. A different sqlbase, as in the
            // parameter-sheet test, makes the host value differ.
            File.WriteAllText(Path.Combine(_strRoot, "home", "inst", "adxinstalls.xml"), "<install>"
                + ApplicationModule(pstrStatus) + DatabaseModule(pstrStatus, pstrSqlBase) + RuntimeModule(pstrStatus) + "</install>");
        }

        /// <summary>
        /// The solution SOL1 on "localhost": application, PostgreSQL database and main runtime, with the status given.
        /// </summary>
        protected CAdxSolution NewSolution(string pstrStatus)
        {
            // ConfigPath is joined with a forward slash, which is the exact text the create test
            // expects as configpath in ListSolutions.xml.
            var solution = new CAdxSolution("SOL1", _cfg) { Type = "X3", Label = "Solution 1", Server = "localhost", ConfigPath = _strRoot + "/SOL1" };
            // Each component is parsed from its module XML, so the same strings describe the
            // component here and in adxinstalls.xml.
            solution.ComponentApplication = Component(ApplicationModule(pstrStatus));
            solution.ComponentDatabase = Component(DatabaseModule(pstrStatus, "x3db"));
            solution.ComponentRuntimeMain = Component(RuntimeModule(pstrStatus));
            return solution;
        }

        /// <summary>
        /// A small shell script standing in for a program of the host.
        /// </summary>
        protected static void WriteTool(string pstrDir, string pstrName, string pstrBody)
        {
            Directory.CreateDirectory(pstrDir);
            string strPath = Path.Combine(pstrDir, pstrName);
            File.WriteAllText(strPath, "#!/bin/sh\n" + pstrBody);
            // Makes the script executable by running chmod and waiting for it to exit. This needs
            // a chmod program on the PATH.
            System.Diagnostics.Process.Start("chmod", "755 " + strPath).WaitForExit();
        }

        private IAdxComponent Component(string pstrModule)
        {
            // The module element becomes the document root, and the component wraps that document
            // together with the shared config.
            var xml = new XmlDocument();
            xml.LoadXml(pstrModule);
            return new CAdxComponent(xml, _cfg);
        }

        private string ApplicationModule(string pstrStatus)
        {
            // component.application.path is _strRoot/app, the folder where the folders tests write
            // FOLDERS.xml.
            return "<module name=\"SOL1\" family=\"APPLICATION\" type=\"X3\">" + Keys("application", pstrStatus, _strRoot + "/app")
                + "<application.folders.flddirmain>" + _strRoot + "/app/X3</application.folders.flddirmain></module>";
        }

        private string DatabaseModule(string pstrStatus, string pstrSqlBase)
        {
            // The internal SQL password is stored in CryptPasswd form. No sqlport key is written,
            // so the parameter sheet falls back to its default, as the parameter-sheet test
            // asserts.
            return "<module name=\"DB1\" family=\"DATABASE\" type=\"POSTGRESQL\">" + Keys("database", pstrStatus, _strRoot + "/db")
                + "<component.database.manualconf>False</component.database.manualconf>"
                + "<database.software.dbver>15</database.software.dbver>"
                + "<database.software.sqlinternallogin>x3user</database.software.sqlinternallogin>"
                + "<database.software.sqlinternalpwd>" + AdxServer.CryptPasswd("x3pwd") + "</database.software.sqlinternalpwd>"
                + "<database.software.sqlodbctools>" + _strRoot + "/pg</database.software.sqlodbctools>"
                + "<database.lornetro.sqlbase>" + pstrSqlBase + "</database.lornetro.sqlbase>"
                + "</module>";
        }

        private string RuntimeModule(string pstrStatus)
        {
            return "<module name=\"RT1\" family=\"RUNTIME\" type=\"MAIN\">" + Keys("runtime", pstrStatus, _strRoot + "/runtime")
                + "<runtime.adxd.adxport>1801</runtime.adxd.adxport><runtime.adxd.adxlan>ENG</runtime.adxd.adxlan></module>";
        }

        private static string Keys(string pstrFamily, string pstrStatus, string pstrPath)
        {
            // Builds the five keys common to a family. For example, "database" gives tags such as
            // component.database.servername. The tests vary only installstatus, between "active"
            // and "idle".
            string strPrefix = "component." + pstrFamily + ".";
            return "<" + strPrefix + "servername>localhost</" + strPrefix + "servername>"
                + "<" + strPrefix + "path>" + pstrPath + "</" + strPrefix + "path>"
                + "<" + strPrefix + "version>R096.3.12</" + strPrefix + "version>"
                + "<" + strPrefix + "platform>UNIX</" + strPrefix + "platform>"
                + "<" + strPrefix + "installstatus>" + pstrStatus + "</" + strPrefix + "installstatus>";
        }
    }

    public class SolutionCtrlTests : SolutionModuleFixture
    {
        [Fact]
        public void CheckSolutionNameTakesUpperCaseDigitsAndUnderscoreUpTo20()
        {
            // Upper case, digits and underscore pass. Lower case, a leading space, a 21-character
            // name and null are each rejected.
            Assert.True(_ctrl.CheckSolutionName("SOL_1", _cfg));
            Assert.False(_ctrl.CheckSolutionName("Sol1", _cfg));
            Assert.False(_ctrl.CheckSolutionName(" SOL1", _cfg));
            Assert.False(_ctrl.CheckSolutionName("S23456789012345678901", _cfg));
            Assert.False(_ctrl.CheckSolutionName(null, _cfg));
        }

        [Fact]
        public void ParameterSheetOfADatabaseHoldsTheHostValueAndGivesTheComponentBack()
        {
            // The host says "x3host" while the console solution says "x3db". The sheet should show
            // the host value as current and the console value as initial, and mark the parameter
            // updated.
            WriteAdxInstalls("active", "x3host");
            CAdxSolution solution = NewSolution("active");

            XmlDocument sheet = _ctrl.GetXmlValueFromComponent(solution.ComponentDatabase, solution);

            XmlNode sqlbase = sheet.SelectSingleNode("/repository/params/param[@id='database.lornetro.sqlbase']");
            Assert.Equal("x3host", sqlbase.SelectSingleNode("value_current").InnerText);
            Assert.Equal("x3db", sqlbase.SelectSingleNode("value_init").InnerText);
            Assert.Equal("True", sqlbase.SelectSingleNode("updated").InnerText);
            // an empty value takes the dictionary's default
            Assert.Equal("5432", sheet.SelectSingleNode("/repository/params/param[@id='database.lornetro.sqlport']/value_current").InnerText);

            // Rebuilding a component from the sheet should keep its name, family and active
            // status, and take the current, host-side value.
            IAdxComponent database = _ctrl.GetComponentFromXmlValue(sheet);

            Assert.Equal("DB1", database.Name);
            Assert.Equal("DATABASE", database.Family);
            Assert.Equal("x3host", database.GetStringValue("database.lornetro.sqlbase"));
            Assert.Equal(CAdxComponentStatus.ACTIVE, database.Status);
        }

        [Fact]
        public void CreateSolutionFromTargetPublishesItOnceOnTheHostAndInTheConsole()
        {
            WriteAdxInstalls("idle", "x3db");

            // Both copies are idle and agree, so creation should succeed. It should write the host
            // list, a solution.xml with all three modules, and the console's list file.
            Assert.Equal((int)ActionCheckStatus.ACTSTAT_NO_ERR, _ctrl.CreateSolutionFromTarget(NewSolution("idle")));

            var hostList = new XmlDocument();
            hostList.Load(Path.Combine(_strRoot, "home", "inst", "ListSolutions.xml"));
            Assert.Equal(_strRoot + "/SOL1", hostList.SelectSingleNode("/solutions/solution[@name='SOL1']/configpath").InnerText);
            var solutionXml = new XmlDocument();
            solutionXml.Load(Path.Combine(_strRoot, "SOL1", "solution.xml"));
            Assert.Equal(3, solutionXml.SelectNodes("/solution/module").Count);
            Assert.True(_module.GetSolutionList().Contains("SOL1"));
            Assert.Contains("SOL1", File.ReadAllText(Path.Combine(Config.CONFIGHOME, SolutionCST.CST_DEFAULT_SOLUTION_LIST_FILE)));

            // Already in the console, then (once removed from the console) already on the host.
            Assert.Equal((int)ActionCheckStatus.ACTSTAT_SOLUTION_EXIST, _ctrl.CreateSolutionFromTarget(NewSolution("idle")));
            // The third call relies on DelSolution leaving the host's ListSolutions.xml entry in
            // place, so that call is rejected because of the host copy.
            _module.DelSolution(NewSolution("idle"));
            Assert.Equal((int)ActionCheckStatus.ACTSTAT_SOLUTION_EXIST, _ctrl.CreateSolutionFromTarget(NewSolution("idle")));
        }

        [Fact]
        public void FoldersOfAPublishedSolutionAreReadFromTheHostAndTheirVersionsCompared()
        {
            CAdxSolution solution = NewSolution("active");
            // SaveSolution is called with null and false as its second and third arguments.
            // FOLDERS.xml is written afterwards, under the application path.
            Assert.True(_ctrl.SaveSolution(solution, null, false, _cfg));
            Directory.CreateDirectory(Path.Combine(_strRoot, "app"));
            File.WriteAllText(Path.Combine(_strRoot, "app", "FOLDERS.xml"), "<INFOFOLDERS><ACTUAL>"
                + "<FOLDER ID=\"X3\"><VERSION>12.0.31</VERSION></FOLDER><FOLDER ID=\"SEED\"><VERSION>11.0.2</VERSION></FOLDER>"
                + "</ACTUAL></INFOFOLDERS>");

            XmlDocument folders = _ctrl.LoadFoldersListFromAdxAdmin(solution, _cfg);

            Assert.Equal(2, folders.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER").Count);
            Assert.True(_module.GetSolutionList().Contains("SOL1"));
            // X3 is at 12.0.31 and SEED at 11.0.2, so the check should open with a warning that
            // names both. The double space around <> is part of the expected text.
            Assert.StartsWith("WARNING: Folder SEED version (11.0.2)  <>  X3 version (12.0.31)", _ctrl.CheckFoldersVersion(folders));
        }
    }
}
