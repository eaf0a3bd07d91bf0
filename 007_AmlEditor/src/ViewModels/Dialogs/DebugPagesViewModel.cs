/*
 * Lets a user pick local JSON files that define the content of a model page and a news page. Each
 * command opens a file dialog that accepts only existing files, and the chosen path is stored in
 * ModelPage or NewsPage only when it parses as an absolute URI; both setters raise change
 * notification through Set.
 */
using System;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class DebugPagesViewModel : Aml.Editor.MVVMBase.ViewModelBase
    {
        private RelayCommand<object> _loadModelPageCommand;
        private RelayCommand<object> _loadNewsPageCommand;
        private string _modelPage;
        private string _newsPage;

        public string ModelPage
        {
            get => _modelPage;
            set => Set(ref _modelPage, value);
        }

        public ICommand LoadNewsPageCommand => _loadNewsPageCommand ??
                                               (_loadNewsPageCommand =
                                                   new RelayCommand<object>(LoadNewsPageCommandExecute,
                                                       LoadNewsPageCommandCanExecute));

        private void LoadNewsPageCommandExecute(object parameter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select a json file defining the content for the news page",
                DefaultExt = "*.json",
                Filter = "News page File (*.json)|*.json",
                CheckFileExists = true
            };

            bool? result = dialog.ShowDialog();

            // Cancel or close returns false or null, and the current page stays unchanged.
            if (result != true)
                return;

            // A rooted file path such as C:\pages\news.json parses as an absolute file URI, so a
            // normal selection is accepted.
            if (Uri.TryCreate(dialog.FileName, UriKind.Absolute, out _))
            {
                NewsPage = dialog.FileName;
            }
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool LoadNewsPageCommandCanExecute(object parameter)
        {
            return true;
        }
        
        public ICommand LoadModelPageCommand => _loadModelPageCommand ??
                                               (_loadModelPageCommand =
                                                   new RelayCommand<object>(LoadModelPageCommandExecute,
                                                       LoadModelPageCommandCanExecute));

        private void LoadModelPageCommandExecute(object parameter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select a json file defining the content for the model page",
                DefaultExt = ".json",
                Filter = "Model page File (*.json)|*.json",
                CheckFileExists = true
            };

            bool? result = dialog.ShowDialog();

            // A dismissed dialog leaves ModelPage unchanged.
            if (result != true)
                return;

            // Same absolute-URI check as the news page before the path is stored.
            if (Uri.TryCreate(dialog.FileName, UriKind.Absolute, out _))
            {
                ModelPage = dialog.FileName;
            }
        }

        private bool LoadModelPageCommandCanExecute(object parameter)
        {
            return true;
        }

        public string NewsPage
        {
            get => _newsPage;
            set => Set(ref _newsPage, value);
        }
    }
}
