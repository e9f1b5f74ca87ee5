using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	// **** MathFuncs ****
	// The engine adds this class to its function table; no script action of it is named anywhere in the program.
	[ActionAttr(null, null, ActionCategory.System)]
	public static class MathFuncs
	{
	}
}
