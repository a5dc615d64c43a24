/*
 * A page that shows the source folder read-only, lets the user opt into a new folder name, and
 * picks the runtime that imports the copy. The constructor binds the solution's main runtimes to a
 * drop-down list and preselects the default runtime when it is found. TargetFolderName resolves
 * the final name from the checkbox state. The new-name box is editable only while its checkbox is
 * checked.
 */
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution.Forms.Components
{
    /// <summary>
    /// Target page of a folder copy: the name of the new folder and the runtime that imports it.
    /// </summary>
    public class WizardFrameCopyTarget : WizardFrameBase
    {
        private Label lbSourceFolder;
        private TextBox tbSourceFolder;
        private CheckBox cbFolderNewName;
        private TextBox tbFolderName;
        private Label lbRuntime;
        private ComboBox cbRuntime;

        /// <summary>
        /// Target page in the solution padxSol, of the controller psolutionCtrl with the config pConfig.
        /// </summary>
        public WizardFrameCopyTarget(IAdxSolution padxSol, SolutionCtrl psolutionCtrl, Config pConfig) : base(psolutionCtrl, pConfig)
        {
            InitializeComponent();
            lbSourceFolder.Text = _txtHelper.GetText("lblDupliFld");
            cbFolderNewName.Text = _txtHelper.GetText("lblNewFolderName");

            // With an empty list the combo gets no data source, so GetDestSelectedRuntime later
            // returns null.
            var runtimeList = padxSol.ComponentRuntimeMains;
            if (runtimeList.Count > 0)
            {
                IAdxComponent defaultRuntime = SolutionHelper.GetDefaultRuntime(padxSol);
                cbRuntime.DataSource = runtimeList;
                cbRuntime.DisplayMember = "Name";
                // A runtime matches only on both Name and ServerName; e.g. with [A on s1, B on s2]
                // and default B on s2 the index is 1, and with no match it is -1.
                var index = runtimeList.FindIndex((p) => p.Name == defaultRuntime?.Name && p.ServerName == defaultRuntime?.ServerName);
                // Falls back to the first runtime when the default is not in the list.
                cbRuntime.SelectedIndex = (index >= 0) ? index : 0;
            }
            // Locked unless there is a real choice: a single runtime is selected but cannot be
            // changed.
            cbRuntime.Enabled = runtimeList.Count > 1;
        }

        private void InitializeComponent()
        {
            this.lbSourceFolder = new System.Windows.Forms.Label();
            this.tbSourceFolder = new System.Windows.Forms.TextBox();
            this.cbFolderNewName = new System.Windows.Forms.CheckBox();
            this.tbFolderName = new System.Windows.Forms.TextBox();
            this.lbRuntime = new System.Windows.Forms.Label();
            this.cbRuntime = new System.Windows.Forms.ComboBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Controls.Add(this.lbSourceFolder);
            this.panel1.Controls.Add(this.tbSourceFolder);
            this.panel1.Controls.Add(this.cbFolderNewName);
            this.panel1.Controls.Add(this.tbFolderName);
            this.panel1.Controls.Add(this.lbRuntime);
            this.panel1.Controls.Add(this.cbRuntime);
            //
            // lbSourceFolder, tbSourceFolder
            //
            this.lbSourceFolder.Location = new System.Drawing.Point(0, 6);
            this.lbSourceFolder.Size = new System.Drawing.Size(170, 21);
            this.tbSourceFolder.Location = new System.Drawing.Point(175, 4);
            this.tbSourceFolder.ReadOnly = true;
            this.tbSourceFolder.Size = new System.Drawing.Size(186, 20);
            this.tbSourceFolder.TabIndex = 0;
            //
            // cbFolderNewName, tbFolderName
            //
            this.cbFolderNewName.Location = new System.Drawing.Point(0, 30);
            this.cbFolderNewName.Size = new System.Drawing.Size(170, 21);
            this.cbFolderNewName.TabIndex = 1;
            this.cbFolderNewName.CheckedChanged += new System.EventHandler(this.CbFolderNewName_CheckedChanged);
            this.tbFolderName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbFolderName.Enabled = false;
            this.tbFolderName.Location = new System.Drawing.Point(175, 30);
            this.tbFolderName.MaxLength = 10;
            this.tbFolderName.Size = new System.Drawing.Size(186, 20);
            this.tbFolderName.TabIndex = 2;
            //
            // lbRuntime, cbRuntime
            //
            this.lbRuntime.Location = new System.Drawing.Point(0, 58);
            this.lbRuntime.Size = new System.Drawing.Size(170, 21);
            this.lbRuntime.Text = "Runtime :";
            this.cbRuntime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRuntime.Location = new System.Drawing.Point(175, 56);
            this.cbRuntime.Size = new System.Drawing.Size(186, 21);
            this.cbRuntime.TabIndex = 3;
            //
            // WizardFrameCopyTarget
            //
            this.Name = "WizardFrameCopyTarget";
            this.Size = new System.Drawing.Size(450, 82);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>Checked when the new folder gets the name of TbFolderName.</summary>
        public CheckBox CbFolderNewName
        {
            get { return cbFolderNewName; }
        }

        /// <summary>Name of the new folder.</summary>
        public TextBox TbFolderName
        {
            get { return tbFolderName; }
        }

        /// <summary>Folder copied.</summary>
        public string SourceFolder
        {
            set { tbSourceFolder.Text = value; }
        }

        /// <summary>Name of the folder written: TbFolderName when CbFolderNewName is checked, else the folder copied.</summary>
        public string TargetFolderName
        {
            // When unchecked, returns the source text untrimmed; when checked, it returns the
            // typed name trimmed, already upper-cased by the box's CharacterCasing and capped at
            // 10 characters.
            get { return cbFolderNewName.Checked ? tbFolderName.Text.Trim() : tbSourceFolder.Text; }
        }

        /// <summary>
        /// The runtime that imports the new folder.
        /// </summary>
        public IAdxComponent GetDestSelectedRuntime()
        {
            // The "as" cast yields null when nothing is selected, as happens when the solution has
            // no runtimes.
            return cbRuntime.SelectedItem as IAdxComponent;
        }

        private void CbFolderNewName_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unchecking keeps the typed text, but TargetFolderName then ignores it.
            tbFolderName.Enabled = cbFolderNewName.Checked;
        }
    }
}
