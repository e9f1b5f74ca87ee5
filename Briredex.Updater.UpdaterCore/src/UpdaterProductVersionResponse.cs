/*
 * Holds one product version record that Newtonsoft.Json maps from the keys url, version, md5Hash,
 * id, timestamp and releaseNotes, keeping every value as a string.
 */
using Newtonsoft.Json;

namespace Briredex.Updater.UpdaterCore
{
    public class UpdaterProductVersionResponse
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("md5Hash")]
        public string Md5Hash { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("releaseNotes")]
        public string[] ReleaseNotes { get; set; }
    }
}
