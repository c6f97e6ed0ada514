/*
 * Code-behind for a modal dialog that MvvmCross presents as a window, keyed by the class name;
 * only the XAML is loaded here.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvvmCross.Platforms.Wpf.Presenters.Attributes.MvxWindowPresentation(Identifier = nameof(SessionInactivityDialogView), Modal = true)]
    public partial class SessionInactivityDialogView : DialogViewBase
    {
        public SessionInactivityDialogView()
        {
            InitializeComponent();             
        }
    }
}
