/*
 * Gathers the string constants of the configuration layer: platform names and separators, default
 * names of config, trace, resource and language files and folders, keys of values worked out at
 * load, and keys of saved settings. ResourceHelper reads several of these keys through
 * Config.GetModuleParameter. When a module config has no value, it falls back to the global
 * config. The nested ErrorList turns an exit code into a message.
 */
namespace BeldeLix.Console.Resources.Configuration
{
    /// <summary>
    /// Constants of the configuration: platforms, default names and the keys of the settings.
    /// </summary>
    /// <remarks>A key holding {0} is formatted with the config name by Config.GetModuleParameter.
    /// Keys ending in ".default" are computed at each load and never saved.</remarks>
    public static class ConfigCST
    {
        // Platforms
        public const string CST_UNIX = "UNIX";
        /// <summary>
        /// A component's platform value is compared with CST_UNIX to choose between a Unix and a
        /// Windows command.
        /// </summary>
        public const string CST_WIN32 = "WIN32";
        public const string CST_WIN64 = "WIN64";
        public const string CST_UNIX_SEP = "/";
        public const string CST_WIN32_SEP = "\\";
        public const string CST_LF = "\n";
        public const string CST_CRLF = "\r\n";
        /// <summary>
        /// HOME and APPDATA are the usual environment variables for a user's home on Unix and for
        /// roaming application data on Windows.
        /// </summary>
        public const string CST_UNIX_HOME = "HOME";
        public const string CST_WIN32_APPDATA = "APPDATA";

        // Defaults
        public const string CST_DEFAULT_CONFIG = "console";
        public const string CST_DEFAULT_CONFIG_FILENAME = "console.xml";
        public const string CST_DEFAULT_TEMP_DIRECTORY = "temp";
        public const string CST_DEFAULT_TRACE_DIRECTORY = "traces";
        public const string CST_DEFAULT_TRACE_FILENAME = "console.tra";
        public const string CST_DEFAULT_TRACE_TYPE = "file";
        /// <summary>
        /// When a config has no resources directory setting, GetResource uses this folder name
        /// under the program's default config home.
        /// </summary>
        public const string CST_DEFAULT_RESOURCES_DIRECTORY = "Resources";
        public const string CST_DEFAULT_LANG_DIRECTORY = "lang";
        public const string CST_DEFAULT_DICTIONARY_DIRECTORY = "dictionaries";
        /// <summary>
        /// ResourceHelper.GetText lowercases the language, so the default Eng reads eng.xml in the
        /// language folder. The dictionary default is already lower case.
        /// </summary>
        public const string CST_DEFAULT_LANG = "Eng";
        public const string CST_DICT_DEFAULT_LANG = "eng";

        // Keys of the values computed at start
        public const string CST_PLATFORM_KEY = "platform";
        /// <summary>
        /// These keys have no {0} placeholder, so each names one value rather than one per config.
        /// </summary>
        public const string CST_PLATFORMSEP_KEY = "platformsep";
        public const string CST_HOME_KEY = "home";
        public const string CST_GDEBUG_KEY = "gdebug";
        public const string CST_CONFIG_HOME_KEY = "confighome";
        public const string CST_DEFAULT_CONFIG_HOME_KEY = "defaultconfighome";
        /// <summary>
        /// For the config solution, this key reads config.solution.configfile.file.default.
        /// </summary>
        public const string CST_MODULE_CONFIG_FILE_KEY = "config.{0}.configfile.file.default";
        public const string CST_MODULE_DEFAULT_CONFIGFILE_KEY = "config.{0}.configfile.defaultfile.default";
        public const string CST_MODULE_CONFIG_FILENAME_KEY = "config.{0}.configfile.filename.default";
        public const string CST_MODULE_DEFAULT_CONFIG_FILENAME_KEY = "config.{0}.configfile.defaultfilename.default";
        public const string CST_GLOBAL_TRACE_DIRECTORY_KEY = "config.{0}.globaltrace.directory.default";
        public const string CST_GLOBAL_TRACE_TYPE_KEY = "config.{0}.globaltrace.type.default";
        public const string CST_GLOBAL_TRACE_FILENAME_KEY = "config.{0}.globaltrace.filename.default";
        public const string CST_GLOBAL_TRACE_FILE_KEY = "config.{0}.globaltrace.file.default";

