/*
 * Sets up the helper's Splat container, with a resolver extension that throws instead of returning
 * null and routines that register services and view models. RegisterServices builds the file-path
 * helper, the JSON registry and the logger eagerly, because later registrations capture those same
 * instances, and then wraps each in a lazy singleton. The other services are created on first
 * resolve. Calling RegisterServices also replaces the global Serilog logger.
 */
using Avalonia;
using Avalonia.Platform;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using Splat;
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using Briredex.Updater.Common;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.ConfigSettings;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.HelperCore.ServiceInterfaces;
using Briredex.Updater.HelperCore.Services;
using Briredex.Updater.HelperCore.ViewModels;
using Briredex.Updater.UpdaterCore;

namespace Briredex.Updater.HelperCore.Extensions
{
    public static class ReadonlyDependencyResolverExtensions
    {
        /// <summary>
        /// A missing registration becomes an InvalidOperationException that names the type, so
        /// callers fail at the lookup instead of on a later null dereference.
        /// </summary>
        public static TService GetRequiredService<TService>(this Splat.IReadonlyDependencyResolver resolver)
        {
            var service = resolver.GetService<TService>();
            if (service == null)
            {
                throw new InvalidOperationException($"Failed to resolve object of type {typeof(TService)}");
            }
            return service;
        }
        public static object GetRequiredService(this Splat.IReadonlyDependencyResolver resolver, Type type)
        {
            var service = resolver.GetService(type);
            if (service == null)
            {
                throw new InvalidOperationException($"Failed to resolve object of type {type}");
            }
            return service;
        }
    }


    public static class RegisterIoCDependencies
    {
        /// <summary>
        /// The resolver must see the registrations made through services, because it is asked for
        /// IFileSystem right after that type is registered.
        /// </summary>
        public static void RegisterServices(this Splat.IMutableDependencyResolver services, Splat.IReadonlyDependencyResolver resolver, IConfiguration config)
        {
            // Reads the avares:// resources of the loaded assemblies.
            services.RegisterLazySingleton<IAssetLoader>(() => new StandardAssetLoader());
            services.RegisterLazySingleton<IImageService>(() => new ImageService());
            services.RegisterLazySingleton<IFileSystem>(() => new FileSystem());

            var fileHelper = new FilePathHelper(config, resolver.GetRequiredService<IFileSystem>());
            services.RegisterLazySingleton(() => fileHelper);

            // The registry reads the path supplied by the file helper, and this same instance is
            // passed to ConfigSettingsManager below, so both share one registry.
            var registry = new TDUpdaterJsonRegistry(fileHelper.ApplicationRegistry);
            services.RegisterLazySingleton<ITDUpdaterRegistry>(() => registry);

            services.RegisterLazySingleton(() => new HttpClientService(fileHelper));
            services.RegisterLazySingleton<IHttpService>(() => new HttpService());
            services.RegisterLazySingleton(() => new IPCClientService(config));
            services.RegisterLazySingleton<IRegisteredAppService>(() => new RegisteredAppService());

            // Every consumer that resolves CancellationTokenSource gets this one instance, so
            // cancelling it signals all tokens taken from it.
            services.RegisterLazySingleton(() => new CancellationTokenSource());


            // Replaces the process-wide Serilog logger. helper.log lives under the file helper's
            // logs path, and no rolling is configured, so the file sink stops appending once the
            // file reaches 100,000,000 bytes.
            Serilog.Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File($"{fileHelper.LogsPath}/helper.log",
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 100000000)
                .CreateLogger();

            var loggerFactory = new SerilogLoggerFactory(Serilog.Log.Logger);
            // Registered as a non-generic ILogger with the category TDUpdaterRegistry, and the
            // same instance is also passed to HelperIPCMessengerService.
            var logger = loggerFactory.CreateLogger("TDUpdaterRegistry");
            services.RegisterLazySingleton(() => logger);

            services.RegisterLazySingleton(() => new LoggerService());
            services.RegisterLazySingleton(() => new HelperIPCMessengerService(logger, config));
            services.RegisterLazySingleton<IAppLaunchService>(() => new AppLaunchService());
            services.RegisterLazySingleton<IConfigSettingsManager>(() => new ConfigSettingsManager(fileHelper, registry, config));
        }

        public static void RegisterViewModels(this Splat.IMutableDependencyResolver services)
        {
            services.RegisterLazySingleton(() => new LocalizationWindowViewModel());
            services.RegisterLazySingleton(() => new PreferencesWindowViewModel());
            services.RegisterLazySingleton(() => new MainWindowViewModel());
        }
    }
}
