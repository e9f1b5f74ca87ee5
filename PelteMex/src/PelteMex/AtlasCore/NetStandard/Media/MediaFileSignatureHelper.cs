/*
 * Identifies media from leading signature bytes. The byte-array overload tests the image, audio
 * and video groups in that order and returns the MIME type of the first match. The stream overload
 * reads up to 256 bytes from the current position, puts the position back, and passes the bytes to
 * the array overload. StartsWith does the bounds-checked comparison at an offset.
 */
using System;
using System.IO;
using System.Text;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    /// <summary>
    /// Tells a media file's MIME type from its first bytes.
    /// </summary>
    public static class MediaFileSignatureHelper
    {
        private const int HeaderLength = 256;

        /// <summary>
        /// Null when the bytes are no known type of the group.
        /// </summary>
        public static string GetMimeType(this byte[] data, MimeTypeGroup group)
        {
            if (data == null)
                return null;
            // group is a set of flags, so several groups can be asked for at once. A group whose
            // flag is clear is skipped entirely.
            if ((group & MimeTypeGroup.Image) != 0)
            {
                if (StartsWith(data, 0, 0x89, 0x50, 0x4E, 0x47)) return MimeType.ImagePng;
                if (StartsWith(data, 0, 0xFF, 0xD8, 0xFF)) return MimeType.ImageJpeg;
                if (StartsWith(data, 0, 0x47, 0x49, 0x46, 0x38)) return MimeType.ImageGif;
                if (StartsWith(data, 0, 0x42, 0x4D)) return MimeType.ImageBmp;
                if (StartsWith(data, 0, 0xD7, 0xCD, 0xC6, 0x9A) || StartsWith(data, 0, 0x01, 0x00, 0x09, 0x00)) return MimeType.ImageWmf;
                // EMF needs two matches, one at offset 0 and one at offset 40, so data shorter
                // than 44 bytes is never EMF.
                if (StartsWith(data, 0, 0x01, 0x00, 0x00, 0x00) && StartsWith(data, 40, 0x20, 0x45, 0x4D, 0x46)) return MimeType.ImageEmf;
                // SVG is text, so up to 256 bytes are decoded as UTF-8 and a leading BOM and
                // whitespace are removed. A document that starts with an XML declaration counts
                // only if "<svg" appears within those bytes.
                string text = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, HeaderLength)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
                if (text.StartsWith("<svg", StringComparison.Ordinal) || (text.StartsWith("<?xml", StringComparison.Ordinal) && text.Contains("<svg")))
                    return MimeType.ImageSvg;
            }
            if ((group & MimeTypeGroup.Audio) != 0)
            {
                // WAV needs one signature at offset 0 and another at offset 8.
                if (StartsWith(data, 0, 0x52, 0x49, 0x46, 0x46) && StartsWith(data, 8, 0x57, 0x41, 0x56, 0x45)) return MimeType.AudioWav;
                if (StartsWith(data, 0, 0x49, 0x44, 0x33) || StartsWith(data, 0, 0xFF, 0xFB)) return MimeType.AudioMpeg;
                if (StartsWith(data, 0, 0x4F, 0x67, 0x67, 0x53)) return MimeType.AudioOgg;
            }
            if ((group & MimeTypeGroup.Video) != 0)
            {
                // MP4 is matched only at offset 4, not at the start of the data.
                if (StartsWith(data, 4, 0x66, 0x74, 0x79, 0x70)) return MimeType.VideoMp4;
            }
            return null;
        }

        /// <summary>
        /// Reads the bytes from the stream's position on, and puts the position back.
        /// </summary>
        public static string GetMimeType(this Stream stream, MimeTypeGroup group)
        {
            // Without seeking, the position could not be put back, so null is returned.
            if (stream == null || !stream.CanSeek)
                return null;
            long position = stream.Position;
            var header = new byte[HeaderLength];
            // One Read may return fewer bytes than asked for. The array is cut to what was read,
            // so a signature past that point counts as absent.
            int read = stream.Read(header, 0, header.Length);
            stream.Position = position;
            Array.Resize(ref header, read);
            return header.GetMimeType(group);
        }

        private static bool StartsWith(byte[] data, int offset, params byte[] signature)
        {
            // Data too short for the signature is a mismatch, not an out-of-range read. For
            // example, offset 40 with a 4-byte signature needs at least 44 bytes.
            if (data.Length < offset + signature.Length)
                return false;
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[offset + i] != signature[i])
                    return false;
            }
            return true;
        }
    }
}
