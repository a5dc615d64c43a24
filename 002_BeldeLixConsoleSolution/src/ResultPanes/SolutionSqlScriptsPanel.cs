/*
 * Shows where the database component keeps its SQL scripts and lists the file names found there.
 * Launch picks the folder setting by database type, then connects to the database server through a
 * remote command client. It runs ls or dir according to the component's platform and turns each
 * output line into a row. A failed connection or command is traced and appended to the label
 * instead of filling the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution.ResultPanes
{
    /// <summary>
    /// SQL scripts panel of a solution: the scripts folder of its database component and the files in it, read on the database host.
    /// </summary>
    public class SolutionSqlScriptsPanel : SolutionPanelBase
    {
        /// <summary>
        /// Holds either the folder and server or the no-folder text, and gets any error text
        /// appended on a new line.
        /// </summary>
        private Label labelScriptsDir;
        private ListView listScripts;

        /// <summary>
        /// Panel of the SQL scripts of padxSol.
        /// </summary>
        public SolutionSqlScriptsPanel(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig) :
            base(pmodSolution, padxSol, pConfig)
        {
            this.Name = "SolutionSqlScriptsPanel";
            this.labelMainTitle.Text = _txtHelper.GetText("tbcScripts");
            this.icoSol.Image = (ResourceHelper.GetResource(ResourceTypes.ICON, "scripts32.ico", _cfgConfig) as Icon)?.ToBitmap();
            listScripts = AddListView(DockStyle.Fill, "hdrFile");
            labelScriptsDir = new Label();
            labelScriptsDir.Dock = DockStyle.Top;
            labelScriptsDir.Height = 40;
            this.panelMain.Controls.Add(labelScriptsDir);
        }

        /// <summary>
        /// Screen of the panel.
        /// </summary>
        protected override SolutionScreenType ScreenType
        {
            get { return SolutionScreenType.SCRIPTS; }
        }

        /// <summary>
        /// Shows the scripts folder of the database component (by its type, as the database configurator reads it)
        /// and lists its files on the database host.
        /// </summary>
        public override void Launch()
        {
            listScripts.Items.Clear();
            IAdxComponent database = _adxSolution.ComponentDatabase;
            string strScriptsDir = null;
            // The type is upper-cased before matching, so Oracle and oracle both match. A missing
            // component or type matches no case and leaves the folder null, which shows the
            // no-folder text.
            switch (database?.Type?.ToUpper())
            {
                case "ORACLE":
                    strScriptsDir = database.GetStringValue("database.lornetro.oradirscr");
                    break;
                case "AZUREPOOL":
                case "SQLSERVER":
                case "POSTGRESQL":
                    strScriptsDir = database.GetStringValue("database.lornetro.sqldirscr");
                    break;
            }
            if (string.IsNullOrEmpty(strScriptsDir))
            {
                labelScriptsDir.Text = _txtHelper.GetText("lblNoScriptsDir");
                return;
            }
            labelScriptsDir.Text = _txtHelper.GetText("lblScriptsDir", strScriptsDir, database.ServerName);

            IServer server = ServerProvider.GetServer(database.ServerName, _cfgConfig);
            // The using block disposes the client on every path, including the early return after
            // a successful listing.
            using (ISadFsq sadClient = ClientBuilder.NewSadfsq(server, _cfgConfig))
            {
                string strOut;
                string strErr;
                string strResponse = sadClient.Connect();
                if (strResponse == AdxServer.CST_RESPONSE_OK)
                {
                    if (database.GetStringValue("component.database.platform") == ConfigCST.CST_UNIX)
                    {
                        // ls -1 prints one name per line, like dir /b on Windows, so both outputs
                        // are split the same way below.
                        strResponse = sadClient.RunUnixCmd("ls -1 '" + strScriptsDir + "'", false, out strOut, out strErr);
                    }
                    else
                    {
                        strResponse = sadClient.RunDosCmd("dir /b \"" + strScriptsDir + "\"", out strOut, out strErr);
                    }
                    // A listing counts as successful only when the response is OK and standard
                    // error is empty. Any error text makes it fail, even if some names were
                    // printed.
                    if (strResponse == AdxServer.CST_RESPONSE_OK && string.IsNullOrEmpty(strErr))
                    {
                        // Splitting on both CR and LF with empty entries removed handles both line
                        // ends. For example, a.sql CRLF b.sql CRLF gives two rows, a.sql and
                        // b.sql, and empty or null output gives none.
                        foreach (string strFile in (strOut ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            AddRow(listScripts, strFile);
                        }
                        return;
                    }
                    // Reached when the connection works but the command does not. The error text
                    // is joined to the response so the trace and the label show both.
                    strResponse += " " + strErr;
                }
                TraceHelper.Error("Scripts folder " + strScriptsDir + " on " + database.ServerName + ": " + strResponse);
                labelScriptsDir.Text += Environment.NewLine + _txtHelper.GetText("errListScripts", strResponse);
            }
        }
    }
}
