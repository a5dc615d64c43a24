/*
 * Collects the options for copying a folder from another solution of the console into the
 * destination solution, and hands them back through read-only properties once OK passes its
 * checks. The constructor fills the source solution list and the runtime list. From the
 * destination's folder XML it also builds the folder list and the parent folder, which it passes
 * to the embedded import-options frame. Choosing a source solution loads that solution's folder
 * XML into _xmlFoldersSrc, which the folder handler and the OK check then read. Choosing a source
 * folder fills the history list and proposes the destination name, while sizes, user, password and
 * thread settings come from the options frame.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Solution.Forms.Components;

namespace BeldeLix.Console.Solution.Forms
{
    /// <summary>
    /// Options of the import of a folder of another solution of the console into a solution.
    /// </summary>
    public class DistantFolderWizard : Form
    {
        private readonly IAdxSolution _adxSolDest;
        private readonly SolutionCtrl _solutionCtrl;
        private readonly Config _cfgConfig;
        private readonly IText _txtHelper;
        /// <summary>
        /// Folder XML of the chosen source solution; it is null until a solution is picked, or when
        /// loading returns null, and either case makes OK refuse.
        /// </summary>
        private XmlDocument _xmlFoldersSrc;

        private Label lbSolutionSrc;
        private ComboBox cbSolutionSrc;
        private Label lbFolderSrc;
        private ComboBox cbFolderSrc;
        private Label lbHistoFolderSrc;
        private ComboBox cbHistoFolderSrc;
        private Label lbFolderDest;
        private TextBox tbFolderDest;
        private Label lbSVGFolder;
        private TextBox tbSVGFolder;
        private CheckBox cbDbImport;
        private CheckBox cbNoData;
        private Label lbRuntime;
        private ComboBox cbRuntime;
        /// <summary>
        /// Frame holding the database, user, reference folder and thread options; several public
        /// properties pass straight through to it.
        /// </summary>
        private WizardFrameImportOptions wizardOptions;
        private Button btOk;
        private Button btCancel;

        /// <summary>
        /// Import into the solution padxSol, whose folders are pxmlFolders (its FOLDERS.xml).
        /// </summary>
        public DistantFolderWizard(IAdxSolution padxSol, XmlDocument pxmlFolders, SolutionCtrl psolutionCtrl, Config pConfig)
        {
            _adxSolDest = padxSol;
            _solutionCtrl = psolutionCtrl;
            _cfgConfig = pConfig;
            _txtHelper = ResourceHelper.GetText(pConfig);
            // Created before InitializeComponent because that method sets its position, name and
            // tab order and adds it to the form's controls.
            wizardOptions = new WizardFrameImportOptions(psolutionCtrl, pConfig);
            InitializeComponent();

            Text = _txtHelper.GetText("btnImpDistFld");
            lbSolutionSrc.Text = _txtHelper.GetText("lblSolutionSrc");
            lbFolderSrc.Text = _txtHelper.GetText("lblFolderSrc");
            lbHistoFolderSrc.Text = _txtHelper.GetText("lblHistoFolder");
            lbFolderDest.Text = _txtHelper.GetText("lblImportFldName");
            lbSVGFolder.Text = _txtHelper.GetText("lblSVGFolder");
            // The Oracle wording is used only when the destination's database type is exactly
            // ORACLE; a missing database gives the other wording.
            cbDbImport.Text = _txtHelper.GetText(padxSol.ComponentDatabase?.Type == "ORACLE" ? "cbDbImportOracle" : "cbDbImport");
            cbNoData.Text = _txtHelper.GetText("ckbSVGNoImpData2");
            btOk.Text = _txtHelper.GetText("btnOk");
            btCancel.Text = _txtHelper.GetText("btnCancel");

            // Every other solution, compared by name, is offered as a source, so the destination
            // itself never appears in this list.
            foreach (IAdxSolution solution in psolutionCtrl.ModuleSolution.GetSolutionList().SolutionsValues)
            {
                if (solution.Name != padxSol.Name)
                {
                    cbSolutionSrc.Items.Add(solution);
                }
            }
            // Items are solution objects, shown by Name and read back as objects by SolAdxSrc.
            cbSolutionSrc.DisplayMember = "Name";

            var runtimeList = padxSol.ComponentRuntimeMains;
            if (runtimeList.Count > 0)
            {
                IAdxComponent defaultRuntime = SolutionHelper.GetDefaultRuntime(padxSol);
                cbRuntime.DataSource = runtimeList;
                cbRuntime.DisplayMember = "Name";
                // The default runtime is matched on both name and server name, and with no match
                // the first runtime is selected. Example: runtimes A on srv1 and A on srv2 with
                // default A on srv2 give index 1.
                var index = runtimeList.FindIndex((p) => p.Name == defaultRuntime?.Name && p.ServerName == defaultRuntime?.ServerName);
                cbRuntime.SelectedIndex = (index >= 0) ? index : 0;
            }
            // The choice is locked when there is one runtime or none; with none, no list is bound
            // and GetSelectedRuntime returns null.
            cbRuntime.Enabled = runtimeList.Count > 1;

            List<string> lstFolders = new List<string>();
            string strParentFolder = string.Empty;
            // These are the destination's folders; a null document or no matching node leaves both
            // the list and the parent folder empty.
            XmlNodeList nodeFolders = pxmlFolders?.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER");
            if (nodeFolders != null)
            {
                foreach (XmlNode nodeFolder in nodeFolders)
                {
                    // Each FOLDER must carry an ID attribute, whose value is the folder name.
                    string strFolder = nodeFolder.Attributes["ID"].InnerText;
                    lstFolders.Add(strFolder);
                    // A folder with neither MOTH1 nor HIST is taken as the parent, and when
                    // several qualify the last one in document order wins. Example: X3 without
                    // these attributes, then SEED with MOTH1, gives X3.
                    if (nodeFolder.Attributes["MOTH1"] == null && nodeFolder.Attributes["HIST"] == null)
                    {
                        strParentFolder = strFolder;
                    }
                }
            }
            // Runs after the runtime list is bound so the frame receives the runtime just
            // selected.
            wizardOptions.Init(padxSol, lstFolders, strParentFolder, GetSelectedRuntime());
        }

        private void InitializeComponent()
        {
            this.lbSolutionSrc = new System.Windows.Forms.Label();
            this.cbSolutionSrc = new System.Windows.Forms.ComboBox();
            this.lbFolderSrc = new System.Windows.Forms.Label();
            this.cbFolderSrc = new System.Windows.Forms.ComboBox();
            this.lbHistoFolderSrc = new System.Windows.Forms.Label();
            this.cbHistoFolderSrc = new System.Windows.Forms.ComboBox();
            this.lbFolderDest = new System.Windows.Forms.Label();
            this.tbFolderDest = new System.Windows.Forms.TextBox();
            this.lbSVGFolder = new System.Windows.Forms.Label();
            this.tbSVGFolder = new System.Windows.Forms.TextBox();
            this.cbDbImport = new System.Windows.Forms.CheckBox();
            this.cbNoData = new System.Windows.Forms.CheckBox();
            this.lbRuntime = new System.Windows.Forms.Label();
            this.cbRuntime = new System.Windows.Forms.ComboBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lbSolutionSrc, cbSolutionSrc
            //
            this.lbSolutionSrc.Location = new System.Drawing.Point(16, 16);
            this.lbSolutionSrc.Size = new System.Drawing.Size(170, 21);
            this.cbSolutionSrc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSolutionSrc.Location = new System.Drawing.Point(191, 13);
            this.cbSolutionSrc.Name = "cbSolutionSrc";
            this.cbSolutionSrc.Size = new System.Drawing.Size(186, 21);
            this.cbSolutionSrc.TabIndex = 0;
            this.cbSolutionSrc.SelectedIndexChanged += new System.EventHandler(this.CbSolutionSrc_SelectedIndexChanged);
            //
            // lbFolderSrc, cbFolderSrc
            //
            this.lbFolderSrc.Location = new System.Drawing.Point(16, 42);
            this.lbFolderSrc.Size = new System.Drawing.Size(170, 21);
            this.cbFolderSrc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFolderSrc.Location = new System.Drawing.Point(191, 39);
            this.cbFolderSrc.Name = "cbFolderSrc";
            this.cbFolderSrc.Size = new System.Drawing.Size(186, 21);
            this.cbFolderSrc.TabIndex = 1;
            this.cbFolderSrc.SelectedIndexChanged += new System.EventHandler(this.CbFolderSrc_SelectedIndexChanged);
            //
            // lbHistoFolderSrc, cbHistoFolderSrc
            //
            this.lbHistoFolderSrc.Location = new System.Drawing.Point(16, 68);
            this.lbHistoFolderSrc.Size = new System.Drawing.Size(170, 21);
            this.cbHistoFolderSrc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHistoFolderSrc.Location = new System.Drawing.Point(191, 65);
            this.cbHistoFolderSrc.Name = "cbHistoFolderSrc";
            this.cbHistoFolderSrc.Size = new System.Drawing.Size(186, 21);
            this.cbHistoFolderSrc.TabIndex = 2;
            //
            // lbFolderDest, tbFolderDest
            //
            this.lbFolderDest.Location = new System.Drawing.Point(16, 94);
            this.lbFolderDest.Size = new System.Drawing.Size(170, 21);
            this.tbFolderDest.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbFolderDest.Location = new System.Drawing.Point(191, 92);
            this.tbFolderDest.MaxLength = 10;
            this.tbFolderDest.Name = "tbFolderDest";
            this.tbFolderDest.Size = new System.Drawing.Size(186, 20);
            this.tbFolderDest.TabIndex = 3;
            //
            // lbSVGFolder, tbSVGFolder
            //
            this.lbSVGFolder.Location = new System.Drawing.Point(16, 120);
            this.lbSVGFolder.Size = new System.Drawing.Size(170, 21);
            this.tbSVGFolder.Location = new System.Drawing.Point(191, 118);
            this.tbSVGFolder.Name = "tbSVGFolder";
            this.tbSVGFolder.Size = new System.Drawing.Size(186, 20);
            this.tbSVGFolder.TabIndex = 4;
            //
            // cbDbImport
            //
            this.cbDbImport.Location = new System.Drawing.Point(16, 144);
            this.cbDbImport.Name = "cbDbImport";
            this.cbDbImport.Size = new System.Drawing.Size(440, 21);
            this.cbDbImport.TabIndex = 5;
            //
            // cbNoData
            //
            this.cbNoData.Location = new System.Drawing.Point(16, 168);
            this.cbNoData.Name = "cbNoData";
            this.cbNoData.Size = new System.Drawing.Size(440, 21);
            this.cbNoData.TabIndex = 6;
            //
            // lbRuntime, cbRuntime
            //
            this.lbRuntime.Location = new System.Drawing.Point(16, 196);
            this.lbRuntime.Size = new System.Drawing.Size(170, 21);
            this.lbRuntime.Text = "Runtime :";
            this.cbRuntime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRuntime.Location = new System.Drawing.Point(191, 193);
            this.cbRuntime.Name = "cbRuntime";
            this.cbRuntime.Size = new System.Drawing.Size(186, 21);
            this.cbRuntime.TabIndex = 7;
            //
            // wizardOptions
            //
            this.wizardOptions.Location = new System.Drawing.Point(16, 222);
            this.wizardOptions.Name = "wizardOptions";
            this.wizardOptions.TabIndex = 8;
            //
            // btOk
            //
            this.btOk.Location = new System.Drawing.Point(290, 476);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 24);
            this.btOk.TabIndex = 9;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.BtOk_Click);
            //
            // btCancel
            //
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(376, 476);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 24);
            this.btCancel.TabIndex = 10;
            this.btCancel.Text = "Cancel";
            //
            // DistantFolderWizard
            //
            this.AcceptButton = this.btOk;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(474, 512);
            this.Controls.Add(this.lbSolutionSrc);
            this.Controls.Add(this.cbSolutionSrc);
            this.Controls.Add(this.lbFolderSrc);
            this.Controls.Add(this.cbFolderSrc);
            this.Controls.Add(this.lbHistoFolderSrc);
            this.Controls.Add(this.cbHistoFolderSrc);
            this.Controls.Add(this.lbFolderDest);
            this.Controls.Add(this.tbFolderDest);
            this.Controls.Add(this.lbSVGFolder);
            this.Controls.Add(this.tbSVGFolder);
            this.Controls.Add(this.cbDbImport);
            this.Controls.Add(this.cbNoData);
            this.Controls.Add(this.lbRuntime);
            this.Controls.Add(this.cbRuntime);
            this.Controls.Add(this.wizardOptions);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DistantFolderWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Loads the chosen solution and lists its folders.
        private void CbSolutionSrc_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both lists are cleared so no folder of the previously chosen solution survives.
            cbFolderSrc.Items.Clear();
            cbHistoFolderSrc.Items.Clear();
            // Reloaded on every change of solution; the result is kept for the folder handler and
            // the OK check.
            _xmlFoldersSrc = _solutionCtrl.LoadFoldersListFromAdxAdmin(SolAdxSrc, _cfgConfig);
            XmlNodeList nodeFolders = _xmlFoldersSrc?.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER");
            if (nodeFolders != null)
            {
                foreach (XmlNode nodeFolder in nodeFolders)
                {
                    // One entry per FOLDER in document order, following the same ID rule as the
                    // constructor.
                    cbFolderSrc.Items.Add(nodeFolder.Attributes["ID"].InnerText);
                }
            }
        }

        // Offers the history folder of the chosen folder and proposes its name for the new folder.
        private void CbFolderSrc_SelectedIndexChanged(object sender, EventArgs e)
        {
            cbHistoFolderSrc.Items.Clear();
            // The empty first entry stands for no history folder and is selected below, so
            // FolderHistoSrc is null until the user picks the history folder.
            cbHistoFolderSrc.Items.Add(string.Empty);
            // The history folder is the FOLDER whose ORIGINE child element holds the chosen
            // folder's ID, and only the first such node is offered. Example: choosing SEED finds a
            // FOLDER containing ORIGINE with text SEED.
            XmlNode nodeHisto = _xmlFoldersSrc?.SelectSingleNode("/INFOFOLDERS/ACTUAL/FOLDER[ORIGINE='" + cbFolderSrc.Text + "']");
            if (nodeHisto != null)
            {
                cbHistoFolderSrc.Items.Add(nodeHisto.Attributes["ID"].InnerText);
            }
            cbHistoFolderSrc.SelectedIndex = 0;
            // Proposes the source name as the destination name, replacing any name typed before.
            tbFolderDest.Text = cbFolderSrc.Text;
        }

        /// <summary>Solution of the folder imported.</summary>
        public IAdxSolution SolAdxSrc
        {
            get { return cbSolutionSrc.SelectedItem as IAdxSolution; }
        }

        /// <summary>Solution the folder is imported into.</summary>
        public IAdxSolution SolAdxDest
        {
            get { return _adxSolDest; }
        }

        /// <summary>Folder imported.</summary>
        public string FolderSrc
        {
            get { return cbFolderSrc.Text; }
        }

        /// <summary>History folder imported with it; null when none.</summary>
        public string FolderHistoSrc
        {
            // The empty entry maps to null.
            get { return string.IsNullOrEmpty(cbHistoFolderSrc.Text) ? null : cbHistoFolderSrc.Text; }
        }

        /// <summary>Name of the folder written.</summary>
        public string FolderDest
        {
            // Trimmed, and BtOk checks this trimmed value rather than the raw text.
            get { return tbFolderDest.Text.Trim(); }
        }

        /// <summary>SVG folder of the transfer; empty to let a name be made.</summary>
        public string FolderSVG
        {
            get { return tbSVGFolder.Text.Trim(); }
        }

        /// <summary>True to transfer the data with the database's own dump.</summary>
        public bool UseDBImport
        {
            get { return cbDbImport.Checked; }
        }

        /// <summary>True to transfer the structure only.</summary>
        public bool SVGNodata
        {
            get { return cbNoData.Checked; }
        }

        /// <summary>Size of the data (MB).</summary>
        public string SizeData
        {
            get { return wizardOptions.SizeData; }
        }

        /// <summary>Size of the indexes (MB).</summary>
        public string SizeIndex
        {
            get { return wizardOptions.SizeIndex; }
        }

        /// <summary>"2" when other filegroups are used, else "1".</summary>
        public string UseSqlFileGroup
        {
            get { return wizardOptions.UseFilesGroup; }
        }

        /// <summary>User of the new folder.</summary>
        public string AdxUser
        {
            get { return wizardOptions.AdxUser; }
        }

        /// <summary>Password of the user of the new folder.</summary>
        public string AdxPwd
        {
            get { return wizardOptions.AdxPwd; }
        }

        /// <summary>Reference folder of the new folder.</summary>
        public string ReferenceFolder
        {
            get { return wizardOptions.ReferenceFolder; }
        }

        /// <summary>Copy folder of the new folder.</summary>
        public string StrDosCop
        {
            get { return wizardOptions.StrDosCop; }
        }

        /// <summary>True for the multi-threaded transfer.</summary>
        public bool MultiThreadsMode
        {
            get { return wizardOptions.MultiThreadsMode; }
        }

        /// <summary>Number of threads of the multi-threaded transfer.</summary>
        public int MaxThreads
        {
            get { return wizardOptions.NumberOfThreads; }
        }

        /// <summary>
        /// The runtime that imports the folder.
        /// </summary>
        public IAdxComponent GetSelectedRuntime()
        {
            // Null when the destination has no runtime, since no list was bound then.
            return cbRuntime.SelectedItem as IAdxComponent;
        }

        private void BtOk_Click(object sender, EventArgs e)
        {
            string strError = null;
            // Checks run in order and only the first failing one is reported; the source check
            // also covers a solution whose folder list failed to load.
            if (SolAdxSrc == null || _xmlFoldersSrc == null || FolderSrc.Length == 0)
            {
                strError = "msgFolderChoice";
            }
            else if (FolderDest.Length == 0 || FolderDest.Length > 10)
            {
                // Reached when the trimmed name is empty or longer than 10 characters, the same
                // limit as the text box's MaxLength.
                strError = "errFolderNameLen";
            }
            else if (FolderDest != FolderDest.ToUpper())
            {
                // Reached when the name has any lowercase letter; for example Seed differs from
                // SEED.
                strError = "errFolderCase";
            }
            else if (AdxUser.Length == 0)
            {
                // Reached when the options frame gives an empty user name.
                strError = "msgErrFolderUser";
            }
            if (strError != null)
            {
                // Returning here keeps the dialog open so the user can correct the entry.
                MessageBox.Show(_txtHelper.GetText(strError), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Setting DialogResult closes the modal dialog with OK, after which callers read the
            // properties.
            DialogResult = DialogResult.OK;
        }
    }
}
