/*
 * Stores rendered images in a data file whose root folder is an ImageCacheFolder capped at 1000
 * records. Callers look images up and store them by identifier, image index, optional sub-index
 * and size, which GenerateKey folds into one string key. Open and Close keep _cacheFolder bound to
 * the root folder only while a file is open, so lookups return null and stores return false when
 * none is.
 */
using System.IO;

namespace PelteMex.LWData
{
	public class ImageCacheManager : DataManager.DataManager
	{
        /// <summary>
        /// Root folder variant that reports the root record type and object type 2 and holds the
        /// owning manager.
        /// </summary>
        private class ImageCacheRootFolder : ImageCacheFolder
        {
            private DataManager.DataManager _dataManager;

            public override DataManager.DataManager DataManager => _dataManager;

            public override DataManager.DataRecordType RecordType => global::DataManager.DataRecordType.RootFolder;

            public override int ObjectTypeID => 2;

            public ImageCacheRootFolder(DataManager.DataManager dataManager)
                : base("Root", 1000)
            {
                _dataManager = dataManager;
            }
        }

		/// <summary>
		/// Set only by a successful Open; while null, GetImage and SetImage do nothing.
		/// </summary>
		private ImageCacheFolder _cacheFolder = null;

		public ImageCacheManager()
		{
		}

		public PelteMex.Atom.Render.IImage GetImage(SymbolReference symbolRef, int imageIndex, int width, int height)
		{
			return GetImage(symbolRef.Identifier, imageIndex, 0, width, height);
		}

		public PelteMex.Atom.Render.IImage GetImage(string id, int imageIndex, int imageSubIndex, int width, int height)
		{
			if (_cacheFolder == null) return null;

			string key = GenerateKey(id, imageIndex, imageSubIndex, width, height);
			if (string.IsNullOrEmpty(key)) return null;

			return _cacheFolder.InternalGetImage(key);
		}

		public bool SetImage(SymbolReference symbolRef, int imageIndex, PelteMex.Atom.Render.IImage image)
		{
			return SetImage(symbolRef.Identifier, imageIndex, 0, image);
		}

		public bool SetImage(string id, int imageIndex, int imageSubIndex, PelteMex.Atom.Render.IImage image)
		{
			if (_cacheFolder == null || string.IsNullOrEmpty(id) || image == null) return false;

			// The key uses the image's own width and height, so a later GetImage must pass the
			// same size to find it.
			string key = GenerateKey(id, imageIndex, imageSubIndex, image.Width, image.Height);
			if (string.IsNullOrEmpty(key)) return false;

			return _cacheFolder.InternalSetImage(key, image);
		}

		/// <summary>
		/// Maps the type IDs of ImageCacheRecord (3000) and ImageCacheFolder (3001) back to new
		/// instances when records are loaded.
		/// </summary>
		protected override DataManager.DataRecord CreateRecord(int objectType)
		{
			if (objectType == 3000) {
				return new ImageCacheRecord();
			} else if (objectType == 3001) {
				return new ImageCacheFolder(null);
			} else {
				return base.CreateRecord(objectType);
			}
		}

		#region Overrides
		public override bool Open(Stream fileStream, FileAccess fileAccess, bool validateLoad, int[] typesToLoad, bool created)
		{
			// Closing first drops any earlier folder binding before the new stream is opened.
			Close();

			_cacheFolder = null;
			if (!base.Open(fileStream, fileAccess, validateLoad, typesToLoad, created))
				return false;

			// The open fails when the loaded root is not an ImageCacheFolder.
			_cacheFolder = RootFolder as ImageCacheFolder;
			if (_cacheFolder == null) return false;

			return true;
		}

		public override bool Close()
		{
			if (!base.Close()) return false;

			_cacheFolder = null;
			return true;
		}

		protected override DataManager.DataFolder CreateRootFolder(DataManager.DataManager manager)
		{
			return new ImageCacheRootFolder(manager);
		}
		#endregion

		/// <summary>
		/// E.g. id "A", index 2 and size 64 by 32 give "A::2::64::32", and a sub-index of 3 gives
		/// "A::2:3::64::32"; a sub-index of zero or less is left out.
		/// </summary>
		private string GenerateKey(string id, int imageIndex, int imageSubIndex, int width, int height)
		{
			if (imageSubIndex > 0) {
				return id + "::" + imageIndex + ":" + imageSubIndex + "::" + width + "::" + height;
			}
			return id + "::" + imageIndex + "::" + width + "::" + height;
		}
	}
}
