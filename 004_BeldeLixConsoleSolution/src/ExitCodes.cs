namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Exit codes of the solution jobs of the launcher (NO_ERROR is SolutionCtrl's ActionCheckStatus.ACTSTAT_NO_ERR).
    /// </summary>
    public enum ExitCodes
    {
        /// <summary>No error.</summary>
        NO_ERROR = ActionCheckStatus.ACTSTAT_NO_ERR,
        /// <summary>The target solution file lacks what the job needs.</summary>
        INVALID_SOLUTION_FILE = 19,
        /// <summary>The job failed on its host.</summary>
        PROGRESS_FAIL = 26
    }
}
