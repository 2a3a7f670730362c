/*
 * Queue wrappers that take one shared lock around every access, so calls from several threads run
 * one at a time. SyncEventQueue also sets an AutoResetEvent on each push, which releases one
 * waiting consumer. That event has to be assigned before the first push.
 */
using System.Collections.Generic;
using System.Threading;

namespace SharpLib
{
    public class SyncQueue<T>
    {
        protected readonly object _locker;
        protected readonly Queue<T> _queue;

        public int Count
        {
            get
            {
                lock (_locker)
                {
                    return _queue.Count;
                }
            }
        }

        public SyncQueue()
        {
            _locker = new object();
            _queue = new Queue<T>();
        }

        public void Push(T item)
        {
            lock (_locker)
            {
                _queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Like Queue.Dequeue, this throws InvalidOperationException when the queue is empty; Peek
        /// behaves the same way.
        /// </summary>
        public T Pop()
        {
            lock (_locker)
            { 
                return _queue.Dequeue();
            }
        }

        public T Peek()
        {
            lock (_locker)
            {
                return _queue.Peek();
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                _queue.Clear();
            }
        }
    }

    public class SyncEventQueue<T> : SyncQueue<T> 
    {
        AutoResetEvent _event;
        
        public AutoResetEvent Event
        {
            get { return _event; }
            set { _event = value; }
        }
        
        public SyncEventQueue() 
            : base()
        {
            // Left null here, and Push dereferences it, so Event must be set before anything is
            // pushed.
            _event = null;
        }

        /// <summary>
        /// Hides the base Push without overriding it, so a call through a SyncQueue&lt;T&gt;
        /// reference enqueues without setting the event.
        /// </summary>
        public void Push(T item)
        {
            lock (_locker)
            {
                _queue.Enqueue(item);
                _event.Set();
            }
        }
    }
}
