using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Modules;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution.ResultPanes
{
    /// <summary>
    /// Linked servers panel of a solution: the hosts of the solution and the components on each.
    /// </summary>
    public class SolutionLinkedServersPanel : SolutionPanelBase
    {
        private ListView listServers;

        /// <summary>
        /// Panel of the hosts of padxSol.
        /// </summary>
        public SolutionLinkedServersPanel(ModuleSolution pmodSolution, IAdxSolution padxSol, Config pConfig) :
            base(pmodSolution, padxSol, pConfig)
        {
            this.Name = "SolutionLinkedServersPanel";
            this.labelMainTitle.Text = _txtHelper.GetText("tbcLinked");
            this.icoSol.Image = (ResourceHelper.GetResource(ResourceTypes.ICON, "servers32.ico", _cfgConfig) as Icon)?.ToBitmap();
            listServers = AddListView(DockStyle.Fill, "hdrServer", "hdrComponents");
        }

        /// <summary>
        /// Screen of the panel.
        /// </summary>
        protected override SolutionScreenType ScreenType
        {
            get { return SolutionScreenType.LINKED; }
        }

        /// <summary>
        /// One row per host: the main host, the admin server host, the hosts of the solution list and the hosts of the components.
        /// </summary>
        public override void Launch()
        {
            List<string> hosts = new List<string>();
            List<string> components = new List<string>();
            AddHost(hosts, components, _adxSolution.Server, null);
            AddHost(hosts, components, _adxSolution.AdxAdminServer, null);
            foreach (string strHost in (_adxSolution.Hostnames ?? "").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                AddHost(hosts, components, strHost, null);
            }
            foreach (IAdxComponent component in _adxSolution.Components)
            {
                AddHost(hosts, components, component.ServerName, component.Name);
            }

            listServers.Items.Clear();
            for (int i = 0; i < hosts.Count; i++)
            {
                AddRow(listServers, hosts[i], components[i]);
            }
        }

        private static void AddHost(List<string> phosts, List<string> pcomponents, string pstrHost, string pstrComponent)
        {
            if (string.IsNullOrEmpty(pstrHost))
            {
                return;
            }
            int nIndex = phosts.FindIndex(p => CAdxSolution.CompareServerNames(p, pstrHost));
            if (nIndex < 0)
            {
                phosts.Add(pstrHost);
                pcomponents.Add("");
                nIndex = phosts.Count - 1;
            }
            if (pstrComponent != null)
            {
                pcomponents[nIndex] += (pcomponents[nIndex].Length > 0 ? ", " : "") + pstrComponent;
            }
        }
    }
}
