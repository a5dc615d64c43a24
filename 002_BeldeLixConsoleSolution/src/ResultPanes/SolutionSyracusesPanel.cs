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
    /// Syracuse panel of a solution: its Syracuse (web) components and their parameters.
    /// </summary>
    public class SolutionSyracusesPanel : SolutionPanelBase
    {
        /// <summary>Family of the Syracuse components (the one of their dictionary, SolutionCtrl.GetDictionaryFromComponent).</summary>
        private const string CST_FAMILY_SYRACUSE = "SYRACUSE";

        private ListView listSyracuses;

        /// <summary>
        /// Panel of the Syracuse components of padxSol.
        /// </summary>
        public SolutionSyracusesPanel(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig) :
            base(pmodSolution, padxSol, pConfig)
        {
            this.Name = "SolutionSyracusesPanel";
            this.labelMainTitle.Text = _txtHelper.GetText("tbcSyracuses");
            this.icoSol.Image = (ResourceHelper.GetResource(ResourceTypes.ICON, "syracuse32.ico", _cfgConfig) as Icon)?.ToBitmap();
            listSyracuses = AddListView(DockStyle.Fill, "hdrComponent", "hdrServer", "hdrVersion", "hdrStatus", "hdrParameter", "hdrValue");
        }

        /// <summary>
        /// Screen of the panel.
        /// </summary>
        protected override SolutionScreenType ScreenType
        {
            get { return SolutionScreenType.SYRACUSES; }
        }

        /// <summary>
        /// One row per parameter of each Syracuse component.
        /// </summary>
        public override void Launch()
        {
            listSyracuses.Items.Clear();
            foreach (IAdxComponent component in _adxSolution.Components.FindAll(p => p.Family == CST_FAMILY_SYRACUSE))
            {
                foreach (string strKey in component.Keys())
                {
                    AddRow(listSyracuses, component.Name, component.ServerName, component.Version, component.Status.ToString(),
                        strKey, component.GetStringValue(strKey));
                }
            }
        }
    }
}
