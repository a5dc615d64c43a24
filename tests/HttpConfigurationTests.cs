/*
 * Runs the HTTP step of the application configurator against an admin server started in a
 * temporary folder, then checks the files it leaves behind. The test writes a minimal httpd.conf
 * and builds a solution of application, database and main runtime in memory. It registers the
 * application with the server through SetAdxInstall, and only then launches
 * ApplicationConfigurator with the /HTTP switch. The assertions read back the rewritten httpd.conf
 * and the solution.xml and solution.json saved under the solution's ConfigPath.
 */
using System.IO;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.Stubs;
using Xunit;

namespace BeldeLix.Console.Tests
{
    public class HttpConfigurationTests
    {
        [Fact]
        public void HttpConfigurationAddsTheSolutionAliasAndSavesSolutionXmlAndJson()
        {
            Config cfg = Config.GetConfig();
            // A fresh random folder per run keeps this test's Apache tree and solution files apart
            // from those of other tests.
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            AdminServer server = AdminServer.Start(Path.Combine(root, "home"), 0, 0, "adm", "secret");
            try
            {
                // Registers the started server under localhost, so that GetServer below and the
                // configurator both reach it on its own port.
                ServerProvider.SetServer("localhost", "adm", "secret", server.Port.ToString(), cfg);
                Directory.CreateDirectory(Path.Combine(root, "apache", "conf"));
                Directory.CreateDirectory(Path.Combine(root, "SOL1"));
                // ServerRoot points at the test's apache folder, and the Listen line carries 8124,
                // the only place that port appears before the solution.json check.
                File.WriteAllText(Path.Combine(root, "apache", "conf", "httpd.conf"), "ServerRoot \"" + root + "/apache\"\nListen 0.0.0.0:8124\n");

                var solution = new CAdxSolution("SOL1", cfg) { Type = "X3", Server = "localhost", ConfigPath = root + "/SOL1" };
                var application = new CAdxComponent(cfg) { Name = "SOL1", Family = CAdxComponentFamily.APPLICATION, Type = "X3", ServerName = "localhost", Path = root + "/app", Version = "R096.3.12", Status = CAdxComponentStatus.ACTIVE };
                application.Add("application.folders.flddirmain", root + "/app/folders/X3");
                application.Add("application.http.apachedir", root + "/apache");
                application.Add("application.http.useapache", "true");
                application.Add("application.http.mpm_config", "true");
                // Alias, port and URL are present but empty, so the values asserted at the end
                // come from the configurator and the httpd.conf it reads, not from the component.
                application.Add("application.http.alias", string.Empty);
                application.Add("application.http.port", string.Empty);
                application.Add("application.http.url", string.Empty);
                var database = new CAdxComponent(cfg) { Name = "DB1", Family = CAdxComponentFamily.DATABASE, Type = "POSTGRESQL", ServerName = "localhost", Status = CAdxComponentStatus.ACTIVE };
                database.Add("component.database.platform", "UNIX");
                database.Add("database.lornetro.sqlbase", "x3db");
                var runtime = new CAdxComponent(cfg) { Name = "RT1", Family = CAdxComponentFamily.RUNTIME, Type = CAdxComponentType.MAIN, ServerName = "localhost", Path = root + "/runtime", Version = "R096.3.12", Status = CAdxComponentStatus.ACTIVE };
                runtime.Add("component.runtime.platform", "UNIX");
                solution.ComponentApplication = application;
                solution.ComponentDatabase = database;
                solution.ComponentRuntimeMain = runtime;
                using (IAdxAdmin admin = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer("localhost", cfg), cfg))
                {
                    // The install is sent only after Connect reports CST_RESPONSE_OK, and each
                    // call's result is asserted so a setup failure shows here rather than inside
                    // the configurator.
                    Assert.Equal(AdxServer.CST_RESPONSE_OK, admin.Connect());
                    var install = new CAdxInstall(cfg);
                    install.Components.Add(new CAdxComponent(application.ToXml(), cfg));
                    Assert.Equal(AdxServer.CST_RESPONSE_OK, admin.SetAdxInstall(install));
                }

                var configurator = new ApplicationConfigurator(solution, application.ToXml(), runtime.ToXml(), new[] { "/HTTP" }, new ModuleCtrl(), cfg);
                configurator.LaunchConfigurator();

                // The trace must reach its [End] marker before the file checks below mean
                // anything.
                Assert.Contains("[End]", configurator.TraceHelper.ToString());
                string httpdConf = File.ReadAllText(Path.Combine(root, "apache", "conf", "httpd.conf"));
                Assert.Contains("Alias \"/Lornetro_SOL1\" \"" + root + "/app/X3_PUB\"", httpdConf);
                Assert.Contains("#A_D_O_N_I_X_MPM_START #", httpdConf);
                Assert.Contains("<module name=\"SOL1\"", File.ReadAllText(Path.Combine(root, "SOL1", "solution.xml")));
                Assert.Contains("\"application.http.port\": \"8124\"", File.ReadAllText(Path.Combine(root, "SOL1", "solution.json")));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
