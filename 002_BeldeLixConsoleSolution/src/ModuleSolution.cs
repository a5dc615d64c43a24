namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// The solution module of the console. Its assembly holds the scripts that the configurators embed
    /// (BeldeLix.Console.Solution.Configurators.&lt;file&gt;).
    /// </summary>
    public class ModuleSolution
    {
    }
}
