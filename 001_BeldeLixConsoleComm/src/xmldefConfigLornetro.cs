using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace BeldeLix.Console.Comm
{
    //Contient les classes permettants de mapper le fichier xml ...Server\Config\lornetro.xml

    public class AdxEditionServerConfigXml
    {
        //Attributes and Sub-Elements for Element <AdxSrvImp>
        public class AdxSrvImp
        {
            // Sub-Element <config>
            [XmlElement("config")]
            public List<Config> Config 
            { get; set; }

            public string GetPrefixName(string profileId, string defaultValue)
            {
                string PrefixName = Config.FindLast(p => p.Id == profileId)?.General?.PrefixName;
                if (string.IsNullOrEmpty(PrefixName))
                {
                    PrefixName = Config.FindLast(p => p.Id == "DEFAULT")?.General?.PrefixName;
                    if (string.IsNullOrEmpty(PrefixName)) PrefixName = defaultValue;
                }
                return PrefixName;
            }

            public string GetUser(string profileId)
            {
                var config = Config.FindLast(p => p.Id == profileId);
                if (config?.General == null) return null;
                else
                {
                    return config.General.User;
                }
            }

            public string GetPort(string profileId)
            {
                var config = Config.FindLast(p => p.Id == profileId);
                if (config?.General == null) return null;
                else
                {
                    return config.General.Port;
                }
            }

            public string GetDescription(string profileId)
            {

                return $"Sage X3 PrintServer {profileId} listener - Port {GetPort(profileId)}";
             }
        }
        //Attributes and Sub-Elements for Element <Config>
        public class Config
        {
            // Attribute cap
            [XmlAttribute("cap")]
            public string Cap 
	        { get; set; }

            public Config Clone(string newProfileId, int port)
            {
                Config configclone = new Config();
                configclone.Cap = string.Format("Sage X3 PrintServer {0} listener - Port {1}",newProfileId, port);
                configclone.General = new General();
                configclone.General.AdxSolPrf = newProfileId;
                configclone.Id = newProfileId;
                configclone.General.OdbcUserDSN = this.General.OdbcUserDSN;
                configclone.General.CleanTempDir = this.General.CleanTempDir;
                configclone.General.ForceFieldFont = this.General.ForceFieldFont;
                configclone.General.FieldFont = this.General.FieldFont;
                configclone.General.Hostname = this.General.Hostname;
                configclone.General.InstallPath = this.General.InstallPath;
                configclone.General.Lang = this.General.Lang;
                configclone.General.Log = this.General.Log;
                configclone.General.Port = port.ToString();
                configclone.General.PrefixName = this.General.PrefixName;
                configclone.General.Pwd = this.General.Pwd;
                configclone.General.Restartrpts = this.General.Restartrpts;
                configclone.General.SafeMode = this.General.SafeMode;
                configclone.General.User = this.General.User;
                
                configclone.Jobs = new Jobs();
                configclone.Jobs.Max = this.Jobs.Max;
                configclone.Jobs.Purgetime = this.Jobs.Purgetime;
                configclone.Jobs.Vpalloc = this.Jobs.Vpalloc;
                configclone.Jobs.SuccessfulJobsStatusRetention = this.Jobs.SuccessfulJobsStatusRetention;
                configclone.Jobs.FailedJobsStatusRetention = this.Jobs.FailedJobsStatusRetention;
                
                configclone.Log = new Log();
                configclone.Log.Number = this.Log.Number;
                configclone.Log.Size = this.Log.Size;
                
                configclone.Processes = new Processes();
                configclone.Processes.Killtime = this.Processes.Killtime;
                configclone.Processes.Max = this.Processes.Max;
                configclone.Processes.Maxjobsbyprocess = this.Processes.Maxjobsbyprocess;
                configclone.Processes.Min = this.Processes.Min;

                return configclone;
            }
            
            // Sub-Element <general>
            [XmlElement("general")]
            public General General 
            { get;  set; }

            // Attribute id
            [XmlAttribute("id")]
            public string Id 
	        { get; set; }
            
            // Sub-Element <jobs>
            [XmlElement("jobs")]
            public Jobs Jobs 
            { get;  set; }

            // Sub-Element <log>
            [XmlElement("log")]
            public Log Log 
            { get;  set; }

            // Sub-Element <processes>
            [XmlElement("processes")]
            public Processes Processes 
            { get;  set; }
        }

        //Attributes and Sub-Elements for Element <general>
        public class General
        {
            // Attribute AdxSolPrf
            [XmlAttribute("AdxSolPrf")]
            public string AdxSolPrf 
	        { get; set; }
            
            // Attribute lang
            [XmlAttribute("lang")]
            public string Lang 
	        { get; set; }
            
            // Attribute log
            [XmlAttribute("log")]
            public int Log 
	        { get; set; }
            
            // Attribute port
            [XmlAttribute("port")]
            public string Port 
	        { get; set; }
            
            // Attribute restartrpts
            [XmlAttribute("restartrpts")]
            public int Restartrpts 
	        { get; set; }

            // Attribute OdbcUserDSN
            [XmlAttribute("OdbcUserDSN")]
            public int OdbcUserDSN 
	        { get; set; }
            
            // Attribute ForceFieldFont
            [XmlAttribute("ForceFieldFont")]
            public int ForceFieldFont 
	        { get; set; }
            
            // Attribute FieldFont
            [XmlAttribute("FieldFont")]
            public string FieldFont 
	        { get; set; }        
            
            // Attribute CleanTempDir
            [XmlAttribute("CleanTempDir")]
            public int CleanTempDir 
	        { get; set; }

            // Attribute SafeMode
            [XmlAttribute("SafeMode")]
            public int SafeMode 
	        { get; set; }
           
            // Attribute prefixname
            [XmlAttribute("prefixname")]
            public string PrefixName 
	        { get; set; }
            
            // Attribute user
            [XmlAttribute("user")]
            public string User 
	        { get; set; }
            
            // Attribute pwd
            [XmlAttribute("pwd")]
            public string Pwd 
	        { get; set; }
            
            // Attribute hostname
            [XmlAttribute("hostname")]
            public string Hostname 
	        { get; set; }
            
            // Attribute installPath
            [XmlAttribute("installPath")]
            public string InstallPath 
	        { get; set; }
        }
        //Attributes and Sub-Elements for Element <jobs>
        public class Jobs
        {
            // Attribute max
            [XmlAttribute("max")]
            public int Max 
	        { get; set; }
            
            // Attribute purgetime
            [XmlAttribute("purgetime")]
            public int Purgetime 
	        { get; set; }

            // Attribute SuccessfulJobsStatusRetention
            [XmlAttribute("SuccessfulJobsStatusRetention")]
            public int SuccessfulJobsStatusRetention 
	        { get; set; }
            
            // Attribute vpalloc
            [XmlAttribute("vpalloc")]
            public int Vpalloc 
	        { get; set; }

            [XmlAttribute("FailedJobsStatusRetention")]
            public int FailedJobsStatusRetention { get; set; } = 15;
        }

        //Attributes and Sub-Elements for Element <log>
        public class Log
        {
            // Attribute number
            [XmlAttribute("number")]
            public int Number 
	        { get; set; }
            
            // Attribute size
            [XmlAttribute("size")]
            public int Size 
	        { get; set; }
        }

        //Attributes and Sub-Elements for Element <processes>
        public class Processes
        {
            // Attribute killtime
            [XmlAttribute("killtime")]
            public int Killtime 
	        { get; set; }
            
            // Attribute max
            [XmlAttribute("max")]
            public int Max 
	        { get; set; }
            
            // Attribute min
            [XmlAttribute("min")]
            public int Min 
	        { get; set; }
            
            // Attribute maxjobsbyprocess
            [XmlAttribute("maxjobsbyprocess")]
            public int Maxjobsbyprocess 
	        { get; set; }
        }

        public class RootObject
        {
           
            public AdxSrvImp AdxSrvImp { get; set; } = new AdxSrvImp();
        }

    }



    public class AdxEditionServerSolutionsXml
    {

        public class RootObject
        {
            //All available applications on server
            //Lornetro element
            [XmlElement("lornetro")]
            public Lornetro Lornetro
            { get; set; } = new Lornetro();
        }

        [XmlType("lornetro")]
        public class Lornetro
        {
            //"profile" element
            // Sous-element <profile>
            [XmlElement("profile")]
            public List<Profile> Profile
            { get; set; } = new List<Profile>();
        }

        public class Profile
        {
            // Attribut id du profil
            [XmlAttribute("id")]
            public string Id
            { get; set; }

            //Group of solutions
            // Sous-element <grpsols>
            [XmlElement("grpsols")]
            public Grpsols Grpsols
            { get; set; } = new Grpsols();

            // Clone Profile
            public Profile Clone(string newProfileId)
            {
                Profile profileClone = new Profile();
                profileClone.Id = newProfileId;
                profileClone.Grpsols = Grpsols;
                return profileClone;
            }
        }

        public class Grpsols
        {
            // Un profil peut contenir plusieurs solution
            [XmlElement("sol")]
            public List<Sol> Sol
            { get; set; } = new List<Sol>();
        }

        public class Sol
        {
            //"Id" attribute
            //Solution id attribut
            [XmlAttribute("id")]
            public string Id
            { get; set; }

            //CAP attribut
            [XmlAttribute("cap")]
            public string Cap
            { get; set; }

            //grpapps element
            // Sub-Element <grpapps>
            [XmlElement("grpapps")]
            public Grpapps Grpapps
            { get; set; } = new Grpapps();
            //adxcnx element
            // Sub-Element <adxcnx>
            [XmlElement("adxcnx")]
            public Adxcnx Adxcnx
            { get; set; }
            //multimain
            [XmlAttribute("multimain")]
            public string Multimain
            { get; set; }
            //odbc element
            [XmlElement("odbc")]
            public Odbc Odbc
            { get; set; }

        }

        public class Grpapps : IEquatable<Grpapps>
        {
            //Sub-Element <app>
            [XmlElement("app")]
            public List<App> App
            { get; set; } = new List<App>();

            public bool Equals(Grpapps other)
            {
                if (other == null) return false;

                // Vérifier si les deux objets pointent vers la même référence en mémoire
                if (ReferenceEquals(this, other)) return true;

                // Comparaison détaillée des propriétés
                if (this.App == null && other.App == null) return true; // Deux listes null sont considérées comme égales
                if (this.App == null || other.App == null) return false; // Une liste null est différente d'une liste non-null

                // Vérification de l'égalité de chaque élément de la liste
                if (this.App.Count != other.App.Count) return false;

                for (int i = 0; i < this.App.Count; i++)
                {
                    if (!this.App[i].Equals(other.App[i])) return false; // Vérifie l'égalité des objets App
                }

                return true; // Si all les propriétés sont égales, retourner true
            }
        }

        public class App : IEquatable<App>
        {
            //Attribut id
            [XmlAttribute("id")]
            public string Id
            { get; set; }
            //Attribut folder
            [XmlAttribute("folder")]
            public string Folder
            { get; set; }
            //Attribut host
            [XmlAttribute("host")]
            public string Host
            { get; set; }
            //Attribut port
            [XmlAttribute("port")]
            public string Port
            { get; set; }
            //Attribut type
            [XmlAttribute("type")]
            public string Type
            { get; set; }

            public bool Equals(App otherApp)
            {
                if (otherApp == null) return false;

                if ((otherApp.Id == this.Id)
                    && ((otherApp.Folder != null && otherApp.Folder.Equals(this.Folder, StringComparison.InvariantCultureIgnoreCase)) || (string.IsNullOrEmpty(otherApp.Folder) && string.IsNullOrEmpty(this.Folder)))
                    && (otherApp.Host != null && otherApp.Host.Equals(this.Host, StringComparison.InvariantCultureIgnoreCase) 
                    && otherApp.Port != null && otherApp.Port.Equals(this.Port, StringComparison.InvariantCultureIgnoreCase)))
                return true;

                return false;
            }

        }

        public class Adxcnx
        {
            //Attribut host
            [XmlAttribute("host")]
            public string Host
            { get; set; }
            //Attribut port
            [XmlAttribute("port")]
            public string Port
            { get; set; }
            //Attribut psswd
            [XmlAttribute("psswd")]
            public string Psswd
            { get; set; }
            // Attribut usr
            [XmlAttribute("usr")]
            public string Usr
            { get; set; }
        }


        public class Odbc
        {
            //Attribut base
            [XmlAttribute("base")]
            public string Base
            { get; set; }
            //Attribut db
            [XmlAttribute("db")]
            public int Db
            { get; set; }
            //Attribut nom du driver
            [XmlAttribute("driver")]
            public string Driver
            { get; set; }
            //Attribut odbcencrypt
            [XmlAttribute("odbcencrypt")]
            public string OdbcEncrypt
            { get; set; }
            //Attribut trustservercertificate
            [XmlAttribute("trustservercertificate")]
            public string TrustServerCertificate
            { get; set; }

            //Attribut host
            [XmlAttribute("host")]
            public string Host
            { get; set; }
            //Attribut hostnamepublic
            [XmlAttribute("hostnamepublic")]
            public string Hostnamepublic
            { get; set; }
            //Attribut id
            [XmlAttribute("id")]
            public string Id
            { get; set; }
            //Attribut instance
            [XmlAttribute("instance")]
            public string Instance
            { get; set; }
            //Attribut port
            [XmlAttribute("port")]
            public string Port
            { get; set; }
            //Attribut portpublic
            [XmlAttribute("portpublic")]
            public string PortPublic
            { get; set; }
            //Attribut internalhost
            [XmlAttribute("internalhost")]
            public string Internalhost
            { get; set; }
        }

    }

    //Defines constants for the class Comm
    public static class CommCST
    {
        //Chaîne constante de préfixe pour des erreurs COM
        public static readonly string CST_ERR_MESSAGE_PREFIX = "ERR_";
        public static readonly string ERR_COMM_FAILURE = "ERR_COMM_FAILURE";

        //Constante permettant d'identifier la variable d'environnement permettant d'obtenir la liste des
        //dossiers contenant les DLL Lornetro
        public static readonly string CST_ADXDIR = "ADXDIR";

        //Constante de Protocole de communication avec le serveur Lornetro
        public static readonly string CST_DEFAULT_COMM_PROTOCOL = com.lornetro.x3.comm.util.CCommConfig.PROTOCOL_CURENT_VERSION;

        //Taille des tableaux fixes
        public static readonly int SizeData = 1100;
        public static readonly int SizeIndex = 500;

        //Constantes de Timeout
        public static readonly int CST_DEFAULT_COMM_TIMEOUT =  BeldeLix.Console.Resources.Configuration.Config.DEFAULT_COMM_TIMEOUT;

        //Constantes de Timeout long
        public static readonly int CST_DEFAULT_COMM_LONG_TIMEOUT = BeldeLix.Console.Resources.Configuration.Config.DEFAULT_COMM_LONG_TIMEOUT ;

        //Constantes du mode Traces
        public static readonly bool CST_DEFAULT_COMM_TRACES_STATES = false;
        public static readonly string CST_DEFAULT_COMM_TRACES_HOST = "localhost";
        public static readonly int CST_DEFAULT_COMM_TRACES_PORT = 1515;
        public static readonly int CST_DEFAULT_COMM_TRACES_LEVEL = 9;


        //Constantes De Serveur de la Console pour obtenir le port et/ou l'utilisateur affecté par défaut à une solution
        public static readonly string CST_MODULE_ADXD_PORT = "config.{0}.adxd.port";
        public static readonly string CST_MODULE_ADXD_USER = "config.{0}.adxd.user";
        public static readonly string CST_MODULE_DEFAULT_ADXD_PORT = "config.adxd.port";
        public static readonly string CST_MODULE_DEFAULT_ADXD_USER = "config.adxd.user";

        //Constante correspondant à la valeur par défaut d'un port de serveur Lornetro
        public static readonly string CST_DEFAULT_ADXD_PORT = "1895";
        public static readonly string CST_OTHER_DEFAULT_ADXD_PORT = "20100";
        //Constante correspondant à la valeur par défaut d'un utilisateur Lornetro
        public static readonly string CST_DEFAULT_ADXD_USER = "Administrator";
        
    }

}
