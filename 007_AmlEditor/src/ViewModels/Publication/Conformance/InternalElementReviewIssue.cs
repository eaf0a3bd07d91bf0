/*
 * Review issue subtype for internal element findings, adding no members.
 */
namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class InternalElementReviewIssue : ReviewIssue
    {
        public InternalElementReviewIssue()
        {
        }
    }
}
