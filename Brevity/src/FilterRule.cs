/*
 * Defines one test on a token or on its tag array and decides whether it passes. The kinds split
 * into tag tests (exact core, descent, relation, membership, value), tests on tags of a token's
 * related symbols or senses, and tests on token properties: canonical form, irregular forms, part
 * of speech, a lemma pattern, or a caller-supplied delegate. PassesRule(Token, bool) dispatches on
 * the kind and falls back to PassesRule(Tag[]), which applies IsNegated and the PassMissingTags
 * settings of both the rule and its ParentFilter. Rules are saved as attribute-only FilterRule
 * elements whose attributes depend on the kind, and LoadFromXML rebuilds them.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace Brevity {
    public class FilterRule {
        /// <summary>
        /// Every constructor overwrites this default; the parameterless constructor gives
        /// FamilyTag.
        /// </summary>
        public FilterTypeEnum FilterType { get; set; } = FilterTypeEnum.Custom; // ExactTag, FamilyTag, IsCanonical, Irregular, POS
        /// <summary>
        /// The main constructor fills TagClass and TagType from this core's class; assigning
        /// TagCore later does not update them.
        /// </summary>
        public TagCore TagCore { get; set; } = null;
        public TagTypeEnum TagType { get; set; } = TagTypeEnum.None;
        public TagClass TagClass { get; set; } = null;
        public bool IsNegated { get; set; } = false;
        /// <summary>
        /// When set here or on the parent filter, a missing tag array passes, and an unmatched
        /// array also passes when none of its tags belongs to this rule's TagClass.
        /// </summary>
        public bool PassMissingTags { get; set; } = false;
        /// <summary>
        /// A MembershipTag rule passes only when a tag's membership is strictly greater than this
        /// value.
        /// </summary>
        public float MembershipThreshold { get; set; } = 0.0F;
        public string Value { get; set; } = null;
        /// <summary>
        /// Delegate consulted by Custom rules; with no delegate set, a Custom rule fails, or passes
        /// when negated.
        /// </summary>
        public CheckStatus OnCheckStatus { get; set; } = null;
        public TagRelationEnum TagRelation { get; set; } = TagRelationEnum.None;
        public PartOfSpeech POS { get; set; } = PartOfSpeech.Unknown;
        /// <summary>
        /// Built from Value on the first Alphacard check and reused afterwards, so changing Value
        /// after that check does not rebuild it.
        /// </summary>
        public Regex SearchRegex { get; set; } = null;
        public Filter ParentFilter { get; set; } = null;

        public bool IsTagBased {
            get {
                return TagCore != null;
            }
        }

        public string Name {
            get {
                if(TagCore == null) {
                    return "<Custom>";
                }
                return TagCore.GetCompositeName();
            }
        }

        /// <summary>
        /// Only an unnegated FamilyTag rule with a tag core, whose TagType equals the enum's
        /// default value, is rudimentary; every other combination returns false.
        /// </summary>
        public virtual bool IsRudimentary {
            get {
                if (IsNegated) {
                    return false;
                }
                if (TagType != default(TagTypeEnum)) {
                    return false;
                }
                if (!IsTagBased) {
                    return false;
                }
                if (FilterType != FilterTypeEnum.FamilyTag) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Produces a FamilyTag rule with no tag core.
        /// </summary>
        public FilterRule() : this(FilterTypeEnum.FamilyTag) { 
        }
        public FilterRule(FilterTypeEnum filterType, TagCore tagCore) : this(filterType, tagCore, null) {
        }
        public FilterRule(FilterTypeEnum filterType) : this(filterType, null, null) {
        }
        public FilterRule(FilterTypeEnum filterType, Filter parentFilter) : this(filterType, null, parentFilter) {
        }
        public FilterRule(TagCore tagCore, Filter parentFilter) : this (FilterTypeEnum.FamilyTag, tagCore, parentFilter) {
        }
        /// <summary>
        /// Every other constructor funnels into this one. With a tag core, TagClass and TagType
        /// come from tagCore.TagClass; without one they are cleared to null and None.
        /// </summary>
        public FilterRule(FilterTypeEnum filterType, TagCore tagCore, Filter parentFilter) {
            FilterType = filterType;
            TagCore = tagCore;
            ParentFilter = parentFilter;
            if (tagCore != null) {
                TagClass = tagCore.TagClass;
                TagType = tagCore.TagClass.TagType;
            }
            else {
                TagClass = null;
                TagType = TagTypeEnum.None;
            }
            IsNegated = false;
            PassMissingTags = false;
            Value = null;
            OnCheckStatus = null;
        }

        /// <summary>
        /// Copies every setting except SearchRegex and leaves ParentFilter null, so the copy must
        /// be attached, for example through Filter.AddFilterRule, before tags are tested.
        /// </summary>
        public virtual FilterRule MakeFilterRuleDeepCopy() {
            FilterRule result = new FilterRule();
            result.FilterType = FilterType;
            result.TagCore = TagCore;
            result.TagClass = TagClass;
            result.TagType = TagType;
            result.Value = Value;
            result.TagRelation = TagRelation;
            result.MembershipThreshold = MembershipThreshold;
            result.POS = POS;
            result.IsNegated = IsNegated;
            result.PassMissingTags = PassMissingTags;
            result.OnCheckStatus = OnCheckStatus;
            result.ParentFilter = null;
            return result;
        }

        public bool PassesRule(Token token, bool useSomething) {
            // For a Sense, each symbol's tags are tested in order. Unnegated, the first passing
            // symbol returns true and no pass returns false. Negated, PassesRule(Tag[]) already
            // inverts each result, so the first symbol carrying a matching tag returns false, and
            // the rule passes only when no symbol matches. Example: a negated rule whose core is
            // an ancestor of a symbol's tag gives flagVal false for that symbol, so the method
            // returns false.
            if (FilterType == FilterTypeEnum.SymbolFamilyTag) {
                if (token is Sense) {
                    Sense sense = (Sense)token;
                    // With no symbols there are no tags, so the missing-tags handling decides.
                    if (sense.SymbolCount == 0) {
                        return PassesRule(null);
                    }
                    for (int j = 0; j < sense.SymbolCount; ++j) {
                        var symbol = sense.Symbols[j];
                        if (PassesRule(symbol.Tags)) {
                            if (IsNegated == false) {
                                return true;
                            }
                        }
                        else if (IsNegated == true) {
                            return false;
                        }
                    }
                    if (IsNegated == false) {
                        return false;
                    }
                    return true;
                }
                else if (token is Parteme) {
                    Parteme parteme = (Parteme)token;
                    if (parteme.LexemeCount == 0) {
                        return PassesRule(null);
                    }
                    foreach (var lexeme in parteme.Lexemes) {
                        var senseTemp = lexeme.Sense;
                        if (senseTemp != null && senseTemp.SymbolCount != 0) {
                            foreach (var symbol in senseTemp.Symbols) {
                                if (PassesRule(symbol.Tags)) {
                                    if (IsNegated == false) {
                                        return true;
                                    }
                                }
                                else if (IsNegated == true) {
                                    return false;
                                }
                            }
                        }
                    }
                    if (IsNegated == false) {
                        return false;
                    }
                    return true;
                }
            }
            else if (FilterType == FilterTypeEnum.SenseFamilyTag) {
                // Mirrors the symbol case in the other direction: a Symbol's senses, or the sense
                // of each of a Parteme's lexemes, have their tags tested, with the same first-pass
                // and first-fail rules.
                if (token is Symbol) {
                    Symbol symbol = (Symbol)token;
                    if (symbol.SenseCount == 0) {
                        return PassesRule(null);
                    }
                    foreach (var sense in symbol.Senses) {
                        if (PassesRule(sense.Tags)) {
                            if (IsNegated == false) {
                                return true;
                            }
                        }
                        else if (IsNegated == true) {
                            return false;
                        }
                    }
                    if (IsNegated == false) {
                        return false;
                    }
                    return true;
                }
                else if (token is Parteme) {
                    Parteme parteme = (Parteme)token;
                    if (parteme.LexemeCount == 0) {
                        return PassesRule(null);
                    }
                    foreach (var lexeme in parteme.Lexemes) {
                        var sense = lexeme.Sense;
                        if (sense != null) {
                            if (PassesRule(sense.Tags)) {
                                if (IsNegated == false) {
                                    return true;
                                }
                            }
                            else if (IsNegated == true) {
                                return false;
                            }
                        }
                    }
                    if (IsNegated == false) {
                        return false;
                    }
                    return true;
                }
            }
            else if (FilterType == FilterTypeEnum.IsCanonical) {
                if (token.IsCanonical == true) {
                    return !IsNegated;
                }
                return IsNegated;
            }
            else if (FilterType == FilterTypeEnum.Irregular) {
                Parteme parenteme = ((Lexeme)token).ParentParteme;
                if (parenteme.IrregularCount > 0) {
                    if (!string.IsNullOrEmpty(Value)) {
                        if (parenteme.GetIrregular(Value) == null) {
                            return IsNegated;
                        }
                        return !IsNegated;
                    }
                    return !IsNegated;
                }
                return IsNegated;
            }
            else if (FilterType == FilterTypeEnum.POS) {
                // Passes when the parent parteme's POS equals this rule's POS.
                Parteme parenteme = ((Lexeme)token).ParentParteme;
                if (parenteme.POS == POS) {
                    return !IsNegated;
                }
                return IsNegated;
            }
            else if (FilterType == FilterTypeEnum.Alphacard) {
                // Value is turned into a Regex by SearchBoss.CreateAlphacardRegex and matched
                // against the parent parteme's Lemma.
                if(SearchRegex == null) {
                    SearchRegex = SearchBoss.CreateAlphacardRegex(Value, true);
                }
                Parteme parenteme = ((Lexeme)token).ParentParteme;
                if (SearchRegex.IsMatch(parenteme.Lemma)) {
                    return !IsNegated;
                }
                return IsNegated;
            }
            else if (FilterType == FilterTypeEnum.Custom) {
                // A true result from the delegate passes; false or no delegate fails; negation
                // swaps both.
                if (OnCheckStatus == null) {
                    return IsNegated;
                }
                if(OnCheckStatus(token) == false) {
                    return IsNegated;
                }
                return !IsNegated;
            }
            else {
                // The remaining kinds, including the plain tag and relation kinds, test the
                // token's own tags.
                return PassesRule(token.Tags);
            }

            // Reached only when a symbol or sense family rule gets a token of a type not handled
            // above; that token is judged as having no tags.
            return PassesRule(null);
        }

        /// <summary>
        /// Looks for the first tag that matches this rule's kind and returns !IsNegated for it.
        /// Without a match, a negated rule passes, and an unnegated rule passes only under
        /// PassMissingTags and only when no tag shares the rule's TagClass.
        /// </summary>
        public bool PassesRule(Tag[] tags) {
            // Null and empty arrays are treated alike. A negated rule passes; otherwise
            // PassMissingTags decides, and ParentFilter is read first, so it must be set.
            if(tags == null || tags.Length == 0) {
                if (IsNegated) {
                    return true;
                }
                if (ParentFilter.PassMissingTags || PassMissingTags) {
                    return true;
                }
                return false;
            }
            bool flagVal = !IsNegated;
            foreach (var tag in tags) {
                switch (FilterType) {
                    case FilterTypeEnum.ExactTag:
                        if (tag.TagCore == TagCore) {
                            return flagVal;
                        }
                        break;
                    case FilterTypeEnum.FamilyTag:
                    case FilterTypeEnum.SymbolFamilyTag:
                    case FilterTypeEnum.SenseFamilyTag:
                        // The family kinds match any tag whose core descends from this rule's
                        // core, as decided by TagCore.IsDescendantOf.
                        if (tag.TagCore.IsDescendantOf(TagCore)) {
                            return flagVal;
                        }
                        break;
                    case FilterTypeEnum.ExactRelationTag:
                        if(tag.TagCore == TagCore) {
                            // Relation kinds also require a RelationTag or LinkTag carrying the
                            // same TagRelation.
                            if(tag is RelationTag || tag is LinkTag) {
                                if(tag.TagRelation == TagRelation) {
                                    return flagVal;
                                }
                            }
                        }
                        break;
                    case FilterTypeEnum.FamilyRelationTag:
                        if (tag.TagCore.IsDescendantOf(TagCore)) {
                            if (tag is RelationTag || tag is LinkTag) {
                                if (tag.TagRelation == TagRelation) {
                                    return flagVal;
                                }
                            }
                        }
                        break;
                    case FilterTypeEnum.MembershipTag:
                        // Example: with a threshold of 0.5, a tag of the same core with membership
                        // 0.6 passes and one with exactly 0.5 does not.
                        if (tag.TagCore == TagCore && tag.Membership > MembershipThreshold) {
                            return flagVal;
                        }
                        break;
                    case FilterTypeEnum.ValueTag:
                        // Requires a ValueTag of the same core whose Value equals this rule's
                        // Value.
                        if (tag.TagCore == TagCore && tag is ValueTag && tag.Value == Value) {
                            return flagVal;
                        }
                        break;
                }
            }
            if (IsNegated == true) {
                return true;
            }
            // Here PassMissingTags means "pass when this rule's class is absent". Example: a rule
            // of class C passes tags of classes D and E, but any unmatched tag of class C returns
            // false.
            if (ParentFilter.PassMissingTags || PassMissingTags) {
                foreach (var tag in tags) {
                    if (tag.TagCore.TagClass == TagClass) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tag kinds print their core's composite name plus a kind-specific suffix, so they need a
        /// non-null TagCore. Irregular and Custom print a bare word when Value is empty, and Mixed
        /// or any unlisted kind gives "Unknown filter".
        /// </summary>
        public override string ToString() {
            string result;
            switch(FilterType) {
                case FilterTypeEnum.ExactTag:
                    result = TagCore.GetCompositeName();
                    break;
                case FilterTypeEnum.FamilyTag:
                    result = TagCore.GetCompositeName();
                    break;
                case FilterTypeEnum.SymbolFamilyTag:
                    result = TagCore.GetCompositeName();
                    break;
                case FilterTypeEnum.SenseFamilyTag:
                    result = TagCore.GetCompositeName();
                    break;
                case FilterTypeEnum.ExactRelationTag:
                    result = string.Format("{0} ({1})", TagCore.GetCompositeName(), TagRelation);
                    break;
                case FilterTypeEnum.FamilyRelationTag:
                    result = string.Format("{0} ({1})", TagCore.GetCompositeName(), TagRelation);
                    break;
                case FilterTypeEnum.MembershipTag:
                    result = string.Format("{0} >= {1}", TagCore.GetCompositeName(), MembershipThreshold);
                    break;
                case FilterTypeEnum.ValueTag:
                    result = string.Format("{0} == {1}", TagCore.GetCompositeName(), Value);
                    break;
                case FilterTypeEnum.IsCanonical:
                    result = "Is Canonical";
                    break;
                case FilterTypeEnum.Irregular:
                    if (string.IsNullOrEmpty(Value)) {
                        result = "Irregular";
                    }
                    else {
                        result = string.Format("Irregular == {0}", Value);
                    }
                    break;
                case FilterTypeEnum.POS:
                    result = string.Format("POS == {0}", POS.ToString());
                    break;
                case FilterTypeEnum.Alphacard:
                    result = string.Format("Alphacard == {0}", Value);
                    break;
                case FilterTypeEnum.Custom:
                    if (string.IsNullOrEmpty(Value)) {
                        result = "Custom";
                    }
                    else {
                        result = string.Format("{0}", Value);
                    }
                    break;
                default:
                    return "Unknown filter";
            }
            return result;
        }

        /// <summary>
        /// Always writes IsNegated, PassMissingTags and FilterType, then only the attributes the
        /// kind needs, with no element content. FilterType comes before TagCore because LoadFromXML
        /// builds the rule when it reaches TagCore, using whichever kind it has read by then.
        /// </summary>
        public void SaveToXML(XmlWriter xw) {
            xw.WriteStartElement("FilterRule");
            xw.WriteAttributeString("IsNegated", IsNegated.ToString());
            xw.WriteAttributeString("PassMissingTags", PassMissingTags.ToString());
            xw.WriteAttributeString("FilterType", FilterType.ToString());
            if (FilterType == FilterTypeEnum.FamilyTag || FilterType == FilterTypeEnum.ExactTag) {
                xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
            }
            else if (FilterType == FilterTypeEnum.SymbolFamilyTag || FilterType == FilterTypeEnum.SenseFamilyTag) {
                xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
            }
            else if (FilterType == FilterTypeEnum.ValueTag) {
                xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
                xw.WriteAttributeString("Value", Value);
            }
            else if (FilterType == FilterTypeEnum.MembershipTag) {
                xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
                xw.WriteAttributeString("Membership", MembershipThreshold.ToString());
            }
            else if (FilterType == FilterTypeEnum.ExactRelationTag || FilterType == FilterTypeEnum.FamilyRelationTag) {
                xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
                xw.WriteAttributeString("Relation", TagRelation.ToString());
            }
            else if (FilterType == FilterTypeEnum.Irregular) {
                if (!string.IsNullOrEmpty(Value)) {
                    xw.WriteAttributeString("Value", Value);
                }
            }
            else if (FilterType == FilterTypeEnum.POS) {
                xw.WriteAttributeString("POS", POS.ToString());
            }
            else if (FilterType == FilterTypeEnum.Alphacard) {
                if (!string.IsNullOrEmpty(Value)) {
                    xw.WriteAttributeString("Value", Value);
                }
            }
            else if (FilterType == FilterTypeEnum.Custom) {
                if (!string.IsNullOrEmpty(Value)) {
                    xw.WriteAttributeString("Value", Value);
                }
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// Builds a rule from the current element's attributes. The object is created at the first
        /// TagCore, Value or POS attribute, using the FilterType read so far, so FilterType must
        /// precede them. Relation and Membership are applied only if a rule already exists, so they
        /// must follow TagCore.
        /// </summary>
        public static FilterRule LoadFromXML(XmlTextReader xr, TagBoss tagBoss) {
            FilterRule result = null;
            FilterTypeEnum filterType = FilterTypeEnum.Custom;
            bool isNegated = false;
            bool passMissingTags = false;

            while (xr.MoveToNextAttribute()) {
                switch (xr.Name) {
                    case "FilterType":
                        filterType = (FilterTypeEnum)Enum.Parse(typeof(FilterTypeEnum), xr.Value);
                        break;
                    case "IsNegated":
                        isNegated = Convert.ToBoolean(xr.Value);
                        break;
                    case "PassMissingTags":
                        passMissingTags = Convert.ToBoolean(xr.Value);
                        break;
                    case "TagCore":
                        // Tag rules are created here with their tag core; the kinds without one
                        // are created by their Value or POS attribute, or after the loop.
                        result = new FilterRule(filterType, tagBoss.GetTagCore(xr.Value));
                        break;
                    case "Value":
                        // Value and POS create the rule when no TagCore came before them; for
                        // ValueTag the rule already exists and only Value is set.
                        if (result == null) {
                            result = new FilterRule(filterType);
                        }
                        result.Value = xr.Value;
                        break;
                    case "Relation":
                        if (result != null) {
                            result.TagRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), xr.Value);
                        }
                        break;
                    case "Membership":
                        if (result != null) {
                            result.MembershipThreshold = Convert.ToSingle(xr.Value);
                        }
                        break;
                    case "POS":
                        if (result == null) {
                            result = new FilterRule(filterType);
                        }
                        result.POS = (PartOfSpeech)Enum.Parse(typeof(PartOfSpeech), xr.Value);
                        break;
                }
            }
            // IsCanonical has no kind-specific attribute, so its rule is always built here,
            // replacing anything built earlier.
            if (filterType == FilterTypeEnum.IsCanonical) { 
                result = new FilterRule(FilterTypeEnum.IsCanonical);
            }
            // Irregular, Alphacard and Custom rules without a Value, and POS rules without a POS
            // attribute, are created here; a tag kind without its TagCore attribute stays null.
            if (result == null && (filterType == FilterTypeEnum.Irregular || filterType == FilterTypeEnum.POS
                || filterType == FilterTypeEnum.Alphacard || filterType == FilterTypeEnum.Custom)) {
                result = new FilterRule(filterType);
            }
            if(result != null) {
                // Negation and PassMissingTags are applied last, because the rule object may not
                // exist until after the attribute loop.
                result.IsNegated = isNegated;
                result.PassMissingTags = passMissingTags;
            }
            return result;
        }
    }
}
