/*
 * Rewrites an object's name into a conformant form without a dialog: attribute types get camel
 * case, other CAEX objects Pascal case, inside a transaction, and the issue is marked verified.
 */
using System;
using System.Windows;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class RepairNameIssue : ReviewIssue
    {
        public RepairNameIssue(CAEXBasicObject caexObject)
        {
            CAEXObject = caexObject;
        }

        internal static string ConformantPascalCaseName(string name)
        {
            // A null separator array splits on whitespace and empty entries drop out, so motor
            // drive unit becomes MotorDriveUnit; only first letters change and the rest of each
            // word is kept.
            var words = name.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < words.Length; i++)
            {
                words[i] = char.ToUpper(words[i][0]) + words[i].Remove(0, 1);
            }
            return string.Join("", words);
        }

        internal static string ConformantCamelCaseName(string name)
        {
            var words = name.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // A blank name yields an empty string.
            if (words.Length == 0) return string.Empty;

            // Example: Max speed becomes maxSpeed.
            words[0] = char.ToLower(words[0][0]) + words[0].Remove(0, 1);
            for (int i = 1; i < words.Length; i++)
            {
                words[i] = char.ToUpper(words[i][0]) + words[i].Remove(0, 1);
            }
            return string.Join("", words);
        }

        protected override void RepairCommandExecute(object parameter)
        {
            MainViewModel.BeginTransaction("Change Name of " + CAEXObject.Name());

            // Attribute types are matched first; objects of neither kind keep their name but the
            // issue is still marked verified.
            if (CAEXObject is AttributeTypeType at)
            {
                at.Name = ConformantCamelCaseName(at.Name);
            }
            else if (CAEXObject is CAEXObject co)
            {
                co.Name = ConformantPascalCaseName(co.Name);

            }

            MainViewModel.EndTransaction();
            ReviewResult = ReviewResultEnum.Verified;
            HasRepairMethod = false;
            Description = "Name changed to " + CAEXObject.Name();
        }

        public override string RepairTip => "Change name to conformant name";
    }
}
