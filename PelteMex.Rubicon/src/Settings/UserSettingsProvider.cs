/*
 * Reads and writes user settings through a settings service and announces each write. SetSetting
 * stores the value and then publishes a change message holding only that one name and value.
 * Subscribers such as SettingsChangeTracker see single-key changes from this provider.
 */
using System.Collections.Generic;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Settings
{
	public class UserSettingsProvider : IUserSettingsProvider
    {
		/// <summary>
		/// Created with the provider and never replaced, so subscribers attach to this same source
		/// for the provider's whole lifetime.
		/// </summary>
		public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; } = new WeakMessageSource<UserSettingsChangedMessage>();

		private readonly ISettingsService _settingsService;

		public UserSettingsProvider(ISettingsService settingsService)
        {
			_settingsService = settingsService;
        }

		/// <summary>
		/// Passes the lookup straight to the settings service.
		/// </summary>
		public bool TryGetSetting(string name, out string value)
        {
			return _settingsService.TryGetSetting(name, out value);
        }

		/// <summary>
		/// The value is written before the message is published, so a subscriber that reads the
		/// service, or reloads a cache built from it, already sees the new value. If the write
		/// throws, nothing is published.
		/// </summary>
		public void SetSetting(string name, string value)
        {
			_settingsService.SetSetting(name, value);
			SettingChanged.Publish(new UserSettingsChangedMessage(new Dictionary<string, string> { { name, value } }));
        }
	}
}
