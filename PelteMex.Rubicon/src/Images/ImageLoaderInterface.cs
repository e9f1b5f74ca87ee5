/*
 * Supplies images to callers as data URLs. Symbol images come from the language manager. A
 * template thumbnail is read from a cache file under the shared templates folder; when that file
 * is missing, the thumbnail is taken from the template itself and written to the cache. Both
 * relative paths are checked against the shared templates folder before use, and any exception
 * makes the thumbnail lookup return null.
 */
using System;
using System.IO;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Images
{
    [RubiconObjectProxyable]
    public class ImageLoaderInterface
    {
        private readonly IFilePathService _filePathService;
        
        public ImageLoaderInterface(IFilePathService filePathService)
        {
            _filePathService = filePathService;
        }

        public string LoadSymbolImage(string symbolId)
        {
            // ToDataUrl tolerates a null image, so an unknown symbol id yields null instead of
            // throwing.
            return LWDataManager.LanguageManager.GetImage(symbolId).ToDataUrl();
        }

        public string LoadTemplateThumbnail(string templatePath, string thumbnailPath)
        {
            try
            {
                var fullThumbPath = _filePathService.SharedTemplatesPath + "/" + thumbnailPath;
                // A thumbnailPath such as "../x.png" that resolves outside the shared templates
                // folder returns null before any file is touched.
                if (!IsInsideFolder(_filePathService.SharedTemplatesPath, fullThumbPath))
                    return null;

                if (File.Exists(fullThumbPath))
                {
                    return File.ReadAllBytes(fullThumbPath).ToImageDataUrl();
                }

                var projectSysMngr = new MpsManager();
                var fullPath = _filePathService.SharedTemplatesPath + "/" + templatePath;
                if (!IsInsideFolder(_filePathService.SharedTemplatesPath, fullPath))
                    return null;

                // The template is opened read-only only to pull its fallback thumbnail. The bytes
                // are saved to fullThumbPath so that the next call takes the File.Exists branch.
                if (projectSysMngr.OpenForProjectPropertiesReadOnly(fullPath))
                {
                    var data = ((MpsFolder)projectSysMngr.RootProject).LoadFallbackThumbnailRaw();

                    // The thumbnail path may name a subfolder that does not exist yet, so its
                    // parent folders are created before the write.
                    Directory.CreateDirectory(Directory.GetParent(fullThumbPath).FullName);
                    File.WriteAllBytes(fullThumbPath, data);
                    
                    return data.ToImageDataUrl();
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // The trailing slash stops a sibling folder such as "TemplatesOld" from matching the
            // base "Templates" by prefix. The comparison is ordinal and therefore case-sensitive.
            var fullBase = Path.GetFullPath(baseFolder + "/");
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }
    }
}
