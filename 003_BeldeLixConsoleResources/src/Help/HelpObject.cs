using log4net;
using BeldeLix.Console.Resources.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace BeldeLix.Console.Resources.Help
{
    /// <summary>
    ///  Used to display the help for the console.
    /// </summary>
    public class HelpObject
    {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Default name for help file.
        /// </summary>
        public const string CST_HELP_DEFAULT_FILE = @"ADX_Help_Install.chm";

        /// <summary>
        /// Name of the help file for pdf format.
        /// </summary>
        public const string CST_HELP_DEFAULT_PDFFILE = @"console.pdf";

        private readonly Config _cfgConfig;
        private readonly string _strBaseUrl;
        private readonly string _strHelpFile;

        /// <summary>
        /// Constructor for the HelpObject
        /// </summary>
        /// <param name="pstrUrl">Url to the help directory.</param>
        /// <param name="pConfig">Config object (where we can find if we want online help)</param>
        public HelpObject(string pstrUrl, Config pConfig)
        {
            if (pstrUrl == null) throw new ArgumentNullException("url");
            _cfgConfig = pConfig ?? throw new ArgumentNullException("config");
            // FileInfo resolves the path to a full one and splits it, so
            // "C:\help\ADX_Help_Install.chm" gives the directory "C:\help" and the file name
            // "ADX_Help_Install.chm".
            var fi = new FileInfo(pstrUrl);
            _strBaseUrl = fi.DirectoryName;
            _strHelpFile = fi.Name;
        }

        /// <summary>
        /// Displays the help index (offline).
        /// </summary>
        /// <param name="pcontrol">Control from which to call the help.</param>
        public void ShowHelpIndex(Control pcontrol)
        {
            string strUrl = _strBaseUrl + Config.LocalPlatformSep + _strHelpFile;
            System.Windows.Forms.Help.ShowHelp(pcontrol, strUrl);
        }


        /// <summary>
        /// Displays the given help topic (offline).
        /// </summary>
        /// <param name="pcontrol">Control from which to call the help.</param>
        /// <param name="pstrTopic">Topic to appear.</param>
        public void ShowHelpTopicOffline(Control pcontrol, string pstrTopic)
        {
            // A PDF next to the help file is preferred over the language folders.
            string strHelpFilename = _strBaseUrl + Config.LocalPlatformSep + CST_HELP_DEFAULT_PDFFILE;

            if (!File.Exists(strHelpFilename))
            {
                // Otherwise a language folder beside the help directory is used, English by
                // default: for a help directory "C:\help\fra" this gives
                // "C:\help\eng\console.pdf".
                strHelpFilename = new FileInfo(_strBaseUrl).DirectoryName + Config.LocalPlatformSep + "eng" +
                                  Config.LocalPlatformSep + CST_HELP_DEFAULT_PDFFILE;
                string locale = _cfgConfig.GetValue(_cfgConfig.GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY)).ToLower();
                // Only "fra" selects another folder, compared on the lowercased value. The chosen
                // path is not checked for existence before it is opened.
                if (locale == "fra")
                {
                    strHelpFilename = new FileInfo(_strBaseUrl).DirectoryName + Config.LocalPlatformSep + locale +
                                      Config.LocalPlatformSep + CST_HELP_DEFAULT_PDFFILE;
                }
            }

            try
            {
                log.Debug("Open Help file: " + strHelpFilename);
                // Opens the file with its associated program; a failure is shown to the user in a
                // message box instead of being thrown.
                Process.Start(strHelpFilename);
            }
            catch (Exception e)
            {
                MessageBox.Show(@"Error while opening file " + strHelpFilename + ": " + e.Message, @"Error in help", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Displays the given help topic (online).
        /// </summary>
        /// <param name="pcontrol">Control from which to call the help.</param>
        /// <param name="pstrTopic">Topic to appear.</param>
        public void ShowHelpTopic(Control pcontrol, string pstrTopic)
        {
            const string strBaseHelpSite = @"https://online-help.example/erp/12/public/configuration-console_console.html";
            // The topic becomes the page anchor; a null topic leaves a trailing "#".
            string strHelpUrl = strBaseHelpSite + @"#" + pstrTopic;
            log.Debug("Open Help url: " + strHelpUrl);
            // Unlike the offline case, a failure to open the page propagates to the caller.
            Process.Start(strHelpUrl);
        }
    }
}
