/*
 * Represents a tag that attaches a relation, a TagRelationEnum value, to its TagCore, together
 * with static rules over those relations. An instance always reports the Relation flavor, names
 * itself as the core's composite name with the relation in parentheses, and copies itself by
 * sharing the same TagCore. The statics classify relations as cross-token or primary and say which
 * token type each relation points at. They also map each relation to its reciprocal and choose the
 * relation a source token holds toward a target by their types. The last two agree: the reciprocal
 * of the relation chosen for an audio toward a sense, AudioOf, is HasAudio, the one chosen for the
 * sense toward the audio.
 */
using System;


namespace Brevity
{
    /// <summary>
    /// Tag used as a relational operator on its TagCore; its statics hold the rules of the
    /// relations that link tags use between tokens.
    /// </summary>
    public class RelationTag : Tag
    {
        protected TagRelationEnum _tagRelation;

        public override TagRelationEnum TagRelation
        {
            get { return _tagRelation; }
            set { _tagRelation = value; }
        }

        public override TagFlavorEnum TagFlavor
        {
            // Fixed whatever relation is held, so every instance reports the Relation flavor.
            get { return TagFlavorEnum.Relation; }
        }

        public RelationTag(TagCore tagCore, TagRelationEnum tagRelation)
        {
            this.TagCore = tagCore;
            TagRelation = tagRelation;
        }

        public override string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            string tokenName = this.TagCore.GetCompositeName(limitTagCore, nameType);
            // An empty composite name leaves just the relation name; otherwise a core named "X"
            // with HasAudio gives "X (HasAudio)".
            if (tokenName.Length == 0)
                return TagRelation.ToString();
            return String.Format("{0} ({1})", tokenName, TagRelation);
        }

        public override Tag CreateReferenceCopy()
        {
            // The copy points at the same TagCore object rather than a duplicate and carries the
            // same relation.
            return new RelationTag(this.TagCore, TagRelation);
        }

        public override string ToString()
        {
            return GetExtendedName();
        }

        #region Relation rules

