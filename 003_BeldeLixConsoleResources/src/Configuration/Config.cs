/*
 * Builds and caches named configurations, each a flat table mapping dotted keys to string values,
 * merged from up to four XML files. It also sets up the process-wide trace, text helper and
 * platform values those configurations rely on. A static initializer parses command-line switches,
 * picks the path separator and line break, resolves the home and config directories and installs a
 * console trace before any configuration exists. GetConfig lowercases the name, always builds the
 * default configuration before any other and caches one instance per name. The constructor seeds a
 * first-run file if needed, loads files so later ones override earlier keys, fills defaults, then
 * attaches traces and, for the default configuration only, replaces the global trace and text
 * helper that the other configurations read. SaveConfig writes a configuration's own keys back as
 * nested XML elements, and Exit ends the process with a code and message.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using log4net;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;
using BeldeLix.Console.Traces;
using BeldeLix.Console.Resources.Texts;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;
using System.Linq;

namespace BeldeLix.Console.Resources.Configuration
{
    /// <summary>
    /// Gestion de la configuration.
    /// </summary>
    public class Config : IDisposable
    {
        /// <summary>
        /// Lowercased name of this configuration, as GetConfig passes it; it fills the {0}
        /// placeholder in GetModuleParameter and names both the module's XML file and the element
        /// under the root that SaveConfig writes.
        /// </summary>
        public readonly string CONFIGNAME;
        /// <summary>
        /// One generator shared by every caller in the process, created once during static
        /// initialization of the type.
        /// </summary>
        public static readonly Random RANDOM_GENERATOR = new Random();
        /// <summary>
        /// Written as the short timeout in a first-run seed file and used as the fallback for the
        /// short timeout key when no loaded file sets one.
        /// </summary>
        public readonly static int DEFAULT_COMM_TIMEOUT = 300000;
        /// <summary>
        /// Written as the long timeout in a first-run seed file; the fallback stored for the long
        /// timeout key repeats the same number as a literal.
        /// </summary>
        public readonly static int DEFAULT_COMM_LONG_TIMEOUT = 14400000;

        //Configuration
        public readonly Config CONFIG;

        /// <summary>
        /// User home directory, resolved by InitConfig from an environment variable; it is only set
        /// while still empty, so a second run of InitConfig keeps the first value.
        /// </summary>
        public static string HOME;
        /// <summary>
        /// Per-user directory holding the writable config files; a /confighome switch naming an
        /// existing directory takes priority over the default built under HOME, and the constructor
        /// reruns InitConfig while this is empty.
        /// </summary>
        public static string CONFIGHOME;
        /// <summary>
        /// Directory of the executing assembly, where the shipped default files are looked up.
        /// </summary>
        public static string DEFAULTCONFIGHOME;
        /// <summary>
        /// Global file in CONFIGHOME; it is also the file a first-run seed is written to.
        /// </summary>
        static string GLOBALCONFIGFILE;
        /// <summary>
        /// Shipped global file beside the assembly, loaded first so every other file can override
        /// its keys.
        /// </summary>
        static string DEFAULTGLOBALCONFIGFILE;

        /// <summary>
        /// Guards only the lazy creation of pwdDict in GetDicoPassword.
        /// </summary>
        private static readonly object lockDict= new object();

        /// <summary>
        /// Full path of this configuration's writable file under CONFIGHOME; SaveConfig overwrites
        /// this file.
        /// </summary>
        public readonly string CONFIGFILE;
        /// <summary>
        /// Shipped copy of this configuration's file beside the assembly, loaded just before
        /// CONFIGFILE so the user copy wins.
        /// </summary>
        private readonly string DefaultConfigFile;
        /// <summary>
        /// Bare file name: the fixed default name for the default configuration, otherwise the
        /// configuration name plus ".xml".
        /// </summary>
        public readonly string CONFIGFILENAME;

        // local platform
        public static string LocalPlatform;
        /// <summary>
        /// "x86" or "x64", chosen by InitConfig from the pointer size of the running process.
        /// </summary>
        public static string LocalPlatformType;
        /// <summary>
        /// Separator used to build every path in this class by string concatenation, chosen from
        /// the OS platform in InitConfig.
        /// </summary>
        public static string LocalPlatformSep;
        /// <summary>
        /// CrLf on Windows and Lf on Unix; Exit uses it to put the caller's message on its own line
        /// after the error text.
        /// </summary>
        public static string LocalPlatformBr;
        public const string CrLf = "\r\n";
        public const string Lf = "\n";

        /// <summary>
        /// Turned on by /local or -local on the command line.
        /// </summary>
        public static bool LocalMode { get; set; } = false;
        /// <summary>
        /// Turned on by /restricted or -restricted on the command line.
        /// </summary>
        public static bool RestrictedMode { get; set; } = false;

        /// <summary>
        /// Turned on by /quiet or -quiet; when set, InitConfig prints no station details to the
        /// console.
        /// </summary>
        public static bool QUIET { get; set; } = false;

        /// <summary>
        /// Turned on by /release or -release on the command line.
        /// </summary>
        public static bool RELEASE { get; set; } = false;

        /// <summary>
        /// Turned on by /debug, -debug or -d, or by any configuration whose debug key reads true,
        /// on or 1; because it is static, once one configuration turns it on every configuration
        /// built later also runs in debug.
        /// </summary>
        public static bool GDEBUG { get; set; } = false;

        // default global trace type
        public static string DEFAULTGLOBALTRACETYPE { get; set; } = "file";
        /// <summary>
        /// This and the two members below are filled by SetGlobalTrace only when the global trace
        /// is a file trace, and otherwise stay null; in debug mode they are copied into each
        /// configuration's keys.
        /// </summary>
        public static string DEFAULTGLOBALTRACEDIRECTORY { get; private set; }
        public static string DEFAULTGLOBALTRACEFILENAME { get; private set; }

        public static string DEFAULTGLOBALTRACEFILE { get; private set; }

        public static string NewTraceFilename
        {
            get;set;
        }

        /// <summary>
        /// Trace of this configuration as built by ResourceHelper, or the global trace if building
        /// it throws; GLOBALTRACE starts as the console trace from InitConfig and is replaced by
        /// the default configuration's own trace.
        /// </summary>
        public readonly ITrace MODULETRACE; //Trace Module

        //Gestion des erreurs
        public static ITrace GLOBALTRACE { get; private set; } //Trace del'application
        /// <summary>
        /// Set only while the default configuration is being constructed; non-default
        /// configurations read their language from it, so it must exist before they are built.
        /// </summary>
        public static IText GLOBALTEXTHELPER { get; private set; }

        /// <summary>
        /// Serializes lookup and creation in GetConfig so that each name gets exactly one cached
        /// instance.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Class logger; InitConfig configures log4net from log4net.xml and keeps watching that
        /// file.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cache of every configuration built so far, keyed by lowercased name.
        /// </summary>
        private static Hashtable tblConfig = new Hashtable();

        // list des mots de pass pour eviter de les saisir plusieurs fois
        static Dictionary<string, string> pwdDict;

        /// <summary>
        /// Retourne le dictionnaire de mot de passe 
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDicoPassword()
        {
            // The lock covers only the creation of the dictionary; every caller receives the same
            // instance and uses it outside the lock.
            lock (lockDict)
            {
                if (pwdDict == null)
                {
                    pwdDict = new Dictionary<string, string>();
                }
                return pwdDict;
            }
        }

        /// <summary>
        /// This configuration's dotted keys and string values, kept in key order, which is the
        /// order Getkeys, DumpConfig and SaveConfig see.
        /// </summary>
        SortedList tblParams;
        /// <summary>
        /// Language of the global text helper, cached by SetGlobalTextHelper when the helper is
        /// installed.
        /// </summary>
        private static string _language = null;

        /// <summary>
        /// Fixe un répertoire dans la config à partir du répertoire passé en paramètre
        /// et de la valeur par défault si inexistante ou inexistant
        /// </summary>
        /// <param name="pstrDirParameter">paramètre de configuration repertoire</param>
        /// <param name=" pstrDefaultParameter"> paramètre de configuration de la valeur par défaut</param>
        private void AddDirInConfigIfExistWithDefault(string pstrDirParameter, string pstrDefaultParameter)
        {
            // la valeur de trace n'existe pas on la crée
            if (!ContainsKey(GetModuleParameter(pstrDirParameter)))
            {
                // A missing key gets the default path without any check that the directory exists
                // on disk.
                AddValue(GetModuleParameter(pstrDirParameter), pstrDefaultParameter);
            }
            else
            {
                // il y a une valeur on la contrôle
                string temppGet = GetValue(GetModuleParameter(pstrDirParameter));
                // A stored path that is not an existing directory is replaced by the default, for
                // example a trace directory that was deleted after the file was saved; a directory
                // that does exist is kept as loaded.
                if (!System.IO.Directory.Exists(temppGet))
                {
                    log.Debug("Directory " + temppGet + " from parameter " + pstrDirParameter + " in config " + CONFIGNAME + " does not exists !  Using default value " + pstrDefaultParameter + ". ");
                    AddValue(GetModuleParameter(pstrDirParameter), pstrDefaultParameter);
                }
            }
        }
        /// <summary>
        /// Constructeur.
        /// La classe est composee d'une table des parametres
        /// </summary>
        /// <param name="configName">le nom de la configuration</param>
        private Config(String configName)
        {
            //Pas de config
            if (string.IsNullOrEmpty(CONFIGHOME))
            {
                // The static initializer normally sets CONFIGHOME already; rerunning InitConfig
                // while it is empty re-resolves the platform values, the directories and the
                // console global trace before any path below is built from them.
                InitConfig();
            }
            log.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[pstrNameConfig=\"" + configName + "\"]");
            tblParams = new SortedList();
            CONFIG = this;

            // Must be set before the first GetModuleParameter call below, because that call
            // formats its pattern with this name.
            CONFIGNAME = configName;

            //======================================================================
            // Variables globales a mettre dans l'environnement
            // pour etreutilisees presque partout
            //======================================================================
            //Nom de la plateforme
            if (GDEBUG)
            {
                // In debug mode the platform facts are copied into the table so that DumpConfig
                // lists them with the loaded keys.
                AddValue(ConfigCST.CST_PLATFORM_KEY, LocalPlatform);
                AddValue(ConfigCST.CST_PLATFORMSEP_KEY, LocalPlatformSep);
                AddValue(ConfigCST.CST_HOME_KEY, HOME);
                AddValue(ConfigCST.CST_GDEBUG_KEY, GDEBUG.ToString());
            }
            //======================================================================
            //Nom des fichiers de config
            //======================================================================
            if (ConfigCST.CST_DEFAULT_CONFIG.Equals(CONFIGNAME))
            {
                // The default configuration's file name is the same fixed name used for
                // GLOBALCONFIGFILE and DEFAULTGLOBALCONFIGFILE, so for that configuration
                // CONFIGFILE and DefaultConfigFile point at those same two files.
                CONFIGFILENAME = ConfigCST.CST_DEFAULT_CONFIG_FILENAME;
            }
            else
            {
                // For example the name "prompt" gives "prompt.xml".
                CONFIGFILENAME = CONFIGNAME + ".xml";
            }
            if (log.IsInfoEnabled)
            {
                log.Info("Fixing config file name for "+ CONFIGNAME+" : " + CONFIGFILENAME);
            }
            // Fichier de configuration
            CONFIGFILE = CONFIGHOME + LocalPlatformSep + CONFIGFILENAME;
            // Both paths are simple concatenations: the user copy under CONFIGHOME and the shipped
            // copy under the assembly directory.
            DefaultConfigFile = DEFAULTCONFIGHOME + LocalPlatformSep + CONFIGFILENAME;

            // Must run before the loads below: on a first run with none of the four files present
            // it writes the seed file that the GLOBALCONFIGFILE load then reads.
            _initConfigFile();

            // These path keys are recorded before loading, so a loaded file that uses the same
            // keys replaces them.
            AddValue(ConfigCST.CST_CONFIG_HOME_KEY, CONFIGHOME);
            AddValue(ConfigCST.CST_DEFAULT_CONFIG_HOME_KEY, DEFAULTCONFIGHOME);
            AddValue(GetModuleParameter(ConfigCST.CST_MODULE_CONFIG_FILE_KEY), CONFIGFILE);
            AddValue(GetModuleParameter(ConfigCST.CST_MODULE_DEFAULT_CONFIGFILE_KEY), DefaultConfigFile);
            AddValue(GetModuleParameter(ConfigCST.CST_MODULE_CONFIG_FILENAME_KEY), CONFIGFILENAME);
            AddValue(GetModuleParameter(ConfigCST.CST_MODULE_DEFAULT_CONFIG_FILENAME_KEY), ConfigCST.CST_DEFAULT_CONFIG_FILENAME);


            //======================================================================
            // Chargement de la configuration depuis le fichier
            //======================================================================
            //chargement du fichier de config GLOBAL DEFAULT
            LoadConfigFile(DEFAULTGLOBALCONFIGFILE, true);
            //chargement du fichier de config GLOBAL 
            LoadConfigFile(GLOBALCONFIGFILE, true);

            //Chargement du fichier de config par Defaut du config
            LoadConfigFile(DefaultConfigFile, true);
            // Every load appends and overrides, so precedence runs from lowest to highest: shipped
            // global, user global, shipped module file, user module file. A missing or unreadable
            // file is only logged because bAppend is true, and for the default configuration the
            // last two loads repeat the first two files.
            LoadConfigFile(CONFIGFILE, true);


            //======================================================================
            // Chargement des traces et des messages
            //=====================================================================
            // Ajoute si ils ne sont pas trouve
            //======================================================================
            if (ConfigCST.CST_DEFAULT_CONFIG.Equals(CONFIGNAME)) //global configuration
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("Configuring global config ...");
                }
                // The temp directory falls back to a folder under CONFIGHOME when it is unset or
                // when it is not an existing directory.
                AddDirInConfigIfExistWithDefault(ConfigCST.CST_MODULE_TEMP_DIRECTORY_KEY, CONFIGHOME + LocalPlatformSep + ConfigCST.CST_DEFAULT_TEMP_DIRECTORY);
                //recup des param de trace
                AddDirInConfigIfExistWithDefault(ConfigCST.CST_MODULE_TRACE_DIRECTORY_KEY, CONFIGHOME + LocalPlatformSep + ConfigCST.CST_DEFAULT_TRACE_DIRECTORY);

                //si le type de trace n'est pas defini on défini une trace file
                if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_TRACE_TYPE_KEY)))
                {
                    // The trace type and the trace file name are only defaulted, never overridden,
                    // so a value set in any loaded file wins.
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_TRACE_TYPE_KEY), ConfigCST.CST_DEFAULT_TRACE_TYPE);
                }
                // le fichier de trace n'est pas renseigné on l'ajoute
                if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_TRACE_FILENAME_KEY)))
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_TRACE_FILENAME_KEY), ConfigCST.CST_DEFAULT_TRACE_FILENAME);
                }

                //config LANG
                string DEFAULT_RESOURCES_DIRECTORY = DEFAULTCONFIGHOME + LocalPlatformSep + ConfigCST.CST_DEFAULT_RESOURCES_DIRECTORY;
                // Both resource directories default to folders under the assembly directory rather
                // than CONFIGHOME, and the language directory default sits inside the resources
                // default.
                AddDirInConfigIfExistWithDefault(ConfigCST.CST_MODULE_RESOURCES_DIRECTORY_KEY, DEFAULT_RESOURCES_DIRECTORY);
                AddDirInConfigIfExistWithDefault(ConfigCST.CST_MODULE_RESOURCES_LANG_DIRECTORY_KEY, DEFAULT_RESOURCES_DIRECTORY + LocalPlatformSep + ConfigCST.CST_DEFAULT_LANG_DIRECTORY);
                // The language resource type is always set to "xmlfile", whatever the loaded files
                // contain.
                AddValue(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_TYPE_KEY), "xmlfile");

                // adxadmin values
                _initAdxAdminValues();

                // fixe le fichier config par défaut pour l'ouverture de fichier exe
                if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_EDITOR_FILE_KEY)))
                {
                    // An empty editor value is stored so that later lookups always find the key.
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_EDITOR_FILE_KEY), "");
                }
            }
            else
            {
                //note: pas besoin de creer la config
                //la configuration globale a été creee juste au dessus et la nouvelle config est chargee et mise a jour depuis le fichier
                // il faut juste modifier la lang pour la nouvelle config
                if (log.IsInfoEnabled)
                {
                    log.Info("Fixing parameter lang for config " + CONFIGNAME + " from global config");
                }
                // A non-default configuration always takes the global text helper's language,
                // overriding any language in its own file; this needs GLOBALTEXTHELPER to exist,
                // which GetConfig ensures by building the default configuration first.
                AddValue(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY), GLOBALTEXTHELPER.GetLang());
            }

            //Si la trace de la config ne peut etre obtenue on prend la trace globale
            if (log.IsInfoEnabled)
            {
                log.Info("Configuring trace for config ...");
            }
            try
            {
                // ResourceHelper receives this instance with its trace keys already filled above;
                // any exception it throws falls back to the global trace instead of failing the
                // constructor.
                MODULETRACE = ResourceHelper.GetModuleTrace(this);
            }
            catch (Exception tempE)
            {
                log.Error("Could not get trace for config \"" + configName + "\"", tempE);
                GLOBALTRACE.Info("Using global trace for config \"" + configName + "\"");
                MODULETRACE = GLOBALTRACE;
            }

            //pour la config globale on fixe la trace globale
            if (ConfigCST.CST_DEFAULT_CONFIG.Equals(CONFIGNAME))
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("Fixing global trace ...");
                }
                // The default configuration's trace replaces the console trace from InitConfig as
                // the trace for the whole process, and its file location is recorded.
                SetGlobalTrace(MODULETRACE);
                //quand on demande le debug on specifie le niveau de la trace au plus fin possible
                if (GDEBUG)
                {
                    log.Info("Debug mode on, fixing trace level ...");
                    MODULETRACE.SetLevel(Trace.CSTDEBUGLEVEL);
                }
            }

            // refresh des parametres pour la config
            if (GDEBUG)
            {
                // In debug mode the stored trace type is refreshed to the type actually in use,
                // which differs from the configured one after a fallback to the global trace.
                AddValue(GetModuleParameter(ConfigCST.CST_MODULE_TRACE_TYPE_KEY), MODULETRACE.GetTraceType());
            }
            if (MODULETRACE.GetTraceType() == "file" && GDEBUG)
            {
                log.DebugFormat("Refresh trace config ...");
                // The cast relies on a trace of type "file" being a FileTrace; the stored
                // directory and file name are replaced by those of the file actually open.
                FileInfo tempFI = new FileInfo(((FileTrace)MODULETRACE).GetFileFullName());
                AddValue(GetModuleParameter(ConfigCST.CST_MODULE_TRACE_DIRECTORY_KEY), tempFI.DirectoryName);
                AddValue(GetModuleParameter(ConfigCST.CST_MODULE_TRACE_FILENAME_KEY), tempFI.Name);
            }
            //on refresh les infos de la trace globale pour la config en debug
            if (GDEBUG)
            {
                // The global trace location is copied into each configuration's keys in debug
                // mode; these values are null when the global trace is not a file trace.
                AddValue(GetModuleParameter(ConfigCST.CST_GLOBAL_TRACE_DIRECTORY_KEY), DEFAULTGLOBALTRACEDIRECTORY);
                AddValue(GetModuleParameter(ConfigCST.CST_GLOBAL_TRACE_TYPE_KEY), DEFAULTGLOBALTRACETYPE);
                AddValue(GetModuleParameter(ConfigCST.CST_GLOBAL_TRACE_FILENAME_KEY), DEFAULTGLOBALTRACEFILENAME);
                AddValue(GetModuleParameter(ConfigCST.CST_GLOBAL_TRACE_FILE_KEY), DEFAULTGLOBALTRACEFILE);
            }
            // si le debug n'est pas deja actif on determine l'etat debug en fonction de la valeur de la config
            log.DebugFormat("Checking debug in config ...");
            // When debug is not already on, the key turns it on for "true", "on" or "1" compared
            // without case, so "ON" enables it and "yes" does not; switching GDEBUG here also
            // affects every configuration built afterwards.
            if (!GDEBUG && ContainsKey(GetModuleParameter(ConfigCST.CST_BDEBUG_KEY)))
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("Config contains debug information, checking ...");
                }
                if (string.Compare(GetValue(GetModuleParameter(ConfigCST.CST_BDEBUG_KEY)), "true", true) == 0 ||
                    string.Compare(GetValue(GetModuleParameter(ConfigCST.CST_BDEBUG_KEY)), "on", true) == 0 ||
                    string.Compare(GetValue(GetModuleParameter(ConfigCST.CST_BDEBUG_KEY)), "1", true) == 0)
                {
                    log.Info("Config debug on");
                    GDEBUG = true;
                    log.Info("Fixing config trace level");
                    //quand on demande le debug on specifie le niveau de la trace au plus fin possible
                    MODULETRACE.SetLevel(Trace.CSTDEBUGLEVEL);
                    MODULETRACE.Debug(string.Format("Config '{0}' set debug on", CONFIGNAME));
                }
            }
            else if (GDEBUG)
            {
                // Debug was already on from the command line or an earlier configuration, so the
                // module trace is switched to the finest level whatever the key says.
                GDEBUG = true;   //Le fichier dit pas de debug on l'active qd meme
                MODULETRACE.SetLevel(Trace.CSTDEBUGLEVEL);
                MODULETRACE.Debug(string.Format("Config {0} set debug on", CONFIGNAME));
            }

            // Stored through bool.ToString as "True" or "False", so a saved file reads back
            // through the case-insensitive "true" comparison above.
            AddValue(GetModuleParameter(ConfigCST.CST_BDEBUG_KEY), GDEBUG.ToString());




            //======================================================================
            // Chargement de TextHelper pour avoir les fichiers de ressources chargees
            //======================================================================
            //avec les infos de trace ajoutées
            log.DebugFormat("Checking global Text helper ...");

            if (ConfigCST.CST_DEFAULT_CONFIG.Equals(CONFIGNAME)) 
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("Configuring global Text helper ...");
                }
                // Only the default configuration loads the texts; a null result ends the process
                // with code 58 through Exit, which never returns.
                IText tempT = ResourceHelper.GetText(this);
                if (tempT == null)
                {
                    log.Fatal("Could not load TextHelper config \"" + CONFIGNAME + "\"");
                    GLOBALTRACE.Fatal("Could not load TextHelper config \"" + CONFIGNAME + "\"");
                    Exit(58);
                }
                else
                {
                    if (log.IsInfoEnabled)
                    {
                        log.Info("Fixing global Text helper ...");
                    }
                    // Installing the helper also caches its language; the banner lines below go
                    // through the global trace, which by now is the default configuration's trace.
                    SetGlobalTextHelper(tempT);
                    // Renvoi un message a la console pour l'information
                    GLOBALTRACE.Info(tempT.GetText("frmConsole"));
                    GLOBALTRACE.Info(tempT.GetText("lblVersion") + " - " + GetConsoleVersion());
                    GLOBALTRACE.Info(tempT.GetText("lblCopyright"));
                    GLOBALTRACE.Info(tempT.GetText("lblCopyright2"));
                }
            }
            if (log.IsInfoEnabled)
            {
                log.Info("Loaded config \"" + CONFIGNAME + "\"");
            }

            // Lists every key on the module trace, but only when log4net debug logging is enabled.
            DumpConfig();
        }

        private void _initConfigFile()
        {
            // A seed is written only when all four candidate files are missing; if any one of them
            // exists, nothing is created.
            if (!File.Exists(CONFIGFILE) && !File.Exists(DefaultConfigFile)
                && !File.Exists(GLOBALCONFIGFILE) && !File.Exists(DEFAULTGLOBALCONFIGFILE))
            {
                // La langue est fixee ici car elle est sauvegardee dans un fichier
                log.Info("Creating config file " + DEFAULTGLOBALCONFIGFILE + " ...");

                log.Info($"CurrentCulture: {System.Globalization.CultureInfo.CurrentCulture} - CurrentUICulture : {System.Globalization.CultureInfo.CurrentUICulture}");

                try
                {
                    XmlDocument tXMLDoc = new XmlDocument();
                    String tLang = "Eng";


                    // The two-letter culture code picks the language tag: for example "de" gives
                    // "Ger", while a code not listed, such as "ja", keeps "Eng".
                    string lang2letters = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    switch (lang2letters)
                    {
                        case "fr": tLang = "Fra";break;
                        case "it": tLang = "Ita"; break;
                        case "es": tLang = "Spa"; break;
                        case "pt": tLang = "Por"; break;
                        case "de": tLang = "Ger"; break;
                        case "ru": tLang = "Rus"; break;
                        case "pl": tLang = "Pol"; break;
                        case "zh": tLang = "Chi"; break;

                        default: break;
                    }

                    // Builds config, then the configuration name, then resources, comm and adxd
                    // sections; loaded back, these yield keys such as
                    // config.<name>.comm.timeout.short.
                    StringBuilder strDefaultFileConfig = new StringBuilder();
                    strDefaultFileConfig.Append("<config>");
                    strDefaultFileConfig.Append("<").Append(CONFIGNAME).Append(">");

                    //config lang
                    strDefaultFileConfig.Append("<resources><language><lang>");
                    strDefaultFileConfig.Append(tLang);
                    strDefaultFileConfig.Append("</lang></language></resources>");

                    //les timeouts                    
                    strDefaultFileConfig.Append("<comm><timeout>");
                    strDefaultFileConfig.Append("<short>");
                    strDefaultFileConfig.Append(DEFAULT_COMM_TIMEOUT.ToString());
                    strDefaultFileConfig.Append("</short>");
                    strDefaultFileConfig.Append("<long>");
                    strDefaultFileConfig.Append(DEFAULT_COMM_LONG_TIMEOUT.ToString());
                    strDefaultFileConfig.Append("</long>");
                    strDefaultFileConfig.Append("</timeout></comm>");


                    //ADXD
                    strDefaultFileConfig.Append("<adxd>");
                    strDefaultFileConfig.Append("<port>");
                    strDefaultFileConfig.Append("1895");
                    strDefaultFileConfig.Append("</port>");
                    strDefaultFileConfig.Append("<user>");
                    strDefaultFileConfig.Append("Administrator");
                    strDefaultFileConfig.Append("</user>");
                    strDefaultFileConfig.Append("</adxd>");

                    strDefaultFileConfig.Append("</").Append(CONFIGNAME).Append(">");
                    strDefaultFileConfig.Append("</config>");

                    // Parsing the text first means malformed XML, such as a configuration name
                    // that is not a valid element name, throws here before any file is touched.
                    tXMLDoc.LoadXml(strDefaultFileConfig.ToString());

                    //cree le repertoire de destination
                    FileInfo GLOBALCONFIGFILEINFO = new FileInfo(GLOBALCONFIGFILE);
                    // The user config directory may not exist yet on a first run, so it is
                    // created; this is a no-op when it already exists.
                    Directory.CreateDirectory(GLOBALCONFIGFILEINFO.DirectoryName);
                    // The seed is written to GLOBALCONFIGFILE under CONFIGHOME; since GetConfig
                    // builds the default configuration first, the seed normally carries the
                    // default configuration's name below the root.
                    XmlTextWriter xtw = new XmlTextWriter(GLOBALCONFIGFILE, System.Text.Encoding.UTF8);
                    xtw.Formatting = Formatting.Indented;
                    xtw.WriteStartDocument(true);
                    tXMLDoc.WriteTo(xtw);
                    xtw.Close();
                    log.Info("Config file " + DEFAULTGLOBALCONFIGFILE + " created. Default language: "+ tLang + "  ConfigName: " + CONFIGNAME);
                }
                catch (Exception)
                {
                    // Any failure while building or writing the seed ends the process with code
                    // 20.
                    log.Fatal("Config file " + CONFIGFILENAME + " not found and no default files found !");
                    GLOBALTRACE.Fatal("Config file " + CONFIGFILENAME + " not found and no default files found !");
                    Exit(20);
                }
            }
            if (log.IsInfoEnabled)
            {
                log.Info("Config file found.");
            }
        }
        private void _initAdxAdminValues()
        {
            //locale
            if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY)))
            {
                // When the current language key is missing, a value under the INTEF key is copied
                // to it and the INTEF key is removed, so a later save writes only the current key;
                // with neither present the default language is stored.
                if (ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_INTEF_LANG_KEY)))
                {
                    // on remplace la valeur param par la valeur de la ancien clé
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY), GetValue(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_INTEF_LANG_KEY)));
                    DelValue(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_INTEF_LANG_KEY));
                }
                else
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY), ConfigCST.CST_DEFAULT_LANG);
                }
            }

            // The timeouts are only defaulted, so a value from any loaded file is kept as it is.
            if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_COMM_TIMEOUT_SHORT_KEY)))
            {
                AddValue(GetModuleParameter(ConfigCST.CST_MODULE_COMM_TIMEOUT_SHORT_KEY), DEFAULT_COMM_TIMEOUT.ToString());
            }

            if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_COMM_TIMEOUT_LONG_KEY)))
            {
                // Same number as DEFAULT_COMM_LONG_TIMEOUT, written as a literal.
                AddValue(GetModuleParameter(ConfigCST.CST_MODULE_COMM_TIMEOUT_LONG_KEY), "14400000");
            }

            // The port follows the same move-or-default pattern: a value under the OLD key moves
            // to the current key, otherwise the seed file's default port is stored.
            if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_PORT)))
            {
                if (ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_OLD_ADXD_PORT)))
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_PORT), GetValue(GetModuleParameter(ConfigCST.CST_MODULE_OLD_ADXD_PORT)));
                    DelValue(GetModuleParameter(ConfigCST.CST_MODULE_OLD_ADXD_PORT));
                }
                else
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_PORT), "1895");
                }
            }

            // The user follows the same pattern, defaulting to the same user name the seed file
            // writes.
            if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_USER)))
            {
                if (ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_OLD_ADXD_USER)))
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_USER), GetValue(GetModuleParameter(ConfigCST.CST_MODULE_OLD_ADXD_USER)));
                    DelValue(GetModuleParameter(ConfigCST.CST_MODULE_OLD_ADXD_USER));
                }
                else
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_USER), "Administrator");
                }
            }

            // The authentication mode and the default runtime move from the ALL keys when present;
            // otherwise they default to "default" and to an empty string.
            if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_AUTHENTICATION_MODE)))
            {
                if (ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_ALL_ADXD_AUTHENTICATION_MODE)))
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_AUTHENTICATION_MODE), GetValue(GetModuleParameter(ConfigCST.CST_MODULE_ALL_ADXD_AUTHENTICATION_MODE)));
                    DelValue(GetModuleParameter(ConfigCST.CST_MODULE_ALL_ADXD_AUTHENTICATION_MODE));
                }
                else
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_AUTHENTICATION_MODE), "default");
                }
            }
            if (!ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME)))
            {
                if (ContainsKey(GetModuleParameter(ConfigCST.CST_MODULE_ALL_DEFAULT_RUNTIME)))
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME), GetValue(GetModuleParameter(ConfigCST.CST_MODULE_ALL_DEFAULT_RUNTIME)));
                    DelValue(GetModuleParameter(ConfigCST.CST_MODULE_ALL_DEFAULT_RUNTIME));
                }
                else
                {
                    AddValue(GetModuleParameter(ConfigCST.CST_MODULE_ADXD_DEFAULT_RUNTIME), "");
                }
            }
        }



        /// <summary>
        /// Retourne la version de la Console
        /// </summary>
        /// <returns>string version </returns>
        public static string GetConsoleVersion()
        {
            String Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (!Version.StartsWith("CFG"))
            {
                Version = "CFG." + Version;
            }
            return Version;
        }


        /// <summary>
        /// converti un paramètre ligne de commande en 1 ou 2 éléments (truc:machin)
        /// </summary>
        /// <param name="rawArgValue">la valeur brute de l'argument en ligne de commande</param>
        /// <returns>la liste des éléments décomposés sans les ' ' de la valeur
        /// ex: pour /param:'c:\documents and settings\toto' element 0 = /param, element 1= c:\documents and settings\toto</returns>
        private static List<string> GetArgValue(string rawArgValue) {

            List<string> result = new List<string>();

            string paramName = rawArgValue?.ToLower();
            string paramValue = null;

            // Only a colon after the first character splits the argument, and only the name part
            // is lowercased: "/confighome:'C:\My Dir'" gives "/confighome" and "C:\My Dir", while
            // a program path "C:\app\x.exe" splits at its drive colon into "c" and "\app\x.exe".
            if (paramName.IndexOf(":") > 0)
            {
                paramName = rawArgValue.Substring(0, rawArgValue.IndexOf(":")).ToLower();
                paramValue = rawArgValue.Substring(rawArgValue.IndexOf(":") + 1);
                paramValue = paramValue.Trim();

                //s'il commence et finit par ' on retire
                if (paramValue.StartsWith("'") && paramValue.EndsWith("'"))
                {
                    // A single pair of enclosing quotes is removed, and only when the value both
                    // starts and ends with one.
                    paramValue = paramValue.Substring(1, paramValue.Length - 2);
                }
                
            }

            result.Add(paramName);
            // An empty value, as in "/confighome:" or "/confighome:''", leaves a one-element list,
            // so callers must check Count before reading element 1.
            if (!string.IsNullOrEmpty(paramValue))
            {
                result.Add(paramValue);
            }


            return result;
        }



        /// <summary>
        /// Runs once before the type is first used, so the command line, the directories and the
        /// console trace are all resolved before any Config is constructed.
        /// </summary>
        static Config()
        {
            InitConfig();
        }

        private static void InitConfig()
        {
            // log4net reads log4net.xml relative to the current directory and reloads it whenever
            // the file changes.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo("log4net.xml"));
            // A 4-byte pointer means the process runs as 32-bit.
            if (IntPtr.Size == 4)
            {
                LocalPlatformType = "x86";// 32-bit
            }
            else
            {
                LocalPlatformType = "x64";// 64-bit
            }
            // Analyse de la ligne de commande            
            foreach (string rawArg in Environment.GetCommandLineArgs())
            {
                // The first element of GetCommandLineArgs is the program path; it falls to the
                // default case and draws no warning because it ends in ".exe". Because names are
                // lowercased, "/DEBUG" matches like "/debug".
                var argElements = GetArgValue(rawArg);
                var argName = argElements.FirstOrDefault();
                switch (argName)
                {
                    case "/local":
                    case "-local":
                        LocalMode = true;
                        log.Info("LocalMode activated");
                        break;
                    case "/restricted":
                    case "-restricted":
                        RestrictedMode = true;
                        log.Info("RestrictedMode activated");
                        break;
                    case "/quiet":
                    case "-quiet":
                        QUIET = true;
                        log.DebugFormat("quiet={0}", QUIET);
                        break;
                    case "/debug":
                    case "-debug":
                    case "-d":
                        GDEBUG = true;
                        log.Info("Debug mode activated");
                        log.DebugFormat("GDEBUG={0}", GDEBUG);
                        break;
                    case "/release":
                    case "-release":
                        RELEASE = true;
                        log.DebugFormat("release={0}", RELEASE);
                        break;
                    case "/confighome":
                    case "-confighome":
                        string option = null;
                        // /confighome without a value is silently ignored.
                        if (argElements.Count >= 2)
                        {
                            option = argElements[1];
                        }

                        if (!String.IsNullOrEmpty(option))
                        {
                            // A directory that does not exist is logged and ignored, leaving
                            // CONFIGHOME to the default built below.
                            if (Directory.Exists(option))
                            {
                                CONFIGHOME = option;
                                log.Info("CONFIGHOME=" + CONFIGHOME);
                            }
                            else
                            {
                                log.Error("Cannot set CONFIGHOME : Directory "+option+" doesn't exist.");
                            }
                        }
                        break;
                    default:
                        // An unknown switch is reported only when debug is already on, that is,
                        // when a debug switch appeared earlier in the argument list.
                        if (!(rawArg.ToLower().EndsWith(".exe")) && GDEBUG)
                        {
                            log.WarnFormat("Warning: Unsupported option \"{0}\"", rawArg);
                        }
                        break;
                }
            }
            // The platform enum is cast to int so it can be compared both with Unix and with the
            // literal 128; either value selects the Unix separator and line break.
            int osplatform = (int)Environment.OSVersion.Platform;
            // Fixe le separateur de fichiers
            if (osplatform == (int)PlatformID.Unix || osplatform == 128)
            {// Unix
                LocalPlatform = ConfigCST.CST_UNIX;
                LocalPlatformSep = ConfigCST.CST_UNIX_SEP;
                LocalPlatformBr = Lf;
            }
            else
            {// win32
                LocalPlatform = ConfigCST.CST_WIN32;
                LocalPlatformSep = ConfigCST.CST_WIN32_SEP;
                LocalPlatformBr = CrLf;
            }
            // Station details go to the console unless /quiet appeared anywhere on the command
            // line, since the whole argument loop has already finished.
            if (!QUIET)
            {
                if (LocalPlatform == ConfigCST.CST_UNIX)
                {
                    // These run before HOME and CONFIGHOME get their defaults below, so on a first
                    // start the paths printed are empty unless /confighome set one.
                    StationInformationLinuxPf();
                }
                else
                {
                    StationInformationWindowsPf();
                }
            }
            FileInfo assemblyFI = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (String.Compare(LocalPlatform, ConfigCST.CST_UNIX, true) == 0)
            {
                //chemin Home User
                if (String.IsNullOrEmpty(HOME))
                {
                    // The Unix home comes from the named environment variable and falls back to
                    // the user name, which is a bare name rather than a full path.
                    HOME = Environment.GetEnvironmentVariable(ConfigCST.CST_UNIX_HOME);
                }
                if (String.IsNullOrEmpty(HOME))
                {
                    HOME = Environment.UserName;
                }
                // chemin du fichier HOME/.northwind/console
                if (String.IsNullOrEmpty(CONFIGHOME))
                {
                    // The default config directory is a hidden folder two levels under HOME, used
                    // only when /confighome did not set one.
                    CONFIGHOME = HOME + LocalPlatformSep + ".northwind" + LocalPlatformSep + "console";
                }
            }
            else
            {
                //chemin Home User
                if (String.IsNullOrEmpty(HOME))
                {
                    // The Windows home comes from the environment variable named by the constant.
                    HOME = Environment.GetEnvironmentVariable(ConfigCST.CST_WIN32_APPDATA);
                }
                // chemin du fichier HOME/Northwind/Console
                if (String.IsNullOrEmpty(CONFIGHOME))
                {
                    // The default config directory is two folders under HOME, used only when
                    // /confighome did not set one.
                    CONFIGHOME = HOME + LocalPlatformSep + "Northwind" + LocalPlatformSep + "Console";
                }
            }
            // The shipped default files are looked for beside the assembly.
            DEFAULTCONFIGHOME = assemblyFI.DirectoryName;
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HOME={0}", HOME);
                log.DebugFormat("CONFIGHOME={0}", CONFIGHOME);
                log.DebugFormat("DEFAULTCONFIGHOME={0}", DEFAULTCONFIGHOME);
            }

            // Both global paths use the same fixed file name, one under CONFIGHOME and one beside
            // the assembly.
            GLOBALCONFIGFILE = CONFIGHOME + LocalPlatformSep + ConfigCST.CST_DEFAULT_CONFIG_FILENAME;
            DEFAULTGLOBALCONFIGFILE = DEFAULTCONFIGHOME + LocalPlatformSep + ConfigCST.CST_DEFAULT_CONFIG_FILENAME;
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GLOBALCONFIGFILE={0}", GLOBALCONFIGFILE);
                log.DebugFormat("DEFAULTGLOBALCONFIGFILE={0}", DEFAULTGLOBALCONFIGFILE);
            }

            //variable globale
            if (log.IsInfoEnabled)
            {
                log.Info("Configuring GLOBAL Trace");
            }
            // A console trace stands in until the default configuration replaces it through
            // SetGlobalTrace, so any Fatal call before then goes to the console.
            GLOBALTRACE = TraceFactory.GetTrace("console"); //utilisation fichier trace par defaut le temps de charger les autres
            if (log.IsInfoEnabled)
            {
                log.Info("Config inits finished with success.");
            }
        }
        public static void StationInformationWindowsPf()
        {
            try
            {
                ManagementObject moProc;
                // First() throws when a WMI query returns nothing, and the catch below turns any
                // such failure into the shorter fallback lines.
                using (var mosProc = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    //first record only because we haven't plural result.
                    moProc = (from m in mosProc.Get().Cast<ManagementObject>() select m).First();
                }


                using (var mosOS = new ManagementObjectSearcher("select * from Win32_OperatingSystem"))
                {
                    var moOS = (from m in mosOS.Get().Cast<ManagementObject>() select m).First();


                    //os informations
                    WriteInfoMessage(string.Format(@"Running on {0} / {1}", moOS["Caption"], moOS["Version"]));
                    long totalMemory, freeMemory;
                    // WMI reports these sizes in kilobytes, and a missing or unparsable value
                    // leaves 0, printed as "Not Available"; for example 16777216 kB divided by
                    // 1024 prints "16384 MB".
                    long.TryParse(moOS["TotalVisibleMemorySize"]?.ToString(), out totalMemory);
                    long.TryParse(moOS["FreePhysicalMemory"]?.ToString(), out freeMemory);
                    WriteInfoMessage(@"Total Memory : " + (totalMemory > 0 ? string.Format("{0} MB", (totalMemory / 1024)) : "Not Available") +
                     " / Free Memory : " + (freeMemory > 0 ? string.Format("{0} MB", (freeMemory / 1024)) : "Not Available") + " ");
                    WriteInfoMessage(@"Processor : " + moProc["Name"] + " " + Environment.ProcessorCount + " Core(s)" + "  " + moOS["OSArchitecture"]);
                    // The registry-derived framework version when it can be found, otherwise the
                    // runtime version.
                    WriteInfoMessage(string.Format(@"MS .Net Framework : {0}", Config.InstalledDotnetVersion()));
                    WriteInfoMessage(@"Machine Name : " + Environment.MachineName);
                    WriteInfoMessage($"CurrentCulture : {System.Globalization.CultureInfo.CurrentCulture} - CurrentUICulture : {System.Globalization.CultureInfo.CurrentUICulture}");
                    if (!string.IsNullOrEmpty(CONFIGHOME))
                    {
                        WriteInfoMessage(@"Profile directory: " + CONFIGHOME);
                    }
                }
            }
            catch (Exception)
            {
                // After any WMI failure only the OS string, the runtime version and the machine
                // name are printed.
                WriteInfoMessage(@"Running on " + Environment.OSVersion.VersionString);
                WriteInfoMessage(string.Format(@"MS .Net Framework : {0}", Environment.Version));
                WriteInfoMessage(@"Machine Name : " + Environment.MachineName);
            }
        }

        public static void StationInformationLinuxPf()
        {
            try
            {
                WriteInfoMessage(@"Running on " + Environment.OSVersion.VersionString);

                string osReleasePath = "/etc/os-release";
                // A line such as PRETTY_NAME="Example OS 1.0" prints "Example OS 1.0" once the
                // surrounding quotes and spaces are trimmed.
                if (File.Exists(osReleasePath))
                {
                    foreach (var line in File.ReadAllLines(osReleasePath))
                    {
                        if (line.StartsWith("PRETTY_NAME="))
                        {
                            // The split limit of 2 keeps any later '=' inside the value, and lines
                            // with an empty value give one part and are skipped.
                            var parts = line.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length == 2)
                            {
                                string distroName = parts[1].Trim('"', ' ');
                                WriteInfoMessage(@"Linux Distribution: " + distroName);
                            }
                        }
                    }
                }
                string meminfoPath = "/proc/meminfo";
                if (File.Exists(meminfoPath))
                {
                    long totalMemory = 0, freeMemory = 0;
                    foreach (var line in File.ReadAllLines(meminfoPath))
                    {
                        if (line.StartsWith("MemTotal:"))
                        {
                            totalMemory = ParseMemoryValue(line);
                        }
                        else if (line.StartsWith("MemFree:"))
                        {
                            freeMemory = ParseMemoryValue(line);
                        }
                    }
                    // The memory line prints only when both values were found and are positive.
                    if (totalMemory > 0 && freeMemory > 0)
                    {
                        WriteInfoMessage(@"Total Memory: " + (totalMemory / 1024).ToString() + " MB" + "  / Free Memory: " + (freeMemory / 1024).ToString() + " MB");
                    }
                }
                // Affichage des noms processeur coté station
                string cpuinfoPath = "/proc/cpuinfo";
                if (File.Exists(cpuinfoPath))
                {
                    foreach (var line in File.ReadAllLines(cpuinfoPath))
                    {
                        // Only the first "model name" line is printed; the break stops after the
                        // first processor entry.
                        if (line.StartsWith("model name"))
                        {
                            var parts = line.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length == 2)
                            {
                                string cpuModel = parts[1].Trim();
                                WriteInfoMessage(@"CPU Model: " + cpuModel);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
            // These four lines print even when reading the files above failed, because the catch
            // swallows every exception.
            WriteInfoMessage(string.Format(@"MS .Net Framework: {0}", Environment.Version));
            WriteInfoMessage(@"Machine Name: " + Environment.MachineName);
            WriteInfoMessage($"CurrentCulture: {System.Globalization.CultureInfo.CurrentCulture} - CurrentUICulture : {System.Globalization.CultureInfo.CurrentUICulture}");
            WriteInfoMessage(@"Home: " + HOME + "  Config: " + CONFIGHOME + "  Current user: " + Environment.UserName);
        }

        // Retrieves the memory value in kB as reported by Linux.
        private static long ParseMemoryValue(string line)
        {
            // A line "MemTotal:       16316412 kB" splits into "MemTotal:", "16316412" and "kB",
            // and element 1 is parsed; a line without a number throws, which the caller's try
            // catches.
            return long.Parse(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        }

        public static Version InstalledDotnetVersion()
        {
            Version ret = null;
            try
            {
                // Reads the Release value under the v4 Full key through the 32-bit registry view.
                // Any exception is logged at debug level, and a missing key, a missing value or a
                // release below every threshold leaves null, so Environment.Version is returned.
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    if (ndpKey != null && ndpKey.GetValue("Release") != null)
                    {
                        ret = CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                    }
                }
            }
            catch(Exception e)
            {
                log.Debug("Cannot get InstalledDotnetVersion ("+e.Message + ")");
            }
           
            if (ret == null)
            {
                ret = Environment.Version;
            }
            return ret;
        }

        // Checking the version using >= will enable forward compatibility, 
        // however you should always compile your code on newer versions of 
        // the framework to ensure your app works the same.
        private static Version CheckFor45PlusVersion(int releaseKey)
        {
            // Thresholds are tested from the highest down and the first one met wins; for example
            // 461900 is below 528040 but at least 461808, so it maps to 4.7.2.
            if (releaseKey >= 533320)
                return new Version(4, 8, 1);
            if (releaseKey >= 528040)
                return new Version(4, 8);
            if (releaseKey >= 461808)
                return new Version(4, 7, 2);
            if (releaseKey >= 461308)
                return new Version(4, 7, 1);
            if (releaseKey >= 460798)
                return new Version(4, 7);
            if (releaseKey >= 394802)
                return new Version(4, 6, 2);
            if (releaseKey >= 394254)
                return new Version(4, 6, 1);
            if (releaseKey >= 393295)
                return new Version(4, 6);
            if (releaseKey >= 379893)
                return new Version(4, 5, 2);
            if (releaseKey >= 378675)
                return new Version(4, 5, 1);
            if (releaseKey >= 378389)
                return new Version(4, 5);
            // Versions earlier than .NET Framework 4.5 are not detected
            return null;
        }



        /// <summary>
        /// permet de sauer le fichier config lors d'un changement
        /// de paramètre par l'Admin ou le Prompt
        /// </summary>
        /// <returns>vrai si tout se passe bien,
        /// faux si échec</returns>
        public bool SaveConfig()
        {
            bool ret = true;
            // For a configuration named prompt the prefix is "config.prompt.", matched
            // case-sensitively against each key.
            string strConfigPrefix = ("config." + CONFIGNAME + ".").ToLower();
            try
            {
                XmlDocument xDoc = new XmlDocument();

                //on crée la racine avec le nom du module
                xDoc.LoadXml("<config>" +
                    "<" + CONFIGNAME.ToLower() + "/>" +
                    "</config>");

                // The element named after the configuration; every written key becomes a chain of
                // child elements beneath it.
                XmlNode root = xDoc.DocumentElement.FirstChild;

                // Every key in the table is a candidate, including those merged in from the
                // shipped and global files, so saving copies any of them that carry this prefix
                // into this configuration's own file.
                foreach (string skey in this.Getkeys())
                {
                    //on ne prend que les clés du module en cours
                    //de plus on ne prend pas les valeurs *.default
                    if (skey.StartsWith(strConfigPrefix) && !skey.EndsWith(".default"))
                    {
                        XmlNode node = root; // a chaque element ppour le xpath sur la racine xml du module config                          
                        // Elements 0 and 1 are "config" and the configuration name; for example
                        // config.prompt.comm.timeout.short yields comm, timeout and short
                        // elements, with short holding the value.
                        string[] keyArray = skey.Split('.');
                        //on crée les noeuds XML à la volée
                        // ignore config.nommodule.
                        for (int i = 2; i < keyArray.Length; i++)
                        {
                            // Existing elements are reused, so keys that share a path, such as
                            // ...timeout.short and ...timeout.long, end up under a single timeout
                            // element.
                            if (node.SelectSingleNode("./" + keyArray[i]) != null)
                            {
                                //le noeud existe deja
                                node = node.SelectSingleNode("./" + keyArray[i]);
                            }
                            else
                            {
                                XmlNode childNode = xDoc.CreateElement(keyArray[i]);
                                //si on est au dernier noeud on ajoute la valeur 
                                if (i == keyArray.Length - 1)
                                {
                                    // The value is set only on a newly created last element.
                                    childNode.InnerText = GetValue(skey);
                                }
                                node.AppendChild(childNode);
                                node = childNode;
                            }
                        }
                    }
                }
                //maintenant enregistrer dans la config
                XmlTextWriter tempXTW = new XmlTextWriter(CONFIGFILE, Encoding.UTF8);
                // CONFIGFILE is overwritten with indented UTF-8 and a standalone declaration; a
                // missing directory or any other write error lands in the catch, and the method
                // returns false.
                tempXTW.Formatting = Formatting.Indented;
                tempXTW.WriteStartDocument(true);
                xDoc.WriteTo(tempXTW);
                tempXTW.Close();
            }
            catch (Exception E)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("Could not save config file \"" + CONFIGFILE + "\"", E);
                }
                // A failure is reported to the module trace and returned as false instead of being
                // thrown to the caller.
                MODULETRACE.Error("Could not save config file \"" + CONFIGFILE + "\"");
                MODULETRACE.Error(E);
                ret = false;
            }
            return ret;
        }


        //chargements des fichiers XML dans la config
        private void LoadConfigFile(string pstrFileName, bool bAppend)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[pstrFileName=\"" + pstrFileName + "\", bAppend=\"" + bAppend + "\"]");
            }
            // With bAppend false the table is cleared first and any load failure ends the process
            // with code 27; every call in this class passes true.
            if (!bAppend)
            {
                //dans ce cas on ne peut pas recharger, la trace et le texthelper ne sera pas 
                //correctement configuré (puisqu'utilisé pour recharger la config la référence n'existe pas encore
                if (log.IsInfoEnabled)
                {
                    log.Info("Loading configuration file \"" + pstrFileName + "\" in config \"" + CONFIGNAME + "\" ...");
                }
                //on efface tout si pas append
                tblParams.Clear();
            }
            else if (log.IsInfoEnabled)
            {
                log.Info("Appending configuration file \"" + pstrFileName + "\" in config \"" + CONFIGNAME + "\" ...");
            }
            try
            {
                XmlDocument xDoc = new XmlDocument();
                if (log.IsDebugEnabled)
                {
                    log.Debug("Loading xml config file " + pstrFileName + " ...");
                }
                // A missing or malformed file throws here and is handled by the catch below.
                xDoc.Load(pstrFileName);

                if (log.IsDebugEnabled)
                {
                    log.Debug("Selecting all nodes ...");
                }
                XmlNodeList nodeList = xDoc.SelectNodes("//*");//selectionne tous
                // Only elements whose first child is text become keys; for example a short element
                // holding 300000 under config, prompt, comm and timeout becomes
                // config.prompt.comm.timeout.short = 300000, while empty elements have no child
                // and add nothing.
                foreach (XmlNode node in nodeList)
                {
                    //S'il est un dernier element
                    if (node.FirstChild is XmlText)
                    {
                        //charge toute l'arborescence la description
                        XmlNode n = node.ParentNode;
                        // concaténation  asc
                        // nodename
                        // parent tant que if is puit
                        // nodename + . + parent
                        string Description = node.Name;
                        // The climb stops at the document node, whose parent is null, so the root
                        // element's name becomes the first segment of the key.
                        while (n.ParentNode != null)
                        {
                            Description = n.Name + "." + Description;
                            n = n.ParentNode;
                        }
                        //ajoute le noeud puis l'enfant cad la valeur
                        string Value = node.InnerText;

                        // AddValue overwrites earlier values, which gives later files precedence;
                        // when one file repeats an element path, the last occurrence wins.
                        AddValue(Description, Value);
                    }
                }
            }
            catch (Exception E)
            {
                log.Error("Could not load config file \"" + pstrFileName + "\"", E);
                // When appending, a failure is only logged and loading simply continues with the
                // next file.
                if (!bAppend)
                {
                    log.Fatal("Could not load config file \"" + pstrFileName + "\"");
                    GLOBALTRACE.Fatal("Could not load config file \"" + pstrFileName + "\"");
                    Exit(27);
                }
            }
        }


        /// <summary>
        /// Fonction trappant les warnings et bye
        /// </summary>
        /// <param name="pnExitCode">le code retour</param>
        public static void Exit(int pnExitCode)
        {
            // Exits with no extra message.
            Exit(pnExitCode,string.Empty);
        }

        /// <summary>
        /// Fonction trappant les warnings et bye
        /// </summary>
        /// <param name="pnExitCode">le code retour</param>
        /// <param name="pstrMessage">le message a afficher</param>
        public static void Exit(int pnExitCode, string pstrMessage)
        {
            //log sans toucher les traces qui seront stoppees de toutes facons
            if (log.IsDebugEnabled)
            {
                log.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[pnExitCode=\"" + pnExitCode + "\"]");
            }
            // The code is stored and then passed to Environment.Exit, which ends the process, so
            // no call to Exit ever returns to its caller.
            System.Environment.ExitCode = pnExitCode;

            if(pnExitCode != 0)
            {
                // A non-zero code indexes CST_SADFSQ_ERROR_LIST and the text goes to standard
                // error, with the message, if any, on a new line after the platform line break.
                System.Console.Error.WriteLine(ConfigCST.CST_SADFSQ_ERROR_LIST[pnExitCode]+" "+(string.IsNullOrEmpty(pstrMessage)?string.Empty:LocalPlatformBr+pstrMessage));           
            }
            else
            {
                // Code 0 prints only the message, and only when one is given, to standard output.
                if (!string.IsNullOrEmpty(pstrMessage))
                {
                    System.Console.WriteLine(pstrMessage);
                }
            }

            //on quitte avec le code retour par défaut
            System.Environment.Exit(System.Environment.ExitCode);
        }

        /// <summary>
        /// Récupérer les clés du hashtable
        /// </summary>
        /// <returns>un collection des clés du hashtable</returns>
        public ICollection Getkeys()
        {
            // Returns the live key collection in sorted order; adding or removing keys while
            // enumerating it makes the enumeration throw.
            return (tblParams.Keys);
        }


        /// <summary>
        /// Permet d'afficher la configuration en DEBUG
        /// </summary>
        private void DumpConfig()
        {

            if (log.IsDebugEnabled)
            {
                // Each entry is written as key=value to the module trace; the gate is log4net
                // debug logging, not GDEBUG.
                foreach (String c in tblParams.Keys)
                {
                    MODULETRACE.Debug(string.Format("{0}={1}", c, tblParams[c]));
                }
            }
        }
        /// <summary>
        /// Permettra de voir si une clé existe ou pas dans la config
        /// </summary>
        /// <param name="pstrKey">la clé </param>
        /// <returns>vrai si ok faux sinon</returns>

        public bool ContainsKey(string pstrKey)
        {
            return tblParams.ContainsKey(pstrKey);
        }

        /// <summary>
        /// Permet de lire la valeur d'une cle dans la config
        /// </summary>
        /// <param name="pstrKey">la cle de la valeur à chercher</param>
        /// <returns>la valeur correspondant à la clé</returns>
        public String GetValue(String pstrKey)
        {
            // A missing key returns null rather than throwing.
            return (String)tblParams[pstrKey];
        }

        public void SetValue(string pstrKey, string pstrValue)
        {
            // Behaves exactly like AddValue, adding or overwriting.
            AddValue(pstrKey, pstrValue);
        }
        /// <summary>
        /// Permet d'ajouter un valeur à la configuration
        /// </summary>
        /// <param name="pstrKey">la cle</param>
        /// <param name="pstrValue">la valeur</param>
        public void AddValue(String pstrKey, String pstrValue)
        {
            // Adds a new key or overwrites an existing one, logging the replaced value in the
            // second case.
            if (!ContainsKey(pstrKey))
            {
                tblParams.Add(pstrKey, pstrValue);
                if (log.IsDebugEnabled)
                {
                    log.Debug("Value Appended : [pstrKey=\"" + pstrKey + "\",pstrValue=\"" + pstrValue + "\"],configname=" + CONFIGNAME);
                }
            }
            else
            {
                String strOldValue = (String)tblParams[pstrKey];
                tblParams[pstrKey] = pstrValue;
                if (log.IsDebugEnabled)
                {
                    log.Debug("Value Updated : [pstrKey=\"" + pstrKey + "\",strOldValue=\"" + strOldValue + "\",pstrValue=\"" + pstrValue + "\"],configname=" + CONFIGNAME);
                }
            }
        }

        public void DelValue(String pstrKey)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[pstrKey=\"" + pstrKey + "\"],configname=" + CONFIGNAME);
            }
            // Removing a key that is not present does nothing.
            if (ContainsKey(pstrKey))
            {
                tblParams.Remove(pstrKey);
                if (log.IsDebugEnabled)
                {
                    log.Debug("key removed : [pstrKey=\"" + pstrKey + "\"],configname=" + CONFIGNAME);
                }
            }
        }
        /// <summary>
        /// Retourne l'identifiant du parametre dans la configuration
        /// </summary>
        /// <param name="pstrParameter"></param>
        /// <returns></returns>
        public String GetModuleParameter(String pstrParameter)
        {
            // String.Format replaces {0} with CONFIGNAME, so "x.{0}.y" in the configuration prompt
            // gives "x.prompt.y"; a pattern without a placeholder comes back unchanged.
            return String.Format(pstrParameter, CONFIGNAME);
        }


        /// <summary>
        ///  fixe la trace sur la console par defaut
        /// </summary>
        /// <param name="pTrace">l'instance de trace a fixer</param>
        private static void SetGlobalTrace(ITrace pTrace)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[pTrace=\"" + pTrace + "\"]");
            }
            // The trace type is always recorded, while the directory, file name and full path are
            // recorded only for a file trace.
            DEFAULTGLOBALTRACETYPE = pTrace.GetTraceType();
            if (pTrace.GetTraceType() == "file")
            {
                // The cast relies on any trace of type "file" being a FileTrace.
                FileInfo tempFI = new FileInfo(((FileTrace)pTrace).GetFileFullName());
                DEFAULTGLOBALTRACEDIRECTORY = tempFI.DirectoryName;
                DEFAULTGLOBALTRACEFILENAME = tempFI.Name;
                DEFAULTGLOBALTRACEFILE = tempFI.FullName;
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("DEFAULTGLOBALTRACEDIRECTORY={0}", DEFAULTGLOBALTRACEDIRECTORY);
                    log.DebugFormat("DEFAULTGLOBALTRACEFILENAME={0}", DEFAULTGLOBALTRACEFILENAME);
                    log.DebugFormat("DEFAULTGLOBALTRACEFILE={0}", DEFAULTGLOBALTRACEFILE);
                }
            }

            // The global trace is switched last, after its location has been recorded.
            GLOBALTRACE = pTrace;
        }

        /// <summary>
        ///  fixe le textHelper sur la console par defaut
        /// </summary>
        /// <param name="pTexts">l'instance de textHelper a fixer</param>
        private static void SetGlobalTextHelper(IText pTexts)
        {
            GLOBALTEXTHELPER = pTexts;
            // The language is cached from the helper at the moment it is installed.
            _language = GLOBALTEXTHELPER.GetLang();
        }

        /// <summary>
        ///  renvoi la configuration par defaut (globale)
        /// </summary>
        /// <returns></returns>
        public static Config GetConfig()
        {
            // Same as asking for the default configuration by name.
            return GetConfig(ConfigCST.CST_DEFAULT_CONFIG);
        }

        /// <summary>
        ///  renvoi la base des clés de configuration
        /// </summary>
        /// <returns></returns>
        public static ICollection GetConfigKeys()
        {
            // The lowercased names of the configurations built so far.
            return tblConfig.Keys;
        }

        /// <summary>
        ///  renvoi la configuration specifique au Module identifie par sa clé pstrNameConfig
        /// </summary>
        /// <returns></returns>

        public static Config GetConfig(String pstrNameConfig)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(MethodBase.GetCurrentMethod().Name + ": " + "[pstrNameConfig=\"" + pstrNameConfig + "\"]");
            }
            if (pstrNameConfig == null)
            {
                throw (new ArgumentNullException());
            }
            if (!pstrNameConfig.Equals(ConfigCST.CST_DEFAULT_CONFIG))
            {
                //on initialise le config global si pas deja fait
                if (log.IsDebugEnabled)
                {
                    log.Debug("Verify and configure global");
                }
                // Building the default configuration first guarantees that the global text helper
                // and the global trace exist before a module configuration's constructor uses
                // them.
                GetConfig();//le résultat n'est pas important
            }

            Config ret = null;

            // Names are case-insensitive: "Prompt" and "prompt" share one cached instance, whose
            // CONFIGNAME is the lowercase form.
            string strKey = pstrNameConfig.ToLower();
            lock (lockObj)
            {
                if (!tblConfig.Contains(strKey.ToLower()))
                {
                    if (log.IsInfoEnabled)
                    {
                        log.InfoFormat("New config {0}", strKey);
                    }
                    // Construction happens inside the lock, so two threads asking for the same new
                    // name get one instance; a constructor that calls Exit ends the process
                    // instead of returning here.
                    ret = new Config(strKey);
                    tblConfig.Add(strKey.ToLower(), ret);
                }
                else
                {
                    ret = (Config)tblConfig[strKey.ToLower()];
                }
            }
            return (ret);
        }

        /// <summary>
        /// procedule de warning a l'utilisateur
        /// </summary>
        /// <param name="pstrMessage">le message a afficher</param>
        public static void WriteInfoMessage(string pstrMessage)
        {
            // Each message goes both to the log and to standard output; this method does not check
            // QUIET itself.
            log.Info(pstrMessage);
            System.Console.Out.WriteLine(pstrMessage);
        }

        #region IDisposable Members

        public void Dispose()

        {
        }

        #endregion
    }
}
