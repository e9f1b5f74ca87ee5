using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Electron.Services
{
    public static class JsConsoleLogger
    {
        /// <summary>
        /// Expects the host's settings dictionary to hold a "Log" entry; the indexer throws
        /// KeyNotFoundException when it is absent.
        /// </summary>
        public static void SetConsoleLog(IDictionary<string, object> paramaters)
        {
            // Any value of EDGE_DEBUG counts, even an empty one; only an unset variable continues.
            if (Environment.GetEnvironmentVariable("EDGE_DEBUG") != null)
            {
                Console.WriteLine("Disabling logging redirection because EDGE_DEBUG is enabled");
                return;
            }

            // The "as" cast yields null when the entry isn't a Func of that exact shape.
            var log = paramaters["Log"] as Func<object, System.Threading.Tasks.Task<object>>;
        }
    }
}
