using System;
using System.Drawing;
using System.Windows.Forms;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution.ResultPanes
{
    /// <summary>
    /// Runtimes panel of a solution: each runtime component and its parameters.
    /// </summary>
    public class SolutionRuntimesPanel : SolutionPanelBase
    {
        private ListView listRuntimes;

        /// <summary>
        /// Panel of the runtimes of padxSol.
        /// </summary>
        public SolutionRuntimesPanel(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig) :
            base(pmodSolution, padxSol, pConfig)
        {
            this.Name = "SolutionRuntimesPanel";
            this.labelMainTitle.Text = _txtHelper.GetText("tbcRuntimes");
            this.icoSol.Image = (ResourceHelper.GetResource(ResourceTypes.ICON, "runtimes32.ico", _cfgConfig) as Icon)?.ToBitmap();
            listRuntimes = AddListView(DockStyle.Fill, "hdrComponent", "hdrType", "hdrServer", "hdrParameter", "hdrValue");
        }

        /// <summary>
        /// Screen of the panel.
        /// </summary>
        protected override SolutionScreenType ScreenType
        {
            get { return SolutionScreenType.RUNTIMES; }
        }

        /// <summary>
        /// One row per parameter of each runtime component.
        /// </summary>
        public override void Launch()
        {
            listRuntimes.Items.Clear();
            foreach (IAdxComponent runtime in _adxSolution.Components.FindAll(p => p.Family == CAdxComponentFamily.RUNTIME))
            {
                foreach (string strKey in runtime.Keys())
                {
                    AddRow(listRuntimes, runtime.Name, runtime.Type, runtime.ServerName, strKey, runtime.GetStringValue(strKey));
                }
            }
        }
    }
}
