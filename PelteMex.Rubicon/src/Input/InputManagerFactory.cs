/*
 * Instance and Factory both return the one shared InputManager; nothing new is created.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
	[RubiconObjectProxyable]
	public class InputManagerFactory
	{
		public InputManager Factory() 
		{
			return Instance();
		}

		public static InputManager Instance()
		{
			return InputManager.Instance;
		}
	}
}
