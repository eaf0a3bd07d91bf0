/*
 * Obtains a signing key for a dialog, either by loading it from a key file or by generating it
 * from the passphrase and saving it. The constructor derives the embed options from whether the
 * active writeable library server has catalog data. Loading takes the first product of a
 * ProductCatalog and uses its name as the passphrase. Creating builds a product named after the
 * passphrase, generates its keys and offers to save a catalog holding it. OK is enabled only when
 * a passphrase and a product are both present.
 */
using System.Linq;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Tools.Licensing.Model;
using Microsoft.Win32;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class SignatureViewModel : DialogViewModel
    {
        private bool _canChangeEmbedSign;
        private RelayCommand<object> _loadKeyCommand;
        private RelayCommand<object> _createKeyCommand;
        private string _passphrase;
        private bool _embedSign;
        private bool _externalSign;
        private Product _product;

        public SignatureViewModel()
        {
            // With catalog data the user may choose, starting with external signing; without it,
            // signing is embedded and cannot be changed.
            CanChangeEmbedSign = AMLLibraryServerConfiguration.Instance.ActiveWriteableLibraryServer.LibCatalogData() != null;
            EmbedSign = !CanChangeEmbedSign;
            CanEmbedd = true;
            ExternalSign = !EmbedSign;
        }

        public bool CanEmbedd { get; set; }

        public bool CanChangeEmbedSign
        {
            get => _canChangeEmbedSign;
            set => Set( ref _canChangeEmbedSign, value );
        }

        public ICommand LoadKeyCommand => _loadKeyCommand ?? ( _loadKeyCommand = new RelayCommand<object>( LoadKeyCommandExecute, LoadKeyCommandCanExecute ) );

        private bool LoadKeyCommandCanExecute( object parameter ) => true;

        private void LoadKeyCommandExecute( object parameter )
        {
            OpenFileDialog dialog = new()
            {
                Title = "Select Key file",
                DefaultExt = ".Key.json",
                Filter = "Key Files (*.key.json,*.key)|*.key.json;*.key",
                CheckFileExists = true
            };

            // A cancelled dialog or an empty file name leaves Product and Passphrase unchanged.
            if( dialog.ShowDialog() == true && !string.IsNullOrEmpty( dialog.FileName ) )
            {
                var productCatalog = ProductCatalog.Load( dialog.FileName );
                if( productCatalog != null )
                {
                    // Only the first product is used; an empty catalog sets both Product and
                    // Passphrase to null, which disables OK and key creation.
                    Product = productCatalog.Products.FirstOrDefault();
                    Passphrase = Product?.Name;
                }
            }
        }

        public ICommand CreateKeyCommand => _createKeyCommand ?? ( _createKeyCommand = new RelayCommand<object>( CreateKeyCommandExecute, CreateKeyCommandCanExecute ) );

        private void CreateKeyCommandExecute( object parameter )
        {
            // Product is replaced before the save dialog opens, so cancelling the save still
            // leaves the new keys in place and IsValid true.
            Product = new Product() { Name = Passphrase, Version = "1.0.0" };
            Product.GenerateKeys();
            ProductCatalog productCatalog = new();
            productCatalog.Add( Product );

            SaveFileDialog dialog = new()
            {
                Title = "Save Key file",
                DefaultExt = ".key.json",
                Filter = "Key Files (*.key.json)|*.key.json"
            };

            if( dialog.ShowDialog() == true )
            {
                productCatalog.Save( dialog.FileName );
            }
        }

        private bool CreateKeyCommandCanExecute( object parameter ) => !string.IsNullOrWhiteSpace( Passphrase );

        public string Passphrase
        {
            get => _passphrase;
            set
            {
                Set( ref _passphrase, value );
                // Re-evaluates the Create button, whose availability depends on the passphrase.
                _createKeyCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// OK follows IsValid, which requires both a non-blank passphrase and a product.
        /// </summary>
        protected override bool OkCommandCanExecute( object parameter ) => IsValid;

        internal bool IsValid => !string.IsNullOrWhiteSpace( Passphrase ) && Product != null;

        public bool EmbedSign
        {
            get => _embedSign;
            set => Set( ref _embedSign, value );
        }

        public bool ExternalSign
        {
            get => _externalSign;
            set => Set( ref _externalSign, value );
        }

        public Product Product
        {
            get => _product;
            set => Set( ref _product, value );
        }
    }
}
