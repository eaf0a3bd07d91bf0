// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its tree layout options.
namespace Aml.Toolkit.ViewModel
{
    /// <summary>
    /// How a tree shows its nodes: which nodes and groups it makes, what a node shows beside its
    /// name, and how the lines of internal links are drawn.
    /// </summary>
    public class AMLLayout
    {
        /// <summary>
        /// How a link line passes a line that it crosses.
        /// </summary>
        public enum LineJumpModeEnum
        {
            None,
            Jump,
            Gap,
        }

        /// <summary>
        /// The layout that trees share until they get one of their own.
        /// </summary>
        public static AMLLayout Default { get; } = new AMLLayout();

        public bool AlwaysExpandLink { get; set; }

        public bool DrawColoredLines { get; set; }

        public bool DrawDashedLines { get; set; }

        public bool HideExpander { get; set; }

        public bool HideInfo { get; set; }

        public int HorizontalLineOffset { get; set; }

        public LineJumpModeEnum JumpMode { get; set; }

        public double MaxNameWidth { get; set; }

        public bool ResolveExternals { get; set; }

        public bool ShowAdditionalInformation { get; set; }

        public bool ShowClassReference { get; set; }

        public bool ShowClassVersion { get; set; }

        public bool ShowFullClassPath { get; set; }

        /// <summary>
        /// Groups the interfaces of an element under a node of their own.
        /// </summary>
        public bool ShowInterfaceGrouping { get; set; }

        public bool ShowLinkCardinality { get; set; }

        /// <summary>
        /// Mirrors show the children of their masters from the start.
        /// </summary>
        public bool ShowMirrorTree { get; set; }

        public bool ShowRoleReference { get; set; }

        /// <summary>
        /// Groups the role references of an element under a node of their own.
        /// </summary>
        public bool ShowRoleGrouping { get; set; }

        /// <summary>
        /// Shows the role requirements and supported role classes of elements.
        /// </summary>
        public bool ShowRoleReqNodes { get; set; } = true;

        public int VerticalLineOffset { get; set; }

        public AMLLayout Copy() => (AMLLayout)MemberwiseClone();
    }
}
