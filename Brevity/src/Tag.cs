using System;
using System.Linq;
using System.Text;

namespace Brevity
{
    /// <summary>
    /// The Tag class serves as a container for the tag definition itself.  Many
    /// tags may use the same tag core.
    /// </summary>
    abstract public class Tag
    {
        abstract public Tag CreateReferenceCopy();

        /// <summary>
        /// The TagCore object to which this particular tag belongs.
        /// </summary>
        public TagCore TagCore { get; set; }

        /// <summary>
        /// An external callable method to retrieve the splintered, compoud name of the tag.
        /// </summary>
        public string TagName { get { return TagCore.GetExtendedName(); } }

        /// <summary>
        /// A bookkeeping number reflecting the order of this tag's definition within the dictionary.
        /// Re-indexing a dictionary makes things run slightly faster by ordering things mostly
        /// based on general importance and clobbering excess modifiers.
        /// </summary>
        public int RawIndexScore { get { return TagCore.Index; } }

        /// <summary>
        /// Usually, this is just the index, but sometimes it's nudged around to break symetries.
        /// </summary>
        public virtual int AdjustedIndexScore { get { return TagCore.Index * 100; } }


        /// <summary>
        /// Some tags use floating point membership functions.  Others don't.  If this tag doesn't,
        /// it's membership is assumed to be 1.0.
        /// </summary>
        /// <returns>A membership value ranging [0,1].</returns>
        virtual public float Membership
        {
            get { return 1.0f; }
            // Tags without membership report 1.0 and cannot be set; only subclasses that override
            // may accept a value.
            set { throw (new Exception("Cannot set membership of non-MembershipTag tag")); }
        }

        /// <summary>
        /// Some tags use keyed values, such as dates.  If this is not one of those, the
        /// value specified is invalid and throws an exception.
        /// </summary>
        /// <returns>The value as a string.</returns>
        virtual public string Value
        {
            get { return ""; }
            set { throw (new Exception("Cannot set value of non-ValueTag tag")); }
        }

        /// <summary>
        /// Some tags are used as relational operators.  If this isn't one of those,
        /// the relation specified is invalid and throws an exception.
        /// </summary>
        /// <returns>SAn enumeration of the relational operators allowed.</returns>
        virtual public TagRelationEnum TagRelation
        {
            get { return TagRelationEnum.Unknown; }
            set { throw (new Exception("Cannot set relation of non-RelationTag tag")); }
        }

        /// <summary>
        /// External callable method that returns the link ID for this tag, if it's
        /// a simple link tag.
        /// 
        /// When reading a readering session, if we have linked tags we need to
        /// resolve the links after all tags are read from the dictionary.  This is
        /// accomplished by patching the link ID in place with a valid TaggedItem.
        /// The original link ID is used as a functional unit storing information about
        /// the linked taged item's index into a vector or equivalent storage unit.
        /// </summary>
        virtual public int LinkID
        {
            get { return -1; }
            // -1 means the tag has no link.
            set { throw (new Exception("Cannot set link ID of non-LinkTag tag")); }
        }

        virtual public TagFlavorEnum TagFlavor { get { return TagFlavorEnum.Normal; } }

        /// <summary>
        /// True only when the class full name is exactly "Label", case-sensitive.
        /// </summary>
        public bool IsSenseLabel { get { return TagCore.TagClass.FullName == "Label"; } }

        public bool IsCompound
        {
            get
            {
                if (TagFlavor != TagFlavorEnum.Normal)
                    return true;
                return false;
            }
        }

        public string GetSimpleName()
        {
            return GetExtendedName(TagCore.DefaultParent, TagNameTypeEnum.Full);
        }

        public string GetExtendedName()
        {
            return GetExtendedName(null, TagNameTypeEnum.Full);
        }

        /// <summary>
        /// This method returns the full name of the tag.
        /// </summary>
        /// <returns>The full tag name.</returns> 
        public virtual string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            // A trailing "*" marks a core with more than one parent, so the path shown is one of
            // several.
            if (TagCore.ParentCount > 1)
                return (TagCore.GetCompositeName(limitTagCore, nameType) + "*");
            else
                return TagCore.GetCompositeName(limitTagCore, nameType);
        }

        public string GetContextualExtendedName(TagCore parentTagCore)
        {
            return GetContextualExtendedName(parentTagCore, null, TagNameTypeEnum.Full);
        }

        public virtual string GetContextualExtendedName(TagCore parentTagCore, TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            // With more than one parent the name is built from the given parent's path plus this
            // core's name, e.g. "A\B*".
            string originalName = parentTagCore.GetCompositeName(nameType);

            if (TagCore.ParentCount > 1)
                return (String.Format("{0}\\{1}*", originalName, TagCore.Name));
            else
                return TagCore.GetCompositeName(limitTagCore, nameType);
        }



        /// <summary>
        /// This method produces a textual description of a whole tag vector.
        /// </summary>
        /// <returns>The full string.</returns>
        public static string GetTagsDescription(Tag[] tags)
        {
            // Null and empty arrays give "<empty>", but an array of only core-less tags gives an
            // empty string.
            if (tags == null || tags.Count() == 0)
                return "<empty>";

            bool first = true;
            StringBuilder sb = new StringBuilder();
            foreach (Tag tag in tags)
            {
                if (tag.TagCore == null)
                    continue;

                if (first)
                {
                    sb.Append(tag.TagName);
                    first = false;
                }
                else
                    sb.AppendFormat(", {0}", tag.TagName);
            }
            return sb.ToString();
        }

        /// <summary>
        /// This method compares two tags and searches for complete matches.  Some tags hold
        /// attributes that are different for the same tag core.
        /// </summary>
        /// <param name="tag">The tag to compare.</param>
        /// <returns>True if a complete match.</returns>
        public bool IsExactMatch(Tag tag)
        {
            if (this.TagCore != tag.TagCore)
                return false;
            // Only the argument's flavour is checked; Normal tags carry no extra attributes, so a
            // shared core is enough.
            if (tag.TagFlavor == TagFlavorEnum.Normal)
                return true;

            if (Value != tag.Value)
                return false;
            if (TagRelation != tag.TagRelation)
                return false;
            // A negative LinkID on the argument means unlinked and matches any link.
            if (LinkID != tag.LinkID && tag.LinkID >= 0)
                return false;
            // Membership is compared as exact floats, so values differing by rounding do not
            // match.
            if (Membership != tag.Membership)
                return false;
            return true;
        }
    }
}
