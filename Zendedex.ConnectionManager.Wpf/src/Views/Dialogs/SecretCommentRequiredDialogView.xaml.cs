using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SecretCommentRequiredDialogView), Modal = true)]
    public partial class SecretCommentRequiredDialogView : DialogViewBase
    {
        /// <summary>
        /// Only loads the XAML: the reason (and ticket) the server asks for before opening the secret.
        /// </summary>
        public SecretCommentRequiredDialogView()
        {
            InitializeComponent();
        }
    }
}
