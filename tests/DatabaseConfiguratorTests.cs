/*
 * Drives DatabaseConfigurator for a PostgreSQL solution on the fixture's server and judges it by
 * the status list in XmlProgress and by the files and psql log left under _strRoot.
 * SolutionModuleFixture supplies _ctrl, _cfg, _strRoot, NewSolution and WriteTool. The tests pass
 * 1 and 2 as the constructor's integer argument, and expect four and five steps respectively.
 */
using System.IO;
using System.Linq;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Solution.Configurators;
using Xunit;

namespace BeldeLix.Console.Tests
{
    /// <summary>
    /// The database configurator of a PostgreSQL solution, with the module's SolutionCtrl, against the stand-in.
    /// </summary>
    public class DatabaseConfiguratorTests : SolutionModuleFixture
    {
        [Fact]
        public void ManualPostgreSqlConfigurationWritesTheScriptAndSavesTheSolution()
        {
            CAdxSolution solution = NewSolution("idle");
            // With manualconf set, the run is expected to finish with createdb.sh in strScripts
            // and the solution saved with the database marked active.
            solution.ComponentDatabase.Set("component.database.manualconf", "True");
            // As the launcher's -database: the component of the parameter sheet, with the dictionary's defaults.
            IAdxComponent database = _ctrl.GetComponentFromXmlValue(_ctrl.GetXmlValueFromComponent(solution.ComponentDatabase, solution));
            // Type is set after the round trip through the parameter sheet, on the copy that
            // reaches the configurator as XML.
            database.Type = "POSTGRESQL";
            string strScripts = Directory.CreateDirectory(Path.Combine(_strRoot, "scripts")).FullName;
            var configurator = new DatabaseConfigurator(solution, database.ToXml(), 1, strScripts, _ctrl, _cfg);

            configurator.LaunchConfigurator();

            Assert.Equal(new[] { "ok", "ok", "ok", "ok" }, Statuses(configurator));
            string strScript = File.ReadAllText(Path.Combine(strScripts, "createdb.sh"));
            // psql is run from _strRoot/pg/bin against localhost:5432 as postgres on the postgres
            // database; the quoted 'EOF' heredoc stops shell expansion, and login, pwd and base
            // are expanded by psql through its :"..." and :'...' forms.
            Assert.Contains("PSQL=\"" + _strRoot + "/pg/bin/psql\"\n\"$PSQL\" -h 'localhost' -p '5432' -U 'postgres' -d postgres", strScript);
            Assert.Contains("-v login='x3user' -v pwd='x3pwd' -v base='x3db' <<'EOF'\nCREATE ROLE :\"login\" LOGIN CREATEROLE PASSWORD :'pwd';\nCREATE DATABASE :\"base\" OWNER :\"login\";\n", strScript);
            var solutionXml = new XmlDocument();
            solutionXml.Load(Path.Combine(_strRoot, "SOL1", "solution.xml"));
            // The saved solution.xml records the database module's installstatus as active.
            Assert.Equal("active", solutionXml.SelectSingleNode("/solution/module[@family='DATABASE']/component.database.installstatus").InnerText);
        }

        [Fact]
        public void PostgreSqlCheckFailsWhenPsqlListsNoDatabase()
        {
            // Like psql -c '\q', the tool prints nothing; it logs its arguments.
            WriteTool(Path.Combine(_strRoot, "pg", "bin"), "psql", "echo \"$*\" > " + _strRoot + "/psql.log\n");
            CAdxSolution solution = NewSolution("idle");
            var configurator = new DatabaseConfigurator(solution, solution.ComponentDatabase.ToXml(), 2, null, _ctrl, _cfg);

            configurator.LaunchConfigurator();

            // The first step fails on the empty psql output and the four after it stay in wait, so
            // nothing runs after a failed check.
            Assert.Equal(new[] { "ko", "wait", "wait", "wait", "wait" }, Statuses(configurator));
            // The server is checked by its administrator, on its maintenance database.
            Assert.StartsWith("-d postgres -U postgres -h localhost -t -A -c ", File.ReadAllText(Path.Combine(_strRoot, "psql.log")));
        }

        private static string[] Statuses(DatabaseConfigurator pConfigurator)
        {
            // Returns each step's status text in document order.
            return pConfigurator.XmlProgress.SelectNodes("/progress/step/status").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }
    }
}
