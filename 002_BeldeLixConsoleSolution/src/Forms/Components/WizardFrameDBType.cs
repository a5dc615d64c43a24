/*
 * Runs one wizard step in which the user picks a database type, target platform and database
 * version, and enters a server name plus whichever paths that type needs. The constructor fills
 * the type list according to the runtime version and a config flag. Each change of type goes
 * through InitOSVersCbsFromDbType, which rebuilds the platform list and calls one Init method per
 * type to fill the version list and show, hide, enable or disable the input panels. Focus handlers
 * put context help into a read-only text box through ShowTooltip, and errors go to a second red
 * text box. Callers read the user's choices back through the public properties.
 */
#region Using Directives

using System.Linq;
using System.Windows.Forms;

using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;

#endregion

namespace BeldeLix.Console.Solution.Forms.Components
{
    /// <summary>
    /// Summary description for WizardFrameDBType.
    /// </summary>
    public class WizardFrameDBType : WizardFrameBase
    {
        #region Members
        /// <summary>
        /// Copied from the application component in the constructor; the parameterless constructor
        /// leaves this and the other readonly fields null.
        /// </summary>
        private readonly string _strAppVers;
        private readonly IAdxComponent _applicationComponent;
        private readonly IAdxComponent _runtimeComponent;

        private TextBox tbODBCTools;
        private Label labelTools;
        private ToolTip toolTip;
        private LinkLabel llFindODBCToolsPath;
        private readonly string _strAppOS;
        private Panel panelODBCTools;
        private TextBox tbUserMessage;
        private Panel panelDbmsInstallPath;
        private Panel panelDatabaseFilePath;
        private Panel panelElasticPoolName;
        private TextBox tbElasticPoolName;
        private Label labelElasticPool;
        private TextBox tbErrorMessage;
        private Panel panelDBVer;
        /// <summary>
        /// Parsed once in the constructor. It gates the ElasticPool and Aurora entries and decides
        /// in InitSqlServer whether the install-path panel is enabled.
        /// </summary>
        private System.Version runtimeVersion;
        private System.ComponentModel.IContainer components;
        private Label lbDatabaseSvrName;
        private TextBox tbServer;
        private Label lbDatabaseType;
        private Label lbPlatformType;
        private ComboBox cbTypeDB;
        private ComboBox cbTypeOS;
        private Label labelSQLInstallPath;
        private Label lblDatabaseFilesPath;
        private Label lblDatabaseVersion;
        private ComboBox cbDBVer;
        private TextBox tbSGBD;
        private TextBox tbDatabase;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the controls first, because every later step writes to them, then localizes the
        /// labels and configures the type list for the given runtime.
        /// </summary>
        public WizardFrameDBType(IAdxComponent applicationComponent, IAdxComponent compRuntimeMain, string pstrAppliOs, SolutionCtrl psolutionCtrl, Config pConfig)
            : base(psolutionCtrl, pConfig)
        {
            _applicationComponent = applicationComponent;
            _runtimeComponent = compRuntimeMain;

            _strAppVers = applicationComponent.Version;
            _strAppOS = pstrAppliOs;

            InitializeComponent();
            // Set after InitializeComponent and used by FindODBCToolsPath_LinkClicked to log
            // caught exceptions.
            _traceHelper = pConfig.MODULETRACE;

            // Localized texts replace the placeholder texts set by the designer.
            lbDatabaseSvrName.Text = _txtHelper.GetText("lblDatabaseSvrName"); //"Database Server Name :";
            lbDatabaseType.Text = _txtHelper.GetText("lblDatabaseType"); //"Type of Database :";
            lbPlatformType.Text = _txtHelper.GetText("lblPlatformType"); //"Platform Type";
            labelSQLInstallPath.Text = _txtHelper.GetText("lblDatabaseHomePath"); //"Database Installation Path :";
            lblDatabaseFilesPath.Text = _txtHelper.GetText("lblDatabaseFilesPath"); //"Database Files Path :";
            lblDatabaseVersion.Text = _txtHelper.GetText("lblDatabaseVersion"); //"Version :";
            labelTools.Text = _txtHelper.GetText("lbODBCToolsPath");//"ODTBC Tools Path :";

            // Clears the designer placeholders "Explanations, ..." and "Error message ..." so both
            // message boxes start out blank.
            tbUserMessage.Text = string.Empty;
            tbErrorMessage.Text = string.Empty;

            // Configure Combo Data
            cbTypeDB.Items.AddRange(new[] { "ORACLE", "SQLServer" });

            // ElasticPool possible uniquement avec Runtime >= 9.5
            runtimeVersion = ParseHelper.ExtractVersion(_runtimeComponent.Version);
            // Only major numbers are compared, so any runtime whose major equals that of Runtime95
            // qualifies whatever its minor. A null runtimeVersion gives a null int? and the test
            // fails.
            if (runtimeVersion?.Major >= SolutionHelper.Runtime95.Major)
            {
                cbTypeDB.Items.Add("ElasticPools on Azure");
            }

            // PSQL possible uniquement avec Runtime >= 9.6.3
            if (CanViewAuroraPostgreSQL() && runtimeVersion >= SolutionHelper.Runtime96_3)
            {
                cbTypeDB.Items.Add("Amazon Aurora PostgreSQL");
            }

            // Setting the index raises CbTypeDBSelectedIndexChanged, so the Oracle layout is built
            // from that handler as well as from the next line.
            cbTypeDB.SelectedIndex = 0;
            InitOSVersCbsFromDbType("ORACLE");

            // Runtime unix ==> pré-sélection unix
            if (_runtimeComponent.GetStringValue("component.runtime.platform") == "UNIX")
            {
                // Applied after the type initialization so that a UNIX runtime ends with "Linux /
                // Unix" selected, if an item's Const equals "UNIX".
                PreselectCbTypeOS("UNIX");
            }
        }
        #endregion

