using System;

namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Messages shown to the user at the console prompt.
    /// </summary>
    public class PromptHelper
    {
        /// <summary>
        /// Shows an error message.
        /// </summary>
        public static void ShowPromptError(string pstrMessage)
        {
            ShowPrompt(pstrMessage, ConsoleColor.Red);
        }

        /// <summary>
        /// Shows a warning message.
        /// </summary>
        public static void ShowPromptWarning(string pstrMessage)
        {
            ShowPrompt(pstrMessage, ConsoleColor.Yellow);
        }

        private static void ShowPrompt(string pstrMessage, ConsoleColor pColor)
        {
            ConsoleColor previousColor = System.Console.ForegroundColor;
            System.Console.ForegroundColor = pColor;
            System.Console.WriteLine(pstrMessage);
            System.Console.ForegroundColor = previousColor;
        }
    }
}
