// Stand-in for Autofac.Extras.MvvmCross 5.1 (not served by any registry): the MvvmCross IoC provider that
// resolves through an Autofac lifetime scope. Constructing it sets Mvx.IoCProvider.
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Autofac.Core.Lifetime;
using Autofac.Core.Registration;
using MvvmCross.Base;
using MvvmCross.IoC;

namespace Autofac.Extras.MvvmCross
{
    public class AutofacMvxIocProvider : MvxSingleton<IMvxIoCProvider>, IMvxIoCProvider, IDisposable
    {
        public AutofacMvxIocProvider(ILifetimeScope container)
        {
            LifetimeScope = container ?? throw new ArgumentNullException(nameof(container));
        }

        public ILifetimeScope LifetimeScope { get; }

        public bool CanResolve<T>() where T : class
        {
            return LifetimeScope.IsRegistered<T>();
        }

        public bool CanResolve(Type type)
        {
            return LifetimeScope.IsRegistered(type);
        }

        public T Resolve<T>() where T : class
        {
            return LifetimeScope.Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return LifetimeScope.Resolve(type);
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            return LifetimeScope.TryResolve(out resolved);
        }

        public bool TryResolve(Type type, out object resolved)
        {
            return LifetimeScope.TryResolve(type, out resolved);
        }

        public T GetSingleton<T>() where T : class
        {
            return (T)GetSingleton(typeof(T));
        }

        // Only a component registered as a single instance is a singleton: anything else throws.
        public object GetSingleton(Type type)
        {
            if (!LifetimeScope.ComponentRegistry.TryGetRegistration(new TypedService(type), out var registration))
                throw new ComponentNotRegisteredException(new TypedService(type));

            if (registration.Sharing != InstanceSharing.Shared || !(registration.Lifetime is RootScopeLifetime))
                throw new DependencyResolutionException($"{type.FullName} is not registered as a singleton (SingleInstance).");

            return LifetimeScope.Resolve(type);
        }

        public T IoCConstruct<T>() where T : class
        {
            return (T)IoCConstruct(typeof(T));
        }

        // A registered type is resolved; any other is built with its public constructor whose parameters
        // all resolve (the one with most parameters first).
        public object IoCConstruct(Type type)
        {
            if (LifetimeScope.IsRegistered(type))
                return LifetimeScope.Resolve(type);

            foreach (var constructor in type.GetConstructors(BindingFlags.Public | BindingFlags.Instance).OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                var resolvable = true;
                for (var i = 0; i < parameters.Length && resolvable; i++)
                {
                    if (LifetimeScope.TryResolve(parameters[i].ParameterType, out var argument))
                        arguments[i] = argument;
                    else if (parameters[i].HasDefaultValue)
                        arguments[i] = parameters[i].DefaultValue;
                    else
                        resolvable = false;
                }

                if (resolvable)
                    return constructor.Invoke(arguments);
            }

            throw new DependencyResolutionException($"No public constructor of {type.FullName} can be satisfied from the container.");
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            RegisterType(typeof(TFrom), typeof(TTo));
        }

        public void RegisterType(Type tFrom, Type tTo)
        {
            Update(cb => cb.RegisterType(tTo).As(tFrom).InstancePerDependency());
        }

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Update(cb => cb.Register(c => constructor()).As<TInterface>().InstancePerDependency());
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), theObject);
        }

        // Registered after the container is built, through ContainerBuilder.Update (Autofac 4.x).
        public void RegisterSingleton(Type tInterface, object theObject)
        {
            Update(cb => cb.RegisterInstance(theObject).As(tInterface).AsSelf().SingleInstance());
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            Update(cb => cb.Register(c => theConstructor()).As<TInterface>().SingleInstance());
        }

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            Update(cb => cb.Register(c => theConstructor()).As(tInterface).SingleInstance());
        }

        public void Dispose()
        {
            LifetimeScope.Dispose();
        }

        private void Update(Action<ContainerBuilder> register)
        {
            var cb = new ContainerBuilder();
            register(cb);
            cb.Update(LifetimeScope.ComponentRegistry);
        }
    }
}
