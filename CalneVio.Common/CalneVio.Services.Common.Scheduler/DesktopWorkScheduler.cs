/*
 * Runs work items one at a time on a worker thread that exists only while there is work: Schedule
 * starts the thread when none is running, and Run ends it when it finds the queue empty. The
 * fields are read and written under the queue's lock, and the start and idle notifications come
 * from the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>
    /// A work queue with its own thread: items run in the order scheduled; cancelling reaches the queued
    /// items and the running one; the idle event follows the last item.
    /// </summary>
    public class DesktopWorkScheduler : IWorkScheduler
    {
        private readonly ILog _log;
        private readonly Queue<IWorkItem> _queue = new Queue<IWorkItem>();
        private IWorkItem _current;
        private Thread _thread;

        public DesktopWorkScheduler(ILog log)
        {
            _log = log;
        }

        public event EventHandler WorkQueueIdleEvent;
        public event EventHandler<IWorkItem> WorkItemChangedEvent;

        public bool IsWorkQueueBusy
        {
            // Busy also covers the item now running, which has already left the queue.
            get { lock (_queue) { return _current != null || _queue.Count > 0; } }
        }

        public bool Schedule(IWorkItem workItem)
        {
            if (workItem == null)
            {
                return false;
            }
            lock (_queue)
            {
                _queue.Enqueue(workItem);
                // Run clears _thread under this same lock when it stops, so an item queued before
                // that is taken by the running worker, and one queued after it starts a new
                // thread.
                if (_thread == null)
                {
                    _thread = new Thread(Run) { IsBackground = true, Name = "Work scheduler" };
                    _thread.Start();
                }
            }
            return true;
        }

        public void CancelAllWorkItems()
        {
            List<IWorkItem> items;
            lock (_queue)
            {
                items = new List<IWorkItem>(_queue);
                if (_current != null)
                {
                    // Cancelled items stay queued and are still executed in turn; Cancel is called
                    // outside the lock, on the caller's thread.
                    items.Add(_current);
                }
            }
            foreach (IWorkItem item in items)
            {
                item.Cancel();
            }
        }

        private void Run()
        {
            while (true)
            {
                IWorkItem item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        // The idle notifications are raised with the lock held; a handler on this
                        // thread that calls Schedule enqueues and starts a fresh worker, because
                        // _thread is already null.
                        _current = null;
                        _thread = null;
                        // raised before a new worker can start an item
                        Raise(null);
                        EventHandler idle = WorkQueueIdleEvent;
                        if (idle != null)
                        {
                            idle(this, EventArgs.Empty);
                        }
                        break;
                    }
                    // _current is set under the lock so IsWorkQueueBusy and CancelAllWorkItems see
                    // the item while it runs; it stays set until the next dequeue or the idle
                    // pass.
                    item = _current = _queue.Dequeue();
                }
                Raise(item);
                try
                {
                    item.Execute();
                }
                catch (Exception e)
                {
                    // A failing item is logged, and the loop goes on to the next one.
                    _log.Error("Work item '" + item.Name + "' failed", e);
                }
            }
        }

        private void Raise(IWorkItem item)
        {
            EventHandler<IWorkItem> handler = WorkItemChangedEvent;
            if (handler != null)
            {
                handler(this, item);
            }
        }
    }
}
