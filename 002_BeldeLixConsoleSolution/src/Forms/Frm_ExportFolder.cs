/*
 * Collects the export options for one folder: the SVG folder to write, the data and size choices,
 * the runtime that exports and the thread settings. The constructor resolves the runtime, binds
 * the runtime list and tells the thread panel whether the selected runtime can export
 * multi-threaded. The caller sets FolderToExport, shows the dialog and reads the getters after OK,
 * which requires only a non-empty SVG folder name.
 */
using System;
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;

namespace BeldeLix.Console.Solution.Forms
{
    /// <summary>
    /// Options of a folder export: the SVG folder to write, what to export and the runtime that exports.
    /// </summary>
    public class Frm_ExportFolder : Form
    {
        private readonly IText _txtHelper;
        /// <summary>
        /// The runtime passed in, or else the solution's main runtime; it is preselected in the
        /// list and returned by GetSelectedRuntime when no list item is selected.
        /// </summary>
        private readonly IAdxComponent _selectedRuntime;

        private Label lbFolder;
        private TextBox tbFolder;
        private Label lbSVGFolder;
        private TextBox tbSVGFolder;
        private CheckBox cbNoData;
        private CheckBox cbDbImport;
        private CheckBox cbSizeFromSrf;
        private CheckBox cbDeleteSvgFolder;
        private Label lbRuntime;
        private ComboBox cbRuntime;
        private MaxNumberThreads panelMaxThreads;
        private Button btOk;
        private Button btCancel;

        /// <summary>
        /// Export options for the solution padxSol, run by pselectedRuntime (else its main runtime).
        /// </summary>
        public Frm_ExportFolder(IAdxSolution padxSol, IAdxComponent pselectedRuntime, Config pConfig, SolutionCtrl psolutionCtrl)
        {
            _txtHelper = ResourceHelper.GetText(pConfig);
            _selectedRuntime = pselectedRuntime ?? padxSol.ComponentRuntimeMain;
            InitializeComponent();

            Text = _txtHelper.GetText("titExportDossiers");
            lbFolder.Text = _txtHelper.GetText("lblExportFld");
            lbSVGFolder.Text = _txtHelper.GetText("lblSVGFolder");
            cbNoData.Text = _txtHelper.GetText("lblSVGNoData2");
            // The Oracle wording is used only when the database type is exactly ORACLE; a missing
            // database gives the other wording.
            cbDbImport.Text = _txtHelper.GetText(padxSol.ComponentDatabase?.Type == "ORACLE" ? "cbExportWithExp" : "cbExportWithBcp");
            cbSizeFromSrf.Text = _txtHelper.GetText("originalSizeFromSrf");
            cbDeleteSvgFolder.Text = _txtHelper.GetText("ckbDeleteSvgFolder");
            btOk.Text = _txtHelper.GetText("btnOk");
            btCancel.Text = _txtHelper.GetText("btnCancel");

            var runtimeList = padxSol.ComponentRuntimeMains;
            if (runtimeList.Count > 0)
            {
                cbRuntime.DataSource = runtimeList;
                cbRuntime.DisplayMember = "Name";
                // Matched on name and server name; with no match the first runtime is selected, so
                // a fallback runtime that is not in the list gives way to the first entry.
                var index = runtimeList.FindIndex((p) => p.Name == _selectedRuntime?.Name && p.ServerName == _selectedRuntime?.ServerName);
                cbRuntime.SelectedIndex = (index >= 0) ? index : 0;
            }
            // The choice is locked when there is one runtime or none.
            cbRuntime.Enabled = runtimeList.Count > 1;
            // The panel receives whether the runtime selected at this point can export
            // multi-threaded, and nothing evaluates this again when the selection changes.
            panelMaxThreads.Init(_txtHelper, new SolutionHelper(padxSol, GetSelectedRuntime()?.ToXml(), pConfig).CanExportMultiThreaded());
        }

