/*
 * Holds cached images as ImageCacheRecord children keyed by the caller's string. Getting or
 * setting an image moves its record to the front with SetOrderOf, and adding a record once
 * MaxItems is reached first removes the record at the last index. MaxItems is persisted after the
 * base folder data, behind a version byte.
 */
using System.IO;

namespace PelteMex.LWData
{
	public class ImageCacheFolder : DataManager.SortedDataFolder
	{
		private const byte _currentVersion = 1;

		/// <summary>
		/// Zero or less means OnAdd never removes anything.
		/// </summary>
		private int _maxItems;

		public int MaxItems
		{
			get
			{
				return _maxItems;
			}
			set
			{
				_maxItems = value;
			}
		}

		public ImageCacheFolder(string name)
			: this(name, 0)
		{
		}

		public ImageCacheFolder(string name, int maxItems)
			: base(name)
		{
			_maxItems = maxItems;
		}

		public PelteMex.Atom.Render.IImage InternalGetImage(string key)
		{
			ImageCacheRecord record = GetRecord(key) as ImageCacheRecord;
			if (record == null) return null;

			MoveToFront(record);

			return record.InternalGetImage();
		}

		/// <summary>
		/// A record already under the key keeps its stored image; an image is written only for a
		/// new record, after Add succeeds.
		/// </summary>
		public bool InternalSetImage(string key, PelteMex.Atom.Render.IImage img)
		{
			if (img == null) return false;

			ImageCacheRecord record = GetRecord(key) as ImageCacheRecord;
			if (record == null) {
				record = new ImageCacheRecord(key);
				if( Add(record) == null) return false;
				record.InternalSetImage(img);
			}

			MoveToFront(record);

			return true;
		}


		#region Overrides
		public override int ObjectTypeID {
			get {
				return 3001;
			}
		}

		public override bool CopyOrClone(DataManager.DataRecord srcRecord, bool bCopy)
		{
			ImageCacheFolder folder = srcRecord as ImageCacheFolder;
			if (folder == null) return false;

			if (!base.CopyOrClone(folder, bCopy))
				return false;

			_maxItems = folder._maxItems;

			return true;
		}

		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// The version byte is read and not checked.
			reader.ReadByte();
			_maxItems = reader.ReadInt32();

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			writer.Write(_currentVersion);
			writer.Write(_maxItems);

			return true;
		}

		/// <summary>
		/// With MaxItems 1000 and Count 1000, the record at index 999 is removed before the new one
		/// is added.
		/// </summary>
		protected override void OnAdd(DataManager.DataRecord record)
		{
			if (_maxItems > 0 && Count >= _maxItems)
			{
				Remove(this[Count - 1]);
			}
			base.OnAdd(record);
		}
		#endregion

		private void MoveToFront(ImageCacheRecord record)
		{
			if (record == null) return;
			SetOrderOf(record, null, true);
		}
	}
}
