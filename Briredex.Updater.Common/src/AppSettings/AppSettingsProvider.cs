/*
 * Builds one process-wide IConfiguration, caches it, and hands it out on every later read. The
 * sources are environment variables, appsettings.json and an optional appsettings.release.json.
 * Both JSON files are read through a file provider over the executing assembly's embedded manifest
 * resources. UseConfiguration only registers these sources on a builder that the caller passes in.
 * The Configuration property calls it once and keeps the built result.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using System.Reflection;

namespace Briredex.Updater.Common.AppSettings
{
  public static class AppSettingsProvider
  {
    /// <summary>
    /// Filled on the first read of Configuration and returned unchanged on every later read.
    /// </summary>
    private static IConfiguration _configuration;

    /// <summary>
    /// Gets the default configuration builder.
    /// </summary>
    public static IConfiguration Configuration
    {
      get
      {
        if (_configuration != null)
        {
          return _configuration;
        }
        // appsettings.json is not optional here, so if the embedded file is absent, Build throws
        // and nothing is cached.
        _configuration = AppSettingsProvider.UseConfiguration(new ConfigurationBuilder()).Build();
        return _configuration;
      }
    }

    /// <summary>
    /// Gets the embedded file provider for Appsettings.json.
    /// </summary>
    public static IFileProvider GetEmbeddedSettingsProvider()
    {
      return new ManifestEmbeddedFileProvider(Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// Gets the default configuration options.
    /// </summary>
    public static IConfigurationBuilder UseConfiguration(IConfigurationBuilder builder)
    {
      // Sources added later override earlier ones for the same key: release JSON beats
      // appsettings.json, which beats environment variables. JSON sources pick up the builder's
      // file provider when they are built, so setting it after AddJsonFile still applies to them.
      builder.AddEnvironmentVariables()
        .AddJsonFile("appsettings.json")
        .AddJsonFile("appsettings.release.json", optional: true)
        .SetFileProvider(GetEmbeddedSettingsProvider())
        .Build();

      return builder;
    }
  }
}
