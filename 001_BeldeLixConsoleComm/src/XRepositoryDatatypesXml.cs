using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Content of the datatypes file xrepositorydatatypes.xml of a print server, read through its JSON form.
    /// </summary>
    public class XRepositoryDatatypesXml
    {
        /// <summary>
        /// The file: its root element (name and JSON content).
        /// </summary>
        public class RootObject
        {
            /// <summary>
            /// Root element of the file, by name.
            /// </summary>
            [JsonExtensionData]
            public IDictionary<string, JToken> Elements { get; set; }
        }
    }
}
