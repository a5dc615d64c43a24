using System.Collections.Generic;
using System.Xml;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// A component of a solution or of a host's installation: a module with a name, a family, a type and a set of keys.
    /// </summary>
    public interface IAdxComponent
    {
        /// <summary>Name (name attribute).</summary>
        string Name { get; set; }

        /// <summary>Family: APPLICATION, DATABASE, RUNTIME... (family attribute).</summary>
        string Family { get; set; }

        /// <summary>Type: MAIN, FULL, SQLSERVER... (type attribute).</summary>
        string Type { get; set; }

        /// <summary>Host of the component (key component.&lt;family&gt;.servername).</summary>
        string ServerName { get; set; }

        /// <summary>Installation path (key component.&lt;family&gt;.path).</summary>
        string Path { get; set; }

        /// <summary>Version (key component.&lt;family&gt;.version).</summary>
        string Version { get; set; }

        /// <summary>Installation status (key component.&lt;family&gt;.installstatus).</summary>
        CAdxComponentStatus Status { get; set; }

        /// <summary>Solution holding the component, if any.</summary>
        IAdxSolution Solution { get; set; }

        /// <summary>Requirements of the component, if loaded.</summary>
        CAdxRequirements Requirements { get; set; }

        /// <summary>Value of a key; null when the key is absent.</summary>
        string GetStringValue(string pstrKey);

        /// <summary>Value of a key as a boolean; false when absent or not a boolean.</summary>
        bool GetBoolValue(string pstrKey);

        /// <summary>True when the key is present.</summary>
        bool ContainsKey(string pstrKey);

        /// <summary>Keys, in their order.</summary>
        IEnumerable<string> Keys();

        /// <summary>Sets a key, adding it when absent.</summary>
        void Add(string pstrKey, string pstrValue);

        /// <summary>Sets a key, adding it when absent.</summary>
        void Set(string pstrKey, string pstrValue);

        /// <summary>Sets a key, adding it when absent.</summary>
        void SetOrAdd(string pstrKey, string pstrValue);

        /// <summary>The component as a module element: &lt;module name="" family="" type=""&gt; with one child element per key.</summary>
        XmlDocument ToXml();

        /// <summary>Merges a module element into the component: its attributes and one key per child element.</summary>
        void FromXml(XmlDocument pxmlModule);
    }
}
