/*
 * Asks the user for one launcher field value, such as a computer name, which is either typed in or
 * picked from a flat or categorized list. Prepare reads the request and sets IsMultiValueField,
 * builds the Computers tree and copies FieldName. ConnectCommand runs validation through
 * ValidateModel and, if there are no errors, finishes the dialog with Result true and the typed
 * value. CancelCommand and CloseDialogAction finish with Result false. Each property change passes
 * through InterceptRaisePropertyChanged, which refreshes whether Connect can run.
 */
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.SecretServer.Converters;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class LauncherPromptFieldValueDialogViewModel : DialogWithValidationViewModelBase<LauncherPromptFieldValueRequest,
        LauncherPromptFieldValueResponse>
    {
        private string _computerName;
        private bool _isMultiValueField;
        private IMvxCommand _connectCommand;
        private IMvxCommand _cancelCommand;
        private string _fieldName;
        private MvxObservableCollection<CategorizedValueViewModel> _computers;

        public LauncherPromptFieldValueDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IValidation validation,
            IConfigurationManager configurationManager,
            IAppWaitStateManager appWaitStateManager) :
            base(navigationService, localization, validation, appWaitStateManager)
        {
            // Connect can run only while ComputerName has text other than whitespace. When it
            // runs, it forces validation first and returns without closing the dialog if HasErrors
            // is set.
            ConnectCommand = new MvxCommand(async () =>
            {
                ForseValidation();
                if (HasErrors)
                {
                    return;
                }

                await FinishDialog(new LauncherPromptFieldValueResponse
                {
                    Value = ComputerName,
                    Result = true
                });

            }, () => !string.IsNullOrWhiteSpace(ComputerName));

            // Cancel leaves Value unset and only reports Result false.
            CancelCommand = new MvxCommand(async () =>
            {
                await FinishDialog(new LauncherPromptFieldValueResponse
                {
                    Result = false
                });
            });
        }

        public IMvxCommand ConnectCommand
        {
            get => _connectCommand;
            private set => _connectCommand = value;
        }

        public IMvxCommand CancelCommand
        {
            get => _cancelCommand;
            private set => _cancelCommand = value;
        }

        /// <summary>
        /// Setting this raises a change and also calls UpdateCommands directly. The raise also goes
        /// through InterceptRaisePropertyChanged, so CanExecute is refreshed twice for each
        /// assignment.
        /// </summary>
        public string ComputerName
        {
            get => _computerName;
            set
            {
                _computerName = value;
                RaisePropertyChanged(() => ComputerName);
                UpdateCommands();
            }
        }

        public bool IsMultiValueField
        {
            get => _isMultiValueField;
            set
            {
                _isMultiValueField = value;
                RaisePropertyChanged(() => IsMultiValueField);
            }
        }

        public string FieldName
        {
            get => _fieldName;
            set
            {
                _fieldName = value;
                RaisePropertyChanged(() => FieldName);
            }
        }

        /// <summary>
        /// This setter raises no change notification, so the collection has to be assigned in
        /// Prepare before the view reads it.
        /// </summary>
        public MvxObservableCollection<CategorizedValueViewModel> Computers
        {
            get => _computers;
            set => _computers = value;
        }

        public override void Prepare(LauncherPromptFieldValueRequest request)
        {
            base.Prepare(request);
            
            // Both the request flag and at least one value are needed. For example, a request with
            // the flag set, an empty Values array and null CategorizedValues gives false.
            IsMultiValueField = (request.IsMultiValueField && (request.Values.Length > 0 || request.CategorizedValues?.Length > 0));

            // Categorized values take priority. When any are present, the flat Values array is
            // ignored.
            if (request.CategorizedValues != null && request.CategorizedValues.Length > 0)
            {
                var orderedCategories = new List<CategorizedValueViewModel>();
                var categoryLookup = new Dictionary<string, CategorizedValueViewModel>();
                request.CategorizedValues.ToList().ForEach((cv) =>
                {
                    // An entry without a category becomes a top-level leaf. These leaves are kept
                    // in input order, ahead of all category nodes.
                    if (string.IsNullOrEmpty(cv.Category))
                    {
                        orderedCategories.Add(new CategorizedValueViewModel
                        {
                            Name = cv.Value,
                            ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                        });

                        return;
                    }

                    // The lookup is keyed by the category text exactly as given, so "Web" and
                    // "web" become two separate nodes that both display as "WEB".
                    if (!categoryLookup.TryGetValue(cv.Category, out CategorizedValueViewModel category))
                    {
                        category = new CategorizedValueViewModel
                        {
                            Name = cv.Category.ToUpperInvariant(),
                            IsCategory = true,
                            ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                        };

                        categoryLookup[cv.Category] = category;
                    }
                    
                    category.ChildValues.Add(new CategorizedValueViewModel
                    {
                        Name = cv.Value,
                        ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                    });
                });

                // Category nodes are sorted by their upper-cased names and appended after the
                // uncategorized leaves, while children keep their input order. For example, a with
                // no category, b in "Web" and c in "Db" gives a, then DB containing c, then WEB
                // containing b.
                orderedCategories.AddRange(categoryLookup.Values.OrderBy(o => o.Name).ToList());
                Computers = new MvxObservableCollection<CategorizedValueViewModel>(orderedCategories);
            }
            else
            {
                // Each flat value becomes a leaf with an empty ChildValues collection, so both
                // branches give the view the same node shape.
                Computers = new MvxObservableCollection<CategorizedValueViewModel>(request.Values.Select(cv => new CategorizedValueViewModel
                {
                    Name = cv,
                    ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                }));
            }

            FieldName = request.FieldName;
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            // When the value is picked from a list, any non-empty choice is accepted without host
            // checks. Otherwise ComputerName is split into host and port by Utills, and the
            // resulting Host is checked by the injected validation.
            if (IsMultiValueField && !string.IsNullOrEmpty(ComputerName))
            {
                return new ValidationResult();
            }

            var host = new Host
            {
                ComputerName = Utills.GetHostFromComputerName(ComputerName),
                Port = Utills.GetPortFromComputerName(ComputerName)
            };
            return validation.Validate(host);
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            ConnectCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returning NotIntercepted lets the notification still go out after the commands are
        /// refreshed.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>
        /// Closing the dialog by other means goes through CancelCommand, so the caller receives a
        /// response with Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommand.Execute(null);
        }
    }
}
