/*
 * Holds the deserialized update and news feed for the start page: release data for the latest
 * editor version plus a list of news items, regrouped by category for display.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Aml.Editor.ViewModels.Configuration
{
    [DataContract()]
    public class News
    {
        private string _automationMLEditorRecentVersion;

        [DataMember(IsRequired = true)]
        public string AutomationMLEditorRecentVersion
        {
            get { return this._automationMLEditorRecentVersion; }
            set
            {
                this._automationMLEditorRecentVersion = value;
                // Every assignment, including the one made during data contract deserialization,
                // also publishes the version to StartPageViewModel.UpdatedVersion.
                StartPageViewModel.UpdatedVersion = value;
            }
        }

        [DataMember(IsRequired = true)]
        public string AutomationMLEditorReleaseNotes { get; set; }

        [DataMember(IsRequired = true)]
        public string AutomationMLEditorDownloadLink { get; set; }

        [DataMember(IsRequired = true)]
        public string AutomationMLEditorInstallerVersion { get; set; }

        [DataMember(IsRequired = true)]
        public string AutomationMLEditorInstallerDownloadLink { get; set; }

        [DataMember()]
        public List<NewsItem> NewsItems { get; set; }


        /// <summary>
        /// Recomputed on each read, with one group per distinct category in order of first
        /// appearance and items sorted newest first within each group; null when NewsItems is null.
        /// </summary>
        public List<NewsGroup> NewsCategories => this.NewsItems?
            .GroupBy(n => n.Category)
            .Select(g => new NewsGroup() { NewsCategory = g.Key, News = g.OrderByDescending(d => d.PublishDate).ToList() }).ToList();
    }
}
