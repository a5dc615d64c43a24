using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// A component: a module with a name, a family, a type and ordered keys (component.runtime.servername, runtime.adxd.adxport...).
    /// ServerName, Path, Version and Status are views over the keys component.&lt;family&gt;.servername, .path, .version and .installstatus.
    /// </summary>
    public class CAdxComponent : IAdxComponent
    {
        private const string CST_MODULE = "module";
        private const string CST_ATTR_NAME = "name";
        private const string CST_ATTR_FAMILY = "family";
        private const string CST_ATTR_TYPE = "type";

        /// <summary>
        /// Text of each status in the key installstatus; any other non-empty text reads as NOK.
        /// </summary>
        private static readonly Dictionary<CAdxComponentStatus, string> CST_STATUS_TEXTS = new Dictionary<CAdxComponentStatus, string>
        {
            { CAdxComponentStatus.STATUS_NOT_SET, "" },
            { CAdxComponentStatus.IDLE, "idle" },
            { CAdxComponentStatus.ACTIVE, "active" },
            { CAdxComponentStatus.UPDATE, "update" },
            { CAdxComponentStatus.NOT_PUBLISHED, "notpublished" },
            { CAdxComponentStatus.MISSING_ADXD, "missingadxd" },
            { CAdxComponentStatus.NOK, "unknow" }
        };

        private readonly Config _cfgConfig;
        private readonly OrderedDictionary _dicValues = new OrderedDictionary();

        /// <summary>
        /// Empty component.
        /// </summary>
        public CAdxComponent(Config pcfgConfig)
        {
            _cfgConfig = pcfgConfig;
        }

        /// <summary>
        /// Component read from a module element.
        /// </summary>
        public CAdxComponent(XmlDocument pxmlModule, Config pcfgConfig) : this(pcfgConfig)
        {
            FromXml(pxmlModule);
        }

        /// <summary>Name (name attribute).</summary>
        public string Name { get; set; }

        /// <summary>Family (family attribute).</summary>
        public string Family { get; set; }

        /// <summary>Type (type attribute).</summary>
        public string Type { get; set; }

        /// <summary>Solution holding the component, if any.</summary>
        public IAdxSolution Solution { get; set; }

        /// <summary>Requirements of the component, if loaded.</summary>
        public CAdxRequirements Requirements { get; set; }

        /// <summary>Host of the component (key component.&lt;family&gt;.servername).</summary>
        public string ServerName
        {
            get => GetStringValue(FamilyKey("servername"));
            set => SetOrAdd(FamilyKey("servername"), value);
        }

        /// <summary>Installation path (key component.&lt;family&gt;.path).</summary>
        public string Path
        {
            get => GetStringValue(FamilyKey("path"));
            set => SetOrAdd(FamilyKey("path"), value);
        }

        /// <summary>Version (key component.&lt;family&gt;.version).</summary>
        public string Version
        {
            get => GetStringValue(FamilyKey("version"));
            set => SetOrAdd(FamilyKey("version"), value);
        }

        /// <summary>Installation status (key component.&lt;family&gt;.installstatus).</summary>
        public CAdxComponentStatus Status
        {
            get => GetStatus(GetStringValue(FamilyKey("installstatus")));
            set => SetOrAdd(FamilyKey("installstatus"), CST_STATUS_TEXTS[value]);
        }

        /// <summary>Value of a key; null when absent. Setting adds the key when absent.</summary>
        public string this[string pstrKey]
        {
            get => GetStringValue(pstrKey);
            set => SetOrAdd(pstrKey, value);
        }

        /// <summary>
        /// Status read from an installstatus text, case-insensitive.
        /// </summary>
        private static CAdxComponentStatus GetStatus(string pstrText)
        {
            if (string.IsNullOrEmpty(pstrText))
            {
                return CAdxComponentStatus.STATUS_NOT_SET;
            }
            foreach (KeyValuePair<CAdxComponentStatus, string> status in CST_STATUS_TEXTS)
            {
                if (status.Value.Equals(pstrText.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return status.Key;
                }
            }
            return CAdxComponentStatus.NOK;
        }

        /// <summary>Value of a key; null when the key is absent.</summary>
        public string GetStringValue(string pstrKey)
        {
            return (string)_dicValues[pstrKey];
        }

        /// <summary>Value of a key as a boolean; false when absent or not a boolean.</summary>
        public bool GetBoolValue(string pstrKey)
        {
            return bool.TryParse(GetStringValue(pstrKey)?.Trim(), out bool bValue) && bValue;
        }

        /// <summary>True when the key is present.</summary>
        public bool ContainsKey(string pstrKey)
        {
            return _dicValues.Contains(pstrKey);
        }

        /// <summary>Keys, in their order (a copy).</summary>
        public IEnumerable<string> Keys()
        {
            return _dicValues.Keys.Cast<string>().ToList();
        }

        /// <summary>Sets a key, adding it when absent.</summary>
        public void Add(string pstrKey, string pstrValue)
        {
            SetOrAdd(pstrKey, pstrValue);
        }

        /// <summary>Sets a key, adding it when absent.</summary>
        public void Set(string pstrKey, string pstrValue)
        {
            SetOrAdd(pstrKey, pstrValue);
        }

        /// <summary>Sets a key, adding it at the end when absent.</summary>
        public void SetOrAdd(string pstrKey, string pstrValue)
        {
            _dicValues[pstrKey] = pstrValue;
        }

        /// <summary>The component as a module element: &lt;module name="" family="" type=""&gt; with one child element per key.</summary>
        public XmlDocument ToXml()
        {
            XmlDocument xmlModule = new XmlDocument();
            XmlElement module = xmlModule.CreateElement(CST_MODULE);
            module.SetAttribute(CST_ATTR_NAME, Name);
            module.SetAttribute(CST_ATTR_FAMILY, Family);
            module.SetAttribute(CST_ATTR_TYPE, Type);
            xmlModule.AppendChild(module);
            foreach (string strKey in Keys())
            {
                XmlElement key = xmlModule.CreateElement(strKey);
                key.InnerText = GetStringValue(strKey);
                module.AppendChild(key);
            }
            return xmlModule;
        }

        /// <summary>
        /// Merges a module element into the component: the name, family and type attributes that it has, and one key per child element.
        /// </summary>
        public void FromXml(XmlDocument pxmlModule)
        {
            XmlElement module = pxmlModule.DocumentElement;
            if (module.HasAttribute(CST_ATTR_NAME))
            {
                Name = module.GetAttribute(CST_ATTR_NAME);
            }
            if (module.HasAttribute(CST_ATTR_FAMILY))
            {
                Family = module.GetAttribute(CST_ATTR_FAMILY);
            }
            if (module.HasAttribute(CST_ATTR_TYPE))
            {
                Type = module.GetAttribute(CST_ATTR_TYPE);
            }
            foreach (XmlNode node in module.ChildNodes)
            {
                if (node is XmlElement key)
                {
                    SetOrAdd(key.Name, key.InnerText);
                }
            }
        }

        /// <summary>
        /// Key component.&lt;family in lower case&gt;.&lt;pstrName&gt;.
        /// </summary>
        private string FamilyKey(string pstrName)
        {
            return "component." + Family?.ToLower() + "." + pstrName;
        }
    }
}
