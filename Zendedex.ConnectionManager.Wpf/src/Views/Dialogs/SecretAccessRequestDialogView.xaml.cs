using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SecretAccessRequestDialogView), Modal = true)]
    public partial class SecretAccessRequestDialogView : DialogViewBase
    {
        /// <summary>
        /// Only loads the XAML: the period, reason and ticket of an access request to the server.
        /// </summary>
        public SecretAccessRequestDialogView()
        {
            InitializeComponent();
        }
    }
}
