using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// The folder's name and credentials; the password box hands its secure text to the view model.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(CreateFolderDialogView), Modal = true)]
    public partial class CreateFolderDialogView : DialogViewBase
    {
        public CreateFolderDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateFolderDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