        // Keys of the settings
        public const string CST_BDEBUG_KEY = "config.{0}.debug";
        /// <summary>
        /// GetTempDirectory reads this path, from the global config when the module config lacks
        /// it, and creates the folder before returning it.
        /// </summary>
        public const string CST_MODULE_TEMP_DIRECTORY_KEY = "config.{0}.temp.directory";
        public const string CST_MODULE_TRACE_DIRECTORY_KEY = "config.{0}.trace.directory";
        /// <summary>
        /// GetModuleTrace throws ArgumentException when a config has no trace type. A non-null
        /// Config.NewTraceFilename wins over the filename key.
        /// </summary>
        public const string CST_MODULE_TRACE_TYPE_KEY = "config.{0}.trace.type";
        public const string CST_MODULE_TRACE_FILENAME_KEY = "config.{0}.trace.filename";
        /// <summary>
        /// Optional: without it, GetResource uses the default resources directory.
        /// </summary>
        public const string CST_MODULE_RESOURCES_DIRECTORY_KEY = "config.{0}.resources.directory";
        public const string CST_MODULE_RESOURCES_LANG_DIRECTORY_KEY = "config.{0}.resources.language.directory";
        public const string CST_MODULE_RESOURCES_LANG_TYPE_KEY = "config.{0}.resources.language.type";
        /// <summary>
        /// Read with the global config as fallback. When both lack it, CST_DEFAULT_LANG is used.
        /// </summary>
        public const string CST_MODULE_RESOURCES_LANG_KEY = "config.{0}.resources.language.lang";
        public const string CST_MODULE_RESOURCES_INTEF_LANG_KEY = "config.{0}.resources.language.intef";
        public const string CST_MODULE_RESOURCES_DICTIONARY_DIRECTORY_KEY = "config.{0}.resources.dictionary.directory";
        public const string CST_MODULE_COMM_TIMEOUT_SHORT_KEY = "config.{0}.comm.timeout.short";
        public const string CST_MODULE_COMM_TIMEOUT_LONG_KEY = "config.{0}.comm.timeout.long";
        /// <summary>
        /// Port, user, authentication and default runtime each have both an adxd key and an
        /// adxadmin key.
        /// </summary>
        public const string CST_MODULE_ADXD_PORT = "config.{0}.adxd.port";
        public const string CST_MODULE_OLD_ADXD_PORT = "config.{0}.adxadmin.port";
        public const string CST_MODULE_ADXD_USER = "config.{0}.adxd.user";
        public const string CST_MODULE_OLD_ADXD_USER = "config.{0}.adxadmin.user";
        public const string CST_MODULE_ADXD_AUTHENTICATION_MODE = "config.{0}.adxd.authentication";
        public const string CST_MODULE_ALL_ADXD_AUTHENTICATION_MODE = "config.{0}.adxadmin.authentication";
        public const string CST_MODULE_ADXD_DEFAULT_RUNTIME = "config.{0}.adxd.defaultruntime";
        public const string CST_MODULE_ALL_DEFAULT_RUNTIME = "config.{0}.adxadmin.defaultruntime";
        public const string CST_MODULE_EDITOR_FILE_KEY = "config.{0}.editor.file";
        public const string CST_MODULE_VERBOSE_VALFIL = "config.{0}.valfil.verbose";
        public const string CST_MODULE_AURORA_POSTGRES = "config.{0}.database.aurorapostgres";

        /// <summary>
        /// Messages of the exit codes.
        /// </summary>
        public static readonly ErrorList CST_SADFSQ_ERROR_LIST = new ErrorList();

        /// <summary>
        /// Message of each exit code; a code without its own message gets a generic one.
        /// </summary>
        public class ErrorList
        {
            /// <summary>
            /// Any int is accepted. Codes 20, 27 and 58 have their own message, and every other
            /// code, zero and negatives included, gets the generic form. For example, 5 gives Error
            /// 5.
            /// </summary>
            public string this[int pnCode]
            {
                get
                {
                    switch (pnCode)
                    {
                        case 20: return "Error 20: the config file could not be created.";
                        case 27: return "Error 27: the config file could not be loaded.";
                        case 58: return "Error 58: the text file of the language could not be loaded.";
                        default: return "Error " + pnCode + ".";
                    }
                }
            }
        }
    }
}
