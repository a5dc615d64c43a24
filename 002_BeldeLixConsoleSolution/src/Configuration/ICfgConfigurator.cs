namespace BeldeLix.Console.Configuration
{
    /// <summary>
    /// Result codes of a configurator run.
    /// </summary>
    public interface ICfgConfigurator
    {
        /// <summary>
        /// Status of a configurator run.
        /// </summary>
        enum ResultStatus
        {
            /// <summary>The configuration ended with success.</summary>
            Ended = 2
        }
    }
}
