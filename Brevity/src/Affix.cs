/*
 * Holds one affix rule that rewrites a word by replacing a pattern at its end, or at its start
 * when IsPrefix is set, and produces inflected or root forms from it. The constructor reads an
 * optional leading digit as a required syllable count and drops a leading '-' from each side.
 * ApplyTransform, ApplyReverseTransform, GenerateInflectedForm and GenerateRootForm choose a
 * direction, and for phrases which word to change. Each of them ends in GenerateSpecifiedForm,
 * which matches the pattern with its marker classes, builds the result, copies matched letters
 * back into markers and, for German and Dutch, inserts or removes "ge". Language flags and
 * part-of-speech tags come from ParentInflection and its ParentInflector, so ParentInflection must
 * be set before any transform or ToString call; the static Spanish helpers at the end use no
 * instance state.
 */
using System;
using System.Text;


namespace Brevity
{

	////////////////////////////////////////////////////////////////////////////
	//// Class "Affix"

	////////
	////  Class:  "Affix"
	////
	public class Affix
	{


		////////
		////  Public member variables
		////

		////  IsPrefix  /////
		public bool IsPrefix
		{
			// When true, GenerateSpecifiedForm matches the pattern at index 0 and replaces the
			// start of the word; when false it matches at the end. The constructor strips a
			// leading '-' but never sets this, so it stays false unless a caller assigns it.
			get;
			set;
		}

		////  SourceString  /////
		public string SourceString
		{
			// Source side of the rule after the constructor removed an optional leading digit and
			// '-'. In the forward direction it is the pattern matched against the word; in reverse
			// it is the replacement. Uppercase letters and some symbols in it are markers (see
			// IsMarker), while other characters match literally and case-sensitively.
			get;
			set;
		}

		////  TargetString  /////
		public string TargetString
		{
			// Replacement in the forward direction and pattern in reverse. When the replacement
			// side contains a space, GenerateSpecifiedForm splits off everything up to and
			// including the last space and puts it in front of the result.
			get;
			set;
		}

		////  Qualifier  /////
		public QualifierEnum Qualifier
		{
			// Bit flags tested by HasQualifier and MatchesQualifier; the Dutch "ge" handling in
			// GenerateSpecifiedForm runs only when Group3 or Group4 matches.
			get;
			set;
		}

		////  ParentInflection  /////
		public Inflection ParentInflection
		{
			// Owner of this rule; it supplies SourcePOS and TargetPOS, IsInflection, IsReversible
			// and the ParentInflector whose language flags steer matching and output.
			get;
			set;
		}

		////  TargetSyllableCount  /////
		public int TargetSyllableCount
		{
			// Zero unless the source string began with a digit. When positive, forward transforms
			// reject any word whose GetSyllableCount differs; for example, source "2-le" gives a
			// count of 2 and SourceString "le".
			get;
			private set;
		}

		////  ParentLanguage  /////
		public Language ParentLanguage
		{
			get
			{
				// Reaches through ParentInflection and its inflector, so it needs both to be set.
				return ParentInflection.ParentInflector.ParentLanguage;
			}
		}

		////  HasQualifier  /////
		public bool HasQualifier
		{
			get
			{
				// True when Qualifier shares at least one bit with QualifierEnum.Grouped.
				return ((Qualifier & QualifierEnum.Grouped) != 0);
			}
		}


		////////////////////////////////////////////////////////////////////////
		//// Methods

		////////
		////  Affix ():  Constructor
		////
		public Affix(string sourceString, string targetString, QualifierEnum defaultQualifier)
		{
			// Parse syllable count
			if (sourceString.Length > 0 && Char.IsDigit(sourceString[0]))
			{
				// Only the first character is read, so "12x" gives a count of 1 and leaves "2x" as
				// the source. A '0' here is consumed as a count of zero, which means a rule cannot
				// start its source with the '0' or '4' marker unless a '-' comes first.
				TargetSyllableCount = Int32.Parse(sourceString[0].ToString());
				sourceString = sourceString.Substring(1);
			}

			// Parse if it is a prefix or suffix
			if (sourceString.Length > 0 && sourceString[0] == '-')
			{
				// The '-' is removed independently on each side and does not change IsPrefix. Null
				// arguments are not accepted, since .Length is read on both.
				SourceString = sourceString.Substring(1);
			}
			else
			{
				SourceString = sourceString;
			}
			if (targetString.Length > 0 && targetString[0] == '-')
			{
				TargetString = targetString.Substring(1);
			}
			else
			{
				TargetString = targetString;
			}
			// The caller's default can be replaced later through the public setter.
			Qualifier = defaultQualifier;
		}



		////////
		////  ToString():  
		////
		public override string ToString()
		{
			// Produces "source > target sourcePOS > targetPOS", so ParentInflection must be set.
			return String.Format("{0} > {1} {2} > {3}", SourceString, TargetString, ParentInflection.SourcePOS, ParentInflection.TargetPOS);
		}



		////////
		////  MatchesQualifier()
		////
		public bool MatchesQualifier(QualifierEnum testQualifier)
		{
			// Succeeds when the tested flags share a bit with this rule's Qualifier.
			if ((testQualifier & Qualifier) != 0)
			{
				return true;
			}
			// Tested flags carrying no Grouped bit match every rule; so the result is false only
			// when the test has Grouped bits that Qualifier lacks.
			if ((testQualifier & QualifierEnum.Grouped) == 0)
			{
				return true;
			}
			return false;
		}



		////////
		////  IsMarker():  
		////
		public bool IsMarker(char ch)
		{
			// The characters accepted here stand for classes of letters in a rule string rather
			// than for themselves; GenerateSpecifiedForm tests each one against the word and later
			// copies the matched letter into the output at the same marker. The test is
			// case-sensitive, so lowercase letters in rules are always literal.
			if (ch == 'A' ||    // Any alpha
				ch == 'V' ||    // Any vowel
				ch == 'C' ||    // Any consonant
				ch == 'D' ||    // A double consonant
				ch == 'R' ||    // A double vowel
				ch == '0' ||    // No char
				ch == 'S' ||    // Any sibilant
				ch == 'W' ||    // Any vowel
				ch == '^' ||    // Any unaccented monosyllabic vowel
				ch == '/' ||    // Any Spanish acute vowel
				ch == 'U' ||    // Any German umlaut vowel
				ch == '|' ||    // One of l,m,n,r, or h not preceded by c or t
				ch == 'L' ||    // Any liquid
				ch == '!' ||    // Any consonant except l,m,n,r; h only when preceded by c or t
				ch == '%' ||    // A 'h' preceded by 'c' or 't'
				ch == '4' ||    // An 'h' preceded by 'c' or 't'
				ch == 'M' ||    // Any nasal
				ch == '#')     // Any fricate
			{
				return true;
			}
			return false;
		}



