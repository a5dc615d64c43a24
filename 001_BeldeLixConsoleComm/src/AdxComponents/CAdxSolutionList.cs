using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// Solutions by name (the list of an admin server or of the console). Its XML is a &lt;solutions&gt; root
    /// holding one &lt;solution&gt; header per solution, each with a &lt;hostnames&gt; element.
    /// </summary>
    public class CAdxSolutionList : Hashtable
    {
        private const string CST_SOLUTIONS = "solutions";
        private const string CST_SOLUTION = "solution";
        private const string CST_HOSTNAMES = "hostnames";

        private readonly Config _cfgConfig;

        /// <summary>
        /// Empty list.
        /// </summary>
        public CAdxSolutionList(Config pcfgConfig)
        {
            _cfgConfig = pcfgConfig;
        }

        /// <summary>Solutions, sorted by name.</summary>
        public List<IAdxSolution> SolutionsValues
        {
            get => Values.Cast<IAdxSolution>().OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Adds (or replaces) the solutions of a &lt;solutions&gt; document.
        /// </summary>
        public void FromXml(XmlDocument pXml)
        {
            foreach (XmlElement header in pXml.DocumentElement.SelectNodes(CST_SOLUTION))
            {
                XmlDocument xmlHeader = new XmlDocument();
                xmlHeader.AppendChild(xmlHeader.ImportNode(header, true));
                IAdxSolution solution = new CAdxSolution(xmlHeader, _cfgConfig)
                {
                    Hostnames = header[CST_HOSTNAMES]?.InnerText
                };
                this[solution.Name] = solution;
            }
        }

        /// <summary>
        /// The list as a &lt;solutions&gt; document.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument xmlList = new XmlDocument();
            xmlList.AppendChild(xmlList.CreateElement(CST_SOLUTIONS));
            foreach (IAdxSolution solution in SolutionsValues)
            {
                XmlNode header = xmlList.ImportNode(solution.ToXmlDef().DocumentElement, true);
                XmlElement hostnames = xmlList.CreateElement(CST_HOSTNAMES);
                hostnames.InnerText = solution.Hostnames;
                header.AppendChild(hostnames);
                xmlList.DocumentElement.AppendChild(header);
            }
            return xmlList;
        }
    }
}
