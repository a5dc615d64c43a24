using System.Collections.Generic;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// List of components; the list of a solution makes the components it receives point back to that solution.
    /// </summary>
    public class CAdxComponentList : List<IAdxComponent>
    {
        private readonly Config _cfgConfig;
        private readonly IAdxSolution _adxSolution;

        /// <summary>
        /// Empty list of no solution.
        /// </summary>
        public CAdxComponentList(Config pcfgConfig)
        {
            _cfgConfig = pcfgConfig;
        }

        /// <summary>
        /// Empty list of the components of a solution.
        /// </summary>
        internal CAdxComponentList(IAdxSolution padxSolution, Config pcfgConfig) : this(pcfgConfig)
        {
            _adxSolution = padxSolution;
        }

        /// <summary>
        /// Adds a component; in the list of a solution, the component then belongs to that solution.
        /// </summary>
        public new void Add(IAdxComponent pComponent)
        {
            if (_adxSolution != null)
            {
                pComponent.Solution = _adxSolution;
            }
            base.Add(pComponent);
        }
    }
}