        private void InitializeComponent()
        {
            this.lbFolder = new System.Windows.Forms.Label();
            this.tbFolder = new System.Windows.Forms.TextBox();
            this.lbSVGFolder = new System.Windows.Forms.Label();
            this.tbSVGFolder = new System.Windows.Forms.TextBox();
            this.cbNoData = new System.Windows.Forms.CheckBox();
            this.cbDbImport = new System.Windows.Forms.CheckBox();
            this.cbSizeFromSrf = new System.Windows.Forms.CheckBox();
            this.cbDeleteSvgFolder = new System.Windows.Forms.CheckBox();
            this.lbRuntime = new System.Windows.Forms.Label();
            this.cbRuntime = new System.Windows.Forms.ComboBox();
            this.panelMaxThreads = new BeldeLix.Console.Solution.Forms.MaxNumberThreads();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lbFolder
            //
            this.lbFolder.Location = new System.Drawing.Point(16, 16);
            this.lbFolder.Name = "lbFolder";
            this.lbFolder.Size = new System.Drawing.Size(159, 21);
            this.lbFolder.TabIndex = 0;
            //
            // tbFolder
            //
            this.tbFolder.Location = new System.Drawing.Point(190, 14);
            this.tbFolder.Name = "tbFolder";
            this.tbFolder.ReadOnly = true;
            this.tbFolder.Size = new System.Drawing.Size(186, 20);
            this.tbFolder.TabIndex = 1;
            //
            // lbSVGFolder
            //
            this.lbSVGFolder.Location = new System.Drawing.Point(16, 44);
            this.lbSVGFolder.Name = "lbSVGFolder";
            this.lbSVGFolder.Size = new System.Drawing.Size(159, 21);
            this.lbSVGFolder.TabIndex = 2;
            //
            // tbSVGFolder
            //
            this.tbSVGFolder.Location = new System.Drawing.Point(190, 42);
            this.tbSVGFolder.Name = "tbSVGFolder";
            this.tbSVGFolder.Size = new System.Drawing.Size(260, 20);
            this.tbSVGFolder.TabIndex = 3;
            this.tbSVGFolder.Text = "SVG";
            //
            // cbNoData
            //
            this.cbNoData.Location = new System.Drawing.Point(16, 74);
            this.cbNoData.Name = "cbNoData";
            this.cbNoData.Size = new System.Drawing.Size(435, 21);
            this.cbNoData.TabIndex = 4;
            //
            // cbDbImport
            //
            this.cbDbImport.Location = new System.Drawing.Point(16, 98);
            this.cbDbImport.Name = "cbDbImport";
            this.cbDbImport.Size = new System.Drawing.Size(435, 21);
            this.cbDbImport.TabIndex = 5;
            //
            // cbSizeFromSrf
            //
            this.cbSizeFromSrf.Location = new System.Drawing.Point(16, 122);
            this.cbSizeFromSrf.Name = "cbSizeFromSrf";
            this.cbSizeFromSrf.Size = new System.Drawing.Size(435, 21);
            this.cbSizeFromSrf.TabIndex = 6;
            //
            // cbDeleteSvgFolder
            //
            this.cbDeleteSvgFolder.Location = new System.Drawing.Point(16, 146);
            this.cbDeleteSvgFolder.Name = "cbDeleteSvgFolder";
            this.cbDeleteSvgFolder.Size = new System.Drawing.Size(435, 21);
            this.cbDeleteSvgFolder.TabIndex = 7;
            //
            // lbRuntime
            //
            this.lbRuntime.Location = new System.Drawing.Point(16, 180);
            this.lbRuntime.Name = "lbRuntime";
            this.lbRuntime.Size = new System.Drawing.Size(159, 21);
            this.lbRuntime.TabIndex = 8;
            this.lbRuntime.Text = "Runtime :";
            //
            // cbRuntime
            //
            this.cbRuntime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRuntime.Location = new System.Drawing.Point(190, 177);
            this.cbRuntime.Name = "cbRuntime";
            this.cbRuntime.Size = new System.Drawing.Size(186, 21);
            this.cbRuntime.TabIndex = 9;
            //
            // panelMaxThreads
            //
            this.panelMaxThreads.Location = new System.Drawing.Point(16, 206);
            this.panelMaxThreads.Name = "panelMaxThreads";
            this.panelMaxThreads.Size = new System.Drawing.Size(442, 54);
            this.panelMaxThreads.TabIndex = 10;
            //
            // btOk
            //
            this.btOk.Location = new System.Drawing.Point(290, 272);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 24);
            this.btOk.TabIndex = 11;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.BtOk_Click);
            //
            // btCancel
            //
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(376, 272);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 24);
            this.btCancel.TabIndex = 12;
            this.btCancel.Text = "Cancel";
            //
            // Frm_ExportFolder
            //
            this.AcceptButton = this.btOk;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(474, 308);
            this.Controls.Add(this.lbFolder);
            this.Controls.Add(this.tbFolder);
            this.Controls.Add(this.lbSVGFolder);
            this.Controls.Add(this.tbSVGFolder);
            this.Controls.Add(this.cbNoData);
            this.Controls.Add(this.cbDbImport);
            this.Controls.Add(this.cbSizeFromSrf);
            this.Controls.Add(this.cbDeleteSvgFolder);
            this.Controls.Add(this.lbRuntime);
            this.Controls.Add(this.cbRuntime);
            this.Controls.Add(this.panelMaxThreads);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_ExportFolder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>Folder to export.</summary>
        public string FolderToExport
        {
            // Write-only: it just fills the read-only text box shown to the user.
            set { tbFolder.Text = value; }
        }

        /// <summary>SVG folder to write: a name under the folder, or an absolute path.</summary>
        public string SvgFolderName
        {
            // Starts as SVG from the designer, and because it is trimmed, blanks alone count as
            // empty and BtOk refuses them.
            get { return tbSVGFolder.Text.Trim(); }
        }

        /// <summary>True to export the structure only.</summary>
        public bool NoData
        {
            get { return cbNoData.Checked; }
        }

        /// <summary>True to export the data with the database's own export tool.</summary>
        public bool DbImport
        {
            get { return cbDbImport.Checked; }
        }

        /// <summary>True to keep the sizes of the tables from their srf files.</summary>
        public bool OriginalSizeFromSrf
        {
            get { return cbSizeFromSrf.Checked; }
        }

        /// <summary>True to delete the SVG folder when it exists.</summary>
        public bool DeleteSvgFolder
        {
            get { return cbDeleteSvgFolder.Checked; }
        }

        /// <summary>True for the multi-threaded export.</summary>
        public bool MultiThreadMode
        {
            get { return panelMaxThreads.MultiThreadsMode; }
        }

        /// <summary>Number of threads of the multi-threaded export.</summary>
        public int MaxThreads
        {
            get { return panelMaxThreads.NumberOfThreads; }
        }

        /// <summary>
        /// The runtime that exports.
        /// </summary>
        public IAdxComponent GetSelectedRuntime()
        {
            // Falls back to the runtime from construction when no list was bound.
            return (cbRuntime.SelectedItem as IAdxComponent) ?? _selectedRuntime;
        }

        private void BtOk_Click(object sender, EventArgs e)
        {
            if (SvgFolderName.Length == 0)
            {
                // Returning here keeps the dialog open and puts focus back on the SVG folder box.
                MessageBox.Show(_txtHelper.GetText("errFolderNotFound"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                tbSVGFolder.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
