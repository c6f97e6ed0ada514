using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ConfigurationSecretServersDialogView), Modal = true)]
    public partial class ConfigurationSecretServersDialogView : DialogViewBase
    {
        /// <summary>
        /// Only loads the XAML. Edit and Remove act on the selected server.
        /// </summary>
        public ConfigurationSecretServersDialogView()
        {
            InitializeComponent();
        }
    }
}
