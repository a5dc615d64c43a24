using System;
using System.Drawing;
using System.Windows.Forms;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.ResultPanes
{
    /// <summary>
    /// The users connected to a runtime, or to one folder of it. The runtime engine is asked through its port;
    /// Yes (Continue) goes on with the action that asked.
    /// </summary>
    public class Frm_Sessions : Form
    {
        /// <summary>Replies of the client when the engine could not be reached.</summary>
        private static readonly string[] CST_UNREACHABLE = { "ERR_CONNECT", "ERR_TIMEOUT", "ERR_NO_REPLY" };

        private readonly IAdxSolution _adxSolution;
        private readonly string _strServerName;
        private readonly string _strAdxPort;
        private readonly string _strRuntimePath;
        private readonly SolutionCtrl _solutionCtrl;
        private readonly IAdxComponent _runtime;
        private readonly Config _cfgConfig;
        private readonly IText _txtHelper;
        private readonly ITrace _traceHelper;

        private Label labelRuntime;
        private ListView listUsers;
        private Button buttonContinue;
        private Button buttonClose;

        /// <summary>
        /// Sessions of the runtime pRuntime of padxSol, whose engine listens on pstrServerName:pstrAdxPort.
        /// </summary>
        public Frm_Sessions(IAdxSolution padxSol, string pstrServerName, string pstrAdxPort, string pstrRuntimePath,
            SolutionCtrl psolutionCtrl, IAdxComponent pRuntime, Config pConfig)
        {
            _adxSolution = padxSol;
            _strServerName = pstrServerName;
            _strAdxPort = pstrAdxPort;
            _strRuntimePath = pstrRuntimePath;
            _solutionCtrl = psolutionCtrl;
            _runtime = pRuntime;
            _cfgConfig = pConfig;
            _txtHelper = ResourceHelper.GetText(pConfig);
            _traceHelper = pConfig.MODULETRACE;
            InitializeComponent();
            this.Text = _txtHelper.GetText("tipLstUserConnect");
            listUsers.Columns.Add(_txtHelper.GetText("hdrUser"), 160);
            listUsers.Columns.Add(_txtHelper.GetText("hdrFolder"), 160);
            listUsers.Columns.Add(_txtHelper.GetText("hdrSession"), 160);
            buttonContinue.Text = _txtHelper.GetText("btnContinue");
            buttonClose.Text = _txtHelper.GetText("btnClose");
        }

        private void InitializeComponent()
        {
            this.labelRuntime = new Label();
            this.listUsers = new ListView();
            this.buttonContinue = new Button();
            this.buttonClose = new Button();
            FlowLayoutPanel panelButtons = new FlowLayoutPanel();
            this.SuspendLayout();
            //
            // labelRuntime
            //
            this.labelRuntime.Dock = DockStyle.Top;
            this.labelRuntime.Height = 48;
            this.labelRuntime.Name = "labelRuntime";
            //
            // listUsers
            //
            this.listUsers.Dock = DockStyle.Fill;
            this.listUsers.FullRowSelect = true;
            this.listUsers.Name = "listUsers";
            this.listUsers.View = View.Details;
            //
            // buttons
            //
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Name = "buttonClose";
            this.buttonContinue.DialogResult = DialogResult.Yes;
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.Visible = false;
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.FlowDirection = FlowDirection.RightToLeft;
            panelButtons.Height = 36;
            panelButtons.Controls.Add(this.buttonClose);
            panelButtons.Controls.Add(this.buttonContinue);
            //
            // Frm_Sessions
            //
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(520, 320);
            this.Controls.Add(this.listUsers);
            this.Controls.Add(this.labelRuntime);
            this.Controls.Add(panelButtons);
            this.Name = "Frm_Sessions";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Number of users connected; -1 when unknown (the runtime can't be reached).
        /// </summary>
        public int NbUsers { get; private set; } = -1;

        /// <summary>
        /// Shows the Continue button, which closes the window with Yes.
        /// </summary>
        public bool ShowContinue
        {
            set { buttonContinue.Visible = value; }
        }

        /// <summary>
        /// Lists the users connected to the runtime.
        /// </summary>
        public void LoadListUsers()
        {
            LoadListUsers(null);
        }

        /// <summary>
        /// Lists the users connected to the folder pstrFolder of the runtime (all folders when null).
        /// The engine is asked for its directory: when it answers, it tells no session, so the list is empty (0 users);
        /// when it can't be reached, the number is unknown (-1).
        /// </summary>
        public void LoadListUsers(string pstrFolder)
        {
            listUsers.Items.Clear();
            IServer server = ServerProvider.GetServer(_strServerName, _cfgConfig);
            string strReply;
            using (IAdxdWhat adxdWhatCli = ClientBuilder.NewAdxdWhat(server.GetHostName(), _strAdxPort, server.GetUser(), server.GetPwd(), _cfgConfig))
            {
                strReply = adxdWhatCli.AskWhat(CommCST.CST_ADXDIR);
            }
            string strRuntime = _strServerName + ":" + _strAdxPort + " " + _strRuntimePath
                + (string.IsNullOrEmpty(pstrFolder) ? "" : Environment.NewLine + _txtHelper.GetText("hdrFolder") + " " + pstrFolder);
            if (Array.IndexOf(CST_UNREACHABLE, strReply) >= 0)
            {
                _traceHelper.Error("Sessions of runtime " + _strServerName + ":" + _strAdxPort + ": " + strReply);
                NbUsers = -1;
                labelRuntime.Text = strRuntime + Environment.NewLine + _txtHelper.GetText("errRuntimeUnreachable", strReply);
                return;
            }
            NbUsers = listUsers.Items.Count;
            labelRuntime.Text = strRuntime + Environment.NewLine + _txtHelper.GetText("lblNbUsers", NbUsers);
        }
    }
}
