/*
 * Declares the operations of a registry for applications registered with the updater, a product
 * catalogue of products, per-platform channels and versions, the updates in progress, and per-user
 * and global settings. Installations and ongoing updates are addressed by a directory or location
 * string. Products, channels and versions are reached either by string identifiers or by integer
 * ids, so callers use the overload matching the key they hold. Generic insert, delete and update
 * members close the contract.
 */
using System;
using System.Collections.Generic;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.Models;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    public interface ITDUpdaterRegistry
    {
        #region RegisteredInstallation
        /// <summary>
        /// Takes a RegisterApp message from the IPC updater messages; the next overload takes the
        /// directory, executable path, version, base and icon URIs and licence flag as separate
        /// values.
        /// </summary>
        RegisteredInstallation RegisterInstallation(RegisterApp app);
        /// <summary>
        /// isUpdater is optional and defaults to false, as does includeUpdater on
        /// GetRegisteredInstallations.
        /// </summary>
        RegisteredInstallation RegisterInstallation(string installationDirectory, string executablePath,
            ProductVersion installedVersion, string baseUri, string iconUri, bool isLicensed,
            bool isUpdater = false);
        void RemoveInstallation(string installationLocation);
        ProductVersion GetLatestAvailableUpdate(RegisteredInstallation registeredInstallation);
        /// <summary>
        /// Only product id, name, platform, channel and version string are required; published
        /// date, release notes, download URI, checksum and download location default to null when
        /// left out.
        /// </summary>
        ProductVersion AddOrUpdateProductVersion(string productId, string productName, string platform, string channel,
            string version, DateTime? publishedDate = null, string releaseNotes = null, string downloadUri = null,
            string checksum = null, string downloadLocation = null);
        Product AddOrFetchProduct(string productId, string productName);
        /// <summary>
        /// Unlike GetProductChannel, this takes the product name as well as its string id.
        /// </summary>
        ProductChannel AddOrFetchProductChannel(string productId, string productName, string platform, string channel);

        /// <summary>
        /// Informs the registry that the update has been installed and can be removed from the update list
        /// </summary>
        /// <param name="registeredInstallation"></param>
        /// <param name="version">Version that was installed</param>
        void InstallationComplete(RegisteredInstallation registeredInstallation, ProductVersion version);

        /// <summary>
        /// Informs the registry that the update has been rolled back to the previous version (install failed)
        /// </summary>
        /// <param name="registeredInstallation"></param>
        void RollbackComplete(RegisteredInstallation registeredInstallation);

        IEnumerable<RegisteredInstallation> GetRegisteredInstallations(bool includeUpdater = false);

        RegisteredInstallation GetRegisteredInstallation(string installationDirectory);
        #endregion
        
        #region Product
        IEnumerable<Product> Products { get; }
        /// <summary>
        /// Product lookup has two overloads, so the argument type chooses between the integer id
        /// and the string id.
        /// </summary>
        Product GetProduct(int productId);
        Product GetProduct(string productId);
        #endregion
        
        #region ProductChannel

        IEnumerable<ProductChannel> ProductChannels { get; }

        /// <summary>
        /// Channels are keyed by product plus platform and channel names, with the product given as
        /// a string or an integer id.
        /// </summary>
        ProductChannel GetProductChannel(string productId, string platform, string channel);

        ProductChannel GetProductChannel(int productId, string platform, string channel);
        ProductChannel GetProductChannel(int productChannelId);
        IEnumerable<ProductChannel> GetChannelsForProduct(int productId);

        #endregion

        #region ProductVersion
        IEnumerable<ProductVersion> Versions { get; }
        ProductVersion GetProductVersion(int productVersionId);
        /// <summary>
        /// Looks a version up by its channel id and version string instead of its own id.
        /// </summary>
        ProductVersion GetProductVersion(int productChannelId, string version);
        IEnumerable<ProductVersion> GetVersionsForProductChannel(int productChannelId);
        #endregion

        #region ProductUpdate
        IEnumerable<ProductUpdate> GetOngoingUpdates();
        ProductUpdate GetOngoingUpdate(string installationLocation);
        /// <summary>
        /// The update is identified by installationLocation, the same key used by GetOngoingUpdate,
        /// RemoveUpdate and MarkUpdateAsFailed; faulted defaults to false.
        /// </summary>
        void AddUpdate(string installationLocation, string iconUri, string productName, string updateVersion,
            bool faulted = false);

        void RemoveUpdate(string installationLocation);
        bool AnyOngoingUpdates();
        void MarkAllUpdatesAsFailed();
        void MarkUpdateAsFailed(string installationLocation);
        #endregion
        
        #region UserSettings
        IEnumerable<UserSettings> GetAllUserSettings();
        UserSettings GetUserSetting(string userIdentifier, SettingNames name);
        void AddUserSetting(string userIdentifier, SettingNames name, string value);
        void UpdateUserSetting(string userIdentifier, SettingNames name, string value);
        /// <summary>
        /// User settings are keyed by user identifier together with a SettingNames value and carry
        /// string values.
        /// </summary>
        void AddOrUpdateUserSetting(string userIdentifier, SettingNames name, string value);
        void RemoveUserSetting(string userIdentifier, SettingNames name);
        #endregion

        #region GlobalSettings
        IEnumerable<GlobalSettings> GetAllGlobalSettings();
        IEnumerable<GlobalSettings> AddOrFetchAllGlobalSettings();
        GlobalSettings GetGlobalSettingByName(SettingNames name);
        /// <summary>
        /// Global settings are keyed by SettingNames alone and carry bool values.
        /// </summary>
        void AddGlobalSetting(SettingNames name, bool value);
        void UpdateGlobalSettings(SettingNames name, bool value);
        #endregion

        /// <summary>
        /// Constrained to reference types, so value types cannot be passed as the item.
        /// </summary>
        void Insert<T>(T item) where T : class;
        void Delete<T>(T item) where T : class;
        void Update<T>(T item) where T : class;
    }
}
