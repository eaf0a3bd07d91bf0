/*
 * Attached Behaviors property whose value, whenever it changes, is copied into the element's
 * behavior collection from Microsoft.Xaml.Behaviors.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Aml.Editor.Xaml
{
    public static class InteractionShadow
    {
        public static readonly DependencyProperty BehaviorsProperty =
                        DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection),
                        typeof(InteractionShadow),
                        new UIPropertyMetadata(null,
                                new PropertyChangedCallback(OnPropertyBehaviorsChanged)));

        /// <summary>
        /// Each change appends every behavior of the new collection to the element's existing
        /// Interaction behaviors. Behaviors copied from an earlier value are not removed.
        /// </summary>
        private static void OnPropertyBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var col = Interaction.GetBehaviors(d);
            foreach (var item in (BehaviorCollection)e.NewValue)
                col.Add(item);
        }

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            return (BehaviorCollection)obj.GetValue(BehaviorsProperty);
        }

        public static void SetBehaviors(DependencyObject obj, BehaviorCollection value)
        {
            obj.SetValue(BehaviorsProperty, value);
        }
    }
}
