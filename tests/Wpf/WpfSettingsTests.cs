/*
 * Runs the WPF program's settings classes in a plain test process. WpfHost builds an Autofac
 * container with the app settings, encryption and column manager plus the core module, installs it
 * as the MvvmCross provider, and on dispose writes back the two user settings the tests change.
 * The tests check that the data folder round-trips through the user settings with variables
 * expanded, that encryption round-trips text and returns null for foreign text, and that column
 * choices saved in the background are read by a fresh manager. A counting synchronization context
 * tells when that async void save has finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.ViewModels;
using Xunit;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core.Config;
using Zendedex.ConnectionManager.Wpf;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using WpfSettings = Zendedex.ConnectionManager.Wpf.Properties.Settings;

namespace Zendedex.ConnectionManager.Tests.Wpf
{
    /// <summary>
    /// The WPF program's classes that run without WPF, registered as AppSetup.CreateIocProvider registers
    /// them (the core's module beside them, the Autofac provider set as Mvx.IoCProvider). The user
    /// settings they write are put back on dispose.
    /// </summary>
    internal sealed class WpfHost : IDisposable
    {
        /// <summary>
        /// Captured when the host is built, before any test writes, so Dispose can put back the
        /// user's own values.
        /// </summary>
        private readonly string savedFolder = WpfSettings.Default.AppDataFolder;
        private readonly string savedColumns = WpfSettings.Default.ColumnSettings;

        public WpfHost()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<Log4NetLogProvider>().As<IMvxLogProvider>().SingleInstance();
            builder.RegisterType<AppSettings>().As<IAppSettings>().SingleInstance();
            builder.RegisterType<EncryptionAlgorythm>().As<IEncryptionAlgorythm>().SingleInstance();
            builder.RegisterType<ColumnDefinitionManager>().As<IColumnDefinitionManager>().SingleInstance();
            builder.RegisterModule(new CoreModule());
            Container = builder.Build();
            // The instance itself is discarded; only the constructor's registration matters.
            new AutofacMvxIocProvider(Container);
        }

        public IContainer Container { get; }

        public void Dispose()
        {
            WpfSettings.Default.AppDataFolder = savedFolder;
            WpfSettings.Default.ColumnSettings = savedColumns;
            // Saving persists the restored values over whatever the tests wrote to the user
            // settings file.
            WpfSettings.Default.Save();
            Container.Dispose();
        }
    }

    public class WpfSettingsTests
    {
        [Fact]
        public void DataFolderIsSavedToTheUserSettingsAndReadBackExpanded()
        {
            using (var host = new WpfHost())
            {
                var folder = Path.Combine(Path.GetTempPath(), "wpf005-" + Guid.NewGuid().ToString("N"));
                // The setter on the resolved AppSettings writes into WpfSettings. Reload drops the
                // in-memory values and rereads storage, so the next assert proves the setter also
                // saved.
                host.Container.Resolve<IAppSettings>().AppDataFolder = folder;
                WpfSettings.Default.Reload();
                Assert.Equal(folder, host.Container.Resolve<IAppSettings>().AppDataFolder);

                // A folder written with a variable is stored expanded on the next read.
                Environment.SetEnvironmentVariable("WPF005_DATA", folder);
                // Assigned directly and not saved. The later Reload only returns the expanded
                // folder if the read through AppSettings stored it.
                WpfSettings.Default.AppDataFolder = "%WPF005_DATA%";
                Assert.Equal(folder, host.Container.Resolve<IAppSettings>().AppDataFolder);
                WpfSettings.Default.Reload();
                Assert.Equal(folder, WpfSettings.Default.AppDataFolder);
            }
        }

        [Fact]
        public void CachedCredentialsRoundTripAndForeignTextDecryptsToNull()
        {
            using (var host = new WpfHost())
            {
                var encryption = host.Container.Resolve<IEncryptionAlgorythm>();
                // The non-ASCII character checks that the text encoding survives the round trip.
                var hidden = encryption.Encrypt("pa55 wörd");
                Assert.Equal("pa55 wörd", encryption.Decrypt(hidden));
                // A null input comes back as an empty string, not null.
                Assert.Equal(string.Empty, encryption.Decrypt(encryption.Encrypt(null)));
                // Text that is not hex decrypts to null instead of throwing.
                Assert.Null(encryption.Decrypt("not hex"));
            }
        }

        [Fact]
        public async Task SavedColumnChoicesAreLoadedByTheNextStart()
        {
            using (var host = new WpfHost())
            {
                // Clears saved column choices so the load below does not depend on an earlier run.
                WpfSettings.Default.ColumnSettings = string.Empty;
                var columns = host.Container.Resolve<IColumnDefinitionManager>().LoadColumnSettings(Constants.TransitionNames.FavoritesListName);
                // Picks a selected column other than the first, so the hidden flag and the width
                // change land on different entries.
                var hidden = columns.First(c => c.IsSelected && c.ColumnDefinition.UnequalName != columns[0].ColumnDefinition.UnequalName);
                hidden.IsSelected = false;
                columns[0].ColumnDefinition.DefaultColumnWidth = 123;

                // The save runs in the background; it has ended (the settings file written) once its
                // async void operation has completed.
                var saves = new OperationsContext();
                var context = SynchronizationContext.Current;
                // The async void save captures the current context when it starts. The context is
                // swapped only around the call and restored in finally, so the test's own awaits
                // do not run under it.
                SynchronizationContext.SetSynchronizationContext(saves);
                try
                {
                    host.Container.Resolve<IColumnDefinitionManager>().SaveColumnDefinitionSettings(Constants.TransitionNames.FavoritesListName, columns);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                }
                // Polls at most 100 times, 50 ms apart, giving the save about 5 seconds.
                for (var i = 0; i < 100 && !saves.Ended; i++)
                {
                    await Task.Delay(50);
                }
                Assert.True(saves.Ended);

                // A new manager (the next start) reads the saved JSON.
                var reloaded = new ColumnDefinitionManager().LoadColumnSettings(Constants.TransitionNames.FavoritesListName);
                Assert.False(reloaded.Single(c => c.ColumnDefinition.UnequalName == hidden.ColumnDefinition.UnequalName).IsSelected);
                Assert.Equal(123, reloaded.Single(c => c.ColumnDefinition.UnequalName == columns[0].ColumnDefinition.UnequalName).ColumnDefinition.DefaultColumnWidth);
                // A view name with no saved settings yields an empty list.
                Assert.Empty(new ColumnDefinitionManager().LoadColumnSettings("no such view"));
            }
        }

        /// <summary>
        /// Counts the async void operations started under it (their method builders tell the context they
        /// start and complete); its posts run on the thread pool as the default context's do.
        /// </summary>
        private sealed class OperationsContext : SynchronizationContext
        {
            /// <summary>
            /// Changed with Interlocked and read with Volatile, because completions arrive on pool
            /// threads while the test thread polls Ended.
            /// </summary>
            private int running;

            public bool Ended => Volatile.Read(ref running) == 0;

            public override void OperationStarted() => Interlocked.Increment(ref running);

            public override void OperationCompleted() => Interlocked.Decrement(ref running);
        }
    }
}
