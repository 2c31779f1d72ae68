using System;
using System.Collections.Generic;
    /// <summary>
    /// LinkedList that pools nodes after they're removed
    /// </summary>
    public class LinkListPooled<T> : LinkedList<T>
    {
        private readonly Queue<LinkedListNode<T>> _nodePool = new Queue<LinkedListNode<T>>();

        public LinkListPooled()
        {
        }

        /// <summary>
        /// Pre-fills the pool so the first initialCount adds reuse nodes instead of allocating.
        /// </summary>
        public LinkListPooled(int initialCount)
        {
            for (int i = 0; i < initialCount; i++)
            {
                _nodePool.Enqueue(CreateNode(default(T)));
            }
        }

        public new LinkedListNode<T> AddFirst(T value)
        {
            var result = CreateNode(value);
            base.AddFirst(result);
            return result;
        }

        public new LinkedListNode<T> AddLast(T value)
        {
            var result = CreateNode(value);
            base.AddLast(result);
            return result;
        }

        public new LinkedListNode<T> AddAfter(LinkedListNode<T> node, T value)
        {
            var result = CreateNode(value);
            base.AddAfter(node, result);
            return result;
        }

        public new LinkedListNode<T> AddBefore(LinkedListNode<T> node, T value)
        {
            var result = CreateNode(value);
            base.AddBefore(node, result);
            return result;
        }

        /// <summary>
        /// Reused nodes get their value overwritten, so callers must not keep a node after removing
        /// it.
        /// </summary>
        private LinkedListNode<T> CreateNode(T value)
        {
            LinkedListNode<T> result;
            if (_nodePool.Count > 0)
            {
                result = _nodePool.Dequeue();
                result.Value = value;
            }
            else
            {
                result = new LinkedListNode<T>(value);
            }

            return result;
        }

        public new bool Remove(T value)
        {
            // Find does a linear search and takes the first match, so only one of several equal
            // values is removed.
            var node = this.Find(value);
            if(node == null)
            {
                return false;
            }
            // Queued before base.Remove; the node is still reused, and Remove detaches it from the
            // list either way.
            _nodePool.Enqueue(node);
            base.Remove(node);
            return true;
        }

        /// <summary>
        /// Removes a <see cref="LinkedListNode`1"/> from the <see cref="LinkedList`1"/>.
        /// </summary>
        /// <param name="node">The <see cref="LinkedListNode`1"/> to remove from the <see cref="LinkedList`1"/>.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is null.</exception>
        /// <exception cref="System.InvalidOperationException"><paramref name="node"/> is not in the current <see cref="LinkedList`1"/>.</exception>
        public new void Remove(LinkedListNode<T> node)
        {
            // Detaching first means an invalid node throws before it can enter the pool.
            base.Remove(node);
            _nodePool.Enqueue(node);
        }


        /// <summary>
        /// Removes the node at the start of the LinkedList`1.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The LinkedList`1 is empty.-or-The start node is not in the current LinkedList`1.</exception>
        public new void RemoveFirst()
        {
            // On an empty list First is null, so this throws rather than doing nothing.
            Remove(First);
        }

        /// <summary>
        /// Removes the node at the end of the LinkedList`1.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The LinkedList`1 is empty.-or-The last node is not in the current LinkedList`1.</exception>
        public new void RemoveLast()
        {
            Remove(Last);
        }

        /// <summary>
        /// Removes all nodes from the LinkedList`1.
        /// </summary>
        public new void Clear()
        {
            // An empty list returns early so First below is never null.
            if (Count == 0)
                return;
            _nodePool.Enqueue(First);
            // Walks the nodes from the second one onward; stopping at First or null covers either
            // end-of-list form.
            for (var node = First.Next; node != First && node != null; node = node.Next)
            {
                _nodePool.Enqueue(node);
            }
            // Clearing is done after pooling because base.Clear detaches every node and its links.
            base.Clear();
        }


        /// <summary>Adds the specified new node after the specified existing node in the LinkedList`1.</summary>
        /// <param name="node">The <see cref="LinkedListNode`1"/> after which to insert <paramref name="newNode"/>.</param>
        /// <param name="newNode">The new <see cref="LinkedListNode`1"/> to add to the LinkedList`1.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is null.-or-<paramref name="newNode"/> is null.</exception>
        /// <exception cref="System.InvalidOperationException"><paramref name="node"/> is not in the current LinkedList`1.-or-<paramref name="newNode"/> belongs to 
        /// another LinkedList`1 as a result of the LinkedList`1 being not thread-safe.-or-Use a synchronized version of LinkedList`1.</exception>
        public new void AddAfter(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            // External nodes are refused so that every node in the list came from the pool and is
            // returned to it on removal.
            throw new Exception("Can't add external nodes to pooled linkedlist");
        }

        /// <summary>Adds the specified new node before the specified existing node in the LinkedList`1.</summary>
        /// <param name="node">The <see cref="LinkedListNode`1"/> before which to insert <paramref name="newNode"/>.</param>
        /// <param name="newNode">The new <see cref="LinkedListNode`1"/> to add to the LinkedList`1.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is null.-or-<paramref name="newNode"/> is null.</exception>
        /// <exception cref="System.InvalidOperationException"><paramref name="node"/> is not in the current LinkedList`1.-or-<paramref name="newNode"/> belongs to 
        /// another LinkedList`1 as a result of the LinkedList`1 being not thread-safe.-or-Use a synchronized version of LinkedList`1.</exception>
        public new void AddBefore(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            throw new Exception("Can't add external nodes to pooled linkedlist");
        }

        /// <summary>Adds the specified new node at the start of the LinkedList`1.</summary>
        /// <param name="node">The new <see cref="LinkedListNode`1"/> to add at the start of the LinkedList`1.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is null.</exception>
        /// <exception cref="System.InvalidOperationException"><paramref name="node"/> belongs to another LinkedList`1 as a result of the LinkedList`1 
        /// being not thread-safe.-or-Use a synchronized version of LinkedList`1.</exception>
        public new void AddFirst(LinkedListNode<T> node)
        {
            throw new Exception("Can't add external nodes to pooled linkedlist");
        }

        /// <summary>Adds the specified new node at the end of the LinkedList`1.</summary>
        /// <param name="node">The new LinkedListNode`1 to add at the end of the LinkedList`1.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is null.</exception>
        /// <exception cref="System.InvalidOperationException"><paramref name="node"/> belongs to another LinkedList`1 as a result of the LinkedList`1 
        /// being not thread-safe.-or-Use a synchronized version of LinkedList`1.</exception>
        public new void AddLast(LinkedListNode<T> node)
        {
            throw new Exception("Can't add external nodes to pooled linkedlist");
        }
    }
