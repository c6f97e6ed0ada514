/*
 * Code-behind for a modal window shown after an import. MvvmCross opens it by this class name. The
 * constructor binds two file paths from ImportNotifyDialogViewModel onto plain properties of the
 * view. The success and failed buttons each open one of those files with Process.Start. Each
 * button does this only if the file exists at click time.
 */
namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using MvvmCross.Platforms.Wpf.Presenters.Attributes;
    using MvvmCross.Binding.BindingContext;
    using ConnectionManager.Core.Dialogs.ViewModels;

    [MvxWindowPresentation(Identifier = nameof(ImportNotifyDialogView), Modal = true)]
    public partial class ImportNotifyDialogView
    {
        public ImportNotifyDialogView()
        {
            this.InitializeComponent();
            // The binding set links the view to the view model that MvvmCross later places in
            // DataContext, so the two path properties follow the view model's values.
            var set = this.CreateBindingSet<ImportNotifyDialogView, ImportNotifyDialogViewModel>();
            set.Bind(this).For(b => b.PathToDefaults).To(vm => vm.PathToDefaults).TwoWay();
            set.Bind(this).For(b => b.PathToFailed).To(vm => vm.PathToFailed).TwoWay();
            set.Apply();
        }

        public string PathToDefaults { get; set; }

        public string PathToFailed { get; set; }

        private void SuccessButton_Click(object sender, RoutedEventArgs e)
        {
            // File.Exists returns false for a null or empty path, so a click before the paths
            // arrive starts nothing.
            if (File.Exists(this.PathToDefaults))
            {
                var process = Process.Start(this.PathToDefaults);
            }
        }

        private void FailedButton_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(this.PathToFailed))
            {
                var process = Process.Start(this.PathToFailed);
            }
        }
    }
}
