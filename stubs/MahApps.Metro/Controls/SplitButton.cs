// Stand-in for the MahApps.Metro WPF control library (plain stand-in): a button with a list to choose from.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A selector: the views read SelectedItem, SelectedIndex and SelectedValue and handle SelectionChanged;
    /// pressing the button runs its Command.
    /// </summary>
    public class SplitButton : Selector
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(SplitButton));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }
}
