/*
 * Configures, imports or removes an application component within a solution, and reports progress
 * as an XML document. ConfigureApplication builds an ordered list of step labels, marks each one
 * "wait", and then runs the matching steps in the same order. Each step sets its slot to "run" and
 * calls a worker; StepStateUpdate then records "ok", "warn" or "ko" and advances _nCurrStep. Each
 * state change rebuilds Xmlprogress and raises ProgressChanged. The Read, Update, Gen and Del
 * methods move component data between the in-memory XML documents, adxinstalls.xml and
 * solution.xml. A failing step throws and ends the run, and a main runtime configured earlier in
 * that run is first rolled back by RollbackMain.
 */
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;
using BeldeLix.Console.Solution.Configurators;
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

namespace BeldeLix.Console.Solution.Configurators {
	public partial class ApplicationHelper : ConfiguratorHelper {
		#region Evenements
		/// <summary>
		/// Raised by CreateProgressFile after Xmlprogress has been replaced, so a handler can read
		/// the new snapshot straight from the property.
		/// </summary>
		public event EventHandler ProgressChanged;
		#endregion events

		#region Properties
		/// <summary>
		/// Index of the step now running, into both _lstStepState and _lstStepText. Only
		/// StepStateUpdate advances it, and only after a step ends in "ok" or "warn".
		/// </summary>
		private int _nCurrStep;
		/// <summary>
		/// Per-step state shown in the progress XML: "wait", "run", "ok", "warn" or "ko". It must
		/// have the same length as _lstStepText.
		/// </summary>
		private string[] _lstStepState;
		/// <summary>
		/// Step labels written into each &lt;task&gt; element. They are built in the same order in
		/// which the steps execute.
		/// </summary>
		private string[] _lstStepText;
		private string _product;
		private bool userAlreadyExists = false;
		private int groupedBy = 0;

		/// <summary>
		/// Latest progress snapshot. Each CreateProgressFile call replaces it with a new document
		/// rather than editing the old one.
		/// </summary>
		public XmlDocument Xmlprogress {
			get;
			private set;
		}

		/// <summary>
		/// Rebuilds the whole progress document from the two step arrays: an empty header, then one
		/// &lt;step&gt; per entry holding its label and state. The loop bound comes from
		/// _lstStepState while _lstStepText is read at the same index, so the text array must be at
		/// least as long as the state array.
		/// </summary>
		public void CreateProgressFile() {
			StringBuilder xmlContent = new StringBuilder("<progress>");
			xmlContent.Append("<header><title/><endtime/></header>");
			for (int i = 0; i <= (_lstStepState.Length - 1); i++) {
				xmlContent.Append("<step>");
				xmlContent.Append("<label/>");
				xmlContent.Append("<task>" + _lstStepText[i] + "</task>");
				xmlContent.Append("<status>" + _lstStepState[i] + "</status>");
				xmlContent.Append("</step>");
			}
			xmlContent.Append("</progress>");

			XmlDocument p = new XmlDocument();
			p.LoadXml(xmlContent.ToString());
			Xmlprogress = p;
			// Listeners are notified only after Xmlprogress already holds the new document.
			if (ProgressChanged != null) {
				ProgressChanged(this, EventArgs.Empty);
			}
		}



		public bool ModeTest { get; set; }
		public bool HistoOnly { get; set; }
		public bool MultiThreadsMode { get; set; }
		public int NumberOfThreads { get; set; }
		public bool SvgDel { get; set; }
		public bool DoView { get; set; }
		public bool Histo { get; set; }
		public bool NoSupervisorInit { get; set; }
		public bool NoSVGData { get; set; }
		public bool UseBulkDBImport { get; set; }
		public bool OriginalSize { get; set; }

        public string FolderHistory { get; set; }
		public string DosDos { get; set; }

		public string LornetroUser { get; set; }

		public string LornetroPasswd { get; set; }

		public string ReferenceFolder { get; set; }
		public string DosCop { get; set; }

		public bool DbManualConf { get; set; }

		public MonitoredMemoryTrace TraceHelper { get; private set; }

		#endregion Properties

		#region Constructor and init method

        /// <summary>
        /// Only stores the trace, the module controller and the configuration. The Cfg instance is
        /// later passed to SolutionHelper and SaveSolutionXmlAndJson.
        /// </summary>
        public ApplicationHelper(MonitoredMemoryTrace Tr, ModuleCtrl pCtrl, ref Config pCfg) {
			TraceHelper = Tr;
			Ctrl = pCtrl;
			Cfg = pCfg;
		}

