using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Aml.Editor.PlugInManager.Loader
{
    /// <summary>
    /// Loads a plugin's assemblies in their own context so its dependencies resolve from the
    /// plugin's folder, except those the editor holds itself, which are shared.
    /// </summary>
    internal class PluginLoadContext : AssemblyLoadContext
    {
		private readonly AssemblyDependencyResolver _resolver;

		public PluginLoadContext(string pluginPath)
		{
			_resolver = new AssemblyDependencyResolver(pluginPath);
		}

		protected override Assembly Load(AssemblyName assemblyName)
		{
			// An assembly the editor holds itself (the contracts, the engine) is shared with the plug-in,
			// so that the plug-in's classes implement the editor's interfaces.
			try
			{
				return Default.LoadFromAssemblyName(assemblyName);
			}
			catch (IOException)
			{
			}
			string assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
			if (assemblyPath != null)
			{
				return LoadFromAssemblyPath(assemblyPath);
			}

			// Returning null lets the default context resolve the assembly, so shared framework
			// assemblies are not loaded twice.
			return null;
		}

		protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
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
