/*
 * Named eye-tracking profile that can only be created through Factory, and whose name is fixed
 * once it is built.
 */
using PelteMex;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
	[RubiconObjectProxyable]
	public class EyeTrackingProfile 
	{
		public static EyeTrackingProfile Factory(string profileName)
		{
			EyeTrackingProfile result = new EyeTrackingProfile();
			result.Name = profileName;

			return result;
		}

		private EyeTrackingProfile()
		{
		}

		public string Name { get; private set; }
	}
}
