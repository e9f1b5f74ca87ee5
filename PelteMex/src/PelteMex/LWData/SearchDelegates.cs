namespace PelteMex.LWData
{
	/// <summary>
	/// True when text matches the entry's search term.
	/// </summary>
	public delegate bool IsSearchMatchDelegate(string text, SearchEntry searchEntry);

	/// <summary>
	/// How well text matches a search term; higher is better.
	/// </summary>
	public delegate float ScoreTextDelegate(string text, string literalText, string searchTerm, string literalSearchTerm);
}
