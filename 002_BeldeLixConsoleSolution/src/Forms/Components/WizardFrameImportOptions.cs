/*
 * A page of options for a folder import. It holds data and index sizes, the use of other
 * filegroups, the folder user and password, reference and copy folders, and the thread settings.
 * The constructor sets fixed captions only; Init must be called to adapt the page to the
 * solution's database type, fill both folder lists and set up the thread panel. Init may be called
 * more than once. The _bOracle flag is shared between Init and the filegroup handler, which
 * enables the size fields. The getters return text-formatted values for the caller.
 */
using System.Collections.Generic;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution.Forms.Components
{
    /// <summary>
    /// Options of a folder import into a solution: sizes, filegroups, folder user, reference and copy folders, threads.
    /// </summary>
    public class WizardFrameImportOptions : WizardFrameBase
    {
        private System.Windows.Forms.Label lbSizeData;
        private System.Windows.Forms.NumericUpDown nudSizeData;
        private System.Windows.Forms.Label lbSizeIndex;
        private System.Windows.Forms.NumericUpDown nudSizeIndex;
        private System.Windows.Forms.CheckBox cbUsingFileGroup;
        private System.Windows.Forms.Label lbAdxUser;
        private System.Windows.Forms.TextBox tbAdxUser;
        private System.Windows.Forms.Label lbAdxPwd;
        private System.Windows.Forms.TextBox tbAdxPwd;
        private System.Windows.Forms.Label lbRefFolder;
        private System.Windows.Forms.ComboBox cbRefFolder;
        private System.Windows.Forms.Label lbCopyFolder;
        private System.Windows.Forms.ComboBox cbCopyFolder;
        private MaxNumberThreads panelMaxThreads;
        /// <summary>
        /// Set by Init; false until Init runs.
        /// </summary>
        private bool _bOracle;

        /// <summary>
        /// Options of the controller psolutionCtrl with the config pConfig.
        /// </summary>
        public WizardFrameImportOptions(SolutionCtrl psolutionCtrl, Config pConfig) : base(psolutionCtrl, pConfig)
        {
            InitializeComponent();
            cbUsingFileGroup.Text = _txtHelper.GetText("ckbOtherFileGroup");
            lbAdxUser.Text = _txtHelper.GetText("lblAdxUser");
            lbAdxPwd.Text = _txtHelper.GetText("lblAdxPwd");
            lbRefFolder.Text = _txtHelper.GetText("lblDosRef");
            lbCopyFolder.Text = _txtHelper.GetText("lblDosCop");
        }

        private void InitializeComponent()
        {
            this.lbSizeData = new System.Windows.Forms.Label();
            this.nudSizeData = new System.Windows.Forms.NumericUpDown();
            this.lbSizeIndex = new System.Windows.Forms.Label();
            this.nudSizeIndex = new System.Windows.Forms.NumericUpDown();
            this.cbUsingFileGroup = new System.Windows.Forms.CheckBox();
            this.lbAdxUser = new System.Windows.Forms.Label();
            this.tbAdxUser = new System.Windows.Forms.TextBox();
            this.lbAdxPwd = new System.Windows.Forms.Label();
            this.tbAdxPwd = new System.Windows.Forms.TextBox();
            this.lbRefFolder = new System.Windows.Forms.Label();
            this.cbRefFolder = new System.Windows.Forms.ComboBox();
            this.lbCopyFolder = new System.Windows.Forms.Label();
            this.cbCopyFolder = new System.Windows.Forms.ComboBox();
            this.panelMaxThreads = new BeldeLix.Console.Solution.Forms.MaxNumberThreads();
            ((System.ComponentModel.ISupportInitialize)(this.nudSizeData)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSizeIndex)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Controls.Add(this.lbSizeData);
            this.panel1.Controls.Add(this.nudSizeData);
            this.panel1.Controls.Add(this.lbSizeIndex);
            this.panel1.Controls.Add(this.nudSizeIndex);
            this.panel1.Controls.Add(this.cbUsingFileGroup);
            this.panel1.Controls.Add(this.lbAdxUser);
            this.panel1.Controls.Add(this.tbAdxUser);
            this.panel1.Controls.Add(this.lbAdxPwd);
            this.panel1.Controls.Add(this.tbAdxPwd);
            this.panel1.Controls.Add(this.lbRefFolder);
            this.panel1.Controls.Add(this.cbRefFolder);
            this.panel1.Controls.Add(this.lbCopyFolder);
            this.panel1.Controls.Add(this.cbCopyFolder);
            this.panel1.Controls.Add(this.panelMaxThreads);
            //
            // lbSizeData, nudSizeData
            //
            this.lbSizeData.Location = new System.Drawing.Point(0, 6);
            this.lbSizeData.Size = new System.Drawing.Size(170, 21);
            this.nudSizeData.Increment = new decimal(100);
            this.nudSizeData.Location = new System.Drawing.Point(175, 4);
            this.nudSizeData.Maximum = new decimal(999000);
            this.nudSizeData.Minimum = new decimal(50);
            this.nudSizeData.Size = new System.Drawing.Size(90, 20);
            this.nudSizeData.TabIndex = 0;
            this.nudSizeData.Value = new decimal(CommCST.SizeData);
            //
            // lbSizeIndex, nudSizeIndex
            //
            this.lbSizeIndex.Location = new System.Drawing.Point(0, 32);
            this.lbSizeIndex.Size = new System.Drawing.Size(170, 21);
            this.nudSizeIndex.Increment = new decimal(100);
            this.nudSizeIndex.Location = new System.Drawing.Point(175, 30);
            this.nudSizeIndex.Maximum = new decimal(999000);
            this.nudSizeIndex.Minimum = new decimal(50);
            this.nudSizeIndex.Size = new System.Drawing.Size(90, 20);
            this.nudSizeIndex.TabIndex = 1;
            this.nudSizeIndex.Value = new decimal(CommCST.SizeIndex);
            //
            // cbUsingFileGroup
            //
            this.cbUsingFileGroup.Location = new System.Drawing.Point(0, 56);
            this.cbUsingFileGroup.Size = new System.Drawing.Size(440, 21);
            this.cbUsingFileGroup.TabIndex = 2;
            this.cbUsingFileGroup.CheckedChanged += new System.EventHandler(this.CbUsingFileGroup_CheckedChanged);
            //
            // lbAdxUser, tbAdxUser
            //
            this.lbAdxUser.Location = new System.Drawing.Point(0, 86);
            this.lbAdxUser.Size = new System.Drawing.Size(170, 21);
            this.tbAdxUser.Location = new System.Drawing.Point(175, 84);
            this.tbAdxUser.Size = new System.Drawing.Size(186, 20);
            this.tbAdxUser.TabIndex = 3;
            this.tbAdxUser.Text = "ADMIN";
            //
            // lbAdxPwd, tbAdxPwd
            //
            this.lbAdxPwd.Location = new System.Drawing.Point(0, 112);
            this.lbAdxPwd.Size = new System.Drawing.Size(170, 21);
            this.tbAdxPwd.Location = new System.Drawing.Point(175, 110);
            this.tbAdxPwd.PasswordChar = '*';
            this.tbAdxPwd.Size = new System.Drawing.Size(186, 20);
            this.tbAdxPwd.TabIndex = 4;
            //
            // lbRefFolder, cbRefFolder
            //
            this.lbRefFolder.Location = new System.Drawing.Point(0, 138);
            this.lbRefFolder.Size = new System.Drawing.Size(170, 21);
            this.cbRefFolder.Location = new System.Drawing.Point(175, 136);
            this.cbRefFolder.Size = new System.Drawing.Size(186, 21);
            this.cbRefFolder.TabIndex = 5;
            //
            // lbCopyFolder, cbCopyFolder
            //
            this.lbCopyFolder.Location = new System.Drawing.Point(0, 164);
            this.lbCopyFolder.Size = new System.Drawing.Size(170, 21);
            this.cbCopyFolder.Location = new System.Drawing.Point(175, 162);
            this.cbCopyFolder.Size = new System.Drawing.Size(186, 21);
            this.cbCopyFolder.TabIndex = 6;
            //
            // panelMaxThreads
            //
            this.panelMaxThreads.Location = new System.Drawing.Point(0, 190);
            this.panelMaxThreads.Size = new System.Drawing.Size(442, 54);
            this.panelMaxThreads.TabIndex = 7;
            //
            // WizardFrameImportOptions
            //
            this.Name = "WizardFrameImportOptions";
            this.Size = new System.Drawing.Size(450, 246);
            ((System.ComponentModel.ISupportInitialize)(this.nudSizeData)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSizeIndex)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets the options for the database of padxSol, the folders plstFolders offered as reference and copy folders
        /// (pstrDefaultFolder chosen), and whether pRuntime can import with several threads.
        /// </summary>
        public void Init(IAdxSolution padxSol, List<string> plstFolders, string pstrDefaultFolder, IAdxComponent pRuntime)
        {
            // Exact match on "ORACLE"; a null database component gives false.
            _bOracle = padxSol.ComponentDatabase?.Type == "ORACLE";
            // The size captions change with the database type, while both size fields keep the
            // range 50 to 999000 set in InitializeComponent.
            lbSizeData.Text = _txtHelper.GetText(_bOracle ? "lblTablespaceData" : "lblSqlSizData");
            lbSizeIndex.Text = _txtHelper.GetText(_bOracle ? "lblTablespaceIndex" : "lblSqlSizIdx");
            // The filegroup option is hidden for Oracle, where both sizes are always editable.
            cbUsingFileGroup.Visible = !_bOracle;
            // Checked only for "SQLSERVER"; any other non-Oracle type starts unchecked.
            cbUsingFileGroup.Checked = padxSol.ComponentDatabase?.Type == "SQLSERVER";
            // Called directly because assigning Checked an unchanged value raises no
            // CheckedChanged, yet the enabled state must follow the new _bOracle.
            CbUsingFileGroup_CheckedChanged(this, System.EventArgs.Empty);
            // Both lists are cleared before refilling, so a second Init replaces the entries
            // instead of duplicating them.
            cbRefFolder.Items.Clear();
            cbCopyFolder.Items.Clear();
            foreach (string strFolder in plstFolders)
            {
                cbRefFolder.Items.Add(strFolder);
                cbCopyFolder.Items.Add(strFolder);
            }
            // The combos keep the default editable style, so the default text is shown even when
            // it is not one of the items, e.g. the empty string.
            cbRefFolder.Text = pstrDefaultFolder;
            cbCopyFolder.Text = pstrDefaultFolder;
            // A null runtime passes a null XML to SolutionHelper, and its answer decides what the
            // thread panel offers.
            panelMaxThreads.Init(_txtHelper, new SolutionHelper(padxSol, pRuntime?.ToXml(), _cfgConfig).CanImportMultiThreaded());
        }

        private void CbUsingFileGroup_CheckedChanged(object sender, System.EventArgs e)
        {
            // Example: Oracle enables both sizes whatever the checkbox says; SQL Server with the
            // box unchecked disables both.
            nudSizeData.Enabled = _bOracle || cbUsingFileGroup.Checked;
            nudSizeIndex.Enabled = nudSizeData.Enabled;
        }

        /// <summary>Size of the data (MB).</summary>
        public string SizeData
        {
            // The cast drops any fractional part, so 1500 is returned as "1500".
            get { return ((int)nudSizeData.Value).ToString(); }
        }

        /// <summary>Size of the indexes (MB).</summary>
        public string SizeIndex
        {
            get { return ((int)nudSizeIndex.Value).ToString(); }
        }

        /// <summary>"2" when other filegroups are used, else "1".</summary>
        public string UseFilesGroup
        {
            // Returns only "2" or "1", depending solely on the checkbox.
            get { return cbUsingFileGroup.Checked ? "2" : "1"; }
        }

        /// <summary>User of the folder.</summary>
        public string AdxUser
        {
            get { return tbAdxUser.Text.Trim(); }
        }

        /// <summary>Password of the user of the folder.</summary>
        public string AdxPwd
        {
            // Not trimmed, unlike the user name, so spaces in the password are kept.
            get { return tbAdxPwd.Text; }
        }

        /// <summary>Reference folder.</summary>
        public string ReferenceFolder
        {
            get { return cbRefFolder.Text.Trim(); }
        }

        /// <summary>Copy folder.</summary>
        public string StrDosCop
        {
            get { return cbCopyFolder.Text.Trim(); }
        }

        /// <summary>True for the multi-threaded import.</summary>
        public bool MultiThreadsMode
        {
            get { return panelMaxThreads.MultiThreadsMode; }
        }

        /// <summary>Number of threads of the multi-threaded import.</summary>
        public int NumberOfThreads
        {
            get { return panelMaxThreads.NumberOfThreads; }
        }
    }
}
