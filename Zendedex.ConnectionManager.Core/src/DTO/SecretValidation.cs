namespace Zendedex.ConnectionManager.Core.DTO
{
    using Common.Models;
    using FluentValidation;

    /// <inheritdoc />
    /// <summary>
    /// Checks a connection read from an import file: it needs a name of at most 128 characters.
    /// </summary>
    public class SecretValidation : AbstractValidator<Secret>
    {
        public SecretValidation()
        {
            RuleFor(p => p.Name).NotEmpty().Length(0, 128);
        }
    }
}
