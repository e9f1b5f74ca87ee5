using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// The engine registers this class for UI test automation; the first commit names no action
	/// of it, so it adds none.
	/// </summary>
	[ActionAttr(null, null, ActionCategory.System)]
	public static class TestCompleteFuncs
	{
	}
}
