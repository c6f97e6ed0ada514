namespace Zendedex.ConnectionManager.Core.DTO
{
    using Common.Constants;
    using Common.Models;
    using FluentValidation;

    /// <inheritdoc />
    /// <summary>
    /// Checks a connection read from an import file is of a kind the application opens (remote
    /// desktop or SSH).
    /// </summary>
    public class TemplateValidation : AbstractValidator<Secret>
    {
        public TemplateValidation()
        {
            RuleFor(p => p.Type).Must(t => t == SecretType.Rdp || t == SecretType.Ssh);
        }
    }
}
