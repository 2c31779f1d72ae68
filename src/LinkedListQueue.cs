/*
 * Keeps a FIFO queue of values in which each key owns at most one node and carries a reference
 * count. Enqueue raises the key's count and adds a node only for a new key; otherwise it returns
 * the value already queued. Remove lowers the count and unlinks the node only when the count
 * reaches zero. Dequeue takes the front node and drops its key's count entirely.
 */
using System.Collections;
using System.Collections.Generic;

public class LinkedListQueue<T, TK>
{
	LinkedList<T> _queue = new LinkedList<T>();
	/// <summary>
	/// Pairs each key with its node. Its Count must match _queue.Count, and this is checked after
	/// each change.
	/// </summary>
	SymmetricDictionary<TK, LinkedListNode<T>> _queueContents = new SymmetricDictionary<TK, LinkedListNode<T>>();
	Dictionary<TK, int> _keyCounts = new Dictionary<TK, int>();

	public int Count
	{
		get { return _queue.Count; }
	}
	public IEnumerator<T> GetEnumerator()
	{
		return _queue.GetEnumerator();
	}
	public T Enqueue(T value, TK key)
	{
		int keyCount;
		_keyCounts.TryGetValue(key, out keyCount);
		_keyCounts[key] = ++keyCount;
		LinkedListNode<T> node;
		if(_queueContents.TryGetValue(key, out node))
		{
			// A repeated key keeps its first value and its place in the queue, and the passed
			// value is discarded even though the count still rose. Example: Enqueue(x, k) twice
			// leaves one node and a count of 2.
			return node.Value;
		}
		else
		{
			node = new LinkedListNode<T>(value);
			_queue.AddLast(node);
			_queueContents[key] = node;

			if(_queueContents.Count != _queue.Count) { throw new System.Exception("Mismatching counts!"); }
            if(keyCount < 0) { throw new System.Exception("keyCount < 0!"); }
			return value;

		}
	}
	public void Clear()
	{
		_queue.Clear();
		_queueContents.Clear();
		_keyCounts.Clear();
	}
	public bool Remove(TK key)
	{
		int keyCount;
		_keyCounts.TryGetValue(key, out keyCount);
		// Removing an unknown key yields -1, which is not stored and then triggers the keyCount < 0 exception.
		if(--keyCount > 0) { _keyCounts[key] = keyCount; } else { _keyCounts.Remove(key); }
		// The node stays queued while other Enqueue calls on this key are outstanding: with a
		// count of 2, the first Remove returns true here.
		if(keyCount > 0)
		{
			return true;
		}
		LinkedListNode<T> node;
		if(_queueContents.TryGetValue(key, out node))
		{
			_queue.Remove(node);
			_queueContents.Remove(key);
			if(_queueContents.Count != _queue.Count) { throw new System.Exception("Mismatching counts!"); }
			if(keyCount < 0) { throw new System.Exception("keyCount < 0!"); }
			return true;
		}
		else
		{
			if(_queueContents.Count != _queue.Count) { throw new System.Exception("Mismatching counts!"); }
			if(keyCount < 0) { throw new System.Exception("keyCount < 0!"); }
			return false;
		}

	}

	public T Dequeue()
	{
		var node = _queue.First;
		// Throws InvalidOperationException when the queue is empty.
		_queue.RemoveFirst();

		TK key;
		if(_queueContents.TryGetValue(node, out key))
		{
			_keyCounts.Remove(key);
		}

		_queueContents.Remove(node);

		if(_queueContents.Count != _queue.Count) { throw new System.Exception("Mismatching counts!"); }

		return node.Value;
	}

	public bool Contains(TK key)
	{
		return _queueContents.Contains(key);
	}
}
