using System;
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Modules;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Solution.Forms;
using BeldeLix.Console.Solution.ResultPanes;
using BeldeLix.Console.Traces;
using System.IO;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;

namespace BeldeLix.Console.Solution
{
    /// *************************************************************************************
    /// * DESCRIPTION : Solution Module Controler
    /// *************************************************************************************
    public class SolutionCtrl : ModuleCtrl
    {
        /// <summary>
        /// Scope pane given to the constructor; it supplies the console reference and is rebuilt
        /// (CreateElements) after a delete or asked to LoadSolution before each result pane is
        /// shown.
        /// </summary>
        private SolutionScopePane _moduleSolutionScopePane = null;

        /// <summary>
        /// Module whose local solution list, menu and toolbar arrays this controller reads and
        /// writes back; set once in the constructor and never replaced.
        /// </summary>
        public ModuleSolution ModuleSolution { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pmoduleSolution"></param>
        /// <param name="pmoduleSolutionScopePane"></param>
        /// <param name="pcfgConfig"></param>
        public SolutionCtrl(ModuleSolution pmoduleSolution, SolutionScopePane pmoduleSolutionScopePane, Config pcfgConfig) :
            base(pmoduleSolution, pmoduleSolutionScopePane, pcfgConfig)
        {
            // _console, _cfgConfig, TraceHelper and _textHelper are not declared in this class;
            // they are inherited from ModuleCtrl and filled here so every method below can use
            // them without parameters.
            ModuleSolution = pmoduleSolution;
            _moduleSolutionScopePane = pmoduleSolutionScopePane;
            // The console comes from the scope pane, not from a parameter, so the pane must
            // already hold its console when the controller is built.
            _console = _moduleSolutionScopePane.Console;
            _cfgConfig = pcfgConfig;
            // Points the controller's tracer at the configuration's module tracer; methods below
            // log through either TraceHelper or _cfgConfig.MODULETRACE.
            TraceHelper = _cfgConfig.MODULETRACE;
            // Text helper for the configured language; it resolves every message key
            // (msgLoadSolution, errCanGetSolution, errLoadDict...) used in status texts, alerts
            // and message boxes.
            _textHelper = ResourceHelper.GetText(_cfgConfig);

            // Publishes the module's list getter on a static delegate of ModuleCtrl, so code
            // holding only the base type can reach the solution list; with several controllers the
            // last one built is the one the delegate points to.
            ModuleCtrl.getSolutionListDelegate = ModuleSolution.GetSolutionList;
        }

        /// ---------------------------------------------------------------------
        /// GENERIC METHODS
        /// ---------------------------------------------------------------------
        /// <summary>
        /// DelSolution
        /// </summary>
        /// <param name="padxSol"></param>
        /// <returns></returns>
        public bool DelSolution(IAdxSolution padxSol)
        {
            // String concatenation turns a null padxSol into empty text, so this trace line itself
            // never throws.
            TraceHelper.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[padxSol=\"" + padxSol + "\"]");
            // Clearing the result pane comes first; when SetModulePanel(null) returns false,
            // nothing is removed and false tells the caller the current panel stays on screen.
            if (_console.SetModulePanel(null))
            {
                // A failure inside DelSolution is only traced; the pane is still rebuilt and true
                // is returned, so the return value reports that the panel was cleared, not that
                // the removal succeeded.
                try
                {   
                    ModuleSolution.DelSolution(padxSol);
                }
                catch (Exception e)
                {
                    TraceHelper.Error(string.Format("Could not save Solutions : {0}", e));
                }

                // Rebuilds the scope pane's elements so its tree shows the list as it is after the
                // removal.
                _moduleSolutionScopePane.CreateElements();
                return true;
            }
            else
                return false;
        }
        
        /// ---------------------------------------------------------------------
        /// GENERIC LOAD/GET/SAVE METHODS
        /// ---------------------------------------------------------------------
        /// <summary>
        /// LoadSolution
        /// </summary>
        /// <param name="padxSol"></param>
        /// <returns></returns>
        public bool LoadSolution(IAdxSolution padxSol)
        {
            // Worked out before padxSol is refreshed: true when the application, database or main
            // runtime component is missing, which later turns on the per-component version pass.
            bool bAppHasNoFile = padxSol.ComponentApplication == null || padxSol.ComponentDatabase == null || padxSol.ComponentRuntimeMain == null;
            _console.SetStatusText(_textHelper.GetText("msgLoadSolution"));
            _cfgConfig.MODULETRACE.Info(_textHelper.GetText("msgLoadSolution"));
            _cfgConfig.MODULETRACE.Info("[solution=\"" + padxSol.Name + "\",type=\"" + padxSol.Type + "\",server=\"" + padxSol.Server + "\",path=\"" + padxSol.ConfigPath + "\"]");
            // Resolves the server object for the solution's server name; LoadServer must accept it
            // before any client is opened on it.
            IServer adxServer = ServerProvider.GetServer(padxSol.Server, _cfgConfig);

            // On failure only the status bar changes; no alert has been opened yet, so there is
            // nothing to close.
            if (!LoadServer(adxServer, _cfgConfig))
            {
                _console.SetStatusText(_textHelper.GetText("errCanGetSolution"));
                return false;
            }

            // From here on, each path that returns false first calls CloseAlert, so this progress
            // alert does not stay on screen after an error.
            _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadSolution"));

            // Recuperation de la liste des solutions  
            String reponse;
            CAdxSolutionList lSolListe;
            // The admin client is disposed when the using block ends, right after the list is
            // read; lSolListe is an out value and stays usable afterwards.
            using (var xAdminCli = ClientBuilder.NewAdxAdmin(adxServer.GetHostName(),
                adxServer.GetPort(),
                adxServer.GetUser(),
                adxServer.GetPwd(),
                _cfgConfig))
            {
                // GetListSolutions returns a status string; only the exact value CST_RESPONSE_OK
                // counts as success, and any other text is shown to the user as the error detail.
                reponse = xAdminCli.GetListSolutions(out lSolListe);
                if (reponse != AdxServer.CST_RESPONSE_OK)
                {
                    _console.FastDialog.CloseAlert();
                    SolutionHelper.ShowError(_textHelper.GetText("errCanGetListSolution") + Config.LocalPlatformBr + reponse,
                                           _textHelper.GetText("msgLoadSolution"), TraceHelper);
                    return false;
                }
            }
            // Recuperation des infos sur la solution dans la liste
            IAdxSolution adxSolList = null;
            // Linear, case-sensitive search on Name; the first match wins. Example: a local
            // solution SOL1 matches an entry named SOL1 but not one named sol1.
            foreach (IAdxSolution adxSolTmp in lSolListe.Values)
            {
                if (adxSolTmp.Name == padxSol.Name)
                {
                    adxSolList = adxSolTmp;
                    break;
                }
            }

            // Copies the header fields from the server's entry onto the caller's object; the
            // server name is passed through GetFullHostName so later lookups by host use the full
            // name.
            if (adxSolList != null)
            {
                padxSol.Comment = adxSolList.Comment;
                padxSol.ConfigPath = adxSolList.ConfigPath;
                padxSol.Type = adxSolList.Type;
                padxSol.Label = adxSolList.Label;
                padxSol.Server = Server.GetFullHostName(adxSolList.Server, _cfgConfig);
                padxSol.Hostnames = adxSolList.Hostnames;

                // Solution is in AdxAdmin list -> delete to reload from server
                ModuleSolution.DelSolution(padxSol);
                // Delete then re-add under the same Name replaces any stale local entry, and
                // SaveSolutions writes the local list before solution.xml is fetched, so the
                // header is kept even if the file step below fails.
                ModuleSolution.GetSolutionList().Add(padxSol.Name, padxSol);
                ModuleSolution.SaveSolutions();
            }
            else
            {
                // A solution that the server's list does not contain is a load error; the alert is
                // closed and false returned without touching the local list.
                _console.FastDialog.CloseAlert();
                SolutionHelper.ShowError(_textHelper.GetText("errCanGetSolution") + Config.LocalPlatformBr + reponse,
                  _textHelper.GetText("msgLoadSolution"), TraceHelper);
                return false;
            }


            // Recuperation des infos sur la solution dans le fichier solution.xml
            XmlDocument solXml = new XmlDocument();
            // The Sadfsq client is disposed at the end of this block; the path is built with the
            // separator the client reports for the remote host, so it fits Unix and Windows hosts
            // alike.
            using (var sadfsq = ClientBuilder.NewSadfsq(adxServer, _cfgConfig))
            {
                string pathSolutionXml = padxSol.ConfigPath + sadfsq.PfSeparator + "solution.xml";
                // The file is copied to a randomly named .xml file in the console's temp directory
                // and parsed locally.
                string fileTmp = ResourceHelper.GetTempDirectory(_cfgConfig) + Config.LocalPlatformSep + ResourceHelper.getRandomTmpName() + ".xml";
                reponse = sadfsq.GetFile(pathSolutionXml, fileTmp);
                if (reponse != AdxServer.CST_RESPONSE_OK)
                {
                    // THIS SHOULD NEVER HAPPEN HERE, BECAUSE THE 'ADD SOLUTION' FUNCTION ALREADY CHECKS THE FILE EXISTS
                    _console.FastDialog.CloseAlert();
                    SolutionHelper.ShowError(_textHelper.GetText("errCanGetSolution") + Config.LocalPlatformBr + pathSolutionXml + Config.LocalPlatformBr + reponse,
                                           _textHelper.GetText("msgLoadSolution"), TraceHelper);
                    return false;
                }
                // A file that is not well-formed XML is reported as errInvalidXml with the remote
                // path and the parser message.
                try
                {
                    solXml.Load(fileTmp);
                }
                catch (Exception ex)
                {
                    _console.FastDialog.CloseAlert();
                    SolutionHelper.ShowError(_textHelper.GetText("errInvalidXml") + "\n" + pathSolutionXml + "\n" + ex.Message,
                      _textHelper.GetText("msgLoadSolution"), TraceHelper);
                    return false;
                }
                // The temp copy is deleted after a successful parse; a failed delete is only
                // traced and does not fail the load.
                try
                {
                    System.IO.File.Delete(fileTmp);
                }
                catch (Exception e)
                {
                    _cfgConfig.MODULETRACE.Error(e);
                }
            }

            // FromXml rebuilds the solution from solution.xml; Comment, ConfigPath, Type, Label
            // and Server from the server's list entry are then applied again on the returned
            // object, so for these fields the list wins over the file.
            padxSol = padxSol.FromXml(solXml);
            padxSol.Comment = adxSolList.Comment;
            padxSol.ConfigPath = adxSolList.ConfigPath;
            padxSol.Type = adxSolList.Type;
            padxSol.Label = adxSolList.Label;
            padxSol.Server = Server.GetFullHostName(adxSolList.Server, _cfgConfig);

            // Updating Apps, Runtimes, Syr versions
            if (bAppHasNoFile)
            {
                // Runs only when the solution lacked a core component before loading: each
                // component goes through GetComponentVersion, which may add text to diffVersions
                // through its ref parameter; any text there is logged as a warning and does not
                // fail the load.
                string diffVersions = "";

                foreach (IAdxComponent currentComponent in padxSol.Components)
                {
                    GetComponentVersion(currentComponent, ref diffVersions, false, _cfgConfig);
                }
                if (diffVersions.Length > 0)
                {
                    _cfgConfig.MODULETRACE.Warning(Properties.Resources.ErrorBadApplicationJson);
                }
            }

            // Success path: closes the alert and shows msgLoadEnd; true means the list entry was
            // found and solution.xml was read and parsed.
            _console.FastDialog.CloseAlert();
            _console.SetStatusText(_textHelper.GetText("msgLoadEnd"));
            return true;
        }
        /// ---------------------------------------------------------------------------
        /// <summary>
        /// SaveSolution
        /// </summary>
        /// <param name="padxSolution"></param>
        /// <returns>Boolean</returns>
        public bool SaveSolution(IAdxSolution padxSolution, string runtimeName , bool confirmOK , Config config)
        {

            // Use correct server for xml/json file saving
            IServer compAppliServer = ServerProvider.GetServer(padxSolution.Server, config);
            // With a runtime name, when GetComponentRuntimeMain returns a component for it, the
            // save goes through that runtime's server instead of the solution server; an empty
            // name or a null result keeps the solution server.
            if (!String.IsNullOrEmpty(runtimeName))
            {
                IAdxComponent compRuntime = padxSolution.GetComponentRuntimeMain(runtimeName);

                if (compRuntime != null)
                {
                    compAppliServer = ServerProvider.GetServer(compRuntime.ServerName, config);
                }
            }


            // confirmOK is the interactive switch: when true the server must load and alerts,
            // cursor resets and error boxes are shown; when false (as UpdateSolutions calls it)
            // LoadServer is skipped and errors are silent apart from traces.
            if (confirmOK && !LoadServer(compAppliServer, _cfgConfig))
            {
                return false;
            }
            if (confirmOK)
            {
                ModuleSolution.ModuleScopePane.Console.FastDialog
                              .Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgSaveSolution"));
            }
            try
            {
                // Host, port, user and password all come from the chosen IServer, so the
                // credentials used follow whichever server was selected above.
                using (var adminCli = ClientBuilder.NewAdxAdmin(compAppliServer.GetHostName(),
                                                                   compAppliServer.GetPort(),
                                                                    compAppliServer.GetUser(),
                                                                    compAppliServer.GetPwd(),
                                                                     config))
                {
                    // Recupere la liste des solutions
                   
                        String reponse = adminCli.GetListSolutions(out CAdxSolutionList lSolListe);
                        // The current list is read first so that the list written back at the end
                        // keeps the other solutions it already held; a failed read stops the save
                        // before any file is written.
                        if (reponse != AdxServer.CST_RESPONSE_OK)
                        {
                            if (confirmOK)
                            {
                                Cursor.Current = Cursors.Default;
                                SolutionHelper.ShowError(_textHelper.GetText("errCanGetListSolution") + Config.LocalPlatformBr +
                                                     reponse, _textHelper.GetText("msgSaveSolution"), TraceHelper);

                            }
                            return false;
                        }

                        // Sauvegarde solution.XXX
                        reponse = SaveSolutionXmlAndJson(padxSolution, config);
                        // solution.xml/json is written before the list is touched, so a failed
                        // file write leaves the host's list as it was.
                        if (reponse != AdxServer.CST_RESPONSE_OK)
                        {
                            if (confirmOK)
                            {
                                Cursor.Current = Cursors.Default;
                                SolutionHelper.ShowError(_textHelper.GetText("errSaveSolution") + Config.LocalPlatformBr +
                                                     reponse, _textHelper.GetText("titNewSolution"), TraceHelper);

                            }
                            return false;
                        }
                        // Ajouter la solution
                        if (lSolListe.Contains(padxSolution.Name))
                        {
                            // Replace by name when present, add otherwise; the list therefore
                            // holds at most one entry per solution name.
                            lSolListe[padxSolution.Name] = padxSolution;
                        }
                        else
                        {
                            lSolListe.Add(padxSolution.Name, padxSolution);

                        }

                        // Sauvegarde la liste
                        reponse = adminCli.SetSaveListSolutions(lSolListe);
                        // A failed list save is traced at Debug level even in silent mode, so
                        // non-interactive callers still leave a trace of the server's answer.
                        if (reponse != AdxServer.CST_RESPONSE_OK)
                        {
                            _cfgConfig.MODULETRACE.Debug("Error while saving solutions: " + reponse);
                            if (confirmOK)
                            {
                                Cursor.Current = Cursors.Default;
                                SolutionHelper.ShowError(_textHelper.GetText("errSaveSolutionList") + Config.LocalPlatformBr +
                                                     reponse, _textHelper.GetText("titNewSolution"), TraceHelper);

                            }
                            return false;

                        }
                    }
                }
            catch (Exception ex)
            {
                // Message and stack trace are logged only in GDEBUG mode; the interactive box
                // shows only ex.Message.
                if (Config.GDEBUG)
                {
                    TraceHelper.Error(ex.Message);
                    TraceHelper.Error(ex.StackTrace);
                }
                if (confirmOK)
                {
                    ModuleSolution.ModuleScopePane.Console.FastDialog
                    .CloseAlert();
                    Cursor.Current = Cursors.Default;
                    SolutionHelper.ShowError(_textHelper.GetText("errSaveSolution") + Config.LocalPlatformBr + ex.Message,
                            _textHelper.GetText("titNewSolution"), TraceHelper);
                }
                return false;
            }
            finally
            {
                // The finally block runs on every path, including the early returns inside the
                // try, so in interactive mode the cursor and alert are reset after each outcome;
                // after an exception CloseAlert thus runs twice.
                if (confirmOK)
                {
                    Cursor.Current = Cursors.Default;
                    ModuleSolution.ModuleScopePane.Console.FastDialog
                    .CloseAlert();
                }
            }
            // Reached only when the list read, the file write and the list save all returned
            // CST_RESPONSE_OK.
            return true;

		}

        /// <summary>
        /// Returns one warning line per folder whose major.minor version differs from the folder
        /// before it in the dictionary's enumeration order; an empty string means no mismatch, no
        /// folders or a null document.
        /// </summary>
        public string CheckFoldersVersion(XmlDocument xmlFoldersDoc)
        {
            Dictionary<string, Version> dicFolders = new Dictionary<string, Version>();

            // The null-conditional turns a null document into a null node list, which skips
            // parsing and yields an empty result.
            XmlNodeList listFolders = xmlFoldersDoc?.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER");
            if (listFolders != null && listFolders.Count > 0)
            {
                // Supported solution -> Parsing folders versions
                foreach (XmlNode node in listFolders)
                {
                    // Folders without an ID attribute, or whose VERSION text ExtractVersion cannot
                    // parse, are skipped without a message.
                    string folderName = node.Attributes["ID"]?.InnerText;
                    Version folderVersion = ParseHelper.ExtractVersion(node.SelectSingleNode("VERSION")?.InnerText);
                    if (!String.IsNullOrEmpty(folderName) && folderVersion != null)
                    {
                        // A repeated folder ID makes Dictionary.Add throw ArgumentException, which
                        // is not caught here and reaches the caller.
                        dicFolders.Add(folderName, folderVersion);
                    }
                }
            }

            // Checking version for same major & minor
            Version prevFolderVersion = null;
            String prevFolderName = null;
            string foldersList = string.Empty;
            // Each folder is compared only with its predecessor. Example: A=9.2.0, B=9.2.5,
            // C=9.3.0 gives one warning, for C against B; patch and build parts are ignored, so A
            // and B count as equal.
            foreach(var fld in dicFolders)
            {
                if (prevFolderVersion != null)
                {
                    if (fld.Value.Major != prevFolderVersion.Major || fld.Value.Minor != prevFolderVersion.Minor)
                    {
                        string fwarn = $"WARNING: Folder {fld.Key} version ({fld.Value})  <>  {prevFolderName} version ({prevFolderVersion})";
                        foldersList += fwarn + Config.LocalPlatformBr;
                            _cfgConfig.MODULETRACE.Warning(fwarn);
                        }
                    }
                prevFolderName = fld.Key;
                prevFolderVersion = fld.Value;
            }
            return foldersList;
        }
        /// <summary>
        /// Charger la liste des dossiers dans la listview
        /// </summary>
        /// <param name="pxmlFolder">Noeud du fichier solution foldersXml</param>
        /// <param name="pListView">ListView</param>
        public bool LoadFoldersListInListView(XmlDocument pxmlFolder, ListView pListView, Config pConfig)
        {
            // Any exception, such as a folder missing its UPDATE, LANGS or RELEASE child
            // (SelectSingleNode gives null and InnerText then throws), is traced and returned as
            // false; rows added before it stay in the list view.
            try
            {
                // Null document or no FOLDER nodes falls through to the single lblNoFolders row
                // below.
                XmlNodeList listFolders = pxmlFolder?.SelectNodes("/INFOFOLDERS/ACTUAL/FOLDER");
                if (listFolders != null && listFolders.Count > 0)
                {
                    // Supported solution, displaying...
                    // Changing header if new folders info version
                    if (pxmlFolder.SelectSingleNode("/INFOFOLDERS/ACTUAL/FOLDER/NEWVER") != null)
                    {
                        // A NEWVER element on any folder selects the newer header set and blanks
                        // the seventh header; otherwise the older set with Version and Patch is
                        // used. The list view must already have at least seven columns.
                        pListView.Columns[0].Text = _textHelper.GetText("hdrFolder");
                        pListView.Columns[1].Text = _textHelper.GetText("hdrOrigine");
                        pListView.Columns[2].Text = _textHelper.GetText("hdrProductUpdate");
                        pListView.Columns[3].Text = _textHelper.GetText("hdrRelease");
                        pListView.Columns[4].Text = _textHelper.GetText("hdrUpdate");
                        pListView.Columns[5].Text = _textHelper.GetText("hdrLang");
                        pListView.Columns[6].Text = "";
                    }
                    else
                    {
                        pListView.Columns[0].Text = _textHelper.GetText("hdrFolder");
                        pListView.Columns[1].Text = _textHelper.GetText("hdrOrigine");
                        pListView.Columns[2].Text = _textHelper.GetText("hdrVersion");
                        pListView.Columns[3].Text = _textHelper.GetText("hdrRelease");
                        pListView.Columns[4].Text = _textHelper.GetText("hdrPatch");
                        pListView.Columns[5].Text = _textHelper.GetText("hdrUpdate");
                        pListView.Columns[6].Text = _textHelper.GetText("hdrLang");
                    }

                    // One row per FOLDER node, in document order; the Sort call afterwards
                    // reorders them by the list view's own sorting settings.
                    foreach (XmlNode node in listFolders)
                    {
                        // ID  dossier
                        String idFolder = node.Attributes["ID"].InnerText;

                        // Origine
                        string originFolder = "";
                        String update = node.SelectSingleNode("./UPDATE").InnerText;
                        String lang = node.SelectSingleNode("./LANGS").InnerText;
                        String release = node.SelectSingleNode("./RELEASE").InnerText;


                        string version = null;
                        string patch = null;
                        string newversion = null;
                        int indImageOrigine = 0;
                        // Image index 1 marks folders with an ORIGINE element and 0 those without;
                        // without it the origin column shows an empty string.
                        if (node.SelectSingleNode("./ORIGINE") != null)
                        {
                            originFolder = node.SelectSingleNode("./ORIGINE").InnerText;
                            indImageOrigine = 1;
                        }
                        
                        ListViewItem elt = null;
                        // Each row's layout follows its own NEWVER element, independently of the
                        // header choice above: the new layout puts NEWVER, release, update and
                        // langs in columns 2 to 5 and leaves column 6 empty.
                        if (node.SelectSingleNode("./NEWVER") != null)
                        {
                            newversion = node.SelectSingleNode("./NEWVER").InnerText;

                            elt = new ListViewItem(new string[] { idFolder,
                                originFolder,
                                newversion,
                                release,
                                update,
                                lang,
                                ""}, indImageOrigine);
                        }
                        else
                        {
                            // Older-format rows need both VERSION and PATCH children, and show
                            // patch before update and langs.
                            version = node.SelectSingleNode("./VERSION").InnerText;
                            patch = node.SelectSingleNode("./PATCH").InnerText;
                            elt = new ListViewItem(new string[] { idFolder,
                                originFolder,
                                version,
                                release,
                                patch,
                                update,
                                lang}, indImageOrigine);

                        }


                        // Ajout dans la liste
                        pListView.Items.Add(elt);
                    }

                    // Tri des elements suivant le type
                    pListView.Sort();
                }
                else
                {
                    // Builds its text helper from pConfig rather than the controller's
                    // _textHelper, so the message follows the configuration passed in.
                    var elt = new ListViewItem(ResourceHelper.GetText(pConfig)
                    .GetText("lblNoFolders"));
                    pListView.Items.Add(elt);
                }
            }
            catch (Exception ex)
            {
                _cfgConfig.MODULETRACE.Error(ex);
                return false;
            }

            // True also covers the lblNoFolders case; only an exception gives false.
            return true;

        }

        /// <summary>
        /// LoadFoldersListFromAdxAdmin
        /// </summary>
        /// <param name="psolAdx"></param>
        /// <param name="pcfgConfig"></param>
        /// <returns></returns>
        public XmlDocument LoadFoldersListFromAdxAdmin(IAdxSolution psolAdx, Config pcfgConfig)
        {
            // LoadSolution runs first, refreshes header fields on psolAdx and rewrites the local
            // list; if it fails, null is returned without any folder query.
            TraceHelper.Debug(MethodBase.GetCurrentMethod().Name + ": " +  "[psolAdx=\"" + psolAdx + "\"]");

            // Chargement de la solution
            if (!LoadSolution(psolAdx))
            {
                return null;
            }

            XmlDocument ldoc = null;
            // The solution must have an application component: its Status is read directly on the
            // next line.
            IAdxComponent compApp = psolAdx.ComponentApplication;
            IText text = ResourceHelper.GetText(pcfgConfig);

            // An application whose status is IDLE is skipped and null is returned, the same value
            // as a failed load.
            if (compApp.Status != CAdxComponentStatus.IDLE)
            {
                _moduleSolutionScopePane.Console.SetStatusText(text.GetText("msgLoadFolders"));

                // Folders are read from the application component's own server, which can differ
                // from the solution's server.
                IServer server = ServerProvider.GetServer(compApp.ServerName, _cfgConfig);
                if (LoadServer(server, _cfgConfig))
                {
                    _moduleSolutionScopePane.Console.FastDialog.Alert(IConsoleAlertIcon.Info, text.GetText("msgLoadFolders"));

                    // Connexion SadFsqCli
                    var sadfsqCli = ClientBuilder.NewSadfsq(server, _cfgConfig);
                    // Connect must return CST_RESPONSE_OK before the file is read; any other
                    // answer takes the connection-error branch below.
                    if (sadfsqCli.Connect() == AdxServer.CST_RESPONSE_OK)
                    {
                        // Lecture du fichier
                        ldoc = ConfigReadWriteHelper.ReadFoldersXml(
                            compApp?.GetStringValue("component.application.path"),
                            sadfsqCli.GetHostName(),
                            sadfsqCli,
                            true);
                        // Recuperer erreur
                        if (ldoc == null)
                        {
                            // Erreur dans la lecture du fichier Folders.xml
                            string errTmp = string.Format(text.GetText("errLoadFolders"), compApp?.GetStringValue("component.application.path"), compApp?.ServerName);
                            // A null document is the only error signal from ReadFoldersXml; the
                            // message names the application path and server and is shown in a box
                            // only in GUI run mode, so other run modes just trace it.
                            _cfgConfig.MODULETRACE.Error(errTmp);
                            if (Trace.RunMode == Trace.RunningMode.GUI)
                            {
                                MessageBox.Show(errTmp,
                                text.GetText("msgLoadFolders"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            // Success clears the status text set at the start.
                            _moduleSolutionScopePane.Console.SetStatusText(string.Empty);
                        }

                    }
                    else
                    {
                        // Erreur de connexion
                        _moduleSolutionScopePane.Console.FastDialog.CloseAlert();
                        // On a connection failure the status bar shows the formatted
                        // errLoadFolders text while the message box shows errConnectAdxAdmin.
                        var errTmp = string.Format(text.GetText("errLoadFolders"), compApp?.GetStringValue("component.application.path"), compApp?.ServerName);
                        _moduleSolutionScopePane.Console.SetStatusText(errTmp);
                        TraceHelper.Error(text.GetText("msgLoadFolders"));
                        if (Trace.RunMode == Trace.RunningMode.GUI)
                        {
                            MessageBox.Show(text.GetText("errConnectAdxAdmin"),
                                text.GetText("msgLoadFolders"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
                    // Fermer FlatXXXX.Show();
                    _moduleSolutionScopePane.Console.FastDialog.CloseAlert();
                }
            }
            // Non-null only when the application was not IDLE, its server loaded, Sadfsq connected
            // and the folders file was read.
            return ldoc;
        }

        /// <summary>
        /// Get specific sadfsq from component's server name
        /// </summary>
        /// <param name="compAppliServerName"></param>
        /// <returns>sadfsqCli</returns>
        public ISadFsq GetClientSadFsq(string compAppliServerName)
        {
            // Returns a connected Sadfsq client, or null when the server will not load, Connect
            // fails or an exception occurs; callers in this class test for null and dispose the
            // client with using.
            ISadFsq sadfsqCli = null;
            try
            {
                IText text = ResourceHelper.GetText(_cfgConfig);

                IServer srv = ServerProvider.GetServer(compAppliServerName, _cfgConfig);
                if (LoadServer(srv, _cfgConfig))
                {
                    // The finally block closes the alert on every path, including the one where
                    // LoadServer failed and the alert was never opened.
                    _moduleSolutionScopePane.Console.FastDialog
                        .Alert(IConsoleAlertIcon.Info, text.GetText("msgLoadFolders"));
                    // Connexion SadFsqCli
                    var ciSadFsq = ClientBuilder
                        .NewSadfsq(srv, _cfgConfig);
                    // Only a connected client is handed out; a failed Connect gives null with no
                    // message.
                    if (ciSadFsq.Connect() == AdxServer.CST_RESPONSE_OK)
                    {
                        sadfsqCli = ciSadFsq;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceHelper.Error(ex);
                // Exceptions are shown in a message box whatever the run mode, besides being
                // traced.
                MessageBox.Show(ex.Message, "",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            }
            finally
            {
                _console.FastDialog.CloseAlert();
            }

            return sadfsqCli;
        }

        /// <summary>
        /// UpdateModuleMenuAndToolBar
        /// </summary>
        /// <param name="pScreenType"></param>
        public void UpdateModuleMenuAndToolBar(SolutionScreenType pScreenType)
        {
            // recuperer tous les boutons de la barre d'outils du module
            IToolBarButton[] menuToolsBar = ModuleSolution.ModuleToolBar;

            // Effacement du menu enfoncé
            foreach (IToolBarButton button in menuToolsBar)
            {
                // All toolbar buttons are released first so that only the one for the new screen
                // ends up pushed.
                button.Pushed = false;
            }

            // recuperer tous les boutons du menu du module
            IMenuEntry[] menus = ModuleSolution.ModuleMenu;

            // Effacement du menu enfoncé
            foreach (IMenuEntry menu in menus[0].Childs)
            {
                // Only the children of the first top-level menu entry are unchecked; the checked
                // entry set below is also taken from menus[0].Childs.
                menu.Checked = false;
            }

            // Modifier le menu & la toolbar suivant l'ecran en cours
            switch (pScreenType)
            {
                // Toolbar and menu use the same fixed index per screen: SOLUTION 4, RUNTIMES 5,
                // SCRIPTS 6, SYRACUSES 7, FOLDERS 8, LINKED 9. Reordering the module's buttons or
                // menu entries means changing these numbers; other screen types leave everything
                // released.
                case SolutionScreenType.SOLUTION:
                    menuToolsBar[4].Pushed = true;
                    menus[0].Childs[4].Checked = true;
                    break;
                case SolutionScreenType.RUNTIMES:
                    menuToolsBar[5].Pushed = true;
                    menus[0].Childs[5].Checked = true;
                    break;
                case SolutionScreenType.SYRACUSES:
                    menuToolsBar[7].Pushed = true;
                    menus[0].Childs[7].Checked = true;
                    break;
                case SolutionScreenType.SCRIPTS:
                    menuToolsBar[6].Pushed = true;
                    menus[0].Childs[6].Checked = true;
                    break;
                case SolutionScreenType.LINKED:
                    menuToolsBar[9].Pushed = true;
                    menus[0].Childs[9].Checked = true;
                    break;
                case SolutionScreenType.FOLDERS:
                    menuToolsBar[8].Pushed = true;
                    menus[0].Childs[8].Checked = true;
                    break;
                default:
                    break;
            }
            // The arrays are written back through the setters so ModuleSolution receives the
            // changed Pushed and Checked states.
            ModuleSolution.ModuleToolBar = menuToolsBar;
            ModuleSolution.ModuleMenu = menus;
        }

        /// <summary>
        /// LoadSolutionScreen
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadSolutionResultPane(IAdxSolution padxSol)
        {
            // Pattern shared by every Load*ResultPane method: the current panel must unload and
            // the scope pane must load the solution; && short-circuits, so when unloading fails
            // the solution is not loaded and no panel is built. Each call creates a new panel
            // instance.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionMainPanel(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }
        /// <summary>
        /// LoadRuntimesResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadRuntimesResultPane(IAdxSolution padxSol)
        {
            // Same guard as LoadSolutionResultPane; shows the runtimes panel for the solution.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionRuntimesPanel(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }
        /// <summary>
        /// LoadSyracusesResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadSyracusesResultPane(IAdxSolution padxSol)
        {
            // Same guard as LoadSolutionResultPane; shows the Syracuse components panel.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionSyracusesPanel(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }
        /// <summary>
        /// LoadLinkedResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadLinkedResultPane(IAdxSolution padxSol)
        {
            // Same guard as LoadSolutionResultPane; shows the linked servers panel.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionLinkedServersPanel(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }
        /// <summary>
        /// LoadScriptsResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadScriptsResultPane(IAdxSolution padxSol)
        {
            // Same guard as LoadSolutionResultPane; shows the SQL scripts panel.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionSqlScriptsPanel(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }

        /// <summary>
        /// LoadFoldersResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadFoldersResultPane(IAdxSolution padxSol)
        {
            // Same guard as LoadSolutionResultPane; shows the folders panel, which relies on the
            // folder list methods above.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionFoldersPanel(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }

        /// <summary>
        /// LoadPropertiesResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadPropertiesResultPane(IAdxSolution padxSol)
        {
            // Same guard as LoadSolutionResultPane; shows the properties panel.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionPropertiesPanel(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }

        /// <summary>
        /// LoadMaintenanceResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadMaintenanceResultPane(IAdxSolution padxSol)
        {
            // Same guard as LoadSolutionResultPane; shows the maintenance panel.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                var panel = new SolutionMaintenance(ModuleSolution, padxSol, _cfgConfig);
                _console.SetModulePanel(panel);
            }
        }

        /// <summary>
        /// LoadSolEditorResultPane
        /// </summary>
        /// <param name="padxSol"></param>
        public void LoadSolEditorResultPane(IAdxSolution padxSol)
        {
            // Same guard, then opens solution.xml in a file editor on the solution server.
            if (_console.UnloadModulePanel() && _moduleSolutionScopePane.LoadSolution(padxSol))
            {
                IServer server = ServerProvider.GetServer(padxSol.Server, _cfgConfig);
                // The separator comes from the application component's platform value: CST_UNIX
                // gives '/', any other value '\'. Example: config path /opt/sol1 on a Unix
                // application gives /opt/sol1/solution.xml. The solution must have an application
                // component.
                string solutionPath = padxSol.ConfigPath +
					(padxSol.ComponentApplication.GetStringValue("component.application.platform") == ConfigCST.CST_UNIX ? "/" : "\\") +
					"solution.xml";
                // When the server will not load, the previous panel has already been unloaded and
                // nothing replaces it.
                if (LoadServer(server, _cfgConfig))
                {
                    _console.SetModulePanel(new FileEditorPanel(ModuleSolution, solutionPath, server,
                                                                _cfgConfig));
                }
            }
        }

        /// <summary>
        /// GetXmlValueFromComponent
        /// </summary>
        /// <param name="pComponent"></param>
        /// <param name="solution"></param>
        /// <returns></returns>
        public XmlDocument GetXmlValueFromComponent(IAdxComponent pComponent, IAdxSolution solution)
        {
            // Returns the component's dictionary with every parameter tagged with console values.
            // Failures inside the try come back as ApplicationException carrying errLoadDict and
            // the path; errors from choosing the file name or path propagate as they are.
            XmlDocument xmlSolution = null;

            // Building Dictionary file name
            string dictFileName = GetDictionaryFromComponent(pComponent);

            // Building & identifying Dictionary full path
            string dictFilePath = GetDictionaryFilePath(pComponent, solution, dictFileName);

            XmlDocument xmlRepository = new XmlDocument();
            try
            {
                // loading dictionary file
                TraceHelper.Debug("Loading dictionary file " + dictFilePath +
                        " for component [" + pComponent.Family + "," + pComponent.Type + "]");
                // XmlDocument.Load reads the local file chosen by GetDictionaryFilePath; a missing
                // or malformed file lands in the catch below.
                xmlRepository.Load(dictFilePath);

                IAdxComponent compAdxInst = null;
                bool bNotRetreivedFlag = false;
                CAdxInstall adxInstTmp = null;
                // For DATABASE components a manualconf that reads as false is written back as the
                // text "False", so an empty value becomes explicit before it is tested again.
                if (pComponent.Family == "DATABASE" &&
                    !pComponent.GetBoolValue("component.database.manualconf"))
                {
                    // pour eliminer la valeur chaine vide a l'installation
                    pComponent.SetOrAdd("component.database.manualconf", false.ToString());
                }

                // Components without manualconf set to true, which includes other families unless
                // they carry that key, are compared with the live definition from their server's
                // AdxInstall, matched on Name, Family and Type; a manual database keeps the
                // solution's own component.
                if (!pComponent.GetBoolValue("component.database.manualconf"))
                {
                    // On recupere la valeur actuelle depuis le serveur
                    var srvr = ServerProvider.GetServer(pComponent.ServerName, _cfgConfig);
                    if (LoadAdxInstall(ref adxInstTmp, srvr))
                    {
                            foreach (IAdxComponent adxComp in adxInstTmp.Components)
                            {
                                if (adxComp.Name == pComponent.Name &&
                                    adxComp.Family == pComponent.Family &&
                                    adxComp.Type == pComponent.Type)
                                {
                                    compAdxInst = adxComp;
                                    break;
                                }
                            }
                    }
                    // No match, or an AdxInstall that could not be read, falls back to the
                    // solution's component and raises bNotRetreivedFlag, which later makes
                    // installstatus read UNKNOW.
                    if (compAdxInst == null)
                    {
                        // Not found : mean status is 'SAMEASRUNTIME'
                        bNotRetreivedFlag = true;
                        compAdxInst = pComponent;
                    }
                }
                else
                {
                    compAdxInst = pComponent;
                }



                // Same normalization on the component actually used for current values, which may
                // be the server's copy.
                if (compAdxInst.Family == "DATABASE" &&
                    !compAdxInst.GetBoolValue("component.database.manualconf"))
                {
                    // pour eliminer la valeur chaine vide a l'installation
                    compAdxInst.SetOrAdd("component.database.manualconf", false.ToString());
                }

                // On recupere tous les params du dico
                XmlNodeList paramList = xmlRepository.SelectNodes("/repository/params/param");

                // On nettoie les valeurs de "init, etat de "changé, actuelle
                string[] strTabValues = { "value_current", "value_init", "changed", "updated" };



                // Pour SQL : reinitialiser les valeurs
                List<string> strListDatabase = new List<string> {
                    "database.lornetro.orasid",
                    "database.software.orainternalpwd",
                    "database.software.sqlsystempwd",
                    "database.software.dbhome",
                    "database.software.sqlodbctools",
                    "database.software.oraport",

                    "database.lornetro.oradirscr",
                    "database.lornetro.oradirdat",
                    "database.lornetro.oradirsys",
                    "database.lornetro.oradirtmp",
                    "database.lornetro.oradirundo",
                    "database.lornetro.dbdirtra",

                    "database.lornetro.oradiridx",
                    "database.lornetro.oradirlog1",
                    "database.lornetro.oradirlog2",
                    "database.lornetro.oradirdmp",
                    "database.lornetro.orasizsys",
                    "database.lornetro.orasiztmp",
                    "database.lornetro.oranbprocess",
                    "database.lornetro.oranbfiles",
                    "database.lornetro.orasizundo",
                    "database.lornetro.oraundotimret",

                    "database.software.sqlinternallogin",
                    "database.software.sqlinternalpwd",
                    "database.lornetro.sqlinstance",
                    "database.lornetro.sqlbase",
                    "database.software.dbhome",
                    "database.lornetro.sqldirdat",
                    "database.lornetro.sqlodbc",
                    "database.lornetro.sqldirscr",
                    "database.lornetro.dbdirtra",
                    "database.lornetro.sqldirlog",
                };

                // Starts as a plain server-name comparison with the solution's database, then is
                // replaced by a comparison of full host names. If that resolution throws, for
                // example with no database component, the plain comparison stands. Example: db01
                // and db01.corp.local differ by name but count as local once both resolve to the
                // same full name.
                Boolean bDistantDatabase = compAdxInst.ServerName != solution.ComponentDatabase?.ServerName;
                try
                {
                    string hostCompo = Server.GetFullHostName(compAdxInst.ServerName, _cfgConfig);
                    string hostSolution = Server.GetFullHostName(solution.ComponentDatabase.ServerName, _cfgConfig);
                    bDistantDatabase = hostCompo != hostSolution;
                }
                catch (Exception e)
                {
                    TraceHelper.Error("Error in GetXmlValueFromComponent() - AdxServer.GetFullHostName(" + compAdxInst.ServerName + ") : " + e.Message);
                }



                // Traitement de chaque param du dico un à un
                foreach (XmlNode currentParamFromRepository in paramList)
                {
                    //remove member value_current from the entry
                    String strKey = currentParamFromRepository.Attributes["id"].Value;

                    // suppression des balises utilisées PAR LA CONSOLE (value_current, changed, updated) des fichiers dictionnaires
                    TraceHelper.Debug("Checking unwanted value \"" + currentParamFromRepository.Name +
                                        "\" in dictionary file \"" + dictFilePath + "\" !");
                    // Removes console nodes that a dictionary file may already contain, so
                    // UpdateCurrentValues starts from the file's own definition; each removal is
                    // traced at Error level.
                    foreach (string currentParamName in strTabValues)
                    {
                        XmlNode paramToRemoveNode = currentParamFromRepository.SelectSingleNode("./" + currentParamName);
                        if (paramToRemoveNode != null)
                        {
                            TraceHelper.Error("Deleting unwanted value \"" + paramToRemoveNode.Name +
                                                "\" in dictionary file \"" + dictFilePath + "\"");
                            if (Config.GDEBUG)
                            {
                                TraceHelper.Error(String.Format(_textHelper.GetText("Noeud {0} non valide dans le fichier dictionnaire {1}"), paramToRemoveNode.Name, dictFilePath));
                            }
                            currentParamFromRepository.RemoveChild(paramToRemoveNode);
                        }
                    }

                    // Family-specific changes run before values are added: runtime parameters may
                    // change expert, default and hidden nodes and even set values on both
                    // components; application parameters may change expert only.
                    if (pComponent.Family == "RUNTIME")
                    {
                        // RUNTIME PARAMETERS
                        RuntimeParameters(pComponent, solution, xmlRepository, compAdxInst,
                                          bDistantDatabase, currentParamFromRepository, strKey);
                    }

                    if (pComponent.Family == "APPLICATION")
                    {
                        // APPLICATION PARAMETERS
                        ApplicationParameters(solution, compAdxInst, currentParamFromRepository, strKey);
                    }

                    // With manual database configuration, parameters from strListDatabase are
                    // unlocked; each of them needs a locked child, or the NullReferenceException
                    // fails the whole load.
                    if (compAdxInst.Family == "DATABASE"
                        && compAdxInst.GetBoolValue("component.database.manualconf")
                        && strListDatabase.Contains(strKey))
                    {
                            currentParamFromRepository.SelectSingleNode("./locked").InnerText = Boolean.FalseString;
                    }

                        TraceHelper.Debug(string.Format("Adding current value \"{1}\" in dictionary for component [" + pComponent.Family +
                                                        "," + pComponent.Type + "]", dictFilePath, currentParamFromRepository.Name));

                    // Runs after the family tweaks so defaults changed above are seen when
                    // value_current falls back to the dictionary default.
                    UpdateCurrentValues(pComponent, xmlRepository, compAdxInst, bNotRetreivedFlag, strTabValues,
                                        currentParamFromRepository, strKey);
                }

                // The same in-memory document is returned; the dictionary file on disk is not
                // rewritten.
                xmlSolution = xmlRepository;
            }
            catch (Exception ex)
            {
                TraceHelper.Error(_textHelper.GetText("errLoadDict") + " : " + dictFilePath);
                TraceHelper.Error(ex.StackTrace == null ? "" : ex.StackTrace);
                // The original exception is kept as inner exception for diagnosis.
                throw new ApplicationException(_textHelper.GetText("errLoadDict") + "[" + dictFilePath + "]", ex);
            }
            return xmlSolution;

        }

        /// <summary>
        /// Changes only the expert flag of two application parameters; each must have an expert
        /// child. uncpath leaves expert mode when a UNC path is set or the solution has more than
        /// one main runtime; apachedir leaves it when a path is set and enters it when the helper
        /// reports Apache is not used.
        /// </summary>
        private void ApplicationParameters(IAdxSolution solution, IAdxComponent compAdxInst, XmlNode node,  string paramName)
        {
            if (paramName == "component.application.uncpath")
            {
                if (!String.IsNullOrEmpty(compAdxInst.GetStringValue("component.application.uncpath")))
                {
                    node.SelectSingleNode("./expert").InnerText = Boolean.FalseString;
                }
                else if (solution.ComponentRuntimeMains?.Count > 1)
                {
                    node.SelectSingleNode("./expert").InnerText = Boolean.FalseString;
                }
            }
            if (paramName == "application.http.apachedir")
            {
                // The helper is built only for the apachedir case, from the solution alone.
                SolutionHelper helper = new SolutionHelper(solution, null, _cfgConfig);

                // IF path has been set explicitely
                if (!String.IsNullOrEmpty(compAdxInst.GetStringValue("application.http.apachedir")))
                {
                    node.SelectSingleNode("./expert").InnerText = Boolean.FalseString;

                } else if (!helper.UseApache(solution.ComponentApplication))
                {
                   node.SelectSingleNode("./expert").InnerText = Boolean.TrueString;

                }
            }


        }
        /// <summary>
        /// Adjusts one runtime parameter node by runtime version, database type and database
        /// locality. Besides the XML it may write runtime.odbc.forcedblink, runtime.odbc.dbhome and
        /// runtime.adxd.installservice into both pComponent and compAdxInst, and for dbhome it may
        /// run a directory listing on the runtime host.
        /// </summary>
        private void RuntimeParameters(IAdxComponent pComponent, IAdxSolution solution, XmlDocument xmlComponent,
                                       IAdxComponent compAdxInst, Boolean distantDatabase,XmlNode node, string paramName)
        {
            // 04/10/2017 : New 'expert' mode 
            bool IsIMP6or16 = (pComponent.Version.StartsWith("V16") || pComponent.Version.StartsWith("16") || pComponent.Version.StartsWith("V6"));
            // helper exists only when the solution has a main runtime; each rule using it checks
            // for null, so without a main runtime the installservice and ODBC visibility rules are
            // skipped.
            SolutionHelper helper = null;
            if (pComponent == solution.ComponentDatabase || pComponent.Family == "RUNTIME")
            {
                if (solution.ComponentRuntimeMain != null)
                {
                    XmlDocument _xmlComponent = null;
                    if (pComponent.Family == "RUNTIME")
                        _xmlComponent = pComponent.ToXml();
                    helper = new SolutionHelper(solution, _xmlComponent, _cfgConfig);
                }
            }

            // adxserviceusr: outside IsIMP6or16 the default is emptied. Inside it a default node
            // is ensured and set to root only for a runtime path starting with '/'; a Windows path
            // leaves any existing default text unchanged.
            if (paramName == "runtime.login.adxserviceusr")
            {
                if (!IsIMP6or16)
                {
                    if (node.SelectSingleNode("./default") == null)
                    {
                        node.AppendChild(xmlComponent.CreateElement("default"));
                    }
                    node.SelectSingleNode("./default").InnerText = "";
                }
                else
                {
                    if (node.SelectSingleNode("./default") == null)
                    {
                        node.AppendChild(xmlComponent.CreateElement("default"));
                    }

                    if (pComponent.Path.StartsWith("/"))
                    {
                        node.SelectSingleNode("./default").InnerText = "root";
                    }
                }
            }
            // runtime.odbc.tools: ORACLE is left alone; SQLSERVER and AZUREPOOL leave expert mode
            // when the database is remote or a value is set; POSTGRESQL leaves expert mode in
            // every case.
            if (paramName == "runtime.odbc.tools")
            {
                // The solution must have a database component; its Type is upper-cased here, while
                // the dbhome switch below compares it as is.
                switch (solution.ComponentDatabase.Type?.ToUpper())
                {
                    case "ORACLE":
                        break;
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        if (distantDatabase || !String.IsNullOrEmpty(compAdxInst.GetStringValue("runtime.odbc.tools")))
                        {
                            node.SelectSingleNode("./expert").InnerText = Boolean.FalseString;
                        }
                        break;
                    case "POSTGRESQL":
                        node.SelectSingleNode("./expert").InnerText = Boolean.FalseString;
                        break;
                }
            }
            // runtime.odbc.dbhome: behaviour depends on the database type, and for ORACLE may
            // change other parameters and component values too.
            if (paramName == "runtime.odbc.dbhome")
            {
                switch (solution.ComponentDatabase.Type)
                {
                    case "ORACLE":
                        // ORACLE: expert is cleared unless IsIMP6or16 holds and no value is set.
                        // Example: version V6 with empty dbhome keeps expert; version 12 with
                        // empty dbhome clears it.
                        if (!IsIMP6or16 || !String.IsNullOrEmpty(compAdxInst.GetStringValue("runtime.odbc.dbhome")))
                            node.SelectSingleNode("./expert").InnerText = Boolean.FalseString;

                        // Remote database outside IsIMP6or16: forcedblink becomes true in the
                        // dictionary default and on both components when already set or when the
                        // database is not manually configured; the forcedblink parameter must
                        // exist in the dictionary.
                        if (!IsIMP6or16 && distantDatabase)
                        {
                            if (compAdxInst.GetBoolValue("runtime.odbc.forcedblink") || !solution.ComponentDatabase.GetBoolValue("component.database.manualconf"))
                            {
                                if (xmlComponent.SelectSingleNode("/repository/params/param[@id='runtime.odbc.forcedblink']/default") == null)
                                {
                                    xmlComponent.SelectSingleNode("/repository/params/param[@id='runtime.odbc.forcedblink']").AppendChild(xmlComponent.CreateElement("default"));
                                }
                                xmlComponent.SelectSingleNode("/repository/params/param[@id='runtime.odbc.forcedblink']/default").InnerText = "true";
                                pComponent.Set("runtime.odbc.forcedblink", true.ToString());
                                compAdxInst.Set("runtime.odbc.forcedblink", true.ToString());
                            }
                            // Si il y a deja un chemin cohérent dans la configuration l'expert reste décoché
                            if (compAdxInst.ContainsKey("runtime.odbc.dbhome"))
                            {
                                // A non-blank dbhome already present ends the case here, so the
                                // remote listing below only fills an empty value.
                                if (!String.IsNullOrEmpty(compAdxInst.GetStringValue("runtime.odbc.dbhome")?.Trim()))
                                {
                                    break;
                                }
                            }



                            string stdoutForlder;
                            string stderrForlder;

                            // Connects a new Sadfsq client to the runtime's server and lists
                            // instant client folders under the runtime installation path.
                            ISadFsq sadFsqClient = ClientBuilder.NewSadfsq(ServerProvider.GetServer(pComponent.ServerName, _cfgConfig), _cfgConfig);
                            sadFsqClient.Connect();
                            // Despite its name, version holds the runtime installation path, and
                            // is replaced below by the chosen folder.
                            string version = pComponent.Path; // 12.2.0.1.0
                            // dbver of the database component, when set, steers
                            // GetBestInstantClient toward a folder name containing it.
                            string wishedInstantClientVersion = solution.ComponentDatabase.GetStringValue("database.software.dbver"); // 12.2 or non-defini 18C, 19C ...


                            // Unix: ls -d -1 with a glob prints one full path per line, so the
                            // chosen line is used as is; the path is single-quoted for the shell.
                            if (version.StartsWith("/")) // Unix
                            {
                                sadFsqClient.RunUnixCmd("ls -d -1 " + QuoteUnixPath(version) + "/instantclient*", false, out stdoutForlder, out stderrForlder);
                                version = GetBestInstantClient(stdoutForlder, wishedInstantClientVersion);
                            }
                            else // win32
                            {
                                // Windows: dir /b prints bare names filtered by findstr, so the
                                // runtime path and a backslash are put in front. Example: path
                                // D:\rt and line instantclient_19 give D:\rt\instantclient_19.
                                sadFsqClient.RunDosCmd("dir /b " + QuoteDosPath(version) + " | findstr instantclient", out stdoutForlder, out stderrForlder);
                                // Prendre la derniere instantclient - le split marche, la liste peut ne pas etre triee, j'ai choisi de la mettre en ordre decroissant
                                version = version + "\\" + GetBestInstantClient(stdoutForlder, wishedInstantClientVersion);
                            }


                            // Written to both components so value_init and value_current hold the
                            // same path and the parameter does not show as updated.
                            pComponent.Set("runtime.odbc.dbhome", version);
                            compAdxInst.Set("runtime.odbc.dbhome", version);
                        }
                        break;
                    // SQLSERVER and AZUREPOOL: expert is cleared only for a remote database whose
                    // runtime version has no sqlcmd according to SolutionHelper.HasSqlCmd.
                    case "SQLSERVER":
                    case "AZUREPOOL":
                        if (distantDatabase && !SolutionHelper.HasSqlCmd(pComponent.Version))
                            node.SelectSingleNode("./expert").InnerText = Boolean.FalseString;
                        break;
                    case "POSTGRESQL":
                        break;
                }
            }

            // Install Service Option -- Windows only
            if (helper != null && helper.IsWinRuntimePlatform() && paramName == "runtime.adxd.installservice")
            {
                // On Windows runtimes installservice is marked hidden and then removed from the
                // dictionary, so the console never offers it; the node must have a hidden child.
                node.SelectSingleNode("./hidden").InnerXml = Boolean.TrueString;
                node.ParentNode.RemoveChild(node);
            }

            // Start with Linux server ( after install ), check 'Install service'
            if (helper != null && helper.IsLinuxRuntimePlatform() && paramName == "runtime.adxd.installservice" && pComponent.Status == CAdxComponentStatus.IDLE)
            {
                // On Linux, a runtime whose status is IDLE gets installservice defaulted and set
                // to true on both components.
                node.SelectSingleNode("./default").InnerText = Boolean.TrueString;
                pComponent.Set("runtime.adxd.installservice", true.ToString());
                compAdxInst.Set("runtime.adxd.installservice", true.ToString());
            }

            // SQL Server ODBC connection parameters
            if (helper != null)
            {
                // The three ODBC connection parameters are shown only when the database type is
                // SQLSERVER, compared case-insensitively; for every other type, AZUREPOOL
                // included, they are hidden. Each needs a hidden child.
                HashSet<string> sqlserverOdbcParameters = new HashSet<string>()
                {
                    "runtime.connection.trustservercertificate",
                    "runtime.connection.odbcencrypt",
                    "runtime.connection.hostnameincert"
                };

                if (solution.ComponentDatabase.Type?.ToUpper() == "SQLSERVER")
                {
                    if (sqlserverOdbcParameters.Contains(paramName))
                    {
                        node.SelectSingleNode("./hidden").InnerXml = Boolean.FalseString;
                    }
                }
                else
                {
                    if (sqlserverOdbcParameters.Contains(paramName))
                    {
                        node.SelectSingleNode("./hidden").InnerXml = Boolean.TrueString;
                    }
                }
            }
        }

        private static string QuoteUnixPath(string path)
        {
            // Wraps the path in single quotes and turns each embedded quote into '\'' (close,
            // escaped quote, reopen). Example: /a'b becomes '/a'\''b'. Null becomes ''.
            return "'" + (path ?? "").Replace("'", "'\\''") + "'";
        }

        private static string QuoteDosPath(string path)
        {
            // Wraps the path in double quotes after deleting any embedded double quote. Example:
            // C:\a"b becomes "C:\ab". Null becomes "".
            return "\"" + (path ?? "").Replace("\"", "") + "\"";
        }

        /// <summary>
        /// Picks one line of a listing: the first line containing dbVersion when one is given,
        /// otherwise the last non-empty line; null for empty output. Example: instantclient_11_2
        /// and instantclient_12_2 with dbVersion 11_2 give the first, with no dbVersion the second.
        /// </summary>
        private string GetBestInstantClient(string strOut, String dbVersion)
        {
            StringReader stdout = new StringReader(strOut);
            string best = null;
            string strLineOut;
            while ((strLineOut = stdout.ReadLine()) != null)
            {
                if (!String.IsNullOrEmpty(strLineOut))
                {
                    //  Discrete version, choose last one 11.2.0.4
                    best = strLineOut;
                }

                // Match version N.nn.0.n. found , break;(19.10.0.0)
                if (!String.IsNullOrEmpty(dbVersion)) {
                    if (strLineOut.IndexOf(dbVersion) >= 0)
                    {
                        best = strLineOut;
                        break;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Adds or refreshes the four console nodes on one parameter: value_init holds the
        /// solution's value (pComponent), value_current the server's (compAdxInst) or the
        /// dictionary default, updated tells whether the two differ, and changed whether the
        /// default was used.
        /// </summary>
        private static void UpdateCurrentValues(IAdxComponent pComponent, XmlDocument xmlComponent, IAdxComponent compAdxInst,
                                         Boolean bNotRetreivedFlag, string[] strTabValues, XmlNode node, string strKey)
        {
            // Etape 2 : Ajouter les nouvelles balises utilisées par la console ("value_current", "changed", "updated") dans chaque node du fichier dictionnaire
            foreach (string currentNodeName in strTabValues)
            {
                XmlNode currentParamValueNode;
                // An existing child is reused; a new one is created here and appended only at the
                // end, once its text is set.
                if (node.SelectSingleNode("./" + currentNodeName) != null)
                {
                    currentParamValueNode = node.SelectSingleNode("./" + currentNodeName);
                }
                else
                {
                    currentParamValueNode = xmlComponent.CreateElement(currentNodeName);
                }

                string strValueFromSolution = pComponent.GetStringValue(strKey);
                string strValueFromComponentOrNewComponent = compAdxInst.GetStringValue(strKey);
                string strDefautFromDico = "";

                // Identity keys take their value from the component properties instead of the key
                // store: .name, .family and .type read Name, Family and Type, and the server side
                // is made equal so they never show as updated.
                if (strKey.EndsWith(".name"))
                {
                    strValueFromSolution = pComponent.Name;
                    strValueFromComponentOrNewComponent = strValueFromSolution;
                }
                if (strKey.EndsWith(".family"))
                {
                    strValueFromSolution = pComponent.Family;
                    strValueFromComponentOrNewComponent = strValueFromSolution;
                }
                if (strKey.EndsWith(".type"))
                {
                    strValueFromSolution = pComponent.Type;
                    strValueFromComponentOrNewComponent = strValueFromSolution;
                }
                // .servername: the current value follows the solution's value, so a different name
                // on the server does not mark the parameter updated.
                if (strKey.EndsWith(".servername"))
                {
                    strValueFromComponentOrNewComponent = strValueFromSolution;
                }
                // An empty or null manualconf is shown as "False" on both sides.
                if (strKey.EndsWith(".manualconf"))
                {
                    if (strValueFromSolution == null || strValueFromSolution == "")
                    {
                        strValueFromSolution = false.ToString();
                    }
                    strValueFromComponentOrNewComponent = strValueFromSolution;
                }
                // Cas special : on n'a pas recuperé les valeurs via le AdxAdmin -> Il n'y a pas eu d'exception lors de l'execution
                // du AdxAdmin mais on n'a pas récupéré d'AdxInstall
                if (strKey.EndsWith(".installstatus") && bNotRetreivedFlag)
                {
                    // Component not found on the server: installstatus reads UNKNOW on both sides,
                    // and no dictionary default is looked up.
                    strValueFromSolution = "UNKNOW";
                    strValueFromComponentOrNewComponent = "UNKNOW";
                }
                // Sinon on recupère la valeur par defaut depuis le dictionaire
                else
                {
                    // The default comes from the default child, else from valueinit, else stays
                    // empty.
                    if (node.SelectSingleNode("./default") != null)
                        strDefautFromDico = node.SelectSingleNode("./default").InnerText;
                    else if (node.SelectSingleNode("./valueinit") != null)
                        strDefautFromDico = node.SelectSingleNode("./valueinit").InnerText;
                }

                // Dans chaque balise parametre du dico ( :repository.params.param ) :
                switch (currentNodeName)
                {
                    // je copie la valeur actuelle depuis l'AdxAdmin
                    case "value_current":
                        // Falls back to the dictionary default only when the server value is
                        // empty, equals the solution value, and a default exists. Example: server
                        // "", solution "", default X gives X; server "", solution "Y" keeps "".
                        if (string.IsNullOrEmpty(strValueFromComponentOrNewComponent) && (strValueFromSolution == strValueFromComponentOrNewComponent && strDefautFromDico != ""))
                        {
                            currentParamValueNode.InnerText = strDefautFromDico;
                        }
                        else
                        {
                            currentParamValueNode.InnerText = strValueFromComponentOrNewComponent;
                        }
                        break;

                    // je copie la valeur actuelle depuis l'AdxAdmin
                    case "value_init":
                        currentParamValueNode.InnerText = strValueFromSolution;
                        break;

                    // Je compare les 2 valeurs (solution ADX & serveur) pour déterminer si le parametre a été modifié
                    case "changed":
                        // Same condition as value_current: True exactly when value_current was
                        // filled from the dictionary default.
                        if (string.IsNullOrEmpty(strValueFromComponentOrNewComponent) && (strValueFromSolution == strValueFromComponentOrNewComponent && strDefautFromDico != ""))
                        {
                            currentParamValueNode.InnerText = Boolean.TrueString;
                        }
                        else
                        {
                            currentParamValueNode.InnerText = Boolean.FalseString;
                        }
                        break;
                    case "updated":
                        // Plain string comparison, so null on one side and "" on the other count
                        // as different.
                        currentParamValueNode.InnerText = strValueFromSolution == strValueFromComponentOrNewComponent ? Boolean.FalseString : Boolean.TrueString;
                        break;
                }

                // Only newly created nodes are appended; reused ones are already children.
                if (node.SelectSingleNode("./" + currentNodeName) == null)
                {
                    node.AppendChild(currentParamValueNode);
                }
            }
        }

        /// <summary>
        /// GetDictionaryFilePath
        /// </summary>
        /// <param name="pComponent"></param>
        /// <param name="solution"></param>
        /// <param name="dictFileName"></param>
        /// <returns></returns>
        private String GetDictionaryFilePath(IAdxComponent pComponent, IAdxSolution solution,
                                                     String dictFileName)
		{
			// Resolves the dictionary file in up to three steps: folder named after the full
			// runtime version, then the release from GetMajorX3Version, then the nearest lower
			// version folder or the dictionary root. An ApplicationException is thrown only when
			// the last candidate is missing.
			TraceHelper.Debug("Determining dictionary directory name for component [" + pComponent.Family +
								", " + pComponent.Type + "], dictFileName: " + dictFileName);

			// Getting general solution directory
			string dictDirectory;
            // The dictionary root comes from the module parameter when the configuration has it,
            // else from the default resources directory plus the default dictionary folder.
            if (_cfgConfig.ContainsKey(_cfgConfig.GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_DICTIONARY_DIRECTORY_KEY)))
			{
                dictDirectory = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_DICTIONARY_DIRECTORY_KEY));
			}
			else
			{
                dictDirectory = ResourceHelper.GetDefaultResourcesDirectory() + Config.LocalPlatformSep
						+ ConfigCST.CST_DEFAULT_DICTIONARY_DIRECTORY;
            }

			// Getting runtime version ( IMP in FULL mode )
			string runtimeVersion = pComponent.Version;
            SolutionHelper helper = null;
            // Database and runtime components use the main runtime's raw version from
            // SolutionHelper; other components, or any component when the solution has no main
            // runtime, use their own Version.
            if (pComponent == solution.ComponentDatabase || pComponent.Family == "RUNTIME")
            {
                if (solution.ComponentRuntimeMain != null)
                {
                    XmlDocument _xmlComponent = null;
                    if (pComponent.Family == "RUNTIME")
                        _xmlComponent = pComponent.ToXml();
                    helper = new SolutionHelper(solution, _xmlComponent, _cfgConfig);
                    runtimeVersion = helper.GetRawRuntimeVersion();
                }
            }

            // Determining dictionary path
            string dictFilePath = dictDirectory + Config.LocalPlatformSep + runtimeVersion + Config.LocalPlatformSep + dictFileName;

            TraceHelper.Debug("Search Dictionary file from " + runtimeVersion + " (1/3) : " + dictFilePath);

            // We didn't find, let's use release only (R099) - removing CU(s) version
			if (!File.Exists(dictFilePath))
			{

                // Second try: the release part of the version only.
                string runtimeReleaseVersion = ParseHelper.GetMajorX3Version(runtimeVersion);
                dictFilePath = dictDirectory + Config.LocalPlatformSep +
                        runtimeReleaseVersion + Config.LocalPlatformSep +
                        dictFileName;

                TraceHelper.Debug("Search Dictionary file from " + runtimeReleaseVersion + "  (2/3) : " + dictFilePath);
				
                // Didn't find ? Let's try lastest version available ...
                if (!File.Exists(dictFilePath))
                {
                    // Third try: the highest version folder strictly below the release. Example:
                    // folders 11.0, 12.0 and 13.0 with release 12.5 give 12.0; with no lower
                    // folder the dictionary root itself is tried.
                    DirectoryInfo lastDict = BestDictionaryDir(dictDirectory, runtimeReleaseVersion);
                    if (lastDict != null)
                    {

                        dictFilePath = dictDirectory + Config.LocalPlatformSep + lastDict.Name + Config.LocalPlatformSep + dictFileName;
                        TraceHelper.Debug("Best Dictionary file found for version " + runtimeReleaseVersion + ": " + lastDict.Name + " (3/3) : " + dictFilePath);
                    }
                    else {
                        // Dictionary in dictionary root dir 
                        dictFilePath = dictDirectory + Config.LocalPlatformSep + dictFileName; 
                    }
                    if (!File.Exists(dictFilePath))
                    {
                        TraceHelper.Error(String.Format(_textHelper.GetText("Dictionary file \"{0}\" does not exist !"), dictFilePath));
                        throw new ApplicationException(_textHelper.GetText("errLoadDict") + "[" + dictFilePath + "]");
                    }

                    TraceHelper.Debug("Dictionary file used [" + dictFilePath + "]. Component [" + pComponent.Family + ", " + pComponent.Type + "]");
                }
            }

			return dictFilePath;
		}

        /// <summary>
        /// Maps parseable folder names to versions; names ExtractVersion cannot parse are ignored,
        /// and when two names give the same version the first one listed is kept.
        /// </summary>
        internal static DirectoryInfo BestDictionaryDir(string dictDirectory, string majorVersion) {
            Dictionary< Version, DirectoryInfo> dicVers = new Dictionary< Version, DirectoryInfo>();
            // A missing dictionary root makes GetDirectories throw DirectoryNotFoundException,
            // which reaches the caller.
            DirectoryInfo[] oneDir = new DirectoryInfo(dictDirectory).GetDirectories();

            foreach(DirectoryInfo dir in oneDir)
            {
                Version v = ParseHelper.ExtractVersion(dir.Name);
                if (v != null && !dicVers.ContainsKey(v))
                {
                    dicVers.Add(v, dir);
                }
            }

            Version majorVersionOnly = ParseHelper.ExtractVersion(majorVersion);
            Version requiredVer = null;
            // Keeps the largest version strictly below majorVersion. When majorVersion cannot be
            // parsed, the comparison with null is false for every entry and null is returned.
            foreach (KeyValuePair <Version, DirectoryInfo> kv in dicVers)
            {
                if (kv.Key < majorVersionOnly)
                {
                    if (requiredVer == null)
                    {
                        requiredVer = kv.Key;
                    } else if (kv.Key > requiredVer)
                    {
                        requiredVer = kv.Key;
                    }
                }
            }

            DirectoryInfo rDir = null;
            if (requiredVer != null)
            {
                rDir = dicVers[requiredVer];
            }
            // Null tells GetDictionaryFilePath to fall back to the dictionary root.
            return rDir;
        }

        /// <summary>
        /// Get CAdxRequirements from components family&amp;type
        /// </summary>
        internal CAdxRequirements GetRequirements(string componentFamily, string componentType, IAdxSolution solution) {
            // Builds a throwaway component with only Family and Type so the dictionary file can be
            // found; for RUNTIME the path follows the solution's main runtime version, other
            // families use this component's own Version.
            var component = new CAdxComponent(_cfgConfig) {
                Family = componentFamily,
                Type = componentType
            };

            return GetRequirements(solution, component);
        }

        /// <summary>
        /// Loads the requirements from the component's dictionary file
        /// </summary>
        /// <param name="solution"></param>
        /// <returns></returns>
        internal CAdxRequirements GetRequirements(IAdxSolution solution, CAdxComponent component)
        {

            // Choosing the name and path happens outside the try, so those exceptions reach the
            // caller; only load and parse errors become a null result.
            string dictFileName = GetDictionaryFromComponent(component);
            string dictFilePath = GetDictionaryFilePath(component, solution, dictFileName);
            // loading dictionary file
            XmlDocument xmlRepository = new XmlDocument();
            try
            {
                TraceHelper.Debug("Loading dictionary file " + dictFilePath +
                        " for component [" + component.Family + "," + component.Type + "]");
                xmlRepository.Load(dictFilePath);
                CAdxRequirements req = new CAdxRequirements();
                req.LoadRequirements(xmlRepository);
                return req;
            }
            catch (Exception ex)
            {
                TraceHelper.Debug("Error while loading Requirements: " + ex.Message);
                return null;
            }


        }

        /// <summary>
        /// GetDictionaryFromComponent
        /// </summary>
        /// <param name="pComponent"></param>
        /// <returns></returns>
        internal string GetDictionaryFromComponent(IAdxComponent pComponent)
        {
            string nomDictionnaire;
            // Family chooses where the file name comes from: the configured module parameter
            // first, the built-in default when the configuration returns null. The match is
            // case-sensitive and an unknown family throws ArgumentException.
            switch (pComponent.Family)
            {
                // Cas 1 : Application
                case "APPLICATION":
                    // Only null is replaced by the default; an empty configured value is used as
                    // it is.
                    nomDictionnaire = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_APPLICATION_KEY));
                    if (nomDictionnaire == null)
                    {
                        nomDictionnaire = SolutionCST.CST_DEFAULT_DICTIONARY_APPLICATION_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + nomDictionnaire);
                    }
                    break;

                case "RUNTIME":
                    nomDictionnaire = GetDictionaryRuntimeFromComponent(pComponent);
                    break;
                case "DATABASE":
                    nomDictionnaire = GetDictionaryDatabaseFromComponent(pComponent);
                    break;
                // Cas 4 : Syracuse
                case "SYRACUSE":
                    nomDictionnaire = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_SYRACUSE_KEY));
                    if (nomDictionnaire == null)
                    {
                        nomDictionnaire = SolutionCST.CST_DEFAULT_DICTIONARY_SYRACUSE_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + nomDictionnaire);
                    }
                    break;
                default:
                    TraceHelper.Error(string.Format("Error in GetDictionaryFromComponent(pComponent) : {0}",
                        pComponent));
                    throw new ArgumentException(_textHelper.GetText("errLoadDict"));
            }

            return nomDictionnaire;
        }

        /// <summary>
        /// RUNTIME types MAIN, FULL and TEST each have their own key and default; any other type
        /// throws ArgumentException.
        /// </summary>
        private string GetDictionaryRuntimeFromComponent(IAdxComponent pComponent)
        {
            string nomDictionnaire;
            switch (pComponent.Type)
            {
                case "MAIN":
                    nomDictionnaire = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_RUNTIME_MAIN_KEY));
                    if (nomDictionnaire == null)
                    {
                        nomDictionnaire = SolutionCST.CST_DEFAULT_DICTIONARY_RUNTIME_MAIN_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + nomDictionnaire);
                    }
                    break;

                case "FULL":
                    nomDictionnaire = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_RUNTIME_FULL_KEY));
                    if (nomDictionnaire == null)
                    {
                        nomDictionnaire = SolutionCST.CST_DEFAULT_DICTIONARY_RUNTIME_FULL_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + nomDictionnaire);
                    }
                    break;

                case "TEST":
                    nomDictionnaire = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_RUNTIME_TEST_KEY));
                    if (nomDictionnaire == null)
                    {
                        nomDictionnaire = SolutionCST.CST_DEFAULT_DICTIONARY_RUNTIME_TEST_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + nomDictionnaire);
                    }
                    break;

                default:
                    TraceHelper.Error(string.Format("Error in GetDictionaryFromComponent(pComponent) / RUNTIME : {0}",
                        pComponent));
                    throw new ArgumentException(_textHelper.GetText("errLoadDict"));
            }
            return nomDictionnaire;
        }

        private string GetDictionaryDatabaseFromComponent(IAdxComponent pComponent)
        {

            string dictFileName;
            // The type is upper-cased first, so oracle and ORACLE choose the same file; AZUREPOOL
            // has its own key apart from SQLSERVER, and a null type reaches the default branch and
            // throws.
            switch (pComponent.Type?.ToUpper())
            {
                // ORACLE
                case "ORACLE":
                    dictFileName = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_ORACLE_KEY));
                    if (dictFileName == null)
                    {
                        dictFileName = SolutionCST.CST_DEFAULT_DICTIONARY_ORACLE_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + "," + pComponent.Type + "] : " + dictFileName);
                    }
                    break;

                // SQLSERVER
                case "SQLSERVER":
                    dictFileName = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_SQLSERVER_KEY));
                    if (dictFileName == null)
                    {
                        dictFileName = SolutionCST.CST_DEFAULT_DICTIONARY_SQLSERVER_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + dictFileName);
                    }
                    break;

