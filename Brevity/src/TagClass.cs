/*
 * Defines a tag that serves as the class of its own tag hierarchy, holding capability flags that
 * describe what its tags support. Composite tags are built by splitting a backslash-separated name
 * and adding one child per segment, with each new child becoming the parent of the next. The flags
 * are persisted to binary and XML before the remaining state is delegated to the base class's guts
 * methods. The binary save, load and skip methods must read and write fields in exactly the same
 * order, including the relation-class value that is present only when relations are supported.
 */
using System;
using System.Xml;
using System.IO;

namespace Brevity
{
    public class TagClass : TagCore
    {
        public TagTypeEnum TagType { get; set; }
        public TagFocusEnum TagFocus { get; set; }
        public bool SupportsValue { get; set; }
        public bool SupportsRelation { get; set; }
        public bool SupportsLink { get; set; }
        public bool SupportsMembership { get; set; }
        public bool AreBranchesAssignable { get; set; }
        public TagRelationClassEnum TagRelationClass { get; set; }
        public bool UsesReferences { get; set; }

        /// <summary>
        /// True when any of the four capability flags is set. The non-short-circuit | on bools
        /// still gives the logical OR.
        /// </summary>
        public bool SupportsCompound
        {
            get { return SupportsValue | SupportsRelation | SupportsLink | SupportsMembership; }
        }

        public TagClass(TagBoss tagBoss) : base(tagBoss)
        {
            // The class points to itself as its own TagClass, so code that follows a tag's
            // TagClass reaches this root.
            TagClass = this;
            SupportsMembership = false;
            SupportsValue = false;
            SupportsRelation = false;
            SupportsLink = false;

            IsExclusive = false;
            AreBranchesAssignable = false;
        }

