using System.IO;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Provides file access scoped to the brevity language directory
    /// </summary>
    public interface ILanguageFileProvider
    {
        /// <summary>
        /// Names are resolved inside the language directory.
        /// </summary>
        Stream OpenRead(string name);
        Stream OpenWrite(string name);

        bool Exists(string name);
    }
}
