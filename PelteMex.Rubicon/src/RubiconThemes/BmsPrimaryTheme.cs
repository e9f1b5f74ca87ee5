/*
 * Derives the default theme and replaces only its id, its display name and its palette, so
 * everything else comes from the BmsDfltTheme constructor. The palette pairs a pale background and
 * white with black and dark blue text, and its six accents are distinct strong hues.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The default theme in strong primary colours.
    /// </summary>
    public class BmsPrimaryTheme : BmsDfltTheme
    {
        protected override Guid GetThemeGuid()
        {
            // The base constructor stores this id as _uniqueID; it differs from the ids of the
            // default and the black and white themes.
            return new Guid("81F508C4-9818-4CAE-8E9B-C0FD66EE0DDF");
        }

        public override string FriendlyName
        {
            get { return "Primary Colors Theme"; }
        }

        public BmsPrimaryTheme(Theme parentTheme) : base(parentTheme)
        {
        }

        protected override ThemeColor[] GetThemeColors()
        {
            // Keeps the base's ten entries in the same order, because the base passes positions 4
            // to 9 (the accents) to GeneratePropertySet.
            return new ThemeColor[] {
                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 224)),
                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.FromArgb(255, 0, 0, 0)),
                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 255, 255, 255)),
                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.FromArgb(255, 0, 0, 160)),
                new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255, 255, 0, 0)),
                new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 0, 0, 255)),
                new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 255, 220, 0)),
                new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 0, 176, 0)),
                new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 255, 128, 0)),
                new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255, 128, 0, 192))
            };
        }
    }
}
