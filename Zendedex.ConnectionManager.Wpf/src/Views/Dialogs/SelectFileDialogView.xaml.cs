/*
 * Shows a modal window that, once its view model's selection command arrives through binding,
 * opens a native save, folder or open-file picker and reports the result through bound commands.
 * The constructor binds seven view-model properties one way onto this view's properties. Setting a
 * non-null SelectFilesCommand queues ProcessDialog on the application dispatcher. ProcessDialog
 * passes the chosen paths to SelectFilesCommand, or calls CancelCommand when the picker is
 * dismissed. CreateFileFilter turns the paired label and extension lists into the picker's filter
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using MvvmCross.Binding.BindingContext;
using System.Windows;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvvmCross.Platforms.Wpf.Presenters.Attributes.MvxWindowPresentation(Identifier = nameof(SelectFileDialogView), Modal = true)]
    public partial class SelectFileDialogView : Zendedex.ConnectionManager.Wpf.Views.Dialogs.DialogViewBase
    {
        MvvmCross.Commands.IMvxCommand<System.Collections.Generic.List<string>> selectFileCommand;
        public MvvmCross.Commands.IMvxCommand<System.Collections.Generic.List<string>> SelectFilesCommand
        {
            get { return selectFileCommand; }
            set
            {
                selectFileCommand = value;
                // A null assignment, such as a cleared binding, opens no picker.
                if (selectFileCommand == null)
                {
                    return;
                }
                // Invoke with an async lambda returns at its first await, so the setter does not
                // wait for the user to pick.
                System.Windows.Application.Current.Dispatcher.Invoke(async () => { await ProcessDialog(); });
            }
        }
        public MvvmCross.Commands.IMvxCommand CancelCommand { get; set; }

        public List<string> FileExtensions { get; set; }
        public List<string> ExtensionLabels { get; set; }
        public bool IsMultipleSelectAllowed { get; set; }
        public bool IsFileSaveDialog { get; set; }
        public bool IsSelectDirectories { get; set; }

        public SelectFileDialogView()
        {
            InitializeComponent();

            // SelectFilesCommand is bound first, so its setter may start ProcessDialog before the
            // later bindings are applied.
            var set = this.CreateBindingSet<SelectFileDialogView, Zendedex.ConnectionManager.Core.Dialogs.ViewModels.SelectFileDialogViewModel>();
            set.Bind(this).For(v => v.SelectFilesCommand).To(vm => vm.SelectFilesCommand).OneWay();
            set.Bind(this).For(v => v.CancelCommand).To(vm => vm.CancelCommand).OneWay();
            set.Bind(this).For(v => v.FileExtensions).To(vm => vm.FileExtensions).OneWay();
            set.Bind(this).For(v => v.ExtensionLabels).To(vm => vm.ExtensionLabels).OneWay();
            set.Bind(this).For(v => v.IsMultipleSelectAllowed).To(vm => vm.IsMultipleSelectAllowed).OneWay();
            set.Bind(this).For(v => v.IsFileSaveDialog).To(vm => vm.IsFileSaveDialog).OneWay();
            set.Bind(this).For(v => v.IsSelectDirectories).To(vm => vm.IsSelectDirectories).OneWay();
            set.Apply();
        }

        private async Task ProcessDialog()
        {
            //hack to force the callback to wait until the view has been displayed
            await System.Threading.Tasks.Task.Delay(200);
            // Save and folder modes answer as the open mode does: the chosen path, as a list of one,
            // goes to SelectFilesCommand, anything else to CancelCommand.
            if (this.IsFileSaveDialog)
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.Filter = CreateFileFilter();
                if (saveFile.ShowDialog() == true)
                {
                    this.SelectFilesCommand.Execute(new List<string> { saveFile.FileName });
                    return;
                }
                this.CancelCommand.Execute();
                return;
            }
            // Folder mode is checked only after save mode, so save wins when both flags are true.
            if (this.IsSelectDirectories)
            {
                using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.SelectFilesCommand.Execute(new List<string> { folderDialog.SelectedPath });
                        return;
                    }
                }
                // Reached after the folder dialog is disposed, whenever it did not return OK.
                this.CancelCommand.Execute();
                return;
            }

            OpenFileDialog openFile = new OpenFileDialog();

            // With multiselect off, FileNames still holds the single chosen path, so one list
            // shape serves both cases.
            openFile.Multiselect = IsMultipleSelectAllowed;
            openFile.Filter = CreateFileFilter();

            var showDialog = openFile.ShowDialog();
            if (showDialog == true)
            {
                this.SelectFilesCommand.Execute(openFile.FileNames.ToList());
                return;
            }
            this.CancelCommand.Execute();
        }

        private string CreateFileFilter()
        {
            StringBuilder filter = new StringBuilder();
            // Both lists are indexed by i, so ExtensionLabels needs at least as many entries as
            // FileExtensions, and FileExtensions must not be null. For example, labels ["Text",
            // "Log"] and extensions ["*.txt", "*.log"] give "Text (*.txt)|*.txt|Log
            // (*.log)|*.log".
            for (int i = 0; i < FileExtensions.Count(); i++)
            {
                if (i != 0)
                {
                    filter.Append(@"|");
                }
                filter.Append(ExtensionLabels[i] + " (" + FileExtensions[i] + ")|" + FileExtensions[i]);
            }
            return filter.ToString();
        }
    }
}
