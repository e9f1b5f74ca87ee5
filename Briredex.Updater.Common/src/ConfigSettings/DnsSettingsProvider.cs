/*
 * Fetches updater settings from a DNS TXT record named by the configuration key DNSSettings:URI.
 * It first tries that name qualified with the machine's domain, then unqualified. The record text
 * is joined and parsed as JSON. A parsed result is also written as indented JSON to the global
 * settings file, where FileSettingsProvider reads it. GetConfigSettings blocks on the async lookup
 * and sets AlterDBSettings to true only when no settings were found.
 */
using DnsClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common.AppSettings;

namespace Briredex.Updater.Common.ConfigSettings
{
  public class DnsSettingsProvider : ISettingsProvider
  {
    protected IConfiguration _configuration;
    private readonly FilePathHelper _filePathHelper;
    public DnsSettingsProvider(
        FilePathHelper filePathHelper,
        IConfiguration configuration)
    {
      _filePathHelper = filePathHelper;
      _configuration = configuration;
    }

    public UpdaterConfigSettings GetConfigSettings()
    {
      var updaterConfigSettings = new UpdaterConfigSettings();
      // Running on the thread pool and blocking on Result keeps the await continuations off the
      // caller's synchronization context.
      var updaterSettings = Task.Run(() =>
      {
        return ReadDnsSettings();
      }).Result;
      updaterConfigSettings.Type = SettingsType.DNS;
      updaterConfigSettings.AlterDBSettings = updaterSettings == null;
      updaterConfigSettings.UpdaterSettings = updaterSettings;
      return updaterConfigSettings;
    }

    private async Task<UpdaterSettings> ReadDnsSettings()
    {
      var domainName = GetDomainName();

      // A missing or empty domain, including the empty string from a single-label host name, goes
      // straight to the unqualified query.
      if (string.IsNullOrEmpty(domainName))
      {
        return await ReadDnsSettings(null);
      }

      var settings = await ReadDnsSettings(domainName);
      if (settings != null)
      {
        return settings;
      }
      else
      {
        // A qualified lookup that failed or found no record falls back to the bare configured
        // name.
        return await ReadDnsSettings(null);
      }
    }

    /// <summary>
    /// The parameterless call above binds to the other overload; only calls passing an argument,
    /// even null, reach this one.
    /// </summary>
    private async Task<UpdaterSettings> ReadDnsSettings(string domainName = null)
    {
      UpdaterSettings settings = null;

      try
      {
        var client = new LookupClient();
        // Each query has its own 10-second limit, so the qualified-then-bare path can wait about
        // 20 seconds.
        var cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

        var uri = _configuration["DNSSettings:URI"];
        if(!string.IsNullOrEmpty(domainName))
        {
          // Example: a URI of u with domain "example.com." gives "u.example.com.", a fully
          // qualified name.
          uri = $"{uri}.{domainName}";
        }

        var settingsResult = await client.QueryAsync(uri, QueryType.TXT, QueryClass.IN, cancellationToken);
        // Only the first TXT record is used; any others are ignored.
        var txtRecord = settingsResult.Answers.TxtRecords().FirstOrDefault();
        if (txtRecord != null)
        {
          // A TXT record is split into strings of at most 255 bytes each, so they are concatenated
          // with no separator to rebuild the JSON.
          var json = string.Join("", txtRecord.Text.Select(p => p.ToString()).ToArray());
          settings = JsonConvert.DeserializeObject<UpdaterSettings>(json);
          WriteToFile(settings);
        }
        return settings;
      }
      catch
      {
        return null;
      }
    }

    private string GetDomainFromHostName()
    {
      try
      {
        // Example: host "pc1.example.com" yields "example.com." with a trailing dot; a host with
        // no dots yields an empty string.
        var parts = Dns.GetHostName().Split('.');
        var sb = new StringBuilder();
        for (int i = 1; i < parts.Length; i++)
        {
          sb.Append(parts[i]);
          sb.Append('.');
        }
        return sb.ToString();
      }
      catch
      {
        return null;
      }
    }

    private string GetDomainName()
    {
      // Get domain name from Network Interface
      var domainName  = IPGlobalProperties.GetIPGlobalProperties().DomainName;

      // Only macOS falls back to deriving the domain from the host name.
      if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && string.IsNullOrEmpty(domainName))
      {
        domainName = GetDomainFromHostName();
      }
      return domainName;
    }

    private void WriteToFile(UpdaterSettings settings)
    {
      if (settings != null)
      {
        // CreateText replaces any existing file. An exception here propagates into the caller's
        // catch, which then discards the parsed settings.
        using (StreamWriter writer = File.CreateText(_filePathHelper.GlobalSettingsFilePath))
        {
          JsonSerializer serializer = new JsonSerializer();
          serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
          serializer.Serialize(writer, settings);
        }
      }
    }
  }
}
