using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(AboutDialogView), Modal = true)]
    public partial class AboutDialogView : DialogViewBase
    {
        /// <summary>
        /// Only loads the XAML: the version and about texts come from the view model's text source.
        /// </summary>
        public AboutDialogView()
        {
            InitializeComponent();
        }
    }
}
