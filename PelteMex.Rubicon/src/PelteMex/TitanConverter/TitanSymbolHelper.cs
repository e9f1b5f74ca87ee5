/*
 * Holds one picture record read from a Titan binary stream. The record is a uint32 size, then a
 * type byte unless the picture is a thumbnail (which is always Bitmap), then that many bytes.
 * ConvertPackmapToBitmap decodes packmap data in place, and GetBmpBuffer returns a header followed
 * by the bitmap data.
 */
using System;
using System.IO;

namespace PelteMex.TitanConverter
{
	public class TitanSymbolHelper
	{
		public int Size { get; set; }
		public TitanPictureEnum Type { get; set; }
		public byte[] Buffer { get; set; }
		public bool HasData
		{
			get
			{
				return Buffer != null;

			}
		}

		/// <summary>
		/// TitanSymbolHelper 생성자.
		/// </summary>
		public static TitanSymbolHelper LoadSymbolHelper(BinaryReader br, bool isThumb)
		{
			TitanSymbolHelper sh = new TitanSymbolHelper();
			sh.Load(br, isThumb);
			return sh;
		}
		/// <summary>
		/// 타이탄 그림 파일을 로드한다.
		/// </summary>
		public void Load(BinaryReader br, bool isThumb)
		{
			Size = (int)br.ReadUInt32();

			// A size of zero reads nothing more, so Buffer stays null, HasData is false and Type
			// keeps its default.
			if (Size == 0)
				return;

			if (isThumb)
			{
				Type = TitanPictureEnum.Bitmap;
			}
			else
			{
				Type = (TitanPictureEnum)br.ReadByte();
			}
				
			Buffer = br.ReadBytes(Size);
		}

		/// <summary>
		/// 패킹맵을 비트맵으로 변경한다.
		/// 버퍼의 데이터를 직접 변경한다.
		/// </summary>
		public void ConvertPackmapToBitmap()
		{
			if (this.Type != TitanPictureEnum.Packmap)
				return;

			// Packmap layout: an int32 output size, then codes until a 0. Codes 1–240 repeat the
			// next byte that many times, and codes 241–255 copy the following (code − 240) bytes.
			// For example, 3, 7, 242, 1, 2, 0 decodes to 7, 7, 7, 1, 2.
			int copySize = BitConverter.ToInt32(Buffer, 0);

			byte[] pSrc = Buffer;
			byte[] pBitmapBits = new byte[copySize];

			int srcPos = sizeof(int);
			int tgtPos = 0;

			byte packmapValue = pSrc[srcPos++];
			while (packmapValue > 0)
			{
				if (packmapValue < 241)
				{
					byte repeatValue = pSrc[srcPos++];
					if (tgtPos + packmapValue > copySize)
						throw new Exception("Packmap overflow (repeat)");

					for (byte i = 0; i < packmapValue; i++)
						pBitmapBits[tgtPos++] = repeatValue;
				}
				else
				{
					int copyCount = packmapValue - 240;
					if (tgtPos + copyCount > copySize)
						throw new Exception("Packmap overflow (copy)");

					for (int i = 0; i < copyCount; i++)
						pBitmapBits[tgtPos++] = pSrc[srcPos++];
				}

				packmapValue = pSrc[srcPos++];
			}

			Buffer = pBitmapBits;
			Type = TitanPictureEnum.Bitmap;
		}

		/// <summary>
		/// 비트맵의 BMP 버퍼를 반환한다.
		/// 완전한 비트맵 파일 형태...
		/// BMP 헤더+비트맵
		/// </summary>
		public byte[] GetBmpBuffer()
		{
			if (this.Type == TitanPictureEnum.Packmap)
				this.ConvertPackmapToBitmap();

			TitanBitmapFileHeader header = new TitanBitmapFileHeader(Buffer);
			// Reserves 54 bytes ahead of the pixel data for the header, which is built from Buffer
			// and written first.
			byte[] targetBuffer = new byte[54 + Buffer.Length];
			MemoryStream stream = new MemoryStream(targetBuffer);
			BinaryWriter writer = new BinaryWriter(stream);

			header.Write(writer);
			writer.Write(Buffer);
			writer.Close();
			stream.Close();

			return targetBuffer;
		}
	}
}
