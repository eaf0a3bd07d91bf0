/*
 * Review issue subtype for attribute findings, adding no members.
 */
namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class AttributeReviewIssue : ReviewIssue
    {
        public AttributeReviewIssue()
        {
        }
    }
}
