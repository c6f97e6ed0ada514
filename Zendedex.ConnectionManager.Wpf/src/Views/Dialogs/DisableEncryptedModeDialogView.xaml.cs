/*
 * Modal dialog window that MvvmCross presents under its class name; the code-behind only loads the
 * XAML layout.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(DisableEncryptedModeDialogView), Modal = true)]
    public partial class DisableEncryptedModeDialogView : DialogViewBase
    {
        public DisableEncryptedModeDialogView()
        {
            InitializeComponent();
        }
    }
}
