/*
 * Implements IImage over an ImageSharp Image<Rgba32>. The Load and Init methods decode into
 * _image, and the other members read, edit, resize or encode that one pixel buffer. Saving writes
 * PNG unless SaveImage is asked for JPEG, and GetNativeImage hands out a base64 PNG string built
 * once and then cached. Transparency checks compare only the red, green and blue of the packed
 * ARGB value, ignoring its alpha. A stream passed to InitFromResourceStream is kept and later
 * disposed along with the image.
 */
using System;
using System.IO;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using IImage = PelteMex.Atom.Render.IImage;

namespace PelteMex.Rubicon.Electron.Services.Images
{
    class ImageSharpAtomImage : IImage
    {
        /// <summary>
        /// Also closes the stream taken by InitFromResourceStream. Both fields are nulled, so a
        /// second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            _image?.Dispose();
            _image = null;

            _resourceStream?.Dispose();
            _resourceStream = null;
        }

        public ImageSharpAtomImage()
        {
        }


        /// <summary>
        /// Used by ResizeImage to wrap a clone. The new instance owns no resource stream.
        /// </summary>
        private ImageSharpAtomImage(Image<Rgba32> image)
        {
            this._image = image;
        }

        /// <summary>
        /// Decodes from the reader's underlying stream at its current position. If decoding throws,
        /// the assignment never happens, so the earlier _image stays in place and false is
        /// returned.
        /// </summary>
        public bool LoadFromReader(BinaryReader reader)
        {
            try
            {
                _image = Image.Load<Rgba32>(reader.BaseStream);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        public bool LoadFromByteArray(byte[] data)
        {
            try
            {
                _image = Image.Load<Rgba32>(data);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        public bool SaveToDataManager(DataManager.DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType)
        {
            // PNG is reported before the save runs, whatever its outcome, because the writer
            // callback always passes false and so always writes PNG.
            symbolType = SymbolImageType.Png;
            return dataRecord.SaveSpecificAltStream(
                streamIndex,
                (writer, tag) => SaveImage(writer, false), null, DataManager.RecordCompressionEnum.Default);
        }

        public bool SaveImage(BinaryWriter writer, bool forceJpegCompression)
        {
            if (forceJpegCompression)
            {
                _image.SaveAsJpeg(writer.BaseStream);
            }
            else
            {
                _image.SaveAsPng(writer.BaseStream);
            }
            return true;
        }

        public object GetNativeImage()
        {
            if (_imageData == null)
            {
                // Built only on the first call; later calls reuse the same string.
                _imageData = _image.ToBase64String(PngFormat.Instance);
            }
            return _imageData;
        }

        public void InitFromGifFile(string imagePath, int frameIndex)
        {
            _image = Image.Load<Rgba32>(imagePath);
        }

        public bool InitFromFile(string fileName)
        {
            try
            {
                _image = Image.Load<Rgba32>(fileName);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        public bool InitFromResourceStream(Stream resourceStream)
        {
            try
            {
                // A stream from an earlier call is disposed first, since the instance owns only
                // the latest one. The new stream is stored before decoding, so Dispose still
                // closes it even if decoding fails.
                _resourceStream?.Dispose();
                _resourceStream = resourceStream;
                _image = Image.Load<Rgba32>(resourceStream);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void SetImageFrame(int imgFrame)
        {
        }

        public IImage ResizeImage(int width, int height, ImgSizeFlags flags,
            object backgroundFill)
        {
            // width and height are passed by ref, so the resize uses whatever values CalcNewSize
            // leaves in them. Clone leaves this image unchanged and yields a separate one.
            ImageSizing.CalcNewSize(this, ref width, ref height);

            var newImage = _image.Clone(x => x.Resize(width, height));
            return new ImageSharpAtomImage(newImage);
        }

        public int? GetPixelAlpha(int x, int y)
        {
            // Reads the alpha byte, 0 to 255, of pixel (x, y) from row y's pixel memory.
            return _image.DangerousGetPixelRowMemory(y).Span[x].A;
        }

        public bool UsesTransparency(uint rawArgb)
        {
            var argb32 = new Argb32(rawArgb);

            var step = 3;

            // Samples every step-th row and column. For 300×200, 60000/3 = 20000 is not above
            // 25000, so step stays 3. For 1000×1000, 1000000/3 exceeds 25000, so step becomes
            // 1000000/25000 = 40, giving a 25×25 grid.
            if (_image.Height * _image.Width / step > 25000)
                step = _image.Height * _image.Width / 25000;

            for (var y = 0; y < _image.Height; y += step)
            {
                var pixelRowSpan = _image.DangerousGetPixelRowMemory(y).Span;
                for (var x = 0; x < _image.Width; x += step)
                {
                    var pixel = pixelRowSpan[x];
                    // Only red, green and blue are compared, so a pixel of that colour matches
                    // whatever its alpha.
                    if (pixel.R == argb32.R && pixel.G == argb32.G && pixel.B == argb32.B) return true;
                }
            }
            return false;
        }

        public void MakeTransparent(uint rawArgb)
        {
            var argb32 = new Argb32(rawArgb);
            for (var y = 0; y < _image.Height; y++)
            {
                var pixelRowSpan = _image.DangerousGetPixelRowMemory(y).Span;

                for (var x = 0; x < _image.Width; x++)
                {
                    var pixel = pixelRowSpan[x];
                    if (pixel.R == argb32.R && pixel.G == argb32.G && pixel.B == argb32.B)
                    {
                        // Each matching pixel becomes fully transparent black, written in place
                        // through the row span.
                        pixelRowSpan[x] = new Rgba32(0, 0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// True once any load has stored an image. Height, Width and NumFrames dereference _image,
        /// so they need this to be true first.
        /// </summary>
        public bool IsValid => _image != null;

        public int Height => _image.Height;

        public int Width => _image.Width;

        public float ImageScale => 1;

        public int NumFrames => _image.Frames.Count;

        public bool IsMetaFile { get; }

        public bool IsVector => false;

        public bool SupportsMetaFiles => false;

        private Image<Rgba32> _image;
        private string _imageData;

        private Stream _resourceStream;
    }
}
