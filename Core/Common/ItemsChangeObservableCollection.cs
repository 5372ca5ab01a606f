/*
 * Keeps one PropertyChanged subscription on each item it holds and forwards every item's change
 * through ItemPropertyChanged, with the item as sender. A listener therefore sees edits inside
 * items without subscribing to each one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Core.Common
{
    /// <summary>An observable collection that also passes on its items' property changes.</summary>
    public class ItemsChangeObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler ItemPropertyChanged;

        public ItemsChangeObservableCollection()
        {
        }

        public ItemsChangeObservableCollection(IEnumerable<T> items) : base(items)
        {
            // The base constructor copies the items without raising CollectionChanged, so they are
            // subscribed here.
            foreach (var item in this) item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // A Replace or Move lists items as both old and new, so they are detached and then
            // attached again, leaving one subscription each.
            if (e.OldItems != null)
                foreach (T item in e.OldItems) item.PropertyChanged -= Item_PropertyChanged;
            if (e.NewItems != null)
                foreach (T item in e.NewItems) item.PropertyChanged += Item_PropertyChanged;
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            // Clear raises Reset with no OldItems, so the items must be detached here before the
            // base removes them.
            foreach (var item in this) item.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) => ItemPropertyChanged?.Invoke(sender, e);
    }
}
