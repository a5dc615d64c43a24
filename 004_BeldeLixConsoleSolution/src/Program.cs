/*
 * Menu-action handlers for the interactive console launcher: each one prompts through
 * PromptHelper, works on the solution held in openedSolution, and prints the outcome to the
 * console. Configuration work is done by configurator objects run through MonitorConfigurator, and
 * every caller accepts only CONFIGURATOR_RESPONSE_OK or CONFIGURATOR_AUTO_EXIT as success. Every
 * change to the locally known solution list goes through _moduleSolution and is saved with
 * SaveSolutions straight after the add or remove. DisplayPromptMenu prints the numbered entries,
 * and several appear only with an opened solution, in advanced mode, or when Config.GDEBUG is set.
 * The handlers that dereference openedSolution expect it to be set.
 */
#region

using System;

#endregion


namespace BeldeLix.Console.Solution
{
    #region

    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using BeldeLix.Console.AdxComponents;
    using BeldeLix.Console.Comm;
    using BeldeLix.Console.Comm.Client;
    using BeldeLix.Console.Configuration;
    using BeldeLix.Console.Launcher;
    using BeldeLix.Console.ModulesCommons;
    using BeldeLix.Console.Resources.Configuration;
    using BeldeLix.Console.Solution.Configurators;
    using BeldeLix.Console.Traces;

    #endregion


    public partial class Launcher : CLauncherBase
    {
        /// <summary>
        /// MonitorConfigurator results that every caller in this file treats as success; any other
        /// value is reported as an error or leads to an exit.
        /// </summary>
        private const int CONFIGURATOR_RESPONSE_OK = 2;
        private const int CONFIGURATOR_AUTO_EXIT = 3;
        /// <summary>
        /// Action codes passed to FolderConfigurator: 3 goes with the import constructor in
        /// ImportArchiveFromRemoteFolder, and 5 goes with the password-change constructor in
        /// ChangeFolderPassword.
        /// </summary>
        private const int FOLDER_ACTION_IMPORT = 3;
        private const int FOLDER_ACTION_CONFIG = 5;

        #region BatchGeneration

        /// <summary>
        /// Copies a PowerShell script, embedded as a resource next to CommCST, into destinationDir
        /// under a fixed file name, creating the directory when it is missing. File.WriteAllText
        /// overwrites any existing file of that name without asking.
        /// </summary>
        private void GenerateCertificateBatchFile(string destinationDir)
        {

            // The resource text is read before the directory is touched, so the directory is
            // created only after the script content is in hand.
            string isqlManager = ParseHelper.ReadResource(typeof(CommCST), "BeldeLix.Console.Comm._sqlCertManager.ps1");

            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            String certFile = Path.Combine(destinationDir, "SageX3SqlCertMgr.ps1");

            File.WriteAllText(certFile, isqlManager);

            PromptHelper.ShowPromptDefault("Batch file " + certFile + " generated in " + destinationDir);
        }

        /// <summary>
        /// Writes a pair of files into destinationDir: an XML description of the component and a
        /// script that refers to it. Both names are a fixed prefix plus the component Family plus
        /// an extension, so Family RUNTIME gives prefix+RUNTIME.xml and prefix+RUNTIME.bat on
        /// Windows, or prefix+RUNTIME.sh elsewhere.
        /// </summary>
        private void GenerateBatchFile(IAdxSolution solution, IAdxComponent adxComponent, string destinationDir, bool interactiveMode = false)
        {
            // .sh is the default, and .bat replaces it only when the console runs on Windows.
            string batchFileExtension = ".sh";
            if (SolutionHelper.IsConsoleRunningOnWindows())
            {
                batchFileExtension = ".bat";
            }
            string solutionFile = "x3Configure" + adxComponent.Family + ".xml";
            string batchFile = "x3Configure" + adxComponent.Family + batchFileExtension;
            // The .tra name is passed only to SaveBatch and is not part of the overwrite check
            // below.
            string traFile = "x3Configure" + adxComponent.Family + ".tra";
            bool generateFiles = true;

            string fullBatchFilePath = Path.Combine(destinationDir, batchFile);
            string fullSolutionFilePath = Path.Combine(destinationDir, solutionFile);
            // Only interactive mode asks before overwriting. Non-interactive callers skip the
            // question and always go on to generation.
            if (interactiveMode)
            {
                if ((File.Exists(fullBatchFilePath) || File.Exists(fullSolutionFilePath)))
                {
                    // The second argument, true, matches the "Default: True" that the format puts
                    // into the prompt text. A negative answer skips generation entirely, leaving
                    // both existing files as they are.
                    if (!PromptHelper.EnterBooleanValue(string.Format("Files {0} or/and {1} already exist in {2}. {3}Do you want to overwrite them ?  Default: {4}", batchFile, solutionFile, destinationDir, Config.LocalPlatformBr, true), true))
                    {
                        generateFiles = false;
                    }
                }
            }
            if (generateFiles == true)
            {
                //create destination if not exists
                if (!Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }

                // The helper is built with null as its second argument. SaveBatch receives the XML
                // file name, so the two files are produced as a matching pair in the same
                // directory.
                SolutionHelper helper = new SolutionHelper(solution, null, _cfgConfig);
                helper.SaveSolutionXml(destinationDir, adxComponent, solutionFile);
                helper.SaveBatch(destinationDir, adxComponent, solutionFile, batchFile, traFile);
                PromptHelper.ShowPromptDefault("Batchs files " + batchFile + " and " + solutionFile + " generated in " + destinationDir);
            }
        }
        #endregion BatchGeneration
        #region AINSTALL
        /// <summary>
        /// Wrapper to call DoAINSTCONSGeneric
        /// </summary>
        private void DoAINSTALL()
        {
            // Same flow as DoAINSTCONS; only the program name handed on to InitConsole differs.
            DoAINSTCONSGeneric("INSTALL:AINSTALL");
        }
        /// <summary>
        /// Wrapper to call DoAINSTCONSGeneric
        /// </summary>
        private void DoAINSTCONS()
        {
            DoAINSTCONSGeneric("AINSTCONS:INIT_CONSOLE");
        }

