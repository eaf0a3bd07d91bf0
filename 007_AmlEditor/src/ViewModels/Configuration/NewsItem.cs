/*
 * Describes one news entry read through data contract: a category, a summary, optional longer text
 * and optional links, with flags that tell the view whether the extras exist.
 */
using Aml.Editor.ViewModels.PropertyEditor;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;

namespace Aml.Editor.ViewModels.Configuration
{
    [DataContract()]
    public class NewsItem : Localizable
    {
        [DataMember(IsRequired = true)]
        public NewsCategoryEnum Category { get; set; }

        [DataMember(IsRequired = true)]
        public string Summary { get; set; }

        [DataMember()]
        public string More { get; set; }

        [DataMember()]
        public System.Collections.Generic.List<Link> Links { get; set; }

        public bool HasMore { get
        {
            return (!string.IsNullOrEmpty(this.More));
        }}


        public bool HasLinks
        {
            // True only when Links is non-null and has at least one entry; a null or empty list
            // gives false.
            get { return this.Links is { Count: > 0 }; }
        }

        public class Link
        {
            [DataMember]
            public string LinkTarget { get; set; }

            [DataMember]
            public string Address { get; set; }
        }
    }
}
