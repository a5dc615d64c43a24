/*
 * Checks that a module's settings file under CONFIGHOME is read by Config.GetConfig with the
 * module name, and that texts come from the English language file.
 */
using System.IO;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using Xunit;

namespace BeldeLix.Console.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ModuleSettingIsReadFromItsFile()
        {
            Config.GetConfig();
            File.WriteAllText(Path.Combine(Config.CONFIGHOME, "testmodule.xml"),
                "<config><testmodule><adxd><port>1999</port></adxd></testmodule></config>");

            Config cfg = Config.GetConfig("testmodule");

            // GetModuleParameter fills the module name into a key pattern such as
            // config.{0}.nosuchkey, and a key missing from the file reads as null.
            Assert.Equal("1999", cfg.GetValue(cfg.GetModuleParameter(ConfigCST.CST_MODULE_ADXD_PORT)));
            Assert.Null(cfg.GetValue(cfg.GetModuleParameter("config.{0}.nosuchkey")));
        }

        [Fact]
        public void TextsComeFromTheLanguageFile()
        {
            var texts = ResourceHelper.GetText(Config.GetConfig());

            Assert.Equal("eng", texts.GetLang());
            Assert.Equal("Administration console", texts.GetText("frmConsole"));
            // An unknown id yields a placeholder text naming the id, not null.
            Assert.Equal("Text not found [noSuchId]", texts.GetText("noSuchId"));
        }
    }
}
