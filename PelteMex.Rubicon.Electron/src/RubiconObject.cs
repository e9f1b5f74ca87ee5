/*
 * Bridges JavaScript in an Electron process to .NET objects. The host calls Initialize once, then
 * CreateRegistrationBuilder once to build the Autofac container, then CreateObject for each .NET
 * object it wants. Each object is wrapped in an ObjectProxy and turned by BuildJsProxy into a
 * dictionary of callbacks that JavaScript invokes. Every callback runs on an execution context
 * chosen per call and converts its result back for JavaScript, wrapping any returned proxy the
 * same way. The initialized flag, container, process type and product type are static, so they are
 * shared by every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Logging;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Diagnostics;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Electron.ObjectAccessors;
using PelteMex.Rubicon.Electron.ObjectProxies;
using PelteMex.Rubicon.Electron.Services;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;


namespace PelteMex.Rubicon.Electron
{
    public class RubiconObject
    {
        /// <summary>
        /// Static, so the single-initialization guard applies across all instances, not per object.
        /// </summary>
        private static bool _isInitialized;
        /// <summary>
        /// Assigned only by the completion callback given to RegistrationBuilder, and passed to
        /// every proxy built by CreateObject.
        /// </summary>
        private static IContainer _rootContainer;
        /// <summary>
        /// These defaults hold until Initialize parses the host's values.
        /// </summary>
        private static ElectronProcessType _processType = ElectronProcessType.None;
        private static ProductType _productType = ProductType.Classic;

        private readonly JsValueConverter _jsValueConverter;

        private readonly ObjectProxyServices _proxyServices;
        
        private static readonly string DevelopmentPath;
        private static bool LogProxyCalls;
        /// <summary>
        /// A console logger factory shared by every proxy service, which is also registered in the
        /// container as ILoggerFactory.
        /// </summary>
        private static readonly ILoggerFactory LoggerFactory = Microsoft.Extensions.Logging.LoggerFactory.Create(builder => builder.AddConsole());
        static RubiconObject()
        {
            // prevent early cleanup
            GC.KeepAlive(typeof(global::CoreCLREmbedding));
        }

        /// <summary>
        /// One tracker per instance, handed to both the value converter and the proxy services so
        /// that both see the same set of proxies. Field initializers run before the constructor
        /// body, so the tracker already exists there.
        /// </summary>
        private readonly ObjectProxyTracker _proxyTracker = new ObjectProxyTracker();
        public RubiconObject()
        {
            // The converter is built first because the ParameterConverter in the next line wraps
            // it.
            _jsValueConverter = new JsValueConverter(_proxyTracker);
            _proxyServices = new ObjectProxyServices(new ParameterConverter(_jsValueConverter), new ObjectAccessor(), _proxyTracker, LoggerFactory.CreateLogger<ObjectProxyServices>());
        }
        
        /// <summary>
        /// The flag is set before the parameters are parsed. A missing key or an unknown enum name
        /// therefore throws, and later calls still fail with "only once".
        /// </summary>
        public Task<object> Initialize(IDictionary<string, object> parameters)
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException("RubiconObject can only be initialized once");
            }
            _isInitialized = true;

            // Parsing ignores case, so "renderer" matches Renderer.
            _processType = Enum.Parse<ElectronProcessType>(parameters["processType"].ToString(), true);
            _productType = Enum.Parse<ProductType>(parameters["productType"].ToString(), true);
            
            RubiconExecutionContexts.Initialize(LoggerFactory);
            // The callback and event factories share this instance's converter, so values they
            // pass to JavaScript are tracked like proxy results.
            RubiconCallbackBuilder.SetInstance(new RubiconCallbackFactory(_jsValueConverter));
            RubiconEventBuilder.SetInstance(new RubiconEventFactory(_jsValueConverter));
            
            // The returned string is the same key that BuildJsProxy puts in every proxy
            // dictionary, so the caller learns which key marks a proxy.
            return Task.FromResult<object>("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C");
        }

        public Task<object> CreateRegistrationBuilder(object paramObject)
        {
            // Read before the guard, so a missing "isTestBuild" entry throws KeyNotFoundException
            // even on a first call.
            var isTestBuild = (bool)((IDictionary<string, object>)paramObject)["isTestBuild"];
            // The guard tests _rootContainer, which is only assigned when the completion callback
            // below runs.
            if (_rootContainer != null)
            {
                throw new InvalidOperationException("The registrations can only be built once");
            }
            
            var registrationBuilder = new RegistrationBuilder(_processType, _productType, IsInDevDirectory(), isTestBuild,
                builder =>
                {
                    builder.RegisterInstance(_proxyServices.ParameterConverter)
                        .As<IParameterConverter>()
                        .As<ParameterConverter>();
                    builder.RegisterInstance(_proxyServices.ObjectAccessor)
                        .As<IObjectAccessor>();
                    builder.RegisterInstance(_proxyServices.ProxyTracker)
                        .As<IObjectProxyTracker>();
                    builder.RegisterInstance(_jsValueConverter)
                        .As<JsValueConverter>();
                    builder.RegisterInstance(LoggerFactory)
                        .As<ILoggerFactory>();
                    builder.RegisterGeneric(typeof(Logger<>))
                        .As(typeof(ILogger<>));
                }, (container, reportProgress) => _rootContainer = container);
            registrationBuilder.RegisterSingletons(_jsValueConverter, _proxyServices);
            
            // The builder itself is returned as a proxy in the default context, so JavaScript
            // drives the registration through the same invoke callbacks.
            return Task.FromResult(BuildJsProxy(new ObjectProxy<RegistrationBuilder>(_proxyServices, registrationBuilder), RubiconExecutionContexts.DefaultExecutionContext));
        }

        public Task<object> CreateObject(object paramObject)
        {
            var paramDict = (IDictionary<string, object>) paramObject;
            var assemblyName = (string) paramDict["assemblyName"];
            var typeName = (string) paramDict["typeName"];
            // Each key must exist, or the indexer throws. A null value falls back: parameters to
            // an empty array, sync to true, contextName to "default".
            var constructorParameters = (object[])paramDict["parameters"] ?? new object[0];

            var sync = (bool?) paramDict["sync"] ?? true;
            var contextName = (string) paramDict["contextName"] ?? "default";

            var proxyType = ObjectProxy.GetProxyType(assemblyName, typeName);

            var executionContext = RubiconExecutionContexts.GetExecutionContext(contextName);
            // The proxy is constructed inside the chosen context. It receives the proxy services,
            // the root container, the constructor arguments and a null fourth argument.
            var task = executionContext.RunAsync(() => BuildJsProxy((IObjectProxy)Activator.CreateInstance(proxyType, 
                _proxyServices, _rootContainer, constructorParameters, null), executionContext));

            // With sync, the call blocks on task.Result, so a failure surfaces here wrapped in
            // AggregateException instead of as a faulted task.
            return sync ? Task.FromResult(task.Result) : task;
        }
        
        /// <summary>
        /// Each invoke callback captures this proxy and its context, so calls from JavaScript
        /// default to the context the proxy was built in. properties, events and methods describe
        /// the members, and contextIsAsync tells the JavaScript side whether that context is
        /// asynchronous.
        /// </summary>
        public static object BuildJsProxy(IObjectProxy proxy, IExecutionContext executionContext)
        {
            var jsProxy = new Dictionary<string, object>
            {
                ["ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C"] = proxy.InstanceKey,
                ["invokeMethod"] = (Func<object, Task<object>>)(o => WrapMethodCall((IDictionary<string, object>)o, proxy, executionContext)),
                ["invokeGet"] = (Func<object, Task<object>>)(o => WrapGet((IDictionary<string, object>)o, proxy, executionContext)),
                ["invokeSet"] = (Func<object, Task<object>>)(o => WrapSet((IDictionary<string, object>)o, proxy, executionContext)),
                ["invokeAddEvent"] = (Func<object, Task<object>>)(o => WrapAddEvent((IDictionary<string, object>)o, proxy, executionContext)),
                ["invokeRemoveEvent"] = (Func<object, Task<object>>)(o => WrapRemoveEvent((IDictionary<string, object>)o, proxy, executionContext)),
                ["properties"] = proxy.Properties,
                ["events"] = proxy.Events,
                ["methods"] = proxy.Methods,
                ["contextIsAsync"] = executionContext.IsAsync
            };

            return jsProxy;
        }

        private static Task<object> WrapMethodCall(IDictionary<string, object> obj, IObjectProxy objectProxy, IExecutionContext executionContext)
        {
            // The invoke and result contexts can be overridden separately per call. For example, a
            // call can run on one context while its result is converted for another. Either one
            // falls back to the proxy's own context.
            var invokeExecutionContext = TryGetContextFromParameters(obj, "invokeContextName") ?? executionContext;
            var resultExecutionContext = TryGetContextFromParameters(obj, "resultContextName") ?? executionContext;

            return invokeExecutionContext.RunAsync(() => WrapResult((Task<object>)objectProxy.InvokeMethod((string)obj["methodName"], (object[]) obj["parameters"]), resultExecutionContext));
        }

        private static Task<object> WrapGet(IDictionary<string, object> obj, IObjectProxy objectProxy, IExecutionContext executionContext)
        {
            var invokeExecutionContext = TryGetContextFromParameters(obj, "invokeContextName") ?? executionContext;
            var resultExecutionContext = TryGetContextFromParameters(obj, "resultContextName") ?? executionContext;

            return invokeExecutionContext.RunAsync(() => WrapResult((Task<object>)objectProxy.InvokeGet((string) obj["propertyName"]), resultExecutionContext));
        }

        /// <summary>
        /// A set returns no converted value, so only the invoke context is used and any
        /// resultContextName is ignored.
        /// </summary>
        private static Task<object> WrapSet(IDictionary<string, object> obj, IObjectProxy objectProxy, IExecutionContext executionContext)
        {
            var invokeExecutionContext = TryGetContextFromParameters(obj, "invokeContextName") ?? executionContext;

            var task = invokeExecutionContext.RunAsync(() => (Task<object>)objectProxy.InvokeSet((string) obj["propertyName"], obj["value"]));

            return task;
        }

        private static Task<object> WrapAddEvent(IDictionary<string, object> obj, IObjectProxy objectProxy, IExecutionContext executionContext)
        {
            var invokeExecutionContext = TryGetContextFromParameters(obj, "invokeContextName") ?? executionContext;

            return invokeExecutionContext.RunAsync(() =>
            {
                // Event arguments are converted in the invoke context. The sender argument from
                // the proxy is dropped, so the JavaScript handler only receives the event
                // arguments.
                var handler = (Func<object, Task<object>>)obj["handler"];
                var wrappedHandler = WrapEventHandlerCall((string)obj["eventName"], handler, invokeExecutionContext);

                return objectProxy.InvokeAddEventHandler((string)obj["eventName"], (_, args) => wrappedHandler(args));
            });
        }

        private static Task<object> WrapRemoveEvent(IDictionary<string, object> obj, IObjectProxy objectProxy, IExecutionContext executionContext)
        {
            var invokeExecutionContext = TryGetContextFromParameters(obj, "invokeContextName") ?? executionContext;

            invokeExecutionContext.RunAsync(() => objectProxy.InvokeRemoveEventHandler((string)obj["eventToken"]));
            
            // In Electron, we don't want to await event removal , since we don't care when it happens, and we don't report the event removal with a callback 
            // (It might be improved, but we don't know that we'll care since we don't wait for anything for event removal in Electron).
            // However, we do still want to execute in the appropriate execution context
            return TaskCache<object>.CompletedTask;
        }
        
        private static Func<object[], Task<object>> WrapEventHandlerCall(string eventName, Func<object, Task<object>> handler, IExecutionContext executionContext)
        {
            // Each argument goes through ConvertToJs, so proxies become nested proxy dictionaries.
            // The handler itself runs inside JsCallbackContext.RunCallback.
            return objects => JsCallbackContext.RunCallback(() => handler(objects.Select(a => ConvertToJs(executionContext, a)).ToArray()));
        }

        /// <summary>
        /// The context is passed only as continuation state for converting the value; it does not
        /// choose where the continuation runs. ExecuteSynchronously runs the conversion on the
        /// thread that completed the task. GetAwaiter().GetResult() rethrows the original exception
        /// rather than an AggregateException.
        /// </summary>
        private static Task<object> WrapResult(Task<object> resultTask, IExecutionContext executionContext)
        {
            return resultTask.ContinueWith(
                (Task<object> r, object ec) =>
                {
                    var resultValue = r.GetAwaiter().GetResult();
                    return ConvertToJs((IExecutionContext)ec, resultValue);
                }, executionContext, TaskContinuationOptions.DenyChildAttach | TaskContinuationOptions.ExecuteSynchronously);
        }

        private static object ConvertToJs(IExecutionContext executionContext, object value)
        {
            // A returned proxy gets its own callback dictionary bound to the given context; every
            // other value goes through ObjectConverter.
            if (value is IObjectProxy proxy)
            {
                return BuildJsProxy(proxy, executionContext);
            }
            return ObjectConverter.ToJsValue(value);
        }

        /// <summary>
        /// An unknown key, or one whose value is not a string, returns null, so the caller uses its
        /// default.
        /// </summary>
        private static IExecutionContext TryGetContextFromParameters(IDictionary<string, object> obj, string parameterName)
        {
            if (obj.TryGetValue(parameterName, out var contextName) && contextName is string name)
                return RubiconExecutionContexts.GetExecutionContext(name);
            return null;
        }

        /// <summary>
        /// Always false, so RegistrationBuilder is always told the program is not running from a
        /// development directory.
        /// </summary>
        private bool IsInDevDirectory()
        {
            return false;
        }

       /// <summary>
       /// Conditional("DEBUG") removes every call to this in other builds. Even in DEBUG it only
       /// logs when LogProxyCalls is set. The message delegate is invoked only after the filters,
       /// so the text is not built for skipped calls.
       /// </summary>
       [Conditional("DEBUG")]
       private static void LogProxyCall(IDictionary<string, object> obj, IObjectProxy objectProxy, Func<string> logger)
       {
           if (LogProxyCalls)
           {
               // AppIdle calls on an ActivityDrawingSurfaceInterface are never logged. The method
               // name is compared case-insensitively.
               if (objectProxy?.Instance?.GetType() == typeof(ActivityDrawingSurfaceInterface) && obj != null && obj.ContainsKey("methodName") && ((string)obj["methodName"]).Equals("AppIdle", StringComparison.OrdinalIgnoreCase))
                   return;

               DotnetLogger.WriteLine(logger());
           }
        }

        [Conditional("DEBUG")]
        private static void LogProxyCallCompletion(IDictionary<string, object> obj, IObjectProxy objectProxy, Task task, Func<string> logger)
        {
            if (LogProxyCalls)
            {
                task.ContinueWith(t =>
                {
                    return;
                });
            }
        }

        [Conditional("DEBUG")]
        private static void DebugLogTaskExceptions(Task task)
        {
            // NotOnRanToCompletion together with NotOnCanceled leaves only the faulted case, so
            // only failures are logged. HideScheduler makes tasks started inside the continuation
            // use the default scheduler.
            task.ContinueWith(t =>
            {
                DotnetLogger.LogException("Exception", t.Exception);
            }, TaskContinuationOptions.HideScheduler | TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled);
        }
        [Conditional("DEBUG")]
        private static void AddProxyDebugInfo(IObjectProxy proxy, Dictionary<string, object> proxyInfo)
        {
            // Adds the .NET type name under a debug key. This needs a non-null proxy.Instance, and
            // the key must not already be present, because Dictionary.Add throws on a duplicate
            // key.
            proxyInfo.Add("[DEBUG:DotNetType]", proxy.Instance.GetType().FullName);
        }
        [Conditional("DEBUG")]
        private static void CheckDebuggerAttach(ElectronProcessType processType)
        {
            var pid = Process.GetCurrentProcess().Id;
            Console.WriteLine();
            Console.WriteLine($"Electron Process {processType} is process ID {pid}");
            Console.WriteLine();
            // The variable is chosen by process type: Renderer uses RUBICON_DEBUG_ATTACH_RENDERER
            // and every other type uses RUBICON_DEBUG_ATTACH_MAIN. Only its presence matters, not
            // its value.
            if (Environment.GetEnvironmentVariable(processType==ElectronProcessType.Renderer?"RUBICON_DEBUG_ATTACH_RENDERER":"RUBICON_DEBUG_ATTACH_MAIN") != null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (Debugger.Launch())
                    {
                        Task.Run(() => {});
                    }
                }
                else
                {
                    // Outside Windows the process blocks here, polling every 100 ms, until a
                    // debugger attaches; there is no timeout.
                    Console.WriteLine($"Waiting for debugger attach to process {pid}");
                    while (!Debugger.IsAttached)
                    {
                        Thread.Sleep(100);
                    }

                    Console.WriteLine("Debugger attached");
                    Task.Run(() => {});
                }
            
            }
        }

        [Conditional("DEBUG")]
        private static async void KillOnDebuggerDetach()
        {
            while (Debugger.IsAttached)
            {
                await Task.Delay(100);
            }

            // Backslashes are doubled so that Windows path separators match literally in the
            // regex. Everything from the development path onward is cut from the base directory to
            // get the prefix used below.
            var directory = Regex.Replace(AppDomain.CurrentDomain.BaseDirectory, DevelopmentPath.Replace("\\", "\\\\")+ ".*", "");
            // The current process is excluded so it survives until the loop ends, then kills
            // itself on the last line.
            var instances = Process.GetProcessesByName("electron").Where(p => p.Id != Process.GetCurrentProcess().Id);
            foreach (var instance in instances)
            {
                try
                {
                    // Reading MainModule can throw for some processes, for example when access is
                    // denied; such processes are skipped by the empty catch.
                    if (Path.GetDirectoryName(instance.MainModule.FileName).StartsWith(directory, StringComparison.OrdinalIgnoreCase))
                        instance.Kill();
                }
                catch {}
            }
            Process.GetCurrentProcess().Kill();
        }
    }
}
