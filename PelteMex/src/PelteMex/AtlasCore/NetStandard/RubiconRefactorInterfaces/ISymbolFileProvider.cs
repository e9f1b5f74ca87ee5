/*
 * Lists symbol files by library extension, deletes one, and gives the language path.
 */
using System.Collections.Generic;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public interface ISymbolFileProvider
    {
        string BrevityLanguagePath { get; }

        IEnumerable<SymbolFileInfo> GetSymbolFiles(string libraryExtension);
        void Delete(SymbolFileInfo symbolFile);
    }
}
