namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// Types of runtime components (the type attribute of a module).
    /// </summary>
    public static class CAdxComponentType
    {
        /// <summary>Main runtime of a solution.</summary>
        public const string MAIN = "MAIN";
        /// <summary>Additional runtime of a solution.</summary>
        public const string FULL = "FULL";
    }
}
