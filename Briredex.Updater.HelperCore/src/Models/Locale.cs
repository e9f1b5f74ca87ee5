namespace Briredex.Updater.HelperCore.Models
{
    /// <summary>
    /// The languages that have a file under Assets/i18n.
    /// </summary>
    public enum Locale
    {
        EN,
        DE
    }
}
