using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brevity
{
	/// <summary>
	/// This class provides the means to overload the concept of a word with multiple meanings.
	/// </summary>
	public class Parteme : Lexeme
	{
		///////////////////////////////////////////////////////////////////////
		// DATA
		/// <summary>
		/// The inflected forms using this root. (ie. pluralization or conjugation)
		/// </summary>
		public Lexeme[] Lexemes { get; set; }

		/// <summary>
		/// These override the generated inflection.
		/// </summary>
		public Irregular[] Irregulars { get; set; }

		/// <summary>
		/// These override the pronunciations of the underlying lexemes and also handle sense disambiguation.
		/// </summary>
		public Phonology[] Phonologies { get; set; }

		/// <summary>
		/// This is the default part of speech of the parteme. The parts of speech on the lexemes can be more restricted.
		/// </summary>
		public PartOfSpeech POS { get; set; }

		/// <summary>
		/// This additional part of speech flag allows us to specify irregular variants that were not envisioned by the dictionary creator. (ie. Gender)
		/// </summary>
		public QualifierEnum Qualifier { get; set; }

		///////////////////////////////////////////////////////////////////////
		// PROPERTIES
		/// <summary>
		/// Determine whether we have any Intension morphemes.
		/// </summary>
		public bool HasLexemes { get { if (Lexemes != null && Lexemes.Length > 0) return true; return false; } }

		/// <summary>
		/// Determines whether we have any morphemes with defined senses.
		/// </summary>
		public bool HasSenses
		{
			get
			{
				if (Lexemes == null || Lexemes.Length == 0) return false;
				foreach (Lexeme thisLexeme in Lexemes)
				{
					if (thisLexeme.Sense != null) return true;
				}

				return false;
			}
		}

		/// <summary>
		/// This is mostly used by external callers. The code generally uses HasLexemes instead.
		/// </summary>
		public int LexemeCount { get { if (Lexemes == null) return 0; return Lexemes.Length; } }
		public Lexeme DefaultLexeme { get { if (LexemeCount == 0) return null; return Lexemes[0]; } }
		public Sense DefaultLexemeSense { get { if (LexemeCount == 0) return null; return Lexemes[0].Sense; } }

		/// <summary>
		/// Returns the first viable lexeme. Not necessarily canonical.
		/// </summary>
		public Lexeme DefaultViableLexeme
		{
			get
			{
				if (LexemeCount == 0) return null;
				foreach (Lexeme thisLexeme in Lexemes)
				{
					if (thisLexeme.IsViable) return thisLexeme;
				}

				return null;
			}
		}
		/// <summary>
		/// Returns the first viable sense. Not necessarily canonical.
		/// </summary>
		public Sense DefaultViableSense
		{
			get
			{
				if (LexemeCount == 0) return null;
				foreach (Lexeme thisLexeme in Lexemes)
				{
					if (thisLexeme.IsViable && thisLexeme.Sense != null && thisLexeme.Sense.IsViable) return thisLexeme.Sense;
				}

				return null;
			}
		}
		/// <summary>
		/// Returns the first symbol encountered. No guarantees that we're canonical.
		/// </summary>
		public Symbol DefaultSymbol
		{
			get
			{
				if (LexemeCount == 0) return null;
				foreach (Lexeme thisLexeme in Lexemes)
				{
					if (thisLexeme.Sense != null && thisLexeme.Sense.DefaultSymbol != null) return thisLexeme.Sense.DefaultSymbol;
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the lexeme in the parteme which represents the
		/// canonical symbol for the parteme as a whole.
		/// </summary>
		public Lexeme CanonicalLexeme
		{
			get
			{
				if (LexemeCount == 0) return null;
				foreach (Lexeme thisLexeme in Lexemes)
				{
					// The first lexeme flagged canonical is returned, whether or not it has a
					// sense.
					if (thisLexeme.IsCanonical) return thisLexeme;
				}

				return null;
			}
		}
		/// <summary>
		/// Same as canonical lexeme except that senses are unacceptable.
		/// </summary>
		public Lexeme ImplicitlyCanonicalLexeme
		{
			get
			{
				if (LexemeCount == 0) return null;
				foreach (Lexeme thisLexeme in Lexemes)
				{
					// This returns the first lexeme without a sense, whether or not it is flagged
					// canonical.
					if (thisLexeme.Sense == null)
						return thisLexeme;
				}

				return null;
			}
		}

		/// <summary>
		/// Determines whether have any Irregulars.
		/// </summary>
		public bool HasIrregulars { get { if (Irregulars != null && Irregulars.Length > 0) return true; return false; } }
		/// <summary>
		/// This is mostly used by external callers. The code generally uses HasIrregular instead.
		/// </summary>
		public int IrregularCount { get { if (Irregulars == null) return 0; return Irregulars.Length; } }

		/// <summary>
		/// Determines whether we have any Phonologies.
		/// </summary>
		public bool HasPhonologies { get {if (Phonologies != null && Phonologies.Length > 0) return true; return false;} }
		/// <summary>
		/// This is mostly used by external callers. The code generally uses HasPhonology instead.
		/// </summary>
		public int PhonologyCount { get { if (Phonologies == null) return 0; return Phonologies.Length; } }

		/// <summary>
		/// Determines whether any qualifiers are defined.
		/// </summary>
		public bool HasAnyQualifier { get { if (Qualifier > 0) return true; return false; } }
		/// <summary>
		/// Determines whether a gender is defined.
		/// </summary>
		public bool HasGender { get { if ((Qualifier & QualifierEnum.Gendered) != 0) return true; return false; } }

		public int AudioCount
		{
			get
			{
				List<Token> audioTokenList = this.GetLinkedTokenList(TagRelationEnum.HasPartemeAudio);
				return audioTokenList.Count;
			}
		}
		public Audio DefaultAudio
		{
			get
			{
				List<Token> audioTokenList = this.GetLinkedTokenList(TagRelationEnum.HasPartemeAudio);
				// The cast assumes that every token linked with this relation is Audio.
				if (audioTokenList.Count > 0) return (Audio)audioTokenList[0];
				return null;
			}
		}
		public int VideoCount
		{
			get
			{
				List<Token> videoTokenList = this.GetLinkedTokenList(TagRelationEnum.HasPartemeVideo);
				return videoTokenList.Count;
			}
		}
		public Video DefaultVideo
		{
			get
			{
				List<Token> videoTokenList = this.GetLinkedTokenList(TagRelationEnum.HasPartemeVideo);
				// The cast assumes that every token linked with this relation is Video.
				if (videoTokenList.Count > 0) return (Video)videoTokenList[0];
				return null;
			}
		}

		/// <summary>
		/// It's nice to have a label for the entity, but that's not a requirement for working code. The reason we have two similar 
		/// properties - one requires the property, and the other doesn't, mean that some entities can do without it.
		/// </summary>
		public string Lemma { get { return this.SafetyLabel; } set { this.SafetyLabel = value; } }


		///////////////////////////////////////////////////////////////////////
		// CONSTRUCTION

		/// <summary>
		/// A parteme doesn't really have a parent parteme in the usual sense. This sort of subtle but major architectural difference is annoying.
		/// </summary>
		public Parteme(int ID, LanguageModel model) : base(ID, model)
		{
			// A parteme counts as its own parent, so code that walks ParentParteme ends here.
			ParentParteme = this;
			Qualifier = QualifierEnum.None;
		}



		///////////////////////////////////////////////////////////////////////
		// FACTORIES
		/// <summary>
		/// So we can create copies of our entities.
		/// </summary>
		public Parteme MakeCopy()
		{
			Parteme newParteme = new Parteme (ID, ParentModel);
			newParteme.CopyFromParteme (this, true);

			return newParteme;
		}

		public void CopyFromParteme(Parteme sourceParteme, bool copySenses)
		{
			// The local variable p is the same object as this.
			Parteme p = this;	// It's lame but let's pretend to be in a static method.
			p.CopyFromLexeme(sourceParteme, copySenses);

			p.POS = sourceParteme.POS;
			p.Qualifier = sourceParteme.Qualifier;

			if (sourceParteme.IrregularCount > 0)
			{
				p.Irregulars = new Irregular[sourceParteme.IrregularCount];
				for (int i = 0; i < sourceParteme.IrregularCount; i++) p.Irregulars[i] = sourceParteme.Irregulars[i].MakeCopy();
			}

			if (sourceParteme.PhonologyCount > 0)
			{
				p.Phonologies = new Phonology[sourceParteme.PhonologyCount];
				for (int i = 0; i < sourceParteme.PhonologyCount; i++) p.Phonologies[i] = sourceParteme.Phonologies[i].MakeCopy();
			}

			if (sourceParteme.LexemeCount > 0)
			{
				p.Lexemes = new Lexeme[sourceParteme.LexemeCount];
				for (int i = 0; i < sourceParteme.LexemeCount; i++)
				{
					// It's critical that we exclude the subobjects, since we must create new
					// senses or not use them at all, otherwise we'll be pointing to existing
					// senses in a language model and people might edit the wrong entity.
					p.Lexemes[i] = new Lexeme(sourceParteme.Lexemes[i].ID, ParentModel);
					p.Lexemes[i].IsPlaceholder = true;	// At some point later, we'll need to resolve these to real senses.
				}
			}

			// CopyFromLexeme may have set the parent from the source; it is reset so a copy never
			// points back at the source parteme.
			p.ParentParteme = this;		// It doesn't have a parent, because it is the parent.
		}

		/// <summary>
		/// Add a lexeme to an existing lexeme. Everything from this point will be managed by garbage collection when we lose the parteme.
		/// </summary>
		/// <param name="lexeme">Lexeme.</param>
		public void AddLexeme(Lexeme lexeme)
		{
			if (Lexemes == null)
			{
				Lexemes = new Lexeme[1];
				Lexemes[0] = lexeme;
			}
			else
			{
				List<Lexeme> workList = new List<Lexeme>(Lexemes);
				workList.Add(lexeme);
				Lexemes = workList.ToArray();
			}
			// The parent is set after the array is replaced. The same lexeme can be added twice;
			// duplicates are not checked.
			lexeme.ParentParteme = this;
		}

		/// <summary>
		/// Remove a lexeme from a parteme. The Parteme class does no management when this happens. The caller has to
		/// make sure that he updates the language.
		/// </summary>
		/// <param name="lexeme"></param>
		/// <returns></returns>
		public bool RemoveLexeme(Lexeme lexeme)
		{
			if (!this.HasLexemes) return false;

			List<Lexeme> workList = new List<Lexeme>(this.Lexemes);
			// List.Remove uses the lexeme's equality and drops only the first match; duplicates
			// after it remain.
			if (workList.Remove(lexeme))
			{
				// Only a normalized parent has its total lowered by the removed lexeme's count.
				// The total is clamped to at least 1, so it never reaches 0 or goes negative. The
				// lexeme's ParentParteme is left pointing at this parteme.
				if (lexeme.ParentParteme != null && lexeme.ParentParteme.IsNormalized)
				{
					lexeme.ParentParteme.Frequency -= lexeme.Frequency;
					if (lexeme.ParentParteme.Frequency <= 0)
						lexeme.ParentParteme.Frequency = 1;
				}

				Lexemes = workList.ToArray();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds an irregular for a lexeme.
		/// </summary>
		/// <param name="irregular">Irregular.</param>
		public void AddIrregular(Irregular irregular)
		{
			if (Irregulars == null)
			{
				Irregulars = new Irregular[1];
				Irregulars[0] = irregular;
			}
			else
			{
				List<Irregular> workList = new List<Irregular>(Irregulars);
				workList.Add(irregular);
				Irregulars = workList.ToArray();
			}
		}

		/// <summary>
		/// Remove an irregular.
		/// </summary>
		/// <param name="irregular"></param>
		/// <returns></returns>
		public bool RemoveIrregular(Irregular irregular)
		{
			if (irregular == null)
				return false;

			if (IrregularCount == 0)
				return false;

			List<Irregular> workList = new List<Irregular>(Irregulars);
			if (workList.Contains(irregular) == false)
				return false;

			workList.Remove (irregular);
			Irregulars = workList.ToArray ();
			return true;
		}

		/// <summary>
		/// This is the literal "type of inflection" - not a hierarchy. Irregulars should not rely on the inheritance structure, for performance reasons.
		/// </summary>
		/// <param name="inflectionType"></param>
		/// <returns></returns>
		public bool RemoveIrregular(string inflectionType)
		{
			Irregular irr = GetLiteralIrregular(inflectionType);
			if (irr == null) return false;

			// Every irregular with exactly this inflection type is removed, not only the first.
			// The method returns true if at least one was found.
			while (irr != null)
			{
				List<Irregular> workList = new List<Irregular>(Irregulars);
				workList.Remove (irr);
				Irregulars = workList.ToArray ();

				irr = GetLiteralIrregular(inflectionType);
			}

			return true;
		}
		public bool RemoveIrregular(string inflectedWord, string inflectionType)
		{
			Irregular irr = GetIrregular(inflectedWord, inflectionType);
			if (irr == null) return false;

			List<Irregular> workList = new List<Irregular>(Irregulars);
			workList.Remove (irr);
			Irregulars = workList.ToArray ();

			return true;
		}

		/// <summary>
		/// Set an irregular to be first in the list. This is required in cases when irregulars
		/// aren't mutually exclusive. For instance, we could specifically pluralize an irregular
		/// singular, such as "die" to "dice," but we could also say specifically "dies," and we
		/// need to return "dies" as the first match during pronunciation, since that's something
		/// people would actually say. Of course this example is academic, but the concept is true.
		/// </summary>
		/// <param name="inflectedWord"></param>
		/// <param name="inflectionType"></param>
		/// <returns></returns>
		public bool PrioritizeIrregular(string inflectedWord, string inflectionType)
		{
			List<Irregular> targetList = GetLiteralIrregularList(inflectionType);
			if (targetList.Count == 0) return false;

			Irregular targetIrregular = GetIrregular(inflectedWord, inflectionType);
			if (targetIrregular == null) return false;

			// The index found here is only a position within the inflection type's own subset; it
			// is used solely to tell whether the target already comes first among its type.
			int selectionCore = targetList.IndexOf (targetIrregular);
			if (selectionCore < 0) return false;
			if (selectionCore == 0) return true;		// Already first.

			List<Irregular> workList = new List<Irregular>(Irregulars);
			// The real insert point is the position of the current first irregular of this type in
			// the full array. Other inflection types keep their places. Example: [A:x, B:p, A:y]
			// with A:y prioritised becomes [A:y, A:x, B:p].
			selectionCore = workList.IndexOf(targetList[0]);
			if (selectionCore < 0) return false;

			// Removing first shifts nothing before selectionCore, because the target lies after
			// targetList[0] in the full array, so the insert index stays valid.
			workList.Remove (targetIrregular);
			workList.Insert (selectionCore, targetIrregular);
			this.Irregulars = workList.ToArray ();

			return true;
		}

		/// <summary>
		/// This is the most fundamental irregular search. We're not doing any inheritance or wildcards, simply searching for the exact inflection type.
		/// </summary>
		/// <param name="targetIrregular"></param>
		/// <returns></returns>
		public Irregular GetLiteralIrregular(string inflectionType)
		{
			if (HasIrregulars == false) return null;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.InflectionType == inflectionType)
					return thisIrregular;
			}

			return null;
		}


		/// <summary>
		/// We don't throw out irregulars just because their generators aren't defined. We have to be able
		/// to exclude regular inflection with a specification that doesn't define a generator. So we're
		/// not going to separate these out as we read Brevity.xml nor when we compose the final model.
		/// </summary>
		/// <param name="inflectionType"></param>
		/// <returns></returns>
		public Irregular GetIrregular(string inflectionType)
		{
			if (HasIrregulars == false) return null;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.MatchesInflectionType(inflectionType))
					return thisIrregular;
			}

			return null;
		}

		public Phonology GetLiteralPhonology(string inflectionType)
		{
			return GetLiteralPhonology(inflectionType, null);
		}

		/// <summary>
		/// Find a pronunciation for a particular inflection type. Currently, this only supports a single pronunciation per inflection type. That may change.
		/// </summary>
		/// <param name="inflectionType"></param>
		/// <returns></returns>
		public Phonology GetLiteralPhonology(string inflectionType, Lexeme lexeme)
		{
			if (HasPhonologies == false) return null;

			foreach (Phonology thisPhonology in Phonologies)
			{
				if (thisPhonology.InflectionType == inflectionType)
				{
					// A null lexeme matches the first phonology of the type, whichever lexeme it
					// belongs to.
					if (lexeme == null || thisPhonology.Lexeme == lexeme)
						return thisPhonology;
				}
			}

			return null;
		}

		public List<Phonology> GetLiteralPhonologyList(string inflectionType)
		{
			return GetLiteralPhonologyList(inflectionType, null);
		}

		/// <summary>
		/// This method can be called in a loop to figure out whether a pronunciation is a root pronunciation.
		/// The code currently hasn't progressed to the point where we really need it, but we expect to.
		/// </summary>
		/// <param name="inflectionType"></param>
		/// <returns></returns>
		public List<Phonology> GetLiteralPhonologyList(string inflectionType, Lexeme lexeme)
		{
			List<Phonology> returnList = new List<Phonology>();
			if (HasPhonologies == false) return returnList;

			foreach (Phonology thisPhonology in Phonologies)
			{
				if (thisPhonology.InflectionType == inflectionType)
				{
					if (lexeme == null || thisPhonology.Lexeme == lexeme)
						returnList.Add(thisPhonology);
				}
			}

			return returnList;
		}

		/// <summary>
		/// Method called by external entities so they can discover the pronuncation of the root. Internally we don't need to do this so much, but
		/// some of our code does, just because. It's not clear that this method has any value at all.
		/// </summary>
		/// <param name="pronunciation"></param>
		/// <returns></returns>
		public bool IsRootPronunciation(string pronunciation)
		{
			return IsRootPronunciation(pronunciation, null);
		}
		public bool IsRootPronunciation(string pronunciation, Lexeme lexeme)
		{
			// A null inflection type selects phonologies whose type is null, which is treated as
			// the root.
			List<Phonology> mutableList = GetLiteralPhonologyList(null, lexeme);
			foreach (Phonology thisPhonology in mutableList)
			{
				if (thisPhonology.Pronunciation == pronunciation)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Add a phonology. No context checking or niceties here. Only call this if adding a new phonology, perhaps from an external GUI.
		/// </summary>
		/// <param name="phonology"></param>
		/// <returns></returns>
		public void AddPhonology(Phonology phonology)
		{
			if (Phonologies == null)
			{
				Phonologies = new Phonology[1];
				Phonologies[0] = phonology;
			}
			else
			{
				List<Phonology> workList = new List<Phonology>(Phonologies);
				workList.Add(phonology);
				Phonologies = workList.ToArray();
			}
		}

		/// <summary>
		/// This is not the most forgiving search, because 2 irregulars could exist for a lexeme with the same
		/// exact meaning and spelling, but with different derivation rules. We'll only find the first match in
		/// that case.
		/// </summary>
		/// <param name="irregular"></param>
		/// <returns></returns>
		public Irregular GetIrregular(string inflectedWord, string inflectionType)
		{
			if (HasIrregulars == false)
				return null;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.InflectionType == inflectionType && thisIrregular.InflectedWord == inflectedWord)
					return thisIrregular;
			}

			return null;
		}

		public bool HasAllowedIrregular(string inflectionType)
		{
			if (HasIrregulars == false) 
				return false;

			foreach (Irregular thisIrregular in Irregulars)
			{
				// Only the first irregular that matches decides the answer. Later matches are
				// never examined.
				if (thisIrregular.MatchesInflectionType(inflectionType))
					return !thisIrregular.IsDisallowed;
			}

			return false;
		}
		public bool HasDisallowedIrregular(string inflectionType)
		{
			if (HasIrregulars == false) 
				return false;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.MatchesInflectionType(inflectionType))
					return thisIrregular.IsDisallowed;
			}

			return false;
		}

		public Irregular FindMatchingIrregular(Irregular modelIrregular)
		{
			if (HasIrregulars == false) 
				return null;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.InflectionType == modelIrregular.InflectionType && thisIrregular.InflectedWord == modelIrregular.InflectedWord)
					return thisIrregular;
			}

			return null;
		}


		public List<Irregular> GetIrregularList(string inflectionType)
		{
			List<Irregular> foundList = new List<Irregular>();
			if (HasIrregulars == false) return foundList;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.MatchesInflectionType(inflectionType))
					foundList.Add(thisIrregular);
			}
				
			return foundList;
		}
		public List<Irregular> GetIrregularListForInflectedWord(string inflectedWord)
		{
			List<Irregular> foundList = new List<Irregular>();
			if (HasIrregulars == false) return foundList;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.InflectedWord == inflectedWord)
					foundList.Add(thisIrregular);
			}

			return foundList;
		}

		/// <summary>
		/// This is the most fundamental irregular search. We're not doing any inheritance or wildcards, simply searching for the exact inflection type.
		/// </summary>
		/// <param name="targetIrregular"></param>
		/// <returns></returns>
		public List<Irregular> GetLiteralIrregularList(string inflectionType)
		{
			List<Irregular> foundList = new List<Irregular>();
			if (HasIrregulars == false) return foundList;

			foreach (Irregular thisIrregular in Irregulars)
			{
				if (thisIrregular.InflectionType == inflectionType)
					foundList.Add(thisIrregular);
			}

			return foundList;
		}

		public void SaveToXML(XmlWriter xw, SerializationContext context)
		{
			if (context.UseVerboseNames)
				xw.WriteStartElement("Parteme");
			else
				xw.WriteStartElement("P");

			SaveCommonToXML (xw, context);

			// A frequency of 1 is omitted, so loading must treat a missing Count as 1.
			if (this.Frequency != 1)
			{
				if (context.UseVerboseNames)
					xw.WriteAttributeString("Count", this.Frequency.ToString());
				else
					xw.WriteAttributeString("C", this.Frequency.ToString());
			}

			if (context.UseVerboseNames)
				xw.WriteAttributeString ("POS", this.POS.ToString());
			else
				xw.WriteAttributeString ("P", this.POS.ToString());

			// Qualifier is written as its raw unsigned value, which matches the Convert.ToUInt32
			// used when loading.
			if (this.Qualifier != QualifierEnum.None)
			{
				if (context.UseVerboseNames)
					xw.WriteAttributeString ("Qualifier", ((uint)this.Qualifier).ToString());
				else
					xw.WriteAttributeString ("Q", ((uint)this.Qualifier).ToString());
			}

			bool lexemesWritten = false;
			// The compact comma-separated form is used only when no included lexeme has tags; a
			// single tagged lexeme switches every lexeme to full elements instead.
			if (context.CombineLexemesWithinPartemes && this.HasLexemes)
			{
				lexemesWritten = true;
				// The data schema currently doesn't allow us to have anything complicated in a lexeme. If we have irregulars or pronunications or tags, then we have to save it in the original schema where the lexeme
				// is broken out with a separate open/close tag and the ID is an attribute.
				foreach (Lexeme thisLexeme in this.Lexemes)
				{
					if (context.IncludeUnflaggedTokens || thisLexeme.IsFlagged) 
					{
						if (thisLexeme.TagCount > 0) 
						{
							lexemesWritten = false;
							break;
						}
					}
				}

				// Write out the lexemes a bit more compactly by concatenating them in a comma-delimited string. Observe the polar opposites of
				// the individual object serialization like ToXML()/LoadFromXML() because this routine performs a custom job in cross-checking the parent parteme.
				if (lexemesWritten) 
				{
					List<string> lexemeFragmentList = new List<string>();
					foreach (Lexeme thisLexeme in this.Lexemes)
					{
						if (context.IncludeUnflaggedTokens || thisLexeme.IsFlagged) 
						{
							// Composite format: ID|senseID|flags|frequency. Trailing fields are
							// dropped when they hold defaults, and empty middle fields keep their
							// place. Example: ID 5, no sense, flags 2, frequency 1 gives "5||2".
							if (thisLexeme.Frequency != 1) 
							{
								lexemeFragmentList.Add(thisLexeme.ID.ToString()+"|"+(thisLexeme.Sense != null ? thisLexeme.Sense.ID.ToString() : "") + "|" + (thisLexeme.ImmutableFlags != 0 ? thisLexeme.ImmutableFlags.ToString() : "") + "|" + thisLexeme.Frequency.ToString());
							}
							else if (thisLexeme.ImmutableFlags != 0) 
							{
								lexemeFragmentList.Add(thisLexeme.ID.ToString()+"|"+(thisLexeme.Sense != null ? thisLexeme.Sense.ID.ToString() : "") + "|" +thisLexeme.ImmutableFlags.ToString());
							}
							else if (thisLexeme.Sense != null) 
							{
								lexemeFragmentList.Add(thisLexeme.ID.ToString()+"|"+thisLexeme.Sense.ID.ToString());
							}
							else 
							{
								lexemeFragmentList.Add(thisLexeme.ID.ToString());
							}
						}
					}

					if (context.UseVerboseNames)
						xw.WriteAttributeString("Lexemes", String.Join(",", lexemeFragmentList.ToArray()));
					else
						xw.WriteAttributeString("Ls", String.Join(",", lexemeFragmentList.ToArray()));
				}
			}

			if (this.HasIrregulars)
			{
				foreach (Irregular thisIrregular in this.Irregulars)
					thisIrregular.SaveToXML(xw, context);
			}

			if (this.HasPhonologies)
			{
				foreach (Phonology thisPhonology in this.Phonologies)
					thisPhonology.SaveToXML(xw, context);
			}
			
			// Full lexeme elements are written only when the compact attribute was not produced.
			if (this.HasLexemes && context.SkipLexemeList == false && lexemesWritten == false)
			{
				foreach (Lexeme thisLexeme in this.Lexemes)
				{
					if (context.IncludeUnflaggedTokens || thisLexeme.IsFlagged) 
						thisLexeme.SaveToXML(xw, context);
				}
			}

			if (this.TagCount > 0)
			{
				TagBoss.SaveTagsGroupToXML(xw, this.Tags, context);
			}

			xw.WriteEndElement();
		}

		/// <summary>
		/// Responsible for indexing itself and all of its sub-objects.
		/// </summary>
		/// <param name="xr"></param>
		/// <returns></returns>
		public static Parteme LoadFromXML(XmlTextReader xr, LemmaBoss lemmaBoss, SerializationContext context)
		{
			Parteme newParteme = new Parteme (0, lemmaBoss.ParentModel);
			List<Lexeme> lexemeList = new List<Lexeme>();
			List<Tag> deferTagList = new List<Tag>();

			// This flag must be read before the attribute loop, because moving through the
			// attributes changes the reader's position.
			bool isEmptyElement = xr.IsEmptyElement;

			try 
			{
				List<Irregular> irregularList = null;
				List<Phonology> phonologyList = null;

				isEmptyElement = xr.IsEmptyElement;		// Cache this before we move around in the stream.
				while (xr.MoveToNextAttribute()) 
				{
					switch (xr.Name)
					{
						case "ID":
						{
							newParteme.ID = Convert.ToInt32(xr.Value);
							break;
						}
						case "Label":
						case "L":
						{
							newParteme.SafetyLabel = xr.Value;
							break;
						}
						case "Lexemes":
						case "Ls":
						{
							string[] lexemeTokenList = xr.Value.Split(',');
							for (int i = 0; i < lexemeTokenList.Length; i++)
							{
								Lexeme newLexeme = Lexeme.LoadFromXMLAttributeComposite(lexemeTokenList[i], lemmaBoss.ParentModel, context);
								newLexeme.ParentParteme = newParteme;
								lexemeList.Add(newLexeme);

								// Gotta do this here. We haven't gotten to load the whole lexeme yet, but we have the ID and the sense reference.
								// It wouldn't hurt to use the LemmaBoss's multiple dictionaries, but that's generally reserved for Inference class rules.
								lemmaBoss.AddLexemeBlindly(newLexeme);

							}
						}
							break;
						case "Flags":
						case "F":
						{
							newParteme.Flags |= (TokenFlagsEnum)Convert.ToUInt32(xr.Value);
							break;
						}
						case "Count":
						case "C":
						{
							newParteme.Frequency = Convert.ToInt32(xr.Value);
							break;
						}
						case "POS":
						case "P":
						{
							newParteme.POS = (PartOfSpeech)Enum.Parse (typeof(PartOfSpeech), xr.Value);
							break;
						}
						case "Qualifier":
						case "Q":
						{
							newParteme.Qualifier = (QualifierEnum)Convert.ToUInt32(xr.Value);
							break;
						}
						case "Tags":
						case "Ts":
						{
							string[] tagTokenList = xr.Value.Split(',');
							for (int i = 0; i < tagTokenList.Length; i++)	// This is actually optimal for parteme tag loading where we have < 16 tags. Under that, sort and binary nearest is usually faster.
							{
								string tokenBuffer = tagTokenList[i];

								Tag targetTag = lemmaBoss.ParentModel.TagBoss.LoadTagFromXMLAttributeComposite(tokenBuffer, TagTypeEnum.Generic, context);
								deferTagList.Add(targetTag);
							}
							break;
						}
					}
				}

				while (!isEmptyElement && xr.Read ()) 
				{
					switch (xr.NodeType) 
					{
						case System.Xml.XmlNodeType.Element:
						{
							switch (xr.Name) 
							{
								case "Lexeme":
								case "L":
								{
									Lexeme newLexeme = Lexeme.LoadFromXML(xr, lemmaBoss.ParentModel, context);
									newLexeme.ParentParteme = newParteme;
									lexemeList.Add(newLexeme);

									// Gotta do this here. We haven't gotten to load the whole lexeme yet, but we have the ID and the sense reference.
									// It wouldn't hurt to use the LemmaBoss's multiple dictionaries, but that's generally reserved for Inference class rules.
									lemmaBoss.AddLexemeBlindly(newLexeme);
									break;
								}
								case "Sense":
								case "S":
								{
									while (xr.MoveToNextAttribute()) 
									{
										if (xr.Name == "ID")
										{
											// A parteme may hold at most one sense. A second ID
											// attribute or element makes the load fail.
											if (newParteme.Sense != null)
												throw new Exception("Attempting to add multiple senses for a parteme.");

											newParteme.Sense = lemmaBoss.ParentModel.GetSense(Convert.ToInt32 (xr.Value));
										}
									}

									break;
								}
								case "Irregular":
								case "I":
								{
									if (irregularList == null)
										irregularList = new List<Irregular>();

									Irregular newIrregular = Irregular.LoadFromXML(xr);
									irregularList.Add(newIrregular);
									break;
								}
								case "Phonology":
								case "G":
								{
									if (phonologyList == null)
										phonologyList = new List<Phonology>();

									Phonology newPhonology = Phonology.LoadFromXML(xr);
									phonologyList.Add(newPhonology);
									break;
								}
								case "Tags":
								case "Ts":
								{
									newParteme.Tags = lemmaBoss.ParentModel.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
									break;
								}
								case "Tag":
								case "T":
								{
									Tag newTag = lemmaBoss.ParentModel.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
									deferTagList.Add(newTag);
									break;
								}
								default:
								{
									// Unknown elements are skipped only when there is no context.
									// Otherwise they are rejected.
									if (context == null)
										newParteme.DiscardFromXML(xr);
									else
										throw new Exception ("Illegal XML");
									break;
								}
							}
							break;
						}

						case System.Xml.XmlNodeType.EndElement:
						{
							// The parteme's closing tag ends the loop. A nested element that has
							// its own end tag, such as a Lexeme read by its own loader, must
							// consume that end tag itself, or this loop stops early.
							isEmptyElement = true;
							break;
						}
					}
				}

				if (deferTagList.Count > 0)
					newParteme.AddTagsBlindly(deferTagList);

				if (irregularList != null && irregularList.Count > 0)
					newParteme.Irregulars = irregularList.ToArray();

				if (phonologyList != null && phonologyList.Count > 0)
					newParteme.Phonologies = phonologyList.ToArray();

				if (lexemeList.Count > 0) 
					newParteme.Lexemes = lexemeList.ToArray();
			}
			catch
			{
				string errorMessage = string.Format ("Parteme: {0}\r\nXML Line: {1}", newParteme.ID, xr.LineNumber);
				throw new Exception(errorMessage);
			}

			// The phonology links are resolved only after Lexemes is assigned above, and only when
			// a context is given.
			if (newParteme.HasPhonologies && context != null)
			{
				newParteme.ResolvePhonologyLexemes();
			}

			return newParteme;
		}

		public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
		{
			this.SaveCommonToBinary (bw, version, context);

			// The field order and the version checks must match LoadFromBinary exactly: POS,
			// Qualifier (version 13 and later), Frequency, irregulars, phonologies (version 16 and
			// later), lexemes, the legacy sense (below version 14), then tags.
			bw.Write ((uint)POS);
			if (version >= 13)
				bw.Write((uint)Qualifier);

			bw.Write (Frequency);

			// Counts are written as Int16, so more than 32767 entries would overflow the length
			// field.
			bw.Write ((Int16)IrregularCount);
			if (HasIrregulars)
			{
				foreach (Irregular thisIrregular in this.Irregulars)
					thisIrregular.SaveToBinary(bw, version);
			}

			if (version >= 16)			// Must skip phonology on older versions.
			{
				bw.Write((Int16)PhonologyCount);
				if (HasPhonologies)
				{
					foreach (Phonology thisPhonology in this.Phonologies)
						thisPhonology.SaveToBinary(bw, version);
				}
			}

			if (context.SkipLexemeList)
				bw.Write ((Int16)0);
			else 
			{
				// When unflagged tokens are skipped, the count is worked out first, so the length
				// prefix matches the lexemes actually written.
				int localLexemeCount = LexemeCount;
				if (context.SkipUnflaggedTokens && localLexemeCount > 0)
				{
					localLexemeCount = 0;
					foreach (Lexeme thisLexeme in Lexemes)
					{
						if (thisLexeme.IsFlagged) 
							localLexemeCount++;
					}
				}

				bw.Write((Int16)localLexemeCount);
				if (localLexemeCount > 0)
				{
					foreach (Lexeme thisLexeme in Lexemes)
					{
						if (context.SkipUnflaggedTokens && thisLexeme.IsFlagged == false) continue;

						thisLexeme.SaveToBinary (bw, version, context);
					}
				}
			}

			// Formats before version 14 stored an optional sense as a 0 or 1 count followed by its
			// ID.
			if (version < 14)
			{
				if (Sense == null)
					bw.Write((Int16)0);
				else
					bw.Write((Int16)1);

				if (Sense != null)
					bw.Write (Sense.ID);
			}

			TagBoss.SaveTagsToBinary(bw, version, this.Tags, context);
		}

		/// <summary>
		/// The primary index has to have been loaded before this is called, since it grabs back array indexes.
		/// </summary>
		/// <param name="br"></param>
		/// <returns></returns>
		public void LoadFromBinary(BinaryReader br, int version, LemmaBoss lemmaBoss, SerializationContext context)
		{
			this.LoadCommonFromBinary (br, version, context);

			POS = (PartOfSpeech)br.ReadUInt32();
			if (version >= 13) 
				Qualifier = (QualifierEnum)br.ReadUInt32 ();

			Frequency = br.ReadInt32 ();

			int irregularCount = br.ReadInt16 ();
			if (irregularCount > 0)
			{
				Irregulars = new Irregular[irregularCount];
				for (int i = 0; i < irregularCount; i++)
				{
					// The placeholder arguments are filled in by LoadFromBinary.
					Irregular newIrregular = new Irregular(null as string, null as string);
					newIrregular.LoadFromBinary(br, version);

					Irregulars [i] = newIrregular;
				}
			}

			if (version >= 16)
			{
				int phonologyCount = br.ReadInt16 ();
				if (phonologyCount > 0)
				{
					Phonologies = new Phonology[phonologyCount];
					for (int i = 0; i < phonologyCount; i++)
					{
						Phonology newPhonology = new Phonology();
						newPhonology.LoadFromBinary(br, version);

						Phonologies [i] = newPhonology;
					}
				}
			}

			int localLexemeCount = br.ReadInt16 ();
			if (localLexemeCount > 0)
			{
				Lexemes = new Lexeme[localLexemeCount];
				for (int i = 0; i < localLexemeCount; i++)
				{
					Lexeme newLexeme = new Lexeme(0, ParentModel);
					newLexeme.ParentParteme = this;
					newLexeme.LoadFromBinary(br, version, context);

					// Again gotta do this here. We haven't gotten to load the whole lexeme yet, but we have the ID and the sense reference.
					lemmaBoss.AddLexemeBlindly(newLexeme);

					Lexemes [i] = newLexeme;
				}
			}

			if (version < 14)
			{
				int senseCount = br.ReadInt16 ();
				if (senseCount > 1)
					throw new Exception("Attempting to load multiple senses for a parteme.");
				else if (senseCount == 1)
				{
					int senseID = br.ReadInt32 ();
					this.Sense = ParentModel.GetSense(senseID);
				}
			}

			Tags = ParentModel.TagBoss.LoadTagsFromBinary (br, version, context);

			// The phonology lexemes can be resolved only after the lexemes have been read.
			if (this.HasPhonologies)
				this.ResolvePhonologyLexemes();
		}

		public void ImportNewPartemeInfo(Parteme newParteme, List<Tag> tagExclusionList, List<Tag> tagInclusionList, LemmaBoss lemmaBoss)
		{
			Parteme originalParteme = this;
			this.ImportNewTokenInfo(newParteme, tagExclusionList, tagInclusionList);

			// Replace any irregulars we've already got...or don't eh? You run into annoying issues here where you have 2 things that are basically the same - even if
			// you're not creating parentheticals, like say "kite (plural kytes) (verb)" and "kite (plural kytes) (noun).
			if (newParteme.HasIrregulars)
			{
				// The existing irregulars are unindexed before the merge and the whole set is
				// re-indexed afterwards, so the index never holds a stale entry. Duplicates,
				// judged by IsEqual among irregulars of the same literal inflection type, are
				// skipped.
				if (originalParteme.HasIrregulars)
					lemmaBoss.UnindexPartemeIrregulars(originalParteme, true);

				foreach (Irregular newIrregular in newParteme.Irregulars)
				{
					bool isLiteralDuplicate = false;

					List<Irregular> existingIrregularList = originalParteme.GetLiteralIrregularList(newIrregular.InflectionType);
					if (existingIrregularList != null && existingIrregularList.Count > 0)
					{
						foreach (Irregular existingIrregular in existingIrregularList)
						{
							if (newIrregular.IsEqual(existingIrregular))
							{
								isLiteralDuplicate = true;
								break;
							}
						}
					}

					if (!isLiteralDuplicate) 
						originalParteme.AddIrregular(newIrregular);
				}

				lemmaBoss.IndexPartemeIrregulars(originalParteme);
			}

			if (newParteme.HasPhonologies)
			{
				// Phonologies are merged the same way as irregulars: unindex, add the ones that
				// are not duplicates, then re-index.
				if (originalParteme.HasPhonologies)
					lemmaBoss.UnindexPartemePhonologies(originalParteme, true);

				foreach (Phonology newPhonology in newParteme.Phonologies)
				{
					bool isLiteralDuplicate = false;

					List<Phonology> existingPhonologyList = originalParteme.GetLiteralPhonologyList (newPhonology.InflectionType);
					if (existingPhonologyList != null && existingPhonologyList.Count > 0)
					{
						foreach (Phonology existingPhonology in existingPhonologyList)
						{
							if (newPhonology.IsEqual(existingPhonology))
							{
								isLiteralDuplicate = true;
								break;
							}
						}
					}

					if (!isLiteralDuplicate)
						originalParteme.AddPhonology(newPhonology);
				}

				// This runs after all additions, so new phonologies that point to placeholder
				// lexemes are bound before they are re-indexed.
				ResolvePhonologyLexemes();
				lemmaBoss.IndexPartemePhonologies(originalParteme);
			}
		}

		public void ResolvePhonologyLexemes()
		{
			if (!HasPhonologies) return;
			// Only phonologies that point to a placeholder lexeme are rebound, by ID, to this
			// parteme's lexemes. The message is logged and the heteronym flag is set for every
			// such phonology, whether or not a lexeme was found. A failed lookup leaves Lexeme
			// null.
			foreach (Phonology thisPhonology  in this.Phonologies)
			{
				if (thisPhonology.Lexeme == null) continue;
				if (!thisPhonology.Lexeme.IsPlaceholder) continue;
				
				thisPhonology.Lexeme = this.GetLexemeFromID(thisPhonology.Lexeme.ID);
				Console.WriteLine ("Couldn't find matching phonology lexeme: {0}", thisPhonology);
				SetFlag(TokenFlagsEnum.IsHeteronym, true);
			}
		}

		/// <summary>
		/// Determines whether we have a match between a given part of speech. Since a part of speech is a bit mask, we'll be comparing them
		/// in our code a lot.
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public bool MatchesPOS(PartOfSpeech pos)
		{
			// POS is a bit mask, so any shared bit counts as a match.
			if (((uint)this.POS & (uint)pos) > 0) return true;
			return false;
		}

		/// <summary>
		/// Determines whether the parteme matches a particular qualifier.
		/// </summary>
		/// <param name="qualifier"></param>
		/// <returns></returns>
		public bool MatchesQualifier(QualifierEnum qualifier)
		{
			// Anything matches every qualifier. Otherwise the qualifiers must be equal or share at
			// least one bit.
			if (qualifier == QualifierEnum.Anything) return true;
			if (qualifier == Qualifier) return true;
			if (((uint)Qualifier & (uint)qualifier) <= 0) return false;
			return true;
		}

		public int GetRawLexemeFrequency(Lexeme targetLexeme)
		{
			// With a single lexeme the parteme total is returned as is, even in normalized mode
			// and whatever that lexeme's own count says.
			if (LexemeCount == 1) return this.Frequency;	// short circuiting

			if (IsNormalized)
			{
				// In normalized mode a zero lexeme count is reported as 1, never 0.
				if (targetLexeme.Frequency != 0)	// We had one or two cases where we made this 0 by mistake.
					return targetLexeme.Frequency;

				return 1;
			}

			// Sum of every lexeme's count, viable or not.
			int cE = 0;

			// Get the aggregate total for all the lexemes. This value can be different than the frequency, and often is, because
			// we decline that some of our lexemes are actually "viable," meaning capable of representation, and then filter them 
			// out of the counts.
			foreach (Lexeme thisLexeme in this.Lexemes)
			{
				cE += thisLexeme.Frequency;
			}

			// When the lexeme counts already add up to the parteme total, they are used unscaled.
			if (cE == this.Frequency)
				return targetLexeme.Frequency;

			int frequencyIncrement = 0;
			// Unnormalized counts are scaled to the parteme total. Example: parteme Frequency 100,
			// lexeme counts 3 and 1 (cE 4) gives 75 and 25; with cE 0 and 3 lexemes each gets 100
			// / 3 = 33.
			if (cE == 0) 
				frequencyIncrement = this.Frequency / LexemeCount; 
			else 
				frequencyIncrement = this.Frequency * targetLexeme.Frequency / cE;

			// Integer division can round down to 0, so the result is at least 1 for any positive
			// parteme total.
			if (frequencyIncrement == 0) frequencyIncrement = 1;

			return frequencyIncrement;
		}

		public Lexeme GetLexemeFromID(int lexemeID)
		{
			if (LexemeCount == 0) return null;
			foreach (Lexeme thisLexeme in Lexemes)
			{
				if (thisLexeme.ID == lexemeID) return thisLexeme;
			}

			return null;
		}

		public Lexeme GetLexemeFromSenseID(int senseID)
		{
			if (LexemeCount == 0) return null;
			foreach (Lexeme thisLexeme in Lexemes)
			{
				if (thisLexeme.Sense != null && thisLexeme.Sense.ID == senseID) return thisLexeme;
			}

			return null;
		}

		/// <summary>
		/// This can be different than GetLexemeFromSenseID because 2 lexemes can point to the same symbol.
		/// </summary>
		/// <param name="sense"></param>
		/// <returns></returns>
		public Lexeme GetLexemeFromSense(Sense sense)
		{
			if (LexemeCount == 0) return null;
			foreach (Lexeme thisLexeme in Lexemes)
			{
				if (thisLexeme.Sense == sense) return thisLexeme;
			}

			return null;

		}

		/// <summary>
		/// This is mostly a boolean test.
		/// </summary>
		/// <param name="localSymbolID"></param>
		/// <returns></returns>
		public bool HasLexemeByID(int localLexemeID)
		{
			if (LexemeCount == 0) return false;

			foreach (Lexeme thisLexeme in Lexemes)
			{
				if (thisLexeme.ID == localLexemeID) return true;
			}

			return false;
		}

		public void SortLexemes()
		{
			if (LexemeCount == 0) return;

			Array.Sort (Lexemes, Lexeme.CompareByFrequencyThenSymbolIDThenSenseID);
		}

		/// <summary>
		/// Makes sure frequency counts are defined and legitimate.
		/// </summary>
		public void Normalize (Language language)
		{
			// Excess entries are forbidden. A parteme can only be one, not many.
			if (IrregularCount > 1)
				Irregulars = Irregular.NormalizeIrregulars(Irregulars);

			if (PhonologyCount > 1)
				Phonologies = Phonology.NormalizePhonologies(Phonologies);

			if (LexemeCount > 1)
			{
				// This is purely for prosaic purposes, but since we're already computing the canonical value, there's
				// no reason not to reap the benefits of branch prediction by having the canonical variant last.
				Lexeme canonicalLexeme = ImplicitlyCanonicalLexeme;
				// The first lexeme without a sense is moved to the end. Because a lexeme is
				// removed from the list and added back, the count stays the same.
				if (canonicalLexeme != null)
				{
					List<Lexeme> workLexemeList = new List<Lexeme>(Lexemes);
					workLexemeList.Remove(canonicalLexeme);
					workLexemeList.Add(canonicalLexeme);

					Lexemes = workLexemeList.ToArray();
				}
			}

			// Every lexeme is normalized before base.Normalize.
			if (LexemeCount > 0)
			{
				foreach (Lexeme thisLexeme in Lexemes)
					thisLexeme.Normalize();
			}
			else if (LexemeCount == 0)
			{
				// A parteme with no lexemes is only logged with the language and label; it is not
				// removed.
				Console.WriteLine ("{0} {1}", language.EnglishName, this.SafetyLabel);
			}

			base.Normalize ();
		}
	}
}
