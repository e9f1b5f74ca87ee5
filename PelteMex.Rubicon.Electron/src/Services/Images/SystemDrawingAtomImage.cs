/*
 * Implements IImage over a System.Drawing Image, which may be a Bitmap or a Metafile. Loading from
 * bytes keeps the encoded data in _imageData. GetNativeImage returns those bytes unchanged, or
 * fills the field with a PNG encoding when nothing was loaded that way. IsValid tests _imageData
 * rather than _image. Saving to a DataManager record branches by image kind: bitmaps are written
 * as JPEG or PNG, and metafiles as raw metafile bytes from MetafileHelper. The matching symbol
 * type is reported only for stream 0. Frame selection, pixel reads and transparency work on the
 * live Image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Electron.Services.Images
{
    public class SystemDrawingAtomImage : IImage
    {
        /// <summary>
        /// Releases the image and the stream it may still be reading from. _imageData is kept.
        /// </summary>
        public void Dispose()
        {
            _image?.Dispose();
            _image = null;

            _resourceStream?.Dispose();
            _resourceStream = null;
        }

        public SystemDrawingAtomImage()
        {
        }


        /// <summary>
        /// Wraps an image produced by ResizeImage. _imageData starts null, so IsValid is false for
        /// the new instance until GetNativeImage fills it.
        /// </summary>
        private SystemDrawingAtomImage(Image image)
        {
            this._image = image;
        }

        public bool LoadFromReader(BinaryReader reader)
        {
            try
            {

                using (var ms = new MemoryStream())
                {
                    // Copies from the stream's current position to its end. An empty result is
                    // rejected before decoding is tried.
                    reader.BaseStream.CopyTo(ms);
                    _imageData = ms.ToArray();
                    if (_imageData.Length == 0)
                    {
                        return false;
                    }
                    ms.Seek(0, SeekOrigin.Begin);
                    // The image gets its own stream over _imageData, which stays open because
                    // System.Drawing may keep reading its source stream.
                    _image = Image.FromStream(new MemoryStream(_imageData));
                }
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
                if (data == null || data.Length == 0)
                {
                    return false;
                }

                // The caller's array is stored itself, not a copy, so later changes to it alter
                // what GetNativeImage returns.
                _imageData = data;

                // The stream is left open, because System.Drawing may keep reading its source stream.
                _image = Image.FromStream(new MemoryStream(data));
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        public bool SaveToDataManager(DataManager.DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType)
        {
            symbolType = null;

            if (_image == null)
                return false;

            // Anything that is not a Bitmap goes to SaveMetafile. For other Image types the as
            // cast gives null, which SaveMetafile rejects with false.
            if (_image is Bitmap)
            {
                return this.SaveBitmap(dataRecord, _image as Bitmap, streamIndex, out symbolType);
            }

            return this.SaveMetafile(dataRecord, _image as Metafile, streamIndex, out symbolType);
        }

        public bool SaveImage(BinaryWriter writer, bool forceJpegCompression)
        {
            return ImageHelper.SaveImage(_image, writer, forceJpegCompression);
        }

        private bool SaveMetafile(DataManager.DataRecord dataRecord, Metafile metafile, int streamIndex, out SymbolImageType? symbolType)
        {
            symbolType = null;

            if (metafile == null)
                return false;

            // Only stream 0 gets a symbol type; other indexes leave it null.
            if (streamIndex == 0)
            {
                if (metafile.GetMetafileHeader().IsWmf())

                    // symbols extractor seems to be assuming this for all metafiles
                    symbolType = SymbolImageType.WmfStream;
                else
                    symbolType = SymbolImageType.Emf;
            }

            return dataRecord.SaveSpecificAltStream(streamIndex, (writer, tag) =>
            {
                // Any exception from the conversion or the write becomes a false result from the
                // callback instead of propagating.
                try
                {
                    var data = MetafileHelper.GetDataFromMetafile(metafile);
                    writer.Write(data);
                    return true;
                }
                catch
                {
                    return false;
                }
           }, null, DataManager.RecordCompressionEnum.UseDefault);
        }

        private bool SaveBitmap(DataManager.DataRecord dataRecord, Bitmap bitmap, int streamIndex, out SymbolImageType? symbolType)
        {
            symbolType=null;

            if (bitmap == null)
                return false;

            // An out parameter cannot be assigned inside a lambda, so the callback writes
            // localType, which is copied out after the save.
            SymbolImageType? localType = null;
            bool retVal = dataRecord.SaveSpecificAltStream(streamIndex, (writer, tag) =>
            {
                try
                {
                    // JPEG is the default. An alpha pixel format, 8-bit or 4-bit indexed data, or
                    // a source decoded from PNG or GIF switches the output to PNG. So a 24-bit
                    // bitmap decoded from a JPEG stays JPEG, while a GIF is re-encoded as PNG.
                    var format = ImageFormat.Jpeg;

                    if(Image.IsAlphaPixelFormat(bitmap.PixelFormat))
                    {
                        format = ImageFormat.Png;
                    }
                    else if(bitmap.PixelFormat == PixelFormat.Format8bppIndexed || bitmap.PixelFormat == PixelFormat.Format4bppIndexed)
                    {
                        format = ImageFormat.Png;
                    }
                    else if (bitmap.RawFormat.Equals(ImageFormat.Png) || bitmap.RawFormat.Equals(ImageFormat.Gif))
                    {
                        format = ImageFormat.Png;
                    }

                    if (streamIndex == 0)
                    {
                        if (format == ImageFormat.Jpeg)
                        {
                            localType = SymbolImageType.JpegStream;
                        }
                        else
                        {
                            localType = SymbolImageType.Png;
                        }
                    }

                    bitmap.Save(writer.BaseStream, format);
                    
                    return true;
                }
                catch
                {
                    return false;
                }
            });

            symbolType = localType;

            return retVal;
        }

        public object GetNativeImage()
        {
            // Encodes only when no bytes are held. After LoadFromReader or LoadFromByteArray, it
            // returns the originally loaded bytes in whatever format they were.
            if (_imageData == null)
            {
                using (var ms = new MemoryStream())
                {
                    _image.Save(ms, ImageFormat.Png);
                    _imageData = ms.ToArray();
                }
            }
            return _imageData;
        }

        public void InitFromGifFile(string imagePath, int frameIndex)
        {
            Bitmap image = new Bitmap(imagePath);
            FrameDimension frameDimension = ImageHelper.GetFrameDimension(image);
            int frameCount = image.GetFrameCount(frameDimension);
            // The chosen frame becomes the active one for later reads of _image. _imageData is not
            // set here.
            image.SelectActiveFrame(frameDimension, frameIndex);
            _image = image;
        }

        public bool InitFromFile(string fileName)
        {
            try
            {
                _image = Image.FromFile(fileName);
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
                _resourceStream?.Dispose();
                _resourceStream = resourceStream;
                // The stream stays open because the image may keep reading from it; Dispose closes
                // it later.
                _image = Image.FromStream(resourceStream);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void SetImageFrame(int imgFrame)
        {
            try
            {
                // Are there other formats that support other types of dimensions?
                FrameDimension dim = ImageHelper.GetFrameDimension(_image);
                // A null dimension leaves the frame unchanged. Every exception, such as one for a
                // bad frame index, is swallowed, so the call never throws.
                if (dim != null)
                    _image.SelectActiveFrame(dim, imgFrame);
            }
            catch
            {
            }
        }

        public IImage ResizeImage(int width, int height, ImgSizeFlags flags,
            object backgroundFill)
        {
            return new SystemDrawingAtomImage(ImageHelper.ResizeImage(_image, width, height, flags, null));
        }

        public int? GetPixelAlpha(int x, int y)
        {
            var bitmap = _image as Bitmap;
            // Non-bitmaps such as metafiles fall back to Color.Black, so they report alpha 255,
            // fully opaque.
            var color = bitmap?.GetPixel(x, y) ?? Color.Black;

            return color.A;
        }

        /// <summary>
        /// True only once _imageData holds bytes, from LoadFromReader, LoadFromByteArray or
        /// GetNativeImage. The Init methods set only _image.
        /// </summary>
        public bool IsValid => _imageData != null;

        public int Height => _image.Height;

        public int Width => _image.Width;

        public int NumFrames
        {
            get
            {
                try
                {
                    // Are there other formats that support other types of dimensions?
                    FrameDimension dim = ImageHelper.GetFrameDimension(_image);
                    // Images with no frame dimension count as one frame, as does any failure.
                    if (dim != null)
                        return _image.GetFrameCount(dim);

                    return 1;
                }
                catch
                {
                    return 1;
                }
            }
        }

        public bool UsesTransparency(uint rawArgb)
        {
            // Samples a Bitmap copy of _image, so GetPixel works whatever kind _image is. The copy
            // is disposed when the method returns.
            using (var bitmap = new Bitmap(_image))
            {
            // Alpha is forced to 255, so 0x00FF00FF becomes 0xFFFF00FF, and only fully opaque
            // pixels of that colour match.
            Color targetColor = Color.FromArgb((int)rawArgb | unchecked((int)0xFF000000));

            // probably index8bppargb. I've seen them without valid palettes. I'm not sure that's
            // an error
            if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed || bitmap.PixelFormat == PixelFormat.Format4bppIndexed)
            {
                // For indexed bitmaps, a palette that lacks the colour returns false without
                // scanning pixels. A missing palette falls through to the scan.
                if (bitmap.Palette != null && bitmap.Palette.Entries != null)
                {
                    bool found = false;
                    foreach (Color color in bitmap.Palette.Entries)
                    {
                        if (color == targetColor)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)

                        //  no sense scanning every pixel for the target color if it isn't here
                        return false;
                }
            }

            // Bitmap data pixel sampling size
            var step = 3; 

            // For 1000×1000 the step is 1000000/25000 = 40. For 300×200, 60000/3 = 20000 keeps the
            // step at 3.
            if (bitmap.Height * bitmap.Width / step > 25000)
                step = bitmap.Height * bitmap.Width / 25000;

            for (var y = 0; y < bitmap.Height; y += step)
            {
                for (var x = 0; x < bitmap.Width; x += step)
                {
                    if (bitmap.GetPixel(x, y) == targetColor) return true;
                }
            }
            return false;
            }
        }

        public void MakeTransparent(uint rawArgb)
        {
            // Only Bitmaps are changed; metafiles and other images return untouched.
            if (!(_image is Bitmap))
            {
                return;
            }

            Bitmap bitmap = _image as Bitmap;
            // As in UsesTransparency, alpha is forced to 255 before the colour is handed to
            // Bitmap.MakeTransparent.
            var targetColor = Color.FromArgb((int) rawArgb | unchecked((int)0xFF000000));
            bitmap.MakeTransparent(targetColor);
        }

        public float ImageScale => 1;

        /// <summary>
        /// Decided by the format the image was decoded from, independently of IsVector, which is
        /// always false.
        /// </summary>
        public bool IsMetaFile => _image.RawFormat.Equals(ImageFormat.Emf) ||
                                  _image.RawFormat.Equals(ImageFormat.Wmf);

        public bool IsVector => false;

        public bool SupportsMetaFiles => true;

        private byte[] _imageData;
        private Image _image;
        private Stream _resourceStream;
    }
}
