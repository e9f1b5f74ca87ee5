using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// The symbol library folder on disk: the lexicon file, and a file per symbol library. A
    /// library file marked read-only on disk is opened read-only.
    /// </summary>
    public class FileSystemSymbolFileProvider : ISymbolFileProvider
    {
        public const string BrevityFileName = "Brevity.dat";

        private readonly string _folderPath;

        public FileSystemSymbolFileProvider(string folderPath)
        {
            _folderPath = folderPath;
        }

        public string BrevityLanguagePath => Path.Combine(_folderPath, BrevityFileName);

        public IEnumerable<SymbolFileInfo> GetSymbolFiles(string libraryExtension)
        {
            if (!Directory.Exists(_folderPath))
                return Enumerable.Empty<SymbolFileInfo>();
            return Directory.GetFiles(_folderPath, "*" + libraryExtension)
                .OrderBy(f => f)
                .Select(f => new SymbolFileInfo(f, (File.GetAttributes(f) & FileAttributes.ReadOnly) != 0))
                .ToList();
        }

        public void Delete(SymbolFileInfo symbolFile)
        {
            File.Delete(symbolFile.FullPath);
        }
    }
}
