/*
 * Bundles the news items of one category for display, with a description text for the category and
 * a flag for new content.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.PropertyEditor;
using System.Collections.Generic;
using System.Linq;

namespace Aml.Editor.ViewModels.Configuration
{
    public class NewsGroup : ViewModelBase
    {
        public NewsCategoryEnum NewsCategory { get; set; }
        public string NewsCategoryString => AttributeReader.DescriptionAttr(this.NewsCategory);
        public bool IsSelected { get; set; }

        public List<NewsItem> News { get; set; }

        /// <summary>
        /// True when any item was published after the RemindUpdateDate stored in the application
        /// settings.
        /// </summary>
        public bool HasChanged => this.News.Any(n => n.PublishDate > Properties.Settings.Default.RemindUpdateDate);
    }
}
