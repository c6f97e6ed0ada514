using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows.Input;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = "LauncherPromptFieldValueDialogViewModel", Modal = true)]
    public partial class LauncherPromptFieldValueDialogView
    {
        /// <summary>
        /// Registered under the view model's name rather than this view's, unlike the other dialogs
        /// here.
        /// </summary>
        public LauncherPromptFieldValueDialogView()
        {
            this.InitializeComponent();
        }

        #region events

        private void Cmb_KeyUp(object sender, KeyEventArgs e)
        {

        }

        #endregion
    }
}
