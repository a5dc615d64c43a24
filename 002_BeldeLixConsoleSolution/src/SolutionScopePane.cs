using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Solution.ResultPanes;

namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Scope pane of the solution module: the tree of the console's solutions, each with the screens that it opens.
    /// It is not a control: a window that shows the tree sets View; without View (command line) it only holds the console.
    /// </summary>
    public class SolutionScopePane
    {
        private readonly ModuleSolution _moduleSolution;
        private TreeView _view;
        private bool _bSelecting;

        /// <summary>
        /// Scope pane of a module.
        /// </summary>
        public SolutionScopePane(ModuleSolution pModuleSolution)
        {
            _moduleSolution = pModuleSolution;
        }

        /// <summary>The console hosting the module.</summary>
        public IConsole Console { get; set; }

        /// <summary>
        /// Tree shown by a window; selecting a node opens its screen. Setting it fills it.
        /// </summary>
        public TreeView View
        {
            get { return _view; }
            set
            {
                if (_view != null)
                {
                    _view.AfterSelect -= View_AfterSelect;
                }
                _view = value;
                if (_view != null)
                {
                    _view.AfterSelect += View_AfterSelect;
                    CreateElements();
                }
            }
        }

        /// <summary>Solution of the node selected in the tree; null when none.</summary>
        internal IAdxSolution SelectedSolution
        {
            get { return GetSolution(_view?.SelectedNode); }
        }

        /// <summary>
        /// Loads a solution from its host (SolutionCtrl.LoadSolution), then selects its node in the tree unless a node of it is selected.
        /// </summary>
        public bool LoadSolution(IAdxSolution padxSolution)
        {
            if (!_moduleSolution.SolutionCtrl.LoadSolution(padxSolution))
            {
                return false;
            }
            if (_view != null && GetSolution(_view.SelectedNode)?.Name != padxSolution.Name)
            {
                foreach (TreeNode node in _view.Nodes)
                {
                    if (((IAdxSolution)node.Tag).Name == padxSolution.Name)
                    {
                        node.Tag = padxSolution;
                        _bSelecting = true;
                        _view.SelectedNode = node;
                        _bSelecting = false;
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the tree: one node per solution of the console's list, with a child node per screen.
        /// </summary>
        public void CreateElements()
        {
            if (_view == null)
            {
                return;
            }
            IText text = ResourceHelper.GetText(Config.GetConfig(SolutionCST.CST_MODULE_CONFIG_NAME));
            _view.BeginUpdate();
            _view.Nodes.Clear();
            foreach (IAdxSolution adxSolution in _moduleSolution.GetSolutionList().SolutionsValues)
            {
                TreeNode nodeSolution = new TreeNode(adxSolution.Name) { Tag = adxSolution };
                AddScreen(nodeSolution, text.GetText("mnuSolRuntimes"), SolutionScreenType.RUNTIMES);
                AddScreen(nodeSolution, text.GetText("mnuSolScripts"), SolutionScreenType.SCRIPTS);
                AddScreen(nodeSolution, text.GetText("mnuSolSyracuses"), SolutionScreenType.SYRACUSES);
                AddScreen(nodeSolution, text.GetText("mnuSolLinked"), SolutionScreenType.LINKED);
                AddScreen(nodeSolution, text.GetText("mnuSolFolders"), SolutionScreenType.FOLDERS);
                AddScreen(nodeSolution, text.GetText("mnuSolProperties"), SolutionScreenType.PROPERTIES);
                AddScreen(nodeSolution, text.GetText("mnuSolMaintenance"), SolutionScreenType.MAINTENANCE);
                _view.Nodes.Add(nodeSolution);
            }
            _view.EndUpdate();
        }

        private static void AddScreen(TreeNode pNodeSolution, string pstrText, SolutionScreenType pScreenType)
        {
            pNodeSolution.Nodes.Add(new TreeNode(pstrText) { Tag = pScreenType });
        }

        private static IAdxSolution GetSolution(TreeNode pNode)
        {
            if (pNode?.Tag is SolutionScreenType)
            {
                pNode = pNode.Parent;
            }
            return pNode?.Tag as IAdxSolution;
        }

        /// <summary>
        /// Opens the screen of the node selected: the solution screen for a solution node.
        /// </summary>
        private void View_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_bSelecting)
            {
                return;
            }
            IAdxSolution adxSolution = GetSolution(e.Node);
            SolutionCtrl solutionCtrl = _moduleSolution.SolutionCtrl;
            switch (e.Node.Tag is SolutionScreenType ? (SolutionScreenType)e.Node.Tag : SolutionScreenType.SOLUTION)
            {
                case SolutionScreenType.RUNTIMES:
                    solutionCtrl.LoadRuntimesResultPane(adxSolution);
                    break;
                case SolutionScreenType.SCRIPTS:
                    solutionCtrl.LoadScriptsResultPane(adxSolution);
                    break;
                case SolutionScreenType.SYRACUSES:
                    solutionCtrl.LoadSyracusesResultPane(adxSolution);
                    break;
                case SolutionScreenType.LINKED:
                    solutionCtrl.LoadLinkedResultPane(adxSolution);
                    break;
                case SolutionScreenType.FOLDERS:
                    solutionCtrl.LoadFoldersResultPane(adxSolution);
                    break;
                case SolutionScreenType.PROPERTIES:
                    solutionCtrl.LoadPropertiesResultPane(adxSolution);
                    break;
                case SolutionScreenType.MAINTENANCE:
                    solutionCtrl.LoadMaintenanceResultPane(adxSolution);
                    break;
                default:
                    solutionCtrl.LoadSolutionResultPane(adxSolution);
                    break;
            }
        }
    }
}
