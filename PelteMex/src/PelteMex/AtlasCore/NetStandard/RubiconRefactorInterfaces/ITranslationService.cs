/*
 * Translates a TranslatableString synchronously or asynchronously, gives a CultureInfo, and clears
 * the translation cache.
 */
using Common.NetStandard.RubiconInterface;
using System.Globalization;
using System.Threading.Tasks;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public interface ITranslationService
    {
        void ResetCache();
        Task<string> TranslateAsync(TranslatableString translatable);
        string Translate(TranslatableString translatable);
        CultureInfo GetCultureInfo();
    }
}
