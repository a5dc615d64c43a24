/*
 * A user-control page that shows the folder being copied and collects the SVG folder path and
 * three copy options, with captions fetched as localized text in the constructor. The owner pushes
 * values in through FolderToCopy, SVGFolder and HistoryFolder, and reads the user's choices back
 * through the getters. TargetFolder is a plain slot that the owner fills. The history checkbox
 * starts disabled and becomes usable only once HistoryFolder receives a non-empty name, which also
 * pre-checks it.
 */
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution.Forms.Components
{
    /// <summary>
    /// Source page of a folder copy: the folder copied, its SVG folder, how its data is copied and whether its history follows.
    /// </summary>
    public class WizardFrameCopySource : WizardFrameBase
    {
        private System.Windows.Forms.Label lbFolderToCopy;
        private System.Windows.Forms.TextBox tbFolderToCopy;
        private System.Windows.Forms.Label lbSVGFolder;
        private System.Windows.Forms.TextBox tbSVGFolder;
        private System.Windows.Forms.CheckBox cbNativeDump;
        private System.Windows.Forms.CheckBox cbDoNotExportData;
        private System.Windows.Forms.CheckBox cbImportHistoryFolder;

        /// <summary>
        /// Source page of the controller psolutionCtrl with the config pConfig; pbOracle names the database tool.
        /// </summary>
        public WizardFrameCopySource(SolutionCtrl psolutionCtrl, Config pConfig, bool pbOracle) : base(psolutionCtrl, pConfig)
        {
            // Must run first: the controls are null until it creates them, and the next lines set
            // their captions.
            InitializeComponent();
            lbFolderToCopy.Text = _txtHelper.GetText("lblDupliFld");
            lbSVGFolder.Text = _txtHelper.GetText("lblSVGFolder");
            // pbOracle only picks which text key labels the dump checkbox; nothing else on the
            // page depends on it.
            cbNativeDump.Text = _txtHelper.GetText(pbOracle ? "cbDbImportOracle" : "cbDbImport");
            cbDoNotExportData.Text = _txtHelper.GetText("ckbSVGNoImpData2");
            cbImportHistoryFolder.Text = _txtHelper.GetText("lblHistoFolder");
            // Stays disabled until HistoryFolder is given a non-empty value.
            cbImportHistoryFolder.Enabled = false;
        }

        private void InitializeComponent()
        {
            this.lbFolderToCopy = new System.Windows.Forms.Label();
            this.tbFolderToCopy = new System.Windows.Forms.TextBox();
            this.lbSVGFolder = new System.Windows.Forms.Label();
            this.tbSVGFolder = new System.Windows.Forms.TextBox();
            this.cbNativeDump = new System.Windows.Forms.CheckBox();
            this.cbDoNotExportData = new System.Windows.Forms.CheckBox();
            this.cbImportHistoryFolder = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Controls.Add(this.lbFolderToCopy);
            this.panel1.Controls.Add(this.tbFolderToCopy);
            this.panel1.Controls.Add(this.lbSVGFolder);
            this.panel1.Controls.Add(this.tbSVGFolder);
            this.panel1.Controls.Add(this.cbNativeDump);
            this.panel1.Controls.Add(this.cbDoNotExportData);
            this.panel1.Controls.Add(this.cbImportHistoryFolder);
            //
            // lbFolderToCopy, tbFolderToCopy
            //
            this.lbFolderToCopy.Location = new System.Drawing.Point(0, 6);
            this.lbFolderToCopy.Size = new System.Drawing.Size(170, 21);
            this.tbFolderToCopy.Location = new System.Drawing.Point(175, 4);
            this.tbFolderToCopy.ReadOnly = true;
            this.tbFolderToCopy.Size = new System.Drawing.Size(186, 20);
            this.tbFolderToCopy.TabIndex = 0;
            //
            // lbSVGFolder, tbSVGFolder
            //
            this.lbSVGFolder.Location = new System.Drawing.Point(0, 32);
            this.lbSVGFolder.Size = new System.Drawing.Size(170, 21);
            this.tbSVGFolder.Location = new System.Drawing.Point(175, 30);
            this.tbSVGFolder.Size = new System.Drawing.Size(186, 20);
            this.tbSVGFolder.TabIndex = 1;
            //
            // cbNativeDump
            //
            this.cbNativeDump.Location = new System.Drawing.Point(0, 56);
            this.cbNativeDump.Size = new System.Drawing.Size(440, 21);
            this.cbNativeDump.TabIndex = 2;
            //
            // cbDoNotExportData
            //
            this.cbDoNotExportData.Location = new System.Drawing.Point(0, 80);
            this.cbDoNotExportData.Size = new System.Drawing.Size(440, 21);
            this.cbDoNotExportData.TabIndex = 3;
            //
            // cbImportHistoryFolder
            //
            this.cbImportHistoryFolder.Location = new System.Drawing.Point(0, 104);
            this.cbImportHistoryFolder.Size = new System.Drawing.Size(440, 21);
            this.cbImportHistoryFolder.TabIndex = 4;
            //
            // WizardFrameCopySource
            //
            this.Name = "WizardFrameCopySource";
            this.Size = new System.Drawing.Size(450, 128);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>SVG folder written by the copy.</summary>
        public string SVGFolder
        {
            // Trimmed on read, so a path of only spaces reads as empty and fails the length check
            // when the copy is validated.
            get { return tbSVGFolder.Text.Trim(); }
            set { tbSVGFolder.Text = value; }
        }

        /// <summary>Folder copied.</summary>
        public string FolderToCopy
        {
            // Write-only: the text box is read-only, so the user sees the source folder but cannot
            // edit it.
            set { tbFolderToCopy.Text = value; }
        }

        /// <summary>True to copy the data with the database's own dump.</summary>
        public bool CbNativeDump
        {
            get { return cbNativeDump.Checked; }
            set { cbNativeDump.Checked = value; }
        }

        /// <summary>True to copy the structure only.</summary>
        public bool CbDoNotExportData
        {
            get { return cbDoNotExportData.Checked; }
        }

        /// <summary>History folder of the folder copied (null or empty when it has none).</summary>
        public string HistoryFolder
        {
            set
            {
                // Appends the name to the label text, e.g. value "HIST" gives the label, a space,
                // then "HIST"; a null value concatenates as empty, leaving a trailing space.
                cbImportHistoryFolder.Text = _txtHelper.GetText("lblHistoFolder") + " " + value;
                // Enabled and Checked move together: a named history folder is offered and
                // selected by default, while null or "" leaves the box disabled and unchecked.
                cbImportHistoryFolder.Enabled = !string.IsNullOrEmpty(value);
                cbImportHistoryFolder.Checked = cbImportHistoryFolder.Enabled;
            }
        }

        /// <summary>True to copy the history folder too.</summary>
        public bool ImportHistoryFolder
        {
            // Reads false while no history folder has been set, because the box is then unchecked
            // and cannot be changed by the user.
            get { return cbImportHistoryFolder.Checked; }
        }

        /// <summary>Name of the new folder, set by the wizard when it is validated.</summary>
        public string TargetFolder { get; set; }
    }
}
