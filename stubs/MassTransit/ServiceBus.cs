// Stand-in for the MassTransit service bus of the old static API that GALVELIA.DataProvider.MassTransit calls
// (CurrentMessage.Respond); no served MassTransit has it. An in-process bus per bus id: a
// published message is queued and handed, on the bus's own thread, to every subscriber of its
// type; a subscriber answers the message it is handling with CurrentMessage.Respond, which hands
// the answer to the reply address the sender published with. Messages pass by reference.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace MassTransit
{
    public class ServiceBus
    {
        private static readonly Dictionary<string, ServiceBus> Buses = new Dictionary<string, ServiceBus>();

        private readonly BlockingCollection<KeyValuePair<object, Action<object>>> _queue = new BlockingCollection<KeyValuePair<object, Action<object>>>();

        private readonly List<Action<object>> _subscribers = new List<Action<object>>();

        private ServiceBus()
        {
            new Thread(Deliver) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The bus of this id in this process, made at first use.
        /// </summary>
        public static ServiceBus Named(string busId)
        {
            lock (Buses)
            {
                if (!Buses.TryGetValue(busId, out ServiceBus bus))
                    Buses.Add(busId, bus = new ServiceBus());
                return bus;
            }
        }

        public void Subscribe<T>(Action<T> handler) where T : class
        {
            lock (_subscribers)
                _subscribers.Add(message => { if (message is T typed) handler(typed); });
        }

        /// <summary>
        /// Queues the message for the subscribers of its type; with none, it is dropped.
        /// </summary>
        public void Publish<T>(T message, Action<object> replyTo) where T : class
        {
            _queue.Add(new KeyValuePair<object, Action<object>>(message, replyTo));
        }

        private void Deliver()
        {
            foreach (var message in _queue.GetConsumingEnumerable())
            {
                Action<object>[] subscribers;
                lock (_subscribers)
                    subscribers = _subscribers.ToArray();
                CurrentMessage.ReplyTo = message.Value;
                foreach (var subscriber in subscribers)
                    subscriber(message.Key);
                CurrentMessage.ReplyTo = null;
            }
        }
    }

    /// <summary>
    /// The message the bus is handing to a subscriber on this thread.
    /// </summary>
    public static class CurrentMessage
    {
        [ThreadStatic]
        internal static Action<object> ReplyTo;

        public static void Respond<T>(T message) where T : class
        {
            if (ReplyTo == null)
                throw new InvalidOperationException("Respond is called outside a message handler");
            ReplyTo(message);
        }
    }
}
