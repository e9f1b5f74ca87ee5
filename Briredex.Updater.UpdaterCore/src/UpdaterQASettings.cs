/*
 * Holds optional overrides for base URI, product, channel and auto-check interval, read from a
 * JSON file. Every property starts as null, so a key missing from the file leaves that value
 * unset.
 */
using Newtonsoft.Json;
using System.IO;

namespace Briredex.Updater.UpdaterCore
{
    public class UpdaterQASettings
    {
        public string BaseUri { get; set; }
        public string ProductId { get; set; }
        public string Channel { get; set; }
        /// <summary>
        /// Nullable, so an absent interval can be told apart from a configured zero.
        /// </summary>
        public int? AutoCheckInterval { get; set; }

        public UpdaterQASettings()
        {
            BaseUri = null;
            ProductId = null;
            Channel = null;
            AutoCheckInterval = null;
        }

        public static UpdaterQASettings LoadSettings(string path)
        {
            try
            {
                // Deserializing the text "null" or an empty file yields null, so an empty instance is used instead.
                return JsonConvert.DeserializeObject<UpdaterQASettings>(File.ReadAllText(path)) ?? new UpdaterQASettings();
            }
            catch
            {
                // A missing file, unreadable file or malformed JSON gives an all-null instance
                // instead of an exception.
                return new UpdaterQASettings();
            }
        }
    }
}
