/*
 * Dialog that lets the user postpone the update reminder or drop it. On OK it writes the chosen
 * time to UpdateSettings, restarts or stops the view model's timer and calls its Refresh callback
 * before closing.
 */
using Aml.Editor.Updater.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Aml.Editor.Updater.View
{
    public partial class RemindLaterView : MahApps.Metro.Controls.MetroWindow
    {
        public RemindLaterView()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not UpdateViewModel model)
            {
                Close();
                return;
            }

            if (yesBtn.IsChecked is true)
            {
                // RemindTime is read twice here, so the stored time and the timer's target differ
                // by the few milliseconds between the reads.
                UpdateSettings.RemindLater = RemindTime;
                // The old timer is stopped first because SetTimer overwrites its field without
                // stopping what it held.
                model.StopTimer();
                model.SetTimer(RemindTime);
                model.Refresh?.Invoke();
                Close();
                return;
            }
            
            UpdateSettings.RemindLater = null;
            model.StopTimer();
            model.Refresh?.Invoke();
            Close();
        }

        /// <summary>
        /// Maps the combo box index to a delay from now: 0 is one hour, 1 one day, 2 three days and
        /// 3 eight days. Any other index, including -1 when nothing is selected, yields now, so the
        /// reminder is already due.
        /// </summary>
        DateTime RemindTime
        {
            get
            {
                switch (timeCmb.SelectedIndex)
                {
                    case 0:
                        return DateTime.Now.AddHours(1);
                    case 1:
                        return DateTime.Now.AddDays(1);
                    case 2:
                        return DateTime.Now.AddDays(3);
                    case 3:
                        return DateTime.Now.AddDays(8);
                    default:
                        break;
                }

                return DateTime.Now;
            }
        }
    }
}
