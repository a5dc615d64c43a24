using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// Creates solutions.
    /// </summary>
    public static class CAdxSolutionFactory
    {
        /// <summary>
        /// New solution of the type of its application; with defaults, its label and comment are empty rather than unset.
        /// </summary>
        public static IAdxSolution GetAdxSolutionFromType(string pstrType, bool pbWithDefaults, Config pcfgConfig)
        {
            IAdxSolution solution = new CAdxSolution(pcfgConfig) { Type = pstrType };
            if (pbWithDefaults)
            {
                solution.Label = string.Empty;
                solution.Comment = string.Empty;
            }
            return solution;
        }
    }
}
