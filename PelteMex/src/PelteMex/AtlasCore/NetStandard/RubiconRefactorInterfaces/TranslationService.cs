namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Holds the translation service the host registers at start, for code that has no other way
    /// to reach it.
    /// </summary>
    public static class TranslationService
    {
        public static ITranslationService Instance { get; private set; }

        public static void SetInstance(ITranslationService translationService)
        {
            Instance = translationService;
        }
    }
}
