using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// The engine registers this class for actions that talk to other applications; the first
	/// commit names no action of it, so it adds none.
	/// </summary>
	[ActionAttr(null, null, ActionCategory.System)]
	public static class ApplicationIntegrationFuncs
	{
	}
}
