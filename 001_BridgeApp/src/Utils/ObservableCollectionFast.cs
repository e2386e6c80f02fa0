/*
 * Extends ObservableCollection so that many items can be loaded with one round of change
 * notifications instead of one per item. AddRange and Reset write to the inner Items list, which
 * raises no events, then announce the whole change at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using System.ComponentModel;

namespace BridgeApp.Utils
{
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast() : base()
        { }

        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection)
        { }

        public ObservableCollectionFast(List<T> list) : base(list)
        {
        }

        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                Items.Add(item);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // A single Reset tells bound views to reread the whole list. It is raised even when
            // the range is empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<T> range)
        {
            Items.Clear();
            AddRange(range);
        }
    }
}
