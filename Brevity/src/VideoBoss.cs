using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Brevity
{
    /// <summary>
    /// VideoBoss handles all video operations for a language model
    /// </summary>
    public class VideoBoss : TokenBoss
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentModel">LanguageModel that owns this VideoBoss</param>
        public VideoBoss(LanguageModel parentModel)
        {
            ParentModel = parentModel;
            // The initial capacity only avoids early regrowth. The loaders trim the list
            // afterwards.
            VideoList = new List<Video>(10000);
        }

        #endregion

        #region Properties

        /// <summary>
        /// List of Video objects owned by this VideoBoss
        /// </summary>
        public List<Video> VideoList { get; set; }

        /// <summary>
        /// Number of videos
        /// </summary>
        public int VideoCount
        {
            get
            {
                return VideoList.Count;
            }
        }

        /// <summary>
        /// Number of Tokens
        /// </summary>
        public override int TokenCount
        {
            get
            {
                return VideoCount;
            }
        }

        #endregion

        #region Enumerating and list transfer methods

        /// <summary>
        /// Get video enumerator
        /// </summary>
        public IEnumerator<Video> GetEnumerator()
        {
            foreach (Video video in VideoList)
                yield return video;
        }

        /// <summary>
        /// Get Token enumerator
        /// </summary>
        /// <returns>enumerator</returns>
        public override IEnumerator<Token> GetTokenEnumerator()
        {
            foreach (Video video in VideoList)
                yield return video;
        }

        /// <summary>
        /// Get List of Tokens
        /// </summary>
        /// <returns>List of Video objects</returns>
        public override List<Token> GetTokenList()
        {
            List<Token> tokenList = new List<Token>(VideoCount);
            foreach (Video video in this.VideoList)
                tokenList.Add(video);
            return tokenList;
        }

        #endregion

        #region List access methods

        /// <summary>
        /// Get Video object
        /// </summary>
        /// <param name="videoID">ID for video</param>
        /// <returns>Video object</returns>
        public Video GetVideo(int videoID)
        {
            // A key with only the ID set is enough because CompareTo looks at ID alone. The list
            // must be sorted by ID or the search can miss an entry. Returns null when the ID is
            // absent.
            Video videoKey = new Video(videoID);
            int index = VideoList.BinarySearch(videoKey);
            if (index < 0)
                return null;
            else
                return VideoList[index];
        }

        /// <summary>
        /// Get Token
        /// </summary>
        /// <param name="tokenID">ID for token</param>
        /// <returns>Token object</returns>
        public override Token GetToken(int tokenID)
        {
            return GetVideo(tokenID);
        }

        #endregion

        #region Video management methods

        /// <summary>
        /// Add a Video object to the VideoList
        /// </summary>
        /// <param name="video">Video object to add</param>
        public void AddVideo(Video video)
        {
            // Appending keeps the list in order when IDs arrive ascending. It is resorted only
            // when the new ID is below the previous last ID, which keeps GetVideo's binary search
            // valid.
            VideoList.Add(video);
            video.ParentModel = ParentModel;

            // check sort
            if ((VideoList.Count > 1) && (VideoList[VideoList.Count - 2].ID > video.ID))
                VideoList.Sort();
        }

        /// <summary>
        /// Add a Video object to the VideoList
        /// </summary>
        /// <param name="video">Video object to add</param>
        public void AddVideoBlindly(Video video)
        {
            // Skips the order check. Callers must sort before GetVideo or AddVideo is used, as
            // the loaders do after their loops.
            VideoList.Add(video);
            video.ParentModel = ParentModel;
        }

        #endregion

        #region I/O methods

        /// <summary>
        /// Save VideoList to XML file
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
        /// Save VideoList to XML file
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

            xw.WriteStartElement("Videos");
            xw.WriteAttributeString("Storage", context.StorageMethod.ToString());

            if (context.UseKeysForTags)
                this.ParentModel.TagBoss.SaveKeysToXML(xw, context);

            foreach (Video video in VideoList)
            {
                // An video is written only when unflagged tokens are included or the video itself
                // is flagged.
                if (context.IncludeUnflaggedTokens || video.IsFlagged)
                    video.SaveToXML(xw, context);
            }
            xw.WriteEndElement();

            context.UseKeysForTags = prevUseKeys;
        }

        /// <summary>
        /// Load VideoList from XML or binary file, detecting by extension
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
        /// Load VideoList from XML file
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
        /// Load videos from xml file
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
                        case "Video":
                        case "A":
                            Video video = Video.LoadFromXML(xr, ParentModel, context);
                            // Entries are added unsorted. The post-load sort restores ID order.
                            AddVideoBlindly(video);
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
            VideoList.TrimExcess();
            // The sort must come before any GetVideo call, and references are updated on the
            // sorted list.
            VideoList.Sort();
            UpdateReferences();
            // Comparing neighbours finds any duplicate because the list is already sorted. Only
            // the first duplicate is reported before returning, and the duplicate entries stay in
            // the list.
            for (int i = 1; i < VideoList.Count; i++)
            {
                if (VideoList[i].ID == VideoList[i - 1].ID)
                {
                    Console.WriteLine("Duplicate Video ID " + VideoList[i].ID);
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
            // loop below must select the same videos.
            int flaggedVideoCount = VideoList.Count;
            if (context.SkipUnflaggedTokens)
            {
                flaggedVideoCount = 0;
                foreach (Video video in VideoList)
                {
                    if (video.IsFlagged)
                        flaggedVideoCount++;
                }
            }
            bw.Write(flaggedVideoCount);

            // tag keys
            bw.Write(context.UseKeysForTags);
            // The boolean is always written so the loader knows whether a key table follows it.
            if (context.UseKeysForTags)
                this.ParentModel.TagBoss.SaveKeysToBinary(bw, version);

            // save flagged videos
            foreach (Video sense in VideoList)
            {
                if (context.IncludeUnflaggedTokens || sense.IsFlagged)
                    sense.SaveToBinary(bw, version, context);
            }
        }

        /// <summary>
        /// Load VideoList from binary file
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
        /// Load VideoList from binary reader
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
                Console.WriteLine("Video file version number below minimum");
                return;
            }

            // number of videos (int)
            int videoCount = br.ReadInt32();

            // tag keys
            bool usesKeys = br.ReadBoolean();
            // Keys from any earlier load are cleared before this file's keys are read.
            ParentModel.TagBoss.ClearKeyDictionary();
            if (usesKeys)
                ParentModel.TagBoss.LoadKeysFromBinary(br, version);

            // Setting Capacity below the current Count throws, so this assumes the list holds no
            // more entries than the file's count.
            VideoList.Capacity = videoCount;
            for (int i = 0; i < videoCount; i++)
            {
                // Each video gets the model before loading because LoadFromBinary reads its tags
                // through ParentModel.
                Video video = new Video(0, this.ParentModel);
                video.LoadFromBinary(br, version, context);
                AddVideoBlindly(video);
            }

            VideoList.TrimExcess();
            // Restores ID order for GetVideo. Unlike the XML load, this path does not update
            // references or check for duplicate IDs.
            VideoList.Sort();
        }

        #endregion

        #region Import and update methods

        /// <summary>
        /// Import the tag changes from an video xml file
        /// </summary>
        /// <param name="path">path to video xml file</param>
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
            // This flag is never set to true in this method, so imported videos whose ID is not
            // already in the list are dropped.
            bool addMissingVideos = false;
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    switch (xr.Name)
                    {
                    case "Video":
                    case "A":
                        Video importVideo = Video.LoadFromXML(xr, this.ParentModel, context);
                        // Matching is by ID only, through a binary search, so the list must
                        // already be sorted.
                        Video actualVideo = GetVideo(importVideo.ID);
                        if (actualVideo == null)
                        {
                            if (addMissingVideos)
                                AddVideo(importVideo);
                        }
                        else
                        {
                            // With onlyMarkedTokens set, existing videos that are not marked are
                            // left unchanged.
                            if ((false == onlyMarkedTokens) || (actualVideo.IsMarked))
                                actualVideo.ImportNewVideoInfo(importVideo, tagExclusionList, tagInclusionList);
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
            if (VideoCount == 0)
                return;

            // add
            foreach (Video video in this.VideoList)
                video.AddReferences(TagReferenceType.Video);
        }

        public override void ResolvePlaceholders(
            bool checkMarkedOnly,
            bool removeMissing)
        {
            TokenBoss senseBoss = ParentModel.SenseBoss;
            foreach (Video video in VideoList)
            {
                if (!checkMarkedOnly || video.IsMarked)
                {
                    // Clears the mark on every video checked here. With checkMarkedOnly false,
                    // that means every video in the list.
                    video.IsMarked = false;
                }
            }
            HasPlaceholders = false;
        }

        public override void Clear()
        {
            VideoList.Clear();
        }

        public override void Normalize()
        {
            // normalize videos
            foreach (Video video in VideoList)
                video.Normalize();
        }

        #endregion

        #region Corpus formatting methods

        /// <summary>
        /// Reciprocate videos video links
        /// </summary>
        public void ReciprocateVideoLinks()
        {
            foreach (Video video in VideoList)
            {
            }
        }

        #endregion
    }
}
