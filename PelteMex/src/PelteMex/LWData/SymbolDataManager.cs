using System.IO;
using System.Collections.Generic;
using PelteMex.Atom.Render;

namespace PelteMex.LWData
{
    /// <summary>
    /// Encapsulation of a single symbol data manager.
    /// </summary>
    public class SymbolDataManager : DataManager.DataManager
    {
        #region Private static data
        /// <summary>
        /// Static, so it affects every SymbolDataManager opened afterwards, not just one.
        /// </summary>
        private static bool _useLastFoundSymbolFolder;
        #endregion Private static data


        #region Public static methods

        public static bool UseLastFoundSymbolFolder
        {
            get { return _useLastFoundSymbolFolder; }
            set { _useLastFoundSymbolFolder = value; }
        }

        #endregion Public static methods


        #region Public data members
        #endregion Public data members

        #region Public methods
        #region Public Properties
        /// <summary>
        /// Gets and sets the symbol folder in this data manager.
        /// </summary>
        public SymbolDataFolder SymbolFolder { get; set; }

        public bool IsActive { get; set; }
        #endregion Public Properties

        #region public Opening, Closing functions
        /// <summary>
        /// Opens symbol data manager. Returns true if successful.
        /// </summary>
        public override bool Open(Stream stream, FileAccess fileAccess, bool validateLoad, int[] typesToLoad, bool exists)
        {
            // Reset first, so a failed open never leaves an earlier folder in place.
            SymbolFolder = null;
            IsActive = true;

            if (!base.Open(stream, fileAccess, validateLoad, typesToLoad, exists))
                return false;

            List<DataManager.DataFolder> folders = RootFolder.GetFolders(false);
            if (folders != null && folders.Count > 0)
            {
                // The languages are initialized in order. We need to do this so that
                // language data added to the LWML files is integrated in the correct order. I.e. English 
                // would be added to the senseboss before French if files have their language data initialized in that order.
                // If adds were randomized in that manner who knows how the senses would end up getting ordered.
                if (_useLastFoundSymbolFolder)
                    SymbolFolder = (SymbolDataFolder)folders[folders.Count - 1];
                else
                    SymbolFolder = (SymbolDataFolder)folders[0];
            }

            // A file with no folder is closed and reported as failed, so a successful open always
            // has a SymbolFolder.
            if (SymbolFolder == null)
            {
                Close();
                return false;
            }
            return true;
        } // End of Open method.
        #endregion public Opening, Closing functions


        #region public creation methods
        #endregion public creation methods


        #region public auto correct methods

        public override bool Close()
        {
            // Only writable folders with unsaved changes are saved. Read-only stock libraries are
            // never written.
            if (SymbolFolder != null && !SymbolFolder.IsReadOnly)
            {
                if (SymbolFolder.IsOutdated == true)
                {
                    SymbolFolder.SaveAll(DataManager.DataRecord.SaveRecurseType.All);
                    SymbolFolder.Close();
                }
            }

            return base.Close();
        }
        #endregion public auto correct methods

        #endregion Public methods
        
        #region Protected methods
        protected override DataManager.DataRecord CreateRecord(int objectType)
        {
            // These type IDs are stored in the files, so changing one makes existing files
            // unreadable. 2036 must match SymbolDataFolder.ObjectTypeID.
            switch (objectType)
            {
                case 2035: // Symbol record
                    return new SymbolDataRecord();
                case 2036: // Symbol folder
                    return new SymbolDataFolder();
                case 2038: // Language record
                    return new LanguageDataRecord();
                case 2037: // Custom language record
                    return new CustomLanguageDataRecord();
                default:
                    return base.CreateRecord(objectType);
            }
        }

        #endregion Protected methods

        #region private methods
        #endregion private methods
        #region public methods

        public SymbolDataRecord GetSymbolRecord(string id)
        {
            if (SymbolFolder == null)
                return null;

            return (SymbolDataRecord)SymbolFolder.GetRecord(id);
        }

        public IImage GetImage(string id)
        {
            return this.GetImage(id, 0);
        }

        public IImage GetImage(string id, ColorPreferenceEnum colorPreference)
        {
            SymbolDataRecord symbolRecord = this.GetSymbolRecord(id);

            if (symbolRecord == null)
                return null;

            // A value of 0 always gives image 0. MonoOnly always asks for the first mono image,
            // which follows the colour images. Any other preference uses it only when the record
            // has a mono image.
            if (colorPreference == 0)
                return symbolRecord.LoadImage(0);
            else if (colorPreference == ColorPreferenceEnum.MonoOnly)
                return symbolRecord.LoadImage(symbolRecord.MonoFrameOffset);
            else if (symbolRecord.HasMonoImage)
                return symbolRecord.LoadImage(symbolRecord.MonoFrameOffset);
            else
                return symbolRecord.LoadImage(0);

        } // End of GetImage method (with ColorPreferenceEnum parameter).

        public IImage GetImage(string id, int index)
        {
            SymbolDataRecord symbolRecord = this.GetSymbolRecord(id);

            if (symbolRecord == null)
                return null;

            return symbolRecord.LoadImage(index);
        } // End of GetImage method.

        public void TryRecoverFromCorruption()
        {

        }

        public void AddSymbolRecord(SymbolDataRecord symbolRecord)
        {
            // Each add also rewrites the custom language data through SymbolFolder.Close, so
            // adding many records costs one rebuild per record.
            this.SymbolFolder.Add(symbolRecord);
            this.SymbolFolder.IsOutdated = true;
            this.SymbolFolder.Close();
        }

        #region List members
        /// <summary>
        /// Gets name and count of each symbol data folder.
        /// </summary>
        /// <returns>All the names and index numbers of each symbol data folder.</returns>

        public List<string> CompositeNameList
        {
            get
            {
                // Throws when no folder is open, unlike the other properties, which fall back to a
                // default.
                return SymbolFolder.CompositeNameList;
            }
        }

        public string FamilyName
        {
            get
            {
                if (this.SymbolFolder != null)
                    return this.SymbolFolder.FamilyName;
                else return "None";
            }
        }

        public string LibraryName
        {
            get
            {
                if (this.SymbolFolder != null)
                    return this.SymbolFolder.LibraryName;
                else return "None";
            }
        }

        public int SymbolCount
        {
            get
            {
                if (this.SymbolFolder != null)
                    return this.SymbolFolder.Count;
                return 0;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.LibraryName;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                if (this.SymbolFolder == null)
                    return false;
                return this.SymbolFolder.IsReadOnly;
            }
        }
        #endregion List Members
        #endregion public methods
    }
}
