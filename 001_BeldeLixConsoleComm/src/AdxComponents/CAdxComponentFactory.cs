using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// Creates components.
    /// </summary>
    public static class CAdxComponentFactory
    {
        /// <summary>
        /// New component of a family; with defaults, it holds the family's keys servername, path, version and installstatus, empty.
        /// </summary>
        public static IAdxComponent GetAdxComponentFromType(string pstrFamily, bool pbWithDefaults, Config pcfgConfig)
        {
            IAdxComponent component = new CAdxComponent(pcfgConfig) { Family = pstrFamily };
            if (pbWithDefaults)
            {
                component.ServerName = string.Empty;
                component.Path = string.Empty;
                component.Version = string.Empty;
                component.Status = CAdxComponentStatus.STATUS_NOT_SET;
            }
            return component;
        }
    }
}
