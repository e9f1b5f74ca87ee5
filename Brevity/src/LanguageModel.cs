/*
 * Holds one set of linked language data (symbols, senses, audio, video, tags and per-language
 * lemmas) in "boss" objects, each built with a back-reference to this model, and forwards most
 * work to them. Languages live in CultureBoss.SenseLanguageList, each with its own LemmaBoss, and
 * every sense keeps one lexeme-array slot per language in that same order, which AddLanguage,
 * PurgeLanguage and ClearLanguage keep aligned. Saving and loading use either XML (one file, or
 * many files named by filling "[name]" in a base path) or a versioned binary stream whose version
 * number decides which sections exist. The binary read order in LoadFromBinary mirrors the write
 * order in SaveToBinary section by section, and XML loading expects InitializeAfterLoad afterwards
 * to rebuild reciprocal links.
 */
using System;
using System.Xml;
using System.Windows;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brevity
{
	/// <summary>
	/// Root object of a model; every boss it creates gets this instance, and lookups across bosses
	/// go through it.
	/// </summary>
	public class LanguageModel
	{
		/// <summary>
		/// Public backing field for PartemeLazyIndexing; assigning it directly skips the reindex
		/// that the property setter triggers.
		/// </summary>
		public bool _partemeLazyLoading;

		/// <summary>
		/// Reads and writes a static setting on BrevityStringInterning, so a change made through
		/// one model is seen by all code that reads that setting.
		/// </summary>
		public bool UseStringInterning
		{ get { return BrevityStringInterning.UseInterning; } set { BrevityStringInterning.UseInterning = value; } }

		public string Name { get; set; }

		public SymbolBoss SymbolBoss { get; set; }
		public SenseBoss SenseBoss { get; set; }
		public AudioBoss AudioBoss { get; set; }
		public VideoBoss VideoBoss { get; set; }
		public TagBoss TagBoss { get; set; }
		public CultureBoss CultureBoss { get; set; }

		public bool InGlobalContext { get; set; }

		public DateTime Timestamp { get; set; }

		public List<Symbol> SymbolList
		{ get { return SymbolBoss.SymbolList; } }
		public int SymbolCount
		{ get { return SymbolBoss.SymbolCount; } }
		/// <summary>
		/// True only when SymbolBoss reports at least one symbol; the three Has properties below
		/// follow the same rule for their bosses.
		/// </summary>
		public bool HasSymbols
		{ get { return SymbolBoss.SymbolCount > 0; } }

		public List<Sense> SenseList
		{ get { return SenseBoss.SenseList; } }
		public int SenseCount
		{ get { return SenseBoss.SenseCount; } }
		public bool HasSenses
		{ get { return SenseBoss.SenseCount > 0; } }

		public List<Audio> AudioList
		{ get { return AudioBoss.AudioList; } }
		public int AudioCount
		{ get { return AudioBoss.AudioCount; } }
		public bool HasAudios
		{ get { return AudioBoss.AudioCount > 0; } }

		public List<Video> VideoList
		{ get { return VideoBoss.VideoList; } }
		public int VideoCount
		{ get { return VideoBoss.VideoCount; } }
		public bool HasVideos
		{ get { return VideoBoss.VideoCount > 0; } }

		/// <summary>
		/// Returns whatever LemmaBoss the active language holds, which is null after Clear until a
		/// load assigns a new one.
		/// </summary>
		public LemmaBoss ActiveLemmaBoss
		{ get { return CultureBoss.ActiveLanguage.LemmaBoss; } }

		public LemmaBoss NativeLemmaBoss
		{ get { return CultureBoss.NativeLanguage.LemmaBoss; } }

		/// <summary>
		/// The setter stores the flag before calling ReIndexInUseLanguages, so the reindex sees the
		/// new value.
		/// </summary>
		public bool PartemeLazyIndexing
		{ get { return _partemeLazyLoading; }
		  set { _partemeLazyLoading = value;
				CultureBoss.ReIndexInUseLanguages(); } }


		// Constructor and clearer

		public LanguageModel( string name )
		{
			// CultureBoss is created first, so it already exists when the other bosses are
			// constructed with this model.
			CultureBoss = new CultureBoss( this );
			Name = name;
			SymbolBoss = new SymbolBoss( this );
			SenseBoss = new SenseBoss( this );
			AudioBoss = new AudioBoss( this );
			VideoBoss = new VideoBoss( this );
			TagBoss = new TagBoss( this );
			InGlobalContext = true;
			// The starting timestamp is the current time truncated to whole seconds by
			// SetTimestamp.
			SetTimestamp( DateTime.Now );
		}

		/// <summary>
		/// Empties the data bosses and the lemmas of every sense language; clearCulture also
		/// reinitializes the culture and clearTags resets tag definitions.
		/// </summary>
		public void Clear( bool clearCulture, bool clearTags )
		{ SymbolBoss.Clear(); SenseBoss.Clear();
			AudioBoss.Clear(); VideoBoss.Clear();
				// Each language's LemmaBoss is cleared and then detached (set to null), so later
				// access needs a load or code that assigns a fresh LemmaBoss.
				foreach( Language lan in CultureBoss.SenseLanguageList )
				{ if( lan.LemmaBoss != null )
					{ lan.LemmaBoss.Clear(); lan.LemmaBoss = null; } }
			// Culture is reinitialized only after the loop above, because the loop walks the
			// current SenseLanguageList.
			if( clearCulture )
				CultureBoss.Initialize();
			if( clearTags )
				TagBoss.Reset();
			InGlobalContext = true; }


		// These are for adding a scratch lemmamodel but keeping all the other info.
		public void RemoveFromGlobalContext() // aka scratch model.
		{ InGlobalContext = false; }

		/// <summary>
		/// Only flips the flag back; the constructor and Clear also leave the model in global
		/// context.
		/// </summary>
		public void RestoreToGlobalContext()
		{ InGlobalContext = true; }


		/// <summary>
		/// Do stuff after loading from XML.
		/// </summary>
		public void InitializeAfterLoad()
		{ SymbolBoss.ReciprocateSymbolToSenseLinks();
			// Links are rebuilt after the sense and symbol sections are in place; audio and video
			// links follow the same pattern.
			AudioBoss.ReciprocateAudioLinks();
			VideoBoss.ReciprocateVideoLinks();
				// Unlike Normalize, this loop does not skip languages whose LemmaBoss is null.
				foreach( Language lan in CultureBoss.SenseLanguageList )
				{ lan.LemmaBoss.ReciprocateLexemeToSenseLinks(); }
			// Tag indices are reset last, after all link rebuilding.
			TagBoss.ResetTagIndices(); }


		/// <summary>
		/// Does nothing unless TagBoss.UseReferences is set; otherwise senses update first, then
		/// symbols, audio and video.
		/// </summary>
		public void UpdateReferences()
		{ if( !TagBoss.UseReferences )
				return;
			SenseBoss.UpdateReferences();
			SymbolBoss.UpdateReferences();
			AudioBoss.UpdateReferences();
			VideoBoss.UpdateReferences(); }


		// Save/Load - XML.

		public void SaveToXML( string basePath, bool useSingleFile, int version, SerializationContext context )
		{ if( useSingleFile )
			{ var settings = context.GetXMLWriterSettings();
				// Single-file layout: one LanguageModel element holding optional tag definitions,
				// senses, symbols, audio and video (only for version 15 or later), then one lemma
				// section per language in list order.
				XmlWriter writer = XmlWriter.Create( basePath, settings );
				writer.WriteStartElement( "LanguageModel" );
				if( context.IncludeTagDefinitions )
					TagBoss.SaveTagDefinitionsToXML( writer, context );
				SenseBoss.SaveToXML( writer, version, context );
				SymbolBoss.SaveToXML( writer, version, context );
				if( version >= 15 )
				{ AudioBoss.SaveToXML( writer, version, context );
				  VideoBoss.SaveToXML( writer, version, context ); }
				// LoadFromXML hands the Nth Lemmas element to the Nth sense language, so this
				// order must match the language list at load time.
				foreach( Language lan in CultureBoss.SenseLanguageList )
					lan.LemmaBoss.SaveToXML( writer, version, context );
				writer.Close();
			}
			else // which means multi-file, and thus many files.
			{ if( Directory.Exists( basePath ))
				 basePath = Path.Combine( basePath, "[name].xml" );
			  else if( !basePath.Contains( "[name]" ))
				 basePath = Path.Combine( Path.GetDirectoryName( basePath ), "[name] " + Path.GetFileName( basePath ));
				 // From here basePath holds a "[name]" placeholder; e.g. directory "C:\data"
				 // becomes "C:\data\[name].xml" and so "C:\data\Symbols.xml", while
				 // "out\model.xml" becomes "out\[name] model.xml" and so "out\Symbols model.xml".
				 if( context.IncludeTagDefinitions )
					{ string tag_path = basePath.Replace( "[name]", "Tags" );
						TagBoss.SaveTagDefinitionsToXML( tag_path, context ); }
				 string symbol_path = basePath.Replace( "[name]", "Symbols" );
					SymbolBoss.SaveToXML( symbol_path, version, context );
				 string sense_path = basePath.Replace( "[name]", "Senses" );
					SenseBoss.SaveToXML( sense_path, version, context );
				 // In multi-file mode audio and video files are written whatever the version,
				 // unlike the single-file branch.
				 string audio_path = basePath.Replace( "[name]", "Audios" );
					AudioBoss.SaveToXML( audio_path, version, context );
				string video_path = basePath.Replace( "[name]", "Videos" );
					VideoBoss.SaveToXML( video_path, version, context );
				 foreach( Language lan in CultureBoss.SenseLanguageList )
				 { string lemma_name = string.Format( "Lemmas {0}", lan.EnglishName );
					string lemma_path = basePath.Replace( "[name]", lemma_name );
					 lan.LemmaBoss.SaveToXML( lemma_path, version, context ); }
			}
		} // End of Save


		/// <summary>
		/// A missing file returns quietly and leaves the model untouched.
		/// </summary>
		public void LoadFromXML( string path, SerializationContext context )
		{ if( !File.Exists( path ))
				return;
			// Tag keys are cleared before any section is read, so keys from a previous load do not
			// carry over.
			TagBoss.ClearKeyDictionary();
			XmlTextReader reader = new XmlTextReader( path );
			// With no resolver, the reader does not fetch external DTDs or entities.
			reader.XmlResolver = null;
			// Counts Lemmas elements; each one is bound to the next entry of SenseLanguageList, so
			// more Lemmas elements than languages makes the index go out of range.
			int lan_index = 0;
			// Elements are matched only by section name, so the same loop reads a single combined
			// file or any one of the multi-file outputs; unknown elements are passed over.
			while( reader.Read() )
			{ if( reader.NodeType == XmlNodeType.Element )
				{ switch( reader.Name )
					{ case "Senses":
							SenseBoss.LoadFromXML( reader, context );
							break;
						case "Symbols":
							SymbolBoss.LoadFromXML( reader, context );
							break;
						case "Audios":
							AudioBoss.LoadFromXML( reader, context );
							break;
						case "Videos":
							VideoBoss.LoadFromXML( reader, context );
							break;
						case "Lemmas":
						{	Language lan = CultureBoss.SenseLanguageList[lan_index++];
							// A fresh LemmaBoss replaces whatever the language held before loading
							// its section.
							lan.LemmaBoss = new LemmaBoss( lan, this );
							lan.LemmaBoss.LoadFromXML( reader, context ); }
							break;
						default: break; } } }
			reader.Close();
		} // End of LoadFromXML (in LanguageModel)

		// End of Save/Load - XML.


		// Save/Load - Binary - Single File

		public void SaveToBinary( string languagePath, SerializationContext context )
		{ SaveToBinary( languagePath, 15, context );
		} // End of SaveToBinary (in LanguageModel)

		/// <summary>
		/// File.Create overwrites any existing file at that path.
		/// </summary>
		public void SaveToBinary( string languagePath, int version, SerializationContext context )
		{ FileStream FS = File.Create( languagePath );
			// The string encoding comes from the context, and LoadFromBinary must be given a
			// context with the same encoding to read strings back.
			BinaryWriter BW = new BinaryWriter( FS, context.StringEncoding );
			SaveToBinary( BW, version, context );
			BW.Close();
			FS.Close();
		} // End of SaveToBinary (in LanguageModel)

		/// <summary>
		/// Layout: Int32 version, timestamp text, tag flag and definitions (version 12+), ticks and
		/// library name list (version 9+), senses, symbols, audio and video (version 15+), then
		/// lemma sections.
		/// </summary>
		public void SaveToBinary( BinaryWriter BW, int version, SerializationContext context )
		{ BW.Write(version); // Typically 15.
			// Saving resets the model's Timestamp to now, truncated to seconds, so the stored
			// values reflect the save time.
			SetTimestamp( DateTime.Now );
			// Text form is what LoadTimestampFromBinary reads; the full load uses the ticks
			// written further on instead.
			BW.Write( Timestamp.ToString());
			if( version >= 12 )
			{ BW.Write( context.IncludeTagDefinitions );
				if( context.IncludeTagDefinitions )
					TagBoss.SaveTagDefinitionsToBinary( BW, version, context ); }
			if( version >= 9 )
			{ BW.Write( Timestamp.Ticks );
					// A null list and an empty list are both written as a count of 0.
					if( context.LibraryCompositeNameList == null || context.LibraryCompositeNameList.Count == 0 )
						BW.Write(0);
					else
					{ BW.Write( context.LibraryCompositeNameList.Count );
						foreach( string dependency in context.LibraryCompositeNameList )
							BW.Write( dependency ); } }
			SenseBoss.SaveToBinary( BW, version, context );
			SymbolBoss.SaveToBinary( BW, version, context );
			if( version >= 15 )
			{ AudioBoss.SaveToBinary( BW, version, context );
				VideoBoss.SaveToBinary( BW, version, context ); }
			if( version >= 11 ) // So we can save a text lesson as just text.
			{	BW.Write( CultureBoss.SenseLanguageList.Count ); // Necessary for loading.
				foreach( Language lan in CultureBoss.SenseLanguageList )
					lan.LemmaBoss.SaveToBinary( BW, version, context ); }
			else
				CultureBoss.NativeLanguage.LemmaBoss.SaveToBinary( BW, version, context );
		} // End of SaveToBinary (in LanguageModel)

		/// <summary>
		/// Defaults to a minimum version of 12, so older files are rejected.
		/// </summary>
		public void LoadFromBinary( string languagePath, SerializationContext context )
		{ LoadFromBinary( languagePath, 12, context ); }

		/// <summary>
		/// The reader and stream are closed in finally whether or not loading throws; the exception
		/// itself is rethrown unchanged.
		/// </summary>
		public void LoadFromBinary( string languagePath, int minimumVersion, SerializationContext context )
		{ FileStream FS = File.OpenRead( languagePath );
			BinaryReader BR = new BinaryReader( FS, context.StringEncoding );
			try
			{ LoadFromBinary( BR, minimumVersion, context );
			} catch {
				throw;
			} finally {
				BR.Close();
				FS.Close(); }
		} // End of LoadFromBinary (in LanguageModel)

		/// <summary>
		/// The whole model and culture are cleared before reading; tag definitions are reset only
		/// when the context asks to load them.
		/// </summary>
		public void LoadFromBinary( BinaryReader BR, int minimumVersion, SerializationContext context )
		{ Clear( true, context.LoadTagDefinitions );
			// The library name list is always replaced, so it ends up empty for files older than
			// version 9.
			context.LibraryCompositeNameList = new List<string>();
			int version = BR.ReadInt32();
			// e.g. a version 10 file against the default minimum of 12 prints a message and
			// returns, leaving the model already cleared and empty.
			if( version < minimumVersion )
	 		{ Console.WriteLine("Language file version number below minimum");
				return; }
			// The text timestamp is read only to advance past it.
			string _ = BR.ReadString();
			if( version >= 12 )
			{ bool include_tag_definitions = BR.ReadBoolean();
				// Stored tag definitions have no recorded length, so they can only be read, never
				// skipped; a context that declines them makes the load throw.
				if( include_tag_definitions )
				{ if( context.LoadTagDefinitions )
					    TagBoss.LoadTagDefinitionsFromBinary( BR, context );
				  else
					  throw new Exception( "We don't have a way to skip tag definition loading" );
				}
			}
			if( version >= 9 )
			{ long ticks = BR.ReadInt64();
					SetTimestamp( new DateTime( ticks ));
					int library = BR.ReadInt32();
					for( int i = 0; i < library; i++ )
						context.LibraryCompositeNameList.Add( BR.ReadString() ); }
			SenseBoss.LoadFromBinary( BR, 1, context );
			SymbolBoss.LoadFromBinary( BR, 1, context );
			if( version >= 15 )
			{ AudioBoss.LoadFromBinary( BR, 15, context );
				VideoBoss.LoadFromBinary( BR, 15, context ); }
			// The count read here must equal the count SaveToBinary wrote from SenseLanguageList.
			if( version >= 11 )
			{	int languageCount = BR.ReadInt32();
				for( int lan_index = 0; lan_index < languageCount; lan_index++ ) // Even if a 1 language file there will be one in the list.
				{ new LemmaBoss( null, this ).LoadFromBinary( BR, 1, context ); } }
			else // For a single-language specialized file, there might be only a Lemma Section and no LanMax.
				new LemmaBoss( CultureBoss.NativeLanguage, this ).LoadFromBinary( BR, 1, context );
		} // End of LoadFromBinary (in LanguageModel)


		// Episode Level
		public static DateTime LoadTimestampFromBinary( string languagePath )
		{ FileStream FS = File.OpenRead( languagePath );
			// This reader uses BinaryReader's default UTF-8 encoding rather than a context
			// encoding.
			BinaryReader BR = new BinaryReader( FS );
				BR.ReadInt32(); // version
				string timestamp = BR.ReadString();
			BR.Close();
			// Parses the stored text with the current culture's date rules.
			return Convert.ToDateTime( timestamp ); }
		// End of Save/Load - Binary (Model)


		public void SetTimestamp()
		{ SetTimestamp( DateTime.Now ); }

		// Rounds to seconds.
		public void SetTimestamp( DateTime dateTime )
		{ Timestamp = new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second ); }


		// Basic accessors

		public List<Symbol> CreateSymbolListCopy()
		{ List<Symbol> results = new List<Symbol>( SymbolBoss.SymbolCount );
			foreach( Symbol source in SymbolBoss.SymbolList )
				results.Add( source.MakeCopy() );
			return results; }

		public List<Sense> CreateSenseListCopy()
		{ List<Sense> results = new List<Sense>( SenseBoss.SenseCount );
			foreach( Sense source in SenseBoss.SenseList )
				results.Add( source.MakeCopy() );
			return results; }

		public List<Audio> CreateAudioListCopy()
		{ List<Audio> results = new List<Audio>( AudioBoss.AudioCount );
			foreach( Audio source in AudioBoss.AudioList )
				results.Add( source.MakeCopy() );
			return results; }

		public List<Video> CreateVideoListCopy()
		{ List<Video> results = new List<Video>( VideoBoss.VideoCount );
			foreach( Video source in VideoBoss.VideoList )
				results.Add( source.MakeCopy() );
			return results; }

		/// <summary>
		/// Copies lexemes from whichever LemmaBoss is passed in, so the caller chooses the
		/// language.
		/// </summary>
		public List<Lexeme> CreateLexemeListCopy( LemmaBoss lemmaBoss )
		{ List<Lexeme> results = new List<Lexeme>( lemmaBoss.LexemeCount );
			foreach( Lexeme source in lemmaBoss.LexemeList )
				results.Add( source.MakeCopy() );
			return results; }

		public List<Parteme> CreatePartemeListCopy( LemmaBoss lemmaBoss )
		{ List<Parteme> source_list = lemmaBoss.PartemeList;
			List<Parteme> results = new List<Parteme>( source_list.Count );
			foreach( Parteme source in source_list )
				results.Add( source.MakeCopy() );
			return results; }

		// Delegated

		public void Normalize() // After AuxMake ensure references actually reference their referents.
		{ TagBoss.Normalize();
			SymbolBoss.Normalize();
			SenseBoss.Normalize();
			AudioBoss.Normalize();
			VideoBoss.Normalize();
			foreach( Language lan in CultureBoss.SenseLanguageList )
			{ if( lan.LemmaBoss != null ) // Might not be if Brevity.
					lan.LemmaBoss.Normalize(); } }


		public Symbol	GetSymbol( int symbolID )
		{ return SymbolBoss.GetSymbol( symbolID ); }

		public Sense GetSense( int senseID )
		{ return SenseBoss.GetSense( senseID ); }

		public Audio GetAudio( int audioID )
		{ return AudioBoss.GetAudio( audioID ); }

		public Video GetVideo( int videoID )
		{ return VideoBoss.GetVideo( videoID ); }

		// Active/Native/Parteme/Lexeme distinction is irrelevant to active lemma, obviously.
		public Parteme GetPartemeFromActiveLanguage( int partemeID )
		{ return GetParteme( CultureBoss.ActiveLanguage, partemeID ); }

		/// <summary>
		/// Returns null when the language or its lemmas are absent; otherwise the lookup stays
		/// within that one language.
		/// </summary>
		public Parteme GetParteme( Language language, int partemeID )
		{ if( language == null || language.LemmaBoss == null ) // If called from a brevity program, there won't be any language.
				return null;
			return language.LemmaBoss.GetParteme( partemeID ); }

		// Note method is distinct in case something different needs to be done when user has model-scope context.
		public Parteme GetParteme( Parteme referenceParteme, int partemeID )
		{ return GetParteme( GetLanguageFromParteme( referenceParteme ), partemeID ); } // Look for partemes only in its language.

		public Lexeme GetLexemeFromActiveLanguage( int lexemeID )
		{ return GetLexeme( CultureBoss.ActiveLanguage, lexemeID ); }

		public Lexeme GetLexeme( Language language, int lexemeID )
		{ if( language == null || language.LemmaBoss == null ) // If called from a brevity program, there won't be any language.
				return null;
			return language.LemmaBoss.GetLexeme( lexemeID ); }

		/// <summary>
		/// Searches the language that owns referenceLexeme; if no language owns it, the language is
		/// null and the result is null.
		/// </summary>
		public Lexeme GetLexeme( Lexeme referenceLexeme, int lexemeID )
		{ return GetLexeme( GetLanguageFromLexeme( referenceLexeme ), lexemeID ); }


		/// <summary>
		/// A SenseIndex of 0 or more means the language is already a sense language, and nothing
		/// changes.
		/// </summary>
		public void AddLanguage( Language newLanguage )
		{ if( newLanguage.SenseIndex >= 0 ) // Language already exists.
				return;
			int oldLen = CultureBoss.SenseLanguageList.Count;
			// Each sense that has lexeme arrays gets a null slot appended, the position the new
			// language takes at the end of the list; e.g. with [en, fr], adding de grows each
			// array from 2 to 3 slots.
			foreach( Sense sense in SenseBoss )
			{ if( sense.LexemesInLanguagesCount == 0 ) // Only has symbol.
						continue;
				List<Lexeme[]> lexemesInLanguages = new List<Lexeme[]>( sense.LexemesInLanguages ); // Array to List.
					lexemesInLanguages.Add( null ); // new language at end.
					sense.LexemesInLanguages = lexemesInLanguages.ToArray(); } // back to array.
			List<string> newNames = new List<string>();
			foreach( Language lan in CultureBoss.SenseLanguageList )
				newNames.Add( lan.ISOName );
			newNames.Add( newLanguage.ISOName );
			// The active language is saved and put back, so rebuilding the sense language list
			// leaves it as it was.
			Language temp = CultureBoss.ActiveLanguage;
				CultureBoss.SetSenseLanguages( newNames.ToArray() );
			CultureBoss.ActiveLanguage = temp;
	 	}

		/// <summary>
		/// Removes the language's slot from every sense and drops it from the language list; it
		/// must be present, not the only language, and not active.
		/// </summary>
		public void PurgeLanguage( Language oldLanguage )
		{ int index = CultureBoss.GetSenseLanguageIndex( oldLanguage );
			if( index < 0 )
				throw new Exception( "Attempting to purge language for which there are no lemmas." );
			if( CultureBoss.SenseLanguageList.Count == 1 )
				throw new Exception( "Can't purge last remaining language." );
			if( CultureBoss.ActiveLanguage == oldLanguage )
				throw new Exception( "Can't purge the active language." );
			int oldLen = CultureBoss.SenseLanguageList.Count;
			foreach( Sense sense in SenseBoss )
			{ if( sense.LexemesInLanguagesCount == 0 ) // Only has symbol.
						continue;
					// Every sense with arrays must hold exactly one slot per current language
					// before its slot is removed.
					if( sense.LexemesInLanguagesCount != oldLen )
						throw new Exception( "Sense with incorrect number of languages." );
				List<Lexeme[]> lexemesInLanguages = new List<Lexeme[]>( sense.LexemesInLanguages ); // Array to List.
					// e.g. with [en, fr, de], purging fr removes index 1, so arrays become [en,
					// de] in step with the new name list.
					lexemesInLanguages.RemoveAt( index );
					sense.LexemesInLanguages = lexemesInLanguages.ToArray(); // back to array.
					sense.SetLabels( null, oldLanguage ); } // Remove names that might exist in the now missing language.
			List<string> newNames = new List<string>();
			foreach( Language lan in CultureBoss.SenseLanguageList )
			{ if( lan != oldLanguage ) // The one to purge.
					newNames.Add( lan.ISOName ); }
				CultureBoss.SetSenseLanguages( newNames.ToArray() ); }

		/// <summary>
		/// Same guards as PurgeLanguage, but the language stays in the list: its slot in each sense
		/// becomes null and its lemmas are emptied.
		/// </summary>
		public void ClearLanguage( Language oldLanguage )
		{ int index = CultureBoss.GetSenseLanguageIndex( oldLanguage );
			if( index < 0 )
				throw new Exception( "Attempting to clear language for which there are no lemmas." );
			if( CultureBoss.SenseLanguageList.Count == 1 )
				throw new Exception( "Can't clear last remaining language." );
			if( CultureBoss.ActiveLanguage == oldLanguage )
				throw new Exception( "Can't clear the active language." );
			foreach( Sense Sense in SenseBoss )
			{ if( Sense.LexemesInLanguagesCount == 0 ) // Only has symbol.
						continue;
					Sense.LexemesInLanguages[index] = null;
					Sense.SetLabels( null, oldLanguage ); } // Remove names that might exist in the now missing language.
			// Assumes the language still has a LemmaBoss; it is cleared but kept attached.
			oldLanguage.LemmaBoss.Clear(); }


		/// <summary>
		/// Finds the language whose lemmas hold the parteme.
		/// </summary>
		/// <param name="parteme">Can either be native or active.</param>
		public Language GetLanguageFromParteme( Parteme parteme )
		{ LemmaBoss tb = GetLemmaBossFromParteme( parteme );
			if( tb == null )
				return null;
			return tb.Language; }

		/// <summary>
		/// Checks the native lemmas, then the active ones if they differ, then every other
		/// language; a match requires GetParteme by ID to return this same parteme, since IDs alone
		/// may repeat across languages.
		/// </summary>
		public LemmaBoss GetLemmaBossFromParteme( Parteme parteme )
		{ if( parteme == null )
				return null;
			if( NativeLemmaBoss.GetParteme( parteme.ID ) == parteme ) // NativeLemmaBoss can't be null.
				return NativeLemmaBoss;
			if( ActiveLemmaBoss != NativeLemmaBoss && ActiveLemmaBoss != null && ActiveLemmaBoss.GetParteme( parteme.ID ) == parteme )
				return ActiveLemmaBoss;
			foreach( Language temp in CultureBoss.SenseLanguageList )
			{ if( temp.LemmaBoss != NativeLemmaBoss && temp.LemmaBoss != ActiveLemmaBoss && temp.LemmaBoss != null && temp.LemmaBoss.GetParteme( parteme.ID ) == parteme )
					return temp.LemmaBoss; }
			// Null when no loaded language yields this parteme.
			return null; }

		public Language GetLanguageFromLexeme( Lexeme lexeme )
		{ LemmaBoss tb = GetLemmaBossFromLexeme( lexeme );
			if( tb == null )
				return null;
			return tb.Language; }

		public LemmaBoss GetLemmaBossFromLexeme( Lexeme lexeme )
		{ if( lexeme == null )
				return null;
			// A lexeme belongs to the language of its parent parteme.
			return GetLemmaBossFromParteme( lexeme.ParentParteme ); }


		// This should be model-level because depends on models other than those of senses language.
		public void ResolvePlaceholders( bool checkMarkedOnly, bool removeMissing )
		{ if( SymbolBoss.HasPlaceholders )
				SymbolBoss.ResolvePlaceholders( checkMarkedOnly, removeMissing );
			if( SenseBoss.HasPlaceholders ) // Senses can have tagkeys too - and those are independent of the lexeme tagkeys.
				SenseBoss.ResolvePlaceholders( checkMarkedOnly, removeMissing );
			if( AudioBoss.HasPlaceholders ) // Audios can have tagkeys too - and those are independent of the lexeme tagkeys.
				AudioBoss.ResolvePlaceholders( checkMarkedOnly, removeMissing );
			if( VideoBoss.HasPlaceholders ) // Videos can have tagkeys too - and those are independent of the lexeme tagkeys.
				VideoBoss.ResolvePlaceholders( checkMarkedOnly, removeMissing );
			foreach( Language lan in CultureBoss.SenseLanguageList )
			{ if( lan.LemmaBoss.HasPlaceholders ) // Some do not - so check for speed.
					lan.LemmaBoss.ResolvePlaceholders( checkMarkedOnly, removeMissing ); }
		} // End of ResolvePlaceholders

		// End of Model Methods

	} // End of LanguageModel class

} // End of Brevity namespace
