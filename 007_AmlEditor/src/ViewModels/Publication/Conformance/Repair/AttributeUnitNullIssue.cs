/*
 * Repairs a review issue by clearing the Unit of the attribute held in CAEXObject, then marks the
 * issue verified and stops offering a repair.
 */
using System;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class AttributeUnitNullIssue : ReviewIssue
    {
        public AttributeUnitNullIssue(CAEXBasicObject caexObject)
        {
            CAEXObject = caexObject;
        }

        protected override void RepairCommandExecute(object parameter)
        {
            // The cast assumes the issue was created for an attribute; any other object throws
            // here.
            var attribute = (AttributeTypeType)CAEXObject;
            attribute.Unit = null;
            ReviewResult = ReviewResultEnum.Verified;
            HasRepairMethod = false;
            Description = "Unit of Attribute " + attribute.Name + " removed";
        }

        public override string RepairTip => "Remove Unit";
    }
}
