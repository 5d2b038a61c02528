// Stand-in for MvvmCross WeakSubscription: PropertyChanged subscriptions that the source holds weakly.
using System;
using System.ComponentModel;

namespace MvvmCross.WeakSubscription
{
    /// <summary>
    /// The source holds this subscription weakly and the subscription holds the handler: the
    /// handler runs until the subscription is disposed or collected.
    /// </summary>
    public class MvxNotifyPropertyChangedEventSubscription : IDisposable
    {
        private readonly EventHandler<PropertyChangedEventArgs> _handler;
        /// <summary>
        /// This stub keeps the source in a strong field until Dispose, unlike MvvmCross, whose
        /// subscription holds its source only through a WeakReference.
        /// </summary>
        private INotifyPropertyChanged _source;
        private PropertyChangedEventHandler _relay;

        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
        {
            _handler = handler;
            _source = source;
            _relay = Relay(source, new WeakReference<MvxNotifyPropertyChangedEventSubscription>(this));
            source.PropertyChanged += _relay;
        }

        public void Dispose()
        {
            if (_source != null)
                _source.PropertyChanged -= _relay;
            _source = null;
        }

        private static PropertyChangedEventHandler Relay(INotifyPropertyChanged source, WeakReference<MvxNotifyPropertyChangedEventSubscription> weak)
        {
            PropertyChangedEventHandler relay = null;
            relay = (sender, args) =>
            {
                if (weak.TryGetTarget(out var subscription))
                    subscription._handler(sender, args);
                else
                    source.PropertyChanged -= relay;
            };
            return relay;
        }
    }

    public static class MvxWeakSubscriptionExtensions
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
        {
            return new MvxNotifyPropertyChangedEventSubscription(source, handler);
        }
    }
}
