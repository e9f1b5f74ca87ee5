using System;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Makes the platform's gaze interaction helpers. The platform registers one helper; Create
	/// returns a new helper of the same type on every call, or null while none is registered.
	/// </summary>
	public static class GazeInteractionHelperFactory
	{
		private static Type _helperType;

		public static void RegisterHelper(IGazeInteractionHelper helper)
		{
			_helperType = helper?.GetType();
		}

		public static IGazeInteractionHelper Create()
		{
			return _helperType == null ? null : (IGazeInteractionHelper)Activator.CreateInstance(_helperType, true);
		}
	}
}
