/*
 * Represents a tag that points at another token by ID, together with a relation kind that it
 * stores and exposes through Tag's overridable members. Its display name combines TagCore's
 * composite name, the relation and the target; for sense-compatible relations it looks up the
 * sense's label. A link ID of -1 marks a tag with no target token.
 */
using System;


namespace Brevity
{
    public class LinkTag : Tag
    {

        protected TagRelationEnum _tagRelation;
        protected int _linkID;

        public override TagRelationEnum TagRelation
        {
            get { return _tagRelation; }
            set { _tagRelation = value; }
        }

        public override int LinkID
        {
            get { return _linkID; }
            set { _linkID = value; }
        }

        public override TagFlavorEnum TagFlavor
        {
            get { return TagFlavorEnum.Link; }
        }

        public bool IsCrossTokenLink
        {
            get { return RelationTag.IsCrossTokenLink(_tagRelation); }
        }

        /// <summary>
        /// Automatically created LinkTag:Tag
        /// </summary>
        public LinkTag(TagCore tagCore, int linkID, TagRelationEnum tagRelation)
        {
            this.TagCore = tagCore;
            LinkID = linkID;
            TagRelation = tagRelation;
        }

        /// <summary>
        /// A null token is stored as -1, which GetExtendedName then shows with no target text.
        /// </summary>
        public LinkTag(TagCore tagCore, Token linkToken, TagRelationEnum tagRelation)
        {
            this.TagCore = tagCore;

            if (linkToken == null)
            {
                LinkID = -1;  // Was null, but this conflicts with all the old code.
            }
            else
            {
                LinkID = linkToken.ID;
            }

            TagRelation = tagRelation;
        }

        public override string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            // Any negative ID shows as " ???", except -1, which shows nothing. For example, LinkID
            // 5, relation R and composite name "Foo" give "Foo (R 5)", or "XFoo (R 5)" for a
            // cross-token relation.
            string addendum = (LinkID < 0) ? " ???" : " " + LinkID.ToString();
            if (LinkID == -1)    // old terminus
            {
                addendum = "";  // Make end points not 'link' stuff
            }
            else if (LinkID >= 0 && RelationTag.IsRelationCompatibleWithToken(TagRelation, TokenTypeEnum.Sense))
            {
                // Jump to Sense to display who the link is to
                Sense targetSense = this.TagCore.ParentTagBoss.ParentModel.GetSense(LinkID);
                if (targetSense != null)
                    addendum = String.Format(" {0}:{1}", LinkID, targetSense.SafetyLabel);
            }


            string tokenName = this.TagCore.GetCompositeName(limitTagCore, nameType);
            if (tokenName.Length == 0)
            {
                return String.Format("{0}{1}", TagRelation, addendum);
            }
            else
            {
                if (RelationTag.IsCrossTokenLink(TagRelation))
                    return String.Format("X{0} ({1}{2})", tokenName, TagRelation, addendum);
                else
                    return String.Format("{0} ({1}{2})", tokenName, TagRelation, addendum);
            }
        }

        /// <summary>
        /// The copy shares this tag's TagCore object and copies its link ID and relation.
        /// </summary>
        public override Tag CreateReferenceCopy()
        {
            return new LinkTag(this.TagCore, LinkID, TagRelation);
        }

        #region Utility methods

        /// <summary>
        /// The new tag keeps tag's TagCore, points at token's ID, and carries the reciprocal of
        /// tag's relation as given by RelationTag.
        /// </summary>
        public static LinkTag CreateReciprocalTag(Tag tag, Token token)
        {
            TagRelationEnum targetRelation = RelationTag.GetReciprocalTagRelation(tag.TagRelation);
            return new LinkTag(tag.TagCore, token.ID, targetRelation);
        }

        #endregion


        #region ToString methods

        public override string ToString()
        {
            return GetExtendedName();
        }
        #endregion

    }
}
