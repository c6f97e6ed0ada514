namespace Zendedex.ConnectionManager.Core.DTO
{
    using Common.Models;
    using FluentValidation;

    /// <inheritdoc />
    /// <summary>
    /// Checks the fields a connection read from an import file needs to open: its host.
    /// </summary>
    public class FieldValidation : AbstractValidator<Secret>
    {
        public FieldValidation()
        {
            RuleFor(p => Host(p)).NotEmpty().OverridePropertyName("ComputerName");
        }

        internal static string Host(Secret secret)
        {
            return (secret as RdpSecret)?.ComputerName ?? (secret as SshSecret)?.ComputerName;
        }
    }
}
