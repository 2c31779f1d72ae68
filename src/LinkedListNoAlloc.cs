/*
 * The list keeps only the head node and a count, and the nodes link themselves through
 * SelfReference, InsertBetween and Detach. Each node's List marks its owner, which the add and
 * remove methods check before every change.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Circular doubly linked list that links caller-supplied nodes, so adding and removing allocate
/// nothing; the nodes can be pooled and reused (see LinkListPooledLookup). first is the head, and
/// its back link is the tail.
/// </summary>
public class LinkedListNoAlloc<T>
{
    internal LinkedListNodeNoAlloc<T> first;
    private int count;

    public LinkedListNodeNoAlloc<T> First
    {
        get { return first; }
    }

    public LinkedListNodeNoAlloc<T> Last
    {
        get { return first == null ? null : first.back; }
    }

    public int Count
    {
        get { return count; }
    }

    public void AddFirst(LinkedListNodeNoAlloc<T> node)
    {
        ValidateNewNode(node);
        if (first == null)
        {
            node.SelfReference(this);
        }
        else
        {
            node.InsertBetween(first.back, first, this);
        }
        // The insert alone places the node right after the tail; only moving first here makes it
        // the head, and AddLast skips this step so the node ends as the tail.
        first = node;
        count++;
    }

    public void AddLast(LinkedListNodeNoAlloc<T> node)
    {
        ValidateNewNode(node);
        if (first == null)
        {
            node.SelfReference(this);
            first = node;
        }
        else
        {
            node.InsertBetween(first.back, first, this);
        }
        count++;
    }

    public void AddAfter(LinkedListNodeNoAlloc<T> node, LinkedListNodeNoAlloc<T> newNode)
    {
        ValidateNode(node);
        ValidateNewNode(newNode);
        // No head update is needed: after the tail, the new node lands just before first and
        // becomes the new tail.
        newNode.InsertBetween(node, node.forward, this);
        count++;
    }

    public void AddBefore(LinkedListNodeNoAlloc<T> node, LinkedListNodeNoAlloc<T> newNode)
    {
        ValidateNode(node);
        ValidateNewNode(newNode);
        newNode.InsertBetween(node.back, node, this);
        // Without this, inserting before the head would leave the new node at the tail position.
        if (node == first)
        {
            first = newNode;
        }
        count++;
    }

    public void Remove(LinkedListNodeNoAlloc<T> node)
    {
        ValidateNode(node);
        // With one node, forward points back to the node itself, so first must be cleared instead
        // of advanced.
        if (count == 1)
        {
            first = null;
        }
        else if (node == first)
        {
            // first is advanced before Detach, so forward is read while the node is still linked.
            first = node.forward;
        }
        node.Detach();
        count--;
    }

    /// <summary>
    /// The first node holding value, or null.
    /// </summary>
    public LinkedListNodeNoAlloc<T> Find(T value)
    {
        LinkedListNodeNoAlloc<T> node = first;
        if (node == null)
        {
            return null;
        }
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        // The do-while checks first once and stops when the walk comes back around to it.
        do
        {
            if (comparer.Equals(node.Value, value))
            {
                return node;
            }
            node = node.forward;
        }
        while (node != first);
        return null;
    }

    /// <summary>
    /// Unlinks every node so each can be reused.
    /// </summary>
    public void Clear()
    {
        while (first != null)
        {
            LinkedListNodeNoAlloc<T> node = first;
            // forward is read before Detach; the count check ends the loop on the last node, whose
            // forward is itself.
            first = count == 1 ? null : node.forward;
            node.Detach();
            count--;
        }
        count = 0;
    }

    private void ValidateNode(LinkedListNodeNoAlloc<T> node)
    {
        if (node == null)
        {
            throw new ArgumentNullException("node");
        }
        if (node.List != this)
        {
            throw new InvalidOperationException("The node does not belong to this list.");
        }
    }

    private static void ValidateNewNode(LinkedListNodeNoAlloc<T> node)
    {
        if (node == null)
        {
            throw new ArgumentNullException("node");
        }
        // Rejects a node already in any list, this one included; it must be removed first.
        if (node.List != null)
        {
            throw new InvalidOperationException("The node already belongs to a list.");
        }
    }
}
