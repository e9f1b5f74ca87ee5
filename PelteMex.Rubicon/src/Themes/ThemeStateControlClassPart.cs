namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// The parts of a check box or radio button, the index into a state control's parts.
    /// </summary>
    public enum ThemeStateControlClassPart
    {
        Background,
        CheckFrame,
        Check,
        RadioFrame,
        Radio,
        ToggleSetOnText,
        ToggleSetOnImage,
        ToggleSetOffText,
        ToggleSetOffImage
    }

    /// <summary>
    /// The state control classes a theme can group its subclasses under.
    /// </summary>
    public enum StateControlClassId
    {
        Primary
    }

    /// <summary>
    /// The check box renderer's names for the state control parts.
    /// </summary>
    public static class ThemeParts
    {
        public const int Background = (int)ThemeStateControlClassPart.Background;
        public const int CheckSymPlacementAtom = (int)ThemeStateControlClassPart.CheckFrame;
        public const int CheckBoxGraphic = (int)ThemeStateControlClassPart.Check;
        public const int SmsHotspotGraphic = (int)ThemeStateControlClassPart.RadioFrame;
        public const int Icon = (int)ThemeStateControlClassPart.Radio;
    }
}
