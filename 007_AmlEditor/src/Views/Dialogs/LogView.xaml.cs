/*
 * Log dialog that receives a callback and runs it with its log viewer control once the window has
 * loaded.
 */
using System;
using System.Windows;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.Views.Controls;
using Infragistics.Windows.OutlookBar;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView : DialogWindow
    {
        private Action<LogViewer> _action;

        public LogView(Action<LogViewer> action)
        {
            _action = action;
            // Subscribing before InitializeComponent is enough because Loaded fires only after the
            // window is shown; a null action is skipped at that point.
            Loaded += LogView_Loaded;
            InitializeComponent();
        }

        private void LogView_Loaded(object sender, RoutedEventArgs e)
        {
            _action?.Invoke(LogViewer);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