        /// <summary>
        /// Init a seed folder with AINSTALL or AINSTCONS
        /// </summary>
        private void DoAINSTCONSGeneric(string initConsoleProgName = "AINSTCONS:INIT_CONSOLE")
        {
            // The default runtime supplies both the runtime name and the host, and the admin
            // client is opened on that runtime's server.
            IAdxComponent runtime = SolutionHelper.GetDefaultRuntime(this.openedSolution);

            ApplicationHelper helper = new ApplicationHelper(new MonitoredMemoryTrace(), this._solutionCTRL, ref this._cfgConfig);
            helper.AdxSolution = this.openedSolution;
            helper.X3RuntimeName = runtime.Name;
            helper.X3RuntimeHostname = runtime.ServerName;
            helper.AdxAdmAdxInstall = ClientBuilder.NewAdxAdmin(ServerProvider.GetServer(runtime.ServerName, _cfgConfig), _cfgConfig);
            // Only GenerateScripts is switched on. Dropping the solution, folder import and HTTP
            // configuration are all switched off for this run.
            helper.BAdxMain = false;
            helper.DropSolution = false;
            helper.BImportFolder = false;
            helper.ConfigureHttp = false;
            helper.GenerateScripts = true;
            // Folder names are printed so the user can choose one, with a null name printed as an
            // empty line. CHECK_VALUE with lstFolder is passed so the entry is checked against
            // that same list.
            List<string> lstFolder = this.GetFolders();
            foreach (string folder in lstFolder)
            {
                PromptHelper.ShowPromptInfo(folder ?? "");

            }
            string folderName = PromptHelper.EnterValue("Choose folder to initialize: ", PromptHelper.EnterValueOption.CHECK_VALUE, lstFolder);
            helper.ParentFldNameMain = folderName;

            // The language code is fixed to ENG and is never asked for.
            string language = "ENG";

            int ret = helper.InitConsole(language, initConsoleProgName);

            string retString;
            // Maps the InitConsole result for display: -1 gives ERROR, 1 gives WARNING and 0 gives
            // OK. Any other value is shown as its own number, so 7 prints "returns 7(7)".
            switch (ret)
            {
                case -1:
                    retString = "ERROR"; break;
                case 1:
                    retString = "WARNING"; break;
                case 0:
                    retString = "OK"; break;
                default:
                    retString = ret.ToString(); break;
            }
            PromptHelper.ShowPromptDefault(initConsoleProgName + " returns " + ret +"(" + retString + ")" );
        }
        #endregion AINSTALL
        #region MenuFunctions
        /// <summary>
        /// Unconfigure solution.
        /// </summary>
        private void UnconfigureSolutionPrompt()
        {
            // Two confirmations are needed, and both default to false. Declining either one leaves
            // the solution and the local list untouched.
            bool unconfigure = PromptHelper.EnterBooleanValue(_textHelper.GetText("msgDeconfSolution", openedSolution.Name), false);

            if (unconfigure)
            {
                unconfigure = PromptHelper.EnterBooleanValue(_textHelper.GetText("msgDeconfSolution2"), false);
            }

            if (unconfigure)
            {
                try
                {
                    // The application configurator runs with the single argument /drop and gets
                    // the application and main runtime components as XML.
                    string[] param = new[] { "/drop" };
                    ApplicationConfigurator configuratorApp = new ApplicationConfigurator(this.openedSolution, this.openedSolution.ComponentApplication.ToXml(), this.openedSolution.ComponentRuntimeMain.ToXml(), param, _solutionCTRL, _cfgConfig);
                    int ret = MonitorConfigurator(configuratorApp);
                    // On a non-success result or an exception, the method returns before touching
                    // the solution list. The local entry is therefore removed only after a
                    // successful drop.
                    if (ret != CONFIGURATOR_RESPONSE_OK && ret != CONFIGURATOR_AUTO_EXIT)
                    {
                        PromptHelper.ShowPromptError(@"Error during UnconfigureSolution " + openedSolution?.Name);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    PromptHelper.ShowPromptError(_textHelper.GetText("errProgressEchec") + Config.LocalPlatformBr + ex.Message);
                    return;
                }

                // The removal is saved at once, and openedSolution is cleared. From then on,
                // DisplayPromptMenu shows only the entries that do not need an opened solution.
                this._moduleSolution.GetSolutionList().Remove(openedSolution.Name);
                this._moduleSolution.SaveSolutions();
                openedSolution = null;
            }
        }

        /// <summary>
        /// Reads update scripts.
        /// </summary>
        private void ReadUpdateScripts()
        {
            PromptHelper.ShowPromptDefault("Maintenance: Read SQL/PS1 update scripts");
            // A RuntimeConfigurator is built for the default runtime with /MAIN. Here it serves
            // only to list and run the update scripts for the solution's database type.
            IAdxComponent runtime = SolutionHelper.GetDefaultRuntime(this.openedSolution);
            RuntimeConfigurator runtimeConfigurator = new RuntimeConfigurator(this.openedSolution, runtime.ToXml(), this.openedSolution.ComponentApplication.ToXml(), new []{"/MAIN"}, this._solutionCTRL, this._cfgConfig);
            var lstFiles = runtimeConfigurator.GetUpdateScripts(this.openedSolution.ComponentDatabase.Type, true);
            List<string>lstSqlScripts = new List<string>();
            List<string>lstWizardScripts = new List<string>();
            // Every file found is printed. Names ending in .sql or .ps1 (case-insensitive) go to
            // the SQL list and .json to the wizard list; files with any other extension are
            // printed but never passed on for execution.
            foreach (string lstFile in lstFiles)
            {
                PromptHelper.ShowPromptDefault(lstFile);

                if (lstFile.EndsWith(".sql", StringComparison.InvariantCultureIgnoreCase) ||
                    lstFile.EndsWith(".ps1", StringComparison.InvariantCultureIgnoreCase))
                {
                    lstSqlScripts.Add(lstFile);
                }

                if (lstFile.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase))
                {
                    lstWizardScripts.Add(lstFile);
                }
            }

            if (lstFiles.Count == 0)
            {
                PromptHelper.ShowPromptDefault("No update script found");
            }

            // Launch scripts ?
            if (lstFiles.Count > 0 && PromptHelper.EnterBooleanValue("Launch update scripts ? (default=NO)", false))
            {
                SolutionHelper solutionHelper = new SolutionHelper(this.openedSolution , runtime.ToXml(), this._cfgConfig);
                string resultUpdateScripts = null;
                // ExecuteUpdateScripts fills resultUpdateScripts by ref. On success the text is
                // shown only when it is non-empty; on failure it is shown as an error, with null
                // printed as an empty line.
                if (runtimeConfigurator.ExecuteUpdateScripts(lstSqlScripts, lstWizardScripts, solutionHelper, ref resultUpdateScripts))
                {
                    if (!String.IsNullOrEmpty(resultUpdateScripts))
                        PromptHelper.ShowPromptDefault(resultUpdateScripts ?? "");
                }
                else
                {
                    PromptHelper.ShowPromptError(resultUpdateScripts ?? "");
                }
            }
        }

