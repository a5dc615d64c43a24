using System.Xml;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// The components installed on a host (its adxinstalls.xml: an &lt;install&gt; root holding &lt;module&gt; elements).
    /// </summary>
    public class CAdxInstall
    {
        private const string CST_INSTALL = "install";
        private const string CST_MODULE = "module";

        private readonly Config _cfgConfig;

        /// <summary>
        /// Empty installation.
        /// </summary>
        public CAdxInstall(Config pcfgConfig)
        {
            _cfgConfig = pcfgConfig;
            Components = new CAdxComponentList(pcfgConfig);
        }

        /// <summary>Installed components.</summary>
        public CAdxComponentList Components { get; }

        /// <summary>
        /// Adds the modules of an adxinstalls.xml.
        /// </summary>
        public void FromXml(XmlDocument pXml)
        {
            foreach (XmlElement module in pXml.DocumentElement.SelectNodes(CST_MODULE))
            {
                XmlDocument xmlModule = new XmlDocument();
                xmlModule.AppendChild(xmlModule.ImportNode(module, true));
                Components.Add(new CAdxComponent(xmlModule, _cfgConfig));
            }
        }

        /// <summary>
        /// The installation as an adxinstalls.xml.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument xmlInstall = new XmlDocument();
            xmlInstall.AppendChild(xmlInstall.CreateElement(CST_INSTALL));
            foreach (IAdxComponent component in Components)
            {
                xmlInstall.DocumentElement.AppendChild(xmlInstall.ImportNode(component.ToXml().DocumentElement, true));
            }
            return xmlInstall;
        }
    }
}
