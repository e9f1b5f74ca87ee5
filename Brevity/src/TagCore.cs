/*
 * Models one node of a tag hierarchy. Each node holds names with per-language variants, flags, an
 * ordered parent list whose first entry is the default parent, sorted children, and references to
 * tagged objects, all registered with an owning TagBoss. Composite names are built by walking
 * default parents up to the root, joining with ':' after a TagClass root and '\' elsewhere. These
 * names key the owner's lookup dictionary and stand in for extra parents in binary files. Binary
 * loading reads default children inline and keeps extra parents as marked placeholders, so
 * ExpandParentReferences must run afterwards to swap them for real tags through the owner's
 * dictionary. XML export and import walk the same tree using composite names.
 */
using System;
using System.Collections.Generic;
//BinaryReader, BinaryWriter
using System.IO;
using System.Text;
using System.Xml;


namespace Brevity {
    /// <summary>
    /// Acts both as a tree node and, through the inherited TagCore field that the constructor
    /// points at itself, as the core behind its own base Tag. CompareTo orders by Name, so each
    /// ChildList.Sort keeps children alphabetical with "???" last.
    /// </summary>
    public class TagCore : Tag, IComparable<TagCore> {
        /// <summary>
        /// Shared slot that MatchesTargetName reads, because List.Find takes a one-argument
        /// predicate. AddTagCore sets it just before calling Find, so the search sees whatever
        /// value was stored last by any instance.
        /// </summary>
        public static string TargetName;

        //this is a convenience pass-through provided for backwards compatibility
        public string Name {
            get {
                return FullName;
            }
            set {
                FullName = value;
            }
        }

        /// <summary>
        /// Guid.Empty means the tag has no GUID. Identifier then falls back to FullName, and both
        /// serializers write or omit an empty value.
        /// </summary>
        public Guid GUID { get; set; }
        public string FullName { get; set; }
        public string ShortName { get; set; }
        public string BriefName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// ClassName, IsAssignable, IsEffectivelyHidden, IsEffectivelyInteresting and AddReference
        /// read members of this without a null check, so it must be set before they are used.
        /// </summary>
        public TagClass TagClass { get; set; }
        /// <summary>
        /// Owner holding the composite-name dictionary. AddTagCore, binary loading,
        /// ExpandParentReferences and AddAllDictionaryEntries register entries here.
        /// </summary>
        public TagBoss ParentTagBoss { get; set; }
        /// <summary>
        /// Index 0 is the default parent, used for composite names, SetIndex and hiding. Entries
        /// from index 1 on are extra parents, saved to binary only as composite-name strings.
        /// </summary>
        public List<TagCore> ParentList { get; set; }
        public List<TagReference> ReferenceList { get; set; }
        /// <summary>
        /// Null and empty are treated alike as a leaf by every count and flag getter. The
        /// AddTagCore methods and ExpandParentReferences re-sort it after each insert.
        /// </summary>
        public List<TagCore> ChildList { get; set; }

        /// <summary>
        /// Preorder position assigned by SetIndex.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// During binary load, marks a placeholder parent whose FullName holds a composite name
        /// still to be resolved by ExpandParentReferences.
        /// </summary>
        public bool IsMarked { get; set; }
        public bool IsNegated { get; set; }
        public bool IsHidden { get; set; }
        public bool IsExclusive { get; set; }
        /// <summary>
        /// Set when a tag is read from binary and cleared by ExpandParentReferences, whose
        /// recursion only enters children still flagged.
        /// </summary>
        public bool IsFlagged { get; set; }
        public bool IsInteresting { get; set; }
        public bool IsEditable { get; set; }
        public bool IsDisabled { get; set; }

        public int HelperCount { get; set; }

        // For use when a tag with a value is added as a property for an object.
        public bool UseValueDictionary { get; set; }
        /// <summary>
        /// Maps each value string passed to AddValueToDictionary to how many times it was added;
        /// created on first use.
        /// </summary>
        public Dictionary<string, int> ValueDictionary { get; set; }

        // When the user adds a property to an object, this is the default value used.
        public string DefaultValue { get; set; }

        // When this tag is added to an object, how do the tags it directly applies to relate to that object
        public TagRelationEnum DefaultRelation { get; set; }

        /// <summary>
        /// Translations other than en-US; en-US text is always kept in FullName instead, by
        /// AddFullName and GetFullName.
        /// </summary>
        public List<TextInLanguage> FullNameList { get; set; }
        public string Style { get; set; }

        /// <summary>
        /// Substituted by GetNameByType whenever a caller asks for TagNameTypeEnum.Static; being
        /// static, it applies to every tag at once.
        /// </summary>
        public static TagNameTypeEnum StaticNameType { get; set; }

