namespace Zendedex.ConnectionManager.Core.Validation
{
    using Common.Models;
    using FluentValidation;
    using Localization;

    /// <inheritdoc />
    /// <summary>
    /// Validator for folders
    /// </summary>
    public class SecretFolderValidator : AbstractValidator<SecretFolder>
    {
        /// <inheritdoc />
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="localization"></param>
        public SecretFolderValidator(ILocalization localization)
        {
            RuleFor(p => p.SecretRepositoryId).NotNull();
            RuleFor(p => p.Name)
                .NotEmpty()
                .WithMessage(localization.GetValidationText(ValidationTextKeys.RequiredName));

            // A name needs a letter or a digit; one made of other characters only is refused.
            RuleFor(p => p.Name)
                .Matches(RegexValidations.HostExpressions[1][0])
                .WithMessage(localization.GetValidationText(ValidationTextKeys.InvalidCharacters));

            // Length treats a null name as passing, so a missing name is reported only by the
            // NotEmpty rule above.
            RuleFor(p => p.Name)
                .Length(0, 128)
                .WithMessage(localization.GetValidationText(ValidationTextKeys.RequiredLength));
        }
    }
}
