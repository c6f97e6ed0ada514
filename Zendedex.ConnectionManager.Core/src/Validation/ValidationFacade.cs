/*
 * Validates any object by asking the injected FluentValidation factory for a validator of the
 * generic type T and running it; failed rules come back in the result instead of being thrown.
 */
namespace Zendedex.ConnectionManager.Core.Validation
{
    using System;
    using Common.Interfaces;
    using FluentValidation;
    using FluentValidation.Results;

    /// <summary>
    /// Validate instances
    /// </summary>
    public class ValidationFacade : IValidation
    {
        private readonly IValidatorFactory _validatorFactory;

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="validatorFactory"></param>
        public ValidationFacade(IValidatorFactory validatorFactory)
        {
            _validatorFactory = validatorFactory;
        }

        public ValidationResult Validate<T>(T instance)
        {
            var validator = _validatorFactory.GetValidator<T>();
            // A type the factory has no validator for throws InvalidOperationException rather than
            // passing unchecked.
            if (validator == null) throw new InvalidOperationException();
            return validator.Validate(instance);
        }
    }
}
