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
		Continue,
		// A parameter step that called a function, or one that only evaluated a value: both
		// mean the context goes on at its next update, as Ok does.
		Executed = Ok,
		Evaluated = Ok,
		Finished = Done,
		// Never reported by a context; a host that repeats Update while it sees this stops after one.
		Sleeping
	}
}
