using System;
using System.Collections.Generic;
using System.Xml;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Configuration
{
    /// <summary>
    /// A configurator of a solution component, run by the console or by a progress window.
    /// </summary>
    public interface IAdxConfigurator
    {
        /// <summary>
        /// Checks run before the configuration; false aborts it.
        /// </summary>
        bool LaunchPreAction(List<string> args);

        /// <summary>
        /// Runs the configuration to its end.
        /// </summary>
        void LaunchConfigurator();

        /// <summary>
        /// Raised each time the progress document changes.
        /// </summary>
        event EventHandler ProgressChanged;

        /// <summary>
        /// Progress document: /progress/header/endtime and one /progress/step (task, status) per step.
        /// </summary>
        XmlDocument XmlProgress { get; }

        /// <summary>
        /// The parameters of the configuration, one "key=value" a line.
        /// </summary>
        string ConfiguratorParameters { get; }

        /// <summary>
        /// Trace of the configuration.
        /// </summary>
        IMonitoredTrace ConfiguratorTrace { get; }
    }
}
