/*
 * Queue that also remembers the most recently enqueued item in Last.
 */
using System.Collections;
using System.Collections.Generic;

namespace TalreRia {
    public class ChatQueue<T> : Queue<T>
    {
        public T Last{ get; private set; }
        /// <summary>
        /// Hides rather than overrides Queue.Enqueue, so calls through a Queue&lt;T&gt; reference
        /// skip Last; Dequeue and Clear leave Last unchanged.
        /// </summary>
        public new void Enqueue(T item)
        {
            Last = item;
            base.Enqueue(item);
        }
    }
}