                case "AZUREPOOL":
                    dictFileName = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_SQLSERVER_AZURE_KEY));
                    if (dictFileName == null)
                    {
                        dictFileName = SolutionCST.CST_DEFAULT_DICTIONARY_SQLSERVER_AZURE_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + dictFileName);
                    }
                    break;

                // POSTGRESQL
                case "POSTGRESQL":
                    dictFileName = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_DICTIONARY_POSTGRESQL_KEY));
                    if (dictFileName == null)
                    {
                        dictFileName = SolutionCST.CST_DEFAULT_DICTIONARY_POSTGRESQL_FILE;
                        TraceHelper.Debug("Using default dictionary file name for component ["
                                    + pComponent.Family + ", " + pComponent.Type + "] : " + dictFileName);
                    }
                    break;

                default:
                    TraceHelper.Error(string.Format("Error in GetDictionaryFromComponent(pComponent)  / DATABASE : {0}",
                        pComponent));

                    throw new ArgumentException(_textHelper.GetText("errLoadDict") + " DATABASE " +
                                                (pComponent.Type?.ToUpper()));
            }
            return dictFileName;
    }

        /// <summary>
        /// GetComponentFromXmlValue
        /// </summary>
        /// <param name="pxmldoc"></param>
        /// <returns></returns>
        public IAdxComponent GetComponentFromXmlValue(XmlDocument pxmldoc)
        {
            // Inverse of GetXmlValueFromComponent: builds a flat module element with one child per
            // parameter id holding its value_current text, then lets the factory create a
            // component of the detected family and load it with FromXml. Each parameter needs a
            // value_current child.
            XmlDocument srcDom = new XmlDocument();
            srcDom.LoadXml("<module name=\"\" type=\"UNKNOW\" family=\"\"/>");

            foreach (XmlNode node in pxmldoc.SelectNodes("/repository/params/param"))
            {
                // The parameter id becomes the element name; dotted ids such as
                // component.runtime.name are valid XML names.
                XmlNode newNode = srcDom.CreateElement(node.Attributes["id"].InnerText);
                srcDom.DocumentElement.AppendChild(newNode);
                newNode.InnerText = node.SelectSingleNode("./value_current").InnerText;

                // A component.<family>.name parameter supplies the module name and, upper-cased,
                // the family from its second segment. Example: component.runtime.name = RT1 gives
                // name RT1 and family RUNTIME.
                if (node.Attributes["id"].InnerText.StartsWith("component.")
                    && node.Attributes["id"].InnerText.EndsWith(".name"))
                {
                    srcDom.DocumentElement.Attributes["name"].InnerText = node.SelectSingleNode("./value_current").InnerText;
                    srcDom.DocumentElement.Attributes["family"].InnerText = node.Attributes["id"].InnerText.Split('.')[1].ToUpper();
                }
            }

            // Without such a parameter the family stays empty when the factory is called; the type
            // attribute stays UNKNOW in every case.
            IAdxComponent compTmp =
                CAdxComponentFactory.GetAdxComponentFromType(srcDom.DocumentElement.Attributes["family"].InnerText, true, _cfgConfig);
            compTmp.FromXml(srcDom);
            return compTmp;
        }

        private bool IsDbManualConf(XmlDocument pxmlDocDico, string pstrPrefix)
        {
            // bool.Parse accepts True or False in any case; a missing node or other text throws,
            // and the callers' catch turns that into a null datatype.
            return bool.Parse(pxmlDocDico.SelectSingleNode(pstrPrefix +
                                                                "/params/param[@id='component.database.manualconf']/value_current").InnerText);
        }

        /// <summary>
        /// Get database type  SQLSERVER specific case
        /// </summary>
        /// <param name="pxmlDocDico"></param>
        /// <param name="pstrPrefix"></param>
        /// <param name="pxmlNodeParam"></param>
        /// <param name="pstrNodeId"></param>
        /// <returns>Windows or Unix type</returns>
        public XmlNode GetDatatypeForParamSQLServer(XmlDocument pxmlDocDico, string pstrPrefix, XmlNode pxmlNodeParam, string pstrNodeId, Config config)
        {
            // Builds the choice list for one parameter when the database is SQLSERVER. Any
            // exception, including an unreadable manualconf, is logged at Debug and returns null,
            // so the caller gets no choices.
            XmlNode xmlNodeValues = null;
            try
            {
                switch (pstrNodeId)
                {
                    // sqlinstance, dbhome and sqlodbctools use the plain dictionary datatype under
                    // manual configuration and query the host otherwise; the runtime ODBC
                    // parameters query the host in every case.
                    case "database.lornetro.sqlinstance":
                        //Manual
                        if (IsDbManualConf(pxmlDocDico, pstrPrefix))
                        {
                            xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam, pstrNodeId,
                                                                     config);
                        }
                        else //Auto
                        {
                            xmlNodeValues = GetDatatypeForParamSqlInstance(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                           pstrNodeId, config);
                        }
                        break;
                    case "database.software.dbhome":
                        if (IsDbManualConf(pxmlDocDico, pstrPrefix))
                        {
                            xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam, pstrNodeId,
                                                                     config);
                        }
                        else
                        {
                            xmlNodeValues = GetDatatypeForParamDbHomeSql(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                          pstrNodeId, config);
                        }
                        break;
                    case "database.software.sqlodbctools":
                        if (IsDbManualConf(pxmlDocDico, pstrPrefix))
                        {
                            xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam, pstrNodeId,
                                                                     config);
                        }
                        else
                        {
                            // Verif le numero de version puis comparer
                            xmlNodeValues = GetDatatypeForParamSqlOdbctools(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                             pstrNodeId, config);
                        }
                        break;
                    case "runtime.odbc.tools":
                        xmlNodeValues = GetDatatypeForParamSqlOdbctools(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                         pstrNodeId, config);
                        break;
                    case "runtime.odbc.dbhome":
                        xmlNodeValues = GetDatatypeForParamDbHomeSql(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                      pstrNodeId, config);
                        break;
                    case "application.http.apachedir":
                        xmlNodeValues = base.GetDatatypeForParamApachedir(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;

                    case "component.application.uncpath":
                        xmlNodeValues = GetDatatypeForParamUNC(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;
                    case "runtime.powershell.path":
                        xmlNodeValues = GetDatatypeForParamPowershell(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;




                    // Parameters without a specific rule use the dictionary's own datatype from
                    // the base class.
                    default:
                        xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam, pstrNodeId,
                                                                 config);
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceHelper.Debug(ex);
            }

            return xmlNodeValues;
        }

        /// <summary>
        /// Get database type  PostgreSQL specific case
        /// </summary>
        /// <param name="pxmlDocDico"></param>
        /// <param name="pstrPrefix"></param>
        /// <param name="pxmlNodeParam"></param>
        /// <param name="pstrNodeId"></param>
        /// <returns>Windows or Unix type</returns>
        public XmlNode GetDatatypeForParamAuroraPostgreSQL(XmlDocument pxmlDocDico, string pstrPrefix, XmlNode pxmlNodeParam, string pstrNodeId, Config config)
        {
            // Same dispatch for POSTGRESQL: only runtime.odbc.tools has its own host lookup, and
            // no parameter depends on manualconf.
            XmlNode xmlNodeValues = null;
            try
            {
                switch (pstrNodeId)
                {
                    case "runtime.odbc.tools":
                        xmlNodeValues = GetDatatypeForParamPostgreSQLOdbctools(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                               pstrNodeId, config);
                        break;

                    case "application.http.apachedir":
                        xmlNodeValues = base.GetDatatypeForParamApachedir(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;

                    case "component.application.uncpath":
                        xmlNodeValues = GetDatatypeForParamUNC(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;

                    case "runtime.powershell.path":
                        xmlNodeValues = GetDatatypeForParamPowershell(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;

                    default:
                        xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam, pstrNodeId,
                                                                 config);
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceHelper.Debug(ex);
            }

            return xmlNodeValues;
        }

        /// <summary>
        /// Get database type  ORACLE specific case
        /// </summary>
        /// <param name="pxmlDocDico"></param>
        /// <param name="pstrPrefix"></param>
        /// <param name="pxmlNodeParam"></param>
        /// <param name="pstrNodeId"></param>
        /// <returns>Windows or Unix type</returns>
        public XmlNode GetDatatypeForParamOracle(XmlDocument pxmlDocDico, string pstrPrefix, XmlNode pxmlNodeParam, string pstrNodeId, Config config)
        {
            // ORACLE dispatch: database.software.dbhome queries the host when manualconf is false
            // and uses the dictionary datatype otherwise; runtime.odbc.dbhome queries the host in
            // every case.
            XmlNode xmlNodeValues = null;
            try
            {
                switch (pstrNodeId)
                {
                    case "database.software.dbhome":
                        if (
                            !bool.Parse(
                                pxmlDocDico.SelectSingleNode(pstrPrefix +
                                                             "/params/param[@id='component.database.manualconf']/value_current").InnerText))
                        {
                            xmlNodeValues = GetDatatypeForParamDbHomeOra(pxmlDocDico, pstrPrefix,
                                                                          pxmlNodeParam, pstrNodeId, config);
                        }
                        else
                        {
                            xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                      pstrNodeId, config);
                        }
                        break;
                    case "runtime.odbc.dbhome":
                        xmlNodeValues = GetDatatypeForParamDbHomeOra(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                      pstrNodeId, config);
                        break;

                    case "component.application.uncpath":
                        xmlNodeValues = GetDatatypeForParamUNC(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;

                    case "application.http.apachedir":
                        xmlNodeValues = base.GetDatatypeForParamApachedir(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;

                    case "runtime.powershell.path":
                        xmlNodeValues = GetDatatypeForParamPowershell(pxmlDocDico, pstrPrefix,
                                                                            pxmlNodeParam, pstrNodeId, config);
                        break;

                    default:
                        xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam, pstrNodeId,
                                                                 config);
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceHelper.Debug(ex);
            }

            return xmlNodeValues;
        }


        /// <summary>
        /// Builds an ME datatype of Oracle homes on a Windows host: instant client folders under
        /// component.runtime.path that hold bin\sqlplus.exe, then registry ORACLE_HOME entries. On
        /// Unix the dictionary datatype is returned; null when the server will not load or Sadfsq
        /// cannot connect.
        /// </summary>
        public XmlNode GetDatatypeForParamDbHomeOra(XmlDocument pxmlDocDico, string pstrPrefix,
                                              XmlNode pxmlNodeParam, string pstrNodeId, Config config)
        {
            XmlNode xmlNodeValues = null;

            //Interroge serveur de la solution /machine la ou est le RunTime si pas de Solution machine runtime
            IServer srv = ServerProvider.GetServer(pxmlNodeParam.SelectSingleNode("./servername").InnerText, config);
            // When the server will not load only the status text is set; no alert has been opened.
            if (LoadServer(srv, config))
            {
                _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));

                using (var sadfsqCli = ClientBuilder.NewSadfsq(srv, config))
                {
                    string response = sadfsqCli.Connect();

                    if (response == AdxServer.CST_RESPONSE_OK)
                    {
                        if (sadfsqCli.Platform == ConfigCST.CST_UNIX)
                        {
                            xmlNodeValues = base.GetDatatypeForParam(pxmlDocDico, pstrPrefix, pxmlNodeParam,
                                                                      pstrNodeId, config);
                        }
                        else // pstrMachine==ConfigManager.CST_WIN32
                        {
                            // The datatype is built as text: each option carries the path as its
                            // value and the label inside an element named after the current UI
                            // language in lower case.
                            string strDef = "<datatype><type>ME</type>";

                            // Recuperer la liste des instances sur serveur distant
                            Dictionary<string, string> TabValues = new Dictionary<string, string>();
                            // A failed registry read is only traced; instant client options are
                            // still offered.
                            response = OracleHomeList(sadfsqCli, TabValues, config);
                            if (response != AdxServer.CST_RESPONSE_OK)
                            {
                                TraceHelper.Debug("Error when recovering the installation paths of the Oracle DBMS client : ORACLE_HOME value not found in Registry. " + response);
                            }
                            //Setting the default Instant client parameter from runtime path
                            if (pxmlDocDico.SelectSingleNode(pstrPrefix 
                                + "/params/param[@id='component.runtime.path']/value_current") != null)
                            {
                                string path = pxmlDocDico.SelectSingleNode(pstrPrefix
                                    + "/params/param[@id='component.runtime.path']/value_current").InnerText;

                                //Detection de la présence d'une instantclient à la racine du product
                                string strOut, strErr;
                                sadfsqCli.RunDosCmd("dir /b " + QuoteDosPath(path) + " | findstr instantclient", out strOut, out strErr);
                                StringReader stdout = new StringReader(strOut);

                                //Prendre la derniere instantclient
                                string strLineOut = string.Empty;
                                while ((strLineOut = stdout.ReadLine()) != null)
                                {
                                    // A folder is offered only if bin\sqlplus.exe exists in it.
                                    // Example: path C:\rt and line instantclient_19 test
                                    // C:\rt\instantclient_19\bin\sqlplus.exe.
                                    string strTestParent = path + @"\" + strLineOut + "\\bin\\sqlplus.exe";
                                    if (sadfsqCli.IsFileExist(strTestParent) == AdxServer.CST_RESPONSE_OK)
                                        strDef += "<option value=\"" + path + @"\" + strLineOut + "\">" 
                                                + "<" + _textHelper.GetLang().ToLower() + ">" + path + @"\" + strLineOut 
                                                + "</" + _textHelper.GetLang().ToLower() + "></option>";
                                }
                            }

                            // Registry homes come after the folder options: the ORACLE_HOME_NAME
                            // is the label, the ORACLE_HOME path the value.
                            foreach (string strKey in TabValues.Keys)
                            {
                                strDef += "<option value=\"" + TabValues[strKey] + "\"><"
                                        + _textHelper.GetLang().ToLower() + ">" + strKey + "</"
                                        + _textHelper.GetLang().ToLower() + "></option>";
                            }

                            XmlDocument tmpXml = new XmlDocument();
                            tmpXml.LoadXml(strDef + "</datatype>");
                            xmlNodeValues = tmpXml.DocumentElement;
                        }
                        _console.FastDialog.CloseAlert();
                    }
                    else
                    {
                        _console.FastDialog.CloseAlert();
                        MessageBox.Show(_textHelper.GetText("errCanGetDbHome") + Config.LocalPlatformBr + response,
                                            _textHelper.GetText("errCanGetDbHome"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                _console.SetStatusText(_textHelper.GetText("errCanGetDbHome"));
            }

            return xmlNodeValues;
        }
        // recupere le chemin oracle home
        /// <summary>
        /// OracleHomeList
        /// </summary>
        /// <param name="pSadfsqCli"></param>
        /// <param name="ptblValues"></param>
        /// <returns></returns>
        public string OracleHomeList(ISadFsq pSadfsqCli, Dictionary<string, string> ptblValues, Config pConfig)
        {
            // Recupere la liste des instances
            List<string> lstInstance = new List<string>();
            //Renvoi les sections en root
            string response = GetRegistrySubKeys(pSadfsqCli, @"SOFTWARE\ORACLE", ref lstInstance);

            // Keeps registry subkeys of SOFTWARE\ORACLE that start with KEY_ or HOME; for each it
            // reads ORACLE_HOME_NAME, then ORACLE_HOME, and maps name to path in ptblValues. The
            // first non-OK answer stops the scan and is returned.
            if (response == AdxServer.CST_RESPONSE_OK)
            {
                //Affiche les détails des sections
                //Listing uniquement les sections KEY_HOME + HOME
                List<string> lstOracleHome = new List<string>();
                List<string> lstOracleHomeValue = new List<string>();

                foreach (string sRegRecurse in lstInstance)
                {
                    if (sRegRecurse.StartsWith("KEY_") || (sRegRecurse.StartsWith("HOME")))
                    {
                        //Pour connaitre le nom
                        response = GetRegistryValue(pSadfsqCli, @"SOFTWARE\ORACLE\" + sRegRecurse, "ORACLE_HOME_NAME",
                                                             ref lstOracleHome);
                        if (response != AdxServer.CST_RESPONSE_OK)
                            break;
                        foreach (string sOracleHome in lstOracleHome)
                        {
                            //Pour connaitre le chemin
                            response = GetRegistryValue(pSadfsqCli, @"SOFTWARE\ORACLE\" + sRegRecurse, "ORACLE_HOME",
                                                             ref lstOracleHomeValue);
                            if (response != AdxServer.CST_RESPONSE_OK)
                                break;
                            // A repeated home name with a different path is stored again under the
                            // name followed by (1); the same name with the same path is skipped.
                            foreach (string sOracleHomeValue in lstOracleHomeValue)
                            {
                                // Enregistrement dans la table RetourChoix
                                if (!ptblValues.ContainsKey(sOracleHome))
                                    ptblValues.Add(sOracleHome, sOracleHomeValue);
                                else if (ptblValues[sOracleHome] != sOracleHomeValue)
                                    ptblValues.Add(sOracleHome + "(1)", sOracleHomeValue);
                            }
                        }

                        if (response != AdxServer.CST_RESPONSE_OK)
                            break;
                    }
                }
            }
            return response;
        }

        public XmlNode GetDatatypeForParamUNC(XmlDocument pxmlDocDico, string pstrPrefix,
                                              XmlNode pxmlNodeParam, string pstrNodeId, Config cfgConfig)
        {
            // Offers at most one option: the link target of component.application.path when the
            // host reports that path as a symbolic link; otherwise the ME datatype has no options.
            var strPath=
                        pxmlDocDico
                            .SelectSingleNode(pstrPrefix + "/params/param[@id='component.application.path']/value_current")?
                            .InnerText;


            // GetClientSadFsq opens and closes its own alert in its finally block, so the alert
            // state differs after that call.
            _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));

            // Valeurs par défaut
            string strDef = "<datatype><type>ME</type>";


            string hostname = pxmlNodeParam.SelectSingleNode("./servername").InnerText;
            // A null client (server not loadable or connect failed) returns null, so the caller
            // shows no choices.
            using (var sadfsqCli = GetClientSadFsq(hostname))
            {
                if (sadfsqCli == null)
                {
                    return null;
                }

                if (!String.IsNullOrEmpty(strPath))
                {
                    string pathTargetLib;
                    // The check reports through its out text; when that text contains itssymlink,
                    // GetSymbolicLink overwrites pathTargetLib with the link target.
                    SolutionHelper.IsItSymbolicLinkPath(strPath, sadfsqCli, out pathTargetLib);
                    if (pathTargetLib.IndexOf(@"itssymlink") >= 0)
                    {
                        SolutionHelper.GetSymbolicLink(strPath, sadfsqCli, out pathTargetLib);
                        strDef += "<option value=\"" + pathTargetLib + "\"><"
                                        + _textHelper.GetLang().ToLower() + ">" + pathTargetLib + "</"
                                        + _textHelper.GetLang().ToLower() + "></option>";
                    }
                }
            }



            XmlDocument tmpXml = new XmlDocument();
            tmpXml.LoadXml(strDef + "</datatype>");
            XmlElement xmlNodeValues = tmpXml.DocumentElement;
            _console.FastDialog.CloseAlert();


            return xmlNodeValues;
        }
        /// <summary>
        /// Offers each pwsh location found on the parameter's server; null when no client can be
        /// had.
        /// </summary>
        public XmlNode GetDatatypeForParamPowershell(XmlDocument pxmlDocDico, string pstrPrefix,
                                      XmlNode pxmlNodeParam, string pstrNodeId, Config cfgConfig)
        {
            // Valeurs par défaut
            string strDef = "<datatype><type>ME</type>";

            //Interroge serveur de la solution /machine la ou est le RunTime si pas de Solution machine runtime
            string hostname = pxmlNodeParam.SelectSingleNode("./servername").InnerText;
            using (var sadfsqCli = GetClientSadFsq(hostname))
            {
                if (sadfsqCli == null)
                {
                    return null;
                }

                _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));

                var lstPwsh = GetPowershellPath(sadfsqCli);

                foreach (string folder in lstPwsh)
                {
                    strDef += "<option value=\"" + folder + "\"><"
                            + _textHelper.GetLang().ToLower() + ">" + folder + "</"
                            + _textHelper.GetLang().ToLower() + "></option>";
                }
            }

            XmlDocument tmpXml = new XmlDocument();
            tmpXml.LoadXml(strDef + "</datatype>");
            XmlElement xmlNodeValues = tmpXml.DocumentElement;
            _console.FastDialog.CloseAlert();

            return xmlNodeValues;
        }

        /// <summary>
        /// Uses where pwsh on Windows and whereis -b pwsh on Unix; each output line becomes one
        /// entry, with the whereis prefix removed. Example: 'pwsh: /usr/bin/pwsh' gives
        /// /usr/bin/pwsh.
        /// </summary>
        private static List<string> GetPowershellPath(ISadFsq pSadfsqCli) {
            List<string> lstFolder = new List<string>();

            string strCmd = "where pwsh";
            if (pSadfsqCli.Platform == ConfigCST.CST_UNIX) {
                  strCmd = "whereis -b pwsh";
            }
            string strOut, strErr;
            string exitcode = pSadfsqCli.RunCmd(strCmd, out strOut, out strErr);
            if (exitcode == AdxServer.CST_RESPONSE_OK &&  ! String.IsNullOrEmpty(strOut))
            {
                foreach (string ps1path in strOut.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string folder = ps1path;
                    if (folder.StartsWith("pwsh: "))
                    {
                        folder = folder.Substring("pwsh: ".Length);
                    }
                    lstFolder.Add(folder);
                }
                return lstFolder;
            }

            // Command has failed, let's test absolute path 
            string pwshPath = "C:\\Program Files\\PowerShell\\7\\pwsh.exe";
            // When the command fails or prints nothing, one fixed location per platform is probed;
            // an empty list means pwsh was not found there either.
            if (pSadfsqCli.Platform == ConfigCST.CST_UNIX)
            {
                pwshPath = "/usr/bin/pwsh";
            }
            if (pSadfsqCli.IsFileExistPs1(pwshPath) == AdxServer.CST_RESPONSE_OK)
            {
                lstFolder.Add(pwshPath);
                return lstFolder;
            }

            return lstFolder;
        }

        public XmlNode GetDatatypeForParamSqlOdbctools(XmlDocument pxmlDocDico, string pstrPrefix,
                                                        XmlNode pxmlNodeParam, string pstrNodeId, Config cfgConfig)
        {
            XmlNode xmlNodeValues = null;

            // dbver is read from a child of the parameter node; an empty value changes both the
            // error check and the listing below.
            string dbver = pxmlNodeParam.SelectSingleNode("./dbver")?.InnerText;

            // db type or db version not available
            if (pstrNodeId.Equals("database.software.sqlodbctools", StringComparison.CurrentCultureIgnoreCase) 
                && String.IsNullOrEmpty(dbver) )
            {
                // For database.software.sqlodbctools an empty dbver is an error the user must fix
                // first (errSqlDbHomeFirstRequired); no host query is made and null is returned.
                string txtErrMvDisc2 = _textHelper.GetText("errSqlDbHomeFirstRequired");
                TraceHelper.Error(txtErrMvDisc2);
                MessageBox.Show(txtErrMvDisc2, "",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return null;
            }

            // Determine Database Version from runtime information
            if (pstrNodeId.Equals("runtime.odbc.tools") && String.IsNullOrEmpty(dbver))
            {
                // For the runtime parameter, dbver is derived from the dbhome child: a major above
                // 100 is divided by 10. Example: 150 gives 15; a major of 100 or less leaves dbver
                // empty, which lists every ODBC tools folder.
                string rtVersionString = pxmlNodeParam.SelectSingleNode("./dbhome")?.InnerText;
                Version rtVersion = ParseHelper.GetVersionFromString(rtVersionString, null);
                if (rtVersion?.Major > 100) {
                    int dbMajorMvDatabase = rtVersion.Major / 10;
                    dbver = dbMajorMvDatabase.ToString();
                }
                
            }


            string hostname = pxmlNodeParam.SelectSingleNode("./servername").InnerText;
            using (var sadfsqCli = GetClientSadFsq(hostname))
            {
                if (sadfsqCli == null)
                {
                    return null;
                }

                _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));

                // Default values
                string strDef = "<datatype><type>ME</type>";

                // Read registry

                List<String> lstFolder;

                // Runtime must proposed the host machine Odbctools in case the database is local
                //   (but not on the same host if linux runtime and windows database)
                if (String.IsNullOrEmpty(dbver))
                {

                    // Without dbver every folder from the host lookup is offered; with dbver
                    // exactly one option comes from the version-specific lookup.
                    lstFolder = GetODBCToolsDirectory(sadfsqCli);
                    foreach (string folder in lstFolder)
                    {
                        strDef += "<option value=\"" + folder + "\"><" + _textHelper.GetLang().ToLower() + ">" + folder + "</" + _textHelper.GetLang().ToLower() + "></option>";
                    }
                }
                else {
                    // Concatenation turns a null folder into an option with empty value and label.
                    string folder = GetODBCToolsDirectory(dbver, sadfsqCli);
                    strDef += "<option value=\"" + folder + "\"><" + _textHelper.GetLang().ToLower() + ">" + folder + "</" + _textHelper.GetLang().ToLower() + "></option>";
                }



                

                XmlDocument tmpXml = new XmlDocument();
                tmpXml.LoadXml(strDef + "</datatype>");
                xmlNodeValues = tmpXml.DocumentElement;
                _console.FastDialog.CloseAlert();
            }
            return xmlNodeValues;
        }

        /// <summary>
        /// Same pattern as the SQL Server ODBC tools list, filled by
        /// GetODBCToolsAuroraPsqlDirectory; null when no client can be had.
        /// </summary>
        public XmlNode GetDatatypeForParamPostgreSQLOdbctools(XmlDocument pxmlDocDico, string pstrPrefix,
                                                      XmlNode pxmlNodeParam, string pstrNodeId, Config cfgConfig)
        {
            XmlNode xmlNodeValues = null;

            string hostname = pxmlNodeParam.SelectSingleNode("./servername").InnerText;
            using (var sadfsqCli = GetClientSadFsq(hostname))
            {
                if (sadfsqCli == null)
                {
                    return null;
                }

                _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));

                // Valeurs par défaut
                string strDef = "<datatype><type>ME</type>";

                var lstFolder = GetODBCToolsAuroraPsqlDirectory(sadfsqCli);

                foreach (string folder in lstFolder)
                {
                    strDef += "<option value=\"" + folder + "\"><"
                            + _textHelper.GetLang().ToLower() + ">" + folder + "</"
                            + _textHelper.GetLang().ToLower() + "></option>";
                }

                XmlDocument tmpXml = new XmlDocument();
                tmpXml.LoadXml(strDef + "</datatype>");
                xmlNodeValues = tmpXml.DocumentElement;
                _console.FastDialog.CloseAlert();
            }
            return xmlNodeValues;
        }


        // Database Path for Changing / install mode
        public XmlNode GetDatatypeForParamDbHomeSql(XmlDocument pxmlDocDico, string pstrPrefix, XmlNode pxmlNodeParam,
                                              string pstrNodeId, Config cfgConfig)
        {
            // Lists SQL client paths on the parameter's server; the version child, parsed with
            // ExtractVersion, is passed on to SqlClientPath to choose the lookup method.
            XmlNode xmlNodeValues = null;

            var hostname = pxmlNodeParam.SelectSingleNode("./servername").InnerText;
            var dbVersion = ParseHelper.ExtractVersion(
                                pxmlNodeParam.SelectSingleNode("./version")?.InnerText);

            //Interroge serveur de la solution /machine la ou est le RunTime si pas de Solution machine runtime
            IServer srv = ServerProvider.GetServer(hostname, cfgConfig);
            if (LoadServer(srv, cfgConfig))
            {
                _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));

                using (var sadfsqCli = ClientBuilder.NewSadfsq(srv, cfgConfig))
                {
                    string response = sadfsqCli.Connect();

                    if (response == AdxServer.CST_RESPONSE_OK)
                    {
                        string strDef = "<datatype><type>ME</type>";

                        // Recuperer la liste des instances sur serveur distant
                        Hashtable TabValues = new Hashtable();
                        response = SqlClientPath(sadfsqCli, TabValues, cfgConfig, dbVersion);
                        if (response == AdxServer.CST_RESPONSE_OK)
                        {
                            // Hashtable enumeration order is not defined, so the order of the
                            // options may vary between runs.
                            IDictionaryEnumerator ide = TabValues.GetEnumerator();
                            string strKey = null;

                            while (ide.MoveNext())
                            {
                                strKey = ide.Key as string;
                                strDef += "<option value=\"" + TabValues[strKey] + "\"><" +
                                        _textHelper.GetLang().ToLower() + ">" + strKey + "</" +
                                        _textHelper.GetLang().ToLower() + "></option>";
                            }
                            XmlDocument tmpXml = new XmlDocument();
                            tmpXml.LoadXml(strDef + "</datatype>");
                            xmlNodeValues = tmpXml.DocumentElement;
                        }
                        else
                        {
                            _console.FastDialog.CloseAlert();
                            MessageBox.Show(_textHelper.GetText("errCanGetDbHomeSQL") + Config.LocalPlatformBr +
                                            response, _textHelper.GetText("errCanGetDbHomeSQL"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                        }
                        _console.FastDialog.CloseAlert();
                    }
                    else
                    {
                        _console.FastDialog.CloseAlert();
                        MessageBox.Show(_textHelper.GetText("errCanGetDbHomeSQL") + Config.LocalPlatformBr +
                                            response, _textHelper.GetText("errCanGetDbHomeSQL"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                _console.SetStatusText(_textHelper.GetText("errCanGetDbHomeSQL"));
            }

            return xmlNodeValues;
        }

        /// <summary>
        /// SqlClientPath
        /// </summary>
        /// <param name="pSadfsqCli"></param>
        /// <param name="ptblValues"></param>
        /// <returns></returns>
        public string SqlClientPath(ISadFsq pSadfsqCli, Hashtable destValues, Config pConfig, Version runtimeVersion = null)
        {
			// Unix: fills from whereis with a fixed fallback. Windows with sqlcmd: reads
			// ClientSetup SQLPath for every SQL version RequirementHelper lists. Windows without
			// it: where lookup. Returns OK unless a Windows registry step reports otherwise.
			if (pSadfsqCli.Platform == ConfigCST.CST_UNIX)
            {
                // Lister la racine du dossier des Sqlserver
                GetSqlClientPathUnix(pSadfsqCli, destValues);
            }
            else // pstrMachine == ConfigManager.CST_WIN32
            {
                // sqlcmd supported -> using sqlcmd version
                if (SolutionHelper.HasSqlCmd(runtimeVersion)) { 

                    // For Windows, add all necessary entries
                    foreach (Version ver in RequirementHelper.GetSQLVersions().Values)
                    {
                        string response = AddSqlClientPathWindows(pSadfsqCli, destValues, ver , runtimeVersion);
                        if (response != AdxServer.CST_RESPONSE_OK)
                        {
                            return response;
                        }
                    }
                }
                else
                {
                    // get full path to osql.exe first
                    AddOsqlPaths(pSadfsqCli, destValues, runtimeVersion);
                }
            }

            return AdxServer.CST_RESPONSE_OK;
        }

        private void GetSqlClientPathUnix(ISadFsq pSadfsqCli, Hashtable destValues)
		{
            // Runs whereis sqlservr and keeps tokens ending in sqlservr, except the leading label
            // token.
            String cmd = "whereis sqlservr";
            string strOut, strErr;
			if (pSadfsqCli.RunCmd(cmd, out strOut, out strErr) == AdxServer.CST_RESPONSE_OK)			
			{ 
                TraceHelper.Debug("Command '" + cmd + "' returned '" + strOut + "'  (LibAdm.SqlClientPath)");
				foreach (string path in strOut.Split(' '))
				{
					if (!path.StartsWith(@"sqlservr:",StringComparison.CurrentCultureIgnoreCase) && path.EndsWith("sqlservr")) 
					{ 
						string val = path;
						// Strips the bin tail: /opt/mssql/bin/sqlservr becomes /opt/mssql. The
						// label is 14.00 followed by the path in parentheses for each path found.
						if (path.IndexOf(@"/bin/") >= 0) //Linux ... /opt/mssql/bin/sqlservr
							val = path.Substring(0, path.LastIndexOf(@"/bin/"));
						// Could be more than just numbers (i.e. 14.0 (/opt/mssql))

						destValues.Add((14.ToString("00.00", new CultureInfo("en-US"))) + " (" + val + ")", val);
					} 
				}
			}
			// Nothing found, or the command failed: /opt/mssql is offered alone with the same
			// label.
			if (destValues.Count == 0)
				destValues.Add((14.ToString("00.00", new CultureInfo("en-US"))) 
					+ " (" + @"/opt/mssql" + ")", 
						@"/opt/mssql");
		}

		private string AddSqlClientPathWindows(ISadFsq pSadfsqCli, Hashtable ptblValues, Version internalSQLVersion, Version runtimeVersion)
		{
            List<string> strDestPath = new List<string>();
            // The registry key uses the major version followed by a literal 0. Example: major 15
            // reads the key ending in 150\Tools\ClientSetup, value SQLPath.
            string keyPath = string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}0\Tools\ClientSetup", internalSQLVersion.Major);

            AdxReadRegistry(pSadfsqCli, strDestPath, @"HKEY_LOCAL_MACHINE\" + keyPath, "SQLPath");

			foreach (string strValue in strDestPath)			
			{
				// Each non-empty path is added once, keyed and valued by itself.
				if (!string.IsNullOrEmpty(strValue) && !ptblValues.ContainsKey(strValue))
                    ptblValues.Add(strValue ?? "", strValue);
			}

			return AdxServer.CST_RESPONSE_OK;
		}

        private void AddOsqlPaths(ISadFsq pSadfsqCli, Hashtable ptblValues, Version runtimeVersion)
        {
            // *   add the Binn folder of psql client for windows
            // SQL 2008 + : find sqlcmd, SQL 2005 : find  osql
            string sqlcmdExe;
            // Searches sqlcmd.exe when HasSqlCmd is true for the runtime version, else osql.exe,
            // through where on the host.
            if (SolutionHelper.HasSqlCmd(runtimeVersion))
            {
                sqlcmdExe = "sqlcmd.exe";
            }
            else {
                sqlcmdExe = "osql.exe";
            }

            string cmd = "where "+ sqlcmdExe;

            string strOut=null, strErr=null;
            // Output is used only when the command succeeded, printed something and wrote nothing
            // to stderr.
            if (pSadfsqCli?.RunCmd(cmd, out strOut, out strErr) == AdxServer.CST_RESPONSE_OK && !string.IsNullOrEmpty(strOut) && string.IsNullOrEmpty(strErr))
            {
                StringReader stdout = new StringReader(strOut);
                string strLineOut;
                while ((strLineOut = stdout.ReadLine()) != null)
                {
                    string textToRemove = @"\Binn\" + sqlcmdExe;
                    // Each path is cut before \Binn\<exe>, compared case-insensitively. Example:
                    // C:\Tools\Binn\osql.exe gives C:\Tools. Lines without that tail are kept
                    // whole.
                    int iind = strLineOut.IndexOf(textToRemove, StringComparison.InvariantCultureIgnoreCase);
                    if (!string.IsNullOrEmpty(strLineOut?.Trim()) && iind >= 1)
                    {
                        strLineOut = strLineOut.Substring(0, iind);
                        if (strLineOut.EndsWith("\\"))
                        {
                            strLineOut = strLineOut.Substring(0, strLineOut.Length - 1);
                        }
                    }


                    string key = strLineOut ?? "";
                    // Blank lines and paths already listed are skipped.
                    if (!String.IsNullOrEmpty(strLineOut?.Trim()) && !ptblValues.ContainsKey(key))
                    {
                        TraceHelper.Debug(sqlcmdExe + " path found in PATH variable : " +strLineOut);
                        ptblValues.Add(key, strLineOut);
                    }
                }
            }
        }


        /// <summary>
        /// GetDatatypeForParamSqlInstance
        /// </summary>
        /// <param name="pxmlDocDico"></param>
        /// <param name="pstrPrefix"></param>
        /// <param name="pxmlNodeParam"></param>
        /// <param name="pstrNodeId"></param>
        /// <returns></returns>
        public XmlNode GetDatatypeForParamSqlInstance(XmlDocument pxmlDocDico, string pstrPrefix, XmlNode pxmlNodeParam,
                                               string pstrNodeId, Config config)
        {
            // Unix: offers MSSQLSERVER plus the current value when different. Windows: offers
            // installed instances from the registry, with datatype type M instead of ME.
            XmlNode xmlNodeValues = null;

            //Interroge serveur de la solution /machine la ou est le RunTime si pas de Solution machine runtime
            IServer srv = ServerProvider.GetServer(pxmlNodeParam.SelectSingleNode("./servername").InnerText, config);
            if (LoadServer(srv, config))
            {
                _console.FastDialog.Alert(IConsoleAlertIcon.Info, _textHelper.GetText("msgLoadingChoices"));

                using (var sadfsqCli = ClientBuilder.NewSadfsq(srv, config))
                {
                    string response = sadfsqCli.Connect();

                    if (response == AdxServer.CST_RESPONSE_OK)
                    {
                        if (sadfsqCli.Platform == ConfigCST.CST_UNIX)
                        {
                            string strDef = "<datatype><type>ME</type>";
                            var instanceList = new List<string>();
                            instanceList.Add("MSSQLSERVER");
                            // A missing value_current gives null, which differs from MSSQLSERVER
                            // and is added as an option with empty text.
                            string currentInstance = pxmlNodeParam.SelectSingleNode("./value_current")?.InnerText;
                            if (currentInstance != "MSSQLSERVER")
                            {
                                instanceList.Add(currentInstance);
                            }
                            foreach (var instance in instanceList)
                            {
                                strDef += "<option value=\"" + instance + "\"><" +
                                    _textHelper.GetLang().ToLower() + ">" + instance + "</" +
                                    _textHelper.GetLang().ToLower() + "></option>";
                            }
                            XmlDocument tmpXml = new XmlDocument();
                            tmpXml.LoadXml(strDef + "</datatype>");
                            xmlNodeValues = tmpXml.DocumentElement;
                            _console.FastDialog.CloseAlert();
                        }
                        else // pstrMachine==ConfigManager.CST_WIN32
                        {
                            string strDef = "<datatype><type>M</type>";

                            List<string> lstInstance = new List<string>();

                            // Recuperer la liste des instances sur serveur distant
                            response = SQLInstanceList(sadfsqCli, lstInstance, config);
                            if (response == AdxServer.CST_RESPONSE_OK)
                            {
                                // Boucler sur la liste des valeurs possibles

                                foreach (string strInstance in lstInstance)
                                    strDef += "<option value=\"" + strInstance + "\"><" +
                                            _textHelper.GetLang().ToLower() + ">" + strInstance + "</" +
                                            _textHelper.GetLang().ToLower() + "></option>";

                                XmlDocument tmpXml = new XmlDocument();
                                tmpXml.LoadXml(strDef + "</datatype>");
                                xmlNodeValues = tmpXml.DocumentElement;
                            }
                            else
                            {
                                _console.FastDialog.CloseAlert();
                                MessageBox.Show(_textHelper.GetText("errCanSQLInstanceList") + Config.LocalPlatformBr +
                                                response, _textHelper.GetText("errCanSQLInstanceList"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                            }

                        }

                        _console.FastDialog.CloseAlert();
                    }
                    else
                    {
                        _console.FastDialog.CloseAlert();
                        MessageBox.Show(_textHelper.GetText("errCanSQLInstanceList") + Config.LocalPlatformBr + response,
                                            _textHelper.GetText("errCanSQLInstanceList"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                _console.SetStatusText(_textHelper.GetText("errCanSQLInstanceList"));
            }
            return xmlNodeValues;
        }

        /// <summary>
        /// SQLInstanceList
        /// </summary>
        /// <param name="pSadfsqCli"></param>
        /// <param name="plstInstance"></param>
        /// <returns></returns>
        public string SQLInstanceList(ISadFsq pSadfsqCli, List<string> plstInstance, Config pConfig)
        {
            // Recupere la liste des instances
            List<string> lstInstance = new List<string>();

            // MSSQLSERVER is kept only when the module parameter is exactly "True"; this
            // comparison is case-sensitive, and a missing key drops it.
            bool mssqlserver = bool.TrueString.Equals(pConfig.GetValue(pConfig.GetModuleParameter(SolutionCST.CST_MODULE_DATABASE_MSSQLSERVER_ENABLED_KEY)));

            String response = GetRegistryValue(pSadfsqCli, @"SOFTWARE\Microsoft\Microsoft SQL Server",
                                                       "InstalledInstances", ref lstInstance);
            if (response == AdxServer.CST_RESPONSE_OK)
            {
                foreach (string strTestInstance in lstInstance)
                {
                    // Each registry string is split on whitespace; empty parts and instances
                    // already in plstInstance are skipped.
                    foreach (string strInstance in strTestInstance.Split())
                    {
                        string instance = strInstance.Trim();
                        if (instance != "" && !plstInstance.Contains(instance))
                        {
                            if (mssqlserver || instance != "MSSQLSERVER")
                            {
                                plstInstance.Add(instance);
                            }
                        }
                    }
                }
            }

            return response;
        }


        /// <summary>
        /// IsRuntimeStarted
        /// </summary>
        /// <param name="psrvRuntime"></param>
        /// <returns></returns>
        public bool IsRuntimeStarted(IServer psrvRuntime, Config pConfig)
        {
            // Asks adxd for CST_ADXDIR; a reply starting with the error prefix means not started.
            // On success the server's Platform is updated as a side effect.
            string repons;
            bool bFlag = true;

            // Connexion AdxAdm
            using (var _adxdWhatCli = ClientBuilder.NewAdxdWhat(psrvRuntime.GetHostName(),
                                                               psrvRuntime.GetPort(),
                                                               psrvRuntime.GetUser(),
                                                               psrvRuntime.GetPwd(),
                                                               pConfig))
            {
                // Recuperation de la version
                repons = _adxdWhatCli.AskWhat(CommCST.CST_ADXDIR);
                if (repons.StartsWith(CommCST.CST_ERR_MESSAGE_PREFIX))
                {
                    bFlag = false;
                }
                else
                {
                    psrvRuntime.Platform = _adxdWhatCli.Platform;
                }

            }

            return bFlag;

        }

        /// <summary>
        /// IsUserConnected
        /// </summary>
        /// <param name="pCompRuntime"></param>
        /// <param name="pAdxSol"></param>
        /// <returns></returns>
        public bool IsUserConnected(IAdxComponent pCompRuntime, IAdxSolution pAdxSol)
        {
            // Récupérer les données
            string machineServ = pCompRuntime.ServerName;
            // Counts sessions by loading a Frm_Sessions form without showing it; a count of -1
            // also returns true.
            string strpath = pCompRuntime.Path;
            // adxport must be set: Trim is called on the value directly.
            String strPort = pCompRuntime.GetStringValue("runtime.adxd.adxport").Trim();

            var frmForm = new Frm_Sessions(pAdxSol, machineServ, strPort, strpath, this, pCompRuntime, _cfgConfig);
            frmForm.LoadListUsers();
            int iNbUserCon = frmForm.NbUsers;
            frmForm.Close();

            return iNbUserCon > 0 || iNbUserCon == -1;
        }

        /// <summary>
        /// ShowUsers
        /// </summary>
        /// <param name="pCompRuntime"></param>
        /// <param name="pAdxSol"></param>
        /// <returns></returns>
        public int ShowUsers(IAdxComponent pCompRuntime, IAdxSolution pAdxSol, bool showForceContinue)
        {
            TraceHelper.Debug(MethodBase.GetCurrentMethod().Name + ": " +  "[pCompRuntime=\"" + pCompRuntime + "\",pAdxSol=\"" + pAdxSol + "\"]");

            // Récupérer les données
            string machineServ = pCompRuntime.ServerName;
            string strpath = pCompRuntime.Path;
            string strPort = pCompRuntime.GetStringValue("runtime.adxd.adxport").Trim();
            int iNbUserCon = 0;

            using (var frmForm = new Frm_Sessions(pAdxSol, machineServ, strPort, strpath, this, pCompRuntime, _cfgConfig) { ShowContinue = showForceContinue })
            {
                frmForm.LoadListUsers();
                // Result codes: before the dialog, 1 if users exist else 0. On Yes with
                // showForceContinue and users, 2; on Yes otherwise, the count itself. Example: 3
                // users, Yes with showForceContinue gives 2, without it 3; any other answer gives
                // 1.
                iNbUserCon = frmForm.NbUsers > 0 ? 1 : 0;

                var blnRet = frmForm.ShowDialog();
                frmForm.Close();


                if (blnRet == DialogResult.Yes)
                {
                    if (showForceContinue && frmForm.NbUsers > 0)
                        iNbUserCon = 2;
                    else
                        iNbUserCon = frmForm.NbUsers;
                }

                return iNbUserCon;
            }

        }

        /// <summary>
        /// IsUserConnectedFolder
        /// </summary>
        /// <param name="pAdxSol"></param>
        /// <param name="pstrFolder"></param>
        /// <returns></returns>
        public bool IsUserConnectedFolder(IAdxSolution pAdxSol, string pstrFolder)
        {
            TraceHelper.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[pstrFolder=\"" + pstrFolder + "\",pAdxSol=\"" + pAdxSol + "\"]");

            // Récupérer les données
            IAdxComponent compRuntime = pAdxSol.ComponentRuntimeMain;
            String strPort = compRuntime.GetStringValue("runtime.adxd.adxport").Trim();

            var frmForm = new Frm_Sessions(pAdxSol, compRuntime.ServerName, strPort, compRuntime.Path, this, compRuntime, _cfgConfig);
            frmForm.LoadListUsers(pstrFolder);
            int iNbUserCon = frmForm.NbUsers;
            frmForm.Close();

            return iNbUserCon > 0 || iNbUserCon == -1;
        }

        /// <summary>
        /// On vérifie s'il y a qq chose et s'il commence par un espace sinon on vérifie actLenChar
        /// </summary>
        /// <param name="pConfig"></param>
        /// <returns></returns>
        public bool CheckSolutionName(String solutionNameForChecking, Config pConfig)
        {
            bool boolRetour = false;

            // Rejects null, blank, or names with spaces around them; then accepts a single
            // backspace character, or 1 to 20 characters from A-Z, 0-9 and _. Example: SOL_01
            // passes; sol1 fails on lower case; a 21-character name fails on length.
            if (solutionNameForChecking != null && solutionNameForChecking.Trim() != "" && solutionNameForChecking.Trim() == solutionNameForChecking)
            {
                //Checking of Solution name : If backspace key -> valid and check of solutions to avoid duplicates
                if (solutionNameForChecking == "\b" || (solutionNameForChecking.Length <= 20 && !Regex.IsMatch(solutionNameForChecking, @"[^A-Z0-9_]")))
                {
                    boolRetour = true;
                    TraceHelper.Debug("Solution name checking succeeded !");
                }
                else
                    TraceHelper.Warning("Solution name does not match or exceed maxlength !");
            }
            else
                TraceHelper.Warning("Solution name is null or contains (only) spaces !");

            return boolRetour;

        }


        /// <summary>
        /// Checks the required field requirements of a given runtime 
        /// </summary>
        /// <param name="pAdxSolution"></param>
        /// <param name="pstrPort"></param>
        /// <param name="pcompRuntime"></param>
        /// <param name="psrvRun"></param>
        /// <returns></returns>
        public virtual List<string> VerifRuntime(IAdxSolution pAdxSolution, string pstrPort, IAdxComponent pcompRuntime, IServer psrvRun)
        {
            // Collects each problem as a message instead of stopping at the first; an empty list
            // means the runtime passed. The last check is a live AdxAdmin login with the entered
            // credentials.
            string strLoginName = pcompRuntime.GetStringValue("runtime.login.adxserviceusr");
            string strLoginPwd = pcompRuntime.GetStringValue("runtime.login.adxservicepwd");
            List<string> temp = new List<string>();

            SolutionHelper helper = new SolutionHelper(pAdxSolution, pcompRuntime.ToXml(), _cfgConfig);

            // New 'expert' mode
            bool IsIMP6or16 = (pcompRuntime.Version.StartsWith("V16") || pcompRuntime.Version.StartsWith("16") || pcompRuntime.Version.StartsWith("V6"));

            // Outside IsIMP6or16 and with a connected database, localsystem and root are refused
            // as service user.
            if (!IsIMP6or16 && !helper.IsDisconnectedDatabase()) { 
                if (strLoginName.ToLower() == "localsystem" || strLoginName.ToLower() == "root")
                {
                    temp.Add(_textHelper.GetText("titIncorrectSaisie") + Config.LocalPlatformBr + strLoginName);
                }
            }

            // An empty user is always reported; the password is required for every user except
            // localsystem unless the database is disconnected.
            if (string.IsNullOrEmpty(strLoginName))
            {
                // Le nom d'utilisateur est obligatoire
                temp.Add(_textHelper.GetText("errUserNameRequire") + " (\"runtime.login.adxserviceusr\")");
            }
            if (!helper.IsDisconnectedDatabase())
            {
                if (strLoginName?.ToLower() != "localsystem"
                    && string.IsNullOrEmpty(strLoginPwd))
                {
                    // Le password est aussi obligatoire
                    temp.Add(_textHelper.GetText("errPwdRequire"));
                }
            }

            // The database type comes from the runtime's own solution first, then from
            // pAdxSolution.
            IAdxComponent mainRunTimeDatabase = null;
            if (pcompRuntime.Solution != null) mainRunTimeDatabase = pcompRuntime.Solution.ComponentDatabase;
            if (mainRunTimeDatabase == null && pAdxSolution != null) mainRunTimeDatabase = pAdxSolution.ComponentDatabase;
            switch (mainRunTimeDatabase?.Type)
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    // Several main runtimes with a remote database: without sqlcmd the runtime
                    // needs runtime.odbc.dbhome, with sqlcmd it needs runtime.odbc.tools.
                    if (pAdxSolution.ComponentRuntimeMains  != null && pAdxSolution.ComponentRuntimeMains.Count > 1 &&
                        helper.IsRemoteDatabaseComponent())
                    {
                        if (!helper.HasSqlCmd())
                        {
                        if (string.IsNullOrEmpty(pcompRuntime.GetStringValue("runtime.odbc.dbhome")))
                        {
                            temp.Add(_textHelper.GetText("errSGBDPathRequire") + " (\"runtime.odbc.dbhome\")");
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(pcompRuntime.GetStringValue("runtime.odbc.tools")))
                            {
                                temp.Add(string.Format(
                                    _textHelper.GetText("errRemoteODBCToolsRequired"),
                                    helper.GetDataBaseServerVersion(),
                                    pcompRuntime.ServerName));
                            }
                        }
                    }
                    //Runtime >= R09.6
                    if (mainRunTimeDatabase?.Type == "SQLSERVER" && helper.RuntimeSuperiorOrEqualsToR096())
                    {
                        // From the R09.6 check of the helper, SQLSERVER runtimes (not AZUREPOOL)
                        // need both odbcencrypt and trustservercertificate.
                        if (string.IsNullOrEmpty(pcompRuntime.GetStringValue("runtime.connection.odbcencrypt")))
                        {
                            temp.Add(_textHelper.GetText("odbcencryptRequired"));
                        }

                        if (string.IsNullOrEmpty(pcompRuntime.GetStringValue("runtime.connection.trustservercertificate")))
                        {
                            temp.Add(_textHelper.GetText("trustservercertificateRequired"));
                        }
                    }

                    break;
                case "POSTGRESQL":
                    // For POSTGRESQL the ODBC tools path is mandatory, and the message names the
                    // database server version and runtime server.
                    string field = "runtime.odbc.tools";

                    if (string.IsNullOrEmpty(pcompRuntime.GetStringValue(field)))
                    {
                        temp.Add(field + " is mandatory. \r\n" +
                            String.Format(_textHelper.GetText("tbDatabaseOdbcToolsAuroraPsql_tooltip"),
                            helper.GetDataBaseServerVersion(), pcompRuntime.ServerName));
                    }
                                    
                    break;
            }

            // Special Powershell parameter check
            if (helper.RuntimeSuperiorOrEqualsToR095()) { 
                // From the R09.5 check of the helper, the PowerShell path is mandatory.
                if (string.IsNullOrEmpty(pcompRuntime.GetStringValue("runtime.powershell.path")))
                {
                    temp.Add(_textHelper.GetText("errPowershellPathRequired"));
                }
            }

            // The UNC path becomes mandatory when several main runtimes sit on different servers,
            // the application's UNC path is empty and its platform is WIN64.
            if (pAdxSolution.ComponentRuntimeMains != null && pAdxSolution.ComponentRuntimeMains.Count > 1 && string.IsNullOrEmpty(helper.GetParameterValue("component.application.uncpath", pAdxSolution.ComponentApplication)))
            {
                // Checking if all Runtimes belongs to the same server
                bool bSameServer = true;
                string sServerName = string.Empty;
                foreach (var ctr in pAdxSolution.ComponentRuntimeMains)
                {
                    // The first server name sets the reference; a runtime on another server,
                    // compared case-insensitively, ends the loop with bSameServer false.
                    if (string.IsNullOrEmpty(sServerName)) {
                        sServerName = ctr.ServerName;
                    }

                    if (!(sServerName.Equals(ctr.ServerName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        bSameServer = false;
                        break;
                    }

                }

                if (!bSameServer)
                {
                    if (pAdxSolution.ComponentApplication?.GetStringValue("component.application.platform") == "WIN64")
                    {
                        // applicationPath doit être en UNC ( pas possible d'accéder au partage du serveur X sur le serveur Y, sauf si local administrateur, qui des fois n'est pas le cas ... )
                        temp.Add(_textHelper.GetText("lblUNCPathMandatory", pAdxSolution.ComponentApplication?.GetStringValue("component.application.path")));
                    }

                }
            }

            // forcedblink needs dbhome to be set.
            if (pcompRuntime.GetBoolValue("runtime.odbc.forcedblink")
                && String.IsNullOrEmpty(pcompRuntime.GetStringValue("runtime.odbc.dbhome")))
            {
                temp.Add(_textHelper.GetText("errSGBDPathRequire"));
            }

            var portRuntime = pstrPort;
            // Despite its name, newPortNumber holds the runtime Type.
            var newPortNumber = pcompRuntime.Type;
            // Non-FULL runtimes must give a port. A FULL runtime with no port borrows the MAIN
            // port; one with a different port is an error. Example: MAIN 1801, FULL empty checks
            // 1801; FULL 1802 adds an error and 1802 is still checked.
            if (newPortNumber != "FULL" && String.IsNullOrEmpty(portRuntime))
            {
                temp.Add(_textHelper.GetText("errAdxPortRequired"));
            }

            if (newPortNumber == "FULL")
            {
                var portMain = pAdxSolution.ComponentRuntimeMain.GetStringValue("runtime.adxd.adxport");

                if (string.IsNullOrEmpty(pstrPort))
                {
                    portRuntime = portMain;
                    TraceHelper.Info(_textHelper.GetText("errAdxPortRequired") + Config.LocalPlatformBr 
                        + 
                        " In FULL type, you must use the same port than the MAIN runtime : " + portMain + ".");
                }
                else if (pstrPort != portMain)
                {
                    var strWarn = "Pay attention, 'FULL' Runtime type must use the same port than the MAIN X3 Runtime (" + portMain + ") to run.";
                    TraceHelper.Error(strWarn);
                    temp.Add(strWarn);
                }
            }


            // Port availability is checked even when the port is empty; any answer other than OK
            // is added as a message.
            var res = VerifRuntimePortAvailable(portRuntime, pcompRuntime, psrvRun);
            if (res != AdxServer.CST_RESPONSE_OK)
            {
                temp.Add(res);
            }

            // A real AdxAdmin connection with the entered user and password tests the credentials;
            // empty and localsystem users skip it.
            if (!String.IsNullOrEmpty(strLoginName) && strLoginName.ToLower() != "localsystem")
            {
                using (var _adxAdminCli = ClientBuilder.NewAdxAdmin(psrvRun.GetHostName(), psrvRun.GetPort(), strLoginName, strLoginPwd, _cfgConfig))
                {

                    //Connexion au AdxServer
                    var reponse1 = _adxAdminCli.Connect();

                    // Si erreur
                    if (reponse1 != AdxServer.CST_RESPONSE_OK)
                    {
                        temp.Add(_textHelper.GetText("errIncorrectUser") + Config.LocalPlatformBr + strLoginName + "/" +
                                 strLoginPwd);
                    }

                }
            }

            return temp;
        }

        public string VerifRuntimePortAvailable(string pstrPort, IAdxComponent pcompRuntime, IServer psrvRun)
        {
            // Checks a port against the host's services file and against the runtimes in
            // AdxAdmin's install list. Returns CST_RESPONSE_OK when the port is free or used only
            // by this runtime, else an error text or the failing client answer.
            var newPortNumber = pcompRuntime.Type;
            string nameRuntime = pcompRuntime.Name;

            string retour;

            using (var adxAdminCli = ClientBuilder.NewAdxAdmin(psrvRun.GetHostName(), psrvRun.GetPort(), psrvRun.GetUser(), psrvRun.GetPwd(), _cfgConfig))
            {
                retour = adxAdminCli.Connect();
                if (retour != AdxServer.CST_RESPONSE_OK)
                {
                    return retour;
                }

                // Unix reads /etc/services; Windows asks adxd for WINDIR and reads
                // system32\drivers\etc\Services.
                string strfile = "/etc/services";
                if (String.Compare(adxAdminCli.Platform, ConfigCST.CST_UNIX, StringComparison.Ordinal) != 0)
                {
                    strfile =
                    adxAdminCli.AdxdWhatCli.AskWhat("WINDIR") + @"\system32\drivers\etc\Services";
                }
                Byte[] bites;

                retour = adxAdminCli.AdxSadfsqCli.GetFile(strfile, out bites);
                if (retour != AdxServer.CST_RESPONSE_OK)
                {
                    return retour;
                }

                // The reader detects a byte order mark; without one it uses its default encoding.
                using (var srfile = new StreamReader(new MemoryStream(bites), true))
                {
                    string strLigne;
                    while ((strLigne = srfile.ReadLine()) != null)
                    {
                        strLigne = strLigne.Trim();
                        // A null separator splits on whitespace. A line matches when its second
                        // token starts with port followed by /. Example: for port 18, 18/tcp
                        // matches but 1801/tcp does not; a match under another name than this
                        // runtime returns errPortExist.
                        string[] t = strLigne.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                        if (t.Length <= 1 || !t[1].Trim().StartsWith(pstrPort + "/"))
                        {
                            continue;
                        } 
                        else
                        {
                            if (t[1].Trim().StartsWith(pstrPort + "/") && t[0].Trim() == nameRuntime)
                            {
                                continue;
                            }
                            else {
                                return string.Format(_textHelper.GetText("errPortExist"), pstrPort);
                            }
                        }
                    }
                }

                // Checking adxinstalls
                string pfs = adxAdminCli.PfSeparator;
                // The install list is checked only when adxinstalls.xml exists in the inst folder
                // of the AdxAdmin home.
                string adxinstallFile = adxAdminCli.AdxAdminHomeDir + pfs + "inst" + pfs + "adxinstalls.xml";

                retour = adxAdminCli.AdxSadfsqCli.IsFileExist(adxinstallFile);
                if (retour == AdxServer.CST_RESPONSE_OK)
                {
                    retour = adxAdminCli.GetAdxInstall(out CAdxInstall adxIns);
                    if (retour != AdxServer.CST_RESPONSE_OK)
                    {
                        return retour;
                    }

                    foreach (IAdxComponent cp in adxIns.Components)
                    {
                        if (cp.Family == "RUNTIME")
                        {
                            // Its own entry (same name and type) is skipped; any other runtime on
                            // the same adxport makes the port unavailable, with that component's
                            // details appended.
                            if (cp.Name == nameRuntime && cp.Type == newPortNumber)
                            {
                                continue;
                            }
                            else {
                                if (pstrPort == cp.GetStringValue("runtime.adxd.adxport"))
                                {
                                    // port not available
                                    return string.Format(_textHelper.GetText("errPortExist"), pstrPort) +
                                        string.Format("{0} Component found : Runtime {1}, Type={2}, Status={3}, Port={4}",
                                                Config.LocalPlatformBr, cp.Name, cp.Type, cp.Status,
                                                cp.GetStringValue("runtime.adxd.adxport"));
                                }
                            }
                        }
                    }
                }
            }
            return AdxServer.CST_RESPONSE_OK;
        }

        public int CreateSolutionFromTarget(IAdxSolution padxsolTargetSolution)
        {
            // Verification du nom de la solution
            if (ModuleSolution.CAdxSolutionList.Contains(padxsolTargetSolution.Name))
            {
                // A name already in the local list blocks the import unless the force-import
                // parameter is YES, ON or TRUE in any case; then only a warning is logged.
                string _forcesolution = _cfgConfig.GetValue(
                                                _cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_SOLUTION_FORCEIMPORT_ENABLED_KEY));
                if (_forcesolution != null)
                    _forcesolution = _forcesolution.ToUpper();
                if (_forcesolution != "YES" && _forcesolution != "ON" && _forcesolution != "TRUE")
                {
                    TraceHelper.Fatal("Solution already exists in Console !");
                    return (int)ActionCheckStatus.ACTSTAT_SOLUTION_EXIST;
                }
                TraceHelper.Warning("Solution already exists in Console !");
            }

            // Starts from the target's definition XML and fills components one at a time; the
            // result is an ActionCheckStatus value cast to int, ACTSTAT_NO_ERR on success.
            CAdxSolution adxSolution = new CAdxSolution(padxsolTargetSolution.ToXmlDef(), _cfgConfig);

            // Recuperation des composants
            foreach (IAdxComponent compInsFromSource in padxsolTargetSolution.Components)
            {
                string _forcesolution;
                IAdxComponent compInstTarget = null;

                //si manualconf de la database = false, je recopie la solution donnée car manque surement beaucoup de paramètres
                // incohérents avec une solution console qui aurait le manualconf a true
                if (!compInsFromSource.ContainsKey(SolutionCST.CST_COMPONENT_DATABASE_MANUALCONF_KEY)
                    || !compInsFromSource.GetBoolValue(SolutionCST.CST_COMPONENT_DATABASE_MANUALCONF_KEY))
                {
                    // on se connecte au serveur pour verifier que l'adonixserver est lancé
                    String hostname = NullOrValue(compInsFromSource.ServerName);
                    // Without manual database configuration each component is replaced by the live
                    // one from its host's AdxInstall, matched on Name, Family and Type; a missing
                    // host, connection, install list or match stops the whole import with its own
                    // code.
                    if (hostname == null)
                    {
                        TraceHelper.Fatal("Solution main host not provided !  Componant " + compInsFromSource.Name);
                        return (int)ActionCheckStatus.ACTSTAT_HOST_NOT_PROVIDED;
                    }

                    hostname = Server.GetFullHostName(hostname, _cfgConfig);
                    IServer adxAdminServer = ServerProvider.GetServer(hostname, _cfgConfig);

                    // On recupere la valeur actuelle depuis le serveur
                    using (var adxAdminCli = ClientBuilder.NewAdxAdmin(adxAdminServer, _cfgConfig))
                    {
                        //Connexion a adxadmin ne marche pas alors ....
						if (adxAdminCli.Connect() != AdxServer.CST_RESPONSE_OK)
						{
                            TraceHelper.Fatal("Could not connect to AdxAdmin, host " + adxAdminServer.GetHostName() + " !  Componant " + compInsFromSource.Name + " ");
                            return (int)ActionCheckStatus.ACTSTAT_ADXADMIN_CONNECTION_FAILED;
						}

						if (adxAdminCli.GetAdxInstall(out CAdxInstall adxInst) != AdxServer.CST_RESPONSE_OK)
						{
							TraceHelper.Fatal("Host not provided !  Componant " + compInsFromSource.Name);
                            return (int)ActionCheckStatus.ACTSTAT_ADXADMIN_CONNECTION_FAILED;
						}

                        foreach (IAdxComponent adxComp in adxInst.Components)
                        {
                            if (adxComp.Name == compInsFromSource.Name && adxComp.Family == 
                                                       compInsFromSource.Family && adxComp.Type == compInsFromSource.Type)
                            {
                                compInstTarget = adxComp;
                                break;
                            }
                        }


                        if (compInstTarget == null)
                        {
                            // Le composant n'est pas dans l'installation User.xml
                            TraceHelper.Fatal("Component not found on host !  Componant " + compInsFromSource.Name);
                            return (int)ActionCheckStatus.ACTSTAT_COMPONENT_NOT_IN_USER;
                        }
                        else
                        {
                            // The server name becomes the host name reported by the admin client.
                            compInstTarget.ServerName = adxAdminCli.GetHostName();

                        }
                    }
                }
                else
                {
                    //repris du C++ où si la manualconf = true, les noeuds des serveurs du fichier solution.xml sont pris en compte
                    compInstTarget = compInsFromSource;

                }

                // DATABASE and APPLICATION replace their solution slot, a MAIN runtime replaces
                // the main runtime and other runtime types are appended; any other family is
                // skipped by continue without the trace line.
                switch (compInstTarget.Family)
                {
                    case "DATABASE":
                        adxSolution.ComponentDatabase = compInstTarget;
                        break;
                    case "APPLICATION":
                        _forcesolution = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_APPLICATION_REUSE_ENABLED_KEY));
                        if (_forcesolution != null)
                            _forcesolution = _forcesolution.ToUpper();
                        // Je verifie si Component non disponible mais forcer la solution en cas
                        if (compInstTarget.Status != CAdxComponentStatus.IDLE)
                        {
                            // An application whose status is not IDLE is accepted only when the
                            // reuse parameter is TRUE, ON or YES.
                            if (_forcesolution == "TRUE" || _forcesolution == "ON" || _forcesolution == "YES")
                                TraceHelper.Warning("Application component is not IDLE !  Componant " + compInsFromSource.Name + " ");
                            else
                            {
                                TraceHelper.Fatal("Application component is not IDLE !  Componant " + compInsFromSource.Name + " ");
                                return (int)ActionCheckStatus.ACTSTAT_APPLICATION_NOT_IDLE;
                            }
                        }
                        adxSolution.ComponentApplication = compInstTarget;
                        break;
                    case "RUNTIME":
                        // Runtimes must be IDLE; no parameter relaxes this.
                        if (compInstTarget.Status != CAdxComponentStatus.IDLE)
                        {
                            TraceHelper.Fatal("Runtime component is not IDLE !  Componant " + compInsFromSource.Name);
                            return (int)ActionCheckStatus.ACTSTAT_RUNTIME_NOT_IDLE;
                        }
                        else
                        {
                            if (compInstTarget.Type == "MAIN")
                            {
                                adxSolution.ComponentRuntimeMain = compInstTarget;
                            } 
                            else {
                                adxSolution.Components.Add(compInstTarget);
                            }                         
                        }
                        break;
                    default:
                        continue;
                }
                TraceHelper.Info("Component added to Solution : " + compInsFromSource.Name);
            }
            // Writing to the host and the local list is left to UpdateSolutions, whose code
            // becomes the result.
            return UpdateSolutions(padxsolTargetSolution, adxSolution);
        }

        private int UpdateSolutions(IAdxSolution padxsolTargetSolution, CAdxSolution adxSolution)
        {
            // Writes the solution to the host's list, then its file through SaveSolution in silent
            // mode, then to the local list; each failure returns its own code and leaves later
            // steps undone.
            TraceHelper.Info("Updating solution file on host - " + adxSolution.Server);
            IServer adxAdminServer = ServerProvider.GetServer(
                Server.GetFullHostName(adxSolution.Server, _cfgConfig),
                _cfgConfig
            );
            using (var adxAdminCli = ClientBuilder.NewAdxAdmin(adxAdminServer, _cfgConfig))
            {
                if (adxAdminCli.Connect() != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Fatal("Could not connect to host " + adxSolution.Server + " ! ");
                    return (int)ActionCheckStatus.ACTSTAT_HOST_NOT_AVAILABLE;
                }

                if (adxAdminCli.GetListSolutions(out CAdxSolutionList l_SolListe) != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Fatal("Could not get solution list from host " + adxSolution?.Server + " !");
                    return (int)ActionCheckStatus.ACTSTAT_HOST_GET_SOLUTION_LIST_FAIL;
                }


                // An existing name on the host is overwritten only when the force-create parameter
                // is ON, TRUE or YES.
                if (l_SolListe.Contains(adxSolution.Name))
                {
                    string _forcesolution =  _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_SOLUTION_FORCECREATE_ENABLED_KEY));
                    if (_forcesolution != null)
                        _forcesolution = _forcesolution.ToUpper();
                    if (_forcesolution == "ON" || _forcesolution == "TRUE" || _forcesolution == "YES")
                    {
                        TraceHelper.Warning("Solution already exist on host ! overwriting mode on - " + adxSolution.Name);
                        l_SolListe.Remove(adxSolution.Name);
                    }
                    else
                    {
                        TraceHelper.Fatal("Solution '" + adxSolution.Name + "' already exists on host");
                        return (int)ActionCheckStatus.ACTSTAT_SOLUTION_EXIST;
                    }
                }
                // Adds the rebuilt solution to the host's list before the list is saved.
                l_SolListe.Add(adxSolution.Name, adxSolution);

                if (adxAdminCli.SetSaveListSolutions(l_SolListe) != AdxServer.CST_RESPONSE_OK)
                {
                    TraceHelper.Fatal("Could not update solution list on host " + adxSolution.Server);
                    return (int)ActionCheckStatus.ACTSTAT_SET_SOLUTION_LIST_FAIL;
                }

                // SaveSolution reads and saves the host list again, replacing the entry just
                // written under the same name, and also writes the solution file.
                if (!SaveSolution(adxSolution, null , false, _cfgConfig))
                {
                    TraceHelper.Fatal("Could not update solution file on host " + adxSolution.Server);
                    return (int)ActionCheckStatus.ACTSTAT_SAVE_SOLUTION_FAIL;
                }

                // Update Console local Solution
                if (ModuleSolution.GetSolutionList().Contains(padxsolTargetSolution.Name))
                    ModuleSolution.GetSolutionList().Remove(padxsolTargetSolution.Name);

                // The local entry under the target's name is replaced by the rebuilt solution and
                // the local list saved.
                ModuleSolution.GetSolutionList().Add(padxsolTargetSolution.Name, adxSolution);
                ModuleSolution.SaveSolutions();

            }
            return (int)ActionCheckStatus.ACTSTAT_NO_ERR;
        }

    }
}
