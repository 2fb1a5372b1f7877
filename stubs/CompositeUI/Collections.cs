// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI.Collections): the named object
// collections of a work item.
namespace Microsoft.Practices.CompositeUI.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Objects of a work item by id. Adding builds the object up in the work item (injection and event wiring);
    /// an id not found here is looked up in the same collection of the parents, or created when the collection makes
    /// its entries on demand (commands, event topics).
    /// </summary>
    public class ManagedObjectCollection<TItem> : IEnumerable<KeyValuePair<string, TItem>>
    {
        private readonly Dictionary<string, TItem> _items = new Dictionary<string, TItem>();
        private readonly WorkItem _owner;
        private readonly Func<WorkItem, ManagedObjectCollection<TItem>> _sameInParent;
        private readonly Func<string, TItem> _create;

        internal ManagedObjectCollection(WorkItem owner, Func<WorkItem, ManagedObjectCollection<TItem>> sameInParent,
            Func<string, TItem> create = null)
        {
            _owner = owner;
            _sameInParent = sameInParent;
            _create = create;
        }

        /// <summary>The item with this id, or null when there is none.</summary>
        public TItem this[string id] => Get(id);

        public TItem Get(string id)
        {
            TItem item;
            lock (_items)
            {
                if (_items.TryGetValue(id, out item))
                    return item;
                if (_create != null)
                {
                    item = _create(id);
                    _items.Add(id, item);
                    return item;
                }
            }

            var parent = Parent;
            return parent != null ? parent.Get(id) : default(TItem);
        }

        public bool Contains(string id)
        {
            lock (_items)
            {
                if (_items.ContainsKey(id))
                    return true;
            }

            var parent = Parent;
            return parent != null && parent.Contains(id);
        }

        /// <summary>Builds a new <typeparamref name="T"/> in the work item and adds it under a new id.</summary>
        public T AddNew<T>() where T : TItem
        {
            return AddNew<T>(null);
        }

        /// <summary>Builds a new <typeparamref name="T"/> in the work item and adds it under <paramref name="id"/>.</summary>
        public T AddNew<T>(string id) where T : TItem
        {
            return (T)AddNew(typeof(T), id);
        }

        internal object AddNew(Type type, string id)
        {
            var item = (TItem)Builder.Create(type, _owner);
            Add(item, id);
            return item;
        }

        public void Add(TItem item)
        {
            Add(item, null);
        }

        public void Add(TItem item, string id)
        {
            lock (_items)
                _items[id ?? Guid.NewGuid().ToString()] = item;
            _owner.BuildUp(item);
        }

        /// <summary>Removes the item and unwires it; an item not in the collection (or null) is ignored.</summary>
        public void Remove(TItem item)
        {
            lock (_items)
            {
                var keys = _items.Where(p => ReferenceEquals(p.Value, item)).Select(p => p.Key).ToList();
                if (keys.Count == 0)
                    return;
                keys.ForEach(k => _items.Remove(k));
            }

            _owner.TearDown(item);
        }

        public IEnumerator<KeyValuePair<string, TItem>> GetEnumerator()
        {
            lock (_items)
                return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private ManagedObjectCollection<TItem> Parent =>
            _sameInParent != null && _owner.Parent != null ? _sameInParent(_owner.Parent) : null;
    }
}
