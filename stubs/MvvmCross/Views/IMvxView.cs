// Stand-in for MvvmCross 6.4 (not served by any registry): a view holding its view model.
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxView
    {
        IMvxViewModel ViewModel { get; set; }
    }
}
