/*
 * Named string settings: TryGetSetting reads, SetSetting writes, and SettingChanged publishes
 * change messages.
 */
namespace PelteMex.LWData;


public interface IUserSettingsProvider
{
    bool TryGetSetting(string name, out string value);
    void SetSetting(string name, string value);
    WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; }
}
