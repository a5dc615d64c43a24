using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// XML to JSON conversion for the deserialisation of XML files into plain classes.
    /// </summary>
    public static class JSonHelper
    {
        /// <summary>
        /// JSON of an XML text, root element included ({"root": {...}}): attributes become plain
        /// properties (no "@" prefix), and the elements named in pForceArrayElementNames are always arrays.
        /// </summary>
        public static string XmlToJSON(string pstrXml, List<string> pForceArrayElementNames)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(pstrXml);
            JToken token = JToken.Parse(JsonConvert.SerializeXmlNode(doc.DocumentElement));
            Normalize(token, pForceArrayElementNames ?? new List<string>());
            return token.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Renames the attribute properties and wraps the listed elements into arrays, at every level.
        /// </summary>
        private static void Normalize(JToken pToken, List<string> pForceArrayElementNames)
        {
            if (pToken is JArray array)
            {
                foreach (JToken item in array)
                {
                    Normalize(item, pForceArrayElementNames);
                }
            }
            else if (pToken is JObject obj)
            {
                foreach (JProperty property in obj.Properties().ToList())
                {
                    Normalize(property.Value, pForceArrayElementNames);
                    if (property.Name.StartsWith("@"))
                    {
                        property.Replace(new JProperty(property.Name.Substring(1), property.Value));
                    }
                    else if (pForceArrayElementNames.Contains(property.Name) && !(property.Value is JArray))
                    {
                        property.Value = new JArray(property.Value);
                    }
                }
            }
        }
    }
}
