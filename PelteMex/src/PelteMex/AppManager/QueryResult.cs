namespace PelteMex.AppManager
{
	/// <summary>
	/// The answer to a yes/no/cancel question put to the user.
	/// </summary>
	public enum QueryResult
	{
		Yes,
		No,
		Cancel,
	}
}
