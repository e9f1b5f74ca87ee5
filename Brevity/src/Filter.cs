/*
 * Groups FilterRule objects into one filter whose rules are ORed together: a token passes when any
 * rule passes, and IsNegated on the filter inverts the overall answer. AddFilterRule attaches each
 * rule, folds the rule's FilterType, TagClass and TagType into the filter's own summary values,
 * clears IsSimple when a rule of a non-tag kind arrives, and links the rule back through
 * ParentFilter. Rules read that link when judging missing tags. PassesFilter uses IsSimple to
 * choose between a pass over the tag array alone and a dispatch on each rule's kind. A filter is
 * saved either as a Filter element wrapping FilterRule elements or as a single rule element, and
 * each form has its own loader.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Brevity {
    /// <summary>
    /// Inherits from FilterRule, so the filter has its own IsNegated, PassMissingTags and summary
    /// FilterType, TagClass and TagType; these describe the whole group, while each contained rule
    /// keeps its own values.
    /// </summary>
    public class Filter : FilterRule {
        /// <summary>
        /// Both constructors replace this null with an empty list, and the members below index it
        /// without a null check.
        /// </summary>
        public List<FilterRule> FilterRuleList { get; set; } = null;
        /// <summary>
        /// Stays true while every added rule is one of the six plain tag kinds listed in
        /// AddFilterRule; AddFilterRule only ever sets it to false, never back to true.
        /// </summary>
        public bool IsSimple { get; set; } = false;
        /// <summary>
        /// Only a filter with exactly one rule that is itself rudimentary counts; an empty filter
        /// or one with two or more rules returns false.
        /// </summary>
        public override bool IsRudimentary { 
            get {
                if (FilterRuleList.Count != 1) {
                    return false;
                }
                return FilterRuleList[0].IsRudimentary;
            }
        }
        /// <summary>
        /// True only for a single-rule filter whose rule is of the Custom kind.
        /// </summary>
        public bool IsCustom {
            get {
                if (FilterRuleList.Count != 1) {
                    return false;
                }
                return FilterRuleList[0].FilterType == FilterTypeEnum.Custom;
            }
        }
        /// <summary>
        /// Returns null on an empty list instead of throwing.
        /// </summary>
        public FilterRule FirstFilterRule {
            get {
                if (FilterRuleList.Count == 0) {
                    return null;
                }
                return FilterRuleList[0];
            }
        }
        public FilterRule LastFilterRule {
            get {
                if (FilterRuleList.Count == 0) {
                    return null;
                }
                return FilterRuleList[FilterRuleList.Count - 1];
            }
        }

        public Filter() {
            IsSimple = true;
            FilterRuleList = new List<FilterRule>();
        }
        /// <summary>
        /// Unlike setting the list directly, this goes through AddFilterRule, so the summary
        /// fields, IsSimple and the rule's ParentFilter are all set.
        /// </summary>
        public Filter(FilterRule filterRule) : base() {
            IsSimple = true;
            FilterRuleList = new List<FilterRule>();
            AddFilterRule(filterRule);
        }
        public void AddFilterRule(FilterRule filterRule) {
            if (FilterRuleList.Count == 0) {
                // The first rule sets the filter's type and tag class.
                FilterType = filterRule.FilterType;
                // A rule without a tag core has no tag class, so the filter's class and type start
                // out cleared.
                if(filterRule.TagCore != null) {
                    TagClass = filterRule.TagClass;
                    TagType = filterRule.TagType;
                }
                else {
                    TagClass = null;
                    TagType = TagTypeEnum.None;
                }
            }
            else {
                // TagClass and TagType
                if(filterRule.TagCore != null) {
                    // Example: a filter holding a rule of tag type A gets a rule of type B and
                    // becomes Mixed; a later rule of type A leaves it Mixed because Mixed differs
                    // from A. Once TagType is None it stays None, since this check skips None.
                    if(TagType != TagTypeEnum.None && TagType != filterRule.TagCore.TagClass.TagType) {
                        TagType = TagTypeEnum.Mixed;
                    }
                    // TagClass survives only while every rule so far shares one class; one
                    // different class nulls it, and null never equals a real class afterwards, so
                    // it stays null.
                    if(TagClass != filterRule.TagCore.TagClass) {
                        TagClass = null;
                    }
                }
                else {
                    // A rule without a tag core after the first one wipes both values, and later
                    // tag rules cannot restore them.
                    TagClass = null;
                    TagType = TagTypeEnum.None;
                }

                // FilterType
                if (FilterType != filterRule.FilterType) {
                    FilterType = FilterTypeEnum.Mixed;
                }
            }

            // Only these six kinds are decided from the tag array alone; any other kind needs the
            // whole token, which forces PassesFilter onto its per-kind path.
            if (
                filterRule.FilterType != FilterTypeEnum.FamilyTag &&
                filterRule.FilterType != FilterTypeEnum.ExactTag &&
                filterRule.FilterType != FilterTypeEnum.MembershipTag &&
                filterRule.FilterType != FilterTypeEnum.ValueTag &&
                filterRule.FilterType != FilterTypeEnum.ExactRelationTag &&
                filterRule.FilterType != FilterTypeEnum.FamilyRelationTag
                ) {
                IsSimple = false;
            }

            FilterRuleList.Add(filterRule);
            // PassesRule(Tag[]) reads ParentFilter.PassMissingTags, so the rule must be linked
            // here before it is evaluated.
            filterRule.ParentFilter = this;
        }
        /// <summary>
        /// Returns one entry per rule in list order, using each rule's Name, which is
        /// "&lt;Custom&gt;" for a rule without a tag core; a null or empty list gives an empty
        /// result.
        /// </summary>
        public List<string> GetTagNameList() {
            List<string> result = new List<string>();
            if (FilterRuleList == null || FilterRuleList.Count == 0) {
                return result;
            }
            foreach (var filterRule in FilterRuleList) {
                result.Add(filterRule.Name);
            }
            return result;
        }

        /// <summary>
        /// ORs the rules over one tag array. The first rule that passes returns true, or false when
        /// the filter is negated; if none passes, the result is the filter's IsNegated. Example: an
        /// unnegated filter with rules X and Y on tags that match only Y returns true at Y.
        /// </summary>
        public bool PassesSimpleFilter(Tag[] tags) {
            foreach (var filterRule in FilterRuleList) {
                if (filterRule.PassesRule(tags)) {
                    return (IsNegated == false);
                }
            }
            if (IsNegated) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The plain tag kinds are tested against token.Tags, while symbol, sense and
        /// token-property kinds receive the whole token; the OR and the final negation work as in
        /// PassesSimpleFilter.
        /// </summary>
        public bool PassesFilter(Token token) {
            if (IsSimple) {
                return PassesSimpleFilter(token.Tags);
            }
            foreach (var filterRule in FilterRuleList) {
                switch (filterRule.FilterType) {
                    case FilterTypeEnum.ExactTag:
                    case FilterTypeEnum.FamilyTag:
                    case FilterTypeEnum.MembershipTag:
                    case FilterTypeEnum.ValueTag:
                        // A tag rule with no tag core is skipped, so it can neither pass nor fail
                        // the filter.
                        if (filterRule.TagCore == null) {
                            break;
                        }
                        if (filterRule.PassesRule(token.Tags)) {
                            return (IsNegated == false);
                        }
                        break;
                    case FilterTypeEnum.SymbolFamilyTag:
                    case FilterTypeEnum.SenseFamilyTag:
                        if (filterRule.PassesRule(token, true)) {
                            return (IsNegated == false);
                        }
                        break;
                    case FilterTypeEnum.IsCanonical:
                    case FilterTypeEnum.Irregular:
                    case FilterTypeEnum.POS:
                    case FilterTypeEnum.Alphacard:
                    case FilterTypeEnum.Custom:
                        if (filterRule.PassesRule(token, true)) {
                            return (IsNegated == false);
                        }
                        break;
                }
            }
            if (IsNegated) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins each rule's text with " OR ", adding "not " before each negated rule, and puts a
        /// label chosen from the summary FilterType in front. Example: an unnegated two-rule tag
        /// filter over A and B gives "Tag A OR B"; negated it gives "not Tag (A OR B)".
        /// </summary>
        public override string ToString() {
            List<string> ruleStringList = new List<string>();
            foreach (var filterRule in FilterRuleList) {
                if (filterRule.IsNegated) {
                    ruleStringList.Add("not " + filterRule.ToString());
                }
                else {
                    ruleStringList.Add(filterRule.ToString());
                }
            }
            string filterString = "Tag ";
            // Kinds that test token properties get no label, while Mixed and the plain tag kinds
            // keep "Tag ".
            if(FilterType == FilterTypeEnum.IsCanonical || FilterType == FilterTypeEnum.Irregular || FilterType == FilterTypeEnum.POS || FilterType == FilterTypeEnum.Alphacard || FilterType == FilterTypeEnum.Custom) {
                filterString = "";
            }
            else if (FilterType == FilterTypeEnum.SymbolFamilyTag) {
                filterString = "Symbol Tag ";
            }
            else if (FilterType == FilterTypeEnum.SenseFamilyTag) {
                filterString = "Sense Tag ";
            }
            if (IsNegated) {
                if (ruleStringList.Count == 1) {
                    return string.Format("not {0}{1}", filterString, ruleStringList[0]);
                }
                else {
                    return string.Format("not {0}({1})", filterString, string.Join(" OR ", ruleStringList.ToArray()));
                }
            }
            else {
                return string.Format("{0}{1}", filterString, string.Join(" OR ", ruleStringList.ToArray()));
            }
        }

        /// <summary>
        /// Copies the filter-level settings, then adds a fresh copy of every rule through
        /// AddFilterRule. When the source has rules, this recomputes FilterType, TagClass and
        /// TagType (and may clear IsSimple), overwriting the copied values. Each copied rule is
        /// also linked to the new filter.
        /// </summary>
        public Filter MakeFilterDeepCopy() {
            Filter result = new Filter();
            result.IsSimple = IsSimple;
            result.FilterType = FilterType;
            result.IsNegated = IsNegated;
            result.PassMissingTags = PassMissingTags;
            result.TagType = TagType;
            result.TagCore = TagCore;
            result.TagClass = TagClass;
            result.Value = Value;
            result.MembershipThreshold = MembershipThreshold;
            result.POS = POS;
            foreach (var filterRule in FilterRuleList) {
                FilterRule newFilterRule = filterRule.MakeFilterRuleDeepCopy();
                result.AddFilterRule(newFilterRule);
            }
            return result;
        }

        /// <summary>
        /// Writes only the filter-level IsNegated and PassMissingTags as attributes, followed by
        /// one FilterRule child per rule; LoadFromXML reads this shape back.
        /// </summary>
        public void SaveToXML(XmlWriter xw) {
            xw.WriteStartElement("Filter");
            xw.WriteAttributeString("IsNegated", IsNegated.ToString());
            xw.WriteAttributeString("PassMissingTags", PassMissingTags.ToString());
            foreach (FilterRule f in FilterRuleList) {
                f.SaveToXML(xw);
            }
            xw.WriteEndElement();
        }
        /// <summary>
        /// Saves the first rule alone, temporarily giving it the filter's IsNegated so that the
        /// filter's negation lands in the rule's attribute, then restores the rule's own flag.
        /// Other rules and the filter's PassMissingTags are not written.
        /// </summary>
        public void SaveSimpleToXML(XmlWriter xw) {
            FilterRule f = FilterRuleList[0];
            bool isNegated = f.IsNegated;
            f.IsNegated = IsNegated;
            f.SaveToXML(xw);
            f.IsNegated = isNegated;
        }

        /// <summary>
        /// Expects the reader to be positioned on a Filter element, reads its attributes, then
        /// consumes child nodes until the first end element.
        /// </summary>
        public static Filter LoadFromXML(XmlTextReader xr, TagBoss tagBoss) {
            Filter result = new Filter();

            // IsEmptyElement must be captured before MoveToNextAttribute moves the reader onto
            // attribute nodes; for a self-closing Filter element the child loop is skipped.
            bool isemptyelement = xr.IsEmptyElement;

            while (xr.MoveToNextAttribute()) {
                switch (xr.Name) {
                    case "IsNegated":
                        result.IsNegated = Convert.ToBoolean(xr.Value);
                        break;
                    case "PassMissingTags":
                        result.PassMissingTags = Convert.ToBoolean(xr.Value);
                        break;
                }
            }

            while (!isemptyelement && xr.Read()) {
                switch (xr.NodeType) {
                    case XmlNodeType.Element:
                        switch (xr.Name) {
                            case "FilterRule":
                                // A null rule is dropped. FilterRule.LoadFromXML returns null for
                                // a tag rule written without its tag core.
                                FilterRule filterRule = FilterRule.LoadFromXML(xr, tagBoss);
                                if (filterRule != null) {
                                    result.AddFilterRule(filterRule);
                                }
                                break;
                        }
                        break;
                    // FilterRule.SaveToXML writes rules without content, so their elements are
                    // self-closing and the first end element reached is the Filter's own; the flag
                    // is reused to stop the loop.
                    case XmlNodeType.EndElement:
                        isemptyelement = true;
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the single-rule form written by SaveSimpleToXML. FilterType and IsNegated are
        /// required attributes, and the other attributes read depend on the kind. A kind with no
        /// case here, such as Mixed, returns null.
        /// </summary>
        public static Filter LoadSimpleFromXML(XmlNode node, TagBoss tagBoss) {
            FilterRule filterRule = null;
            bool IsNegated = false;
            FilterTypeEnum filterType = (FilterTypeEnum) Enum.Parse(typeof(FilterTypeEnum), node.Attributes["FilterType"].Value);
            IsNegated = Convert.ToBoolean(node.Attributes["IsNegated"].Value);
            switch (filterType) {
                case FilterTypeEnum.ExactTag:
                case FilterTypeEnum.FamilyTag:
                case FilterTypeEnum.SymbolFamilyTag:
                case FilterTypeEnum.SenseFamilyTag:
                    // Tag kinds resolve the TagCore attribute by name through tagBoss.
                    filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                    break;
                case FilterTypeEnum.ValueTag:
                    filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                    filterRule.Value = node.Attributes["Value"].Value;
                    break;
                case FilterTypeEnum.ExactRelationTag:
                case FilterTypeEnum.FamilyRelationTag:
                    filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                    filterRule.TagRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), node.Attributes["Relation"].Value);
                    break;
                case FilterTypeEnum.MembershipTag:
                    filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                    filterRule.MembershipThreshold = Convert.ToSingle(node.Attributes["Membership"].Value);
                    break;
                case FilterTypeEnum.IsCanonical:
                    filterRule = new FilterRule(FilterTypeEnum.IsCanonical);
                    break;
                case FilterTypeEnum.Irregular:
                    filterRule = new FilterRule(FilterTypeEnum.Irregular);
                    // The optional attributes of Irregular, POS, Alphacard and Custom are looked
                    // up as nodes, so a missing one leaves the rule's default value instead of
                    // throwing.
                    XmlNode valueNode = node.Attributes["Value"];
                    if (valueNode != null) {
                        filterRule.Value = valueNode.Value;
                    }
                    break;
                case FilterTypeEnum.POS:
                    filterRule = new FilterRule(FilterTypeEnum.POS);
                    XmlNode posNode = node.Attributes["POS"];
                    if (posNode != null) {
                        filterRule.POS = (PartOfSpeech)Enum.Parse(typeof(PartOfSpeech), posNode.Value);
                    }
                    break;
                case FilterTypeEnum.Alphacard:
                    filterRule = new FilterRule(FilterTypeEnum.Alphacard);
                    XmlNode acValueNode = node.Attributes["Value"];
                    if (acValueNode != null) {
                        filterRule.Value = acValueNode.Value;
                    }
                    break;
                case FilterTypeEnum.Custom:
                    filterRule = new FilterRule(FilterTypeEnum.Custom);
                    XmlNode customValueNode = node.Attributes["Value"];
                    if (customValueNode != null) {
                        filterRule.Value = customValueNode.Value;
                    }
                    break;
            }
            if (filterRule == null) {
                return null;
            }
            Filter result = new Filter(filterRule);
            // The saved negation belongs to the filter, matching SaveSimpleToXML; the rule itself
            // stays unnegated.
            result.IsNegated = IsNegated;
            filterRule.ParentFilter = result;
            return result;
        }
    }
}
