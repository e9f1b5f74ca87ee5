namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// The buttons a message box shows.
    /// </summary>
    public enum MessageBoxButtons
    {
        OK,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel,
    }

    /// <summary>
    /// The icon a message box shows.
    /// </summary>
    public enum MessageBoxIcon
    {
        None,
        Error,
        Question,
        Warning,
        Information,
    }

    /// <summary>
    /// Which of a message box's buttons is the default.
    /// </summary>
    public enum MessageBoxDefaultButton
    {
        Button1,
        Button2,
        Button3,
    }
}
