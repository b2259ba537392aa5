// Stand-in for the Azure Mobile Apps client's event manager (Microsoft.WindowsAzure.MobileServices
// .Eventing) and the store-operation event (…Sync.StoreOperationCompletedEvent): subscribers get
// every event of their type the client publishes. Not a port of the client.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.MobileServices.Sync;

namespace Microsoft.WindowsAzure.MobileServices.Eventing
{
    /// <summary>
    /// Publish copies, under the lock, the handlers whose registered type the event is an instance
    /// of, then calls them in order outside the lock, so a handler may subscribe or unsubscribe
    /// without deadlock. Disposing a subscription removes it, and disposing it again does nothing.
    /// </summary>
    public interface IMobileServiceEvent
    {
    }

    public interface IMobileServiceEventManager
    {
        IDisposable Subscribe<T>(Action<T> next) where T : class, IMobileServiceEvent;
    }

    internal class MobileServiceEventManager : IMobileServiceEventManager
    {
        readonly List<(Type Type, Action<IMobileServiceEvent> Next)> subscriptions = new List<(Type, Action<IMobileServiceEvent>)>();

        public IDisposable Subscribe<T>(Action<T> next) where T : class, IMobileServiceEvent
        {
            var subscription = (typeof(T), (Action<IMobileServiceEvent>)(e => next((T)e)));
            lock (subscriptions)
                subscriptions.Add(subscription);
            return new Unsubscriber(() => { lock (subscriptions) subscriptions.Remove(subscription); });
        }

        internal void Publish(IMobileServiceEvent mobileServiceEvent)
        {
            List<Action<IMobileServiceEvent>> targets;
            lock (subscriptions)
                targets = subscriptions.Where(s => s.Type.IsInstanceOfType(mobileServiceEvent)).Select(s => s.Next).ToList();
            foreach (var next in targets)
                next(mobileServiceEvent);
        }

        sealed class Unsubscriber : IDisposable
        {
            Action dispose;

            public Unsubscriber(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose()
            {
                dispose?.Invoke();
                dispose = null;
            }
        }
    }
}

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    /// <summary>Where a change to the local store came from.</summary>
    public enum StoreOperationSource
    {
        Local,
        LocalConflictResolution,
        ServerPull,
        ServerPush
    }

    public class StoreOperation
    {
        internal StoreOperation(StoreOperationSource source)
        {
            Source = source;
        }

        public StoreOperationSource Source { get; }
    }

    public class StoreOperationCompletedEvent : Eventing.IMobileServiceEvent
    {
        internal StoreOperationCompletedEvent(StoreOperation operation)
        {
            Operation = operation;
        }

        public StoreOperation Operation { get; }
    }
}
