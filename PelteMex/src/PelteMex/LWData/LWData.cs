/*
 * Keeps a binary store of per-file tag lists and describes tags as records with parents, children,
 * per-language labels, a source and back-references to tagged objects. TaggedFileManager mirrors
 * every stored TaggedFileObject in a dictionary keyed by filename and registers each of its tags
 * with the inherited tagManager as a FileTag reference to that filename. Each change updates the
 * file, the dictionary and the tag registrations together. TaggedFileObject defines one record's
 * binary layout and its exact byte size, which is used to allocate space before writing. TagRecord
 * reads and writes itself either as a tokenized text block or as XML.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using PelteMex;
using PelteMex.LWData;
using Brevity;
using Common;
using PelteMex.Interfaces;



namespace PelteMex.LWData
{
	public class TaggedFileManager : FileObjectManager
	{
		/// <summary>
		/// Written by WriteManagerSpecificHeader and checked by ReadManagerSpecificHeader, so a
		/// file whose header string differs is rejected when read.
		/// </summary>
		private const string fileId = "FileTags";
		
		/// <summary>
		/// Keyed by filename with the default ordinal, case-sensitive comparer; the capacity of 100
		/// only presizes the table.
		/// </summary>
		private Dictionary<string, TaggedFileObject> files;
		
		public TaggedFileManager() : base()
		{
			files = new Dictionary<string, TaggedFileObject>(100);
		}
		
		protected override bool ReadManagerSpecificHeader()
		{
			string id;
			
			id = br.ReadString();
			if (id != fileId)
				return(false);
				
			return(true);
		}
		
		protected override bool WriteManagerSpecificHeader()
		{
			// Only IOException becomes false; any other exception from the writer propagates to
			// the caller.
			try
			{
				bw.Write(fileId);
			}
			catch (IOException)
			{
				return(false);
			}
			
			return(true);
		}
		
		protected override bool InitObject()
		{
			TaggedFileObject tfo;
			int j;
			
			tfo = new TaggedFileObject();
			
			// The offset is captured before Load moves the stream, so it marks the start of this
			// record; RemoveFile later frees the space at this offset.
			tfo.Location = (int)br.BaseStream.Position;
			
			if (!tfo.Load(br))
				return(false);
				
			// Dictionary.Add throws ArgumentException if two stored records carry the same
			// filename.
			files.Add(tfo.Filename, tfo);
			
			// A null tag array means the file has no tags, so nothing is registered.
			if (tfo.Tags != null)
			{
				for (j = 0; j < tfo.Tags.Length; j++)
					tagManager.Add(tfo.Tags[j], TagRefType.FileTag, tfo.Filename);
			}
			
			return(true);
		}
		
		public bool AddTaggedFile(string filename, string[] tags)
		{
			TaggedFileObject tfo;
			int j;
			
			tfo = new TaggedFileObject(filename, tags);
				
			// Allocate a spot for the file 			
			if (files.ContainsKey(tfo.Filename))
				return(false);
			// The block is sized from GetSize, which must equal the bytes Write emits; a negative
			// location means no space could be allocated.
			tfo.Location = FileAllocate(tfo.GetSize());
			if (tfo.Location < 0)
				return(false);
			
			// Save the new object to the file
			bw.BaseStream.Seek(tfo.Location, SeekOrigin.Begin);
			// On a failed save the block just allocated is released, and the dictionary and
			// tagManager are left untouched.
			if (!tfo.Save(bw))
			{
				FileFree(tfo.Location);
				
				return(false);
			}
			
			// Also add it to our in-memory mirror
			files.Add(tfo.Filename, tfo);
			
			if (tfo.Tags != null)
			{
				for (j = 0; j < tfo.Tags.Length; j++)
					tagManager.Add(tfo.Tags[j], TagRefType.FileTag, tfo.Filename);
			}
			
			return(true);
		}

		public bool ModifyFileTags(string filename, string[] tags)
		{
			TaggedFileObject tfo;
			int j;
			
			if (!files.TryGetValue(filename, out tfo))
				return(false);
				
			// Since we're going to modify the file, invalidate the current tags
			if (tfo.Tags != null)
			{
				for (j = 0; j < tfo.Tags.Length; j++)
					tagManager.Remove(tfo.Tags[j], TagRefType.FileTag, tfo.Filename);
			}
				
			// The caller's array is stored as is, without being copied.
			tfo.Tags = tags;
			
			ModifyObject(tfo);
			
			if (tfo.Tags != null)
			{
				for (j = 0; j < tfo.Tags.Length; j++)
					tagManager.Add(tfo.Tags[j], TagRefType.FileTag, tfo.Filename);
			}
			
			return(true);
		}
		
		/// <summary>
		/// Checks only the record's own tag array, using exact string equality, and does not
		/// consult tagManager.
		/// </summary>
		public bool DoesFileHaveTag(string filename, string tag)
		{
			TaggedFileObject tfo;
			int j;
			
			if (!files.TryGetValue(filename, out tfo))
				return(false);
				
			if (tfo.Tags != null)
			{
				for (j = 0; j < tfo.Tags.Length; j++)
				{
					if (tfo.Tags[j] == tag)
						return(true);
				}
			}
			
			return(false);
		}
		
		/// <summary>
		/// The out parameter hides the files field within this method. It stays null and the method
		/// returns false when the tag is unknown or has no FileTag references.
		/// </summary>
		public bool GetTaggedFiles(string tag, out string[] files)
		{
			object[] o;
			int j;
			
			files = null;
			
			if (!tagManager.GetTaggedOfType(tag, TagRefType.FileTag, out o) || (o == null) || (o.Length == 0))
				return(false);
				
			files = new string[o.Length];
			for (j = 0; j < o.Length; j++)
				files[j] = (string)o[j];
				
			return(true);
		}

		public bool RemoveFile(string filename)
		{
			TaggedFileObject tfo;
			int j;
			
			if (!files.TryGetValue(filename, out tfo))
				return(false);
				
			// Registrations are removed first, then the dictionary entry, and only then is the
			// record's space released.
			if (tfo.Tags != null)
			{
				for (j = 0; j < tfo.Tags.Length; j++)
					tagManager.Remove(tfo.Tags[j], TagRefType.FileTag, tfo.Filename);
			}
	
			files.Remove(filename);
			
			// Free up the space in the file
			FileFree(tfo.Location);
			
			return (true);
		}
	}

	/// <summary>
	/// Binary layout: an Int16 version, then the filename, then the tag array.
	/// </summary>
	public class TaggedFileObject : FileObject
	{
		/// <summary>
		/// Load rejects any record whose version differs from this value.
		/// </summary>
		private const short CurrentVersionNumber = 1;
		
		private string filename;
		private string[] tags;

		public string Filename
		{
			set { filename = value; }
			get { return (filename); }
		}
		
		public string[] Tags
		{
			set { tags = value; }
			get { return (tags); }
		}
		
		public TaggedFileObject() {}
		
		public TaggedFileObject(string fname, string[] taglist)
		{
			filename = fname;
			tags = taglist;
		}
		
		public override bool Load(BinaryReader br)
		{
			short version;
			
			version = br.ReadInt16();
			// On a mismatch the version bytes have already been consumed and the rest of the
			// record is left unread.
			if (version != CurrentVersionNumber)
				return (false);
				
			filename = br.ReadString();
			if (!ReadStringArray(br, out tags))
				return(false);
				
			return(true);
		}
		
		public override bool Write(BinaryWriter bw)
		{
			bw.Write(CurrentVersionNumber);
			bw.Write(filename);
			if (!WriteStringArray(bw, tags))
				return(false);
				
			return(true);
		}
		
		/// <summary>
		/// AddTaggedFile allocates exactly this many bytes, so any change to Write must be
		/// reflected here: 2 bytes for the version plus the sizes of the filename and the tag
		/// array.
		/// </summary>
		public override int GetSize()
		{
			// Version number, plus filename
			int size = sizeof(Int16) + FileObject.GetStringSize(filename);
			
			// Plus tags
			size += GetStringArraySize(tags);
			
			return(size);
		}
	}


	// This object is the element of the list for each tag name
	public class TagReference
	{
		private TagRefType tagType;
		private object tagObject;
		
		public TagRefType TagType
		{
			get { return(tagType); }
			set { tagType = value; }
		}
		
		public object TagObject
		{
			get { return(tagObject); }
			set { tagObject = value; }
		}
		
		public TagReference(TagRefType typ, object tobj)
		{
			tagType = typ;
			tagObject = tobj;
		}
	}
		
	/// <summary>
	/// A node in the tag hierarchy. Parent and child ids are kept in lists that never hold
	/// duplicates when added through AddParent and AddChild.
	/// </summary>
	public class TagRecord : IExportable
	{
		private string _id;
		private List<string> _parentTags;
		private List<string> _childTags;
		private List<TagReference> _references;
		private List<LabelInLanguage> _languageLabels;
		private TagSourceEnum _tagSource;

		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}
		
		public List<string> Parents { get { return _parentTags; } }
		
		public List<string> Children { get { return _childTags; } }
		
		public List<TagReference> References { get { return _references; } }
		
		public List<LabelInLanguage> Labels { get { return _languageLabels; } }

		public bool HasChildren
		{
			get
			{
				if ((_childTags != null) && (_childTags.Count > 0))
					return (true);
				
				return (false);
			}
		}
		

		/// <summary>
		/// Gets a child tag given a name.
		/// </summary>
		public string GetChildNamed(string name, TagManager tagManager)
		{
			// Compares each child's label in the current language without regard to case, skips
			// ids the manager has no record for, and returns the first matching child's Id or
			// null.
			foreach (string child in _childTags)
			{
				TagRecord tag = tagManager.GetTagRecord(child);
				if (tag != null)
				{
					if (tag.LabelForLanguage(LWDataManager.CurrentLanguageID).Equals(name, StringComparison.OrdinalIgnoreCase))
						return tag.Id;
				}
			}
			return null;
		}

		public TagSourceEnum TagSource
		{
			get { return _tagSource; }
			set { _tagSource = value; }
		}
	
		/// <summary>
		/// Any source other than UserGenerated makes the tag read-only; only Core counts as core.
		/// </summary>
		public bool ReadOnly
		{
			get { return _tagSource != TagSourceEnum.UserGenerated; }
		}

		public bool IsCore
		{
			get { return _tagSource == TagSourceEnum.Core; }
		}

		/// <summary>
		/// The given lists are stored by reference, so later changes the caller makes to them
		/// affect this record. Null lists become empty ones, and the source defaults to
		/// UserGenerated.
		/// </summary>
		public TagRecord(string id, List<string> parents, List<string> children)
		{
			_id = id;
			
			if (parents == null)
				_parentTags = new List<string>();
			else
				_parentTags = parents;
				
			if (children == null)
				_childTags = new List<string>();
			else
				_childTags = children;
				
			_references = new List<TagReference>();
			
			_languageLabels = new List<LabelInLanguage>();
			
			_tagSource = TagSourceEnum.UserGenerated;
		}
		
		public bool HasParent(string tagId)
		{
			return  _parentTags.Contains(tagId);
		}
		
		public bool HasChild(string tagId)
		{
			return  _childTags.Contains(tagId);
		}
		
		public void AddParent(string tagId)
		{
			if (!this.HasParent(tagId))
			_parentTags.Add(tagId);
		}
		
		public void RemoveParent(string tagId)
		{
			_parentTags.Remove(tagId);
		}
		
		public void AddChild(string tagId)
		{
			if (!this.HasChild(tagId))
				_childTags.Add(tagId);
		}
		
		public void RemoveChild(string tagId)
		{
			_childTags.Remove(tagId);
		}

		/// <summary>
		/// Falls back from the requested language to AmericanEnglish and then to the Id. For
		/// example, with no labels a French request recurses once and returns the Id, and the
		/// recursion cannot go deeper because the AmericanEnglish branch ends it.
		/// </summary>
		public string LabelForLanguage(Brevity.LanguageID langId)
		{
			foreach (LabelInLanguage l in _languageLabels)
			{
				if (l.LangId == langId)
					return l.Label;
			}
			if (langId != LanguageID.AmericanEnglish)
				return LabelForLanguage(LanguageID.AmericanEnglish);
			else
				return this.Id;
		}
		
		/// <summary>
		/// Overwrites an existing label for the language in place, otherwise appends one, so this
		/// method keeps at most one label per language.
		/// </summary>
		public void SetLabelForLanguage(Brevity.LanguageID lang, string label)
		{
			foreach (LabelInLanguage l in _languageLabels)
			{
				if (l.LangId == lang)
				{
					l.Label = label;
					return;
				}
			}
			_languageLabels.Add(new LabelInLanguage(lang, label));
		}

		/// <summary>
		/// Reads sections shaped as a name atom, its items and a period, until a lone period ends
		/// the record. The id is not read here; Save writes it before the sections.
		/// </summary>
		internal bool Load(Tokenizer tokenizer, TagManager mgr)
		{
			TokenType current = tokenizer.GetToken();
			while (current != TokenType.Period)
			{
				if (current != TokenType.Atom)
					return false;
				
				switch (tokenizer.Token)
				{
					case "Parents":
						current = tokenizer.GetToken();
						while (current != TokenType.Period)
						{
							if (current != TokenType.String)
								return false;
								
							string tid = tokenizer.Token;
							this.AddParent(tid);
							// A parent not yet known is created first, and this id is added as its
							// child, so the link exists in both directions even though Save writes
							// no children.
							if (!mgr.HasTagRecord(tid))
								mgr.AddTagRecord(tid);

							TagRecord parentRecord = mgr.GetTagRecord(tid);
							if (parentRecord != null)
								parentRecord.AddChild(this._id);
							
							current = tokenizer.GetToken();
							if (current == TokenType.Comma)
								current = tokenizer.GetToken();
						}
						break;
						
					case "Labels":
						current = tokenizer.GetToken();
						while (current != TokenType.Period)
						{
							Brevity.LanguageID lang;
							
							// Short-circuit order matters: the colon and the label string are
							// consumed only after the language atom has been accepted. Each entry
							// is Language:String, and the commas are optional.
							if ((current != TokenType.Atom) || ((lang = LanguageFromString(tokenizer.Token)) == LanguageID.UnknownLanguage)
								|| (tokenizer.GetToken() != TokenType.Colon) || (tokenizer.GetToken() != TokenType.String))
							{
								return false;
							}
							
							this.SetLabelForLanguage(lang, tokenizer.Token);
							current = tokenizer.GetToken();
							if (current == TokenType.Comma)
								current = tokenizer.GetToken();
						}
						break;
						
					case "Source":
						current = tokenizer.GetToken();
						if (string.CompareOrdinal(tokenizer.Token, "UserGenerated") == 0)
							_tagSource = TagSourceEnum.UserGenerated;
						else
						{
							if (string.CompareOrdinal(tokenizer.Token, "Core") == 0)
								_tagSource = TagSourceEnum.Core;
							else
								_tagSource = (TagSourceEnum) Enum.Parse(typeof(TagSourceEnum), tokenizer.Token);
						}
						// Consumes the period that ends the Source section.
						current = tokenizer.GetToken();
						
					break;
				}
				// Reads the token that follows the section just parsed. An unrecognised atom is
				// skipped on its own, and parsing continues only if the next token is an atom or a
				// period.
				current = tokenizer.GetToken();
			}
			
			return true;
		}
		
		/// <summary>
		/// Writes the id, then the Parents and Labels sections only when they are not empty, then
		/// Source, and a closing period. Children are omitted because Load rebuilds them from each
		/// record's parents.
		/// </summary>
		internal bool Save(Tokenizer tokenizer)
		{
			tokenizer.WriteAsString(_id);
			tokenizer.NewLine();
			
			if (_parentTags.Count > 0)
			{
				tokenizer.Write("  Parents  ");
				bool first = true;
				foreach (string p in _parentTags)
				{
					if (!first)
						tokenizer.Write(", ");
					else first = false;
					tokenizer.WriteAsString(p);
				}
				tokenizer.Write(".");
				tokenizer.NewLine();
			}
			
			if (_languageLabels.Count > 0)
			{
				tokenizer.Write("  Labels   ");
				bool first = true;
				foreach (LabelInLanguage l in _languageLabels)
				{
					if (!first)
						tokenizer.Write(", ");
					else first = false;
					tokenizer.Write(StringFromLanguage(l.LangId));
					tokenizer.Write(":");
					tokenizer.WriteAsString(l.Label);
				}
				tokenizer.Write(".");
				tokenizer.NewLine();
			}

			tokenizer.Write("  Source   ");
			tokenizer.Write(_tagSource.ToString());
			tokenizer.Write(".");
			tokenizer.NewLine();
							
			tokenizer.Write(".");
			tokenizer.NewLine();
			tokenizer.NewLine();
			
			return true;
		}
		
		private Brevity.LanguageID LanguageFromString(string str)
		{
			// Enum.IsDefined checks names case-sensitively, so an unknown spelling maps to
			// UnknownLanguage, which Load treats as an error.
			if (!Enum.IsDefined(typeof(LanguageID), str))
				return LanguageID.UnknownLanguage;
			return (Brevity.LanguageID)Enum.Parse(typeof(LanguageID), str);
		}
		
		private string StringFromLanguage(Brevity.LanguageID languageId)
		{
			return Enum.GetName(typeof(LanguageID), languageId);
		}

		public bool HasTag(TagRefType ttype, object tobj)
		{
			foreach (TagReference tr in this.References)
			{
				// TagObject is compared with object ==, so two strings match only when they are
				// the same instance.
				if ((tr.TagType == ttype) && (tr.TagObject == tobj))
					return (true);
			}
			
			return(false);
		}
		
		/// <summary>
		/// Counts matches first to size the array, then fills it. When nothing matches it returns
		/// false and leaves the caller's array unchanged.
		/// </summary>
		public bool GetTaggedOfType(TagRefType ttype, ref object[] tagged)
		{
			int cnt, i;
			
			cnt = 0;
			foreach (TagReference tr in References)
			{
				if (tr.TagType == ttype)
					cnt++;
			}
			
			if (cnt == 0)
				return(false);
				
			tagged = new object[cnt];
			
			i = 0;
			foreach (TagReference tr in References)
			{
				if (tr.TagType == ttype)
					tagged[i++] = tr.TagObject;
			}
			
			return(true);
		}
		
		/// <summary>
		/// Always returns true, giving an empty array when there are no references.
		/// </summary>
		public bool GetTagged(ref TagReference[] tagged)
		{
			int i;
			
			tagged = new TagReference[this.References.Count];
			
			i = 0;
			foreach (TagReference tr in this.References)
				tagged[i++] = tr;

			return(true);
		}
		
		public bool HasReferenceType(TagRefType ttype)
		{
			if ((References == null) || (References.Count == 0))
				return (false);
				
			foreach (TagReference tr in References)
			{
				if (tr.TagType == ttype)
					return(true);
			}
			
			return(false);
		}

    /// <summary>
    /// Reads the id attribute, then any labels, parents and children elements, and ignores other
    /// elements. Unlike the tokenized Load, it does not update other records, and it reads no
    /// source.
    /// </summary>
    public void Load(IXPathNavigable TagRecordNode)
    {
      XPathNavigator nav = TagRecordNode.CreateNavigator();

      _id = nav.GetAttribute("id", string.Empty);

      XPathNodeIterator trn, lcn, chn;
      trn = nav.SelectChildren(XPathNodeType.Element);

      while (trn.MoveNext())
      {
        if (string.Equals(trn.Current.Name, "labels", StringComparison.Ordinal))
        {
          int numLabels = Convert.ToInt32(trn.Current.GetAttribute("length", string.Empty));
          lcn = trn.Current.SelectChildren(XPathNodeType.Element);

          while (lcn.MoveNext())
          {
            // The element name must be a LanguageID name, otherwise Enum.Parse throws.
            SetLabelForLanguage((LanguageID)Enum.Parse(typeof (LanguageID), lcn.Current.Name), lcn.Current.Value);
          }
        }
        else if (string.Equals(trn.Current.Name, "parents", StringComparison.Ordinal))
        {
          int numParents = Convert.ToInt32(trn.Current.GetAttribute("length", string.Empty));
          chn = trn.Current.SelectChildren(XPathNodeType.Element);
					
          while (chn.MoveNext())
          {
            AddParent(chn.Current.Value);
          }
        }
        else if (string.Equals(trn.Current.Name, "children", StringComparison.Ordinal))
        {
          int numChildren = Convert.ToInt32(trn.Current.GetAttribute("length", string.Empty));
          chn = trn.Current.SelectChildren(XPathNodeType.Element);
          while (chn.MoveNext())
          {
            AddChild(chn.Current.Value);
          }
        }
      }
    }
		
		/// <summary>
		/// Writes a tagRecord element and omits empty lists. Label elements are named by
		/// LangId.ToString(), matching what Load parses. The source is not written.
		/// </summary>
		public void Save(XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("tagRecord");
      xmlWriter.WriteAttributeString("id", _id);

      if (Parents.Count > 0)
      {
        xmlWriter.WriteStartElement("parents");
        xmlWriter.WriteAttributeString("length", Parents.Count.ToString());
        for (int i = 0; i < Parents.Count; ++i)
        {
          xmlWriter.WriteElementString("parent", Parents[i].ToString());
        }
        xmlWriter.WriteEndElement();
      }

      if (Children.Count > 0)
      {
        xmlWriter.WriteStartElement("children");
        xmlWriter.WriteAttributeString("length", Children.Count.ToString());
        for (int i = 0; i < Children.Count; ++i)
        {
          xmlWriter.WriteElementString("child", Children[i].ToString());
        }
        xmlWriter.WriteEndElement();
      }

      if (Labels.Count > 0)
      {
        xmlWriter.WriteStartElement("labels");
        xmlWriter.WriteAttributeString("length", Labels.Count.ToString());
        for (int i = 0; i < Labels.Count; ++i)
        {
          xmlWriter.WriteElementString(Labels[i].LangId.ToString(), Labels[i].Label);
        }
        xmlWriter.WriteEndElement();
      }

      xmlWriter.WriteEndElement();
    }
  }

}
