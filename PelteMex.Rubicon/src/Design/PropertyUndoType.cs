namespace PelteMex.Rubicon.Design
{
    /// <summary>
    /// How a property change made through the designer goes onto the undo stack.
    /// </summary>
    public enum PropertyUndoType
    {
        AddProperty,
    }
}
