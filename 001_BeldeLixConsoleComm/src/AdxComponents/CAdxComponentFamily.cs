namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// Families of components (the family attribute of a module).
    /// </summary>
    public static class CAdxComponentFamily
    {
        /// <summary>Application (folders).</summary>
        public const string APPLICATION = "APPLICATION";
        /// <summary>Database.</summary>
        public const string DATABASE = "DATABASE";
        /// <summary>Runtime.</summary>
        public const string RUNTIME = "RUNTIME";
    }
}
