namespace BeldeLix.Console.Traces
{
    /// <summary>
    /// Builds the traces by their type.
    /// </summary>
    public static class TraceFactory
    {
        /// <summary>
        /// Trace of the type given ("console").
        /// </summary>
        public static ITrace GetTrace(string pstrType)
        {
            return GetTrace(pstrType, null, null);
        }

        /// <summary>
        /// Trace of the type given; a "file" trace writes pstrFilename in pstrDirectory.
        /// </summary>
        public static ITrace GetTrace(string pstrType, string pstrDirectory, string pstrFilename)
        {
            switch (pstrType)
            {
                case "console": return new ConsoleTrace();
                case "file": return new FileTrace(pstrDirectory, pstrFilename);
                default: throw new System.ArgumentException("Unknown trace type " + pstrType);
            }
        }
    }
}
