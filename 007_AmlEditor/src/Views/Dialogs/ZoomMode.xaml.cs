/*
 * Zoom dialog that passes its ZoomViewModel to the DialogWindow base and copies each numeric
 * editor change into ZoomFactor.
 */
using System;
using System.Windows;
using System.Windows.Markup;

using Aml.Editor.ViewModels.CAEXEditors;
using System.Windows.Controls;

namespace Aml.Editor.Views.Dialogs
{
    public partial class ZoomMode : DialogWindow
    {
        public ZoomMode(ZoomViewModel zvm) : base(zvm) 
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null NewValue converts to 0.
        /// </summary>
        private void XamNumericEditor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((ZoomViewModel)this.DataContext).ZoomFactor = Convert.ToInt32(e.NewValue);
        }
    }
}
