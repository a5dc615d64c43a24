namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// What a database configuration does (the configuration type of DatabaseConfigurator).
    /// </summary>
    public enum CLauncherDBConfigOption
    {
        /// <summary>Writes the scripts only.</summary>
        OnlyGenerateScripts = 1,
        /// <summary>Runs the scripts already written.</summary>
        OnlyExecuteScripts = 2,
        /// <summary>Writes and runs the scripts.</summary>
        GenerateExecuteScripts = 3
    }
}
