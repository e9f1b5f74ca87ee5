namespace PelteMex.Core
{
    /// <summary>
    /// A file dialog filter: a name to show and the extensions it takes, each with its dot.
    /// </summary>
    public class FileExtInfo
    {
        public FileType Type { get; }
        public string FriendlyName { get; }
        public string[] ExtensionList { get; }

        public FileExtInfo(FileType type, string friendlyName, params string[] extensionList)
        {
            Type = type;
            FriendlyName = friendlyName;
            ExtensionList = extensionList;
        }
    }
}
