/*
 * Wraps an IImage and forwards every member to it. Every member is virtual, so a subclass can
 * intercept one call, such as Dispose, and inherit the rest. The wrapped image is fixed at
 * construction and exposed through Image.
 */
using System.IO;
using DataManager;
using PelteMex.Atom.Render;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render
{
    /// <summary>
    /// An image that hands every call on to the image it wraps; Dispose disposes the wrapped
    /// image. Subclasses change when that happens or what a resize gives.
    /// </summary>
    public class ImageProxy : IImage
    {
        private readonly IImage _image;

        public ImageProxy(IImage image)
        {
            // A null image is accepted, but only IsValid and Dispose check for it. Every other
            // member dereferences it.
            _image = image;
        }

        public IImage Image => _image;

        /// <summary>
        /// Disposes the wrapped image, so a proxy over an image ends that image's life when it is
        /// disposed, unless a subclass overrides this.
        /// </summary>
        public virtual void Dispose() => _image?.Dispose();

        public virtual bool LoadFromReader(BinaryReader reader) => _image.LoadFromReader(reader);
        public virtual bool LoadFromByteArray(byte[] data) => _image.LoadFromByteArray(data);
        public virtual bool SaveToDataManager(DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType) =>
            _image.SaveToDataManager(dataRecord, streamIndex, out symbolType);
        public virtual bool SaveImage(BinaryWriter writer, bool forceJpegCompression) => _image.SaveImage(writer, forceJpegCompression);
        public virtual object GetNativeImage() => _image.GetNativeImage();
        public virtual void InitFromGifFile(string imagePath, int frameIndex) => _image.InitFromGifFile(imagePath, frameIndex);
        public virtual bool InitFromFile(string fileName) => _image.InitFromFile(fileName);
        public virtual bool InitFromResourceStream(Stream resourceStream) => _image.InitFromResourceStream(resourceStream);
        /// <summary>
        /// Checks for null first, so a proxy over no image reports invalid instead of throwing.
        /// </summary>
        public virtual bool IsValid => _image != null && _image.IsValid;
        public virtual int Height => _image.Height;
        public virtual int Width => _image.Width;
        public virtual float ImageScale => _image.ImageScale;
        public virtual int NumFrames => _image.NumFrames;
        public virtual bool IsMetaFile => _image.IsMetaFile;
        public virtual bool IsVector => _image.IsVector;
        public virtual bool SupportsMetaFiles => _image.SupportsMetaFiles;
        public virtual void SetImageFrame(int imgFrame) => _image.SetImageFrame(imgFrame);
        /// <summary>
        /// Returns the wrapped image's result as it is, not wrapped in a new proxy.
        /// </summary>
        public virtual IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill) =>
            _image.ResizeImage(width, height, flags, backgroundFill);
        public virtual int? GetPixelAlpha(int x, int y) => _image.GetPixelAlpha(x, y);
        public virtual bool UsesTransparency(uint rawArgb) => _image.UsesTransparency(rawArgb);
        public virtual void MakeTransparent(uint rawArgb) => _image.MakeTransparent(rawArgb);
    }
}
