/*
 * Keeps the registry of tag definitions for a language model, plus a set of static helpers that
 * work on tag arrays. Tag cores are found by composite name in TagDictionary, which may hold
 * several names for one core. They are also found by integer key in KeyDictionary, which is filled
 * separately from the cores' Index values or from saved key tables. CreateTagCore builds missing
 * classes and their descendants on demand from names split at ':'. The save and load methods move
 * definitions, key tables and per-token tag arrays to and from XML and binary streams, so
 * definitions must be loaded before keys, and keys before any tags saved by key are read back. The
 * static array helpers accept a null array, and most of them return null rather than an empty
 * array when every element is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Brevity
{
    /// <summary>
    /// Instance methods read or write the two dictionaries and TagClassList, while the static
    /// methods receive the tag array as a parameter and touch no instance state at all.
    /// </summary>
    public class TagBoss
    {
        /// <summary>
        /// Written as the leading Int32 of a binary definitions block when
        /// SaveTagDefinitionsToBinary is passed version 0; that same number is then handed to every
        /// TagClass.SaveToBinary call.
        /// </summary>
        public const int CurrentFileVersion = 2;

        public const string UnknownTagIndicator = "???";

        public const char Separator = '\\';

        /// <summary>
        /// Maps composite names to cores, and one core can sit under several keys. The entry whose
        /// key equals the core's own GetCompositeName() is treated as the primary one by
        /// GetTagCoreList, while DeleteTagCore removes every key that points at the core.
        /// </summary>
        public Dictionary<string, TagCore> TagDictionary { get; set; }

        /// <summary>
        /// Maps integer keys to cores for tags serialized by key. AddTagCore and CreateTagCore do
        /// not touch it; it is filled only through AddKey, from LoadKeyFromXML, LoadKeyFromBinary
        /// or ResetKeyDictionary.
        /// </summary>
        public Dictionary<int, TagCore> KeyDictionary { get; set; }

        /// <summary>
        /// Top-level classes in definition order; ResetTagIndices numbers cores in this order and
        /// ReinitializeDictionary rebuilds TagDictionary from it.
        /// </summary>
        public List<TagClass> TagClassList { get; set; }

        /// <summary>
        /// CategoryTagClass, GenericTagClass and LinkTagCore are shortcuts set by
        /// ResetHelperTagCores from the names "Cat", "Generic" and "Link"; each stays null while
        /// its name is not in TagDictionary.
        /// </summary>
        public TagClass CategoryTagClass { get; set; }

        public TagClass GenericTagClass { get; set; }

        public TagCore LinkTagCore { get; set; }

        public bool UseReferences { get; set; }

        public LanguageModel ParentModel { get; set; }

        /// <summary>
        /// Starts with empty collections and null shortcuts; nothing is registered until
        /// definitions are loaded or cores are created.
        /// </summary>
        public TagBoss(LanguageModel model)
        {
            ParentModel = model;
            TagDictionary = new Dictionary<string, TagCore>(151);
            KeyDictionary = new Dictionary<int, TagCore>(151);
            TagClassList = new List<TagClass>();
            UseReferences = false;
        }

        /// <summary>
        /// The three collections are shared, not copied: after the assignments both instances point
        /// at the same Dictionary and List objects, so additions through either one are seen by
        /// both. The shortcuts are then looked up again in the shared dictionary.
        /// </summary>
        public void CopyFromTagBoss(TagBoss sourceTagBoss)
        {
            TagDictionary = sourceTagBoss.TagDictionary;
            TagClassList = sourceTagBoss.TagClassList;
            KeyDictionary = sourceTagBoss.KeyDictionary;
            ResetHelperTagCores();
        }

        /// <summary>
        /// Rerun this after anything that replaces or refills TagDictionary, otherwise the
        /// shortcuts can keep pointing at cores from the previous set. GetTagClass returns the
        /// class of whatever core is registered under the name.
        /// </summary>
        public void ResetHelperTagCores()
        {
            CategoryTagClass = GetTagClass("Cat");
            GenericTagClass = GetTagClass("Generic");
            LinkTagCore = GetTagCore("Link");
        }

        /// <summary>
        /// Clear everything in this TagBoss and prepare for new values.
        /// </summary>
        public void Reset()
        {
            // UseReferences and ParentModel keep their values. KeyDictionary is replaced as well,
            // so keys have to be loaded again before tags saved by key can be read.
            TagDictionary = new Dictionary<string, TagCore>(151);
            KeyDictionary = new Dictionary<int, TagCore>(151);
            TagClassList = new List<TagClass>();
            CategoryTagClass = null;
            GenericTagClass = null;
            LinkTagCore = null;
        }

        /// <summary>
        /// Clear the dictionaries and reload the tag definitions.
        /// This can help for tag sets that were augmented not via the tag definitions, but by setting the language tags directly.
        /// </summary>
        public void ReinitializeDictionary()
        {
            // Only TagDictionary is replaced. KeyDictionary and TagClassList stay as they are, and
            // each class in the list re-adds its own entries before the shortcuts are refreshed.
            TagDictionary = new Dictionary<string, TagCore>(151);
            foreach (TagClass tagClass in TagClassList)
            {
                tagClass.AddAllDictionaryEntries();
            }
            ResetHelperTagCores();
        }

        public void AddTagCore(TagCore tagCore)
        {
            // The first core registered under a composite name wins; a later call with the same
            // name is ignored without error.
            string compositeName = tagCore.GetCompositeName();
            if (!TagDictionary.ContainsKey(compositeName))
            {
                TagDictionary.Add(compositeName, tagCore);
            }
        }
        /// <summary>
        /// Registering under an explicit name lets one core be reachable by more names than its own
        /// composite name.
        /// </summary>
        public void AddTagCore(string compositeName, TagCore tagCore)
        {
            if (!TagDictionary.ContainsKey(compositeName))
            {
                TagDictionary.Add(compositeName, tagCore);
            }
        }

        /// <summary>
        /// Returns true if the given TagCore is defined in the tag boss
        /// </summary>
        /// <param name="compositeName"></param>
        /// <returns></returns>
        public bool HasTagCore(string compositeName)
        {
            return TagDictionary.ContainsKey(compositeName);
        }

        public TagClass GetTagClass(string compositeName)
        {
            TagCore tagCore;
            if (TagDictionary.TryGetValue(compositeName, out tagCore))
            {
                return tagCore.TagClass;
            }
            return null;
        }

        public TagCore GetTagCore(string compositeName)
        {
            // An unknown name gives null rather than an exception, and the shortcut setup and the
            // loaders test for that null.
            TagCore tagCore = null;
            if (TagDictionary.TryGetValue(compositeName, out tagCore))
            {
                return tagCore;
            }
            return null;
        }

        /// <summary>
        /// Get a list of all TagCores defined in the tag boss
        /// This list does not include alternate names, only actual TagCore objects.
        /// </summary>
        /// <returns></returns>
        public List<TagCore> GetTagCoreList()
        {
            // Alias entries are skipped by keeping only pairs whose key is the core's own
            // composite name, so each core appears once. A core reachable only through other names
            // is left out.
            List<TagCore> tagCoreList = new List<TagCore>(TagDictionary.Count);
            foreach (KeyValuePair<string, TagCore> kvp in TagDictionary)
            {
                if (kvp.Key == kvp.Value.GetCompositeName())
                {
                    tagCoreList.Add(kvp.Value);
                }
            }
            return tagCoreList;
        }

        /// <summary>
        /// Delete the given TagCore from the tag boss
        /// also deletes the link between the tag and its parent
        /// note that you can not delete a tag that is currently referenced
        /// </summary>
        /// <param name="tagCore"></param>
        public void DeleteTagCore(TagCore tagCore)
        {
            // An outstanding reference count makes deletion throw before anything has been
            // changed, and this check repeats for every child during the recursion.
            if (tagCore.ReferenceCount > 0)
            {
                throw new Exception("Deleting tag with existing references...");
            }

            // delete the children first
            if (tagCore.HasChildren)
            {
                // The loop runs over a copy because each recursive call unlinks the child from its
                // parents, which include this core, and that changes the ChildList being
                // enumerated.
                foreach (TagCore childTagCore in new List<TagCore>(tagCore.ChildList))
                {
                    DeleteTagCore(childTagCore);
                }
            }

            // unlink from the parents
            if (tagCore.HasParent)
            {
                foreach (TagCore parentTagCore in tagCore.ParentList)
                {
                    if (parentTagCore.ChildCount > 0)
                    {
                        parentTagCore.ChildList.Remove(tagCore);
                    }
                }
            }

            // try to find all entries in the dictionary that link to this
            // TagCore object
            List<string> keyRemovalList = new List<string>();
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException. Every name that maps to this
            // core is removed, aliases included.
            foreach(KeyValuePair<string, TagCore> kvp in TagDictionary)
            {
                if (kvp.Value == tagCore)
                {
                    keyRemovalList.Add(kvp.Key);
                }
            }
            foreach(string compositeName in keyRemovalList)
            {
                TagDictionary.Remove(compositeName);
            }
        }

        /// <summary>
        /// These overloads fill in TagTypeEnum.Generic as the type for any class that has to be
        /// created, and use this instance's own TagClassList.
        /// </summary>
        public TagCore CreateTagCore(string compositeTagName)
        {
            return CreateTagCore(compositeTagName, TagTypeEnum.Generic);
        }

        public TagCore CreateTagCore(string compositeTagName, TagTypeEnum tagType)
        {
            return CreateTagCore(TagClassList, compositeTagName, tagType);
        }

        /// <summary>
        /// The tagCore argument is passed through untouched to TagClass.AddCompositeTag, which
        /// receives it together with the part of the name after the class.
        /// </summary>
        public TagCore CreateTagCore(string compositeTagName, TagCore tagCore)
        {
            return CreateTagCore(compositeTagName, tagCore, TagTypeEnum.Generic);
        }

        public TagCore CreateTagCore(string compositeTagName, TagCore tagCore, TagTypeEnum tagType)
        {
            return CreateTagCore(TagClassList, compositeTagName, tagCore, tagType);
        }

        /// <summary>
        /// version of recursive algorithm
        /// created to handle the temporary class creation (during the parsing of the tag dictionary
        /// utility) where a temporary list of tag classes are used (instead of the one in the tag boss)
        /// </summary>
        /// <param name="tagClassList"></param>
        /// <param name="compositeTagName"></param>
        /// <param name="defaultTagType"></param>
        /// <returns></returns>
        public TagCore CreateTagCore(List<TagClass> tagClassList, string compositeTagName, TagTypeEnum defaultTagType)
        {
            return CreateTagCore(tagClassList, compositeTagName, null, defaultTagType);
        }

        /// <summary>
        /// Create/return a TagCore
        /// </summary>
        /// <param name="tagClassList"></param>
        /// <param name="compositeTagName"></param>
        /// <param name="tagCore"></param>
        /// <param name="defaultTagType"></param>
        /// <returns></returns>
        public TagCore CreateTagCore(List<TagClass> tagClassList, string compositeTagName, TagCore tagCore, TagTypeEnum defaultTagType)
        {
            // If the specified TagCore is already created, return it
            if (HasTagCore(compositeTagName))
            {
                return GetTagCore(compositeTagName);
            }

            // Otherwise break CompositeTagName into its TargetName and RemainingName
            int index = compositeTagName.IndexOf(':');
            // The text before the first ':' names the class: "Noun:Plural" gives index 4 and
            // TargetName "Noun". A name with no ':' (index -1) is taken whole. A leading ':'
            // (index 0) also leaves the whole string as TargetName, yet processing still continues
            // below with the text after the ':'.
            if (index > 0)
            {
                // TargetName is static on TagCore and is read by the MatchesTargetName predicate,
                // so it has to be assigned before the Find call below.
                TagCore.TargetName = compositeTagName.Substring(0, index);
            }
            else
            {
                TagCore.TargetName = compositeTagName;
            }

            // see if this is a known class
            TagClass tagClass = tagClassList.Find(TagCore.MatchesTargetName);
            if (tagClass == null)
            {
                // did not find a known class, create it
                tagClass = new TagClass(this);
                tagClass.Name = TagCore.TargetName;
                tagClass.TagType = defaultTagType;
                tagClass.TagFocus = TagFocusEnum.Symbol;
                // The new class goes into the list passed in, which may be a temporary one, but
                // AddTagCore always registers it in this instance's TagDictionary. Later
                // HasTagCore calls therefore find it either way.
                tagClassList.Add(tagClass);
                AddTagCore(tagClass);
            }
            // For "Noun" alone the class itself is the result. For "Noun:Plural" the remainder
            // "Plural" goes to the class, which finds or builds the descendant.
            if (index < 0)
            {
                // if nothing follows the component, just return the class
                return tagClass;
            }

            // if more needs to be added (there is a separator component) add the remainder
            return tagClass.AddCompositeTag(compositeTagName.Substring(index + 1), tagCore);
        }

        public void ResetTagIndices()
        {
            // The running index is threaded through the classes: each SetIndex call receives the
            // value the previous class returned, so numbering continues across classes in
            // TagClassList order. The key-based writers emit these Index values.
            int index = 0;
            foreach (TagClass tagClass in TagClassList)
            {
                index = tagClass.SetIndex(index);
            }
        }

        public static bool ReplaceLiteralTag(Tag[] tags, Tag existingTag, Tag newTag)
        {
            // Only the first element that Array.IndexOf finds equal to existingTag is replaced, in
            // place in the caller's array. The method returns false on any null argument or when
            // no such element exists.
            if (tags == null || existingTag == null || newTag == null)
            {
                return false;
            }
            int index = Array.IndexOf(tags, existingTag);
            if (index < 0)
            {
                return false;
            }
            tags[index] = newTag;
            return true;
        }

        public static bool UpdateExactTag(Tag[] tags, Tag existingTag, Tag newTag)
        {
            if (tags == null || existingTag == null || newTag == null)
            {
                return false;
            }
            // This changes the first element that IsExactMatch pairs with existingTag, in place,
            // so every array holding that same Tag object sees the change. The type of the found
            // tag, not newTag's type, decides which extra fields are copied.
            Tag exactTag = GetExactTagFromTag(tags, existingTag);
            if (exactTag == null)
            {
                return false;
            }
            exactTag.TagCore = newTag.TagCore;
            if (exactTag is RelationTag)
            {
                exactTag.TagRelation = newTag.TagRelation;
            }
            else if (exactTag is LinkTag)
            {
                exactTag.TagRelation = newTag.TagRelation;
                exactTag.LinkID = newTag.LinkID;
            }
            else if (exactTag is ValueTag)
            {
                exactTag.Value = newTag.Value;
            }
            else if (exactTag is MembershipTag)
            {
                exactTag.Membership = newTag.Membership;
            }
            return true;
        }

        public static Tag[] RemoveUnmarkedTags(Tag[] tags)
        {
            // Keeps the tags whose core has IsMarked set, in their original order. It returns null
            // when none are kept, and a new array otherwise, even when nothing was dropped.
            if (tags == null)
            {
                return null;
            }
            List<Tag> tagList = new List<Tag>();
            foreach (Tag tag in tags)
            {
                if (tag.TagCore.IsMarked)
                {
                    tagList.Add(tag);
                }
            }
            if (tagList.Count == 0)
            {
                return null;
            }
            return tagList.ToArray();
        }

        public static Tag[] RemoveSecondaryLinkTags(Tag[] tags)
        {
            if (tags == null)
            {
                return null;
            }
            List<Tag> tagList = new List<Tag>();
            foreach (Tag tag in tags)
            {
                // A tag with a negative LinkID is always kept; any other tag is kept only when
                // RelationTag.IsPrimaryLink accepts its relation.
                if (tag.LinkID < 0)
                {
                    tagList.Add(tag);
                }
                else if (RelationTag.IsPrimaryLink(tag.TagRelation))
                {
                    tagList.Add(tag);
                }
            }
            if (tagList.Count == 0)
            {
                return null;
            }
            // When nothing was dropped the original array object is returned instead of a copy.
            if (tagList.Count == tags.Length)
            {
                return tags;
            }
            return tagList.ToArray();
        }

        /// <summary>
        /// tags that are link aware (relation, link tags) may have acquired a relation value other than none
        /// this function confirms that to be relational, the tag must have been followed by one or more RelationTags
        ///    but if there are no further tags, this is wasteful and may prevent a match from the dictionary when looking up the tag
        /// </summary>
        /// <param name="tags"></param>
        public static void CollapseRelationTags(Tag[] tags)
        {
            if (tags == null)
            {
                return;
            }
            // Every RelationTag element is replaced in place by its bare TagCore, whatever tags
            // follow it; other tag types stay as they are. The caller's array is changed directly,
            // so the method returns nothing.
            foreach (Tag tag in tags)
            {
                for (int i = 0; i < tags.Length; i++)
                {
                    if (tags[i] is RelationTag)
                    {
                        tags[i] = tags[i].TagCore;
                    }
                }
            }
        }

        // adds the given tag to the specified tag arrays (also handles empty arrays)
        // returns the updated array
        public static Tag[] AddTag(Tag[] tags, Tag tag)
        {
            // A null array becomes a new one-element array. Otherwise the tag is appended unless
            // some element is == to it. Array.Resize allocates a new array, so the caller must
            // keep the returned array because its own reference still points at the old one.
            if (tags == null)
            {
                tags = new Tag[1];
                tags[0] = tag;
                return (tags);
            }
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i] == tag)
                {
                    return (tags); // don't add if already present.
                }
            }
            Array.Resize(ref tags, tags.Length + 1);
            tags[tags.Length - 1] = tag;
            return (tags);
        }

        /// <summary>
        /// Keeps at most one tag per TagClass. Scanning in order, an element identical to the tag
        /// leaves the array unchanged, and the first element of the same class is overwritten in
        /// the caller's array. Example: [a (class X), b (class Y)] plus c (class Y) gives [a, c];
        /// adding d (class Z) instead appends it, giving [a, b, d].
        /// </summary>
        public static Tag[] AddClassExclusiveTag(Tag[] tags, Tag tag)
        {
            if (tags == null)
            {
                tags = new Tag[1];
                tags[0] = tag;
                return (tags);
            }
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i] == tag)
                {
                    return (tags); // don't add if already present.
                }
                if (tags[i].TagCore.TagClass == tag.TagCore.TagClass)
                {
                    tags[i] = tag;
                    return (tags);
                }
            }
            Array.Resize(ref tags, tags.Length + 1);
            tags[tags.Length - 1] = tag;
            return (tags);
        }

        /// <summary>
        /// Follows the same pattern as AddClassExclusiveTag, except that the element replaced is
        /// the first whose core shares its DefaultParent with the new tag's core.
        /// </summary>
        public static Tag[] AddParentExclusiveTag(Tag[] tags, Tag tag)
        {
            if (tags == null)
            {
                tags = new Tag[1];
                tags[0] = tag;
                return (tags);
            }
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i] == tag)
                {
                    return (tags); // don't add if already present.
                }
                if (tags[i].TagCore.DefaultParent == tag.TagCore.DefaultParent)
                {
                    tags[i] = tag;
                    return (tags);
                }
            }
            Array.Resize(ref tags, tags.Length + 1);
            tags[tags.Length - 1] = tag;
            return (tags);
        }

        /// <summary>
        /// Replaces the first element with the same TagCore: a ValueTag carrying a new value takes
        /// the place of the old ValueTag of that core instead of being added beside it.
        /// </summary>
        public static Tag[] AddSelfExclusiveTag(Tag[] tags, Tag tag)
        {
            if (tags == null)
            {
                tags = new Tag[1];
                tags[0] = tag;
                return (tags);
            }
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i] == tag)
                {
                    return (tags); // don't add if already present.
                }
                if (tags[i].TagCore == tag.TagCore)
                {
                    tags[i] = tag;
                    return (tags);
                }
            }
            Array.Resize(ref tags, tags.Length + 1);
            tags[tags.Length - 1] = tag;
            return (tags);
        }

        /// <summary>
        /// Removes every element whose core is tagCore. It returns the same array object when
        /// nothing matched, null when every element matched, and a new shorter array otherwise;
        /// RemoveTagCoreFamily and RemoveTagClass follow the same return rules.
        /// </summary>
        public static Tag[] RemoveTagCore(Tag[] tags, TagCore tagCore)
        {
            if( tags == null || tags.Length == 0 )
            {
                return tags;
            }

            List<Tag> tagList = new List<Tag>(tags.Length);
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].TagCore != tagCore)
                {
                    tagList.Add(tags[i]);
                }
            }
            if (tagList.Count == tags.Length)
            {
                return tags;
            }
            if (tagList.Count == 0)
            {
                return null;
            }
            return tagList.ToArray();
        }

        public static Tag[] RemoveTagCoreFamily(Tag[] tags, TagCore tagCore)
        {
            if (tags == null || tags.Length == 0)
            {
                return tags;
            }

            List<Tag> tagList = new List<Tag>(tags.Length);
            for (int i = 0; i < tags.Length; i++)
            {
                // The test is IsDescendantOf(tagCore), so one call drops the whole family below
                // tagCore, as that method defines it.
                if (tags[i].TagCore.IsDescendantOf(tagCore) == false)
                {
                    tagList.Add(tags[i]);
                }
            }
            if (tagList.Count == tags.Length)
            {
                return tags;
            }
            if (tagList.Count == 0)
            {
                return null;
            }
            return tagList.ToArray();
        }

        public static Tag[] RemoveExactTag(Tag[] tags, Tag tag)
        {
            if (tags == null || tags.Length == 0)
            {
                return tags;
            }
            // Only the first element for which IsExactMatch holds is removed, and a matching
            // one-element array gives null, not an empty array.
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].IsExactMatch(tag))
                {
                    if(tags.Length == 1)
                    {
                        return null;
                    }
                    List<Tag> temp = new List<Tag>(tags);
                    temp.RemoveAt(i);
                    return temp.ToArray();
                }
            }
            return tags;
        }

        /// <summary>
        /// This is different from remove exact tag because it checks for the object reference itself
        /// also, value and relation don't matter
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static Tag[] RemoveLiteralTag(Tag[] tags, Tag tag)
        {
            if (tags == null || tags.Length == 0)
            {
                return tags;
            }
            // Matching uses Array.IndexOf, so only the first equal element goes. Unlike
            // RemoveExactTag, removing the last remaining element yields an empty array, not null.
            int index = Array.IndexOf(tags, tag);
            if (index < 0)
            {
                return tags;
            }
            List<Tag> temp = new List<Tag>(tags);
            temp.RemoveAt(index);
            return temp.ToArray();
        }

        public static Tag[] RemoveTagClass(Tag[] tags, TagClass tagClass)
        {
            if (tags == null || tags.Length == 0)
            {
                return tags;
            }

            List<Tag> tagList = new List<Tag>(tags.Length);
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].TagCore.TagClass != tagClass)
                {
                    tagList.Add(tags[i]);
                }
            }
            if (tagList.Count == tags.Length)
            {
                return tags;
            }
            if (tagList.Count == 0)
            {
                return null;
            }
            return tagList.ToArray();
        }

        public static List<Tag> GetTagListFromTagType(Tag[] tags, TagTypeEnum tagType)
        {
            List<Tag> tagList = new List<Tag>();
            if (tags == null)
            {
                return tagList;
            }
            foreach (Tag tag in tags)
            {
                // TagTypeEnum.Any selects every tag. Otherwise the type comes from the core's
                // class, so all tags of one class share a type. The result is always a list, which
                // is empty for null input.
                if (tagType == TagTypeEnum.Any || tag.TagCore.TagClass.TagType == tagType)
                {
                    tagList.Add(tag);
                }
            }
            return tagList;
        }

        public List<TagClass> GetTagClassListFromTagType(TagTypeEnum tagType)
        {
            List<TagClass> tagClassList = new List<TagClass>();
            foreach (TagClass tagClass in TagClassList)
            {
                // Only the top-level classes in TagClassList are tested; no descendant cores are
                // returned.
                if (tagClass.TagType == tagType || tagType == TagTypeEnum.Any)
                {
                    tagClassList.Add(tagClass);
                }
            }
            return tagClassList;
        }

        public static List<Tag> GetTagListFromTagCoreAncestor(Tag[] tags, TagCore tagCoreAncestor)
        {
            List<Tag> tagList = new List<Tag>();
            if (tags == null)
            {
                return tagList;
            }
            foreach (Tag tag in tags)
            {
                // Array order is kept, and IsDescendantOf decides whether a tag of the ancestor
                // itself counts.
                if (tag.TagCore.IsDescendantOf(tagCoreAncestor))
                {
                    tagList.Add(tag);
                }
            }
            return tagList;
        }

        public static Tag GetTagFromTagClass(Tag[] tags, TagClass targetTagClass)
        {
            if (tags == null || tags.Length == 0)
            {
                return null;
            }
            foreach (Tag tag in tags)
            {
                // Returns the first tag, in array order, whose core belongs to targetTagClass, or
                // null if there is none.
                if (tag.TagCore.TagClass == targetTagClass)
                {
                    return tag;
                }
            }
            return null;
        }

        public static List<Tag> GetTagListFromTagClass(Tag[] tags, TagClass targetTagClass)
        {
            List<Tag> tagList = new List<Tag>();
            if (tags == null || tags.Length == 0)
            {
                return tagList;
            }
            foreach (Tag tag in tags)
            {
                if (tag.TagCore.TagClass == targetTagClass)
                {
                    tagList.Add(tag);
                }
            }
            return tagList;
        }

        /// <summary>
        /// returns the exact Tag associated with the given TagCore if there is one
        ///    does not implicitly fall back to Class or ancestor tags
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="targetTagCore"></param>
        /// <returns></returns>
        public static Tag GetTagFromTagCore(Tag[] tags, TagCore targetTagCore)
        {
            if (tags == null || tags.Length == 0)
            {
                return null;
            }
            // The one-element branch gives the same answer as the loop. Either way, only a tag
            // whose core is the very same object as targetTagCore is returned, never one of a
            // child or of its class.
            if (tags.Length == 1)
            {
                // what if it is the class...
                if (tags[0].TagCore == targetTagCore)
                {
                    return tags[0];
                }
            }
            else
            {
                foreach (Tag tag in tags)
                {
                    if (tag.TagCore == targetTagCore)
                    {
                        return tag;
                    }
                }
            }
            return null;
        }

        public static List<Tag> GetTagListFromTagCore(Tag[] tags, TagCore tagCore)
        {
            List<Tag> tagList = new List<Tag>();
            if (tags == null)
            {
                return tagList;
            }
            foreach (Tag tag in tags)
            {
                if (tag.TagCore == tagCore)
                {
                    tagList.Add(tag);
                }
            }
            return tagList;
        }

        /// <summary>
        /// returns the Tag derived from the TagCore, or one of its children if there is one
        ///    does not give an identical match but a falls back on the closest to exact match
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="targetTagCore"></param>
        /// <returns></returns>
        public static Tag GetTagFromTagCoreFamily(Tag[] tags, TagCore targetTagCore)
        {
            if (tags == null || tags.Length == 0)
            {
                return null;
            }
            // Returns the first tag in array order whose core satisfies
            // IsDescendantOf(targetTagCore); tags later in the array are not compared for
            // closeness.
            if (tags.Length == 1)
            {
                // what if it is the class...
                if (tags[0].TagCore.IsDescendantOf(targetTagCore))
                {
                    return tags[0];
                }
            }
            else
            {
                foreach (Tag tag in tags)
                {
                    if (tag.TagCore.IsDescendantOf(targetTagCore))
                    {
                        return tag;
                    }
                }
            }
            return null; 
        }

        public static List<Tag> GetTagListFromTagCoreFamily(Tag[] tags, TagCore tagCore)
        {
            List<Tag> tagList = new List<Tag>();
            if (tags == null)
            {
                return tagList;
            }
            foreach (Tag tag in tags)
            {
                if (tag.TagCore.IsDescendantOf(tagCore))
                {
                    tagList.Add(tag);
                }
            }
            return tagList;
        }

        /// <summary>
        /// Both exact-match lookups rely on Tag.IsExactMatch. This one stops at the first hit,
        /// while GetExactTagListFromTag collects every hit and always returns a list.
        /// </summary>
        public static Tag GetExactTagFromTag(Tag[] tags, Tag targetTag)
        {
            if (tags == null)
            {
                return null;
            }
            foreach (Tag tag in tags)
            {
                if (tag.IsExactMatch(targetTag))
                {
                    return tag;
                }
            }
            return null;
        }

        public static List<Tag> GetExactTagListFromTag(Tag[] tags, Tag targetTag)
        {
            List<Tag> tagList = new List<Tag>();
            if (tags == null)
            {
                return tagList;
            }
            foreach (Tag tag in tags)
            {
                if (tag.IsExactMatch(targetTag))
                {
                    tagList.Add(tag);
                }
            }
            return tagList;
        }

        public static Tag[] NormalizeTags(Tag[] tags)
        {
            if (tags == null)
            {
                return tags;
            }

            // first, convert all RelationTags with an unknown relation into basic TagCores
            for (int i = 0; i < tags.Length; i++)
            {
                Tag tag = tags[i];
                // A RelationTag whose relation is Unknown is replaced in place by its core. This
                // runs even for one-element arrays, and the input array is modified.
                if (tag is RelationTag && tag.TagRelation == TagRelationEnum.Unknown)
                {
                    tags[i] = tag.TagCore;
                }
            }

            // don't normalize single-element tag arrays
            if (tags.Length < 2)
            {
                return tags;
            }

            // then, deal with compound link tags
            // separate the simple tags from the link-aware ones and then merge them
            Dictionary<TagRelationEnum, List<Tag>> linkTagDictionary = null;
            // Cross-token LinkTags are grouped by relation, keeping their original order within
            // each group. The dictionary is only created when the first such tag appears, so
            // arrays without any skip the merge entirely.
            foreach (Tag tag in tags)
            {
                if (tag is LinkTag && RelationTag.IsCrossTokenLink(tag.TagRelation))
                {
                    if (linkTagDictionary == null)
                    {
                        linkTagDictionary = new Dictionary<TagRelationEnum, List<Tag>>();
                    }
                    List<Tag> tagList = null;
                    if (!linkTagDictionary.TryGetValue(tag.TagRelation, out tagList))
                    {
                        tagList = new List<Tag>();
                        linkTagDictionary[tag.TagRelation] = tagList;
                    }
                    tagList.Add(tag);
                }
            }

            if (linkTagDictionary == null || linkTagDictionary.Count == 0)
            {
                // Without cross-token links, the array is sorted in place with
                // Token.CompareTagsForNormalization and the same array object is returned.
                Array.Sort(tags, Token.CompareTagsForNormalization);
                return tags;
            }

            // prepare and merge the result list
            List<Tag> resultTags = new List<Tag>();
            foreach (Tag tag in tags)
            {
                // Every other tag, plain or link-aware, goes into the result list, which is sorted
                // by itself before the link groups are appended after it.
                if (!(tag is LinkTag && linkTagDictionary.ContainsKey(tag.TagRelation)))
                {
                    resultTags.Add(tag);
                }
            }
            resultTags.Sort(Token.CompareTagsForNormalization);

            // add the link tags
            // they must be added in a correctly sorted order

            // move the keys into a list and then sort that list
            // we need to first sort the keys and sublists because the
            // sorted main list might not group the sublists correctly
            // (i.e. [att2, has] had replaced [has, att2]
            List<KeyValuePair<TagRelationEnum, List<Tag>>> tagListList = new List<KeyValuePair<TagRelationEnum, List<Tag>>>();
            foreach (KeyValuePair<TagRelationEnum, List<Tag>> kv in linkTagDictionary)
            {
                tagListList.Add(kv);
            }
            // Groups are ordered by the numeric value of their TagRelationEnum key, because
            // Dictionary enumeration order is not guaranteed. Example: groups whose relations have
            // the values 5 and 2 come out as the 2 group, then the 5 group, each keeping its tags
            // in their original order.
            tagListList.Sort(delegate(KeyValuePair<TagRelationEnum, List<Tag>> kvp1, KeyValuePair<TagRelationEnum, List<Tag>> kvp2)
            {
                return kvp1.Key < kvp2.Key ? -1 : kvp1.Key > kvp2.Key ? 1 : 0;
            });

            foreach (KeyValuePair<TagRelationEnum, List<Tag>> kvp in tagListList)
            {
                resultTags.AddRange(kvp.Value);
            }

            // The merged result is a new array, although the first step has already changed the
            // input array.
            return resultTags.ToArray();
        }

        /// <summary>
        /// Save all TagClass definitions to the given file
        /// </summary>
        /// <param name="tagPath"></param>
        /// <param name="context"></param>
        public void SaveTagDefinitionsToXML(string tagPath, SerializationContext context)
        {
            // Writes indented UTF-16 XML to the file, and closing the XmlWriter after the root
            // element flushes it.
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.Encoding = Encoding.Unicode;
            XmlWriter xw = XmlWriter.Create(tagPath, xmlSettings);
            SaveTagDefinitionsToXML(xw, context);
            xw.Close();
        }

        public void SaveTagDefinitionsToXML(XmlWriter xw, SerializationContext context)
        {
            xw.WriteStartElement("Tags");

            // sort the tag classes by name
            List<TagClass> tagClassList = new List<TagClass>(this.TagClassList);
            // Sorting a copy by FullName with String.Compare makes the output order independent of
            // TagClassList order, while the list itself stays unchanged.
            tagClassList.Sort(delegate(TagClass tagClass1, TagClass tagClass2)
            {
                return String.Compare(tagClass1.FullName, tagClass2.FullName);
            });

            foreach (TagClass tagClass in tagClassList)
            {
                tagClass.SaveToXML(xw, context);
            }

            xw.WriteEndElement();
        }

        public void SaveTagDefinitionsToBinary(string tagPath, int version, SerializationContext context)
        {
            FileStream fs = File.Create(tagPath);
            // Strings are written length-prefixed in context.StringEncoding, so the loader must be
            // given a context with the same encoding.
            BinaryWriter bw = new BinaryWriter(fs, context.StringEncoding);
            SaveTagDefinitionsToBinary(bw, version, context);
            bw.Close();
            fs.Close();
        }

        /// <summary>
        /// The layout is an Int32 version, an Int32 class count, then each class's own record. A
        /// version of 0 means CurrentFileVersion, while any other value is written as given and
        /// passed on to the classes.
        /// </summary>
        public void SaveTagDefinitionsToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            if (version == 0)
            {
                version = CurrentFileVersion;
            }
            bw.Write(version);

            List<TagClass> tagClassList = new List<TagClass>(this.TagClassList);
            // Uses the same FullName ordering as the XML writer, so both formats list the classes
            // identically.
            tagClassList.Sort(delegate(TagClass tagClass1, TagClass tagClass2)
            {
                return String.Compare(tagClass1.FullName, tagClass2.FullName);
            });

            bw.Write(tagClassList.Count);
            foreach (TagClass tagClass in tagClassList)
            {
                tagClass.SaveToBinary(bw, version, context);
            }
        }

        public void LoadTagDefinitionsFromBinary(string tagPath, SerializationContext context)
        {
            FileStream fs = File.OpenRead(tagPath);
            BinaryReader br = new BinaryReader(fs, context.StringEncoding);
            LoadTagDefinitionsFromBinary(br, context);
            br.Close();
            fs.Close();
        }

        public void LoadTagDefinitionsFromBinary(BinaryReader br, SerializationContext context)
        {
            // The version is taken from the stream, so a block can be read without knowing which
            // version wrote it.
            int version = br.ReadInt32();
            int tagClassCount = br.ReadInt32();
            // A zero count keeps the existing TagClassList, and any other count replaces it.
            // TagDictionary is not cleared here, so entries left from earlier definitions stay
            // alongside the new ones.
            if (tagClassCount > 0)
            {
                TagClassList = new List<TagClass>();
            }
            for (int i = 0; i < tagClassCount; i++)
            {
                TagClass tagClass = new TagClass(this);
                tagClass.LoadFromBinary(br, version, context);
                TagClassList.Add(tagClass);
            }
            // Parent references are expanded only after every class has been read, so each
            // expansion runs against the full set of loaded classes; the shortcuts are refreshed
            // last.
            foreach (TagClass tagClass in TagClassList)
            {
                tagClass.ExpandParentReferences();
            }
            ResetHelperTagCores();
        }

        /// <summary>
        /// Reads past a definitions block without keeping it: the TagClass objects exist only to
        /// consume their records and are never added to TagClassList here.
        /// </summary>
        public void SkipTagDefinitionsFromBinary(BinaryReader br)
        {
            int version = br.ReadInt32();
            int tagClassCount = br.ReadInt32();
            for (int i = 0; i < tagClassCount; i++)
            {
                TagClass tagClass = new TagClass(this);
                tagClass.SkipFromBinary(br, version);
            }
        }

        public void LoadTagDefinitionsFromXML(string tagPath, SerializationContext context)
        {
            // A missing file is ignored silently, leaving the current definitions and shortcuts as
            // they were.
            if (!File.Exists(tagPath))
            {
                return;
            }
            XmlDocument xmlDocument = new XmlDocument();
            // Clearing XmlResolver stops the loader from fetching any external DTDs or entities
            // the file refers to.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(tagPath);
            LoadTagDefinitionsFromXML(xmlDocument, context);
        }

        public void LoadTagDefinitionsFromXML(XmlDocument xmlDocument, SerializationContext context)
        {
            // walk the nodes and reinflate each class
            foreach( XmlElement xe in xmlDocument.SelectNodes(@"Tags//TagClass") )
            {
                // The XPath "Tags//TagClass" picks TagClass elements at any depth below a root
                // Tags element, so nested class elements are visited too. Each one is passed,
                // together with this instance, to the static TagClass.LoadFromXML.
                TagClass.LoadFromXML(xe, this, context);
            }
            ResetHelperTagCores();
        }

        public static bool SaveTagsGroupToXMLAttribute(XmlWriter xw, Tag[] tags, SerializationContext context)
        {
            // The compact attribute form is used only when CombineTags and UseKeysForTags are both
            // set; any other setting returns false, and the caller then writes one element per
            // tag.
            if (context.CombineTags && context.UseKeysForTags)
            {
                // it only makes sense to combine all the tags into an attribute string
                // if the string is short and simple. Check for the presence of the
                // string separators. If they are there, it may not be smart to combine them
                // For combined tags, we have to use keys instead of names, or we
                // will run into escape sequence and character level issues
                bool useAttribute = true; 
                foreach (Tag tag in tags)
                {
                    // Only enabled ValueTags are checked, since disabled tags are never written. A
                    // single value containing '|' or ',' sends the whole group back to elements,
                    // because those characters are the field and entry separators.
                    if (!tag.TagCore.IsDisabled && tag is ValueTag)
                    {
                        // explicitly use '|' in both cases for ValueTags
                        if (tag.Value.Contains("|") || tag.Value.Contains(","))
                        {
                            useAttribute = false;
                            break;
                        }
                    }
                }
                if (useAttribute)
                {
                    // Each entry uses the core's Index as its key, with fields joined by '|' and
                    // entries joined by ','. Example: a plain core with Index 12, a RelationTag
                    // with Index 7 and relation R, and a ValueTag with Index 3 and value x give
                    // "12,7|R,3|x", where R is the enum name. LoadTagFromXMLAttributeComposite
                    // parses one entry.
                    List<string> tagStringList = new List<string>();
                    foreach (Tag tag in tags)
                    {
                        if (!tag.TagCore.IsDisabled)
                        {
                            // The type tests run in this order and stop at the first match; a tag
                            // that matches none of them is left out of the string.
                            if (tag is TagCore)
                            {
                                tagStringList.Add(tag.TagCore.Index.ToString());
                            }
                            else if (tag is RelationTag)
                            {
                                tagStringList.Add(tag.TagCore.Index.ToString() + "|" + tag.TagRelation.ToString());
                            }
                            else if (tag is LinkTag)
                            {
                                tagStringList.Add(tag.TagCore.Index.ToString() + "|" + tag.TagRelation.ToString() + "|" + tag.LinkID.ToString());
                            }
                            else if (tag is MembershipTag)
                            {
                                tagStringList.Add(tag.TagCore.Index.ToString() + "|" + tag.Membership.ToString());
                            }
                            else if (tag is ValueTag)
                            {
                                tagStringList.Add(tag.TagCore.Index.ToString() + "|" + tag.Value);
                            }
                        }
                    }
                    // The attribute is named "Tags", or "Ts" with short names, and returning true
                    // tells the caller that nothing more has to be written.
                    if (context.UseVerboseNames)
                    {
                        xw.WriteAttributeString("Tags", String.Join(",", tagStringList.ToArray()));
                    }
                    else
                    {
                        xw.WriteAttributeString("Ts", String.Join(",", tagStringList.ToArray()));
                    }
                    return true;
                }
            }
            return false;
        }

        public static void SaveTagsGroupToXML(XmlWriter xw, Tag[] tags, SerializationContext context)
        {
            // The single-attribute form is tried first, and individual elements are written only
            // when it declines.
            if (SaveTagsGroupToXMLAttribute(xw, tags, context))
            {
                return;
            }

            // With UseTagsElement the tag elements are wrapped in a Tags or Ts element; without it
            // they go straight into whatever element the caller has open.
            if (context.UseTagsElement)
            {
                if (context.UseVerboseNames)
                {
                    xw.WriteStartElement("Tags");
                }
                else
                {
                    xw.WriteStartElement("Ts");
                }
                SaveTagsToXML(xw, tags, context);
                xw.WriteEndElement();
            }
            else
            {
                SaveTagsToXML(xw, tags, context);
            }
        }

        public static void SaveTagsToXML(XmlWriter xw, Tag[] tags, SerializationContext context)
        {
            foreach (Tag tag in tags)
            {
                SaveTagToXML(xw, tag, context, null);
            }
        }

        public static void SaveTagToXML(XmlWriter xw, Tag tag, SerializationContext context)
        {
            SaveTagToXML(xw, tag, context, null);
        }

        public static void SaveTagToXML(XmlWriter xw, Tag tag, SerializationContext context, string startElementName)
        {
            // Disabled cores are dropped without output, just as the attribute form and the binary
            // writer drop them.
            if (tag.TagCore.IsDisabled)
            {
                return;
            }
            // The verbose and short forms carry the same data under different names: Tag/T, Key/K,
            // Name/N, Value/V, Relation/R and Member/M, with ID in both. The reader accepts either
            // spelling, and startElementName overrides the default element name.
            if (context.UseVerboseNames)
            {
                if (!String.IsNullOrEmpty(startElementName))
                {
                    xw.WriteStartElement(startElementName);
                }
                else
                {
                    xw.WriteStartElement("Tag");
                }
                // Keys are the core's Index, which the reader resolves through KeyDictionary;
                // names are composite names, resolved or created through TagDictionary.
                if (context.UseKeysForTags)
                {
                    xw.WriteAttributeString("Key", tag.TagCore.Index.ToString());
                }
                else
                {
                    xw.WriteAttributeString("Name", tag.TagCore.GetCompositeName());
                }
                // An empty ValueTag value and a RelationTag relation of None are left out, and the
                // reader's defaults of "" and None restore them. A LinkTag always writes both its
                // relation and its ID.
                if (tag is ValueTag)
                {
                    if (!String.IsNullOrEmpty(tag.Value))
                    {
                        xw.WriteAttributeString("Value", tag.Value.ToString());
                    }
                }
                else if (tag is RelationTag)
                {
                    if (tag.TagRelation != TagRelationEnum.None)
                    {
                        xw.WriteAttributeString("Relation", tag.TagRelation.ToString());
                    }
                }
                else if (tag is LinkTag)
                {
                    xw.WriteAttributeString("Relation", tag.TagRelation.ToString());
                    xw.WriteAttributeString("ID", tag.LinkID.ToString());
                }
                else if (tag is MembershipTag)
                {
                    xw.WriteAttributeString("Member", tag.Membership.ToString());
                }
                xw.WriteEndElement();
            }
            else
            {
                if (!String.IsNullOrEmpty(startElementName))
                {
                    xw.WriteStartElement(startElementName);
                }
                else
                {
                    xw.WriteStartElement("T");
                }
                if (context.UseKeysForTags)
                {
                    xw.WriteAttributeString("K", tag.TagCore.Index.ToString());
                }
                else
                {
                    xw.WriteAttributeString("N", tag.TagCore.GetCompositeName());
                }
                if (tag is ValueTag)
                {
                    if (!String.IsNullOrEmpty(tag.Value))
                    {
                        xw.WriteAttributeString("V", tag.Value.ToString());
                    }
                }
                else if (tag is RelationTag)
                {
                    if (tag.TagRelation != TagRelationEnum.None)
                    {
                        xw.WriteAttributeString("R", tag.TagRelation.ToString());
                    }
                }
                else if (tag is LinkTag)
                {
                    xw.WriteAttributeString("R", tag.TagRelation.ToString());
                    xw.WriteAttributeString("ID", tag.LinkID.ToString());
                }
                else if (tag is MembershipTag)
                {
                    xw.WriteAttributeString("M", tag.Membership.ToString());
                }
                xw.WriteEndElement();
            }
        }

        /// <summary>
        /// The reader starts on the element that wraps the tags, and that element's own attributes
        /// are stepped through first. Nodes are then read until the first EndElement, which ends
        /// the list, so each Tag or T element has to be self-closed. Elements with other names are
        /// passed over.
        /// </summary>
        public Tag[] LoadTagsFromXML(XmlTextReader xr, TagTypeEnum tagType, SerializationContext context)
        {
            string value = "";
            TagRelationEnum relation = TagRelationEnum.None;
            float membership = 0.0f;
            int linkID= 0;

            int size = 5; // prepare for more typical case
            List<TagClass> tempClassList = this.TagClassList;
            List<Tag> localTagList = new List<Tag>(size);

            // the count attribute is not currently used
            // but it can be if profiling indicates it would be helpful
            while (xr.MoveToNextAttribute())
            {
                switch (xr.Name)
                {
                    case "Count":
                    case "C":
                        int count = Convert.ToInt32(xr.Value);
                        break;
                }
            }
            while (xr.Read())
            {
                switch (xr.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xr.Name)
                        {
                            case "Tag":
                            case "T":
                                // ノードの属性列挙
                                Tag tag = null;
                                TagCore tagCore = null;
                                // The per-tag values are reset for each element, so values from
                                // the previous tag never carry over into the next one.
                                value = "";
                                relation = TagRelationEnum.None;
                                membership = 0.0f;
                                linkID = 0;
                                while (xr.MoveToNextAttribute())
                                {
                                    switch (xr.Name)
                                    {
                                        case "Key":
                                        case "K":
                                            // A key lookup needs KeyDictionary filled beforehand,
                                            // and an unknown key throws instead of creating a
                                            // core.
                                            tagCore = GetTagCoreByKey(Convert.ToInt32(xr.Value));
                                            if (tagCore == null)
                                            {
                                                throw new Exception("Unknown Tag Key: " + xr.Value);
                                            }
                                            tag = tagCore;
                                            break;
                                        case "Name":
                                        case "N":
                                            if (context != null && context.UseRigorousTagChecks)
                                            {
                                                if (GetTagCore(xr.Value) == null)
                                                {
                                                    Console.WriteLine("Unknown Tag: " + xr.Value);
                                                }
                                            }
                                            // By name, a missing core is created, with tagType as
                                            // the type of any new class, so an unknown name still
                                            // yields a tag; UseRigorousTagChecks only adds a
                                            // console message. tempClassList is the live
                                            // TagClassList, so new classes land there.
                                            tagCore = CreateTagCore(tempClassList, xr.Value, tagType);
                                            tag = tagCore;
                                            break;
                                        case "Value":
                                        case "V":
                                            value = xr.Value;
                                            break;
                                        case "Relation":
                                        case "R":
                                            relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), xr.Value);
                                            break;
                                        case "ID":
                                            linkID = Convert.ToInt32(xr.Value);
                                            break;
                                        case "Member":
                                        case "M":
                                            membership = Convert.ToSingle(xr.Value);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // The kind of tag comes from the class's Supports flags, not from
                                // which attributes were present. A value class without a V
                                // attribute gives a ValueTag holding "", and a class without
                                // SupportsCompound yields its bare core. An element with neither a
                                // key nor a name leaves tagCore null, and this dereference throws.
                                if (tagCore.TagClass.SupportsCompound)
                                {
                                    if (tagCore.TagClass.SupportsValue)
                                    {
                                        tag = new ValueTag(tagCore, value);
                                    }
                                    else if (tagCore.TagClass.SupportsRelation)
                                    {
                                        tag = new RelationTag(tagCore, relation);
                                    }
                                    else if (tagCore.TagClass.SupportsLink)
                                    {
                                        tag = new LinkTag(tagCore, linkID, relation);
                                    }
                                    else if (tagCore.TagClass.SupportsMembership)
                                    {
                                        tag = new MembershipTag(tagCore, membership);
                                    }
                                }
                                localTagList.Add(tag);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag, normally that of the enclosing element, finishes the
                        // list, and reaching the end of input returns whatever was collected.
                        return localTagList.ToArray();
                }
            }
            return localTagList.ToArray();
        }

        /// <summary>
        /// Works like one iteration of LoadTagsFromXML: it reads the attributes of the element the
        /// reader is on and builds a tag by the same rules, without reading any further nodes.
        /// </summary>
        public Tag LoadTagFromXML(XmlTextReader xr, TagTypeEnum tagType, SerializationContext context)
        {
            string value = "";
            TagRelationEnum relation = TagRelationEnum.None;
            float membership = 0.0f;
            Tag tag = null;
            TagCore tagCore = null;
            int linkID = 0;
            while (xr.MoveToNextAttribute())
            {
                switch (xr.Name)
                {
                    case "Key":
                    case "K":
                        tagCore = GetTagCoreByKey(Convert.ToInt32(xr.Value));
                        if (tagCore == null)
                        {
                            throw new Exception("Unknown Tag Key: " + xr.Value);
                        }
                        tag = tagCore;
                        break;
                    case "Name":
                    case "N":
                        if (context != null && context.UseRigorousTagChecks)
                        {
                            if (GetTagCore(xr.Value) == null)
                            {
                                Console.WriteLine("Unknown Tag: " + xr.Value);
                            }
                        }
                        tagCore = CreateTagCore(TagClassList, xr.Value, tagType);
                        tag = tagCore;
                        break;
                    case "Value":
                    case "V":
                        value = xr.Value;
                        break;
                    case "Relation":
                    case "R":
                        relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), xr.Value);
                        break;
                    case "ID":
                        linkID = Convert.ToInt32(xr.Value);
                        break;
                    case "Member":
                    case "M":
                        membership = Convert.ToSingle(xr.Value);
                        break;
                    default:
                        break;
                }
            }
            if (tagCore.TagClass.SupportsCompound)
            {
                if (tagCore.TagClass.SupportsValue)
                {
                    tag = new ValueTag(tagCore, value);
                }
                else if (tagCore.TagClass.SupportsRelation)
                {
                    tag = new RelationTag(tagCore, relation);
                }
                else if (tagCore.TagClass.SupportsLink)
                {
                    tag = new LinkTag(tagCore, linkID, relation);
                }
                else if (tagCore.TagClass.SupportsMembership)
                {
                    tag = new MembershipTag(tagCore, membership);
                }
            }
            return tag;
        }

        public Tag LoadTagFromXMLAttributeComposite(string composite, TagTypeEnum tagType, SerializationContext context)
        {
            // Splits one comma-separated entry of the combined attribute on '|'. "12" alone
            // returns the bare core with key 12, and "7|R" gives a RelationTag with relation R
            // when key 7 belongs to a relation class. A link entry needs three parts: key,
            // relation and ID.
            string[] tokenParts = composite.Split(new char[] { '|' });
            TagCore tagCore = GetTagCoreByKey(Convert.ToInt32(tokenParts[0]));
            if (tagCore == null)
            {
                throw new Exception("Unknown Tag Key: " + tokenParts[0]);
            }
            if (tokenParts.Length == 1)
            {
                return tagCore;
            }

            Tag result = null;
            string value;
            TagRelationEnum relation;
            int linkID;
            float membership;
            // The kind of tag is chosen by the class flags, and when a second part exists but the
            // class supports none of the four kinds, the result is null.
            if (tagCore.TagClass.SupportsValue)
            {
                value = tokenParts[1];
                result = new ValueTag(tagCore, value);
            }
            else if (tagCore.TagClass.SupportsRelation)
            {
                relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), tokenParts[1]);
                result = new RelationTag(tagCore, relation);
            }
            else if (tagCore.TagClass.SupportsLink)
            {
                relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), tokenParts[1]);
                linkID = Convert.ToInt32(tokenParts[2]);
                result = new LinkTag(tagCore, linkID, relation);
            }
            else if (tagCore.TagClass.SupportsMembership)
            {
                membership = Convert.ToSingle(tokenParts[1]);
                result = new MembershipTag(tagCore, membership);
            }
            return result;
        }

        public static void SaveTagsToBinary(BinaryWriter bw, int version, Tag[] tags, SerializationContext context)
        {
            // The layout is an Int16 count of enabled tags, then for each tag an Int16 index or a
            // length-prefixed name, then, from version 7, a TagFlavorEnum byte and its payload. A
            // null, empty or all-disabled array writes only a count of 0, which LoadTagsFromBinary
            // reads back as null.
            if (tags == null || tags.Length == 0)
            {
                bw.Write((Int16)0);
                return;
            }

            int length = 0;
            foreach (Tag tag in tags)
            {
                if (!tag.TagCore.IsDisabled)
                {
                    length++;
                }
            }
            if (length == 0)
            {
                bw.Write((Int16)0);
                return;
            }
            // The count and each index are cast to Int16, so values above 32767 wrap around and do
            // not read back as written.
            bw.Write((Int16)(length));

            foreach (Tag tag in tags)
            {
                if (!tag.TagCore.IsDisabled)
                {
                    if (context.UseKeysForTags)
                    {
                        bw.Write((Int16)tag.TagCore.Index);
                    }
                    else
                    {
                        bw.Write(tag.TagCore.GetCompositeName());
                    }

                    // enumerate and save each type of tag
                    if (version >= 7)
                    {
                        // From version 7 on, a Value is written as a string, a relation as one
                        // byte, LinkID as an Int32 and Membership as a float, and Normal carries
                        // no payload. This mirrors the flavor switch in LoadTagsFromBinary.
                        if (tag is ValueTag)
                        {
                            bw.Write((Byte)TagFlavorEnum.Value);
                            bw.Write(tag.Value);
                        }
                        else if (tag is RelationTag)
                        {
                            bw.Write((Byte)TagFlavorEnum.Relation);
                            bw.Write((byte)tag.TagRelation);
                        }
                        else if (tag is LinkTag)
                        {
                            bw.Write((Byte)TagFlavorEnum.Link);
                            bw.Write((byte)tag.TagRelation);
                            bw.Write(tag.LinkID);
                        }
                        else if (tag is MembershipTag)
                        {
                            bw.Write((Byte)TagFlavorEnum.Membership);
                            bw.Write(tag.Membership);
                        }
                        else
                        {
                            bw.Write((Byte)TagFlavorEnum.Normal);
                        }
                    }
                    else
                    {
                        // Before version 7 no flavor byte is written, so the reader infers the
                        // layout from the tag class's Supports flags. A bare tag core gets an
                        // empty payload of the kind its class supports; a compound tag whose
                        // type differs from what its class supports will desynchronize the stream.
                        if (tag is ValueTag)
                        {
                            bw.Write(tag.Value);
                        }
                        else if (tag is RelationTag)
                        {
                            bw.Write(tag.TagRelation.ToString());
                        }
                        else if (tag is LinkTag)
                        {
                            bw.Write(tag.TagRelation.ToString());
                            bw.Write(tag.LinkID);
                        }
                        else if (tag is MembershipTag)
                        {
                            bw.Write(tag.Membership);
                        }
                        else if (tag.TagCore.TagClass.SupportsValue)
                        {
                            bw.Write("");
                        }
                        else if (tag.TagCore.TagClass.SupportsRelation)
                        {
                            bw.Write(TagRelationEnum.None.ToString());
                        }
                        else if (tag.TagCore.TagClass.SupportsLink)
                        {
                            bw.Write(TagRelationEnum.None.ToString());
                            bw.Write(0);
                        }
                        else if (tag.TagCore.TagClass.SupportsMembership)
                        {
                            bw.Write(0.0f);
                        }
                    }
                }
            }
        }

        public Tag[] LoadTagsFromBinary(BinaryReader br, int version, SerializationContext context)
        {
            // The same version and UseKeysForTags setting must be passed as when the tags were
            // written, because the stream records neither.
            Int16 length = br.ReadInt16();
            TagCore tagCore;
            if (length == 0)
            {
                return null;
            }
            Tag[] localTags = new Tag[length];
            for (int i = 0; i < length; i++)
            {
                if (context.UseKeysForTags)
                {
                    int key = br.ReadInt16();
                    // A key that is not in KeyDictionary leaves tagCore null. From version 7 a
                    // Normal flavor then stores null in the slot, while before version 7 reading
                    // its class flags throws.
                    tagCore = GetTagCoreByKey(key);
                }
                else
                {
                    string name = br.ReadString();
                    tagCore = GetTagCore(name);
                    if (tagCore == null)
                    {
                        if (context.UseRigorousTagChecks)
                        {
                            Console.WriteLine(String.Format("Unknown Tag: {0}", name));
                        }
                        // Unknown names are created on the fly, with the Generic type for any new
                        // class, and flagged IsEditable; the rigorous check only prints a message.
                        tagCore = CreateTagCore(name);
                        tagCore.IsEditable = true;
                    }
                }

                if (version >= 7)
                {
                    // A flavor byte outside the five handled values leaves this slot of the array
                    // null.
                    TagFlavorEnum flavor = (TagFlavorEnum)br.ReadByte();
                    if (flavor == TagFlavorEnum.Normal)
                    {
                        localTags[i] = tagCore;
                    }
                    else if (flavor == TagFlavorEnum.Value)
                    {
                        string str = br.ReadString();
                        localTags[i] = new ValueTag(tagCore, str);
                    }
                    else if (flavor == TagFlavorEnum.Relation)
                    {
                        TagRelationEnum relation = (TagRelationEnum)br.ReadByte();
                        localTags[i] = new RelationTag(tagCore, relation);
                    }
                    else if (flavor == TagFlavorEnum.Link)
                    {
                        TagRelationEnum relation = (TagRelationEnum)br.ReadByte();
                        int linkID = br.ReadInt32();
                        localTags[i] = new LinkTag(tagCore, linkID, relation);
                    }
                    else if (flavor == TagFlavorEnum.Membership)
                    {
                        float membership = br.ReadSingle();
                        localTags[i] = new MembershipTag(tagCore, membership);
                    }
                }
                else
                {
                    // Before version 7 the layout is inferred from the class flags, tested in the
                    // same order the writer used, with the relation read back as its enum name.
                    if (tagCore.TagClass.SupportsValue)
                    {
                        string str = br.ReadString();
                        localTags[i] = new ValueTag(tagCore, str);
                    }
                    else if (tagCore.TagClass.SupportsRelation)
                    {
                        string str = br.ReadString();
                        TagRelationEnum relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), str);
                        localTags[i] = new RelationTag(tagCore, relation);
                    }
                    else if (tagCore.TagClass.SupportsLink)
                    {
                        string str = br.ReadString();
                        TagRelationEnum relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), str);
                        int linkID = br.ReadInt32();
                        localTags[i] = new LinkTag(tagCore, linkID, relation);
                    }
                    else if (tagCore.TagClass.SupportsMembership)
                    {
                        float membership = br.ReadSingle();
                        localTags[i] = new MembershipTag(tagCore, membership);
                    }
                    else
                    {
                        localTags[i] = tagCore;
                    }
                }
            }
            return localTags;
        }

        public void SaveKeysToXML(XmlWriter xw, SerializationContext context)
        {
            // copied and sorted
            List<KeyValuePair<string, TagCore>> templist = new List<KeyValuePair<string, TagCore>>();
            // An alias entry is skipped only when its core has more than one parent; cores with a
            // single parent keep all their names, and those names share one Index in the output.
            foreach (KeyValuePair<string, TagCore> item in this.TagDictionary)
            {
                // don't save extra composite name paths unless they are required to reestablish the Key
                if (item.Value.ParentCount > 1 && item.Key != item.Value.GetCompositeName())
                {
                    continue;
                }
                templist.Add(item);
            }

            // Entries are sorted by Index, with ties broken by name through String.Compare.
            // Example: "B:x" and "A:x", both with Index 3, come out with "A:x" first.
            templist.Sort(delegate(KeyValuePair<string, TagCore> kvp1, KeyValuePair<string, TagCore> kvp2)
            {
                return kvp1.Value.Index < kvp2.Value.Index ? -1 : kvp1.Value.Index > kvp2.Value.Index ? 1 : String.Compare(kvp1.Key, kvp2.Key);
            });

            foreach (KeyValuePair<string, TagCore> kvp in templist)
            {
                // Each entry is an empty Lookup or L element, with Key/K holding the Index and
                // TagCore/T the composite name; LoadKeyFromXML reads one such element.
                if (context.UseVerboseNames)
                {
                    xw.WriteStartElement("Lookup");
                    xw.WriteAttributeString("Key", kvp.Value.Index.ToString());
                    xw.WriteAttributeString("TagCore", kvp.Key);
                }
                else
                {
                    xw.WriteStartElement("L");
                    xw.WriteAttributeString("K", kvp.Value.Index.ToString());
                    xw.WriteAttributeString("T", kvp.Key);
                }
                xw.WriteEndElement();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xr">the input stream</param>
        public void LoadKeyFromXML(XmlReader xr)
        {
            // Names are resolved through TagDictionary, so definitions have to be loaded first. An
            // element missing either attribute, or carrying a negative key or an unknown name, is
            // ignored, and a key already present keeps its first core.
            int key = -1;
            TagCore tagCore = null;
            while (xr.MoveToNextAttribute())
            {
                switch (xr.Name)
                {
                    case "Key":
                    case "K":
                        key = Convert.ToInt32(xr.Value);
                        break;
                    case "TagCore":
                    case "T":
                        tagCore = GetTagCore(xr.Value);
                        break;
                }
            }
            if (key < 0 || tagCore == null)
            {
                return; // bad key
            }
            AddKey(key, tagCore);
        }

        public void SaveKeysToBinary(BinaryWriter bw, int version)
        {
            // Unlike the XML form, every dictionary entry is written, aliases included, as an
            // Int32 Index followed by a length-prefixed name, in dictionary enumeration order.
            bw.Write(TagDictionary.Count);
            foreach (KeyValuePair<string, TagCore> item in this.TagDictionary)
            {
                bw.Write(item.Value.Index);
                bw.Write(item.Key);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="br">the input stream</param>       
        public void LoadKeysFromBinary(BinaryReader br, int version)
        {
            // The leading Int32 count says how many key records follow. Each record is read in
            // full even when it is then ignored, which keeps the stream aligned.
            int size = br.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                LoadKeyFromBinary(br, version);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="br">the input stream</param>
        public void LoadKeyFromBinary(BinaryReader br, int version)
        {
            // A negative key or a name missing from TagDictionary skips the record, but only after
            // all of its fields have been read.
            int key = br.ReadInt32();
            string compositeName = br.ReadString();
            TagCore tagCore = GetTagCore(compositeName);
            if (key < 0 || tagCore == null)
            {
                return; // bad key
            }
            AddKey(key, tagCore);
        }

        public void ClearKeyDictionary()
        {
            KeyDictionary.Clear();
        }

        /// <summary>
        /// Rebuilds the keys from the cores' current Index values. Alias entries map to the same
        /// index and are dropped as duplicates; if two different cores share an index, the one met
        /// first in enumeration wins.
        /// </summary>
        public void ResetKeyDictionary()
        {
            ClearKeyDictionary();
            foreach (KeyValuePair<string, TagCore> kvp in TagDictionary)
            {
                AddKey(kvp.Value.Index, kvp.Value);
            }
        }

        /// <summary>
        /// The first mapping wins, and a repeated key is ignored rather than replacing the core.
        /// </summary>
        public void AddKey(int key, TagCore tagCore)
        {
            if (!KeyDictionary.ContainsKey(key))
            {
                KeyDictionary.Add(key, tagCore);
            }
        }

        public TagCore GetTagCoreByKey(int key)
        {
            TagCore tagCore = null;
            if (KeyDictionary.TryGetValue(key, out tagCore))
            {
                return tagCore;
            }
            return null;
        }

        /// <summary>
        /// Keys and indices are the same numbers, because the key writers emit TagCore.Index.
        /// </summary>
        public TagCore GetTagCoreByIndex(int index)
        {
            return GetTagCoreByKey(index);
        }

        public static string GetInterestingTagSummary(Token token)
        {
            return GetTagSummary(token, true, false);
        }

        public static string GetTagSummary(Token token, bool skipUninterestingTags, bool reportIfEmpty)
        {
            // Null or empty tags give "<no tags>" only when reportIfEmpty is set. If tags exist
            // but every one is skipped as uninteresting, the result is "" either way.
            if (token.Tags == null || token.Tags.Length == 0)
            {
                if (reportIfEmpty)
                {
                    return "<no tags>"; ;
                }
                return "";
            }
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (Tag tag in token.Tags)
            {
                // Each kept tag's GetExtendedName goes on its own line, separated by CRLF, with no
                // trailing line break.
                if (!skipUninterestingTags || tag.TagCore.TagClass.IsInteresting)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append(tag.GetExtendedName());
                }
            }

            return sb.ToString();
        }

        public static List<TagCore> GetSiblingTagCoreList(TagCore tagCore, bool includeSelf)
        {
            List<TagCore> tagCoreList = new List<TagCore>(); ;
            // A class gets no siblings here, so the result is empty. A core with several parents
            // collects the children of all of them, with duplicates removed by Contains; with one
            // parent, the DefaultParent's children are used directly.
            if (tagCore is TagClass)
            {
                return tagCoreList;
            }
            if (tagCore.ParentCount > 1)
            {
                foreach (TagCore parentTagCore in tagCore.ParentList)
                {
                    foreach (TagCore childTagCore in parentTagCore.ChildList)
                    {
                        // includeSelf decides whether tagCore itself stays in the list.
                        if (includeSelf || childTagCore != tagCore)
                        {
                            if (!tagCoreList.Contains(childTagCore))
                            {
                                tagCoreList.Add(childTagCore);
                            }
                        }
                    }
                }
                return tagCoreList;
            }

            foreach (TagCore childTagCore in tagCore.DefaultParent.ChildList)
            {
                if (includeSelf || childTagCore != tagCore)
                {
                    tagCoreList.Add(childTagCore);
                }
            }
            return tagCoreList;
        }

        public void LoadTagFullNames(string isoLanguageName, string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            // this is expensive, do it only once (for loop)
            Dictionary<string, TagCore> guidToCoreLookup = new Dictionary<string, TagCore>();
            // The lookup is keyed by the lowercase hyphenated "D" form of each GUID, so the file's
            // first column has to match that exact text. Alias entries just overwrite a key with
            // the same core.
            foreach (KeyValuePair<string, TagCore> kvp in TagDictionary)
            {
                guidToCoreLookup[kvp.Value.GUID.ToString("D")] = kvp.Value;
            }

            // assumes tab-delimited file with 4 columns
            // GUID TA GA FullName
            StreamReader sr = File.OpenText(path);
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                // Empty lines and lines starting with '#' are skipped. Only column 0 (the GUID)
                // and column 3 (the full name) are used, and a matching line with fewer than four
                // tab-separated fields throws IndexOutOfRangeException.
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                string[] tokens = line.Split(new char[] { '\t' }, StringSplitOptions.None);
                TagCore tagCore;
                if( guidToCoreLookup.TryGetValue(tokens[0], out tagCore) )
                {
                    // A name wrapped in double quotes has only the outer pair removed, so a column
                    // holding "big cat" with its quotes is stored as big cat.
                    if( tokens[3].StartsWith("\"") && tokens[3].EndsWith("\"") )
                    {
                        tagCore.AddFullName(tokens[3].Substring(1,tokens[3].Length-2),isoLanguageName);
                    }
                    else
                    {
                        tagCore.AddFullName(tokens[3],isoLanguageName);
                    }
                }
            }
            sr.Close();
        }

        public void Normalize()
        {
            // Works only on the cores listed by GetTagCoreList, so a core reachable solely through
            // alias names is not touched.
            List<TagCore> tagCoreList = GetTagCoreList();
            foreach (TagCore tagCore in tagCoreList)
            {
                tagCore.BriefName = null;
                tagCore.ShortName = null;
                if (tagCore.ParentCount >= 2)
                {
                    // sort to make computer checksums deterministic
                    // enumeration order depends on parent order
                    tagCore.ParentList.Sort(delegate(TagCore tagCore1, TagCore tagCore2)
                    {
                        return String.Compare(tagCore1.FullName, tagCore2.FullName);
                    });
                }
            }
        }
        /// <summary>
        /// Maps tags that belong to another tag set onto this one by composite name, keeping array
        /// order and length; null or empty input gives null.
        /// </summary>
        public Tag[] ConvertToLocalTags(Tag[] foreignTags)
        {
            if (foreignTags == null || foreignTags.Length == 0)
            {
                return null;
            }
            List<Tag> localTagList = new List<Tag>(foreignTags.Length);
            foreach (Tag foreignTag in foreignTags)
            {
                Tag localTag = ConvertToLocalTag(foreignTag);
                localTagList.Add(localTag);
            }
            return localTagList.ToArray();
        }

        public Tag ConvertToLocalTag(Tag foreignTag)
        {
            // The core is matched by composite name only, so both sets must use the same names.
            // When no match exists, the foreign tag is returned unchanged, still pointing into the
            // other set, and a message is printed.
            TagCore tagCore = GetTagCore(foreignTag.TagCore.GetCompositeName());
            if (tagCore == null)
            {
                Console.WriteLine("Unable to find tag core " + foreignTag.TagCore.GetCompositeName());
                return foreignTag; // punt: return the tag core from the alien dictionary
            }

            // Compound tags are rebuilt around the local core with the same relation, link ID,
            // value or membership, while a plain foreign core maps to the local core itself.
            if (foreignTag is RelationTag)
            {
                return new RelationTag(tagCore, foreignTag.TagRelation);
            }
            else if (foreignTag is LinkTag)
            {
                return new LinkTag(tagCore, foreignTag.LinkID, foreignTag.TagRelation);
            }
            else if (foreignTag is ValueTag)
            {
                return new ValueTag(tagCore, foreignTag.Value);
            }
            else if (foreignTag is MembershipTag)
            {
                return new MembershipTag(tagCore, foreignTag.Membership);
            }
            return tagCore;
        }
    }
}