		////////
		////  IsExtendedVowel():  
		////
		////b  This function is used in the case of stemming only, to check for non-valid words.  The words generated
		////l  cannot have a typical vowel in them or something is wrong.
		public bool IsExtendedVowel(char ch)
		{
			// Used on the finished result of a non-phonological transform: a result without any
			// character accepted here is rejected. Only lowercase 'y' is added, and only when the
			// inflector allows it.
			if (ParentInflection.ParentInflector.AllowYAsVowel)
			{
				if (ch == 'y' || IsVowel(ch))
				{
					return true;
				}
				return false;
			}
			else
			{
				return IsVowel(ch);
			}
		}



		////////
		////  IsVowel():  
		////
		public bool IsVowel(char ch)
		{
			// Lowercasing first lets uppercase A, E, I, O, U count as vowels.
			ch = Char.ToLower(ch);

			if (ch == 'a' || ch == 'e' || ch == 'i' || ch == 'o' || ch == 'u')
			{
				return true;
			}

			// A few special chars
			if (ch >= 'a' && ch <= 'z')
			{
				// Every other ASCII letter is a consonant; ParentInflection is read only for
				// characters outside a–z and the apostrophe, so plain ASCII words can be tested
				// without an owner.
				return false;
			}
			else if (ch == '\'')
			{
				return false;
			}
			else if (ParentInflection.ParentInflector.IsEnglish)
			{
				// In English nothing outside a–z counts as a vowel except this one code.
				if (ch == 233)
				{
					// E acute is the only special char considered a vowel in English
					return true;
				}
				return false;
			}
			else
			{
				// Other languages accept a fixed list of codes above the ASCII range; any other
				// character, such as a digit or '-', returns false.
				if (ch == 225 || ch == 224 || ch == 226 || ch == 228 || ch == 229)
				{
					return true;
				}
				else if (ch == 230)
				{
					return true;
				}
				else if (ch == 233 || ch == 232 || ch == 234 || ch == 235)
				{
					return true;
				}
				else if (ch == 237 || ch == 236 || ch == 238 || ch == 239)
				{
					return true;
				}
				else if (ch == 243 || ch == 242 || ch == 244 || ch == 246 || ch == 248)
				{
					return true;
				}
				else if (ch == 250 || ch == 249 || ch == 251 || ch == 252)
				{
					return true;
				}
				return false;
			}
		}



		//////
		////  GetSyllableCount():
		////
		public int GetSyllableCount(string entry)
		{
			// Counts vowel groups: the result is 1 plus each later switch from non-vowel to vowel,
			// so a word with no vowels still yields 1. For example "table" gives 2: 'a' is the
			// first group, then the final 'e' after "bl" counts as a vowel and adds one. "make"
			// gives 1, because a final 'e' after a consonant other than the 'l' case is silent. An
			// empty entry throws at the first index read.
			bool isVowel;

			// Initial settings
			int syllableCount = 1;

			// Exceptions to standard pattern matching
			string tempEntry = entry.ToLower();
			// Each replacement inserts 'z' between two vowels so they are scanned as two groups;
			// every occurrence is replaced. For example "fluent" becomes "fluzent" and counts 2.
			if (tempEntry.Contains("ue") && !tempEntry.EndsWith("ue") && !tempEntry.EndsWith("uel"))
			{
				tempEntry = tempEntry.Replace("ue", "uze");
			}
			if (tempEntry.Contains("eo"))
			{
				tempEntry = tempEntry.Replace("eo", "ezo");
			}
			if (tempEntry.Contains("ua") && !tempEntry.EndsWith("dual"))
			{
				tempEntry = tempEntry.Replace("ua", "uza");
			}
			if (tempEntry.Contains("uous"))
			{
				tempEntry = tempEntry.Replace("uous", "uzous");
			}
			if (tempEntry.Contains("ious") && !tempEntry.Contains("xious") && !tempEntry.Contains("cious"))
			{
				tempEntry = tempEntry.Replace("ious", "izous");
			}

			// Prepare for scanning
			bool previousIsVowel = IsVowel(tempEntry[0]);
			// currentIsVowel true means the word began with a consonant and the first vowel group,
			// already counted in the initial 1, has not been reached; previousIsVowel then tracks
			// whether the last character was a vowel.
			bool currentIsVowel = !previousIsVowel;

			// Scan each char in word
			for (int charIndex = 1; charIndex < tempEntry.Length; charIndex++)
			{
				// A 'y' after a non-vowel is a vowel when it ends the word or is followed by a
				// non-vowel, so "happy" counts 2. A 'y' in the first position never reaches this
				// rule and is judged by IsVowel as a consonant.
				if (tempEntry[charIndex] == 'y')
				{
					if (charIndex == tempEntry.Length - 1 && !IsVowel(tempEntry[charIndex - 1]))
					{
						isVowel = true;
					}
					else if (charIndex < tempEntry.Length - 1 && !IsVowel(tempEntry[charIndex - 1]) && !IsVowel(tempEntry[charIndex + 1]))
					{
						isVowel = true;
					}
					else
					{
						isVowel = false;
					}
				}
				else if (tempEntry[charIndex] == 'e' && !previousIsVowel)
				{
					// A final 'e' after a consonant is silent, except after an 'l' that follows
					// another consonant at index 3 or later, as in "table" or "able".
					if (charIndex == tempEntry.Length - 1 && !IsVowel(tempEntry[charIndex - 1]))
					{
						if (charIndex > 2 && tempEntry[charIndex - 1] == 'l' && !IsVowel(tempEntry[charIndex - 2]))
						{
							isVowel = true;
						}
						else
						{
							isVowel = false;
						}
					}
					else
					{
						isVowel = true;
					}
				}
				else
				{
					isVowel = IsVowel(tempEntry[charIndex]);
				}

				// The first vowel group only clears the start state and does not add a syllable,
				// since the initial count already covers it.
				if (currentIsVowel)
				{
					if (isVowel == true)
					{
						currentIsVowel = false;
						previousIsVowel = true;
					}
				}
				else
				{
					// After a vowel a consonant ends the group; after a consonant a vowel starts a
					// new group and adds one.
					if (previousIsVowel == true)
					{
						if (isVowel == false)
						{
							previousIsVowel = false;
						}
					}
					else
					{
						if (isVowel == true)
						{
							previousIsVowel = true;
							syllableCount++;
						}
					}
				}
			}

			return syllableCount;
		}