        #region Class Definition
        public bool HasFocus(TagFocusEnum targetTagFocus)
        {
            // TagFocusEnum is tested as bit flags, so any overlapping bit counts as a match. For
            // example, TagFocus 5 (bits 1 and 4) with target 4 gives 5 & 4 = 4, which is true,
            // while target 2 gives 0, which is false. A target of 0 always returns false.
            if ((TagFocus & targetTagFocus) == 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Adding Tags
        /// <summary>
        /// Walks the name segments from this class downward, and each AddTagCore result becomes the
        /// parent of the next segment. For "A\B\C" it adds A under the class, B under A and C under
        /// B, and returns the core for C. A null name throws at Split.
        /// </summary>
        public TagCore AddCompositeTag(string headlessCompositeTagName, TagCore leafTagCore)
        {
            TagCore newCore = null;
            string[] subTagNames = headlessCompositeTagName.Split(new char[] { '\\' });
            TagCore parentCore = this;
            int counter = 0;
            foreach (string subTagName in subTagNames)
            {
                // Only the final segment uses the supplied leaf. Its full name is built from the
                // leaf's class name and the whole headless path, for example "Leaf:A\B\C", not
                // just the last segment.
                if (leafTagCore != null && counter == subTagNames.Length - 1)
                {
                    string fullName = string.Format("{0}:{1}", leafTagCore.TagClass.Name, headlessCompositeTagName);
                    newCore = parentCore.AddTagCore(leafTagCore, fullName);
                }
                else
                {
                    newCore = parentCore.AddTagCore(subTagName);
                }
                parentCore = newCore;
                counter++;
            }
            return newCore;
        }
        public TagCore AddCompositeTag(string headlessCompositeTagName)
        {
            return AddCompositeTag(headlessCompositeTagName, null);
        }
        #endregion

        #region Serialization
        public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            bw.Write(FullName);
            bw.Write((int)TagFocus);
            bw.Write((int)TagType);
            bw.Write(SupportsValue);
            bw.Write(SupportsRelation);
            // The relation class is written only when relations are supported, so readers must
            // test the same flag before reading it.
            if (SupportsRelation)
            {
                bw.Write((int)TagRelationClass);
            }
            bw.Write(SupportsLink);
            bw.Write(SupportsMembership);
            bw.Write(UsesReferences);
            bw.Write(AreBranchesAssignable);
            SaveGutsToBinary(bw, version, context);
        }

        /// <summary>
        /// Reads fields in the same order SaveToBinary writes them, then loads the base state.
        /// </summary>
        public override void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
        {
            FullName = br.ReadString();

            TagFocus = (TagFocusEnum)br.ReadInt32();

            TagType = (TagTypeEnum)br.ReadInt32();

            SupportsValue = br.ReadBoolean();
            SupportsRelation = br.ReadBoolean();
            if (SupportsRelation)
            {
                TagRelationClass = (TagRelationClassEnum)br.ReadInt32();
            }
            SupportsLink = br.ReadBoolean();
            SupportsMembership = br.ReadBoolean();
            UsesReferences = br.ReadBoolean();
            AreBranchesAssignable = br.ReadBoolean();
            UsesReferences = false;
            LoadGutsFromBinary(br, version, context);
            // Registration with the boss happens only after all fields and the guts are loaded, so
            // the tag is fully populated when it is added.
            ParentTagBoss.AddTagCore(this.TagCore);
        }

        /// <summary>
        /// Consumes the same layout as LoadFromBinary to advance the reader. It still assigns this
        /// instance's fields, but it skips the guts and does not register with the boss.
        /// </summary>
        public override void SkipFromBinary(BinaryReader br, int version)
        {
            FullName = br.ReadString();

            TagFocus = (TagFocusEnum)br.ReadInt32();

            TagType = (TagTypeEnum)br.ReadInt32();

            SupportsValue = br.ReadBoolean();
            SupportsRelation = br.ReadBoolean();
            if (SupportsRelation)
            {
                TagRelationClass = (TagRelationClassEnum)br.ReadInt32();
            }
            SupportsLink = br.ReadBoolean();
            SupportsMembership = br.ReadBoolean();
            UsesReferences = br.ReadBoolean();
            AreBranchesAssignable = br.ReadBoolean();
            UsesReferences = false;
            SkipGutsFromBinary(br, version);

        }

        #region XML
        public void SaveToXML(XmlWriter xw, SerializationContext context)
        {
            // Boolean flags are written only when true, and LoadFromXML leaves a flag unchanged
            // when its attribute is absent. AreBranchesAssignable is written unconditionally.
            xw.WriteStartElement("TagClass");
            xw.WriteAttributeString("CompositeName", GetCompositeName());
            xw.WriteAttributeString("Focus", TagFocus.ToString());
            xw.WriteAttributeString("Type", TagType.ToString());
            if (SupportsValue)
            {
                xw.WriteAttributeString("Value", SupportsValue.ToString());
            }
            if (SupportsRelation)
            {
                xw.WriteAttributeString("Relation", SupportsRelation.ToString());
                xw.WriteAttributeString("RelationClass", TagRelationClass.ToString());
            }
            if (SupportsLink)
            {
                xw.WriteAttributeString("Link", SupportsLink.ToString());
            }
            if (SupportsMembership)
            {
                xw.WriteAttributeString("Membership", SupportsMembership.ToString());
            }
            if (UsesReferences)
            {
                xw.WriteAttributeString("UsesReferences", UsesReferences.ToString());
            }
            // All attributes, including those written by the guts, must come before the Name and
            // child elements, because XmlWriter cannot add attributes once element content has
            // started.
            SaveGutsToXML(xw, context);
            xw.WriteAttributeString("AreBranchesAssignable", AreBranchesAssignable.ToString());
            if (FullNameList != null && FullNameList.Count > 0)
            {
                foreach (TextInLanguage item in FullNameList)
                {
                    item.SaveToXML(xw);
                }
            }
            if (ChildCount > 0)
            {
                foreach (TagCore item in ChildList)
                {
                    // Children are written with this class as their owning class, nested inside
                    // this TagClass element.
                    item.SaveToXML(xw, this, null, context);
                }
            }
            xw.WriteEndElement();
        }

        public static void LoadFromXML(XmlNode node, TagBoss tagBoss, SerializationContext context)
        {
            // CompositeName is required: without it, .Value throws a NullReferenceException. The
            // cast throws if the boss returns a core that is not a TagClass.
            TagClass tagClass = (TagClass)tagBoss.CreateTagCore(node.Attributes["CompositeName"].Value, TagTypeEnum.Generic);
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    // Already consumed above to create the tag.
                    case "CompositeName":
                        break;
                    case "Focus":
                        // Enum.Parse throws on names that are not in the enum. Convert.ToBoolean
                        // accepts the "True"/"False" text that ToString produced on save.
                        tagClass.TagFocus = (TagFocusEnum)Enum.Parse(typeof(TagFocusEnum), attr.Value);
                        break;
                    case "Type":
                        tagClass.TagType = (TagTypeEnum)Enum.Parse(typeof(TagTypeEnum), attr.Value);
                        break;
                    case "Value":
                        tagClass.SupportsValue = Convert.ToBoolean(attr.Value);
                        break;
                    case "Relation":
                        tagClass.SupportsRelation = Convert.ToBoolean(attr.Value);
                        break;
                    case "RelationClass":
                        tagClass.TagRelationClass = (TagRelationClassEnum)Enum.Parse(typeof(TagRelationClassEnum), attr.Value);
                        break;
                    // Token is handled identically to Link and sets SupportsLink.
                    case "Token":
                        tagClass.SupportsLink = Convert.ToBoolean(attr.Value);
                        break;
                    case "Link":
                        tagClass.SupportsLink = Convert.ToBoolean(attr.Value);
                        break;
                    case "Membership":
                        tagClass.SupportsMembership = Convert.ToBoolean(attr.Value);
                        break;
                    case "AreBranchesAssignable":
                        tagClass.AreBranchesAssignable = Convert.ToBoolean(attr.Value);
                        break;
                    case "UsesReferences":
                        tagClass.UsesReferences = Convert.ToBoolean(attr.Value);
                        break;
                    // Any attribute not listed here is handed to the base class, which pairs with
                    // the attributes written by SaveGutsToXML.
                    default:
                        tagClass.LoadGutsFromXML(attr);
                        break;
                }
            }
            // Each Name child becomes a localized full name of the class.
            foreach (XmlNode subNode in node.SelectNodes("Name"))
            {
                tagClass.AddFullName(TextInLanguage.LoadFromXML(subNode));
            }
            foreach (XmlNode subNode in node.SelectNodes("TagCore"))
            {
                // Child cores are loaded through the static TagCore loader with the same boss and
                // context.
                Brevity.TagCore.LoadFromXML(subNode, tagBoss, context);
            }
        }
        #endregion
        #endregion
    }
}
