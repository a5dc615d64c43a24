using System.Windows.Forms;

namespace BeldeLix.Console.Modules
{
    /// <summary>
    /// The console without a window: the command-line launcher hosts the module with it, so the module runs headless.
    /// </summary>
    public class CVirtualConsole : IConsole, IFastDialog
    {
        /// <summary>The alerts of the console: shown nowhere.</summary>
        public IFastDialog FastDialog
        {
            get { return this; }
        }

        /// <summary>Accepts the panel without showing it.</summary>
        public bool SetModulePanel(UserControl ppanel)
        {
            return true;
        }

        /// <summary>Nothing is shown: always true.</summary>
        public bool UnloadModulePanel()
        {
            return true;
        }

        /// <summary>No status bar: writes nothing.</summary>
        public void SetStatusText(string pstrText)
        {
        }

        /// <summary>No window: writes nothing.</summary>
        public void Alert(IConsoleAlertIcon pIcon, string pstrMessage)
        {
        }

        /// <summary>No window: nothing to close.</summary>
        public void CloseAlert()
        {
        }
    }
}
