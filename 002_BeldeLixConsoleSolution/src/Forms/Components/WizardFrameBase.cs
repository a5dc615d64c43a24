using System.Windows.Forms;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Forms.Components
{
    /// <summary>
    /// Page of a wizard: a user control whose content goes into panel1.
    /// </summary>
    public class WizardFrameBase : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>Panel holding the controls of the page.</summary>
        protected Panel panel1;

        /// <summary>Texts of the config.</summary>
        protected IText _txtHelper;

        /// <summary>Config of the module.</summary>
        protected Config _cfgConfig;

        /// <summary>Controller of the solution module.</summary>
        protected SolutionCtrl _solutionCtrl;

        /// <summary>Trace of the module.</summary>
        protected ITrace _traceHelper;

        /// <summary>
        /// Page without config (designer); SetConfig gives it one.
        /// </summary>
        public WizardFrameBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Page of the controller psolutionCtrl with the config pConfig.
        /// </summary>
        public WizardFrameBase(SolutionCtrl psolutionCtrl, Config pConfig) : this()
        {
            SetConfig(psolutionCtrl, pConfig);
        }

        /// <summary>
        /// Sets the controller, the config, its texts and its trace.
        /// </summary>
        public void SetConfig(SolutionCtrl psolutionCtrl, Config pConfig)
        {
            _solutionCtrl = psolutionCtrl;
            _cfgConfig = pConfig;
            _txtHelper = ResourceHelper.GetText(pConfig);
            _traceHelper = pConfig.MODULETRACE;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(550, 315);
            this.panel1.TabIndex = 0;
            //
            // WizardFrameBase
            //
            this.Controls.Add(this.panel1);
            this.Name = "WizardFrameBase";
            this.Size = new System.Drawing.Size(550, 315);
            this.ResumeLayout(false);
        }
    }
}
