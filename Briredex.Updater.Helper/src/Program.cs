/*
 * Loads the service base assembly from the program's own directory and runs it synchronously, at
 * most once per user name at a time.
 */
using System;
using System.IO;
using System.Threading;
using Briredex.Updater.ServiceBase;
using Briredex.Updater.ServiceLoader;

namespace Briredex.Updater.Service
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // A zero timeout never blocks: if another process owns the mutex, Main returns at once
            // without running anything.
            if (_mutex.WaitOne(TimeSpan.Zero, true))
            {
                var serviceBase = LoadServiceBase();
                Console.WriteLine("Running Service Base Version: " + serviceBase.GetVersion()?.ToString());
                serviceBase.RunServiceSynchronous(args);
                _mutex.ReleaseMutex();
            }
        }

        private static IServiceBase LoadServiceBase()
        {
            return ServiceBaseLoader.LoadLatestServiceBase(Path.GetDirectoryName(AppContext.BaseDirectory), ServiceBaseAssemblyName, false);
        }

        /// <summary>
        /// The user name suffix means processes under different accounts get separate mutexes and
        /// do not block each other.
        /// </summary>
        private static readonly Mutex _mutex = new Mutex(true,
            "{4b4dfaa0-0726-4bf8-ae7d-8466339adcf6}" + Environment.UserName);

        private const string ServiceBaseAssemblyName = "Briredex.Updater.HelperCore.dll";
    }
}
