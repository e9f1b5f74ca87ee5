using System;
using PelteMex.Atom;

namespace PelteMex.Themes
{
    /// <summary>
    /// A theme: its class table, its palette and the text formatting its controls start from.
    /// </summary>
    public interface ITheme
    {
        Guid UniqueID { get; }

        IClassCollection Classes { get; }

        ThemeIndexCollection<ThemeColor> Colors { get; }

        TextFormatting DefaultTextFormatting { get; }

        string ColorName(ThemeColorRef clrRef);
    }
}
