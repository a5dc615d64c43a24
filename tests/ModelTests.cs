/*
 * Covers the solution and component model without a server. A solution.xml written by
 * SolutionHelper is loaded back through FromXml, a component's Status is mapped to and from the
 * text of its install-status key, and main runtimes are looked up by name and host. Each test
 * builds its objects in memory from Config.GetConfig(), and only the first touches disk, in a
 * random temporary folder.
 */
using System.IO;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources.Configuration;
using Xunit;

namespace BeldeLix.Console.Tests
{
    public class ModelTests
    {
        [Fact]
        public void SolutionFileWrittenBySolutionHelperIsReadBack()
        {
            Config cfg = Config.GetConfig();
            var solution = new CAdxSolution("SOL1", cfg) { Type = "X3", Label = "Test solution", Server = "host1.example.com", ConfigPath = "/sol/SOL1" };
            IAdxComponent runtime = CAdxComponentFactory.GetAdxComponentFromType(CAdxComponentFamily.RUNTIME, false, cfg);
            runtime.Name = "RT1";
            runtime.Type = CAdxComponentType.MAIN;
            runtime.ServerName = "host1";
            runtime.Status = CAdxComponentStatus.ACTIVE;
            runtime.Add("runtime.adxd.adxport", "1801");
            solution.ComponentRuntimeMain = runtime;
            solution.ComponentApplication = new CAdxComponent(cfg) { Name = "SOL1", Family = CAdxComponentFamily.APPLICATION, Type = "X3", ServerName = "host2", Status = CAdxComponentStatus.IDLE };
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

            // The second argument is null here, and only the solution's components are passed to
            // be written to dir.
            new SolutionHelper(solution, null, cfg).SaveSolutionXml(dir, solution.Components, "solution.xml");
            var xml = new XmlDocument();
            xml.Load(Path.Combine(dir, "solution.xml"));
            IAdxSolution read = new CAdxSolution(cfg).FromXml(xml);

            Assert.Equal("SOL1", read.Name);
            Assert.Equal("/sol/SOL1", read.ConfigPath);
            // Two components come back: the runtime and the application set above, with no
            // database.
            Assert.Equal(2, read.Components.Count);
            Assert.Equal("host1", read.ComponentRuntimeMain.ServerName);
            Assert.Equal(CAdxComponentStatus.ACTIVE, read.ComponentRuntimeMain.Status);
            Assert.Equal("1801", read.ComponentRuntimeMain.GetStringValue("runtime.adxd.adxport"));
            // Reading back links each component to the very solution object that read it.
            Assert.Same(read, read.ComponentRuntimeMain.Solution);
            Assert.Equal("host2", read.ComponentApplication.ServerName);
            Assert.Equal(CAdxComponentStatus.IDLE, read.ComponentApplication.Status);
        }

        [Fact]
        public void StatusIsTheTextOfTheInstallStatusKey()
        {
            var xml = new XmlDocument();
            // The stored text UPDATE is upper-case and still maps to CAdxComponentStatus.UPDATE.
            xml.LoadXml("<module name=\"RT1\" family=\"RUNTIME\" type=\"MAIN\"><component.runtime.installstatus>UPDATE</component.runtime.installstatus></module>");
            var component = new CAdxComponent(xml, Config.GetConfig());
            Assert.Equal(CAdxComponentStatus.UPDATE, component.Status);

            component.Status = CAdxComponentStatus.IDLE;
            // Writing a status stores its lower-case text, here idle.
            Assert.Equal("idle", component.ToXml().SelectSingleNode("/module/component.runtime.installstatus").InnerText);

            // Unrecognized text gives NOK and an empty value gives STATUS_NOT_SET, while a key
            // that was never set reads as null.
            component["component.runtime.installstatus"] = "UNKNOW";
            Assert.Equal(CAdxComponentStatus.NOK, component.Status);
            component["component.runtime.installstatus"] = "";
            Assert.Equal(CAdxComponentStatus.STATUS_NOT_SET, component.Status);
            Assert.Null(component.GetStringValue("component.runtime.version"));
        }

        [Fact]
        public void MainRuntimeIsFoundByNameAndShortOrFullHostName()
        {
            Config cfg = Config.GetConfig();
            var solution = new CAdxSolution("SOL1", cfg) { Server = "host2.example.com" };
            solution.Components.Add(new CAdxComponent(cfg) { Name = "RT", Family = CAdxComponentFamily.RUNTIME, Type = CAdxComponentType.MAIN, ServerName = "host1.example.com" });
            solution.Components.Add(new CAdxComponent(cfg) { Name = "RT", Family = CAdxComponentFamily.RUNTIME, Type = CAdxComponentType.MAIN, ServerName = "host2" });

            // Names match regardless of case, and a full host name matches a component whose
            // ServerName is its short form: rt with host2.example.com finds the second runtime.
            Assert.Equal("host2", solution.GetComponentRuntimeMain("rt", "host2.example.com").ServerName);
            Assert.Equal("host1.example.com", solution.GetComponentRuntimeMain("RT", "host1").ServerName);
            // Without a host, the first match in Components order is expected, the one on
            // host1.example.com.
            Assert.Equal("host1.example.com", solution.GetComponentRuntimeMain("RT").ServerName);
            // A host whose short name is host1 but whose domain differs matches neither runtime.
            Assert.Null(solution.GetComponentRuntimeMain("RT", "host1.other.com"));
            // The expected default is the runtime whose ServerName is the short form of the
            // solution's Server.
            Assert.Equal("host2", solution.DefaultMainRuntimeComponent.ServerName);
            Assert.Equal(2, solution.ComponentRuntimeMains.Count);
        }
    }
}
