// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI.Utility): event data and a set.
namespace Microsoft.Practices.CompositeUI.Utility
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>Event data that carries one value.</summary>
    public class DataEventArgs<TData> : EventArgs
    {
        public DataEventArgs(TData data)
        {
            Data = data;
        }

        public TData Data { get; }
    }

    /// <summary>A collection that holds each item once, in the order added.</summary>
    public class Set<TItem> : ICollection<TItem>
    {
        private readonly List<TItem> _items = new List<TItem>();

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        /// <summary>Adds the item unless it is already in the set.</summary>
        public void Add(TItem item)
        {
            if (!_items.Contains(item))
                _items.Add(item);
        }

        public bool Remove(TItem item)
        {
            return _items.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(TItem item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(TItem[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
