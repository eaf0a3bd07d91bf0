// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.ComponentModel;
using System.Xml.Linq;
using Aml.Engine.CAEX;

namespace Aml.Engine.Services
{
    /// <summary>
    /// Records the changes of CAEX documents and undoes and redoes them. The changes made
    /// between BeginTransaction and EndTransaction form one undo step; a change made outside a
    /// transaction is a step of its own. Recording can be paused per document or for all.
    /// </summary>
    public class UndoRedoService : INotifyPropertyChanged
    {
        private sealed class Step
        {
            public string Name;
            public DateTime Time = DateTime.Now;
            public readonly List<(Action Undo, Action Redo)> Changes = new();
        }

        private sealed class History
        {
            public readonly Stack<Step> Undo = new();
            public readonly Stack<Step> Redo = new();
            public Step Open;
            public int Pauses;
            public XObject PendingValueOwner;
            public string PendingValue;
            public Step Implicit;
            public int Depth;
        }

        private readonly Dictionary<CAEXDocument, History> _histories = new();

        private int _allPauses;

        private bool _replaying;

        public event PropertyChangedEventHandler PropertyChanged;

        public static UndoRedoService Register()
        {
            var service = new UndoRedoService();
            ServiceLocator.Register(service);
            return service;
        }

        private History Of(CAEXDocument document)
        {
            if (document == null) return null;
            if (!_histories.TryGetValue(document, out var history)) _histories[document] = history = new History();
            return history;
        }

        private void Changed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
        }

        public bool CanUndo(CAEXDocument document) => document != null && _histories.TryGetValue(document, out var h) && h.Undo.Count > 0;

        public bool CanRedo(CAEXDocument document) => document != null && _histories.TryGetValue(document, out var h) && h.Redo.Count > 0;

        /// <summary>
        /// The time of the last recorded step, the undone steps included unless withRedo is false;
        /// DateTime.MinValue when there is none.
        /// </summary>
        public DateTime LastModificationDate(CAEXDocument document, bool withRedo = true)
        {
            if (document == null || !_histories.TryGetValue(document, out var h)) return DateTime.MinValue;
            var last = h.Undo.Count > 0 ? h.Undo.Peek().Time : DateTime.MinValue;
            return withRedo && h.Redo.Count > 0 && h.Redo.Peek().Time > last ? h.Redo.Peek().Time : last;
        }

        /// <summary>
        /// Opens one undo step for the document (and the related document). False when a step is
        /// open already: the changes then go into that one.
        /// </summary>
        public bool BeginTransaction(CAEXDocument document, string displayName, CAEXDocument relatedDocument = null)
        {
            var history = Of(document);
            if (history == null || history.Open != null) return false;
            history.Open = new Step { Name = displayName };
            if (relatedDocument != null && relatedDocument != document) Of(relatedDocument).Open = history.Open;
            return true;
        }

        /// <summary>
        /// Closes the open step; a step with changes becomes the last undo step.
        /// </summary>
        public void EndTransaction(CAEXDocument document)
        {
            var history = Of(document);
            var step = history?.Open;
            if (step == null) return;
            foreach (var h in _histories.Values.Where(h => h.Open == step)) h.Open = null;
            if (step.Changes.Count == 0) return;
            step.Time = DateTime.Now;
            history.Undo.Push(step);
            history.Redo.Clear();
            Changed();
        }

        /// <summary>
        /// The names of the steps that Undo would revert, the next one first.
        /// </summary>
        public IEnumerable<string> UndoNames(CAEXDocument document) => CanUndo(document) ? _histories[document].Undo.Select(s => s.Name).ToList() : [];

        /// <summary>
        /// The names of the steps that Redo would repeat, the next one first.
        /// </summary>
        public IEnumerable<string> RedoNames(CAEXDocument document) => CanRedo(document) ? _histories[document].Redo.Select(s => s.Name).ToList() : [];

        public void Undo(CAEXDocument document)
        {
            if (!CanUndo(document)) return;
            var history = _histories[document];
            var step = history.Undo.Pop();
            Replay(step.Changes.AsEnumerable().Reverse().Select(c => c.Undo));
            history.Redo.Push(step);
            Changed();
        }

        public void Redo(CAEXDocument document)
        {
            if (!CanRedo(document)) return;
            var history = _histories[document];
            var step = history.Redo.Pop();
            Replay(step.Changes.Select(c => c.Redo));
            history.Undo.Push(step);
            Changed();
        }

        private void Replay(IEnumerable<Action> actions)
        {
            _replaying = true;
            try
            {
                foreach (var action in actions) action();
            }
            finally
            {
                _replaying = false;
            }
        }

        public void ClearStacks(CAEXDocument document)
        {
            if (document == null || !_histories.TryGetValue(document, out var history)) return;
            history.Undo.Clear();
            history.Redo.Clear();
            Changed();
        }

