/*
 * Records one installation as a SQLite row, unique by folder, holding its executable, last run
 * time and the ids of its installed and rollback versions. The navigation properties chain those
 * ids through the model: installed version, then its channel, then its product, each giving null
 * once a link or the model is missing.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    /// <summary>
    /// One installed application (or the updater itself) that the service keeps up to date, keyed by its folder.
    /// </summary>
    public class RegisteredInstallation : DataModelItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Unique]
        public string InstallationLocation { get; set; }

        public string ExecutablePath { get; set; }

        public int InstalledVersionId { get; set; }

        /// <summary>
        /// A null id means there is no version to roll back to.
        /// </summary>
        public int? RollbackVersionId { get; set; }

        public DateTime LastRun { get; set; }

        public string BaseURI { get; set; }

        public string IconUri { get; set; }

        public bool IsLicensedApplication { get; set; }

        public bool? IsUpdaterRegistration { get; set; }

        [JsonIgnore]
        public ProductVersion InstalledVersion => _dbModel?.GetProductVersion(InstalledVersionId);

        [JsonIgnore]
        public ProductVersion RollbackVersion => RollbackVersionId.HasValue ? _dbModel?.GetProductVersion(RollbackVersionId.Value) : null;

        [JsonIgnore]
        public ProductChannel ProductChannel => InstalledVersion?.ProductChannel;

        [JsonIgnore]
        public Product Product => ProductChannel?.Product;
    }
}
