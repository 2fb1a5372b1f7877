// Stand-in for DevExpress.Utils and DevExpress.LookAndFeel: an appearance object, the look-and-feel
// settings of a form, and the collection the stand-in controls use for their item lists.
namespace DevExpress.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;

    /// <summary>Colours a list box item is drawn with.</summary>
    public class AppearanceObject
    {
        public Color ForeColor { get; set; }
    }

    /// <summary>A list that tells its owner when items come and go.</summary>
    public class DxCollection<T> : Collection<T>
    {
        internal Action<T> Added;
        internal Action<T> Removed;
        internal Action Changed;

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Added?.Invoke(item);
            Changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Removed?.Invoke(old);
            Added?.Invoke(item);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            Removed?.Invoke(old);
            Changed?.Invoke();
        }

        protected override void ClearItems()
        {
            var old = new List<T>(this);
            base.ClearItems();
            foreach (var item in old)
                Removed?.Invoke(item);
            Changed?.Invoke();
        }
    }
}

namespace DevExpress.LookAndFeel
{
    /// <summary>Skin settings of a form; the stand-in draws plain WinForms, so this only keeps the value.</summary>
    public class UserLookAndFeel
    {
        public bool UseDefaultLookAndFeel { get; set; } = true;
    }
}
