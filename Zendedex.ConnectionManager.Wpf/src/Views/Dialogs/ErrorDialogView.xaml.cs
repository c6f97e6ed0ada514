/*
 * Code-behind for a modal error window that MvvmCross opens by this class name; it only loads its
 * XAML.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ErrorDialogView), Modal = true)]
    public partial class ErrorDialogView
    {
        public ErrorDialogView()
        {
            this.InitializeComponent();
        }
    }
}
