using System.Windows;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Asks for the master password of the encrypted local storage. The box hands its secure text
    /// to the view model, and is emptied when the view model reports a wrong password.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(LoginLocalStorageDialogView), Modal = true)]
    public partial class LoginLocalStorageDialogView : DialogViewBase
    {
        public LoginLocalStorageDialogView()
        {
            InitializeComponent();
            var set = this.CreateBindingSet<LoginLocalStorageDialogView, LoginLocalStorageDialogViewModel>();
            set.Bind(this).For(v => v.ClearPasswordBoxInteraction).To(vm => vm.ClearPasswordBoxInteraction).OneWay();
            set.Apply();
        }

        public IMvxInteraction ClearPasswordBoxInteraction
        {
            // Nothing flows back through this binding.
            get => null;
            set
            {
                // The dialog gets one view model, so the handler is added once.
                if (value != null)
                {
                    value.Requested += (sender, e) => PasswordBox.Clear();
                }
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as LoginLocalStorageDialogViewModel)?.UpdateSecurePasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