        #region Other constructors
        /// <summary>
        /// Builds only the controls. No components, config or runtime version are set, so the
        /// handlers that read them are not prepared by this constructor.
        /// </summary>
        public WizardFrameDBType()
        {
            InitializeComponent();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the managed path disposes the container that owns the ToolTip. The base class
            // always gets the call.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.lbDatabaseSvrName = new System.Windows.Forms.Label();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.lbDatabaseType = new System.Windows.Forms.Label();
            this.lbPlatformType = new System.Windows.Forms.Label();
            this.cbTypeDB = new System.Windows.Forms.ComboBox();
            this.cbTypeOS = new System.Windows.Forms.ComboBox();
            this.labelSQLInstallPath = new System.Windows.Forms.Label();
            this.lblDatabaseFilesPath = new System.Windows.Forms.Label();
            this.lblDatabaseVersion = new System.Windows.Forms.Label();
            this.cbDBVer = new System.Windows.Forms.ComboBox();
            this.tbSGBD = new System.Windows.Forms.TextBox();
            this.tbDatabase = new System.Windows.Forms.TextBox();
            this.tbODBCTools = new System.Windows.Forms.TextBox();
            this.labelTools = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.llFindODBCToolsPath = new System.Windows.Forms.LinkLabel();
            this.panelODBCTools = new System.Windows.Forms.Panel();
            this.panelElasticPoolName = new System.Windows.Forms.Panel();
            this.tbElasticPoolName = new System.Windows.Forms.TextBox();
            this.labelElasticPool = new System.Windows.Forms.Label();
            this.tbUserMessage = new System.Windows.Forms.TextBox();
            this.tbErrorMessage = new System.Windows.Forms.TextBox();
            this.panelDbmsInstallPath = new System.Windows.Forms.Panel();
            this.panelDatabaseFilePath = new System.Windows.Forms.Panel();
            this.panelDBVer = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panelODBCTools.SuspendLayout();
            this.panelElasticPoolName.SuspendLayout();
            this.panelDbmsInstallPath.SuspendLayout();
            this.panelDatabaseFilePath.SuspendLayout();
            this.panelDBVer.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panelDBVer);
            this.panel1.Controls.Add(this.panelElasticPoolName);
            this.panel1.Controls.Add(this.panelDatabaseFilePath);
            this.panel1.Controls.Add(this.panelDbmsInstallPath);
            this.panel1.Controls.Add(this.tbErrorMessage);
            this.panel1.Controls.Add(this.tbUserMessage);
            this.panel1.Controls.Add(this.panelODBCTools);
            this.panel1.Controls.Add(this.cbTypeOS);
            this.panel1.Controls.Add(this.cbTypeDB);
            this.panel1.Controls.Add(this.lbPlatformType);
            this.panel1.Controls.Add(this.lbDatabaseType);
            this.panel1.Controls.Add(this.tbServer);
            this.panel1.Controls.Add(this.lbDatabaseSvrName);
            this.panel1.Size = new System.Drawing.Size(550, 315);
            // 
            // lbDatabaseSvrName
            // 
            this.lbDatabaseSvrName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbDatabaseSvrName.Location = new System.Drawing.Point(16, 16);
            this.lbDatabaseSvrName.Name = "lbDatabaseSvrName";
            this.lbDatabaseSvrName.Size = new System.Drawing.Size(199, 18);
            this.lbDatabaseSvrName.TabIndex = 0;
            this.lbDatabaseSvrName.Text = "DatabaseSvrName :";
            // 
            // tbServer
            // 
            this.tbServer.Location = new System.Drawing.Point(223, 16);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(283, 20);
            this.tbServer.TabIndex = 1;
            this.tbServer.Enter += new System.EventHandler(this.TbServer_Enter);
            // 
            // lbDatabaseType
            // 
            this.lbDatabaseType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbDatabaseType.Location = new System.Drawing.Point(16, 41);
            this.lbDatabaseType.Name = "lbDatabaseType";
            this.lbDatabaseType.Size = new System.Drawing.Size(199, 18);
            this.lbDatabaseType.TabIndex = 2;
            this.lbDatabaseType.Text = "Type of database :";
            // 
            // lbPlatformType
            // 
            this.lbPlatformType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbPlatformType.Location = new System.Drawing.Point(16, 69);
            this.lbPlatformType.Name = "lbPlatformType";
            this.lbPlatformType.Size = new System.Drawing.Size(199, 18);
            this.lbPlatformType.TabIndex = 4;
            this.lbPlatformType.Text = "Type de platforme :";
            // 
            // cbTypeDB
            // 
            this.cbTypeDB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTypeDB.Location = new System.Drawing.Point(223, 40);
            this.cbTypeDB.Name = "cbTypeDB";
            this.cbTypeDB.Size = new System.Drawing.Size(283, 21);
            this.cbTypeDB.TabIndex = 3;
            this.cbTypeDB.SelectedIndexChanged += new System.EventHandler(this.CbTypeDBSelectedIndexChanged);
            // 
            // cbTypeOS
            // 
            this.cbTypeOS.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTypeOS.Enabled = false;
            this.cbTypeOS.Location = new System.Drawing.Point(223, 64);
            this.cbTypeOS.Name = "cbTypeOS";
            this.cbTypeOS.Size = new System.Drawing.Size(283, 21);
            this.cbTypeOS.TabIndex = 5;
            // 
            // labelSQLInstallPath
            // 
            this.labelSQLInstallPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelSQLInstallPath.Location = new System.Drawing.Point(0, 6);
            this.labelSQLInstallPath.Name = "labelSQLInstallPath";
            this.labelSQLInstallPath.Size = new System.Drawing.Size(199, 22);
            this.labelSQLInstallPath.TabIndex = 8;
            this.labelSQLInstallPath.Text = "SGBD Installation path :";
            // 
            // lblDatabaseFilesPath
            // 
            this.lblDatabaseFilesPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDatabaseFilesPath.Location = new System.Drawing.Point(1, 5);
            this.lblDatabaseFilesPath.Name = "lblDatabaseFilesPath";
            this.lblDatabaseFilesPath.Size = new System.Drawing.Size(199, 18);
            this.lblDatabaseFilesPath.TabIndex = 11;
            this.lblDatabaseFilesPath.Text = "Database file path :";
            // 
            // lblDatabaseVersion
            // 
            this.lblDatabaseVersion.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDatabaseVersion.Location = new System.Drawing.Point(0, 6);
            this.lblDatabaseVersion.Name = "lblDatabaseVersion";
            this.lblDatabaseVersion.Size = new System.Drawing.Size(199, 20);
            this.lblDatabaseVersion.TabIndex = 6;
            this.lblDatabaseVersion.Text = "Version du SGBD :";
            // 
            // cbDBVer
            // 
            this.cbDBVer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDBVer.Enabled = false;
            this.cbDBVer.Location = new System.Drawing.Point(207, 3);
            this.cbDBVer.Name = "cbDBVer";
            this.cbDBVer.Size = new System.Drawing.Size(283, 21);
            this.cbDBVer.TabIndex = 7;
            // 
            // tbSGBD
            // 
            this.tbSGBD.Location = new System.Drawing.Point(207, 3);
            this.tbSGBD.Name = "tbSGBD";
            this.tbSGBD.Size = new System.Drawing.Size(283, 20);
            this.tbSGBD.TabIndex = 9;
            this.tbSGBD.TextChanged += new System.EventHandler(this.TbSGBD_TextChanged);
            this.tbSGBD.Enter += new System.EventHandler(this.SGBD_Enter);
            // 
            // tbDatabase
            // 
            this.tbDatabase.Location = new System.Drawing.Point(207, 1);
            this.tbDatabase.Name = "tbDatabase";
            this.tbDatabase.Size = new System.Drawing.Size(283, 20);
            this.tbDatabase.TabIndex = 12;
            this.tbDatabase.Enter += new System.EventHandler(this.TbDatabase_Enter);
            // 
            // tbODBCTools
            // 
            this.tbODBCTools.Location = new System.Drawing.Point(207, 2);
            this.tbODBCTools.Name = "tbODBCTools";
            this.tbODBCTools.Size = new System.Drawing.Size(283, 20);
            this.tbODBCTools.TabIndex = 1;
            this.tbODBCTools.Enter += new System.EventHandler(this.TbODBCTools_Enter);
            // 
            // labelTools
            // 
            this.labelTools.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelTools.Location = new System.Drawing.Point(0, 5);
            this.labelTools.Name = "labelTools";
            this.labelTools.Size = new System.Drawing.Size(199, 24);
            this.labelTools.TabIndex = 0;
            this.labelTools.Text = "ODBC tools path (SqlServer) :";
            this.toolTip.SetToolTip(this.labelTools, "Directory containing tools SqlCmd.exe, Osql.exe, bcp.exe in recent SQL versions\r\n" +
        "ex: C:\\Program Files\\Microsoft SQL Server\\Client SDK\\ODBC\\130\\Tools\\bin\r\n");
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 10000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;
            // 
            // llFindODBCToolsPath
            // 
            this.llFindODBCToolsPath.AutoSize = true;
            this.llFindODBCToolsPath.Location = new System.Drawing.Point(497, 5);
            this.llFindODBCToolsPath.Name = "llFindODBCToolsPath";
            this.llFindODBCToolsPath.Size = new System.Drawing.Size(27, 13);
            this.llFindODBCToolsPath.TabIndex = 2;
            this.llFindODBCToolsPath.TabStop = true;
            this.llFindODBCToolsPath.Text = "Find";
            this.llFindODBCToolsPath.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.FindODBCToolsPath_LinkClicked);
            // 
            // panelODBCTools
            // 
            this.panelODBCTools.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelODBCTools.Controls.Add(this.tbODBCTools);
            this.panelODBCTools.Controls.Add(this.labelTools);
            this.panelODBCTools.Controls.Add(this.llFindODBCToolsPath);
            this.panelODBCTools.Location = new System.Drawing.Point(16, 141);
            this.panelODBCTools.Name = "panelODBCTools";
            this.panelODBCTools.Size = new System.Drawing.Size(534, 29);
            this.panelODBCTools.TabIndex = 9;
            // 
            // panelElasticPoolName
            // 
            this.panelElasticPoolName.Controls.Add(this.tbElasticPoolName);
            this.panelElasticPoolName.Controls.Add(this.labelElasticPool);
            this.panelElasticPoolName.Location = new System.Drawing.Point(16, 111);
            this.panelElasticPoolName.Name = "panelElasticPoolName";
            this.panelElasticPoolName.Size = new System.Drawing.Size(531, 26);
            this.panelElasticPoolName.TabIndex = 8;
            this.panelElasticPoolName.Visible = false;
            // 
            // tbElasticPoolName
            // 
            this.tbElasticPoolName.Location = new System.Drawing.Point(207, 3);
            this.tbElasticPoolName.Name = "tbElasticPoolName";
            this.tbElasticPoolName.Size = new System.Drawing.Size(283, 20);
            this.tbElasticPoolName.TabIndex = 0;
            this.tbElasticPoolName.Enter += new System.EventHandler(this.TbElasticPoolName_Enter);
            // 
            // labelElasticPool
            // 
            this.labelElasticPool.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelElasticPool.Location = new System.Drawing.Point(0, 6);
            this.labelElasticPool.Name = "labelElasticPool";
            this.labelElasticPool.Size = new System.Drawing.Size(199, 18);
            this.labelElasticPool.TabIndex = 8;
            this.labelElasticPool.Text = "ElasticPool name :";
            // 
            // tbUserMessage
            // 
            this.tbUserMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  
            | System.Windows.Forms.AnchorStyles.Left)  
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbUserMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbUserMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbUserMessage.Location = new System.Drawing.Point(16, 201);
            this.tbUserMessage.Multiline = true;
            this.tbUserMessage.Name = "tbUserMessage";
            this.tbUserMessage.ReadOnly = true;
            this.tbUserMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbUserMessage.Size = new System.Drawing.Size(520, 88);
            this.tbUserMessage.TabIndex = 11;
            this.tbUserMessage.Text = "Explanations, ...";
            // 
            // tbErrorMessage
            // 
            this.tbErrorMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbErrorMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbErrorMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbErrorMessage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tbErrorMessage.Location = new System.Drawing.Point(16, 291);
            this.tbErrorMessage.Multiline = true;
            this.tbErrorMessage.Name = "tbErrorMessage";
            this.tbErrorMessage.ReadOnly = true;
            this.tbErrorMessage.Size = new System.Drawing.Size(513, 21);
            this.tbErrorMessage.TabIndex = 12;
            this.tbErrorMessage.Text = "Error message ...";
            // 
            // panelDbmsInstallPath
            // 
            this.panelDbmsInstallPath.Controls.Add(this.tbSGBD);
            this.panelDbmsInstallPath.Controls.Add(this.labelSQLInstallPath);
            this.panelDbmsInstallPath.Location = new System.Drawing.Point(16, 112);
            this.panelDbmsInstallPath.Name = "panelDbmsInstallPath";
            this.panelDbmsInstallPath.Size = new System.Drawing.Size(531, 31);
            this.panelDbmsInstallPath.TabIndex = 15;
            // 
            // panelDatabaseFilePath
            // 
            this.panelDatabaseFilePath.Controls.Add(this.tbDatabase);
            this.panelDatabaseFilePath.Controls.Add(this.lblDatabaseFilesPath);
            this.panelDatabaseFilePath.Location = new System.Drawing.Point(16, 171);
            this.panelDatabaseFilePath.Name = "panelDatabaseFilePath";
            this.panelDatabaseFilePath.Size = new System.Drawing.Size(492, 31);
            this.panelDatabaseFilePath.TabIndex = 10;
            // 
            // panelDBVer
            // 
            this.panelDBVer.Controls.Add(this.lblDatabaseVersion);
            this.panelDBVer.Controls.Add(this.cbDBVer);
            this.panelDBVer.Location = new System.Drawing.Point(16, 84);
            this.panelDBVer.Name = "panelDBVer";
            this.panelDBVer.Size = new System.Drawing.Size(531, 25);
            this.panelDBVer.TabIndex = 16;
            // 
            // WizardFrameDBType
            // 
            this.Name = "WizardFrameDBType";
            this.Size = new System.Drawing.Size(550, 315);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelODBCTools.ResumeLayout(false);
            this.panelODBCTools.PerformLayout();
            this.panelElasticPoolName.ResumeLayout(false);
            this.panelElasticPoolName.PerformLayout();
            this.panelDbmsInstallPath.ResumeLayout(false);
            this.panelDbmsInstallPath.PerformLayout();
            this.panelDatabaseFilePath.ResumeLayout(false);
            this.panelDatabaseFilePath.PerformLayout();
            this.panelDBVer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Methods

        #region Properties
        /// <summary>
        /// Both switch branches do the same thing, so for every type the host is trimmed and has
        /// all inner spaces removed, e.g. " my srv 01 " becomes "mysrv01".
        /// </summary>
        public string TbServer
        {
            get
            {
                string   _host  = tbServer.Text;

                switch (this.cbTypeDB.Text.ToUpper())
                {
                    case "ELASTICPOOLS ON AZURE":
                    case "ElasticPools on Azure":
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        _host = _host.Trim().Replace(" ", "");
                        break;

                    default:
                        _host = _host.Trim().Replace(" ", "");
                        break;
                }

                return _host;
            }
        }

        /// <summary>
        /// Returns the displayed string of the selected type, e.g. "SQLServer" or "ElasticPools on
        /// Azure", which are the exact strings the switch statements below test against.
        /// </summary>
        public string CbTypeDB
        {
            get { return cbTypeDB.Text; }      
        }

        /// <summary>
        /// Returns the Const of the selected platform item, not its label, e.g. ConfigCST.CST_WIN64
        /// rather than "Microsoft Windows x64". The items must be ComboItemLabel instances, as
        /// InitOSVersCbsFromDbType creates them.
        /// </summary>
        public string CbTypeOS
        {
            get { return (cbTypeOS.SelectedItem as ComboItemLabel).Const; }
        }

        /// <summary>
        /// Selects the first platform item whose Const equals OSType exactly and stops there. With
        /// no match the current selection is left as it is.
        /// </summary>
        private void PreselectCbTypeOS(string OSType)
        {
            var index = 0;
            foreach (var item in cbTypeOS.Items)
            {
                var elt = item as ComboItemLabel;
                if (elt?.Const == OSType)
                {
                    cbTypeOS.SelectedItem = elt;
                    cbTypeOS.SelectedIndex = index;
                    cbTypeOS.Refresh();

                    return;
                }
                index += 1;
            }
        }

        /// <summary>
        /// Pairs an internal constant with a display text. The ComboBox shows ToString, so users
        /// see Label while the properties return Const. The one-argument constructor uses the same
        /// string for both.
        /// </summary>
        internal class ComboItemLabel
        {
            public ComboItemLabel(string plateformConst, string plateformLabel)
            {
                Const = plateformConst;
                Label = plateformLabel;
            }
            public ComboItemLabel(string plateformConst)
            {
                Const = plateformConst;
                Label = plateformConst;
            }

            public string Label { get; }
            public string Const { get; }
            public override string ToString() => Label; 
        }

        public string TbSGBDHome
        {
            get { return tbSGBD.Text; }
        }

        public string ODBCToolsPath
        {
            get { return tbODBCTools.Text; }
        }

        public string TbDatabasePath
        {
            get { return tbDatabase.Text; }
        }

        /// <summary>
        /// Trims whitespace, then any trailing slashes or backslashes, e.g. " C:\Tools\bin\\ "
        /// gives "C:\Tools\bin" and "/" gives an empty string. A null input returns null.
        /// </summary>
        public string TrimPath(string path)
        {
            var value = path?.Trim();
            value = value?.TrimEnd(new[] { '/', '\\' });
            return value;
        }

        public string ElasticPoolName
        {
            get { return tbElasticPoolName.Text; }
        }

        /// <summary>
        /// Returns the Const of the selected version, e.g. "19c" for Oracle, "2019" for SQL Server,
        /// "12" for ElasticPools or "17" for Aurora.
        /// </summary>
        public string CbDBVer
        {
            get { return (cbDBVer.SelectedItem as ComboItemLabel).Const; }
        }

        /// <summary>
        /// Extracts a version from the CbDBVer constant and hands only its major number to
        /// RequirementHelper, which maps it to the internal version.
        /// </summary>
        public System.Version GetDbInternalVersion()
        {
            return RequirementHelper.GetInternalSQLVersion(ParseHelper.ExtractVersion(CbDBVer).Major);
        }

        /// <summary>
        /// Reads the Aurora module parameter from the config. Only "true" or "yes" in any letter
        /// case enable it, so null, an empty string or values such as "1" hide the Aurora entry.
        /// </summary>
        public bool CanViewAuroraPostgreSQL()
        {
            var value = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(ConfigCST.CST_MODULE_AURORA_POSTGRES));
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (value.Equals("true", System.StringComparison.InvariantCultureIgnoreCase) || value.Equals("yes", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Displayed / Event

        /// <summary>
        /// Refills the platform list, preselects UNIX for a UNIX runtime, then lets the
        /// type-specific Init method fill cbDBVer and set up the panels. Each of those methods
        /// calls cbDBVer.BeginUpdate, which the EndUpdate at the end of this method closes, so the
        /// two must stay paired.
        /// </summary>
        private void InitOSVersCbsFromDbType(string pstrType)
        {
            cbTypeOS.BeginUpdate();
            cbTypeOS.Items.Clear();
            cbTypeOS.Items.AddRange(new ComboItemLabel[] { new ComboItemLabel(ConfigCST.CST_WIN64, "Microsoft Windows x64"),
                                                           new ComboItemLabel(ConfigCST.CST_UNIX, "Linux / Unix") 
                                                          });
            cbTypeOS.Enabled = true;
            cbTypeOS.SelectedIndex = 0;
            if (_runtimeComponent.GetStringValue("component.runtime.platform") == "UNIX")
            {
                PreselectCbTypeOS("UNIX");
            }
            cbTypeOS.EndUpdate();

            // Compares the exact displayed text. Any unmatched type, including "SQLServer", falls
            // through to InitSqlServer.
            switch (pstrType)
            {
                case "Amazon Aurora PostgreSQL":
                case "POSTGRESQL":
                    InitAuroraPostgreSQL();
                    break;
                
                case "ELASTICPOOLS ON AZURE":
                case "ElasticPools on Azure":
                case "AZUREPOOL":
                    InitElasticPoolsOnAzure();
                    break;
                
                case "ORACLE":
                    InitOracle();
                    break;
                
                default:
                    InitSqlServer();
                    break;
            }

            // Inside this guard the ternary always picks Count - 1, so the last and newest version
            // is preselected, e.g. "19c" for Oracle and "MS SQL Server 2025" for SQL Server.
            if (cbDBVer.Items?.Count > 0)
            {
                cbDBVer.SelectedIndex = (cbDBVer.Items?.Count == 0) ? 0 : (cbDBVer.Items.Count - 1);
            }

            cbDBVer.EndUpdate();
        }

        /// <summary>
        /// Oracle offers four selectable versions and needs the DBMS install path and the database
        /// files path. The ODBC tools panel stays visible but disabled, and the ElasticPool panel
        /// is hidden.
        /// </summary>
        private void InitOracle()
        {
            cbDBVer.BeginUpdate();
            cbDBVer.Items.Clear();
            cbDBVer.Items.AddRange(new[] { new ComboItemLabel("11g", "11gR2"),
                                           new ComboItemLabel("12c", "12cR1"),
                                           new ComboItemLabel("12cR2", "12cR2"),
                                           new ComboItemLabel("19c", "19c")
                                           });
            cbDBVer.Enabled = true;

            panelDbmsInstallPath.Enabled = true;
            panelDbmsInstallPath.Visible = true;
            panelODBCTools.Enabled = false;
            panelDatabaseFilePath.Enabled = true;
            panelDatabaseFilePath.Refresh();

            panelElasticPoolName.Enabled = false;
            panelElasticPoolName.Visible = false;
            panelElasticPoolName.Refresh();
        }

        /// <summary>
        /// Offers a single fixed version with the combo disabled. The ElasticPool panel at y=111
        /// overlaps the install-path panel at y=112, so the install-path panel is hidden while the
        /// pool panel is shown.
        /// </summary>
        private void InitElasticPoolsOnAzure()
        {
            cbDBVer.BeginUpdate();
            cbDBVer.Items.Clear();
            cbDBVer.Items.AddRange(new[] { new ComboItemLabel("12", "AZUREPOOL") });
            cbDBVer.Enabled = false;

            panelDbmsInstallPath.Enabled = false;
            panelDbmsInstallPath.Visible = false;
            panelODBCTools.Enabled = true;
            labelTools.Text = _txtHelper.GetText("lbODBCToolsPath");

            panelDatabaseFilePath.Enabled = false;
            panelDatabaseFilePath.Refresh();

            panelElasticPoolName.Enabled = true;
            panelElasticPoolName.Visible = true;
            panelElasticPoolName.Refresh();
        }

        /// <summary>
        /// Rebuilds the platform list once more and selects index 0 without the UNIX preselection,
        /// so Aurora always starts on Windows x64. Its tools label text differs from the SQL Server
        /// one.
        /// </summary>
        private void InitAuroraPostgreSQL()
        {
            cbTypeOS.BeginUpdate();
            cbTypeOS.Items.Clear();
            cbTypeOS.Items.AddRange(new ComboItemLabel[] { new ComboItemLabel(ConfigCST.CST_WIN64, "Microsoft Windows x64"),
                                                           new ComboItemLabel(ConfigCST.CST_UNIX, "Linux / Unix") 
                                                          });
            cbTypeOS.Enabled = true;
            cbTypeOS.SelectedIndex = 0;
            cbTypeOS.EndUpdate();

            cbDBVer.BeginUpdate();
            cbDBVer.Items.Clear();
            cbDBVer.Items.AddRange(new[] { new ComboItemLabel("17", "Aurora PostgreSQL 17") });
            cbDBVer.Enabled = false;

            labelTools.Text = _txtHelper.GetText("lbODBCToolsAuroraPsqlPath");

            panelDbmsInstallPath.Enabled = false;
            panelDbmsInstallPath.Visible = false;
            panelODBCTools.Enabled = true;

            panelDatabaseFilePath.Enabled = false;
            panelDatabaseFilePath.Refresh();

            panelElasticPoolName.Enabled = false;
            panelElasticPoolName.Visible = false;
            panelElasticPoolName.Refresh();
        }

        /// <summary>
        /// When the runtime major is above that of Runtime91, the install-path panel is only
        /// disabled and keeps the visibility set by the previously chosen type. A null
        /// runtimeVersion takes the else branch.
        /// </summary>
        private void InitSqlServer()
        {
            if (runtimeVersion?.Major > SolutionHelper.Runtime91.Major)
            {
                panelDbmsInstallPath.Enabled = false;
            }
            else
            {
                panelDbmsInstallPath.Enabled = true;
                panelDbmsInstallPath.Visible = true;
            }

            cbDBVer.BeginUpdate();
            cbDBVer.Items.Clear();
            cbDBVer.Items.AddRange(new[] { new ComboItemLabel("2014", "MS SQL Server 2014"),
                                           new ComboItemLabel("2016", "MS SQL Server 2016"),
                                           new ComboItemLabel("2017", "MS SQL Server 2017"),
                                           new ComboItemLabel("2019", "MS SQL Server 2019"),
                                           new ComboItemLabel("2022", "MS SQL Server 2022"),
                                           new ComboItemLabel("2025", "MS SQL Server 2025")
                                           });
            cbDBVer.Enabled = true;

            panelODBCTools.Enabled = true;
            // Restores the SQL Server label text, because InitAuroraPostgreSQL replaces it.
            labelTools.Text = _txtHelper.GetText("lbODBCToolsPath");

            panelDatabaseFilePath.Enabled = true;
            panelElasticPoolName.Enabled = false;
            panelElasticPoolName.Visible = false;
        }

        
        /// <summary>
        /// Passes the displayed text, which is the string that InitOSVersCbsFromDbType switches on.
        /// </summary>
        private void CbTypeDBSelectedIndexChanged(object sender, System.EventArgs e)
        {
            InitOSVersCbsFromDbType(cbTypeDB.Text);
        }

        /// <summary>
        /// Does nothing unless a version is selected and the application component has a server
        /// name. A found path fills the tools box and clears the error box. A miss or an exception
        /// is reported in the error box, and the exception is also traced.
        /// </summary>
        private void FindODBCToolsPath_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var path   = string.Empty;
            var tool = string.Empty; // for error message

            if (!string.IsNullOrEmpty(this.CbDBVer) && !string.IsNullOrEmpty(_applicationComponent.ServerName))
            {
                try
                {
                    // Oracle reaches the default branch, so no lookup is made and path stays
                    // empty.
                    switch (cbTypeDB.Text)
                    {
                        case "SQLSERVER":
                        case "SQLServer":
                        case "AZUREPOOL":
                        case "ELASTICPOOLS ON AZURE":
                        case "ElasticPools on Azure":
                            path = TryFindODBCToolsSQLServer(_applicationComponent.ServerName);
                            tool = "sqlcmd";
                            break;

                        case "Amazon Aurora PostgreSQL":
                        case "POSTGRESQL":
                            path = TryFindODBCToolsAuroraPostGreSQL(_applicationComponent.ServerName);
                            tool = "psql";
                            break;

                        default:
                            path = string.Empty;
                            break;
                    }

                    if (!string.IsNullOrEmpty(path))
                    {
                        tbODBCTools.Text = path;
                        tbErrorMessage.Text = ""; // reset error message
                    }
                    else
                    {
                        tbErrorMessage.Text = $"'{tool}' has not been found on server '{_applicationComponent.ServerName}'.";
                    }
                }
                catch (System.Exception ex)
                {
                    _traceHelper.Error(ex.Message);
                    tbErrorMessage.Text = ex.Message;
                }
            }
        }

        /// <summary>
        /// Opens a client for the server and returns the first SQL Server tools directory found, or
        /// null when the list is null or empty.
        /// </summary>
        private string TryFindODBCToolsSQLServer(string serverName)
        {
            var client    = _solutionCtrl.GetClientSadFsq(serverName);  
            var lstTools = _solutionCtrl.GetODBCToolsDirectory(client);
            if(lstTools == null)
            {
                return null;
            }
            var path     = lstTools.FirstOrDefault();
            return path;
        }

        /// <summary>
        /// Same lookup as TryFindODBCToolsSQLServer but queries the Aurora psql tools directories.
        /// </summary>
        private string TryFindODBCToolsAuroraPostGreSQL(string serverName)
        {
            var client   = _solutionCtrl.GetClientSadFsq(serverName);
            var lstTools = _solutionCtrl.GetODBCToolsAuroraPsqlDirectory(client);
            if (lstTools == null)
            {
                return null;
            }
            var path     = lstTools.FirstOrDefault();
            return path;
        }

        /// <summary>
        /// Picks the help text by database type on focus. SQL Server and Oracle share the default
        /// text.
        /// </summary>
        private void TbServer_Enter(object sender, System.EventArgs e)
        {
            switch (cbTypeDB.Text)
            {
                case "ELASTICPOOLS ON AZURE":
                case "ElasticPools on Azure":
                case "AZUREPOOL":
                    ShowTooltip(_txtHelper.GetText("tbElasticPoolServerName_tooltip"));
                    break;

                case "Amazon Aurora PostgreSQL":
                case "POSTGRESQL":
                    ShowTooltip(_txtHelper.GetText("tbDatabasePostgreSQL_tooltip"));
                    break;

                default:
                    ShowTooltip(_txtHelper.GetText("tbDatabaseServer_tooltip"));
                    break;
            }
        }

        private void SGBD_Enter(object sender, System.EventArgs e)
        {
            ShowTooltip(_txtHelper.GetText("tbDbmsInstallationPath_tooltip"));
        }

        /// <summary>
        /// SQL Server and ElasticPools share one text with the default branch, and Aurora has its
        /// own.
        /// </summary>
        private void TbODBCTools_Enter(object sender, System.EventArgs e)
        {
            switch (cbTypeDB.Text)
            {
                case "SQLSERVER":
                case "SQLServer":
                case "AZUREPOOL":
                case "ELASTICPOOLS ON AZURE":
                case "ElasticPools on Azure":
                    ShowTooltip(_txtHelper.GetText("tbDatabaseOdbcTools_tooltip"));
                    break;

                case "Amazon Aurora PostgreSQL":
                case "POSTGRESQL":
                    ShowTooltip(_txtHelper.GetText("tbDatabaseOdbcToolsAuroraPsql_tooltip"));
                    break;

                default:
                    ShowTooltip(_txtHelper.GetText("tbDatabaseOdbcTools_tooltip"));
                    break;
            }
        }

        private void TbDatabase_Enter(object sender, System.EventArgs e)
        {
            ShowTooltip(_txtHelper.GetText("tbDatabase_tooltip"));
        }

        private void TbElasticPoolName_Enter(object sender, System.EventArgs e)
        {
            ShowTooltip(_txtHelper.GetText("tbElasticPoolName_tooltip"));
        }

        #endregion

        #region Utilities
        /// <summary>
        /// Shows the trimmed message on the Info background, or clears it and reverts to Control
        /// when the message is null or empty. The test uses the untrimmed message, so a
        /// whitespace-only message gives an empty box with the Info background.
        /// </summary>
        private void ShowTooltip(string message)
        {
            tbUserMessage.Text = message?.Trim();
            if (!string.IsNullOrEmpty(message))
            {
                tbUserMessage.BackColor = System.Drawing.SystemColors.Info;
            }
            else
            {
                tbUserMessage.BackColor = System.Drawing.SystemColors.Control;
            }
            tbUserMessage.Refresh();
        }

        /// <summary>
        /// Warns when an install path starting with "/" is typed while a Windows platform is
        /// selected. The warning is cleared only if the error box still holds exactly this text, so
        /// other errors, e.g. from the Find link, are kept. Changing the platform alone does not
        /// re-run this check.
        /// </summary>
        private void TbSGBD_TextChanged(object sender, System.EventArgs e)
        {
            var dbmsPath = tbSGBD.Text?.Trim();

            if (!string.IsNullOrEmpty(dbmsPath) && dbmsPath.StartsWith("/") && cbTypeOS.Text.StartsWith("Microsoft", System.StringComparison.InvariantCultureIgnoreCase))
            {
                tbErrorMessage.Text = $"Are you sure your platform is Microsoft Windows and not Linux ?";
            }
            else if (tbErrorMessage.Text == "Are you sure your platform is Microsoft Windows and not Linux ?")
            {
                tbErrorMessage.Text = string.Empty;
            }
            return;
        }

        #endregion
        #endregion
    }
}
