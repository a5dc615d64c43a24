using System;
using System.Drawing;
using System.Windows.Forms;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.ResultPanes
{
    /// <summary>
    /// Base of the result panels of the solution module: a header (icon and title), the panel's own
    /// toolbar and action menu, and a main area. The panel loads itself (Load, then Launch) when it is first shown.
    /// </summary>
    public abstract class SolutionPanelBase : UserControl
    {
        protected SolutionCtrl _solutionCtrl;
        protected SolutionScopePane _solutionScopePane;
        protected SolutionScopePane _scopePane;
        protected IAdxSolution _adxSolution;
        protected Config _cfgConfig;
        protected IText _txtHelper;
        protected IMenuEntry[] _actionMenu;
        protected IToolBarButton[] _actionToolBar;

        protected Panel panel1;
        protected PictureBox icoSol;
        protected Label labelMainTitle;
        protected Panel panelMain;

        private ToolStrip _toolStrip;

        /// <summary>Trace of the module.</summary>
        protected ITrace TraceHelper { get; set; }

        /// <summary>
        /// Panel of the solution padxSol in the module pmodSolution.
        /// </summary>
        protected SolutionPanelBase(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig)
        {
            InitializeComponent();

            _solutionCtrl = pmodSolution.SolutionCtrl;
            _solutionScopePane = pmodSolution.ModuleScopePane;
            _scopePane = pmodSolution.ModuleScopePane;
            _adxSolution = padxSol;
            _cfgConfig = pConfig;
            _txtHelper = ResourceHelper.GetText(pConfig);
            TraceHelper = pConfig.MODULETRACE;

            ConstructActionMenu();
            ContructActionToolBar();
            if (_actionMenu != null)
            {
                ContextMenuStrip contextMenu = new ContextMenuStrip();
                contextMenu.Items.AddRange(NewMenuItems(_actionMenu));
                this.ContextMenuStrip = contextMenu;
            }
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.icoSol = new PictureBox();
            this.labelMainTitle = new Label();
            this.panelMain = new Panel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.icoSol)).BeginInit();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.BackColor = SystemColors.Window;
            this.panel1.Controls.Add(this.labelMainTitle);
            this.panel1.Controls.Add(this.icoSol);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(580, 48);
            //
            // icoSol
            //
            this.icoSol.Location = new Point(8, 8);
            this.icoSol.Name = "icoSol";
            this.icoSol.Size = new Size(32, 32);
            this.icoSol.TabStop = false;
            //
            // labelMainTitle
            //
            this.labelMainTitle.AutoSize = true;
            this.labelMainTitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.labelMainTitle.Location = new Point(48, 14);
            this.labelMainTitle.Name = "labelMainTitle";
            //
            // panelMain
            //
            this.panelMain.Dock = DockStyle.Fill;
            this.panelMain.Name = "panelMain";
            this.panelMain.Padding = new Padding(3);
            //
            // SolutionPanelBase
            //
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panel1);
            this.Name = "SolutionPanelBase";
            this.Size = new Size(580, 480);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.icoSol)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>Screen that the panel shows (marked in the module's menu and toolbar).</summary>
        protected abstract SolutionScreenType ScreenType { get; }

        /// <summary>Builds _actionMenu: the Refresh entry.</summary>
        protected virtual void ConstructActionMenu()
        {
            _actionMenu = new IMenuEntry[] { new CMenuEntry(_txtHelper.GetText("btnRefresh"),
                (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "refresh16.ico", _cfgConfig), new EventHandler(this.Refresh_ButtonClick)) };
        }

        /// <summary>Builds _actionToolBar: the Refresh button.</summary>
        protected virtual void ContructActionToolBar()
        {
            CToolBarButton refreshButton = new CToolBarButton(
                (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "refresh16.ico", _cfgConfig), new EventHandler(this.Refresh_ButtonClick));
            refreshButton.Text = _txtHelper.GetText("btnRefresh");
            refreshButton.ToolTipText = _txtHelper.GetText("tipRefreshScreen");
            _actionToolBar = new IToolBarButton[] { refreshButton };
        }

        /// <summary>
        /// Prepares the panel: shows its toolbar; false when the panel can't be shown.
        /// </summary>
        public new virtual bool Load()
        {
            SetActionToolBar(new ToolStripItem[0], _actionToolBar);
            return true;
        }

        /// <summary>
        /// Fills the panel.
        /// </summary>
        public virtual void Launch()
        {
        }

        /// <summary>
        /// When first shown: marks the screen in the module's menu and toolbar, then Load and, when it succeeds, Launch.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _solutionCtrl.UpdateModuleMenuAndToolBar(ScreenType);
            if (Load())
            {
                Launch();
            }
        }

        /// <summary>
        /// Shows the toolbar of the panel: the buttons of pToolBar followed by the items pExtraItems.
        /// </summary>
        protected void SetActionToolBar(ToolStripItem[] pExtraItems, IToolBarButton[] pToolBar)
        {
            if (_toolStrip != null)
            {
                this.Controls.Remove(_toolStrip);
                _toolStrip.Dispose();
            }
            _toolStrip = new ToolStrip();
            _toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            _toolStrip.Dock = DockStyle.Top;
            if (pToolBar != null)
            {
                foreach (IToolBarButton button in pToolBar)
                {
                    ToolStripItem item;
                    if (button.Separator)
                    {
                        item = new ToolStripSeparator();
                    }
                    else
                    {
                        IToolBarButton clicked = button;
                        item = new ToolStripButton(button.Text, button.Icon?.ToBitmap(), (sender, e) => clicked.PerformClick());
                        item.ToolTipText = button.ToolTipText;
                    }
                    item.Visible = button.Visible;
                    _toolStrip.Items.Add(item);
                }
            }
            if (pExtraItems != null)
            {
                _toolStrip.Items.AddRange(pExtraItems);
            }
            // Docked after the header and before the main area.
            this.Controls.Add(_toolStrip);
            this.Controls.SetChildIndex(_toolStrip, 1);
        }

        private static ToolStripItem[] NewMenuItems(System.Collections.Generic.IList<IMenuEntry> pEntries)
        {
            ToolStripItem[] items = new ToolStripItem[pEntries.Count];
            for (int i = 0; i < pEntries.Count; i++)
            {
                IMenuEntry entry = pEntries[i];
                if (entry.Separator)
                {
                    items[i] = new ToolStripSeparator();
                    continue;
                }
                ToolStripMenuItem item = new ToolStripMenuItem(entry.Text, entry.Icon?.ToBitmap(), (sender, e) => entry.PerformClick());
                item.Checked = entry.Checked;
                if (entry.Childs.Count > 0)
                {
                    item.DropDownItems.AddRange(NewMenuItems(entry.Childs));
                }
                items[i] = item;
            }
            return items;
        }

        /// <summary>
        /// Default runtime of the solution: the one of the settings, else the main runtime of the main host.
        /// </summary>
        protected IAdxComponent GetDefaultRuntime()
        {
            return SolutionHelper.GetDefaultRuntime(_adxSolution);
        }

        /// <summary>
        /// Reloads the solution from its host (not from the files kept in cache), then loads and fills the panel again.
        /// </summary>
        protected void RefreshSolution()
        {
            ConfigReadWriteHelper.ResetCache();
            _solutionCtrl.LoadSolution(_adxSolution);
            if (Load())
            {
                Launch();
            }
        }

        /// <summary>
        /// Refresh action of the menu and toolbar.
        /// </summary>
        protected void Refresh_ButtonClick(object sender, EventArgs e)
        {
            RefreshSolution();
        }

        /// <summary>
        /// Adds to the main area a list with the columns pstrColumnIds (text ids), docked as pDock.
        /// </summary>
        protected ListView AddListView(DockStyle pDock, params string[] pstrColumnIds)
        {
            ListView list = new ListView();
            list.View = View.Details;
            list.FullRowSelect = true;
            list.GridLines = true;
            list.HideSelection = false;
            list.Dock = pDock;
            foreach (string strColumnId in pstrColumnIds)
            {
                list.Columns.Add(_txtHelper.GetText(strColumnId), 180);
            }
            panelMain.Controls.Add(list);
            if (pDock == DockStyle.Fill)
            {
                // Docked last, so it takes what the other lists leave.
                list.BringToFront();
            }
            return list;
        }

        /// <summary>
        /// Adds a row of texts to a list.
        /// </summary>
        protected static void AddRow(ListView pList, params string[] pstrValues)
        {
            pList.Items.Add(new ListViewItem(pstrValues));
        }
    }
}
