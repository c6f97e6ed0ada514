using FluentValidation;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    /// <summary>
    /// Rules for an SSH connection entry, which the SSH dialogs validate their entry against: those of a
    /// remote desktop entry, with the texts the bulk SSH dialog shows for the host and the port.
    /// </summary>
    public class SshSecretValidator : AbstractValidator<SshSecret>
    {
        public SshSecretValidator(ILocalization localization)
        {
            RuleFor(x => x.SecretRepositoryId).NotNull();
            RuleFor(x => x.Name).NotEmpty();

            RuleFor(x => x.ComputerName).Must(RegexValidations.IsValidHostName)
                .WithMessage(localization.GetValidationText("InvalidHostname"));

            RuleFor(x => x.Name).Length(0, 128)
                .WithMessage(localization.GetValidationText(ValidationTextKeys.RequiredLength));

            RuleFor(x => x.Port).Matches(RegexValidations.PortExpression)
                .WithMessage(localization.GetValidationText("MayONLYHaveNumbers"));
        }
    }
}
