namespace Brevity
{
    /// <summary>
    /// One key of a MediaSorter. Tag-based keys name a tag class or a tag core, and Style picks
    /// the tags of that class whose core has this style.
    /// </summary>
    public class SortRule
    {
        public SortTypeEnum SortType { get; set; }
        public TagCore TagCore { get; set; }
        public string Style { get; set; }
        public TagFocusEnum TagFocus { get; set; } = TagFocusEnum.Generic;
        public bool IsReversed { get; set; }

        public bool IsTagBased
        {
            get
            {
                return SortType == SortTypeEnum.TagClass || SortType == SortTypeEnum.TagClassPlus
                    || SortType == SortTypeEnum.TagClassStyle || SortType == SortTypeEnum.ExactTag
                    || SortType == SortTypeEnum.FamilyTag;
            }
        }

        public SortRule(SortTypeEnum sortType)
        {
            SortType = sortType;
        }

        public SortRule(SortTypeEnum sortType, TagCore tagCore)
        {
            SortType = sortType;
            TagCore = tagCore;
        }
    }
}
