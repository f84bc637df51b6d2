// Stand-in for the MvvmCross 3 Messenger plugin (Cirrious.MvvmCross.Plugins.Messenger): publish/subscribe hub.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;
        private readonly object _keepAlive;

        // keepAlive: the delivery delegate, so closures live as long as the token does.
        public MvxSubscriptionToken(Action unsubscribe, object keepAlive)
        {
            _unsubscribe = unsubscribe;
            _keepAlive = keepAlive;
        }

        public void Dispose()
        {
            _unsubscribe();
        }
    }

    /// <summary>
    /// This stub declares only Publish and two subscribe forms. The MvvmCross interface also has
    /// Unsubscribe, SubscribeOnThreadPoolThread and subscription queries such as
    /// HasSubscriptionsFor.
    /// </summary>
    public interface IMvxMessenger
    {
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage;
    }

    // Messages go to the subscribers of their exact runtime type. Subscribe delivers on the publisher's thread;
    // SubscribeOnMainThread posts to the SynchronizationContext current when the hub was made (direct call when
    // already on it, or when there was none). Weak subscriptions hold the delegate's target weakly and are dropped
    // once it is collected. A subscriber's exception does not stop delivery to the others: the first one is
    // rethrown to the publisher after all were called.
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Dictionary<Guid, Subscription>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Subscription>>();
        private readonly SynchronizationContext _mainContext = SynchronizationContext.Current;

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, null);
        }

        /// <summary>
        /// The stub posts through the SynchronizationContext captured when the hub was built.
        /// MvvmCross instead sends main-thread deliveries through its registered
        /// IMvxMainThreadDispatcher.
        /// </summary>
        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, _mainContext);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            var type = message.GetType();
            List<KeyValuePair<Guid, Subscription>> subscriptions;
            lock (_lock)
            {
                Dictionary<Guid, Subscription> forType;
                if (!_subscriptions.TryGetValue(type, out forType))
                {
                    return;
                }
                subscriptions = forType.ToList();
            }
            Exception first = null;
            foreach (var subscription in subscriptions)
            {
                try
                {
                    if (!subscription.Value.Deliver(message))
                    {
                        Remove(type, subscription.Key);
                    }
                }
                catch (Exception e)
                {
                    first = first ?? e;
                }
            }
            if (first != null)
            {
                ExceptionDispatchInfo.Capture(first).Throw();
            }
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, SynchronizationContext context)
        {
            if (deliveryAction == null)
            {
                throw new ArgumentNullException("deliveryAction");
            }
            var id = Guid.NewGuid();
            var subscription = new Subscription(deliveryAction, m => deliveryAction((TMessage)m), reference, context);
            lock (_lock)
            {
                Dictionary<Guid, Subscription> forType;
                if (!_subscriptions.TryGetValue(typeof(TMessage), out forType))
                {
                    forType = new Dictionary<Guid, Subscription>();
                    _subscriptions[typeof(TMessage)] = forType;
                }
                forType[id] = subscription;
            }
            return new MvxSubscriptionToken(() => Remove(typeof(TMessage), id), deliveryAction);
        }

        private void Remove(Type type, Guid id)
        {
            lock (_lock)
            {
                Dictionary<Guid, Subscription> forType;
                if (_subscriptions.TryGetValue(type, out forType))
                {
                    forType.Remove(id);
                }
            }
        }

        private sealed class Subscription
        {
            private readonly Action<object> _strong;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly SynchronizationContext _context;

            public Subscription(Delegate action, Action<object> invoker, MvxReference reference, SynchronizationContext context)
            {
                _context = context;
                if (reference == MvxReference.Strong || action.Target == null)
                {
                    _strong = invoker;
                }
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                }
            }

            // False when the weakly held subscriber is gone.
            public bool Deliver(object message)
            {
                object target = null;
                if (_strong == null)
                {
                    target = _target.Target;
                    if (target == null)
                    {
                        return false;
                    }
                }
                if (_context == null || _context == SynchronizationContext.Current)
                {
                    Invoke(target, message);
                }
                else
                {
                    _context.Post(state => Invoke(target, message), null);
                }
                return true;
            }

            private void Invoke(object target, object message)
            {
                if (_strong != null)
                {
                    _strong(message);
                    return;
                }
                try
                {
                    _method.Invoke(target, new[] { message });
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
