/*
 * Checks a SecretServerRepository configuration. The name must be present and the URL must be a
 * well-formed absolute URI. User name and password are required unless the auth type is Cookie.
 * The pin code must match a regex only for username/password login with pass-code two-factor. The
 * localized messages are looked up once, when the validator is constructed.
 */
using FluentValidation;
using System;
using System.Text.RegularExpressions;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    public class SecretServerRepositoryValidator : AbstractValidator<SecretServerRepository>
    {
        public SecretServerRepositoryValidator(ILocalization localization)
        {
            RuleFor(x => x.Name).NotNull();
            RuleFor(x => x.Name).NotEmpty();
            // With Cookie auth the credential check is skipped, so a null UserName passes. With
            // UsernamePassword, a UserName of "  " fails because whitespace-only text counts as
            // missing.
            RuleFor(x => x.UserName).Must((x, e) =>
            {
                var result = !string.IsNullOrWhiteSpace(e);
                if (x.AuthType == SecretServerAuthType.Cookie)
                    result = true;
                return result;
            });

            RuleFor(x => x.Password).Must((x , e) =>
            {
                var result = !string.IsNullOrWhiteSpace(e);
                if (x.AuthType == SecretServerAuthType.Cookie)
                    result = true;
                return result;
            });

            RuleFor(x => x.Url).Must(x => Uri.IsWellFormedUriString(x, UriKind.Absolute))
                .WithMessage(localization.GetValidationText("SecretServerInvalidUrl"));

            /* Any pass-code entitled to login can be anything set by user,
             * but for quick button option we need certain format
             * The below condition must be validate only for quick button option
             */
            RuleFor(x => x.PinCode).Must((x, e) =>
            {
                var result = true;

                // Any other auth type or two-factor choice leaves result true, so the pin code is
                // not checked in those cases.
                if (x.AuthType == SecretServerAuthType.UsernamePassword && x.TwoFactorAuthType == SecretServerTwoFactorAuthType.PassCode)
                {
                    Regex regex = new Regex(RegexValidations.PinCodeExpression);
                    // A null pin code fails validation without reaching this match.
                    if (x.PinCode == null || !regex.IsMatch(x.PinCode))
                        result = false;
                }
                return result;
            }).WithMessage(localization.GetValidationText("SecretServerInvalidQuickButtonPasscode"));
            
            // This only caps the password at 128 characters. Whether it may be empty is decided by
            // the Cookie-aware rule above.
            RuleFor(x => x.Password).Length(0, 128)
                .WithMessage(localization.GetValidationText("SecretServerInvalidPasswordLength"));
        }
    }
}
