using System;

namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Another name of a command-line switch.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CommandLineAliasAttribute : Attribute
    {
        /// <summary>
        /// The alias pstrAlias of the switch of the property.
        /// </summary>
        public CommandLineAliasAttribute(string pstrAlias)
        {
            Alias = pstrAlias;
        }

        /// <summary>The alias (compared without case).</summary>
        public string Alias { get; private set; }
    }
}
