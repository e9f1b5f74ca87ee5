/*
 * Pairs a TagCore with a float membership degree and folds that degree into both the adjusted
 * index score and the extended name; a reference copy reuses the same TagCore and membership.
 */
using System;

namespace Brevity
    {
    public class MembershipTag : Tag
        {
        protected float _membership;
        #region Constructors

        public MembershipTag(TagCore tagCore, float membership)
            {
            TagCore = tagCore;
            Membership = membership;
            }
        #endregion Constructors

        #region Properties
        public override int AdjustedIndexScore
            {
            // Index 3 with membership 0.75 gives 300 + (int)(0.25 * 99) = 324, while membership 1
            // gives 300, so a higher membership yields a lower score within the same index.
            get { return TagCore.Index * 100 + (int) ((1f - Membership) * 99); }
            }
        public override TagFlavorEnum TagFlavor
            {
            get { return TagFlavorEnum.Membership; }
            }

        public override float Membership
            {
            get { return _membership; }
            set { _membership = value; }
            }
        #endregion Properties

        #region Methods

        public override string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
            {
            var ret = TagCore.GetCompositeName(limitTagCore, nameType);

            // With an empty composite name, only the membership appears, such as "0.50", rather
            // than "name=0.50".
            if (ret.Length == 0)
                return (string.Format("{0:F2}", _membership));

            return (string.Format("{0}={1:F2}", ret, _membership));
            }

        public override Tag CreateReferenceCopy()
            {
            return (new MembershipTag(TagCore, Membership));
            }
        #endregion Methods
        }
    }
