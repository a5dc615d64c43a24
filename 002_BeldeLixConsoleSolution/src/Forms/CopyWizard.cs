/*
 * A fixed dialog that stacks the source page, target page and import options vertically above OK
 * and Cancel, and exposes the chosen options through read-only properties. The constructor creates
 * the pages before InitializeComponent, which positions them. ExistingFolders must be set by the
 * caller to fill the reference and copy lists and to enable the duplicate-name check. On OK the
 * target name and other inputs are validated in order. A failure shows an error and keeps the
 * dialog open; success stores the name on wizard0 and sets DialogResult to OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Solution.Forms.Components;

namespace BeldeLix.Console.Solution.Forms
{
    /// <summary>
    /// Options of a folder copy inside a solution: the source page (wizard0), the target page (wizard1) and the import options.
    /// </summary>
    public class CopyWizard : Form
    {
        /// <summary>
        /// Searched by ExistingFolders to choose the default reference and copy folder.
        /// </summary>
        private static readonly string[] CST_ROOT_FOLDERS = { "X3", "ABELX3", "PAIE", "GX", "GEODE" };

        private readonly IAdxSolution _adxSol;
        private readonly IText _txtHelper;
        /// <summary>
        /// Starts empty, so the constructor's Init and the duplicate check see no folders until
        /// ExistingFolders is set.
        /// </summary>
        private List<string> _lstExistingFolders = new List<string>();

        /// <summary>Source page.</summary>
        public WizardFrameCopySource wizard0;

        /// <summary>Target page.</summary>
        public WizardFrameCopyTarget wizard1;

        private WizardFrameImportOptions wizardOptions;
        private Button btOk;
        private Button btCancel;

        /// <summary>
        /// Copy of a folder of the solution padxSol.
        /// </summary>
        public CopyWizard(IAdxSolution padxSol, SolutionCtrl psolutionCtrl, Config pConfig)
        {
            _adxSol = padxSol;
            _txtHelper = ResourceHelper.GetText(pConfig);
            // The pages must exist before InitializeComponent, which sets their locations and adds
            // them to the form.
            wizard0 = new WizardFrameCopySource(psolutionCtrl, pConfig, padxSol.ComponentDatabase?.Type == "ORACLE");
            // Built before the options page is initialised, because Init reads this page's
            // selected runtime.
            wizard1 = new WizardFrameCopyTarget(padxSol, psolutionCtrl, pConfig);
            wizardOptions = new WizardFrameImportOptions(psolutionCtrl, pConfig);
            InitializeComponent();
            Text = _txtHelper.GetText("lblDupliFld");
            btOk.Text = _txtHelper.GetText("btnOk");
            btCancel.Text = _txtHelper.GetText("btnCancel");
            // First Init has no folders and an empty default, so both folder lists start empty.
            wizardOptions.Init(padxSol, _lstExistingFolders, string.Empty, wizard1.GetDestSelectedRuntime());
        }

        private void InitializeComponent()
        {
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // wizard0
            //
            this.wizard0.Location = new System.Drawing.Point(16, 12);
            this.wizard0.Name = "wizard0";
            this.wizard0.TabIndex = 0;
            //
            // wizard1
            //
            this.wizard1.Location = new System.Drawing.Point(16, 142);
            this.wizard1.Name = "wizard1";
            this.wizard1.TabIndex = 1;
            //
            // wizardOptions
            //
            this.wizardOptions.Location = new System.Drawing.Point(16, 226);
            this.wizardOptions.Name = "wizardOptions";
            this.wizardOptions.TabIndex = 2;
            //
            // btOk
            //
            this.btOk.Location = new System.Drawing.Point(290, 480);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 24);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.BtOk_Click);
            //
            // btCancel
            //
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(376, 480);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 24);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Cancel";
            //
            // CopyWizard
            //
            this.AcceptButton = this.btOk;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(474, 516);
            this.Controls.Add(this.wizard0);
            this.Controls.Add(this.wizard1);
            this.Controls.Add(this.wizardOptions);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Folders of the solution: offered as reference and copy folders (the root folder chosen); the new folder may not be one of them.
        /// </summary>
        public List<string> ExistingFolders
        {
            set
            {
                // A null list is treated as empty.
                _lstExistingFolders = value ?? new List<string>();
                // Takes the first folder, in list order, that equals the application type or a
                // listed root name; e.g. ["DEMO","X3"] with no application gives "X3", and no
                // match gives null.
                string strRoot = _lstExistingFolders.Find(f => f == _adxSol.ComponentApplication?.Type || Array.IndexOf(CST_ROOT_FOLDERS, f) >= 0);
                // Re-running Init clears and refills both lists with the new folders.
                wizardOptions.Init(_adxSol, _lstExistingFolders, strRoot ?? string.Empty, wizard1.GetDestSelectedRuntime());
            }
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
        public string StrSqlOtherFileGrp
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
        public string DosRef
        {
            get { return wizardOptions.ReferenceFolder; }
        }

        /// <summary>Copy folder of the new folder.</summary>
        public string StrDosCop
        {
            get { return wizardOptions.StrDosCop; }
        }

        /// <summary>True for the multi-threaded copy.</summary>
        public bool MultiThreadMode
        {
            get { return wizardOptions.MultiThreadsMode; }
        }

        /// <summary>Number of threads of the multi-threaded copy.</summary>
        public int MaxThreads
        {
            get { return wizardOptions.NumberOfThreads; }
        }

        private void BtOk_Click(object sender, EventArgs e)
        {
            // Checks run in order and only the first failure is reported.
            string strTarget = wizard1.TargetFolderName;
            string strError = null;
            // A length of 1 to 10 matches the MaxLength of the new-name box.
            if (strTarget.Length == 0 || strTarget.Length > 10)
            {
                strError = "errFolderNameLen";
            }
            else if (strTarget != strTarget.ToUpper())
            {
                strError = "errFolderCase";
            }
            else if (_lstExistingFolders.Contains(strTarget))
            {
                strError = "errFolderExists";
            }
            else if (wizard0.SVGFolder.Length == 0)
            {
                strError = "errFolderNotFound";
            }
            else if (AdxUser.Length == 0)
            {
                strError = "msgErrFolderUser";
            }
            // On error the method returns before DialogResult is set, so the dialog stays open for
            // correction.
            if (strError != null)
            {
                MessageBox.Show(_txtHelper.GetText(strError), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Stored on wizard0 for the caller to read after the dialog closes.
            wizard0.TargetFolder = strTarget;
            // Setting DialogResult closes the form when it is shown modally.
            DialogResult = DialogResult.OK;
        }
    }
}
