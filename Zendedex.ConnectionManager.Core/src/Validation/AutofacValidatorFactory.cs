namespace Zendedex.ConnectionManager.Core.Validation
{
    using System;
    using Autofac;
    using FluentValidation;

    /// <summary>
    /// Validator Factory provides fluent validations when resolving FluentValidation instances
    /// </summary>
    /// <remarks>
    /// When adding new instances of <see cref="IValidator{T}"/> to this application, add code here
    /// to create instances.   FluentValidation provides an IoC capability that is a bit to restrictive
    /// for our simple needs here
    /// </remarks>
    public class AutofacValidatorFactory : ValidatorFactoryBase
    {
        private readonly IComponentContext _context;

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="context"></param>
        public AutofacValidatorFactory(IComponentContext context)
        {
            _context = context;
        }

        /// <inheritdoc/>
        public override IValidator CreateInstance(Type validatorType)
        {
            // This returns null both when the type is not registered and when the resolved object
            // is not an IValidator. ValidationFacade turns that null into an
            // InvalidOperationException.
            return _context.TryResolve(validatorType, out var instance) ? instance as IValidator : null;
        }
    }
}
