    using System.Collections.Generic;

    /// <summary>
    /// Maintains a fixed sized cache of items, where the least recently updated ( dirtied ) item is removed when empty space is required. The order of items in the
    /// cache is based on when they were last updated, with the most recent updates towards the start of the queue
    /// </summary>
    public class LimitedDirtyCache<T>
    {
        public readonly LinkListPooledLookup<T> _list;
        
        private int _limit;
        

        /// <summary>
        /// One spare pooled node is made because an add can briefly push the count one over the
        /// limit before the eviction.
        /// </summary>
        public LimitedDirtyCache(int limit)
        {
            _limit = limit;
            _list = new LinkListPooledLookup<T>(limit + 1);
        }
        
        /// <summary>
        /// Sets the specified item as the highest priority item in the cache. May remove the least recently updated item in the cache to maintain size limits
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True if item was added, false if item was already in cache (no change was made)</returns>
        public bool SetItemClean(T item)
        {
            // AddFirst returning false means the item is already cached, and its position is not
            // refreshed.
            if (!_list.AddFirst(item))
            {
                return false;
            }

            // The oldest entry is dropped only after the new one is in, so the list briefly holds
            // limit + 1 items.
            if (_list.Count > _limit)
            {
                _list.RemoveLast();
            }

            return true;
        }

        /// <summary>
        /// Marking an item dirty removes it from the cache; the return is false if it was not
        /// cached.
        /// </summary>
        public bool SetItemDirty(T item)
        {
            return _list.Remove(item);
        }

        public void Clear()
        {
            _list.Clear();
        }
    }
