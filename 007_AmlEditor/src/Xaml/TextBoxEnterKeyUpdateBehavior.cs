/*
 * Attached to a TextBox, this behavior moves keyboard focus away when the user presses Enter or
 * leaves the box with the mouse after changing the text, which lets a binding that updates on lost
 * focus commit. The key and mouse handlers are hooked only once the box has loaded, and the text
 * at that moment becomes the baseline for detecting a change. Detaching removes all three handlers
 * and clears the baseline.
 */
using Microsoft.Xaml.Behaviors;
#region using Foundation Framework

using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion

namespace Aml.Editor.Xaml
{
    public class TextBoxEnterKeyUpdateBehavior : Behavior<TextBox>
    {
        private string _text = "";

        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();
            // Removing before adding keeps a repeated attach from subscribing Loaded twice.
            this.AssociatedObject.Loaded -= Tb_Loaded;
            this.AssociatedObject.Loaded += Tb_Loaded;
        }


        protected override void OnDetaching()
        {
            if(this.AssociatedObject == null)
            {
                return;
            }
            this.AssociatedObject.Loaded -= Tb_Loaded;
            this.AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
            this.AssociatedObject.MouseLeave -= AssociatedObject_MouseLeave;

            base.OnDetaching();
            this._text = "";

        }


        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only events raised by the attached box are handled.
                if (!object.Equals(sender, this.AssociatedObject))
                    return;
                var tb = sender as TextBox;
			    // Enter moves focus to the next element only when the text differs from the
			    // baseline, and the baseline is not updated here, so it stays the text seen on
			    // load or at the last mouse exit.
			    if (tb != null && tb.Text != _text && tb.IsSelectionActive && e.Key == Key.Enter)
			    {
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            catch (Exception )
            {
            }

        }

        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!object.Equals(sender, this.AssociatedObject))
                return;
            try
            {
                var tb = sender as TextBox;
                // On leaving with changed text, the baseline becomes the current text and focus
                // moves up if the pointer exits at or above the top edge, otherwise down; e.g. Y =
                // -2 moves up, Y = 30 moves down.
                if (tb != null && tb.IsSelectionActive && tb.Text != _text)
                {
                    var relativePoint = e.GetPosition(tb);
                    if(relativePoint.Y <= 0)
                    {
                        _text = tb.Text;
                        tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    }
                    else if (relativePoint.Y > 0)
                    {
                        _text = tb.Text;
                        tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    }

                }
            }
            catch (Exception )
            {
            }
        }

        private void Tb_Loaded(object sender, RoutedEventArgs e)
        {
            // The baseline is taken here and the input handlers are added only now, so nothing
            // reacts to keys or mouse exits before the box has loaded.
            _text = this.AssociatedObject.Text;
            this.AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            this.AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
        }
        #endregion
    }
}
