using System;
using System.Collections.Generic;
using System.Text;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Messages shown to the user at the console prompt, and the answers read from it.
    /// An answer "back" raises BackClicked, an answer "esc" or the end of the input raises EscapeClicked.
    /// </summary>
    public class PromptHelper
    {
        /// <summary>
        /// How an answer is checked.
        /// </summary>
        public enum EnterValueOption
        {
            /// <summary>Any answer; an empty answer gives the default value.</summary>
            None,
            /// <summary>Any answer; an empty answer gives the default value.</summary>
            Input,
            /// <summary>An answer is needed (the default value counts); with choices, one of them.</summary>
            MANDATORY,
            /// <summary>Any answer; an empty answer gives the default value.</summary>
            OPTIONAL,
            /// <summary>Any answer; an empty answer gives the default value.</summary>
            AllowEmptyValue,
            /// <summary>An answer is needed (the default value counts); with choices, one of them.</summary>
            ForceToChoose,
            /// <summary>An answer is needed (the default value counts); with choices, one of them.</summary>
            IsAllowedValue,
            /// <summary>An answer is needed (the default value counts); with choices, one of them.</summary>
            MustExist,
            /// <summary>An answer is needed (the default value counts); with choices, one of them.</summary>
            CHECK_VALUE,
            /// <summary>Any answer; an empty answer gives the default value.</summary>
            WITH_DEFAULT_VALUE
        }

        /// <summary>Answer that goes back to the main menu.</summary>
        public const string CST_BACK_ANSWER = "back";

        /// <summary>Answer that leaves the program, as the Escape key does.</summary>
        public const string CST_ESCAPE_ANSWER = "esc";

        private static readonly PromptHelper _instance = new PromptHelper();

        /// <summary>
        /// The prompt whose events the program listens to.
        /// </summary>
        public static PromptHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Settings of the program that prompts.
        /// </summary>
        public static Config Config { get; set; }

        /// <summary>Raised when the user asks to leave (Escape key, "esc", end of the input).</summary>
        public event Action EscapeClicked;

        /// <summary>Raised when the user answers "back".</summary>
        public event Action BackClicked;

        /// <summary>
        /// Shows an error message.
        /// </summary>
        public static void ShowPromptError(string pstrMessage)
        {
            ShowPrompt(pstrMessage, Trace.ForegroundColorError);
        }

        /// <summary>
        /// Shows a warning message.
        /// </summary>
        public static void ShowPromptWarning(string pstrMessage)
        {
            ShowPrompt(pstrMessage, Trace.ForegroundColorWarning);
        }

        /// <summary>
        /// Shows an information message.
        /// </summary>
        public static void ShowPromptInfo(string pstrMessage)
        {
            ShowPrompt(pstrMessage, Trace.ForegroundColorInfo);
        }

        /// <summary>
        /// Shows a message in the default colour.
        /// </summary>
        public static void ShowPromptDefault(string pstrMessage)
        {
            ShowPrompt(pstrMessage, Trace.ForegroundColorDefault);
        }

        private static void ShowPrompt(string pstrMessage, ConsoleColor pColor)
        {
            ConsoleColor previousColor = System.Console.ForegroundColor;
            System.Console.ForegroundColor = pColor;
            System.Console.WriteLine(pstrMessage);
            System.Console.ForegroundColor = previousColor;
        }

        /// <summary>
        /// Reads an answer (empty when nothing is typed).
        /// </summary>
        public static string EnterValue(string pstrLabel)
        {
            return EnterValue(pstrLabel, null, EnterValueOption.None, null, false);
        }

        /// <summary>
        /// Reads an answer; an empty answer gives pstrDefault.
        /// </summary>
        public static string EnterValue(string pstrLabel, string pstrDefault)
        {
            return EnterValue(pstrLabel, pstrDefault, EnterValueOption.None, null, false);
        }

        /// <summary>
        /// Reads an answer checked as pOption says; an empty answer gives pstrDefault.
        /// </summary>
        public static string EnterValue(string pstrLabel, string pstrDefault, EnterValueOption pOption)
        {
            return EnterValue(pstrLabel, pstrDefault, pOption, null, false);
        }

        /// <summary>
        /// Reads an answer checked as pOption says against the choices plstChoices.
        /// </summary>
        public static string EnterValue(string pstrLabel, EnterValueOption pOption, List<string> plstChoices)
        {
            return EnterValue(pstrLabel, null, pOption, plstChoices, false);
        }

        /// <summary>
        /// Reads an answer checked as pOption says against the choices plstChoices; an empty answer gives pstrDefault.
        /// </summary>
        public static string EnterValue(string pstrLabel, string pstrDefault, EnterValueOption pOption, List<string> plstChoices)
        {
            return EnterValue(pstrLabel, pstrDefault, pOption, plstChoices, false);
        }

        /// <summary>
        /// Reads an answer checked as pOption says against the choices plstChoices (shown first when pbShowChoices);
        /// an empty answer gives pstrDefault. With MANDATORY, ForceToChoose, IsAllowedValue, MustExist and CHECK_VALUE
        /// the answer can't be empty and, when there are choices, must be one of them (the choice is returned as listed).
        /// </summary>
        public static string EnterValue(string pstrLabel, string pstrDefault, EnterValueOption pOption, List<string> plstChoices, bool pbShowChoices)
        {
            bool bStrict = pOption == EnterValueOption.MANDATORY || pOption == EnterValueOption.ForceToChoose
                || pOption == EnterValueOption.IsAllowedValue || pOption == EnterValueOption.MustExist
                || pOption == EnterValueOption.CHECK_VALUE;
            if (pbShowChoices && plstChoices != null)
            {
                foreach (string strChoice in plstChoices)
                {
                    ShowPromptDefault(strChoice);
                }
            }
            while (true)
            {
                string strValue = ReadAnswer(pstrLabel);
                if (string.IsNullOrEmpty(strValue))
                {
                    strValue = pstrDefault;
                }
                if (!bStrict)
                {
                    return strValue ?? string.Empty;
                }
                if (string.IsNullOrEmpty(strValue))
                {
                    ShowPromptError("A value is needed.");
                    continue;
                }
                if (plstChoices == null || plstChoices.Count == 0)
                {
                    return strValue;
                }
                string strChosen = plstChoices.Find(p => string.Equals(p, strValue, StringComparison.InvariantCultureIgnoreCase));
                if (strChosen != null)
                {
                    return strChosen;
                }
                ShowPromptError("'" + strValue + "' is not one of: " + string.Join(", ", plstChoices));
            }
        }

        /// <summary>
        /// Reads a new value for pstrValue; an empty answer keeps it.
        /// </summary>
        public static string EnterValueWithSetValue(string pstrLabel, string pstrValue)
        {
            return EnterValue(pstrLabel, pstrValue, EnterValueOption.WITH_DEFAULT_VALUE, null, false);
        }

        /// <summary>
        /// Reads a new value, as EnterValue does; an empty answer keeps pstrValue.
        /// </summary>
        public static string EnterValueWithSetValue(string pstrLabel, string pstrValue, EnterValueOption pOption, List<string> plstChoices)
        {
            return EnterValue(pstrLabel, pstrValue, pOption, plstChoices, false);
        }

        /// <summary>
        /// Reads a yes/no answer (yes, y, true, 1 / no, n, false, 0); an empty answer gives pbDefault.
        /// </summary>
        public static bool EnterBooleanValue(string pstrLabel, bool pbDefault = false)
        {
            while (true)
            {
                string strValue = ReadAnswer(pstrLabel);
                if (string.IsNullOrEmpty(strValue))
                {
                    return pbDefault;
                }
                switch (strValue.ToLowerInvariant())
                {
                    case "yes":
                    case "y":
                    case "true":
                    case "1":
                        return true;
                    case "no":
                    case "n":
                    case "false":
                    case "0":
                        return false;
                }
                ShowPromptError("Please answer yes or no.");
            }
        }

        /// <summary>
        /// Reads a number; an answer is needed.
        /// </summary>
        public static int EnterIntValue(string pstrLabel)
        {
            return EnterIntValue(pstrLabel, null);
        }

        /// <summary>
        /// Reads a number; an empty answer gives pnDefault.
        /// </summary>
        public static int EnterIntValue(string pstrLabel, int pnDefault)
        {
            return EnterIntValue(pstrLabel, (int?)pnDefault);
        }

        private static int EnterIntValue(string pstrLabel, int? pnDefault)
        {
            while (true)
            {
                string strValue = ReadAnswer(pstrLabel);
                if (string.IsNullOrEmpty(strValue) && pnDefault.HasValue)
                {
                    return pnDefault.Value;
                }
                if (int.TryParse(strValue, out int nValue))
                {
                    return nValue;
                }
                ShowPromptError("Please enter a number.");
            }
        }

        /// <summary>
        /// Reads a password without showing it (read as a line when the input is not a terminal).
        /// The Escape key raises EscapeClicked.
        /// </summary>
        public static string EnterPassword()
        {
            if (System.Console.IsInputRedirected)
            {
                string strLine = System.Console.ReadLine();
                if (strLine == null)
                {
                    _instance.EscapeClicked?.Invoke();
                }
                return strLine ?? string.Empty;
            }
            StringBuilder sbPassword = new StringBuilder();
            while (true)
            {
                ConsoleKeyInfo key = System.Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter)
                {
                    System.Console.WriteLine();
                    return sbPassword.ToString();
                }
                if (key.Key == ConsoleKey.Escape)
                {
                    _instance.EscapeClicked?.Invoke();
                }
                else if (key.Key == ConsoleKey.Backspace)
                {
                    if (sbPassword.Length > 0)
                    {
                        sbPassword.Length--;
                    }
                }
                else if (key.KeyChar != '\0')
                {
                    sbPassword.Append(key.KeyChar);
                }
            }
        }

        /// <summary>
        /// Shows the label and reads one trimmed line; "back" raises BackClicked, "esc" and the end of the input raise EscapeClicked.
        /// </summary>
        private static string ReadAnswer(string pstrLabel)
        {
            System.Console.Write(pstrLabel);
            if (!string.IsNullOrEmpty(pstrLabel) && !pstrLabel.EndsWith(" "))
            {
                System.Console.Write(" ");
            }
            string strLine = System.Console.ReadLine();
            if (strLine == null || string.Equals(strLine.Trim(), CST_ESCAPE_ANSWER, StringComparison.InvariantCultureIgnoreCase))
            {
                _instance.EscapeClicked?.Invoke();
                return string.Empty;
            }
            strLine = strLine.Trim();
            if (string.Equals(strLine, CST_BACK_ANSWER, StringComparison.InvariantCultureIgnoreCase))
            {
                _instance.BackClicked?.Invoke();
            }
            return strLine;
        }
    }
}
