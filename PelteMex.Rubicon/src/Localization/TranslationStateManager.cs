/*
 * On a language change, drops the translation service's cached strings and asks every open main
 * window to redraw, so text is looked up again. The windows come from an IAppManagerUI resolved
 * from the Autofac lifetime scope.
 */
using Autofac;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Localization
{
    public class TranslationStateManager
    {
        public TranslationStateManager(ITranslationService translationService, ILifetimeScope lifetimeScope)
        {
            _translationService = translationService;
            _lifetimeScope = lifetimeScope;
        }

        public void SetCurrentLanguage(string languageId)
        {
            _translationService.ResetCache();

            // ResolveOptional returns null when no IAppManagerUI is registered; in that case only
            // the cache is cleared.
            var appManagerUi = _lifetimeScope.ResolveOptional<IAppManagerUI>();
            if (appManagerUi == null)
                return;
            // The null-conditional calls skip null hosts and hosts without a main window.
            foreach (var mainWindowHost in appManagerUi.OpenWindows)
                mainWindowHost?.MainWindow?.Invalidate();
        }

        private readonly ITranslationService _translationService;
        private readonly ILifetimeScope _lifetimeScope;
    }
}
