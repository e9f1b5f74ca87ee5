/*
 * Stores a named boolean setting as a SQLite row with a unique name. Its validator reads
 * "DataStore" and "ActionType" from the root context data, so both must be supplied when
 * validating.
 */
using Newtonsoft.Json;
using SQLite;
using FluentValidation;
using System;
using System.Linq;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    public class GlobalSettings : DataModelItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Unique]
        public string Name { get; set; }

        [NotNull]
        public bool Value { get; set; }

        public class GlobalSettingsValidator : AbstractValidator<GlobalSettings>
        {
            public GlobalSettingsValidator()
            {
                RuleFor(g => g.Value).NotNull();

                // Uniqueness is checked only on insert, or on update when the stored row with this
                // Id has a different name. Example: renaming setting 3 from "A" to "B" fails if
                // any setting is named "B". An update whose Id is not in the store skips the
                // check.
                RuleFor(g => g.Name)
                    .Must((GlobalSettings globalSettings, string name, ValidationContext<GlobalSettings> context) =>
                    {
                        return !((ITDUpdaterRegistry)context.RootContextData["DataStore"]).GetAllGlobalSettings().Any(gs => gs.Name == name);
                    })
                    .When((g, context) => {
                        var existingGlobalSetting = ((ITDUpdaterRegistry)context.RootContextData["DataStore"]).GetAllGlobalSettings().FirstOrDefault(s => s.Id == g.Id);
                        return (context.RootContextData["ActionType"].Equals("Insert") || (existingGlobalSetting != null && existingGlobalSetting.Name != g.Name));
                    })                    
                    .WithMessage(setting => $"A GlobalSetting with the Name '{setting.Name}' is already present in the data store.");
            }
        }
    }
}
