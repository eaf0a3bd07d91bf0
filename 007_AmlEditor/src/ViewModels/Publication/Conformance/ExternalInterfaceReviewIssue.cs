/*
 * Review issue subtype for external interface findings, adding no members.
 */
namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class ExternalInterfaceReviewIssue : ReviewIssue
    {
        public ExternalInterfaceReviewIssue()
        {
        }
    }
}
