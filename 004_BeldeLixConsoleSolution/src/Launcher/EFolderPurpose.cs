using BeldeLix.Console.Solution.Configurators;

namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// What a FolderConfigurator run does with a folder.
    /// </summary>
    public enum EFolderPurpose
    {
        /// <summary>Imports a folder of another solution into the target solution.</summary>
        IMPORT_TARGETFOLDER = FolderConfigurator.CST_REMOTEIMPORT_OR_DUP_FOLDER
    }
}
