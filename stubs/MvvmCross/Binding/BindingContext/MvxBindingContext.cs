// Stand-in for MvvmCross 6.4 (not served by any registry): the binding context a view owns. It keeps the
// bindings made on the view and gives each one the view's data context (its view model) whenever that changes.
using System;
using System.Collections.Generic;
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContext : IMvxDataConsumer
    {
        event EventHandler DataContextChanged;

        void RegisterBinding(object target, IMvxUpdateableBinding binding);

        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<KeyValuePair<object, IMvxUpdateableBinding>> _bindings =
            new List<KeyValuePair<object, IMvxUpdateableBinding>>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                if (ReferenceEquals(_dataContext, value))
                    return;
                _dataContext = value;
                foreach (var binding in _bindings.ToArray())
                    binding.Value.DataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            _bindings.Add(new KeyValuePair<object, IMvxUpdateableBinding>(target, binding));
        }

        public void ClearAllBindings()
        {
            foreach (var binding in _bindings)
                binding.Value.Dispose();
            _bindings.Clear();
        }
    }
}
