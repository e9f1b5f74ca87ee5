/*
 * Data record for one cached project that carries a display name, its content properties and a
 * sample flag on top of a base record built from the file name.
 */
namespace PelteMex.AtlasCore.NetStandard.LWData
{
    using ProjectSys;

    public class ProjectCacheRecord : DataManager.DataRecord
    {
        private string _friendlyName;
        private ContentPropertyList _propList;
        private bool _isSample;

        #region ctor

        public ProjectCacheRecord()
        {
        }

        public ProjectCacheRecord(string fileName, string friendlyName, ContentPropertyList propList)
            : this(fileName, friendlyName, propList, false)
        {
        }

        /// <summary>
        /// fileName becomes the base record's name, which the caches use for file-type checks;
        /// friendlyName is what search results display.
        /// </summary>
        public ProjectCacheRecord(string fileName, string friendlyName, ContentPropertyList propList, bool isSample)
            : base(fileName)
        {
            _friendlyName = friendlyName;
            _propList = propList;
            _isSample = isSample;
        }

        #endregion

        /// <summary>
        /// Returns false and changes nothing when the source is not a ProjectCacheRecord. Otherwise
        /// the three fields are assigned from the source whatever bCopy is, and the base result is
        /// returned.
        /// </summary>
        public override bool CopyOrClone(DataManager.DataRecord srcRecord, bool bCopy)
        {
            ProjectCacheRecord otherRecord = srcRecord as ProjectCacheRecord;
            if (otherRecord == null)
                return false;

            _friendlyName = otherRecord._friendlyName;
            _propList = otherRecord._propList;
            _isSample = otherRecord._isSample;

            return base.CopyOrClone(srcRecord, bCopy);
        }

        #region Properties

        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }

        public ContentPropertyList PropertyList
        {
            get { return _propList; }
            set { _propList = value; }
        }

        public bool IsSample
        {
            get { return _isSample; }
            set { _isSample = value; }
        }

        #endregion
    }
}
