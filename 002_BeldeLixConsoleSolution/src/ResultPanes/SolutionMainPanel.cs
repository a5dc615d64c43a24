/*
 * Shows a solution's header properties and its components in two lists built by the base panel's
 * AddListView. Launch runs after Load succeeds when the panel is first shown, and again on each
 * refresh. It refills both lists from _adxSolution, with one row per property and one row per
 * component.
 */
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
    /// Main panel of a solution: its header and its components with their host, version and status.
    /// </summary>
    public class SolutionMainPanel : SolutionPanelBase
    {
        private ListView listSolution;
        private ListView listComponents;

        /// <summary>
        /// Panel of the solution padxSol.
        /// </summary>
        public SolutionMainPanel(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig) :
            base(pmodSolution, padxSol, pConfig)
        {
            this.Name = "SolutionMainPanel";
            this.labelMainTitle.Text = _txtHelper.GetText("tbcSolution");
            this.icoSol.Image = (ResourceHelper.GetResource(ResourceTypes.ICON, "solution32.ico", _cfgConfig) as Icon)?.ToBitmap();
            // Although it is added before listSolution, this list still takes the space the Top
            // list leaves, because AddListView brings Fill lists to the front so they dock last.
            listComponents = AddListView(DockStyle.Fill, "hdrComponent", "hdrFamily", "hdrType", "hdrServer", "hdrVersion", "hdrStatus", "hdrPath");
            listSolution = AddListView(DockStyle.Top, "hdrProperty", "hdrValue");
            // Fixed height of the property area; the component list fills the rest.
            listSolution.Height = 150;
        }

        /// <summary>
        /// Screen of the panel.
        /// </summary>
        protected override SolutionScreenType ScreenType
        {
            get { return SolutionScreenType.SOLUTION; }
        }

        /// <summary>
        /// Fills the lists from the solution.
        /// </summary>
        public override void Launch()
        {
            // Cleared first because Launch runs again on every refresh; without this, rows would
            // be duplicated.
            listSolution.Items.Clear();
            AddRow(listSolution, _txtHelper.GetText("lblSolName"), _adxSolution.Name);
            AddRow(listSolution, _txtHelper.GetText("lblSolLabel"), _adxSolution.Label);
            AddRow(listSolution, _txtHelper.GetText("lblSolComment"), _adxSolution.Comment);
            AddRow(listSolution, _txtHelper.GetText("lblSolType"), _adxSolution.Type);
            AddRow(listSolution, _txtHelper.GetText("lblSolServer"), _adxSolution.Server);
            AddRow(listSolution, _txtHelper.GetText("lblSolConfigPath"), _adxSolution.ConfigPath);

            listComponents.Items.Clear();
            foreach (IAdxComponent component in _adxSolution.Components)
            {
                // The seven values follow the seven column ids in the same order.
                AddRow(listComponents, component.Name, component.Family, component.Type, component.ServerName,
                    component.Version, component.Status.ToString(), component.Path);
            }
        }
    }
}
