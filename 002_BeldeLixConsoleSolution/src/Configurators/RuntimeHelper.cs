/*
 * Configures one runtime component and reports its progress as XML. ReadAdxInstallsXML and
 * ReadSolutionXML copy values from XmlComposantRuntime and the solution's database and application
 * components into this object. Later steps read that state: DbType, BNTiers, RuntimeVersion,
 * X3RuntimeType and the ODBC names. ConfigureRuntime builds a platform-specific list of step
 * titles, marks them all "wait", then runs the matching steps in the same order. Each step marks
 * its entry "run", rebuilds Xmlprogress and raises ProgressChanged. DropSolution switches every
 * part, including the adxinstalls and solution.xml updates, from install to removal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;
using AdxServerClient = BeldeLix.Console.Comm.Client.AdxServer;

namespace BeldeLix.Console.Solution.Configurators
{
    public partial class RuntimeHelper : ConfiguratorHelper
    {
        /// <summary>
        /// These keys are format strings; the {0} placeholder takes a module identifier to build a
        /// per-module configuration key.
        /// </summary>
        public const string CST_MODULE_RUNTIME_FORCEUSEDBLINK_ENABLED_KEY = "config.{0}.configuration.runtime.forceusedblink";
        public const string CST_MODULE_RUNTIME_USEADXSDC_ENABLED_KEY = "config.{0}.configuration.runtime.adxsdc";
        public const string CST_MODULE_RUNTIME_ADXNOAR_ENABLED_KEY = "config.{0}.configuration.runtime.adxnoar";
        public const string CST_RUNTIME_FULL = CAdxComponentType.FULL;

        /// <summary>
        /// Index into _lstStepState of the step now running. It is reset to 0 before each run, and
        /// every step block writes "run" at this index.
        /// </summary>
        private int _nCurrStep;
        /// <summary>
        /// Status text for each step, parallel by index to _lstStepText. Both arrays come from the
        /// same list in ConfigureRuntime, so they have the same length.
        /// </summary>
        private string[] _lstStepState;
        private string[] _lstStepText;
        /// <summary>
        /// Header line that starts a Windows registry (.reg) import file.
        /// </summary>
        private const string RegistryHeader = "Windows Registry Editor Version 5.00";

        /// <summary>
        /// Raised at the end of each CreateProgressFile call, after Xmlprogress has been replaced,
        /// so handlers see the new snapshot.
        /// </summary>
        public event EventHandler ProgressChanged;

        public XmlDocument Xmlprogress { get; private set; }

        /// <summary>
        /// Rebuilds the whole progress document from the two step arrays rather than editing it in
        /// place. The header's title and endtime are left empty. Both arrays must be set first,
        /// which ConfigureRuntime does, or the loop throws. For two steps in states "run" and
        /// "wait", the result holds two step elements in that order, each with a task and a status.
        /// </summary>
        public void CreateProgressFile()
        {
            StringBuilder builder = new StringBuilder("<progress><header><title/><endtime/></header>");

            // Loops over the length of the state array but also indexes the text array, which
            // relies on both having the same length.
            for (int i = 0; i < _lstStepState.Length; i++)
            {
                builder.Append("<step>");
                builder.Append("<task>" + _lstStepText[i] + "</task>");
                builder.Append("<status>" + _lstStepState[i] + "</status>");
                builder.Append("</step>");
            }
            builder.Append("</progress>");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(builder.ToString());
            // Xmlprogress is replaced by a new document, so a reference a caller kept earlier
            // still shows the old progress.
            Xmlprogress = xmlDoc;

            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        public string AdxServer { get; set; }
        public string AdxPlatform { get; set; }
        public string AdxdLog { get; set; }
        public string AdxdTra { get; set; }
        public string AdxTra { get; set; }
        public string AdxLan { get; set; }
        public string AdxServiceUsr { get; set; }
        public string AdxServicePwd { get; set; }
        public int DatabaseMajorVersion { get; set; }
        public int DatabaseMinorVersion { get; set; }
        public string SqlOdbc { get; set; }
        public string SqlInstance { get; set; }
        public string FolderDir { get; set; }
        public string AdxSerialPath { get; set; }
        public string OraDirDat { get; set; }
        public string SqlInternalPwd { get; set; }
        public string OraDirIdx { get; set; }
        public string Product { get; set; }
        public string FldServer { get; set; }
        public string DbServer { get; set; }
        public string FLdPlatform { get; set; }
        public string SqlDirDat { get; set; }
        public IServer AdxReqSrv { get; set; }
        public IServer FldReqSrv { get; set; }
        public string OraDirSys { get; set; }
        public string OraDirLog1 { get; set; }
        public string OraDirLog2 { get; set; }
        public string ProgressFile { get; set; }

        public string DbLinkODBCName { get; set; }
        public bool BUpdate { get; set; }
        public ITrace TraceHelper { get; private set; }

        /// <summary>
        /// The trace, module controller and configuration are only stored here. All runtime,
        /// database and step state stays unset until the Read methods and ConfigureRuntime run.
        /// </summary>
        public RuntimeHelper(MonitoredMemoryTrace Tr, ModuleCtrl pCtrl, Config pCfg)
        { 
            TraceHelper = Tr;
            Cfg = pCfg;
            Ctrl = pCtrl;
        }

        private string GetHostNameInCert()
        {
            // Returns null when the runtime XML has no hostnameincert node, because of the
            // null-conditional access.
            var value = XmlComposantRuntime.SelectSingleNode("/module/runtime.connection.hostnameincert")?.InnerText;
            return value;
        }

        /// <summary>
        /// Reads the ODBC encrypt option from the runtime XML. For an AZUREPOOL database, a missing
        /// or empty value becomes "Yes". Other database types get the raw value, which is null when
        /// the node is missing.
        /// </summary>
        private string GetOdbcEncrypt()
        {
            var value = XmlComposantRuntime.SelectSingleNode("/module/runtime.connection.odbcencrypt")?.InnerText;
            if (DbType?.ToUpper() == "AZUREPOOL" && string.IsNullOrEmpty(value))
            {
                value = "Yes";
            }

            return value;
        }

        /// <summary>
        /// Same defaulting rule as GetOdbcEncrypt: AZUREPOOL with no value gives "Yes", and other
        /// types return the node text or null.
        /// </summary>
        private string GetTrustServerCertificate()
        {
            var value = XmlComposantRuntime.SelectSingleNode("/module/runtime.connection.trustservercertificate")?.InnerText;
            if (DbType?.ToUpper() == "AZUREPOOL" && string.IsNullOrEmpty(value))
            {
                value = "Yes";
            }

            return value;
        }

        /// <summary>
        /// Decides whether the adxd service gets installed. With no value, the result is true
        /// except on UNIX, where it is false. A present value is parsed as a boolean. For example,
        /// "True" gives true, while "yes" fails to parse and gives false.
        /// </summary>
        private bool InstallLinuxServiceParam()
        {
            bool result = true;
            var value = XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.installservice")?.InnerText;
            if (!string.IsNullOrEmpty(value))
            {
                // bool.TryParse sets result to false when parsing fails, so any non-boolean text
                // turns the default true into false.
                _ = bool.TryParse(value, out result);
            }

            // Only applies when the value is null or empty, so an explicit "true" still installs
            // the service on UNIX.
            if (Strings.UCase(AdxPlatform) == "UNIX" && string.IsNullOrEmpty(value))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads status, version, language and path from the runtime XML. These four nodes must
        /// exist: each uses plain member access, so a missing node throws a NullReferenceException.
        /// The platform and tmpdir nodes are optional. The method returns "OK" whenever it does not
        /// throw.
        /// </summary>
        public string ReadAdxInstallsXML()
        {
            Status = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.installstatus").InnerText;
            RuntimeVersion = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.version").InnerText;
            AdxLan = XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.adxlan").InnerText;
            X3RuntimeDir = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.path").InnerText;

            var tempDir = XmlComposantRuntime.SelectSingleNode("/module/component.runtime.platform")?.InnerText;
            var tmpDirUX = XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.tmpdir")?.InnerText;
            // The path separator follows the runtime's platform: "/" when the platform node reads
            // exactly "UNIX", and "\\" otherwise, including when the node is missing.
            SetX3RuntimeTmpDir(X3RuntimeDir, tempDir == "UNIX" ? "/" : "\\", tmpDirUX);

            return "OK";
        }

        /// <summary>
        /// Fetches the adxinstalls data from the server and refreshes the application and runtime
        /// components from their XML. It then sends the whole set back. A server error from the get
        /// or the set is traced and returned as is. A runtime component missing from adxinstalls
        /// gives "KO". Success returns the client's OK constant.
        /// </summary>
        public string UpdateAdxInstallsXml(bool update = false)
        {
            string result;
            CAdxInstall adxInst;

            result = AdxAdmAdxInstall.GetAdxInstall(out adxInst);
            if (result != AdxServerClient.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error when adding module : " + result + ". (LibAdm.UpdateAdxInstallsXML)");
                return result;
            }

            IAdxComponent appComponent = GetAdxInstComponent(adxInst, XmlComposantApplication);
            if (appComponent != null)
            {
                // The application component is reloaded only while it is IDLE, and its status is
                // set back to IDLE afterwards so the reload leaves it IDLE.
                if (appComponent.Status == CAdxComponentStatus.IDLE)
                {
                    appComponent.FromXml(XmlComposantApplication);
                    appComponent.Status = CAdxComponentStatus.IDLE;
                }
            }

            IAdxComponent s = GetAdxInstComponent(adxInst, XmlComposantRuntime);
            if (s == null)
            {
                TraceHelper.Error("Error : Component not Found . (LibAdm.UpdateAdxInstallsXml)");
                return "KO";
            }

            // The install status is written into the runtime XML before s.FromXml reads it, so
            // this value reaches the component. On removal, forcedblink is also reset to false,
            // but only if that node exists.
            if (DropSolution)
            {
                XmlComposantRuntime.SelectSingleNode("/module/component.runtime.installstatus").InnerText = "idle";
                if (XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.forcedblink") != null)
                {
                    XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.forcedblink").InnerText = false.ToString();
                }
            }
            else
            {
                XmlComposantRuntime.SelectSingleNode("/module/component.runtime.installstatus").InnerText = "active";
            }

            s.FromXml(XmlComposantRuntime);
            // Applied after FromXml so that UPDATE takes the place of whatever status the XML
            // carried.
            if (update)
            {
                s.Status = CAdxComponentStatus.UPDATE;
            }

            result = AdxAdmAdxInstall.SetAdxInstall(adxInst);
            if (result != AdxServerClient.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error when sending file adxinstalls.xml : " + result + ". (LibAdm.UpdateAdxInstallsXML)");
                return result;
            }

            return AdxServerClient.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Finds the first component in adxInst that matches the XML root's name, type and family
        /// attributes. It returns null when none matches. GetAttribute gives an empty string for a
        /// missing attribute, so such a component only matches one with empty values too.
        /// </summary>
        private IAdxComponent GetAdxInstComponent(CAdxInstall adxInst, XmlDocument xmlComposant)
        {
            string name = xmlComposant.DocumentElement.GetAttribute("name");
            string type = xmlComposant.DocumentElement.GetAttribute("type");
            string family = xmlComposant.DocumentElement.GetAttribute("family");
            IAdxComponent result = null;

            foreach (var adxComponent in adxInst.Components)
            {
                if ((adxComponent.Name == name) && (adxComponent.Type == type) && (adxComponent.Family == family))
                {
                    result = adxComponent;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the runtime, application and database settings that the step builders and steps
        /// depend on. It decides BNTiers (remote database) and fills the database-type-specific
        /// fields and the ODBC or dblink names. It returns "ERR_NO_DATABASE_CLIENT" for a remote
        /// Oracle install with an empty DbHome. Otherwise it returns OK, even for an unknown
        /// database type.
        /// </summary>
        public string ReadSolutionXML()
        {
            X3RuntimePort = XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.adxport").InnerText;

            FolderDir = AdxSolution.ComponentApplication.GetStringValue("component.application.path");
            string valueTmp = AdxSolution.ComponentApplication.GetStringValue("application.folders.flddirmain");
            var nPosLastSeparator = valueTmp.LastIndexOf(AdxAdmSolution.AdxSadfsqCli.PfSeparator);
            // Keeps the last path segment in upper case. For example, "/sage/folders/X3" with
            // separator "/" gives "X3". With no separator, LastIndexOf returns -1, so the length
            // taken is the whole string.
            ParentFldNameMain = Strings.UCase(Strings.Right(valueTmp, Strings.Len(valueTmp) - nPosLastSeparator - 1));
            Product = AdxSolution.ComponentApplication.Type;

            // check if db is on the runtime server
            BNTiers = false;
            // BNTiers starts false. It becomes true when the database server differs from the
            // runtime server, or when forcedblink reads ON or TRUE in any letter case.
            if (SolutionHelper.IsRemoteDb(AdxServer, AdxSolution.ComponentDatabase.ServerName, Cfg))
            {
                BNTiers = true;
                TraceHelper.Info("Database is on " + AdxSolution.ComponentDatabase.ServerName + " and runtime is on " + AdxServer + " : distant database setup. (LibAdm.GenSolutionXml)");
            }

            var forcedBlink = XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.forcedblink");
            if (forcedBlink != null)
            {
                var blink = forcedBlink.InnerText;
                if (blink?.ToUpper() == "ON" || blink?.ToUpper() == "TRUE")
                {
                    BNTiers = true;
                }
            }

            DbType = AdxSolution.ComponentDatabase.Type;

            // Unparsable version strings leave DatabaseMajorVersion and DatabaseMinorVersion at
            // their previous values.
            if (int.TryParse(AdxSolution.ComponentDatabase.GetStringValue("database.software.dbver"), out int dbVersion))
            {
                DatabaseMajorVersion = dbVersion;
            }

            if (int.TryParse(AdxSolution.ComponentDatabase.GetStringValue("database.software.dbsver"), out int dbMinorVersion))
            {
                DatabaseMinorVersion = dbMinorVersion;
            }

            DbDir = AdxSolution.ComponentDatabase.GetStringValue("component.database.path");
            DbServer = AdxSolution.ComponentDatabase.ServerName;
            DbPlatform = AdxSolution.ComponentDatabase.GetStringValue("component.database.platform").ToUpper();
            var solHelper = new SolutionHelper(AdxSolution, XmlComposantRuntime, Cfg);

            // DbHome is read from the solution only for a local database. For a remote one, it
            // keeps whatever value it already had. Removal and disconnected databases skip this
            // check entirely.
            if (!DropSolution && !solHelper.IsDisconnectedDatabase())
            {
                if (!BNTiers)
                {
                    DbHome = AdxSolution.ComponentDatabase.GetStringValue("database.software.dbhome");
                }
                else if (DbType?.ToUpper() == "ORACLE" && DbHome == string.Empty)
                {
                    // The early return leaves the Oracle fields and the dblink override below
                    // unset. Only an empty string triggers it; a null DbHome passes.
                    return "ERR_NO_DATABASE_CLIENT";
                }
            }

            switch (DbType?.ToUpper())
            {
                case "ORACLE":
                    OraSid = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.orasid");
                    OraDirDat = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirdat");
                    OraDirIdx = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradiridx");
                    OraDirSys = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirsys");
                    OraDirLog1 = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirlog1");
                    OraDirLog2 = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.oradirlog2");
                    OraPort = AdxSolution.ComponentDatabase.GetStringValue("database.software.oraport");
                    DbLinkODBCName = X3RuntimeName;
                    break;
                case "AZUREPOOL":
                case "SQLSERVER":
                    SqlBase = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
                    // The "MSSQLSERVER" default is used only when the value is null. An empty
                    // string is kept as is.
                    SqlInstance = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlinstance") ?? "MSSQLSERVER";

                    // The stored password is decrypted here, so SqlInternalPwd holds it in clear
                    // form for the later steps.
                    SqlInternalPwd = AdxServerClient.DecryptPasswd(AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));

                    // An empty or missing sqlodbc falls back to the runtime name as the ODBC data
                    // source name. DbLinkODBCName then follows SqlOdbc.
                    if (string.IsNullOrEmpty(AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlodbc")))
                    {
                        SqlOdbc = X3RuntimeName;
                    }
                    else
                    {
                        SqlOdbc = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlodbc");
                    }

                    DbLinkODBCName = SqlOdbc;
                    SqlDirDat = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqldirdat");
                    break;
                case "POSTGRESQL":
                    SqlBase = AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase");
                    SqlInternalPwd = AdxServerClient.DecryptPasswd(AdxSolution.ComponentDatabase.GetStringValue("database.software.sqlinternalpwd"));
                    // For PostgreSQL, DbLinkODBCName is not assigned here; it keeps its previous
                    // value unless the forced dblink below sets it.
                    SqlOdbc = X3RuntimeName;
                    break;
                // An unknown type is only traced. The method still continues and returns OK,
                // leaving the type-specific fields unset.
                default:
                    TraceHelper.Error("Unknown database type  " + DbType + ". (LibAdm.ReadSolutionXML)");
                    break;
            }

            // With forced dblink on, a non-blank runtime.odbc.dblink value replaces the name
            // chosen per database type above. A blank value keeps that name.
            forcedBlink = XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.forcedblink");
            if (forcedBlink != null)
            {
                var blink = forcedBlink.InnerText?.ToUpper();
                if (blink == "ON" || blink == "TRUE")
                {
                    if (XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.dblink") != null)
                    {
                        if (XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.dblink").InnerText.Trim() != string.Empty)
                        {
                            DbLinkODBCName = XmlComposantRuntime.SelectSingleNode("/module/runtime.odbc.dblink").InnerText;
                        }
                    }
                }
            }

            // A FULL runtime takes its port from the solution's default main runtime. The port is
            // also written back into the runtime XML, so a later FromXml sees the same value.
            if (Strings.UCase(X3RuntimeType) == "FULL")
            {
                X3RuntimePort = AdxSolution.DefaultMainRuntimeComponent.GetStringValue("runtime.adxd.adxport");
                XmlComposantRuntime.SelectSingleNode("/module/runtime.adxd.adxport").InnerText = X3RuntimePort;
            }

            return AdxServerClient.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Writes the runtime component's state into the in-memory solution, then saves it through
        /// Ctrl. On removal, it deletes every matching runtime component. Otherwise it updates the
        /// runtime component, plus the application component if that is IDLE. A save error is
        /// traced and returned; success returns "OK".
        /// </summary>
        public string UpdateSolutionXML()
        {
            string errInfo = string.Empty;

            if (DropSolution)
            {
                // Enumerates a copy so that removing from AdxSolution.Components does not change
                // the collection being iterated, which would make foreach throw.
                CAdxComponentList fresh = new CAdxComponentList(Cfg);
                foreach (IAdxComponent comp in AdxSolution.Components)
                    fresh.Add(comp);

                foreach (IAdxComponent comp in fresh)
                {
                    // A component is removed only when name, type and family match and the server
                    // name compares equal through CompareServerNames. All components that match
                    // are removed, not just the first.
                    if ((comp.Name == XmlComposantRuntime.DocumentElement.GetAttribute("name")) &&
                        (comp.Type == XmlComposantRuntime.DocumentElement.GetAttribute("type")) &&
                        (comp.Family == XmlComposantRuntime.DocumentElement.GetAttribute("family")) &&
                        CAdxSolution.CompareServerNames(comp.ServerName, XmlComposantRuntime.SelectSingleNode("/module/component.runtime.servername")?.InnerText))
                    {
                        AdxSolution.Components.Remove(comp);
                    }
                }

                TraceHelper.Info("Deletion of runtime component in solution.xml ok. (LibAdm.UpdateSolutionXML)");
            }
            else
            {
                TraceHelper.Debug("Updating runtime component " + XmlComposantRuntime.DocumentElement.GetAttribute("name") + " in solution.xml.");

                AdxSolution.UpdateRuntimeComponent(XmlComposantRuntime);
                if (AdxSolution.ComponentApplication.Status == CAdxComponentStatus.IDLE)
                {
                    AdxSolution.UpdateApplicationComponent(XmlComposantApplication);
                }

                TraceHelper.Info("Update of runtime component " + XmlComposantRuntime.DocumentElement.GetAttribute("name") + " in solution.xml ok.");
            }

            // Both removal and update reach this save, so solution.xml and its JSON form are sent
            // in either case.
            errInfo = Ctrl.SaveSolutionXmlAndJson(AdxSolution, Cfg);
            if (errInfo != AdxServerClient.CST_RESPONSE_OK)
            {
                TraceHelper.Error("Error while sending solution.xml to " + AdxSolution.Server + " : " + errInfo + ". (LibAdm.UpdateSolutionXML)");
                return errInfo;
            }

            TraceHelper.Info("File solution.xml sent on " + FldServer + ".");
            return "OK";
        }

        /// <summary>
        /// True for versions starting with "16", "V16" or "V6", and for exactly "V170". For
        /// example, "V160" and "V170" give true, while "V171" and "170" give false. A null version
        /// throws. This result selects adxvolumes over configRuntime and gates the serial step.
        /// </summary>
        public bool RuntimePreviousToV8WithAdxFiles(string version)
        {
            // Family : V6
            return version.StartsWith("16") || version.StartsWith("V16") || version.StartsWith("V6") ||
                version.Equals("V170");
        }

        /// <summary>
        /// Same prefixes as RuntimePreviousToV8WithAdxFiles, but without the "V170" case.
        /// </summary>
        public bool RuntimeV6(string version)
        {
            return version.StartsWith("16") || version.StartsWith("V16") || version.StartsWith("V6");
        }

        /// <summary>
        /// Builds the step list for the platform, marks every step "wait", publishes the first
        /// progress snapshot, then runs the steps directly on the calling thread. An unknown
        /// platform gives an empty list and no steps run. The method returns OK whatever the steps
        /// report; their outcome is visible only in the progress statuses.
        /// </summary>
        public string ConfigureRuntime()
        {
            List<string> stepsList = new List<string>();

            switch (Strings.UCase(AdxPlatform))
            {
                case "WIN32":
                case "WIN64":
                    BuildStepsConfigureRuntimeWIN64(stepsList);
                    break;
                case "UNIX":
                    BuildStepsConfigureRuntimeUNIX(stepsList);
                    break;
            }

            _lstStepText = stepsList.ToArray();
            // ToArray makes a second, separate array, so the state entries can be overwritten
            // without touching the texts.
            _lstStepState = stepsList.ToArray();

            for (int i = stepsList.Count - 1; i >= 0; i--)
            {
                _lstStepState[i] = "wait";
            }

            CreateProgressFile();
            ThreadConfigureRuntimeScripts();
            return AdxServerClient.CST_RESPONSE_OK;
        }

        /// <summary>
        /// Step titles for UNIX. The order and conditions must match the blocks in
        /// StepsConfigureRuntimeUnix, because each block writes into the next status slot.
        /// </summary>
        private void BuildStepsConfigureRuntimeUNIX(List<string> stepsList)
        {
            if (DropSolution)
            {
                stepsList.Add("Listener adxd stop");
                stepsList.Add("Files deletion");
            }
            else
            {
                stepsList.Add("Listener adxd stop");
                stepsList.Add("Check folders");
                stepsList.Add("Services file update");
                stepsList.Add("Generation of file .profile");

                // The database step depends on ReadSolutionXML having set DbType and BNTiers. For
                // Oracle, a tnsnames.ora step is listed only for a remote database; oracle_params
                // is always listed.
                switch (Strings.UCase(DbType))
                {
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        stepsList.Add("Create ODBC datasource");
                        break;
                    case "ORACLE":
                        if (BNTiers)
                        {
                            stepsList.Add("Generation of file tnsnames.ora");
                        }

                        stepsList.Add("Generation of file oracle_params");
                        break;
                    case "POSTGRESQL":
                        stepsList.Add("Create ODBC datasource");
                        break;
                    default:
                        TraceHelper.Error("Unknown database type : " + DbType + ". (LibAdm.BuildStepsConfigureRuntimeUNIX)");
                        break;
                }

                if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion))
                {
                    stepsList.Add("Generation of file adxvolumes");
                }
                else
                {
                    stepsList.Add("Generation of file configRuntime");
                }

                // The serial step is listed only for runtimes of type MAIN or TEST in the pre-V8
                // family. This uses the same test the run side applies before GenSerial.
                if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion))
                {
                    switch (Strings.UCase(X3RuntimeType))
                    {
                        case "MAIN":
                        case "TEST":
                            stepsList.Add("Serial file configuration");
                            break;
                    }
                }

                stepsList.Add("Listener adxd start");
            }
        }

        /// <summary>
        /// Step titles for Windows. The order and conditions mirror StepsConfigureRuntimeWin: a
        /// sqlnet.ora entry for any Oracle database, tnsnames.ora only when it is remote, and the
        /// ODBC entry for SQL Server, Azure pool and PostgreSQL.
        /// </summary>
        private void BuildStepsConfigureRuntimeWIN64(List<string> lstSteps)
        {
            if (DropSolution)
            {
                lstSteps.Add("Service stop");
                lstSteps.Add("Service deletion");
                lstSteps.Add("Registry cleaning");
                lstSteps.Add("Files deletion");
            }
            else
            {
                lstSteps.Add("Service stop");
                lstSteps.Add("Check folders");
                lstSteps.Add("Service cleaning");
                lstSteps.Add("Services file update");
                lstSteps.Add("Generation of file env.bat");

                if (Strings.UCase(DbType) == "ORACLE")
                {
                    lstSteps.Add("Reading file sqlnet.ora");

                    if (BNTiers)
                    {
                        lstSteps.Add("Generation of file tnsnames.ora");
                    }
                }

                if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion))
                {
                    lstSteps.Add("Generation of file adxvolumes");
                }
                else
                {
                    lstSteps.Add("Generation of file configRuntime");
                }

                if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion))
                {
                    switch (Strings.UCase(X3RuntimeType))
                    {
                        case "MAIN":
                        case "TEST":
                            lstSteps.Add("Serial file configuration");
                            break;
                    }
                }

                lstSteps.Add("Registry update");

                // PostgreSQL is listed under the ODBC title too, because the run side records an
                // OK step for it at the same position.
                switch (DbType?.ToUpper())
                {
                    case "AZUREPOOL":
                    case "SQLSERVER":
                    case "POSTGRESQL":
                        lstSteps.Add("Sql Server ODBC data source configuration");
                        break;
                }

                lstSteps.Add("Service creation");
            }
        }

        /// <summary>
        /// Starts a run at step 0 with a starting result of "OK". strTmp is passed through to
        /// SqlNetOraAuthent by reference.
        /// </summary>
        private void ThreadConfigureRuntimeScripts()
        {
            _nCurrStep = 0;
            string wResu = "OK";
            string strTmp = string.Empty;

            switch (Strings.UCase(AdxPlatform))
            {
                case "WIN32":
                case "WIN64":
                    StepsConfigureRuntimeWin(ref wResu, ref strTmp);
                    break;
                case "UNIX":
                    StepsConfigureRuntimeUnix(ref wResu, ref strTmp);
                    break;
            }
        }

        /// <summary>
        /// Runs the Windows install steps in list order. Each block that runs marks its slot "run",
        /// republishes progress, performs the work and passes the result to UpdateStep. Once a
        /// result fails the IsStatusOK check, later blocks with that check are skipped. A few
        /// blocks also accept a warning result.
        /// </summary>
        private void StepsConfigureRuntimeWin(ref string wResu, ref string strTmp)
        {
            if (DropSolution)
            {
                wResu = DropSolutionStepsWin(wResu);
                return;
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = StopAdxdNT(false);
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = CreateSharedFolder();
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = UninstallGesSrv();
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = UpdateServicesFile();
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = GenerateEnvNT();
                UpdateStep(wResu);
            }

            // The slot is marked "run" for every database type, but UpdateStep is called only for
            // Oracle, matching the list, which has the sqlnet.ora entry only for Oracle. For a
            // local Oracle database, an OK result runs SqlNetOraAuthent and records its result. A
            // warning runs it but keeps the warning as the step result.
            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                if (Strings.UCase(DbType) == "ORACLE")
                {
                    if (!BNTiers)
                    {
                        if (Strings.UCase(wResu) == "OK")
                        {
                            wResu = SqlNetOraAuthent(ref strTmp);
                            UpdateStep(wResu);
                        }
                        else if (IsStatusWarning(wResu))
                        {
                            SqlNetOraAuthent(ref strTmp);
                            UpdateStep(wResu);
                        }
                        else
                        {
                            UpdateStep(wResu);
                        }
                    }
                    else
                    {
                        UpdateStep(wResu);
                    }
                }
            }

            // Runs only for a remote Oracle database, matching the conditional tnsnames.ora entry
            // in the list.
            if (IsStatusOK(wResu) && Strings.UCase(DbType) == "ORACLE" && BNTiers)
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = GenTnsnamesOra();
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = GenerateAdxvolumesAndConfigRuntime();
                UpdateStep(wResu);
            }

            // Requires the same version and runtime-type conditions used when the list was built,
            // or the slots would shift. An OK or warning result lets it run.
            if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion) && (Strings.UCase(X3RuntimeType) == "MAIN" || Strings.UCase(X3RuntimeType) == "TEST") && (Strings.UCase(wResu) == "OK" || IsStatusWarning(wResu)))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = GenSerial();
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = SetupRegistry();
                UpdateStep(wResu);
            }
            
            // Only the SQL Server and Azure pool types create an ODBC data source here. PostgreSQL
            // just records OK to fill its listed slot.
            if (IsStatusOK(wResu))
            {
                switch (DbType?.ToUpper())
                {
                    case "AZUREPOOL":
                    case "SQLSERVER":
                        _lstStepState[_nCurrStep] = "run";
                        CreateProgressFile();
                        wResu = CreateSqlOdbcSQLWin64();
                        UpdateStep(wResu);
                        break;
                    case "POSTGRESQL":
                        _lstStepState[_nCurrStep] = "run";
                        CreateProgressFile();
                        wResu = "OK";
                        UpdateStep(wResu);
                        break;
                }
            }

            // Service creation runs on an OK or warning result, so warnings from earlier steps do
            // not block it.
            if (Strings.UCase(wResu) == "OK" || IsStatusWarning(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = InstallGesService();
                UpdateStep(wResu);
            }
        }

        /// <summary>
        /// Removal steps for Windows, in list order: stop the service, uninstall it, clean the
        /// registry, then delete the files. The result of the last step that ran is returned.
        /// </summary>
        private string DropSolutionStepsWin(string wResu)
        {
            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = StopAdxdNT(false);
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = UninstallGesSrv();
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = CleanRegistryNT();
                UpdateStep(wResu);
            }

            if (IsStatusOK(wResu))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                wResu = RemoveFilesNT();
                UpdateStep(wResu);
            }

            return wResu;
        }

        /// <summary>
        /// Runs the UNIX install steps, following the same slot-by-slot rule as the Windows version
        /// and the order from BuildStepsConfigureRuntimeUNIX. Removal goes to DropSolutionStepsUnix
        /// instead.
        /// </summary>
        private void StepsConfigureRuntimeUnix(ref string result, ref string strTmp)
        {
            if (DropSolution)
            {
                result = DropSolutionStepsUnix(result);
                return;
            }

            if (IsStatusOK(result))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                result = StopAdxdRuntimeUnix();
                UpdateStep(result);
            }

            if (IsStatusOK(result))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                result = "OK"; // No shared folder under UNIX
                UpdateStep(result);
            }

            if (IsStatusOK(result))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                result = UpdateServicesFile();
                UpdateStep(result);
            }

            if (IsStatusOK(result))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                result = GenerateProfileUnix();
                UpdateStep(result);
            }

            // The SQL Server and Azure pool ODBC step runs on an OK or warning result. The other
            // database types use the IsStatusOK check.
            switch (Strings.UCase(DbType))
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    if (Strings.UCase(result) == "OK" || IsStatusWarning(result))
                    {
                        _lstStepState[_nCurrStep] = "run";
                        CreateProgressFile();
                        result = CreateSqlOdbcLinux();
                        UpdateStep(result);
                    }

                    break;

                case "ORACLE":
                    // tnsnames.ora is generated only for a remote Oracle database, matching the
                    // list. Inside this block, BNTiers is already true, so the GenTnsnamesOra
                    // result is the one recorded.
                    if (IsStatusOK(result) && BNTiers)
                    {
                        _lstStepState[_nCurrStep] = "run";
                        CreateProgressFile();
                        result = GenTnsnamesOra();
                        if (BNTiers)
                        {
                            UpdateStep(result);
                        }
                        else if (Strings.UCase(result) == "OK")
                        {
                            result = SqlNetOraAuthent(ref strTmp);
                            UpdateStep(result);
                        }
                        else if (IsStatusWarning(result))
                        {
                            SqlNetOraAuthent(ref strTmp);
                            UpdateStep(result);
                        }
                        else
                        {
                            UpdateStep(result);
                        }
                    }

                    // oracle_params is always listed for Oracle, so this block fills that slot
                    // whether or not tnsnames.ora was generated.
                    if (IsStatusOK(result))
                    {
                        _lstStepState[_nCurrStep] = "run";
                        CreateProgressFile();
                        result = GenOracleParamsUnix();
                        UpdateStep(result);
                    }
                    break;
                // PostgreSQL has its ODBC title in the list but no work here, so OK is recorded to
                // keep the slots aligned.
                case "POSTGRESQL":
                    if (IsStatusOK(result))
                    {
                        _lstStepState[_nCurrStep] = "run";
                        CreateProgressFile();
                        result = "OK";
                        UpdateStep(result);
                    }
                    break;
            }

            if (IsStatusOK(result))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                result = GenerateAdxvolumesAndConfigRuntime();
                UpdateStep(result);
            }

            // Same serial-file gate as the Windows run, and it must match the UNIX list
            // conditions.
            if (RuntimePreviousToV8WithAdxFiles(RuntimeVersion) && (Strings.UCase(X3RuntimeType) == "MAIN" || Strings.UCase(X3RuntimeType) == "TEST") && (Strings.UCase(result) == "OK" || IsStatusWarning(result)))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                result = GenSerial();
                UpdateStep(result);
            }

            if (IsStatusOK(result))
            {
                _lstStepState[_nCurrStep] = "run";
                CreateProgressFile();
                // Last UNIX step, filling the "Listener adxd start" slot.
                result = InstallServiceStartAdxdUnix();
                UpdateStep(result);
            }
        }

        /// <summary>
        /// Chooses the .profile generator by database type, with SQL Server and Azure pool sharing
        /// one. Any other type returns "NOOK" without generating a file.
        /// </summary>
        private string GenerateProfileUnix()
        {
            string result = "NOOK";
            switch (Strings.UCase(DbType))
            {
                case "AZUREPOOL":
                case "SQLSERVER":
                    result = GenerateProfileUnixSqlServer();
                    break;
                case "ORACLE":
                    result = GenerateProfileUnixOracle();
                    break;
                case "POSTGRESQL":
                    result = GenerateProfileUnixAuroraPostGreSQL();
                    break;
            }

            return result;
        }
    }
}
