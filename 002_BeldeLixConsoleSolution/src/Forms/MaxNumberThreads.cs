/*
 * Lets the user turn on a multi-threaded mode and pick its thread count. The check box enables the
 * thread-count spinner, Init sets the texts and whether the box can be used, and the two
 * properties read the box and the spinner.
 */
using System.Windows.Forms;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources.Texts;

namespace BeldeLix.Console.Solution.Forms
{
    /// <summary>
    /// Choice of the multi-threaded mode of a folder import or export and of its number of threads.
    /// </summary>
    public class MaxNumberThreads : UserControl
    {
        private CheckBox cbMultiThreads;
        private Label lbNumberOfThreads;
        /// <summary>
        /// Allows 1 to 64 threads, starts at SolutionHelper.DefaultMaxMultiThreads and stays
        /// disabled until the box is checked.
        /// </summary>
        private NumericUpDown nudNumberOfThreads;

        /// <summary>
        /// Single-threaded choice; Init gives it its texts.
        /// </summary>
        public MaxNumberThreads()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.cbMultiThreads = new System.Windows.Forms.CheckBox();
            this.lbNumberOfThreads = new System.Windows.Forms.Label();
            this.nudNumberOfThreads = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nudNumberOfThreads)).BeginInit();
            this.SuspendLayout();
            //
            // cbMultiThreads
            //
            this.cbMultiThreads.Location = new System.Drawing.Point(0, 3);
            this.cbMultiThreads.Name = "cbMultiThreads";
            this.cbMultiThreads.Size = new System.Drawing.Size(430, 21);
            this.cbMultiThreads.TabIndex = 0;
            this.cbMultiThreads.Text = "Multi-threaded mode";
            this.cbMultiThreads.CheckedChanged += new System.EventHandler(this.CbMultiThreads_CheckedChanged);
            //
            // lbNumberOfThreads
            //
            this.lbNumberOfThreads.Location = new System.Drawing.Point(16, 29);
            this.lbNumberOfThreads.Name = "lbNumberOfThreads";
            this.lbNumberOfThreads.Size = new System.Drawing.Size(150, 21);
            this.lbNumberOfThreads.TabIndex = 1;
            this.lbNumberOfThreads.Text = "Number of threads";
            //
            // nudNumberOfThreads
            //
            this.nudNumberOfThreads.Enabled = false;
            this.nudNumberOfThreads.Location = new System.Drawing.Point(171, 27);
            this.nudNumberOfThreads.Maximum = new decimal(64);
            this.nudNumberOfThreads.Minimum = new decimal(1);
            this.nudNumberOfThreads.Name = "nudNumberOfThreads";
            this.nudNumberOfThreads.Size = new System.Drawing.Size(60, 20);
            this.nudNumberOfThreads.TabIndex = 2;
            this.nudNumberOfThreads.Value = new decimal(SolutionHelper.DefaultMaxMultiThreads);
            //
            // MaxNumberThreads
            //
            this.Controls.Add(this.cbMultiThreads);
            this.Controls.Add(this.lbNumberOfThreads);
            this.Controls.Add(this.nudNumberOfThreads);
            this.Name = "MaxNumberThreads";
            this.Size = new System.Drawing.Size(442, 54);
            ((System.ComponentModel.ISupportInitialize)(this.nudNumberOfThreads)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets the texts; the multi-threaded mode can be chosen only when pbCanMultiThread.
        /// </summary>
        public void Init(IText ptxtHelper, bool pbCanMultiThread)
        {
            cbMultiThreads.Text = ptxtHelper.GetText("ckbMultiThreads");
            lbNumberOfThreads.Text = ptxtHelper.GetText("lblNumberOfThreads");
            // If the box was checked, unchecking it raises CheckedChanged, which disables the
            // spinner again.
            cbMultiThreads.Checked = false;
            cbMultiThreads.Enabled = pbCanMultiThread;
        }

        /// <summary>
        /// True when the multi-threaded mode is chosen.
        /// </summary>
        public bool MultiThreadsMode
        {
            get { return cbMultiThreads.Checked; }
        }

        /// <summary>
        /// Number of threads of the multi-threaded mode.
        /// </summary>
        public int NumberOfThreads
        {
            // The value keeps its default count even while the mode is off, so callers check
            // MultiThreadsMode first.
            get { return (int)nudNumberOfThreads.Value; }
        }

        private void CbMultiThreads_CheckedChanged(object sender, System.EventArgs e)
        {
            // Ties the spinner's enabled state to the box.
            nudNumberOfThreads.Enabled = cbMultiThreads.Checked;
        }
    }
}
