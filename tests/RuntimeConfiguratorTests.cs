/*
 * Drives RuntimeConfigurator's drop of a main runtime given positional arguments, then checks what
 * it leaves on disk. The test builds a home folder with a runtime directory holding .profile and
 * tmp/adxd.log, an inst/adxinstalls.xml listing only that runtime, and an in-memory solution of
 * runtime, application and database modules. An admin server started on that home is registered
 * under localhost and the configurator is launched. The assertions read its trace, its progress
 * XML, the updated adxinstalls.xml and the solution.xml saved in the solution's config path.
 */
using System.IO;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.Stubs;
using Xunit;

namespace BeldeLix.Console.Tests
{
    public class RuntimeConfiguratorTests
    {
        [Fact]
        public void MainDropWithPositionalArgumentsDropsTheRuntimeOnTheGivenHost()
        {
            Config cfg = Config.GetConfig();
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string runtimeDir = Path.Combine(home, "runtime");
            string solDir = Path.Combine(home, "sol");
            Directory.CreateDirectory(Path.Combine(runtimeDir, "tmp"));
            Directory.CreateDirectory(solDir);
            // These files are there for the drop to delete, and .profile is checked to be gone
            // afterwards.
            File.WriteAllText(Path.Combine(runtimeDir, ".profile"), "");
            File.WriteAllText(Path.Combine(runtimeDir, "tmp", "adxd.log"), "");
            // The same module text is used in both adxinstalls.xml and the solution, so RT1 is the
            // same entry in each.
            string runtimeModule = "<module name=\"RT1\" family=\"RUNTIME\" type=\"MAIN\">"
                + "<component.runtime.servername>localhost</component.runtime.servername>"
                + "<component.runtime.path>" + runtimeDir + "</component.runtime.path>"
                + "<component.runtime.platform>UNIX</component.runtime.platform>"
                + "<component.runtime.version>R096</component.runtime.version>"
                + "<component.runtime.installstatus>active</component.runtime.installstatus>"
                + "<runtime.adxd.adxport>1</runtime.adxd.adxport><runtime.adxd.adxlan>ENG</runtime.adxd.adxlan></module>";
            string applicationModule = "<module name=\"SOL1\" family=\"APPLICATION\" type=\"X3\">"
                + "<component.application.servername>localhost</component.application.servername>"
                + "<component.application.path>" + home + "/app</component.application.path>"
                + "<component.application.installstatus>active</component.application.installstatus>"
                + "<application.folders.flddirmain>" + home + "/app/X3</application.folders.flddirmain></module>";
            string databaseModule = "<module name=\"SOL1\" family=\"DATABASE\" type=\"POSTGRESQL\">"
                + "<component.database.servername>localhost</component.database.servername>"
                + "<component.database.path>" + home + "/db</component.database.path>"
                + "<component.database.platform>UNIX</component.database.platform>"
                + "<component.database.installstatus>active</component.database.installstatus>"
                + "<database.lornetro.sqlbase>sol1</database.lornetro.sqlbase></module>";
            Directory.CreateDirectory(Path.Combine(home, "inst"));
            // adxinstalls.xml holds only the runtime, whose installstatus active is expected to
            // become idle after the drop.
            File.WriteAllText(Path.Combine(home, "inst", "adxinstalls.xml"), "<install>" + runtimeModule + "</install>");
            var xmlSolution = new XmlDocument();
            xmlSolution.LoadXml("<solution name=\"SOL1\" type=\"X3\"><servername>localhost</servername><configpath>" + solDir + "</configpath>"
                + runtimeModule + applicationModule + databaseModule + "</solution>");
            IAdxSolution solution = new CAdxSolution(xmlSolution, cfg);
            AdminServer server = AdminServer.Start(home, 0, 0, "admin", "secret");
            try
            {
                ServerProvider.SetServer("localhost", "admin", "secret", server.Port.ToString(), cfg);
                // The positional order after /main and /DROP is host, admin port, user, password,
                // runtime name RT1, then solution name SOL1.
                string[] args = { "/main", "/DROP", "localhost", server.Port.ToString(), "admin", "secret", "RT1", "SOL1" };
                // The runtime and application modules are handed over as XML taken from the
                // solution read above.
                var configurator = new RuntimeConfigurator(solution, solution.ComponentRuntimeMain.ToXml(), solution.ComponentApplication.ToXml(), args, new ModuleCtrl(), cfg);

                configurator.LaunchConfigurator();

                string trace = configurator.ConfiguratorTrace.ToString();
                Assert.Contains("[End]", trace);
                XmlNodeList steps = configurator.XmlProgress.SelectNodes("/progress/step");
                // Exactly two steps are expected, stopping the adxd listener and then deleting
                // files, and only the second is checked to end ok.
                Assert.Equal(2, steps.Count);
                Assert.Equal("Listener adxd stop", steps[0]["task"].InnerText);
                Assert.Equal("Files deletion", steps[1]["task"].InnerText);
                Assert.Equal("ok", steps[1]["status"].InnerText);
                Assert.False(File.Exists(Path.Combine(runtimeDir, ".profile")));
                var adxinstalls = new XmlDocument();
                adxinstalls.Load(Path.Combine(home, "inst", "adxinstalls.xml"));
                Assert.Equal("idle", adxinstalls.SelectSingleNode("/install/module[@name='RT1']/component.runtime.installstatus").InnerText);
                var savedSolution = new XmlDocument();
                savedSolution.Load(Path.Combine(solDir, "solution.xml"));
                // The saved solution.xml no longer holds any RUNTIME module.
                Assert.Null(savedSolution.SelectSingleNode("/solution/module[@family='RUNTIME']"));
            }
            finally
            {
                // Stopped in finally, so a failed assertion does not leave the server running.
                server.Stop();
            }
        }
    }
}
