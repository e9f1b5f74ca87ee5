/*
 * Loads a plugin assembly into its own unloadable load context, checks that its public key token
 * matches the one on the assembly running this code, then creates the first type in it that
 * implements IServiceBase. After the token check, every assembly the plugin references is loaded
 * eagerly through the overridden Load, which requires each resolved file to carry the name and
 * public key token that the reference asks for. Managed references that the plugin's own
 * dependency manifest cannot resolve, and native libraries it cannot resolve, fall back to the
 * default context.
 */
using Briredex.Updater.ServiceBase;

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Briredex.Updater.ServiceLoader
{
    /// <summary>
    /// Each instance is bound to one plugin path, and the resolver reads that plugin's dependency
    /// manifest.
    /// </summary>
    class ServiceBaseLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver;
        private readonly string _pluginPath;

        /// <summary>
        /// Being collectible is what lets ServiceBaseLoader call Unload on an old context before it
        /// loads a newer plugin.
        /// </summary>
        public ServiceBaseLoadContext(string pluginPath) : base(isCollectible: true)
        {
            _pluginPath = pluginPath;
            _resolver = new AssemblyDependencyResolver(pluginPath);
        }

        /// <summary>
        /// The first type from GetTypes that IServiceBase accepts is instantiated through its
        /// parameterless constructor, and any later matches are ignored.
        /// </summary>
        public IServiceBase LoadServiceBase()
        {
            var assembly = LoadFromAssemblyPath(_pluginPath);

            // Referenced assemblies are loaded here only when the token check passes, so a plugin
            // that fails the check never has its dependencies pulled in.
            if (!ValidateEntryAssemblyToken(assembly))
                throw new TypeLoadException("Application Signing Error Assembly token does not match Example Vendor Public Token.");

            var types = assembly.GetTypes();
            foreach (Type type in types)
            {
                if (typeof(IServiceBase).IsAssignableFrom(type))
                {
                    return Activator.CreateInstance(type) as IServiceBase;
                }
            }

            throw new TypeLoadException("IServiceBase implementation not found in target assembly.");
        }

        private bool ValidateEntryAssemblyToken(Assembly entryAssembly)
        {
            var currentExecutionToke = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
            if (!ValidateAssemblyToken(entryAssembly, currentExecutionToke))
            {
                return false;
            }

            //This is the side load portion
            LoadReferencedAssembly(entryAssembly);

            return true;
        }

        /// <summary>
        /// The walk is depth-first over the reference graph, and each name goes through Load. When
        /// Load returns null because the default context should supply the name, the recursion
        /// stops on that branch.
        /// </summary>
        private void LoadReferencedAssembly(Assembly? assembly)
        {
            if (assembly == null)
                return;

            var assemblies = assembly.GetReferencedAssemblies();
            foreach (var assemblyName in assemblies)
            {
                var resolvedAssembly = Load(assemblyName);
                LoadReferencedAssembly(resolvedAssembly);
            }
        }

        /// <summary>
        /// The check fails on a null assembly, or when the token lengths differ. Otherwise it
        /// passes only when every byte matches in order.
        /// </summary>
        private bool ValidateAssemblyToken(Assembly? assembly, byte[] publicToken)
        {
            var assemblyToken = assembly?.GetName()?.GetPublicKeyToken();
            if (publicToken.Length != assemblyToken?.Length)
                return false;

            for (int index = 0; index < assemblyToken.Length; ++index)
            {
                if (publicToken[index] != assemblyToken[index])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// An assembly found through the manifest is still rejected if its simple name or public
        /// key token differs from the reference. That stops a renamed or re-signed file from being
        /// loaded in its place.
        /// </summary>
        protected override Assembly Load(AssemblyName assemblyName)
        {
            var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            if (assemblyPath != null)
            {
                var requestedAssembly = LoadFromAssemblyPath(assemblyPath);
                if (requestedAssembly.GetName().Name != assemblyName.Name)
                    throw new TypeLoadException("Assembly name does not match manifest requested assembly name.");

                if (!ValidateAssemblyToken(requestedAssembly, assemblyName.GetPublicKeyToken()))
                    throw new TypeLoadException("Assembly token does not match manifest requested assembly token.");

                return requestedAssembly;
            }

            //This will allow the core to provide dependencies on the rest of the
            //app, but will keep isolation of the servicebase from the rest the core
            return null;
        }

        protected override IntPtr LoadUnmanagedDll(String unmanagedDllName)
        {
            string libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            if (libraryPath != null)
            {
                return LoadUnmanagedDllFromPath(libraryPath);
            }

            return IntPtr.Zero;
        }
    }
}
