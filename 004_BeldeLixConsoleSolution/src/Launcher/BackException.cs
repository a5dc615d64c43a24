using System;

namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// Thrown when the user goes back to the main menu of the prompt mode.
    /// </summary>
    public class BackException : Exception
    {
        /// <summary>
        /// The exception with its message.
        /// </summary>
        public BackException(string pstrMessage) : base(pstrMessage)
        {
        }
    }
}
