// Stand-in for the Infragistics WPF control libraries (plain stand-in): the condition that filters items by a value.
using System;

namespace Infragistics.Windows.Controls
{
    /// <summary>
    /// A condition that the property grid asks for each property name it would show (see XamPropertyGrid.ItemFilters).
    /// A condition that defines no test lets every value pass.
    /// </summary>
    public interface ICondition : ICloneable
    {
        bool IsMatch(object value, ConditionEvaluationContext context) => true;
    }

    /// <summary>
    /// The setting a condition is evaluated in.
    /// </summary>
    public class ConditionEvaluationContext
    {
    }
}
