/*
 * Wraps a test Greeter in the proxy generated for its type and drives it the way the JS side does.
 * Member names are camel-cased, and every call goes through shared ObjectProxyServices: a
 * pass-through parameter converter, an object accessor, and a tracker that maps instance keys to
 * proxies. Return values and event arguments whose types carry RubiconObjectProxyable come back as
 * proxies. Unknown members, read-only sets and unknown types are refused.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Rubicon.Electron.ObjectAccessors;
using PelteMex.Rubicon.Electron.ObjectProxies;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Rubicon;
using Xunit;

namespace Embedded.Tests.InterfaceJavascript
{
	public class ObjectProxyTests
	{
		public class Greeter
		{
			/// <summary>
			/// The name comes from the host's arguments; the Clock is resolved from the container.
			/// </summary>
			public Greeter(string name, Clock clock) { Name = name; Clock = clock; }
			public string Name { get; set; }
			public Clock Clock { get; }
			public int Add(int a, int b) => a + b;
			public string Greet(string greeting, string punctuation = "!") => $"{greeting}, {Name}{punctuation}";
			public async Task<string> GreetAsync(string greeting) { await Task.Yield(); return $"{greeting}, {Name}"; }
			public Task<object> AskAsync(Func<object, Task<object>> ask) => ask(Name);
			public event EventHandler<string> Renamed;
			public void Rename(string name) { Name = name; Renamed?.Invoke(this, name); }
			public event Action<Clock> Ticked;
			public void Tick() => Ticked?.Invoke(Clock);
		}

		/// <summary>
		/// The attribute makes Clock values that leave the proxy come back as proxies.
		/// </summary>
		[RubiconObjectProxyable]
		public class Clock
		{
			public int Hour { get; set; } = 9;
		}

		/// <summary>Hands the values on as they came: this test sends .NET values only.</summary>
		private class PassThroughConverter : IParameterConverter
		{
			/// <summary>
			/// Null parameters become an empty array, and values beyond the declared parameter
			/// count are cut off.
			/// </summary>
			public object[] ConvertParameters(object[] parameters, Type[] types) => parameters?.Take(types.Length).ToArray() ?? Array.Empty<object>();
			public object ConvertParameter(object parameter, Type type) => parameter;
		}

		/// <summary>
		/// xUnit creates a new class instance for each test, so each test gets a fresh tracker.
		/// </summary>
		private readonly ObjectProxyServices _services = new ObjectProxyServices(new PassThroughConverter(), new ObjectAccessor(), new ObjectProxyTracker(), NullLogger.Instance);

		private IObjectProxy CreateGreeter()
		{
			var builder = new ContainerBuilder();
			builder.RegisterType<Clock>();
			// one constructor argument from the host, the other from the container
			var proxyType = ObjectProxy.GetProxyType(typeof(Greeter).Assembly.GetName().Name, typeof(Greeter).FullName);
			// The proxy constructor takes the services, the container and the host's constructor
			// arguments, here only "Ada".
			return (IObjectProxy)Activator.CreateInstance(proxyType, _services, builder.Build(), new object[] { "Ada" }, null);
		}

		[Fact]
		public async Task MethodsPropertiesAndCallbacksRunThroughTheProxy()
		{
			var proxy = CreateGreeter();
			// A created proxy is registered with the tracker under its InstanceKey.
			Assert.Same(proxy, _services.ProxyTracker.GetProxy(proxy.InstanceKey));
			Assert.Contains("name", proxy.Properties);
			Assert.True(proxy.Methods["greetAsync"].IsAsync);
			Assert.False(proxy.Methods["add"].IsAsync);

			Assert.Equal(5, await proxy.InvokeMethod("add", new object[] { 2, 3 }));
			Assert.Equal("Hello, Ada", await proxy.InvokeMethod("greetAsync", new object[] { "Hello" }));
			// a parameter left out takes its default
			Assert.Equal("Hi, Ada!", await proxy.InvokeMethod("greet", new object[] { "Hi" }));

			await proxy.InvokeSet("name", "Grace");
			Assert.Equal("Grace", await proxy.InvokeGet("name"));

			// a JS function handed in as a delegate and called by .NET
			Func<object, Task<object>> jsFunction = o => Task.FromResult<object>($"asked {o}");
			// The delegate passes through the converter unchanged, and AskAsync calls it with the
			// current name.
			Assert.Equal("asked Grace", await proxy.InvokeMethod("askAsync", new object[] { jsFunction }));
		}

		[Fact]
		public async Task ProxyableResultsAndEventArgumentsComeBackAsProxies()
		{
			var proxy = CreateGreeter();
			var clockProxy = Assert.IsAssignableFrom<IObjectProxy>(await proxy.InvokeGet("clock"));
			Assert.Same(((Greeter)proxy.Instance).Clock, clockProxy.Instance);
			// the same instance reached again through the same parent gives the same proxy
			Assert.Same(clockProxy, await proxy.InvokeGet("clock"));

			object[] received = null;
			// An Action<Clock> event's arguments are just the clock, which arrives wrapped as a
			// proxy.
			proxy.InvokeAddEventHandler("Ticked", (key, args) => { received = args; return Task.FromResult<object>(null); });
			await proxy.InvokeMethod("tick", new object[0]);
			Assert.Same(((Greeter)proxy.Instance).Clock, Assert.IsAssignableFrom<IObjectProxy>(Assert.Single(received)).Instance);
		}

		[Fact]
		public async Task AnEventReachesItsHandlerUntilTheHandlerIsRemoved()
		{
			var proxy = CreateGreeter();
			var calls = 0;
			string lastKey = null;
			// For EventHandler<string>, the arguments are the sender and the value, so args[1] is
			// the new name.
			var key = proxy.InvokeAddEventHandler("Renamed", (k, args) => { calls++; lastKey = k; Assert.Equal("Bo", args[1]); return Task.FromResult<object>(null); });

			await proxy.InvokeMethod("rename", new object[] { "Bo" });
			// The handler is called with the key that adding it returned.
			Assert.Equal((1, key), (calls, lastKey));

			proxy.InvokeRemoveEventHandler(key);
			await proxy.InvokeMethod("rename", new object[] { "Bo" });
			// Once the handler is removed, a second rename leaves the call count at 1.
			Assert.Equal(1, calls);
		}

		[Fact]
		public async Task UnknownMembersAndTypesAreRefused()
		{
			var proxy = CreateGreeter();
			// Three arguments for the two-parameter add fault the returned task instead of
			// throwing at the call.
			await Assert.ThrowsAsync<InvalidOperationException>(() => proxy.InvokeMethod("add", new object[] { 1, 2, 3 }));
			// these two throw before any task is made
			Action setReadOnly = () => proxy.InvokeSet("clock", null);
			Action getMissing = () => proxy.InvokeGet("missing");
			Assert.Throws<InvalidOperationException>(setReadOnly);
			Assert.Throws<InvalidOperationException>(getMissing);
			Assert.Throws<InvalidOperationException>(() => proxy.InvokeAddEventHandler("Missing", (k, a) => null));
			// Asking for a proxy type of an unknown type name throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => ObjectProxy.GetProxyType(typeof(Greeter).Assembly.GetName().Name, "No.Such.Type"));
		}
	}
}
