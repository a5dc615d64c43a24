/*
 * Lets the user pick a directory on the host of a runtime by running a listing command there
 * through the admin server client. Every navigation (load, double-click, "..") goes through
 * ShowDirectories, which opens a new connection, runs ls or dir depending on the platform and
 * fills the list. The path box changes only when the new path lists successfully, and on load an
 * unreadable initial path falls back to the root path. SelectedPath is the trimmed path box text,
 * and OK closes with DialogResult.OK only when it is not empty.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;

namespace BeldeLix.Console.Solution.Forms
{
    /// <summary>
    /// Choice of a directory on the host of a runtime, through its admin server.
    /// </summary>
    public class BrowseRemoteFolder : Form
    {
        private readonly Config _cfgConfig;
        private readonly IText _txtHelper;
        private readonly IAdxComponent _runtime;
        /// <summary>
        /// Separator used to join and split paths: "/" on Unix hosts, "\\" otherwise.
        /// </summary>
        private readonly string _strSlash;
        private readonly bool _bUnix;
        private readonly string _strRootPath;

        private TextBox tbPath;
        private Button btUp;
        private ListBox lbDirectories;
        private Button btOk;
        private Button btCancel;

        /// <summary>
        /// Browser opened on pstrInitialPath (else on pstrRootPath) of the host of pRuntime; the slash follows its platform.
        /// </summary>
        public BrowseRemoteFolder(IAdxSolution padxSol, Config pConfig, SolutionHelper pSolutionHelper, string pstrInitialPath, string pstrRootPath, IAdxComponent pRuntime)
        {
            _cfgConfig = pConfig;
            _txtHelper = ResourceHelper.GetText(pConfig);
            // Falls back to the solution's default main runtime when pRuntime is null.
            _runtime = pRuntime ?? padxSol.DefaultMainRuntimeComponent;
            // Without a helper the host is taken to be Unix.
            _bUnix = pSolutionHelper == null || pSolutionHelper.IsLinuxRuntimePlatform();
            _strSlash = _bUnix ? "/" : "\\";
            _strRootPath = pstrRootPath;
            InitializeComponent();
            Text = _txtHelper.GetText("selectAnAbsolutePath");
            btOk.Text = _txtHelper.GetText("btnOk");
            btCancel.Text = _txtHelper.GetText("btnCancel");
            // Set before Load so BrowseRemoteFolder_Load tries this path first.
            tbPath.Text = pstrInitialPath;
        }

        private void InitializeComponent()
        {
            this.tbPath = new System.Windows.Forms.TextBox();
            this.btUp = new System.Windows.Forms.Button();
            this.lbDirectories = new System.Windows.Forms.ListBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // tbPath
            //
            this.tbPath.Location = new System.Drawing.Point(12, 12);
            this.tbPath.Name = "tbPath";
            this.tbPath.Size = new System.Drawing.Size(330, 20);
            this.tbPath.TabIndex = 0;
            //
            // btUp
            //
            this.btUp.Location = new System.Drawing.Point(348, 10);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(34, 24);
            this.btUp.TabIndex = 1;
            this.btUp.Text = "..";
            this.btUp.Click += new System.EventHandler(this.BtUp_Click);
            //
            // lbDirectories
            //
            this.lbDirectories.Location = new System.Drawing.Point(12, 40);
            this.lbDirectories.Name = "lbDirectories";
            this.lbDirectories.Size = new System.Drawing.Size(370, 240);
            this.lbDirectories.TabIndex = 2;
            this.lbDirectories.DoubleClick += new System.EventHandler(this.LbDirectories_DoubleClick);
            //
            // btOk
            //
            this.btOk.Location = new System.Drawing.Point(216, 290);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 24);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.BtOk_Click);
            //
            // btCancel
            //
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(302, 290);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 24);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Cancel";
            //
            // BrowseRemoteFolder
            //
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(394, 326);
            this.Controls.Add(this.tbPath);
            this.Controls.Add(this.btUp);
            this.Controls.Add(this.lbDirectories);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BrowseRemoteFolder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.BrowseRemoteFolder_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The directory chosen (an absolute path on the host of the runtime).
        /// </summary>
        public string SelectedPath
        {
            get { return tbPath.Text.Trim(); }
        }

        private void BrowseRemoteFolder_Load(object sender, EventArgs e)
        {
            if (!ShowDirectories(tbPath.Text))
            {
                // The root path's listing result is not checked, so the list may stay empty.
                tbPath.Text = _strRootPath;
                ShowDirectories(_strRootPath);
            }
        }

        // Lists the subdirectories of pstrPath on the host of the runtime; false when the path cannot be listed.
        private bool ShowDirectories(string pstrPath)
        {
            // Cleared first, so any failure leaves an empty list.
            lbDirectories.Items.Clear();
            string strOut;
            string strErr;
            string strResponse;
            using (ISadFsq sadClient = ClientBuilder.NewSadfsq(ServerProvider.GetServer(_runtime.ServerName, _cfgConfig), _cfgConfig))
            {
                strResponse = sadClient.Connect();
                if (strResponse != AdxServer.CST_RESPONSE_OK)
                {
                    // Only a connection failure is shown to the user; command failures below just
                    // return false.
                    MessageBox.Show(_txtHelper.GetText("errCanConnect") + Config.LocalPlatformBr + strResponse, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (_bUnix)
                {
                    // -F marks directories with a trailing slash and grep keeps only those lines,
                    // e.g. "logs/".
                    strResponse = sadClient.RunUnixCmd("ls -1F \"" + pstrPath + "\" | grep \"/$\"", false, out strOut, out strErr);
                }
                else
                {
                    // /A:D keeps only directories and /B prints bare names.
                    strResponse = sadClient.RunDosCmd("dir /A:D /B \"" + pstrPath + "\"", out strOut, out strErr);
                }
                sadClient.Close();
            }
            // Any text on stderr counts as failure even when the response is OK.
            if (strResponse != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
            {
                return false;
            }
            StringReader reader = new StringReader(strOut ?? string.Empty);
            string strLine;
            while ((strLine = reader.ReadLine()) != null)
            {
                // For example "logs/ " becomes "logs".
                strLine = strLine.Trim().TrimEnd('/');
                if (strLine.Length > 0)
                {
                    lbDirectories.Items.Add(strLine);
                }
            }
            return true;
        }

        private void LbDirectories_DoubleClick(object sender, EventArgs e)
        {
            if (lbDirectories.SelectedItem != null)
            {
                // For example "/opt/app/" and "logs" give "/opt/app/logs"; trailing separators are
                // trimmed first so none is doubled.
                string strPath = tbPath.Text.TrimEnd('/', '\\') + _strSlash + lbDirectories.SelectedItem;
                if (ShowDirectories(strPath))
                {
                    tbPath.Text = strPath;
                }
            }
        }

        private void BtUp_Click(object sender, EventArgs e)
        {
            string strPath = tbPath.Text.TrimEnd('/', '\\');
            int nIndex = strPath.LastIndexOf(_strSlash, StringComparison.Ordinal);
            if (nIndex >= 0)
            {
                // For example "/opt/app" gives "/opt", and "/opt" (separator at index 0) gives
                // "/"; a path with no separator is left as is.
                strPath = nIndex == 0 ? _strSlash : strPath.Substring(0, nIndex);
                if (ShowDirectories(strPath))
                {
                    tbPath.Text = strPath;
                }
            }
        }

        private void BtOk_Click(object sender, EventArgs e)
        {
            if (SelectedPath.Length == 0)
            {
                tbPath.Focus();
                return;
            }
            // Setting DialogResult closes the modal dialog.
            DialogResult = DialogResult.OK;
        }
    }
}
