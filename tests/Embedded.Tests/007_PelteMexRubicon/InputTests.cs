using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Input;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconInput
{
	public class InputTests
	{
		[Fact]
		public void EachKeyStateFromTheFrontEndReplacesTheHeldModifiers()
		{
			var tracker = new KeyboardStateTracker();

			tracker.Update(new KeyboardEvent { Key = "Shift", Code = "ShiftLeft", ShiftKey = true, CtrlKey = true });
			Assert.Equal(Keys.Shift | Keys.Control, tracker.ModifierKeys);

			// A pointer event carries the key state too, and the shift key was let go meanwhile.
			tracker.Update(new MouseEvent { X = 5, Y = 5, CtrlKey = true });
			Assert.Equal(Keys.Control, tracker.ModifierKeys);
		}
	}
}
