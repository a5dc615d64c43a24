using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BeldeLix.Console.Comm
{
    /// <summary>
    /// Request and reply of the web administration, as XML:
    /// &lt;x3webadmin&gt;&lt;request|reply id status&gt;&lt;data&gt;params, solutions...&lt;/data&gt;&lt;/request|reply&gt;&lt;/x3webadmin&gt;.
    /// </summary>
    [XmlRoot("x3webadmin")]
    public class X3WebadminXml
    {
        /// <summary>
        /// The request, element "request".
        /// </summary>
        [XmlElement("request")]
        public Reply Request { get; set; }

        /// <summary>
        /// The reply, element "reply".
        /// </summary>
        [XmlElement("reply")]
        public Reply Reply { get; set; }

        /// <summary>
        /// Content of a request or reply: parameters and solutions.
        /// </summary>
        public class Data
        {
            /// <summary>
            /// Text directly inside the element.
            /// </summary>
            [XmlText]
            public string TextValue { get; set; }

            /// <summary>
            /// Parameters (id, initial value).
            /// </summary>
            [XmlArray("params"), XmlArrayItem("param")]
            public List<Param> Params { get; set; }

            /// <summary>
            /// Categories of the parameters.
            /// </summary>
            [XmlArray("categories"), XmlArrayItem("category")]
            public List<string> Categories { get; set; }

            /// <summary>
            /// Datatypes of the parameters.
            /// </summary>
            [XmlArray("datatypes"), XmlArrayItem("datatype")]
            public List<string> Datatypes { get; set; }

            /// <summary>
            /// Services of the server.
            /// </summary>
            [XmlArray("services"), XmlArrayItem("service")]
            public List<string> Services { get; set; }

            /// <summary>
            /// Solutions published on the print server.
            /// </summary>
            [XmlArray("solutions"), XmlArrayItem("solution")]
            public List<Solution> Solutions { get; set; }

            /// <summary>
            /// Service account of all the print processes.
            /// </summary>
            [XmlElement("allprocesssvcuser")]
            public string AllProcessSvcUser { get; set; }
        }

        /// <summary>
        /// A parameter: &lt;param id="" valueinit=""/&gt;.
        /// </summary>
        public class Param
        {
            /// <summary>
            /// Key of the parameter.
            /// </summary>
            [XmlAttribute("id")]
            public string Id { get; set; }

            /// <summary>
            /// Initial value of the parameter.
            /// </summary>
            [XmlAttribute("valueinit")]
            public string ValueInit { get; set; }
        }

        /// <summary>
        /// A solution: &lt;solution id profile multimain&gt; with its connexions, folders and ODBC source.
        /// </summary>
        public class Solution
        {
            /// <summary>
            /// Name of the solution.
            /// </summary>
            [XmlAttribute("id")]
            public string Id { get; set; }

            /// <summary>
            /// Print profile of the solution.
            /// </summary>
            [XmlAttribute("profile")]
            public string Profile { get; set; }

            /// <summary>
            /// "1" when the solution has several main runtimes.
            /// </summary>
            [XmlAttribute("multimain")]
            public string Multimain { get; set; }

            /// <summary>
            /// Connexions to the runtimes.
            /// </summary>
            [XmlArray("connexions"), XmlArrayItem("connexion")]
            public List<Connexion> Connexions { get; set; }

            /// <summary>
            /// Folders of the solution.
            /// </summary>
            [XmlArray("dossiers"), XmlArrayItem("dossier")]
            public List<Dossier> Dossiers { get; set; }

            /// <summary>
            /// ODBC source of the database.
            /// </summary>
            [XmlElement("odbc")]
            public Odbc Odbc { get; set; }
        }

        /// <summary>
        /// A connexion to a runtime: &lt;connexion id type user pass&gt;&lt;host id/&gt;&lt;port id/&gt;&lt;/connexion&gt;.
        /// </summary>
        public class Connexion
        {
            /// <summary>
            /// Name of the runtime.
            /// </summary>
            [XmlAttribute("id")]
            public string Id { get; set; }

            /// <summary>
            /// Type of the runtime (MAIN...).
            /// </summary>
            [XmlAttribute("type")]
            public string Type { get; set; }

            /// <summary>
            /// Account used to connect.
            /// </summary>
            [XmlAttribute("user")]
            public string User { get; set; }

            /// <summary>
            /// Password of the account.
            /// </summary>
            [XmlAttribute("pass")]
            public string Pass { get; set; }

            /// <summary>
            /// Host of the runtime.
            /// </summary>
            [XmlElement("host")]
            public Host Host { get; set; }

            /// <summary>
            /// Port of the runtime.
            /// </summary>
            [XmlElement("port")]
            public Port Port { get; set; }
        }

        /// <summary>
        /// A host: &lt;host id=""/&gt;.
        /// </summary>
        public class Host
        {
            /// <summary>
            /// Name of the host.
            /// </summary>
            [XmlAttribute("id")]
            public string Id { get; set; }
        }

        /// <summary>
        /// A port: &lt;port id=""/&gt;.
        /// </summary>
        public class Port
        {
            /// <summary>
            /// Number of the port.
            /// </summary>
            [XmlAttribute("id")]
            public string Id { get; set; }
        }

        /// <summary>
        /// A folder: &lt;dossier id=""/&gt;.
        /// </summary>
        public class Dossier
        {
            /// <summary>
            /// Name of the folder.
            /// </summary>
            [XmlAttribute("id")]
            public string Id { get; set; }
        }

        /// <summary>
        /// ODBC source of a solution's database: &lt;odbc id db port portpublic host hostnamepublic base instance driver .../&gt;.
        /// </summary>
        public class Odbc
        {
            /// <summary>
            /// Name of the data source.
            /// </summary>
            [XmlAttribute("id")]
            public string Id { get; set; }

            /// <summary>
            /// Kind of database.
            /// </summary>
            [XmlAttribute("db")]
            public int Db { get; set; }

            /// <summary>
            /// Port of the database server.
            /// </summary>
            [XmlAttribute("port")]
            public string Port { get; set; }

            /// <summary>
            /// Port of the database server seen from outside.
            /// </summary>
            [XmlAttribute("portpublic")]
            public string PortPublic { get; set; }

            /// <summary>
            /// Database server.
            /// </summary>
            [XmlAttribute("host")]
            public string Host { get; set; }

            /// <summary>
            /// Database server seen from outside.
            /// </summary>
            [XmlAttribute("hostnamepublic")]
            public string HostnamePublic { get; set; }

            /// <summary>
            /// Name of the database.
            /// </summary>
            [XmlAttribute("base")]
            public string Base { get; set; }

            /// <summary>
            /// Instance of the database server.
            /// </summary>
            [XmlAttribute("instance")]
            public string Instance { get; set; }

            /// <summary>
            /// ODBC driver.
            /// </summary>
            [XmlAttribute("driver")]
            public string Driver { get; set; }

            /// <summary>
            /// Encryption of the connection.
            /// </summary>
            [XmlAttribute("odbcencrypt")]
            public string OdbcEncrypt { get; set; }

            /// <summary>
            /// Whether the server certificate is trusted without check.
            /// </summary>
            [XmlAttribute("trustservercertificate")]
            public string TrustServerCertificate { get; set; }
        }
    }

    /// <summary>
    /// A request or reply of the web administration: &lt;request|reply id status startdatetime elapsedtime&gt;&lt;data/&gt;.
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// New request or reply with an empty content.
        /// </summary>
        public Reply()
        {
            Data = new X3WebadminXml.Data();
        }

        /// <summary>
        /// Action of the request.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Status ("ok"...).
        /// </summary>
        [XmlAttribute("status")]
        public string Status { get; set; }

        /// <summary>
        /// Start time, as written by SetStartDateTime.
        /// </summary>
        [XmlAttribute("startdatetime")]
        public string StartDateTime { get; set; }

        /// <summary>
        /// Duration of the action.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ElapsedTime { get; set; }

        /// <summary>
        /// Duration of the action as text (XML form of ElapsedTime).
        /// </summary>
        [XmlAttribute("elapsedtime")]
        public string ElapsedTimeText
        {
            get { return ElapsedTime.ToString(); }
            set { ElapsedTime = TimeSpan.Parse(value); }
        }

        /// <summary>
        /// Content of the request or reply.
        /// </summary>
        [XmlElement("data")]
        public X3WebadminXml.Data Data { get; set; }

        /// <summary>
        /// Sets the start time.
        /// </summary>
        public void SetStartDateTime(DateTime pStart)
        {
            StartDateTime = pStart.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }
}
