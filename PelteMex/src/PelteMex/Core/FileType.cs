namespace PelteMex.Core
{
    /// <summary>
    /// The kinds of file the program opens and saves, each with its extensions in FileExtensionManager.
    /// </summary>
    public enum FileType
    {
        Project,
        ProjectTemplate,
        TmplSample,
        Gadget,
        Activity,
        Assessment,
        Item,
        FillMyBoard,
        FileTypeText,
        Sound,
        PNG
    }
}
