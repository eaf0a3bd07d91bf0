/*
 * Gets the download URL of each entry at a path in a GitHub repository through an unauthenticated
 * Octokit client. It returns an empty sequence when the call yields nothing or throws.
 */
using Octokit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Aml.Editor.ViewModels.Configuration
{
    internal class AMLGitHubClient
    {
        internal static async Task<IEnumerable<string>> ListContents(string repoOwner, string repoName, string path)
        {
            try
            {
                var client = new GitHubClient(new ProductHeaderValue("AutomationML-Editor"));
                var contents = await client.Repository.Content.GetAllContents(repoOwner, repoName, path);
                return contents?.Select(content => content.DownloadUrl) ?? Array.Empty<string>();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }
    }
}
