using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// A solution and its solution.xml:
    /// &lt;solution name="" type=""&gt;&lt;label/&gt;&lt;comment/&gt;&lt;servername/&gt;&lt;configpath/&gt; followed by the &lt;module&gt; elements.
    /// </summary>
    public class CAdxSolution : IAdxSolution
    {
        private const string CST_SOLUTION = "solution";
        private const string CST_MODULE = "module";
        private const string CST_ATTR_NAME = "name";
        private const string CST_ATTR_TYPE = "type";
        private const string CST_LABEL = "label";
        private const string CST_COMMENT = "comment";
        private const string CST_SERVERNAME = "servername";
        private const string CST_CONFIGPATH = "configpath";

        private readonly Config _cfgConfig;

        /// <summary>
        /// Empty solution.
        /// </summary>
        public CAdxSolution(Config pcfgConfig)
        {
            _cfgConfig = pcfgConfig;
            Components = new CAdxComponentList(this, pcfgConfig);
        }

        /// <summary>
        /// Empty solution of that name.
        /// </summary>
        public CAdxSolution(string pstrName, Config pcfgConfig) : this(pcfgConfig)
        {
            Name = pstrName;
        }

        /// <summary>
        /// Solution read from a solution.xml or from its header alone.
        /// </summary>
        public CAdxSolution(XmlDocument pxmlSolution, Config pcfgConfig) : this(pcfgConfig)
        {
            FromXml(pxmlSolution);
        }

        /// <summary>Name.</summary>
        public string Name { get; set; }

        /// <summary>Label.</summary>
        public string Label { get; set; }

        /// <summary>Comment.</summary>
        public string Comment { get; set; }

        /// <summary>Type (type of its application).</summary>
        public string Type { get; set; }

        /// <summary>Main host.</summary>
        public string Server { get; set; }

        /// <summary>Folder of solution.xml on the main host.</summary>
        public string ConfigPath { get; set; }

        /// <summary>Host whose admin server is to be used instead of the main host, if any.</summary>
        public string AdxAdminServer { get; set; }

        /// <summary>Hosts of the solution, as the solution list holds them.</summary>
        public string Hostnames { get; set; }

        /// <summary>Components.</summary>
        public CAdxComponentList Components { get; }

        /// <summary>Application component; setting replaces it.</summary>
        public IAdxComponent ComponentApplication
        {
            get => Components.Find(p => p.Family == CAdxComponentFamily.APPLICATION);
            set => ReplaceComponent(ComponentApplication, value);
        }

        /// <summary>Database component; setting replaces it.</summary>
        public IAdxComponent ComponentDatabase
        {
            get => Components.Find(p => p.Family == CAdxComponentFamily.DATABASE);
            set => ReplaceComponent(ComponentDatabase, value);
        }

        /// <summary>First main runtime; setting replaces the main runtime of the same name and host, or adds it.</summary>
        public IAdxComponent ComponentRuntimeMain
        {
            get => Components.Find(IsRuntimeMain);
            set => ReplaceComponent(value == null ? ComponentRuntimeMain : GetComponentRuntimeMain(value.Name, value.ServerName), value);
        }

        /// <summary>Main runtime on the main host, else the first main runtime.</summary>
        public IAdxComponent DefaultMainRuntimeComponent
        {
            get => Components.Find(p => IsRuntimeMain(p) && CompareServerNames(p.ServerName, Server)) ?? ComponentRuntimeMain;
        }

        /// <summary>Main runtimes.</summary>
        public List<IAdxComponent> ComponentRuntimeMains
        {
            get => Components.FindAll(IsRuntimeMain);
        }

        /// <summary>Additional (FULL) runtimes.</summary>
        public ICollection ComponentRuntimesFull
        {
            get => Components.FindAll(p => p.Family == CAdxComponentFamily.RUNTIME && p.Type == CAdxComponentType.FULL);
        }

        /// <summary>
        /// True when both names are empty, equal, or equal once the domain is dropped from the one that has it (case-insensitive).
        /// </summary>
        public static bool CompareServerNames(string pstrServer1, string pstrServer2)
        {
            if (string.IsNullOrEmpty(pstrServer1) || string.IsNullOrEmpty(pstrServer2))
            {
                return string.IsNullOrEmpty(pstrServer1) && string.IsNullOrEmpty(pstrServer2);
            }
            if (pstrServer1.Equals(pstrServer2, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return (GetShortServername(pstrServer1) == pstrServer1 || GetShortServername(pstrServer2) == pstrServer2)
                && GetShortServername(pstrServer1).Equals(GetShortServername(pstrServer2), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Host name without its domain ("host.domain.com" gives "host"); an IP address is kept whole.
        /// </summary>
        public static string GetShortServername(string pstrServer)
        {
            if (string.IsNullOrEmpty(pstrServer) || IPAddress.TryParse(pstrServer, out _))
            {
                return pstrServer;
            }
            int nDot = pstrServer.IndexOf('.');
            return nDot < 0 ? pstrServer : pstrServer.Substring(0, nDot);
        }

        /// <summary>Main runtime of that name; null when none.</summary>
        public IAdxComponent GetComponentRuntimeMain(string pstrName)
        {
            return GetComponentRuntimeMain(pstrName, null);
        }

        /// <summary>Main runtime of that name on that host (any host when null); null when none.</summary>
        public IAdxComponent GetComponentRuntimeMain(string pstrName, string pstrServer)
        {
            return GetComponentRuntime(pstrName, pstrServer, CAdxComponentType.MAIN);
        }

        /// <summary>Runtime of that name, host and type (any host or type when null); null when none or when the name is null.</summary>
        public IAdxComponent GetComponentRuntime(string pstrName, string pstrServer, string pstrType)
        {
            if (pstrName == null)
            {
                return null;
            }
            return Components.Find(p => p.Family == CAdxComponentFamily.RUNTIME
                && pstrName.Equals(p.Name, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(pstrServer) || CompareServerNames(p.ServerName, pstrServer))
                && (string.IsNullOrEmpty(pstrType) || pstrType.Equals(p.Type, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Merges a runtime module into the runtime of the same name, host and type, or adds it.</summary>
        public void UpdateRuntimeComponent(XmlDocument pxmlModule)
        {
            XmlElement module = pxmlModule.DocumentElement;
            IAdxComponent runtime = GetComponentRuntime(module.GetAttribute(CST_ATTR_NAME),
                pxmlModule.SelectSingleNode("/module/component.runtime.servername")?.InnerText, module.GetAttribute(CST_ATTR_TYPE));
            if (runtime == null)
            {
                Components.Add(new CAdxComponent(pxmlModule, _cfgConfig));
            }
            else
            {
                runtime.FromXml(pxmlModule);
            }
        }

        /// <summary>Merges an application module into the application component, or sets it.</summary>
        public void UpdateApplicationComponent(XmlDocument pxmlModule)
        {
            if (ComponentApplication == null)
            {
                ComponentApplication = new CAdxComponent(pxmlModule, _cfgConfig);
            }
            else
            {
                ComponentApplication.FromXml(pxmlModule);
            }
        }

        /// <summary>solution.xml: the header followed by the modules.</summary>
        public XmlDocument ToXml()
        {
            XmlDocument xmlSolution = ToXmlDef();
            foreach (IAdxComponent component in Components)
            {
                xmlSolution.DocumentElement.AppendChild(xmlSolution.ImportNode(component.ToXml().DocumentElement, true));
            }
            return xmlSolution;
        }

        /// <summary>The header of solution.xml, without modules.</summary>
        public XmlDocument ToXmlDef()
        {
            XmlDocument xmlSolution = new XmlDocument();
            XmlElement solution = xmlSolution.CreateElement(CST_SOLUTION);
            solution.SetAttribute(CST_ATTR_NAME, Name);
            solution.SetAttribute(CST_ATTR_TYPE, Type);
            xmlSolution.AppendChild(solution);
            AppendElement(solution, CST_LABEL, Label);
            AppendElement(solution, CST_COMMENT, Comment);
            AppendElement(solution, CST_SERVERNAME, Server);
            AppendElement(solution, CST_CONFIGPATH, ConfigPath);
            return xmlSolution;
        }

        /// <summary>
        /// Fills this solution from a solution.xml: the header values that it holds, and its modules, which replace the components.
        /// </summary>
        public IAdxSolution FromXml(XmlDocument pxmlSolution)
        {
            XmlElement solution = pxmlSolution.DocumentElement;
            if (solution.HasAttribute(CST_ATTR_NAME))
            {
                Name = solution.GetAttribute(CST_ATTR_NAME);
            }
            if (solution.HasAttribute(CST_ATTR_TYPE))
            {
                Type = solution.GetAttribute(CST_ATTR_TYPE);
            }
            Label = solution[CST_LABEL]?.InnerText ?? Label;
            Comment = solution[CST_COMMENT]?.InnerText ?? Comment;
            Server = solution[CST_SERVERNAME]?.InnerText ?? Server;
            ConfigPath = solution[CST_CONFIGPATH]?.InnerText ?? ConfigPath;
            Components.Clear();
            foreach (XmlElement module in solution.SelectNodes(CST_MODULE))
            {
                XmlDocument xmlModule = new XmlDocument();
                xmlModule.AppendChild(xmlModule.ImportNode(module, true));
                Components.Add(new CAdxComponent(xmlModule, _cfgConfig));
            }
            return this;
        }

        private static bool IsRuntimeMain(IAdxComponent pComponent)
        {
            return pComponent.Family == CAdxComponentFamily.RUNTIME && pComponent.Type == CAdxComponentType.MAIN;
        }

        /// <summary>
        /// Puts pNew in the place of pOld (or at the end when pOld is not in the list); a null pNew only removes pOld.
        /// </summary>
        private void ReplaceComponent(IAdxComponent pOld, IAdxComponent pNew)
        {
            int nIndex = pOld == null ? -1 : Components.IndexOf(pOld);
            if (nIndex >= 0)
            {
                Components.RemoveAt(nIndex);
            }
            if (pNew == null)
            {
                return;
            }
            if (nIndex >= 0)
            {
                Components.Insert(nIndex, pNew);
                pNew.Solution = this;
            }
            else
            {
                Components.Add(pNew);
            }
        }

        private static void AppendElement(XmlElement pParent, string pstrName, string pstrValue)
        {
            XmlElement element = pParent.OwnerDocument.CreateElement(pstrName);
            element.InnerText = pstrValue;
            pParent.AppendChild(element);
        }
    }
}
