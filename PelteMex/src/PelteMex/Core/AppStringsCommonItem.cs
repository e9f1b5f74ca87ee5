namespace PelteMex.Core
{
    /// <summary>
    /// Places, in the app's string table (IAppManagerUI.AppStrings), of the strings the engine itself
    /// shows; the host fills them.
    /// </summary>
    public enum AppStringsCommonItem
    {
        LabelSound,
        TextFiles,
    }
}
