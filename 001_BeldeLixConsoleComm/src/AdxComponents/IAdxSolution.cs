using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// A solution: its header (name, type, label, comment, main host, configuration path) and its components.
    /// </summary>
    public interface IAdxSolution
    {
        /// <summary>Name.</summary>
        string Name { get; set; }

        /// <summary>Label.</summary>
        string Label { get; set; }

        /// <summary>Comment.</summary>
        string Comment { get; set; }

        /// <summary>Type (type of its application).</summary>
        string Type { get; set; }

        /// <summary>Main host.</summary>
        string Server { get; set; }

        /// <summary>Folder of solution.xml on the main host.</summary>
        string ConfigPath { get; set; }

        /// <summary>Host whose admin server is to be used instead of the main host, if any.</summary>
        string AdxAdminServer { get; set; }

        /// <summary>Hosts of the solution, as the solution list holds them.</summary>
        string Hostnames { get; set; }

        /// <summary>Components.</summary>
        CAdxComponentList Components { get; }

        /// <summary>Application component; setting replaces it.</summary>
        IAdxComponent ComponentApplication { get; set; }

        /// <summary>Database component; setting replaces it.</summary>
        IAdxComponent ComponentDatabase { get; set; }

        /// <summary>First main runtime; setting replaces the main runtime of the same name and host, or adds it.</summary>
        IAdxComponent ComponentRuntimeMain { get; set; }

        /// <summary>Main runtime on the main host, else the first main runtime.</summary>
        IAdxComponent DefaultMainRuntimeComponent { get; }

        /// <summary>Main runtimes.</summary>
        List<IAdxComponent> ComponentRuntimeMains { get; }

        /// <summary>Additional (FULL) runtimes.</summary>
        ICollection ComponentRuntimesFull { get; }

        /// <summary>Main runtime of that name; null when none.</summary>
        IAdxComponent GetComponentRuntimeMain(string pstrName);

        /// <summary>Main runtime of that name on that host (any host when null); null when none.</summary>
        IAdxComponent GetComponentRuntimeMain(string pstrName, string pstrServer);

        /// <summary>Runtime of that name, host and type (any host or type when null); null when none or when the name is null.</summary>
        IAdxComponent GetComponentRuntime(string pstrName, string pstrServer, string pstrType);

        /// <summary>Merges a runtime module into the runtime of the same name, host and type, or adds it.</summary>
        void UpdateRuntimeComponent(XmlDocument pxmlModule);

        /// <summary>Merges an application module into the application component, or sets it.</summary>
        void UpdateApplicationComponent(XmlDocument pxmlModule);

        /// <summary>solution.xml: the header followed by the modules.</summary>
        XmlDocument ToXml();

        /// <summary>The header of solution.xml, without modules.</summary>
        XmlDocument ToXmlDef();

        /// <summary>Fills this solution from a solution.xml (header and modules) and returns it.</summary>
        IAdxSolution FromXml(XmlDocument pxmlSolution);
    }
}
