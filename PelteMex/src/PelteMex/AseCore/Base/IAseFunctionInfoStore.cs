/*
 * Looks up a function's info by name and parameter count, or enumerates them through a callback.
 */
namespace PelteMex.AseCore.Base
{
	public interface IAseFunctionInfoStore
	{
		AseFunctionInfo FindFunction(string funcName, int numParams);
		void EnumFunctions(AseFunctionEnumDelegate callback);
	}
}
