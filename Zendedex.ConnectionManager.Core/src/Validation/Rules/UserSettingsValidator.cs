namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    using Common.Models;
    using Dialogs.ViewModels;
    using FluentValidation;
    using Localization;

    /// <summary>
    /// The global session settings as their dialog saves them: the SSH font size is one the dialog
    /// offers (1 to its largest size).
    /// </summary>
    public class UserSettingsValidator : AbstractValidator<UserSettings>
    {
        public UserSettingsValidator(ILocalization localization)
        {
            RuleFor(x => x.SshSettings.FontSize)
                .InclusiveBetween(1, GlobalSessionsSettingsDialogViewModel.MaxFontSize)
                .WithMessage(localization.GetValidationText("ValidationError_String"));
        }
    }
}
