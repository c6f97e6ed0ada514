/*
 * Checks an RdpSecret before it is used: the repository id, name, color depth, desktop size and
 * audio must be set, and the host name, name length and port format are checked against shared
 * regex helpers, with localized messages on those three format checks.
 */
using FluentValidation;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    public class RdpSecretValidator : AbstractValidator<RdpSecret>
    {
        public RdpSecretValidator(ILocalization localization)
        {            
            RuleFor(x => x.SecretRepositoryId).NotNull();
            RuleFor(x => x.Name).NotEmpty();
            RuleFor(x => x.ColorDepth).NotNull();
            RuleFor(x => x.DesktopSize).NotNull();
            RuleFor(x => x.Audio).NotNull();

            RuleFor(x => x.ComputerName).Must(RegexValidations.IsValidHostName)
                       .WithMessage(localization.GetValidationText("RdpSecretInvalidHostname"));

            // NotEmpty above already rejects an empty name, so this rule only caps it at 128
            // characters.
            RuleFor(x => x.Name).Length(0, 128)
                .WithMessage(localization.GetValidationText("RdpSecretInvalidName"));

            RuleFor(x => x.Port).Matches(RegexValidations.PortExpression)
                .WithMessage(localization.GetValidationText("RdpSecretInvalidPort"));
        }
    }
}
