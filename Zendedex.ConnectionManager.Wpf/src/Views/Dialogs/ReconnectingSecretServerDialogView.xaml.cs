/*
 * Code-behind for a modal reconnecting window that MvvmCross opens by this class name. It only
 * loads its XAML.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ReconnectingSecretServerDialogView), Modal = true)]
    public partial class ReconnectingSecretServerDialogView
    {
        public ReconnectingSecretServerDialogView()
        {
            InitializeComponent();
        }
    }
}
