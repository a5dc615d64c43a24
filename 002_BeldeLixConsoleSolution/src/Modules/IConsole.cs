using System.Windows.Forms;

namespace BeldeLix.Console.Modules
{
    /// <summary>
    /// Icon of an alert that the console shows while a long task runs.
    /// </summary>
    public enum IConsoleAlertIcon
    {
        /// <summary>Information.</summary>
        Info,
        /// <summary>Warning.</summary>
        Exclamation
    }

    /// <summary>
    /// Short alerts that the console shows while a task runs.
    /// </summary>
    public interface IFastDialog
    {
        /// <summary>Shows the alert pstrMessage with the icon pIcon.</summary>
        void Alert(IConsoleAlertIcon pIcon, string pstrMessage);

        /// <summary>Closes the alert shown.</summary>
        void CloseAlert();
    }

    /// <summary>
    /// The console that hosts a module: its result panel, its status bar and its alerts.
    /// </summary>
    public interface IConsole
    {
        /// <summary>The alerts of the console.</summary>
        IFastDialog FastDialog { get; }

        /// <summary>Shows ppanel as the result panel of the module (null: no panel); false when it is refused.</summary>
        bool SetModulePanel(UserControl ppanel);

        /// <summary>Removes the result panel shown; false when it is refused.</summary>
        bool UnloadModulePanel();

        /// <summary>Writes pstrText into the status bar.</summary>
        void SetStatusText(string pstrText);
    }
}
