using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aml.Editor.Logger;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Loader;
using Aml.Editor.PlugInManager.ViewModels;

namespace Aml.Editor.PlugInManager.AssemblyLoader
{
    /// <summary>
    /// Loads the plug-ins of the plug-in folder, each folder of assemblies in its own PluginLoadContext, into
    /// the manager's Plugins.
    /// </summary>
    public class PluginLoader
    {
        private readonly HashSet<string> _loadedAssemblies = new(StringComparer.OrdinalIgnoreCase);

        public static PluginLoader Instance { get; } = new();

        /// <summary>
        /// Loads the installed plug-ins; the editor calls it once at start.
        /// </summary>
        public static void LoadPlugins() => Instance.Reload();

        /// <summary>
        /// Loads the plug-ins of the plug-in folder that are not loaded yet and not removed in this session.
        /// They are created and added on the main window's thread.
        /// </summary>
        public void Reload()
        {
            if (!Directory.Exists(PluginManagerViewModel.PlugInFolder)) return;
            var pluginTypes = FileSystemPlugInInspector.ScanAssembliesForExportedPlugInType(PluginManagerViewModel.PlugInFolder, out _)
                .Where(t => !_loadedAssemblies.Contains(t.Assembly.Location) && !PluginManagerViewModel.IsAssemblyOfUnUsedPlugin(t.Assembly.Location))
                .ToList();
            void AddPlugins()
            {
                foreach (var pluginType in pluginTypes)
                {
                    try
                    {
                        var plugin = (IAMLEditorPlugin)Activator.CreateInstance(pluginType);
                        PluginManagerViewModel.Instance.Plugins.Add(new PluginManagerViewModel.AMLPlugin(plugin, PluginViewModel.CreateFromPluginInspector(pluginType)));
                    }
                    catch (Exception e)
                    {
                        LoggerService.GetTextLogger()?.WriteException(e);
                    }
                }
                _loadedAssemblies.UnionWith(pluginTypes.Select(t => t.Assembly.Location));
            }
            if (PluginManagerViewModel.UIDispatcher is { } dispatcher)
                dispatcher.Invoke(AddPlugins);
            else
                AddPlugins();
        }
    }
}
