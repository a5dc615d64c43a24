/*
 * Runs a set of configurators in sequence on a background thread once the window is shown, and
 * mirrors their steps and trace into the window. The worker subscribes to each configurator's
 * trace and progress events only for that configurator's turn and removes them in a finally block.
 * Every control change is posted to the UI thread with BeginInvoke, while the trace text is also
 * kept in a StringBuilder under a lock so StrTrace can be read from any thread. The window cancels
 * every close request while running; Close is enabled only when the worker posts the final status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BeldeLix.Console.Configuration;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.Forms
{
    /// <summary>
    /// Runs configurators one after the other when shown, showing their steps and their trace; stops at the first that fails.
    /// </summary>
    public class AdxFrmProgress : Form
    {
        /// <summary>
        /// Run in array order; the index of a configurator here also selects its slot in _steps.
        /// </summary>
        private readonly IAdxConfigurator[] _configurators;
        private readonly IText _txtHelper;
        private readonly StringBuilder _sbTrace = new StringBuilder();
        /// <summary>
        /// One list of [task, status] pairs per configurator, replaced whole on the UI thread; the
        /// list view shows all slots concatenated in configurator order.
        /// </summary>
        private readonly List<string[]>[] _steps;
        /// <summary>
        /// Set on the UI thread when shown and cleared by the worker's final BeginInvoke; while
        /// true, FormClosing cancels closing, including from the window's close box.
        /// </summary>
        private bool _bRunning;

        private ListView lvSteps;
        private TextBox tbTrace;
        private Label lbStatus;
        private Button btClose;

        /// <summary>
        /// Window running pConfigurator.
        /// </summary>
        public AdxFrmProgress(IAdxConfigurator pConfigurator, Config pConfig)
            : this(new IAdxConfigurator[] { pConfigurator }, pConfig)
        {
        }

        /// <summary>
        /// Window running pConfigurator1, then pConfigurator2.
        /// </summary>
        public AdxFrmProgress(IAdxConfigurator pConfigurator1, IAdxConfigurator pConfigurator2, Config pConfig)
            : this(new IAdxConfigurator[] { pConfigurator1, pConfigurator2 }, pConfig)
        {
        }

        /// <summary>
        /// Window running the configurators of pConfigurators in order.
        /// </summary>
        public AdxFrmProgress(IAdxConfigurator[] pConfigurators, Config pConfig)
        {
            _configurators = pConfigurators;
            _txtHelper = ResourceHelper.GetText(pConfig);
            // Each slot starts as an empty list so the list view can enumerate all slots before
            // every configurator has reported.
            _steps = new List<string[]>[pConfigurators.Length];
            for (int i = 0; i < _steps.Length; i++)
            {
                _steps[i] = new List<string[]>();
            }
            InitializeComponent();
            // Captions are replaced after InitializeComponent, which creates the controls with
            // fixed English texts.
            lvSteps.Columns[0].Text = _txtHelper.GetText("hdrStep");
            lvSteps.Columns[1].Text = _txtHelper.GetText("hdrStatus");
            btClose.Text = _txtHelper.GetText("btnClose");
        }

        private void InitializeComponent()
        {
            this.lvSteps = new System.Windows.Forms.ListView();
            this.tbTrace = new System.Windows.Forms.TextBox();
            this.lbStatus = new System.Windows.Forms.Label();
            this.btClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lvSteps
            //
            this.lvSteps.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvSteps.Columns.Add("Step", 440);
            this.lvSteps.Columns.Add("Status", 100);
            this.lvSteps.FullRowSelect = true;
            this.lvSteps.Location = new System.Drawing.Point(12, 12);
            this.lvSteps.Name = "lvSteps";
            this.lvSteps.Size = new System.Drawing.Size(570, 200);
            this.lvSteps.TabIndex = 0;
            this.lvSteps.View = System.Windows.Forms.View.Details;
            //
            // tbTrace
            //
            this.tbTrace.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tbTrace.Location = new System.Drawing.Point(12, 220);
            this.tbTrace.Multiline = true;
            this.tbTrace.Name = "tbTrace";
            this.tbTrace.ReadOnly = true;
            this.tbTrace.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbTrace.Size = new System.Drawing.Size(570, 200);
            this.tbTrace.TabIndex = 1;
            this.tbTrace.WordWrap = false;
            //
            // lbStatus
            //
            this.lbStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lbStatus.Location = new System.Drawing.Point(12, 432);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(480, 21);
            this.lbStatus.TabIndex = 2;
            //
            // btClose
            //
            this.btClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btClose.Enabled = false;
            this.btClose.Location = new System.Drawing.Point(502, 428);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(80, 24);
            this.btClose.TabIndex = 3;
            this.btClose.Text = "Close";
            this.btClose.Click += new System.EventHandler(this.BtClose_Click);
            //
            // AdxFrmProgress
            //
            this.ClientSize = new System.Drawing.Size(594, 464);
            this.Controls.Add(this.lvSteps);
            this.Controls.Add(this.tbTrace);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.btClose);
            this.Name = "AdxFrmProgress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdxFrmProgress_FormClosing);
            this.Shown += new System.EventHandler(this.AdxFrmProgress_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Title of the window.
        /// </summary>
        public string FormTitle
        {
            set { Text = value; }
        }

        /// <summary>
        /// Trace written by the configurators run.
        /// </summary>
        public string StrTrace
        {
            get
            {
                // Needed because AddTrace appends from the worker thread.
                lock (_sbTrace)
                {
                    return _sbTrace.ToString();
                }
            }
        }

        private void AdxFrmProgress_Shown(object sender, EventArgs e)
        {
            // Set before the thread starts so a close request right after showing is already
            // refused.
            _bRunning = true;
            Thread worker = new Thread(RunConfigurators);
            worker.IsBackground = true;
            worker.Start();
        }

        private void AdxFrmProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = _bRunning;
        }

        private void BtClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        // Runs the configurators in order (worker thread) until one fails.
        private void RunConfigurators()
        {
            bool bOk = true;
            for (int i = 0; i < _configurators.Length && bOk; i++)
            {
                // Copy of the loop variable: the lambdas below run later on the UI thread, and a
                // for-loop variable is shared across iterations, so using i would show a later
                // value.
                int nIndex = i;
                IAdxConfigurator configurator = _configurators[i];
                // For example, the second of three configurators shows "2/3".
                BeginInvoke(new Action(() => lbStatus.Text = (nIndex + 1) + "/" + _configurators.Length));
                // Handlers are kept in locals so the same delegate instances can be removed in
                // finally.
                EventTraceWriteHandler traceWrited = (s, e) => AddTrace(e.StrMessage);
                EventHandler progressChanged = (s, e) => UpdateSteps(nIndex, configurator.XmlProgress);
                IMonitoredTrace trace = configurator.ConfiguratorTrace;
                if (trace != null)
                {
                    trace.TraceWrited += traceWrited;
                }
                configurator.ProgressChanged += progressChanged;
                try
                {
                    // A false pre-action result skips LaunchConfigurator and ends the loop.
                    bOk = configurator.LaunchPreAction(new List<string>());
                    if (bOk)
                    {
                        configurator.LaunchConfigurator();
                    }
                }
                catch (Exception ex)
                {
                    // An exception from either launch is written to the trace and counts as
                    // failure.
                    AddTrace(ex.Message);
                    bOk = false;
                }
                finally
                {
                    if (trace != null)
                    {
                        trace.TraceWrited -= traceWrited;
                    }
                    configurator.ProgressChanged -= progressChanged;
                }
                // Final refresh after unsubscribing, so the shown steps match the progress
                // document as it stands after the run.
                UpdateSteps(nIndex, configurator.XmlProgress);
                // A run without exceptions still fails unless every step status is ok or warn;
                // failure stops the loop before the next configurator.
                bOk = bOk && IsEnded(configurator.XmlProgress);
            }
            BeginInvoke(new Action(() =>
            {
                lbStatus.Text = _txtHelper.GetText(bOk ? "msgConfigEnded" : "msgConfigFailed");
                _bRunning = false;
                btClose.Enabled = true;
            }));
        }

        // True when every step of the progress document ended ok or with a warning.
        private static bool IsEnded(XmlDocument pxmlProgress)
        {
            // A null document gives a null list and so false; a document with no status nodes
            // gives an empty list and returns true.
            XmlNodeList lstStatus = pxmlProgress?.SelectNodes("/progress/step/status");
            if (lstStatus == null)
            {
                return false;
            }
            foreach (XmlNode node in lstStatus)
            {
                // Case and surrounding spaces are ignored, so " OK " counts as ok.
                string strStatus = node.InnerText.Trim().ToLowerInvariant();
                if (strStatus != "ok" && strStatus != "warn")
                {
                    return false;
                }
            }
            return true;
        }

        // Adds a line to the trace and shows it (any thread).
        private void AddTrace(string pstrLine)
        {
            lock (_sbTrace)
            {
                _sbTrace.AppendLine(pstrLine);
            }
            BeginInvoke(new Action(() => tbTrace.AppendText(pstrLine + Environment.NewLine)));
        }

        // Copies the steps of configurator pnIndex and shows the steps of all the configurators (any thread).
        private void UpdateSteps(int pnIndex, XmlDocument pxmlProgress)
        {
            // Built on the calling thread; a missing task or status child becomes an empty string.
            List<string[]> lstSteps = new List<string[]>();
            XmlNodeList nodes = pxmlProgress?.SelectNodes("/progress/step");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    lstSteps.Add(new string[] { node["task"]?.InnerText ?? string.Empty, node["status"]?.InnerText ?? string.Empty });
                }
            }
            BeginInvoke(new Action(() =>
            {
                // Only the UI thread writes and reads _steps, so no lock is needed for it.
                _steps[pnIndex] = lstSteps;
                lvSteps.BeginUpdate();
                // The whole list is rebuilt each time; BeginUpdate and EndUpdate hold back
                // repainting during the rebuild.
                lvSteps.Items.Clear();
                foreach (List<string[]> steps in _steps)
                {
                    foreach (string[] step in steps)
                    {
                        lvSteps.Items.Add(new ListViewItem(step));
                    }
                }
                lvSteps.EndUpdate();
            }));
        }
    }
}
