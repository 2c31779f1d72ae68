/*
 * Node of a circular doubly linked list owned by LinkedListNoAlloc: forward and back form a ring
 * while the node is attached, and container marks membership. The internal methods let the list
 * splice, detach and reattach existing nodes, which is how pooled nodes are reused.
 */
using System.Collections.Generic;

public sealed class LinkedListNodeNoAlloc<T>
{
    private T item;
    private LinkedListNoAlloc<T> container;
    internal LinkedListNodeNoAlloc<T> forward;
    internal LinkedListNodeNoAlloc<T> back;
    
    /// <summary>
    /// The public constructor leaves the node unattached, with no list and null links, ready to be
    /// pooled.
    /// </summary>
    public LinkedListNodeNoAlloc(T value)
    {
        item = value;
    }
    /// <summary>
    /// A lone node links to itself in both directions.
    /// </summary>
    internal LinkedListNodeNoAlloc(LinkedListNoAlloc<T> list, T value)
    {
        container = list;
        item = value;
        forward = this;
        back = this;
    }
    
    internal LinkedListNodeNoAlloc(LinkedListNoAlloc<T> list, T value, LinkedListNodeNoAlloc<T> previousNode, LinkedListNodeNoAlloc<T> nextNode)
    {
        container = list;
        item = value;
        back = previousNode;
        forward = nextNode;

        previousNode.forward = this;
        nextNode.back = this;
    }

    /// <summary>
    /// Expects an attached node; afterwards its links and container are null.
    /// </summary>
    internal void Detach()
    {
        back.forward = forward;
        forward.back = back;
        forward = back = null;
        container = null;
    }

    internal void SelfReference(LinkedListNoAlloc<T> list)
    {
        forward = this;
        back = this;
        container = list;
    }

    internal void InsertBetween(LinkedListNodeNoAlloc<T> previousNode, LinkedListNodeNoAlloc<T> nextNode, LinkedListNoAlloc<T> list)
    {
        previousNode.forward = this;
        nextNode.back = this;
        forward = nextNode;
        back = previousNode;
        container = list;
    }
    
    public LinkedListNoAlloc<T> List
    {
        get { return container; }
    }

    public LinkedListNodeNoAlloc<T> Next
    {
        get
        {
            // The ring wraps, so Next is null for the node whose forward is the list's first; in
            // A, B, C, C.Next is null.
            return container == null || forward == container.first ? null : forward;
        }
    }

    public LinkedListNodeNoAlloc<T> Previous
    {
        get
        {
            // Likewise the first node reports no Previous.
            return container == null || this == container.first ? null : back;
        }
    }
	
    public T Value
    {
        get
        {
            return item;
        }

        set
        {
            item = value;
        }
    }
}
