// Stand-in for the MvvmCross Messenger plugin: a hub delivering messages by type to weak or
// strong subscriptions that end when their token is disposed (or, for weak ones, collected).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>
    /// Keeps its dependent objects (the delivery action) alive and ends the subscription when
    /// disposed.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly object[] _dependentObjects;
        private Action _disposeMe;

        public MvxSubscriptionToken(Guid id, Action disposeMe, params object[] dependentObjects)
        {
            Id = id;
            _disposeMe = disposeMe;
            _dependentObjects = dependentObjects;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            var disposeMe = _disposeMe;
            _disposeMe = null;
            disposeMe?.Invoke();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>
    /// Weak subscriptions: the hub holds the token weakly and the token holds the action.
    /// Strong ones: the hub holds the action. Delivery runs on the publishing thread.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Func<Action<MvxMessage>>>> _subscriptions =
            new Dictionary<Type, Dictionary<Guid, Func<Action<MvxMessage>>>>();
        private readonly object _lock = new object();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            var id = Guid.NewGuid();
            Action<MvxMessage> deliver = message => deliveryAction((TMessage)message);
            var token = new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id), deliver);
            Func<Action<MvxMessage>> lookup;
            if (reference == MvxReference.Strong)
            {
                lookup = () => deliver;
            }
            else
            {
                lookup = WeakLookup(token, deliver);
            }
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var byId))
                    _subscriptions[typeof(TMessage)] = byId = new Dictionary<Guid, Func<Action<MvxMessage>>>();
                byId[id] = lookup;
            }
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            Remove(typeof(TMessage), subscriptionToken.Id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            var actions = new List<Action<MvxMessage>>();
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var byId))
                    return;
                foreach (var entry in byId.ToList())
                {
                    var action = entry.Value();
                    if (action == null)
                        byId.Remove(entry.Key);
                    else
                        actions.Add(action);
                }
            }
            foreach (var action in actions)
                action(message);
        }

        /// <summary>
        /// A lookup that holds neither the token nor the action (built here so no closure over
        /// the caller's locals keeps them alive).
        /// </summary>
        private static Func<Action<MvxMessage>> WeakLookup(MvxSubscriptionToken token, Action<MvxMessage> deliver)
        {
            var weakToken = new WeakReference<MvxSubscriptionToken>(token);
            var weakAction = new WeakReference<Action<MvxMessage>>(deliver);
            return () => weakToken.TryGetTarget(out _) && weakAction.TryGetTarget(out var action) ? action : null;
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_lock)
            {
                if (_subscriptions.TryGetValue(messageType, out var byId))
                    byId.Remove(id);
            }
        }
    }
}
