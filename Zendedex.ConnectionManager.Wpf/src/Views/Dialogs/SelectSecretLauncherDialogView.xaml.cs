/*
 * A modal window registered under a view-model-named identifier. Its constructor only loads the
 * XAML and sets up no bindings.
 */
namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvvmCross.Platforms.Wpf.Presenters.Attributes.MvxWindowPresentation(Identifier = "SelectSecretLauncherDialogViewModel", Modal = true)]
    public partial class SelectSecretLauncherDialogView : Zendedex.ConnectionManager.Wpf.Views.Dialogs.DialogViewBase
    {
        public SelectSecretLauncherDialogView()
        {
            InitializeComponent();
        }
    }
}
