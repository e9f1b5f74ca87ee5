namespace PelteMex.Atom.Render;

using System;
using System.IO;
using DataManager;

/// <summary>
/// Platform image wrapper; dispose it after use to free the native image.
/// </summary>
public interface IImage : IDisposable
{
    bool LoadFromReader(BinaryReader reader);

    bool LoadFromByteArray(byte[] data);

    /// <summary>
    /// symbolType comes back null when the saved image has no symbol type.
    /// </summary>
    bool SaveToDataManager(DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType);

    bool SaveImage(BinaryWriter writer, bool forceJpegCompression);

    // Alert!  Native image may literally be stored in a class which implements IImage, in the case of public transparency issues.
    // Be wary of non-virtual Dispose() calls in clients: they may actually result in multiple-disposes.
    object GetNativeImage();

    // Initialization from other sources

    void InitFromGifFile(string imagePath, Int32 frameIndex);

    bool InitFromFile(string fileName);

    // A call to dispose MUST follow this method or there will be a resource leak.
    // ALERT: Monitor this method for performance issues. It's frequently called from render routines,
    // and may take a while to generate an http request for an embedded image on the web.
    bool InitFromResourceStream(Stream resourceStream);


    bool IsValid { get; }

    Int32 Height { get; }

    Int32 Width { get; }
    // -ve height, width is an indicator (not exactly a transparency marker) that the image is bottom-up.

    Single ImageScale { get; }

    Int32 NumFrames { get; }

    bool IsMetaFile { get; }

    bool IsVector { get; }

    bool SupportsMetaFiles { get; }

    /// <summary>
    /// Picks which frame later draws use, for images with NumFrames above one.
    /// </summary>
    void SetImageFrame(Int32 imgFrame);

    /// <summary>
    /// Returns a new image; the caller must dispose it as well as the original.
    /// </summary>
    IImage ResizeImage(Int32 width, Int32 height, ImgSizeFlags flags, object backgroundFill);
    
    /// <summary>
    /// Null when the image has no readable alpha at that point.
    /// </summary>
    Int32? GetPixelAlpha(Int32 x, Int32 y);

    /// <summary>
    /// rawArgb is packed colour, alpha in the top byte.
    /// </summary>
    bool UsesTransparency(UInt32 rawArgb);

    void MakeTransparent(UInt32 rawArgb);
}
