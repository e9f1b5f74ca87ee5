using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Brevity
{
    /// <summary>
    /// Contains information about a video recording of a sense.
    /// </summary>
    public class Video : Token, IComparable<Video>
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Lookup string identifier</param>
        public Video(int id)
            : this(id, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Lookup string identifier</param>
        /// <param name="model">Reference to object model</param>
        public Video(
            int id,
            LanguageModel model)
        {
            // A null model is allowed here, but LoadFromBinary reads tags through ParentModel, so
            // the model must be set before a binary load.
            ID = id;
            ParentModel = model;
        }

        #endregion

        #region XML I/O methods

        /// <summary>
        /// Saves this object to an Xml file
        /// </summary>
        /// <param name="xw">Opened XmlWriter to write with</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to serialize</param>
        public void SaveToXML(
            XmlWriter xw,
            SerializationContext context)
        {
            // Begin Entry
            if (context.UseVerboseNames)
                xw.WriteStartElement("Video");
            else
                xw.WriteStartElement("A");

            // Primary attributes
            SaveCommonToXML(xw, context);

            // Tags
            if (TagCount > 0)
                TagBoss.SaveTagsGroupToXML(xw, Tags, context);

            // End Entry
            xw.WriteEndElement();
        }

        /// <summary>
        /// Loads an entry from an Xml document
        /// </summary>
        /// <param name="xr">XmlReader that has been Read() to AUDIO tag</param>
        /// <param name="model">The model that owns this video</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to deserialize</param>
        /// <returns>Loaded Video object</returns>
        public static Video LoadFromXML(
            XmlTextReader xr,
            LanguageModel model,
            SerializationContext context)
        {
            // Starts with ID 0 so the error message below still has a value when the ID attribute
            // is missing or fails to parse.
            Video video = new Video(0);

            try
            {
                // Tags from the attribute and from single Tag child elements are gathered here and
                // added only after parsing. A Tags group child replaces video.Tags outright, and
                // adding them afterwards keeps them from being discarded by that replacement.
                List<Tag> deferredTagList = new List<Tag>();

                // check for empty
                bool isEmptyTag = xr.IsEmptyElement;

                // primary attributes
                while (xr.MoveToNextAttribute())
                {
                    // Attribute names not listed here are ignored.
                    switch (xr.Name)
                    {
                    case "ID":
                        video.ID = Convert.ToInt32(xr.Value);
                        break;
                    case "Label":
                    case "L":
                        video.SafetyLabel = xr.Value;
                        break;
                    case "Flags":
                    case "F":
                        // Flags are ORed into the existing flags, so repeated Flags attributes
                        // combine rather than replace each other.
                        video.Flags |= (TokenFlagsEnum)Convert.ToUInt32(xr.Value);
                        break;
                    case "Tags":
                    case "Ts":
                        // Each comma-separated item is loaded as one composite Generic tag.
                        string[] tagStrings = xr.Value.Split(',');
                        for (int i = 0; i < tagStrings.Length; i++)
                        {
                            string tagString = tagStrings[i];
                            Tag tag = model.TagBoss.LoadTagFromXMLAttributeComposite(tagString, TagTypeEnum.Generic, context);
                            deferredTagList.Add(tag);
                        }
                        break;
                    }
                }

                // read children
                while ((false == isEmptyTag) && xr.Read())
                {
                    switch (xr.NodeType)
                    {
                    case XmlNodeType.Element:
                        switch (xr.Name)
                        {
                        case "Tags":
                        case "Ts":
                            video.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                            break;
                        case "Tag":
                        case "T":
                            Tag tag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                            deferredTagList.Add(tag);
                            break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        isEmptyTag = true;
                        break;
                    }
                }

                // add deferred tags
                if (deferredTagList.Count > 0)
                    video.AddTagsBlindly(deferredTagList);
            }
            catch
            {
                // Any failure is rethrown as a plain Exception that carries the video ID and the
                // reader's current line number.
                string errorMessage = String.Format("Video: {0}\r\nXML Line: {1}", video.ID, xr.LineNumber);
                throw new Exception(errorMessage);
            }

            return video;
        }

        #endregion

        #region Binary I/O methods

        /// <summary>
        /// Saves video to binary file
        /// </summary>
        /// <param name="bw">The binary writer</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to serialize</param>
        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            // Common fields are written before tags. LoadFromBinary reads them in the same order,
            // so the two methods must change together.
            SaveCommonToBinary(bw, version, context);
            TagBoss.SaveTagsToBinary(bw, version, Tags, context);
        }

        /// <summary>
        /// Loads video from binary file
        /// </summary>
        /// <param name="br">The binary reader</param>
        /// <param name="context">SerializationContext parameter set that specifies what tags, etc. to deserialize</param>
        public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
        {
            LoadCommonFromBinary(br, version, context);
            // Requires ParentModel to be set before the call, because the tags are read through
            // its TagBoss.
            Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Import corpus information from a Video structure
        /// </summary>
        public void ImportNewVideoInfo(
            Video video,
            List<Tag> tagExclusionList,
            List<Tag> tagInclusionList)
        {
            ImportNewTokenInfo(
                video,
                tagExclusionList,
                tagInclusionList);
        }

        /// <summary>
        /// Make a copy of all properties of this video entry (directional links not copied)
        /// </summary>
        /// <returns>Copied Video object</returns>
        public Video MakeCopy()
        {
            // The copy keeps the same ID and model, so it compares equal to the original wherever
            // videos are sorted or searched.
            Video video = new Video(this.ID, this.ParentModel);
            video.CopyFromVideo(this, true);
            return video;
        }

        /// <summary>
        /// Copy all properties of another video (directional links not copied)
        /// </summary>
        public void CopyFromVideo(
            Video sourceVideo,
            bool copySenses)
        {
            Video video = this;
            video.CopyFromToken(sourceVideo);
        }

        /// <summary>
        /// Compare for Sort
        /// </summary>
        /// <param name="video">video to compare to</param>
        /// <returns>comparison result</returns>
        public int CompareTo(Video video)
        {
            // Orders by ID only, and equal IDs compare as 0. VideoBoss relies on this for Sort and
            // for BinarySearch with a key that has only its ID set.
            if (this.ID < video.ID)
                return -1;
            else if (this.ID > video.ID)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Convert video to a string for debugging
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // The ID is padded to at least five digits, so 42 prints as "00042". Larger IDs print
            // in full.
            return String.Format("{0:00000} {1}", ID, SafetyLabel);
        }

        #endregion
    }
}
