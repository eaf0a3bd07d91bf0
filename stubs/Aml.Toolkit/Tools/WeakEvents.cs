// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its weak event helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Aml.Toolkit.Tools
{
    /// <summary>
    /// A weak event listener that hands the events it receives to a handler.
    /// </summary>
    public class DelegatingWeakEventListener : IWeakEventListener
    {
        private readonly EventHandler _handler;

        public DelegatingWeakEventListener(EventHandler handler)
        {
            _handler = handler;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            _handler(sender, e);
            return true;
        }
    }

    /// <summary>
    /// Connects listeners to an event of a source, named by its name, without the source keeping
    /// the listeners alive: a listener that is gone is disconnected at the next event.
    /// </summary>
    public static class GenericWeakEventManager
    {
        private static readonly List<Subscription> Subscriptions = new();

        public static void AddListener(object source, string eventName, IWeakEventListener listener)
        {
            var eventInfo = source.GetType().GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public)
                ?? throw new ArgumentException($"{source.GetType().Name} has no event {eventName}.", nameof(eventName));
            var subscription = new Subscription(source, eventInfo, listener);
            lock (Subscriptions)
            {
                Subscriptions.Add(subscription);
            }

            eventInfo.AddEventHandler(source, subscription.Handler);
        }

        public static void RemoveListener(object source, string eventName, IWeakEventListener listener)
        {
            List<Subscription> removed;
            lock (Subscriptions)
            {
                removed = Subscriptions.Where(s => s.Source.TryGetTarget(out var target) && target == source && s.Event.Name == eventName && s.Listener.TryGetTarget(out var l) && l == listener).ToList();
                Subscriptions.RemoveAll(removed.Contains);
            }

            foreach (var subscription in removed)
            {
                subscription.Event.RemoveEventHandler(source, subscription.Handler);
            }
        }

        private sealed class Subscription
        {
            public Subscription(object source, EventInfo eventInfo, IWeakEventListener listener)
            {
                Source = new WeakReference<object>(source);
                Event = eventInfo;
                Listener = new WeakReference<IWeakEventListener>(listener);
                Handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(Subscription).GetMethod(nameof(Deliver), BindingFlags.Instance | BindingFlags.NonPublic));
            }

            public EventInfo Event { get; }

            public Delegate Handler { get; }

            public WeakReference<IWeakEventListener> Listener { get; }

            public WeakReference<object> Source { get; }

            private void Deliver(object sender, EventArgs e)
            {
                if (Listener.TryGetTarget(out var listener))
                {
                    listener.ReceiveWeakEvent(typeof(GenericWeakEventManager), sender, e);
                    return;
                }

                lock (Subscriptions)
                {
                    Subscriptions.Remove(this);
                }

                if (Source.TryGetTarget(out var source))
                {
                    Event.RemoveEventHandler(source, Handler);
                }
            }
        }
    }
}
