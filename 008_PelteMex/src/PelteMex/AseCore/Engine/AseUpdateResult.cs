namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// Error is zero, so an unset result counts as failure.
	/// </summary>
	public enum AseUpdateResult
	{
		Error,
		Ok,
		Done,
		Continue
	}
}
