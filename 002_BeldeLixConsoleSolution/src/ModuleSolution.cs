using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;

namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// The solution module of the console: the console's list of solutions, its scope pane, its controller,
    /// its menu and its toolbar. Its assembly holds the scripts that the configurators embed
    /// (BeldeLix.Console.Solution.Configurators.&lt;file&gt;).
    /// </summary>
    public class ModuleSolution
    {
        private Config _cfgConfig;

        /// <summary>
        /// Module not loaded yet.
        /// </summary>
        public ModuleSolution()
        {
        }

        /// <summary>Controller of the module (set by ModuleInit).</summary>
        public SolutionCtrl SolutionCtrl { get; private set; }

        /// <summary>Scope pane of the module, the tree of the solutions (set by ModuleInit).</summary>
        public SolutionScopePane ModuleScopePane { get; private set; }

        /// <summary>The console's list of solutions (set by ModuleLoad).</summary>
        public CAdxSolutionList CAdxSolutionList { get; private set; }

        /// <summary>Menu of the module: one entry whose Childs open the screens of the solution selected.</summary>
        public IMenuEntry[] ModuleMenu { get; set; }

        /// <summary>Toolbar of the module: the same entries as the Childs of the menu, at the same indices.</summary>
        public IToolBarButton[] ModuleToolBar { get; set; }

        /// <summary>
        /// Loads the settings of the module and the console's list of solutions (empty when the file is missing).
        /// </summary>
        public bool ModuleLoad()
        {
            _cfgConfig = Config.GetConfig(SolutionCST.CST_MODULE_CONFIG_NAME);
            CAdxSolutionList = new CAdxSolutionList(_cfgConfig);
            string strFile = GetSolutionListFile();
            if (File.Exists(strFile))
            {
                XmlDocument xmlList = new XmlDocument();
                xmlList.Load(strFile);
                CAdxSolutionList.FromXml(xmlList);
            }
            return true;
        }

        /// <summary>
        /// Creates the scope pane for the console, the controller, the menu and the toolbar.
        /// </summary>
        public bool ModuleInit(IConsole pConsole)
        {
            ModuleScopePane = new SolutionScopePane(this) { Console = pConsole };
            SolutionCtrl = new SolutionCtrl(this, ModuleScopePane, _cfgConfig);
            CreateMenuAndToolBar();
            ModuleScopePane.CreateElements();
            return true;
        }

        /// <summary>
        /// The console's list of solutions (the same list as CAdxSolutionList).
        /// </summary>
        public CAdxSolutionList GetSolutionList()
        {
            return CAdxSolutionList;
        }

        /// <summary>
        /// Removes a solution from the console's list and saves the list.
        /// </summary>
        public void DelSolution(IAdxSolution padxSolution)
        {
            CAdxSolutionList.Remove(padxSolution.Name);
            SaveSolutions();
        }

        /// <summary>
        /// Writes the console's list of solutions into its file of the settings folder.
        /// </summary>
        public void SaveSolutions()
        {
            Directory.CreateDirectory(Config.CONFIGHOME);
            using (XmlWriter writer = XmlWriter.Create(GetSolutionListFile(), new XmlWriterSettings { Indent = true }))
            {
                CAdxSolutionList.ToXml().Save(writer);
            }
        }

        private static string GetSolutionListFile()
        {
            return Config.CONFIGHOME + Config.LocalPlatformSep + SolutionCST.CST_DEFAULT_SOLUTION_LIST_FILE;
        }

        /// <summary>
        /// The screens and actions of the menu and of the toolbar, at the indices that SolutionCtrl.UpdateModuleMenuAndToolBar uses
        /// (4 solution, 5 runtimes, 6 scripts, 7 Syracuse, 8 folders).
        /// </summary>
        private void CreateMenuAndToolBar()
        {
            IText text = ResourceHelper.GetText(_cfgConfig);
            var lstActions = new List<KeyValuePair<string, Action<IAdxSolution>>>
            {
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolProperties", SolutionCtrl.LoadPropertiesResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolEditXml", SolutionCtrl.LoadSolEditorResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolRemove", p => SolutionCtrl.DelSolution(p)),
                new KeyValuePair<string, Action<IAdxSolution>>(null, null),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolSolution", SolutionCtrl.LoadSolutionResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolRuntimes", SolutionCtrl.LoadRuntimesResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolScripts", SolutionCtrl.LoadScriptsResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolSyracuses", SolutionCtrl.LoadSyracusesResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolFolders", SolutionCtrl.LoadFoldersResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolLinked", SolutionCtrl.LoadLinkedResultPane),
                new KeyValuePair<string, Action<IAdxSolution>>("mnuSolMaintenance", SolutionCtrl.LoadMaintenanceResultPane)
            };

            IMenuEntry menuSolution = new CMenuEntry(text.GetText("mnuSolution"), null);
            var lstButtons = new List<IToolBarButton>();
            foreach (KeyValuePair<string, Action<IAdxSolution>> action in lstActions)
            {
                if (action.Key == null)
                {
                    menuSolution.Childs.Add(new CMenuEntry { Separator = true });
                    lstButtons.Add(new CToolBarButton { Separator = true });
                    continue;
                }
                Action<IAdxSolution> open = action.Value;
                EventHandler clicked = (sender, e) =>
                {
                    IAdxSolution adxSolution = ModuleScopePane.SelectedSolution;
                    if (adxSolution != null)
                    {
                        open(adxSolution);
                    }
                };
                menuSolution.Childs.Add(new CMenuEntry(text.GetText(action.Key), null, clicked));
                lstButtons.Add(new CToolBarButton(null, clicked) { Text = text.GetText(action.Key), ToolTipText = text.GetText(action.Key) });
            }
            ModuleMenu = new[] { menuSolution };
            ModuleToolBar = lstButtons.ToArray();
        }
    }
}
