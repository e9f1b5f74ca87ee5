using System;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    /// <summary>
    /// The MIME types the media code tells apart.
    /// </summary>
    public static class MimeType
    {
        public const string ImagePng = "image/png";
        public const string ImageJpeg = "image/jpeg";
        public const string ImageGif = "image/gif";
        public const string ImageBmp = "image/bmp";
        public const string ImageSvg = "image/svg+xml";
        public const string ImageWmf = "image/wmf";
        public const string ImageEmf = "image/emf";
        public const string AudioWav = "audio/wav";
        public const string AudioMpeg = "audio/mpeg";
        public const string AudioOgg = "audio/ogg";
        public const string VideoMp4 = "video/mp4";

        /// <summary>
        /// Windows metafiles, which not every image class can draw.
        /// </summary>
        public static bool IsMetaFile(string mimeType)
        {
            return mimeType == ImageWmf || mimeType == ImageEmf;
        }
    }
}
