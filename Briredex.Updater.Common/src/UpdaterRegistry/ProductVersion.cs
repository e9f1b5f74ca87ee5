/*
 * Describes one published version within a product channel as a SQLite row, holding its release
 * notes, download source and location, and checksum.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    public class ProductVersion : DataModelItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [NotNull]
        public int ProductChannelId { get; set; }

        [NotNull]
        public string Version { get; set; }

        public DateTime PublishedDate { get; set; }

        public string ReleaseNotes { get; set; }

        public string DownloadUri { get; set; }

        public string Checksum { get; set; }

        public string DownloadLocation { get; set; }

        /// <summary>
        /// Looked up through the attached model on each read, null when no model is set, and left
        /// out of JSON.
        /// </summary>
        [JsonIgnore]
        public ProductChannel ProductChannel => _dbModel?.GetProductChannel(ProductChannelId);
    }
}
