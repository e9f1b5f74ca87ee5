/*
 * Holds a token's identity, safety label, bit flags, tag array and owning model, and answers
 * questions about them. The boolean properties each read or change one bit of Flags, while Type is
 * worked out from the runtime subclass. The label helpers follow link tags to the linked senses
 * and merge their labels. CompareTagsForNormalization supplies a fixed sort order for tags.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;

namespace Brevity
{
	public partial class Token
	{
		public const int CurrentFileVersion = 15;
		public const int RubiconFileVersion = 17;
		public const int LCLFileVersion = 15;
		public const int SnapFileVersion = 15;

		/// <summary>
		/// Backing store for SafetyLabel; it is written only through the property setter, so it
		/// holds the result of the interning call.
		/// </summary>
		string _safetyLabel;

		public int ID { get; set; }

		public string SafetyLabel
		{
			set
			{
				// Every assignment goes through BrevityStringInterning.Intern, so the field keeps
				// whatever that call returns rather than the raw value.
				_safetyLabel = BrevityStringInterning.Intern( value );
			}
			get
			{
				return _safetyLabel;
			}
		}

		public TokenFlagsEnum Flags { get; set; }

		public Tag[] Tags { get; set; }

		public LanguageModel ParentModel { get; set; }

		/// <summary>
		/// The type checks run in the order written and the first one that matches wins. Any other
		/// subclass, or a plain Token, reports Unknown.
		/// </summary>
		public TokenTypeEnum Type
		{
			get
			{
				if( this is Symbol )
					return TokenTypeEnum.Symbol;
				if( this is Sense )
					return TokenTypeEnum.Sense;
				if( this is Parteme )
					return TokenTypeEnum.Parteme;
				if( this is Lexeme )
					return TokenTypeEnum.Lexeme;
				if( this is Audio )
					return TokenTypeEnum.Audio;
				if( this is Video )
					return TokenTypeEnum.Video;
				
				return TokenTypeEnum.Unknown;
			}
		}

		public string Identifier
		{
			get
			{
				return ID.ToString();
			}
		}

		public string Descriptor
		{
			get
			{
				return string.Format( "{0} ({1})", ID, SafetyLabel );
			}
		}

		/// <summary>
		/// Keeps the upper 24 bits and clears the low 8. For example, flags 0x00000103 give
		/// 0x00000100. The save methods write only this value, so the low 8 bits are never
		/// persisted.
		/// </summary>
		public uint ImmutableFlags
		{
			get
			{
				return ( (uint)Flags & 0xFFFFFF00 );
			}
		}

		/// <summary>
		/// This and the other read/write flag properties below share one pattern. The getter is
		/// true if the flag's bits overlap Flags, and the setter ORs the bits in or masks them out
		/// without touching any other bit.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.Active ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.Active;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.Active;
				}
			}
		}

		public bool IsDisabled
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.Disabled ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.Disabled;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.Disabled;
				}
			}
		}

		/// <summary>Whether the token is outdated in the context of a patch</summary>
		public bool IsOutdated
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.Outdated ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.Outdated;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.Outdated;
				}
			}
		}

		/// <summary>Disposable flag for external purposes</summary>
		public bool IsMarked
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.Marked ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.Marked;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.Marked;
				}
			}
		}

		public bool IsFlagged
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.Flagged ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.Flagged;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.Flagged;
				}
			}
		}

		public bool IsViable
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.Viable ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.Viable;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.Viable;
				}
			}
		}

		/// <summary>Locked tokens can't be added to or changed (N.B. if you have a lexeme/parteme reference to a
		/// sense, the lexeme/parteme is unlocked)</summary>
		public bool IsLocked
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.IsLocked ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.IsLocked;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.IsLocked;
				}
			}
		}

		public bool HasSoloSearchCapital
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.HasSearchCapital ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.HasSearchCapital;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.HasSearchCapital;
				}
			}
		}

		public bool HasCapital
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.HasCapital ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.HasCapital;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.HasCapital;
				}
			}
		}

		public bool IsNormalized
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.IsNormalized ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.IsNormalized;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.IsNormalized;
				}
			}
		}

		/// <summary>Editable tokens are available to the RubiconEditor's manipulation of its Tags</summary>
		public bool IsEditable
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.IsEditable ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.IsEditable;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.IsEditable;
				}
			}
		}

		public bool IsCanonical
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.IsCanonical ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.IsCanonical;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.IsCanonical;
				}
			}
		}

		/// <summary>
		/// Uses == rather than != 0, so it is true only when every bit of the IsHeteronym value is
		/// set. There is no setter; use SetFlag to change it.
		/// </summary>
		public bool IsHeteronym
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.IsHeteronym ) == TokenFlagsEnum.IsHeteronym );
			}
		}

		/// <summary>Placeholder flag for parteme searching and word order navigation placeholder</summary>
		public bool IsPlaceholder
		{
			get
			{
				return ( ( Flags & TokenFlagsEnum.Placeholder ) != 0 );
			}
			set
			{
				if( value )
				{
					Flags |= TokenFlagsEnum.Placeholder;
				}
				else
				{
					Flags &= ~TokenFlagsEnum.Placeholder;
				}
			}
		}

		/// <summary>Tokens need to be visible to the search engine</summary>
		public bool IsSearchable
		{
			// Like IsHeteronym, this needs all bits of Searchable and is read-only. The
			// parameterless constructor is the only place here that sets the flag.
			get
			{
				return ( ( Flags & TokenFlagsEnum.Searchable ) == TokenFlagsEnum.Searchable );
			}
		}

		/// <summary>
		/// A null array and an empty array both count as having no tags.
		/// </summary>
		public bool HasTags
		{
			get
			{
				if( Tags == null || Tags.Length == 0 )
					return false;

				return true;
			}
		}

		public int TagCount
		{
			get
			{
				if( Tags != null )
					return Tags.Length;

				return 0;
			}
		}

		/// <summary>
		/// Starts with Searchable as the only flag. Loaders then OR in the saved flags, so this
		/// default survives loading.
		/// </summary>
		public Token()
		{
			// Serialize needs a default
			Flags = TokenFlagsEnum.Searchable;
		}

		/// <summary>
		/// Does not set Flags, so a token built this way starts with all flags clear, including
		/// Searchable.
		/// </summary>
		public Token( LanguageModel model )
		{
			ParentModel = model;
		}

		/// <summary>
		/// True if any bit of the given mask is set, not only when all of them are.
		/// </summary>
		public bool GetFlag( TokenFlagsEnum tokenFlag )
		{
			return ( ( Flags & tokenFlag ) != 0 );
		}

		public void SetFlag( TokenFlagsEnum tokenFlag, bool setFlag )
		{
			if( setFlag )
			{
				Flags |= tokenFlag;
			}
			else
			{
				Flags &= ~tokenFlag;
			}
		}

		/// <summary>
		/// Replaces Tags with the array returned by TagBoss.NormalizeTags rather than changing the
		/// current array in place.
		/// </summary>
		public virtual void Normalize()
		{
			Tags = TagBoss.NormalizeTags( Tags );
		}

		/// <summary>
		/// Finds the sense relation that suits this token's Type and follows those links. It
		/// returns false when there are no linked senses, and also as soon as any sense has no
		/// amalgamated labels for the language.
		/// </summary>
		public virtual bool HasAllAmalgamatedSenseLabels( Language language )
		{
			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( Type, TokenTypeEnum.Sense );
			List<Token> senseList = GetLinkedTokenList( tagRelation );
			if( senseList.Count == 0 )
				return false;

			foreach( Sense sense in senseList )
			{
				if( sense.GetAmalgamatedLabelList( null, language ).Count == 0 )
					return false;
			}

			return true;
		}

		/// <summary>
		/// The counterpart of HasAllAmalgamatedSenseLabels. It returns true at the first linked
		/// sense that has labels, and false when there are no senses or none of them has labels.
		/// </summary>
		public virtual bool HasSomeAmalgamatedSenseLabels( Language language )
		{
			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( Type, TokenTypeEnum.Sense );
			List<Token> senseList = GetLinkedTokenList( tagRelation );
			if( senseList.Count == 0 )
				return false;

			foreach( Sense sense in senseList )
			{
				if( sense.GetAmalgamatedLabelList( null, language ).Count > 0 )
					return true;
			}

			return false;
		}

		public virtual List<string> GetAmalgamatedLabelList( Language language )
		{
			return GetAmalgamatedLabelList( SenseLabelSortEnum.UseSenseOrder, language );
		}

		public virtual List<string> GetAmalgamatedLabelList( SenseLabelSortEnum senseLabelSortType, Language language )
		{
			var labelList = new List<string>();

			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( Type, TokenTypeEnum.Sense );
			List<Token> senseList = GetLinkedTokenList( tagRelation );

			foreach( Sense sense in senseList )
			{
				List<string> tempLabelList = sense.GetSimpleLabelList( language );
				foreach( string tempLabel in tempLabelList )
				{
					if( !labelList.Contains( tempLabel ) )
					{
						labelList.Add( tempLabel );
					}
				}
			}

			if( senseLabelSortType == SenseLabelSortEnum.UseAlphabetic )
			{
				labelList.Sort( delegate ( string s1, string s2 )
				{
					return string.CompareOrdinal( s1, s2 );
				} );
			}

			return labelList;
		}
		
		/// <summary>
		/// Orders tags by TagCore.Index first, then by TagRelation. The same instance compares as
		/// equal at once.
		/// </summary>
		public static int CompareTagsForNormalization( Tag tag1, Tag tag2 )
		{
			if( tag1 == tag2 )
				return 0;

			if( tag1.TagCore.Index < tag2.TagCore.Index )
				return -1;

			if( tag1.TagCore.Index > tag2.TagCore.Index )
				return 1;

			if( tag1.TagRelation < tag2.TagRelation )
				return -1;

			if( tag1.TagRelation > tag2.TagRelation )
				return 1;

			// The culture-aware value comparison is used only when both values are non-empty. If
			// either value is empty, the order falls through to LinkID and then to the extended
			// name.
			if( !string.IsNullOrEmpty( tag1.Value ) && !string.IsNullOrEmpty( tag2.Value ) )
			{
				return string.Compare( tag1.Value, tag2.Value );
			}

			if( tag1.LinkID < tag2.LinkID )
				return -1;

			if( tag1.LinkID > tag2.LinkID )
				return 1;

			return string.Compare( tag1.GetExtendedName(), tag2.GetExtendedName() );
		}
	}
}
