/*
 * Code-behind for a modal window that asks for a field value. It is registered under the string
 * "LauncherPromptFieldValueDialogViewModel" rather than the view's name. When the DataContext
 * becomes the view model, the Computers hierarchy is flattened into the cmbComputers item list.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = "LauncherPromptFieldValueDialogViewModel", Modal = true)]
    public partial class LauncherPromptFieldValueDialogView
    {
        public LauncherPromptFieldValueDialogView()
        {
            this.InitializeComponent();
        }

        #region events

        private void DialogViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The values are listed flat: each category, shown as a header that cannot be chosen,
            // is followed by its values.
            if (DataContext is LauncherPromptFieldValueDialogViewModel viewModel && viewModel.Computers != null)
            {
                // For categories A with values a1 and a2, and B with b1, the list is A, a1, a2, B,
                // b1.
                cmbComputers.ItemsSource = viewModel.Computers.SelectMany(c => new[] { c }.Concat(c.ChildValues)).ToList();
            }
        }

        private void Cmb_KeyUp(object sender, KeyEventArgs e)
        {

        }

        #endregion
    }
}
