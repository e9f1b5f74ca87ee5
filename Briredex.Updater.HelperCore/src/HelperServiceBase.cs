/*
 * Hosts the helper's Avalonia application behind the service interface, either on the calling
 * thread or on a background task. The app runs with explicit shutdown, so it ends only when
 * StopServiceAsync calls App.Exit on the UI thread. State is read from the background task when
 * one exists, otherwise from whether an Avalonia application is current.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Briredex.Updater.ServiceBase;

namespace Briredex.Updater.HelperCore
{
    /// <summary>
    /// The helper plug-in's entry: runs the Avalonia app under the desktop lifetime until App.Exit
    /// shuts it down; closing the window only hides the helper.
    /// </summary>
    public class HelperServiceBase : IServiceBase
    {
        private Task _serviceTask;

        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .UseReactiveUI();
        }

        public void RunServiceSynchronous(string[] args)
        {
            // Blocks the calling thread for the app's whole lifetime.
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);
        }

        public Task RunServiceAsync(string[] args)
        {
            _serviceTask = Task.Run(() => RunServiceSynchronous(args));
            return _serviceTask;
        }

        public Task StopServiceAsync()
        {
            return Dispatcher.UIThread.InvokeAsync(() => ((App)Application.Current).Exit()).GetTask();
        }

        public void StopServiceSynchronous()
        {
            StopServiceAsync().Wait();
        }

        public Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public ServiceState GetServiceState()
        {
            // After a synchronous run there is no task, so only Application.Current tells whether
            // the app is up.
            if (_serviceTask == null)
                return Application.Current == null ? ServiceState.Stopped : ServiceState.Running;

            if (_serviceTask.IsFaulted)
                return ServiceState.InError;

            return _serviceTask.IsCompleted ? ServiceState.Stopped : ServiceState.Running;
        }
    }
}
