namespace PelteMex.Rubicon.RichText
{
    /// <summary>
    /// Delegate for OnTextPropsChanged
    /// </summary>
    public delegate void TextPropsChangedEventHandler(TextProps properties);
}
