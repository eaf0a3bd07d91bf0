/*
 * Finds plug-ins published in a GitHub repository and installs them by downloading and unpacking
 * their zip archives. ReadPlugIns lists each plug-in directory under "PlugIns" on the "master"
 * branch and builds a PluginViewModel from each directory's XML metadata, with FilePath set to the
 * zip's download link. DownloadPlugIn later passes that link to DownloadPluginFile, which clears a
 * target subfolder, extracts the archive into it and stores Metadata.xml beside it. The rate-limit
 * counters are static, so every instance shares one request budget: IsReady gates each entry point
 * and NotifyRateLimit reports a depleted budget.
 */
using Aml.Editor.PlugInManager.ViewModels;
using Octokit;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Aml.Editor.PlugInManager.Loader
{
    /// <summary>
    /// Verify available PlugIns in GitHub repository
    /// the rate limit is tracked to avoid getting locked out by exceeding access frequency
    /// </summary>
    public class GitHubPluginInspector
    {
        /// <summary>
        /// Splitting on backslash and colon leaves the directory's last segment:
        /// "C:\store\MyPlugin\MyPlugin.zip" gives "MyPlugin".
        /// </summary>
        private static readonly string[] Separator = { "\\", @":" };

        /// <summary>
        /// Outcome of one download; Folder is the directory the archive was extracted into.
        /// </summary>
        public class DownloadResult
        {
            public bool Success { get; set; }
            public string Folder { get; set; }
            public string Message { get; set; }
        }

        private readonly GitHubClient _client;
        private readonly string _source;

        /// <summary>
        /// Null until the first listing reads the API's rate-limit info; while null,
        /// NotifyRateLimit never reports a limit.
        /// </summary>
        private static int? _howManyRequestsDoIHaveLeft;
        /// <summary>
        /// Set once a rate-limit message has been produced so that it is not repeated until IsReady
        /// succeeds again.
        /// </summary>
        private static bool _notified;
        private static DateTimeOffset? _whenDoesTheLimitReset;

        public GitHubPluginInspector(Uri source)
        {
#pragma warning disable SYSLIB0040 // Type or member is obsolete
            // GitHub's API requires a product header; the given URI is passed to the client as its
            // base address.
            _client = new GitHubClient(new ProductHeaderValue("AutomationML-Editor"), source);
#pragma warning restore SYSLIB0040 // Type or member is obsolete
            _source = source.OriginalString;
        }

        /// <summary>
        /// Returns a failed result with the rate-limit message while the budget is exhausted; any
        /// exception becomes a failed result rather than propagating.
        /// </summary>
        internal async System.Threading.Tasks.Task<DownloadResult> DownloadPlugIn(PluginViewModel plugin, string plugInFolder)
        {
            if (!IsReady())
            {
                NotifyRateLimit(out string message);
                return new DownloadResult { Message = message, Success = false };
            }

            try
            {
                string folder = plugInFolder;
                var result = await DownloadPluginFile(plugin.FilePath, folder);
                if (result.Success)
                {
                    // Recorded so that a later removal or staged update finds the plug-in's folder.
                    plugin.DownloadFolder = plugin.DirPath = result.Folder;
                    DirectoryInfo d = new DirectoryInfo(folder);
                    // Searches only the top level of plugInFolder for an entry named like the
                    // link's file name: a link ending "/X.zip" matches "X.zip".
                    FileSystemInfo? info = d.EnumerateFileSystemInfos(Path.GetFileName(plugin.FilePath))
                        .FirstOrDefault();
                    if (info != null)
                    {
                        // for later download
                        plugin.FilePath = info.FullName;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                return new DownloadResult { Message = $"error accessing plugIn store at {_source}:\n{e.Message}", Success = false };
            }
        }

        public static bool IsReady()
        {
            // Blocks only while the reset time has not yet arrived and the remaining count is
            // exactly zero; an unknown reset time or remaining count lets calls through.
            if (_whenDoesTheLimitReset.HasValue
                && DateTimeOffset.UtcNow - _whenDoesTheLimitReset <= TimeSpan.Zero
                && _howManyRequestsDoIHaveLeft == 0)
            {
                return false;
            }

            // reset notification, otherwise at most one message per session 
            _notified = false;
            return true;
        }

        public async System.Threading.Tasks.Task<DownloadResult> DownloadPluginFile(string downloadLink, string folder)
        {
            // Folder starts as the given folder, so a link with no usable directory segment is
            // extracted straight into it.
            var result = new DownloadResult { Message = "", Folder = folder };

            // determine file store
            var folderName = Path.GetDirectoryName(downloadLink)?
                .Split(Separator, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

            if (!string.IsNullOrEmpty(folderName))
            {
                folder = Path.Combine(folder, folderName);
                result.Folder = folder;
                // Emptying the folder removes the previous install, since ExtractToDirectory
                // throws when a file it would write already exists.
                var dirInfo = Directory.CreateDirectory(folder);
                // cleanup target folder 
                foreach (var file in dirInfo.GetFiles())
                {
                    file.Delete();
                }

                foreach (var subDirectory in dirInfo.GetDirectories())
                {
                    subDirectory.Delete(true);
                }
            }

            using var client = new HttpClient();
            try
            {
                var dl = await client.GetByteArrayAsync(downloadLink);
                using var stream = new MemoryStream(dl);
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    // The archive leaves the stream open; the stream is disposed by its own using
                    // declaration.
                    using var archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
                    // Extract the zip file to the target directory
                    archive.ExtractToDirectory(folder);
                }
                // Success is set before the metadata step, which can still switch it back to false
                // although the archive is already extracted.
                result.Success = true;

                // read meta-data
                try
                {
                    // Replace swaps every occurrence of the file name: ".../Foo/Foo.zip" becomes
                    // ".../Foo/Metadata.xml".
                    var metaDataLink = downloadLink.Replace(Path.GetFileName(downloadLink), "Metadata.xml");
                    var meta = await client.GetByteArrayAsync(metaDataLink);
                    using var ms = new MemoryStream(meta);
                    var xd = new XmlDocument();
                    ms.Seek(0, SeekOrigin.Begin);
                    // Loading into an XmlDocument before saving means only metadata that parses as
                    // XML is written to disk.
                    xd.Load(ms);
                    xd.Save(Path.Combine(folder, @"Metadata.xml"));
                }
                catch (Exception e)
                {
                    result.Message = $"error reading plugIn meta data from {_source}:\n{e.Message}";
                    result.Success = false;
                }
            }
            catch (Exception e)
            {
                result.Message = $"error download plugIn meta data from {_source}:\n{e.Message}";
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Returns whatever was gathered before a rate-limit stop or an exception, with message
        /// explaining the stop; the list is empty when IsReady fails.
        /// </summary>
        public List<PluginViewModel> ReadPlugIns(out string message)
        {
            var result = new List<PluginViewModel>();

            message = "";

            if (!IsReady())
            {
                NotifyRateLimit(out message);
                return result;
            }

            try
            {
                // The callback is registered process-wide on ServicePointManager, so it applies to
                // connections beyond this class.
                ServicePointManager.ServerCertificateValidationCallback +=
                    ValidateRemoteCertificate;

                // Blocks on the task; each entry of the returned listing is one plug-in directory.
                var folder = this._client.Repository.Content.GetAllContentsByRef(125719807, "PlugIns", "master").Result;

                // update messages
                var lastCall = this._client.GetLastApiInfo();
                // decrease counter
                _howManyRequestsDoIHaveLeft = lastCall?.RateLimit?.Remaining;
                // Only this listing call refreshes the counters from the server; the loop below
                // counts further requests down locally.
                _whenDoesTheLimitReset = lastCall?.RateLimit?.Reset;

                var serializer = new DataContractSerializer(typeof(PluginViewModel));

                foreach (var plugInData in folder)
                {
                    var content = _client.Repository.Content.GetAllContents(125719807, plugInData.Path).Result;
                    // Decrementing a null count leaves it null, so without server info the loop
                    // never stops for rate limits.
                    _howManyRequestsDoIHaveLeft = _howManyRequestsDoIHaveLeft - 1;
                    if (NotifyRateLimit(out message))
                    {
                        return result;
                    }

#pragma warning disable CS8600
                    // The first zip link in the directory becomes the plug-in's download link and
                    // the first XML link its metadata source.
                    var download = content.FirstOrDefault(c => !string.IsNullOrEmpty(c.DownloadUrl)
                            && c.DownloadUrl.EndsWith(".zip"));
#pragma warning restore CS8600
#pragma warning disable CS8600
                    var meta = content.FirstOrDefault(c => !string.IsNullOrEmpty(c.DownloadUrl)
                            && c.DownloadUrl.EndsWith(".xml"));
#pragma warning restore CS8600
                    if (meta != null)
                    {
                        // some mor queries
                        var metaData = _client.Repository.Content.GetAllContents(125719807, meta.Path).Result;
                        _howManyRequestsDoIHaveLeft = _howManyRequestsDoIHaveLeft - 1;

                        // create 
                        if (metaData.Count == 1 && metaData[0].Content != null)
                        {
                            var settings = new XmlReaderSettings
                            {
                                IgnoreComments = true,
                                IgnoreWhitespace = true
                            };
                            using var reader = XmlReader.Create(new StringReader(metaData[0].Content), settings);
                            PluginViewModel? model = serializer.ReadObject(reader) as PluginViewModel;
                            if (model != null)
                            {
                                // Left null when the directory contains no zip file.
                                model.FilePath = download?.DownloadUrl;
                            }

                            result.Add(model);
                        }
                        // Checked after the metadata request so that a budget reaching zero stops
                        // the scan before the next directory.
                        if (NotifyRateLimit(out message))
                        {
                            return result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = $"error accessing plugIn store at {_source}:\n{e.Message}";
            }

            return result;
        }

        /// <summary>
        /// Returns true whenever the remaining count is exactly zero, but fills message only on the
        /// first such call after IsReady last succeeded.
        /// </summary>
        private static bool NotifyRateLimit(out string message)
        {
            message = "";
            if (_howManyRequestsDoIHaveLeft != 0)
            {
                // not yet!
                return false;
            }

            if (_notified)
            {
                // already notified
                return true;
            }
            _notified = true;
            // Remaining wait until the reset, added to local time so the message shows a local
            // clock time.
            var timeToWait = _whenDoesTheLimitReset - DateTimeOffset.UtcNow;
            message = $" Access to system plugIn store currently not possible. Try again at {DateTime.Now + timeToWait}";

            return true;
        }

        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {
            // Only a valid, signed certificate is accepted.
            return policyErrors == SslPolicyErrors.None;
        }
    }
}
