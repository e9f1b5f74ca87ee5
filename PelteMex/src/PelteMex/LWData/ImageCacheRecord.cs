/*
 * Cache entry that keeps one image in alternate stream 0 of its record, written uncompressed, and
 * otherwise stores only a version byte after the base record data.
 */
using System.IO;

namespace PelteMex.LWData
{
	public class ImageCacheRecord : DataManager.DataRecord
	{
		private const byte _currentVersion = 1;

		private const int IMAGE_STREAM_INDEX = 0;

		public ImageCacheRecord()
			: this(null)
		{
		}

		public ImageCacheRecord(string name)
			: base(name)
		{
		}

		public PelteMex.Atom.Render.IImage InternalGetImage()
		{
			DataManager.DataRecord.AltStream stream = GetAltStream(IMAGE_STREAM_INDEX);
			if (stream == null) return null;
			return stream.LoadImage();
		}

		public bool InternalSetImage(PelteMex.Atom.Render.IImage image)
		{
			if (image == null) return false;

			// Any exception while saving the image is caught in the callback and reported as
			// false.
			return SaveSpecificAltStream(
				IMAGE_STREAM_INDEX,
				(writer, tag) => {
					try {
						return image.SaveImage(writer, false);
					}
					catch {
						return false;
					}
				},
				null,
				global::DataManager.RecordCompressionEnum.None
			);
		}

		#region Overrides
		public override int ObjectTypeID
		{
			get
			{
				return 3000;
			}
		}

		public override bool CopyOrClone(DataManager.DataRecord srcRecord, bool bCopy)
		{
			// Rejects a source of any other record type before copying base data.
			if (!(srcRecord is ImageCacheRecord)) return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			return true;
		}

		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// The version byte is read and discarded.
			reader.ReadByte();

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			writer.Write(_currentVersion);

			return true;
		}
		#endregion
	}
}
