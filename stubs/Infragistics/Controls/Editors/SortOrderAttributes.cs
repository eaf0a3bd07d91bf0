// Stand-in for the Infragistics WPF property grid library (plain stand-in): the attributes that order the property grid's categories and properties.
using System;

namespace Infragistics.Controls.Editors
{
    /// <summary>The place of a property within its category; lower comes first.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertySortOrderAttribute : Attribute
    {
        public PropertySortOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    /// <summary>The place of a category of a class's properties; lower comes first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class CategorySortOrderAttribute : Attribute
    {
        public CategorySortOrderAttribute(string category, int order)
        {
            Category = category;
            Order = order;
        }

        public string Category { get; }

        public int Order { get; }
    }
}
