// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Services;

namespace Aml.Engine.CAEX.Commands
{
    /// <summary>
    /// The kinds of change that a CAEX document reports. They are flags, so a handler can test a
    /// set of them with one mask.
    /// </summary>
    [Flags]
    public enum CAEXElementChangeMode
    {
        Change = 1,
        Add = 2,
        Delete = 4,
        Commented = 16,
        Backup = 64,
        Merged = 256,
    }

    /// <summary>
    /// A change of a CAEX element: the element, its parent, the XML attribute changed (if any)
    /// and the kind of change.
    /// </summary>
    public class CAEXElementChangeEventArgs : EventArgs
    {
        public CAEXElementChangeEventArgs(XElement element, XElement parent, string attributeName, CAEXElementChangeMode changeMode)
        {
            CAEXElement = element;
            CAEXParent = parent;
            CAEXAttributeName = attributeName;
            ChangeMode = changeMode;
        }

        public XElement CAEXElement { get; }

        public XElement CAEXParent { get; }

        public string CAEXAttributeName { get; }

        public CAEXElementChangeMode ChangeMode { get; }
    }

    /// <summary>
    /// Reports the changes of every CAEX document: elements added, moved and deleted, attributes and
    /// values changed, and the merges and backups that the services make.
    /// </summary>
    public static class CaexCommand
    {
        public static event EventHandler<CAEXElementChangeEventArgs> CAEXElementChangedEvent;

        private sealed class PendingRemoval
        {
            public XElement Parent;
        }

        /// <summary>
        /// Marks an element while it is moved: its removal and addition are one change, which
        /// Move reports.
        /// </summary>
        private sealed class Moving
        {
        }

        /// <summary>
        /// Starts reporting the changes of the document; the action returned stops it.
        /// </summary>
        internal static Action Observe(CAEXDocument document)
        {
            var xml = document.XDocument;
            EventHandler<XObjectChangeEventArgs> changing = (sender, e) =>
            {
                if (sender is XElement element && element.Annotation<Moving>() != null) return;
                if (e.ObjectChange == XObjectChange.Remove && sender is XElement removed)
                    removed.AddAnnotation(new PendingRemoval { Parent = removed.Parent });
                ServiceLocator.GetService<LookupService>()?.OnChanging(sender as XObject, e.ObjectChange);
                ServiceLocator.GetService<UndoRedoService>()?.OnChanging(document, sender as XObject, e.ObjectChange);
            };
            EventHandler<XObjectChangeEventArgs> changed = (sender, e) =>
            {
                if (sender is XElement element && element.Annotation<Moving>() != null) return;
                ServiceLocator.GetService<UndoRedoService>()?.OnChanged(document, sender as XObject, e.ObjectChange);
                ServiceLocator.GetService<LookupService>()?.OnChanged(sender as XObject);
                Raise(document, sender as XObject, e.ObjectChange);
                ServiceLocator.GetService<UndoRedoService>()?.EndChange(document);
            };
            xml.Changing += changing;
            xml.Changed += changed;
            return () =>
            {
                xml.Changing -= changing;
                xml.Changed -= changed;
            };
        }

        /// <summary>
        /// Moves the element within its parent as one change: put places the element again once
        /// it is taken out. The move is reported as a change of the element and is one undo step,
        /// whose undo moves the element back.
        /// </summary>
        internal static void Move(XElement element, Action<XElement> put)
        {
            var document = CAEXDocument.Document(element);
            var (parent, previous) = (element.Parent, element.PreviousNode);
            element.AddAnnotation(new Moving());
            try
            {
                element.Remove();
                put(element);
            }
            finally
            {
                element.RemoveAnnotations<Moving>();
            }

            ServiceLocator.GetService<UndoRedoService>()?.OnMoved(document,
                () => Move(element, moved => { if (previous?.Parent == parent) previous.AddAfterSelf(moved); else parent.AddFirst(moved); }),
                () => Move(element, put));
            Raise(document, new CAEXElementChangeEventArgs(element, element.Parent, null, CAEXElementChangeMode.Change));
        }

        private static void Raise(CAEXDocument document, XObject changed, XObjectChange change)
        {
            switch (changed)
            {
                case XAttribute attribute when attribute.Parent != null:
                    Raise(document, new CAEXElementChangeEventArgs(attribute.Parent, attribute.Parent.Parent, attribute.Name.LocalName, CAEXElementChangeMode.Change));
                    break;
                case XElement element when change == XObjectChange.Add:
                    Raise(document, new CAEXElementChangeEventArgs(element, element.Parent, null, CAEXElementChangeMode.Add));
                    break;
                case XElement element when change == XObjectChange.Remove:
                    var pending = element.Annotation<PendingRemoval>();
                    element.RemoveAnnotations<PendingRemoval>();
                    Raise(document, new CAEXElementChangeEventArgs(element, pending?.Parent, null, CAEXElementChangeMode.Delete));
                    break;
                case XElement element:
                    Raise(document, new CAEXElementChangeEventArgs(element, element.Parent, null, CAEXElementChangeMode.Change));
                    break;
                case XText text when text.Parent != null:
                    Raise(document, new CAEXElementChangeEventArgs(text.Parent, text.Parent.Parent, null, CAEXElementChangeMode.Change));
                    break;
            }
        }

        /// <summary>
        /// Reports a change of the document (the services report merges and backups this way).
        /// </summary>
        public static void Raise(CAEXDocument document, CAEXElementChangeEventArgs e) => CAEXElementChangedEvent?.Invoke(document, e);
    }
}
