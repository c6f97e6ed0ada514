/*
 * Validates a password and its confirmation before local storage. Each password rule is a separate
 * chain, so every rule that fails adds its own localized message. The password must be non-empty,
 * at least eight characters long and match three shared patterns. The confirmation must be
 * non-empty and equal to the password.
 */
namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    using FluentValidation;
    using Localization;

    public class LocalStoragePasswordValidator : AbstractValidator<LocalStoragePassword>
    {
        public LocalStoragePasswordValidator(ILocalization localization)
        {
            RuleFor(x => x.Password)
                .NotEmpty()
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_PASSWORD_NOTEMPTY));

            // A seven-character password passes the empty check but fails here, and an empty
            // password fails both rules.
            RuleFor(x => x.Password)
                .MinimumLength(8)
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_PASSWORD_MINIMUM_LENGTH));

            RuleFor(x => x.Password)
                .Matches(RegexValidations.PasswordNumberExpression)
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_PASSWORD_CONTAINS_NUMBER));

            RuleFor(x => x.Password)
                .Matches(RegexValidations.PasswordLetterExpression)
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_PASSWORD_CONTAINS_LETTER));

            RuleFor(x => x.Password)
                .Matches(RegexValidations.PasswordSpecialCharacterExpression)
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_PASSWORD_CONTAINS_SPECIAL_CHARACTER));

            // The comparison is ordinal and case-sensitive, so Secret1! against secret1! fails.
            RuleFor(x => x.ConfirmPassword)
                .Must((viewModel,nonConfirmPassword ) => !string.IsNullOrEmpty(nonConfirmPassword) && nonConfirmPassword.Equals(viewModel.Password))
                .WithMessage(localization.GetValidationText(LocalizationKeys.VALIDATION_PASSWORD_CONFIRMPASSWORD));
        }
    }

    public class LocalStoragePassword
    {
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
