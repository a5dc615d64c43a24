using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Content of the repository file xrepository.xml of a print server, read through its JSON form.
    /// </summary>
    public class XRepositoryXml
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
