/*
 * Registers every Autofac module in this assembly, such as CoreModule, on the builder.
 */
using System.Reflection;
using Autofac;

#pragma warning disable 618

namespace Zendedex.ConnectionManager.SecretServer.DependencyInjection
{
    public static class ContainerExtension
    {
        /// <summary>
        /// Returns the same builder, so calls can be chained.
        /// </summary>
        public static ContainerBuilder AddProtocolHandlerModules(this ContainerBuilder builder)
        {
            builder.RegisterAssemblyModules(Assembly.GetExecutingAssembly());

            return builder;
        }
    }
}