        /// <summary>
        /// Get Local zip files list
        /// </summary>
        /// <returns></returns>
        private List<String> GetLocalZipFilesList()
        {
            List<string> result = new List<string>();

            // Looks only at the top level of the temp subfolder under Config.CONFIGHOME. If that
            // directory does not exist, GetFiles throws DirectoryNotFoundException.
            DirectoryInfo di = new DirectoryInfo(Config.CONFIGHOME + Config.LocalPlatformSep + "temp");
            // The pattern *.tar.gz* also matches names that carry more text after .tar.gz. Each
            // full path is printed as it is collected, and an empty list comes back when nothing
            // matches.
            FileInfo[] fiTarGzlist = di.GetFiles("*.tar.gz*", SearchOption.TopDirectoryOnly);

            foreach (FileInfo fiTarGz in fiTarGzlist)
            {
                result.Add(fiTarGz.FullName);
                PromptHelper.ShowPromptDefault(fiTarGz.FullName);
            }

            return result;
        }

        /// <summary>
        /// First optionally uploads a local archive to the application path on the solution's
        /// server. It then lets the user pick an archive from GetRemoteZipFilesList and expands it
        /// into a folder through a FolderConfigurator.
        /// </summary>
        private void ImportArchiveFromRemoteFolder()
        {
            String localArchivePath = Config.CONFIGHOME + Config.LocalPlatformSep + "temp";
            List<String> lstLocalArchiveFiles = GetLocalZipFilesList();

            if (lstLocalArchiveFiles.Count == 0)
            {
                PromptHelper.ShowPromptDefault("No zip files found in " + localArchivePath);
            }
            else
            {
                // The upload step is skipped by default. Declining it, or having no local
                // archives, still continues to the remote import below.
                if (PromptHelper.EnterBooleanValue("Do you want to import from Local archive " + localArchivePath + " ?  Default: false", false))
                {
                    IServer server = ServerProvider.GetServer(openedSolution.Server, _cfgConfig);
                    ISadFsq client = ClientBuilder.NewSadfsq(server, _cfgConfig);

                    string resLocalArchive = client.Connect();
                    // The long timeout is set on the client before the file transfer starts.
                    client.SetLongTimeout();

                    // The first local archive is offered as the default, so with a single file in
                    // temp that file is proposed directly.
                    String localArchiveTarGzSelected = PromptHelper.EnterValueWithSetValue("Choose the zip file to upload to " + client.GetHostName() + ", " + openedSolution.ComponentApplication.Path + " : ", lstLocalArchiveFiles[0], PromptHelper.EnterValueOption.WITH_DEFAULT_VALUE, lstLocalArchiveFiles);

                    // The remote target is the application path, the client's separator and the
                    // file's bare name. For example, path /app with separator / and a local
                    // .../temp/ABC.tar.gz give /app/ABC.tar.gz.
                    string localArchiveToUploadPath = openedSolution.ComponentApplication.Path + client.PfSeparator + Path.GetFileName(localArchiveTarGzSelected);
                    PromptHelper.ShowPromptDefault("Copying local '" + localArchiveTarGzSelected + "' to '" + localArchiveToUploadPath + "', server " + server.GetHostName());

                    resLocalArchive = client.MoveFile(localArchiveTarGzSelected, localArchiveToUploadPath);

                    // Only the exact string OK counts as a successful upload. Any other result
                    // aborts the whole method, including the import step.
                    if (resLocalArchive != "OK")
                    {
                        PromptHelper.ShowPromptError("Error while uploading  " + localArchiveTarGzSelected + " : " + resLocalArchive);
                        return;
                    }

                    PromptHelper.ShowPromptDefault("Local " + Path.GetFileName(localArchiveTarGzSelected) + " uploaded to " + localArchiveToUploadPath);
                }
            }

            List<string> lstArchivesToInsert = GetRemoteZipFilesList();

            foreach (string archive in lstArchivesToInsert)
            {
                    PromptHelper.ShowPromptInfo(archive);
            }

            // With no remote archives the default stays null, and the prompt shows an empty
            // default.
            string archive1 = null;

            if (lstArchivesToInsert.Count > 0)
            {
                archive1 = lstArchivesToInsert[0];  // default value
            }

            string  archivename = PromptHelper.EnterValue("Enter archive to import (Default : "+ archive1+ ") : ", archive1, PromptHelper.EnterValueOption.WITH_DEFAULT_VALUE, lstArchivesToInsert);
            string  svgfolder = PromptHelper.EnterValue("Enter SVG folder : ");

            bool cleanFolder = false;
            bool secure = false;
            bool reset = false;
            bool checkConf = true;

            // GetFileNameWithoutExtension strips only the last extension, so ABC.tar.gz yields the
            // folder name ABC.tar.
            string foldername = Path.GetFileNameWithoutExtension(archivename);
            // The folder is imported with cleanFolder, secure and reset off and checkConf on. The
            // same derived name is later passed to ArchiveExpand as both of its first two
            // arguments.
            FolderConfigurator configuratorArchiveExpand = new FolderConfigurator(this.openedSolution, this.openedSolution, this.openedSolution.DefaultMainRuntimeComponent.ToXml(), FOLDER_ACTION_IMPORT, cleanFolder, secure, reset, foldername, null, svgfolder, checkConf,false,0, _cfgConfig);
            configuratorArchiveExpand.ArchiveExpand(foldername, foldername, svgfolder, cleanFolder);
            // ArchiveExpand is called first, and MonitorConfigurator then produces the result
            // code. A non-success code goes to ExitWithMessage with PROGRESS_FAIL instead of
            // returning quietly to the menu.
            int resultexpand = MonitorConfigurator(configuratorArchiveExpand);
            if (resultexpand != CONFIGURATOR_RESPONSE_OK && resultexpand != CONFIGURATOR_AUTO_EXIT)
            {
                string message = "Error during folder Import " + foldername + ". ";
                this.ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, message);
                return;
            }

