/*
 * Keeps one process-wide table of named execution contexts and sets up the two fixed ones.
 * Initialize creates and starts a single-thread context as the default, registers a
 * NullExecutionContext under the JS name and passes it to
 * ExecutionContext.SetCurrentExecutionContext. Shutdown disposes every registered context and
 * resets the default so Initialize can run again. Instances add or remove further single-thread
 * contexts through the same static table, and lookups by an unknown name fall back to the default.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts {
    
    public class RubiconExecutionContexts {
        private ILoggerFactory _loggerFactory;
        
        public const string DefaultContextName = "default";
        public const string JsContextName = "jsContext";
        
        /// <summary>
        /// Static, so every instance and the static members share one table; the concurrent
        /// dictionary lets names be added and removed from different threads.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IExecutionContext> ExecutionContexts = new();

        public RubiconExecutionContexts(ILoggerFactory loggerFactory) {
            _loggerFactory = loggerFactory;
        }

        public static IExecutionContext DefaultExecutionContext { get; private set; }

        /// <summary>
        /// The factory given to Initialize, for contexts made outside this registry.
        /// </summary>
        public static ILoggerFactory LoggerFactory { get; private set; }

        public static void Initialize(ILoggerFactory loggerFactory) {
            // Runs only while no default exists, so repeat calls keep the first factory and
            // contexts until Shutdown clears them.
            if (DefaultExecutionContext == null) {
                LoggerFactory = loggerFactory;
                var ec = new SingleThreadExecutionContext(DefaultContextName, GetLogger(loggerFactory));
                ec.Start();

                var jec = new NullExecutionContext(JsContextName, true); // Will prevent far-wide async deadlocks when we end up on the JS thread
                
                DefaultExecutionContext = ec;
                ExecutionContexts.TryAdd(DefaultContextName, ec);
                ExecutionContexts.TryAdd(JsContextName, jec);
                ExecutionContext.SetCurrentExecutionContext(jec);
            }
        }

        public static void Shutdown() {
            foreach (var ec in ExecutionContexts.Values) {
                ec.Dispose();
            }
                
            ExecutionContexts.Clear();
            DefaultExecutionContext = null!;
        }

        /// <summary>
        /// The context is built before the name is checked: if the name is taken, the new context
        /// is disposed unstarted and the task carries false; otherwise it is started and carries
        /// true. Uses this instance's factory.
        /// </summary>
        public Task<object> CreateExecutionContext(string name) {
            var ec = new SingleThreadExecutionContext(name, GetLogger( _loggerFactory));

            if (ExecutionContexts.TryAdd(name, ec)) {
                ec.Start();
                return Task.FromResult((object) true);
            }

            ec.Dispose();
            return Task.FromResult((object) false);
        }

        public Task<object> EndExecutionContext(string name) {
            // The two fixed contexts cannot be ended; names that are not registered still yield
            // true.
            if (name == DefaultContextName || name == JsContextName)
                throw new InvalidOperationException("Context " + name + " is not allowed to end");
            
            if (ExecutionContexts.TryRemove(name, out var ec)) {
                ec.Dispose();
                return Task.FromResult((object) true);
            }
            
            return Task.FromResult((object) true);
        }

        public static IExecutionContext GetExecutionContext(string contextName) {
            // Before Initialize or after Shutdown this fallback lookup throws
            // KeyNotFoundException.
            if (!ExecutionContexts.TryGetValue(contextName, out var ec)) {
                ec = ExecutionContexts[DefaultContextName];
            }

            return ec;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void InvalidExecutionContextName(string contextName) {
            throw new InvalidOperationException("Attempted to use an execution context " + contextName + " that does not exist");
        }

        private static ILogger<SingleThreadExecutionContext> GetLogger(ILoggerFactory loggerFactory) {
            return loggerFactory.CreateLogger<SingleThreadExecutionContext>();
        }
    }
}
