/*
 * Models one occurrence of a word in a language model. It carries an ID from Token, a frequency
 * that starts at 1, at most one Sense, and an optional parent Parteme whose label serves as
 * display text. AddSense and RemoveSense can also update the Sense's own lexeme list for a given
 * Language, so the link is kept from both ends. Lexemes are read and written as XML elements with
 * verbose or short names, as a pipe-separated attribute composite, and in a binary layout whose
 * sense encoding changed at version 14. When senses are not resolved against the model, the
 * loaders store placeholder Sense objects that hold only the ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Brevity
{
    /// <summary>
    /// A Lexeme is an instance of a word in a language. It is linked to a Parteme (the parent Parteme), which provides a specific
    /// form of lemma for display
    /// </summary>	

    public class Lexeme : Token, IComparable<Lexeme>
    {
        /// <summary>
        /// The constructor assigns this value. SaveToXML leaves out the count attribute when
        /// Frequency equals it, so a loaded lexeme with no count attribute keeps this value from
        /// the constructor.
        /// </summary>
        public const int DefaultFrequency = 1;

        #region Fields

        public Parteme ParentParteme { get; set; } = null;   // may be null if lemma is not yet loaded
        /// <summary>
        /// Holds at most one sense. AddSense throws rather than replace a sense with a different
        /// ID, and loaders may set a placeholder Sense that carries only an ID.
        /// </summary>
        public Sense Sense { get; set; } = null;
        public int Frequency { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the parent Parteme's SafetyLabel, or the fixed text "xxx" when no Parteme is
        /// attached.
        /// </summary>
        public string LemmaFromParteme
        {
            get
            {
                if (ParentParteme != null)
                {
                    return ParentParteme.SafetyLabel;
                }
                else
                    return "xxx";
            }
        }

        #endregion

        #region Constructor and Disposer


        /// <summary>
        /// Sets only the Token members and the default frequency. Sense, ParentParteme and tags are
        /// left for the loaders or CopyFromLexeme to fill.
        /// </summary>
        public Lexeme(int id, LanguageModel model) 
        {
            ID = id;
            ParentModel = model;
            Frequency = DefaultFrequency;
        }

        #endregion

        #region Management methods

        /// <summary>
        /// Uses the common IComparable interface to sort related lexemes by ID.
        /// Sorts in increasing order.
        /// </summary>
        /// <param name="lexeme">Specific lexeme to be compared against</param>
        /// <returns>1 for greater than, -1 for less than, and 0 for equal</returns>
        public int CompareTo(Lexeme lexeme)
        {
            // Compares explicitly instead of subtracting IDs, so widely separated IDs such as
            // int.MinValue and 1 cannot overflow into the wrong sign.
            if (this.ID < lexeme.ID) return -1;
            if (this.ID > lexeme.ID) return 1;
            return 0;
        }

        /// <summary>
        /// Because copySenses is true, the copy gets a placeholder Sense with the same ID instead
        /// of the source's Sense object. Its Parteme is likewise a new object built from the ID.
        /// </summary>
        public Lexeme MakeCopy()
        {
            var copy = new Lexeme(this.ID, this.ParentModel);
            copy.CopyFromLexeme(this, true);
            return copy;
        }

        public void CopyFromLexeme(Lexeme sourceLexeme, bool copySenses)
        {
            Lexeme target = this;
            target.CopyFromToken(sourceLexeme); // Copy token class definition first
            target.Frequency = sourceLexeme.Frequency;
            // Builds a new Parteme from the source's ID in this lexeme's model, so the copy never
            // shares the source's Parteme object.
            target.ParentParteme = (sourceLexeme.ParentParteme == null) ? null : new Parteme(sourceLexeme.ParentParteme.ID, this.ParentModel);

            if (sourceLexeme.Sense == null || copySenses == false)  // copySenses required for saving within subset
            {
                target.Sense = null;
            }
            else
            {
                // The target receives a new Sense flagged as a placeholder, built only from the
                // source sense's ID, rather than a shared reference.
                target.Sense = new Sense(sourceLexeme.Sense.ID, this.ParentModel);
                target.Sense.IsPlaceholder = true;
            }
            return;
        }

        /// <summary>
        /// Clears this lexeme's Sense only when it is the same object as sense. With
        /// ensureReciprocity, it also rewrites sense's lexeme array for the language without this
        /// lexeme. That second step runs even when this lexeme's own Sense was a different object.
        /// For example, links [A, B] minus A become [B], and [A] minus A becomes null.
        /// </summary>
        public void RemoveSense(Sense sense, bool ensureReciprocity, Language language)
        {
            if (this.Sense != null && this.Sense == sense)
                this.Sense = null;

            if (ensureReciprocity)
            {
                var senseLinks = sense.GetLexemes(language);
                List<Lexeme> linkList = new List<Lexeme>(senseLinks);
                linkList.Remove(this);
                if (linkList.Count == 0)
                {
                    // An emptied list is stored as null rather than as a zero-length array.
                    senseLinks = null;
                }
                else
                {
                    senseLinks = linkList.ToArray();
                }

                sense.SetLexemes(senseLinks, language);
            }

            return;
        }

        /// <summary>
        /// Swaps the current Sense for targetSense when their IDs match, for example a placeholder
        /// for another object with the same ID. It returns false when there is no current sense or
        /// the IDs differ.
        /// </summary>
        public bool ReplaceSenseByID(Sense targetSense)
        {
            if (this.Sense == null)
            {
                return false;
            }
            else if (this.Sense.ID == targetSense.ID)
            {
                this.Sense = targetSense;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tests with == against the object, not by ID as ReplaceSenseByID does.
        /// </summary>
        public bool HasSense(Sense targetSense)
        {
            if (this.Sense == null)
            {
                return false;
            }
            else if (this.Sense == targetSense)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing for a null sense. It first makes the reverse link on sense when asked, then
        /// accepts a sense with the same ID as a replacement. It throws only when a sense with a
        /// different ID is already attached, so a lexeme never holds two senses.
        /// </summary>
        public void AddSense(Sense sense, bool ensureReciprocity, Language language)
        {
            if (sense == null)
                return;  // Don't try to add empty objects

            if ( ensureReciprocity && !sense.HasLexeme(this, language))
            {
                // Passes false as the reciprocity flag, because this method sets its own side of
                // the link below.
                sense.AddLexeme(this, false, language);  // Make other end of link
            }

            // Ensure there is no duplicate or conflicting sense 
            if (ReplaceSenseByID(sense))
            {
                return;
            }

            // Reached only when the existing sense has a different ID from the new one.
            if (this.Sense != null)
            {
                throw new Exception("Attempting to add multiple senses to lexeme.");
            }

            this.Sense = sense;
        }

        #endregion

        #region XML methods

        /// <summary>
        /// Writes an element named "L" or "Lexeme", depending on context.UseVerboseNames, with the
        /// Token's common attributes, an optional count, an optional sense ID and any tags. For
        /// example, in short form Frequency 3 and sense 12 add C="3" and S="12", while Frequency 1
        /// and no sense add neither attribute.
        /// </summary>
        public void SaveToXML(XmlWriter xw, SerializationContext context)
        {
            if (context.UseVerboseNames)
                xw.WriteStartElement("Lexeme");
            else
                xw.WriteStartElement("L");

            SaveCommonToXML(xw, context);  // Save ID from token
            // The default count is omitted. LoadFromXML restores it through the constructor's
            // default.
            if (Frequency != DefaultFrequency)
            {
                if (context.UseVerboseNames)
                    xw.WriteAttributeString("Count", Frequency.ToString());
                else
                    xw.WriteAttributeString("C", Frequency.ToString());
            }

            if (Sense != null)
            {
                if (context.UseVerboseNames)
                    xw.WriteAttributeString("Sense", Sense.ID.ToString());
                else
                    xw.WriteAttributeString("S", Sense.ID.ToString());
            }
            

            //Write tags
            if (TagCount > 0)
            {
                TagBoss.SaveTagsGroupToXML(xw, Tags, context);
            }

            xw.WriteEndElement();

            return;
        }

        /// <summary>
        /// Expects the reader on the Lexeme element's start tag. It reads the attributes, then the
        /// child nodes up to the first EndElement. Sense IDs resolve through model.GetSense unless
        /// resolution is skipped or the model has no senses, in which case a placeholder is stored.
        /// Any failure prints the lexeme ID and the XML line number, then throws a new Exception.
        /// </summary>
        public static Lexeme LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
        {
            Lexeme lexeme = new Lexeme(0, model);
            List<Tag> tagList = new List<Tag>();

            // Must be read before MoveToNextAttribute moves the reader onto attributes. An empty
            // element has no EndElement, so the child loop below is skipped for it.
            bool isEmpty = xr.IsEmptyElement;

			try
			{
	            //Read the attributes
	            while (xr.MoveToNextAttribute())
	            {
	                switch (xr.Name)
	                {
	                    case "ID":
	                        lexeme.ID = Convert.ToInt32(xr.Value);
	                        break;
	                    case "Label":
                        case "L":
                            lexeme.SafetyLabel = xr.Value;
	                        break;
	                    case "Flags":
                        case "F":
                            lexeme.Flags |= (TokenFlagsEnum)Convert.ToUInt32(xr.Value);
	                        break;
	                    case "Count":
	                    case "C":
	                        lexeme.Frequency = Convert.ToInt32(xr.Value);
	                        break;

                        case "Sense":
                        case "S":
                            if (context.SkipSenseResolution || model.HasSenses == false)
                            {
                                lexeme.Sense = new Sense(Convert.ToInt32(xr.Value), model);
                                lexeme.Sense.IsPlaceholder = true;
                            }
                            else
                                lexeme.Sense = model.GetSense(Convert.ToInt32(xr.Value));
                            break;

                        //People load Tags last, so we need to resolve now rather than reading on the backend.
                        //This means we need the attribute composite when loading tags for comparison rather than the tokenized value.
	                    case "Tags":
	                    case "Ts":
	                        // Each comma-separated part is a tag composite. The tags are gathered
	                        // in tagList and added after all reading ends.
	                        string[] composites = xr.Value.Split(',');
	                        foreach (string composite in composites)
	                        {
	                            Tag nextTag = model.TagBoss.LoadTagFromXMLAttributeComposite(composite, TagTypeEnum.Generic, context);
	                            tagList.Add(nextTag);
	                        }

	                        break;

                        case "Senses":
                        case "Ss":
                            // A lexeme holds one sense, so multi-sense attributes are rejected
                            // outright.
                            throw new Exception("Attempting to load lexeme with multiple senses.");
                        default:
	                        break;
	                }
	            }


	            //Move to the element's composite value
	            bool finished = isEmpty;
	            // Stops at the first EndElement it meets. For an empty element the loop does not
	            // run at all.
	            while (!finished && xr.Read())
	            {
	                switch (xr.NodeType)
	                {
	                    case XmlNodeType.Element:
	                        switch (xr.Name)
	                        {
	                            case "Tags":
	                            case "Ts":
	                                // A tags group element assigns lexeme.Tags directly. Single
	                                // tag children and tags from the attribute are gathered in
	                                // tagList instead.
	                                lexeme.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
	                                break;
	                            case "Tag":
	                            case "T":
	                                var tagRef = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
	                                tagList.Add(tagRef);
	                                break;
                                case "Sense":
                                case "S":
                                    // Reads the ID attribute of a Sense child element. This path
                                    // checks model.HasSenses but not context.SkipSenseResolution.
                                    while (xr.MoveToNextAttribute())
                                    {
                                        switch (xr.Name)
                                        {
                                            case "ID":
                                                if (model.HasSenses)
                                                {
                                                    lexeme.Sense = model.GetSense(Convert.ToInt32(xr.Value));
                                                }
                                                else
                                                {
                                                    lexeme.Sense = new Sense(Convert.ToInt32(xr.Value), model);
                                                    lexeme.Sense.IsPlaceholder = true;
                                                }
                                                break;
                                        }
                                    }
                                    break;
                                default:
	                                break;
	                        }

	                        break;
	                    case XmlNodeType.EndElement:
	                        finished = true;
	                        break;
	                    default:
	                        break;
	                }
	            }

	            //Add whatever tags were loaded
	            if (tagList.Count > 0)
	            {
	                // Attribute tags and single Tag children are added together in one call, after
	                // the reader has finished.
	                lexeme.AddTagsBlindly(tagList);
	            }
			}
			catch
			{
				// Records which lexeme and which XML line were being read before the replacement
				// exception is thrown.
				Console.WriteLine(string.Format("Lexeme: {0}\r\nXML Line: {1}", lexeme.ID, xr.LineNumber));
				throw new Exception();
			}

            return lexeme;
        }

        /// <summary>
        /// Parses "ID|senseID|flags|frequency". Only the ID is required, and empty fields are
        /// skipped. For example, "42||3" yields ID 42, no sense, flags ORed with 3, and Frequency
        /// left at 1.
        /// </summary>
        public static Lexeme LoadFromXMLAttributeComposite(string composite, LanguageModel model, SerializationContext context)
        {
            Lexeme lexeme = new Lexeme(0, model);
            string[] mainComposites = composite.Split('|');

            lexeme.ID = Convert.ToInt32(mainComposites[0]);

            if ( mainComposites.Length > 1 )
            {
                if (string.IsNullOrEmpty(mainComposites[1]) == false)
                {
                    if (context.SkipSenseResolution || model.HasSenses == false)
                    {
                        lexeme.Sense = new Sense(Convert.ToInt32(mainComposites[1]), model);
                        lexeme.Sense.IsPlaceholder = true;
                    }
                    else
                        lexeme.Sense = model.GetSense(Convert.ToInt32(mainComposites[1]));
                }

                // Flags and frequency are read only when a third field exists, so "42|7" leaves
                // both at their defaults.
                if (mainComposites.Length > 2)
                {
                    if (string.IsNullOrEmpty(mainComposites[2]) == false)
                    {
                        lexeme.Flags |= (TokenFlagsEnum)Convert.ToUInt32(mainComposites[2]);
                    }

                    if ((mainComposites.Length > 3) && (string.IsNullOrEmpty(mainComposites[3]) == false))
                    {
                        lexeme.Frequency = Convert.ToInt32(mainComposites[3]);
                    }
                }
            }
            
            return lexeme;
        }

        #endregion

        #region Binary methods
        /// <summary>
        /// Saves all classic variables for the parent objects, a frequency, and tags
        /// </summary>
        /// <param name="bw">BinaryWriter object that has been opened</param>
        /// <param name="version">Version of the calling application</param>
        /// <param name="context">Special flags</param>
        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            // Writes, in order: the Token's common data, an Int32 frequency, the sense marker, and
            // then the tags. From version 14 the marker is a bool followed by the sense ID when
            // true. Older versions use an Int16 count of 0 or 1, followed by the ID when 1.
            SaveCommonToBinary(bw, version, context);
            bw.Write(Frequency);

            // LoadFromBinary must be given the same version number, because the two sense layouts
            // differ in their marker size.
            if (version >= 14)
            {
                if (this.Sense == null)
                    bw.Write(false);
                else
                {
                    bw.Write(true);
                    bw.Write(this.Sense.ID);
                }
            }
            else
            {
                if (this.Sense == null)
                    bw.Write((Int16)0);
                else
                {
                    bw.Write((Int16)1);
                    bw.Write(this.Sense.ID);
                }
            }

            TagBoss.SaveTagsToBinary(bw, version, Tags, context);

            return;
        }

        /// <summary>
        /// Loads all classic variables for the parent objects, a frequency, and tags
        /// </summary>
        /// <param name="br">BinaryReader object that has been opened</param>
        /// <param name="version">Version of the calling application</param>
        /// <param name="context">Special flags</param>
        public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
        {
            // Reads the fields in exactly the order SaveToBinary writes them. Before version 14,
            // an Int16 sense count above 1 throws; for example, count 1 is followed by one Int32
            // sense ID.
            LoadCommonFromBinary(br, version, context);
            this.Frequency = br.ReadInt32();

            if (version >= 14)
            {
                if (br.ReadBoolean() == true)
                {
                    int senseID = br.ReadInt32();
                    // As in the XML loaders, a placeholder Sense that holds only the ID is stored
                    // when resolution is skipped or the model has no senses.
                    if (context.SkipSenseResolution || ParentModel.HasSenses == false)
                    {
                        this.Sense = new Sense(senseID, ParentModel);
                        this.Sense.IsPlaceholder = true;
                    }
                    else
                        this.Sense = ParentModel.GetSense(senseID);
                }
            }
            else //db version 
            {
                int senseCount = br.ReadInt16();
                
                if (senseCount > 0)
                {                    
                    if (senseCount > 1)
                        throw new Exception("Attempting to load multiple senses for lexeme.");

                    int senseID = br.ReadInt32();
                    if (context.SkipSenseResolution || ParentModel.HasSenses == false)
                    {
                        this.Sense = new Sense(senseID, ParentModel);
                        this.Sense.IsPlaceholder = true;
                    }
                    else
                        this.Sense = ParentModel.GetSense(senseID);
                }
            }
            
            // Assigns Tags outright, replacing any tags already on the lexeme.
            Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);

            return;
        }

        #endregion

        /// <summary>
        ///   Used for binary return search method.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Pads the ID to five digits, so ID 42 with label "run" gives "00042 run". When its
            // own label is null or empty, the parent Parteme's label is used instead.
            if (string.IsNullOrEmpty(this.SafetyLabel) && this.ParentParteme != null)
                return String.Format("{0:00000} {1}", ID, ParentParteme.SafetyLabel);
            else
                return String.Format("{0:00000} {1}", ID, SafetyLabel);
        }

        /// <summary>
        /// Sorts by frequency descending. On a tie it puts lexemes with a sense before those
        /// without, and orders two lexemes without senses by lexeme ID. It then orders by each
        /// sense's DefaultSymbol ID, with null symbols last, and finally by sense ID. For example,
        /// frequencies 5 and 3 give -1, and equal frequencies with symbol IDs 7 and 9 give -1.
        /// </summary>
        public static int CompareByFrequencyThenSymbolIDThenSenseID(Lexeme lexeme1, Lexeme lexeme2)
        {
            // First sort by frequency
            if (lexeme1.Frequency > lexeme2.Frequency)
            {
                return -1;
            }

            if (lexeme1.Frequency < lexeme2.Frequency)
            {
                return 1;
            }

            // If tied frequency, sort by symbol id
            var target1 = lexeme1.Sense;
            var target2 = lexeme2.Sense;
            if (target1 == null)
            {
                if (target2 == null)
                {
                    // Without senses, sort by lexeme id
                    if (lexeme1.ID < lexeme2.ID)
                    {
                        return -1;
                    }

                    // Equal IDs, including an item compared with itself, give 0.
                    return (lexeme1.ID > lexeme2.ID) ? 1 : 0;
                }

                return 1;  // Null lexemes order after non-null.
            }
            else
            {
                if (target2 == null)
                {
                    return -1; // Non-null lexemes order before null
                }
            }

            var dominantSymbol1 = target1.DefaultSymbol;
            var dominantSymbol2 = target2.DefaultSymbol;


            // When both default symbols are null, neither branch returns, and the sense IDs decide
            // the order.
            if (dominantSymbol1 == null)
            {
                if (dominantSymbol2 != null)
                {
                    return 1;  // Null lexemes order after non-null.
                }
            }
            else
            {
                if (dominantSymbol2 == null)
                {
                    return -1; // Non-null lexemes order before null
                }
                else
                {
                    if (dominantSymbol1.ID < dominantSymbol2.ID)
                    {
                        return -1;
                    }

                    if (dominantSymbol1.ID > dominantSymbol2.ID)
                    {
                        return 1;
                    }
                }   
            }

            // If tied symbol id, sort by sense id
            if (target1.ID < target2.ID)
            {
                return -1;
            }
            else
            {
                return (target1.ID > target2.ID) ? 1 : 0;
            }
        }
    }
    
}
