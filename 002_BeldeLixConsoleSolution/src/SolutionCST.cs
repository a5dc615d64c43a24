/*
 * Holds the string constants of the solution module: the name of its settings, the setting keys it
 * reads through a config, one key read from a component, and the default file names of its
 * dictionaries. The dictionary keys and files cover the application, Syracuse, three runtime kinds
 * (main, full and test) and four database types.
 */
namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Constants of the solution module: the keys of its settings and the names of its dictionary files.
    /// </summary>
    /// <remarks>A key holding {0} is formatted with the config name by Config.GetModuleParameter.</remarks>
    public static class SolutionCST
    {
        // Name of the module's settings (Config.GetConfig)
        public const string CST_MODULE_CONFIG_NAME = "solution";

        // The console's own list of solutions, in the settings folder
        public const string CST_DEFAULT_SOLUTION_LIST_FILE = "ListSolutions.xml";

        // Keys of the settings
        public const string CST_MODULE_SOLUTION_NOCOMPRESSION_KEY = "config.{0}.solution.folder.nocompression";
        /// <summary>
        /// With the config name console, this key becomes
        /// config.console.solution.folder.compressionlevel.
        /// </summary>
        public const string CST_MODULE_SOLUTION_COMPRESSIONLEVEL_KEY = "config.{0}.solution.folder.compressionlevel";
        public const string CST_MODULE_SOLUTION_FORCEIMPORT_ENABLED_KEY = "config.{0}.solution.forceimport";
        public const string CST_MODULE_SOLUTION_FORCECREATE_ENABLED_KEY = "config.{0}.solution.forcecreate";
        public const string CST_MODULE_APPLICATION_REUSE_ENABLED_KEY = "config.{0}.solution.application.reuse";
        public const string CST_MODULE_DATABASE_MSSQLSERVER_ENABLED_KEY = "config.{0}.solution.database.mssqlserver";
        public const string CST_MODULE_DICTIONARY_APPLICATION_KEY = "config.{0}.solution.dictionary.application";
        public const string CST_MODULE_DICTIONARY_SYRACUSE_KEY = "config.{0}.solution.dictionary.syracuse";
        public const string CST_MODULE_DICTIONARY_RUNTIME_MAIN_KEY = "config.{0}.solution.dictionary.runtime.main";
        public const string CST_MODULE_DICTIONARY_RUNTIME_FULL_KEY = "config.{0}.solution.dictionary.runtime.full";
        public const string CST_MODULE_DICTIONARY_RUNTIME_TEST_KEY = "config.{0}.solution.dictionary.runtime.test";
        /// <summary>
        /// The last part of each database dictionary key is the lower-case form of a type that
        /// SolutionSqlScriptsPanel switches on: oracle, sqlserver, azurepool or postgresql.
        /// </summary>
        public const string CST_MODULE_DICTIONARY_ORACLE_KEY = "config.{0}.solution.dictionary.database.oracle";
        public const string CST_MODULE_DICTIONARY_SQLSERVER_KEY = "config.{0}.solution.dictionary.database.sqlserver";
        /// <summary>
        /// The constant name says SQLSERVER_AZURE, while the key and the matching file both use
        /// azurepool.
        /// </summary>
        public const string CST_MODULE_DICTIONARY_SQLSERVER_AZURE_KEY = "config.{0}.solution.dictionary.database.azurepool";
        public const string CST_MODULE_DICTIONARY_POSTGRESQL_KEY = "config.{0}.solution.dictionary.database.postgresql";

        // Keys of a component
        public const string CST_COMPONENT_DATABASE_MANUALCONF_KEY = "component.database.manualconf";

        // Dictionary files
        public const string CST_DEFAULT_DICTIONARY_APPLICATION_FILE = "application.xml";
        /// <summary>
        /// Bare file names with no folder part.
        /// </summary>
        public const string CST_DEFAULT_DICTIONARY_SYRACUSE_FILE = "syracuse.xml";
        /// <summary>
        /// Each of the main, full and test runtime kinds has its own file here and its own setting
        /// key above.
        /// </summary>
        public const string CST_DEFAULT_DICTIONARY_RUNTIME_MAIN_FILE = "runtime_main.xml";
        public const string CST_DEFAULT_DICTIONARY_RUNTIME_FULL_FILE = "runtime_full.xml";
        public const string CST_DEFAULT_DICTIONARY_RUNTIME_TEST_FILE = "runtime_test.xml";
        /// <summary>
        /// Database dictionary files are database_ followed by the same type name that ends their
        /// setting key.
        /// </summary>
        public const string CST_DEFAULT_DICTIONARY_ORACLE_FILE = "database_oracle.xml";
        public const string CST_DEFAULT_DICTIONARY_SQLSERVER_FILE = "database_sqlserver.xml";
        public const string CST_DEFAULT_DICTIONARY_SQLSERVER_AZURE_FILE = "database_azurepool.xml";
        public const string CST_DEFAULT_DICTIONARY_POSTGRESQL_FILE = "database_postgresql.xml";
    }
}
