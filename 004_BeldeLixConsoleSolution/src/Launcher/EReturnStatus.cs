namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Status of a configurator run (ERET_OK, ERET_WARNING) and the exit code of a failed job (ERET_SYSTEM_ERROR).
    /// </summary>
    public enum EReturnStatus
    {
        /// <summary>Every step ended ok.</summary>
        ERET_OK = ConfigStatusCST.CST_SUCCESS,
        /// <summary>The steps ended ok or with warnings.</summary>
        ERET_WARNING = ConfigStatusCST.CST_WARNING,
        /// <summary>The job failed.</summary>
        ERET_SYSTEM_ERROR = 26
    }
}
