/*
 * Maps a few font family names, matched case-insensitively, to the family name the renderer uses;
 * AtomFont passes every family through it.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    public static class FontMapHelper
    {
        static IReadOnlyDictionary<string, string> FontMap { get; set; } = new Dictionary<string, string>
        {
            { "comic sans ms", "ComicSans" },
            { "comic sans", "ComicSans" },
        };

        public static string GetFont(string fontName)
        {
            // fontName must not be null; "Comic Sans MS" becomes ComicSans, and any unmapped name
            // comes back as given.
            if (FontMap.ContainsKey(fontName.ToLower()))
                return FontMap[fontName.ToLower()];

            return fontName;
        }
    }
}
