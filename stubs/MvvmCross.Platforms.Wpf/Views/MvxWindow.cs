// Stand-in for MvvmCross 6.4's WPF window (MvvmCross.Platforms.Wpf, not served by any registry): a window that
// holds its view model like MvxWpfView and carries the identifier presentation attributes name it by. When the
// application's main window is initialized, it runs the application's setup and start.
using System;
using System.Windows;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Wpf.Views
{
    public interface IMvxWindow
    {
        string Identifier { get; set; }
    }

    public class MvxWindow : Window, IMvxWindow, IMvxWpfView, IDisposable
    {
        private IMvxViewModel _viewModel;
        private IMvxBindingContext _bindingContext;
        private bool _unloaded;

        public MvxWindow()
        {
            Closed += MvxWindow_Closed;
            Loaded += MvxWindow_Loaded;
            Unloaded += MvxWindow_Unloaded;
            Initialized += MvxWindow_Initialized;
        }

        public string Identifier { get; set; }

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

        private void MvxWindow_Initialized(object sender, EventArgs e)
        {
            if (this == Application.Current?.MainWindow)
                (Application.Current as MvxApplication)?.ApplicationInitialized();
        }

        private void MvxWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        private void MvxWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Unload();
        }

        private void MvxWindow_Closed(object sender, EventArgs e)
        {
            Unload();
        }

        private void Unload()
        {
            if (_unloaded)
                return;
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
            ViewModel?.ViewDestroy();
            _unloaded = true;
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
                Closed -= MvxWindow_Closed;
                Loaded -= MvxWindow_Loaded;
                Unloaded -= MvxWindow_Unloaded;
                Initialized -= MvxWindow_Initialized;
                _bindingContext?.ClearAllBindings();
            }
        }
    }
}
