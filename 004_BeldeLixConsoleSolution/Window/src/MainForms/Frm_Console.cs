/*
 * Hosts the solution module in a window. Main first registers the server accounts given as
 * -account arguments in the configuration. The constructor then lays out the tree, the strips and
 * the status bar, loads and initialises the module, and hands it the tree. The module drives the
 * right-hand panel and the status bar through IConsole, whose FastDialog is the form itself. Menu
 * and toolbar items keep their module entry in Tag and are resynced after each click, so their
 * state follows the module. The Database menu item opens Frm_DatabaseType for the solution above
 * the selected tree node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Solution;

namespace BeldeLix.Console.MainForms
{
    /// <summary>
    /// The console window: the module's tree on the left, its result panel on the right,
    /// its menu and toolbar on top and a status bar that also shows the alerts.
    /// </summary>
    public class Frm_Console : Form, IConsole, IFastDialog
    {
        private readonly Config _cfgConfig;
        private readonly IText _txtHelper;
        private readonly ModuleSolution _moduleSolution;

        private readonly MenuStrip _menuStrip = new MenuStrip();
        private readonly ToolStrip _toolStrip = new ToolStrip();
        private readonly StatusStrip _statusStrip = new StatusStrip();
        private readonly ToolStripStatusLabel _statusLabel = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel _alertLabel = new ToolStripStatusLabel();
        private readonly SplitContainer _splitContainer = new SplitContainer();
        private readonly TreeView _treeView = new TreeView();
        /// <summary>
        /// The panel shown on the right; the form disposes it when it is replaced or removed.
        /// </summary>
        private UserControl _modulePanel;

        /// <summary>
        /// Entry point: shows the console window with the solution module. The admin server accounts are given
        /// as to the launcher: -account:'host=&lt;host&gt;;[host=&lt;host&gt;;]user=&lt;user&gt;;pass=&lt;password&gt;;port=&lt;port&gt;'.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The configuration is fetched before the arguments are read, so the accounts are
            // registered in it before the form is built with it.
            Config config = Config.GetConfig();
            foreach (string strArg in args)
            {
                // Other arguments are ignored, and each -account: argument registers its own
                // hosts.
                if (strArg.StartsWith("-account:"))
                {
                    // Surrounding single or double quotes are trimmed, so -account:'host=a;user=u'
                    // is passed on as host=a;user=u.
                    SetAccount(strArg.Substring("-account:".Length).Trim('\'', '"'), config);
                }
            }
            // Visual styles are enabled before the first window is created.
            Application.EnableVisualStyles();
            Application.Run(new Frm_Console(config));
        }

        /// <summary>
        /// Registers the account of each host of 'host=h1;host=h2;user=u;pass=p;port=n'.
        /// </summary>
        private static void SetAccount(string pstrAccount, Config pConfig)
        {
            // Hosts go to a list because the key may repeat; every other key goes to the
            // dictionary.
            List<string> lstHosts = new List<string>();
            Dictionary<string, string> dicValues = new Dictionary<string, string>();
            foreach (string strToken in pstrAccount.Split(';'))
            {
                int nPos = strToken.IndexOf('=');
                // Tokens with no '=' (nPos -1) or with nothing before it (nPos 0) are skipped.
                if (nPos > 0 && strToken.Substring(0, nPos).Trim() == "host")
                {
                    lstHosts.Add(strToken.Substring(nPos + 1).Trim());
                }
                else if (nPos > 0)
                {
                    // A repeated key keeps its last value.
                    dicValues[strToken.Substring(0, nPos).Trim()] = strToken.Substring(nPos + 1).Trim();
                }
            }
            // A missing key leaves its variable null, and that null is passed on to SetServer as
            // is.
            dicValues.TryGetValue("user", out string strUser);
            dicValues.TryGetValue("pass", out string strPwd);
            dicValues.TryGetValue("port", out string strPort);
            // With no host token nothing is registered. For example, 'host=a;host=b;user=u;port=n'
            // calls SetServer twice, for a and then for b, with the same user, pass and port.
            foreach (string strHost in lstHosts)
            {
                ServerProvider.SetServer(strHost, strUser, strPwd, strPort, pConfig);
            }
        }

        /// <summary>
        /// Builds the window and loads the solution module into it.
        /// </summary>
        public Frm_Console(Config pConfig)
        {
            _cfgConfig = pConfig;
            // The text helper must exist before the first GetText call, which sets the title.
            _txtHelper = ResourceHelper.GetText(_cfgConfig);

            Text = _txtHelper.GetText("frmConsole");
            Width = 1200;
            Height = 800;

            _splitContainer.Dock = DockStyle.Fill;
            // With Panel1 fixed, resizing the window widens or narrows only the module panel and
            // leaves the tree's width alone.
            _splitContainer.FixedPanel = FixedPanel.Panel1;
            _treeView.Dock = DockStyle.Fill;
            // The selected node stays highlighted when focus leaves the tree, and the Database
            // entry reads that selection.
            _treeView.HideSelection = false;
            _splitContainer.Panel1.Controls.Add(_treeView);
            // Spring lets the alert label take all the width left over by the status label.
            _alertLabel.Spring = true;
            _alertLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // The bar keeps its height when both of its texts are empty.
            _statusStrip.AutoSize = false;
            _statusStrip.Height = 23;
            _statusStrip.Items.Add(_statusLabel);
            _statusStrip.Items.Add(_alertLabel);
            // Docking is laid out from the last control added back to the first. So the status
            // strip takes the bottom edge, the menu takes the top edge above the toolbar, and the
            // split container fills what remains.
            Controls.Add(_splitContainer);
            Controls.Add(_toolStrip);
            Controls.Add(_menuStrip);
            Controls.Add(_statusStrip);
            MainMenuStrip = _menuStrip;
            // The tree starts 280 pixels wide, and the fixed Panel1 keeps that width when the
            // window is resized.
            _splitContainer.SplitterDistance = 280;

            _moduleSolution = new ModuleSolution();
            // ModuleInit runs only when ModuleLoad succeeded; when either fails, the tree is not
            // given to the scope pane.
            if (_moduleSolution.ModuleLoad() && _moduleSolution.ModuleInit(this))
            {
                _moduleSolution.ModuleScopePane.View = _treeView;
            }
            // The strips are built last because they read the module's menu and toolbar; null
            // lists give an empty menu with only the Database entry.
            BuildStrips();
        }

        /// <summary>The tree of the module.</summary>
        public TreeView TreeView
        {
            get { return _treeView; }
        }

        #region IConsole

        /// <summary>The alerts are shown in the status bar.</summary>
        public IFastDialog FastDialog
        {
            // Returning the form sends the module's alerts to Alert and CloseAlert below.
            get { return this; }
        }

        /// <summary>Shows ppanel on the right (null: removes the panel shown).</summary>
        public bool SetModulePanel(UserControl ppanel)
        {
            // A null panel only removes the current one; its result is always true.
            if (ppanel == null)
            {
                return UnloadModulePanel();
            }
            // The previous panel is removed and disposed before ppanel takes its place.
            UnloadModulePanel();
            _modulePanel = ppanel;
            ppanel.Dock = DockStyle.Fill;
            _splitContainer.Panel2.Controls.Add(ppanel);
            // The strips are resynced because the module's checked and visible states may change
            // along with its panel.
            SyncStrips();
            return true;
        }

        /// <summary>Removes the panel shown on the right.</summary>
        public bool UnloadModulePanel()
        {
            if (_modulePanel != null)
            {
                _splitContainer.Panel2.Controls.Remove(_modulePanel);
                // Once removed, the panel is disposed and cannot be shown again.
                _modulePanel.Dispose();
                _modulePanel = null;
            }
            return true;
        }

        /// <summary>Writes pstrText into the status bar.</summary>
        public void SetStatusText(string pstrText)
        {
            ShowInStatus(_statusLabel, pstrText);
        }

        /// <summary>Shows the alert in the status bar.</summary>
        public void Alert(IConsoleAlertIcon pIcon, string pstrMessage)
        {
            // Only the Exclamation icon adds a mark: Exclamation with "Busy" shows "! Busy", while
            // any other icon shows "Busy".
            ShowInStatus(_alertLabel, (pIcon == IConsoleAlertIcon.Exclamation ? "! " : "") + pstrMessage);
        }

        /// <summary>Clears the alert.</summary>
        public void CloseAlert()
        {
            // An empty text clears the alert; the strip keeps its fixed height.
            ShowInStatus(_alertLabel, string.Empty);
        }

        private void ShowInStatus(ToolStripStatusLabel pLabel, string pstrText)
        {
            // Calls from another thread are marshalled to the UI thread through the blocking
            // Invoke, and the caller then returns without touching the label itself.
            if (InvokeRequired)
            {
                Invoke(new Action(() => ShowInStatus(pLabel, pstrText)));
                return;
            }
            pLabel.Text = pstrText;
            // Refresh repaints the strip at once, so the text shows even while the UI thread is
            // still busy in the calling code.
            _statusStrip.Refresh();
        }

        #endregion

        #region Menu and toolbar

        /// <summary>
        /// Builds the menu and the toolbar from the module's entries, plus the window's Database entry.
        /// </summary>
        private void BuildStrips()
        {
            // Clearing first lets the strips be built again from the module's current entries.
            _menuStrip.Items.Clear();
            _toolStrip.Items.Clear();
            foreach (IMenuEntry entry in _moduleSolution.ModuleMenu ?? new IMenuEntry[0])
            {
                _menuStrip.Items.Add(NewMenuItem(entry));
            }
            // The Database entry is always added after the module's entries, so it sits last on
            // the menu.
            ToolStripMenuItem dbItem = new ToolStripMenuItem(_txtHelper.GetText("mnuDatabase"));
            dbItem.Click += DatabaseItem_Click;
            _menuStrip.Items.Add(dbItem);

            foreach (IToolBarButton button in _moduleSolution.ModuleToolBar ?? new IToolBarButton[0])
            {
                if (button.Separator)
                {
                    // Separators keep their entry in Tag so that SyncStrips can hide or show them
                    // too.
                    _toolStrip.Items.Add(new ToolStripSeparator() { Tag = button });
                    continue;
                }
                // A button with no Text is labelled with its tooltip text instead.
                ToolStripButton item = new ToolStripButton(button.Text ?? button.ToolTipText, button.Icon?.ToBitmap()) { Tag = button, ToolTipText = button.ToolTipText };
                // A button with an icon shows only the image, and a button without one shows only
                // its text.
                item.DisplayStyle = button.Icon == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;
                // Each click is forwarded to the module's button, and then the strips are resynced
                // to show the states the click changed.
                item.Click += (sender, e) => { button.PerformClick(); SyncStrips(); };
                _toolStrip.Items.Add(item);
            }
            SyncStrips();
        }

        private ToolStripItem NewMenuItem(IMenuEntry pEntry)
        {
            if (pEntry.Separator)
            {
                return new ToolStripSeparator() { Tag = pEntry };
            }
            ToolStripMenuItem item = new ToolStripMenuItem(pEntry.Text, pEntry.Icon?.ToBitmap()) { Tag = pEntry };
            // Child entries become drop-down items, built recursively to any depth.
            foreach (IMenuEntry child in pEntry.Childs)
            {
                item.DropDownItems.Add(NewMenuItem(child));
            }
            // Only leaf entries forward clicks; an entry with children just opens its drop-down.
            if (pEntry.Childs.Count == 0)
            {
                item.Click += (sender, e) => { pEntry.PerformClick(); SyncStrips(); };
            }
            return item;
        }

        /// <summary>
        /// Reflects Checked, Pushed and Visible of the module's entries on the strips.
        /// </summary>
        private void SyncStrips()
        {
            foreach (ToolStripItem item in _toolStrip.Items)
            {
                // Only items tagged with a module button take its state.
                if (item.Tag is IToolBarButton button)
                {
                    item.Visible = button.Visible;
                    if (item is ToolStripButton toolButton)
                    {
                        // The module's Pushed state is shown as the button's Checked look.
                        toolButton.Checked = button.Pushed;
                    }
                }
            }
            // Menu items take only Checked, recursing into their drop-downs.
            SyncMenuItems(_menuStrip.Items);
        }

        private static void SyncMenuItems(ToolStripItemCollection pItems)
        {
            foreach (ToolStripItem item in pItems)
            {
                // Separators and the Database entry, which has no IMenuEntry tag, are skipped
                // along with their children.
                if (item is ToolStripMenuItem menuItem && menuItem.Tag is IMenuEntry entry)
                {
                    menuItem.Checked = entry.Checked;
                    SyncMenuItems(menuItem.DropDownItems);
                }
            }
        }

        #endregion

        #region Database

        /// <summary>
        /// The solution of the node selected in the tree, or null.
        /// </summary>
        private IAdxSolution GetSelectedSolution()
        {
            TreeNode node = _treeView.SelectedNode;
            // The walk climbs until a node's Tag is a solution or the node is a root. Selecting a
            // child node two levels under a solution node returns that solution; a root whose Tag
            // is not a solution gives null.
            while (node?.Parent != null && !(node.Tag is IAdxSolution))
            {
                node = node.Parent;
            }
            // With no node selected, node is null and so is the result.
            return node?.Tag as IAdxSolution;
        }

        private void DatabaseItem_Click(object sender, EventArgs e)
        {
            IAdxSolution sol = GetSelectedSolution();
            if (sol == null)
            {
                // Without a selected solution, the status bar shows a message and no dialog opens.
                SetStatusText(_txtHelper.GetText("msgSelectSolution"));
                return;
            }
            // The dialog opens only after the scope pane has loaded the solution; a failed load
            // ends the click with no message.
            if (!_moduleSolution.ModuleScopePane.LoadSolution(sol))
            {
                return;
            }
            // The dialog gets the configuration named by SolutionCST.CST_MODULE_CONFIG_NAME, not
            // the window's own configuration, and is disposed when it closes.
            using (Frm_DatabaseType form = new Frm_DatabaseType(sol, _moduleSolution.SolutionCtrl, Config.GetConfig(SolutionCST.CST_MODULE_CONFIG_NAME)))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The solution's result pane is reloaded only after an OK, that is, after a
                    // successful save.
                    _moduleSolution.SolutionCtrl.LoadSolutionResultPane(sol);
                }
            }
        }

        #endregion
    }
}
