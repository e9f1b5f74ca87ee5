/*
 * Reads and creates project images by id through the project context's media manager, exchanging
 * them with callers as data URLs.
 */
using System;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Images
{
    [RubiconObjectProxyable]
    public class SymbolEditorInterface
    {
        private readonly MpsContext _projectContext;

        public SymbolEditorInterface(MpsContext projectContext)
        {
            _projectContext = projectContext;
        }

        public string GetImage(string id)
        {
            var image = _projectContext.MediaManager.LoadImage(id);
            return image?.ToDataUrl();
        }

        public string CreateImage(string dataUrl)
        {
            // Only the exact PNG data-URL prefix is stripped, so the remainder must be plain
            // base64 or Convert.FromBase64String throws. The string returned is whatever
            // CreateEmbeddedDataLink gives for the new embedded image.
            var imageData = Convert.FromBase64String(dataUrl.Replace("data:image/png;base64,",""));
            return _projectContext.MediaManager.CreateEmbeddedDataLink(imageData, FileType.PNG);
        }
    }
}
