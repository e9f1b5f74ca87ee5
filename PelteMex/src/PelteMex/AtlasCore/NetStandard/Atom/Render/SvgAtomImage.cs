using System;
using System.Globalization;
using System.IO;
using System.Xml;

using DataManager;
using PelteMex.Atom.Render;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render
{
    /// <summary>
    /// An SVG image, kept as its document. Its size comes from the root element's width and height,
    /// or else its view box; the host draws it. Being a vector image, resizing only changes the size
    /// it is drawn at.
    /// </summary>
    public class SvgAtomImage : IImage
    {
        private byte[] _data;
        private int _width;
        private int _height;

        public bool IsValid { get { return _data != null && _width > 0 && _height > 0; } }
        public int Height { get { return _height; } }
        public int Width { get { return _width; } }
        public float ImageScale { get { return 1.0f; } }
        public int NumFrames { get { return 1; } }
        public bool IsMetaFile { get { return false; } }
        public bool IsVector { get { return true; } }
        public bool SupportsMetaFiles { get { return false; } }

        public bool LoadFromReader(BinaryReader reader)
        {
            using (var copy = new MemoryStream())
            {
                reader.BaseStream.CopyTo(copy);
                return LoadFromByteArray(copy.ToArray());
            }
        }

        /// <summary>
        /// False when data is not an SVG document with a size.
        /// </summary>
        public bool LoadFromByteArray(byte[] data)
        {
            try
            {
                using (XmlReader xml = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    xml.MoveToContent();
                    if (xml.LocalName != "svg")
                    {
                        return false;
                    }
                    float width = Length(xml.GetAttribute("width")), height = Length(xml.GetAttribute("height"));
                    string[] viewBox = (xml.GetAttribute("viewBox") ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if ((width <= 0 || height <= 0) && viewBox.Length == 4)
                    {
                        width = Length(viewBox[2]);
                        height = Length(viewBox[3]);
                    }
                    _width = (int)Math.Round(width);
                    _height = (int)Math.Round(height);
                }
            }
            catch (XmlException)
            {
                return false;
            }
            _data = data;
            return IsValid;
        }

        private static float Length(string value)
        {
            float result;
            return value != null && float.TryParse(value.Replace("px", string.Empty).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Stored as the document itself; SVG has no symbol image type of its own.
        /// </summary>
        public bool SaveToDataManager(DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType)
        {
            symbolType = null;
            return dataRecord.SaveSpecificAltStream(streamIndex, (writer, tag) => SaveImage(writer, false), null, RecordCompressionEnum.Default);
        }

        public bool SaveImage(BinaryWriter writer, bool forceJpegCompression)
        {
            if (_data == null)
            {
                return false;
            }
            writer.Write(_data);
            return true;
        }

        /// <summary>
        /// The SVG document, for the host to draw.
        /// </summary>
        public object GetNativeImage()
        {
            return _data;
        }

        public void InitFromGifFile(string imagePath, int frameIndex)
        {
        }

        public bool InitFromFile(string fileName)
        {
            return File.Exists(fileName) && LoadFromByteArray(File.ReadAllBytes(fileName));
        }

        public bool InitFromResourceStream(Stream resourceStream)
        {
            return LoadFromReader(new BinaryReader(resourceStream));
        }

        public void SetImageFrame(int imgFrame)
        {
        }

        public IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill)
        {
            return new SvgAtomImage { _data = _data, _width = width, _height = height };
        }

        /// <summary>
        /// Unknown for a vector image until the host draws it.
        /// </summary>
        public int? GetPixelAlpha(int x, int y)
        {
            return null;
        }

        public bool UsesTransparency(uint rawArgb)
        {
            return false;
        }

        public void MakeTransparent(uint rawArgb)
        {
        }

        public void Dispose()
        {
            _data = null;
        }
    }
}