        /// <summary>
        /// True for links between tokens of different types (senses or partemes and their audios
        /// and videos).
        /// </summary>
        public static bool IsCrossTokenLink(TagRelationEnum tagRelation)
        {
            switch (tagRelation)
            {
                // These eight link a sense or parteme with an audio or video; SymbolOf and the
                // gender, plural and tense relations are not cross-token.
                case TagRelationEnum.AudioOf:
                case TagRelationEnum.HasAudio:
                case TagRelationEnum.VideoOf:
                case TagRelationEnum.HasVideo:
                case TagRelationEnum.AudioOfParteme:
                case TagRelationEnum.HasPartemeAudio:
                case TagRelationEnum.VideoOfParteme:
                case TagRelationEnum.HasPartemeVideo:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for the relations a derived token holds toward the token it derives from; the
        /// reverse ("Has") relations are secondary.
        /// </summary>
        public static bool IsPrimaryLink(TagRelationEnum tagRelation)
        {
            switch (tagRelation)
            {
                // Only the "Of" direction counts; every Has relation, and any value not listed, is
                // secondary.
                case TagRelationEnum.SymbolOf:
                case TagRelationEnum.MasculineOf:
                case TagRelationEnum.FeminineOf:
                case TagRelationEnum.PluralOf:
                case TagRelationEnum.TenseOf:
                case TagRelationEnum.AudioOf:
                case TagRelationEnum.VideoOf:
                case TagRelationEnum.AudioOfParteme:
                case TagRelationEnum.VideoOfParteme:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when a link of this relation points at a token of the given type.
        /// </summary>
        public static bool IsRelationCompatibleWithToken(TagRelationEnum tagRelation, TokenTypeEnum tokenType)
        {
            switch (tagRelation)
            {
                // Has relations point at the media token, and the parteme variants of AudioOf and
                // VideoOf point at a parteme.
                case TagRelationEnum.HasAudio:
                case TagRelationEnum.HasPartemeAudio:
                    return tokenType == TokenTypeEnum.Audio;
                case TagRelationEnum.HasVideo:
                case TagRelationEnum.HasPartemeVideo:
                    return tokenType == TokenTypeEnum.Video;
                case TagRelationEnum.AudioOfParteme:
                case TagRelationEnum.VideoOfParteme:
                    return tokenType == TokenTypeEnum.Parteme;
                case TagRelationEnum.None:
                case TagRelationEnum.Unknown:
                    return false;
                // Every other relation, AudioOf, VideoOf and SymbolOf included, points at a sense:
                // AudioOf is true with Sense but false with Parteme.
                default:
                    return tokenType == TokenTypeEnum.Sense;
            }
        }

        /// <summary>
        /// The relation the target of a link holds back toward its source.
        /// </summary>
        public static TagRelationEnum GetReciprocalTagRelation(TagRelationEnum tagRelation)
        {
            switch (tagRelation)
            {
                // Relations are listed in pairs, each side mapping to the other.
                case TagRelationEnum.SymbolOf: return TagRelationEnum.HasSymbol;
                case TagRelationEnum.HasSymbol: return TagRelationEnum.SymbolOf;
                case TagRelationEnum.MasculineOf: return TagRelationEnum.HasMasculine;
                case TagRelationEnum.HasMasculine: return TagRelationEnum.MasculineOf;
                case TagRelationEnum.FeminineOf: return TagRelationEnum.HasFeminine;
                case TagRelationEnum.HasFeminine: return TagRelationEnum.FeminineOf;
                case TagRelationEnum.AudioOf: return TagRelationEnum.HasAudio;
                case TagRelationEnum.HasAudio: return TagRelationEnum.AudioOf;
                case TagRelationEnum.VideoOf: return TagRelationEnum.HasVideo;
                case TagRelationEnum.HasVideo: return TagRelationEnum.VideoOf;
                case TagRelationEnum.AudioOfParteme: return TagRelationEnum.HasPartemeAudio;
                case TagRelationEnum.HasPartemeAudio: return TagRelationEnum.AudioOfParteme;
                case TagRelationEnum.VideoOfParteme: return TagRelationEnum.HasPartemeVideo;
                case TagRelationEnum.HasPartemeVideo: return TagRelationEnum.VideoOfParteme;
                // PluralOf, TenseOf and any other value without a pair here have no reciprocal and
                // give Unknown.
                default: return TagRelationEnum.Unknown;
            }
        }

        /// <summary>
        /// The relation a token of one type holds toward a linked token of another type.
        /// </summary>
        public static TagRelationEnum GetAppropriateTagRelation(TokenTypeEnum sourceType, TokenTypeEnum targetType)
        {
            // An audio or video source uses the parteme variant toward a parteme, and the plain Of
            // relation toward any other type, sense included.
            if (sourceType == TokenTypeEnum.Audio)
                return targetType == TokenTypeEnum.Parteme ? TagRelationEnum.AudioOfParteme : TagRelationEnum.AudioOf;
            if (sourceType == TokenTypeEnum.Video)
                return targetType == TokenTypeEnum.Parteme ? TagRelationEnum.VideoOfParteme : TagRelationEnum.VideoOf;
            // A sense or parteme toward media uses the matching Has relation; any other pairing,
            // such as sense to sense, gives Unknown.
            if (sourceType == TokenTypeEnum.Sense && targetType == TokenTypeEnum.Audio)
                return TagRelationEnum.HasAudio;
            if (sourceType == TokenTypeEnum.Sense && targetType == TokenTypeEnum.Video)
                return TagRelationEnum.HasVideo;
            if (sourceType == TokenTypeEnum.Parteme && targetType == TokenTypeEnum.Audio)
                return TagRelationEnum.HasPartemeAudio;
            if (sourceType == TokenTypeEnum.Parteme && targetType == TokenTypeEnum.Video)
                return TagRelationEnum.HasPartemeVideo;
            return TagRelationEnum.Unknown;
        }

        public static TagRelationEnum GetAppropriateTagRelation(Token sourceToken, Token targetToken)
        {
            // Both tokens must be non-null, since their Type is read directly.
            return GetAppropriateTagRelation(sourceToken.Type, targetToken.Type);
        }

        #endregion
    }
}
