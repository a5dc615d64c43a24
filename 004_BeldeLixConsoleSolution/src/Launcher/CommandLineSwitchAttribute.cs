using System;

namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Names a property as a command-line switch (-name:value or /name:value); assigning the switch sets the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CommandLineSwitchAttribute : Attribute
    {
        /// <summary>
        /// A switch pstrName described by pstrDescription in the help.
        /// </summary>
        public CommandLineSwitchAttribute(string pstrName, string pstrDescription)
        {
            Name = pstrName;
            Description = pstrDescription;
        }

        /// <summary>Name of the switch (compared without case).</summary>
        public string Name { get; private set; }

        /// <summary>Description of the switch in the help.</summary>
        public string Description { get; private set; }
    }
}