            WriteInfoMessage(@"---------------------------------------------------------------------");
        }

        /// <summary>
        /// Removes the existing solution.
        /// </summary>
        private void RemoveExistingSolution()
        {
            this.ListSolutions(null);

            string solutionname = PromptHelper.EnterValue("Enter solution name you want to remove : ");

            // The name must match exactly, with case-sensitive comparison. Only the locally saved
            // list is changed; this method makes no configurator or server call.
            IAdxSolution adxSolution = this._moduleSolution.GetSolutionList().SolutionsValues.Find(p => p.Name == solutionname);

            if (adxSolution == null)
            {
                PromptHelper.ShowPromptError("Solution " + solutionname + " not found.");
                return;
            }

            this._moduleSolution.GetSolutionList().Remove(adxSolution.Name);
            this._moduleSolution.SaveSolutions();

            PromptHelper.ShowPromptInfo("Solution " + adxSolution.Name + " removed.");


            this.ListSolutions(null);
        }

        /// <summary>
        /// Imports the existing solution.
        /// </summary>
        /// <param name="number">The number.</param>
        private void ImportExistingSolution(int number)
        {
            PromptHelper.ShowPromptInfo("Import existing solution:");

            var hostname = PromptHelper.EnterValue("Enter hostname : ");
            // The port prompt falls back to CommCST.CST_DEFAULT_ADXD_PORT, which is also shown in
            // the prompt text.
            var port = PromptHelper.EnterValue("Enter AdxAdmin portnumber (Default: " + CommCST.CST_DEFAULT_ADXD_PORT + ") : ", CommCST.CST_DEFAULT_ADXD_PORT, PromptHelper.EnterValueOption.WITH_DEFAULT_VALUE);
            var user = PromptHelper.EnterValue("Enter user : ");
            var password = EnterPasswordValue("Enter password : ");
            PromptHelper.ShowPromptInfo("\n...");


            // The admin client connects with the entered credentials. Any response other than
            // CST_RESPONSE_OK ends the import, and the error text prints the password as <hidden>.
            IAdxAdmin adxadmin = ClientBuilder.NewAdxAdmin(hostname, port, user, password, this._cfgConfig);

            if (adxadmin.Connect() != AdxServer.CST_RESPONSE_OK)
            {
                PromptHelper.ShowPromptError("Error while connecting to host: " + hostname + "  port: " + port + "  user: " + user + "  password: <hidden>");
                return;
            }

            CAdxSolutionList solutions;
            if (adxadmin.GetListSolutions(out solutions) != AdxServer.CST_RESPONSE_OK)
            {
                PromptHelper.ShowPromptError("Error while loading solution list, host: " + hostname + "  port: " + port);
                return;
            }

            List<string> listSolutions = PromptHelperLauncher.ShowSolutionFolders(solutions, _cfgConfig);
            string solutionNameToImport = PromptHelper.EnterValue("Enter solution name to import : ", PromptHelper.EnterValueOption.CHECK_VALUE, listSolutions);
            // The exact name is looked up first. Failing that, the first solution whose name
            // starts with the entry is taken, so entering PRO can pick PROD.
            var adxSolution = solutions.SolutionsValues.Find(p => p.Name == solutionNameToImport);

            if (adxSolution == null)
            {
                adxSolution = solutions.SolutionsValues.Find(p => p.Name.StartsWith(solutionNameToImport));
                if (adxSolution == null)
                {
                    PromptHelper.ShowPromptError("Solution " + solutionNameToImport + " not found.");
                    return;
                }
            }

            // Remove comes before Add, so an existing local entry with the same name is replaced
            // by the imported one rather than kept alongside it.
            this._moduleSolution.GetSolutionList().Remove(adxSolution.Name);
            this._moduleSolution.GetSolutionList().Add(adxSolution.Name, adxSolution);
            this._moduleSolution.SaveSolutions();

            PromptHelper.ShowPromptInfo("Solution " + adxSolution.Name + " inserted.");


            this.ListSolutions(null);
        }

