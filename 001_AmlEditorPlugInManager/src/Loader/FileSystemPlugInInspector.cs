using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.ViewModels;

namespace Aml.Editor.PlugInManager.Loader
{
    /// <summary>
    /// Finds plug-ins in a folder of assemblies, and copies a plug-in's folder into another.
    /// </summary>
    public static class FileSystemPlugInInspector
    {
        /// <summary>
        /// Loads the assemblies of the folder and its sub folders, each folder in a context of its own, and
        /// returns their public plug-in classes. Assemblies that can't be read are named in the report.
        /// </summary>
        public static List<Type> ScanAssembliesForExportedPlugInType(string folder, out StringBuilder report)
        {
            report = new StringBuilder();
            var pluginTypes = new List<Type>();
            var contexts = new Dictionary<string, PluginLoadContext>();
            foreach (var file in Directory.EnumerateFiles(folder, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    var directory = Path.GetDirectoryName(file);
                    if (!contexts.TryGetValue(directory, out var context))
                    {
                        contexts[directory] = context = new PluginLoadContext(file);
                    }
                    // By name, so that an assembly the editor holds is shared rather than loaded from the folder.
                    var assembly = context.LoadFromAssemblyName(AssemblyName.GetAssemblyName(file));
                    pluginTypes.AddRange(assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract
                        && typeof(IAMLEditorPlugin).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null));
                }
                catch (Exception e)
                {
                    report.AppendLine($"{file}: {e.Message}");
                }
            }
            return pluginTypes;
        }

        /// <summary>
        /// Copies the plug-in's folder (its DirPath, else the folder of its assembly) into a folder of the
        /// same name in the download folder, and records that folder as the plug-in's.
        /// </summary>
        public static bool CopyAssembliesForPlugIn(string sourceLocation, PluginViewModel plugin, string downloadFolder, out StringBuilder report)
        {
            report = new StringBuilder();
            var folder = string.IsNullOrEmpty(plugin.DirPath) ? Path.GetDirectoryName(plugin.FilePath) : plugin.DirPath;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                report.AppendLine($"{plugin.Name} not found in {sourceLocation}");
                return false;
            }
            var target = Path.Combine(downloadFolder, new DirectoryInfo(folder).Name);
            try
            {
                DirectoryCopy(folder, target, true);
            }
            catch (IOException e)
            {
                report.AppendLine($"{plugin.Name} could not be copied: {e.Message}");
                return false;
            }
            plugin.DownloadFolder = target;
            plugin.DirPath = target;
            return true;
        }

        /// <summary>
        /// Copies the files of the source folder into the target folder, replacing files of the same name, and
        /// with copySubDirs its sub folders too.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var source = new DirectoryInfo(sourceDirName);
            Directory.CreateDirectory(destDirName);
            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            }
            if (!copySubDirs) return;
            foreach (var directory in source.GetDirectories())
            {
                DirectoryCopy(directory.FullName, Path.Combine(destDirName, directory.Name), true);
            }
        }
    }
}
