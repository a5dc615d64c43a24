using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Help;
using BeldeLix.Console.Resources.Texts;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Resources
{
    /// <summary>
    /// Kinds of resource files read by GetResource.
    /// </summary>
    public enum ResourceTypes
    {
        ICON,
        IMAGE,
        HELP
    }

    /// <summary>
    /// Gives the traces, the texts, the temporary directory and the resource files of a config.
    /// </summary>
    public static class ResourceHelper
    {
        private static readonly Dictionary<string, IText> _texts = new Dictionary<string, IText>();

        /// <summary>
        /// Value of a setting of the config, else of the global config.
        /// </summary>
        private static string GetSetting(Config pConfig, string pstrKey)
        {
            string strValue = pConfig.GetValue(pConfig.GetModuleParameter(pstrKey));
            if (strValue == null && !ConfigCST.CST_DEFAULT_CONFIG.Equals(pConfig.CONFIGNAME))
            {
                Config global = Config.GetConfig();
                strValue = global.GetValue(global.GetModuleParameter(pstrKey));
            }
            return strValue;
        }

        /// <summary>
        /// Trace of the config, from its trace settings; throws when the config has none.
        /// </summary>
        public static ITrace GetModuleTrace(Config pConfig)
        {
            string strType = pConfig.GetValue(pConfig.GetModuleParameter(ConfigCST.CST_MODULE_TRACE_TYPE_KEY));
            if (strType == null)
            {
                throw new ArgumentException("No trace type in config " + pConfig.CONFIGNAME);
            }
            string strFilename = Config.NewTraceFilename
                ?? pConfig.GetValue(pConfig.GetModuleParameter(ConfigCST.CST_MODULE_TRACE_FILENAME_KEY));
            return TraceFactory.GetTrace(strType, pConfig.GetValue(pConfig.GetModuleParameter(ConfigCST.CST_MODULE_TRACE_DIRECTORY_KEY)), strFilename);
        }

        /// <summary>
        /// Texts of the language of the config, read from lang/&lt;lang&gt;.xml; null when the file is missing.
        /// </summary>
        public static IText GetText(Config pConfig)
        {
            string strLang = GetSetting(pConfig, ConfigCST.CST_MODULE_RESOURCES_LANG_KEY) ?? ConfigCST.CST_DEFAULT_LANG;
            string strFile = GetSetting(pConfig, ConfigCST.CST_MODULE_RESOURCES_LANG_DIRECTORY_KEY)
                + Config.LocalPlatformSep + strLang.ToLower() + ".xml";
            lock (_texts)
            {
                if (!_texts.TryGetValue(strFile, out IText text))
                {
                    if (!File.Exists(strFile))
                    {
                        return null;
                    }
                    text = new XMLFileText(strFile);
                    _texts[strFile] = text;
                }
                return text;
            }
        }

        /// <summary>
        /// Temporary directory of the config, created when missing.
        /// </summary>
        public static string GetTempDirectory(Config pConfig)
        {
            string strDir = GetSetting(pConfig, ConfigCST.CST_MODULE_TEMP_DIRECTORY_KEY);
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        /// <summary>
        /// Directory of the resources shipped beside the program.
        /// </summary>
        public static string GetDefaultResourcesDirectory()
        {
            return Config.DEFAULTCONFIGHOME + Config.LocalPlatformSep + ConfigCST.CST_DEFAULT_RESOURCES_DIRECTORY;
        }

        /// <summary>
        /// A random name for a temporary file.
        /// </summary>
        public static string getRandomTmpName()
        {
            return "tmp" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>
        /// A resource file of the resources directory: an Icon, an Image or a HelpObject; null when the file is missing.
        /// </summary>
        public static object GetResource(ResourceTypes pType, string pstrName, Config pConfig)
        {
            string strDir = GetSetting(pConfig, ConfigCST.CST_MODULE_RESOURCES_DIRECTORY_KEY) ?? GetDefaultResourcesDirectory();
            string strFile = strDir + Config.LocalPlatformSep + pstrName;
            switch (pType)
            {
                case ResourceTypes.HELP:
                    return new HelpObject(strFile, pConfig);
                case ResourceTypes.ICON:
                    return File.Exists(strFile) ? new Icon(strFile) : null;
                default:
                    return File.Exists(strFile) ? Image.FromFile(strFile) : null;
            }
        }
    }
}
