namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Exit codes of the launcher's jobs.
    /// </summary>
    public static class ExitCode
    {
        /// <summary>The solution or its state does not allow the job.</summary>
        public const int SolutionError = 70;

        /// <summary>A configuration failed.</summary>
        public const int ConfigError = 26;
    }
}
