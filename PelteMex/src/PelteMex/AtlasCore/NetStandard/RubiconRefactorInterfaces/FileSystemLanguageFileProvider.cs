/*
 * Maps language file names to files in a Languages subfolder of the folder given at construction,
 * using System.IO for reads, writes and existence checks.
 */
using System.IO;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// The "Languages" folder beside the lexicon file in the symbol library folder.
    /// </summary>
    public class FileSystemLanguageFileProvider : ILanguageFileProvider
    {
        private readonly string _languagesPath;

        public FileSystemLanguageFileProvider(string symbolLibraryFolderPath)
        {
            _languagesPath = Path.Combine(symbolLibraryFolderPath, "Languages");
        }

        public Stream OpenRead(string name)
        {
            return File.OpenRead(Path.Combine(_languagesPath, name));
        }

        public Stream OpenWrite(string name)
        {
            // The folder is created when a file is first written, so saving works before any
            // language file exists. Reads and Exists do not create it.
            Directory.CreateDirectory(_languagesPath);
            // File.Create truncates an existing file of that name.
            return File.Create(Path.Combine(_languagesPath, name));
        }

        public bool Exists(string name)
        {
            return File.Exists(Path.Combine(_languagesPath, name));
        }
    }
}
