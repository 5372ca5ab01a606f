// Stand-in for Prism's event aggregator (Prism is not served here): synchronous publish to the
// subscribers of the moment.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var e))
                    _events[typeof(TEvent)] = e = new TEvent();
                return (TEvent)e;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Holds the delegate strongly and returns nothing; Prism by default keeps only a weak
        /// reference and returns a SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers) _subscribers.Add(action);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_subscribers) _subscribers.Remove(action);
        }

        public bool Contains(Action<TPayload> action)
        {
            lock (_subscribers) return _subscribers.Contains(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] snapshot;
            lock (_subscribers) snapshot = _subscribers.ToArray();
            foreach (var action in snapshot)
                action(payload);
        }
    }
}
