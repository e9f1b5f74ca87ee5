namespace PelteMex.LWData
{
	/// <summary>
	/// What a search result stands for.
	/// </summary>
	public enum SearchResultType
	{
		Unknown,
		Symbol,
		Page,
		Vocabulary,
		MyPhrase,
		Audio,
		Video,
		Text,
		Ebook,
		Action,
		Macro,
		Project,
		Folder,
		Tag,
		Browser
	}

	/// <summary>
	/// What kind of object a tag reference points at.
	/// </summary>
	public enum TagRefType
	{
		BadTag,
		FileTag,
		SymbolTag,
		PageTag,
		VocabularyTag,
		MyPhrasesTag,
		AudioTag,
		VideoTag,
		TextTag,
		EbookTag,
		ActionTag,
		MacroTag,
		ProjectTag
	}

	/// <summary>
	/// Where a tag came from; only user generated tags can be changed.
	/// </summary>
	public enum TagSourceEnum
	{
		UserGenerated,
		Core
	}

	/// <summary>
	/// Which symbols a symbol search leaves out: none, the explicit ones, or the explicit and the
	/// mature ones.
	/// </summary>
	public enum MaturityFilterEnum
	{
		Off,
		HideExplicit,
		HideWords
	}

	/// <summary>
	/// Which words of a text get symbols.
	/// </summary>
	public enum SymbolateWordType
	{
		All,
		Nouns,
		Verbs,
		Adjectives,
		ContentWords,
		NonCommonWords,
		WordsOnList,
		WordsNotOnList
	}

	/// <summary>
	/// What a search entry asks for: the top level, one provider, a folder, a tag, a typed search
	/// or a caller's own object.
	/// </summary>
	public enum SearchEntryType
	{
		TopLevel,
		Browser,
		Folder,
		Tag,
		Search,
		Custom
	}

	/// <summary>
	/// How a search result was found.
	/// </summary>
	public enum ResultOriginEnum
	{
		NameMatch,
		ContentMatch,
		CurrentTagMatch,
		SpeculativeTagMatch
	}
}
