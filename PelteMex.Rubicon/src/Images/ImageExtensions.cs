using System;
using System.IO;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Atom.Render;

namespace PelteMex.Rubicon.Images
{
    public static class ImageExtensions
	{
        /// <summary>
        /// A null image gives null, and so does a native form that is neither a byte array nor a
        /// string; a string native form is returned unchanged.
        /// </summary>
        public static string ToDataUrl(this IImage image)
		{
            var rawImage = image?.GetNativeImage();

            if (rawImage is byte[] bytes)
                return ToImageDataUrl(bytes);

            if (rawImage is string url)
                return url;

            return null;
		}

        public static string ToImageDataUrl(this byte[] imageBytes)
        {
            var base64 = Convert.ToBase64String(imageBytes ?? new byte[0]);
            // When the signature lookup yields null, the MIME type falls back to image/bmp. Null
            // input bytes encode as an empty base64 payload.
            var contentType = MediaFileSignatureHelper.GetMimeType(imageBytes, MimeTypeGroup.Image) ?? "image/bmp";

            return $"data:{contentType};base64,{base64}";
        }
        
        public static bool IsDataUrl(string url)
        {
            // This prefix check, and the one in IsFileUrl, is ordinal and so case-sensitive:
            // "DATA:" is not recognised.
            return url?.StartsWith("data:", StringComparison.Ordinal) == true;
        }

        public static bool IsFileUrl(string url)
        {
            return url?.StartsWith("file://", StringComparison.Ordinal) == true;
        }

        public static byte[] BytesFromDataUrl(string url)
        {
            if (IsDataUrl(url))
            {
                // Everything after the first comma is taken as the payload, so
                // "data:image/png;base64,AAAA" yields "AAAA". A payload that is not valid base64
                // makes Convert.FromBase64String throw.
                var base64Index = url.IndexOf(",");
                if (base64Index < 0 || url.Length <= base64Index)
                    return null;

                var base64 = url.Substring(base64Index + 1);

                return Convert.FromBase64String(base64);
            }

            return null;
        }

        public static byte[] BytesFromFileUrl(string url)
        {
            if (IsFileUrl(url))
            {
                var uri = new Uri(url);

                // AbsolutePath keeps percent escapes, so they are unescaped before the file is
                // read: "%20" becomes a space.
                return File.ReadAllBytes(Uri.UnescapeDataString(uri.AbsolutePath));
            }

            return null;
        }

        public static bool LoadFromDataUrl(this IImage image, string url)
        {
            var data = BytesFromDataUrl(url);
            // The && short-circuits, so LoadFromByteArray runs only when the URL held a payload.
            return data != null && image.LoadFromByteArray(data);
        }
    }
}
