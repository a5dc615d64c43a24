/*
 * Presents a modal dialog that collects the settings for importing an application folder into a
 * solution, and checks them against the remote servers before it returns. On load it reads the
 * folders XML and lists the application directory through a file client. Each subdirectory is
 * sorted by its marker files: APL.ini, PARAM.ini and FIL make an importable folder, while APL.ini
 * and FIL without PARAM.ini make a history folder. Choosing a folder reloads the SVG, history and
 * reference/copy choices from that folder's own files. OK validates the inputs, confirms that the
 * runtime can be reached and logged into, and only then sets DialogResult to OK. The caller reads
 * the choices through the public properties, and the same choices can be copied to the clipboard
 * as a commented command-line script.
 */
namespace BeldeLix.Console.Solution.Forms
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Reflection;
	using System.Xml;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using BeldeLix.Console.Resources;
	using BeldeLix.Console.Resources.Configuration;
	using BeldeLix.Console.Resources.Texts;
	using BeldeLix.Console.Resources.Help;
	using BeldeLix.Console.Comm;
	using BeldeLix.Console.Comm.Client;
	using BeldeLix.Console.CommonControls;
	using BeldeLix.Console.AdxComponents;
	using BeldeLix.Console.Modules;
	using BeldeLix.Console.Traces;
	
	/// <summary>
	/// Work happens in three stages: the constructor fills static texts and database-specific
	/// defaults, Frm_Load fetches the remote lists, and the selection handlers and OK button read
	/// back what those stages stored in the fields below.
	/// </summary>
	public class Frm_ImportFolder : System.Windows.Forms.Form
	{
		/// <summary>
		/// Pairs a display text with a value.
		/// </summary>
		public class OptionItem
		{
			public OptionItem(string pstrText, string pstrValue) 
			{
				StrText = pstrText;
				StrValue = pstrValue;
			}

			public string StrText
			{
				get;
				set;
			}
      
			public string StrValue
			{
				get;
				set;
			}

			/// <summary>
			/// Returning the display text makes list controls that hold this item show StrText,
			/// while StrValue stays available to code.
			/// </summary>
			public override string ToString()
			{
				return StrText;
			}
	
		}  
		private readonly Config _cfgConfig;
		private readonly ITrace _traceHelper;
		private readonly IText _txtHelper;
		/// <summary>
		/// ID of the folders-XML entry that has neither a MOTH1 nor a HIST attribute.
		/// ShowFoldersInfos sets it; it is the fallback reference/copy target and the folder used
		/// for the login test in OkCheckAndGo. It stays null if the XML has no such entry.
		/// </summary>
		private string _strParentFolder;
		/// <summary>
		/// First language code from the parent folder's LANGS list, passed together with the folder
		/// to the login test.
		/// </summary>
		private string _strParentFolderLang;

		/// <summary>
		/// Receives every folder ID read from the folders XML, in document order.
		/// </summary>
		readonly ArrayList _lstFoldersRef = new ArrayList();
		readonly IAdxSolution _adxSol;
		readonly SolutionCtrl _solutionCtrl;
		readonly IConsole _console;
		/// <summary>
		/// Starts empty and is replaced by the document loaded in ShowFoldersInfos.
		/// UpdateComboboxes queries it for a history folder when PARAM.ini names none; an empty
		/// document just leaves the blank history entry selected.
		/// </summary>
		XmlDocument xmlFoldersDoc = new XmlDocument();
		System.Windows.Forms.ComboBox cbHistoryFolder;
    System.Windows.Forms.ToolTip toolTip1;
		System.Windows.Forms.CheckBox cbDbImport;
		System.Windows.Forms.CheckBox cbSizeFromSrf;
		System.Windows.Forms.CheckBox cbNoInitSupervisor;
		System.Windows.Forms.Label labelSafeX3PasswordNote;
		System.Windows.Forms.ComboBox cbRuntime;
		System.Windows.Forms.Panel panelRuntime;
		System.Windows.Forms.Label lbRuntime;
		System.Windows.Forms.Label labelSafeX3UserNote;
    System.Windows.Forms.LinkLabel llBatchCommand;
    System.Windows.Forms.Label labelCopied;
		System.Windows.Forms.Label labelDbBlockSize ;
		System.Windows.Forms.Label labelMaxDataSize ;
		System.Windows.Forms.Label labelWarningTableSpace;
    System.Windows.Forms.NumericUpDown textBoxDataSize;
		System.Windows.Forms.Button btBrowse;
		MaxNumberThreads panelMaxThreads;

		/// <summary>
		/// Runtime chosen by the caller. It may be null, in which case InitControls falls back to
		/// the solution's main runtime.
		/// </summary>
		IAdxComponent _selectedRuntime;

		/// <summary>
		/// -1 means unknown. Only ProcessMaxTablespace sets real values, and only when both
		/// returned numbers are above zero, so otherwise the size warning never appears.
		/// </summary>
		private int _maxTableSpaceInMb = -1;
		private int _dbBlockSize = -1;
    private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelTablespaceData;
		private System.Windows.Forms.Label labelTablespaceIndex;
    private System.Windows.Forms.NumericUpDown textBoxIndexSize;
    System.Windows.Forms.Label labelMoDataTablespace;
    System.Windows.Forms.Label labeMoIndexTablespace;
    private System.Windows.Forms.Label lbHistoFolder;
    private System.Windows.Forms.GroupBox groupBoxFileSize;
		private System.Windows.Forms.CheckBox cbUsingFileGroup;
    private System.Windows.Forms.CheckBox cbImportStructureOnly;
    private System.Windows.Forms.CheckBox cbImportOnlyHistoricalFolder;
    private System.Windows.Forms.Label SafeX3User;
    private System.Windows.Forms.Label lbSafeX3Password;
    private System.Windows.Forms.Label lbRefFolder;
    private System.Windows.Forms.Label lbCopyFolder;
    private System.Windows.Forms.TextBox tbAdxUser;
    private System.Windows.Forms.TextBox textBoxAdxPassword;
    private System.Windows.Forms.ComboBox cbRefFolderOrigin;
    private System.Windows.Forms.ComboBox cbCopyFolderOrigin;
    private System.Windows.Forms.ComboBox cbRefFolderTarget;
    private System.Windows.Forms.ComboBox cbCopyFolderTarget;
    private System.Windows.Forms.GroupBox groupBoxRefFolder;
    private System.Windows.Forms.Button btOk;
    private System.Windows.Forms.Button btCancel;
    private System.Windows.Forms.LinkLabel linkHelp;
    private System.Windows.Forms.PictureBox pictHelp;
    private System.Windows.Forms.ComboBox cbSVGFolder;
    private System.Windows.Forms.Label lbSVGFolder;
    private System.Windows.Forms.ComboBox cbFolderToImport;
    private System.Windows.Forms.Label labelFolderToImport;
    private System.Windows.Forms.Label description;
    private System.Windows.Forms.Label titre;
    private System.Windows.Forms.PictureBox icone;
    private System.Windows.Forms.Panel panelBackground;
    /// <summary>
    /// Created in Frm_Load and null before that, which is why BtBrowse_Click and
    /// TextBoxDataSize_ValueChanged test it.
    /// </summary>
    private SolutionHelper _solutionHelper;

		/// <summary>
		/// Parameterless form used by the designer: it builds the controls only, so none of the
		/// solution fields are set.
		/// </summary>
		public Frm_ImportFolder()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Form
			//
			InitializeComponent();
		}
		/// <summary>
		/// Chains to the parameterless constructor so that every control exists before InitControls
		/// writes texts and defaults into them. Remote lookups are left to Frm_Load, which runs
		/// when the form is first shown.
		/// </summary>
		public Frm_ImportFolder(IAdxSolution pAdxSol, IAdxComponent selectedRuntime, SolutionCtrl pSolutionCtrl, IConsole pConsole, Config pConfig) :this()
		{
			_adxSol = pAdxSol;
			_solutionCtrl = pSolutionCtrl;
			_cfgConfig = pConfig;
			_traceHelper = _cfgConfig.MODULETRACE;
			_txtHelper = ResourceHelper.GetText(_cfgConfig);
			_console = pConsole;
      _selectedRuntime = selectedRuntime;
			
			InitControls();
		}

    /// <summary>
    /// Fills every caption from the text resource and applies the defaults that depend on the
    /// database type; it makes no remote calls.
    /// </summary>
    private void InitControls()
    {
      Icon = (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "sageenterprise.ico", _cfgConfig);
      panelBackground.BackgroundImage = (Image)ResourceHelper.GetResource(ResourceTypes.IMAGE, "dialog_background.png", _cfgConfig);
      icone.Image = ((Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "importfld32.ico", _cfgConfig)).ToBitmap();
      pictHelp.Image = ((Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "help16.ico", _cfgConfig)).ToBitmap();

      icone.BackColor = Color.Transparent;
      Text = _txtHelper.GetText("titImportFld");

      titre.Text = _txtHelper.GetText("lblImportFld");
      titre.BackColor = Color.Transparent;
      description.Text = _txtHelper.GetText("lblCommImportFld");
      description.BackColor = Color.Transparent;
      linkHelp.Text = _txtHelper.GetText("mnuInfAide");
      linkHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkHelp_LinkClicked);

      btOk.Text = _txtHelper.GetText("btnOk");
      btCancel.Text = _txtHelper.GetText("btnCancel");

      labelFolderToImport.Text = _txtHelper.GetText("lblImportFldName");
      lbSVGFolder.Text = _txtHelper.GetText("lblSVGFolder");

      labelMoDataTablespace.Text = _txtHelper.GetText("lblMo");
      labeMoIndexTablespace.Text = _txtHelper.GetText("lblMo");

      labelTablespaceData.Text = _txtHelper.GetText("lblTablespaceData");
      labelTablespaceIndex.Text = _txtHelper.GetText("lblTablespaceIndex");
      SafeX3User.Text = _txtHelper.GetText("lblAdxUser");
      lbHistoFolder.Text = _txtHelper.GetText("lblHistoFolder");
      lbSafeX3Password.Text = _txtHelper.GetText("lblAdxPwd");
      lbRefFolder.Text = _txtHelper.GetText("lblDosRef");
      lbCopyFolder.Text = _txtHelper.GetText("lblDosCop");


      groupBoxFileSize.Text = _txtHelper.GetText("cbxTablespaceSize");
      cbUsingFileGroup.Text = _txtHelper.GetText("ckbOtherFileGroup");
      cbImportStructureOnly.Text = _txtHelper.GetText("ckbSVGNoImpData2");
      cbImportOnlyHistoricalFolder.Text = _txtHelper.GetText("ckbImpOnlyHisto");

      cbDbImport.Text = _txtHelper.GetText("cbDbImport");
      // For the ORACLE type the database-import checkbox gets its own caption and a tooltip.
      if(_adxSol.ComponentDatabase?.Type == "ORACLE")
      {
        cbDbImport.Text = _txtHelper.GetText("cbDbImportOracle");
      	toolTip1.SetToolTip(cbDbImport, _txtHelper.GetText("cbExportWithExpTooltip"));
      }
      cbSizeFromSrf.Text = _txtHelper.GetText("originalSizeFromSrf");
      labelSafeX3UserNote.Text = _txtHelper.GetText("lblV6Only");
      labelSafeX3PasswordNote.Text = _txtHelper.GetText("lblV6Only");
      toolTip1.SetToolTip(btBrowse, _txtHelper.GetText("selectAnAbsolutePath"));
			
			llBatchCommand.Text = _txtHelper.GetText("lblCopyCommandForBatchScript");
			llBatchCommand.Visible = true;
			
      // If the caller passed no runtime, the solution's main runtime becomes the one to preselect.
      _selectedRuntime = _selectedRuntime ?? _adxSol.ComponentRuntimeMain;
      var runtimeList = _adxSol.ComponentRuntimeMains;
      if(runtimeList.Count > 0)
      {
        cbRuntime.DataSource = runtimeList;
        cbRuntime.DisplayMember = "Name";
        // An entry matches only if both its Name and its ServerName equal those of the runtime to
        // preselect. FindIndex returns -1 when nothing matches, and the first entry is then
        // selected.
        var index = runtimeList.FindIndex((p)=> p.Name == _selectedRuntime?.Name && p.ServerName == _selectedRuntime?.ServerName);
        cbRuntime.SelectedIndex = (index >= 0) ? index : 0;
      }
      // With zero or one runtime the choice is fixed, so the panel is disabled, and
      // GetSelectedRuntime then ignores the combo box.
      panelRuntime.Enabled = runtimeList.Count > 1;

      groupBoxFileSize.Visible = true;
      cbImportStructureOnly.Checked = false;
      cbImportOnlyHistoricalFolder.Checked = false;
      // The handler is attached after Checked has been reset to false, so the warning box does not
      // appear during initialization.
      cbImportStructureOnly.CheckedChanged += ImportStructureCheckedChanged;
      // Sizes and the file-group checkbox depend on the database type; any other type keeps the
      // designer's settings.
      switch (_adxSol.ComponentDatabase.Type)
      {
        case "ORACLE":
		        // With the checkbox disabled and hidden, BtOk_Click always validates both sizes
		        // for this type. It becomes a usable no-logging option only when Config.GDEBUG is
		        // set.
		        cbUsingFileGroup.Enabled = false;
		        cbUsingFileGroup.Visible =false;
		        cbUsingFileGroup.Text = _txtHelper.GetText("ckbNoLoggingImport");
		        if (Config.GDEBUG)
		        {
		          cbUsingFileGroup.Visible = true;
		          cbUsingFileGroup.Enabled = true;
		          toolTip1.SetToolTip(cbUsingFileGroup, @"The NoLogging mode can improve the performance of bulk data operations by up to 50%.");
		        }
		        labelTablespaceData.Text = _txtHelper.GetText("lblTablespaceData");
		        labelTablespaceIndex.Text = _txtHelper.GetText("lblTablespaceIndex");
		        textBoxDataSize.Text = CommCST.SizeData.ToString();
		        textBoxIndexSize.Text = CommCST.SizeIndex.ToString();
          break;
        
        case "AZUREPOOL":
          // Disabling the group box makes WinForms report every child as disabled, including
          // cbUsingFileGroup. BtOk_Click therefore still validates the default sizes even though
          // the box is unchecked.
          groupBoxFileSize.Enabled = false;
	        groupBoxFileSize.Text = string.Empty;
	        cbUsingFileGroup.Checked = false;
          textBoxDataSize.Enabled = cbUsingFileGroup.Checked;
          textBoxDataSize.Text = CommCST.SizeData.ToString();
          textBoxIndexSize.Text = CommCST.SizeIndex.ToString();
          textBoxIndexSize.Enabled = cbUsingFileGroup.Checked;
          cbUsingFileGroup.Enabled = true;
          cbUsingFileGroup.Visible =true;
          // The handler keeps the two size fields enabled exactly while the checkbox is checked.
          cbUsingFileGroup.CheckedChanged += new System.EventHandler(this.GroupCheckedChanged);
          cbUsingFileGroup.Text = _txtHelper.GetText("ckbOtherFileGroup");
          toolTip1.SetToolTip(cbUsingFileGroup, " ");
          labelTablespaceData.Text = _txtHelper.GetText("lblSqlSizData");
          labelTablespaceIndex.Text = _txtHelper.GetText("lblSqlSizIdx");
          break;
        
        case "SQLSERVER":
          // SQLSERVER starts with file groups on, so both size fields start enabled and are
          // validated on OK until the user unchecks the box.
          cbUsingFileGroup.Checked = true;
          textBoxDataSize.Enabled = cbUsingFileGroup.Checked;
          textBoxDataSize.Text = CommCST.SizeData.ToString();
          textBoxIndexSize.Text = CommCST.SizeIndex.ToString();
          textBoxIndexSize.Enabled = cbUsingFileGroup.Checked;
          cbUsingFileGroup.Enabled = true;
          cbUsingFileGroup.Visible =true;
          cbUsingFileGroup.CheckedChanged += new System.EventHandler(this.GroupCheckedChanged);
          cbUsingFileGroup.Text = _txtHelper.GetText("ckbOtherFileGroup");
          toolTip1.SetToolTip(cbUsingFileGroup, " ");
          labelTablespaceData.Text = _txtHelper.GetText("lblSqlSizData");
          labelTablespaceIndex.Text = _txtHelper.GetText("lblSqlSizIdx");
          break;
        
        default:
          break;
      }
			// This blank entry sits at index 0 before ParseListOfFolders adds any history folder.
			// Selecting index 0 elsewhere therefore means "no history folder".
			cbHistoryFolder.Items.Add("");
    }
		
    /// <summary>
    /// Keeps the size fields editable only while the file-group option is on, the same condition
    /// under which BtOk_Click validates them.
    /// </summary>
    private void GroupCheckedChanged(object sender, System.EventArgs e)
    {
      textBoxDataSize.Enabled = cbUsingFileGroup.Checked;
      textBoxIndexSize.Enabled = cbUsingFileGroup.Checked;
    }

    /// <summary>
    /// Shows the warning each time the structure-only option is turned on; unchecking it shows
    /// nothing.
    /// </summary>
    private void ImportStructureCheckedChanged(object sender, System.EventArgs e)
    {
      if(cbImportStructureOnly.Checked)
      {
        MessageBox.Show(_txtHelper.GetText("wngSVGNoImpData"), _txtHelper.GetText("titImportFld"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if(disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }
    /// <summary>
    /// Designer layout. Besides positions, it wires the handlers for OK, Browse, the data-size
    /// ValueChanged, the runtime Format, the batch link and Load. The folder and history combo
    /// handlers are attached later in ShowFoldersInfos, so the first selections made there trigger
    /// no reloads.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.icone = new System.Windows.Forms.PictureBox();
      this.titre = new System.Windows.Forms.Label();
      this.description = new System.Windows.Forms.Label();
      this.labelFolderToImport = new System.Windows.Forms.Label();
      this.cbFolderToImport = new System.Windows.Forms.ComboBox();
      this.lbSVGFolder = new System.Windows.Forms.Label();
      this.cbSVGFolder = new System.Windows.Forms.ComboBox();
      this.pictHelp = new System.Windows.Forms.PictureBox();
      this.linkHelp = new System.Windows.Forms.LinkLabel();
      this.btCancel = new System.Windows.Forms.Button();
      this.btOk = new System.Windows.Forms.Button();
      this.groupBoxRefFolder = new System.Windows.Forms.GroupBox();
      this.labelSafeX3PasswordNote = new System.Windows.Forms.Label();
      this.labelSafeX3UserNote = new System.Windows.Forms.Label();
      this.cbCopyFolderTarget = new System.Windows.Forms.ComboBox();
      this.cbRefFolderTarget = new System.Windows.Forms.ComboBox();
      this.cbCopyFolderOrigin = new System.Windows.Forms.ComboBox();
      this.cbRefFolderOrigin = new System.Windows.Forms.ComboBox();
      this.textBoxAdxPassword = new System.Windows.Forms.TextBox();
      this.tbAdxUser = new System.Windows.Forms.TextBox();
      this.lbCopyFolder = new System.Windows.Forms.Label();
      this.lbRefFolder = new System.Windows.Forms.Label();
      this.lbSafeX3Password = new System.Windows.Forms.Label();
      this.SafeX3User = new System.Windows.Forms.Label();
      this.cbImportStructureOnly = new System.Windows.Forms.CheckBox();
      this.cbImportOnlyHistoricalFolder = new System.Windows.Forms.CheckBox();
      this.cbHistoryFolder = new System.Windows.Forms.ComboBox();
      this.lbHistoFolder = new System.Windows.Forms.Label();
      this.cbUsingFileGroup = new System.Windows.Forms.CheckBox();
      this.groupBoxFileSize = new System.Windows.Forms.GroupBox();
      this.textBoxDataSize = new System.Windows.Forms.NumericUpDown();
      this.labelWarningTableSpace = new System.Windows.Forms.Label();
      this.labelMaxDataSize = new System.Windows.Forms.Label();
      this.labelDbBlockSize = new System.Windows.Forms.Label();
      this.labeMoIndexTablespace = new System.Windows.Forms.Label();
      this.labelMoDataTablespace = new System.Windows.Forms.Label();
      this.textBoxIndexSize = new System.Windows.Forms.NumericUpDown();
      this.labelTablespaceIndex = new System.Windows.Forms.Label();
      this.labelTablespaceData = new System.Windows.Forms.Label();
      this.panelBackground = new System.Windows.Forms.Panel();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.btBrowse = new System.Windows.Forms.Button();
      this.cbDbImport = new System.Windows.Forms.CheckBox();
      this.cbSizeFromSrf = new System.Windows.Forms.CheckBox();
      this.cbNoInitSupervisor = new System.Windows.Forms.CheckBox();
      this.cbRuntime = new System.Windows.Forms.ComboBox();
      this.panelRuntime = new System.Windows.Forms.Panel();
      this.lbRuntime = new System.Windows.Forms.Label();
      this.llBatchCommand = new System.Windows.Forms.LinkLabel();
      this.labelCopied = new System.Windows.Forms.Label();
      this.panelMaxThreads = new BeldeLix.Console.Solution.Forms.MaxNumberThreads();
      ((System.ComponentModel.ISupportInitialize)(this.icone)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictHelp)).BeginInit();
      this.groupBoxRefFolder.SuspendLayout();
      this.groupBoxFileSize.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxDataSize)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxIndexSize)).BeginInit();
      this.panelBackground.SuspendLayout();
      this.panelRuntime.SuspendLayout();
      this.SuspendLayout();
      // 
      // icone
      // 
      this.icone.BackColor = System.Drawing.Color.Transparent;
      this.icone.Location = new System.Drawing.Point(16, 16);
      this.icone.Name = "icone";
      this.icone.Size = new System.Drawing.Size(32, 32);
      this.icone.TabIndex = 1;
      this.icone.TabStop = false;
      // 
      // titre
      // 
      this.titre.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.titre.BackColor = System.Drawing.Color.Transparent;
      this.titre.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
      this.titre.ForeColor = System.Drawing.Color.White;
      this.titre.Location = new System.Drawing.Point(64, 14);
      this.titre.Name = "titre";
      this.titre.Size = new System.Drawing.Size(406, 20);
      this.titre.TabIndex = 2;
      this.titre.Text = "label1";
      // 
      // description
      // 
      this.description.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.description.BackColor = System.Drawing.Color.Transparent;
      this.description.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.description.ForeColor = System.Drawing.Color.White;
      this.description.Location = new System.Drawing.Point(62, 34);
      this.description.Name = "description";
      this.description.Size = new System.Drawing.Size(408, 32);
      this.description.TabIndex = 3;
      this.description.Text = "label2";
      // 
      // labelFolderToImport
      // 
      this.labelFolderToImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelFolderToImport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelFolderToImport.Location = new System.Drawing.Point(16, 88);
      this.labelFolderToImport.Name = "labelFolderToImport";
      this.labelFolderToImport.Size = new System.Drawing.Size(159, 21);
      this.labelFolderToImport.TabIndex = 1;
      this.labelFolderToImport.Text = "FolderToImport";
      // 
      // cbFolderToImport
      // 
      this.cbFolderToImport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbFolderToImport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbFolderToImport.Location = new System.Drawing.Point(181, 82);
      this.cbFolderToImport.Name = "cbFolderToImport";
      this.cbFolderToImport.Size = new System.Drawing.Size(183, 21);
      this.cbFolderToImport.TabIndex = 2;
      // 
      // lbSVGFolder
      // 
      this.lbSVGFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbSVGFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbSVGFolder.Location = new System.Drawing.Point(16, 136);
      this.lbSVGFolder.Name = "lbSVGFolder";
      this.lbSVGFolder.Size = new System.Drawing.Size(159, 21);
      this.lbSVGFolder.TabIndex = 5;
      this.lbSVGFolder.Text = "SVG folder";
      // 
      // cbSVGFolder
      // 
      this.cbSVGFolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbSVGFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbSVGFolder.Location = new System.Drawing.Point(181, 136);
      this.cbSVGFolder.Name = "cbSVGFolder";
      this.cbSVGFolder.Size = new System.Drawing.Size(183, 21);
      this.cbSVGFolder.TabIndex = 6;
      // 
      // pictHelp
      // 
      this.pictHelp.Location = new System.Drawing.Point(376, 85);
      this.pictHelp.Name = "pictHelp";
      this.pictHelp.Size = new System.Drawing.Size(16, 16);
      this.pictHelp.TabIndex = 9;
      this.pictHelp.TabStop = false;
      // 
      // linkHelp
      // 
      this.linkHelp.BackColor = System.Drawing.Color.Transparent;
      this.linkHelp.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.linkHelp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.linkHelp.Location = new System.Drawing.Point(400, 85);
      this.linkHelp.Name = "linkHelp";
      this.linkHelp.Size = new System.Drawing.Size(136, 16);
      this.linkHelp.TabIndex = 3;
      this.linkHelp.TabStop = true;
      this.linkHelp.Text = "Help";
      // 
      // btCancel
      // 
      this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btCancel.Location = new System.Drawing.Point(381, 606);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(80, 24);
      this.btCancel.TabIndex = 20;
      this.btCancel.Text = "Cancel";
      // 
      // btOk
      // 
      this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btOk.Location = new System.Drawing.Point(289, 606);
      this.btOk.Name = "btOk";
      this.btOk.Size = new System.Drawing.Size(80, 24);
      this.btOk.TabIndex = 19;
      this.btOk.Text = "OK";
      this.btOk.Click += new System.EventHandler(this.BtOk_Click);
      // 
      // groupBoxRefFolder
      // 
      this.groupBoxRefFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxRefFolder.Controls.Add(this.labelSafeX3PasswordNote);
      this.groupBoxRefFolder.Controls.Add(this.labelSafeX3UserNote);
      this.groupBoxRefFolder.Controls.Add(this.cbCopyFolderTarget);
      this.groupBoxRefFolder.Controls.Add(this.cbRefFolderTarget);
      this.groupBoxRefFolder.Controls.Add(this.cbCopyFolderOrigin);
      this.groupBoxRefFolder.Controls.Add(this.cbRefFolderOrigin);
      this.groupBoxRefFolder.Controls.Add(this.textBoxAdxPassword);
      this.groupBoxRefFolder.Controls.Add(this.tbAdxUser);
      this.groupBoxRefFolder.Controls.Add(this.lbCopyFolder);
      this.groupBoxRefFolder.Controls.Add(this.lbRefFolder);
      this.groupBoxRefFolder.Controls.Add(this.lbSafeX3Password);
      this.groupBoxRefFolder.Controls.Add(this.SafeX3User);
      this.groupBoxRefFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBoxRefFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.groupBoxRefFolder.Location = new System.Drawing.Point(16, 382);
      this.groupBoxRefFolder.Name = "groupBoxRefFolder";
      this.groupBoxRefFolder.Size = new System.Drawing.Size(446, 118);
      this.groupBoxRefFolder.TabIndex = 14;
      this.groupBoxRefFolder.TabStop = false;
      // 
      // labelSafeX3PasswordNote
      // 
      this.labelSafeX3PasswordNote.AutoSize = true;
      this.labelSafeX3PasswordNote.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelSafeX3PasswordNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelSafeX3PasswordNote.Location = new System.Drawing.Point(367, 43);
      this.labelSafeX3PasswordNote.Name = "labelSafeX3PasswordNote";
      this.labelSafeX3PasswordNote.Size = new System.Drawing.Size(48, 13);
      this.labelSafeX3PasswordNote.TabIndex = 11;
      this.labelSafeX3PasswordNote.Text = "(V6 only)";
      this.toolTip1.SetToolTip(this.labelSafeX3PasswordNote, "Useless for X3 Runtimes superior to version 6");
      // 
      // labelSafeX3UserNote
      // 
      this.labelSafeX3UserNote.AutoSize = true;
      this.labelSafeX3UserNote.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelSafeX3UserNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelSafeX3UserNote.Location = new System.Drawing.Point(367, 16);
      this.labelSafeX3UserNote.Name = "labelSafeX3UserNote";
      this.labelSafeX3UserNote.Size = new System.Drawing.Size(48, 13);
      this.labelSafeX3UserNote.TabIndex = 10;
      this.labelSafeX3UserNote.Text = "(V6 only)";
      this.toolTip1.SetToolTip(this.labelSafeX3UserNote, "Useless for X3 Runtimes superior to version 6");
      // 
      // cbCopyFolderTarget
      // 
      this.cbCopyFolderTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbCopyFolderTarget.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbCopyFolderTarget.Location = new System.Drawing.Point(268, 88);
      this.cbCopyFolderTarget.Name = "cbCopyFolderTarget";
      this.cbCopyFolderTarget.Size = new System.Drawing.Size(92, 21);
      this.cbCopyFolderTarget.TabIndex = 9;
      // 
      // cbRefFolderTarget
      // 
      this.cbRefFolderTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbRefFolderTarget.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbRefFolderTarget.Location = new System.Drawing.Point(268, 64);
      this.cbRefFolderTarget.Name = "cbRefFolderTarget";
      this.cbRefFolderTarget.Size = new System.Drawing.Size(92, 21);
      this.cbRefFolderTarget.TabIndex = 8;
      // 
      // cbCopyFolderOrigin
      // 
      this.cbCopyFolderOrigin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbCopyFolderOrigin.Enabled = false;
      this.cbCopyFolderOrigin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbCopyFolderOrigin.Location = new System.Drawing.Point(173, 88);
      this.cbCopyFolderOrigin.Name = "cbCopyFolderOrigin";
      this.cbCopyFolderOrigin.Size = new System.Drawing.Size(92, 21);
      this.cbCopyFolderOrigin.TabIndex = 7;
      // 
      // cbRefFolderOrigin
      // 
      this.cbRefFolderOrigin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbRefFolderOrigin.Enabled = false;
      this.cbRefFolderOrigin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbRefFolderOrigin.Location = new System.Drawing.Point(173, 64);
      this.cbRefFolderOrigin.Name = "cbRefFolderOrigin";
      this.cbRefFolderOrigin.Size = new System.Drawing.Size(92, 21);
      this.cbRefFolderOrigin.TabIndex = 6;
      // 
      // textBoxAdxPassword
      // 
      this.textBoxAdxPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.textBoxAdxPassword.Location = new System.Drawing.Point(173, 40);
      this.textBoxAdxPassword.Name = "textBoxAdxPassword";
      this.textBoxAdxPassword.PasswordChar = '*';
      this.textBoxAdxPassword.Size = new System.Drawing.Size(188, 20);
      this.textBoxAdxPassword.TabIndex = 5;
      // 
      // tbAdxUser
      // 
      this.tbAdxUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbAdxUser.Location = new System.Drawing.Point(173, 16);
      this.tbAdxUser.Name = "tbAdxUser";
      this.tbAdxUser.Size = new System.Drawing.Size(188, 20);
      this.tbAdxUser.TabIndex = 4;
      this.tbAdxUser.Text = "ADMIN";
      // 
      // lbCopyFolder
      // 
      this.lbCopyFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbCopyFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbCopyFolder.Location = new System.Drawing.Point(16, 88);
      this.lbCopyFolder.Name = "lbCopyFolder";
      this.lbCopyFolder.Size = new System.Drawing.Size(149, 21);
      this.lbCopyFolder.TabIndex = 3;
      this.lbCopyFolder.Text = "CopyFolder";
      // 
      // lbRefFolder
      // 
      this.lbRefFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbRefFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbRefFolder.Location = new System.Drawing.Point(16, 66);
      this.lbRefFolder.Name = "lbRefFolder";
      this.lbRefFolder.Size = new System.Drawing.Size(149, 20);
      this.lbRefFolder.TabIndex = 2;
      this.lbRefFolder.Text = "RefFolder";
      // 
      // lbSafeX3Password
      // 
      this.lbSafeX3Password.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbSafeX3Password.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbSafeX3Password.Location = new System.Drawing.Point(16, 40);
      this.lbSafeX3Password.Name = "lbSafeX3Password";
      this.lbSafeX3Password.Size = new System.Drawing.Size(149, 24);
      this.lbSafeX3Password.TabIndex = 1;
      this.lbSafeX3Password.Text = "SafeX3 password";
      // 
      // SafeX3User
      // 
      this.SafeX3User.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.SafeX3User.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.SafeX3User.Location = new System.Drawing.Point(16, 16);
      this.SafeX3User.Name = "SafeX3User";
      this.SafeX3User.Size = new System.Drawing.Size(149, 24);
      this.SafeX3User.TabIndex = 0;
      this.SafeX3User.Text = "SafeX3 User";
      // 
      // cbImportStructureOnly
      // 
      this.cbImportStructureOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cbImportStructureOnly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbImportStructureOnly.Location = new System.Drawing.Point(16, 160);
      this.cbImportStructureOnly.Name = "cbImportStructureOnly";
      this.cbImportStructureOnly.Size = new System.Drawing.Size(435, 21);
      this.cbImportStructureOnly.TabIndex = 8;
      this.cbImportStructureOnly.Text = "ImportStructureOnly";
      // 
      // cbImportOnlyHistoricalFolder
      // 
      this.cbImportOnlyHistoricalFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cbImportOnlyHistoricalFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbImportOnlyHistoricalFolder.Location = new System.Drawing.Point(16, 185);
      this.cbImportOnlyHistoricalFolder.Name = "cbImportOnlyHistoricalFolder";
      this.cbImportOnlyHistoricalFolder.Size = new System.Drawing.Size(435, 21);
      this.cbImportOnlyHistoricalFolder.TabIndex = 9;
      this.cbImportOnlyHistoricalFolder.Text = "ImportOnlyHistoricalFolder";
      // 
      // cbHistoryFolder
      // 
      this.cbHistoryFolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbHistoryFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbHistoryFolder.Location = new System.Drawing.Point(181, 109);
      this.cbHistoryFolder.Name = "cbHistoryFolder";
      this.cbHistoryFolder.Size = new System.Drawing.Size(183, 21);
      this.cbHistoryFolder.TabIndex = 4;
      this.toolTip1.SetToolTip(this.cbHistoryFolder, "Folder with history");
      // 
      // lbHistoFolder
      // 
      this.lbHistoFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbHistoFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbHistoFolder.Location = new System.Drawing.Point(16, 112);
      this.lbHistoFolder.Name = "lbHistoFolder";
      this.lbHistoFolder.Size = new System.Drawing.Size(159, 21);
      this.lbHistoFolder.TabIndex = 3;
      this.lbHistoFolder.Text = "HistoFolder";
      // 
      // cbUsingFileGroup
      // 
      this.cbUsingFileGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cbUsingFileGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbUsingFileGroup.Location = new System.Drawing.Point(16, 18);
      this.cbUsingFileGroup.Name = "cbUsingFileGroup";
      this.cbUsingFileGroup.Size = new System.Drawing.Size(419, 21);
      this.cbUsingFileGroup.TabIndex = 0;
      this.cbUsingFileGroup.Text = "UsingFileGroupOrNoLoggingMode";
      // 
      // groupBoxFileSize
      // 
      this.groupBoxFileSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxFileSize.Controls.Add(this.textBoxDataSize);
      this.groupBoxFileSize.Controls.Add(this.labelWarningTableSpace);
      this.groupBoxFileSize.Controls.Add(this.labelMaxDataSize);
      this.groupBoxFileSize.Controls.Add(this.labelDbBlockSize);
      this.groupBoxFileSize.Controls.Add(this.cbUsingFileGroup);
      this.groupBoxFileSize.Controls.Add(this.labeMoIndexTablespace);
      this.groupBoxFileSize.Controls.Add(this.labelMoDataTablespace);
      this.groupBoxFileSize.Controls.Add(this.textBoxIndexSize);
      this.groupBoxFileSize.Controls.Add(this.labelTablespaceIndex);
      this.groupBoxFileSize.Controls.Add(this.labelTablespaceData);
      this.groupBoxFileSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBoxFileSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.groupBoxFileSize.Location = new System.Drawing.Point(16, 259);
      this.groupBoxFileSize.Name = "groupBoxFileSize";
      this.groupBoxFileSize.Size = new System.Drawing.Size(446, 128);
      this.groupBoxFileSize.TabIndex = 13;
      this.groupBoxFileSize.TabStop = false;
      // 
      // textBoxDataSize
      // 
      this.textBoxDataSize.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
      this.textBoxDataSize.Location = new System.Drawing.Point(172, 44);
      this.textBoxDataSize.Maximum = new decimal(new int[] {
            999000,
            0,
            0,
            0});
      this.textBoxDataSize.Name = "textBoxDataSize";
      this.textBoxDataSize.Size = new System.Drawing.Size(70, 20);
      this.textBoxDataSize.TabIndex = 2;
      this.textBoxDataSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.textBoxDataSize.ThousandsSeparator = true;
      this.textBoxDataSize.ValueChanged += new System.EventHandler(this.TextBoxDataSize_ValueChanged);
      // 
      // labelWarningTableSpace
      // 
      this.labelWarningTableSpace.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelWarningTableSpace.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelWarningTableSpace.ForeColor = System.Drawing.Color.Maroon;
      this.labelWarningTableSpace.Location = new System.Drawing.Point(16, 95);
      this.labelWarningTableSpace.Name = "labelWarningTableSpace";
      this.labelWarningTableSpace.Size = new System.Drawing.Size(419, 28);
      this.labelWarningTableSpace.TabIndex = 9;
      this.labelWarningTableSpace.Text = "Warning";
      this.labelWarningTableSpace.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.labelWarningTableSpace.Visible = false;
      // 
      // labelMaxDataSize
      // 
      this.labelMaxDataSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelMaxDataSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelMaxDataSize.Location = new System.Drawing.Point(290, 47);
      this.labelMaxDataSize.Name = "labelMaxDataSize";
      this.labelMaxDataSize.Size = new System.Drawing.Size(149, 19);
      this.labelMaxDataSize.TabIndex = 4;
      this.labelMaxDataSize.Text = "FileDataSize";
      this.labelMaxDataSize.Visible = false;
      // 
      // labelDbBlockSize
      // 
      this.labelDbBlockSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelDbBlockSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelDbBlockSize.Location = new System.Drawing.Point(290, 73);
      this.labelDbBlockSize.Name = "labelDbBlockSize";
      this.labelDbBlockSize.Size = new System.Drawing.Size(149, 19);
      this.labelDbBlockSize.TabIndex = 8;
      this.labelDbBlockSize.Text = "DbBlockSize";
      this.labelDbBlockSize.Visible = false;
      // 
      // labeMoIndexTablespace
      // 
      this.labeMoIndexTablespace.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labeMoIndexTablespace.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labeMoIndexTablespace.Location = new System.Drawing.Point(252, 72);
      this.labeMoIndexTablespace.Name = "labeMoIndexTablespace";
      this.labeMoIndexTablespace.Size = new System.Drawing.Size(50, 23);
      this.labeMoIndexTablespace.TabIndex = 7;
      this.labeMoIndexTablespace.Text = "Mo";
      // 
      // labelMoDataTablespace
      // 
      this.labelMoDataTablespace.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelMoDataTablespace.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelMoDataTablespace.Location = new System.Drawing.Point(252, 47);
      this.labelMoDataTablespace.Name = "labelMoDataTablespace";
      this.labelMoDataTablespace.Size = new System.Drawing.Size(52, 19);
      this.labelMoDataTablespace.TabIndex = 3;
      this.labelMoDataTablespace.Text = "Mo";
      // 
      // textBoxIndexSize
      // 
      this.textBoxIndexSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.textBoxIndexSize.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
      this.textBoxIndexSize.Location = new System.Drawing.Point(172, 70);
      this.textBoxIndexSize.Maximum = new decimal(new int[] {
            999000,
            0,
            0,
            0});
      this.textBoxIndexSize.Name = "textBoxIndexSize";
      this.textBoxIndexSize.Size = new System.Drawing.Size(70, 20);
      this.textBoxIndexSize.TabIndex = 6;
      this.textBoxIndexSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.textBoxIndexSize.ThousandsSeparator = true;
      // 
      // labelTablespaceIndex
      // 
      this.labelTablespaceIndex.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelTablespaceIndex.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelTablespaceIndex.Location = new System.Drawing.Point(16, 72);
      this.labelTablespaceIndex.Name = "labelTablespaceIndex";
      this.labelTablespaceIndex.Size = new System.Drawing.Size(150, 18);
      this.labelTablespaceIndex.TabIndex = 5;
      this.labelTablespaceIndex.Text = "FileIndexSize";
      // 
      // labelTablespaceData
      // 
      this.labelTablespaceData.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelTablespaceData.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelTablespaceData.Location = new System.Drawing.Point(16, 47);
      this.labelTablespaceData.Name = "labelTablespaceData";
      this.labelTablespaceData.Size = new System.Drawing.Size(149, 24);
      this.labelTablespaceData.TabIndex = 1;
      this.labelTablespaceData.Text = "FileDataSize";
      // 
      // panelBackground
      // 
      this.panelBackground.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelBackground.Controls.Add(this.description);
      this.panelBackground.Controls.Add(this.titre);
      this.panelBackground.Controls.Add(this.icone);
      this.panelBackground.Location = new System.Drawing.Point(0, 0);
      this.panelBackground.Name = "panelBackground";
      this.panelBackground.Size = new System.Drawing.Size(473, 72);
      this.panelBackground.TabIndex = 0;
      // 
      // btBrowse
      // 
      this.btBrowse.Location = new System.Drawing.Point(376, 135);
      this.btBrowse.Name = "btBrowse";
      this.btBrowse.Size = new System.Drawing.Size(49, 23);
      this.btBrowse.TabIndex = 7;
      this.btBrowse.Text = "...";
      this.toolTip1.SetToolTip(this.btBrowse, "Select an absolute path");
      this.btBrowse.UseVisualStyleBackColor = true;
      this.btBrowse.Visible = false;
      this.btBrowse.Click += new System.EventHandler(this.BtBrowse_Click);
      // 
      // cbDbImport
      // 
      this.cbDbImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cbDbImport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbDbImport.Location = new System.Drawing.Point(16, 209);
      this.cbDbImport.Name = "cbDbImport";
      this.cbDbImport.Size = new System.Drawing.Size(435, 21);
      this.cbDbImport.TabIndex = 10;
      this.cbDbImport.Text = "DbImport";
      // 
      // cbSizeFromSrf
      // 
      this.cbSizeFromSrf.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cbSizeFromSrf.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbSizeFromSrf.Location = new System.Drawing.Point(16, 232);
      this.cbSizeFromSrf.Name = "cbSizeFromSrf";
      this.cbSizeFromSrf.Size = new System.Drawing.Size(415, 21);
      this.cbSizeFromSrf.TabIndex = 11;
      this.cbSizeFromSrf.Text = "OriginalSizeFromSrf";
      // 
      // cbNoInitSupervisor
      // 
      this.cbNoInitSupervisor.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cbNoInitSupervisor.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbNoInitSupervisor.Location = new System.Drawing.Point(214, 231);
      this.cbNoInitSupervisor.Name = "cbNoInitSupervisor";
      this.cbNoInitSupervisor.Size = new System.Drawing.Size(168, 24);
      this.cbNoInitSupervisor.TabIndex = 12;
      this.cbNoInitSupervisor.Text = "Do not InitSupervisor";
      this.cbNoInitSupervisor.Visible = false;
      // 
      // cbRuntime
      // 
      this.cbRuntime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbRuntime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbRuntime.FormattingEnabled = true;
      this.cbRuntime.Location = new System.Drawing.Point(171, 3);
      this.cbRuntime.Name = "cbRuntime";
      this.cbRuntime.Size = new System.Drawing.Size(186, 21);
      this.cbRuntime.TabIndex = 17;
      this.cbRuntime.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.CbRuntime_Format);
      // 
      // panelRuntime
      // 
      this.panelRuntime.Controls.Add(this.lbRuntime);
      this.panelRuntime.Controls.Add(this.cbRuntime);
      this.panelRuntime.Location = new System.Drawing.Point(19, 508);
      this.panelRuntime.Name = "panelRuntime";
      this.panelRuntime.Size = new System.Drawing.Size(442, 34);
      this.panelRuntime.TabIndex = 15;
      // 
      // lbRuntime
      // 
      this.lbRuntime.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbRuntime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbRuntime.Location = new System.Drawing.Point(3, 6);
      this.lbRuntime.Name = "lbRuntime";
      this.lbRuntime.Size = new System.Drawing.Size(146, 21);
      this.lbRuntime.TabIndex = 19;
      this.lbRuntime.Text = "Runtime :";
      // 
      // llBatchCommand
      // 
      this.llBatchCommand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.llBatchCommand.BackColor = System.Drawing.Color.Transparent;
      this.llBatchCommand.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.llBatchCommand.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.llBatchCommand.Location = new System.Drawing.Point(16, 601);
      this.llBatchCommand.Name = "llBatchCommand";
      this.llBatchCommand.Size = new System.Drawing.Size(220, 16);
      this.llBatchCommand.TabIndex = 17;
      this.llBatchCommand.TabStop = true;
      this.llBatchCommand.Text = "Copy command for batch script";
      this.llBatchCommand.Visible = false;
      this.llBatchCommand.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LlBatchCommand_LinkClicked);
      // 
      // labelCopied
      // 
      this.labelCopied.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.labelCopied.AutoSize = true;
      this.labelCopied.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelCopied.Location = new System.Drawing.Point(16, 617);
      this.labelCopied.Name = "labelCopied";
      this.labelCopied.Size = new System.Drawing.Size(152, 13);
      this.labelCopied.TabIndex = 18;
      this.labelCopied.Text = "Script copied in clipboard";
      this.labelCopied.Visible = false;
      // 
      // panelMaxThreads
      // 
      this.panelMaxThreads.Location = new System.Drawing.Point(17, 544);
      this.panelMaxThreads.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.panelMaxThreads.Name = "panelMaxThreads";
      this.panelMaxThreads.Size = new System.Drawing.Size(442, 54);
      this.panelMaxThreads.TabIndex = 16;
      // 
      // Frm_ImportFolder
      // 
      this.AcceptButton = this.btOk;
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(474, 644);
      this.Controls.Add(this.panelMaxThreads);
      this.Controls.Add(this.btBrowse);
      this.Controls.Add(this.labelCopied);
      this.Controls.Add(this.llBatchCommand);
      this.Controls.Add(this.panelRuntime);
      this.Controls.Add(this.cbNoInitSupervisor);
      this.Controls.Add(this.cbSizeFromSrf);
      this.Controls.Add(this.cbDbImport);
      this.Controls.Add(this.groupBoxFileSize);
      this.Controls.Add(this.groupBoxRefFolder);
      this.Controls.Add(this.btOk);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.linkHelp);
      this.Controls.Add(this.pictHelp);
      this.Controls.Add(this.cbImportStructureOnly);
      this.Controls.Add(this.cbImportOnlyHistoricalFolder);
      this.Controls.Add(this.cbSVGFolder);
      this.Controls.Add(this.lbSVGFolder);
      this.Controls.Add(this.cbHistoryFolder);
      this.Controls.Add(this.lbHistoFolder);
      this.Controls.Add(this.cbFolderToImport);
      this.Controls.Add(this.labelFolderToImport);
      this.Controls.Add(this.panelBackground);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.Name = "Frm_ImportFolder";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Frm_ImportFolder";
      this.Load += new System.EventHandler(this.Frm_Load);
      ((System.ComponentModel.ISupportInitialize)(this.icone)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictHelp)).EndInit();
      this.groupBoxRefFolder.ResumeLayout(false);
      this.groupBoxRefFolder.PerformLayout();
      this.groupBoxFileSize.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.textBoxDataSize)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxIndexSize)).EndInit();
      this.panelBackground.ResumeLayout(false);
      this.panelRuntime.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Validates in order and stops at the first failure, leaving the dialog open: folder name
    /// length, then case, then an SVG folder, then a non-empty user, then the two sizes.
    /// OkCheckAndGo runs only when all of these pass.
    /// </summary>
    public void BtOk_Click(object sender, System.EventArgs e)
    {
      // Matches any character that is not a digit.
      Regex regex = new Regex(@"[^0-9]");
      // The combo's Text is checked, not its selected item. A name of 11 or more characters is
      // rejected first, then any name that ToUpper changes, such as "abc"; "ABC" passes.
      if(cbFolderToImport.Text.Length > 10)
      {
        MessageBox.Show(_txtHelper.GetText("errFolderNameLen"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else if(!cbFolderToImport.Text.Equals(cbFolderToImport.Text.ToUpper()) )
      {
        MessageBox.Show(_txtHelper.GetText("errFolderCase"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else if(cbSVGFolder.Text == "")
      {
        // Impossible to get the folder of the SVG
        MessageBox.Show(_txtHelper.GetText("errFolderNotFound"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        cbSVGFolder.Focus();
      }
      else if(tbAdxUser.Text == "")
      {
        MessageBox.Show(_txtHelper.GetText("msgErrFolderUser"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else
      {
        // Check the data and index file size
        if(!cbUsingFileGroup.Enabled || cbUsingFileGroup.Checked)
        {
          // The size is checked when the file-group checkbox is disabled or checked. A value of 30
          // gives "30", which parses below 50 and is rejected; 50 passes.
          if(String.IsNullOrEmpty(textBoxDataSize.Text.Trim()) || regex.IsMatch(SizeData) || (int.Parse(SizeData) < 50))
          {
            // The message depends on the database type; an unknown type shows no message but still
            // blocks OK.
            switch(_adxSol.ComponentDatabase.Type?.ToUpper())
            {
              case "ORACLE":
								MessageBox.Show(_txtHelper.GetText("errOraSizData"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                break;
              
              case "AZUREPOOL":
              case "SQLSERVER":
                MessageBox.Show(_txtHelper.GetText("errSqlSizData"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                break;
              
              default:
                break;
            }
            textBoxDataSize.Focus();
            // Every exit path closes the console's fast-dialog alert, as the final line does for
            // the normal path.
            _console.FastDialog.CloseAlert();
            return;
          }
        }
        if(!cbUsingFileGroup.Enabled || cbUsingFileGroup.Checked)
        {
          // Same rule for the index size, reached only after the data size has passed.
          if(String.IsNullOrEmpty(textBoxIndexSize.Text.Trim()) || regex.IsMatch(SizeIndex) || (int.Parse(SizeIndex) < 50))
          {
            switch(_adxSol.ComponentDatabase.Type?.ToUpper())
            {
              case "ORACLE":
                MessageBox.Show(_txtHelper.GetText("errOraSizIdxs"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                break;
              
              case "AZUREPOOL":
              case "SQLSERVER":
                MessageBox.Show(_txtHelper.GetText("errSqlSizIdx"), _txtHelper.GetText("errIncorrectParam"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                break;
              
              default:
                break;
            }
            textBoxIndexSize.Focus();
            _console.FastDialog.CloseAlert();
            return;
          }
        }
        // On success OkCheckAndGo sets DialogResult, which closes the modal form; otherwise the
        // form stays open.
        OkCheckAndGo();
      }
      _console.FastDialog.CloseAlert();
    }
    
    /// <summary>
    /// Checks the chosen runtime in three steps. First its server must load. Next a file client
    /// must connect and find the folder under a fixed subdirectory of the application path. Last, a
    /// login with the typed user and password must succeed against the parent folder. A failure in
    /// the first two steps also disables OK.
    /// </summary>
    private void OkCheckAndGo()
    {
      IAdxComponent runtime = GetSelectedRuntime();
      IServer appliServer = ServerProvider.GetServer(runtime.ServerName, _cfgConfig);
      bool loaded = _solutionCtrl.LoadServer(appliServer, _cfgConfig);
      if (!loaded)
      {
        _console.SetStatusText(_txtHelper.GetText("errCanConnect"));
        _traceHelper.Debug(string.Format("Cannot load server. SrvAppli: {0}", appliServer));
        MessageBox.Show(_txtHelper.GetText("errCanConnect"),
          _txtHelper.GetText("errCanConnect"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        // OK stays disabled until UpdateComboboxes enables it again after finding SVG candidates
        // for some folder.
        btOk.Enabled = false;
        return;
      }

      _console.FastDialog.Alert(IConsoleAlertIcon.Exclamation, _txtHelper.GetText("msgTstX3Pub"));
      ISadFsq sadClient = ClientBuilder.NewSadfsq(appliServer, _cfgConfig);

      string ret = sadClient.Connect();
      if (ret != AdxServer.CST_RESPONSE_OK)
      {
        _traceHelper.Debug(string.Format("Cannot connect to Sadfsq client. Result: {0}   SrvAppli: {1}", ret, appliServer));
        _console.FastDialog.CloseAlert();
        _console.SetStatusText(_txtHelper.GetText("errCanConnect"));
        MessageBox.Show(_txtHelper.GetText("errCanConnect")+Config.LocalPlatformBr+ret, 
          _txtHelper.GetText("errCanConnect"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        btOk.Enabled = false;
        // The client is closed on this path too, just as after the file check below.
        sadClient.Close();
        return;
      }

      // The separator is taken from the application path itself: a path starting with "/" gets
      // "/", anything else gets a backslash.
      string slash = (_adxSol.ComponentApplication.Path.StartsWith("/")) ? "/" : "\\";
      string file = _adxSol.ComponentApplication.Path + slash + "X3_PUB" + slash + cbFolderToImport.Text; 
      ret = sadClient.IsFileExist(file);
      sadClient.Close();
      // Yes is the default, so a folder that is found proceeds without a question.
      DialogResult result = DialogResult.Yes;
      if (ret != AdxServer.CST_RESPONSE_OK)
      {
        // If the folder is missing, Yes continues anyway, No returns to the dialog and Cancel
        // closes it.
        result = MessageBox.Show(_txtHelper.GetText("wngTstX3Pub") + Config.LocalPlatformBr+ret, _txtHelper.GetText("msgTstX3Pub"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
      }

      if (result == DialogResult.Cancel)
      {
        _console.FastDialog.CloseAlert();
        _console.SetStatusText("");
        // Assigning DialogResult closes the modal form with Cancel.
        DialogResult = result;
        return;
      }
      if (result == DialogResult.No)
      {
        _console.FastDialog.CloseAlert();
        _console.SetStatusText("");
        return;
      }

      string user = tbAdxUser.Text;
      string pwd = textBoxAdxPassword.Text;
      // The login goes to the runtime's port, so the server object is switched to that port before
      // connecting, and the alert below shows it.
      appliServer.SetPort(runtime.GetStringValue("runtime.adxd.adxport"));
      // Test the connexion to the ADM or X3 folder
      _console.FastDialog.Alert(IConsoleAlertIcon.Exclamation, _txtHelper.GetText("msgCheckUser")+" "+appliServer.GetUser()+", runtime "+appliServer.GetHostName()+":"+appliServer.GetPort());
      string result2 = AdxServer.CST_RESPONSE_OK;
      // The client is disposed as soon as Connect returns; only the result string is kept.
      using (AdxClient client = new AdxClient(_strParentFolder, user, pwd, _strParentFolderLang, appliServer, _cfgConfig))
      {
        result2 = client.Connect();
      }
      _console.FastDialog.CloseAlert();
      if (result2 != AdxServer.CST_RESPONSE_OK)
      {
        string msg = _txtHelper.GetText("errCanConnect") + Config.LocalPlatformBr;
        // The error text picks the message. A socket failure points at the runtime service; an
        // ODBC driver error appends the text from the driver marker onward; anything else lists
        // host, port and user.
        if (result2?.IndexOf("Can't open socket", StringComparison.CurrentCultureIgnoreCase) >= 0)
        {
          string serviceMsg = "Runtime service "+runtime.Name+" is running on "+runtime.GetStringValue("component.runtime.servername")+":"+runtime.GetStringValue("runtime.adxd.adxport");
          msg = msg + Config.LocalPlatformBr + "Please check if the "+ serviceMsg;
        }
        else if(result2?.IndexOf("[Microsoft][ODBC Driver") >= 0)
        {
          string msg1 = "Runtime service "+runtime.Name+" running on "+runtime.GetStringValue("component.runtime.servername")+":"+runtime.GetStringValue("runtime.adxd.adxport");
          msg = msg + Config.LocalPlatformBr + " "+msg1 + " encounter on issue with the database. " + Config.LocalPlatformBr;
          msg += result2.Substring(result2.IndexOf("[Microsoft][ODBC Driver"));
        }
        else
        {
          msg = msg + "Cannot connect to X3 Runtime "+runtime.Name + " server " + appliServer.GetHostName() + Config.LocalPlatformBr +
            "port: " + appliServer.GetPort()+" " + Config.LocalPlatformBr +
            "user: " + appliServer.GetUser();
        }
        _traceHelper.Error(_txtHelper.GetText("errCanConnect") + ": " + result2);
        _traceHelper.Error(msg ?? "");
        MessageBox.Show(msg, _txtHelper.GetText("errCanConnect"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        
        return;
      }

      // Only here does the dialog close with OK, after every check has passed.
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// With more than one runtime the combo box decides. Otherwise it returns the runtime passed
    /// in, or the solution's default main runtime if that is null. The cast yields null if the
    /// selected item is not an IAdxComponent.
    /// </summary>
    public IAdxComponent GetSelectedRuntime()
    {
      if (_adxSol.ComponentRuntimeMains.Count > 1)
      {
        return cbRuntime.SelectedItem as IAdxComponent;
      }
      return _selectedRuntime?? _adxSol.DefaultMainRuntimeComponent;
    }
    
    /// <summary>
    /// Each new folder choice reloads all folder-dependent lists over a fresh connection.
    /// </summary>
    private void CbFolderToImport_selectedIndexChanged(object sender, System.EventArgs e)
    {
      UpdateComboboxes();
    }

    /// <summary>
    /// A blank history entry clears and disables the history-only option; any named folder enables
    /// it again.
    /// </summary>
    private void CbHistoryFolder_selectedIndexChanged(object sender, System.EventArgs e)
    {
      if(String.IsNullOrEmpty((string)cbHistoryFolder.SelectedItem))
      {
        cbImportOnlyHistoricalFolder.Checked = false;
        cbImportOnlyHistoricalFolder.Enabled = false;
      }
      else
      {
        cbImportOnlyHistoricalFolder.Enabled = true;
      }
    }

    /// <summary>
    /// A new Button serves as the control passed with the help topic. If the help resource lookup
    /// returns null, nothing is shown.
    /// </summary>
    private void LinkHelp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      HelpObject helpAnchor = (HelpObject)ResourceHelper.GetResource(ResourceTypes.HELP,"ADX_Help_Install.chm", _cfgConfig);
      helpAnchor?.ShowHelpTopic(new Button(), "CONSOLE/IMPORT.htm");
    }

    /// <summary>
    /// Rebuilds the SVG, history and reference/copy origin lists for the folder named in
    /// cbFolderToImport. It checks that APL.ini exists, offers the folder's subdirectories as SVG
    /// candidates, reads DOSREF, DOSCOP and DOSHIS from PARAM.ini and picks a history folder.
    /// BeginUpdate and EndUpdate bracket the whole method, failure paths included, so the lists
    /// redraw once.
    /// </summary>
    private void UpdateComboboxes()
    {
      cbSVGFolder.BeginUpdate();
      cbHistoryFolder.BeginUpdate();
      cbRefFolderOrigin.BeginUpdate();
      cbCopyFolderOrigin.BeginUpdate();
      // The history list is not cleared: ParseListOfFolders builds it once, and only its selection
      // changes here.
      cbSVGFolder.Items.Clear();
      cbRefFolderOrigin.Items.Clear();
      cbCopyFolderOrigin.Items.Clear();
      // Load servers ----------------------------------
      IServer appliServer = ServerProvider.GetServer(_adxSol.ComponentApplication.ServerName, _cfgConfig);
      bool loaded = _solutionCtrl.LoadServer(appliServer, _cfgConfig);
      if(!loaded)
      {
        _console.SetStatusText(_txtHelper.GetText("errCanConnect"));
        MessageBox.Show(_txtHelper.GetText("errCanConnect"),
          _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        // After any failure here, OK stays disabled until a later reload finds SVG candidates.
        btOk.Enabled=false;
      }
      else
      {
        _console.FastDialog.Alert(IConsoleAlertIcon.Exclamation, _txtHelper.GetText("msgLoadFoldersImp"));
        ISadFsq sadClient = ClientBuilder.NewSadfsq(appliServer, _cfgConfig);

        string retOuput = sadClient.Connect();
        if (retOuput != AdxServer.CST_RESPONSE_OK)
        {
          _console.FastDialog.CloseAlert();
          _console.SetStatusText(_txtHelper.GetText("errCanConnect"));
          MessageBox.Show(_txtHelper.GetText("errCanConnect") + Config.LocalPlatformBr + retOuput,
            _txtHelper.GetText("errCanConnect"), MessageBoxButtons.OK, MessageBoxIcon.Error);      
          btOk.Enabled = false;
        }
        else
        {
          // PfSeparator comes from the file client, so the path uses the remote platform's
          // separator.
          string strPathApli = _adxSol.ComponentApplication.Path + sadClient.PfSeparator
            + cbFolderToImport.Text + sadClient.PfSeparator + "APL.ini";
          retOuput = sadClient.IsFileExist(strPathApli);
          if(retOuput != AdxServer.CST_RESPONSE_OK)
          {
            _console.FastDialog.CloseAlert();
            _console.SetStatusText(_txtHelper.GetText("errCanConnect"));
            MessageBox.Show( _txtHelper.GetText("errFolderCase") + Config.LocalPlatformBr + strPathApli + Config.LocalPlatformBr + retOuput,
              _txtHelper.GetText("titImportFld"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            btOk.Enabled = false;
          }
          else
          {
            string strHistoFolder = "";
            string strOut;
            string strErr;
            // On Unix, ls -lF appends "/" to directory names and grep keeps only lines that
            // contain "/". On Windows, dir /A:D /B prints bare directory names.
            if(sadClient.Platform == ConfigCST.CST_UNIX)
            {
              string sCmd = "ls -lF1 " + _adxSol.ComponentApplication.Path + "/" + cbFolderToImport.Text + "| grep \"/\"";
              retOuput = sadClient.RunUnixCmd(sCmd, false, out strOut, out strErr);
            }
            else
            {
              retOuput = sadClient.RunDosCmd("dir /A:D /B \""+_adxSol.ComponentApplication.Path + "\\" + cbFolderToImport.Text + "\"", out strOut, out strErr);
            }

            if(retOuput != AdxServer.CST_RESPONSE_OK || strErr != "")
            {
              _console.FastDialog.CloseAlert();
              string msgError = string.Format(_txtHelper.GetText("errLoadFolders"), _adxSol.ComponentApplication?.Path,_adxSol.ComponentApplication?.ServerName);
              _console.SetStatusText(msgError);
              MessageBox.Show(msgError + Config.LocalPlatformBr + retOuput + Config.LocalPlatformBr + strErr,
                _txtHelper.GetText("msgLoadFoldersImp"), MessageBoxButtons.OK, MessageBoxIcon.Error);
              btOk.Enabled = false;
            }

            // Subdirectories with these names are never offered as SVG folders. The comparison
            // uses the upper-cased name, so case does not matter.
            ArrayList lstFolderExcluded = new ArrayList(new String[] {
              "ECR"
              ,"ETM"
              ,"FIL" 
              ,"FILPLAT"
              ,"FILPLATFRA"
              ,"FILPLATSYS"
              ,"GRAPH"
              ,"ICO"
              ,"LIA"
              ,"LNK"
              ,"MBRI"
              ,"MCHI"
              ,"MENG"
              ,"MFRA"
              ,"MITA"
              ,"MPOR"
              ,"MSPA"
              ,"PIC"
              ,"REPORT"
              ,"SYS"
              ,"TRA"
              ,"TRT"
              ,"TXT" } );
      
            StringReader strReader = new StringReader(strOut);

            string strLine;
            while((strLine = strReader.ReadLine()) != null)
            {
              // Split() with no arguments splits on whitespace. A bare name gives one token. A
              // link line "name -> target" takes the token third from the end, which is the name.
              // Any other long line takes its last token. The trailing "/" from ls -F is removed,
              // so "SVG/" becomes "SVG".
              string[] aStrTemp = strLine.Split();
              string dir;
              if(aStrTemp.Length == 1)
              {
                dir = strLine.Trim().TrimEnd('/');
              }
              else if(strLine.Contains("->"))
              {
                dir = aStrTemp[aStrTemp.Length-3].Trim().TrimEnd('/');
              }
              else
              {
                dir = aStrTemp[aStrTemp.Length-1].Trim().TrimEnd('/');
              }
  
              if(!lstFolderExcluded.Contains(dir.ToUpper()))
              {
                cbSVGFolder.Items.Add(dir);
                // An entry named SVG, in any case, becomes the selection. If there is none, the
                // text stays empty and BtOk_Click rejects it.
                if(dir.ToUpper() == "SVG")
                {
                  cbSVGFolder.SelectedItem = dir;
                }
              }
       
            }
            // OK is enabled again only when at least one SVG candidate was found, even after an
            // earlier failure in this method.
            if (cbSVGFolder.Items.Count != 0)
            {
              btOk.Enabled = true;
            }

            strPathApli = _adxSol.ComponentApplication.Path + sadClient.PfSeparator+ 
              cbFolderToImport.Text + sadClient.PfSeparator + "PARAM.ini";
            // A missing or unreadable PARAM.ini is not an error: the origin lists stay empty and
            // the history folder falls back to the folders XML.
            retOuput = sadClient.GetFile(strPathApli, out byte[] outData);
            if(retOuput == AdxServer.CST_RESPONSE_OK)
            {
              StreamReader sr = new StreamReader(new MemoryStream(outData));
              while((strLine = sr.ReadLine()) != null)
              {
                string strLine2 = strLine.Trim();

                // A key line is matched exactly and case-sensitively; the line after it is skipped
                // and the next one is the value. For the lines "DOSREF", x, "REF1" the value is
                // "REF1".
                if(string.Compare(strLine2,"DOSREF", false) == 0)
                {
                  strLine = sr.ReadLine().Trim();
                  strLine = sr.ReadLine().Trim();
                  // Add returns the new index, so the value is added and selected in one step. The
                  // target list then shows the same folder if it holds it, otherwise the parent
                  // folder.
                  cbRefFolderOrigin.SelectedIndex = cbRefFolderOrigin.Items.Add(strLine);
                  if(cbRefFolderTarget.Items.Contains(strLine))
                  {
                    cbRefFolderTarget.SelectedItem = strLine;
                  }
                  else
                  {
                    cbRefFolderTarget.SelectedItem = _strParentFolder;
                  }
                }
                else if(string.Compare(strLine2,"DOSCOP", false) == 0)
                {
                  strLine = sr.ReadLine().Trim();
                  strLine = sr.ReadLine().Trim();
                  cbCopyFolderOrigin.SelectedIndex = cbCopyFolderOrigin.Items.Add(strLine);
                  if(cbCopyFolderTarget.Items.Contains(strLine))
                  {
                    cbCopyFolderTarget.SelectedItem = strLine;
                  }
                  else
                  {
                    cbCopyFolderTarget.SelectedItem = _strParentFolder;
                  }
                }
                else if(string.Compare(strLine2,"DOSHIS", false) == 0)
                {
                  strLine = sr.ReadLine().Trim();
                  strLine = sr.ReadLine().Trim();
                  strHistoFolder = strLine;
                }
              }
            }

            // A DOSHIS value from PARAM.ini takes precedence. If it is not a known history folder,
            // index 0, the blank entry, is selected.
            if(strHistoFolder != "")
            {
              if(cbHistoryFolder.Items.Contains(strHistoFolder))
              {
                cbHistoryFolder.SelectedIndex = cbHistoryFolder.Items.IndexOf(strHistoFolder);
              }
              else
              {
                cbHistoryFolder.SelectedIndex = 0;
              }
            }
            else
            {
              string strOriginalFolder = cbFolderToImport.Text;
              string strId = "";
              // Without DOSHIS, the folders XML is searched for a FOLDER whose ORIGINE child
              // equals the folder name, and that entry's ID attribute is used.
              string strXpath = "/INFOFOLDERS/ACTUAL/FOLDER[ORIGINE='" + strOriginalFolder + "']";
              XmlNode nodeFolder = xmlFoldersDoc.SelectSingleNode(strXpath);
              if(nodeFolder != null)
              {
                strId = nodeFolder.Attributes["ID"].InnerText;
                if(cbHistoryFolder.Items.Contains(strId))
                {
                  cbHistoryFolder.SelectedIndex = cbHistoryFolder.Items.IndexOf(strId);
                }
                else
                {
                  cbHistoryFolder.SelectedIndex = 0;
                }
              }
              else
              {
                cbHistoryFolder.SelectedIndex = 0;
              }
            }
          }
        }
        // Reached on every path that connected, so the client is closed and the alert dismissed
        // even after the failures above.
        sadClient.Close();
        _console.FastDialog.CloseAlert();
      }
      cbHistoryFolder.EndUpdate();
      cbSVGFolder.EndUpdate();
      cbRefFolderOrigin.EndUpdate();
      cbCopyFolderOrigin.EndUpdate();
    }

    /// <summary>
    /// Order matters here. The SolutionHelper must exist before the threads panel asks whether
    /// multi-threaded import is possible. LoadFoldersXml then fills the reference/copy targets
    /// before the UpdateComboboxes call it triggers selects among them. The tablespace limits are
    /// read last.
    /// </summary>
    private void Frm_Load(object sender, System.EventArgs e)
    {
      cbDbImport.Visible = true;
      SolutionHelper solutionHelper = new SolutionHelper(_adxSol, GetSelectedRuntime().ToXml(), _cfgConfig);
      _solutionHelper = solutionHelper;
      bool isSydonia = true;
      // isSydonia is fixed at true, so the database-import checkbox is always enabled.
      cbDbImport.Enabled= isSydonia;
      btBrowse.Visible = true;
			
			panelMaxThreads.Init(_txtHelper, _solutionHelper.CanImportMultiThreaded());
			
      LoadFoldersXml();

      ProcessMaxTablespace(solutionHelper);
    }

    /// <summary>
    /// Applies only to the ORACLE type. It shows both limit labels and, when the helper returns a
    /// block size and a maximum that are both above zero, stores and prints them. The custom format
    /// "00 000" puts a literal space into the number, so 32767 prints as "32 767". If either value
    /// is not positive, the labels keep their designer text.
    /// </summary>
    private void ProcessMaxTablespace(SolutionHelper solutionHelper)
    {
      if (_adxSol.ComponentDatabase.Type == "ORACLE")
      {
        _console.FastDialog.Alert(IConsoleAlertIcon.Exclamation, "Loading Oracle parameters ...");

        labelMaxDataSize.Visible = true;
        labelDbBlockSize.Visible = true;
        var i = solutionHelper.GetOracleDbBlockSize(_traceHelper, out int j);
        if (i > 0 && j > 0)
        {
          _maxTableSpaceInMb = j;
          _dbBlockSize = i;
          labelMaxDataSize.Text = "max size = " + j.ToString("00 000", CultureInfo.InvariantCulture) + " MB";
          labelDbBlockSize.Text = "db_block_size = " + i.ToString("0 000", CultureInfo.InvariantCulture) + " KB";
        }

        _console.FastDialog.CloseAlert();
      }
    }

    /// <summary>
    /// Compares the data size with the stored maximum; with the -1 default the warning never shows.
    /// From Runtime96_2 on, the text says the datafile will be split; older runtimes get the
    /// resource message with the block size. Going back to the maximum or below hides the warning.
    /// </summary>
    private void TextBoxDataSize_ValueChanged(object sender, System.EventArgs e)
    {
      if (_maxTableSpaceInMb > 0 && textBoxDataSize.Value > _maxTableSpaceInMb)
      {
        string strMax = _maxTableSpaceInMb.ToString("00 000", CultureInfo.InvariantCulture);
        string database = _adxSol.ComponentDatabase?.GetStringValue("database.lornetro.orasid");
        if (_solutionHelper != null && _solutionHelper.GetRuntimeVersion() >= SolutionHelper.Runtime96_2) 
        {
          string msg = "Maximum datafile size is {0} Mb on database '{1}'. ";
          msg += "In consequence, your datafile will be splitted in several datafiles around 16 GB";
          labelWarningTableSpace.Text =  string.Format(msg, strMax, database);
        }
        else
        {
          labelWarningTableSpace.Text = _txtHelper.GetText("tablespaceSizeExceeded", strMax, database, _dbBlockSize.ToString("0 000", CultureInfo.InvariantCulture));
        }
        if (!labelWarningTableSpace.Visible)
        {
          labelWarningTableSpace.Visible = true;
        }
      }
      else
      {
        labelWarningTableSpace.Visible = false;
      }
    }

    /// <summary>
    /// Chargement du .XML contenant les informations sur les dossiers
    /// </summary>
    private void LoadFoldersXml()
    {
      // The folders XML lives on the application server, so that server must load and accept a
      // connection first. A failure at either step disables OK and leaves every list empty.
      IServer appliServer = ServerProvider.GetServer(_adxSol.ComponentApplication.ServerName, _cfgConfig);
      bool loaded = _solutionCtrl.LoadServer(appliServer, _cfgConfig);
      if(!loaded)
      {
        _console.SetStatusText(_txtHelper.GetText("errCanConnect"));
        MessageBox.Show(_txtHelper.GetText("errCanConnect"),
          _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        btOk.Enabled = false;
        return;
      }

      ISadFsq sadClient = ClientBuilder.NewSadfsq(appliServer, _cfgConfig);

      string retOuput = sadClient.Connect();
      if (retOuput != AdxServer.CST_RESPONSE_OK)
      {
        _console.SetStatusText(_txtHelper.GetText("errCanConnect"));
        MessageBox.Show(_txtHelper.GetText("errCanConnect")+Config.LocalPlatformBr+retOuput, 
          _txtHelper.GetText("errCanConnect"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        btOk.Enabled = false;
      }
      else
      {
        retOuput = ShowFoldersInfos(sadClient);
      }
      // Closed on both paths; by this point ShowFoldersInfos has finished all of its remote calls.
      sadClient.Close();
    }

    /// <summary>
    /// Loads the folders XML, fills the reference/copy target lists from its FOLDER entries and
    /// records the parent folder. Then, if nothing has disabled OK, it lists the application
    /// directory to fill the folder and history lists. It returns the status of the last remote
    /// command, or CST_RESPONSE_NOK when the XML could not be read.
    /// </summary>
    private string ShowFoldersInfos(ISadFsq sadClient)
    {
      string retOuput = AdxServer.CST_RESPONSE_OK;
      try
      {
        XmlDocument xmlDoc = ConfigReadWriteHelper.ReadFoldersXml(_adxSol.ComponentApplication.Path, sadClient.GetHostName(), sadClient, true);
        if(xmlDoc != null)
        {
          xmlFoldersDoc = xmlDoc;
        }
        else
        {
          _console.FastDialog.CloseAlert();
          string msgError = string.Format(_txtHelper.GetText("errLoadFolders"), _adxSol.ComponentApplication?.Path,_adxSol.ComponentApplication?.ServerName);
          _console.SetStatusText(msgError);
          MessageBox.Show(msgError, 
            _txtHelper.GetText("msgLoadFoldersImp"), MessageBoxButtons.OK, MessageBoxIcon.Error);
          btOk.Enabled = false;
          return AdxServer.CST_RESPONSE_NOK;
        }

        XmlNodeList nl=xmlFoldersDoc.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER"); 
        foreach(XmlNode nd in nl) 
        {
          string folderName = nd.Attributes["ID"].InnerText;
          _lstFoldersRef.Add(folderName);

          cbRefFolderTarget.Items.Add(folderName);
          cbCopyFolderTarget.Items.Add(folderName);

          // The entry with neither MOTH1 nor HIST becomes the parent folder, and if several
          // qualify, the last one in the document wins. LANGS "FRA;ENG" gives the language "FRA".
          if(nd.Attributes["MOTH1"] == null && nd.Attributes["HIST"] == null)
          {
            _strParentFolder = folderName;
            _strParentFolderLang = nd.SelectSingleNode("./LANGS").InnerText.Split(';')[0];
          }
        }
      }
      catch
      {
        // Any exception while reading or walking the XML, such as an entry without an ID
        // attribute, ends up here. The error is shown and OK is disabled, which also skips the
        // listing below.
        string msgError = string.Format(_txtHelper.GetText("errLoadFolders"), _adxSol.ComponentApplication?.Path,_adxSol.ComponentApplication?.ServerName);
        _console.SetStatusText(msgError);
        MessageBox.Show(msgError + Config.LocalPlatformBr + retOuput, 
          _txtHelper.GetText("msgLoadFoldersImp"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        btOk.Enabled = false;
      }
      finally
      {
        _console.FastDialog.CloseAlert();
      }


      // ------------------------------------------------------------
      if(btOk.Enabled)
      {
        // btOk.Enabled doubles as the success flag of the XML step. Unix hosts use a shell loop;
        // other hosts use a PowerShell script.
        if(sadClient.Platform == ConfigCST.CST_UNIX)
        {
          retOuput = GetListFolders(sadClient);
        }
        else
        {
          retOuput = ListOfFoldersPS1(sadClient, _adxSol.ComponentApplication.Path);
        }

        // On arrete tout si rien trouvé dans le répertoire   
        if (cbFolderToImport.Items.Count == 0)
        {
          _console.FastDialog.CloseAlert();
          _console.SetStatusText(_txtHelper.GetText("errNoFoldersFound"));
          MessageBox.Show(_txtHelper.GetText("errNoFoldersFound"),
            _txtHelper.GetText("msgLoadFoldersImp"), MessageBoxButtons.OK, MessageBoxIcon.Error);
          btOk.Enabled = false;
        }
        else
        {
          // Both selections are made before the handlers are attached, so neither fires a reload;
          // UpdateComboboxes then runs once for the first folder. Index 0 of the history list is
          // the blank entry.
          cbFolderToImport.SelectedIndex = 0;
          cbHistoryFolder.SelectedIndex = 0;
          cbFolderToImport.SelectedIndexChanged += new System.EventHandler(this.CbFolderToImport_selectedIndexChanged);
          cbHistoryFolder.SelectedIndexChanged += new System.EventHandler(this.CbHistoryFolder_selectedIndexChanged);
          UpdateComboboxes();
        }
      }

      return retOuput;
    }

    /// <summary>
    /// Runs a PowerShell script that prints ".\folder\file" for every entry in each subdirectory of
    /// the application folder; ParseListOfFolders then parses the output with the platform's
    /// separator. Double quotes are backslash-escaped before sending. An error is shown and
    /// disables OK, but whatever output came back is still parsed.
    /// </summary>
    private string ListOfFoldersPS1(ISadFsq sadClient, string applicationFolder)
    {
      string slash = "/";
      
      if(sadClient.Platform != ConfigCST.CST_UNIX)
      {
        slash = "\\";
      }
      string cmdScript = @"Get-ChildItem -Directory """+applicationFolder+@""" | ForEach-Object { $folderName = $_.Name; Get-ChildItem -Path (""" +applicationFolder+ @"\$folderName"") | ForEach-Object { $fileName = $_.Name; Write-Output "".\$folderName\$fileName"" } }";
      string retOuput;
      string strOut;
      string strErr;
      if(sadClient.Platform == ConfigCST.CST_UNIX)
      {
        retOuput =  sadClient.RunPsCoreCommand(cmdScript.Replace(@"""", "\\\""), out strOut,  out strErr); 
      }
      else
      {
        retOuput =  sadClient.RunPsScriptCommand(cmdScript.Replace(@"""", "\\\""), out strOut,  out strErr); 
      }
      if(retOuput != AdxServer.CST_RESPONSE_OK || !String.IsNullOrEmpty(strErr))
      {
        _console.FastDialog.CloseAlert();
        string msgError = string.Format(_txtHelper.GetText("errLoadFolders"), _adxSol.ComponentApplication.Path,_adxSol.ComponentApplication?.ServerName);
        _console.SetStatusText(msgError);
        MessageBox.Show(msgError + Config.LocalPlatformBr + retOuput + Config.LocalPlatformBr + strErr,
          _txtHelper.GetText("msgLoadFoldersImp"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        btOk.Enabled = false;
      }
      return ParseListOfFolders(sadClient, slash, retOuput, strOut);

    }

    /// <summary>
    /// Produces one line per marker entry. On Unix that is ./dir/PARAM.ini, ./dir/APL.ini and
    /// ./dir/FIL for each directory that has them, with missing ones silenced by 2&gt;/dev/null. On
    /// Windows it is .\dir\entry for every entry of every subdirectory. ParseListOfFolders then
    /// parses the listing.
    /// </summary>
    private string GetListFolders(ISadFsq sadClient)
    {
      string retOuput;
      string strOut = "";
      string strErr = "";
      string wChar = "/";
      if( sadClient.Platform == ConfigCST.CST_UNIX) 
      {
				var cmdline = "cd " + _adxSol.ComponentApplication.Path + " ; for dir in $( ls -d *) ; do ls -1d ./$dir/PARAM.ini ./$dir/APL.ini ./$dir/FIL 2>/dev/null "+" ; done";
				retOuput = sadClient.RunUnixCmd(cmdline, false, out strErr, out strOut);
			}
      else
      {
        wChar="\\";
        // Get the list of sites folder
        retOuput = sadClient.RunDosCmd("for /f \"delims==\" %%a IN ('dir /A:D /B \"" + _adxSol.ComponentApplication.Path + "\"') do for /f %%b IN ('dir /B \"" + _adxSol.ComponentApplication.Path + "\\%%~na\"') do echo .\\%%~na\\%%b",
          out strErr, out strOut);
      }

      if(retOuput != AdxServer.CST_RESPONSE_OK || !String.IsNullOrEmpty(strOut))
      {
        _console.FastDialog.CloseAlert();
        string msgError = string.Format(_txtHelper.GetText("errLoadFolders"), _adxSol.ComponentApplication.Path,_adxSol.ComponentApplication?.ServerName);
        _console.SetStatusText(msgError);
        MessageBox.Show(msgError + Config.LocalPlatformBr + retOuput + Config.LocalPlatformBr + strOut,
          _txtHelper.GetText("msgLoadFoldersImp"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        btOk.Enabled = false;
      }

      return ParseListOfFolders(sadClient, wChar, retOuput, strErr);
    }

		/// <summary>
		/// Splits each line on the separator and takes the second piece as the folder name, so
		/// "./ABC/APL.ini" yields "ABC". Names listed in the code, or equal to the application
		/// type, only set the reference/copy targets. Other names are classed by which markers
		/// appear anywhere in the whole output. Windows names are upper-cased, and strResu is
		/// returned unchanged.
		/// </summary>
		private string ParseListOfFolders(ISadFsq sadClient, string wChar, string strResu, string strOut)
		{
      StringReader strReader = new StringReader(strOut);
      string sLine;

      while((sLine = strReader.ReadLine()) != null)
      {
        string[] aStrTemp = sLine.Split(wChar.ToCharArray());
        // A line without the separator gives no folder and is skipped.
        string folder = (aStrTemp.Length > 1) ? aStrTemp[1] : null;
        if (string.IsNullOrEmpty(folder)) continue;

        if (folder == "X3_PUB") continue;
        if (folder=="X3" || folder=="ABELX3" || folder=="PAIE" || folder=="GX" || folder=="GEODE")
        {
          // SelectedItem only selects an entry if the name is already in the target list filled
          // from the folders XML.
          cbRefFolderTarget.SelectedItem = folder;
          cbCopyFolderTarget.SelectedItem = folder;
          continue;
        }
        if(folder == _adxSol.ComponentApplication.Type)
        {
          cbRefFolderTarget.SelectedItem = folder;
          cbCopyFolderTarget.SelectedItem = folder;
          continue;
        }
        
        if (folder == "PARAM" || folder == "APL") continue;
        bool hasApl = (strOut.IndexOf("."+wChar+ folder +wChar+"APL.ini") != -1); 
        bool hasParam = (strOut.IndexOf("."+wChar+ folder +wChar+ "PARAM.ini") != -1);
        bool hasFil = (strOut.IndexOf("."+wChar+ folder +wChar+ "FIL") != -1);
        if (hasApl && hasParam && hasFil)  
        {
          if(sadClient.Platform == ConfigCST.CST_UNIX) 
          {
            // Contains prevents duplicates, because each folder appears on several lines, one per
            // marker.
            if( !cbFolderToImport.Items.Contains(folder))
            {
              cbFolderToImport.Items.Add(folder);
            }
          }
          else
          {
            if( !cbFolderToImport.Items.Contains(folder.ToUpper()))
            {
              cbFolderToImport.Items.Add(folder.ToUpper());
            }
          }
        }
        if (hasApl && !hasParam && hasFil)  
        {
          if(sadClient.Platform == ConfigCST.CST_UNIX) 
          {
            if( !cbHistoryFolder.Items.Contains(folder))
            {
              cbHistoryFolder.Items.Add(folder);
            }
          }
          else
          {
            if( !cbHistoryFolder.Items.Contains(folder.ToUpper()))
            {
              cbHistoryFolder.Items.Add(folder.ToUpper());
            }
          }
        }
      }
      return strResu;
		}
    public string FolderToImport
    {
      get
      {
        return cbFolderToImport.Text;
      }
    }

    public string SvgFolderName
    {
      get
      {
        return cbSVGFolder.Text;
      }
    }

    /// <summary>
    /// The value is truncated to an integer string. With a step of 100 and a maximum of 999000, a
    /// value of 1500 gives "1500".
    /// </summary>
    public string SizeData
    {
      get
      {
        return ((int)textBoxDataSize.Value).ToString();
      }
    }

    public string SizeIndex
    {
      get
      {
        return ((int)textBoxIndexSize.Value).ToString();
      }
    }

    /// <summary>
    /// Unchecked maps to "1" and checked to "2"; the batch script encodes the same choice as 0 or 1
    /// under usegrp.
    /// </summary>
    public string UseFilesGroup
    {
      get
      {
        if(cbUsingFileGroup.Checked == false)
        {
          return "1";
        }
        return "2";
      }
    }

    public string AdxUser
    {
      get
      {
        return tbAdxUser.Text;
      }
    }

    public string AdxPwd
    {
      get
      {
        return textBoxAdxPassword.Text;
      }
    }

    public string ReferenceFolder
    {
      get
      {
        return cbRefFolderTarget.Text;
      }
    }

    public string StrDosCop
    {
      get
      {
        return cbCopyFolderTarget.Text;
      }
    }

    public bool BNoData
    {
      get
      {
        return cbImportStructureOnly.Checked;
      }
    }

    /// <summary>
    /// True only when the option is checked and a non-blank history folder is selected.
    /// </summary>
    public bool BOnlyHisto
    {
      get
      {
        return cbImportOnlyHistoricalFolder.Checked && !cbHistoryFolder.Text.Equals("");
      }
    }

    public string HistoryFolderName
    {
      get
      {
        return cbHistoryFolder.Text;
      }
    }

    public bool DbImport
    {
      get
      {
        return cbDbImport.Checked;
      }
    }

    public bool InitialSizeFromSrf
    {
      get
      {
        return cbSizeFromSrf.Checked;
      }
    }

    public bool DoNotInitSupervisor
    {
      get
      {
        return cbNoInitSupervisor.Checked;
      }
    }

    public bool MultiThreadMode
    {
      get
      {
        return panelMaxThreads.MultiThreadsMode;
      }
    }
		
		public int NumberOfThreads
		{
			get
			{
				return panelMaxThreads.NumberOfThreads;
			}
		}
		
    /// <summary>
    /// Copies the generated script. If the "copied" label is already showing, it is hidden for half
    /// a second first, so a repeated click makes it blink.
    /// </summary>
    private void LlBatchCommand_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      Clipboard.SetDataObject(GenerateImportBatchCommand());
      labelCopied.Text =  _txtHelper.GetText("lblCopiedInClipboard");
      if (labelCopied.Visible)
      {
      	labelCopied.Visible = false;
        labelCopied.Refresh();
        System.Threading.Thread.Sleep(500);
      }
      labelCopied.Visible = true;
      labelCopied.Refresh();
    }
    /// <summary>
    /// Builds a launcher command template from the current choices. Every line starts with the
    /// comment marker (REM on Windows, # elsewhere) and ends with the shell's continuation
    /// character (^ or \), so the script runs nothing until it is edited. The account password is a
    /// placeholder, and a commented command for encrypting it is included. On non-Windows consoles
    /// the launcher is prefixed with mono.
    /// </summary>
    private string GenerateImportBatchCommand()
    {
      IAdxComponent runtime = GetSelectedRuntime();
      bool onWindows = SolutionHelper.IsConsoleRunningOnWindows();
      IAdxAdmin admin = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(_adxSol?.Server, _cfgConfig), _cfgConfig);
      string cons = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)+ Config.LocalPlatformSep +"LauncherSolution.exe";   
      string cmd;
      string defPwd = "ENTER_THE_ACCOUNT_PASSWORD";
      string rem = (onWindows) ? "REM": "#";
      string crlf = (onWindows) ? "^" : @"\";
      string mono = (onWindows) ? "" : "mono ";
      cmd = rem+ " Import "+FolderToImport+" folder, solution "+_adxSol.Name + " " +Config.LocalPlatformBr;
      // When only the history folder is imported, the heading names that folder instead.
      if(cbImportOnlyHistoricalFolder.Checked && !String.IsNullOrEmpty(HistoryFolderName))
      {
        cmd = rem+ " Import "+HistoryFolderName+" history folder, solution "+_adxSol.Name + " " +Config.LocalPlatformBr;
      }
      cmd = cmd + rem + " Please, replace the value '"+defPwd+"' by the '"+ admin.GetUser() +"' password." + Config.LocalPlatformBr;
      cmd = cmd + rem + " " + Config.LocalPlatformBr;
      cmd = cmd + rem + " To crypt your password, please enter the command: " + Config.LocalPlatformBr;
      cmd = cmd + rem + " " + mono + "\""+ cons + "\"" +" -cryptpassphrase:"+ defPwd+ " -quiet -logfile:'encrypt.tra'" + Config.LocalPlatformBr;
      cmd = cmd + rem + " " + Config.LocalPlatformBr;
      cmd = cmd + rem + " " + mono + "\""+ cons + "\"" + " ";
      cmd = cmd + " " + crlf+ Config.LocalPlatformBr;
      cmd = cmd + rem + " -solutioninfo:'name="+ _adxSol.Name +";"+"configpath="+ _adxSol.ConfigPath+";"+"servername="+ _adxSol.Server+ ";'" + " ";
      cmd = cmd + " " + crlf+ Config.LocalPlatformBr;
      cmd = cmd + rem + " -folder:'";
      // Folder info
      cmd = cmd + "folder=" + FolderToImport + ";svg="+SvgFolderName+";";
      // History keys appear only when a history folder is chosen; histonly then records the
      // checkbox as 1 or 0.
      if(!String.IsNullOrEmpty(HistoryFolderName))
      {
        cmd = cmd + "histo="+HistoryFolderName+";";
        cmd += $"histonly={((cbImportOnlyHistoricalFolder.Checked)? 1 : 0)};";
      }
      cmd += $"usegrp={((cbUsingFileGroup.Checked)? 1 : 0)};data={SizeData};index={SizeIndex};";
      cmd += $"usedbimport={((DbImport)? 1 : 0)};originalsize={((InitialSizeFromSrf)? 1 : 0)};";
      cmd = cmd + "dosref="+ReferenceFolder+";doscop="+StrDosCop+";";
      if (BNoData)
      {
        cmd += $"nodata={((BNoData)? 1 : 0)};";
      }
      // The typed user and password are written only when a password was entered.
      if(!String.IsNullOrEmpty(AdxPwd))
      {
        cmd = cmd + "x3user="+ AdxUser + ";x3pwd="+ AdxPwd + ";";
      }
      // The runtime is named only when there are several to choose from.
      if(_adxSol.ComponentRuntimeMains?.Count > 1)
      {
        cmd = cmd + "runtime="+runtime.Name+";";
        cmd = cmd + "runtimeservername="+runtime.ServerName+";";
      }
			if (MultiThreadMode)
			{
				cmd += $"multithreads={((MultiThreadMode)? 1 : 0)};";
				if (NumberOfThreads > 0)
				{
					cmd += $"maxthreads={NumberOfThreads};";
				}
			}
			cmd += "' ";
      cmd = cmd + " " + crlf+ Config.LocalPlatformBr;
      var host = "host="+ admin.GetHostName() +";";
      // With several runtimes, one host= entry per runtime server replaces the admin host;
      // runtimes on S1 and S2 give "host=S1;host=S2;".
      if (_adxSol.ComponentRuntimeMains?.Count > 1)
      {
        host = string.Empty;
        foreach (var comp in _adxSol.ComponentRuntimeMains)
        {
          host += "host="+ comp.ServerName +";";
        }
      }
      cmd = cmd + rem + " -account:'"+ host + "user="+ admin.GetUser()+";pass="+defPwd+ ";port="+ admin.GetPort()+";' ";
      cmd = cmd + " " + crlf+ Config.LocalPlatformBr;
      cmd = cmd + rem + " -logfile:'importfolder.tra'";
      return cmd;

    }

    /// <summary>
    /// Shows each runtime as host / name:port, with the host passed through
    /// CAdxSolution.GetShortServername and the port read from the runtime's adxport value.
    /// </summary>
    private void CbRuntime_Format(object sender, ListControlConvertEventArgs e)
    {
      var sname = ((IAdxComponent)e.ListItem).Name;
      var sport = ((IAdxComponent)e.ListItem).GetStringValue("runtime.adxd.adxport");
      var shost =  CAdxSolution.GetShortServername(((IAdxComponent)e.ListItem).ServerName);
      e.Value = shost +" / "+ sname + ":" + sport;
    }
    
    /// <summary>
    /// Opens the remote folder browser at application path / folder / SVG folder. It uses "/" for a
    /// Linux runtime platform and "\" otherwise, including before Frm_Load has created the helper.
    /// An absolute path already in the SVG combo is used as the start instead, and the chosen path
    /// is added as a new entry and selected.
    /// </summary>
    private void BtBrowse_Click(object sender, EventArgs e)
    {
      // Select the folder path
      var slash = (_solutionHelper != null && _solutionHelper.IsLinuxRuntimePlatform()) ? "/" : "\\";
      string strPathSVGFolder = _adxSol.ComponentApplication.Path;
      var strSVGIniPath = _adxSol.ComponentApplication.Path + slash + FolderToImport + slash + SvgFolderName;
      if (ParseHelper.IsAbsolutePath(cbSVGFolder.Text))
      {
        strSVGIniPath = cbSVGFolder.Text;
        strPathSVGFolder = cbSVGFolder.Text;
      }
      BrowseRemoteFolder selectFolder = new BrowseRemoteFolder(_adxSol, _cfgConfig, _solutionHelper, strSVGIniPath, strPathSVGFolder, GetSelectedRuntime());
      if (selectFolder.ShowDialog() == DialogResult.OK)
      {
        var folder = selectFolder.SelectedPath;
        int i = cbSVGFolder.Items.Add(folder);
        cbSVGFolder.SelectedIndex = i;
      }
      
    }
  }
}
