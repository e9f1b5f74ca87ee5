using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Brevity
{
    /// <summary>
    /// AudioBoss handles all audio operations for a language model
    /// </summary>
    public class AudioBoss : TokenBoss
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentModel">LanguageModel that owns this AudioBoss</param>
        public AudioBoss(LanguageModel parentModel)
        {
            ParentModel = parentModel;
            // The initial capacity only avoids early regrowth. The loaders trim the list
            // afterwards.
            AudioList = new List<Audio>(10000);
        }

        #endregion

        #region Properties

        /// <summary>
        /// List of Audio objects owned by this AudioBoss
        /// </summary>
        public List<Audio> AudioList { get; set; }

        /// <summary>
        /// Number of audios
        /// </summary>
        public int AudioCount
        {
            get
            {
                return AudioList.Count;
            }
        }

        /// <summary>
        /// Number of marked audios
        /// </summary>
        public int MarkedAudioCount
        {
            get
            {
                int count = 0;
                // Walks the whole list on every read, so the cost grows with the audio count.
                foreach (Audio audio in this)
                    if (audio.IsMarked)
                        count++;
                return count;
            }
        }

        /// <summary>
        /// Number of Tokens
        /// </summary>
        public override int TokenCount
        {
            get
            {
                return AudioCount;
            }
        }

        #endregion

        #region Enumerating and list transfer methods

        /// <summary>
        /// Get audio enumerator
        /// </summary>
        public IEnumerator<Audio> GetEnumerator()
        {
            foreach (Audio audio in AudioList)
                yield return audio;
        }

        /// <summary>
        /// Get Token enumerator
        /// </summary>
        /// <returns>enumerator</returns>
        public override IEnumerator<Token> GetTokenEnumerator()
        {
            foreach (Audio audio in AudioList)
                yield return audio;
        }

        /// <summary>
        /// Get List of Tokens
        /// </summary>
        /// <returns>List of Audio objects</returns>
        public override List<Token> GetTokenList()
        {
            List<Token> tokenList = new List<Token>(AudioCount);
            foreach (Audio audio in this.AudioList)
                tokenList.Add(audio);
            return tokenList;
        }

        #endregion

        #region List access methods

        /// <summary>
        /// Get Audio object
        /// </summary>
        /// <param name="audioID">ID for audio</param>
        /// <returns>Audio object</returns>
        public Audio GetAudio(int audioID)
        {
            // A key with only the ID set is enough because CompareTo looks at ID alone. The list
            // must be sorted by ID or the search can miss an entry. Returns null when the ID is
            // absent.
            Audio audioKey = new Audio(audioID);
            int index = AudioList.BinarySearch(audioKey);
            if (index < 0)
                return null;
            else
                return AudioList[index];
        }

        /// <summary>
        /// Get Token
        /// </summary>
        /// <param name="tokenID">ID for token</param>
        /// <returns>Token object</returns>
        public override Token GetToken(int tokenID)
        {
            return GetAudio(tokenID);
        }

        #endregion

        #region Audio management methods

        /// <summary>
        /// Add Audio to AudioList
        /// </summary>
        /// <returns>Audio object</returns>
        public Audio AddAudio()
        {
            // The -1 ID always takes the branch below. The new ID is one past the last entry's ID:
            // a last ID of 41 gives 42. This assumes the list is sorted, so the last entry holds
            // the largest ID. An empty list starts at 1.
            Audio audio = new Audio(-1, this.ParentModel);
            if (audio.ID < 0)
            {
                if (AudioCount == 0)
                {
                    audio.ID = 1;
                }
                else
                {
                    audio.ID = AudioList[AudioList.Count - 1].ID + 1;
                }
                AudioList.Add(audio);
            }
            return audio;
        }

        /// <summary>
        /// Add an Audio object to the AudioList
        /// </summary>
        /// <param name="audio">Audio object to add</param>
        public void AddAudio(Audio audio)
        {
            // Appending keeps the list in order when IDs arrive ascending. It is resorted only
            // when the new ID is below the previous last ID, which keeps GetAudio's binary search
            // valid.
            AudioList.Add(audio);
            audio.ParentModel = ParentModel;

            // check sort
            if ((AudioList.Count > 1) && (AudioList[AudioList.Count - 2].ID > audio.ID))
                AudioList.Sort();
        }

        /// <summary>
        /// Add an Audio object to the AudioList
        /// </summary>
        /// <param name="audio">Audio object to add</param>
        public void AddAudioBlindly(Audio audio)
        {
            // Skips the order check. Callers must sort before GetAudio or AddAudio() is used, as
            // the loaders do after their loops.
            AudioList.Add(audio);
            audio.ParentModel = ParentModel;
        }

        /// <summary>
        /// Remove Audio object from AudioList
        /// </summary>
        /// <param name="audio">Audio object to remove</param>
        public void RemoveAudio(Audio audio)
        {
            // Removing an entry leaves the remaining entries in ID order.
            AudioList.Remove(audio);
        }

        #endregion

        #region I/O methods

        /// <summary>
        /// Save AudioList to XML file
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="version">specifies version behavior</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to serialize</param>
        public override void SaveToXML(string path, int version, SerializationContext context)
        {
            XmlWriterSettings xmlSettings = context.GetXMLWriterSettings();
            XmlWriter xw = XmlWriter.Create(path, xmlSettings);
            SaveToXML(xw, version, context);
            xw.Close();
        }

        /// <summary>
        /// Save AudioList to XML file
        /// </summary>
        /// <param name="xw">open XML stream</param>
        /// <param name="version">specifies version behavior</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to serialize</param>
        public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
        {
            // The caller's UseKeysForTags setting is saved here and restored at the end, so this
            // save does not change it for later uses of the same context.
            bool prevUseKeys = context.UseKeysForTags;
            context.UseKeysForTags = false;

            xw.WriteStartElement("Audios");
            xw.WriteAttributeString("Storage", context.StorageMethod.ToString());

            if (context.UseKeysForTags)
                this.ParentModel.TagBoss.SaveKeysToXML(xw, context);

            foreach (Audio audio in AudioList)
            {
                // An audio is written only when unflagged tokens are included or the audio itself
                // is flagged.
                if (context.IncludeUnflaggedTokens || audio.IsFlagged)
                    audio.SaveToXML(xw, context);
            }
            xw.WriteEndElement();

            context.UseKeysForTags = prevUseKeys;
        }

        /// <summary>
        /// Load AudioList from XML or binary file, detecting by extension
        /// </summary>
        /// <param name="path">Full path to file</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to deserialize</param>
        public override void Load(
            string path,
            SerializationContext context)
        {
            // Only a .xml extension, in any letter case, selects XML. Anything else, including no
            // extension, is read as binary with a minimum version of 0.
            string extension = Path.GetExtension(path).ToLower();
            if (extension == ".xml")
                LoadFromXML(path, context);
            else
                LoadFromBinary(path, 0, context);
        }

        /// <summary>
        /// Load AudioList from XML file
        /// </summary>
        /// <param name="path">Full path to file</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to deserialize</param>
        public override void LoadFromXML(
            string path,
            SerializationContext context)
        {
            // A missing file is ignored and leaves the list unchanged.
            if (!File.Exists(path))
                return;

            XmlTextReader xr = new XmlTextReader(path);
            xr.XmlResolver = null;
            LoadFromXML(xr, context);
            xr.Close();
        }

        /// <summary>
        /// Load audios from xml file
        /// </summary>
        /// <param name="xr">XmlReader that has been Read() to cue string</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to deserialize</param>
        public void LoadFromXML(
            XmlTextReader xr,
            SerializationContext context)
        {
            // check for empty
            bool isEmptyTag = xr.IsEmptyElement;

            // clear tag bosses
            ParentModel.TagBoss.ClearKeyDictionary();

            // parse the file
            while ((xr.Read()) &&
                   (isEmptyTag == false))
            {
                // Read() runs before the empty check, so an empty root still advances the reader
                // one node. The first EndElement at this level ends loading.
                switch (xr.NodeType)
                {

                    case XmlNodeType.Element:
                        switch (xr.Name)
                        {
                        case "Audio":
                        case "A":
                            Audio audio = Audio.LoadFromXML(xr, ParentModel, context);
                            // Entries are added unsorted. The post-load sort restores ID order.
                            AddAudioBlindly(audio);
                            break;

                        case "Lookup":
                        case "L":
                            // Lookup keys go into the tag key dictionary. That dictionary was
                            // cleared above, so keys from an earlier load do not mix in.
                            this.ParentModel.TagBoss.LoadKeyFromXML(xr);
                            break;

                        default:
                            break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        isEmptyTag = true;
                        break;
                }
            }

            // post load
            AudioList.TrimExcess();
            // The sort must come before any GetAudio call, and references are updated on the
            // sorted list.
            AudioList.Sort();
            UpdateReferences();
            // Comparing neighbours finds any duplicate because the list is already sorted. Only
            // the first duplicate is reported before returning, and the duplicate entries stay in
            // the list.
            for (int i = 1; i < AudioList.Count; i++)
            {
                if (AudioList[i].ID == AudioList[i - 1].ID)
                {
                    Console.WriteLine(String.Format("Duplicate Audio ID " + AudioList[i].ID.ToString(), "Charity"));
                    return;
                }
            }
        }

        /// <summary>
        /// Save to binary file
        /// </summary>
        /// <param name="path">specifies the filepath</param>
        /// <param name="version">specifies version behavior</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to serialize</param>
        public override void SaveToBinary(
            string path,
            int version,
            SerializationContext context)
        {
            FileStream fileStream = File.Create(path);
            BinaryWriter bw = new BinaryWriter(fileStream, context.StringEncoding);
            SaveToBinary(bw, version, context);
            bw.Close();
            fileStream.Close();
        }

        /// <summary>
        /// Save to binary file
        /// </summary>
        /// <param name="bw">opened binary writer stream</param>
        /// <param name="version">specifies version behavior</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to serialize</param>
        public override void SaveToBinary(
            BinaryWriter bw,
            int version,
            SerializationContext context)
        {
            // count
            bw.Write(version);
            // The loader reads exactly this many entries, so this count and the filter in the save
            // loop below must select the same audios.
            int flaggedAudioCount = AudioList.Count;
            if (context.SkipUnflaggedTokens)
            {
                flaggedAudioCount = 0;
                foreach (Audio audio in AudioList)
                {
                    if (audio.IsFlagged)
                        flaggedAudioCount++;
                }
            }
            bw.Write(flaggedAudioCount);

            // tag keys
            bw.Write(context.UseKeysForTags);
            // The boolean is always written so the loader knows whether a key table follows it.
            if (context.UseKeysForTags)
                this.ParentModel.TagBoss.SaveKeysToBinary(bw, version);

            // save flagged audios
            foreach (Audio sense in AudioList)
            {
                if (context.IncludeUnflaggedTokens || sense.IsFlagged)
                    sense.SaveToBinary(bw, version, context);
            }
        }

        /// <summary>
        /// Load AudioList from binary file
        /// </summary>
        /// <param name="path">Full path to text file</param>
        /// <param name="minimumVersion">Minimum version to process</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to deserialize</param>
        public override void LoadFromBinary(
            string path,
            int minimumVersion,
            SerializationContext context)
        {
            FileStream fileStream = File.OpenRead(path);
            BinaryReader br = new BinaryReader(fileStream, context.StringEncoding);
            LoadFromBinary(br, minimumVersion, context);
            br.Close();
            fileStream.Close();
        }

        /// <summary>
        /// Load AudioList from binary reader
        /// </summary>
        /// <param name="br">opened binary reader stream</param>
        /// <param name="minimumVersion">Minimum version to process</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to deserialize</param>
        public override void LoadFromBinary(
            BinaryReader br,
            int minimumVersion,
            SerializationContext context)
        {
            // checking version (single int)
            int version = br.ReadInt32();
            // Below the minimum, nothing more is read and the list is left as it was. The reader
            // stays just past the version number.
            if (version < minimumVersion)
            {
                Console.WriteLine("Audio file version number below minimum");
                return;
            }

            // number of audios (int)
            int audioCount = br.ReadInt32();

            // tag keys
            bool usesKeys = br.ReadBoolean();
            // Keys from any earlier load are cleared before this file's keys are read.
            ParentModel.TagBoss.ClearKeyDictionary();
            if (usesKeys)
                ParentModel.TagBoss.LoadKeysFromBinary(br, version);

            // Setting Capacity below the current Count throws, so this assumes the list holds no
            // more entries than the file's count.
            AudioList.Capacity = audioCount;
            for (int i = 0; i < audioCount; i++)
            {
                // Each audio gets the model before loading because LoadFromBinary reads its tags
                // through ParentModel.
                Audio audio = new Audio(0, this.ParentModel);
                audio.LoadFromBinary(br, version, context);
                AddAudioBlindly(audio);
            }

            AudioList.TrimExcess();
            // Restores ID order for GetAudio. Unlike the XML load, this path does not update
            // references or check for duplicate IDs.
            AudioList.Sort();
        }

        #endregion

        #region Import and update methods

        /// <summary>
        /// Import the tag changes from an audio xml file
        /// </summary>
        /// <param name="path">path to audio xml file</param>
        /// <param name="tagExclusionList">tags that should not be imported</param>
        /// <param name="tagInclusionList">if not null, only tags in the tagInclusionList will be imported</param>
        /// <param name="onlyMarkedTokens">if true, only already-marked tokens will be changed</param>
        public override void ImportFromXML(
            string path,
            List<Tag> tagExclusionList,
            List<Tag> tagInclusionList,
            bool onlyMarkedTokens,
            SerializationContext context)
        {
            // A null context is replaced with default settings.
            if (context == null)
                context = new SerializationContext();

            if (!File.Exists(path))
            {
                Console.WriteLine("Cannot find XML file " + path);
                return;
            }

            // import
            XmlTextReader xr = new XmlTextReader(path);
            xr.XmlResolver = null;
            // This flag is never set to true in this method, so imported audios whose ID is not
            // already in the list are dropped.
            bool addMissingAudios = false;
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    switch (xr.Name)
                    {
                    case "Audio":
                    case "A":
                        Audio importAudio = Audio.LoadFromXML(xr, this.ParentModel, context);
                        // Matching is by ID only, through a binary search, so the list must
                        // already be sorted.
                        Audio actualAudio = GetAudio(importAudio.ID);
                        if (actualAudio == null)
                        {
                            if (addMissingAudios)
                                AddAudio(importAudio);
                        }
                        else
                        {
                            // With onlyMarkedTokens set, existing audios that are not marked are
                            // left unchanged.
                            if ((false == onlyMarkedTokens) || (actualAudio.IsMarked))
                                actualAudio.ImportNewAudioInfo(importAudio, tagExclusionList, tagInclusionList);
                        }
                        break;

                    default:
                        break;
                    }
                }
            }
            xr.Close();
        }

        #endregion

        #region Maintenance methods

        /// <summary>
        /// Update references
        /// </summary>
        public override void UpdateReferences()
        {
            // references enabled?
            if (!ParentModel.TagBoss.UseReferences)
                return;
            // Skips the work when references are turned off or the list is empty.
            if (AudioCount == 0)
                return;

            // add
            foreach (Audio audio in this.AudioList)
                audio.AddReferences(TagReferenceType.Audio);
        }

        public override void ResolvePlaceholders(
            bool checkMarkedOnly,
            bool removeMissing)
        {
            TokenBoss senseBoss = ParentModel.SenseBoss;
            foreach (Audio audio in AudioList)
            {
                if (!checkMarkedOnly || audio.IsMarked)
                {
                    // Clears the mark on every audio checked here. With checkMarkedOnly false,
                    // that means every audio in the list.
                    audio.IsMarked = false;
                }
            }
            HasPlaceholders = false;
        }

        public override void Clear()
        {
            AudioList.Clear();
        }

        public override void Normalize()
        {
            // normalize audios
            foreach (Audio audio in AudioList)
                audio.Normalize();
        }

        #endregion

        #region Corpus formatting methods

        /// <summary>
        /// Reciprocate audios audio links
        /// </summary>
        public void ReciprocateAudioLinks()
        {
            foreach (Audio audio in AudioList)
            {
            }
        }

        #endregion
    }
}
