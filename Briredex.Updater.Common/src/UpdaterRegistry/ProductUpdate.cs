using SQLite;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    /// <summary>
    /// An update that is being installed into an installation folder; it stays, marked faulted, when the install fails.
    /// </summary>
    public class ProductUpdate : DataModelItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [NotNull]
        public string InstallationLocation { get; set; }

        public string IconUri { get; set; }

        public string ProductName { get; set; }

        public string UpdateVersion { get; set; }

        public bool IsFaulted { get; set; }
    }
}
