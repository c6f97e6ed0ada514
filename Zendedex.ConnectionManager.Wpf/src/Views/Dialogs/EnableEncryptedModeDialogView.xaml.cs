/*
 * Code-behind for a modal dialog that enables encrypted mode; it only loads its markup, and
 * MvvmCross presents it as a window.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EnableEncryptedModeDialogView.xaml
    /// </summary>
    [MvxWindowPresentation(Identifier = "EnableEncryptedModeDialogView", Modal = true)]
    public partial class EnableEncryptedModeDialogView : DialogViewBase
    {
        public EnableEncryptedModeDialogView()
        {
            InitializeComponent();
        }
    }
}
