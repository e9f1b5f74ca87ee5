namespace PelteMex.Rubicon.Settings
{
    /// <summary>
    /// Interface for working with Application Settings
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Retrieve an application setting
        /// </summary>
        /// <param name="name">Name of the setting</param>
        /// <param name="value">The value of the setting, or null if it doesn't exist</param>
        /// <returns>True when the value has a binding, false when the value is empty (or null).</returns>
        bool TryGetSetting(string name, out string value);

        /// <summary>
        /// Create or update an application setting
        /// </summary>
        /// <param name="name">Name of the setting to create/update</param>
        /// <param name="value">Value of the setting to create/update</param>
        void SetSetting(string name, string value);
    }
}