        /// <summary>
        /// Displays the prompt menu.
        /// </summary>
        /// <param name="showAdvancedFeatures">if set to <c>true</c> [show advanced features].</param>
        private void DisplayPromptMenu(bool showAdvancedFeatures)
        {
            // Entry numbers are fixed literals with gaps. Each entry therefore keeps its number
            // whether or not the other entries are shown.
            PromptHelper.ShowPromptInfo(Config.LocalPlatformBr ?? "");

            PromptHelper.ShowPromptInfo(string.Format("{0}. List solutions", 1));
            PromptHelper.ShowPromptInfo(string.Format("{0}. Create new solution", 2));
            PromptHelper.ShowPromptInfo(string.Format("{0}. Import existing solution", 3));
            PromptHelper.ShowPromptInfo(string.Format("{0}. Remove existing solution", 4));

            PromptHelper.ShowPromptInfo(string.Format("{0}. Connect to an AdxAdmin Solution", 5));

            // Entries 9 to 20 appear only while a solution is opened.
            if (this.openedSolution != null)
            {
                SolutionHelper solutionHelper = new SolutionHelper(openedSolution, null, _cfgConfig);

                PromptHelper.ShowPromptInfo(string.Format("{0}. Runtime engines", 9));

                PromptHelper.ShowPromptInfo(string.Format("{0}. Export folder", 10));
                PromptHelper.ShowPromptInfo(string.Format("{0}. Import folder", 11));
                PromptHelper.ShowPromptInfo(string.Format("{0}. Copy folder", 13));
                PromptHelper.ShowPromptInfo(string.Format("{0}. Import remote folder", 14));
                PromptHelper.ShowPromptInfo(string.Format("{0}. Change folder password", 15));
                PromptHelper.ShowPromptInfo(string.Format("{0}. View/Edit parameters", 16));

                // Configure database is listed in advanced mode or while the database is still
                // IDLE. The warning below appears only in the IDLE case.
                if (showAdvancedFeatures || this.openedSolution.ComponentDatabase.Status == CAdxComponentStatus.IDLE)
                {
                    PromptHelper.ShowPromptInfo(string.Format("{0}. Configure database", 18));
                }

                if (this.openedSolution.ComponentDatabase.Status == CAdxComponentStatus.IDLE)
                {
                    PromptHelper.ShowPromptWarning("Your DATABASE is NOT configured");
                }

                // Configure runtime is listed in advanced mode, or when there is no default main
                // runtime, or its status is IDLE or STATUS_NOT_SET, or IsUpdateMode(null) reports
                // an update. The null test comes before the Status tests, so a null runtime never
                // reaches them.
                if (showAdvancedFeatures || this.openedSolution.DefaultMainRuntimeComponent == null || this.openedSolution.DefaultMainRuntimeComponent.Status == CAdxComponentStatus.IDLE
                    || this.openedSolution.DefaultMainRuntimeComponent.Status == CAdxComponentStatus.STATUS_NOT_SET
                    || solutionHelper.IsUpdateMode(null))
                {
                    PromptHelper.ShowPromptInfo(string.Format("{0}. Configure runtime", 19));
                }

                // Only the first matching warning is shown, in this order: missing runtime, then
                // IDLE, then update needed.
                if (this.openedSolution.DefaultMainRuntimeComponent == null)
                {
                    PromptHelper.ShowPromptWarning("No RUNTIME configured");
                }
                else if (this.openedSolution.DefaultMainRuntimeComponent.Status == CAdxComponentStatus.IDLE)
                {
                    PromptHelper.ShowPromptWarning("Your RUNTIME is NOT configured");
                }
                else if (solutionHelper.IsUpdateMode(null))
                {
                    PromptHelper.ShowPromptWarning("Your RUNTIME needs an UPDATE");
                }

                // Same rule as for the runtime, applied to the application component, with that
                // component passed to IsUpdateMode.
                if (showAdvancedFeatures || this.openedSolution.ComponentApplication.Status == CAdxComponentStatus.IDLE || this.openedSolution.ComponentApplication.Status == CAdxComponentStatus.STATUS_NOT_SET ||  solutionHelper.IsUpdateMode(this.openedSolution.ComponentApplication))
                {
                    PromptHelper.ShowPromptInfo(string.Format("{0}. Configure application", 20));
                }

                if (this.openedSolution.ComponentApplication.Status == CAdxComponentStatus.IDLE)
                {
                    PromptHelper.ShowPromptWarning("Your APPLICATION is NOT configured");
                }
            }

            // Advanced mode replaces entry 35 with 23 and 49, and adds 32 when a solution is
            // opened. Entries 26 to 31 also need Config.GDEBUG.
            if (showAdvancedFeatures)
            {
                PromptHelper.ShowPromptInfo(string.Format("{0}. Encrypt password", 23));

                if (openedSolution != null)
                {
                    if (Config.GDEBUG)
                    {
                        PromptHelper.ShowPromptInfo(string.Format("{0}. Import Tar.gz archive from remote folder", 26));


                        PromptHelper.ShowPromptInfo(string.Format("{0}. Delete folder", 27));
                        PromptHelper.ShowPromptInfo(string.Format("{0}. Launch AINSTCONS : Init SEEDXX folder", 28));
                        PromptHelper.ShowPromptInfo(string.Format("{0}. Launch AINSTALL: Init Supervisor", 29));

                        PromptHelper.ShowPromptInfo(string.Format("{0}. Generate command for batch script", 30));
                        PromptHelper.ShowPromptInfo(string.Format("{0}. Maintenance: update scripts", 31));
                    }

                    PromptHelper.ShowPromptInfo(string.Format("{0}. Unconfigure solution", 32));
                }

                PromptHelper.ShowPromptInfo(string.Format("{0}. About", 49));
            }
            else
            {
                PromptHelper.ShowPromptInfo(string.Format("{0}. Advanced features", 35));
            }

            PromptHelper.ShowPromptInfo(string.Format("{0}. Quit", 50));
        }

