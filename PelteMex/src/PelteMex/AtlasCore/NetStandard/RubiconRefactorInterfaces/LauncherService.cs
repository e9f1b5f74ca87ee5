namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Holds the launcher service the host registers at start, for code that has no other way to
    /// reach it.
    /// </summary>
    public static class LauncherService
    {
        public static ILauncherService Instance { get; private set; }

        public static void SetInstance(ILauncherService launcherService)
        {
            Instance = launcherService;
        }
    }
}
