/*
 * Registers validation services with Autofac: a FluentValidation validator factory and a
 * validation facade as shared singletons, two specific validators created fresh per resolution,
 * and every public concrete class in this assembly whose name carries the configured suffix.
 */
using System;
using System.Reflection;
using Autofac;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Validation;
using Zendedex.ConnectionManager.Core.Validation.Rules;

namespace Zendedex.ConnectionManager.Core.Config
{
    public class ValidationModule : Autofac.Module
    {
        public ValidationModule()
        { }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AutofacValidatorFactory>().As<FluentValidation.IValidatorFactory>().SingleInstance();
            builder.RegisterType<ValidationFacade>().As<IValidation>().SingleInstance();
            builder.RegisterType<FolderIsUnequalValidator>().As<IFolderIsUnequalValidator>().InstancePerDependency();
            builder.RegisterType<PassphraseFitsPrivateKeyFileValidator>().As<IPassphraseFitsPrivateKeyFile>().InstancePerDependency();

            // Matching classes are registered under every interface they implement, with one
            // instance per lifetime scope. The suffix comes from AppRules, so a class whose name
            // does not end with it is left out.
            builder
                .RegisterAssemblyTypes(Assembly.GetAssembly(typeof(ValidationModule)))
                .Where(
                    t => !t.IsAbstract 
                         && 
                         t.IsPublic
                         &&
                         t.Name.EndsWith(AppRules.ValidatorTypeNameInclusionCondition))
                .AsImplementedInterfaces().InstancePerLifetimeScope();
        }
    }
}
