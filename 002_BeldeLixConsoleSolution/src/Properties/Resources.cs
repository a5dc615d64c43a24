namespace BeldeLix.Console.Solution.Properties
{
    /// <summary>
    /// Texts of the solution module that are not translated.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Warning: the versions read on the hosts differ from those of the solution file.</summary>
        internal static string ErrorBadApplicationJson
        {
            get { return "The component versions read on the hosts differ from those of the solution file: the solution file is out of date."; }
        }
    }
}
