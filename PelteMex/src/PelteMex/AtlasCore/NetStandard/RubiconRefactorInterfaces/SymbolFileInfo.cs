using System.IO;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// One symbol library file: its name, where it is, and whether it may be written.
    /// </summary>
    public class SymbolFileInfo
    {
        public string Name { get; }
        public string FullPath { get; }
        public bool IsReadOnly { get; }

        public SymbolFileInfo(string fullPath, bool isReadOnly)
        {
            FullPath = fullPath;
            Name = Path.GetFileName(fullPath);
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// A read-only file is opened for reading only; the caller owns the stream.
        /// </summary>
        public Stream Open()
        {
            return IsReadOnly
                ? new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read)
                : new FileStream(FullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
        }
    }
}
