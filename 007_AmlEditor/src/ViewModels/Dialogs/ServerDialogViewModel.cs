/*
 * Keeps a dialog's library-server choice in step with the shared AMLLibraryServerConfiguration and
 * reports whether that server has a usable connection. The constructor picks the server matching
 * the configuration's active server from the read or write collection chosen by AccessMode. The
 * SelectedServer setter writes the choice back to the configuration, listens to the server's
 * ConnectionTested event and, when no library service exists yet, requests one on the dispatcher.
 * The configuration dialog opened by SelectLibraryServerCommand triggers a re-selection only if
 * the active server's name changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.Views.Dialogs;
using Libraries = Aml.Engine.Services.Model;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class ServerDialogViewModel : DialogViewModel
    {
        private RelayCommand<object> _selectLibraryServerCommand;
        /// <summary>
        /// Starts true, so the dialog reports a connection until a selected server shows otherwise.
        /// </summary>
        private bool _isConnected = true;
        private bool _checkAMLConformance;
        private AMLLibraryServerViewModel _selectedServer;

        public ServerDialogViewModel()
        {
            SetSelectedServer();
            LibraryServerName = AMLLibraryServerConfiguration.ActiveServer?.ServiceName;
            if( AMLLibraryServerConfiguration.IsAMLFileServer)
            {
                CheckAutomationMLConformance = true;
            }
        }

        /// <summary>
        /// None selects the read collection in ServerCollection; an override returning any other
        /// value switches to the write collection.
        /// </summary>
        protected virtual Libraries.AccessRightsEnum AccessMode => Libraries.AccessRightsEnum.None;

        protected IEnumerable<AMLLibraryServerViewModel> ServerCollection
            => AccessMode == Libraries.AccessRightsEnum.None ? AMLLibraryServerConfiguration.Instance.ReadServerCollection : AMLLibraryServerConfiguration.Instance.WriteServerCollection;

        protected virtual void SetSelectedServer()
        {
            // With no collection or no active server the current selection is left as it is.
            if( ServerCollection is null || AMLLibraryServerConfiguration.ActiveServer == null )
            {
                return;
            }

            // Fallback order is the server whose name matches the active one, then the previous
            // selection, then the first entry; an empty collection yields null.
            var server = ServerCollection.FirstOrDefault( s => s.ServiceName == AMLLibraryServerConfiguration.ActiveServer.ServiceName );
            server ??= _selectedServer;
            SelectedServer = server ?? ServerCollection.FirstOrDefault();
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => Set( ref _isConnected, value );
        }

        public ICommand SelectLibraryServerCommand =>
            _selectLibraryServerCommand ?? ( _selectLibraryServerCommand = new RelayCommand<object>( SelectLibraryServerCommandExecute, SelectLibraryServerCommandCanExecute ) );

        public virtual bool CheckAutomationMLConformance
        {
            get => _checkAMLConformance;
            set => Set( ref _checkAMLConformance, value );
        }

        private bool SelectLibraryServerCommandCanExecute( object parameter ) => true;

        private void SelectLibraryServerCommandExecute( object parameter )
        {
            // The configuration is reinitialised before it is handed to the dialog that edits it.
            AMLLibraryServerConfiguration.Instance.Reinit();
            Window dialog = new ServerConfigDialog( AMLLibraryServerConfiguration.Instance );
            dialog.Closed += ServerConfigDialogClosed;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Refreshes only when the active server's name changed while the config dialog was open,
        /// so cancelling leaves the selection alone. The new server is selected first, so that the
        /// refresh reads it.
        /// </summary>
        protected void ServerConfigDialogClosed( object sender, EventArgs e )
        {
            if( LibraryServerName != AMLLibraryServerConfiguration.ActiveServer?.ServiceName )
            {
                SetSelectedServer();
                ServerSelectionDone();
            }
        }

        protected virtual void ServerSelectionDone()
        {
            LibraryServerName = AMLLibraryServerConfiguration.ActiveServer?.ServiceName;
            if( AMLLibraryServerConfiguration.IsAMLFileServer )
            {
                CheckAutomationMLConformance = true;
            }

            // The comparison with false lets an untested connection (null) count as connected, as
            // long as a library service exists.
            IsConnected = ( SelectedServer?.LibraryService != null ) && ( SelectedServer?.ConnectionIsValid != false );
        }

        public AMLLibraryServerViewModel SelectedServer
        {
            get => _selectedServer;
            set
            {
                // The old server is unsubscribed first, so its later connection tests no longer
                // change IsConnected here.
                if( _selectedServer != null )
                {
                    _selectedServer.ConnectionTested -= ConnectionTestedEventHandler;
                }

                if( Set( ref _selectedServer, value ) )
                {
                    // The configuration and ServerSelectionDone are touched only when the
                    // configuration holds a different server, so a selection that already came
                    // from the configuration is not written back.
                    if( AMLLibraryServerConfiguration.Instance.SelectedAMLLibraryServer != value )
                    {
                        AMLLibraryServerConfiguration.Instance.SelectedAMLLibraryServer = value;
                        ServerSelectionDone();
                    }

                    if( _selectedServer != null )
                    {
                        // Removing before adding keeps a single subscription even if the handler
                        // was already attached.
                        _selectedServer.ConnectionTested -= ConnectionTestedEventHandler;
                        _selectedServer.ConnectionTested += ConnectionTestedEventHandler;
                        // By this point the configuration's selected server is the new value, set
                        // just above or already equal.
                        IsConnected = AMLLibraryServerConfiguration.Instance.SelectedAMLLibraryServer.LibraryService != null;
                        if( !IsConnected )
                        {
                            // The task is discarded; IsConnected changes when GetLibraryService
                            // completes, becoming false if it returns null.
                            _ = Dispatcher.CurrentDispatcher.InvokeAsync( async () => { IsConnected = await AMLLibraryServerConfiguration.Instance.SelectedAMLLibraryServer.GetLibraryService() != null; } );
                        }
                    }
                }
            }
        }

        protected virtual void ConnectionTestedEventHandler( object sender, EventArgs e )
        {
            // Events from a server that is no longer selected are ignored.
            if( sender == _selectedServer )
            {
                IsConnected = ( _selectedServer.LibraryService != null ) && ( _selectedServer.ConnectionIsValid != false );
            }
        }

        public bool IsPrivateServer => !AMLLibraryServerConfiguration.IsAMLFileServer;

        private string _libraryServerName;

        public virtual string LibraryServerName
        {
            get => _libraryServerName;
            set => Set( ref _libraryServerName, value );
        }
    }
}
