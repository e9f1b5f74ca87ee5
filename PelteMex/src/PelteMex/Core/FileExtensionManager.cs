using System;
using System.Collections.Generic;

namespace PelteMex.Core
{
    /// <summary>
    /// The extensions of each file type; the first one listed is the one new files get. Templates
    /// and sample templates both fit the pattern the template cache looks for.
    /// </summary>
    public static class FileExtensionManager
    {
        private static readonly Dictionary<FileType, FileExtInfo> _types = new Dictionary<FileType, FileExtInfo>
        {
            { FileType.Project, new FileExtInfo(FileType.Project, "Projects", ".mpj") },
            { FileType.ProjectTemplate, new FileExtInfo(FileType.ProjectTemplate, "Project templates", ".bttf") },
            { FileType.TmplSample, new FileExtInfo(FileType.TmplSample, "Sample templates", ".bstf") },
            { FileType.Gadget, new FileExtInfo(FileType.Gadget, "Gadgets", ".mpg") },
            { FileType.Activity, new FileExtInfo(FileType.Activity, "Activities", ".mpa") },
            { FileType.Assessment, new FileExtInfo(FileType.Assessment, "Assessments", ".mpq") },
            { FileType.Item, new FileExtInfo(FileType.Item, "Items", ".mpi") },
            { FileType.FillMyBoard, new FileExtInfo(FileType.FillMyBoard, "Boards", ".xmp") },
            { FileType.FileTypeText, new FileExtInfo(FileType.FileTypeText, "Text files", ".txt") },
            { FileType.Sound, new FileExtInfo(FileType.Sound, "Sounds", ".wav", ".mp3", ".ogg") },
            { FileType.PNG, new FileExtInfo(FileType.PNG, "PNG images", ".png") },
        };

        public static FileExtInfo GetFileInfo(FileType type)
        {
            return _types[type];
        }

        public static string GetDefaultExtension(FileType type)
        {
            return _types[type].ExtensionList[0];
        }

        /// <summary>
        /// True when the file name ends in one of the type's extensions, in any case.
        /// </summary>
        public static bool IsFileType(FileType type, string fileName)
        {
            return fileName != null && Array.Exists(_types[type].ExtensionList, e => fileName.EndsWith(e, StringComparison.OrdinalIgnoreCase));
        }
    }
}
