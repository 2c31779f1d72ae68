/*
 * Linked list that keeps a dictionary from each value to its node, so a value is held at most
 * once, and recycles removed nodes through a queue instead of allocating. Adding a value already
 * present moves its existing node to the new position and returns false, while a new value returns
 * true. Only values may be added: the overloads taking LinkedListNode always throw.
 */
using System.Collections.Generic;
using System;

public class LinkListPooledLookup<T> : LinkedListNoAlloc<T>
{
    private readonly Dictionary<T,LinkedListNodeNoAlloc<T>> _nodeLookup = new Dictionary<T, LinkedListNodeNoAlloc<T>>();
    private readonly Queue<LinkedListNodeNoAlloc<T>> _nodePool = new Queue<LinkedListNodeNoAlloc<T>>();

    public LinkListPooledLookup()
    {
        
    }

    /// <summary>
    /// Preallocates pooled nodes holding default values; Value is overwritten when one is taken.
    /// </summary>
    public LinkListPooledLookup(int initialCount)
    {
        for (int i = 0; i < initialCount; i++)
        {
            _nodePool.Enqueue(new LinkedListNodeNoAlloc<T>(default(T)));
        }
    }

    public bool AddFirst(T value)
    {
        LinkedListNodeNoAlloc<T> node;
        bool created = CreateOrRemoveNode(value, out node);
        base.AddFirst(node);
        return created;
    }

    public bool AddLast(T value)
    {
        LinkedListNodeNoAlloc<T> node;
        bool created = CreateOrRemoveNode(value, out node);
        base.AddLast(node);
        return created;
    }

    public bool AddAfter(LinkedListNodeNoAlloc<T> node, T value)
    {
        LinkedListNodeNoAlloc<T> newNode;
        bool created = CreateOrRemoveNode(value, out newNode);
        base.AddAfter(node, newNode);
        return created;
    }

    public bool AddBefore(LinkedListNodeNoAlloc<T> node, T value)
    {
        LinkedListNodeNoAlloc<T> newNode;
        bool created = CreateOrRemoveNode(value, out newNode);
        base.AddBefore(node, newNode);
        return created;
    }

    private bool CreateOrRemoveNode(T value, out LinkedListNodeNoAlloc<T> node)
    {
        // An existing node is unlinked with base.Remove, which leaves the lookup entry and the
        // pool untouched, so the caller reinserts the same node.
        if (_nodeLookup.TryGetValue(value, out node))
        {
            base.Remove(node);
            return false;
        }

        if (_nodePool.Count > 0)
        {
            node = _nodePool.Dequeue();
            node.Value = value;
        }
        else
        {
            node = new LinkedListNodeNoAlloc<T>(value);
        }

        _nodeLookup[value] = node;
        return true;
    }

    public bool Remove(T value)
    {
        // Lookup goes through the base Find rather than the dictionary.
        LinkedListNodeNoAlloc<T> node = Find(value);
        if (node == null)
        {
            return false;
        }
        Remove(node);
        return true;
    }

    /// <summary>
    /// Hides the base Remove so every removal also drops the lookup entry and returns the node to
    /// the pool.
    /// </summary>
    public new void Remove(LinkedListNodeNoAlloc<T> node)
    {
        _nodeLookup.Remove(node.Value);
        base.Remove(node);
        _nodePool.Enqueue(node);
    }

    public new void RemoveFirst()
    {
        Remove(First);
    }

    public new void RemoveLast()
    {
        Remove(Last);
    }
    
    public new void Clear()
    {
        if (Count == 0)
        {
            return;
        }
        // Walks the ring from First, and Next returns null at the last node. With nodes A, B, C
        // the pool receives A, B, then C before the links are cleared.
        _nodePool.Enqueue(First);
        for (var loopNode = First.Next; loopNode != First && loopNode != null; loopNode = loopNode.Next)
        {
            _nodePool.Enqueue(loopNode);
        }
        base.Clear();
        _nodeLookup.Clear();
    }

    /// <summary>
    /// These overloads take LinkedListNode&lt;T&gt; rather than pooled nodes and always throw.
    /// </summary>
    public void AddAfter(LinkedListNode<T> node, LinkedListNode<T> newNode)
    {
        throw new Exception("Can't add external nodes to pooled linkedlist");
    }

    public void AddBefore(LinkedListNode<T> node, LinkedListNode<T> newNode)
    {
        throw new Exception("Can't add external nodes to pooled linkedlist");
    }

    public void AddFirst(LinkedListNode<T> node)
    {
        throw new Exception("Can't add external nodes to pooled linkedlist");
    }

    public void AddLast(LinkedListNode<T> node)
    {
        throw new Exception("Can't add external nodes to pooled linkedlist");
    }
}
