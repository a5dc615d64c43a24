/*
 * A WinForms panel that edits one text file on a remote host. OnLoad calls LoadFile, and the
 * Reload button calls it again. LoadFile opens a fresh client, reads the file, records its
 * line-break style and fills the text box. SaveFile converts the text back to that style and
 * writes it with a second client. Failures from either path go through ShowError, which traces the
 * message, puts it in the status label and shows a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution.ResultPanes
{
    /// <summary>
    /// Editor of a remote text file: loads it from its host through the admin server when shown, saves it back.
    /// </summary>
    public class FileEditorPanel : UserControl
    {
        private readonly string _strRemotePath;
        private readonly IServer _server;
        private readonly Config _cfgConfig;
        private readonly IText _txtHelper;
        private readonly ITrace _traceHelper;
        /// <summary>
        /// The line break style found by the last successful LoadFile, either "\r\n" or "\n".
        /// SaveFile writes it back.
        /// </summary>
        private string _strBreakRow;

        private Label labelFile;
        private Label labelStatus;
        private TextBox textBoxFile;
        private Button buttonSave;
        private Button buttonReload;

        /// <summary>
        /// Editor of the file pstrRemotePath of the host pServer.
        /// </summary>
        public FileEditorPanel(ModuleSolution pmodSolution, string pstrRemotePath, IServer pServer, Config pConfig)
        {
            _strRemotePath = pstrRemotePath;
            _server = pServer;
            _cfgConfig = pConfig;
            _txtHelper = ResourceHelper.GetText(pConfig);
            _traceHelper = pConfig.MODULETRACE;
            InitializeComponent();
            // The "host : path" text is also the caption of the error message box.
            labelFile.Text = pServer.GetHostName() + " : " + pstrRemotePath;
            buttonSave.Text = _txtHelper.GetText("btnSave");
            buttonReload.Text = _txtHelper.GetText("btnRefresh");
        }

        private void InitializeComponent()
        {
            this.labelFile = new Label();
            this.labelStatus = new Label();
            this.textBoxFile = new TextBox();
            this.buttonSave = new Button();
            this.buttonReload = new Button();
            FlowLayoutPanel panelButtons = new FlowLayoutPanel();
            this.SuspendLayout();
            //
            // labelFile
            //
            this.labelFile.Dock = DockStyle.Top;
            this.labelFile.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            this.labelFile.Height = 28;
            this.labelFile.Name = "labelFile";
            //
            // textBoxFile
            //
            this.textBoxFile.AcceptsReturn = true;
            this.textBoxFile.AcceptsTab = true;
            this.textBoxFile.Dock = DockStyle.Fill;
            this.textBoxFile.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.textBoxFile.Multiline = true;
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.ScrollBars = ScrollBars.Both;
            this.textBoxFile.WordWrap = false;
            //
            // buttons
            //
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.AutoSize = true;
            this.buttonSave.Click += new EventHandler(this.ButtonSave_Click);
            this.buttonReload.Name = "buttonReload";
            this.buttonReload.AutoSize = true;
            this.buttonReload.Click += new EventHandler(this.ButtonReload_Click);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.AutoSize = true;
            this.labelStatus.Padding = new Padding(0, 6, 0, 0);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Height = 36;
            panelButtons.Controls.Add(this.buttonSave);
            panelButtons.Controls.Add(this.buttonReload);
            panelButtons.Controls.Add(this.labelStatus);
            //
            // FileEditorPanel
            //
            this.Controls.Add(this.textBoxFile);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(panelButtons);
            this.Name = "FileEditorPanel";
            this.Size = new Size(580, 480);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Loads the file when the panel is first shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadFile();
        }

        /// <summary>
        /// Reads the remote file into the text box; false when it can't be read.
        /// </summary>
        public bool LoadFile()
        {
            // Each load creates and disposes its own client, so no connection outlives the call.
            using (ISadFsq sadClient = ClientBuilder.NewSadfsq(_server, _cfgConfig))
            {
                string strText = null;
                string strResponse = sadClient.Connect();
                if (strResponse == AdxServer.CST_RESPONSE_OK)
                {
                    strResponse = sadClient.ReadFile(_strRemotePath, out strText);
                }
                // This test catches a failed connect as well as a failed read, because strResponse
                // holds the first response that was not OK.
                if (strResponse != AdxServer.CST_RESPONSE_OK)
                {
                    ShowError("errReadFile", strResponse);
                    // Save stays disabled until a load succeeds.
                    buttonSave.Enabled = false;
                    return false;
                }
                // If any "\r\n" appears, the whole file counts as CRLF. For example, "a\r\nb\nc"
                // is saved back as "a\r\nb\r\nc".
                _strBreakRow = strText.Contains("\r\n") ? "\r\n" : "\n";
                // CRLF is turned into LF first, so that every break becomes exactly one
                // Environment.NewLine. Otherwise a "\r\n" would gain an extra "\r".
                textBoxFile.Text = strText.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                buttonSave.Enabled = true;
                labelStatus.Text = "";
                return true;
            }
        }

        /// <summary>
        /// Writes the text box back into the remote file, with the line breaks the file had; false when it can't be written.
        /// </summary>
        public bool SaveFile()
        {
            using (ISadFsq sadClient = ClientBuilder.NewSadfsq(_server, _cfgConfig))
            {
                string strResponse = sadClient.Connect();
                if (strResponse == AdxServer.CST_RESPONSE_OK)
                {
                    // Edited text is normalised to "\n" first, then each break becomes
                    // _strBreakRow.
                    strResponse = sadClient.PutFile(_strRemotePath,
                        textBoxFile.Text.Replace("\r\n", "\n").Replace("\n", _strBreakRow));
                }
                if (strResponse != AdxServer.CST_RESPONSE_OK)
                {
                    ShowError("errSaveFile", strResponse);
                    return false;
                }
                // The same text goes to the trace and to the status label.
                _traceHelper.Info(_txtHelper.GetText("msgFileSaved", _strRemotePath));
                labelStatus.Text = _txtHelper.GetText("msgFileSaved", _strRemotePath);
                return true;
            }
        }

        private void ShowError(string pstrTextId, string pstrResponse)
        {
            // The localised text gets the path and host as arguments, and the raw server response
            // is appended after it.
            string strMessage = _txtHelper.GetText(pstrTextId, _strRemotePath, _server.GetHostName()) + " " + pstrResponse;
            _traceHelper.Error(strMessage);
            labelStatus.Text = strMessage;
            MessageBox.Show(strMessage, labelFile.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            SaveFile();
        }

        private void ButtonReload_Click(object sender, EventArgs e)
        {
            LoadFile();
        }
    }
}
