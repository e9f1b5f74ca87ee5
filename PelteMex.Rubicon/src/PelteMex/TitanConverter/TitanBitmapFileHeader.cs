using System;
using System.IO;

namespace PelteMex.TitanConverter
{
	/// <summary>
	/// The 14-byte file header that turns a board's stored device-independent bitmap (info header,
	/// colour table, bits) into a complete .bmp file.
	/// </summary>
	public class TitanBitmapFileHeader
	{
		public const int FileHeaderSize = 14;

		public uint FileSize { get; set; }
		public uint BitsOffset { get; set; }

		public TitanBitmapFileHeader(byte[] dib)
		{
			int infoSize = BitConverter.ToInt32(dib, 0);
			int bitCount = BitConverter.ToUInt16(dib, 14);
			int compression = BitConverter.ToInt32(dib, 16);
			int colorsUsed = infoSize >= 36 ? BitConverter.ToInt32(dib, 32) : 0;
			if (colorsUsed == 0 && bitCount <= 8)
				colorsUsed = 1 << bitCount;
			int masks = (compression == 3 && infoSize == 40) ? 12 : 0;
			FileSize = (uint)(FileHeaderSize + dib.Length);
			BitsOffset = (uint)(FileHeaderSize + infoSize + masks + colorsUsed * 4);
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write((byte)'B');
			writer.Write((byte)'M');
			writer.Write(FileSize);
			writer.Write((uint)0);
			writer.Write(BitsOffset);
		}
	}
}
