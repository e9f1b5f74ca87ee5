namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Used to is determine whether the query is for an open or save action
    /// </summary>
    public enum QueryFileServiceType
    {
        /// <summary>
        /// Open asks for an existing file; Save asks for a file to write.
        /// </summary>
        Open,
        Save
    };
}
