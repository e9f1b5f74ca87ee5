/*
 * SQLite table model for per-user named settings, plus a FluentValidation validator that rejects a
 * second setting with the same name for the same user. The validator reads the registry from
 * RootContextData under "DataStore" and the action type under "ActionType", so callers must supply
 * both.
 */
using System;
using System.Linq;
using FluentValidation;
using SQLite;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    /// <summary>
    /// Defines both the model and the validations rules.
    /// </summary>
    public class UserSettings : DataModelItem
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Together with SettingName this forms a unique index, so the database also refuses a
        /// duplicate pair.
        /// </summary>
        [NotNull, Indexed("UserSettingID", 1, Unique = true)]
        public string UserIdentifier { get; set; }

        [NotNull, Indexed("UserSettingID", 2, Unique = true)]
        public string SettingName { get; set; }

        [NotNull]
        public string SettingValue { get; set; }
        

        public class UserSettingsValidator : AbstractValidator<UserSettings>
        {
            public UserSettingsValidator()
            {
                RuleFor(s => s.UserIdentifier).NotNull();
                RuleFor(s => s.SettingName).NotNull();
                RuleFor(s => s.SettingValue).NotEmpty();
                RuleFor(s => s.SettingName).Must((userSettings, settingName, context) =>
                {
                    var registry = ((ITDUpdaterRegistry)context.RootContextData["DataStore"]);
                    // Matches on both user and name, so the same name is allowed for a different
                    // user.
                    var existingSettingForUser = registry.GetAllUserSettings()
                                                         .Any(us => us.UserIdentifier.Equals(userSettings.UserIdentifier) && us.SettingName == userSettings.SettingName);
                    return !existingSettingForUser;
                }).When((s, context) =>
                {
                    var registry = ((ITDUpdaterRegistry)context.RootContextData["DataStore"]);
                    var existingSetting = registry.GetAllUserSettings()
                                                  .FirstOrDefault(us => us.Id == s.Id);

                    // Inserts always run the duplicate check. Updates run it only when the name
                    // changes, so saving a row under its own name does not fail.
                    if (context.RootContextData["ActionType"].Equals("Insert"))
                    {
                        return true;
                    }

                    string settingName = s.SettingName;
                    return settingName != null && !settingName.Equals(existingSetting?.SettingName);
                }).WithMessage(setting => $"A GlobalSetting with the Name '{setting.SettingName}' is already present in the data store.");
            }
        }
    }
}