        /// <summary>
        /// Check the entered password against the 'current' one
        /// </summary>
        /// <param name="foldername">Name of folder to manage</param>
        /// <returns>True if the password is correct</returns>
        bool CheckCurrentFolderPassword(string foldername)
        {
            bool result = false;
            // Allows at most two attempts and stops at the first success. After two failures the
            // method returns false.
            for (int checkLoop=0; !result && checkLoop < 2; checkLoop++)
            {
                // Enter CURRENT password
                var password = EnterPasswordValue("Enter current password : ");

                // Check password
                string trace = null;
                string error = null;
                // A new SolutionHelper is built for each attempt.
                SolutionHelper sh = new SolutionHelper(openedSolution, null, this._cfgConfig);
                var resultCheckPassword = sh.CheckPassword(foldername, password, out trace, out error);
                // Success needs CST_RESPONSE_OK and both trace and error to be exactly empty
                // strings, so a null or non-empty trace or error counts as a failure. When the
                // response itself was OK, the message shown is CST_RESPONSE_NOK.
                if (resultCheckPassword != AdxServer.CST_RESPONSE_OK || trace != "" || error != "")
                {
                    string traceErrorCheckPassword = "";
                    if (resultCheckPassword != AdxServer.CST_RESPONSE_OK)
                        traceErrorCheckPassword = resultCheckPassword;
                    else
                        traceErrorCheckPassword = AdxServer.CST_RESPONSE_NOK;

                    PromptHelper.ShowPromptError(traceErrorCheckPassword);
                    result = false;
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Changes the folder password.
        /// </summary>
        private void ChangeFolderPassword()
        {
            //set password
            IAdxComponent runtime = SolutionHelper.GetDefaultRuntime(openedSolution);

            //Choose folder wanted
            PromptHelperLauncher.ShowSolutionFolders(openedSolution, this._solutionCTRL, this._cfgConfig);
            // The folder name is free text that is not checked against the listed folders. It is
            // verified only through the password check that follows.
            string foldername = PromptHelper.EnterValue("Enter foldername : ");

            // Check password : allow two attempts
            if (!CheckCurrentFolderPassword(foldername))
            {
                return;
            }

            // Enter NEW password
            var password = PromptHelper.EnterValue("New password : ");
            var passwordConfirm = PromptHelper.EnterValue("New password confirmation: ");

            // An empty password or a mismatch aborts before anything is configured. string.Equals
            // with one argument compares ordinally and is case-sensitive.
            if (string.IsNullOrEmpty(password) || !password.Equals(passwordConfirm))
            {
                PromptHelper.ShowPromptError("Passwords are NOT equals");
                return;
            }

            //Call configurator
            FolderConfigurator configuratorNewFolder = new FolderConfigurator(this.openedSolution, runtime?.ToXml(), foldername, password, FOLDER_ACTION_CONFIG, this._cfgConfig);
            int retNewFolder = MonitorConfigurator(configuratorNewFolder);

            // A non-success result goes to ExitWithMessage with ExitCode.ConfigError, and the
            // success message is printed only otherwise.
            if (retNewFolder != CONFIGURATOR_RESPONSE_OK && retNewFolder != CONFIGURATOR_AUTO_EXIT)
            {
                string error = "Error during folder configuration and password change";
                this.ExitWithMessage(ExitCode.ConfigError, error);
                return ;
            }
            WriteInfoMessage("Password changed for folder " + foldername);
        }


        /// <summary>
        /// Runtimes the engines.
        /// </summary>
        private void RuntimeEngines()
        {
            var runtimeEngines = new List<IAdxComponent>();
            // Collects components of family RUNTIME and prints one tab-separated line each: name,
            // server, admin port setting, path, type, install status and version. The line ends
            // with (DEFAULT) when the name equals the first entry returned by
            // GetDefaultRuntimeInSettings.
            foreach (var component in this.openedSolution?.Components)
            {
                if (component.Family == "RUNTIME")
                {
                    // The default-runtime settings are read again for every runtime component.
                    List<string> defaultRuntimeInSettings = SolutionHelper.GetDefaultRuntimeInSettings(this.openedSolution.Name);
                    runtimeEngines.Add(component);
                    PromptHelper.ShowPromptDefault(component.Name + " \t " + component.ServerName + " \t " + component.GetStringValue("runtime.adxd.adxport") + " \t " + component.Path + " \t " + component.Type + " \t " + component.GetStringValue("component.runtime.installstatus") + " \t " + component.GetStringValue("component.runtime.version") + $" {(defaultRuntimeInSettings.Count>0 && defaultRuntimeInSettings[0]==component.Name? "(DEFAULT)":string.Empty)}");
                }
            }

            PromptHelper.ShowPromptDefault("");
            PromptHelper.ShowPromptDefault("1. Start service");
            PromptHelper.ShowPromptDefault("2. Stop service");
            PromptHelper.ShowPromptDefault("3. Configure runtime");

            // Option 4 is listed only when there is more than one main runtime, but the switch
            // below still handles 4 whatever was listed.
            if (openedSolution.ComponentRuntimeMains?.Count > 1)
            {
                PromptHelper.ShowPromptDefault("4. Set runtime as Default");
            }

            PromptHelper.ShowPromptDefault("5. Add new runtime");
            PromptHelper.ShowPromptDefault("8. Unconfigure runtime");
            PromptHelper.ShowPromptDefault("Enter 'back' to return to the main menu");

            var choice = PromptHelper.EnterIntValue("Please, choose an action");

            IAdxComponent engine = runtimeEngines.Count == 1? runtimeEngines.First() : null;

            // Every case except 5 replaces engine with the result of SelectRuntime. Any number not
            // matched by a case falls through and returns without action.
            switch (choice)
            {
                case 1:
                    engine = SelectRuntime(runtimeEngines);
                    StartStopService(engine, 1);
                    break;
                case 2:
                    engine = SelectRuntime(runtimeEngines);
                    StartStopService(engine, 2);
                    break;
                case 3:
                    engine = SelectRuntime(runtimeEngines);
                    ConfigureRuntime(engine);
                    break;
                case 4:
                    engine = SelectRuntime(runtimeEngines);
                    SetRuntimeAsDefault(engine);
                    break;
                case 5:
                    AddNewRuntime();
                    break;
                case 8:
                    engine = SelectRuntime(runtimeEngines);
                    UnconfigureRuntime(engine);
                    break;
            }
        }

        /// <summary>
        /// Narrows the list first by name and then, if still ambiguous, by host, offering the first
        /// engine's values as defaults. For example, two runtimes named R on hosts a and b prompt
        /// for the name and then the host. An empty list, or filters that leave nothing, return
        /// null.
        /// </summary>
        private static IAdxComponent SelectRuntime(List<IAdxComponent> enginesComponents)
        {
            IAdxComponent engine = enginesComponents.Count >= 1? enginesComponents.First():null;
            // ToList works on a copy, so the filtering never changes the caller's list.
            var availableComponents = enginesComponents.ToList();
            if (availableComponents?.Count > 1)
            {
                var runtimeName = PromptHelper.EnterValue("Enter the runtime name please : " + (engine != null ?"(Default: "+engine?.Name+")":string.Empty), engine?.Name, PromptHelper.EnterValueOption.CHECK_VALUE);
                availableComponents = enginesComponents
                    .FindAll(p => p.Name == runtimeName);
            }

            if (availableComponents?.Count > 1)
            {
                var runtimeHostname = PromptHelper.EnterValue("Enter the runtime hostname please : " + (engine != null ? "(Default: " + engine?.ServerName + ")" : string.Empty), engine?.ServerName,PromptHelper.EnterValueOption.CHECK_VALUE);
                // The name filter is case-sensitive, while the host filter ignores case under the
                // invariant culture.
                availableComponents = availableComponents
                    .FindAll(p => p.ServerName.Equals(runtimeHostname,StringComparison.InvariantCultureIgnoreCase));
            }

            // Ensure we return only 1 engine
            engine = availableComponents?.FirstOrDefault();
            return engine;
        }

        #endregion
    }
}
