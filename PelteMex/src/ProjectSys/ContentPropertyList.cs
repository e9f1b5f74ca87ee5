/*
 * Wraps a string-keyed PropertyList and addresses its entries by the names of the Type enum
 * members, while binary and XML load and save go straight to the wrapped list. Categories are
 * stored as one comma-joined value: GetCategories splits it and SetCategories joins it, and both
 * keep only words that NameValidator accepts for a CommaList. Cloning goes through the constructor
 * that takes a PropertyList, which stores that list's Clone() result.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using DataManager;
using PelteMex.Core;

namespace ProjectSys
{
	#region ContentPropertyList
	/// <summary>
	/// An elementl in a title's content property list
	/// ContentPropertyList is defined as a list of key words and associated values
	/// (type.value)
	/// These are stored as .MPS file comments
	/// </summary>
	public class ContentPropertyList : ICloneable
	{
		/// <summary>
		/// Keys are the member names produced by ToString, so renaming a member changes its stored
		/// key, and values saved under the old name are no longer found through the indexer.
		/// </summary>
		public enum Type
		{
			Target = 0,
			CreatedAt,
			CreatedBy,
			CreatedWith,
			ModifiedAt,
			ModifiedBy,
			ModifiedWith,
			Description,
			DeveloperKey,
			Categories,
			Tags,
			ProjectFileType,
			ProjectOpenAction,
			ProjectOpenActionWhen,
			ProjectOpenPage,
			HelpText,
			ProjectOwner,
			ProjectSku,
			Version,
			FromVersion,
			FromFile,
			NonAccessible,
			ContentType,
			ContentVersion,
			ProductId,
			ProductUrl,
			HasCompletion,
			HasScore,
			HasPerfEvents,
			EmbedSymbols,
			SmallPageThumbnails,
			MAX_PROPERTY,
		};

		private PropertyList _propList;
		public PropertyList PropertyList
		{
			get { return _propList; }
		}

		public ContentPropertyList()
		{
			_propList = new PropertyList();
		}

		public int Count
		{
			get {return _propList.Count;}
		}

		/// <summary>
		/// create a copy of list
		/// </summary>
		public ContentPropertyList(BinaryReader br):base()
		{
			_propList = new PropertyList(br);
		}

		public ContentPropertyList(PropertyList propList)
		{
			// A null propList throws NullReferenceException here.
			_propList = propList.Clone();
		}

		//Test for valid indexes in your code, this indexer is here as convenience
		public string this[Type type]
		{
			get
			{
				string val;
				// A missing key yields an empty string rather than null, so callers cannot tell an
				// absent entry from a stored empty one.
				if (!_propList.TryGetValue(type.ToString(), out val))
					return "";

				return val;
			}
			set { _propList[type.ToString()] = value; }
		}

		#region ... read, write, load, save
		public void Load(BinaryReader reader)
		{
			_propList.Load(reader);
		}

		public void Load(XPathNavigator node)
		{
			_propList.Load(node);
		}

		public void Save(BinaryWriter writer)
		{
			_propList.Save(writer);
		}

		public void Save(XmlWriter outputWriter)
		{
			_propList.Save(outputWriter);
		}
		#endregion

		#region ... public methods
		public string[] GetCategories()
		{
			string categories = this[Type.Categories];
			if (string.IsNullOrEmpty(categories))
				return null;

			// RemoveEmptyEntries drops empty pieces, so "a,,b" becomes "a" and "b"; spaces are not
			// trimmed, so " b" stays as it is.
			string[] words = categories.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			if (words == null || words.Length == 0)
				return null;

			var validWords = new System.Collections.Generic.List<string>();
			foreach (string word in words)
			{
				if (NameValidator.NameIsValid(NameValidator.Type.CommaList, word))
					validWords.Add(word);
			}

			// Returns null, not an empty array, when every word fails validation, so callers must
			// check for null.
			if(validWords.Count <= 0)
				return null;

			return validWords.ToArray();
		}

		public void SetCategories(string[] categories)
		{
			// A null or empty array stores an empty string rather than removing the key.
			if (categories == null || categories.Length == 0)
			{
				this[Type.Categories] = "";
				return;
			}

			// Example: {"a","b"} builds "a,b,", and the TrimEnd below turns it into "a,b". If no
			// category passes validation, an empty string is stored.
			string catsAsOne = "";
			foreach (var category in categories)
			{
				if (NameValidator.NameIsValid(NameValidator.Type.CommaList, category))
					catsAsOne += category + ",";
			}

			catsAsOne = catsAsOne.TrimEnd(new char[] {','});
			this[Type.Categories] = catsAsOne;
		}

		#region ... ICloneable impl
		public ContentPropertyList Clone()
		{
			return new ContentPropertyList(_propList);
		}
		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
		#endregion
	}
	#endregion
}