		////////
		////  GenerateSpecifiedForm ():  
		////
		private string GenerateSpecifiedForm (string wordString, bool reverseTransform, bool isInflection)
		{
		// Core of every transform. It picks pattern and replacement by direction, rejects on any
		// mismatch by returning null, builds prefix-side or suffix-side output, fills marker
		// positions from the word, requires a vowel in the result, then applies the German or
		// Dutch "ge" rules or the plain prefix string. reverseTransform swaps SourceString and
		// TargetString; isInflection false enables the whole-word restriction below.
		char ch;
			string specificString;
			string generalString;
			string prefixString = null;
			StringBuilder resultString = new StringBuilder(25);

			// If we are applying a root form match and the syllable count does not match, return failure
			if (! reverseTransform && TargetSyllableCount > 0 && GetSyllableCount(wordString) != TargetSyllableCount)
			{
				// The syllable check applies only in the forward direction and only when the
				// constructor read a count.
				return null;
			}

			// Make sure that the word is of sufficient length
			int wordLength = wordString.Length;

			////  Assign string values based on reverseTransform
			if (reverseTransform)
			{
				// In reverse the target side becomes the pattern and the source side the
				// replacement.
				specificString = this.TargetString;
				generalString = this.SourceString;
			}
			else
			{
				specificString = this.SourceString;
				generalString = this.TargetString;
			}

			////  Prefix values
			if (generalString.Contains (" "))
			{
				// For example a replacement "x y" gives prefixString "x " and replacement "y";
				// only the part after the last space takes part in matching and marker copying.
				int spaceIndex = generalString.LastIndexOf (' ');
				prefixString = generalString.Substring (0, spaceIndex+1);
				generalString = generalString.Substring (spaceIndex + 1);
			}

			////  Iterators and counters
			int specificLength;
			// A null pattern counts as empty, which matches any word and simply appends or
			// prepends the replacement.
			if (specificString != null)
			{
				specificLength = specificString.Length;
			}
			else
			{
				specificLength = 0;
			}


			// A pattern longer than the word cannot match.
			if (specificLength > wordLength)
			{
				return null;
			}


			////  Monosyllabile words cannot be transformed with a root form transform.
			if (! isInflection && specificLength > 0 && specificLength == wordLength)
			{
				// When a root-form pattern covers the whole word, only a pattern starting with C,
				// V, ^ or / and at least five characters long, or one starting with '0', may
				// continue. For example "ing" against "ing" returns null because 'i' is none of
				// these.
				ch = specificString[0];
				if (ch == 'C' || ch == 'V' || ch == '^' || ch == '/')
				{
					if (specificLength < 5)
					{
						return null;
					}
				}
				else if (ch != '0')
				{
					return null;
				}
			}



			int i;
			int specIndex = 0;
			if (! IsPrefix)
			{
				// Start of the suffix pattern inside the word: for "walked" (6) and pattern "ed"
				// (2) it is 4. Prefix patterns start at 0.
				specIndex = wordLength - specificLength;
			}

			// Iterate through each word char and confirm whether the transformation should be applied
			char separator = '\0';
			char nextChar = '\0';

			bool isLinguistic = false;
			bool isPhonological = ParentInflection.ParentInflector.IsPhonological;

			// A suffix that directly follows an apostrophe or hyphen is never replaced.
			if (specIndex > 0)
			{
				ch = wordString[specIndex - 1];
				if (ch == '\'' || ch == '-')
				{
					return null;
				}
			}

			char temp;
			// Each pattern character is tested against the word character in the same position;
			// any failed test returns null at once.
			for (i = 0; i < specificLength; i++)
			{
				temp = specificString[i];
				ch = wordString[specIndex + i];

				// In phonological mode every pattern character, markers included, must equal the
				// word character exactly.
				if (isPhonological || IsMarker(temp) == false)
				{
					if (temp != ch)
					{
						return null;
					}
				}
				else
				{
					////  Mark that a marker has been encountered for later in this method
					isLinguistic = true; 

					// Reaching this branch sets isLinguistic, which later triggers copying matched
					// letters into the replacement's markers.
					if (temp == 'A')
					{
						if (! Char.IsLetter(ch))
						{
							return null;
						}
					}

					else if (temp == 'V' || temp == 'W')
					{
						if (IsVowel(ch) == false)
						{
							return null;
						}
					}

					else if (temp == '^')
					{
						if (IsVowel(ch) == false)
						{
							return null;
						}
						// HasTerminalAccent returns false for every word, so '^' accepts exactly
						// what 'V' accepts.
						if (this.HasTerminalAccent(wordString))
						{
							return null;
						}
					}

					else if (temp == '/')
					{
						if (IsVowel(ch) == false)
						{
							return null;
						}
						// After lowercasing, only the five acute vowels listed here pass.
						ch = Char.ToLower(ch);
						if (ch != 'á' && ch != 'é' && ch != 'í' && ch != 'ó' && ch != 'ú')
						{
							return null;
						}
					}

					else if (temp == 'U')
					{
						ch = Char.ToLower(ch);
						if (ch != 'ä' && ch != 'ë' && ch != 'ï' && ch != 'ö' && ch != 'ü')
						{
							return null;
						}
					}

					else if (temp == 'C' || temp == 'S')
					{
						if (! Char.IsLetter(ch) || IsVowel(ch) == true)
						{
							return null;
						}
					}

					else if (temp =='|')
					{
						// An 'h' is rejected when the look-back finds c or t before it; any other
						// character must be l, m, n or r.
						ch = Char.ToLower(ch);
						if (ch == 'h')
						{
							if (specIndex + i - 1 > 0)
							{
								char temp2 = Char.ToLower(wordString[specIndex + i - 1]);
								if (temp2 == 'c' || temp2 == 't')
								{
									return null;
								}
							}
						}
						else
						{
							if (ch != 'l' && ch != 'm' && ch != 'n' && ch != 'r')
							{
								return null;
							}
						}
					}

					else if (temp =='!')
					{
						// Requires a consonant letter other than l, m, n and r; an 'h' passes only
						// when the word character before it, even one outside the matched pattern,
						// is c or t, and an 'h' at index 0 passes unchecked.
						if (! Char.IsLetter(ch) || IsVowel(ch) == true)
						{
							return null;
						}
						ch = Char.ToLower(ch);
						if (ch == 'h')
						{
							if (specIndex + i - 1 >= 0)
							{
								char temp2 = Char.ToLower(wordString[specIndex + i - 1]);
								if (temp2 != 'c' && temp2 != 't')
								{
									return null;
								}
							}
						}
						else
						{
							if (ch == 'l' || ch == 'm' || ch == 'n' || ch == 'r')
							{
								return null;
							}
						}
					}

					else if (temp =='%')
					{
						// '%' works in pairs: the first records any character, the second must be
						// 'h' with c or t recorded, then the state resets. An unpaired '%' leaves
						// nextChar set and the match fails after the loop.
						if (nextChar == '\0')
						{
							nextChar = Char.ToLower(ch);
						}
						else
						{
							if (Char.ToLower(ch) != 'h')
							{
								return null;
							}
							else
							{
								if (nextChar != 'c'  && nextChar != 't')
								{
									return null;
								}
								else
								{
									nextChar = '\0';
								}
							}
						}
					}

					else if (temp =='4')
					{
						// Accepts only an 'h' whose preceding word character is c or t; an 'h' at
						// index 0 fails.
						if (Char.ToLower(ch) != 'h')
						{
							return null;
						}
						else
						{
							if (specIndex + i - 1 < 0)
							{
								return null;
							}
							char temp2 = Char.ToLower(wordString[specIndex + i - 1]);
							if (temp2 != 'c'  && temp2 != 't')
							{
								return null;
							}
						}
					}

					else if (temp == 'L')
					{
						ch = Char.ToLower(ch);
						if (ch != 'r' && ch != 'l')
						{
							return null;
						}
					}

					else if (temp == 'M')
					{
						ch = Char.ToLower(ch);
						if (ch != 'm' && ch != 'n')
						{
							return null;
						}
					}

					else if (temp == '#')
					{
						// Code 223 is accepted as is; any other character must be s, x or z after
						// lowercasing.
						if (ch != (char)223) // Small sharp s (German)
						{
							ch = Char.ToLower(ch);
							if (ch !='s' && ch !='x' && ch !='z')
							{
								return null;
							}
						}
					}

					else if (temp == 'D')
					{
						if (! Char.IsLetter(ch))
						{
							return null;
						}
						if (IsVowel(ch) == true)
						{
							return null;
						}
						// 'D' and 'R' work in pairs through separator: the first records the
						// letter, the second must equal it, so "DD" matches "tt" but not "tp". The
						// two markers share one separator.
						if (separator == 0)
						{
							separator = ch;
						}
						else
						{
							if (ch != separator)
							{
								return null;
							}
							separator = '\0';
						}
					}

					else if (temp == 'R')
					{
						if (! Char.IsLetter(ch))
						{
							return null;
						}
						if (! IsVowel(ch))
						{
							return null;
						}
						if (separator == 0)
						{
							separator = ch;
						}
						else
						{
							if (ch != separator)
							{
								return null;
							}
							separator = '\0';
						}
					}

					else if (temp == '0')
					{
						// '0' matches only at the very start of the word and only a non-vowel.
						if ((specIndex + i) != 0)
						{
							return null;
						}
						if (IsVowel(ch))
						{
							return null;
						}
					}
				}
			}

			// A leftover separator or nextChar means a 'D', 'R' or '%' pair was left incomplete,
			// so the match fails.
			if (separator != 0)
			{
				return null;
			}
			if (nextChar != 0)
			{
				return null;
			}


			////  Process the full transform and append the transformed string to StringBuilder
			if (this.IsPrefix)
			{
				// Prefix rule: replacement followed by the word minus its matched start.
				resultString.Append(generalString);
				resultString.Append(wordString.Substring(specificLength));
			}
			else
			{
				string tempString;
				if (specIndex < wordLength)
				{
					// Suffix rule: the word before the pattern followed by the replacement; when
					// the pattern is empty specIndex equals the word length and the whole word is
					// kept.
					tempString = wordString.Substring(0, specIndex);
				}
				else
				{
					tempString = wordString;
				}
				resultString.Append(tempString);
				resultString.Append(generalString);
			}


			////  Additional Logic for when markers are present
			if (isLinguistic)
			{
				// Each marker in the replacement is filled with the word letter matched by the
				// next compatible marker in the pattern, searching forward from k. Example with
				// pattern "VC", replacement "VDDed" and word "stop": the result starts as
				// "stVDDed", 'V' takes 'o', the first 'D' pairs with 'C' and takes 'p', k steps
				// back, and the second 'D' takes 'p' again, giving "stopped".
				char temp2 = '\0';
				int j = 0;
				int k = 0;
				for (; j < generalString.Length; j++)
				{
					temp = generalString[j];
					if (IsMarker(temp) == true)
					{
						while (true)
						{
							// Markers compatible with each other: D with C or S, R with V, W, ^ or
							// /, W with R, and S with D. If no compatible marker remains the index
							// runs past the pattern and throws, which the Apply methods turn into
							// null.
							ch = specificString[k];
							if (ch == temp)
							{
								break;
							}
							if (temp == 'D' && (ch == 'C' || ch == 'S'))
							{
								break;
							}
							else if (temp == 'R' && (ch == 'V' || ch == 'W' || ch =='^' || ch =='/'))
							{
								break;
							}
							else if (temp == 'W' && ch == 'R')
							{
								break;
							}
							else if (temp == 'S' && ch =='D')
							{
								break;
							}

							k++;
						}
						// specIndex + j is the replacement's position in the result in both prefix
						// and suffix layouts, and specIndex + k is the matched letter's position
						// in the word.
						resultString[specIndex + j] = wordString[specIndex + k];
						k++;
						// The first 'D' or 'R' of a run steps k back so the same pattern letter
						// also fills the second half of the double.
						if (temp == 'D' || temp == 'R')
						{
							if (temp != temp2)
							{
								k--;
							}
						}
					}

					temp2 = temp;
				}
			}

			if (isPhonological == false)
			{
				// Without phonological mode a result lacking any vowel is rejected; the check runs
				// before prefixString is added, so that part is not considered.
				bool isValid = false;
				for (int l = 0; l < resultString.Length; l++)
				{
					if (IsExtendedVowel(resultString[l]) == true)
					{
						isValid = true;
						break;
					}
				}
				if (isValid == false)
				{
					return null;
				}
			}

			if (ParentInflection.ParentInflector.IsGerman)
			{
				if (prefixString != null)
				{
					// German and Dutch place prefixString before the "ge" step, so positions found
					// below are measured on the full string.
					resultString.Insert(0, prefixString);
				}
				bool hasGePrefix = false;
				string tempResult;
				int geIndex;

				// Both conditions produce the VBRD form: forward from VB to VBRD, or reverse on a
				// rule from VBRD to VB. The next branch is the mirror case producing VB.
				if (! reverseTransform && string.Equals(ParentInflection.SourcePOS, "VB")   && string.Equals(ParentInflection.TargetPOS, "VBRD") ||
					  reverseTransform && string.Equals(ParentInflection.SourcePOS, "VBRD") && string.Equals(ParentInflection.TargetPOS, "VB") )
				{
					// A negative position means no "ge"; otherwise "ge" is inserted at that index,
					// e.g. "aufmacht" gets it at 3, giving "aufgemacht".
					int geLen = GermanGetGeInsertionVB_VBRD(resultString.ToString());
					if (geLen >= 0)
					{
						hasGePrefix = true;
						resultString.Insert(geLen, "ge");
					}
				}
				else if (! reverseTransform && string.Equals(ParentInflection.SourcePOS, "VBRD") && string.Equals(ParentInflection.TargetPOS, "VB")   ||
						   reverseTransform && string.Equals(ParentInflection.SourcePOS, "VB")   && string.Equals(ParentInflection.TargetPOS, "VBRD") )
				{
					// Removes the two characters at the returned index, e.g. "festgehalten" loses
					// them at 4 to give "festhalten".
					int geLen = GermanGetGeRemovalVBRD_VB(resultString.ToString());
					if (geLen >= 0 && resultString.Length > (geLen - 2))
					{
						hasGePrefix = true;
						resultString.Remove(geLen, 2);
					}
				}

				tempResult = resultString.ToString();
				// The index is measured from the end using TargetString whatever the direction,
				// clamped to 0, and forced to 0 when "ge" was changed; GermanFixEszett returns the
				// word unchanged, so it does not affect the output.
				geIndex = tempResult.Length - TargetString.Length - 1;
				if (geIndex < 0)
				{
					geIndex = 0;
				}
				if (hasGePrefix)
				{
					geIndex = 0;
				}
				return GermanFixEszett(tempResult, geIndex);
			}
			else if (ParentInflection.ParentInflector.IsDutch)
			{
				if (prefixString != null)
				{
					resultString.Insert(0, prefixString);
				}

				// Dutch "ge" handling runs only for rules matching Group3 or Group4.
				if (MatchesQualifier(QualifierEnum.Group3) || MatchesQualifier(QualifierEnum.Group4))
				{
					if (! reverseTransform && string.Equals(ParentInflection.SourcePOS, "VB")   && string.Equals(ParentInflection.TargetPOS, "VBRD") ||
						  reverseTransform && string.Equals(ParentInflection.SourcePOS, "VBRD") && string.Equals(ParentInflection.TargetPOS, "VB") )
					{
						// Group3 always puts "ge" at the front; otherwise the particle table
						// chooses the position.
						int geLen = MatchesQualifier(QualifierEnum.Group3) ? 0 : DutchGetGeInsertionVB_VBRD(resultString.ToString());
						if (geLen >= 0)
						{
							resultString.Insert(geLen, "ge");
						}
					}
					else if (! reverseTransform && string.Equals(ParentInflection.SourcePOS, "VBRD") && string.Equals(ParentInflection.TargetPOS, "VB")   ||
							   reverseTransform && string.Equals(ParentInflection.SourcePOS, "VB")   && string.Equals(ParentInflection.TargetPOS, "VBRD") )
					{
						int geLen = MatchesQualifier(QualifierEnum.Group3) ? 0 : DutchGetGeRemovalVBRD_VB(resultString.ToString());
						if (geLen >= 0 && resultString.Length > (geLen - 2))
						{
							resultString.Remove(geLen, 2);
						}
					}
				}
				return resultString.ToString();
			}
			else if (prefixString != null)
			{
				// Other languages just put the split-off prefix string in front of the result.
				return prefixString + resultString.ToString();
			}
			else
			{
				return resultString.ToString();
			}
		}


