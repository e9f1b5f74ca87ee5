namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// Indices into AppManagerUI.AppStrings. The engine reads some by number: 16 is the user's
    /// templates folder, 17 the user's projects folder and 20 the shared templates folder.
    /// </summary>
    public enum AppStrId
    {
        ApplicationName,
        RegistryClientName,
        WindowTitle,
        PlayMode,
        BoardmakerConnect,
        HelpURL,
        RemoteAppMutex,
        RemoteApp,
        RegistryAppName,
        RecentProjectTemplatesKeyword,
        RecentPageTemplatesKeyword,
        RecentProjectsKeyword,
        MosbyCopyright,
        HTMLUserGuide,
        PdfUserGuide,
        UserDataPath,
        UserTemplatesPath,
        UserProjectsPath,
        UserGadgetsPath,
        SharedDataPath,
        SharedTemplatesPath,
        SharedGadgetsPath,
        SharedDocsPath,
        SharedSoundsPath,
        SharedVideosPath,
        UserRecordingsPath,
        UserTextFilesPath,
        MaxStringId,
    }
}
