/*
 * Downloads AutomationML content from a link and parses it into CAEX documents. A link ending in
 * ".zip" is read as an archive and each suitable ".aml" entry in it is parsed; a link ending in
 * ".aml" gives a single document. An empty link or any other ending gives an empty list without a
 * download, and a failed download is reported through the start page view model.
 */
using Aml.Editor.PlugInManager.Web;
using Aml.Editor.ViewModels;
using Aml.Engine.CAEX;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Aml.Editor.Util
{
    internal class AMLDownloader
    {
        internal async Task<List<CAEXDocument>> DownloadAml(string downloadLink, CancellationToken ct = default)
        {
            // EndsWith below is case-sensitive, so a link ending in ".AML" or followed by a query
            // string falls through to the empty result.
            if (string.IsNullOrEmpty(downloadLink))
            {
                return [];
            }

            if (downloadLink.EndsWith(".zip"))
            {
                // The parser and a failure callback are handed to WebAccess, which calls one of
                // them; the callback reports the link as not reachable.
                return await WebAccess.DownloadStream(downloadLink, LoadZipContent,
                        () =>
                        {
                            StartPageViewModel.AccessToLinkedDataNotPossible(downloadLink);
                            return;
                        }).ConfigureAwait(false);
            }

            if (downloadLink.EndsWith(".aml"))
            {
                return await WebAccess.DownloadStream(downloadLink, LoadAMLFile,
                                        () =>
                                        {
                                            StartPageViewModel.AccessToLinkedDataNotPossible(downloadLink);
                                            return;
                                        }).ConfigureAwait(false);
            }

            return [];
        }

        private List<CAEXDocument> LoadAMLFile(Stream data)
        {
            CAEXDocument doc = CAEXDocument.LoadFromStream(data, false);

            return [doc];
        }

        private List<CAEXDocument> LoadZipContent(Stream data)
        {
            List<CAEXDocument> documents = [];
            // leaveOpen is true, so disposing the archive leaves the downloaded stream open for
            // its owner to close.
            using var archive = new ZipArchive(data, ZipArchiveMode.Read, true);
            foreach (var entry in archive.Entries.Where(entry => entry.Name.EndsWith(".aml")))
            {
                // Name is the entry's file name without its folder path, so entries in subfolders
                // are included; names containing invalid file-name characters are skipped.
                if (entry.Name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    using MemoryStream ms = new();
                    entry.Open().CopyTo(ms);
                    // Rewinds after copying so that LoadFromStream reads the entry from its start.
                    ms.Position = 0;
                    var doc = CAEXDocument.LoadFromStream(ms, false);
                    documents.Add(doc);
                }
            }

            return documents;
        }
    }
}
