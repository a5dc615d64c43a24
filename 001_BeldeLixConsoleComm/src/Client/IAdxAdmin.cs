using System;
using BeldeLix.Console.AdxComponents;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Session with the admin server of one host.
    /// </summary>
    public interface IAdxAdmin : IFSServer, IDisposable
    {
        /// <summary>File transfer and commands on the host.</summary>
        ISadFsq AdxSadfsqCli { get; }

        /// <summary>Environment queries on the host.</summary>
        IAdxdWhat AdxdWhatCli { get; }

        /// <summary>Reads the components installed on the host (inst/adxinstalls.xml).</summary>
        string GetAdxInstall(out CAdxInstall pInstall);

        /// <summary>Writes the components installed on the host.</summary>
        string SetAdxInstall(CAdxInstall pInstall);

        /// <summary>Reads the solutions registered on the host (inst/ListSolutions.xml).</summary>
        string GetListSolutions(out CAdxSolutionList pList);

        /// <summary>Writes the solutions registered on the host.</summary>
        string SetSaveListSolutions(CAdxSolutionList pList);
    }
}
