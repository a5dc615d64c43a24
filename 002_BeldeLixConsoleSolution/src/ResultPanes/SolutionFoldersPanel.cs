/*
 * Hosts the folders screen of a solution. Load checks that the application, database and default
 * runtime components are active and stores that runtime. Launch reads the folder list XML into
 * _xmlDoc, gives it to the folder list control, warns about folder versions and starts a
 * background check that each folder holds its database-specific out file. The import, remote
 * import, copy, export and password handlers each need a loaded _xmlDoc and active components,
 * collect options in a dialog and turn them into positional parameter lists for
 * ApplicationConfigurator or FolderConfigurator. They run those in an AdxFrmProgress dialog, copy
 * its trace and refresh the solution, while warnings go to an info strip that starts hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Data;
using System.Threading;

using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.CommonControls;
using BeldeLix.Console.Configuration;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Help;
using BeldeLix.Console.Solution.Forms;
using BeldeLix.Console.Solution.Forms.Components;
using BeldeLix.Console.Solution.Configurators;
using BeldeLix.Console.AdxComponents;


namespace BeldeLix.Console.Solution.ResultPanes
{
  /// <summary>
  /// Panel managing the folders of a solution.
  /// </summary>
  public class SolutionFoldersPanel : SolutionPanelBase
  {
    /// <summary>
    /// Runtime component used by the checks and the action handlers, set in Load from the base
    /// class default runtime. The handlers read its Status without a null test, so Load must have
    /// run and stored a runtime before any of them fires.
    /// </summary>
    private IAdxComponent SelectedRuntime { get; set; }

    private System.Xml.XmlDocument _xmlDoc;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Info strip docked at the top of the main panel and hidden at design time. Warnings are
    /// appended with AddMessage and the strip is then made visible. Load clears its messages with
    /// NoMessages.
    /// </summary>
    private BeldeLix.Console.CommonControls.AdxToolTip panInfo;
    private System.Windows.Forms.PictureBox icoClose8;
    private System.Windows.Forms.PictureBox icoInfo32;
    /// <summary>
    /// Top-docked splitter, hidden at design time and made visible together with panInfo whenever a
    /// warning is added.
    /// </summary>
    private System.Windows.Forms.Splitter splitter2;
    /// <summary>
    /// Folder list control that fills the rest of the main panel. It receives the XML in Launch and
    /// gives the handlers the selected folder and its history folder.
    /// </summary>
    private BeldeLix.Console.Solution.Forms.Components.WizardFrameFoldList wizard1;


    #region Constructor execution 
    /// <summary>
    /// After the designer layout is built, the header label gets the tbcFolders text and the header
    /// picture gets the 32-pixel folders icon converted to a bitmap.
    /// </summary>
    public SolutionFoldersPanel(ModuleSolution pmodSolution, BeldeLix.Console.AdxComponents.IAdxSolution padxSol, BeldeLix.Console.Resources.Configuration.Config pConfig) :
      base(pmodSolution, padxSol, pConfig)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      this.labelMainTitle.Text   = _txtHelper.GetText("tbcFolders");
      this.icoSol.Image          = ((Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "folders32.ico", this._cfgConfig)).ToBitmap();
    }
    #endregion

    #region InitializeComponent
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.panInfo = new BeldeLix.Console.CommonControls.AdxToolTip();
      this.icoClose8 = new System.Windows.Forms.PictureBox();
      this.icoInfo32 = new System.Windows.Forms.PictureBox();
      this.wizard1 = new BeldeLix.Console.Solution.Forms.Components.WizardFrameFoldList();
      this.splitter2 = new System.Windows.Forms.Splitter();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.icoSol)).BeginInit();
      this.panelMain.SuspendLayout();
      this.panInfo.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.icoClose8)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.icoInfo32)).BeginInit();
      this.SuspendLayout();
      // 
      // panelMain
      // 
      this.panelMain.AutoScroll = true;
      this.panelMain.Controls.Add(this.splitter2);
      this.panelMain.Controls.Add(this.wizard1);
      this.panelMain.Controls.Add(this.panInfo);
      // 
      // panInfo
      // 
      this.panInfo.BackColor = System.Drawing.SystemColors.Info;
      this.panInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panInfo.Controls.Add(this.icoClose8);
      this.panInfo.Controls.Add(this.icoInfo32);
      this.panInfo.Dock = System.Windows.Forms.DockStyle.Top;
      this.panInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.panInfo.Location = new System.Drawing.Point(3, 3);
      this.panInfo.Name = "panInfo";
      this.panInfo.Size = new System.Drawing.Size(574, 40);
      this.panInfo.TabIndex = 1;
      this.panInfo.Visible = false;
      // 
      // icoClose8
      // 
      this.icoClose8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.icoClose8.Location = new System.Drawing.Point(554, 4);
      this.icoClose8.Name = "icoClose8";
      this.icoClose8.Size = new System.Drawing.Size(12, 12);
      this.icoClose8.TabIndex = 1;
      this.icoClose8.TabStop = false;
      // 
      // icoInfo32
      // 
      this.icoInfo32.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
      this.icoInfo32.Location = new System.Drawing.Point(8, 12);
      this.icoInfo32.Name = "icoInfo32";
      this.icoInfo32.Size = new System.Drawing.Size(32, 8);
      this.icoInfo32.TabIndex = 0;
      this.icoInfo32.TabStop = false;
      //
      // wizard1
      //
      this.wizard1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.wizard1.Location = new System.Drawing.Point(3, 43);
      this.wizard1.Name = "wizard1";
      this.wizard1.Size = new System.Drawing.Size(574, 386);
      this.wizard1.TabIndex = 0;
      // 
      // splitter2
      // 
      this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
      this.splitter2.Location = new System.Drawing.Point(3, 425);
      this.splitter2.Name = "splitter2";
      this.splitter2.Size = new System.Drawing.Size(574, 4);
      this.splitter2.TabIndex = 11;
      this.splitter2.TabStop = false;
      this.splitter2.Visible = false;
      // 
      // SolutionFoldersPanel
      // 
      this.Name = "SolutionFoldersPanel";
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.icoSol)).EndInit();
      this.panelMain.ResumeLayout(false);
      this.panInfo.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.icoClose8)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.icoInfo32)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    #region method Launch
    /// <summary>
    /// Launch specific panel
    /// </summary>
    public override void Launch()
    {
      // _xmlDoc is filled first because the list control, the version check and the background
      // folder check all read it.
      _xmlDoc = _solutionCtrl.LoadFoldersListFromAdxAdmin(this._adxSolution, this._cfgConfig);
      // The list control gets the same document, so the folders it shows are the ones whose IDs
      // are checked later.
      wizard1.LoadFolderList(_xmlDoc);
      // Runs on the calling thread, so any version warning is already in panInfo before the
      // background check starts.
      CheckFoldersVersionAndWarn();     
      // The out-file check connects to the server and may query up to ten folders, so it runs on a
      // separate thread and Launch returns without waiting. The thread is not stored or joined.
      Thread temp = new Thread(new ThreadStart(this.CheckFoldersOdbc));
      temp.Start();
    }

    /// <summary>
    /// Méthode permettant de vérifier la version des dossiers disponibles dans adxadm_base.(res) et adxadm_file
    /// A partir de la version 115 on utilise la version du xml infofolders stocké dans la resources
    /// Avant, c'est sur la taille du fichier trt_admin qu'on vérifie la version
    /// </summary>
    private void CheckFoldersVersionAndWarn()
    {
      // CheckFoldersVersion gives back null or an empty string when there is nothing to report,
      // and any other text is shown as a warning.
      string message = _solutionCtrl.CheckFoldersVersion(_xmlDoc);
      if (!string.IsNullOrEmpty(message))
      {
        // The message is added at the warning level and then the splitter and the strip are made
        // visible.
        panInfo.AddMessage(AdxToolTip.CST_NWARN, message);
        UIHelper.UpdateVisible(splitter2, true);
        UIHelper.UpdateVisible(panInfo, true);
      }
    }

    /// <summary>
    /// Méthode permettant de vérifier chaque dossier de la solution a une bonne version de dossier, elle va vérifier si le fichier trt_admin est bien présent
    /// Chaque base de données à un dossier différent avec un out file spécifique
    /// Windows : adxora, adxodbc, adxpgs
    /// Linux : adxora, adxodbc
    /// Si le fichier est absent Warn l'utilisateur pour le(s) dossier(s) concernés 
    /// </summary>
    private void CheckFoldersOdbc()
    {
      // Reads the stored runtime once. With a null runtime SolutionHelper is still built with a
      // null XML, but the test below then skips the check.
      var process = SelectedRuntime;
      System.Version version = new SolutionHelper(_adxSolution, process?.ToXml(), this._cfgConfig).GetRuntimeVersion();
      // The check runs only for a runtime whose major version is between 91 and 130 inclusive. A
      // major version of 93 goes on, while 90 or 131 is skipped. A missing runtime or an unknown
      // version is skipped too, and only a trace line is left.
      if(process == null || version == null || version.Major < 91 || version.Major > 130)
      {
        TraceHelper.Info($"Check folders adxora/adxodbc/adxpgs skipped: runtime {version}");
        return;
      }

      this.TraceHelper.Info($"Checking folders adxora/adxodbc/adxpgs. Runtime {version}");
      // Folder IDs come from _xmlDoc, so the count below matches the folders the list control
      // shows.
      List<string> folders = GetFoldersList();
      int maxFolders = 10;
      // With more than ten folders the whole check is skipped, not just part of it. For eleven
      // folders the comma-joined list is traced and the method returns without connecting to the
      // server.
      if(folders.Count > maxFolders)
      {
        this.TraceHelper.Info($"Checking folders adxora/adxodbc/adxpgs skipped : too many folders ({string.Join(",", folders)}). Runtime {version}");
        return;
      }

      // Connects to the server named by the application component. Any response other than the OK
      // constant is traced as an error and ends the check, so no folder is reported missing when
      // the server cannot be reached.
      IServer server = ServerProvider.GetServer(this._adxSolution.ComponentApplication.ServerName, this._cfgConfig);
      ISadFsq sadClient = ClientBuilder.NewSadfsq(server, this._cfgConfig);
      string? respondNok = sadClient.Connect();
      if(respondNok != AdxServer.CST_RESPONSE_OK)
      {
        this.TraceHelper.Error($"Cannot connect to {_adxSolution.ComponentApplication.ServerName} : {respondNok}  (CheckFoldersOdbc())");
        return;
      }

      // CheckFolder appends one line per missing file to message through the ref parameter. Its
      // return value is overwritten on each pass, and only message decides the outcome.
      string message = "";
      foreach(var folder in folders)
      {
        respondNok = CheckFolder(sadClient, ref message, folder);
      }
      // A non-empty message becomes a visible warning. An empty one becomes a single OK trace line
      // naming the runtime and every checked folder.
      message = CheckFolderShowFriendlyMessage(process, version, folders, message);
    }

    /// <summary>
    /// Récupère la liste des dossiers de la solution 
    /// </summary>
    /// <returns>Liste des dossiers de la solution</returns>
    private List<string> GetFoldersList()
    {
      // Because of the null-conditional, a panel whose XML is not loaded yields an empty list
      // instead of throwing. SelectNodes returns the FOLDER elements in document order.
      XmlNodeList nodeFolders = this._xmlDoc?.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER");
      List<string> folders = new List<string>();
      if(nodeFolders != null && nodeFolders.Count > 0)
      {
        foreach(XmlNode nodeFolder in nodeFolders)
        {
          // Folders with no ID attribute, or an empty one, are skipped. Duplicate IDs in the XML
          // would be kept as they are.
          var folderId = nodeFolder.Attributes["ID"]?.InnerText;
          if(!string.IsNullOrEmpty(folderId))
          { 
            folders.Add(folderId);
          }
        }
      }
      return folders;
    }

    /// <summary>
    /// Affiche le message d'information par dossier 
    /// </summary>
    /// <returns>Message contenant les dossiers où le fichier trt_admin est absent</returns>
    private string CheckFolderShowFriendlyMessage(IAdxComponent processFromRuntime, Version runtimeVersion, List<string> folders, string message) 
    {
      // Only a non-empty message is reported. It gets a fixed explanation appended, naming the
      // folder password change as the way to regenerate the file, and is then traced as an error
      // and shown in the info strip.
      if(!string.IsNullOrEmpty(message))
      {
        message += Config.LocalPlatformBr + "This file is necessary to secure the folder’s access. You can regenerate this file using the feature 'Change folder password'" + Config.LocalPlatformBr;
        this.TraceHelper.Error(message);
        panInfo.AddMessage(AdxToolTip.CST_NWARN, message);
        UIHelper.UpdateVisible(splitter2, true);
        UIHelper.UpdateVisible(panInfo, true);
      }
      else
      {
        this.TraceHelper.Info($"Folders adxora/adxodbc/adxpgs checked: OK. Runtime {processFromRuntime?.Name} {runtimeVersion}. Folders {string.Join(",", folders)}");
      }
      // Returns the message with that explanation added, or the unchanged empty string when every
      // file was found.
      return message;
    }

    /// <summary>
    /// Vérifie si le fichier trt_admin est présent dans le dossier envoyé en paramètres 
    /// </summary>
    /// <returns>Vide si tout s'est bien passé sinon le nom du dossier</returns>
    private string CheckFolder(ISadFsq sadClient, ref string message, string folder)
    {
      // The file name depends only on the database component type. ORACLE maps to adxora,
      // AZUREPOOL and SQLSERVER to adxodbc, and POSTGRESQL to adxpgs. The match is case-sensitive,
      // so any other spelling falls to the default branch, which traces an error and leaves
      // outFile null.
      string outFile = null;
      //Windows : adxora, adxodbc, adxpgs
      //Linux : adxora, adxodbc
      switch(this._adxSolution.ComponentDatabase.Type)
      {
        case "ORACLE":
        outFile = "adxora";
        break;
        case "AZUREPOOL":
        case "SQLSERVER":
        outFile = "adxodbc";
        break;
        case "POSTGRESQL":
        outFile = "adxpgs";
        break;
        default:
        this.TraceHelper.Error("Unknown database type  " + _adxSolution.ComponentDatabase.Type + ". (LibAdm.CheckFolder)");
        break;
      }
      // An unknown type skips the server query and reports OK, so it never adds to the message.
      if (!string.IsNullOrEmpty(outFile))
      {
        // The path is built with the server's own separator. Application path /opt/app/folders,
        // separator /, folder SEED and type SQLSERVER give /opt/app/folders/SEED/adxodbc.
        string filePath = _adxSolution.ComponentApplication.Path + sadClient.PfSeparator + folder + sadClient.PfSeparator + outFile;

        // Any response other than the OK constant counts as missing. Each error line ends with the
        // platform line break, so several folders stack one per line in the warning.
        string respondNok = sadClient.IsFileExist(filePath);
        if(respondNok != AdxServer.CST_RESPONSE_OK)
        {
          string err = "File '" + $"{filePath}" + "' doesn't seem to exist in folder " + folder + ". " + Config.LocalPlatformBr;
          this.TraceHelper.Error(err);
          message += err;
        }
        // Returns the raw server response for the checked path.
        return respondNok;
      }
      return AdxServer.CST_RESPONSE_OK;
    }

    #endregion

    #region method Load
    /// <summary>
    /// Chargement du panel
    /// </summary>
    /// <returns>un booléen pour signifier le succès ou non</returns>
    public override bool Load()
    {
      // Load resets the panel for a fresh display. Dropping the document makes the handlers refuse
      // to act until Launch reloads it, and earlier warnings are removed from the strip.
      _xmlDoc = null;
      panInfo.NoMessages();
      // The list control gets the solution controller and configuration before Launch passes it
      // any XML.
      wizard1.SetConfig(this._solutionCtrl, this._cfgConfig);

      // Fixer les boutons & menus
      SetActionToolBar(new ToolStripItem[0], _actionToolBar);
      // Stores the runtime that every later check and handler relies on.
      this.SelectedRuntime = base.GetDefaultRuntime();

      // All three components must be ACTIVE. Otherwise an error box is shown and false is returned
      // to signal that the panel did not load. The runtime Status is read directly, so
      // GetDefaultRuntime must return an object here.
      if(_adxSolution.ComponentApplication.Status != CAdxComponentStatus.ACTIVE ||
        _adxSolution.ComponentDatabase.Status != CAdxComponentStatus.ACTIVE ||
        this.SelectedRuntime.Status != CAdxComponentStatus.ACTIVE)
      {
        System.Windows.Forms.MessageBox.Show(_txtHelper.GetText("msgSolutionNeedConfig"), _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      return true;
    }
    #endregion

    #region ConstructActionMenu
    /// <summary>
    /// Construction du menu Action
    /// </summary>
    protected override void ConstructActionMenu()
    {
      // Each entry takes a localized label and a 16-pixel icon from resources, and its Clicked
      // event is wired to the same handler as the matching toolbar button.
      CMenuEntry ImportMenu = new CMenuEntry(
        _txtHelper.GetText("btnImport"),
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "importfld16.ico", _cfgConfig));
      ImportMenu.Clicked += new EventHandler(this.BtImportFolder_Click);

      CMenuEntry ExportMenu = new CMenuEntry(
        _txtHelper.GetText("btnExportFld"),
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "exportfld16.ico", _cfgConfig));
      ExportMenu.Clicked += new EventHandler(this.BtExport_Click);

      CMenuEntry CopyMenu = new CMenuEntry(
        _txtHelper.GetText("btnDupliFld"),
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "folders32.ico", _cfgConfig));
      CopyMenu.Clicked += new EventHandler(this.BtCopyFolder_Click);

      CMenuEntry RemoteImportMenu = new CMenuEntry(
        _txtHelper.GetText("btnImpDistFld"),
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "pub16.ico", _cfgConfig));
      RemoteImportMenu.Clicked += new System.EventHandler(this.BtImportRemoteFolder_Click);

      CMenuEntry pwdMenu = new CMenuEntry(
        _txtHelper.GetText("btnPassFld"),
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "fldpass16.ico", _cfgConfig));
      pwdMenu.Clicked += new EventHandler(this.BtPwd_Click);

      // An entry with Separator set draws a divider between the folder actions and the refresh and
      // help entries.
      CMenuEntry separator1 = new CMenuEntry();
      separator1.Separator = true;

      // Help and Refresh get their handler through the constructor instead of subscribing to
      // Clicked.
      CMenuEntry HelpMenu = new CMenuEntry(
        _txtHelper.GetText("btnHelp"),
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "help16.ico", _cfgConfig),
        new EventHandler(this.HelpSolution));

      CMenuEntry RefreshMenu = new CMenuEntry(
        _txtHelper.GetText("btnRefresh"),
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "refresh16.ico", _cfgConfig),
        new EventHandler(this.Refresh_ButtonClick));

      // Only the entries in this array are placed in the Action menu, in this order.
      _actionMenu = new IMenuEntry[] { ImportMenu, RemoteImportMenu, separator1, RefreshMenu, HelpMenu };            
    }
    #endregion

    #region ContructActionToolBar
    /// <summary>
    /// Builds the toolbar buttons, each with a localized tooltip and caption and, except for the
    /// folder check, a 16-pixel icon.
    /// </summary>
    protected override void ContructActionToolBar()
    {
      CToolBarButton ImportButton = new CToolBarButton(
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "importfld16.ico", _cfgConfig));
      ImportButton.ToolTipText = _txtHelper.GetText("lblImportFld");
      ImportButton.Text = _txtHelper.GetText("btnImportFld");
      ImportButton.Clicked += new EventHandler(this.BtImportFolder_Click);

      CToolBarButton ExportButton = new CToolBarButton(
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "exportfld16.ico", _cfgConfig));
      ExportButton.ToolTipText = _txtHelper.GetText("lblExportFld");
      ExportButton.Text = _txtHelper.GetText("btnExportFld");
      ExportButton.Clicked += new EventHandler(this.BtExport_Click);

      CToolBarButton CopyButton = new CToolBarButton(
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "folders32.ico", _cfgConfig));
      CopyButton.ToolTipText = _txtHelper.GetText("lblDupliFld");
      CopyButton.Text = _txtHelper.GetText("btnDupliFld");
      CopyButton.Clicked += new EventHandler(this.BtCopyFolder_Click);

      CToolBarButton RemoteImportButton = new CToolBarButton((Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "pub16.ico", _cfgConfig));
      RemoteImportButton.ToolTipText = _txtHelper.GetText("lblImpWFld");
      RemoteImportButton.Text = _txtHelper.GetText("btnImpDistFld");
      RemoteImportButton.Clicked += new System.EventHandler(this.BtImportRemoteFolder_Click);

      CToolBarButton Separator1Button = new CToolBarButton();
      // The separator button is created with both Separator and Visible set to true.
      Separator1Button.Separator = Separator1Button.Visible = true;

      CToolBarButton pwdButton = new CToolBarButton(
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "fldpass16.ico", _cfgConfig));
      pwdButton.ToolTipText = _txtHelper.GetText("lblPassFld");
      pwdButton.Text = _txtHelper.GetText("btnPassFld");
      pwdButton.Clicked += new EventHandler(BtPwd_Click);

      // The folder check button has no icon and gets its handler through the constructor.
      CToolBarButton checkFolderButton = new CToolBarButton(null, new EventHandler(BtCheckFolder_Click));
      checkFolderButton.ToolTipText = _txtHelper.GetText("lblCheckFolderPassword");
      checkFolderButton.Text = _txtHelper.GetText("lblCheckPassword");

      CToolBarButton RefreshButton = new CToolBarButton(
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "refresh16.ico", _cfgConfig), new EventHandler(this.Refresh_ButtonClick));
      RefreshButton.Text = _txtHelper.GetText("btnRefresh");
      RefreshButton.ToolTipText = _txtHelper.GetText("tipRefreshScreen");

      CToolBarButton HelpButton = new CToolBarButton(
        (Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "help16.ico", this._cfgConfig), new EventHandler(this.HelpSolution));
      HelpButton.Text = _txtHelper.GetText("btnHelp");
      HelpButton.ToolTipText = _txtHelper.GetText("tipHelp");

      // Toolbar order is the four folder actions, a separator, password and folder check, a
      // separator, then refresh and help. Separator1Button is the same object in both separator
      // slots.
      _actionToolBar = new CToolBarButton[]
      {ImportButton, ExportButton, CopyButton, RemoteImportButton, Separator1Button,
        pwdButton, checkFolderButton, Separator1Button, RefreshButton, HelpButton };
    }
    #endregion

    #region GetScreenType
    /// <summary>
    /// Identifies this panel to the base class as the folders screen.
    /// </summary>
    protected override SolutionScreenType ScreenType
      {
        get { return SolutionScreenType.FOLDERS; } 
      }
    #endregion

    #region BtImportFolder_Click
    /// <summary>
    /// Import handler. It needs the folder XML and three active components, shows the import
    /// dialog, and warns when the target folder already exists with connected users. It then runs
    /// one or two configurators and refreshes the solution.
    /// </summary>
    protected void BtImportFolder_Click(object sender, System.EventArgs e)
    {      
      // With no folder XML the error text is formatted with the application path and server name.
      // The null-conditional gives empty placeholders when there is no application component.
      if(_xmlDoc == null)
      {
        MessageBox.Show(
          string.Format(
            _txtHelper.GetText("errLoadFolders"),
            _adxSolution.ComponentApplication?.Path,
            _adxSolution.ComponentApplication?.ServerName),
          _txtHelper.GetText("msgLoadFolders"),
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
        return;
      }

      if(_adxSolution.ComponentApplication.Status == CAdxComponentStatus.ACTIVE &&
        _adxSolution.ComponentDatabase.Status == CAdxComponentStatus.ACTIVE &&
        this.SelectedRuntime.Status == CAdxComponentStatus.ACTIVE)
      {
        // The dialog is created before the check alert, so the alert can name the folder it
        // proposes for import.
        var frmImport = new Frm_ImportFolder(this._adxSolution, this.SelectedRuntime, this._solutionCtrl, this._scopePane.Console, this._cfgConfig);      

        _solutionScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, this._txtHelper.GetText("msgCheckFolders") + " - " + frmImport.FolderToImport);
        if(frmImport.ShowDialog() == DialogResult.OK)
        {
          // The connected-users question is asked only when the chosen folder ID already exists in
          // the XML. A new folder goes straight to the parameter lists.
          if(_xmlDoc.SelectSingleNode("/INFOFOLDERS/ACTUAL/FOLDER[@ID='" + frmImport.FolderToImport + "']") != null) 
          {

            // Answering No returns at once. The check alert was closed just before the question.
            if (this._solutionCtrl.IsUserConnectedFolder(this._adxSolution, frmImport.FolderToImport))
            {
              this._solutionScopePane.Console.FastDialog.CloseAlert();
              if (MessageBox.Show(this._txtHelper.GetText("lblImportFldName") + " " + frmImport.FolderToImport + Config.LocalPlatformBr + this._txtHelper.GetText("msgUsersStillConnected"),
                this._txtHelper.GetText("tipLstUserConnect"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) == DialogResult.No)
                return;
            }
          }

          // Closes the alert on every path that goes on, whether or not users were found.
          this._solutionScopePane.Console.FastDialog.CloseAlert();

          // Préparation paramètres du configurator 
          List<string> startStringParameter = new List<string>();
          // The first entries are switches. /M comes first when the database is set to manual
          // configuration, then /IMPFLD, then an optional switch for each dialog option. /HISTO is
          // added only when a history folder name was given.
          if(_adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
            startStringParameter.Add("/M");
          startStringParameter.Add("/IMPFLD");
          if(frmImport.BNoData)
            startStringParameter.Add("/NOSVGDATA");
          if (frmImport.DbImport)
            startStringParameter.Add("/USEDBIMP");
          if (frmImport.InitialSizeFromSrf)
            startStringParameter.Add("/ORIGINALSIZESRF");
          if(frmImport.DoNotInitSupervisor)
            startStringParameter.Add("/NOSUPERV");
          if(!string.IsNullOrEmpty(frmImport.HistoryFolderName))
            startStringParameter.Add("/HISTO");
          // From here the entries are positional, so their order must not change. They are the
          // folder, SVG folder, a false literal, data and index sizes, file group, user, password,
          // reference folder and copy folder. Then come the folder again, the history folder name,
          // another false, the history-only flag, the multithread mode and the thread count.
          startStringParameter.Add(frmImport.FolderToImport);
          startStringParameter.Add(frmImport.SvgFolderName);
          startStringParameter.Add(bool.FalseString);
          startStringParameter.Add(frmImport.SizeData);
          startStringParameter.Add(frmImport.SizeIndex);
          startStringParameter.Add(frmImport.UseFilesGroup);
          startStringParameter.Add(frmImport.AdxUser);
          startStringParameter.Add(frmImport.AdxPwd);
          startStringParameter.Add(frmImport.ReferenceFolder);
          startStringParameter.Add(frmImport.StrDosCop);
          startStringParameter.Add(frmImport.FolderToImport);
          startStringParameter.Add(frmImport.HistoryFolderName);
          startStringParameter.Add(bool.FalseString);
          startStringParameter.Add(frmImport.BOnlyHisto.ToString());
          startStringParameter.Add(frmImport.MultiThreadMode.ToString());
          startStringParameter.Add(frmImport.NumberOfThreads.ToString());

          // The runtime chosen in the dialog wins. With none selected, the solution's main runtime
          // is used for both configurators.
          var runtimeProcess = frmImport.GetSelectedRuntime() ?? this._adxSolution.ComponentRuntimeMain;
          IAdxConfigurator folderConfigurator = new ApplicationConfigurator(this._adxSolution,                                     
                                                                            this._adxSolution.ComponentApplication.ToXml(),
                                                                            runtimeProcess.ToXml(),
                                                                            startStringParameter.ToArray(),
                                                                            this._solutionCtrl, this._cfgConfig);

          // Stays null until one of the three branches below picks how many configurators the
          // progress dialog runs.
          AdxFrmProgress pFrmConf = null;
          //Si on a un dossier d'historique on doit cocher la case non initialisation du supervisor et imputations sur le dossier principal
          if(!string.IsNullOrEmpty(frmImport.HistoryFolderName))
          {
            // With a history folder, a second list is built for it. It is marked /VIEW and starts
            // with the history folder name. It leaves out the size-from-SRF, supervisor and /HISTO
            // switches and puts an empty string in the history slot.
            List<string > startStringParameter2 = new List<string>();

            if(_adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
              startStringParameter2.Add("/M");
            startStringParameter2.Add("/IMPFLD");
            if(frmImport.BNoData)
              startStringParameter2.Add("/NOSVGDATA");
            if (frmImport.DbImport)
              startStringParameter2.Add("/USEDBIMP");
            startStringParameter2.Add("/VIEW");
            startStringParameter2.Add(frmImport.HistoryFolderName);
            startStringParameter2.Add(frmImport.SvgFolderName);
            startStringParameter2.Add(bool.FalseString);
            startStringParameter2.Add(frmImport.SizeData);
            startStringParameter2.Add(frmImport.SizeIndex);
            startStringParameter2.Add(frmImport.UseFilesGroup);
            startStringParameter2.Add(frmImport.AdxUser);
            startStringParameter2.Add(frmImport.AdxPwd);
            startStringParameter2.Add(frmImport.ReferenceFolder);
            startStringParameter2.Add(frmImport.StrDosCop);
            startStringParameter2.Add(frmImport.FolderToImport);
            startStringParameter2.Add("");
            startStringParameter2.Add("false");
            startStringParameter2.Add(frmImport.BOnlyHisto.ToString());
            startStringParameter2.Add(frmImport.MultiThreadMode.ToString());
            startStringParameter2.Add(frmImport.NumberOfThreads.ToString());

            IAdxConfigurator folderConfigurator2 = new ApplicationConfigurator(this._adxSolution,                                     
                                                                               this._adxSolution.ComponentApplication.ToXml(),
                                                                               runtimeProcess.ToXml(),
                                                                               startStringParameter2.ToArray(),
                                                                               this._solutionCtrl, this._cfgConfig);
            // A history-only import runs just the second configurator. Otherwise both run in one
            // progress dialog, main folder first.
            if (frmImport.BOnlyHisto)
            {
              pFrmConf = new(folderConfigurator2, this._cfgConfig);
            }
            else
            {
              pFrmConf = new(folderConfigurator, folderConfigurator2, this._cfgConfig);
            }
          }
          else
          {
            // Without a history folder only the main configurator runs.
            pFrmConf = new(folderConfigurator, this._cfgConfig);
          }

          pFrmConf.FormTitle = this._txtHelper.GetText("titImpDossiers");
          pFrmConf.ShowDialog();
          // The progress trace is copied to the panel trace only when that trace is not the global
          // one.
          if(this.TraceHelper != Config.GLOBALTRACE)
              this.TraceHelper.Info(("------------------------------------------------------------------" + Config.LocalPlatformBr) + pFrmConf.StrTrace);

          // Refreshes the solution once the progress dialog closes, whatever its outcome.
          this.RefreshSolution();
        }
      }
      else
      {
        MessageBox.Show(_txtHelper.GetText("msgSolutionNeedConfig"), _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
    #endregion
    
		#region BtCheckFolder_Click
    /// <summary>
    /// Checks one folder from the toolbar. It needs a runtime of major version 91 or later, with no
    /// upper bound unlike the background check, and checks the folder selected in the list.
    /// </summary>
    private void BtCheckFolder_Click(object sender, System.EventArgs e)
	  {
      var process = SelectedRuntime;
      System.Version version = new SolutionHelper(_adxSolution, process?.ToXml(), this._cfgConfig).GetRuntimeVersion();
      if(process == null || version == null || version.Major < 91)
      {
        this.TraceHelper.Info($"Check folders adxora/adxodbc/adxpgs skipped: runtime {version}");
        return;
      }
      // The folder comes from the list selection, read with the argument true as in most other
      // handlers.
      string folder = this.wizard1.GetSelectedFolder(true);

      string message = string.Empty;
      IServer server = ServerProvider.GetServer(this._adxSolution.ComponentApplication.ServerName, this._cfgConfig);
      ISadFsq sadClient = ClientBuilder.NewSadfsq(server, this._cfgConfig);
      string? respondNok = sadClient.Connect();

      // A failed connection is only traced, with no message box, and the method returns.
      if(respondNok != AdxServer.CST_RESPONSE_OK)
      {
        this.TraceHelper.Error($"Cannot connect to {_adxSolution.ComponentApplication.ServerName} : {respondNok}  (CheckFoldersOdbc())");
        return;
      }

      // Runs the same file check as the background pass, for one folder. A missing file is shown
      // in the info strip by the shared message helper.
      respondNok = CheckFolder(sadClient, ref message, folder);
      CheckFolderShowFriendlyMessage(process, version, new List<string>() { folder }, message);

      // The OK box appears only when no file was reported missing, and CheckFolderPassword runs
      // just before it.
      if (string.IsNullOrEmpty(message))
      {
        CheckFolderPassword();
        MessageBox.Show("Folder " + folder + " checked: OK", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
    }

    private void CheckFolderPassword()
    {
    }
    #endregion

    #region BtImportRemoteFolder_Click (Button)
    /// <summary>
    /// Remote import. A folder from another solution, picked in DistantFolderWizard, is copied into
    /// this solution and imported, and if the source has a history folder that is imported as a
    /// view.
    /// </summary>
    protected void BtImportRemoteFolder_Click(object sender, System.EventArgs e)
    {
      if (this._xmlDoc == null)
      {
        MessageBox.Show(
          string.Format(
            _txtHelper.GetText("errLoadFolders"),
            this._adxSolution.ComponentApplication?.Path,
            this._adxSolution.ComponentApplication?.ServerName),
          this._txtHelper.GetText("msgLoadFolders"),
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
        return;
      }

      if (this._adxSolution.ComponentApplication.Status == CAdxComponentStatus.ACTIVE &&
        this._adxSolution.ComponentDatabase.Status == CAdxComponentStatus.ACTIVE &&
        this.SelectedRuntime.Status == CAdxComponentStatus.ACTIVE)
      {
        ApplicationConfigurator folderConfigurator;
        FolderConfigurator copyFolderConfigurator;

        // Instantiation et affichage de la boîte de dialogue du wizard
        DistantFolderWizard wizard = new(this._adxSolution, this._xmlDoc, this._solutionCtrl, this._cfgConfig);
        // On OK the wizard holds the source and destination solutions, the folders and the options
        // used below.
        if (wizard.ShowDialog() == DialogResult.OK)
        {
          // on rentre dans une importation de dossier distant
          this._solutionScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, this._txtHelper.GetText("msgCheckFolders") + " - " + wizard.FolderSrc);
          // Connected users are checked on the source folder of the source solution. The
          // destination folder is checked next, but only if it already exists in this solution's
          // XML. Answering No to either question stops the import.
          if(this._solutionCtrl.IsUserConnectedFolder(wizard.SolAdxSrc, wizard.FolderSrc))
          {
            this._solutionScopePane.Console.FastDialog.CloseAlert();
            if(MessageBox.Show(this._txtHelper.GetText("msgUsersStillConnected"),
              this._txtHelper.GetText("tipLstUserConnect"),
              MessageBoxButtons.YesNo,
              MessageBoxIcon.Warning) == DialogResult.No)
              return;
          }

          this._solutionScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, this._txtHelper.GetText("msgCheckFolders") + " - " + wizard.FolderDest);
          if (this._xmlDoc.SelectSingleNode("/INFOFOLDERS/ACTUAL/FOLDER[@ID='" + wizard.FolderDest + "']") != null)
          {
            if (this._solutionCtrl.IsUserConnectedFolder(this._adxSolution, wizard.FolderDest))
            {
              this._solutionScopePane.Console.FastDialog.CloseAlert();
              if (MessageBox.Show(this._txtHelper.GetText("lblImportFldName") + " " + wizard.FolderDest + Config.LocalPlatformBr + this._txtHelper.GetText("msgUsersStillConnected"),
                this._txtHelper.GetText("tipLstUserConnect"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) == DialogResult.No)
                return;
            }
          }

          this._solutionScopePane.Console.FastDialog.CloseAlert();

          AdxFrmProgress pFrmConf = null;
          ArrayList CopyFolderConfigurator = new ArrayList();

          // Si le SVG n'est pas renseigné, on met le nom du folder source préfixé de SVG pour que le nom change à chaque fois (obligatoire même si la base n'est pas substituée)
          var strSVGFolderGenerated = wizard.FolderSVG;
          // Without an SVG name a random one is made from SVG plus the first five characters of a
          // random integer, so 123456789 gives SVG12345 and each run writes to a different backup
          // folder.
          if(string.IsNullOrEmpty(strSVGFolderGenerated))
          {
            strSVGFolderGenerated = "SVG" + Config.RANDOM_GENERATOR.Next().ToString().Substring(0, 5);
          }

          // Le nom du folder peut dépasser les 10 caractères, il faut alors tronquer
          string strFolderD = wizard.FolderDest;
          // The destination history name is H plus the destination name, cut to ten characters.
          // SEED gives HSEED, and LONGFOLDER1 gives HLONGFOLDE.
          string strHistoFolder2 = "H" + wizard.FolderDest;
          if (strHistoFolder2.Length > 10)
            strHistoFolder2 = strHistoFolder2.Substring(0, 10);

          // Paramétrage de l'action à réaliser, ce folder configurator va permettre l'execution d'un adxadmin /IMPFLD ...
          var process = wizard.GetSelectedRuntime() ?? SelectedRuntime;
          // The copy configurator runs first. It uses the derived history name only when the
          // destination differs from the source and the source has a history folder, and otherwise
          // keeps the source history name. Its runtime is the one chosen in the wizard, or else
          // the panel runtime.
          copyFolderConfigurator = new FolderConfigurator(wizard.SolAdxSrc, wizard.SolAdxDest, process?.ToXml(), 2,
            wizard.UseDBImport, wizard.SVGNodata, false, wizard.FolderSrc, wizard.FolderHistoSrc,
            strFolderD, (strFolderD != wizard.FolderSrc) && (wizard.FolderHistoSrc != null) ? strHistoFolder2 : wizard.FolderHistoSrc, strSVGFolderGenerated, true, wizard.MultiThreadsMode, wizard.MaxThreads, this._cfgConfig);

          CopyFolderConfigurator.Add(copyFolderConfigurator);

          //Préparation des paramètres du configurator
          List<string> startStringParameter = new List<string>();

          // Same layout of switches then positional values as the local import, built from the
          // wizard values. Here the history-only slot is always the literal false.
          if(_adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
            startStringParameter.Add("/M");
          startStringParameter.Add("/IMPFLD");
          if(wizard.SVGNodata)
            startStringParameter.Add("/NOSVGDATA");
          if (wizard.UseDBImport)
            startStringParameter.Add("/USEDBIMP");
          if (wizard.FolderHistoSrc != null && wizard.FolderHistoSrc != "")
            startStringParameter.Add("/HISTO");
          startStringParameter.Add(strFolderD);
          startStringParameter.Add(strSVGFolderGenerated);
          startStringParameter.Add("false");
          startStringParameter.Add(wizard.SizeData);
          startStringParameter.Add(wizard.SizeIndex);
          startStringParameter.Add(wizard.UseSqlFileGroup);
          startStringParameter.Add(wizard.AdxUser);
          startStringParameter.Add(wizard.AdxPwd);
          startStringParameter.Add(wizard.ReferenceFolder);
          startStringParameter.Add(wizard.StrDosCop);
          startStringParameter.Add(strFolderD);
          // Uses the same rule as the copy configurator: the derived name when renaming, the
          // source history name otherwise.
          startStringParameter.Add((strFolderD != wizard.FolderSrc) && (wizard.FolderHistoSrc != null) ? strHistoFolder2 : wizard.FolderHistoSrc);
          startStringParameter.Add("false");
          startStringParameter.Add("false");
          startStringParameter.Add(wizard.MultiThreadsMode.ToString());
          startStringParameter.Add(wizard.MaxThreads.ToString());

          // Création du configurateur spécifique au dossier en fonction des paramètres
          folderConfigurator = new ApplicationConfigurator(this._adxSolution,
                                                           this._adxSolution.ComponentApplication.ToXml(),
                                                           process.ToXml(),
                                                           startStringParameter.ToArray(),
                                                           this._solutionCtrl, this._cfgConfig);

          //Si on a un dossier d'historique on doit cocher la case non initialisation du supervisor et imputations sur le dossier principal
          if(wizard.FolderHistoSrc != null && wizard.FolderHistoSrc != "")
          {
            // Parameters for the history view import: /VIEW, the history name chosen by the same
            // rule, and an empty history slot.
            List<string> startStringParameter2 = new List<string>();

            if(_adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
              startStringParameter2.Add("/M");
            startStringParameter2.Add("/IMPFLD");
            if(wizard.SVGNodata)
              startStringParameter2.Add("/NOSVGDATA");
            if (wizard.UseDBImport)
              startStringParameter2.Add("/USEDBIMP");
            startStringParameter2.Add("/VIEW");
            startStringParameter2.Add((strFolderD != wizard.FolderSrc) && (wizard.FolderHistoSrc != null) ? strHistoFolder2 : wizard.FolderHistoSrc);
            startStringParameter2.Add(strSVGFolderGenerated);
            startStringParameter2.Add("false");
            startStringParameter2.Add(wizard.SizeData);
            startStringParameter2.Add(wizard.SizeIndex);
            startStringParameter2.Add(wizard.UseSqlFileGroup);
            startStringParameter2.Add(wizard.AdxUser);
            startStringParameter2.Add(wizard.AdxPwd);
            startStringParameter2.Add(wizard.ReferenceFolder);
            startStringParameter2.Add(wizard.StrDosCop);
            startStringParameter2.Add(strFolderD);
            startStringParameter2.Add("");
            startStringParameter2.Add("false");
            startStringParameter2.Add("false");
            startStringParameter2.Add(wizard.MultiThreadsMode.ToString());
            startStringParameter2.Add(wizard.MaxThreads.ToString());

            IAdxConfigurator folderConfigurator2 = new ApplicationConfigurator(this._adxSolution,
                                                                               this._adxSolution.ComponentApplication.ToXml(),
                                                                               process.ToXml(),
                                                                               startStringParameter2.ToArray(),
                                                                               this._solutionCtrl, this._cfgConfig);
            // With a history folder the progress dialog runs three configurators in order: copy,
            // main import, then history view import. Without one it runs copy and main import.
            pFrmConf = new(new IAdxConfigurator[3] { copyFolderConfigurator, folderConfigurator, folderConfigurator2 }, this._cfgConfig);
          }
          else
          {
            pFrmConf = new(copyFolderConfigurator, folderConfigurator, this._cfgConfig);
          }

          pFrmConf.FormTitle = this._txtHelper.GetText("btnImpDistFld");   // formulaire d'action fenêtre résumé du panel
          pFrmConf.ShowDialog();
          if(this.TraceHelper != Config.GLOBALTRACE)
            this.TraceHelper.Info(("------------------------------------------------------------------" + Config.LocalPlatformBr) + pFrmConf.StrTrace);

          this.RefreshSolution();
        }
      }
      else
      {
        MessageBox.Show(_txtHelper.GetText("msgSolutionNeedConfig"), _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
    #endregion

    #region BtCopyFolder_Click
    /// <summary>
    /// Copy within this solution. The selected folder is dumped and imported again under a new name
    /// chosen in CopyWizard.
    /// </summary>
    protected void BtCopyFolder_Click(object sender, System.EventArgs e)
    {
      var process = SelectedRuntime;

      if (_xmlDoc == null)
      {
        MessageBox.Show(this._txtHelper.GetText("errLoadFolders"), this._txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // If any condition fails, including having no selected folder, the handler does nothing and
      // shows no message.
      if(_adxSolution.ComponentApplication.Status == CAdxComponentStatus.ACTIVE &&
        _adxSolution.ComponentDatabase.Status == CAdxComponentStatus.ACTIVE &&
        process.Status == CAdxComponentStatus.ACTIVE &&
        wizard1.GetSelectedFolder(true) != null)
      {
        string folder = wizard1.GetSelectedFolder(true);
        string histoFolder = wizard1.SelectedFolderHisto;

        // A fixed set of reserved root folder names cannot be duplicated. The match is exact and
        // case-sensitive.
        if (folder == "X3" || folder == "GX" || folder == "ABELX3" || folder == "PAYE" || folder == "PAIE")
        {
          MessageBox.Show(this._txtHelper.GetText("errDupRootFolder"), _txtHelper.GetText("titVerifFolder"), MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }

        this._solutionScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, this._txtHelper.GetText("msgCheckFolders") + " - " + folder);

        if (this._solutionCtrl.IsUserConnectedFolder(this._adxSolution, folder))
        {
          this._solutionScopePane.Console.FastDialog.CloseAlert();
          if(MessageBox.Show(this._txtHelper.GetText("msgUsersStillConnected"),
            this._txtHelper.GetText("lblDupliFld") + " - " + folder,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning ) == DialogResult.No)
            return;

        }

        this._solutionScopePane.Console.FastDialog.CloseAlert();

        // The application server must load before the copy wizard opens. If it does not load, the
        // folder choice message is shown instead.
        IServer agsServer = ServerProvider.GetServer(this._adxSolution.ComponentApplication.ServerName, this._cfgConfig);
        if(this._solutionCtrl.LoadServer(agsServer, this._cfgConfig))
        {
          // System, SAMusis, un autre nom de base (ORCx) et la base et l'AS devant être sur le même serveur.
          bool Native = false;
          bool import = false;

          // Sets the default for the native dump option. SQL Server and Azure pool types always
          // use it. Oracle uses it only when the database server major version is 10 or more and
          // the database server name equals the runtime server name, ignoring case. The type is
          // upper-cased first.
          switch(_adxSolution.ComponentDatabase.Type?.ToUpper())
          {
            case "AZUREPOOL":
            case "SQLSERVER":
              Native = true;
              import = true;
            break;

            case "ORACLE":

              SolutionHelper slHelp = new(_adxSolution, process.ToXml(), this._cfgConfig);

              Version versionDB = slHelp.GetDataBaseServerVersion();

              if(versionDB.Major >= 10 && string.Compare(_adxSolution.ComponentDatabase.ServerName, process.ServerName, true) == 0)
              {
                Native = true;
                import = true;
              }
              break;

            default:
              this.TraceHelper.Error("Unknown database type " + _adxSolution.ComponentDatabase.Type + ". (LibAdm.BtDupFolder_Click)");
            break;
          }          
          
          // The default backup name is SVG followed by twelve digits for year, month, day, hour
          // and minute from the local clock.
          string strSVGFolder = "SVG" + DateTime.Now.ToString("yyyyMMddHHmm");

          // The wizard gets the existing folder IDs. Its first page is preset with the backup
          // name, source folder, native default and history folder, and the new-name box on its
          // second page starts checked.
          var frmCopy = new CopyWizard(this._adxSolution, this._solutionCtrl, this._cfgConfig){ ExistingFolders = GetFoldersList() };          
          //On initialise le SVG et le nom de dossier depuis l'onglet source du dossier à copier
          frmCopy.wizard0.SVGFolder = strSVGFolder;
          frmCopy.wizard0.FolderToCopy = folder;
          frmCopy.wizard0.CbNativeDump = Native;            
          frmCopy.wizard0.HistoryFolder = histoFolder;
          frmCopy.wizard1.CbFolderNewName.Checked = true;
          frmCopy.wizard1.SourceFolder = folder;

          if(frmCopy.ShowDialog() == DialogResult.OK)
          {
            ArrayList CopyFolderConfigurator = new ArrayList();
            // After OK the wizard values replace the defaults. The import flag becomes true when
            // data is not exported or a native dump is used.
            strSVGFolder = frmCopy.wizard0.SVGFolder;
            Native = frmCopy.wizard0.CbNativeDump;
            import = frmCopy.wizard0.CbDoNotExportData || Native;

            AdxFrmProgress pFrmConf;
            string strFolderD = frmCopy.wizard0.TargetFolder;
            // Turning off history import drops the history folder, which removes /HISTO and the
            // third configurator below.
            if(frmCopy.wizard0.ImportHistoryFolder == false)
              histoFolder = null;

            //Le folder configurator une fois paramétré va lancer la commande suivante à partir de la ligne de commande pour réaliser l'import/copie du dossier adxadmin.exe /IMPFLD $FOLDER NOUPDSVGDATA $SVGFOLDER false $SIZE
            var runtimeProcess = frmCopy.wizard1.GetDestSelectedRuntime() ?? process;
            // The history target name is H plus the new folder name typed in the wizard, cut to
            // ten characters.
            string strHistoFolder2 = "H" + frmCopy.wizard1.TbFolderName.Text;
            if(strHistoFolder2.Length > 10)
              strHistoFolder2 = strHistoFolder2.Substring(0, 10);

            // The same solution is passed as both source and destination because the copy stays
            // inside this solution.
            FolderConfigurator copyFolderConfigurator = new(this._adxSolution, this._adxSolution, runtimeProcess.ToXml(), 2,
              Native, import, false, folder, histoFolder, strFolderD, strHistoFolder2, strSVGFolder, true, frmCopy.MultiThreadMode, frmCopy.MaxThreads, this._cfgConfig);

            CopyFolderConfigurator.Add(copyFolderConfigurator);

            //Préparation des paramètres du configurator
            List<string > startStringParameter = new List<string>();

            if (this._adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
              startStringParameter.Add("/M");
            startStringParameter.Add("/IMPFLD");
            // A native dump adds /NOSVGDATA and /USEDBIMP together.
            if(Native)
            {
              startStringParameter.Add("/NOSVGDATA");
              startStringParameter.Add("/USEDBIMP");
            }

            if (!string.IsNullOrEmpty(histoFolder))
              startStringParameter.Add("/HISTO");

            startStringParameter.Add(strFolderD);
            startStringParameter.Add(strSVGFolder);
            startStringParameter.Add("false");
            startStringParameter.Add(frmCopy.SizeData);
            startStringParameter.Add(frmCopy.SizeIndex);
            startStringParameter.Add(frmCopy.StrSqlOtherFileGrp);
            startStringParameter.Add(frmCopy.AdxUser);
            startStringParameter.Add(frmCopy.AdxPwd);
            startStringParameter.Add(frmCopy.DosRef);
            startStringParameter.Add(frmCopy.StrDosCop);
            startStringParameter.Add(strFolderD);
            // The history slot holds the derived H name only when a history folder is kept, and
            // otherwise an empty string.
            startStringParameter.Add(!string.IsNullOrEmpty(histoFolder) ? strHistoFolder2 : "");
            startStringParameter.Add("false");
            startStringParameter.Add("false");
            startStringParameter.Add(frmCopy.MultiThreadMode.ToString());
            startStringParameter.Add(frmCopy.MaxThreads.ToString());


            // Création du configurateur spécifique au dossier en fonction des paramètres
            IAdxConfigurator folderConfigurator = new ApplicationConfigurator(this._adxSolution,
                                                                              this._adxSolution.ComponentApplication.ToXml(),
                                                                              runtimeProcess.ToXml(),
                                                                              startStringParameter.ToArray(),
                                                                              this._solutionCtrl, this._cfgConfig);
                //Si on a un dossier d'historique on doit cocher la case non initialisation du supervisor et imputations sur le dossier principal
            if(!string.IsNullOrEmpty(histoFolder))
            {
              List<string> startStringParameter2 = new List<string>();

              if (this._adxSolution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
                startStringParameter2.Add("/M");
              startStringParameter2.Add("/IMPFLD");

              if(Native)
              {
                startStringParameter2.Add("/NOSVGDATA");
                startStringParameter2.Add("/USEDBIMP");
              }

              startStringParameter2.Add("/VIEW");
              startStringParameter2.Add(strHistoFolder2);
              startStringParameter2.Add(strSVGFolder);
              startStringParameter2.Add("false");
              startStringParameter2.Add(frmCopy.SizeData);
              startStringParameter2.Add(frmCopy.SizeIndex);
              startStringParameter2.Add(frmCopy.StrSqlOtherFileGrp);
              startStringParameter2.Add(frmCopy.AdxUser);
              startStringParameter2.Add(frmCopy.AdxPwd);
              startStringParameter2.Add(frmCopy.DosRef);
              startStringParameter2.Add(frmCopy.StrDosCop);
              startStringParameter2.Add(strFolderD);
              startStringParameter2.Add("");
              startStringParameter2.Add("false");
              startStringParameter2.Add("false");
              startStringParameter2.Add(frmCopy.MultiThreadMode.ToString());
              startStringParameter2.Add(frmCopy.MaxThreads.ToString());

              IAdxConfigurator folderConfigurator2 = new ApplicationConfigurator(this._adxSolution,
                                                                                 this._adxSolution.ComponentApplication.ToXml(),
                                                                                 runtimeProcess.ToXml(),
                                                                                 startStringParameter2.ToArray(),
                                                                                 this._solutionCtrl, this._cfgConfig);
              // Copy, then main import, then history view import, all in one progress dialog.
              pFrmConf = new(new IAdxConfigurator[3] { copyFolderConfigurator, folderConfigurator, folderConfigurator2 }, this._cfgConfig);
            }
            else
            {
              pFrmConf = new(copyFolderConfigurator, folderConfigurator, this._cfgConfig);
            }

            pFrmConf.FormTitle = this._txtHelper.GetText("titImpDossiers");
            pFrmConf.ShowDialog();
            if(this.TraceHelper != Config.GLOBALTRACE)
              this.TraceHelper.Info("------------------------------------------------------------------" + Config.LocalPlatformBr + pFrmConf.StrTrace);

            RefreshSolution();
          }
        }
        else
        {
          MessageBox.Show(_txtHelper.GetText("msgFolderChoice"), _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
    }
    #endregion

    #region BtExport_Click
    /// <summary>
    /// Export. The selected folder is written to an SVG backup folder on the server of the runtime
    /// chosen in the export dialog, after the user confirms the folder and then a summary.
    /// </summary>
    protected void BtExport_Click(object sender, System.EventArgs e)
    {
      if (this._xmlDoc == null)
      {
        MessageBox.Show(
          string.Format(
            _txtHelper.GetText("errLoadFolders"),
            _adxSolution.ComponentApplication?.Path,
            _adxSolution.ComponentApplication?.ServerName),
          _txtHelper.GetText("msgLoadFolders"),
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
        return;
      }

      if (this._adxSolution.ComponentApplication.Status == CAdxComponentStatus.ACTIVE &&
        this._adxSolution.ComponentDatabase.Status == CAdxComponentStatus.ACTIVE &&
        this.SelectedRuntime.Status == CAdxComponentStatus.ACTIVE)
      {
        // The selection is tested with GetSelectedFolder(true), while the folder name itself is
        // read with false.
        if (wizard1.GetSelectedFolder(true) != null)
        {
          var folder = wizard1.GetSelectedFolder(false);

          // check if folder is'nt connected to runtime 
          _solutionScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, this._txtHelper.GetText("msgCheckFolders") + " - " + folder);
          if(this._solutionCtrl.IsUserConnectedFolder(this._adxSolution, folder))
          {
            this._solutionScopePane.Console.FastDialog.CloseAlert();
            if(MessageBox.Show(this._txtHelper.GetText("msgUsersStillConnected"),
              this._txtHelper.GetText("tipLstUserConnect"),
              MessageBoxButtons.YesNo,
              MessageBoxIcon.Warning) == DialogResult.No)
              return;
          }

          this._solutionScopePane.Console.FastDialog.CloseAlert();

          bool bNoData = false;
          bool bDbImport = false;
          bool bCopySVG = false;

          var frmExport = new Frm_ExportFolder(this._adxSolution, SelectedRuntime, this._cfgConfig, this._solutionCtrl)
          {
            FolderToExport = folder
          };

          if(frmExport.ShowDialog() == DialogResult.OK)
          {
            var exportRuntime = frmExport.GetSelectedRuntime();
            // Connects to the export runtime's server, not to the application server used by the
            // other checks.
            var runTimeServer = ServerProvider.GetServer(exportRuntime.ServerName, this._cfgConfig);
            if(this._solutionCtrl.LoadServer(runTimeServer, this._cfgConfig))
            {
              _solutionCtrl.ModuleSolution.ModuleScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, this._txtHelper.GetText("titVerifFolder"));
              ISadFsq sadClient = ClientBuilder.NewSadfsq(runTimeServer, this._cfgConfig);
              string? respondNok = sadClient.Connect();
              // On a connection failure the check alert is closed before the error box.
              if(respondNok != AdxServer.CST_RESPONSE_OK)
              {
                _solutionCtrl.ModuleSolution.ModuleScopePane.Console.FastDialog.CloseAlert();
                MessageBox.Show(_txtHelper.GetText("errCanConnect"), _txtHelper.GetText("errConnectEchec"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
              }
              //verification in unix / ".." not allowed because the console send the instruction via tcp connection so the path begin directly at the folder
              //example 
              //Local     : C:\V11\DEV\FOLDERS
              //Remote    : FOLDERS
              string strRemoteSvgFolder = this._adxSolution.ComponentApplication.Path + sadClient.PfSeparator + folder + sadClient.PfSeparator + frmExport.SvgFolderName;
              // A relative SVG name is resolved under the folder with the server separator. Path
              // /opt/app/folders, folder SEED and name SVG give /opt/app/folders/SEED/SVG. An
              // absolute name replaces that path.
              if(ParseHelper.IsAbsolutePath(frmExport.SvgFolderName))
              {
                strRemoteSvgFolder = frmExport.SvgFolderName;
              }

              bNoData = frmExport.NoData;
              bDbImport = frmExport.DbImport;
              // A database import forces the no-data option on.
              if(bDbImport)
                bNoData = true;

              bool originalSizeFromSrf = frmExport.OriginalSizeFromSrf;
              bool deleteSvgFoler = frmExport.DeleteSvgFolder;

              // Il faut vérifier si le repertoire SVG existe ou pas
              // En fonction de ce test, il faudra soit demander si l'utilisateur accepte la copie du répertoire SVG dans le répertoire courant
              // soit, si le rép. SVF existe, l'utilisateur peut décider de ne pas copier le SVG, même s'il existe.
              string respFile = sadClient.IsFileExist(strRemoteSvgFolder);

              bool bCreateFolderSVG = false;
              _solutionCtrl.ModuleSolution.ModuleScopePane.Console.FastDialog.CloseAlert();

              // If the SVG folder exists, the question depends on whether it will be deleted or
              // merged. If it does not exist, the user is asked whether to create it. Only a Yes
              // sets bCopySVG, and a No ends the export with no message.
              if(respFile == AdxServer.CST_RESPONSE_OK)
              {
                if(MessageBox.Show(deleteSvgFoler ? this._txtHelper.GetText("askFolderExist").Replace("$0", strRemoteSvgFolder) :
                  this._txtHelper.GetText("askFolderExistMerge").Replace("$0", strRemoteSvgFolder),
                  this._txtHelper.GetText("titVerifFolder"),
                  MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                  bCopySVG = true;
              }
              else if(MessageBox.Show(this._txtHelper.GetText("askFolderNotExist").Replace("$0", strRemoteSvgFolder),
                this._txtHelper.GetText("titVerifFolder"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                bCopySVG = true;

              if(bCopySVG)
              {
                string strMsg = this._txtHelper.GetText("msgConfirmConfig") + Config.LocalPlatformBr +
                  this._txtHelper.GetText("lblExportFld") + " : " + folder + Config.LocalPlatformBr +
                  this._txtHelper.GetText("lblSVGFolder") + " : " + frmExport.SvgFolderName;

                // The no-data line is added only when no-data comes from the user's choice and not
                // from database import. Database import adds a line naming the Oracle or bulk copy
                // tool, depending on the database type.
                if(bNoData && !bDbImport)
                {
                  strMsg = strMsg + Config.LocalPlatformBr + this._txtHelper.GetText("lblSVGNoData2");
                }

                if(bDbImport)
                {
                  if(_adxSolution.ComponentDatabase.Type == "ORACLE")
                  {
                    strMsg = strMsg + Config.LocalPlatformBr + this._txtHelper.GetText("cbExportWithExp");
                  }
                  else
                  {
                    strMsg = strMsg + Config.LocalPlatformBr + this._txtHelper.GetText("cbExportWithBcp");
                  }
                }

                // The runtime line is added only when the solution has more than one main runtime.
                if(this._adxSolution.ComponentRuntimeMains?.Count > 1)
                {
                  //Dans le cas où on a plusieurs runtime dans les dossiers on risque de ne pas savoir sur quel runtime l'export sera lancé du coup on le précise à l'utilisateur pour éviter les méprises
                  strMsg = strMsg + Config.LocalPlatformBr +
                    "Runtime : " + exportRuntime.Name + " - " + exportRuntime.ServerName;
                }

                // Ajoute une confirmation
                if(MessageBox.Show(strMsg, this._txtHelper.GetText("titExportDossiers"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                  // FolderConfigurator gets the export runtime XML, the numeric argument 1, the
                  // flags and the delete option. It is the only configurator in the progress
                  // dialog.
                  IAdxConfigurator folderConfigurator = new FolderConfigurator(this._adxSolution, this._adxSolution, exportRuntime.ToXml(), 1, bDbImport, bNoData, originalSizeFromSrf, folder, null, frmExport.SvgFolderName, deleteSvgFoler, frmExport.MultiThreadMode, frmExport.MaxThreads, this._cfgConfig);
                  AdxFrmProgress pFrmConf = new(folderConfigurator, this._cfgConfig)
                  {
                    FormTitle = this._txtHelper.GetText("titExportDossiers")
                  };
                  pFrmConf.ShowDialog();
                  if(this.TraceHelper != Config.GLOBALTRACE)
                    this.TraceHelper.Info("------------------------------------------------------------------\r\n" + pFrmConf.StrTrace);

                  RefreshSolution();
                }
              }
            }
          }
        }
        else
        {
          MessageBox.Show(_txtHelper.GetText("msgFolderChoice"), _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }
      }
      else
      {
        MessageBox.Show(_txtHelper.GetText("msgSolutionNeedConfig"), _txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
    #endregion

    #region BtPwd_Click
    /// <summary>
    /// Evénement permettant changer le mot de passe d'un dossier, redirige vers le ChangePassword
    /// </summary>
    /// <param name="sender">Peu importe</param>
    /// <param name="e">Peu importe</param>
    protected virtual void BtPwd_Click(object sender, EventArgs e)
    {
      // The handler is virtual, so a subclass can replace the click behaviour; this version only
      // calls ChangePassword.
      ChangePassword();
    }

    /// <summary>
    /// Lance l'installation, permet de changer le mot de passe des dossiers
    /// </summary>
    private void ChangePassword()
    {
      // Uses the same XML, component and selection checks as the other handlers before any dialog
      // is shown.
      if (this._xmlDoc == null)
      {
        MessageBox.Show(this._txtHelper.GetText("errLoadFolders"), this._txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      if (this._adxSolution.ComponentApplication.Status == CAdxComponentStatus.ACTIVE &&
        this._adxSolution.ComponentDatabase.Status == CAdxComponentStatus.ACTIVE &&
        this.SelectedRuntime.Status == CAdxComponentStatus.ACTIVE)
      {
        if (wizard1.GetSelectedFolder(true) != null)
        {
          string folder = wizard1.GetSelectedFolder(true);

          string valueLabel = this._txtHelper.GetText("lblPwdFolder");
          string valueInfo = this._txtHelper.GetText("msgPwdFolder");

          // The parameter XML for EditValueForm has label and info elements. Each receives a child
          // element named after the lower-cased current language code, and that child carries the
          // text.
          System.Xml.XmlDocument reset = new();
          reset.LoadXml("<param id=\"pwdfolder\"><label></label><info></info><value_current></value_current><value_init></value_init></param>");
          System.Xml.XmlNode lblLabel = reset.CreateElement(this._cfgConfig.GetValue(this._cfgConfig.GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY))!.ToLower());
          lblLabel.InnerText = valueLabel;
          reset.SelectSingleNode("/param/label")?.AppendChild(lblLabel);

          System.Xml.XmlNode lblInfo = reset.CreateElement(this._cfgConfig.GetValue(this._cfgConfig.GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY))!.ToLower());
          lblInfo.InnerText = valueInfo;
          reset.SelectSingleNode("/param/info")?.AppendChild(lblInfo);

          //On récupère le type mot de passe depuis les datatypes stockés dans le xmainmen pour être synchrone avec adxadmin
          XmlDocument xmlDataTypes = new();
          // Looks up the datatype with id password in the database component's repository XML.
          // When it is absent, a built-in password datatype definition is loaded instead.
          XmlNode xmlNodeDataType = this._solutionCtrl.GetXmlValueFromComponent(this._adxSolution.ComponentDatabase, this._adxSolution).SelectSingleNode("/repository/datatypes/datatype[@id='password']");
          if(xmlNodeDataType != null)
            xmlDataTypes.LoadXml(xmlNodeDataType.OuterXml);
          else
            xmlDataTypes.LoadXml("<datatype id=\"password\"><type>A</type><format>K*:250X</format><like>[a-z,A-Z, ,/,\\,_,0-9,:,.,-]</like></datatype>");

          // The same label and info nodes are reused. Their text is switched to the old-password
          // wording before the first form is created.
          valueLabel = this._txtHelper.GetText("lblPwdFolderOld");
          valueInfo = this._txtHelper.GetText("msgPwdFolderOld");

          lblLabel.InnerText = valueLabel;
          lblInfo.InnerText = valueInfo;

          var frmPwd = new EditValueForm(reset.DocumentElement, xmlDataTypes.DocumentElement, "PwdFolder", this._cfgConfig);

          // Cancelling the old-password dialog ends the change with no message.
          if (frmPwd.ShowDialog() == DialogResult.OK)
          {
            // Le mot de passe est bon, on paramètre maintenant le folderConfigurator en fonction du choix utilisateur
            string strStrOldPwdFolder = frmPwd.StrValue;
            ChangePasswordStep2(folder, strStrOldPwdFolder, reset, xmlDataTypes);
          }
        }
        else
        {
          MessageBox.Show(this._txtHelper.GetText("msgFolderChoice"), this._txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }
      }
      else
      {
        MessageBox.Show(this._txtHelper.GetText("msgSolutionNeedConfig"), this._txtHelper.GetText("msgLoadFolders"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
    
    /// <summary>
    /// En cas de succès du premier changement de mot de passe on va modifier la seconde fenêtre et on essaiera d'envoyer les informations à adxadmin
    /// </summary>
    /// <param name="folderName">Nom du dossier</param>
    /// <param name="oldPwdFolder">Ancien mot de passe</param>
    /// <param name="xmlParam">Document xml de la première fenêtre</param>
    /// <param name="xmltype">Document xml définissant les types de paramètres</param>
    private void ChangePasswordStep2(string folderName, string oldPwdFolder, XmlDocument xmlParam, XmlDocument xmltype)
    {
      // Second step. The old password is verified on the server, the new one is asked for twice,
      // and the change runs only when both entries match and the user confirms.
      SolutionHelper slHelp = new SolutionHelper(this._adxSolution, SelectedRuntime.ToXml(), this._cfgConfig);
      IServer agsServer = ServerProvider.GetServer(this._adxSolution.ComponentApplication.ServerName, this._cfgConfig);
      // If the server does not load, nothing is shown and the method ends.
      if (this._solutionCtrl.LoadServer(agsServer, this._cfgConfig)) 
      {
        this._solutionScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, this._txtHelper.GetText("msgPwdCheck"));
        ISadFsq sadClient = ClientBuilder.NewSadfsq(agsServer, this._cfgConfig);
        string? respondNok = sadClient.Connect();
        if (respondNok == AdxServer.CST_RESPONSE_OK)
        {
          // On vérifie que le mot de passe de l'ancien dossier est correct, en cas d'erreur remonter les erreurs à l'utilisateur
          respondNok = slHelp.CheckPassword(folderName, oldPwdFolder, out string strPosError, out string strLogError);

          // A non-OK response or any log text means the old password was rejected. The box lists
          // the position text, the log text, and either the response or the NOK constant.
          if (respondNok != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strLogError))
          {
            this._solutionScopePane.Console.FastDialog.CloseAlert();
            this._solutionScopePane.Console.SetStatusText(this._txtHelper.GetText("errPwdCheck"));
            MessageBox.Show(this._txtHelper.GetText("errPwdCheck") + Config.LocalPlatformBr + strPosError.Trim() + Config.LocalPlatformBr + strLogError.Trim() + Config.LocalPlatformBr + (respondNok != AdxServer.CST_RESPONSE_OK ? respondNok : AdxServer.CST_RESPONSE_NOK),
              this._txtHelper.GetText("msgPwdCheck"), MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          else
          {
            this._solutionScopePane.Console.FastDialog.CloseAlert();
            // Setting InnerText on the label and info elements replaces their language children
            // with plain text for the new-password prompts.
            XmlNode lblLabel2 = xmlParam.SelectSingleNode("/param/label");
            XmlNode lblInfo2 = xmlParam.SelectSingleNode("/param/info");

            string valueLabel2 = this._txtHelper.GetText("lblPwdFolder");
            string valueInfo2 = this._txtHelper.GetText("msgPwdFolder");
            lblLabel2.InnerText = valueLabel2;
            lblInfo2.InnerText = valueInfo2;

            var pwdForm = new EditValueForm(xmlParam.DocumentElement, xmltype.DocumentElement, "PwdFolder", this._cfgConfig);

            if (pwdForm.ShowDialog() == DialogResult.OK)
            {
              valueLabel2 = this._txtHelper.GetText("lblPwdFolderConfirm");
              valueInfo2 = this._txtHelper.GetText("msgPwdFolderConfirm");
              lblLabel2.InnerText = valueLabel2;
              lblInfo2.InnerText = valueInfo2;

              EditValueForm pwdFormConfirm = new EditValueForm(xmlParam.DocumentElement, xmltype.DocumentElement, "PwdFolder", this._cfgConfig);

              if (pwdFormConfirm.ShowDialog() == DialogResult.OK)
              {
                // The two entries must match exactly. A mismatch shows an error and changes
                // nothing.
                if (pwdForm.StrValue == pwdFormConfirm.StrValue)
                {
                  if (MessageBox.Show(this._txtHelper.GetText("msgConfirmConfig"), this._txtHelper.GetText("titPwdDossiers"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                  {
                    // This constructor takes the folder name, the new password and the numeric
                    // argument 5, and the configurator runs alone in its progress dialog.
                    FolderConfigurator folderConfigurator = new (this._adxSolution,
                        this.SelectedRuntime?.ToXml(),
                        folderName,
                        pwdForm.StrValue,
                        5, 
                        this._cfgConfig);
                        
                    //Créer la fenêtre d'action permettant de réalise la modification de mot de passe
                    AdxFrmProgress pwdFrmConfigurator = new(folderConfigurator, this._cfgConfig)
                    {
                      FormTitle = this._txtHelper.GetText("titPwdDossiers")
                    };
                    pwdFrmConfigurator.ShowDialog();
                    if (this.TraceHelper != Config.GLOBALTRACE)
                      this.TraceHelper.Info(("------------------------------------------------------------------" + Config.LocalPlatformSep) + pwdFrmConfigurator.StrTrace);

                    
                    RefreshSolution();
                  }
                }
                else
                {
                  MessageBox.Show(this._txtHelper.GetText("errConfirmPwd"), this._txtHelper.GetText("titPwdDossiers"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
              }
            }
          }
        }
        else
        {
          this._solutionScopePane.Console.FastDialog.CloseAlert();
          this._solutionScopePane.Console.SetStatusText(this._txtHelper.GetText("errPwdCheck"));
          MessageBox.Show(this._txtHelper.GetText("errConnectAdxAdmin"), this._txtHelper.GetText("msgPwdCheck"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        // Closes the alert once more on every path that got past the server load, including the
        // success path where it was already closed before the dialogs.
        this._solutionScopePane.Console.FastDialog.CloseAlert();
      }
    }
    #endregion

    #region method help
    /// <summary>
    /// Fenêtre Aide
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void HelpSolution(object sender, EventArgs e)
    {
      // Loads the installation help object and opens its import topic. The result is checked for
      // null, so a missing help resource shows nothing.
      HelpObject hlpSol = (HelpObject)ResourceHelper.GetResource(ResourceTypes.HELP, "ADX_Help_Install.chm", this._cfgConfig);
      hlpSol?.ShowHelpTopic(new Button(), "CONSOLE/IMPORT.htm");
    }
    #endregion

  }
}
