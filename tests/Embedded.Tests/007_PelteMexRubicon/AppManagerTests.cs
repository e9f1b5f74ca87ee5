using System.Collections.Generic;
using PelteMex.LWData;
using PelteMex.Rubicon.Settings;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconAppManager
{
	public class AppManagerTests
	{
		// The host's settings store, as the front end hands it in.
		internal class MemorySettingsService : ISettingsService
		{
			public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

			public bool TryGetSetting(string name, out string value) => Values.TryGetValue(name, out value);

			public void SetSetting(string name, string value) => Values[name] = value;
		}

		private class Tracker : IWeakMessageHandler<UserSettingsChangedMessage>
		{
			public readonly List<ChangedUserSettings> Changes = new List<ChangedUserSettings>();

			public void Handle(UserSettingsChangedMessage message) => Changes.Add(message.Changes);
		}

		[Fact]
		public void ASettingWrittenThroughTheEngineReachesTheSettingsTrackersAndTheStore()
		{
			var service = new MemorySettingsService();
			var settings = new UserSettings(new UserSettingsProvider(service));
			var tracker = new Tracker();
			settings.AddSettingsChangeTracker(tracker);

			settings.SetInteger("ScanningSpeedMSec", 1500);

			Assert.Equal("1500", service.Values["ScanningSpeedMSec"]);
			var change = Assert.Single(tracker.Changes);
			Assert.True(change.TryGetInteger("ScanningSpeedMSec", 0, out int speed));
			Assert.Equal(1500, speed);
			Assert.Equal(1500, settings.GetInteger("ScanningSpeedMSec", 0));
		}
	}
}
