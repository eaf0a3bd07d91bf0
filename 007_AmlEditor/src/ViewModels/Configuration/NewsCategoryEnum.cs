using Aml.Editor.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Aml.Editor.ViewModels.Configuration
{
    /// <summary>
    /// DataContract with EnumMember on each value lets data contract serializers write the
    /// categories by name; Description supplies the text shown to users.
    /// </summary>
    [DataContract]
    public enum NewsCategoryEnum
    {
        [EnumMember]
        [Description("Developer news")]
        DeveloperNews,
        [EnumMember]
        [Description("Modelling news")]
        ModelerNews,
        [EnumMember]
        [Description("Editor release news")]
        ReleaseNews,
        [EnumMember]
        [Description("News from the office")]
        OfficeNews
    }
}
