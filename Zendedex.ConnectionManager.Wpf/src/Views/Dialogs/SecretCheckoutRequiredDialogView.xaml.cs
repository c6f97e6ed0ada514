/*
 * Modal dialog window that MvvmCross presents under its class name; its code-behind does nothing
 * beyond loading the XAML layout.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SecretCheckoutRequiredDialogView), Modal = true)]
    public partial class SecretCheckoutRequiredDialogView : DialogViewBase
    {
        public SecretCheckoutRequiredDialogView()
        {
            InitializeComponent();
        }
    }
}
