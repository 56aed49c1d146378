// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events); see stubs/Prism in the README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>An event with a payload that subscribers receive on the thread they chose.</summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private class Subscription
        {
            public SubscriptionToken Token;
            public Action<TPayload> Action;
            public ThreadOption ThreadOption;
            public Predicate<TPayload> Filter;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        /// <summary>
        /// keepSubscriberReferenceAlive is ignored and every action is held strongly, so a
        /// subscriber stays alive until it is unsubscribed; Prism holds only a weak reference when
        /// the flag is false.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            Subscription subscription = new Subscription { Token = new SubscriptionToken(), Action = action, ThreadOption = threadOption, Filter = filter };
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        public virtual void Publish(TPayload payload)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }
            foreach (Subscription subscription in subscriptions)
            {
                if (subscription.Filter != null && !subscription.Filter(payload))
                {
                    continue;
                }
                Action<TPayload> action = subscription.Action;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread:
                        // Queued on the UI thread's dispatcher, even when published there.
                        UIDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => action(payload)));
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(state => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscriptions)
            {
                // Removes every subscription with this action, whereas Prism removes only the
                // first match.
                _subscriptions.RemoveAll(s => s.Action == subscriber);
            }
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                return _subscriptions.Any(s => s.Token == token);
            }
        }
    }
}
