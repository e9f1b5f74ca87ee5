/*
 * Builds a generic host that can run as a Windows service and registers the updater's shared
 * singletons and hosted services in it. RunServiceAsync builds the host, deletes leftover .dat
 * files from the data folder and then starts the host. The host and its run task are kept in
 * fields. StopServiceAsync and GetServiceState read those fields, so RunServiceAsync must be
 * called first. Service state is derived from the status of the run task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using System.Net.Http;
using System.Reflection;
using Briredex.Updater.Common;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.ConfigSettings;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.ServiceBase;
using Serilog.Sinks.SystemConsole.Themes;
using System.IO.Compression;
using Microsoft.Extensions.Configuration;
using System.IO.Abstractions;
using Serilog.Context;

namespace Briredex.Updater.UpdaterCore
{
    public class UpdaterServiceBase : IServiceBase
    {
        /// <summary>
        /// Set once by RunServiceAsync and never cleared, so a second start on the same instance
        /// throws even after a stop.
        /// </summary>
        private IHost ServiceHost;

        /// <summary>
        /// Task from IHost.RunAsync that completes when the host shuts down. GetServiceState reads
        /// its status.
        /// </summary>
        private Task _serviceTask;

        public Task RunServiceAsync(string[] args)
        {
            if (this.ServiceHost != null)
            {
                throw new Exception("Service is already running.");
            }

            this.ServiceHost = CreateHostBuilder(args).Build();

            // Resolves the instance registered in ConfigureServices, so BasePath here matches the
            // folder used for selfupdater.json.
            FilePathHelper filePathHelper = this.ServiceHost.Services.GetService<FilePathHelper>();
            // Directory.GetFiles searches only the top level of BasePath here, not subfolders.
            string[] files = Directory.GetFiles(filePathHelper.BasePath, "*.dat");
            if (files.Length > 0)
            {
                // Build has already run ConfigureServices, which replaced Log.Logger, so these
                // messages reach both the console and updater.log.
                Log.Information("Old SQLite registry file(s) found. Removing " + files.Length + " data files from data folder.");
                foreach (string file in files)
                {
                    try
                    {
                        Log.Information("Attempting to delete old SQLite Registry file with name " + file);
                        File.Delete(file);
                        Log.Information("Successfully deleted old SQLite Registry file with name " + file);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is logged and the loop continues with the remaining
                        // files, so startup still proceeds.
                        Log.Error("Error: ServiceBaseLoader was unable to remove the old format UpdateRegistry file. Exception thrown: " + e.Message);
                    }
                }
            }
            // Deletion happens before this call, which starts the hosted services.
            _serviceTask = this.ServiceHost.RunAsync();

            // Attached only after the host has started, so unhandled exceptions raised earlier are
            // not logged by this handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            return _serviceTask;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Logger.Error("Unhandled Exception Error " + e.ExceptionObject);
        }

        public void RunServiceSynchronous(string[] args)
        {
            // The returned task is ignored because RunServiceAsync also stores it in _serviceTask.
            // Wait blocks until shutdown and rethrows a fault wrapped in AggregateException.
            RunServiceAsync(args);
            _serviceTask.Wait();
        }

        public Task StopServiceAsync()
        {
            // Throws NullReferenceException if RunServiceAsync has never been called.
            return ServiceHost.StopAsync();
        }

        public void StopServiceSynchronous()
        {
            // Blocks the caller until the host finishes stopping, bounded by the ShutdownTimeout
            // set below.
            StopServiceAsync().Wait();
        }

        public Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public ServiceState GetServiceState()
        {
            // A null task means no start was attempted.
            if (_serviceTask == null)
                return ServiceState.Stopped;

            // Created and the waiting or running statuses map to Running, Faulted maps to InError,
            // and normal completion or cancellation map to Stopped. For example, after
            // StopServiceAsync the run task ends as RanToCompletion, which reports Stopped.
            switch (_serviceTask.Status)
            {
                case TaskStatus.WaitingForActivation:
                case TaskStatus.WaitingToRun:
                case TaskStatus.Running:
                case TaskStatus.WaitingForChildrenToComplete:
                case TaskStatus.Created:
                    return ServiceState.Running;

                case TaskStatus.RanToCompletion:
                    return ServiceState.Stopped;

                case TaskStatus.Faulted:
                    return ServiceState.InError;
                case TaskStatus.Canceled:
                    return ServiceState.Stopped;
            }
            // Every TaskStatus member is listed above, but C# still requires a return after the
            // switch.
            return ServiceState.Stopped;
        }

        private static IHostBuilder CreateHostBuilder(string[] args)
        {
            // No logger is passed, so UseSerilog sends host logging to the static Log.Logger,
            // which is assigned later inside ConfigureServices.
            IHostBuilder hostBuilder = Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .UseSerilog()
                .ConfigureAppConfiguration((hostingContext, config) =>
                {
                    AppSettingsProvider.UseConfiguration(config);
                })
                .ConfigureServices(
                    (hostContext, services) =>
                    {
                        services.AddSingleton<IFileSystem, FileSystem>();
                        // The container is not built yet at this point, so a separate FileSystem
                        // is created here instead of resolving the registered singleton.
                        FilePathHelper filePathHelper = new(hostContext.Configuration, new FileSystem());

                        // Registering this exact instance is what lets RunServiceAsync resolve the
                        // same paths after Build.
                        services.AddSingleton(filePathHelper);
                        // Set up logging
                        #region Logging
                        Log.Logger = new LoggerConfiguration()
                            .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Verbose, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                            .WriteTo.File(path: filePathHelper.LogsPath + "/updater.log", fileSizeLimitBytes: 100000000, restrictedToMinimumLevel: LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                            .CreateLogger();

                        // Wraps the Serilog logger as a Microsoft ILogger factory for the
                        // registry, which is constructed before the container exists.
                        var serilogLoggerFactory = new SerilogLoggerFactory(Log.Logger);
                        #endregion

                        // Create a http client instance for the service
                        services.AddSingleton<ServiceHttpClientService>();
                        // Maps the base type to the same singleton, so both resolve to one
                        // HttpClient service.
                        services.AddSingleton<HttpClientService>(sp => sp.GetRequiredService<ServiceHttpClientService>());

                        // Create the JSON registry service
                        services.AddSingleton<ITDUpdaterRegistry>((new TDUpdaterJsonRegistry(filePathHelper.ApplicationRegistry, serilogLoggerFactory.CreateLogger("TDUpdaterRegistry"))));

                        services.AddSingleton<ConfigSettingsManager>();

                        // Read once while building the host. Later edits to the file take effect
                        // only after a restart.
                        services.AddSingleton(UpdaterQASettings.LoadSettings(Path.Combine(filePathHelper.BasePath, "selfupdater.json")));

                        // Register additional services
                        services.AddSingleton<DownloadHelperService>();
                        services.AddSingleton<IPCUpdaterService>();
                        services.AddSingleton<CleanupService>();

                        services.AddSingleton<SelfUpdaterService>();

                        // Resolving through the singleton registrations makes the hosted instance
                        // the same one injected elsewhere. AddHostedService<T> alone would create
                        // a second instance.
                        services.AddHostedService(sp => sp.GetRequiredService<IPCUpdaterService>());
                        services.AddHostedService(sp => sp.GetRequiredService<CleanupService>());
                        services.AddHostedService<UpdateAvailableService>();
                        services.AddHostedService<InstallationOperationManagerService>();

                        // StopAsync waits up to 1000 seconds for hosted services to finish before
                        // shutdown proceeds.
                        services.Configure<HostOptions>(opts => opts.ShutdownTimeout = TimeSpan.FromSeconds(1000));
                    });

            return hostBuilder;
        }
    }
}
