using System;
using System.Drawing;
using System.Windows.Forms;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution.ResultPanes
{
    /// <summary>
    /// Maintenance panel of a solution: the status and version of its components, and the checks the module offers:
    /// whether the runtimes are started, the users connected to a runtime, and the edition of solution.xml.
    /// </summary>
    public class SolutionMaintenance : SolutionPanelBase
    {
        private const int CST_COLUMN_STARTED = 6;

        private ListView listComponents;

        /// <summary>
        /// Maintenance panel of padxSol.
        /// </summary>
        public SolutionMaintenance(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig) :
            base(pmodSolution, padxSol, pConfig)
        {
            this.Name = "SolutionMaintenance";
            this.labelMainTitle.Text = _txtHelper.GetText("tbcMaintenance");
            this.icoSol.Image = (ResourceHelper.GetResource(ResourceTypes.ICON, "maintenance32.ico", _cfgConfig) as Icon)?.ToBitmap();
            listComponents = AddListView(DockStyle.Fill, "hdrComponent", "hdrFamily", "hdrType", "hdrServer", "hdrVersion", "hdrStatus", "hdrStarted");
            listComponents.MultiSelect = false;
        }

        /// <summary>
        /// Screen of the panel.
        /// </summary>
        protected override SolutionScreenType ScreenType
        {
            get { return SolutionScreenType.MAINTENANCE; }
        }

        /// <summary>
        /// Checks, sessions, solution.xml and refresh actions.
        /// </summary>
        protected override void ConstructActionMenu()
        {
            _actionMenu = new IMenuEntry[]
            {
                new CMenuEntry(_txtHelper.GetText("btnCheckRuntimes"), null, new EventHandler(this.BtCheckRuntimes_Click)),
                new CMenuEntry(_txtHelper.GetText("btnSessions"), null, new EventHandler(this.BtSessions_Click)),
                new CMenuEntry(_txtHelper.GetText("btnEditSolXml"), null, new EventHandler(this.BtEditSolXml_Click)),
                new CMenuEntry() { Separator = true },
                new CMenuEntry(_txtHelper.GetText("btnRefresh"),
                    (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "refresh16.ico", _cfgConfig), new EventHandler(this.Refresh_ButtonClick))
            };
        }

        /// <summary>
        /// Checks, sessions, solution.xml and refresh buttons.
        /// </summary>
        protected override void ContructActionToolBar()
        {
            CToolBarButton checkButton = new CToolBarButton(null, new EventHandler(this.BtCheckRuntimes_Click));
            checkButton.Text = _txtHelper.GetText("btnCheckRuntimes");
            checkButton.ToolTipText = _txtHelper.GetText("tipCheckRuntimes");

            CToolBarButton sessionsButton = new CToolBarButton(null, new EventHandler(this.BtSessions_Click));
            sessionsButton.Text = _txtHelper.GetText("btnSessions");
            sessionsButton.ToolTipText = _txtHelper.GetText("tipLstUserConnect");

            CToolBarButton editButton = new CToolBarButton(null, new EventHandler(this.BtEditSolXml_Click));
            editButton.Text = _txtHelper.GetText("btnEditSolXml");
            editButton.ToolTipText = _txtHelper.GetText("tipEditSolXml");

            CToolBarButton separatorButton = new CToolBarButton();
            separatorButton.Separator = true;

            CToolBarButton refreshButton = new CToolBarButton(
                (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "refresh16.ico", _cfgConfig), new EventHandler(this.Refresh_ButtonClick));
            refreshButton.Text = _txtHelper.GetText("btnRefresh");
            refreshButton.ToolTipText = _txtHelper.GetText("tipRefreshScreen");

            _actionToolBar = new IToolBarButton[] { checkButton, sessionsButton, editButton, separatorButton, refreshButton };
        }

        /// <summary>
        /// One row per component with its status and version.
        /// </summary>
        public override void Launch()
        {
            listComponents.Items.Clear();
            foreach (IAdxComponent component in _adxSolution.Components)
            {
                ListViewItem item = new ListViewItem(new string[] { component.Name, component.Family, component.Type, component.ServerName,
                    component.Version, component.Status.ToString(), "" });
                item.Tag = component;
                listComponents.Items.Add(item);
            }
        }

        /// <summary>
        /// Asks each runtime engine whether it answers, and writes the answer in the list.
        /// </summary>
        private void BtCheckRuntimes_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listComponents.Items)
            {
                IAdxComponent component = (IAdxComponent)item.Tag;
                if (component.Family != CAdxComponentFamily.RUNTIME)
                {
                    continue;
                }
                IServer server = ServerProvider.GetServer(component.ServerName, _cfgConfig);
                server.SetPort(component.GetStringValue("runtime.adxd.adxport"));
                item.SubItems[CST_COLUMN_STARTED].Text = _txtHelper.GetText(_solutionCtrl.IsRuntimeStarted(server, _cfgConfig) ? "lblYes" : "lblNo");
            }
        }

        /// <summary>
        /// Shows the users connected to the selected runtime (the default runtime when no runtime is selected).
        /// </summary>
        private void BtSessions_Click(object sender, EventArgs e)
        {
            IAdxComponent runtime = listComponents.SelectedItems.Count > 0 ? (IAdxComponent)listComponents.SelectedItems[0].Tag : null;
            if (runtime == null || runtime.Family != CAdxComponentFamily.RUNTIME)
            {
                runtime = GetDefaultRuntime();
            }
            if (runtime != null)
            {
                _solutionCtrl.ShowUsers(runtime, _adxSolution, false);
            }
        }

        /// <summary>
        /// Opens solution.xml of the solution in the editor.
        /// </summary>
        private void BtEditSolXml_Click(object sender, EventArgs e)
        {
            _solutionCtrl.LoadSolEditorResultPane(_adxSolution);
        }
    }
}
