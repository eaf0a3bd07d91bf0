using System.Collections.Generic;
using Aml.Editor.MVVMBase;

namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// The navigation history of the editor: the current location, the locations to go back to and
    /// the ones to go forward to again. Visiting a new location clears the forward history.
    /// </summary>
    public class Navigator : ViewModelBase
    {
        private readonly Stack<LocationViewModel> _backStack = new();
        private readonly Stack<LocationViewModel> _forwardStack = new();

        public LocationViewModel Current { get; private set; }

        public bool CanGoBack => _backStack.Count > 0;

        public bool CanGoForward => _forwardStack.Count > 0;

        /// <summary>
        /// The locations to go back to, the latest first: the back button's drop-down lists them.
        /// </summary>
        public LocationViewModel[] BackLocations => _backStack.ToArray();

        public void PushLocation(LocationViewModel location)
        {
            if (Current != null)
                _backStack.Push(Current);
            Current = location;
            _forwardStack.Clear();
            RaisePropertyChanged(nameof(BackLocations));
        }

        public void GoBack()
        {
            if (!CanGoBack)
                return;
            _forwardStack.Push(Current);
            Current = _backStack.Pop();
            RaisePropertyChanged(nameof(BackLocations));
            Current.Show();
        }

        public void GoForward()
        {
            if (!CanGoForward)
                return;
            _backStack.Push(Current);
            Current = _forwardStack.Pop();
            RaisePropertyChanged(nameof(BackLocations));
            Current.Show();
        }

        /// <summary>
        /// Goes back or forward through the history until the location is the current one. A
        /// location that is not in the history is left alone.
        /// </summary>
        public void GoTo(LocationViewModel location)
        {
            if (location == Current)
                return;
            if (_backStack.Contains(location))
            {
                _forwardStack.Push(Current);
                while (_backStack.Peek() != location)
                    _forwardStack.Push(_backStack.Pop());
                Current = _backStack.Pop();
            }
            else if (_forwardStack.Contains(location))
            {
                _backStack.Push(Current);
                while (_forwardStack.Peek() != location)
                    _backStack.Push(_forwardStack.Pop());
                Current = _forwardStack.Pop();
            }
            else
            {
                return;
            }
            RaisePropertyChanged(nameof(BackLocations));
            Current.Show();
        }

        /// <summary>
        /// Forgets the whole history, e.g. when another document is loaded.
        /// </summary>
        public void ClearStacks()
        {
            _backStack.Clear();
            _forwardStack.Clear();
            Current = null;
            RaisePropertyChanged(nameof(BackLocations));
        }
    }
}
