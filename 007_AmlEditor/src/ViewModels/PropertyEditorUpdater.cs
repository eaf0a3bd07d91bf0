using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.CAEX.Commands;

namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// Shared by the editors of one property panel: holds the panel's set of expanded nodes and
    /// keeps track of the change handlers that the editors attach to the CAEX change event, so
    /// that an editor which is replaced or disposed stops receiving changes.
    /// </summary>
    public class PropertyEditorUpdater
    {
        private readonly List<(object subscriber, EventHandler<CAEXElementChangeEventArgs> handler)> _subscriptions = new();

        public PropertyEditorUpdater(HashSet<(XElement, string)> expansions)
        {
            Expansions = expansions;
        }

        /// <summary>
        /// The expanded nodes, keyed by the XML node and the name of the expanded property. The set
        /// belongs to the panel, so every editor built from it sees the same state.
        /// </summary>
        public HashSet<(XElement, string)> Expansions { get; }

        public void Add((XElement, string) expansion)
        {
            Expansions.Add(expansion);
        }

        /// <summary>
        /// Records the handler that the subscriber has attached to the CAEX change event.
        /// </summary>
        public void Subscribe(object subscriber, EventHandler<CAEXElementChangeEventArgs> handler)
        {
            lock (_subscriptions)
            {
                if (!_subscriptions.Contains((subscriber, handler)))
                    _subscriptions.Add((subscriber, handler));
            }
        }

        /// <summary>
        /// Detaches the handlers of the subscriber from the CAEX change event.
        /// </summary>
        public void Unsubscribe(object subscriber)
        {
            lock (_subscriptions)
            {
                foreach (var subscription in _subscriptions.Where(s => ReferenceEquals(s.subscriber, subscriber)).ToList())
                {
                    CaexCommand.CAEXElementChangedEvent -= subscription.handler;
                    _subscriptions.Remove(subscription);
                }
            }
        }

        /// <summary>
        /// Detaches the handlers of every subscriber of this updater.
        /// </summary>
        public void Unsubscribe()
        {
            lock (_subscriptions)
            {
                foreach (var subscription in _subscriptions)
                {
                    CaexCommand.CAEXElementChangedEvent -= subscription.handler;
                }
                _subscriptions.Clear();
            }
        }
    }
}
