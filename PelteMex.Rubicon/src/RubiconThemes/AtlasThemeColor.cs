namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Order sets the numeric value of each slot; reordering changes saved theme colour indexes.
    /// </summary>
    internal enum AtlasThemeColor
    {
        Background1, // Background Primary
        Text1, // Text Primary
        Background2, // Background Secondary
        Text2, // Text Secondary
        Accent1, // 1 Highlight 1
        Accent2, // 2 Highlight 2
        Accent3, // 3 Highlight 3
        Accent4, // 4 Highlight 4
        Accent5, // 5 Highlight 5
        Accent6 // 6 Highlight 6
    }
}