		////////
		////  HasTerminalAccent ():  
		////
		public bool HasTerminalAccent(string word)
		{
			// Returns false for every word, which makes the '^' marker behave like 'V'.
			return false;
		}

		////////
		////  GermanFixEszett ():  
		////
		public string GermanFixEszett (string word, int startIndex)
		{
			// Returns the word unchanged for any start index.
			return word;
		}



		////////////////////////////////////////////////////////////////////////
		//// Linguistic Operations for German and Dutch
		////

		////////
		////  GermanGetGeInsertionVB_VBRD ():  
		////
		private static int GermanGetGeInsertionVB_VBRD (string wordString)
		{
			// Returns the index at which "ge" goes into a German VBRD result, or -1 for none. The
			// first matching test wins: stem endings come first and count from the end, then
			// separable particles count from the start, and a word matching nothing gets 0, so
			// "spielt" becomes "gespielt". Longer strings precede their shorter overlaps, such as
			// "bekommen" before "kommen" and "aufeinander" before "auf".
			int pos = 0;
			string testString = wordString.ToLower();

			// The order is very important

			if (testString.EndsWith("iert"))
			{
				// Words ending in "iert" never receive "ge".
				pos = -1;
			}

			else if (testString.EndsWith("macht"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("halten"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("geben"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("bekommen"))
			{
				pos = -1;
			}
			else if (testString.EndsWith("kommen"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("sehen"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("bringen"))
			{
				pos = wordString.Length - 7;
			}
			else if (testString.EndsWith("laufen"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("worfen"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("heben"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("fallen"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("fahren"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("schlagen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("zogen"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("standen"))
			{
				pos = wordString.Length - 7;
			}
			else if (testString.EndsWith("blieben"))
			{
				pos = wordString.Length - 7;
			}
			else if (testString.EndsWith("schrieben"))
			{
				pos = wordString.Length - 9;
			}
			else if (testString.EndsWith("gangen"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("lassen"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("sprochen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("tun"))
			{
				pos = wordString.Length - 3;
			}
			else if (testString.EndsWith("nehmen"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("bracht"))
			{
				pos = wordString.Length - 6;
			}
			else if (testString.EndsWith("sehen"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("wesen"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.StartsWith("aufeinander"))
			{
				// Particle entries return the particle's length so "ge" lands right after it.
				pos = 11;
			}
			else if (testString.StartsWith("auseinander"))
			{
				pos = 11;
			}
			else if (testString.StartsWith("aneinander"))
			{
				pos = 10;
			}
			else if (testString.StartsWith("zusammen"))
			{
				pos = 8;
			}
			else if (testString.StartsWith("aufber"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("aufer"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("austro"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("heraus"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("nieder"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("weiter"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("zurück"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("ausge"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("durch"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("heran"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("unter"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("vorbe"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("abbe"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("abge"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("ange"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("heim"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("hoch"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("nach"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("über"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("umge"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("fest"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("fort"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("auf"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("aus"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("bei"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("ein"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("ern"))
			{
				pos = 0;
			}
			else if (testString.StartsWith("hin"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("mit"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("ver"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("vor"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("weg"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("zer"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("ab"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("an"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("be"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("ge"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("um"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("zu"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("e"))
			{
				pos = -1;
			}

			// 0 is the default here, unlike the removal table, where it is -1.
			return pos;
		}



		////////
		////  GermanGetGeRemovalVBRD_VB():  
		////
		private static int GermanGetGeRemovalVBRD_VB (string wordString)
		{
			// Returns the index of the two letters to remove when producing a German VB form, or
			// -1 to leave the word alone, which is also the result when nothing matches. Ending
			// tests measure from the end to the "ge" of the ending, particle tests return the
			// particle's length, and a plain leading "ge" returns 0.
			int pos = -1;
			string testString = wordString.ToLower();

			// The order here is very important :)
			if (testString.EndsWith("ieren"))
			{
				pos = -1;
			}

			else if (testString.EndsWith("zumachen"))
			{
				// The first matching test wins, so its order decides which position is used when
				// several entries fit.
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("gehalten"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("geben"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("bekommen"))
			{
				pos = -1;
			}
			else if (testString.EndsWith("gekommen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("gesehen"))
			{
				pos = wordString.Length - 7;
			}
			else if (testString.EndsWith("gebracht"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("gelaufen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("geworfen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("gehoben"))
			{
				pos = wordString.Length - 7;
			}
			else if (testString.EndsWith("gefallen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("gefahren"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("geschlagen"))
			{
				pos = wordString.Length - 10;
			}
			else if (testString.EndsWith("geziehen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("zubleiben"))
			{
				pos = wordString.Length - 9;
			}
			else if (testString.EndsWith("geschreiben"))
			{
				pos = wordString.Length - 11;
			}
			else if (testString.EndsWith("zugehen"))
			{
				pos = wordString.Length - 7;
			}
			else if (testString.EndsWith("gelassen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("zusprechen"))
			{
				pos = wordString.Length - 10;
			}
			else if (testString.EndsWith("getan"))
			{
				pos = wordString.Length - 5;
			}
			else if (testString.EndsWith("genommen"))
			{
				pos = wordString.Length - 8;
			}
			else if (testString.EndsWith("zubringen"))
			{
				pos = wordString.Length - 9;
			}
			else if (testString.EndsWith("gesehen"))
			{
				pos = wordString.Length - 7;
			}
			else if (testString.StartsWith("aufeinanderge"))
			{
				pos = 11;
			}
			else if (testString.StartsWith("auseinanderge"))
			{
				pos = 11;
			}
			else if (testString.StartsWith("aneinanderge"))
			{
				pos = 10;
			}
			else if (testString.StartsWith("zusammenge"))
			{
				pos = 8;
			}
			else if (testString.StartsWith("aufber"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("aufer"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("austro"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("herausge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("niederge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("weiterge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("zurückge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("ausge"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("durchge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("herange"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("unter"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("vorbe"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("abbe"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("abge"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("ange"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("heimge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("hochge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("nachge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("über"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("umge"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("festge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("fortge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("aufge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("ausge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("beige"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("einge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("geern"))
			{
				pos = 0;
			}
			else if (testString.StartsWith("hinge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("mitge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("ver"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("vorge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("wegge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("zer"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("abge"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("ange"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("bege"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("umge"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("zuge"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("e"))
			{
				pos = -1;
			}
			else if (testString.StartsWith("ge"))
			{
				// A bare leading "ge" is tested last, after every particle, so a particle followed
				// by "ge" is handled by its own entry first.
				pos = 0;
			}

			return pos;
		}



		////////
		////  DutchGetGeInsertionVB_VBRD():  
		////
		private static int DutchGetGeInsertionVB_VBRD (string wordString)
		{
			// Returns the index at which "ge" goes into a Dutch VBRD result; the default is 0,
			// i.e. the front. Each separable particle returns its length, and nested checks pick
			// longer compound particles first, so "opbeld" gives 2 ("opgebeld") while words
			// starting with "open" give 4.
			int pos = 0;
			string testString = wordString.ToLower();

			// The order here is very important :)

			if (testString.StartsWith("af"))
			{
				pos = 2;
			}

			else if (testString.StartsWith("uit"))
			{
				// "uiteen" is tested inside the "uit" branch because the outer test already caught
				// every "uit" word.
				if (testString.StartsWith("uiteen"))
				{
					pos = 6;
				}
				else
				{
					pos = 3;
				}
			}
			else if (testString.StartsWith("aan"))
			{
				if (testString.StartsWith("aaneen"))
				{
					pos = 6;
				}
				else
				{
					pos = 3;
				}
			}
			else if (testString.StartsWith("op"))
			{
				if (testString.StartsWith("open"))
				{
					pos = 4;
				}
				else if (testString.StartsWith("opeen"))
				{
					pos = 5;
				}
				else
				{
					pos = 2;
				}
			}
			else if (testString.StartsWith("in"))
			{
				if (testString.StartsWith("ineen"))
				{
					pos = 5;
				}
				else
				{
					pos = 2;
				}
			}
			else if (testString.StartsWith("om"))
			{
				if (testString.StartsWith("omver"))
				{
					pos = 5;
				}
				else if (testString.StartsWith("omhoog"))
				{
					pos = 6;
				}
				else
				{
					pos = 2;
				}
			}
			else if (testString.StartsWith("weg"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("door"))
			{
				if (testString.StartsWith("dooreen"))
				{
					pos = 7;
				}
				else
				{
					pos = 4;
				}
			}
			else if (testString.StartsWith("toe"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("na"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("over"))
			{
				if (testString.StartsWith("overhoop"))
				{
					pos = 8;
				}
				else
				{
					pos = 4;
				}
			}
			else if (testString.StartsWith("terug"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("rond"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("voor"))
			{
				if (testString.StartsWith("voort"))
				{
					pos = 5;
				}
				else if (testString.StartsWith("vooruit"))
				{
					pos = 7;
				}
				else if (testString.StartsWith("voorbij"))
				{
					pos = 7;
				}
				else
				{
					pos = 4;
				}
			}
			else if (testString.StartsWith("bij"))
			{
				if (testString.StartsWith("bijeen"))
				{
					pos = 6;
				}
				else
				{
					pos = 3;
				}
			}
			else if (testString.StartsWith("neer"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("samen"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("mee"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("los"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("vast"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("onder"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("binnen"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("dood"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("dicht"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("tegen"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("leeg"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("mis"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("achteruit"))
			{
				pos = 9;
			}
			else if (testString.StartsWith("plat"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("gelijk"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("vrij"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("stuk"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("mede"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("vol"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("droog"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("fijn"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("glad"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("heen"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("thuis"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("achter"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("goed"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("achterna"))
			{
				pos = 8;
			}
			else if (testString.StartsWith("klaar"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("recht"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("schoon"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("weder"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("boven"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("stil"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("gereed"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("krom"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("terecht"))
			{
				pos = 7;
			}
			else if (testString.StartsWith("vaneen"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("weer"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("achteraan"))
			{
				pos = 9;
			}
			else if (testString.StartsWith("bloot"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("buiten"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("klein"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("langs"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("terneder"))
			{
				pos = 8;
			}
			else if (testString.StartsWith("terneer"))
			{
				pos = 7;
			}

			// The first matching test wins, so a particle listed later that starts with an earlier
			// one never reaches its own entry.
			return pos;
		}



		////////
		////  DutchGetGeRemovalVBRD_VB():  
		////
		private static int DutchGetGeRemovalVBRD_VB (string wordString)
		{
			// Returns the index of the "ge" to remove from a Dutch word, or -1 when no entry
			// matches. A leading "ge" is tested first and returns 0; otherwise each particle
			// followed by "ge" returns the particle's length, so "opgebeld" gives 2 and becomes
			// "opbeld".
			int pos = -1;
			string testString = wordString.ToLower();

			// The order here is very important :)
			if (testString.StartsWith("ge"))
			{
				// This test runs before all others, so any word beginning with "ge" loses its
				// first two letters.
				pos = 0;
			}

			else if (testString.StartsWith("afge"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("uitge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("aange"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("opge"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("inge"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("omge"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("wegge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("doorge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("toege"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("nage"))
			{
				pos = 2;
			}
			else if (testString.StartsWith("overge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("terugge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("rondge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("voorge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("bijge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("neerge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("samenge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("meege"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("losge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("vastge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("voortge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("openge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("onderge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("binnenge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("doodge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("aaneenge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("dichtge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("tegenge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("leegge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("bijeenge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("misge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("omverge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("achteruitge"))
			{
				pos = 9;
			}
			else if (testString.StartsWith("platge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("gelijkge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("omhoogge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("uiteenge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("vooruitge"))
			{
				pos = 7;
			}
			else if (testString.StartsWith("vrijge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("dooreenge"))
			{
				pos = 7;
			}
			else if (testString.StartsWith("stukge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("medege"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("volge"))
			{
				pos = 3;
			}
			else if (testString.StartsWith("voorbijge"))
			{
				pos = 7;
			}
			else if (testString.StartsWith("droogge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("fijnge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("gladge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("heenge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("ineenge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("thuisge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("achterge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("goedge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("achternage"))
			{
				pos = 8;
			}
			else if (testString.StartsWith("klaarge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("rechtge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("schoonge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("wederge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("bovenge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("stilge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("gereedge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("kromge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("overhoopge"))
			{
				pos = 8;
			}
			else if (testString.StartsWith("terechtge"))
			{
				pos = 7;
			}
			else if (testString.StartsWith("vaneenge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("weerge"))
			{
				pos = 4;
			}
			else if (testString.StartsWith("achteraange"))
			{
				pos = 9;
			}
			else if (testString.StartsWith("blootge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("buitenge"))
			{
				pos = 6;
			}
			else if (testString.StartsWith("kleinge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("langsge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("opeenge"))
			{
				pos = 5;
			}
			else if (testString.StartsWith("ternederge"))
			{
				pos = 8;
			}
			else if (testString.StartsWith("terneerge"))
			{
				pos = 7;
			}

			return pos;
		}
		////////////////////////////////////////////////////////////////////////
		//// End:  GermanGetGeInsertionVB_VBRD, GermanGetGeRemovalVBRD_VB,
		////       DutchGetGeInsertionVB_VBRD, DutchGetGeRemovalVBRD_VB
		////



		////////
		////  ApplyTransform():  
		////
		////b  Returns the inflected form, not the root form.
		public string ApplyTransform(string wordString, bool isInflection)
		{
			// Inflections go through GenerateInflectedForm, which also handles phrases; root forms
			// match forward directly. Any exception from matching becomes null, the same result as
			// a failed match.
			try
			{
				if (isInflection)
				{
					return GenerateInflectedForm(wordString);
				}
				return GenerateSpecifiedForm(wordString, false, isInflection);
			}
			catch
			{
				return null;
			}
		}



		////////
		////  ApplyReverseTransform():  
		////
		////b  Returns the root form, not the inflected form.
		public string ApplyReverseTransform(string wordString, bool isInflection)
		{
			// Always maps target side back to source side; exceptions also become null here.
			try
			{
				return GenerateSpecifiedForm(wordString, true, isInflection);
			}
			catch
			{
				return null;
			}
		}



		////////
		////  GenerateInflectedForm():  
		////
		public string GenerateInflectedForm(string wordString)
		{
			// A reversible rule that is not an inflection is applied backwards to produce the
			// inflected form.
			bool reverseTransform = false;
			if (! ParentInflection.IsInflection && ParentInflection.IsReversible)
			{
				reverseTransform = true;
			}

			// Only a space after the first character marks a phrase; a leading space falls through
			// to the single-word call at the end.
			int spaceIndex = wordString.IndexOf(' ');
			if (spaceIndex > 0)
			{
				if (ParentInflection.ParentInflector.IsEnglish)
				{
					string result = null;
					int lastSpaceIndex = wordString.LastIndexOf(' ');
					string[] exploded = wordString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

					// English first looks up the whole phrase: a noun or proper noun changes its
					// last word, a verb changes its first word, and any other part of speech falls
					// through to transforming the whole string.
					Parteme parteme = ParentLanguage.LemmaBoss.GetExactParteme(wordString);
					if (parteme != null)
					{
						if (parteme.POS == PartOfSpeech.Noun || parteme.POS == PartOfSpeech.ProperNoun)
						{
							result = GenerateSpecifiedForm(exploded[exploded.Length - 1], reverseTransform, true);
							if (result == null)
							{
								return result;
							}

							// The text up to and including the last space is kept unchanged in
							// front of the changed last word.
							return wordString.Substring(0, lastSpaceIndex + 1) + result;
						}
						else if (parteme.POS == PartOfSpeech.Verb)
						{
							result = GenerateSpecifiedForm(exploded[0], reverseTransform, true);
							if (result == null)
							{
								return result;
							}

							// Everything from the first space onward is kept unchanged after the
							// changed first word.
							return result + wordString.Substring(spaceIndex);
						}
					}
					else if (exploded.Length >= 2)
					{
						// For an unknown phrase, a verb as first word wins; otherwise a noun or
						// proper noun as last word; failing both, the first word changes.
						parteme = ParentLanguage.LemmaBoss.GetExactParteme(exploded[0]);
						if (parteme != null)
						{
							if (parteme.POS == PartOfSpeech.Verb)
							{
								result = GenerateSpecifiedForm(exploded[0], reverseTransform, true);
								if (result == null)
								{
									return result;
								}

								return result + wordString.Substring(spaceIndex);
							}
						}

						parteme = ParentLanguage.LemmaBoss.GetExactParteme(exploded[exploded.Length - 1]);
						if (parteme != null)
						{
							if (parteme.POS == PartOfSpeech.Noun || parteme.POS == PartOfSpeech.ProperNoun)
							{
								result = GenerateSpecifiedForm(exploded[exploded.Length - 1], reverseTransform, true);
								if (result == null)
								{
									return result;
								}

								return wordString.Substring(0, lastSpaceIndex + 1) + result;
							}
						}

						result = GenerateSpecifiedForm(exploded[0], reverseTransform, true);
						if (result == null)
						{
							return result;
						}

						return result + wordString.Substring(spaceIndex);
					}
				}
				else
				{
					// Outside English only the first word changes, in the same direction as a
					// single word.
					string result = GenerateSpecifiedForm(wordString.Substring(0, spaceIndex), reverseTransform, true);
					if (result == null)
					{
						return result;
					}

					return result + wordString.Substring(spaceIndex);
				}
			}

			// Single words, and phrases that no branch above handled, are transformed whole.
			return GenerateSpecifiedForm(wordString, reverseTransform, true);
		}



		////////
		////  GenerateRootForm():  
		////
		public string GenerateRootForm(string wordString)
		{
			// An inflection that is reversible is undone backwards; any other rule is matched
			// forward. isInflection false here turns on the whole-word restriction in
			// GenerateSpecifiedForm.
			if (ParentInflection.IsInflection && ParentInflection.IsReversible)
			{
				return GenerateSpecifiedForm(wordString, true, false);
			}
			return GenerateSpecifiedForm(wordString, false, false);
		}



		////////
		////  Spanish-Specific functions
		////
		public static char MakeVowelSimple(char ch)
		{
			// Maps the ten acute vowels named below to their plain letters in the same case; every
			// other character comes back unchanged.
			if (ch == 225)  // Acute a
			{
				return 'a';
			}
			else if (ch == 233)  // Acute e
			{
				return 'e';
			}
			else if (ch == 237)  // Acute i
			{
				return 'i';
			}
			else if (ch == 243)  // Acute o
			{
				return 'o';
			}
			else if (ch == 250)  // Acute u
			{
				return 'u';
			}
			else if (ch == 193)  // Acute A
			{
				return 'A';
			}
			else if (ch == 201)  // Acute E
			{
				return 'E';
			}
			else if (ch == 205)  // Acute I
			{
				return 'I';
			}
			else if (ch == 211)  // Acute O
			{
				return 'O';
			}
			else if (ch == 218)  // Acute U
			{
				return 'U';
			}
			return ch;
		}

		public static char MakeVowelAcute(char ch)
		{
			// Inverse of MakeVowelSimple for the ten plain vowels; any other character, including
			// an already accented one, is returned as is.
			if (ch == 'a')
			{
				return (char)225;  // Acute a
			}
			else if (ch == 'e')
			{
				return (char)233;  // Acute e
			}
			else if (ch == 'i')
			{
				return (char)237;  // Acute i
			}
			else if (ch == 'o')
			{
				return (char)243;  // Acute o
			}
			else if (ch == 'u')
			{
				return (char)250;  // Acute u
			}
			else if (ch == 'A')
			{
				return (char)193;  // Acute A
			}
			else if (ch == 'E')
			{
				return (char)201;  // Acute E
			}
			else if (ch == 'I')
			{
				return (char)205;  // Acute I
			}
			else if (ch == 'O')
			{
				return (char)211;  // Acute O
			}
			else if (ch== 'U')
			{
				return (char)218;  // Acute U
			}
			return ch;
		}

		public static bool IsSimpleVowel(char ch)
		{
			// Only the ten ASCII vowels count; accented vowels are false.
			if (ch == 'a' || ch == 'e' || ch == 'i' || ch == 'o' || ch == 'u')
			{
			  return true;
			}
			if (ch == 'A' || ch == 'E' || ch == 'I' || ch == 'O' || ch == 'U')
			{   
			  return true;
			}
			return false;
		}

		public static bool IsAcuteVowel(char ch)
		{
			// Only the ten acute vowels count; other accents such as grave or umlaut are false.
			if (ch == 'á' || ch == 'é' || ch == 'í' || ch == 'ó' || ch == 'ú')
			{
			  return true;
			}
			if (ch == 'Á' || ch == 'É' || ch == 'Í' || ch == 'Ó' || ch == 'Ú')
			{   
			  return true;
			}
			return false;
		}

		public static bool HasAcuteVowel(string word)
		{
			// An empty word has no acute vowel and returns false.
			foreach (char ch in word)
			{
				if (IsAcuteVowel(ch))
				{
					return true;
				}
			}
			return false;
		}

		public static string ShiftSpanishAccent(string modifiedWord, string originalWord)
		{
			char ch;
			// acuteIndex marks the last acute vowel seen; simpleVowelIndex is the first plain
			// vowel after it and is reset at every acute.
			int acuteIndex = -1;
			int simpleVowelIndex = -1;

			// Assumes same length
			for (int i = 0; i < modifiedWord.Length; i++)
			{
				// The scan stops at the first plain vowel that follows an acute vowel. Without any
				// acute vowel it keeps the first plain vowel of the word.
				ch = modifiedWord[i];
				if (IsAcuteVowel(ch))
				{
					acuteIndex = i;
					simpleVowelIndex = -1;
				}
				else if (simpleVowelIndex < 0 && IsSimpleVowel(ch))
				{
					simpleVowelIndex = i;
					if (acuteIndex >= 0)
					{
						break;
					}
				}
			}

			// No plain vowel after the acute, or none at all, means no place to move the accent,
			// so null is returned.
			if (simpleVowelIndex < 0)
			{
				return null;
			}

			// The chosen index is applied to originalWord, which must be at least that long. For
			// example modifiedWord "bárco" picks index 4, so originalWord "barco" becomes "barcó".
			return originalWord.Substring(0, simpleVowelIndex) + MakeVowelAcute(originalWord[simpleVowelIndex]) + originalWord.Substring(simpleVowelIndex + 1, originalWord.Length - simpleVowelIndex - 1);
		}

	}
}
