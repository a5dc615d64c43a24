namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// The choices of the prompt mode's main menu (the numbers the user types).
    /// </summary>
    public enum Menu
    {
        /// <summary>Shows the menu again.</summary>
        AfficherMenu = 0,
        ListSolutions = 1,
        CreateSolution = 2,
        ImportSolution = 3,
        RemoveSolution = 4,
        ConnectSolution = 5,
        RuntimeEngines = 9,
        ExportFolder = 10,
        ImportFolder = 11,
        CopyFolder = 13,
        ImportFolderRemote = 14,
        ChangePassword = 15,
        EditParams = 16,
        ConfigureDatabase = 18,
        ConfigureMain = 19,
        ConfigureApplication = 20,
        PwdCrypt = 23,
        /// <summary>Decrypts a password (not shown in the menu).</summary>
        PwdDecrypt = 24,
        /// <summary>Decodes a web server passphrase (not shown in the menu).</summary>
        PasswordDecryptorWebService = 25,
        ImportArchiveRemoteFolder = 26,
        DeleteFolder = 27,
        DoAINSTCONS = 28,
        DoAINSTALL = 29,
        GenerateBatchScript = 30,
        ReadUpdateScripts = 31,
        UnconfigureSolution = 32,
        ShowAdvancedFeatures = 35,
        AboutHelp = 49,
        Quitter = 50
    }
}
