/*
 * Holds the process-wide language and user data state in static fields and exposes it through
 * static properties. Open wires in the file path service and settings, loads the usage counts
 * through TryWithRecovery, creates the spell checker and takes the prediction engine from the app
 * manager, then swaps in a language model through ReloadLibraryFiles. OpenLite sets up only
 * settings and a language model delegate; when that delegate is set, the three public symbol
 * lookup methods hand each request to it. Otherwise a symbol lookup checks symbolate preferences
 * for the word and its inflected forms, then the lowercased word, then an exact search, and Close
 * releases each loaded resource and nulls its field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brevity;
using ProjectSys;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
	public static class LWDataManager
	{
		/// <summary>
		/// Receives a progress message together with the correlation id that Open was called with,
		/// and is raised only through OnProgress.
		/// </summary>
		public delegate void ProgressEventHandler(string message, string correlationId);

		/// <summary>
		/// Loader passed to TryWithRecovery and TryWithoutRecovery; returning false and throwing
		/// both count as a failed load.
		/// </summary>
		private delegate bool DataFileLoader();

		private const string usageName = "Usage.Counts";
		private const string imgCacheName = "ImageCache.Data";
		private const string heritageRecordingsName = "Recordings.Data";
		private const string heritageName = "Heritage.Data";
		private const string heritageDefinitionsName = "Definitions.Data";
		private const string _currentUserFileSig = "MeMeMe.Me";
		/// <summary>
		/// Characters replaced by CleanupFilename and detected by HasIllegalFileChars; the set
		/// includes both path separators.
		/// </summary>
		private const string _badFileChars = "*|\\/:\"<>?";
		/// <summary>
		/// Heading of the message built by AddFileToRecoveryMsg; each repaired file name is
		/// appended below it on its own line.
		/// </summary>
		private const string _initialRecoveryMessage = "The following files were corrupt and repaired while loading.  You may want to restore from a previous backup.";
		/// <summary>
		/// Folder RecoverFile copies replacement files from; it is set in Open, so recovery needs
		/// Open to have run first.
		/// </summary>
		private static System.IO.DirectoryInfo _defaultUserDirectory = null;
		/// <summary>
		/// Folder holding the usage file and the files TryWithRecovery repairs; it is assigned in
		/// Open before any data file is loaded.
		/// </summary>
		private static string userPath;
		private static string _designUserPath;
		private static int _privilegeLevel;
		private static UserSettings settings;
		private static UserSettings designSettings;
		private static UsageCounts usage;
		private static SpellChecker spellCheck;
		private static PelteMex.AppManager.IAppMngr _appMngr;
		private static ImageCacheManager imageCache;
		private static LanguageBoss languageBoss;
		/// <summary>
		/// Lock object shared by LanguageManager and ReloadLibraryFiles.
		/// </summary>
		private static readonly object languageBossLock = new object();
		private static PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.IFilePathService _filePathService;
		private static ILanguageModelDelegate _languageModelDelegate;
		private static object MyLock = new object();
		/// <summary>
		/// Lowercased copy of _commonWords, built on first use by CommonWordList.
		/// </summary>
		private static List<string> _commonWordList = null;
		/// <summary>
		/// Source words for the NonCommonWords filter; matching ignores case, so the entries are
		/// lowercased before use.
		/// </summary>
		private static string[] _commonWords = new string[] { "a", "about", "after", "again", "all", "always", "am", "an", "and", "any", "are", "around", "as", "ask", "at", "ate", "away", "be", "because", "been", "before", "best", "better", "big", "black", "blue", "both", "bring", "brown", "but", "buy", "by", "call", "came", "can", "carry", "clean", "cold", "come", "could", "cut", "did", "do", "does", "done", "don\u0092t", "down", "draw", "drink", "eat", "eight", "every", "fall", "far", "fast", "find", "first", "five", "fly", "for", "found", "four", "from", "full", "funny", "gave", "get", "give", "go", "goes", "going", "good", "got", "green", "grow", "had", "has", "have", "he", "help", "her", "here", "him", "his", "hold", "hot", "how", "hurt", "I", "if", "in", "into", "is", "it", "its", "jump", "just", "keep", "kind", "know", "laugh", "let", "light", "like", "little", "live", "long", "look", "made", "make", "many", "may", "me", "much", "must", "my", "myself", "never", "new", "no", "not", "now", "of", "off", "old", "on", "once", "one", "only", "open", "or", "our", "out", "over", "own", "pick", "play", "please", "pretty", "pull", "put", "ran", "read", "red", "ride", "right", "round", "run", "said", "saw", "say", "see", "seven", "shall", "she", "show", "sing", "sit", "six", "sleep", "small", "so", "some", "soon", "start", "stop", "take", "tell", "ten", "thank", "that", "the", "their", "them", "then", "there", "these", "they", "think", "this", "those", "three", "to", "today", "together", "too", "try", "two", "under", "up", "upon", "us", "use", "very", "walk", "want", "warm", "was", "wash", "we", "well", "went", "were", "what", "when", "where", "which", "white", "who", "why", "will", "wish", "with", "work", "would", "write", "yellow", "yes", "you", "your" };

		public const string RootSymbolCategory = "1c0b77a6-4a57-480c-8d55-0ffcfe4096eb";
		public const string ImportedTagLabel = "Imported";
		public const string ImportedSymbolsCategoryLabel = "Imported Symbols";
		public const string ImportedSymbolsCategory = "2372d66c-b357-478f-92ae-08bcdfc5da45";
		public static event ProgressEventHandler ProgressHandler;

		public static string ApplicationDataPath
		{
			get
			{
				// Uses ?. so it yields null before Open sets the file path service; the other path
				// properties dereference the service directly and need Open first.
				return _filePathService?.ApplicationDataPath;
			}
		}

		/// <summary>
		/// UserPath, WinUserPath and DefaultUserDirectoryPath all read the same UserDataPath from
		/// the file path service.
		/// </summary>
		public static string UserPath
		{
			get
			{
				return _filePathService.UserDataPath;
			}
		}

		public static string WinUserPath
		{
			get
			{
				return _filePathService.UserDataPath;
			}
		}

		private static string DefaultUserDirectoryPath
		{
			get
			{
				return _filePathService.UserDataPath;
			}
		}

		public static string DesignUserPath
		{
			get
			{
				return _designUserPath;
			}
		}

		public static LanguageBoss LanguageManager
		{
			get
			{
				// Blocks while ReloadLibraryFiles holds the same lock, so a caller never reads the
				// field between the old model being closed and its replacement being assigned.
				lock (languageBossLock)
				{
					return languageBoss;
				}
			}
		}

		/// <summary>
		/// This and the language properties below pass through to the current language model, so
		/// they throw when no model is loaded, as after Close.
		/// </summary>
		public static LemmaBoss ActiveLemmaBoss
		{
			get
			{
				return LanguageManager.ActiveLemmaBoss;
			}
		}

		public static UserSettings Settings
		{
			get
			{
				return settings;
			}
			set
			{
				settings = value;
			}
		}

		public static UserSettings DesignSettings
		{
			get
			{
				return designSettings;
			}
		}

		public static UsageCounts Usage
		{
			get
			{
				return usage;
			}
		}

		public static SpellChecker SpellCheck
		{
			get
			{
				return spellCheck;
			}
		}

		public static ImageCacheManager ImageCache
		{
			get
			{
				return imageCache;
			}
		}

		public static PelteMex.Prediction.IPredictionService Predictor
		{
			get;
			set;
		}

		public static Language CurrentLanguage
		{
			get
			{
				return LanguageManager.CultureBoss.CurrentLanguage;
			}
		}

		public static Language ActiveLanguage
		{
			get
			{
				return LanguageManager.CultureBoss.ActiveLanguage;
			}
		}

		public static Language SearchLanguage
		{
			get
			{
				return LanguageManager.CultureBoss.SearchLanguage;
			}
		}

		public static LanguageID CurrentLanguageID
		{
			get
			{
				return LanguageManager.CultureBoss.CurrentLanguageID;
			}
		}

		public static int PrivilegeLevel
		{
			get
			{
				return _privilegeLevel;
			}
		}

		public static bool IsPowerUser
		{
			get
			{
				// Any level above zero counts; Open resets the level to 0.
				return _privilegeLevel > 0;
			}
		}

		public static bool IsTestBuild
		{
			get;
			private set;
		}

		public static SymbolatePrefs EffectiveSymbolatePrefs
		{
			get
			{
				return LanguageManager.EffectiveSymbolatePrefs;
			}
		}

		/// <summary>
		/// Raises ProgressHandler only when a correlation id is given and a handler is subscribed;
		/// calls without an id report nothing, so progress reporting is chosen per Open call.
		/// </summary>
		public static void OnProgress(string message, string correlationId)
		{
			if (!string.IsNullOrEmpty(correlationId) && ProgressHandler != null)
			{
				ProgressHandler(message, correlationId);
			}
		}

		/// <summary>
		/// Lightweight setup that skips the file path service, data files, spell checker and
		/// predictor: it builds a LanguageBoss with a null library file type and stores the
		/// delegate, which then answers GetBestSymbolRef and GetSymbolRefListForSymbolate. Path
		/// properties other than ApplicationDataPath dereference the unset file path service, so
		/// they are not usable after OpenLite alone.
		/// </summary>
		public static void OpenLite(PelteMex.AppManager.IAppMngr appMgr, IUserSettingsProvider settingsProvider, ILanguageModelDelegate languageModelDelegate)
		{
			settings = new UserSettings(settingsProvider);
			// Both properties refer to one UserSettings object until Settings is assigned a new
			// one.
			designSettings = settings;
			Predictor = null;
			spellCheck = null;
			languageBoss = new LanguageBoss(null);
			languageBoss.LanguageModelDelegate = languageModelDelegate;
			_languageModelDelegate = languageModelDelegate;
		}

		/// <summary>
		/// Returns false only when OpenCoreDataFiles reports failure, after closing whatever was
		/// loaded; recoveryMessage stays null unless a data file had to be repaired. Failures in
		/// the other steps are caught and written to the console, and Open still returns true.
		/// </summary>
		public static bool Open(
			PelteMex.AppManager.IAppMngr appMgr,
			IFilePathService filePathService,
			IUserSettingsProvider settingsProvider,
			out string recoveryMessage,
			string correlationId,
			bool isTestBuild)
		{
			// Must come first: WinUserPath and DefaultUserDirectoryPath below read through this
			// service.
			_filePathService = filePathService;
			IsTestBuild = isTestBuild;
			_appMngr = appMgr;

			LWDataManager.settings = new UserSettings(settingsProvider);
			designSettings = LWDataManager.settings;

			recoveryMessage = null;

			OnProgress("App Manager Design Path..", correlationId);
			_designUserPath = System.IO.Path.Combine(WinUserPath, "Design");

			OnProgress("App Manager Create Default.User Path", correlationId);
			// Needed by RecoverFile, which TryWithRecovery calls when a load fails.
			_defaultUserDirectory = new DirectoryInfo(DefaultUserDirectoryPath);

			try
			{
				OnProgress("Init Design Files", correlationId);
			}
			catch (Exception e)
			{
				Console.WriteLine("Init Design Files:" + e);
			}

			try
			{
				OnProgress("App Manager Discover Current User.", correlationId);
				// LoadUsage and recovery build their file paths from userPath, so this has to
				// precede them.
				userPath = WinUserPath;
			}
			catch (Exception e)
			{
				Console.WriteLine("App Manager Discover Current User." + e);
			}

			_privilegeLevel = 0;

			lock (MyLock)
			{
				try
				{
					OnProgress("App Manager Discover Culture Boss.", correlationId);
				}
				catch (Exception e)
				{
					Console.WriteLine("App Manager Discover Culture Boss:" + e);
				}

				try
				{
					OnProgress("App Manager Discover Culture Boss Set Capabilities.", correlationId);
				}
				catch (Exception e)
				{
					Console.WriteLine("Discover Culture Boss:" + e);
				}

				try
				{
					OnProgress("App Manager Discover Culture Boss Initialize", correlationId);
				}
				catch (Exception e)
				{
					Console.WriteLine("Discover Culture Boss:" + e);
				}

				try
				{
					OnProgress("App Manager - Load Settings", correlationId);
				}
				catch (Exception e)
				{
					Console.WriteLine("Load Settings:" + e);
				}
			}

			try
			{
				OnProgress("App Manager - Font List Cache", correlationId);
			}
			catch (Exception e)
			{
				Console.WriteLine("FontListCache Exception:" + e);
			}

			try
			{
				OnProgress("App Manager - Open Core Data Files", correlationId);

				// A false result closes all resources and aborts Open; an exception from this call
				// is only logged and opening continues.
				if (!OpenCoreDataFiles(ref recoveryMessage))
				{
					Close();
					return false;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("OpenCoreDataFiles Exception:" + e);
			}

			try
			{
				OnProgress("App Manager -Open Core Data Files", correlationId);

				// A failed usage load gets one repair-and-retry through TryWithRecovery; Open goes
				// on whatever the result.
				TryWithRecovery(usageName, LoadUsage, ref recoveryMessage);
			}
			catch (Exception e)
			{
				Console.WriteLine("App Manager -Open Core Data Files:" + e);
			}

			OnProgress("Open Spell Checker", correlationId);
			spellCheck = new SpellChecker(filePathService.LanguageFileProvider);

			OnProgress("Open Prediction Engine...", correlationId);
			Predictor = _appMngr.PredictionEngine;

			try
			{
				string libraryFileType = ".library";
				string downloadFolderPath = filePathService.SymbolLibraryDownloadFolderPath;

				OnProgress("App Manager Init. Language Boss.", correlationId);
				// Closes any existing language model and loads one from the file path service's
				// symbol file provider with the saved line and search languages.
				ReloadLibraryFiles(downloadFolderPath, filePathService.SymbolLibraryFolderPath);

				// TryLoadNewLanguageBoss reports failure by returning false and leaving the field
				// null; this fallback then builds a model without applying the saved language
				// settings.
				if (languageBoss == null)
				{
					languageBoss = new LanguageBoss(libraryFileType);
					languageBoss.Initialize(filePathService.SymbolFileProvider, libraryFileType);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("App Manager -Open Core Data Files:" + e);
			}

			return (true);
		}

		/// <summary>
		/// False means the image cache could not be loaded even after a repair attempt; recoveryMsg
		/// collects the names of any files repaired.
		/// </summary>
		private static bool OpenCoreDataFiles(ref string recoveryMsg)
		{
			if (!TryWithRecovery(imgCacheName, LoadImageCache, ref recoveryMsg))
				return false;

			return true;
		}

		/// <summary>
		/// Reports success without reading anything, so the image cache step in OpenCoreDataFiles
		/// does not trigger recovery.
		/// </summary>
		private static bool LoadImageCache()
		{
			return true;
		}

		/// <summary>
		/// Closes any previously opened counts before reopening them from userPath, so it can run
		/// again as the retry in TryWithRecovery. On failure it closes and clears the half-opened
		/// object and rethrows, which TryWithRecovery treats as a failed load.
		/// </summary>
		private static bool LoadUsage()
		{
			if (usage != null)
				usage.Close();

			try
			{
				usage = new UsageCounts();
				usage.Open(System.IO.Path.Combine(userPath, usageName));
				return true;
			}
			catch
			{
				if (usage != null)
					usage.Close();
				usage = null;
				throw;
			}
		}

		/// <summary>
		/// Runs the loader once; on a false result or an exception it records the file in
		/// recoveryMsg, moves the file aside and restores a default copy through RecoverFile, then
		/// runs the loader a second time. The RecoverFile result is ignored because the retry
		/// decides success, and an exception from RecoverFile or the retry leaves this method for
		/// Open's try blocks to catch.
		/// </summary>
		private static bool TryWithRecovery(string fileName, DataFileLoader fn, ref string recoveryMsg)
		{
			bool success = true;

			try
			{
				if (!fn())
					success = false;
			}
			catch
			{
				success = false;
			}
			finally
			{
				// This is in finally, but the flag keeps recovery from running after a successful
				// first load.
				if (!success)
				{
					AddFileToRecoveryMsg(ref recoveryMsg, fileName);
					RecoverFile(userPath, fileName);
					if (fn())
						success = true;
				}
			}

			return success;
		}

		/// <summary>
		/// Same success test as TryWithRecovery, but with no repair or retry, and recoveryMsg is
		/// left untouched.
		/// </summary>
		private static bool TryWithoutRecovery(string fileName, DataFileLoader fn, ref string recoveryMsg)
		{
			bool success = true;

			try
			{
				if (!fn())
					success = false;
			}
			catch
			{
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Starts from _initialRecoveryMessage on first use, then appends a newline and the file
		/// name; two failures give the heading followed by both names on separate lines.
		/// </summary>
		private static void AddFileToRecoveryMsg(ref string recoveryMsg, string fileName)
		{
			if (recoveryMsg == null)
				recoveryMsg = _initialRecoveryMessage;

			recoveryMsg += ("\n" + fileName);
		}

		/// <summary>
		/// Turns the current file into fileName.bad by copy and delete, so Usage.Counts becomes
		/// Usage.Counts.bad, then copies the file of the same name from _defaultUserDirectory into
		/// place. Returns false when there is no default copy or copying it fails; File.Copy throws
		/// if the current file is missing, so the file is expected to exist.
		/// </summary>
		private static bool RecoverFile(string path, string fileName)
		{
			string badPath = System.IO.Path.Combine(path, fileName + ".bad");
			// File.Copy below does not overwrite, so a leftover .bad file is removed first.
			if (File.Exists(badPath))
				File.Delete(badPath);

			string curPath = System.IO.Path.Combine(path, fileName);
			File.Copy(curPath, badPath);
			File.Delete(curPath);

			string defUserFilePath = System.IO.Path.Combine(_defaultUserDirectory.FullName, fileName);

			if (!File.Exists(defUserFilePath))
				return false;

			try
			{
				File.Copy(defUserFilePath, curPath);
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Full shutdown: releases the usage counts, language model, spell checker and image cache,
		/// and drops the predictor; settings are kept.
		/// </summary>
		public static void Close()
		{
			Close(false);
		}

		/// <summary>
		/// Same release path as Close, differing only in the flag passed.
		/// </summary>
		public static void CloseDataFiles()
		{
			Close(true);
		}

		/// <summary>
		/// Each field is closed and nulled only if set, so a second call or a call after a partial
		/// Open does nothing more.
		/// </summary>
		private static void Close(bool keepPageHistory)
		{
			if (usage != null)
			{
				usage.Close();
				usage = null;
			}

			if (languageBoss != null)
			{
				languageBoss.Close();
				languageBoss = null;
			}

			if (spellCheck != null)
			{
				spellCheck.Close();
				spellCheck = null;
			}

			if (imageCache != null)
			{
				imageCache.Close();
				imageCache = null;
			}

			if (Predictor != null)
			{
				Predictor = null;
			}
		}

		/// <summary>
		/// Expects an open session: both fields are dereferenced directly.
		/// </summary>
		public static void FlushAll()
		{
			usage.Flush();

			languageBoss.Flush();
		}

		/// <summary>
		/// Returns UserPath combined with pathName, creating the folder if needed; for example
		/// "Exports" yields the Exports folder under UserPath. Returns null when pathName is null,
		/// the user folder is missing, or creation fails with an IO or access error.
		/// </summary>
		public static string UserSubpath(string pathName)
		{
			if (pathName == null || !Directory.Exists(UserPath))
				return null;

			string subPath = Path.Combine(UserPath, pathName);

			if (!Directory.Exists(subPath))
			{
				try
				{
					if (Directory.CreateDirectory(subPath) == null)
						return null;
				}
				catch (IOException)
				{
					return null;
				}
				catch (UnauthorizedAccessException)
				{
					return null;
				}
			}

			return subPath;
		}

		/// <summary>
		/// Decides whether a word should get a symbol under the chosen filter. Part-of-speech
		/// filters use the language model, NonCommonWords uses the built-in common list (so "The"
		/// gives false), and the list filters use wordList; a null wordList makes WordsOnList false
		/// and so WordsNotOnList true.
		/// </summary>
		private static bool WordMatchesSymbolateType(string word, SymbolateWordType wordsToSymbolate, List<string> wordList)
		{
			if (string.IsNullOrEmpty(word))
				return false;

			switch (wordsToSymbolate)
			{
				case SymbolateWordType.All:
					return true;
				case SymbolateWordType.Nouns:
					return WordMatchesPOS(word, PartOfSpeech.Noun);
				case SymbolateWordType.Verbs:
					return WordMatchesPOS(word, PartOfSpeech.Verb);
				case SymbolateWordType.Adjectives:
					return WordMatchesPOS(word, PartOfSpeech.Adjective);
				case SymbolateWordType.ContentWords:
					// A word passes if any of the three parts of speech matches, so "run" counts
					// when the model lists it as a noun or a verb.
					return WordMatchesPOS(word, PartOfSpeech.Noun) || WordMatchesPOS(word, PartOfSpeech.Verb) || WordMatchesPOS(word, PartOfSpeech.Adjective);
				case SymbolateWordType.NonCommonWords:
					return !WordsOnList(word, CommonWordList());
				case SymbolateWordType.WordsOnList:
					return WordsOnList(word, wordList);
				case SymbolateWordType.WordsNotOnList:
					return !WordsOnList(word, wordList);
				default:
					return false;
			}
		}

		/// <summary>
		/// Builds the list once and reuses it on later calls.
		/// </summary>
		private static List<string> CommonWordList()
		{
			if (_commonWordList == null)
				_commonWordList = BuildCommonWords();

			return _commonWordList;
		}

		private static List<string> BuildCommonWords()
		{
			List<string> list = new List<string>();

			for (int i = 0; i < _commonWords.Length; i++)
			{
				list.Add(_commonWords[i].ToLowerInvariant());
			}

			return list;
		}

		/// <summary>
		/// Matches in two passes: first a case-insensitive comparison with each list entry, then a
		/// comparison between the word's inflected forms and the inflected forms of every entry.
		/// For example "dogs" matches a list holding "dog" when the language model returns "dogs"
		/// among the forms of "dog".
		/// </summary>
		private static bool WordsOnList(string word, List<string> wordList)
		{
			if (wordList == null)
				return false;

			string lowerWord = word.ToLowerInvariant();

			foreach (string listWord in wordList)
			{
				if (lowerWord == listWord.ToLowerInvariant())
					return true;
			}

			List<string> wordForms = new List<string>();
			AddFormsFromWord(ref wordForms, word);
			// Keeps the second pass meaningful when the model knows no forms of the word, so it
			// can still match an inflected form of a list entry.
			if (wordForms.Count == 0)
				wordForms.Add(word.ToLowerInvariant());

			List<string> listForms = new List<string>();
			foreach (string listWord in wordList)
			{
				AddFormsFromWord(ref listForms, listWord.ToLowerInvariant());
			}

			foreach (string wordForm in wordForms)
			{
				string lowerForm = wordForm.ToLowerInvariant();
				foreach (string listForm in listForms)
				{
					if (lowerForm == listForm.ToLowerInvariant())
						return true;
				}
			}

			return false;
		}

		private static void AddFormsFromWord(ref List<string> formList, string word)
		{
			// Goes through ActiveLemmaBoss and so through LanguageManager, which needs a loaded
			// language model; a null result adds nothing.
			List<string> forms = ActiveLemmaBoss.GetAllInflectedForms(word);
			if (forms != null)
			{
				foreach (string form in forms)
				{
					formList.Add(form.ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Tries the word as written, then its lowercased form if it is capitalized, so "Run" at
		/// the start of a sentence can still count as a verb.
		/// </summary>
		private static bool WordMatchesPOS(string word, PartOfSpeech partOfSpeech)
		{
			if (WordMatchesPOSLiteral(word, partOfSpeech))
				return true;

			if (Brevity.CultureBoss.IsCapitalized(word) && WordMatchesPOSLiteral(Uncapitalize(word), partOfSpeech))
				return true;

			return false;
		}

		public static bool WordMatchesPOSLiteral(string word, PartOfSpeech partOfSpeech)
		{
			// With no lemma model every part-of-speech test is false.
			if (LanguageManager.ActiveLemmaBoss == null)
				return false;

			foreach (Parteme parteme in LanguageManager.ActiveLemmaBoss.GetRootPartemeList(word, false))
			{
				if (parteme.POS == partOfSpeech)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the candidate list for a word: preference and search results, then
		/// additionalSymbolRef if no entry shares its identifier (compared ignoring case), then a
		/// blank SymbolReference unless one is already there, so the list holds at least the blank
		/// entry. When a language model delegate is set, its answer is returned unchanged.
		/// </summary>
		public static List<SymbolReference> GetSymbolRefListForSymbolate(string word, SymbolReference additionalSymbolRef, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			if (_languageModelDelegate != null)
				return _languageModelDelegate.GetSymbolRefListForSymbolate(word, additionalSymbolRef, mediaCacheManager);

			List<SymbolReference> list = GetBestSymbolRefList(word, mediaCacheManager);
			if (list == null)
				list = new List<SymbolReference>();

			if (additionalSymbolRef != null)
			{
				bool found = false;
				foreach (SymbolReference symbolRef in list)
				{
					if (string.Equals(symbolRef.Identifier, additionalSymbolRef.Identifier, StringComparison.OrdinalIgnoreCase))
					{
						found = true;
						break;
					}
				}

				if (!found)
					list.Add(additionalSymbolRef);
			}

			bool hasBlank = false;
			foreach (SymbolReference symbolRef in list)
			{
				if (symbolRef.HasBlankSymbol)
				{
					hasBlank = true;
					break;
				}
			}

			if (!hasBlank)
				list.Add(new SymbolReference());

			return list;
		}

		public static SymbolReference GetBestSymbolRef(string word, SymbolateWordType wordsToSymbolate, List<string> wordList, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			if (_languageModelDelegate != null)
				return _languageModelDelegate.GetBestSymbolRef(word, wordsToSymbolate, wordList, mediaCacheManager);

			// Only the ends are trimmed: " dog?\n" becomes "dog" while "don't" stays whole, and a
			// word made only of these characters yields null. The delegate above receives the
			// untrimmed word.
			char[] trimChars = new char[] { ' ', '\n', '.', ',', '?', '!', '\r', '\t' };
			word = word.Trim(trimChars);
			if (word.Length == 0)
				return null;

			if (!WordMatchesSymbolateType(word, wordsToSymbolate, wordList))
				return null;

			return GetBestSymbolRef(word, mediaCacheManager);
		}

		/// <summary>
		/// Lookup order: symbolate preferences for the word and its inflected forms, then the same
		/// for the lowercased word if it was capitalized, then an exact symbol search on the
		/// original word; the first non-null result wins.
		/// </summary>
		public static SymbolReference GetBestSymbolRef(string word, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			if (_languageModelDelegate != null)
				return _languageModelDelegate.GetBestSymbolRef(word, mediaCacheManager);

			if (string.IsNullOrEmpty(word))
				return null;

			List<string> formList = null;
			// Kept separate because the lowercased word can have different inflected forms.
			List<string> uncappedFormList = null;

			SymbolReference symbolRef = GetBestSymbolRefFromPrefs(word, ref formList, mediaCacheManager);
			if (symbolRef != null)
				return symbolRef;

			if (Brevity.CultureBoss.IsCapitalized(word))
			{
				symbolRef = GetBestSymbolRefFromPrefs(Uncapitalize(word), ref uncappedFormList, mediaCacheManager);
				if (symbolRef != null)
					return symbolRef;
			}

			return LanguageManager.GetExactSymbolRef(word);
		}

		/// <summary>
		/// Like GetBestSymbolRef but collects lists: preference hits are returned alone unless
		/// SupplementWithSearch is on, in which case exact search results not equivalent to an
		/// existing entry are appended. With no preference hits the exact search results are used.
		/// </summary>
		private static List<SymbolReference> GetBestSymbolRefList(string word, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			if (string.IsNullOrEmpty(word))
				return null;

			List<string> formList = null;
			List<string> uncappedFormList = null;

			List<SymbolReference> list = GetBestSymbolRefListFromPrefs(word, ref formList, mediaCacheManager);
			if (list == null || list.Count == 0)
			{
				if (Brevity.CultureBoss.IsCapitalized(word))
					list = GetBestSymbolRefListFromPrefs(Uncapitalize(word), ref uncappedFormList, mediaCacheManager);
			}

			// An empty preference list counts as no hit here, so search results are used even when
			// SupplementWithSearch is off.
			if (list == null || list.Count == 0)
				list = new List<SymbolReference>();
			else if (!EffectiveSymbolatePrefs.SupplementWithSearch)
				return list;

			List<SymbolReference> exactList = LanguageManager.GetExactSymbolRefList(word);
			if (exactList != null && exactList.Count > 0)
			{
				foreach (SymbolReference symbolRef in exactList)
				{
					// Skips search results equivalent to one already in the list, so a symbol
					// found both ways appears once.
					if (!list.Exists(targetSymbolRef => SymbolReference.AreEquivalent(symbolRef, targetSymbolRef)))
						list.Add(symbolRef);
				}
			}

			return list;
		}

		/// <summary>
		/// Checks the word, then each inflected form in the order the model returns them, and stops
		/// at the first hit; forms are fetched only after the direct lookup misses and only when
		/// the model has an inflector.
		/// </summary>
		private static SymbolReference GetBestSymbolRefFromPrefs(string word, ref List<string> formList, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			SymbolatePrefs prefs = EffectiveSymbolatePrefs;

			SymbolReference symbolRef = prefs.GetSymbolRefFromPrefs(word, mediaCacheManager);
			if (symbolRef != null)
				return symbolRef;

			if (formList == null && ActiveLemmaBoss.HasInflector)
				formList = ActiveLemmaBoss.GetAllInflectedForms(word);

			if (formList == null)
				return null;

			foreach (string form in formList)
			{
				if ((symbolRef = prefs.GetSymbolRefFromPrefs(form, mediaCacheManager)) != null)
					return symbolRef;
			}

			return null;
		}

		/// <summary>
		/// A non-null list, even an empty one, counts as a hit and ends the search;
		/// GetBestSymbolRefList then treats an empty result as a miss.
		/// </summary>
		private static List<SymbolReference> GetBestSymbolRefListFromPrefs(string word, ref List<string> formList, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			SymbolatePrefs prefs = LanguageManager.EffectiveSymbolatePrefs;

			List<SymbolReference> list = prefs?.GetSymbolRefListFromPrefs(word, mediaCacheManager);
			if (list != null)
				return list;

			if (formList == null)
				formList = ActiveLemmaBoss.GetAllInflectedForms(word);

			if (formList == null)
				return null;

			foreach (string form in formList)
			{
				if ((list = prefs.GetSymbolRefListFromPrefs(form, mediaCacheManager)) != null)
					return list;
			}

			return null;
		}

		/// <summary>
		/// Lowercases the whole word, not just the first letter, so "USA" becomes "usa".
		/// </summary>
		private static string Uncapitalize(string word)
		{
			return word.ToLowerInvariant();
		}

		public static bool IsWordCharacter(char c)
		{
			return (Char.IsLetter(c) || Char.IsDigit(c) || c == '\'' || c == '-');
		}

		/// <summary>
		/// Only the first character is tested for letter or digit, and apostrophe and hyphen count
		/// only as the whole string, so "'s" gives false while "'" gives true.
		/// </summary>
		public static bool IsWordCharacter(string c)
		{
			return (!String.IsNullOrWhiteSpace(c) && (Char.IsLetter(c, 0) || Char.IsDigit(c, 0) || c == "'" || c == "-"));
		}

		public static bool IsEndSentenceCharacter(char c)
		{
			return (c == '.' || c == '!' || c == '?');
		}

		public static bool IsEndSentenceCharacter(string c)
		{
			return (c == @"." || c == @"!" || c == @"?");
		}

		public static bool IsMidSentenceCharacter(char c)
		{
			return (c == ',' || c == ';');
		}

		public static bool IsMidSentenceCharacter(string c)
		{
			return (c == "," || c == ";");
		}

		public static bool IsWhiteSpace(string s)
		{
			return (!string.IsNullOrEmpty(s) && Char.IsWhiteSpace(s, 0));
		}

		/// <summary>
		/// A char's string form is never empty, so this gives the same result as Char.IsWhiteSpace.
		/// </summary>
		public static bool IsWhiteSpace(char c)
		{
			return (!string.IsNullOrEmpty(c.ToString()) && Char.IsWhiteSpace(c));
		}

		/// <summary>
		/// Makes a path usable as a file name: colons become underscores except a drive colon at
		/// index 1, and the remaining bad characters are replaced in the file-name part only, so
		/// the directory separators stay. For example C:\notes\a:b*.txt becomes C:\notes\a_b_.txt,
		/// and null or blank input gives an empty string.
		/// </summary>
		public static string CleanupFilename(string filename)
		{
			filename = filename?.Trim();
			if (filename == null || filename.Length == 0)
				return @"";

			// Inputs shorter than three characters have every colon replaced, so "C:" becomes
			// "C_".
			if (filename.Length < 3 || filename[1] != ':')
				filename = filename.Replace(':', '_');
			else
				filename = filename.Substring(0, 2) + filename.Substring(2).Replace(':', '_');

			string name = System.IO.Path.GetFileName(filename);
			string dir = System.IO.Path.GetDirectoryName(filename);
			string newName = name;

			for (int n = 0; n < _badFileChars.Length; n++)
				newName = newName.Replace(_badFileChars[n], '_');

			return System.IO.Path.Combine(dir, newName);
		}

		/// <summary>
		/// Because the set includes slash and backslash, any path with separators returns true;
		/// null or empty input returns false.
		/// </summary>
		public static bool HasIllegalFileChars(string s)
		{
			if (String.IsNullOrEmpty(s))
				return false;

			for (int n = 0; n < _badFileChars.Length; n++)
			{
				if (s.IndexOf(_badFileChars[n]) >= 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Holds languageBossLock for the whole swap: closes the current model, clears the field
		/// and loads a new one from the file path service's symbol provider. TryLoadNewLanguageBoss
		/// returns false instead of throwing, so the field can end up null, and an exception from
		/// Close is logged and rethrown as a generic failure.
		/// </summary>
		public static void ReloadLibraryFiles(string sourceLibraryFolderPath, string targetLibraryFolderPath)
		{
			lock (languageBossLock)
			{
				try
				{
					if (languageBoss != null)
					{
						languageBoss.Close();
					}
					languageBoss = null;

					TryLoadNewLanguageBoss(targetLibraryFolderPath);
				}
				catch (Exception exception)
				{
					Console.WriteLine("LWDataManager - Reload Library Files: " + exception);
					throw new Exception("Failed to load language model, please contact technical support");
				}
			}
		}

		/// <summary>
		/// Moves every file except .download files from the source folder into the target,
		/// overwriting same-named files, and deletes each source after its copy. A failure is
		/// logged and the loop goes on, so one locked file does not stop the rest; a missing source
		/// folder does nothing.
		/// </summary>
		public static void TryDeploySymbolUpdates(string sourceLibraryFolderPath, string targetLibraryFolderPath)
		{
			if (Directory.Exists(sourceLibraryFolderPath))
			{
				string[] files = Directory.GetFiles(sourceLibraryFolderPath);

				foreach (string file in files)
				{
					try
					{
						FileInfo fi = new FileInfo(file);

						if (fi.Extension.Equals(".download", StringComparison.OrdinalIgnoreCase))
							continue;

						File.Copy(fi.FullName, Path.Combine(targetLibraryFolderPath, fi.Name), true);

						File.Delete(fi.FullName);
					}
					catch (Exception exception)
					{
						Console.WriteLine("LWDataManager - Error Deploying Symbol File: " + exception);
					}
				}
			}
		}

		/// <summary>
		/// Builds and initializes a model on the side and assigns it to languageBoss only after it
		/// has loaded and its languages are set, so a failure leaves the field as it was. Any
		/// exception, including a missing Model, is logged and turned into false.
		/// </summary>
		public static bool TryLoadNewLanguageBoss(string targetLibraryFolderPath)
		{
			try
			{
				string libraryFileType = ".library";
				LanguageBoss newLanguageBoss = new LanguageBoss(libraryFileType);

				newLanguageBoss.Initialize(_filePathService.SymbolFileProvider, libraryFileType);

				if (newLanguageBoss.Model == null)
				{
					throw new Exception("Language Model Not Loaded");
				}

				// Saved languages are stored as ISO names, and a missing setting falls back to
				// en-US for each of the three languages.
				newLanguageBoss.CultureBoss.Line1Language = newLanguageBoss.CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line1Language") ?? "en-US", false);
				newLanguageBoss.CultureBoss.Line2Language = newLanguageBoss.CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line2Language") ?? "en-US", false);
				newLanguageBoss.CultureBoss.SearchLanguage = newLanguageBoss.CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("SearchLanguage") ?? "en-US", false);

				newLanguageBoss.UpdateLanguage();

				languageBoss = newLanguageBoss;
				return true;
			}
			catch (Exception exception)
			{
				Console.WriteLine("LWDataManager - Reload Library Files: " + exception);
				return false;
			}
		}
	}
}
