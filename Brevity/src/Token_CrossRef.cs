/*
 * Handles a token's tags: copying them from another token, and adding, removing and querying them
 * through TagBoss helpers that return the array to store back in Tags. Link tags record another
 * token's ID and a relation. The link methods create them, often in pairs, and
 * GetLinkedTokenFromLinkTag turns them back into tokens through ParentModel. Labels for each
 * language live in one value tag whose labels are joined with "@@@". The Save/Load pairs write and
 * read ID, label and ImmutableFlags in matching order. Methods that reach ParentModel expect it to
 * be set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices;
using System.IO;
namespace Brevity
{
	public partial class Token
	{
		/// <summary>
		/// Copies the label, the whole flag word and the tags, but not ID or ParentModel.
		/// </summary>
		public void CopyFromToken( Token sourceToken )
		{
			SafetyLabel = sourceToken.SafetyLabel;
			Flags = sourceToken.Flags;
			CopyTagsFromToken( sourceToken );
		}

		/// <summary>
		/// A source with no tags leaves this token with a null array rather than an empty one.
		/// </summary>
		public void CopyTagsFromToken( Token sourceToken )
		{
			if( sourceToken.TagCount == 0 )
			{
				Tags = null;
				return;
			}

			// The copy fills every slot first. The loop then replaces value, membership, relation
			// and link tags with new instances built from the same core and data. A tag of any
			// other type stays the same instance as in the source.
			Tags = new Tag[sourceToken.Tags.Length];
			Array.Copy( sourceToken.Tags, Tags, sourceToken.Tags.Length );

			for( int i = 0; i < sourceToken.Tags.Length; i++ )
			{
				Tag tag = sourceToken.Tags[i];

				if( tag is ValueTag )
				{
					Tags[i] = new ValueTag( tag.TagCore, tag.Value );
				}
				else if( tag is MembershipTag )
				{
					Tags[i] = new MembershipTag( tag.TagCore, tag.Membership );
				}
				else if( tag is RelationTag )
				{
					Tags[i] = new RelationTag( tag.TagCore, tag.TagRelation );
				}
				else if( tag is LinkTag )
				{
					Tags[i] = new LinkTag( tag.TagCore, tag.LinkID, tag.TagRelation );
				}
			}
		}

		/// <summary>
		/// Does nothing when the model's TagBoss has references turned off or when there are no
		/// tags. Otherwise it registers this token with the core of every tag whose class uses
		/// references. RemoveReferences mirrors this, so calls should be paired with the same
		/// reference type.
		/// </summary>
		public void AddReferences( TagReferenceType tagReferenceType )
		{
			if( !ParentModel.TagBoss.UseReferences )
				return;

			if( TagCount == 0 )
				return;

			foreach( Tag tag in Tags )
			{
				if( tag.TagCore.TagClass.UsesReferences )
				{
					tag.TagCore.AddReference( tagReferenceType, this, tag, false );
				}
			}
		}

		public void RemoveReferences( TagReferenceType tagReferenceType )
		{
			if( !ParentModel.TagBoss.UseReferences )
				return;

			if( TagCount == 0 )
				return;

			foreach( Tag tag in Tags )
			{
				if( tag.TagCore.TagClass.UsesReferences )
				{
					tag.TagCore.RemoveReference( tagReferenceType, this, tag );
				}
			}
		}

		public bool ReplaceLiteralTag( Tag existingTag, Tag newTag )
		{
			return TagBoss.ReplaceLiteralTag( Tags, existingTag, newTag );
		}

		public bool UpdateExactTag( Tag existingTag, Tag newTag )
		{
			return TagBoss.UpdateExactTag( Tags, existingTag, newTag );
		}

		/// <summary>
		/// Chooses one insertion rule by exclusivity, in this order: class-exclusive, then
		/// exclusive default parent, then self-exclusive core, otherwise a plain add. The helper's
		/// returned array becomes the new Tags.
		/// </summary>
		public void AddTag( Tag tag )
		{
			Tag[] tempTags = Tags;

			if( tag.TagCore.TagClass.IsExclusive )
			{
				tempTags = TagBoss.AddClassExclusiveTag( tempTags, tag );
			}
			else if( tag.TagCore.DefaultParent != null && tag.TagCore.DefaultParent.IsExclusive )
			{
				tempTags = TagBoss.AddParentExclusiveTag( tempTags, tag );
			}
			else if( tag.TagCore.IsExclusive )
			{
				tempTags = TagBoss.AddSelfExclusiveTag( tempTags, tag );
			}
			else
			{
				tempTags = TagBoss.AddTag( tempTags, tag );
			}

			Tags = tempTags;
		}

		/// <summary>
		/// Skips all exclusivity checks and always uses the plain add.
		/// </summary>
		public void AddTagBlindly( Tag tag )
		{
			Tags = TagBoss.AddTag( Tags, tag );
		}

		/// <summary>
		/// Appends the list as it is, with no exclusivity or duplicate checks. When Tags is null,
		/// the list's array simply becomes Tags.
		/// </summary>
		public void AddTagsBlindly( List<Tag> tagList )
		{
			if( Tags == null )
			{
				Tags = tagList.ToArray();
				return;
			}

			var mytagList = new List<Tag>( Tags );
			mytagList.AddRange( tagList );
			Tags = mytagList.ToArray();
		}

		public void RemoveExactTag( Tag tag )
		{
			Tags = TagBoss.RemoveExactTag( Tags, tag );
		}

		public void RemoveLiteralTag( Tag tag )
		{
			Tags = TagBoss.RemoveLiteralTag( Tags, tag );
		}

		public void RemoveTagCore( Tag tag )
		{
			Tags = TagBoss.RemoveTagCore( Tags, tag.TagCore );
		}

		public void RemoveTagCoreFamily( Tag tag )
		{
			Tags = TagBoss.RemoveTagCoreFamily( Tags, tag.TagCore );
		}

		public void RemoveTagClass( TagClass tagClass )
		{
			Tags = TagBoss.RemoveTagClass( Tags, tagClass );
		}

		public bool HasExactTag( Tag tag )
		{
			if( GetTagFromExactTag( tag ) != null )
			{
				return true;
			}

			return false;
		}

		public Tag GetTagFromExactTag( Tag tag )
		{
			return TagBoss.GetExactTagFromTag( Tags, tag );
		}

		/// <summary>
		/// The string overloads below resolve the composite name through ParentModel's TagBoss
		/// first, then defer to the TagCore or TagClass overload.
		/// </summary>
		public Tag GetTagFromTagCore( string compositeName )
		{
			return GetTagFromTagCore( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public Tag GetTagFromTagCore( TagCore tagCore )
		{
			return TagBoss.GetTagFromTagCore( Tags, tagCore );
		}

		public Tag GetTagFromTagClass( string compositeName )
		{
			return GetTagFromTagClass( ParentModel.TagBoss.GetTagClass( compositeName ) );
		}

		public Tag GetTagFromTagClass( TagClass tagClass )
		{
			return TagBoss.GetTagFromTagClass( Tags, tagClass );
		}

		public List<Tag> GetTagListFromTagCore( string compositeName )
		{
			return GetTagListFromTagCore( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public List<Tag> GetTagListFromTagCore( TagCore tagCore )
		{
			return TagBoss.GetTagListFromTagCore( Tags, tagCore );
		}

		public List<Tag> GetTagListFromTagCoreAncestor( string compositeName )
		{
			return GetTagListFromTagCoreAncestor( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public List<Tag> GetTagListFromTagCoreAncestor( TagCore tagCore )
		{
			return TagBoss.GetTagListFromTagCoreAncestor( Tags, tagCore );
		}

		public List<Tag> GetTagListFromTagClass( string compositeName )
		{
			return GetTagListFromTagClass( ParentModel.TagBoss.GetTagClass( compositeName ) );
		}

		public List<Tag> GetTagListFromTagClass( TagClass tagClass )
		{
			return TagBoss.GetTagListFromTagClass( Tags, tagClass );
		}

		public List<Tag> GetTagListFromTagType( TagTypeEnum tagType )
		{
			return TagBoss.GetTagListFromTagType( Tags, tagType );
		}

		public List<Tag> GetTagListFromExactTag( Tag tag )
		{
			return TagBoss.GetExactTagListFromTag( Tags, tag );
		}

		public bool HasTagCore( string compositeName )
		{
			return HasTagCore( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public bool HasTagCore( TagCore tagCore )
		{
			if( TagBoss.GetTagFromTagCore( Tags, tagCore ) != null )
			{
				return true;
			}

			return false;
		}

		public bool HasTagCoreFamily( string compositeName )
		{
			return HasTagCoreFamily( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public bool HasTagCoreFamily( TagCore tagCore )
		{
			if( TagBoss.GetTagFromTagCoreFamily( Tags, tagCore ) != null )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True if any core in the list is present. An empty list gives false. The Family variant
		/// below works the same way using family lookup.
		/// </summary>
		public bool HasTagCore( List<TagCore> tagCoreList )
		{
			foreach( TagCore tc in tagCoreList )
			{
				if( TagBoss.GetTagFromTagCore( Tags, tc ) != null )
				{
					return true;
				}
			}

			return false;
		}

		public bool HasTagCoreFamily( List<TagCore> tagCoreList )
		{
			foreach( TagCore tc in tagCoreList )
			{
				if( TagBoss.GetTagFromTagCoreFamily( Tags, tc ) != null )
				{
					return true;
				}
			}

			return false;
		}

		public bool HasTagClass( string compositeName )
		{
			return HasTagClass( ParentModel.TagBoss.GetTagClass( compositeName ) );
		}

		public bool HasTagClass( TagClass tagClass )
		{
			if( TagBoss.GetTagFromTagClass( Tags, tagClass ) != null )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Links through the core named "Link" and the target's ID. With ensureReciprocity, the
		/// target also gets a link back to this token's ID, carrying the reciprocal relation. The
		/// returned tag is the one added to this token.
		/// </summary>
		public LinkTag AddLinkTag( Token targetToken, TagRelationEnum tagRelation, bool ensureReciprocity )
		{
			TagCore linkTagCore = ParentModel.TagBoss.GetTagCore( "Link" );
			var linkTag = new LinkTag( linkTagCore, targetToken.ID, tagRelation );
			AddTag( linkTag );

			if( ensureReciprocity )
			{
				var reciprocatingLinkTag = new LinkTag( linkTagCore, ID, RelationTag.GetReciprocalTagRelation( tagRelation ) );
				targetToken.AddTag( reciprocatingLinkTag );
			}

			return linkTag;
		}

		/// <summary>
		/// Builds the reciprocal of the given tag toward targetToken and removes its exact match
		/// from this token, not from targetToken.
		/// </summary>
		public void RemoveExactReciprocalTag( Tag tag, Token targetToken )
		{
			Tag reciprocalTag = LinkTag.CreateReciprocalTag( tag, targetToken );
			RemoveExactTag( reciprocalTag );
		}

		/// <summary>
		/// Adds the reciprocal tag only if no exact match exists already. Either way it returns the
		/// tag that ends up on this token, so repeat calls add nothing.
		/// </summary>
		public Tag AddReciprocalTag( Tag originalTag, Token targetToken )
		{
			LinkTag reciprocalTag = LinkTag.CreateReciprocalTag( originalTag, targetToken );
			Tag existingReciprocalTag = GetTagFromExactTag( reciprocalTag );
			if( existingReciprocalTag == null )
			{
				AddTag( reciprocalTag );
				return reciprocalTag;
			}

			return existingReciprocalTag;
		}

		// check en route over specific tagrelation
		public static bool AreTokensRelated( Token token1, Token token2, TagRelationEnum tagRelation, TagBoss tagBoss )
		{
			// Checks both directions with the same relation: token1 linking to token2, or token2
			// linking to token1. The reciprocal relation is not tried.
			var linkTag = new LinkTag( tagBoss.LinkTagCore, token2.ID, tagRelation );
			if( token1.GetTagFromExactTag( linkTag ) != null )
				return true;

			linkTag = new LinkTag( tagBoss.LinkTagCore, token1.ID, tagRelation );
			if( token2.GetTagFromExactTag( linkTag ) != null )
				return true;

			return false;
		}

		/// <summary>
		/// Returns every tag in the link core's class except those whose relation
		/// RelationTag.IsCrossTokenLink marks. No tags gives an empty list, never null.
		/// </summary>
		public List<Tag> GetSimpleLinkedTagList()
		{
			var simpleTagList = new List<Tag>();
			var tagList = GetTagListFromTagClass( ParentModel.TagBoss.LinkTagCore.TagClass );
			if( tagList == null || tagList.Count == 0 )
				return simpleTagList;

			foreach( Tag modelTag in tagList )
			{
				if( RelationTag.IsCrossTokenLink( modelTag.TagRelation ) )
					continue;
				simpleTagList.Add( modelTag );
			}

			return simpleTagList;
		}

		public List<Token> GetSimpleLinkedTokenList()
		{
			List<Tag> tagList = GetSimpleLinkedTagList();
			var tokenList = new List<Token>();
			if( tagList.Count == 0 )
				return tokenList;

			foreach( Tag modelTag in tagList )
			{
				// Links that resolve to null, and repeats of a token already listed, are dropped.
				// The first-seen order is kept.
				Token token = GetLinkedTokenFromLinkTag( modelTag );
				if( token != null && !tokenList.Contains( token ) )
				{
					tokenList.Add( token );
				}
			}

			return tokenList;
		}

		public List<Token> GetLinkedTokenList( TagRelationEnum tagRelation )
		{
			var tokenList = new List<Token>();

			// Builds a probe link tag with link ID -1 and the wanted relation, then collects the
			// tags that exact-match it. Each one is resolved as in GetSimpleLinkedTokenList.
			var linkTag = new LinkTag( ParentModel.TagBoss.LinkTagCore, -1, tagRelation );
			var tagList = GetTagListFromExactTag( linkTag );
			if( tagList == null || tagList.Count == 0 )
				return tokenList;

			foreach( Tag modelTag in tagList )
			{
				Token token = GetLinkedTokenFromLinkTag( modelTag );
				if( token != null && !tokenList.Contains( token ) )
				{
					tokenList.Add( token );
				}
			}

			return tokenList;
		}

		public Token GetLinkedToken( TagRelationEnum tagRelation )
		{
			// Uses the same probe as GetLinkedTokenList but resolves only the first matching tag.
			// It returns null when there is none.
			var linkTag = new LinkTag( ParentModel.TagBoss.LinkTagCore, -1, tagRelation );
			Tag tag = GetTagFromExactTag( linkTag );
			if( tag == null )
				return null;

			return GetLinkedTokenFromLinkTag( tag );
		}

		// this is hacky because it bonds Link and tag container types until redesign, LinkTag TargetTokenType? :(
		public Token GetLinkedTokenFromLinkTag( Tag tag )
		{
			// Which model lookup runs depends on this token's own subtype and the tag's relation.
			// For example, a Sense with HasAudio looks up an Audio, and with any other relation it
			// looks up a Sense. An Audio with AudioOfParteme looks up the parteme in the active
			// language. A token of any other subtype gets null.
			if( this is Symbol )
			{
				return ParentModel.GetSymbol( tag.LinkID );
			}

			if( this is Sense )
			{
				if( tag.TagRelation == TagRelationEnum.HasAudio )
				{
					return ParentModel.GetAudio( tag.LinkID );
				}

				if( tag.TagRelation == TagRelationEnum.HasVideo )
				{
					return ParentModel.GetVideo( tag.LinkID );
				}

				return ParentModel.GetSense( tag.LinkID );
			}

			if( this is Parteme )
			{
				if( tag.TagRelation == TagRelationEnum.HasPartemeAudio )
				{
					return ParentModel.GetAudio( tag.LinkID );
				}

				if( tag.TagRelation == TagRelationEnum.HasPartemeVideo )
				{
					return ParentModel.GetVideo( tag.LinkID );
				}
				
				// The parteme and lexeme lookups also receive this token along with the link ID.
				return ParentModel.GetParteme( (Parteme)this, tag.LinkID );
			}

			if( this is Lexeme )
			{
				return ParentModel.GetLexeme( (Lexeme)this, tag.LinkID );
			}

			if( this is Audio )
			{
				if( tag.TagRelation == TagRelationEnum.AudioOf )
				{
					return ParentModel.GetSense( tag.LinkID );
				}

				if( tag.TagRelation == TagRelationEnum.AudioOfParteme )
				{
					return ParentModel.GetPartemeFromActiveLanguage( tag.LinkID );
				}

				return ParentModel.GetAudio( tag.LinkID );
			}

			if( this is Video )
			{
				if( tag.TagRelation == TagRelationEnum.VideoOf )
				{
					return ParentModel.GetSense( tag.LinkID );
				}

				if( tag.TagRelation == TagRelationEnum.VideoOfParteme )
				{
					return ParentModel.GetPartemeFromActiveLanguage( tag.LinkID );
				}

				return ParentModel.GetVideo( tag.LinkID );
			}

			return null;
		}

		public void ImportNewTokenInfo( Token token, List<Tag> tagExclusionList, List<Tag> tagInclusionList )
		{
			bool excludedTagDetected = false;

			if( !token.HasTags )
				return;

			// The source's label is taken only while this token's label still equals its ID as
			// text. A label that has been set on purpose is kept.
			if( SafetyLabel == ID.ToString() )
				SafetyLabel = token.SafetyLabel;

			foreach( Tag tag in token.Tags )
			{
				if( tagExclusionList != null )
				{
					bool exclusionMatch = false;
					// A tag is skipped when its class equals the class of any tag in the exclusion
					// list.
					foreach( Tag etag in tagExclusionList )
					{
						if( etag.TagCore.TagClass == tag.TagCore.TagClass )
						{
							exclusionMatch = true;
							break;
						}
					}

					if( exclusionMatch )
						continue;
				}

				if( tagInclusionList != null )
				{
					// With an inclusion list, a tag is kept only if its core descends from some
					// listed tag's core. The flag starts true and is cleared when a match is
					// found, so a true flag means skip.
					bool tagCoreMatch = true;
					foreach( Tag itag in tagInclusionList )
					{
						if( tag.TagCore.IsDescendantOf( itag.TagCore ) )
						{
							tagCoreMatch = false;
							break;
						}
					}

					if( tagCoreMatch )
						continue;
				}

				// Tags this token already holds exactly are not added again. New ones go through
				// AddTag, so the exclusivity rules apply.
				if( !HasExactTag( tag ) )
				{
					if( excludedTagDetected && GetTagListFromTagClass( tag.TagCore.TagClass ).Count > 0 )
					{
						Console.WriteLine( "Excluding {0}: {1}", ID, tag.GetExtendedName() );
					}
					else
					{
						AddTag( tag );
					}
				}
			}
		}

		public TagCore GetLabelTagCore( Language language )
		{
			string labelTagPath = null;

			// Senses keep labels under "Label:" plus the language's ISO name. Every other token
			// uses the "Legacy:Label\" path.
			if( this is Sense )
			{
				labelTagPath = string.Format( "Label:{0}", language.ISOName );
			}
			else
			{
				labelTagPath = string.Format( @"Legacy:Label\{0}", language.ISOName );
			}

			return ParentModel.TagBoss.GetTagCore( labelTagPath );
		}

		public string GetLabels( string separator, Language language )
		{
			// Swaps the stored "@@@" joins for the caller's separator. For example,
			// "red@@@crimson" with ", " gives "red, crimson".
			return GetCompositeLabel( language ).Replace( "@@@", separator );
		}

		public string GetCompositeLabel( Language language )
		{
			TagCore tagCore = GetLabelTagCore( language );
			// A missing label core or a missing label tag both yield an empty string rather than
			// null.
			if( tagCore == null )
				return "";

			Tag labelTag = TagBoss.GetTagFromTagCore( Tags, tagCore );
			if( labelTag == null )
				return "";

			return labelTag.Value;
		}

		public List<string> GetSimpleLabelList( Language language )
		{
			string labels = GetCompositeLabel( language );
			if( string.IsNullOrEmpty( labels ) )
			{
				return new List<string>();
			}

			// Empty entries are dropped, so "a@@@@@@b" gives [a, b].
			return new List<string>( labels.Split( new string[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries ) );
		}

		public void SetLabels( string labels, Language language )
		{
			TagCore tagCore = GetLabelTagCore( language );

			if( tagCore == null )
				return;

			// An empty or null value removes the label tag instead of storing an empty string.
			if( string.IsNullOrEmpty( labels ) )
			{
				RemoveTagCore( tagCore );
				return;
			}

			Tag labelTag = TagBoss.GetTagFromTagCore( Tags, tagCore );
			if( labelTag == null )
			{
				labelTag = new ValueTag( tagCore, labels );
				AddTag( labelTag );
			}
			else
			{
				// An existing label tag is updated in place, so the tag instance and its position
				// in the array stay the same.
				labelTag.Value = labels;
			}
		}

		public void SetLabelsFromList( List<string> labelList, Language language )
		{
			// A null or empty list clears the labels through SetLabels' removal path.
			if( labelList == null || labelList.Count == 0 )
			{
				SetLabels( null, language );
				return;
			}

			string labelString = string.Join( "@@@", labelList.ToArray() );

			SetLabels( labelString, language );
		}

		public void AddLabels( string addedLabels, Language language )
		{
			AddLabels( addedLabels, language, false );
		}

		public void AddLabels( string addedLabels, Language language, bool insertAtBeginning )
		{
			if( string.IsNullOrEmpty( addedLabels ) )
				return;

			string mergedLabels = GetMergedLabels( addedLabels, language, insertAtBeginning );

			SetLabels( mergedLabels, language );
		}

		public string GetMergedLabels( string addedLabels, Language language, bool insertAtBeginning )
		{
			string origLabels = GetLabels( "@@@", language );

			if( string.IsNullOrEmpty( addedLabels ) )
				return origLabels;

			// The index i keeps inserted labels in their given order at the front. Duplicates are
			// found by ordinal comparison, including repeats within the added labels themselves.
			// For example, with original "b@@@c" and added "a@@@c@@@d", inserting at the beginning
			// gives "a@@@d@@@b@@@c", while appending gives "b@@@c@@@a@@@d".
			int i = 0;
			string[] origLabelArray = origLabels.Split( new string[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries );
			string[] addedLabelArray = addedLabels.Split( new string[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries );
			var labelList = new List<string>( origLabelArray );

			foreach( string label in addedLabelArray )
			{
				bool dupFound = false;
				foreach( string modelLabel in labelList )
				{
					if( string.CompareOrdinal( modelLabel, label ) == 0 )
					{
						dupFound = true;
						break;
					}
				}

				if( !dupFound )
				{
					if( insertAtBeginning )
					{
						labelList.Insert( i++, label );
					}
					else
					{
						labelList.Add( label );
					}
				}
			}

			return string.Join( "@@@", labelList.ToArray() );
		}

		public void SaveCommonToXML( XmlWriter xw, SerializationContext context )
		{
			// Verbose mode writes the attributes Label and Flags, and compact mode writes L and F.
			// ID is always written. A null label and zero ImmutableFlags are left out.
			if( context.UseVerboseNames )
			{
				xw.WriteAttributeString( "ID", ID.ToString() );

				if( SafetyLabel != null )
				{
					xw.WriteAttributeString( "Label", SafetyLabel );
				}

				uint intFlags = ImmutableFlags;
				if( intFlags != 0 )
					xw.WriteAttributeString( "Flags", intFlags.ToString() );
			}
			else
			{
				xw.WriteAttributeString( "ID", ID.ToString() );

				if( SafetyLabel != null )
				{
					xw.WriteAttributeString( "L", SafetyLabel );
				}

				uint intFlags = ImmutableFlags;
				if( intFlags != 0 )
					xw.WriteAttributeString( "F", intFlags.ToString() );
			}
		}

		public bool LoadCommonFromXML( XmlTextReader xr )
		{
			// Accepts both the verbose and the compact attribute names, so either form reads back.
			// It returns false for any other attribute so the caller can deal with it.
			switch( xr.Name )
			{
				case "ID":
					ID = Convert.ToInt32( xr.Value );
					return true;
				case "Label":
				case "L":
					SafetyLabel = xr.Value;
					return true;
				case "Flags":
				case "F":
					// Flags are ORed into the current ones, so bits already set, such as
					// Searchable from the default constructor, remain.
					Flags |= (TokenFlagsEnum)Convert.ToUInt32( xr.Value );
					return true;
			}

			return false;
		}

		public void SaveCommonToBinary( BinaryWriter bw, int version, SerializationContext context )
		{
			// The order is ID, label, then flags, and LoadCommonFromBinary reads them back in the
			// same order. A null label is written as an empty string.
			bw.Write( ID );
			bw.Write( SafetyLabel != null ? SafetyLabel : "" );

			uint intFlags = ImmutableFlags;
			bw.Write( intFlags );
		}

		public void LoadCommonFromBinary( BinaryReader br, int version, SerializationContext context )
		{
			ID = br.ReadInt32();
			SafetyLabel = br.ReadString();
			// An empty string read back becomes null again, which mirrors how the save method
			// writes a null label.
			if( SafetyLabel.Length == 0 )
				SafetyLabel = null;

			Flags |= (TokenFlagsEnum)br.ReadUInt32();
		}

		public void DiscardFromXML( XmlTextReader xr )
		{
			// Skips the rest of the current element. It recurses into each non-empty child and
			// returns at the end tag that closes the level it started in.
			while( xr.Read() )
			{
				switch( xr.NodeType )
				{
					case XmlNodeType.Element:
						if( !xr.IsEmptyElement )
							DiscardFromXML( xr );
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Across all the tokens, collects the tags of the given class and keeps only the first tag
		/// seen for each TagCore. A null or empty array gives an empty list.
		/// </summary>
		public static List<Tag> GetAmalgamatedTagList( Token[] tokens, TagClass tagClass )
		{
			var tagList = new List<Tag>();
			if( tokens == null || tokens.Length == 0 )
				return tagList;

			foreach( Token token in tokens )
			{
				foreach( Tag tag in token.GetTagListFromTagClass( tagClass ) )
				{
					bool tagCoreFound = false;
					foreach( Tag existingTag in tagList )
					{
						if( tag.TagCore == existingTag.TagCore )
						{
							tagCoreFound = true;
							break;
						}
					}

					if( !tagCoreFound )
					{
						tagList.Add( tag );
					}
				}
			}

			return tagList;
		}

		public LinkTag AddTokenLink( Token targetToken, bool ensureReciprocity )
		{
			if( targetToken == null )
				return null;

			// The relation is chosen from both tokens by RelationTag.GetAppropriateTagRelation.
			// For reciprocity, the target runs this same method with false, so it picks its own
			// relation and the recursion stops after one level.
			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( this, targetToken );
			var linkTag = new LinkTag( ParentModel.TagBoss.LinkTagCore, targetToken.ID, tagRelation );
			AddTag( linkTag );

			if( ensureReciprocity )
			{
				targetToken.AddTokenLink( this, false );
			}

			return linkTag;
		}
	}
}
