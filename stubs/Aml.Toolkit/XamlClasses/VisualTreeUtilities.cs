// Stand-in for the editor maker's WPF toolkit Aml.Toolkit (plain stand-in): helpers that search the visual tree.
using System;
using System.Windows;
using System.Windows.Media;

namespace Aml.Toolkit.XamlClasses
{
    public static class VisualTreeUtilities
    {
        /// <summary>The first element of type <typeparamref name="T"/> below <paramref name="element"/>, breadth first, or null.</summary>
        public static T FindElementWithType<T>(this DependencyObject element) where T : DependencyObject =>
            (T)FindChild(element, child => child is T);

        /// <summary>The first element of type <typeparamref name="T"/> named <paramref name="name"/> below <paramref name="element"/>, or null.</summary>
        public static T FindElementWithName<T>(this DependencyObject element, string name) where T : FrameworkElement =>
            (T)FindChild(element, child => child is T framework && framework.Name == name);

        /// <summary>The nearest parent of type <typeparamref name="T"/> of <paramref name="element"/>, or null.</summary>
        public static T FindParentWithType<T>(this DependencyObject element) where T : DependencyObject =>
            (T)FindParent(element, parent => parent is T);

        /// <summary>The nearest parent of type <typeparamref name="T"/> of <paramref name="element"/>, or null.</summary>
        public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject => FindParentWithType<T>(element);

        /// <summary>The nearest parent of <paramref name="element"/>, visual or else logical, that <paramref name="match"/> accepts, or null.</summary>
        public static DependencyObject FindParent(DependencyObject element, Func<DependencyObject, bool> match)
        {
            DependencyObject current = ParentOf(element);
            while (current != null && !match(current))
            {
                current = ParentOf(current);
            }

            return current;
        }

        private static DependencyObject ParentOf(DependencyObject element) =>
            (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);

        private static DependencyObject FindChild(DependencyObject element, Func<DependencyObject, bool> match)
        {
            var pending = new System.Collections.Generic.Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                int count = current is Visual ? VisualTreeHelper.GetChildrenCount(current) : 0;
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (match(child))
                    {
                        return child;
                    }

                    pending.Enqueue(child);
                }
            }

            return null;
        }
    }
}
