using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Color = System.Drawing.Color;

namespace PelteMex.TitanConverter
{
	/// <summary>
	/// A board picture for the converter: System.Drawing's images don't load here, so the pixels are decoded by
	/// ImageSharp, and a paletted .bmp keeps its colour table.
	/// </summary>
	public class Image : IDisposable
	{
		public virtual void Dispose()
		{
		}
	}

	public class ColorPalette
	{
		public Color[] Entries { get; set; }
	}

	public sealed class ImageFormat
	{
		public static readonly ImageFormat Bmp = new ImageFormat();
	}

	public class Bitmap : Image
	{
		private readonly Image<Rgba32> _pixels;

		public Bitmap(Stream stream)
		{
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			byte[] bytes = data.ToArray();
			_pixels = SixLabors.ImageSharp.Image.Load<Rgba32>(bytes);
			Palette = new ColorPalette { Entries = ReadBmpColorTable(bytes) };
		}

		public ColorPalette Palette { get; }
		public int Width { get { return _pixels.Width; } }
		public int Height { get { return _pixels.Height; } }

		public Color GetPixel(int x, int y)
		{
			Rgba32 pixel = _pixels[x, y];
			return Color.FromArgb(pixel.A, pixel.R, pixel.G, pixel.B);
		}

		public void Save(Stream stream, ImageFormat format)
		{
			_pixels.SaveAsBmp(stream);
		}

		public override void Dispose()
		{
			_pixels.Dispose();
		}

		/// <summary>The colour table of a .bmp of 8 bits a pixel or fewer; empty for other files.</summary>
		private static Color[] ReadBmpColorTable(byte[] bytes)
		{
			if (bytes.Length < 54 || bytes[0] != 'B' || bytes[1] != 'M')
				return new Color[0];
			int infoSize = BitConverter.ToInt32(bytes, 14);
			int bitCount = BitConverter.ToUInt16(bytes, 28);
			if (bitCount > 8)
				return new Color[0];
			int count = BitConverter.ToInt32(bytes, 46);
			if (count == 0)
				count = 1 << bitCount;
			int start = 14 + infoSize;
			count = Math.Min(count, (bytes.Length - start) / 4);
			Color[] entries = new Color[count];
			for (int i = 0; i < count; i++)
				entries[i] = Color.FromArgb(bytes[start + 4 * i + 2], bytes[start + 4 * i + 1], bytes[start + 4 * i]);
			return entries;
		}
	}
}
