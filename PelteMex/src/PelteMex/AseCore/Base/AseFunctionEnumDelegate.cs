/*
 * Callback that receives one AseFunctionInfo during function enumeration.
 */
namespace PelteMex.AseCore.Base
{
	public delegate void AseFunctionEnumDelegate(AseFunctionInfo info);
}
