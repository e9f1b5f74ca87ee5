using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Input;
using Xunit;
#if EYE_TRACKING_SETTINGS
using Embedded.Tests.PelteMexRubiconAppManager;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Settings;
#endif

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

#if EYE_TRACKING_SETTINGS
		// Runs once Input/EyeTrackingSettings.cs is in the build (it waits for the drawing
		// commands' PendingSelectionStyle); then drop this #if.
		[Fact]
		public void EyeTrackingSettingsAreSavedToTheHostsStoreAndReadBack()
		{
			var service = new AppManagerTests.MemorySettingsService();
			var settings = EyeTrackingSettings.Factory(new UserSettings(new UserSettingsProvider(service)));
			int changes = 0;
			settings.SettingsChanged += s => changes++;

			settings.SetActivationMethod(EyeTrackingActivationMethod.Switch);
			settings.SetDwellTime(1500);
			settings.SetFeedbackType(EyeTrackingFeedbackType.ShrinkingDot);
			settings.SetFeedbackDotSize(EyeTrackingFeedbackDotSize.Large);

			Assert.Equal("Switch", service.Values["EyeGazeActivationMethod"]);
			Assert.Equal("1500", service.Values["EyeGazeDwellTime"]);
			Assert.Equal(1500, settings.GetDwellTime());
			Assert.Equal(PendingSelectionStyle.LargeDot, settings.GetFeedbackStyle());
			Assert.Equal(4, changes);
			Assert.Equal("Scanner", EyeTrackingProfile.Factory("Scanner").Name);
		}
#endif
	}
}
