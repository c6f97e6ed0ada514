/*
 * Code-behind for a modal CSV import window that MvvmCross opens by this class name. The Browse
 * button lets the user pick a .csv file and writes its path into the tb_csvFile text box. The
 * delimiter radio buttons push their choice to the ImportCsvDialogViewModel in the DataContext.
 * The other handlers do nothing.
 */
namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    using System;
    using System.Windows;
    using MvvmCross.Platforms.Wpf.Presenters.Attributes;
    using Microsoft.Win32;
    using System.Windows.Controls;
    using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

    [MvxWindowPresentation(Identifier = nameof(ImportCsvDialogView), Modal = true)]
    public partial class ImportCsvDialogView
    {
        public ImportCsvDialogView()
        {
            this.InitializeComponent();
        }

        private void Step1Panel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// ShowDialog returns true only when the user picks a file and confirms. On cancel,
        /// tb_csvFile keeps its earlier text.
        /// </summary>
        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog() { Filter = "CSV Files (*.csv)|*.csv" };
            var dialogResult = openFileDialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult == true)
            {
                var selectedPath = openFileDialog.FileName;
                this.tb_csvFile.Text = selectedPath;
            }
        }

        private void Delimiter_Checked(object sender, RoutedEventArgs e)
        {
            // The checked radio button names the delimiter; rbComma is checked while the window is
            // built, before the view model is there.
            if (DataContext is ImportCsvDialogViewModel viewModel)
            {
                // For example, checking rbSemicolon stores ";". rbTab gives a tab character, and
                // any other sender, such as rbComma, gives a comma.
                viewModel.Delimeter = sender == rbTab ? "\t" : sender == rbSemicolon ? ";" : ",";
            }
        }

        private void DialogViewBase_Closed(object sender, EventArgs e)
        {

        }
    }
}