        //PROPERTIES without writers
        //identifier for UI tag highlighting and sorting
        public string Identifier {
            // Uses the hyphenated "D" GUID format when a GUID is set, otherwise the FullName.
            get {
                if (GUID != Guid.Empty) {
                    return GUID.ToString("D");
                } else {
                    return FullName;
                }
            }
        }
        public string DisplayName {
            // An empty BriefName counts as missing here, unlike in GetNameByType, which only
            // checks for null.
            get {
                if (BriefName != null && BriefName.Length > 0) {
                    return BriefName;
                } else {
                    return FullName;
                }
            }
        }
        public TagCore DefaultParent {
            // The first parent, or null for a root. Every upward walk in this class (composite
            // names, hiding, interest) follows only this link.
            get {
                if (ParentList != null && ParentList.Count > 0) {
                    return ParentList[0];
                } else {
                    return null;
                }
            }
        }
        public bool HasParent {
            get {
                if (ParentList != null && ParentList.Count > 0) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public bool HasSingleParent {
            get {
                if (ParentList != null && ParentList.Count == 1) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public int ParentCount {
            get {
                if (ParentList != null) {
                    return ParentList.Count;
                } else {
                    return 0;
                }
            }
        }
        public bool HasChildren {
            get {
                if (ChildList != null && ChildList.Count > 0) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public int ChildCount {
            get {
                if (ChildList != null) {
                    return ChildList.Count;
                } else {
                    return 0;
                }
            }
        }
        public string ClassName {
            get {
                return TagClass.Name;
            }
        }
        public bool HasReferences {
            get {
                if (ReferenceList != null && ReferenceList.Count > 0) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public int ReferenceCount {
            get {
                if (ReferenceList != null) {
                    return ReferenceList.Count;
                } else {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Exact complement of IsBranch: null or empty ChildList both count as a leaf.
        /// </summary>
        public bool IsLeaf {
            get {
                if (ChildList == null || ChildList.Count == 0) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public bool IsBranch {
            get {
                if (ChildList != null && ChildList.Count > 0) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        /// <summary>
        /// Applies three rules in order. An effectively hidden tag is never assignable. A branch is
        /// rejected when its class disallows assigning branches. A TagClass that has children is
        /// rejected. For example, a leaf whose default ancestors are all visible returns true.
        /// </summary>
        public bool IsAssignable {
            get {
                if (IsEffectivelyHidden) {
                    return false;
                }
                if (!TagClass.AreBranchesAssignable && IsBranch) {
                    return false;
                }
                if (this is TagClass && IsBranch) {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Inherits hiding down the default-parent chain only. For example, a visible tag whose
        /// grandparent has IsHidden set returns true, while hiding an extra parent has no effect.
        /// Recursion depth equals the length of the chain.
        /// </summary>
        public bool IsEffectivelyHidden {
            get {
                if (IsHidden || TagClass.IsHidden) {
                    return true;
                } else if (DefaultParent != null) {
                    return DefaultParent.IsEffectivelyHidden;
                } else {
                    return false;
                }
            }
        }
        /// <summary>
        /// Same inheritance as IsEffectivelyHidden: own flag or class flag, otherwise asks the
        /// default parent; extra parents are ignored.
        /// </summary>
        public bool IsEffectivelyInteresting {
            get {
                if (IsInteresting || TagClass.IsInteresting) {
                    return true;
                } else if (DefaultParent != null) {
                    return DefaultParent.IsEffectivelyInteresting;
                } else {
                    return false;
                }
            }
        }

        //misc helpers
        public bool IsCategory {
            get {
                // Compares by reference against the owner's designated category class, so
                // ParentTagBoss must be set.
                if (TagClass != ParentTagBoss.CategoryTagClass) {
                    return false;
                } else {
                    return true;
                }
            }
        }
        public bool IsLegacyLabel {
            get {
                // Tests the full-name composite path, for example "Legacy:Label\X", with a
                // case-sensitive prefix match.
                if (!GetCompositeName().StartsWith("Legacy:Label")) {
                    return false;
                } else {
                    return true;
                }
            }
        }
        public bool IsCompositeLabel {
            get {
                // True when either prefix matches; the composite name is rebuilt for the second
                // test when the first fails.
                if (!GetCompositeName().StartsWith("Legacy:Label") && !GetCompositeName().StartsWith("Label:")) {
                    return false;
                } else {
                    return true;
                }
            }
        }


        #region CONSTRUCTORS
        /// <summary>
        /// The owner is required because children created by AddTagCore and by the loaders inherit
        /// it from their parent.
        /// </summary>
        public TagCore(TagBoss tagBoss) {
            ParentTagBoss = tagBoss;

            //provide a reference to self for the base Tag object
            TagCore = this;
        }
        /// <summary>
        /// Clears only the self-reference; lists, references and dictionary entries are left as
        /// they are.
        /// </summary>
        public void Dispose() {
            //remove the self-reference so that the Tag object isn't locked into existence
            TagCore = null;
        }
        #endregion


        #region INITIALIZERS
        public override string ToString() {
            return GetCompositeName();
        }
        /// <summary>
        /// Numbers the subtree in preorder and returns the next free index. Index = index++ stores
        /// the old value before incrementing. For example, a root called with 0 gets 0, its first
        /// child 1 and that child's first child 2. A child with several parents is numbered only
        /// when reached from its default parent, so it receives one number rather than one per
        /// parent.
        /// </summary>
        public int SetIndex(int index) {
            Index = index++;
            if (HasChildren) {
                foreach (TagCore tagCore in ChildList) {
                    //watch out for children that are hanging off other parents ie: ParentCount > 1
                    if (tagCore.ParentCount > 1) {
                        if (this == tagCore.DefaultParent) {
                            index = tagCore.SetIndex(index);
                        }
                    } else {
                        index = tagCore.SetIndex(index);
                    }
                }
            }
            return index;
        }
        public string GetFullName(Language language) {
            return GetFullName(language.ISOName, "");
        }
        public string GetFullName(Language language, Language fallbackLanguage) {
            // A null fallback becomes "", which matches neither "en-US" nor any translation.
            return GetFullName(language.ISOName, fallbackLanguage == null ? "" : fallbackLanguage.ISOName);
        }
        public string GetFullName(string isoLanguageName) {
            return GetFullName(isoLanguageName, "");
        }
        /// <summary>
        /// en-US always resolves to FullName. Without translations, FullName is returned only if
        /// en-US is the requested or fallback language, otherwise "". With translations,
        /// TextInLanguage.GetLabel chooses between requested and fallback. A null or empty result
        /// with an en-US fallback becomes FullName; for example, ("fr-FR", "en-US") with no French
        /// text yields FullName.
        /// </summary>
        public string GetFullName(string isoLanguageName, string fallbackIsoLanguageName) {
            if (FullNameList == null || FullNameList.Count == 0) {
                if (isoLanguageName == "en-US" || fallbackIsoLanguageName == "en-US") {
                    return FullName;
                } else {
                    return "";
                }
            } else {
                if (isoLanguageName == "en-US") {
                    return FullName;
                } else {
                    string s = TextInLanguage.GetLabel(FullNameList, isoLanguageName, fallbackIsoLanguageName);
                    if (string.IsNullOrEmpty(s) && fallbackIsoLanguageName == "en-US") {
                        return FullName;
                    } else {
                        return s;
                    }
                }
            }
        }

        //FIND or CREATE a child tag
        public static bool MatchesTargetName(TagCore tagCore) {
            // Case-insensitive, so "oak" matches a child named "Oak".
            if (string.Compare(tagCore.Name, TargetName, true) == 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Find-or-create by name, with a case-insensitive lookup. A new child takes this tag's
        /// class and owner and gets this as its default parent. It is inserted in sorted position
        /// and registered with the owner. When ChildList was null the search is skipped, since
        /// there is nothing to find.
        /// </summary>
        public TagCore AddTagCore(string tagName) {
            //LOOK FOR EXISTING
            TagCore tagCore = null;

            if (ChildList == null) {
                ChildList = new List<TagCore>(0);
            } else {
                // Must be set before Find, because MatchesTargetName reads the static slot rather
                // than a parameter.
                TargetName = tagName;
                tagCore = ChildList.Find(MatchesTargetName);
            }

            if (tagCore == null) {
                //CREATE AND ADD
                tagCore = new TagCore(ParentTagBoss);
                tagCore.Name = tagName;
                tagCore.TagClass = TagClass;

                //add link to ensure that the new child knows who the daddy is
                if (tagCore.ParentList == null) {
                    tagCore.ParentList = new List<TagCore>();
                }
                // As the first entry of a fresh list, this becomes the new child's default parent,
                // which composite naming and SetIndex depend on.
                tagCore.ParentList.Add(this);

                ChildList.Add(tagCore);
                // Keeps children ordered by CompareTo; later lookups and exports iterate in this
                // order.
                ChildList.Sort();

                //add this to the dictionary for direct access using the composite name
                ParentTagBoss.AddTagCore(tagCore);
            }
            return tagCore;
        }
        //this method assumes that a new tag is being added
        public TagCore AddTagCore(TagCore tagCore, string compositeTagName) {
            if (ChildList == null) {
                ChildList = new List<TagCore>(0);
            } else {
                if (ChildList.Contains(tagCore)) {
                    //already has me
                    return tagCore;
                }
            }

            //add link to ensure that the new child knows who the daddy is
            if (tagCore.ParentList == null) {
                tagCore.ParentList = new List<TagCore>();
            }
            // Appending means a tag that already has parents keeps its default parent; this
            // becomes one of its extra parents.
            tagCore.ParentList.Add(this);

            ChildList.Add(tagCore);
            ChildList.Sort();

            // Computed after the parent link, so a tag that had no parents gets a path through
            // this tag; a tag with an existing default parent keeps its path through that parent.
            if (string.IsNullOrEmpty(compositeTagName)) {
                compositeTagName = tagCore.GetCompositeName();
            }
            //add an appropriate key to the dictionary for direct access using the composite name
            ParentTagBoss.AddTagCore(compositeTagName, tagCore);
            return tagCore;
        }
        /// <summary>
        /// Only the child link is removed; the child's ParentList and the owner's dictionary
        /// entries stay as they are. Returns false when there are no children or the tag is not
        /// found.
        /// </summary>
        public bool RemoveTagCore(TagCore tagCore) {
            if (ChildCount > 0) {
                return ChildList.Remove(tagCore);
            }
            return false;
        }
        #endregion

        #region NAME UTILITIES
        public string GetCompositeName() {
            return GetCompositeName(null, TagNameTypeEnum.Full);
        }
        public string GetCompositeName(TagNameTypeEnum nameType) {
            return GetCompositeName(null, nameType);
        }
        public string GetCompositeName(TagCore limitTagCore) {
            return GetCompositeName(limitTagCore, TagNameTypeEnum.Full);
        }
        /// <summary>
        /// Builds the path from the root, or from just below limitTagCore, down to this tag. For a
        /// class "Plants" with child "Trees" and grandchild "Oak", the list [Oak, Trees, Plants] is
        /// reversed and joined as "Plants:Trees\Oak". With limit Plants it becomes "Trees\Oak",
        /// since the first element is no longer a TagClass. A limit that is not an ancestor is
        /// never met, so the full path results.
        /// </summary>
        public string GetCompositeName(TagCore limitTagCore, TagNameTypeEnum nameType) {
            if (this == limitTagCore) {
                return "";
            }
            // A class is a root of its own hierarchy, so its name alone is its composite name.
            if (this is TagClass) {
                return GetNameByType(nameType);
            }

            List<TagCore> tagCoreList = new List<TagCore>(5);

            //find the tag's default parent
            TagCore nextParentTagCore = DefaultParent;

            // With several parents, the first one lying under the limit replaces the default
            // parent for the first step only; higher steps still follow default parents.
            if (limitTagCore != null && ParentCount > 1) {
                //tag has extra parents that need to be checked for the limit
                foreach (TagCore tagCore in ParentList) {
                    if (tagCore.IsDescendantOf(limitTagCore)) {
                        //its a winner
                        nextParentTagCore = tagCore;
                        break;
                    }
                }
            }

            //build a reverse list of tags back to the root or limitTagCore parent
            TagCore currentTagCore = this;
            // Stops at a root (null parent) or at the limit, which is itself excluded from the
            // path.
            while (currentTagCore != null && currentTagCore != limitTagCore) {
                tagCoreList.Add(currentTagCore);
                currentTagCore = nextParentTagCore;
                if (currentTagCore != null) {
                    nextParentTagCore = currentTagCore.DefaultParent;
                }
            }

            //empty list means there's no match and nothing is added
            if (tagCoreList.Count == 0) {
                return "";
            }
            //only one item in the list means the call is probably being made with an immediate parent
            if (tagCoreList.Count == 1) {
                return tagCoreList[0].GetNameByType(nameType);
            }

            tagCoreList.Reverse();

            StringBuilder stringBuilder = new StringBuilder(64);
            stringBuilder.Append(tagCoreList[0].GetNameByType(nameType));
            // A ':' follows only a TagClass root; every other joint uses '\'.
            if (tagCoreList[0] is TagClass) {
                stringBuilder.Append(":");
            } else {
                stringBuilder.Append('\\');
            }
            stringBuilder.Append(tagCoreList[1].GetNameByType(nameType));
            for (int i = 2; i < tagCoreList.Count; i++) {
                stringBuilder.Append('\\');
                stringBuilder.Append(tagCoreList[i].GetNameByType(nameType));
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Lists a path for every parent route, recursively, so a tag reachable through two parents
        /// yields two names; the count multiplies along shared ancestry. A root contributes its
        /// Name alone. The divider is chosen once from the default parent and used for every
        /// parent's paths.
        /// </summary>
        public List<string> GetCompositeNameList() {
            List<string> nameList = new List<string>();

            if (ParentCount == 0) {
                nameList.Add(Name);
            } else {
                char divider = '\\';
                if (DefaultParent is TagClass) {
                    divider = ':';
                }

                foreach (TagCore parent in ParentList) {
                    foreach (string s in parent.GetCompositeNameList()) {
                        nameList.Add(s + divider + Name);
                    }
                }
            }

            return nameList;
        }
        #endregion

        #region SORTING UTILITIES
        /// <summary>
        /// Equal names compare as 0, and a "???" name sorts after everything else. For example,
        /// "???" against "Apple" returns 1. Other names use the culture-sensitive, case-sensitive
        /// string.Compare.
        /// </summary>
        public int CompareTo(TagCore tagCore) {
            if (Name.Equals(tagCore.Name)) {
                return 0;
            } else if (Name.Equals("???")) {
                return 1;
            } else if (tagCore.Name.Equals("???")) {
                return -1;
            } else {
                return string.Compare(Name, tagCore.Name);
            }
        }
        #endregion

        #region LINEAGE 
        /// <summary>
        /// Counts a tag as its own descendant. Single-parent links are walked in a loop. At a node
        /// with two or more parents, each parent is searched recursively and the loop then stops,
        /// since all routes upward have been tried.
        /// </summary>
        public bool IsDescendantOf(TagCore filterTagCore) {
            TagCore currentTagCore = this;

            while (currentTagCore != null) {
                if (currentTagCore == filterTagCore) {
                    return true;
                }
                if (currentTagCore.ParentCount < 2) {
                    currentTagCore = currentTagCore.DefaultParent;
                } else {
                    for (int i = 0; i < currentTagCore.ParentList.Count; i++) {
                        if (currentTagCore.ParentList[i].IsDescendantOf(filterTagCore)) {
                            return true;
                        }
                    }
                    break;
                }
            }
            return false;
        }
        #endregion

        #region PARENT AND CHILD TRAVERSAL
        /// <summary>
        /// Also true when filterTagCore is this tag itself.
        /// </summary>
        public bool IsAncestorOf(TagCore filterTagCore) {
            return filterTagCore.IsDescendantOf(this);
        }
        public List<TagCore> GetAssignableTagCoreList() {
            List<TagCore> tagCoreList = new List<TagCore>();
            ConstructAssignableTagCoreList(tagCoreList);
            return tagCoreList;
        }
        /// <summary>
        /// Preorder collection of assignable tags. A child listed under several parents is visited
        /// once for each parent that reached it, unlike SetIndex, which uses only the default
        /// parent.
        /// </summary>
        public void ConstructAssignableTagCoreList(List<TagCore> tagCoreList) {
            if (IsAssignable) {
                tagCoreList.Add(this);
            }
            if (IsBranch) {
                foreach (TagCore tagCore in ChildList) {
                    tagCore.ConstructAssignableTagCoreList(tagCoreList);
                }
            }
        }
        /// <summary>
        /// Same walk and rules as ConstructAssignableTagCoreList, counting instead of collecting,
        /// so it equals that list's length.
        /// </summary>
        public int GetAssignableTagCoreCount() {
            int tagCoreCount;
            if (IsAssignable) {
                tagCoreCount = 1;
            } else {
                tagCoreCount = 0;
            }
            if (ChildList != null && ChildList.Count > 0) {
                foreach (TagCore tagCore in ChildList) {
                    tagCoreCount += tagCore.GetAssignableTagCoreCount();
                }
            }
            return tagCoreCount;
        }
        public List<TagCore> GetTagCoreList() {
            List<TagCore> tagCoreList = new List<TagCore>();
            ConstructTagCoreList(tagCoreList);
            return tagCoreList;
        }
        /// <summary>
        /// Preorder list of this tag and every descendant; a multi-parent child appears once per
        /// listing parent.
        /// </summary>
        public void ConstructTagCoreList(List<TagCore> tagCoreList) {
            tagCoreList.Add(this);
            if (IsBranch) {
                foreach (TagCore tagCore in ChildList) {
                    tagCore.ConstructTagCoreList(tagCoreList);
                }
            }
        }
        public int GetDepth() {
            return GetDepth(0);
        }
        /// <summary>
        /// Returns the number of edges to the deepest leaf, offset by currentDepth. A leaf returns
        /// currentDepth; a root with one child that itself has one child returns 2 from GetDepth().
        /// </summary>
        public int GetDepth(int currentDepth) {
            int maxDepth = currentDepth;

            if (ChildList == null || ChildList.Count == 0) {
                //this tagCore has no children so it must be a leaf
                return maxDepth;
            }

            //calculate the depth of each subtree and set to maxDepth if higher, otherwise ignore
            foreach (TagCore tagCore in ChildList) {
                int depth = tagCore.GetDepth(currentDepth + 1);
                if (depth > maxDepth) {
                    maxDepth = depth;
                }
            }
            return maxDepth;
        }
        #endregion

        /// <summary>
        /// Does nothing unless UseValueDictionary is set. Otherwise it counts occurrences: adding
        /// "red" twice leaves ValueDictionary["red"] == 2.
        /// </summary>
        public void AddValueToDictionary(string value) {
            if (!UseValueDictionary) {
                return;
            }

            if (ValueDictionary == null) {
                ValueDictionary = new Dictionary<string, int>();
            }
            if (ValueDictionary.TryGetValue(value, out int count)) {
                ValueDictionary[value] = count + 1;
            } else {
                ValueDictionary[value] = 1;
            }
        }

        /// <summary>
        /// Static is first resolved to StaticNameType. Full returns Name, and Short returns
        /// ShortName or Name. Series5 prepends a fixed prefix to Name with spaces removed, so "Red
        /// Oak" ends in "RedOak". Any other value, including a StaticNameType that is itself
        /// Static, tries BriefName, then ShortName, then Name, with only null counting as missing.
        /// </summary>
        public string GetNameByType(TagNameTypeEnum nameType) {
            if (nameType == TagNameTypeEnum.Static) {
                nameType = StaticNameType;
            }
            if (nameType == TagNameTypeEnum.Full) {
                return Name;
            } else if (nameType == TagNameTypeEnum.Short) {
                if (ShortName != null) {
                    return ShortName;
                } else {
                    return Name;
                }
            } else if (nameType == TagNameTypeEnum.Series5) {
                return "Atlas" + Name.Replace(" ", "");
            } else {
                if (BriefName != null) {
                    return BriefName;
                } else {
                    if (ShortName != null) {
                        return ShortName;
                    } else {
                        return Name;
                    }
                }
            }
        }
        /// <summary>
        /// Replaces any existing GUID, which changes Identifier and what the serializers write.
        /// </summary>
        public void SetGuid() {
            GUID = Guid.NewGuid();
        }
        public void AddFullName(string compositeLabel, string isoLanguageName) {
            AddFullName(new TextInLanguage(isoLanguageName, compositeLabel));
        }
        /// <summary>
        /// en-US text replaces FullName. Any other language updates the existing entry in place or
        /// is appended, so the list holds at most one entry per language.
        /// </summary>
        public void AddFullName(TextInLanguage textInLanguage) {
            if (textInLanguage.IsoLanguageName == "en-US") {
                FullName = textInLanguage.CompositeLabel;
            } else {
                if (FullNameList == null) {
                    FullNameList = new List<TextInLanguage>();
                }
                foreach (TextInLanguage tin in FullNameList) {
                    if (tin.IsoLanguageName == textInLanguage.IsoLanguageName) {
                        tin.CompositeLabel = textInLanguage.CompositeLabel;
                        return;
                    }
                }
                FullNameList.Add(textInLanguage);
            }
        }

        /// <summary>
        /// Copies identity and display fields only. Parents, children, references, TagClass, value
        /// settings and the other flags are untouched. FullNameList is assigned by reference, so
        /// afterwards both tags share one list and AddFullName on either affects both.
        /// </summary>
        public void CopyFromTagCore(TagCore tagCore) {
            Index = tagCore.Index;

            Name = tagCore.Name;
            ShortName = tagCore.ShortName;
            BriefName = tagCore.BriefName;

            IsExclusive = tagCore.IsExclusive;
            IsHidden = tagCore.IsHidden;
            IsEditable = tagCore.IsEditable;

            Description = tagCore.Description;
            DefaultRelation = tagCore.DefaultRelation;

            GUID = tagCore.GUID;

            FullNameList = tagCore.FullNameList;
        }

        //VERSION SPECIFIC TAG CORE RING
        public override Tag CreateReferenceCopy() {
            return TagCore;
        }

        #region SERIALIZATION
        /// <summary>
        /// Writes the GUID, short name, brief name, the exclusive and hidden flags, IsEditable only
        /// from version 2, description, relation, value settings, translations, extra-parent names,
        /// then default-owned children recursively. LoadGutsFromBinary and SkipGutsFromBinary read
        /// this exact order with the same version number. Null strings are written as "" because
        /// BinaryWriter.Write(string) rejects null.
        /// </summary>
        public void SaveGutsToBinary(BinaryWriter bw, int version, SerializationContext context) {
            bw.Write(GUID != Guid.Empty ? GUID.ToString("D") : "");
            bw.Write(string.IsNullOrEmpty(ShortName) ? "" : ShortName);
            bw.Write(string.IsNullOrEmpty(BriefName) ? "" : BriefName);

            bw.Write(IsExclusive);
            bw.Write(IsHidden);
            if (version >= 2) {
                bw.Write(IsEditable);
            }
            bw.Write(string.IsNullOrEmpty(Description) ? "" : Description);
            bw.Write((int)DefaultRelation);

            bw.Write(UseValueDictionary);
            bw.Write(string.IsNullOrEmpty(DefaultValue) ? "" : DefaultValue);

            int i = 0;
            if (FullNameList != null && FullNameList.Count > 0) {
                i = FullNameList.Count;
            }
            bw.Write(i);
            if (i > 0) {
                foreach (TextInLanguage textInLanguage in FullNameList) {
                    textInLanguage.SaveToBinary(bw, 1);
                }
            }

            //NON-IDENTITY, NON-HIERARCHY ONLY SERIALIZE TO DEFAULT PARENT
            //only list composite name for indirect parents
            int parentCount = 0;
            // Only extra parents are written, as composite names; the default parent is implied by
            // where the record is nested. For example, three parents write ParentList[1] and
            // ParentList[2].
            if (ParentCount > 1) {
                parentCount = ParentCount - 1;
            }
            bw.Write(parentCount);
            for (i = 0; i < parentCount; i++) {
                bw.Write(ParentList[i + 1].GetCompositeName());
            }

            //only serialize children that belong to this tag and not its children
            int childCount = 0;
            // The count is taken first because the reader needs it before the child records.
            // Children owned by another default parent are omitted here; they are saved under that
            // parent and relinked through their extra-parent names.
            if (ChildCount > 0) {
                foreach (TagCore tagCore in ChildList) {
                    if (tagCore.DefaultParent == this) {
                        childCount++;
                    }
                }
            }
            bw.Write(childCount);
            if (ChildList != null) {
                foreach (TagCore tagCore in ChildList) {
                    if (tagCore.DefaultParent == this) {
                        tagCore.SaveToBinary(bw, version, context);
                    }
                }
            }
        }
        /// <summary>
        /// FullName precedes the guts, matching LoadFromBinary and SkipFromBinary.
        /// </summary>
        public virtual void SaveToBinary(BinaryWriter bw, int version, SerializationContext context) {
            bw.Write(FullName);
            SaveGutsToBinary(bw, version, context);
        }


        /// <summary>
        /// Mirror of SaveGutsToBinary; empty strings read back as null. Setting IsFlagged marks the
        /// tag for the later ExpandParentReferences pass. The version must equal the one used when
        /// writing, or every later field is misread.
        /// </summary>
        public void LoadGutsFromBinary(BinaryReader br, int version, SerializationContext context) {
            IsFlagged = true;
            string sourceString = br.ReadString();
            if (sourceString.Length > 0) {
                GUID = new Guid(sourceString);
            }
            ShortName = br.ReadString();
            if (ShortName.Length == 0) {
                ShortName = null;
            }
            BriefName = br.ReadString();
            if (BriefName.Length == 0) {
                BriefName = null;
            }
            IsExclusive = br.ReadBoolean();
            IsHidden = br.ReadBoolean();
            if (version >= 2) {
                IsEditable = br.ReadBoolean();
            }
            Description = br.ReadString();
            if (Description.Length == 0) {
                Description = null;
            }
            DefaultRelation = (TagRelationEnum)br.ReadInt32();

            UseValueDictionary = br.ReadBoolean();
            DefaultValue = br.ReadString();
            if (DefaultValue.Length == 0) {
                DefaultValue = null;
            }

            int i;
            int fullNameCount = br.ReadInt32();
            // With a zero count, any existing FullNameList is left in place.
            if (fullNameCount > 0) {
                FullNameList = new List<TextInLanguage>();
            }
            for (i = 0; i < fullNameCount; i++) {
                TextInLanguage textInLanguage = new TextInLanguage("", "");
                textInLanguage.LoadFromBinary(br, 1);
                FullNameList.Add(textInLanguage);
            }

            int parentCount = br.ReadInt32();
            // Extra parents become placeholders holding a composite name and IsMarked. They are
            // appended after the default parent that the caller already put at index 0, and stay
            // unresolved until ExpandParentReferences.
            for (i = 0; i < parentCount; i++) {
                TagCore tagCore = new TagCore(ParentTagBoss);
                tagCore.FullName = br.ReadString();
                tagCore.IsMarked = true;
                ParentList.Add(tagCore);
            }

            int childCount = br.ReadInt32();
            if (childCount > 0) {
                ChildList = new List<TagCore>();
            }
            // Each child gets its class and this as default parent before its own load, so nested
            // reads see the right parent chain. It is added to ChildList and registered only after
            // LoadFromBinary has set its FullName.
            for (i = 0; i < childCount; i++) {
                TagCore tagCore = new TagCore(ParentTagBoss) {
                    TagClass = TagClass,
                    ParentList = new List<TagCore>()
                };
                //provide a reference to the current parent
                tagCore.ParentList.Add(this);
                tagCore.LoadFromBinary(br, version, context);
                ChildList.Add(tagCore);
                //add this child to the dictionary for direct access using the composite name
                ParentTagBoss.AddTagCore(tagCore);
            }
        }
        /// <summary>
        /// Reads the same layout as LoadGutsFromBinary to move the reader past a record. This tag's
        /// own scalar fields are still overwritten, but placeholder parents and children are built
        /// and then dropped, so no links or dictionary entries are added.
        /// </summary>
        public void SkipGutsFromBinary(BinaryReader br, int version) {
            IsFlagged = true;
            string sourceString = br.ReadString();
            if (sourceString.Length > 0) {
                GUID = new Guid(sourceString);
            }
            ShortName = br.ReadString();
            if (ShortName.Length == 0) {
                ShortName = null;
            }
            BriefName = br.ReadString();
            if (BriefName.Length == 0) {
                BriefName = null;
            }
            IsExclusive = br.ReadBoolean();
            IsHidden = br.ReadBoolean();
            if (version >= 2) {
                IsEditable = br.ReadBoolean();
            }
            Description = br.ReadString();
            if (Description.Length == 0) {
                Description = null;
            }
            DefaultRelation = (TagRelationEnum)br.ReadInt32();

            UseValueDictionary = br.ReadBoolean();
            DefaultValue = br.ReadString();
            if (DefaultValue.Length == 0) {
                DefaultValue = null;
            }

            int i;
            int fullNameCount = br.ReadInt32();
            if (fullNameCount > 0) {
                FullNameList = new List<TextInLanguage>();
            }
            for (i = 0; i < fullNameCount; i++) {
                TextInLanguage textInLanguage = new TextInLanguage("", "");
                textInLanguage.LoadFromBinary(br, 1);
                FullNameList.Add(textInLanguage);
            }

            int parentCount = br.ReadInt32();
            for (i = 0; i < parentCount; i++) {
                TagCore tagCore = new TagCore(ParentTagBoss);
                tagCore.FullName = br.ReadString();
                tagCore.IsMarked = true;
            }

            int childCount = br.ReadInt32();
            for (i = 0; i < childCount; i++) {
                TagCore tagCore = new TagCore(ParentTagBoss) {
                    TagClass = TagClass,
                    ParentList = new List<TagCore>()
                };
                //provide a reference to the current parent
                tagCore.ParentList.Add(this);
                tagCore.SkipFromBinary(br, version);
            }
        }
        /// <summary>
        /// Run after binary loading. For each marked extra parent it looks up the real tag by
        /// composite name through the owner and replaces the placeholder. It then registers this
        /// tag under that parent's path and adds it to that parent's sorted children. For example,
        /// "Plants:Firewood" resolves to tag F, and "Oak" is registered as "Plants:Firewood\Oak".
        /// Clearing IsFlagged first means this tag is skipped when later reached as F's child.
        /// </summary>
        public void ExpandParentReferences() {
            IsFlagged = false;
            //the first parent is stored by reference at this level
            //the rest are stored as composite name strings
            //only those that are marked are resolved at this time
            if (ParentCount > 1) {
                //skip the first item ie: start at 1
                for (int i = 1; i < ParentList.Count; i++) {
                    //if this parent is marked to be found by its composite name
                    if (ParentList[i].IsMarked == true) {
                        //the FullName has the correct composite string
                        string keyString = ParentList[i].FullName;
                        // Lookup requires the parent to be registered already; a missing one
                        // raises the "Missing parent reference" exception below.
                        TagCore tagCoreCheck = ParentTagBoss.GetTagCore(keyString);
                        ParentList[i] = tagCoreCheck;
                        if (tagCoreCheck != null) {
                            //update the dictionary so that searching by composite name keeps working
                            string compositeName = string.Format("{0}\\{1}", tagCoreCheck.GetCompositeName(), FullName);
                            ParentTagBoss.AddTagCore(compositeName, this);
                            //also update the child list
                            if (tagCoreCheck.ChildCount == 0) {
                                tagCoreCheck.ChildList = new List<TagCore>();
                            }
                            tagCoreCheck.ChildList.Add(this);
                            tagCoreCheck.ChildList.Sort();
                        } else {
                            throw new System.Exception("Missing parent reference");
                        }
                    }
                }
            }
            if (ChildCount > 0) {
                foreach (TagCore tagCore in ChildList) {
                    // Only unprocessed loaded children are entered, which stops repeat visits to
                    // tags linked here under a second parent.
                    if (tagCore.IsFlagged) {
                        tagCore.ExpandParentReferences();
                    }
                }
            }
        }
        public virtual void LoadFromBinary(BinaryReader br, int version, SerializationContext context) {
            FullName = br.ReadString();
            LoadGutsFromBinary(br, version, context);
        }
        public virtual void SkipFromBinary(BinaryReader br, int version) {
            FullName = br.ReadString();
            SkipGutsFromBinary(br, version);
        }
        #endregion

        #region XML
        //used for exporting a TreeEditor branch
        public virtual void SaveToXML(XmlWriter xw, TagCore parentTagCore, TagCore grandparentTagCore, SerializationContext context) {
            xw.WriteStartElement("TagCore");
            if (DefaultParent != parentTagCore) {
                //just ref the actual tag, no assumptions about how it is nested
                xw.WriteAttributeString("Ref", GetCompositeName());
                xw.WriteAttributeString("CompositeName", string.Format("{0}\\{1}", parentTagCore.GetCompositeName(), FullName));
            } else if (DefaultParent.DefaultParent != grandparentTagCore) {
                //ref the actual tag with composite name of grandparent
                xw.WriteAttributeString("Ref", GetCompositeName());
                if (grandparentTagCore is TagClass) {
                    xw.WriteAttributeString("CompositeName", string.Format("{0}:{1}\\{2}", grandparentTagCore.FullName, parentTagCore.FullName, FullName));
                } else {
                    xw.WriteAttributeString("CompositeName", string.Format("{0}\\{1}\\{2}", grandparentTagCore.GetCompositeName(), parentTagCore.FullName, FullName));
                }
            } else {
                //save out a normal entry
                xw.WriteAttributeString("CompositeName", GetCompositeName());
            }
            SaveGutsToXML(xw, context);
            if (FullNameList != null && FullNameList.Count > 0) {
                foreach (TextInLanguage textInLanguage in FullNameList) {
                    textInLanguage.SaveToXML(xw);
                }
            }
            xw.WriteEndElement();
            if (ChildList != null) {
                foreach (TagCore tagCore in ChildList) {
                    // Each child receives this as parent and the current parent as grandparent,
                    // matching the element's position in the export walk.
                    tagCore.SaveToXML(xw, this, parentTagCore, context);
                }
            }
        }

        /// <summary>
        /// Writes only attributes that differ from their defaults; IsEditable is not written. Every
        /// name written here must have a case in LoadGutsFromXML, which throws on unknown
        /// attributes. Booleans are written as "True" and read back with Convert.ToBoolean.
        /// </summary>
        public void SaveGutsToXML(XmlWriter xw, SerializationContext context) {
            if (GUID != Guid.Empty) {
                xw.WriteAttributeString("GUID", GUID.ToString("D"));
            }
            if (ShortName != null && ShortName.Length > 0) {
                xw.WriteAttributeString("ShortName", ShortName);
            }
            if (BriefName != null && BriefName.Length > 0) {
                xw.WriteAttributeString("BriefName", BriefName);
            }
            if (IsExclusive) {
                xw.WriteAttributeString("IsExclusive", IsExclusive.ToString());
            }
            if (IsHidden) {
                xw.WriteAttributeString("IsHidden", IsHidden.ToString());
            }
            if (Description != null && Description.Length > 0) {
                xw.WriteAttributeString("Description", Description);
            }
            if (DefaultRelation != TagRelationEnum.None) {
                xw.WriteAttributeString("DefaultRelation", DefaultRelation.ToString());
            }

            if (UseValueDictionary) {
                xw.WriteAttributeString("UseValueDictionary", UseValueDictionary.ToString());
            }
            if (!string.IsNullOrEmpty(DefaultValue)) {
                xw.WriteAttributeString("DefaultValue", DefaultValue);
            }
        }

        /// <summary>
        /// Attribute order matters. Ref must come before CompositeName so the reference branch is
        /// taken, and CompositeName must come before any other attribute, because the default case
        /// uses tagCore, which is null until then. SaveToXML writes them in that order. Name child
        /// elements then add translations, and nested TagCore elements are loaded recursively.
        /// </summary>
        public static void LoadFromXML(XmlNode node, TagBoss tagBoss, SerializationContext context) {
            string refName = null;
            TagCore tagCore = null;
            foreach (XmlAttribute attribute in node.Attributes) {
                string name = attribute.Name;
                switch(name) {
                    case "Ref":
                        refName = attribute.Value;
                        break;
                    case "CompositeName":
                        if (refName != null) {
                            // Gets or creates the real tag at the Ref path, then adds an entry at
                            // the CompositeName path that points to it; the returned entry is
                            // discarded.
                            tagCore = tagBoss.CreateTagCore(refName, TagTypeEnum.Generic);
                            //create ref
                            _ = tagBoss.CreateTagCore(attribute.Value, tagCore, TagTypeEnum.Generic);
                        } else {
                            tagCore = tagBoss.CreateTagCore(attribute.Value, TagTypeEnum.Generic);
                        }
                        break;
                    default:
                        tagCore.LoadGutsFromXML(attribute);
                        break;
                }
            }
            foreach (XmlNode nameNode in node.SelectNodes("Name")) {
                // Goes through AddFullName, so an en-US name element overwrites FullName.
                tagCore.AddFullName(TextInLanguage.LoadFromXML(nameNode));
            }
            foreach (XmlNode childNode in node.SelectNodes("TagCore")) {
                LoadFromXML(childNode, tagBoss, context);
            }
        }
        /// <summary>
        /// Maps one attribute onto a field; any name without a case, including IsEditable, throws
        /// with the name and value. Convert.ToBoolean accepts "True" or "False" in any case, while
        /// Enum.Parse here needs the exact member name.
        /// </summary>
        public void LoadGutsFromXML(XmlAttribute attribute) {
            string name = attribute.Name;
            switch (name) {
                case "GUID":
                    // A value that is not a valid GUID string makes the Guid constructor throw a
                    // FormatException.
                    GUID = new Guid(attribute.Value);
                    break;
                case "FullName":
                    FullName = attribute.Value;
                    break;
                case "ShortName":
                    ShortName = attribute.Value;
                    break;
                case "BriefName":
                    BriefName = attribute.Value;
                    break;
                case "IsHidden":
                    IsHidden = Convert.ToBoolean(attribute.Value);
                    break;
                case "IsExclusive":
                    IsExclusive = Convert.ToBoolean(attribute.Value);
                    break;
                case "Description":
                    Description = attribute.Value;
                    break;
                case "DefaultRelation":
                    DefaultRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), attribute.Value);
                    break;

                case "UseValueDictionary":
                    UseValueDictionary = Convert.ToBoolean(attribute.Value);
                    break;
                case "DefaultValue":
                    DefaultValue = attribute.Value;
                    break;
                default:
                    throw new Exception(string.Format("Unknown tag core attribute: {0}=\"{1}\"", attribute.Name, attribute.Value));
            }
        }
        #endregion


        #region REFERENCES AND TAGGINGS
        /// <summary>
        /// ReferenceCount is 0 for both a null and an empty list, so neither is iterated.
        /// </summary>
        public bool HasTaggedObjectOfType(TagReferenceType referenceType) {
            if (ReferenceCount == 0) {
                return false;
            }
            foreach (TagReference tagReference in ReferenceList) {
                if (tagReference.ReferenceType == referenceType) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Requires both the same reference type and the same tagged object.
        /// </summary>
        public bool HasTaggedObject(TagReferenceType referenceType, object taggedObject) {
            if (ReferenceCount == 0) {
                return false;
            }
            foreach (TagReference tagReference in ReferenceList) {
                if (tagReference.ReferenceType == referenceType && tagReference.TaggedObject == taggedObject) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the TagReference entries themselves as objects, not their TaggedObject values,
        /// and null rather than an empty array when there are none.
        /// </summary>
        public object[] GetTaggedObjects() {
            if (ReferenceCount == 0) {
                return null;
            }

            object[] objectArray = ReferenceList.ToArray();
            return objectArray;
        }
        /// <summary>
        /// Counts first so the array is sized exactly, then fills it with the tagged objects.
        /// Returns null when no reference has the given type.
        /// </summary>
        public object[] GetTaggedObjectsOfType(TagReferenceType referenceType) {
            if (ReferenceCount == 0) {
                return null;
            }
            //first get the count
            int itemCount = 0;
            foreach (TagReference tagReference in ReferenceList) {
                if (tagReference.ReferenceType == referenceType) {
                    itemCount++;
                }
            }
            if (itemCount == 0) {
                return null;
            }

            object[] objectArray = new object[itemCount];
            int i = 0;
            foreach (TagReference tagReference in ReferenceList) {
                if (tagReference.ReferenceType == referenceType) {
                    objectArray[i++] = tagReference.TaggedObject;
                }
            }
            return objectArray;
        }
        /// <summary>
        /// Maps the token's runtime type to a reference type, with the first matching test in this
        /// order deciding. Any other token is recorded as Unknown.
        /// </summary>
        public TagReference AddReference(Token token, Tag actualTag, bool checkForDuplicates) {
            if (token is Sense) {
                return AddReference(TagReferenceType.Sense, token, actualTag, checkForDuplicates);

            } else if (token is Symbol) {
                return AddReference(TagReferenceType.Symbol, token, actualTag, checkForDuplicates);

            } else if (token is Parteme) {
                return AddReference(TagReferenceType.Parteme, token, actualTag, checkForDuplicates);

            } else if (token is Lexeme) {
                return AddReference(TagReferenceType.Lexeme, token, actualTag, checkForDuplicates);

            } else if (token is Audio) {
                return AddReference(TagReferenceType.Audio, token, actualTag, checkForDuplicates);

            } else if (token is Video) {
                return AddReference(TagReferenceType.Video, token, actualTag, checkForDuplicates);

            } else {
                return AddReference(TagReferenceType.Unknown, token, actualTag, checkForDuplicates);

            }
        }
        public TagReference AddReference(TagReferenceType referenceType, object taggedObject, Tag actualTag, bool checkForDuplicates) {
            return AddReference(new TagReference(taggedObject, referenceType, actualTag), checkForDuplicates);
        }
        /// <summary>
        /// Returns null without storing anything when the tag's class does not use references. A
        /// duplicate means the same tagged object and reference type, regardless of ActualTag, and
        /// the existing entry is returned instead. A freshly created list cannot hold duplicates,
        /// so the check is skipped.
        /// </summary>
        public TagReference AddReference(TagReference newTagReference, bool checkForDuplicates) {
            if (!TagClass.UsesReferences) {
                return null;
            }

            if (ReferenceList == null) {
                ReferenceList = new List<TagReference>();
                checkForDuplicates = false;
            }
            if (checkForDuplicates) {
                foreach (TagReference tagReference in ReferenceList) {
                    if (tagReference.TaggedObject == newTagReference.TaggedObject
                        && tagReference.ReferenceType == newTagReference.ReferenceType) {
                        //already exists
                        return tagReference;
                    }
                }
            }
            ReferenceList.Add(newTagReference);
            return newTagReference;
        }
        /// <summary>
        /// Same type mapping and test order as the AddReference overload for tokens, so a token is
        /// removed under the type it was added with.
        /// </summary>
        public bool RemoveReference(Token token, Tag actualTag) {
            if (token is Sense) {
                return RemoveReference(TagReferenceType.Sense, token, actualTag);

            } else if (token is Symbol) {
                return RemoveReference(TagReferenceType.Symbol, token, actualTag);

            } else if (token is Parteme) {
                return RemoveReference(TagReferenceType.Parteme, token, actualTag);

            } else if (token is Lexeme) {
                return RemoveReference(TagReferenceType.Lexeme, token, actualTag);

            } else if (token is Audio) {
                return RemoveReference(TagReferenceType.Audio, token, actualTag);

            } else if (token is Video) {
                return RemoveReference(TagReferenceType.Video, token, actualTag);

            } else {
                return RemoveReference(TagReferenceType.Unknown, token, actualTag);

            }
        }
        /// <summary>
        /// Removes only the first entry matching both the tagged object and the reference type,
        /// then stops.
        /// </summary>
        public bool RemoveReference(TagReferenceType referenceType, object taggedObject, Tag actualTag) {
            if (ReferenceCount == 0) {
                return false;
            }

            for (int i = 0; i < ReferenceList.Count; i++) {
                if (ReferenceList[i].TaggedObject == taggedObject && ReferenceList[i].ReferenceType == referenceType) {
                    ReferenceList.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        public bool RemoveReference(TagReference targetTagReference) {
            return RemoveReference(targetTagReference.ReferenceType, targetTagReference.TaggedObject, targetTagReference.ActualTag);
        }
        #endregion

        #region HELPERS
        /// <summary>
        /// Checks every direct child by case-insensitive name before descending, so a direct child
        /// beats a deeper match. Deeper levels are then searched subtree by subtree, depth first.
        /// Returns null when nothing matches.
        /// </summary>
        public TagCore GetDescendant(string name) {
            if (ChildCount == 0) {
                return null;
            }
            //search first level children looking for match then branch out to descendants
            foreach (TagCore tagCore in ChildList) {
                if (string.Compare(tagCore.Name, name, true) == 0) {
                    return tagCore;
                }
            }
            foreach (TagCore tagCore in ChildList) {
                TagCore dtagCore = tagCore.GetDescendant(name);
                if (dtagCore != null) {
                    return dtagCore;
                }
            }
            return null;
        }
        #endregion

        #region REF FIXUPS
        /// <summary>
        /// Follows ChildList, so a child with several parents is reassigned through each of them.
        /// </summary>
        public void SetTagClassRecursively(TagClass tagClass) {
            TagClass = tagClass;
            if (ChildCount > 0) {
                foreach (TagCore tagCore in ChildList) {
                    tagCore.SetTagClassRecursively(tagClass);
                }
            }
        }
        /// <summary>
        /// Registers every composite path returned by GetCompositeNameList for this tag, then
        /// recurses into the children. A child listed under several parents is visited once per
        /// parent, registering all its paths each time.
        /// </summary>
        public void AddAllDictionaryEntries() {
            List<string> list = GetCompositeNameList();
            foreach (string nameString in list) {
                ParentTagBoss.AddTagCore(nameString, this);
            }
            if (ChildCount > 0) {
                foreach (TagCore tagCore in ChildList) {
                    tagCore.AddAllDictionaryEntries();
                }
            }
        }
        #endregion
    }
}
