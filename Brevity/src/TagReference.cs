/*
 * Wraps an arbitrary tagged object together with a classification of what kind of object it is
 * and, optionally, a compound tag. The classification is either inferred from the object's runtime
 * type or supplied by the caller.
 */
namespace Brevity
{
    public class TagReference
    {
        public object TaggedObject { get; set; }
        public TagReferenceType ReferenceType { get; set; }
        public Tag ActualTag { get; set; }
        /// <summary>
        /// Yields null when the wrapped object is not a Token, so callers must check before use.
        /// </summary>
        public Token TaggedToken { get { return TaggedObject as Token; } }

        /// <summary>
        /// The type tests run in a fixed order and the first match wins, so an object passing more
        /// than one test is classed by the earliest; anything else, including null, becomes
        /// Unknown.
        /// </summary>
        public TagReference(object taggedObject)
        {
            TaggedObject = taggedObject;
            if (taggedObject is Symbol)
                ReferenceType = TagReferenceType.Symbol;
            else if (taggedObject is Sense)
                ReferenceType = TagReferenceType.Sense;
            else if (taggedObject is Parteme)
                ReferenceType = TagReferenceType.Parteme;
            else if (taggedObject is Lexeme)
                ReferenceType = TagReferenceType.Lexeme;
            else if (taggedObject is Audio)
                ReferenceType = TagReferenceType.Audio;
            else if (taggedObject is Video)
                ReferenceType = TagReferenceType.Video;
            else
                ReferenceType = TagReferenceType.Unknown;
            ActualTag = null;
        }
        public TagReference(object taggedObject, TagReferenceType tagReferenceType)
        {
            TaggedObject = taggedObject;
            ReferenceType = tagReferenceType;
            ActualTag = null;
        }
        /// <summary>
        /// Only a non-null compound tag is kept; a simple or null tag leaves ActualTag null, the
        /// same as the other constructors.
        /// </summary>
        public TagReference(object taggedObject, TagReferenceType tagReferenceType, Tag actualTag)
        {
            TaggedObject = taggedObject;
            ReferenceType = tagReferenceType;
            if ((actualTag != null) && (actualTag.IsCompound))
                ActualTag = actualTag;
            else
                ActualTag = null;
        }
        public override string ToString()
        {
            return TaggedObject.ToString();
        }
    }
}