		#endregion Constructor and init method

		#region COMPONENT


		public string RemoteMainFolderdDir { get; set; }

		public bool BAdxMain { get; set; }

		public bool BValfil { get; set; }





		public string RuntimeServer { get; set; }


		public string RuntimePlatform { get; set; }

		public string FoldernameToImport { get; set; }

		public string FolderImportData { get; set; }
		public string FolderFullPath { get; set; }
		public string RemoteFoldersDir { get; set; }
		public string SolutionLabel { get; set; }
		public string SolutionComment { get; set; }

		public bool BUpdate { get; set; }
		public bool BImportFolder { get; set; }
		public bool ConfigureHttp { get; set; }
		public bool GenerateScripts { get; set; }

		/// <summary>
		/// Setting the product also derives _MainFldName. For example, "abe" gives "ABELX3", "adx"
		/// gives "X3", and an unlisted value such as "foo" gives "FOO".
		/// </summary>
		public string Product {
			get { return _product; }
			set {
				_product = value;

				switch (Product?.ToUpper()) {
					case "X3":
					case "ADX":
						_MainFldName = "X3";
						break;
					case "ABE":
						_MainFldName = "ABELX3";
						break;
					case "INN":
						_MainFldName = "PAIE";
						break;
					case "GEO":
						_MainFldName = "GX";
						break;
					default:
						_MainFldName = Product.ToUpper();
						break;
				}


			}
		}
		public string DatabaseName { get; set; }
		public string FolderdName { get; set; }
		public string FldType { get; set; }

		#endregion COMPONENT

		#region WINDOW


		public string AdxTargetRuntimeVersion { get; set; }
		public string DbStatus { get; set; }
		public IServer FolderRuntimeServer { get; set; }
		public IServer DbReqSrv { get; set; }
		public string ProgressFile { get; set; }
		public string OraDirDat { get; set; }
		public string AdxFicParams { get; set; }
		public string HttpPort { get; set; }
		public string HttpUncPath { get; set; }
		public string HttpAlias { get; set; }
		public string ApacheDir { get; set; }
		public string ImpOraSizDat { get; set; }
		public string ImpOraSizIdx { get; set; }
		public string AdxStatus { get; set; }
		public IAdxAdmin AdxAdmAdxRuntime { get; set; }



		#endregion WINDOW

		private string valfilCmd = "valfil ";

        /// <summary>
        /// Copies one component's settings into this helper's properties, choosing the source by
        /// the upper-cased family. APPLICATION and RUNTIME read XmlComposantApplication and
        /// XmlComposantRuntime, and DATABASE reads AdxSolution.ComponentDatabase. It returns
        /// CST_RESPONSE_OK whatever the family is.
        /// </summary>
        public string ReadAdxInstallsXml(IServer RqServer, string name, string family, string type) {
			string wt = BeldeLix.Console.Comm.Strings.UCase(family);
			switch (wt) {
				case "APPLICATION":
					Status = XmlComposantApplication.SelectSingleNode("/module/component.application.installstatus").InnerText;
					RuntimeVersion = XmlComposantApplication.SelectSingleNode("/module/component.application.version").InnerText;
					Product = XmlComposantApplication.DocumentElement.GetAttribute("type");
					RemoteFoldersDir = XmlComposantApplication.SelectSingleNode("/module/component.application.path").InnerText;
					RemoteMainFolderdDir = XmlComposantApplication.SelectSingleNode("/module/application.folders.flddirmain").InnerText;
					// The main folder name is the last path segment. For example, "d/fld/SEED"
					// with separator "/" gives n = 5 and ParentFldNameMain "SEED". With no
					// separator, n is -1 and the whole string is kept.
					int n = RemoteMainFolderdDir.LastIndexOf(AdxAdmSolution.AdxSadfsqCli.PfSeparator);
					string folderName = RemoteMainFolderdDir.Substring(n + 1);
					ParentFldNameMain = folderName?.ToUpper();


					break;
				case "DATABASE":

					DbStatus = AdxSolution.ComponentDatabase.GetStringValue("component.database.installstatus");
					DbType = AdxSolution.ComponentDatabase.Type;
					// DbHome is taken from the database component only when BNTiers is false.
					// Otherwise the RUNTIME case fills it from the runtime's ODBC node.
					if ((BNTiers == false)) DbHome = AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome");
					switch (DbType?.ToUpper()) {
						case "ORACLE":
							OraSid = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.orasid");
							OraDirDat = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirdat");
							OraPort = AdxSolution.ComponentDatabase.GetStringValue("database.software.oraport");

							// The stored internal password is decrypted before it is kept in
							// SqlInternalPwd. Oracle reads orainternalpwd, while the SQL Server,
							// Azure pool and PostgreSQL cases read sqlinternalpwd.
							SqlInternalPwd = AdxServer.DecryptPasswd(AdxSolution.ComponentDatabase.GetStringValue("database.software.orainternalpwd"));
							break;
						case "AZUREPOOL":
						case "SQLSERVER":
							SqlBase = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
							SqlInstance = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlinstance");
							SqlInternalPwd = AdxServer.DecryptPasswd(AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));
							break;
						case "POSTGRESQL":
							SqlBase = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
							SqlInternalPwd = AdxServer.DecryptPasswd(AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));
							break;
						default:
							// An unknown database type is only logged; the method still returns
							// OK.
							TraceHelper.Error("Unknown database type  " + DbType + ". (LibAdm.ReadAdxInstallsXml)");
							break;
					}
					break;
				case "RUNTIME":
					AdxTargetRuntimeVersion = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.version").InnerText;
					AdxStatus = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.installstatus").InnerText;
					X3RuntimeDir = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.path").InnerText;

