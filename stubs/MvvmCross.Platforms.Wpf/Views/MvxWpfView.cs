// Stand-in for MvvmCross 6.4's WPF views (MvvmCross.Platforms.Wpf, not served by any registry): a user control
// that holds its view model (as its DataContext and its binding context's data context) and runs the view
// model's appearing and disappearing steps when it is loaded and unloaded.
using System;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Wpf.Views
{
    public interface IMvxWpfView : IMvxView, IMvxBindingContextOwner
    {
    }

    public class MvxWpfView : UserControl, IMvxWpfView, IDisposable
    {
        private IMvxViewModel _viewModel;
        private IMvxBindingContext _bindingContext;

        public MvxWpfView()
        {
            Loaded += MvxWpfView_Loaded;
            Unloaded += MvxWpfView_Unloaded;
        }

        public IMvxBindingContext BindingContext
        {
            get => _bindingContext ?? (_bindingContext = new MvxBindingContext());
            set => _bindingContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                DataContext = value;
                BindingContext.DataContext = value;
            }
        }

        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        private void MvxWpfView_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
            ViewModel?.ViewDestroy();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Loaded -= MvxWpfView_Loaded;
                Unloaded -= MvxWpfView_Unloaded;
                _bindingContext?.ClearAllBindings();
            }
        }
    }
}
