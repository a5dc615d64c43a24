namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Final status of a configurator run (CLauncherBase.MonitorConfigurator).
    /// </summary>
    public static class ConfigStatusCST
    {
        /// <summary>Every step ended ok.</summary>
        public const int CST_SUCCESS = 2;

        /// <summary>The steps ended ok or with warnings.</summary>
        public const int CST_WARNING = 3;
    }
}
