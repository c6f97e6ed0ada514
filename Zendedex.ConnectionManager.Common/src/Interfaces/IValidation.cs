/*
 * Contract that validates an object of any type and returns a FluentValidation result.
 */
using FluentValidation.Results;

namespace Zendedex.ConnectionManager.Common.Interfaces
{
    public interface IValidation
    {
        ValidationResult Validate<T>(T instance);
    }
}
