/*
 * Finds AML Editor plug-ins on a NuGet feed or in a local folder, and installs a chosen one with
 * its dependencies into a plug-in folder. ReadPlugIns calls SearchNuGetPackages and turns the hits
 * that carry the core plug-in tag into view models. DownloadPlugIn asks for licence acceptance
 * where needed, calls DownloadPakage, then points the view model at the extracted folder.
 * DownloadPakage collects the dependency graph through the recursive GetPackageDependencies,
 * resolves it, extracts each package and copies the dependency DLLs next to the plug-in's own
 * DLLs. All of these steps match packages against one target framework, which the static
 * constructor sets once.
 */
using Aml.Editor.Logger;
using MahApps.Metro.IconPacks;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Packaging.Signing;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Resolver;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Loader;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Aml.Editor.PlugInManager.Loader
{
    public class NugetPluginInspector
    {
        /// <summary>
        /// The framework that all package work is matched against: the search filter, dependency
        /// resolution and the choice of which lib folder to keep.
        /// </summary>
        private static readonly NuGetFramework _nuGetFramework;


        static NugetPluginInspector()
        {

            // Parsed from its short folder name, so it names .NET 8 with the Windows 7.0 platform.
            _nuGetFramework = NuGetFramework.ParseFolder("net8.0-windows7.0");

        }
        /// <summary>
        /// Returns the plug-ins found at the source. On any failure Success is false and Result
        /// holds the list only as far as it was filled.
        /// </summary>
        public static async Task<Response<List<ViewModels.PluginViewModel>>> ReadPlugIns(Uri source)
        {
            List<ViewModels.PluginViewModel> plugins = new();
            try
            {
                // Only a file URI is checked up front, so a missing local folder gets a clear "not
                // found" message; remote feeds are left to fail in the search.
                if (source.IsAbsoluteUri && source.Scheme == Uri.UriSchemeFile)
                {
                    if (!Directory.Exists(source.LocalPath))
                        return new Response<List<ViewModels.PluginViewModel>>() { Success = false, Result = plugins, Message = source.OriginalString + " not found." };

                }

                // The search term narrows the results on the feed side; the tag check below
                // decides what counts as a plug-in.
                Response<IEnumerable<IPackageSearchMetadata>> r =
                        await SearchNuGetPackages(source, "AMLEditor", CancellationToken.None);
                if (r.Success)
                {            
                    // Tags is a single string, so this is a substring test: a package tagged
                    // "AMLEditorPlugin.Core.Extra" would also pass, and a package with no tags is
                    // dropped.
                    plugins.AddRange(r.Result.Where(package => package.Tags?.Contains("AMLEditorPlugin.Core") == true).Select(package => ViewModels.PluginViewModel.CreateFromNugetPackage(package)));
                    return new Response<List<ViewModels.PluginViewModel>>() { Success = true, Result = plugins, Message = null };

                }
                else
                    return new Response<List<ViewModels.PluginViewModel>>() { Success = false, Result = plugins, Message = r.Message };

            }
            catch (Exception e)
            {
                // The inner exception's message is appended so that a wrapped cause is shown too;
                // with no inner exception the message just ends in a space.
                return new Response<List<ViewModels.PluginViewModel>>()
                {
                    Success = false,
                    Result = plugins,
                    Message = e.Message + " " + e.InnerException?.Message
                };

            }
      
        }
        /// <summary>
        /// Queries one source over the NuGet v3 protocol and returns at most 40 matches, prerelease
        /// versions included. On failure the result is empty and the message carries the exception
        /// text.
        /// </summary>
        public static async Task<Response<IEnumerable<IPackageSearchMetadata>>> SearchNuGetPackages(Uri packageSource, string term, CancellationToken token)
        {
            try
            {
                NugetLogger logger = new NugetLogger();

                // Only the v3 core providers are registered, so the source is reached only through
                // the resources these providers supply.
                var providers = new List<Lazy<INuGetResourceProvider>>();
                providers.AddRange(Repository.Provider.GetCoreV3());  // Add v3 API support

                // OriginalString passes the source text as it was given, not the escaped form of
                // the Uri.
                var privateRepository = new SourceRepository(new PackageSource(packageSource.OriginalString), providers);

                var filter = new SearchFilter(includePrerelease: true)
                {
                    SupportedFrameworks = new List<string>() { _nuGetFramework.DotNetFrameworkName }
                };
                var searchResource = await privateRepository.GetResourceAsync<PackageSearchResource>();
                // Skip 0 and take 40 ask for a single page from the top, so any matches beyond the
                // first 40 are not returned.
                IEnumerable<IPackageSearchMetadata> result = await searchResource.SearchAsync(term, filter, 0, 40, logger, token);

                return new Response<IEnumerable<IPackageSearchMetadata>>() { Result = result, Success = true, Message = null };
            }
            catch (Exception e)
            {
                // Result is an empty sequence rather than null, so callers can enumerate it
                // without a check.
                return new Response<IEnumerable<IPackageSearchMetadata>>() { Result = Enumerable.Empty<IPackageSearchMetadata>(), Success = false, Message = "Failed to search NUGET source " + e.Message + " " + e.InnerException?.Message };
            }

        }

        /// <summary>
        /// Installs the plug-in and on success returns the same view model, possibly with
        /// DownloadFolder and DirPath set. Every failure, a rejected licence included, returns
        /// Success false with a null Result.
        /// </summary>
        internal static async Task<Response<ViewModels.PluginViewModel>> DownloadPlugIn(Uri uri, ViewModels.PluginViewModel plugin, string plugInFolder)
        {
            try
            {
                if (plugin.MetaData.RequireLicenseAcceptance)
                {
                    bool accepted = true;
                    // Invoke runs the dialog on the UI thread and blocks until it closes, so
                    // accepted is settled when it is read below. Without a dispatcher the dialog
                    // is skipped and accepted stays true.
                    PlugInManager.ViewModels.PluginManagerViewModel.Instance.PluginManagerView.Dispatcher?.Invoke(() =>
                    {
                        var licenseViewModel = new PlugInManager.ViewModels.PluginLicenseViewModel();
                        licenseViewModel.PluginList = new List<ViewModels.PluginViewModel>() { plugin };
                        var l = new Views.PluginLicenseDisclaimerWindow(licenseViewModel) { Owner = PlugInManager.ViewModels.PluginManagerViewModel.Instance.PluginManagerView };
                        l.ShowDialog();
                        if (licenseViewModel.Result != System.Windows.Forms.DialogResult.OK)
                        {
                            accepted = false;
                        }

                    });

                    if (!accepted)
                        return new Response<ViewModels.PluginViewModel>() { Result = null, Success = false, Message = "License rejected" };

                }

                try
                {
                    // A false result from the download is reported as a framework mismatch; an
                    // exception is reported as a download failure with its message.
                    if (!await DownloadPakage(plugin.MetaData, uri, plugInFolder))
                        return new Response<ViewModels.PluginViewModel>() { Result = null, Success = false, Message = "Package " + plugin.MetaData.Identity.Id + " not available for current framework" };
                }
                catch (Exception e)
                {

                    return new Response<ViewModels.PluginViewModel>() { Result = null, Success = false, Message = "Package " + plugin.MetaData.Identity.Id + " download failed: " + e.Message };
                }

                // Takes the package folder named by the id and the version, so another package
                // sharing that prefix does not match.
                DirectoryInfo? directoryInfo = new DirectoryInfo(plugInFolder).EnumerateDirectories(plugin.MetaData.Identity.Id + ".*")
                    .FirstOrDefault(d => NuGetVersion.TryParse(d.Name.Substring(plugin.MetaData.Identity.Id.Length + 1), out var version) && version == plugin.MetaData.Identity.Version);
                // Example: id "A.B" at version 1.0.0 matches folder "A.B.1.0.0", because the text
                // after "A.B." parses to 1.0.0. Folder "A.B.C.2.0.0" leaves "C.2.0.0", which does
                // not parse. If no folder matches, the paths stay unset and success is still
                // returned.
                if (directoryInfo != null)
                {
                    // A Content folder in the package is merged into each lib/Net* folder and then
                    // removed, so its files sit beside the plug-in's DLLs. In that case only the
                    // fallback below can set the paths.
                    var contentFolder = directoryInfo.EnumerateDirectories("Content").FirstOrDefault();
                    if (contentFolder != null)
                    {
                        var dotNetDir = directoryInfo.EnumerateDirectories(@"lib/Net*");
                        foreach (var dir in dotNetDir)
                        {
                            FileSystemPlugInInspector.DirectoryCopy(contentFolder.FullName, dir.FullName, true);
                        }
                        Directory.Delete(contentFolder.FullName, true);
                    }
                    else
                    {
                        // Without a Content folder, the plug-in's paths point at the first
                        // lib/Net* folder found.
                        var dotNetDir = directoryInfo.EnumerateDirectories(@"lib/Net*").FirstOrDefault();
                        if (dotNetDir != null)
                        {
                            plugin.DownloadFolder = dotNetDir.FullName;
                            plugin.DirPath = dotNetDir.FullName;
                        }
                    }

                    // When FilePath is empty, DownloadFolder and DirPath are reset to the package
                    // root, replacing any lib folder set above.
                    if (string.IsNullOrEmpty(plugin.FilePath))
                    {
                        plugin.DownloadFolder = directoryInfo.FullName;
                        plugin.DirPath = directoryInfo.FullName;
                    }

                }

            }
            catch (Exception e)
            {

                return new Response<ViewModels.PluginViewModel>() { Result = null, Success = false, Message = "Package " + plugin.MetaData.Identity.Id + " download failed: " + e.Message + " " + e.InnerException?.Message };
            }

            return new Response<ViewModels.PluginViewModel>() { Result = plugin, Success = true, Message = null };

        }
        /// <summary>
        /// Reports whether a v3 repository can be created from the URI's text; any exception from
        /// the factory yields false.
        /// </summary>
        internal static bool IsLocalFeed(Uri uri)
        {
            try
            {

                return NuGet.Protocol.Core.Types.Repository.Factory.GetCoreV3(uri.ToString()) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves the package's dependency graph against the configured feed and the given
        /// source. It extracts each resolved package under plugInFolder unless that package's
        /// folder already exists, then gathers all dependency DLLs into the root package's DLL
        /// folder. It returns true when it completes, and failures come out as exceptions.
        /// </summary>
        private static async Task<bool> DownloadPakage(IPackageSearchMetadata metadata, Uri uri, string plugInFolder)
        {


            NugetLogger logger = new NugetLogger();

   
            string packageId = metadata.Identity.Id;    
            NuGetVersion packageVersion = metadata.Identity.Version;

       

            // The default NuGet settings supply the client policy that governs signature checks
            // during extraction.
            ISettings settings = Settings.LoadDefaultSettings(null);
            CancellationToken cancellationToken = CancellationToken.None;

            // Entries are compared by id and version only, so a package found on two feeds is
            // stored once, from the first feed that resolved it.
            var availablePackages = new HashSet<SourcePackageDependencyInfo>(PackageIdentityComparer.Default);
            // Holds the configured feed and the given URI; as a HashSet, it keeps an identical URI
            // string only once.
            var feeds = new HashSet<string> { Aml.Editor.PluginManager.Properties.Settings.Default.NuGetFeed, uri.ToString() };
            var sourceRepositories = new List<SourceRepository>();
            foreach (string feed in feeds)
            {
                SourceRepository sourceRepository = Repository.Factory.GetCoreV3(feed);
                sourceRepositories.Add(sourceRepository);
            }



            using (SourceCacheContext cacheContext = new SourceCacheContext())
            {
                 
                // Fills availablePackages with the requested package and every dependency
                // reachable at each range's minimum version.
                await GetPackageDependencies(new PackageIdentity(packageId, packageVersion), _nuGetFramework, cacheContext, logger, sourceRepositories, availablePackages);

                // Uses the lowest dependency behaviour with the requested id as the only target.
                // No required ids, packages.config entries or preferred versions constrain the
                // result.
                var resolverContext = new PackageResolverContext(
                    DependencyBehavior.Lowest,
                    new [] { packageId },
                    Enumerable.Empty<string>(),
                    Enumerable.Empty<PackageReference>(),
                    Enumerable.Empty<PackageIdentity>(),
                    availablePackages,
                    sourceRepositories.Select(r => r.PackageSource),
                    logger);

                var resolver = new PackageResolver();
                // Each resolved identity is mapped back to its collected entry, which carries the
                // Source repository used for the download; Single relies on the set holding one
                // entry per identity.
                var packagesToInstall = resolver.Resolve(resolverContext, CancellationToken.None)
                                                .Select(p => availablePackages.Single(x => PackageIdentityComparer.Default.Equals(x, p)));

                // Side-by-side paths put each package under "Id.Version", the same pattern the
                // folder names built below follow.
                var packagePathResolver = new PackagePathResolver(Path.GetFullPath(plugInFolder), true);
                // Files mode writes the package content without keeping the package archive, and
                // XML doc files are skipped.
                var packageExtractionContext = new PackageExtractionContext(
                    PackageSaveMode.Files,
                    XmlDocFileSaveMode.None,
                    ClientPolicyContext.GetClientPolicy(settings, logger),
                    logger);

                var frameworkReducer = new FrameworkReducer();

       

                var installDirectories = new List<string>();
                string? rootDirectory = null;
                foreach (SourcePackageDependencyInfo packageToInstall in packagesToInstall)
                {
                    var installPath = packagePathResolver.GetInstalledPath(packageToInstall);
                    var nupkgDir = string.Empty;
                    // Example: plugInFolder "plugins" and package Foo 1.2.0 give the full path of
                    // "plugins\Foo.1.2.0". OriginalVersion keeps the version text as it was
                    // written.
                    if (packageToInstall.HasVersion)
                    {
                        var d = packageToInstall.Version.OriginalVersion;
                        nupkgDir = Path.Combine(Path.GetFullPath(plugInFolder), packageToInstall.Id + "." + d);
                    }
                    else
                    {
                        nupkgDir = Path.Combine(Path.GetFullPath(plugInFolder), packageToInstall.Id);
                    }

                    installDirectories.Add(nupkgDir);
                    // The id match ignores case, as NuGet ids do. This folder is where the
                    // dependency DLLs are copied to.
                    if (string.Equals(packageToInstall.Id, packageId, StringComparison.OrdinalIgnoreCase))
                        rootDirectory = nupkgDir;

                    // An existing folder is taken as already installed, so nothing is downloaded,
                    // extracted or pruned for it.
                    if (!Directory.Exists(nupkgDir))
                    {
                        // The download goes through the repository that resolved this package,
                        // into the system temp folder.
                        DownloadResource downloadResource = await packageToInstall.Source.GetResourceAsync<DownloadResource>(CancellationToken.None);
                        DownloadResourceResult downloadResult = await downloadResource.GetDownloadResourceResultAsync(
                            packageToInstall,
                            new PackageDownloadContext(cacheContext),
                            Path.GetTempPath(),
                            logger, CancellationToken.None);

                        await PackageExtractor.ExtractPackageAsync(
                               downloadResult.PackageSource,
                               downloadResult.PackageStream,
                               packagePathResolver,
                               packageExtractionContext,
                               cancellationToken,
                               default(Guid));

                        var allFrameworks = downloadResult.PackageReader.GetLibItems();
                        // Picks the lib target framework closest to net8.0-windows7.0; the result
                        // is null when none is compatible.
                        var nearest = frameworkReducer.GetNearest(_nuGetFramework, allFrameworks.Select(x => x.TargetFramework));

                        // All other lib framework folders are deleted, leaving only the nearest
                        // one; with no compatible framework, every folder is kept.
                        if (nearest != null)
                        {
                            var dir = packagePathResolver.GetInstallPath(packageToInstall);
                            foreach (var lib in allFrameworks.Where(x => !x.TargetFramework.Equals(nearest)))
                            {
                                Directory.Delete(Path.Combine(dir, @"lib\" + lib.TargetFramework.GetShortFolderName()), true);
                            }
                        }


                    }
                }
                // The root package directory is the one recorded for the package whose id equals
                // the requested package id.
                installDirectories.Remove(rootDirectory);
                // The first DLL found anywhere under the root package folder fixes the target
                // folder for the copy.
                var rootLibDirectory = Path.GetDirectoryName(Directory.EnumerateFiles(rootDirectory, "*.dll", SearchOption.AllDirectories).First());
                // Every DLL from every dependency folder is copied flat into that folder,
                // overwriting files of the same name, so a package handled later wins a name
                // clash.
                foreach (var dir in installDirectories)
                {
                    var files = Directory.EnumerateFiles(dir, "*.dll", SearchOption.AllDirectories).ToList();
                    foreach (var file in files)
                    {
                        string destFileName = Path.Combine(rootLibDirectory, Path.GetFileName(file));
                        File.Copy(file, destFileName, true);
                    }
                }



                return true;
            }


        }

        /// <summary>
        /// Walks the dependency graph depth first across all repositories. A package already in the
        /// set is not resolved again, which also stops cycles.
        /// </summary>
        private static async Task GetPackageDependencies(PackageIdentity package, NuGetFramework framework, SourceCacheContext cacheContext, NugetLogger logger, IEnumerable<SourceRepository> repositories, ISet<SourcePackageDependencyInfo> availablePackages)
        {
            if (availablePackages.Contains(package)) return;

            // Every repository is asked, so a package missing from one feed may still be found on
            // another; a repository that cannot resolve it returns null and is passed over.
            foreach (var sourceRepository in repositories)
            {
                DependencyInfoResource dependencyInfoResource = await sourceRepository.GetResourceAsync<DependencyInfoResource>();
                SourcePackageDependencyInfo dependencyInfo = await dependencyInfoResource.ResolvePackage(
                    package, framework, cacheContext, logger, CancellationToken.None);

                if (dependencyInfo == null) continue;

                availablePackages.Add(dependencyInfo);
                // Each dependency is followed at the lowest version its range allows.
                foreach (var dependency in dependencyInfo.Dependencies)
                    await GetPackageDependencies(new PackageIdentity(dependency.Id, dependency.VersionRange.MinVersion), framework, cacheContext, logger, repositories, availablePackages);
            }
        }


        /// <summary>
        /// A project context whose log and error methods discard everything, and whose execution
        /// context and source control provider are null.
        /// </summary>
        public class ProjectContext : NuGet.ProjectManagement.INuGetProjectContext
        {
            public NuGet.ProjectManagement.NuGetActionType ActionType { get; set; }

            public NuGet.ProjectManagement.ExecutionContext ExecutionContext => null;

            public Guid OperationId { get; set; }
            public System.Xml.Linq.XDocument OriginalPackagesConfig { get; set; }
            public PackageExtractionContext PackageExtractionContext { get; set; }

            public NuGet.ProjectManagement.ISourceControlManagerProvider SourceControlManagerProvider => null;

            public void Log(NuGet.ProjectManagement.MessageLevel level, string message, params object[] args)
            {

            }

            public void Log(ILogMessage message)
            {

            }

            public void ReportError(string message)
            {

            }

            public void ReportError(ILogMessage message)
            {

            }

            public NuGet.ProjectManagement.FileConflictAction ResolveFileConflict(string message)
            {
                // Answers every file conflict with IgnoreAll, without asking the user.
                return NuGet.ProjectManagement.FileConflictAction.IgnoreAll;
            }

        }






    }
}