					string wLocOS;
					string wLocTmpDir;
					XmlNode wNode = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.platform");
					if (wNode != null)
						wLocOS = wNode.InnerText;
					else
						wLocOS = null;
					wLocTmpDir = XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.tmpdir")?.InnerText;
					// The runtime path separator is "/" only when the platform node reads exactly
					// "UNIX". A missing node or any other value gives "\".
					SetX3RuntimeTmpDir(X3RuntimeDir, wLocOS == "UNIX" ? "/" : "\\", wLocTmpDir);

					if (BNTiers && string.IsNullOrEmpty(DbHome)) {
						DbHome = XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.dbhome").InnerText;
					}

					break;

			}
			return AdxServer.CST_RESPONSE_OK;
		}


        /// <summary>
        /// Fetches adxinstalls.xml, finds the first component whose name, type and family match the
        /// root attributes of XmlComposantApplication, and writes the application XML back into it.
        /// It returns the failing response code, or "KO" when no component matches.
        /// </summary>
        public string UpdateAdxInstallsXml(IServer RqServer, string Name, string family, string type) {

			string wRep = AdxAdmAdxInstall.GetAdxInstall(out CAdxInstall AdxInstalls);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Error when adding module : " + wRep + ". (LibAdm.UpdateAdxInstallsXml)");
				return wRep;
			}

			IAdxComponent wComposant = null;

			foreach (IAdxComponent wModule in AdxInstalls.Components) {
				if (wModule.Name == XmlComposantApplication.DocumentElement.GetAttribute("name")
					&& wModule.Type == XmlComposantApplication.DocumentElement.GetAttribute("type")
					&& wModule.Family == XmlComposantApplication.DocumentElement.GetAttribute("family")) {
					wComposant = wModule;
					break;
				}
			}
			if (wComposant == null) {
				TraceHelper.Error("Error : Component not Found . (LibAdm.UpdateAdxInstallsXml)");
				return "KO";
			}

			// The install status is changed inside the shared XmlComposantApplication document
			// itself. GenSolutionXml copies that same document, so running it after this method
			// carries the status into solution.xml as well.
			if (DropSolution)
				XmlComposantApplication.SelectSingleNode("/module/component.application.installstatus").InnerText = "idle";
			else
				XmlComposantApplication.SelectSingleNode("/module/component.application.installstatus").InnerText = "active";
			wComposant.FromXml(XmlComposantApplication);

			wRep = AdxAdmAdxInstall.SetAdxInstall(AdxInstalls);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Error when sending file adxinstalls.xml : " + wRep + ". (LibAdm.UpdateAdxInstallsXml)");
				
				return wRep;
			}

			return AdxServer.CST_RESPONSE_OK;
		}

		//READ--GEN--DEL Solution.XML
		public string ReadSolutionXml() {
			SolutionLabel = AdxSolution.Label;
			SolutionComment = AdxSolution.Comment;
			if (!GenerateScripts) {
				X3RuntimeName = XmlComposantRuntime.DocumentElement.GetAttribute("name");
				FolderdName = BImportFolder ? FoldernameToImport : AdxSolution.ComponentApplication.Name;
				// Host, database, DbHome and port are loaded only for a folder import that is not
				// a drop. DbHome is filled only when it is still empty.
				if (!DropSolution && BImportFolder) {
					X3RuntimeHostname = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername")?.InnerText;
					DatabaseName = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
					if (string.IsNullOrEmpty(DbHome)) {
						DbHome = XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.dbhome")?.InnerText;
					}
					X3RuntimePort = XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.adxport").InnerText;
				}
			}

			return AdxServer.CST_RESPONSE_OK;
		}

		/// <summary>
		/// Unlike UpdateAdxInstallsXml, this loop does not stop at the first match. Every solution
		/// component with the same name, type and family is overwritten from
		/// XmlComposantApplication before the solution is saved.
		/// </summary>
		public string GenSolutionXml() {
			string wRep;
			foreach (IAdxComponent wModule in AdxSolution.Components) {
				if (wModule.Name == XmlComposantApplication.DocumentElement.GetAttribute("name")
					&& wModule.Type == XmlComposantApplication.DocumentElement.GetAttribute("type")
					&& wModule.Family == XmlComposantApplication.DocumentElement.GetAttribute("family")) {
					wModule.FromXml(XmlComposantApplication);
				}
			}

			wRep = Ctrl.SaveSolutionXmlAndJson(AdxSolution, Cfg);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Error while sending solution.xml : " + wRep + ". (LibAdm.GenSolutionXml)");
				return wRep;
			}
			TraceHelper.Info("File solution.xml on application server updated.");
			return AdxServer.CST_RESPONSE_OK;
		}

		/// <summary>
		/// Removal runs in three steps: delete solution.xml under the solution's config path, read
		/// the solution list, then save it without this solution. Any failing step returns
		/// "ERR_DROP_SOLUTION", and steps that already succeeded are not undone; for example, the
		/// file stays deleted if the list update fails.
		/// </summary>
		public string DelSolutionXml() {
			string wPath;

			wPath = AdxSolution.ConfigPath + AdxAdmSolution.AdxSadfsqCli.PfSeparator + "solution.xml";

			if (AdxAdmSolution.AdxSadfsqCli.DelFile(wPath) != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Error when deleting solution. (LibAdm.DelSolutionXml)");
				return "ERR_DROP_SOLUTION";

			}

			TraceHelper.Info("Solution deleted on " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ".");
			string wRep = AdxAdmSolution.GetListSolutions(out CAdxSolutionList ListSolutions);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Error when reading listsolution on " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ". (LibAdm.DelSolutionXml)");
				return "ERR_DROP_SOLUTION";
			}
			TraceHelper.Info("ListSolution retrieved on " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ". (LibAdm.DelSolutionXml)");
			ListSolutions.Remove(AdxSolution.Name);
			wRep = AdxAdmSolution.SetSaveListSolutions(ListSolutions);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Error when updating listsolution on " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ". (LibAdm.DelSolutionXml)");
				return "ERR_DROP_SOLUTION";
			}
			TraceHelper.Info("ListSolution updated on " + AdxAdmSolution.AdxSadfsqCli.GetHostName() + ".");
			return AdxServer.CST_RESPONSE_OK;
		}
		/// <summary>
		/// Builds the step labels under the same conditions and in the same order as the execution
		/// code, because _nCurrStep matches each executed step to its label by position. For
		/// example, a non-BI run with BAdxMain, BValfil and DbType "sqlserver", without BUpdate,
		/// drop, scripts or HTTP, gives three steps: main runtime, admin user, data loading.
		/// </summary>
		public string ConfigureApplication() {
			List<string> lstStep = new List<string>();
			// The "BI" product has only the main runtime configuration and deletion steps.
			if (_product != "BI") {
				if (BAdxMain && !DropSolution) lstStep.Add("Main runtime configuration");
				if (GenerateScripts) {
					lstStep.Add("Application scripts generation");
					lstStep.Add("Application scripts transfer");
				}
				if (BValfil) {
					if (!BUpdate) {

						switch (DbType?.ToUpper()) {
							case "ORACLE":
								lstStep.Add("Database tablespace creation");
								break;
							case "AZUREPOOL":
							case "SQLSERVER":							
							case "POSTGRESQL":
								lstStep.Add("Database admin user creation");
								break;
						}
					}
					lstStep.Add("Data loading into database " + DatabaseName);
				}

				if (ConfigureHttp)
					lstStep.Add("Web publication server configuration");

				if (DropSolution) {
					lstStep.Add("Main runtime deletion");
					lstStep.Add("Application files cleaning");
				}
			} else {
				if (BAdxMain && !DropSolution) lstStep.Add("Main runtime configuration");
				if (DropSolution) lstStep.Add("Main runtime deletion");
			}
			_lstStepText = lstStep.ToArray();
			// Starts as a copy of the labels only to get an array of the right size; the loop then
			// sets every slot to "wait".
			_lstStepState = lstStep.ToArray();
			for (int i = lstStep.Count - 1, loopTo = 0; i >= loopTo; i -= 1)
				_lstStepState[i] = "wait";
			CreateProgressFile();

			// Called directly, so ConfigureApplication returns only after every step has finished.
			// A failing step's exception propagates to the caller instead of producing a return
			// value.
			ThreadConfigureRuntimeAndRunScripts();

			return AdxServer.CST_RESPONSE_OK;

		}

		/// <summary>
		/// Runs the step sequence from index 0. wResu starts as "OK", and mainRuntimeOK records
		/// whether this run configured the main runtime, which decides whether a later failure
		/// triggers RollbackMain.
		/// </summary>
		private void ThreadConfigureRuntimeAndRunScripts() {
			_nCurrStep = 0;
			string wResu = "OK";

			bool mainRuntimeOK = false;


			

			try {

				if (_product == "BI") {

					// MAIN
					if (BAdxMain && !DropSolution && IsStatusOK(wResu)) {
						_lstStepState[_nCurrStep] = "run";
						CreateProgressFile();
						wResu = ConfigureMainRuntime();
						StepStateUpdate(wResu);
						if (IsStatusOK(wResu)) mainRuntimeOK = true;
					}
					if (DropSolution && IsStatusOK(wResu)) {
						_lstStepState[_nCurrStep] = "run";
						CreateProgressFile();
						wResu = DeleteMainRuntime();
						StepStateUpdate(wResu);
					}
				} else {
					StepsConfigureRuntimeApplication(ref wResu,ref mainRuntimeOK);
				}
			} catch (Exception ex) {
				// In GUI or console mode the message and stack trace are shown to the user. The
				// exception is then rethrown unchanged in every mode.
				Trace.RunningMode wLoc_RunningMode = Trace.RunMode;
				if ((wLoc_RunningMode == Trace.RunningMode.GUI) || (wLoc_RunningMode == Trace.RunningMode.CONSOLE)) {
					PromptHelper.ShowPromptError(ex.Message);
					PromptHelper.ShowPromptWarning(ex.StackTrace);
				}
				throw;
			}

		}

		/// <summary>
		/// Executes the non-BI steps in the order ConfigureApplication listed them. A failure
		/// normally never reaches a later IsStatusOK check, because StepStateUpdate throws on any
		/// result that is neither "OK" nor "WNG_"-prefixed.
		/// </summary>
		private void StepsConfigureRuntimeApplication(ref string wResu,ref bool mainRuntimeOK) {
			// MAIN
			if (BAdxMain && !DropSolution && IsStatusOK(wResu)) {
				_lstStepState[_nCurrStep] = "run";
				CreateProgressFile();
				wResu = ConfigureMainRuntime();
				StepStateUpdate(wResu);
				if (IsStatusOK(wResu)) mainRuntimeOK = true;
			}

			if (GenerateScripts) {

				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = RuntimePlatform?.ToUpper() == "UNIX" ? GenerationScriptsAppliUnix() : GenerationScriptsAppliNT();
					StepStateUpdate(wResu);
				}

				// TRANSFER
				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = TransferScriptsApplication();
					StepStateUpdate(wResu);
				}
			}
			
			if (BValfil) {

				if (IsStatusOK(wResu)) {
					if (!BUpdate) {
						_lstStepState[_nCurrStep] = "run";
						CreateProgressFile();
						wResu = RuntimePlatform?.ToUpper() == "UNIX" ? RunCreateUserMainUnix() : RunCreateUserMainNT();

						// The rollback must happen before StepStateUpdate, which throws on this
						// failure. It runs only when the main runtime was configured in this same
						// run. If the rollback itself throws, StepStateUpdate is not reached and
						// the step stays "run" in the progress XML.
						if (mainRuntimeOK && IsStatusNOTOK(wResu)) RollbackMain();
						StepStateUpdate(wResu);
					}
				}
				// VALFIL
				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = RunValFilMain();

					if (mainRuntimeOK && IsStatusNOTOK(wResu)) RollbackMain();
					StepStateUpdate(wResu);
				}
			}
			// HTTP publication runs after data loading, and before any deletion steps when
			// dropping.
			if (ConfigureHttp && IsStatusOK(wResu)) {
				_lstStepState[_nCurrStep] = "run";
				CreateProgressFile();
				wResu = ConfigureHttpServer();
				StepStateUpdate(wResu);
			}
			// Deletion first removes the main runtime and then cleans the application files. The
			// cleaning step runs only if the deletion result passed IsStatusOK.
			if (DropSolution) {
				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = DeleteMainRuntime();
					StepStateUpdate(wResu);
				}
				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = CleanApplicationFiles();
					StepStateUpdate(wResu);
				}
			}
		}



		/// <summary>
		/// Before an import, checks the settings of a disconnected database. SQL Server and Azure
		/// pool need their mandatory parameters and a configured ODBC datasource, PostgreSQL needs
		/// its mandatory parameters, and other types are not checked. Any missing item throws an
		/// ApplicationException before a step starts.
		/// </summary>
		private void ThreadImportFolder() {
			SolutionHelper SolHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);


			if (SolHelper.IsDisconnectedDatabase()) {
				string wLoc;
				switch (DbType?.ToUpper()) {
					case "AZUREPOOL":
					case "SQLSERVER":
						wLoc = SolHelper.CheckMandatoryParametersSQLServer();
						if (!string.IsNullOrEmpty(wLoc))
							throw new ApplicationException("Import cancelled: " + wLoc);

						if (string.IsNullOrEmpty(SqlBase)) TraceHelper.Warning("Parameter 'database.lornetro.sqlbase' is empty");
						string wDsnSqlServer = SolHelper.DbLinkODBCName();
						// The datasource name is upper-cased before the lookup. On a Linux
						// database client the error message adds where to declare it.
						if (!SolHelper.CheckOdbcDatasource(wDsnSqlServer?.ToUpper(), TraceHelper)) {
							string wMsg = $"Odbc datasource '{wDsnSqlServer?.ToUpper()}' is not configured. ";
							if (SolHelper.IsLinuxDbClientPlatform()) {
								wMsg += "Please add it in /etc/odbc.ini";
							}
							throw new ApplicationException(wMsg);
						}
						break;

					case "POSTGRESQL":
						wLoc = SolHelper.CheckMandatoryParametersAuroraPostgresql();

						if (string.IsNullOrEmpty(wLoc)) {
							if (string.IsNullOrEmpty(SqlBase)) TraceHelper.Warning("Parameter 'database.lornetro.sqlbase' is empty");
						} else {
							throw new ApplicationException("Import cancelled: " + wLoc);
						}
						break;
					default:
						break;
				}
			}
			// Resets the step index. The common steps write into the existing _lstStepState and
			// _lstStepText, which must already hold one slot per import step.
			_nCurrStep = 0;
			StepsImportFolderCommon();
		}

		/// <summary>
		/// With BValfil set there are five steps: script generation, base import, SRF file
		/// creation, valfil, then the folder definition. Without it only the folder definition
		/// runs. The returned result is a success code, because failures throw from
		/// StepStateUpdate.
		/// </summary>
		private string StepsImportFolderCommon() {
			string wResu = AdxServer.CST_RESPONSE_OK;
			if (BValfil) {

				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = RuntimePlatform?.ToUpper() == "UNIX" ? GenScriptsImportFolderUnix() : GenScriptsImportFolderNT();
					StepStateUpdate(wResu);
				}

				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = RunBaseImportFolderCommon();
					StepStateUpdate(wResu);
				}

				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = CreateSrfFiles();
					StepStateUpdate(wResu);
				}

				if (IsStatusOK(wResu)) {
					_lstStepState[_nCurrStep] = "run";
					CreateProgressFile();
					wResu = RuntimePlatform?.ToUpper() == "UNIX" ? RunValfilImportFolderUnix() : RunValfilImportFolderNT();
					StepStateUpdate(wResu);
				}

			}
			if (IsStatusOK(wResu)) {
				_lstStepState[_nCurrStep] = "run";
				CreateProgressFile();
				wResu = CreateFolderDef();
				StepStateUpdate(wResu);
			}
			return wResu;
		}

		/// <summary>
		/// Maps a worker's result to a step state. "ok" in any case gives "ok", and a "WNG_" prefix
		/// in any case gives "warn". Anything else, including null or empty, gives "ko", publishes
		/// it, and throws an ApplicationException carrying the result. The step index advances only
		/// on the two non-throwing paths.
		/// </summary>
		private void StepStateUpdate(string res) {
			if (string.Equals(res, "OK", StringComparison.OrdinalIgnoreCase))
				_lstStepState[_nCurrStep] = "ok";
			else if (!string.IsNullOrEmpty(res) && res.ToUpper().StartsWith("WNG_")) {
				_lstStepState[_nCurrStep] = "warn";
			} else {
				_lstStepState[_nCurrStep] = "ko";
				CreateProgressFile();
				throw new ApplicationException(res);
			}
			CreateProgressFile();
			_nCurrStep += 1;
		}

		// En cas d'echec au cours de première configuration : remise à l'état initial du fichier adxinstalls.xml de la runtime cible 
		private void RollbackMain() {
			IAdxComponent wLocModule = AdxSolution.GetComponentRuntimeMain(X3RuntimeName, X3RuntimeHostname);
			string wLocInstStatus;
			if (BUpdate) {
				wLocInstStatus = "update";
				wLocModule.Status = CAdxComponentStatus.UPDATE;
			} else {
				wLocInstStatus = "idle";
				wLocModule.Status = CAdxComponentStatus.IDLE;
			}
			TraceHelper.Info("Application configuration failed : main runtime installation status will be reset To '" + wLocInstStatus + "'. (LibAdm. RollbackMain)");
			string wRep = Ctrl.SaveSolutionXmlAndJson(AdxSolution, Cfg);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Can't rollback file solution.xml");
				throw new ApplicationException(wRep);
			}
			wRep = AdxAdmAdxRuntime.GetAdxInstall(out CAdxInstall AdxInstalls);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Can't rollback file adxinstalls.xml from runtime");
				throw new ApplicationException(wRep);
			}

			IAdxComponent wComposant = null;
			// No break here, so the last matching name, family and type pair is the one
			// overwritten with the solution's module XML.
			foreach (IAdxComponent wModule in AdxInstalls.Components)
				if (wModule.Name == wLocModule.Name && wModule.Family == wLocModule.Family && wModule.Type == wLocModule.Type)

					wComposant = wModule;

			if (wComposant == null) {
				TraceHelper.Error("Can't rollback file adxinstalls.xml from runtime");
				throw new ApplicationException(wRep);
			}

			wComposant.FromXml(wLocModule.ToXml());
			wRep = AdxAdmAdxRuntime.SetAdxInstall(AdxInstalls);
			if (wRep != AdxServer.CST_RESPONSE_OK) {
				TraceHelper.Error("Can't rollback file adxinstalls.xml from runtime");
				throw new ApplicationException(wRep);
			}

			// Only on a first configuration does the Windows case run gessrv.exe -d with the
			// upper-cased runtime name to remove the runtime service; a failure only logs a
			// warning. UNIX only warns that the adxd listener may still be running.
			if (!BUpdate) {
				switch (RuntimePlatform?.ToUpper()) {
					case "WIN32":
					case "WIN64":

						wRep = AdxAdmAdxRuntime.AdxSadfsqCli.RunCmd(X3RuntimeDir + @"\bin\gessrv.exe -d """ + X3RuntimeName?.ToUpper() + @"""", out string wOut, out string wErr);
						if (wRep != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(wErr)) {
							TraceHelper.Warning("Runtime service may still be existing. Delete runtime service manually using 'gessrv' before re-configuration. (LibAdm.RollbackMain)");
						}
						break;
					case "UNIX":
						TraceHelper.Warning("Runtime adxd listener might be running. Please check and kill adxd before re-configuration. (LibAdm.RollbackMain)");
						break;


				}
			}
		}
	}
}
