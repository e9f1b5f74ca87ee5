/*
 * Folder paths the application reads and writes, grouped into application-wide, per-user and
 * shared sets, plus providers for symbol files and language files and the prediction data folders.
 * Every path is a read-only string.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public interface IFilePathService
    {
        string ApplicationPath { get; }
        string ApplicationDataPath { get; }
        string TempDataPath { get; }
        string LogsPath { get; }

        /// <summary>
        /// Per-user folders for documents, projects, recordings and other user content.
        /// </summary>
        string UserDataPath { get; }
        string UserDocumentsPath { get; }
        string UserTemplatesPath { get; }
        string UserProjectsPath { get; }
        string UserGadgetsPath { get; }
        string UserRecordingsPath { get; }
        string UserTextFilesPath { get; }
        string SymbolLibraryFolderPath { get; }
        string SymbolLibraryDownloadFolderPath { get; }
        string SharedDataPath { get; }

        /// <summary>
        /// Shared and static folders, including Vox data and engine and the fonts.
        /// </summary>
        string StaticTemplatesPath { get; }
        string SharedGadgetsPath { get; }
        string SharedDocsPath { get; }
        string SharedSoundsPath { get; }
        string SharedVideosPath { get; }
        string VoxDataPath { get; }
        string VoxEnginePath { get; }
        string SharedTemplatesPath { get; }
        string FontsPath { get; }

        ISymbolFileProvider SymbolFileProvider { get; }

        ILanguageFileProvider LanguageFileProvider { get; }

        string PredictionStaticDataPath { get; }
        string PredictionWorkingDataPath { get; }
    }
}
