/*
 * Shows a dialog around a WizardFrameDBType for one solution. When OK is pressed, it writes the
 * frame's answers as keys of the solution's DATABASE component and then saves the solution; the
 * component is created first when the solution has none. When the save fails, the OK click does
 * not close the dialog. The keys written depend on the type constant that the frame's label maps
 * to: POSTGRESQL, AZUREPOOL, SQLSERVER, or any other label passed on unchanged.
 */
using System;
using System.Windows.Forms;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Solution;
using BeldeLix.Console.Solution.Forms.Components;

namespace BeldeLix.Console.MainForms
{
    /// <summary>
    /// The database of a solution, set by hand: hosts a WizardFrameDBType; on OK its answers become
    /// the keys of the solution's DATABASE component and the solution is saved.
    /// </summary>
    public class Frm_DatabaseType : Form
    {
        private readonly IAdxSolution _adxSolution;
        private readonly SolutionCtrl _solutionCtrl;
        private readonly Config _cfgConfig;
        private readonly WizardFrameDBType _wizardDbType;

        /// <summary>
        /// Builds the dialog for the solution psol.
        /// </summary>
        public Frm_DatabaseType(IAdxSolution psol, SolutionCtrl psolutionCtrl, Config pConfig)
        {
            _adxSolution = psol;
            _solutionCtrl = psolutionCtrl;
            _cfgConfig = pConfig;
            IText txtHelper = ResourceHelper.GetText(pConfig);

            IAdxComponent application = psol.ComponentApplication;
            // The frame is built from the application component, the main runtime component and
            // the application's platform value.
            _wizardDbType = new WizardFrameDBType(application, psol.ComponentRuntimeMain,
                application.GetStringValue("component.application.platform"), psolutionCtrl, pConfig);
            _wizardDbType.Dock = DockStyle.Fill;

            Button btnOk = new Button() { Text = txtHelper.GetText("btnOk"), DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            Button btnCancel = new Button() { Text = txtHelper.GetText("btnCancel"), DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            Panel panelButtons = new Panel() { Dock = DockStyle.Bottom, Height = 40 };
            // The buttons are placed from the right edge with 10-pixel gaps, using the panel's
            // width when this line runs: at the default panel width of 200 and button width of 75,
            // Cancel is at x=115 and OK at x=30. The right anchor then moves both buttons when the
            // docked panel widens.
            btnCancel.Location = new System.Drawing.Point(panelButtons.Width - btnCancel.Width - 10, 8);
            btnOk.Location = new System.Drawing.Point(btnCancel.Left - btnOk.Width - 10, 8);
            panelButtons.Controls.Add(btnOk);
            panelButtons.Controls.Add(btnCancel);

            Text = txtHelper.GetText("titDatabase") + " - " + psol.Name;
            // The client area is just large enough for the frame plus the 40-pixel button panel.
            ClientSize = new System.Drawing.Size(_wizardDbType.Width, _wizardDbType.Height + panelButtons.Height);
            Controls.Add(_wizardDbType);
            Controls.Add(panelButtons);
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            // The OK button's DialogResult is set on the form before this handler runs, so the
            // handler can still cancel the close.
            btnOk.Click += BtnOk_Click;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            if (!SaveDatabase())
            {
                // Resetting the result to None keeps the dialog open, so the answers can be
                // corrected and saved again.
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Writes the answers into the DATABASE component (as the launcher's manual configuration does)
        /// and saves the solution; false when the save failed.
        /// </summary>
        private bool SaveDatabase()
        {
            IAdxComponent application = _adxSolution.ComponentApplication;
            IAdxComponent database = _adxSolution.ComponentDatabase;
            // A missing component is created not yet published, named after the application plus
            // "_DATABASE", and given the application's version.
            if (database == null)
            {
                database = CAdxComponentFactory.GetAdxComponentFromType("DATABASE", true, _cfgConfig);
                database.Name = application.Name + "_DATABASE";
                database.Family = "DATABASE";
                database.Version = application.Version;
                database.Status = CAdxComponentStatus.NOT_PUBLISHED;
                // The lornetro.sqlbase key holds the lower-cased application name, or null when
                // the name is null.
                database.Add("database.lornetro.sqlbase", application.Name?.ToLower());
                _adxSolution.ComponentDatabase = database;
            }

            // The frame's label is mapped to a type constant, and that constant chooses the case
            // below.
            string strType = GetDbType(_wizardDbType.CbTypeDB);
            string strPlatform = _wizardDbType.CbTypeOS;
            string strPath = _wizardDbType.TrimPath(_wizardDbType.TbDatabasePath);
            database.Type = strType;
            // The raw server text is stored first; the POSTGRESQL and AZUREPOOL cases then
            // overwrite it with a lower-cased form.
            database.ServerName = _wizardDbType.TbServer;
            database.Add("component.database.platform", strPlatform);
            // The manualconf key is set to "True" on every save from this dialog.
            database.Add("component.database.manualconf", bool.TrueString);

            switch (strType)
            {
                case "POSTGRESQL":
                    string strServer = _wizardDbType.TbServer;
                    string strPort = "5432";
                    // A comma splits the server text into host and port: "DbHost, 5433" gives
                    // server "dbhost" and port "5433". Without a comma the port stays 5432.
                    if (strServer.IndexOf(",") >= 0)
                    {
                        strPort = strServer.Substring(strServer.IndexOf(",") + 1).Trim();
                        strServer = strServer.Substring(0, strServer.IndexOf(",")).Trim();
                    }
                    database.ServerName = strServer.ToLower();
                    database.Add("database.lornetro.sqlport", strPort);
                    database.Add("component.database.version", "R090");
                    database.Add("database.software.dbver", _wizardDbType.CbDBVer);
                    database.Add("database.software.sqlodbctools", _wizardDbType.TrimPath(_wizardDbType.ODBCToolsPath));
                    break;

                case "AZUREPOOL":
                    database.ServerName = _wizardDbType.TbServer.ToLower();
                    database.Add("component.database.elasticpoolname", _wizardDbType.ElasticPoolName);
                    database.Add("component.database.path", strPath);
                    database.Add("database.software.dbver", _wizardDbType.CbDBVer);
                    database.Add("database.software.dbsver", "0");
                    database.Add("database.software.dbhome", _wizardDbType.TrimPath(_wizardDbType.TbSGBDHome));
                    database.Add("database.software.sqlodbctools", _wizardDbType.TrimPath(_wizardDbType.ODBCToolsPath));
                    break;

                case "SQLSERVER":
                    // The subfolder separator follows the chosen platform: a Linux platform with
                    // path /srv/db gives /srv/db/traces, and any other platform with D:\db gives
                    // D:\db\traces.
                    string strSep = SolutionHelper.IsLinux(strPlatform) ? "/" : @"\";
                    database.Add("component.database.path", strPath);
                    // Here dbver is the major number of the frame's internal version, not the text
                    // of its version combo.
                    database.Add("database.software.dbver", _wizardDbType.GetDbInternalVersion().Major.ToString());
                    database.Add("database.software.dbsver", "0");
                    database.Add("database.software.dbhome", _wizardDbType.TrimPath(_wizardDbType.TbSGBDHome));
                    database.Add("database.software.sqlodbctools", _wizardDbType.TrimPath(_wizardDbType.ODBCToolsPath));
                    database.Add("database.lornetro.dbdirtra", strPath + strSep + "traces");
                    database.Add("database.lornetro.sqldirdat", strPath + strSep + "data");
                    database.Add("database.lornetro.sqldirlog", strPath + strSep + "logs");
                    database.Add("database.lornetro.sqldirscr", strPath + strSep + "scripts");
                    break;

                // Any other label is stored unchanged as Type and gets only the path, version and
                // home keys.
                default:
                    database.Add("component.database.path", strPath);
                    database.Add("database.software.dbver", _wizardDbType.CbDBVer);
                    database.Add("database.software.dbhome", _wizardDbType.TrimPath(_wizardDbType.TbSGBDHome));
                    break;
            }

            // The save result is returned as is; false makes BtnOk_Click keep the dialog open.
            return _solutionCtrl.SaveSolution(_adxSolution, null, true, _cfgConfig);
        }

        /// <summary>
        /// Type constant of a database type label of the frame.
        /// </summary>
        private static string GetDbType(string pstrLabel)
        {
            // Labels not listed are returned unchanged and become the component's Type.
            switch (pstrLabel)
            {
                case "SQLServer":
                    return "SQLSERVER";
                case "ElasticPools on Azure":
                    return "AZUREPOOL";
                case "Amazon Aurora PostgreSQL":
                    return "POSTGRESQL";
                default:
                    return pstrLabel;
            }
        }
    }
}
