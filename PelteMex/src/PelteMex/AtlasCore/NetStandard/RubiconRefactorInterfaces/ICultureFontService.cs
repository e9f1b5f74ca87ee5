/*
 * Gives the default font family for a culture.
 */
using System.Globalization;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public interface ICultureFontService
    {
        string GetDefaultFontFamilyForCulture(CultureInfo cultureInfo);
    }
}
