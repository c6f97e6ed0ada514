/*
 * Checks a host's computer name with a shared host-name test and its port with a shared pattern;
 * each rule runs on its own and reports its own localized message.
 */
namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    using Common.Models;
    using FluentValidation;
    using Localization;

    public class HostValidator : AbstractValidator<Host>
    {

        public HostValidator(ILocalization localization)
        {
            RuleFor(x => x.ComputerName)
                .Must(RegexValidations.IsValidHostName)
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_HOST_NOTVALID));

            RuleFor(x => x.Port)
                .Matches(RegexValidations.PortExpression)
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_HOST_PORTNOTVALID));
        }
    }
}