        /// <summary>
        /// Forgets the steps of every document.
        /// </summary>
        public void RemoveCommands()
        {
            foreach (var history in _histories.Values)
            {
                history.Undo.Clear();
                history.Redo.Clear();
            }
            Changed();
        }

        /// <summary>
        /// Stops recording the changes of the document (of all documents, for null) until Resume.
        /// </summary>
        public void Pause(CAEXDocument document)
        {
            if (document == null) _allPauses++;
            else Of(document).Pauses++;
        }

        public void Resume(CAEXDocument document)
        {
            if (document == null) _allPauses = Math.Max(0, _allPauses - 1);
            else if (_histories.TryGetValue(document, out var history)) history.Pauses = Math.Max(0, history.Pauses - 1);
        }

        internal static void Forget(CAEXDocument document)
        {
            if (ServiceLocator.GetService<UndoRedoService>() is { } service && service._histories.Remove(document)) service.Changed();
        }

        private History Recording(CAEXDocument document)
            => _replaying || _allPauses > 0 || document == null ? null : Of(document) is { Pauses: 0 } history ? history : null;

        /// <summary>
        /// Notes what a change is about to remove or overwrite. A change outside a transaction
        /// opens a step that also takes the changes it causes, until it has been made.
        /// </summary>
        internal void OnChanging(CAEXDocument document, XObject changing, XObjectChange change)
        {
            var history = Recording(document);
            if (history == null) return;
            if (history.Open == null && history.Depth++ == 0) history.Implicit = new Step();
            switch (changing)
            {
                case XAttribute attribute when change == XObjectChange.Remove:
                    var owner = attribute.Parent;
                    Record(history, () => owner.Add(attribute), () => attribute.Remove());
                    break;
                case XNode node when change == XObjectChange.Remove:
                    var parent = node.Parent;
                    var previous = node.PreviousNode;
                    Record(history, () => { if (previous != null && previous.Parent == parent) previous.AddAfterSelf(node); else parent.AddFirst(node); }, () => node.Remove());
                    break;
                case XAttribute attribute when change == XObjectChange.Value:
                    history.PendingValueOwner = attribute;
                    history.PendingValue = attribute.Value;
                    break;
                case XText text when change == XObjectChange.Value:
                    history.PendingValueOwner = text;
                    history.PendingValue = text.Value;
                    break;
                case XElement element when change == XObjectChange.Name:
                    var oldName = element.Name;
                    history.PendingValueOwner = element;
                    history.PendingValue = oldName.ToString();
                    break;
            }
        }

        /// <summary>
        /// Records a change that has been made.
        /// </summary>
        internal void OnChanged(CAEXDocument document, XObject changed, XObjectChange change)
        {
            var history = Recording(document);
            if (history == null) return;
            switch (changed)
            {
                case XAttribute attribute when change == XObjectChange.Add:
                    var owner = attribute.Parent;
                    Record(history, () => attribute.Remove(), () => owner.Add(attribute));
                    break;
                case XNode node when change == XObjectChange.Add:
                    var parent = node.Parent;
                    var previous = node.PreviousNode;
                    Record(history, () => node.Remove(), () => { if (previous != null && previous.Parent == parent) previous.AddAfterSelf(node); else parent.AddFirst(node); });
                    break;
                case XAttribute attribute when change == XObjectChange.Value && history.PendingValueOwner == attribute:
                    string oldValue = history.PendingValue, newValue = attribute.Value;
                    Record(history, () => attribute.Value = oldValue, () => attribute.Value = newValue);
                    break;
                case XText text when change == XObjectChange.Value && history.PendingValueOwner == text:
                    string oldText = history.PendingValue, newText = text.Value;
                    Record(history, () => text.Value = oldText, () => text.Value = newText);
                    break;
                case XElement element when change == XObjectChange.Name && history.PendingValueOwner == element:
                    XName oldName = XName.Get(history.PendingValue), newName = element.Name;
                    Record(history, () => element.Name = oldName, () => element.Name = newName);
                    break;
            }
        }

        /// <summary>
        /// Records a change made as a whole (a move), with what undoes and redoes it.
        /// </summary>
        internal void OnMoved(CAEXDocument document, Action undo, Action redo)
        {
            var history = Recording(document);
            if (history == null) return;
            if (history.Open == null && history.Depth++ == 0) history.Implicit = new Step();
            Record(history, undo, redo);
            EndChange(document);
        }

        /// <summary>
        /// Ends the change that OnChanging began; the outermost one makes its step an undo step.
        /// </summary>
        internal void EndChange(CAEXDocument document)
        {
            if (document == null || !_histories.TryGetValue(document, out var history) || history.Depth == 0 || --history.Depth > 0) return;
            var step = history.Implicit;
            history.Implicit = null;
            if (step == null || step.Changes.Count == 0) return;
            history.Undo.Push(step);
            history.Redo.Clear();
            Changed();
        }

        private static void Record(History history, Action undo, Action redo) => (history.Open ?? history.Implicit)?.Changes.Add((undo, redo));
    }
}
