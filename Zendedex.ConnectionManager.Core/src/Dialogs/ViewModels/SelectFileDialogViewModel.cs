/*
 * Backs a file or folder picker dialog. Prepare takes a SelectFileRequest, turns each requested
 * extension into a localized label through the static extension table, and copies the request's
 * options into bindable properties for the view. The view then runs either SelectFilesCommand with
 * the chosen paths or CancelCommand, and both end the dialog through FinishDialog with a
 * SelectFileResponse. Closing the dialog any other way goes through CancelCommand, so it gives the
 * same response as cancelling.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public sealed class SelectFileDialogViewModel : DialogViewModelBase<SelectFileRequest, SelectFileResponse>
    {
        /// <summary>
        /// Maps each supported extension, written with its leading dot and in lower case, to the
        /// string id that Prepare passes to TextSource.GetText for its label. Lookups use the
        /// dictionary's default case-sensitive comparer, so ".RDP" is not found and makes Prepare
        /// throw.
        /// </summary>
        public static readonly Dictionary<string, string> extensionDisplayNames = new Dictionary<string, string>
        {
            { ".rdp", SelectFileStrings.RDPFileExtension },
            { ".csv", SelectFileStrings.CSVFileExtension },
            { ".json", SelectFileStrings.JsonFileExtension },
            { ".ps1", SelectFileStrings.PowershellScriptExtension },
            { ".vsh", SelectFileStrings.VaultSSHKeyFileExtension },
            { ".sh", SelectFileStrings.BashShellScriptExtension },
            { ".enc", SelectFileStrings.EncryptedKeyFileExtension }
        };

        /// <summary>
        /// Run by the view with the selected paths. The list is passed on unchanged as the
        /// response's Files, and Result is set to true.
        /// </summary>
        public IMvxCommand<List<string>> SelectFilesCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }

        #region Exposed Properties

        private string _actionButtonTitle;
        public string ActionButtonTitle
        {
            get { return _actionButtonTitle; }
            set
            {
                _actionButtonTitle = value;
                RaisePropertyChanged(() => ActionButtonTitle);
            }
        }

        private bool _isFileSaveDialog;
        public bool IsFileSaveDialog
        {
            get { return _isFileSaveDialog; }
            set
            {
                _isFileSaveDialog = value;
                RaisePropertyChanged(() => IsFileSaveDialog);
            }
        }

        private bool _isMultipleSelectAllowed;
        public bool IsMultipleSelectAllowed
        {
            get { return _isMultipleSelectAllowed; }
            set
            {
                _isMultipleSelectAllowed = value;
                RaisePropertyChanged(() => IsMultipleSelectAllowed);
            }
        }

        private bool _isSelectDirectories;
        public bool IsSelectDirectories
        {
            get { return _isSelectDirectories; }
            set
            {
                _isSelectDirectories = value;
                RaisePropertyChanged(() => IsSelectDirectories);
            }
        }

        private string _defaultFileExtenison;
        public string DefaultFileExtenison
        {
            get { return _defaultFileExtenison; }
            set
            {
                _defaultFileExtenison = value;
                RaisePropertyChanged(() => DefaultFileExtenison);
            }
        }

        private List<string> _fileExtensions;
        public List<string> FileExtensions
        {
            get { return _fileExtensions; }
            set
            {
                _fileExtensions = value;
                RaisePropertyChanged(() => FileExtensions);
            }
        }

        /// <summary>
        /// Prepare fills this in the same order as FileExtensions, with one label per extension, so
        /// index i of both lists describes the same filter. Duplicate extensions give duplicate
        /// labels.
        /// </summary>
        private List<string> _extensionLabels;
        public List<string> ExtensionLabels
        {
            get { return _extensionLabels; }
            set
            {
                _extensionLabels = value;
                RaisePropertyChanged(() => ExtensionLabels);
            }
        }

        private string _textFieldLabel;
        public string TextFieldLabel
        {
            get { return _textFieldLabel; }
            set
            {
                _textFieldLabel = value;
                RaisePropertyChanged(() => TextFieldLabel);
            }
        }

        #endregion

        public SelectFileDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager)
            : base(navigationService, localization, appWaitStateManager)
        {
            // Setup commands
            SelectFilesCommand = new MvxCommand<List<string>>(async selections =>
            {
                await FinishDialog(new SelectFileResponse()
                {
                    Result = true, Files = selections
                });
            });
            // Finishes with a response whose Result and Files keep their default values, unlike
            // SelectFilesCommand, which sets Result to true.
            CancelCommand = new MvxCommand(async () =>
            {
                await FinishDialog(new SelectFileResponse());
            });
        }

        /// <summary>
        /// Builds every label before assigning any property, so an unsupported extension throws
        /// while all bound properties still hold their earlier values.
        /// </summary>
        public override void Prepare(SelectFileRequest request)
        {
            base.Prepare(request);

            var labelList = new List<string>();

            // A folder request names no extensions, so a null list adds no labels. Any null
            // request throws below when request.FileExtensions is read.
            request?.FileExtensions?.ForEach(i =>
            {
                string extensionDisplayName;
                if (!extensionDisplayNames.TryGetValue(i, out extensionDisplayName))
                {
                    throw new NotSupportedException($"The file extension {i} is not supported.");
                }

                // For example, a request for .csv then .json yields the localized texts for
                // CSVFileExtension and JsonFileExtension, in that order.
                labelList.Add(TextSource.GetText(extensionDisplayName));
            });

            ExtensionLabels = labelList;
            FileExtensions = request.FileExtensions;
            DefaultFileExtenison = request.DefaultFileExtenison;
            IsSelectDirectories = request.IsSelectDirectories;
            IsMultipleSelectAllowed = request.IsMultipleSelectAllowed;
            IsFileSaveDialog = request.IsFileSaveDialog;
            ActionButtonTitle = request.ActionButtonTitle;
            TextFieldLabel = request.TextFieldLabel;
        }

        /// <summary>
        /// Closing the dialog without pressing a button is routed through CancelCommand, so it
        /// finishes with the same response as an explicit cancel.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommand.Execute(null);
        }
    }
}
