using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.MvvmCross;
using FluentValidation.Results;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Config;
using Zendedex.ConnectionManager.Wpf.Managers;

namespace Zendedex.ConnectionManager.Tests.LocalStorage
{
    /// <summary>
    /// A container built as the program builds it for the local storage: LocalStorageModule plus what
    /// the program's setup registers beside it (app settings, log provider, messenger, the DPAPI
    /// encryption of 005, a validation), the Autofac IoC provider set as Mvx.IoCProvider, and
    /// Json.NET's defaults as AppSetup sets them. The data folder is a temp folder, deleted on dispose.
    /// </summary>
    internal sealed class LocalStorageHost : IDisposable
    {
        public LocalStorageHost()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ls007-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);

            _previousJsonDefaults = JsonConvert.DefaultSettings;
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new MvxEnumJsonConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.All
            };

            var builder = new ContainerBuilder();
            builder.RegisterType<TestAppSettings>().As<IAppSettings>().SingleInstance();
            builder.RegisterType<Log4NetLogProvider>().As<IMvxLogProvider>().SingleInstance();
            builder.RegisterType<MvxMessengerHub>().As<IMvxMessenger>().SingleInstance();
            builder.RegisterType<EncryptionAlgorythm>().As<IEncryptionAlgorythm>().SingleInstance();
            builder.RegisterType<AcceptingValidation>().As<IValidation>().SingleInstance();
            builder.RegisterModule(new LocalStorageModule());
            Container = builder.Build();
            new AutofacMvxIocProvider(Container);
        }

        private readonly Func<JsonSerializerSettings> _previousJsonDefaults;

        public string Folder { get; }

        public IContainer Container { get; }

        public T Resolve<T>() => Container.Resolve<T>();

        public string PathOf(string name) => Path.Combine(Folder, name);

        /// <summary>
        /// The storage writes in the background, one save at a time behind its lock (a save reads
        /// and encrypts the content before the file changes); waits until the lock has been free and
        /// no file in the data folder has changed for a second.
        /// </summary>
        public Task WaitForWritesAsync() => WaitForWritesAsync(Resolve<ILocalStorage>(), Folder);

        /// <summary>The same wait for a storage built by another host, writing in the given folder.</summary>
        internal static async Task WaitForWritesAsync(ILocalStorage storage, string folder)
        {
            var saving = (SemaphoreSlim)storage.GetType().GetField("_semaphore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(storage);
            string last = null;
            var stableSince = DateTime.UtcNow;
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < deadline)
            {
                await Task.Delay(50);
                var now = string.Join("|", Directory.GetFiles(folder).OrderBy(f => f)
                    .Select(f => f + File.GetLastWriteTimeUtc(f).Ticks + ":" + new FileInfo(f).Length));
                if (now != last || saving.CurrentCount == 0)
                {
                    last = now;
                    stableSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - stableSince > TimeSpan.FromSeconds(1))
                {
                    return;
                }
            }
            Xunit.Assert.True(false, "the storage kept writing for 20 s");
        }

        public void Dispose()
        {
            WaitForWritesAsync().GetAwaiter().GetResult();
            Container.Dispose();
            Mvx.IoCProvider = null;
            JsonConvert.DefaultSettings = _previousJsonDefaults;
            Directory.Delete(Folder, true);
        }


        /// <summary>Stands for the Core's validation, which these tests leave out: every item is valid.</summary>
        private sealed class AcceptingValidation : IValidation
        {
            public ValidationResult Validate<T>(T instance) => new ValidationResult();
        }
    }
}
