/*
 * Drives the console form with the fixture's module. Each test saves SOL1 through the controller,
 * adds it to the console list and saves that list. It then builds a window, selects a screen node
 * under SOL1 and inspects the panel shown. Panels and their child controls are found by walking
 * the control tree by type, not by name.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.MainForms;
using BeldeLix.Console.Solution.ResultPanes;
using Xunit;

namespace BeldeLix.Console.Tests
{
    /// <summary>
    /// The console window with the solution module, against the stand-in admin server.
    /// </summary>
    public class WindowTests : SolutionModuleFixture
    {
        [Fact]
        public void FoldersNodeShowsTheFoldersPanelWithTheFoldersOfTheHost()
        {
            CAdxSolution solution = NewSolution("active");
            Assert.True(_ctrl.SaveSolution(solution, null, false, _cfg));
            Directory.CreateDirectory(Path.Combine(_strRoot, "app"));
            File.WriteAllText(Path.Combine(_strRoot, "app", "FOLDERS.xml"), "<INFOFOLDERS><ACTUAL>"
                + "<FOLDER ID=\"X3\"><VERSION>12.0.31</VERSION><RELEASE>12.0</RELEASE><PATCH>31</PATCH><UPDATE>2024-01-01</UPDATE><LANGS>ENG</LANGS></FOLDER>"
                + "<FOLDER ID=\"SEED\"><VERSION>12.0.31</VERSION><RELEASE>12.0</RELEASE><PATCH>31</PATCH><UPDATE>2024-01-01</UPDATE><LANGS>ENG</LANGS><ORIGINE>X3</ORIGINE></FOLDER>"
                + "</ACTUAL></INFOFOLDERS>");
            // This happens before Frm_Console is constructed, and the later lookup of the SOL1
            // tree node depends on it.
            _module.GetSolutionList().Add("SOL1", solution);
            _module.SaveSolutions();

            using (Frm_Console window = new Frm_Console(_cfg))
            {
                SolutionFoldersPanel panel = ShowScreen<SolutionFoldersPanel>(window, SolutionScreenType.FOLDERS);
                ListView folders = FindControls(panel).OfType<ListView>().Single();
                // Row order is not asserted, because the names are sorted before they are
                // compared.
                Assert.Equal(new[] { "SEED", "X3" }, folders.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(s => s));
                window.Close();
            }
        }

        [Fact]
        public void ScriptsNodeOfAPostgreSqlSolutionListsTheFilesOfItsScriptsFolder()
        {
            CAdxSolution solution = NewSolution("active");
            string strScripts = Path.Combine(_strRoot, "db", "scripts");
            // The scripts folder key is set before saving, so the saved solution carries it. The
            // panel should show this path in exactly one label and list the single empty file.
            solution.ComponentDatabase.SetOrAdd("database.lornetro.sqldirscr", strScripts);
            Assert.True(_ctrl.SaveSolution(solution, null, false, _cfg));
            Directory.CreateDirectory(strScripts);
            File.WriteAllText(Path.Combine(strScripts, "createdb.sh"), "");
            _module.GetSolutionList().Add("SOL1", solution);
            _module.SaveSolutions();

            using (Frm_Console window = new Frm_Console(_cfg))
            {
                SolutionSqlScriptsPanel panel = ShowScreen<SolutionSqlScriptsPanel>(window, SolutionScreenType.SCRIPTS);
                Assert.Single(FindControls(panel).OfType<Label>(), l => l.Text.Contains(strScripts));
                Assert.Equal(new[] { "createdb.sh" }, FindControls(panel).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text));
                window.Close();
            }
        }

        /// <summary>
        /// Shows the window, selects the screen given under SOL1 in its tree and returns the panel shown.
        /// </summary>
        private static TPanel ShowScreen<TPanel>(Frm_Console pWindow, SolutionScreenType pScreen) where TPanel : Control
        {
            pWindow.Show();
            // Single fails the test here if the tree has no top-level SOL1 node or has more than
            // one.
            TreeNode nodeSolution = pWindow.TreeView.Nodes.Cast<TreeNode>().Single(n => n.Text == "SOL1");
            // The screen node is matched by its Tag being the requested SolutionScreenType, not by
            // its text.
            pWindow.TreeView.SelectedNode = nodeSolution.Nodes.Cast<TreeNode>().Single(n => n.Tag is SolutionScreenType type && type == pScreen);
            // Processes pending window messages so that the selection's handlers run before the
            // panel is searched for.
            Application.DoEvents();
            return FindControls(pWindow).OfType<TPanel>().Single();
        }

        private static System.Collections.Generic.IEnumerable<Control> FindControls(Control pParent)
        {
            // Depth-first: each child is yielded before its descendants. Enumeration is lazy, so
            // the tree is read only when the caller iterates.
            foreach (Control child in pParent.Controls)
            {
                yield return child;
                foreach (Control grandChild in FindControls(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
