using System;

namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>Runs work items one after another.</summary>
    public interface IWorkScheduler
    {
        /// <summary>Queues the item; false when it can't be queued.</summary>
        bool Schedule(IWorkItem workItem);

        /// <summary>Cancels the queued items and the running one.</summary>
        void CancelAllWorkItems();

        bool IsWorkQueueBusy { get; }

        /// <summary>Raised when the queue becomes empty.</summary>
        event EventHandler WorkQueueIdleEvent;

        /// <summary>Raised when an item starts (the item) and when the queue becomes empty (null).</summary>
        event EventHandler<IWorkItem> WorkItemChangedEvent;
    }
}
