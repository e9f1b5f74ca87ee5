/*
 * Derives the default theme and replaces only its id, its display name and its palette. The style
 * set, the four button setups and the control classes all come from the BmsDfltTheme constructor.
 * The palette has white backgrounds, black text, and accents in black and two greys, with Accent4
 * to Accent6 repeating Accent1 to Accent3.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The default theme in black, white and greys, for printing and high contrast.
    /// </summary>
    public class BmsBlackAndWhiteTheme : BmsDfltTheme
    {
        protected override Guid GetThemeGuid()
        {
            // The base constructor calls this override and stores the result as the theme's id.
            // The call comes before this class's constructor body runs.
            return new Guid("91AB575A-2759-46AF-983C-683904CA9075");
        }

        public override string FriendlyName
        {
            get { return "Black and White Theme"; }
        }

        public BmsBlackAndWhiteTheme(Theme parentTheme) : base(parentTheme)
        {
        }

        protected override ThemeColor[] GetThemeColors()
        {
            // Keeps the base's ten entries in the same order, because the base passes positions 4
            // to 9 (Accent1 to Accent6 here) to GeneratePropertySet.
            return new ThemeColor[] {
                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 255)),
                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.FromArgb(255, 0, 0, 0)),
                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 255, 255, 255)),
                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.FromArgb(255, 0, 0, 0)),
                new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255, 0, 0, 0)),
                new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 64, 64, 64)),
                new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 128, 128, 128)),
                new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 0, 0, 0)),
                new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 64, 64, 64)),
                new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255, 128, 128, 128))
            };
        }
    }
}
