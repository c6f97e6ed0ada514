/*
 * Code-behind for a modal window that imports .rdp files. MvvmCross opens it by this class name.
 * The constructor binds the view model's AddFilesCommand onto setFilePathCommand. The Browse
 * button opens a multi-select file picker and passes the chosen paths to that command as a list.
 * The view itself keeps no paths.
 */
namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using ConnectionManager.Core.Dialogs.ViewModels;
    using MvvmCross.Platforms.Wpf.Presenters.Attributes;
    using Microsoft.Win32;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Commands;

    [MvxWindowPresentation(Identifier = nameof(ImportRdpDialogView), Modal = true)]
    public partial class ImportRdpDialogView
    {
        public ImportRdpDialogView()
        {
            this.InitializeComponent();
            var set = this.CreateBindingSet<ImportRdpDialogView, ImportRdpDialogViewModel>();
            // OneWay binding: the view takes the command from ImportRdpDialogViewModel and never
            // writes it back.
            set.Bind(this).For(b => b.setFilePathCommand).To(vm => vm.AddFilesCommand).OneWay();
            set.Apply();
        }

        public IMvxCommand<List<string>> setFilePathCommand { get; set; }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "*.rdp Files |  *.rdp";
            var result = openFileDialog.ShowDialog();
            // ShowDialog returns true only when the user confirms. Null or false, such as a
            // cancel, skips the command.
            if (result.HasValue)
            {
                if (result.Value)
                {
                    var filenames = openFileDialog.FileNames;
                    // With Multiselect on, FileNames holds every chosen path, so picking three
                    // files sends one list of three to AddFilesCommand.
                    setFilePathCommand.Execute(filenames.ToList());
                }
            }
        }
    }
}
