// Stand-in for MvvmCross 6.4's WPF views container (MvvmCross.Platforms.Wpf, not served by any registry): creates
// the view paired with a request's view model and gives it the view model (the request's instance, or one loaded
// through IMvxViewModelLoader).
using System;
using System.Windows;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Wpf.Views
{
    public interface IMvxWpfViewLoader
    {
        FrameworkElement CreateView(MvxViewModelRequest request);
    }

    public class MvxWpfViewsContainer : MvxViewsContainer, IMvxWpfViewLoader
    {
        public FrameworkElement CreateView(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            var view = Activator.CreateInstance(viewType) as IMvxWpfView;
            if (view == null)
                throw new InvalidOperationException("View " + viewType + " is not an IMvxWpfView");

            var viewModelLoader = Mvx.IoCProvider.Resolve<IMvxViewModelLoader>();
            view.ViewModel = viewModelLoader.LoadViewModel(request, null);
            return (FrameworkElement)view;
        }
    }
}
