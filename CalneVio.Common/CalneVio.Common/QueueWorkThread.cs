/*
 * One background thread drains a queue under a monitor: QueueWork enqueues and pulses, and Run
 * waits while nothing is queued and no stop is set, then handles each item outside the lock. Items
 * queued before Start are kept and handled once the thread runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CalneVio.Common
{
    /// <summary>
    /// A thread that hands queued items, in order, to its handler. SignalToStop ends it once the queue is
    /// empty; Stop ends it without handling what is left.
    /// </summary>
    public class QueueWorkThread<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly Action<T> _handler;
        private readonly Thread _thread;
        private bool _stopWhenEmpty;
        private bool _stopped;

        public QueueWorkThread(string name, Action<T> handler)
        {
            _handler = handler;
            // A background thread does not keep the process alive; Start must be called before any
            // item is handled.
            _thread = new Thread(Run) { Name = name, IsBackground = true };
        }

        public void Start()
        {
            _thread.Start();
        }

        public void QueueWork(T item)
        {
            lock (_queue)
            {
                // After either kind of stop, new items are dropped without notice.
                if (_stopped || _stopWhenEmpty)
                {
                    return;
                }
                _queue.Enqueue(item);
                Monitor.Pulse(_queue);
            }
        }

        public void SignalToStop()
        {
            lock (_queue)
            {
                _stopWhenEmpty = true;
                Monitor.Pulse(_queue);
            }
        }

        public void Stop()
        {
            lock (_queue)
            {
                _stopped = true;
                _queue.Clear();
                Monitor.Pulse(_queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                T item;
                lock (_queue)
                {
                    while (_queue.Count == 0 && !_stopped && !_stopWhenEmpty)
                    {
                        Monitor.Wait(_queue);
                    }
                    // A hard stop returns even with items left; a stop-when-empty returns only
                    // once the queue has drained, so the loop goes on while items remain.
                    if (_stopped || _queue.Count == 0)
                    {
                        return;
                    }
                    item = _queue.Dequeue();
                }
                // Called outside the lock so producers can keep queueing while an item is handled.
                _handler(item);
            }
        }
    }
}
