/*
 * Runs a folder export on UNIX for a PostgreSQL solution and checks the files written to the save
 * folder SOL1/SEED/SVG1. The test lays out a FIL directory with a .fde and an .srf, a runtime
 * .profile that puts root/bin on PATH, a valfil tool that writes "data" to a .dat file, and a psql
 * tool that logs PGPASSWORD and prints " 42". The export must combine these into a .dat, a .seq
 * and a rewritten .srf, with every step reported ok. The server is stopped in finally.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.Stubs;
using Xunit;

namespace BeldeLix.Console.Tests
{
    public class FolderExportTests
    {
        [Fact]
        public void UnixExportOfAPostgreSqlFolderWritesDataSequenceAndSrfFiles()
        {
            Config cfg = Config.GetConfig();
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            AdminServer server = AdminServer.Start(Path.Combine(root, "home"), 0, 0, "adm", "secret");
            try
            {
                // Registered as "localhost", the host name every component below is placed on.
                ServerProvider.SetServer("localhost", "adm", "secret", server.Port.ToString(), cfg);
                string fil = Directory.CreateDirectory(Path.Combine(root, "SOL1", "SEED", "FIL")).FullName;
                File.WriteAllText(Path.Combine(fil, "ITMMASTER.fde"), "fde\n");
                // Five lines; the expected output rewrites only the fourth, so the line count and
                // order matter.
                File.WriteAllText(Path.Combine(fil, "ITMMASTER.srf"), "AdxFJ\nline2\nline3\nline4\nline5\n");
                Directory.CreateDirectory(Path.Combine(root, "runtime"));
                File.WriteAllText(Path.Combine(root, "runtime", ".profile"), "PATH=" + root + "/bin:$PATH; export PATH\n");
                // Stand-ins for the runtime's valfil (writes the .dat named by its last argument) and for psql.
                WriteTool(Path.Combine(root, "bin"), "valfil", "for a in \"$@\"; do last=$a; done\necho data > \"${last#*.}.dat\"\n");
                // psql writes the password it received through the environment to psql.log and
                // prints " 42" with its leading space, the value later expected unchanged in
                // ITMMASTER.seq.
                WriteTool(Path.Combine(root, "pg", "bin"), "psql", "echo \"PGPASSWORD=$PGPASSWORD\" > " + root + "/psql.log\necho \" 42\"\n");

                var solution = new CAdxSolution("SOL1", cfg) { Type = "X3", Server = "localhost", ConfigPath = root + "/SOL1" };
                var database = new CAdxComponent(cfg) { Name = "DB1", Family = CAdxComponentFamily.DATABASE, Type = "POSTGRESQL", ServerName = "localhost", Status = CAdxComponentStatus.ACTIVE };
                database.Add("component.database.platform", "UNIX");
                database.Add("database.lornetro.sqlbase", "x3db");
                database.Add("database.software.sqlinternalpwd", AdxServer.CryptPasswd("manager"));
                var runtime = new CAdxComponent(cfg) { Name = "RT1", Family = CAdxComponentFamily.RUNTIME, Type = CAdxComponentType.MAIN, ServerName = "localhost", Path = root + "/runtime", Version = "R094.1.1", Status = CAdxComponentStatus.ACTIVE };
                runtime.Add("component.runtime.platform", "UNIX");
                // runtime.odbc.tools points at root/pg, whose bin holds the psql written above.
                runtime.Add("runtime.odbc.tools", root + "/pg");
                solution.ComponentApplication = new CAdxComponent(cfg) { Name = "SOL1", Family = CAdxComponentFamily.APPLICATION, Type = "X3", ServerName = "localhost", Version = "R094.1.1" };
                solution.ComponentDatabase = database;
                solution.ComponentRuntimeMain = runtime;

                // CST_EXPORT_FOLDER with folder SEED and save folder SVG1 sends the output to
                // SOL1/SEED/SVG1 under the solution's ConfigPath.
                var configurator = new FolderConfigurator(solution, solution, runtime.ToXml(), FolderConfigurator.CST_EXPORT_FOLDER,
                    false, false, false, "SEED", null, "SVG1", true, false, 0, cfg);
                configurator.LaunchConfigurator();

                string[] statuses = configurator.XmlProgress.SelectNodes("/progress/step/status").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
                Assert.Equal(new[] { "ok", "ok", "ok", "ok", "ok" }, statuses);
                string svg = Path.Combine(root, "SOL1", "SEED", "SVG1");
                // valfil strips its last argument up to and including the first dot and writes
                // "data" to that name plus .dat in its working directory, so this file shows it
                // ran in SVG1 with a last argument whose remaining part was ITMMASTER.
                Assert.Equal("data\n", File.ReadAllText(Path.Combine(svg, "ITMMASTER.dat")));
                // The sequence value is kept as psql printed it, leading space included, followed
                // by one newline.
                Assert.Equal(" 42\n", File.ReadAllText(Path.Combine(svg, "ITMMASTER.seq")));
                // Only the fourth line changes, to 2, tab, 1K and two tabs; lines one to three and
                // five are copied unchanged.
                Assert.Equal("AdxFJ\nline2\nline3\n2\t1K\t\t\nline5\n", File.ReadAllText(Path.Combine(svg, "ITMMASTER.srf")));
                // The internal password, stored through CryptPasswd, reaches psql decrypted in the
                // PGPASSWORD environment variable.
                Assert.Equal("PGPASSWORD=manager\n", File.ReadAllText(Path.Combine(root, "psql.log")));
            }
            finally
            {
                server.Stop();
            }
        }

        private static void WriteTool(string pstrDir, string pstrName, string pstrBody)
        {
            // Creates the directory first, since neither bin nor pg/bin exists before the first
            // call.
            Directory.CreateDirectory(pstrDir);
            string strPath = Path.Combine(pstrDir, pstrName);
            File.WriteAllText(strPath, "#!/bin/sh\n" + pstrBody);
            // chmod 755 with WaitForExit makes the tool executable before the configurator can
            // call it.
            Process.Start("chmod", "755 " + strPath).WaitForExit();
        }
    }
}
