/*
 * Builds the video tool's atom and sets its file to the video chosen through SetCurrentVideo. The
 * base class creates the atom and then calls ApplyItem.
 */
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// The video tool's atom playing the video dragged from the front end's media library.
    /// </summary>
    public class VideoToolProvider : DesignToolAtomToolProvider
    {
        private string _videoId;
        private string _name;
        private string _url;

        /// <summary>
        /// The values last until the next call, so each later drag uses this video.
        /// </summary>
        public void SetCurrentVideo(string videoId, string name, string url)
        {
            _videoId = videoId;
            _name = name;
            _url = url;
        }

        public VideoToolProvider(DesignMode designMode, ITranslationService translationService)
            : base(Tool(designMode, DesignToolType.Video), translationService)
        {
        }

        protected override void ApplyItem(PelteMex.Atom.Atom atom)
        {
            // Only a Video atom gets the file id, and only when the id is not null; any other atom
            // is left as its definition made it.
            if (atom is PelteMex.Atom.Video video && _videoId != null)
            {
                video.FileId = _videoId;
            }
        }
    }
}
