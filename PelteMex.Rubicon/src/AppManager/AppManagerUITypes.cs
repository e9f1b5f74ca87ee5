namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// What a new-page question asks for: a page of the project or a popup.
    /// </summary>
    public enum NewPageQueryType
    {
        Page,
        Popup,
    }

    /// <summary>
    /// Which part of the status bar a status text goes to.
    /// </summary>
    public enum StatusTextType
    {
        General,
        Coordinates,
    }
}
