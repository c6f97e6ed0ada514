/*
 * Code-behind for a modal notification dialog that MvvmCross opens as its own window, keyed by the
 * class name; the constructor only loads the XAML.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvvmCross.Platforms.Wpf.Presenters.Attributes.MvxWindowPresentation(Identifier = nameof(NotifyDialogView), Modal = true)]
    public partial class NotifyDialogView : DialogViewBase
    {
        public NotifyDialogView()
        {
            InitializeComponent();
        }
    }
}
