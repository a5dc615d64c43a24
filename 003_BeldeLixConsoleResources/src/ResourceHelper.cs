using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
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
        /// A resource file of the resources directory: an Icon, an Image or a HelpObject; a blank icon or image
        /// (of the size ending the file name, e.g. help16.ico, else 16) when the file is missing.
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
                    return File.Exists(strFile) ? new Icon(strFile) : GetBlankIcon(GetSizeInName(pstrName));
                default:
                    return File.Exists(strFile) ? Image.FromFile(strFile) : new Bitmap(GetSizeInName(pstrName), GetSizeInName(pstrName));
            }
        }

        // Size written at the end of a resource name (folders32.ico gives 32), else 16.
        private static int GetSizeInName(string pstrName)
        {
            Match match = Regex.Match(Path.GetFileNameWithoutExtension(pstrName ?? string.Empty), @"(\d+)$");
            return match.Success ? int.Parse(match.Groups[1].Value) : 16;
        }

        // A transparent square icon of pnSize pixels, written as a one-image .ico (32 bits, with its mask) in memory.
        private static Icon GetBlankIcon(int pnSize)
        {
            int nPixels = pnSize * pnSize * 4;
            int nMask = ((pnSize + 31) / 32) * 4 * pnSize;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write((byte)(pnSize >= 256 ? 0 : pnSize));
            writer.Write((byte)(pnSize >= 256 ? 0 : pnSize));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(40 + nPixels + nMask);
            writer.Write(22);
            writer.Write(40);
            writer.Write(pnSize);
            writer.Write(pnSize * 2);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(0);
            writer.Write(nPixels + nMask);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(new byte[nPixels]);
            byte[] mask = new byte[nMask];
            for (int i = 0; i < nMask; i++)
            {
                mask[i] = 0xFF;
            }
            writer.Write(mask);
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
