/*
 * Fills one list with the properties of a solution. The constructor builds a three-column list
 * view and sets the title and icon. Launch can run again on the same panel: it clears the list,
 * adds the solution's own header values, then adds every parameter of its application and database
 * components. The first column names where each row comes from. Header rows carry the solution
 * name there, and parameter rows carry the component name.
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
    /// Properties panel of a solution: its header values and the parameters of its application and database components.
    /// </summary>
    public class SolutionPropertiesPanel : SolutionPanelBase
    {
        /// <summary>
        /// Built once in the constructor and refilled by each Launch. Its columns are component,
        /// property and value, and every AddRow call below passes its values in that order.
        /// </summary>
        private ListView listProperties;

        /// <summary>
        /// Panel of the properties of padxSol.
        /// </summary>
        public SolutionPropertiesPanel(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig) :
            base(pmodSolution, padxSol, pConfig)
        {
            this.Name = "SolutionPropertiesPanel";
            this.labelMainTitle.Text = _txtHelper.GetText("tbcProperties");
            // When properties32.ico is missing, GetResource returns a blank icon whose size, 32,
            // comes from the end of the name. The cast to Icon and ToBitmap then still give an
            // image.
            this.icoSol.Image = (ResourceHelper.GetResource(ResourceTypes.ICON, "properties32.ico", _cfgConfig) as Icon)?.ToBitmap();
            listProperties = AddListView(DockStyle.Fill, "hdrComponent", "hdrProperty", "hdrValue");
        }

        /// <summary>
        /// Screen of the panel.
        /// </summary>
        protected override SolutionScreenType ScreenType
        {
            get { return SolutionScreenType.PROPERTIES; }
        }

        /// <summary>
        /// The header of the solution, then the parameters of the application and database components.
        /// </summary>
        public override void Launch()
        {
            // Cleared first, so a second Launch does not add a second copy of every row.
            listProperties.Items.Clear();
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolName"), _adxSolution.Name);
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolLabel"), _adxSolution.Label);
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolComment"), _adxSolution.Comment);
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolType"), _adxSolution.Type);
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolServer"), _adxSolution.Server);
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolConfigPath"), _adxSolution.ConfigPath);
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolAdminServer"), _adxSolution.AdxAdminServer);
            AddRow(listProperties, _adxSolution.Name, _txtHelper.GetText("lblSolHostnames"), _adxSolution.Hostnames);
            // Only the application and database components are read here, in that order. Either
            // one may be null, and the check below then skips it with no rows and no error.
            foreach (IAdxComponent component in new IAdxComponent[] { _adxSolution.ComponentApplication, _adxSolution.ComponentDatabase })
            {
                if (component == null)
                {
                    continue;
                }
                foreach (string strKey in component.Keys())
                {
                    AddRow(listProperties, component.Name, strKey, component.GetStringValue(strKey));
                }
            }
        }
    }
}
