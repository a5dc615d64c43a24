using System;

namespace BeldeLix.Console.Traces
{
    /// <summary>
    /// Base of the traces: levels, running mode of the program and console colours.
    /// </summary>
    public abstract class Trace : ITrace
    {
        public const int CSTDEBUGLEVEL = 0;
        public const int CSTINFOLEVEL = 1;
        public const int CSTWARNINGLEVEL = 2;
        public const int CSTERRORLEVEL = 3;
        public const int CSTFATALLEVEL = 4;

        private static readonly string[] LEVELNAMES = { "DEBUG", "INFO", "WARNING", "ERROR", "FATAL" };

        /// <summary>
        /// How the program runs: GUI shows message boxes, USER prompts on the console,
        /// CONSOLE runs a command line without prompts, HIDDEN shows nothing.
        /// </summary>
        public enum RunningMode
        {
            GUI,
            USER,
            CONSOLE,
            HIDDEN
        }

        public static RunningMode RunMode { get; set; } = RunningMode.GUI;

        public static ConsoleColor ForegroundColorDefault { get; set; } = System.Console.ForegroundColor;
        public static ConsoleColor ForegroundColorInfo { get; set; } = System.Console.ForegroundColor;
        public static ConsoleColor ForegroundColorWarning { get; set; } = ConsoleColor.Yellow;
        public static ConsoleColor ForegroundColorError { get; set; } = ConsoleColor.Red;

        protected int _nLevel = CSTINFOLEVEL;
        protected readonly object _lock = new object();

        public void SetLevel(int pnLevel)
        {
            _nLevel = pnLevel;
        }

        public abstract string GetTraceType();

        /// <summary>
        /// Writes a message of the level given.
        /// </summary>
        protected abstract void Write(int pnLevel, string pstrLine);

        private void Log(int pnLevel, object pMessage)
        {
            if (pnLevel < _nLevel)
            {
                return;
            }
            lock (_lock)
            {
                Write(pnLevel, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + LEVELNAMES[pnLevel] + " " + pMessage);
            }
        }

        public void Debug(object pMessage) { Log(CSTDEBUGLEVEL, pMessage); }
        public void Info(object pMessage) { Log(CSTINFOLEVEL, pMessage); }
        public void Warning(object pMessage) { Log(CSTWARNINGLEVEL, pMessage); }
        public void Error(object pMessage) { Log(CSTERRORLEVEL, pMessage); }
        public void Fatal(object pMessage) { Log(CSTFATALLEVEL, pMessage); }
    }
}
