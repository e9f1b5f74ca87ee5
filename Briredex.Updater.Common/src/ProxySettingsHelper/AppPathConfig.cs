/*
 * Holds three path strings, filled from JSON as the AppPathConfig part of RuntimeAppConfig.
 */
using System.Security.Cryptography;
using Mono.Unix;
using Newtonsoft.Json;

namespace Briredex.Updater.Common.ProxySettingsHelper
{
    public class AppPathConfig
    {
        public string SymbolDataPath { get; set; }
        public string UserDocumentsPath { get; set; }
        public string AppDataPath { get; set; }
    }
}
