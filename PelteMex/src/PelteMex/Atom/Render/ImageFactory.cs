using System;
using System.IO;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.LWData;

namespace PelteMex.Atom.Render
{
    /// <summary>
    /// Creates platform images from one registered type. Register and RegisterResourceLoader must
    /// run before any load, because the stored type and loader are used without checks.
    /// </summary>
    public static class ImageFactory
    {
        private static Type _imageType;
        private static Func<string, Stream> _resourceLoader;

        /// <summary>
        /// Registers a platform specific IAtomImage derived type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static void Register<T>() where T : IImage
        {
            _imageType = typeof (T);
        }

        public static void RegisterResourceLoader(Func<string, Stream> resourceLoader)
        {
            _resourceLoader = resourceLoader;
        }

		#region Properties
		
		public static bool SupportsImageUpscaling { get; set; } //determintes whether we want to pre-load images smaller than the required render size or use the original size

		#endregion Properties

        #region Methods

		private static IImage Create(string mimeType)
		{
			// SVG never goes through the registered type, so SVG loads do not depend on the
			// platform image class.
			if (mimeType == MimeType.ImageSvg) return new AtlasCore.NetStandard.Atom.Render.SvgAtomImage();
			var image = (IImage)Activator.CreateInstance(_imageType);
			// A metafile on an image type without metafile support gives null, which callers treat
			// as a failed load.
			if (MimeType.IsMetaFile(mimeType) && !image.SupportsMetaFiles)
				return null;
			return image;
		}

        private static IImage DoImageLoad(string mimeType, Func<IImage, bool> doLoad)
        {
            var image = Create(mimeType);
            if (image != null)
            {
                try
                {
                    // When the load returns false, the half-initialised image is disposed so the
                    // caller never receives it.
                    var success = doLoad(image);
                    if (!success)
                    {
                        image.Dispose();
                        image = null;
                    }
                }
                catch (NotSupportedException)
                {
                    // can only happen if upscaling is supported and failed
                    // let's try to load without upscaling
                    image = null;
                }
            }

            // Only test builds substitute the "Warning" resource. Other builds return null for
            // every failure, including a null from Create.
            if (image == null && LWDataManager.IsTestBuild)
            {
                try
                {
                    // This fixes test builds when running in version of Windows that rely on
                    // metafiles. Invalid Gifs or metafiles can result in Invalid Gif.
                    // This happens with the sample SVN profile.
                    var warningImageSteam = _resourceLoader("Warning");
                    if (warningImageSteam == null)
                    {
                        return null;
                    }

                    // The warning image's own MIME type decides which image class is created, not
                    // the MIME type of the failed input.
                    mimeType = warningImageSteam.GetMimeType(MimeTypeGroup.Image);
                    image = Create(mimeType);
                    image.InitFromResourceStream(warningImageSteam);
                }
                catch
                {
                    return null;
                }

            }

            return image;
        }

        public static IImage LoadFromReader(BinaryReader reader)
        {
            bool isInvalidMetaImage;
            return LoadFromReader(reader, out isInvalidMetaImage);
        }

	    public static IImage LoadFromReader(BinaryReader reader, out bool isInvalidMetaImage)
        {
            var mimeType = reader.BaseStream.GetMimeType(MimeTypeGroup.Image);

            var image = DoImageLoad(mimeType, image => image.LoadFromReader(reader));

            //We want to display a custom image if we are dealing with invalid metafiles which can be created on Windows 7 & 10 platforms.
            //However, on WinXP & Vista platforms metafiles are really being returned as metafiles. Therefore, the image will not be really null for metafiles
            //on XP & Vista. The fix is to handle the case for invalid metafiles if it is not a metafile or is really a valid metafile,
            if (image == null)
                isInvalidMetaImage = MimeType.IsMetaFile(mimeType);
            else 
                isInvalidMetaImage =  !image.SupportsMetaFiles && MimeType.IsMetaFile(mimeType);

            return image;
        }

		public static IImage LoadFromResource(string resourceName)
		{
			var resourceStream = _resourceLoader(resourceName);
			// A missing resource returns null before any image is created, so the test-build
			// warning fallback is not used.
			if (resourceStream == null)
				return null;
			var mimeType = resourceStream.GetMimeType(MimeTypeGroup.Image);
			return DoImageLoad(mimeType, image => image.InitFromResourceStream(resourceStream));
		}

		public static IImage LoadFromFile(string fileName)
		{
			var mimeType = string.Empty;
			// The file is opened only to sniff its MIME type. It is closed before InitFromFile
			// opens it again by name.
			using (var stream = File.OpenRead(fileName))
			{
				mimeType = stream.GetMimeType(MimeTypeGroup.Image);
			}		
			return DoImageLoad(mimeType, image => image.InitFromFile(fileName));
		}

		public static IImage LoadFromData(byte[] data)
		{
			var mimeType = data.GetMimeType(MimeTypeGroup.Image);
			return DoImageLoad(mimeType, image => image.LoadFromByteArray(data));
		}

        public static IImage LoadFromGifFile(string fileName, int frameIndex)
        {
            return DoImageLoad(MimeType.ImageGif, image =>
                                                      {
                                                          image.InitFromGifFile(fileName, frameIndex);
                                                          // The GIF loader's result is ignored, so only an
                                                          // exception can make this load fail.
                                                          return true; // GIF only allows one load approach, so don't need to worry about actual success
                                                      });
        }
        #endregion Methods
    }
}
