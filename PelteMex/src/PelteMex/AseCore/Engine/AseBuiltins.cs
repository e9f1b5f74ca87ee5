namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// Names the shared resources (PelteMex.AseCore.Engine.AseBuiltins.resources) that the
	/// function table reads action descriptions from when a type has none of its own; with no
	/// such resources the actions have no description text.
	/// </summary>
	public static class AseBuiltins
	{
	}
}
