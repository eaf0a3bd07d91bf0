// Stand-in for the Microsoft.Xaml.Behaviors WPF library (plain stand-in): behaviors and the collection that attaches them to an element.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Adds behaviour to the element it is attached to.</summary>
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>Attaches the behavior to <paramref name="element"/> and calls OnAttached.</summary>
        internal void Attach(DependencyObject element)
        {
            AssociatedObject = element;
            OnAttached();
        }

        /// <summary>Calls OnDetaching and lets go of the element.</summary>
        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>A behavior for elements of type <typeparamref name="T"/>.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviors of one element: each behavior added is attached to it, each removed detached.</summary>
    public class BehaviorCollection : Collection<Behavior>
    {
        private DependencyObject _element;

        internal void Attach(DependencyObject element)
        {
            _element = element;
            foreach (Behavior behavior in this)
            {
                behavior.Attach(element);
            }
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            if (_element != null)
            {
                item.Attach(_element);
            }
        }

        protected override void RemoveItem(int index)
        {
            if (_element != null)
            {
                this[index].Detach();
            }

            base.RemoveItem(index);
        }

        protected override void SetItem(int index, Behavior item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }
    }

    /// <summary>Holds the behaviors of each element.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction));

        /// <summary>The behaviors of <paramref name="element"/>, made and attached to it on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            var behaviors = (BehaviorCollection)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                element.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(element);
            }

            return behaviors;
        }
    }
}
