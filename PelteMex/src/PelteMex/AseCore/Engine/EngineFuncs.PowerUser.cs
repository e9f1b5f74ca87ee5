/*
 * Answers the engine's power-user query from LWDataManager.IsPowerUser.
 */
using PelteMex.LWData;

namespace PelteMex.AseCore.Engine
{
	public partial class EngineFuncs
	{
		static partial void GetIsPowerUser(ref bool isPowerUser)
		{
			isPowerUser = LWDataManager.IsPowerUser;
		}
	}
}
