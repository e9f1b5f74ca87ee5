using System;
using System.Collections.Generic;

namespace PelteMex.LWData
{
	/// <summary>
	/// The tag records by id, each with the objects tagged with it.
	/// </summary>
	public class TagManager
	{
		private readonly Dictionary<string, TagRecord> _tags = new Dictionary<string, TagRecord>(StringComparer.OrdinalIgnoreCase);

		public bool HasTagRecord(string tagId)
		{
			return tagId != null && _tags.ContainsKey(tagId);
		}

		public TagRecord GetTagRecord(string tagId)
		{
			TagRecord tag;
			return tagId != null && _tags.TryGetValue(tagId, out tag) ? tag : null;
		}

		/// <summary>
		/// Returns the record already held under the id, or a new one.
		/// </summary>
		public TagRecord AddTagRecord(string tagId)
		{
			TagRecord tag = GetTagRecord(tagId);
			if (tag == null)
			{
				tag = new TagRecord(tagId, null, null);
				_tags.Add(tagId, tag);
			}
			return tag;
		}

		/// <summary>
		/// Tags the object, making the tag when it is new; an object is tagged once per type.
		/// </summary>
		public void Add(string tagId, TagRefType tagType, object tagged)
		{
			TagRecord tag = AddTagRecord(tagId);
			if (!tag.HasTag(tagType, tagged))
				tag.References.Add(new TagReference(tagType, tagged));
		}

		public void Remove(string tagId, TagRefType tagType, object tagged)
		{
			TagRecord tag = GetTagRecord(tagId);
			if (tag != null)
				tag.References.RemoveAll(tr => tr.TagType == tagType && tr.TagObject == tagged);
		}

		/// <summary>
		/// False when the tag is unknown or tags nothing of the type.
		/// </summary>
		public bool GetTaggedOfType(string tagId, TagRefType tagType, out object[] tagged)
		{
			tagged = null;
			TagRecord tag = GetTagRecord(tagId);
			return tag != null && tag.GetTaggedOfType(tagType, ref tagged);
		}
	}
}
