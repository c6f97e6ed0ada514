/*
 * Edits the RDP connection settings of several secrets at once in a dialog. Prepare maps the
 * request's single secret and its list of secrets into RdpSecret objects, passes their credentials
 * to the base dialog, and wraps each editable setting in a BulkValue tied to this view model, the
 * first secret and the whole list. Every property change goes through
 * InterceptRaisePropertyChanged, which refreshes SaveCommand, so Save is enabled only while some
 * setting or the credentials differ. OnSave checks the host name and port, calls Save on each
 * BulkValue, applies the credentials and closes with the edited secrets; Cancel closes with Result
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Validation;
using FluentValidation.Results;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
	public class BulkEditRdpSecretsDialogViewModel : BulkItemsDialogViewModel<RdpSecretRequest, RdpSecretResponse>
	{
		#region private fields
		/// <summary>
		/// Null when the request carries no single secret; it is passed to every BulkValue and is
		/// the only object ValidateModel checks.
		/// </summary>
		private RdpSecret _firstSecret;
		/// <summary>
		/// Mapped from request.Secrets; these objects, not the request's, are returned in the
		/// response.
		/// </summary>
		private List<RdpSecret> _allSecrets;
		private readonly IMapper _mapper;
		#endregion

		public BulkEditRdpSecretsDialogViewModel(
			IMvxNavigationService navigationService,
			ILocalization localization,
			IValidation validation,
			IMapper mapper,
			IAppWaitStateManager appWaitStateManager,
			ILocalRepositoryContentManager localSecretManager,
			IAppSettings appSettings
		) : base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
		{
			// CanSave is re-evaluated whenever a property change reaches UpdateCommands.
			SaveCommand = new MvxCommand(OnSave, CanSave);
			CancelCommand = new MvxCommand(CloseDialogAction);
			_mapper = mapper;
		}

		public override void Prepare(RdpSecretRequest request)
		{
			base.Prepare(request);

			_firstSecret = request.Secret != null ? _mapper.Map<RdpSecret>(request.Secret) : null;
			// request.Secrets must not be null here, because Select would throw on it.
			_allSecrets = request.Secrets.Select(s => _mapper.Map<RdpSecret>(s)).ToList();

			// Credentials are handed to the base class before the BulkValues are built;
			// CredentialsHasChanges and GetCredentials later act on them.
			SetCredentials(_firstSecret?.Credentials, _allSecrets.Select(s => s.Credentials).ToList());

			// The three flags differ by field: only ComputerName sets the second one to true, and
			// only the four local-resource fields set the first one to true.
			ComputerName = new BulkValue<RdpSecret, string>(this, _firstSecret, _allSecrets, nameof(ComputerName),
				false, true, true);
			Port = new BulkValue<RdpSecret, string>(this, _firstSecret, _allSecrets, nameof(Port), false, false, true);
			SelectedDesktopSize = new BulkValue<RdpSecret, DesktopSize?>(this, _firstSecret, _allSecrets,
				nameof(SelectedDesktopSize), false, false, true);
			IsAutoExpand = new BulkValue<RdpSecret, bool?>(this, _firstSecret, _allSecrets, nameof(IsAutoExpand),
				false, false, true);
			SelectedColorDepth = new BulkValue<RdpSecret, ColorDepth?>(this, _firstSecret, _allSecrets,
				nameof(SelectedColorDepth), false, false, true);
			RunAsAdmin = new BulkValue<RdpSecret, bool?>(this, _firstSecret, _allSecrets, nameof(RunAsAdmin),
				false, false, true);
			IsLocalClipboardEnabled = new BulkValue<RdpSecret, bool?>(this, _firstSecret, _allSecrets,
				nameof(IsLocalClipboardEnabled), true, false, true);
			IsLocalDrivesEnabled = new BulkValue<RdpSecret, bool?>(this, _firstSecret, _allSecrets,
				nameof(IsLocalDrivesEnabled), true, false, true);
			IsLocalSmartCardsEnabled = new BulkValue<RdpSecret, bool?>(this, _firstSecret, _allSecrets,
				nameof(IsLocalSmartCardsEnabled), true, false, true);
			IsLocalPrinterEnabled = new BulkValue<RdpSecret, bool?>(this, _firstSecret, _allSecrets,
				nameof(IsLocalPrinterEnabled), true, false, true);
			Audio = new BulkValue<RdpSecret, AudioResources?>(this, _firstSecret, _allSecrets, nameof(Audio),
				false, false, true);
			IsRecordAudio = new BulkValue<RdpSecret, bool?>(this, _firstSecret, _allSecrets, nameof(IsRecordAudio),
				false, false, true);
			ShortcutsMode = new BulkValue<RdpSecret, WindowsShortcutsMode?>(this, _firstSecret, _allSecrets,
				nameof(ShortcutsMode), false, false, true);

			// On the Mac app the container lists are never built, so DesktopSizesContainers and
			// ColorDepthsContainers stay null.
			if (!appSettings.IsMacApp)
				PrepareGridBindingHelpers();
		}

		#region Bindings

		/// <summary>
		/// Throws if read before Prepare has set _allSecrets.
		/// </summary>
		public int ConnectionsCount =>_allSecrets.Count;
		public IMvxCommand SaveCommand { get; set; }
		public IMvxCommand CancelCommand { get; set; }
		public BulkValue<RdpSecret, string> ComputerName { get; private set; }
		public BulkValue<RdpSecret, string> Port { get; private set; }
		public BulkValue<RdpSecret, DesktopSize?> SelectedDesktopSize { get; private set; }
		/// <summary>
		/// Builds a new list of every DesktopSize value on each read.
		/// </summary>
		public IList<DesktopSize> DesktopSizes => Enum.GetValues(typeof(DesktopSize)).Cast<DesktopSize>().ToList();
		public BulkValue<RdpSecret, bool?> IsAutoExpand { get; private set; }
		public BulkValue<RdpSecret, ColorDepth?> SelectedColorDepth { get; private set; }
		public IList<ColorDepth> ColorDepths => Enum.GetValues(typeof(ColorDepth)).Cast<ColorDepth>().ToList();
		public BulkValue<RdpSecret, bool?> RunAsAdmin { get; private set; }
		public BulkValue<RdpSecret, bool?> IsLocalClipboardEnabled { get; private set; }
		public BulkValue<RdpSecret, bool?> IsLocalDrivesEnabled { get; private set; }
		public BulkValue<RdpSecret, bool?> IsLocalSmartCardsEnabled { get; private set; }
		public BulkValue<RdpSecret, bool?> IsLocalPrinterEnabled { get; private set; }
		public BulkValue<RdpSecret, AudioResources?> Audio { get; private set; }
		public BulkValue<RdpSecret, WindowsShortcutsMode?> ShortcutsMode { get; private set; }
		public BulkValue<RdpSecret, bool?> IsRecordAudio { get; private set; }
		/// <summary>
		/// When false, the clipboard, drive, smart card and printer fields neither enable Save nor
		/// get saved.
		/// </summary>
		public bool CanEditOptions { get; set; }
		public IList<EnumContainer<DesktopSize>> DesktopSizesContainers { get; private set; }
		public IList<EnumContainer<ColorDepth>> ColorDepthsContainers { get; private set; }

		public EnumContainer<DesktopSize> SelectedDesktopSizeContainer
		{
			get => _selectedDesktopSizeContainer;
			set
			{
				_selectedDesktopSizeContainer = value;
				// A null container clears the bulk value, and the property-changed event also
				// refreshes the commands.
				SelectedDesktopSize.Value = _selectedDesktopSizeContainer?.Field;
				RaisePropertyChanged(nameof(SelectedDesktopSize));
			}
		}

		public EnumContainer<ColorDepth> SelectedColorDepthContainer
		{
			get => _selectedColorDepthContainer;
			set
			{
				_selectedColorDepthContainer = value;
				SelectedColorDepth.Value = _selectedColorDepthContainer?.Field;
				RaisePropertyChanged(nameof(SelectedColorDepth));
			}
		}

		#endregion

		#region private prop fields

		private EnumContainer<DesktopSize> _selectedDesktopSizeContainer;
		private EnumContainer<ColorDepth> _selectedColorDepthContainer;

		#endregion

		/// <summary>
		/// Wraps each enum value in a container for grid binding and preselects the container whose
		/// Field equals the current bulk value. If nothing matches, for example when the value is
		/// null, the selection is null. Because the setters write back into the BulkValue, this
		/// step reassigns the value it just read.
		/// </summary>
		private void PrepareGridBindingHelpers()
		{
			DesktopSizesContainers = new List<EnumContainer<DesktopSize>>();
			ColorDepthsContainers = new List<EnumContainer<ColorDepth>>();

			DesktopSizes.ToList().ForEach(ds => DesktopSizesContainers.Add(new EnumContainer<DesktopSize>(ds)));
			SelectedDesktopSizeContainer = DesktopSizesContainers.FirstOrDefault(x => x.Field == SelectedDesktopSize.Value);

			ColorDepths.ToList().ForEach(cd => ColorDepthsContainers.Add(new EnumContainer<ColorDepth>(cd)));
			SelectedColorDepthContainer = ColorDepthsContainers.FirstOrDefault(x => x.Field == SelectedColorDepth.Value);
		}

		/// <summary>
		/// Closes without returning secrets, so the caller gets Result false.
		/// </summary>
		protected override async void CloseDialogAction()
		{
			await FinishDialog(new RdpSecretResponse { Result = false });
		}

		private bool CanSave()
		{
			// The four local-resource fields count only when CanEditOptions is true.
			return (
				ComputerName.HasChanges ||
				Port.HasChanges ||
				SelectedDesktopSize.HasChanges ||
				IsAutoExpand.HasChanges ||
				SelectedColorDepth.HasChanges ||
				RunAsAdmin.HasChanges ||
				(CanEditOptions &&
				(IsLocalClipboardEnabled.HasChanges ||
				IsLocalDrivesEnabled.HasChanges ||
				IsLocalSmartCardsEnabled.HasChanges ||
				IsLocalPrinterEnabled.HasChanges)) ||
				Audio.HasChanges ||
				IsRecordAudio.HasChanges ||
				CredentialsHasChanges ||
				ShortcutsMode.HasChanges);
		}

		private async void OnSave()
		{
			// Only the first failure is reported: the host name is checked before the port, and a
			// null value skips its check.
			if (ComputerName.Value != null && !RegexValidations.IsValidHostName(ComputerName.Value))
				errors = new Dictionary<string, List<string>>
				{
					{nameof(ComputerName), new List<string>{localization.GetValidationText("InvalidHostFqdnMsg").Replace("{fieldName}", nameof(ComputerName))}}
				};
			else if (Port.Value != null && RegexValidations.PortRegExpression.Matches(Port.Value).Count == 0)
				errors = new Dictionary<string, List<string>>
				{
					{nameof(Port), new List<string>{localization.GetValidationText("InvalidField").Replace("{fieldName}", nameof(Port))}}
				};
			else
				errors = null;
			HasErrors = errors != null;

			// Shows the first message of the first error entry.
			ErrorMessage = HasErrors ? errors.Values.First()[0] : null;

			if (!HasErrors)
			{
				// Base Save runs first, then each bulk field is saved, with the same
				// CanEditOptions gate that CanSave uses.
				Save();
				ComputerName.Save(false);
				Port.Save(false);
				SelectedDesktopSize.Save(false);
				IsAutoExpand.Save(false);
				SelectedColorDepth.Save(false);
				RunAsAdmin.Save(false);
				if (CanEditOptions)
				{
					IsLocalClipboardEnabled.Save(false);
					IsLocalDrivesEnabled.Save(false);
					IsLocalSmartCardsEnabled.Save(false);
					IsLocalPrinterEnabled.Save(false);
				}
				Audio.Save(false);
				IsRecordAudio.Save(false);
				ShortcutsMode.Save(false);

				if (CredentialsHasChanges)
				{
					// Each secret receives GetCredentials of its own current credentials, so it is
					// not overwritten with one shared object.
					if (_allSecrets != null)
						foreach (var secret in _allSecrets)
							secret.Credentials = GetCredentials(secret.Credentials);
					else
						_firstSecret.Credentials = GetCredentials(_firstSecret.Credentials);
				}

				// Returns the edited RdpSecret objects, not the ones in the original request.
				await FinishDialog(new RdpSecretResponse
				{
					Result = true,
					Secret = _firstSecret,
					Secrets = _allSecrets
				});
			}
		}

		/// <summary>
		/// Every property change refreshes the commands; NotHandled lets the change notification
		/// continue as usual.
		/// </summary>
		protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
		{
			UpdateCommands();

			return MvxInpcInterceptionResult.NotHandled;
		}

		protected override ValidationResult ValidateModel(IValidation validation)
		{
			return validation.Validate(_firstSecret);
		}

		protected override void UpdateCommands()
		{
			base.UpdateCommands();
			// Runs after the base refresh so SaveCommand re-queries CanSave against the current
			// values.
			SaveCommand.RaiseCanExecuteChanged();
		}
	}
}
