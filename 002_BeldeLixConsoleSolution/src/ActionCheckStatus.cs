namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Result of the creation of a solution from a target solution (SolutionCtrl.CreateSolutionFromTarget);
    /// the launcher makes it its exit code, so ACTSTAT_NO_ERR is 0 and each error has its own code.
    /// </summary>
    public enum ActionCheckStatus
    {
        /// <summary>The solution is created.</summary>
        ACTSTAT_NO_ERR = 0,
        /// <summary>The solution is already in the console's list.</summary>
        ACTSTAT_SOLUTION_EXIST,
        /// <summary>A component names no host.</summary>
        ACTSTAT_HOST_NOT_PROVIDED,
        /// <summary>The admin server of a component's host does not answer or its components can't be read.</summary>
        ACTSTAT_ADXADMIN_CONNECTION_FAILED,
        /// <summary>A component is not installed on its host.</summary>
        ACTSTAT_COMPONENT_NOT_IN_USER,
        /// <summary>The application is already configured.</summary>
        ACTSTAT_APPLICATION_NOT_IDLE,
        /// <summary>A runtime is already configured.</summary>
        ACTSTAT_RUNTIME_NOT_IDLE,
        /// <summary>The admin server of the solution's host does not answer.</summary>
        ACTSTAT_HOST_NOT_AVAILABLE,
        /// <summary>The solution list of the host can't be read.</summary>
        ACTSTAT_HOST_GET_SOLUTION_LIST_FAIL,
        /// <summary>The solution list of the host can't be written.</summary>
        ACTSTAT_SET_SOLUTION_LIST_FAIL,
        /// <summary>The solution file can't be written on the host.</summary>
        ACTSTAT_SAVE_SOLUTION_FAIL
    }
}
