// Stand-in for MvvmCross 6.4 (not served by any registry): an observable collection with range operations.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MvvmCross.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressEvents;

        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressEvents)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suppressEvents)
                base.OnPropertyChanged(e);
        }

        public virtual void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            RunSuppressed(() =>
            {
                foreach (var item in items.ToList())
                    Add(item);
            });
        }

        public virtual void ReplaceWith(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            RunSuppressed(() =>
            {
                var newItems = items.ToList();
                ClearItems();
                foreach (var item in newItems)
                    Add(item);
            });
        }

        // Runs a bulk change with item events suppressed, then raises one Reset.
        private void RunSuppressed(Action change)
        {
            _suppressEvents = true;
            try
            {
                change();
            }
            finally
            {
                _suppressEvents = false;
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
