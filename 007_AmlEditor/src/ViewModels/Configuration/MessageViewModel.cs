/*
 * Collects update and news notices for the start page and decides when to remind the user of a
 * newer editor version. The constructor creates a StartPageViewModel and subscribes to its
 * ModelDataLoaded event. The handler builds UpdateModel, then fills Information and NewsCount from
 * the update check and from news items and catalog models published after the RemindUpdateDate
 * setting. RefreshUpdate is called from outside. It shows a Yes/No reminder at most once per
 * 30-minute window and reports the answer through UpdateReminded. It also strips the update line
 * from Information once no update remains. HasUpdate stays false until UpdateModel exists.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Aml.Editor.MVVMBase;
using Aml.Editor.Updater.ViewModel;

namespace Aml.Editor.ViewModels.Configuration
{
    public class MessageViewModel : ViewModelBase
    {
        /// <summary>
        /// OnModelDataLoaded appends this text to Information, and RefreshUpdate later finds it
        /// with Contains and removes it, so both places rely on this one constant.
        /// </summary>
        private const string _newVersionString = "A new AutomationML Editor version is available.";
        private readonly TimeSpan _dialogShownTimeSpan = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Starts at construction, so the first reminder can appear only once 30 minutes have
        /// passed since this view model was created.
        /// </summary>
        private DateTime _dialogShown = DateTime.Now;
        /// <summary>
        /// Set before MessageBox.Show and cleared after it returns, so a RefreshUpdate call during
        /// the blocking dialog cannot open a second one.
        /// </summary>
        private bool _dialogIsVisible;
        private string _information = string.Empty;
        private int _newsCount;


        public MessageViewModel()
        {
            this.StartData = new StartPageViewModel();
            this.StartData.ModelDataLoaded += this.OnModelDataLoaded;
        }


        public string Information
        {
            get => this._information;
            set => this.Set(ref this._information, value);
        }

        public int NewsCount
        {
            get => this._newsCount;
            // HasNews is derived from this count, so its change notification is raised here as
            // well.
            set
            {
                this.Set(ref this._newsCount, value);
                this.RaisePropertyChanged("HasNews");
            }
        }

        /// <summary>
        /// Needs both the static availability flag and UpdateModel.CheckUpdate; before the model
        /// data has loaded UpdateModel is null and the result is false.
        /// </summary>
        public bool HasUpdate
        {
            get
            {
                if (!StartPageViewModel.IsUpdateAvailable)
                {
                    return false;
                }

                return this.UpdateModel?.CheckUpdate() ?? false;
            }
        }

        public bool HasNews => this.NewsCount > 0;

        public UpdateViewModel UpdateModel { get; private set; }

        internal StartPageViewModel StartData { get; set; }

        /// <summary>
        /// Example: if the dialog was last shown at 10:00, this becomes true after 10:30.
        /// </summary>
        private bool ShowNow => DateTime.Now > this._dialogShown + this._dialogShownTimeSpan;

        internal event EventHandler<bool> UpdateReminded;

        /// <summary>
        /// Runs in three steps: the optional reminder dialog, removal of a stale update notice,
        /// then change notifications for the bound properties.
        /// </summary>
        internal void RefreshUpdate()
        {
            if (this.HasUpdate && !this._dialogIsVisible && this.ShowNow)
            {
                // The timestamp is taken before the dialog opens, so the next 30-minute window
                // counts from when this reminder appeared.
                this._dialogShown = DateTime.Now;
                this._dialogIsVisible = true;
                var result = MessageBox.Show(
                    $"AutomationML Editor version {this.UpdateModel.NewVersion} is now available. You have version {this.UpdateModel.OldVersion} installed." +
                    $" Do you want to update now?",
                    "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Information);

                this._dialogIsVisible = false;
                // Listeners receive true only when the user answered Yes; No or closing the box
                // gives false.
                this.UpdateReminded?.Invoke(this, result == MessageBoxResult.Yes);
            }


            if (this.Information != null)
            {
                // When the update is no longer reported, the marker line is removed and the one
                // count that OnModelDataLoaded added for it is taken back.
                if (!this.HasUpdate && this.Information.Contains(_newVersionString))
                {
                    this.Information = this.Information.Replace(_newVersionString, "");
                    this.NewsCount--;
                }
            }

            // Raised every time, even if nothing above changed, so bindings re-read the derived
            // values after each refresh.
            this.RaisePropertyChanged("HasUpdate");
            this.RaisePropertyChanged("HasNews");
            this.RaisePropertyChanged("Information");
        }


        private void OnModelDataLoaded(object sender, EventArgs e)
        {
            var info = new StringBuilder();

            // Only when loaded the update can be checked
            if (this.StartData.About == null)
            {
                return;
            }

            // Created before the offline check, so HasUpdate can still be evaluated when offline;
            // the Refresh callback lets the update model trigger a HasUpdate notification.
            this.UpdateModel = new UpdateViewModel
            {
                NewVersion = StartPageViewModel.UpdatedVersion,
                DownloadLink = this.StartData.About.AutomationMLEditorDownloadLink,
                Refresh = () => { this.RaisePropertyChanged("HasUpdate"); }
            };

            // Offline, Information keeps its previous value (empty at first) and no news is
            // counted.
            if (MainViewModel.Instance.IsOffline)
            {
                return;
            }

            if (this.HasUpdate)
            {
                // Assigned rather than added, so the update is always counted as exactly one
                // notice; the counts below add to it.
                this.NewsCount = 1;
                info.AppendLine(_newVersionString);
            }

            if (this.StartData.About.NewsItems != null)
            {
                // Example: three news items, two published after RemindUpdateDate, give the line
                // "2 new notifications about AutomationML." and add 2 to NewsCount.
                var newsCount = this.StartData.About.NewsItems.Count(n =>
                    n.PublishDate > Properties.Settings.Default.RemindUpdateDate);

                if (newsCount > 0)
                {
                    info.AppendLine($"{newsCount} new notifications about AutomationML.");
                    this.NewsCount += newsCount;
                }
            }

            // Catalog models use the same PublishDate rule as the news items.
            if (this.StartData.Catalog.Models != null)
            {
                var newsCount = this.StartData.Catalog.Models.Count(n =>
                    n.PublishDate > Properties.Settings.Default.RemindUpdateDate);

                if (newsCount > 0)
                {
                    info.AppendLine($"{newsCount} new modelling opportunities added.");
                    this.NewsCount += newsCount;
                }
            }

            // Each notice ends with a line break. An update plus two news items gives two lines.
            this.Information = info.ToString();
        }
    }
}
