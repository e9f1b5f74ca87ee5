/*
 * Keeps a JSON flat-file registry of installed applications, products, their platform/channel
 * pairs, versions, in-progress updates, and per-user and global settings. Every read opens a fresh
 * DataStore on the file under one static lock, turns the query into a list or single item before
 * the store is disposed, and tags results with SetOwnership(this). Every write goes through
 * Insert, Update or Delete. These set ownership, run the DataModelItem foreign-key checks and any
 * nested FluentValidation validator, and then write. The composite methods create parents before
 * children (product, then channel, then version, then installation), so the foreign-key checks on
 * each insert find the rows they refer to.
 */
using FluentValidation.Results;
using JsonFlatFileDataStore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Briredex.Updater.Common.Extensions;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.Platform;
using Briredex.Updater.Common.Exceptions;
using FluentValidation;
using System.IO;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    public class TDUpdaterJsonRegistry : ITDUpdaterRegistry
    {
        /// <summary>
        /// Static, so every instance in the process shares this lock and no two store opens
        /// overlap. Insert, Update and Delete pass this registry to validators while holding it;
        /// Monitor locks are re-entrant, so the same thread can take the lock again.
        /// </summary>
        private static object _mutex = new object();
        private readonly ILogger _logger;
        private readonly string _dataStorePath;

        /// <summary>
        /// Opening and disposing a DataStore here creates or loads the file, so later store opens
        /// work on an existing file. Any failure is logged and rethrown, so no instance exists
        /// without a usable file.
        /// </summary>
        public TDUpdaterJsonRegistry(string dataStorePath, ILogger logger = null)
        {
            _logger = logger;
            _dataStorePath = dataStorePath;
            // Create DataStore object if it doesnt already exist
            try
            {
                lock (_mutex)
                {
                    using(new DataStore(dataStorePath))
                    {
                        // Runs while the store is still open, just after the file has been created
                        // or loaded.
                        PlatformUtilities.SetSharedFilePermissions(new FileInfo(dataStorePath));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Error loading registry file {ex}");
                throw;
            }
        }

        /// <summary>
        /// Only a real version change shifts the old installed id into RollbackVersionId. For
        /// example, installed 4 with version 7 gives rollback 4 and installed 7. Repeating the call
        /// with 7 then does nothing, so the rollback stays 4 and is not overwritten with 7.
        /// </summary>
        public void InstallationComplete(RegisteredInstallation registeredInstallation, ProductVersion version)
        {

            if (registeredInstallation.InstalledVersionId != version.Id)
            {
                registeredInstallation.RollbackVersionId = registeredInstallation.InstalledVersionId;
                registeredInstallation.InstalledVersionId = version.Id;
                Update<RegisteredInstallation>(registeredInstallation);
            }
        }

        /// <summary>
        /// Makes sure the product, channel and version rows exist first, then records the
        /// installation against that version.
        /// </summary>
        public RegisteredInstallation RegisterInstallation(RegisterApp app)
        {
            var version = AddOrUpdateProductVersion(app.ProductId, app.ProductName, app.PlatformId, app.ChannelId, app.Version);
            return RegisterInstallation(app.InstallationLocation, app.ExecutablePath, version, app.BaseServiceUri, app.IconUri, app.IsLicensed);
        }

        /// <summary>
        /// Looks up by exact installation directory and overwrites every field on both the new and
        /// the existing path. Because isUpdater defaults to false, re-registering without it clears
        /// an earlier updater flag.
        /// </summary>
        public RegisteredInstallation RegisterInstallation(string installationDirectory, string executablePath, ProductVersion installedVersion, string baseUri, string iconUri, bool isLicensed, bool isUpdater = false)
        {
            var ri = GetRegisteredInstallation(installationDirectory);
            var isNew = false;
            if (ri is null)
            {
                ri = new RegisteredInstallation() { InstallationLocation = installationDirectory };
                isNew = true;
            }

            ri.ExecutablePath = executablePath;
            // A null version is stored as -1, not as a missing value.
            ri.InstalledVersionId = installedVersion?.Id ?? -1;
            // Local time, refreshed on every registration.
            ri.LastRun = DateTime.Now;
            ri.BaseURI = baseUri;
            ri.IconUri = iconUri;
            ri.IsLicensedApplication = isLicensed;
            ri.IsUpdaterRegistration = isUpdater;

            if (isNew)
            {
                Insert<RegisteredInstallation>(ri);
            }
            else
            {
                Update<RegisteredInstallation>(ri);
            }
            return ri;
        }

        /// <summary>
        /// Clears only the rollback pointer and leaves InstalledVersionId as it is.
        /// </summary>
        public void RollbackComplete(RegisteredInstallation registeredInstallation)
        {
            registeredInstallation.RollbackVersionId = null;
            Update<RegisteredInstallation>(registeredInstallation);
        }

        public IEnumerable<RegisteredInstallation> GetRegisteredInstallations(bool includeUpdater = false)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {

                    // && binds tighter than ||, so this reads (flag true and includeUpdater) or
                    // flag not true. Ordinary installations are always returned, and updater rows
                    // only when includeUpdater is set. ToList runs before the store is disposed.
                    return store.GetCollection<RegisteredInstallation>().AsQueryable()
                        .Where(ri => ri.IsUpdaterRegistration == true && includeUpdater || ri.IsUpdaterRegistration != true)
                        .SetOwnership(this)
                        .ToList();
                }
            }
        }
        /// <summary>
        /// Matches the directory string exactly. It returns null when nothing matches, and
        /// SingleOrDefault throws if two rows share the location.
        /// </summary>
        public RegisteredInstallation? GetRegisteredInstallation(string installationDirectory)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<RegisteredInstallation>().AsQueryable()
                        .Where(ri => ri.InstallationLocation == installationDirectory)
                        .Select(ri => ri)
                        .SetOwnership(this)
                        .SingleOrDefault();
                }
            }
        }
        /// <summary>
        /// Does nothing for an unknown directory. Delete still refuses rows that other items refer
        /// to.
        /// </summary>
        public void RemoveInstallation(string installationDirectory)
        {
            var ri = GetRegisteredInstallation(installationDirectory);
            if (ri is not null)
            {
                Delete<RegisteredInstallation>(ri);
            }
        }

        /// <summary>
        /// productName is used only when creating the product; an existing product keeps its stored
        /// name.
        /// </summary>
        public Product AddOrFetchProduct(string productId, string productName)
        {
            var product = GetProduct(productId);
            if (product is null)
            {
                product = new Product() { ProductId = productId, ProductName = productName };
                Insert<Product>(product);
            }
            return product;
        }

        /// <summary>
        /// Each read returns a new snapshot list, so later writes do not change a list already
        /// returned.
        /// </summary>
        public IEnumerable<Product> Products
        {
            get
            {
                lock (_mutex)
                {
                    using (var store = new DataStore(_dataStorePath))
                    {
                        return store.GetCollection<Product>().AsQueryable()
                            .SetOwnership(this)
                            .ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up by the store's numeric Id. The string overload below looks up by the ProductId
        /// field.
        /// </summary>
        public Product? GetProduct(int productId)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<Product>().AsQueryable()
                        .SetOwnership(this)
                        .FirstOrDefault(p => p.Id == productId);
                }
            }
        }
        public Product? GetProduct(string productId)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<Product>().AsQueryable()
                        .SetOwnership(this)
                        .FirstOrDefault(p => p.ProductId == productId);
                }
            }
        }
        /// <summary>
        /// Resolves or creates the product first, so the channel's ProductId always refers to a
        /// stored product by the time Insert checks foreign keys.
        /// </summary>
        public ProductChannel AddOrFetchProductChannel(string productId, string productName, string platform, string channel)
        {
            var product = AddOrFetchProduct(productId, productName);
            var productChannel = GetProductChannel(product.Id, platform, channel);
            if (productChannel is null)
            {
                productChannel = new ProductChannel() { ProductId = product.Id, Channel = channel, Platform = platform };
                Insert<ProductChannel>(productChannel);
            }
            return productChannel;
        }

        public IEnumerable<ProductChannel> ProductChannels
        {
            get
            {
                lock (_mutex)
                {
                    using (var store = new DataStore(_dataStorePath))
                    {
                        return store.GetCollection<ProductChannel>().AsQueryable()
                            .SetOwnership(this)
                            .ToList();
                    }
                }
            }

        }
        /// <summary>
        /// Unlike AddOrFetchProductChannel, this returns null for an unknown product and creates
        /// nothing.
        /// </summary>
        public ProductChannel? GetProductChannel(string productId, string platform, string channel)
        {
            var product = GetProduct(productId);
            return product is null ? null : GetProductChannel(product.Id, platform, channel);
        }
        public ProductChannel? GetProductChannel(int productId, string platform, string channel)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    // string.Equals(string) is ordinal and case-sensitive here, so "Win" and "win"
                    // are different channels. Version lookups, by contrast, ignore case.
                    return store.GetCollection<ProductChannel>().AsQueryable()
                        .SetOwnership(this)
                        .FirstOrDefault(p => p.ProductId == productId && p.Platform.Equals(platform) && p.Channel.Equals(channel));
                }
            }
        }

        public ProductChannel? GetProductChannel(int productChannelId)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductChannel>().AsQueryable()
                        .SetOwnership(this)
                        .FirstOrDefault(p => p.Id == productChannelId);
                }
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when the product has no channels.
        /// </summary>
        public IEnumerable<ProductChannel> GetChannelsForProduct(int productId)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductChannel>().AsQueryable()
                        .Where(p => p.ProductId == productId)
                        .SetOwnership(this)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Uses the installation's ProductChannel and InstalledVersion properties. A candidate must
        /// be published (date not tick 0), have a download file that exists on local disk, differ
        /// from the installed id, and be published after the installed version. Sorting by date
        /// ascending and taking the last item gives the newest. For example, with installed A at
        /// T1, B at T2 with its file present and C at T3 with its file missing, B is returned. It
        /// returns null when nothing qualifies.
        /// </summary>
        public ProductVersion GetLatestAvailableUpdate(RegisteredInstallation registeredInstallation)
        {
            return (from v in GetVersionsForProductChannel(registeredInstallation.ProductChannel.Id)
                    where v.PublishedDate != new DateTime(0)
                        && !(v.DownloadLocation is null)
                        && File.Exists(v.DownloadLocation)
                        && v.Id != registeredInstallation.InstalledVersionId
                        && v.PublishedDate > registeredInstallation.InstalledVersion.PublishedDate
                    orderby v.PublishedDate
                    select v).LastOrDefault();
        }

        /// <summary>
        /// Builds the chain product, channel, version, and then inserts or updates the version.
        /// Null optional arguments leave existing values as they are, so this method cannot clear a
        /// stored field back to null.
        /// </summary>
        public ProductVersion AddOrUpdateProductVersion(string productId, string productName, string platform, string channel, string version, DateTime? publishedDate = null, string? releaseNotes = null, string? downloadUri = null, string? checksum = null, string? downloadLocation = null)
        {
            var productChannel = AddOrFetchProductChannel(productId, productName, platform, channel);
            // The match ignores case, so "1.0-Beta" finds a stored "1.0-beta", and the stored
            // spelling is kept.
            var productVersion = GetProductVersion(productChannel.Id, version);
            var isNew = false;
            if (productVersion is null)
            {
                productVersion = new ProductVersion() { ProductChannelId = productChannel.Id, Version = version };
                isNew = true;
            }

            if (checksum != null)
            {
                productVersion.Checksum = checksum;
            }

            if (publishedDate.HasValue)
            {
                productVersion.PublishedDate = publishedDate.Value;
            }

            if (releaseNotes != null)
            {
                productVersion.ReleaseNotes = releaseNotes;
            }

            if (downloadUri != null)
            {
                productVersion.DownloadUri = downloadUri;
            }

            if (downloadLocation != null)
            {
                productVersion.DownloadLocation = downloadLocation;
            }

            if (isNew)
            {
                // T is inferred as ProductVersion, which also picks the nested validator that
                // Insert looks for.
                Insert(productVersion);
            }
            else
            {
                Update(productVersion);
            }

            return productVersion;
        }
        public IEnumerable<ProductVersion> Versions
        {
            get
            {
                lock (_mutex)
                {
                    using (var store = new DataStore(_dataStorePath))
                    {
                        return store.GetCollection<ProductVersion>().AsQueryable()
                            .SetOwnership(this)
                            .ToList();
                    }
                }
            }
        }
        public ProductVersion? GetProductVersion(int productVersionId)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductVersion>().AsQueryable()
                        .Where(pv => pv.Id == productVersionId)
                        .SetOwnership(this)
                        .FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// Comparison is OrdinalIgnoreCase on the version string within one channel.
        /// </summary>
        public ProductVersion? GetProductVersion(int productChannelId, string version)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductVersion>().AsQueryable()
                        .Where(pv => pv.ProductChannelId == productChannelId && version.Equals(pv.Version, StringComparison.OrdinalIgnoreCase))
                        .SetOwnership(this)
                        .FirstOrDefault();
                }
            }
        }
        public IEnumerable<ProductVersion> GetVersionsForProductChannel(int productChannelId)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductVersion>().AsQueryable()
                        .Where(pv => pv.ProductChannelId == productChannelId)
                        .SetOwnership(this)
                        .ToList();
                }
            }
        }
        /// <summary>
        /// Every ProductUpdate row counts as ongoing, including faulted ones, until RemoveUpdate
        /// deletes it.
        /// </summary>
        public IEnumerable<ProductUpdate> GetOngoingUpdates()
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductUpdate>().AsQueryable()
                        .SetOwnership(this)
                        .ToList();
                }
            }
        }
        /// <summary>
        /// Ordinal, case-sensitive location match. Returns null when there is no entry, despite the
        /// non-nullable return type.
        /// </summary>
        public ProductUpdate GetOngoingUpdate(string installationLocation)
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductUpdate>().AsQueryable()
                        .Where(u => u.InstallationLocation.Equals(installationLocation))
                        .SetOwnership(this)
                        .FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Does nothing if any entry already exists for the location, even a faulted one.
        /// Restarting after a failure therefore needs RemoveUpdate first, or the entry stays
        /// faulted.
        /// </summary>
        public void AddUpdate(string installationLocation, string iconUri, string productName, string updateVersion, bool faulted = false)
        {
            if (GetOngoingUpdate(installationLocation) is null)
            {
                Insert<ProductUpdate>(new ProductUpdate()
                {
                    InstallationLocation = installationLocation,
                    IconUri = iconUri,
                    ProductName = productName,
                    UpdateVersion = updateVersion,
                    IsFaulted = faulted
                });
            }
        }
        public void RemoveUpdate(string installationLocation)
        {
            var u = GetOngoingUpdate(installationLocation);
            if (u is not null)
            {
                Delete<ProductUpdate>(u);
            }
        }
        /// <summary>
        /// Does nothing for an unknown location. The entry stays in the store, so it is still
        /// reported as ongoing.
        /// </summary>
        public void MarkUpdateAsFailed(string installationLocation)
        {
            var u = GetOngoingUpdate(installationLocation);
            if (u is not null)
            {
                u.IsFaulted = true;
                Update<ProductUpdate>(u);
            }
        }
        /// <summary>
        /// Faulted entries also make this true.
        /// </summary>
        public bool AnyOngoingUpdates()
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<ProductUpdate>().AsQueryable()
                        .SetOwnership(this)
                        .Any();
                }
            }
        }
        /// <summary>
        /// Works on a snapshot list, and each Update takes the lock on its own, so each entry is
        /// written separately.
        /// </summary>
        public void MarkAllUpdatesAsFailed()
        {
            foreach (var u in GetOngoingUpdates())
            {
                u.IsFaulted = true;
                Update<ProductUpdate>(u);
            }
        }
        public IEnumerable<UserSettings> GetAllUserSettings()
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<UserSettings>().AsQueryable()
                        .SetOwnership(this)
                        .ToList();
                }
            }
        }
        /// <summary>
        /// Settings are keyed by the enum member's name string, so renaming a SettingNames member
        /// leaves rows stored under the old name unreachable.
        /// </summary>
        public UserSettings? GetUserSetting(string userIdentifier, SettingNames name)
        {
            lock (_mutex)
            {
                var settingName = name.ToString();
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<UserSettings>().AsQueryable()
                        .Where(u => u.UserIdentifier.Equals(userIdentifier) && u.SettingName.Equals(settingName))
                        .SetOwnership(this)
                        .FirstOrDefault();
                }
            }
        }

        public void AddUserSetting(string userIdentifier, SettingNames name, string value)
        {
            // Silently skips existing settings and blank user ids or values. A blank value is
            // therefore never inserted, although UpdateUserSetting will store one on an existing
            // row.
            if (GetUserSetting(userIdentifier, name) is null && !string.IsNullOrWhiteSpace(userIdentifier) && !string.IsNullOrWhiteSpace(name.ToString()) && !string.IsNullOrWhiteSpace(value))
            {
                Insert<UserSettings>(new UserSettings() { UserIdentifier = userIdentifier, SettingName = name.ToString(), SettingValue = value });
            }
        }
        public void UpdateUserSetting(string userIdentifier, SettingNames name, string value)
        {
            var u = GetUserSetting(userIdentifier, name);
            if (u is not null)
            {
                u.SettingValue = value;
                Update<UserSettings>(u);
            }
        }
        /// <summary>
        /// With a blank value and no existing row this ends in AddUserSetting, which skips it, so
        /// nothing is stored.
        /// </summary>
        public void AddOrUpdateUserSetting(string userIdentifier, SettingNames name, string value)
        {
            if (GetUserSetting(userIdentifier, name) is null)
            {
                AddUserSetting(userIdentifier, name, value);
            }
            else
            {
                UpdateUserSetting(userIdentifier, name, value);
            }
        }
        /// <summary>
        /// Does nothing if the setting is absent.
        /// </summary>
        public void RemoveUserSetting(string userIdentifier, SettingNames name)
        {
            var u = GetUserSetting(userIdentifier, name);
            if (u is not null)
            {
                Delete<UserSettings>(u);
            }
        }
        public IEnumerable<GlobalSettings> GetAllGlobalSettings()
        {
            lock (_mutex)
            {
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<GlobalSettings>().AsQueryable()
                        .SetOwnership(this)
                        .ToList();
                }
            }
        }
        /// <summary>
        /// Defaults are seeded only when the collection is completely empty. If any global setting
        /// exists, missing defaults such as Auto_Download are not added.
        /// </summary>
        public IEnumerable<GlobalSettings> AddOrFetchAllGlobalSettings()
        {
            var all = GetAllGlobalSettings();
            if (all.Any())
            {
                return all;
            }

            // Both defaults start as true, and the list is read again so the caller gets the
            // stored rows.
            AddGlobalSetting(SettingNames.Auto_Check, true);
            AddGlobalSetting(SettingNames.Auto_Download, true);
            return GetAllGlobalSettings();
        }

        public GlobalSettings? GetGlobalSettingByName(SettingNames name)
        {
            lock (_mutex)
            {
                var settingName = name.ToString();
                using (var store = new DataStore(_dataStorePath))
                {
                    return store.GetCollection<GlobalSettings>().AsQueryable()
                        .Where(gs => gs.Name.Equals(settingName))
                        .SetOwnership(this)
                        .FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// Does nothing if a setting with that name already exists, so it cannot overwrite a value.
        /// </summary>
        public void AddGlobalSetting(SettingNames name, bool value)
        {
            if (GetGlobalSettingByName(name) is null)
            {
                Insert<GlobalSettings>(new GlobalSettings() { Name = name.ToString(), Value = value });
            }
        }
        /// <summary>
        /// Does nothing when the setting is absent; it never creates a row.
        /// </summary>
        public void UpdateGlobalSettings(SettingNames name, bool value)
        {
            var u = GetGlobalSettingByName(name);
            if (u is not null)
            {
                u.Value = value;
                Update<GlobalSettings>(u);
            }
        }


        /// <summary>
        /// The item must be a DataModelItem whose type has a public int Id. The steps run in order
        /// under the lock: set ownership, check that referenced rows exist, run the nested
        /// validator, then write.
        /// </summary>
        public void Insert<T>(T item) where T : class
        {
            try
            {
                lock (_mutex)
                {

                    // Set ownership of object for validation walker
                    (item as DataModelItem).SetOwnership(this);

                    // Validate FK references exist
                    if (!(item as DataModelItem).CanInsertOrUpdate())
                    {
                        throw new ForeignKeyConstraintException($"Foreign Key Reference Constraint violation inserting {item}, A referenced foreign key item was not found.");
                    }

                    // Perform FluentValidation FK consistency check
                    var validatorType = item.GetType().GetNestedTypes().FirstOrDefault(t => t.BaseType == typeof(AbstractValidator<T>));
                    if (validatorType != null)
                    {
                        var validator = (AbstractValidator<T>)Activator.CreateInstance(validatorType);
                        ValidationContext<T> context = new ValidationContext<T>(item);
                        // The validator gets this registry and the action name, so its rules can
                        // query the registry and treat inserts differently from updates.
                        context.RootContextData["DataStore"]=this;
                        context.RootContextData["ActionType"] = "Insert";
                        var result = validator.Validate(context);
                        if (!result.IsValid)
                        {
                            throw new FluentValidation.ValidationException($"One or more validation errors occurred when inserting {typeof(T).Name} data into the registry.", result.Errors);
                        }
                    }

                    
                    using (var store = new DataStore(_dataStorePath))
                    {
                        var collection = store.GetCollection<T>();
                        // In an empty collection the first item is given Id 1; otherwise this code
                        // leaves Id as the item carries it.
                        if (collection == null || collection.Count == 0)
                        {
                            item.GetType().InvokeMember("Id", BindingFlags.SetProperty, null, item, new object[] { 1 });
                        }
                        // A false result from InsertOne is turned into an exception that carries
                        // the Id and the collection count, to help diagnose the failure.
                        if (!collection.InsertOne(item))
                        {
                            int id = (int)item.GetType().GetProperty("Id", typeof(int)).GetValue(item);
                            string supplemental = $"Item id: {id}. Items already in collection: {(collection != null ? collection.Count : 0)}; Collection is {(collection==null ? "" : "not")} null";
                            throw new DataStoreUpdateException($"An attempt by TDUpdaterJsonRegistry to insert into the data file failed. Item Type { typeof(T).Name }. \r\n\r\nSupplemental information: " + supplemental);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation, foreign-key and store failures are all logged here and then rethrown
                // unchanged.
                _logger?.LogError($"Error inserting data into registry file {ex}");
                throw;
            }
        }
        /// <summary>
        /// Refuses the delete when other stored items still refer to this one, and then removes the
        /// row by its numeric Id.
        /// </summary>
        public void Delete<T>(T item) where T : class
        {
            try
            {
                lock (_mutex)
                {
                    // Set ownership of object for validation walker
                    (item as DataModelItem).SetOwnership(this);

                    // Validate no FK references to this item
                    if (!(item as DataModelItem).CanDelete())
                    {
                        throw new ForeignKeyConstraintException($"Foreign Key Constraint violation Deleting {item}, this item is referenced by other database items");
                    }

                    var itemType = item.GetType();
                    // The Id is read by reflection, so the runtime type needs a readable Id
                    // property that holds an int.
                    int id = (int)itemType.InvokeMember("Id", BindingFlags.GetProperty, null, item, null);
                    using (var store = new DataStore(_dataStorePath))
                    {
                        // A false result from DeleteOne is raised as DataStoreUpdateException.
                        if (!store.GetCollection<T>().DeleteOne(id))
                        {
                            throw new DataStoreUpdateException($"An attempt by TDUpdaterJsonRegistry to delete from the data file failed. Item Type {itemType.Name}; Id {id}");
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                _logger?.LogError($"Error deleting entry from registry file {ex}");
                throw;
            }
        }
        /// <summary>
        /// Runs the same ownership, foreign-key and validator steps as Insert, but with ActionType
        /// "Update", and then replaces the stored row that has the item's Id.
        /// </summary>
        public void Update<T>(T item) where T : class
        {
            try
            {
                lock (_mutex)
                {
                    // Set ownership of object for validation walker
                    (item as DataModelItem).SetOwnership(this);
                    // Validate FK references exist
                    if (!(item as DataModelItem).CanInsertOrUpdate())
                    {
                        throw new ForeignKeyConstraintException($"Foreign Key Reference Constraint violation updating {item}, A referenced foreign key item was not found.");
                    }

                    // Perform FluentValidation FK consistency check
                    var validatorType = item.GetType().GetNestedTypes().FirstOrDefault(t => t.BaseType == typeof(AbstractValidator<T>));
                    if (validatorType != null)
                    {
                        var validator = (AbstractValidator<T>)Activator.CreateInstance(validatorType);
                        var context = new ValidationContext<T>(item);
                        context.RootContextData["DataStore"] = this;
                        context.RootContextData["ActionType"] = "Update";
                        var result = validator.Validate(context);
                        if (!result.IsValid)
                        {
                            throw new FluentValidation.ValidationException($"One or more validation errors occurred when updating {typeof(T).Name} data in the registry.", result.Errors);
                        }
                    }


                    var itemType = item.GetType();
                    int id = (int)itemType.InvokeMember("Id", BindingFlags.GetProperty, null, item, null);
                    using (var store = new DataStore(_dataStorePath))
                    {
                        // The whole item is written over the row with that Id; a false result is
                        // raised as DataStoreUpdateException.
                        if (!store.GetCollection<T>().UpdateOne(id, item))
                        {
                            throw new DataStoreUpdateException($"An attempt by TDUpdaterJsonRegistry to update the data file failed. Item Type {itemType.Name}; Id {id}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so callers such as InstallationComplete still see the
                // failure.
                _logger?.LogError($"Error updating entry in registry file {ex}");
                throw;
            }
        }


    }
}
