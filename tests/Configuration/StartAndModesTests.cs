/*
 * Drives the app's start and the menu's mode commands end to end against the storage in the host's
 * folder, and Presenter.Answer answers each dialog the presenter shows. Each test first puts the
 * storage into a known state: created, encrypted or holding a repository. It then closes the data
 * file, so the start or the command has to load it again. Next it runs the start or a menu command
 * and checks the application mode, the storage format and which commands can execute. Work that
 * goes on after a command returns is awaited by polling with WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Tests.Configuration
{
    /// <summary>
    /// The start (locked, login closed), the menu's unlock and encrypted-mode commands, the backup of the local
    /// connections and the global settings, through the core as the program joins it (<see cref="CoreHost"/>),
    /// each dialog answered as a user would.
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class StartAndModesTests : IDisposable
    {
        /// <summary>
        /// The one password used to create encrypted storage, and the one Enter types into the
        /// login dialog, so the storage that was created and the storage that is opened match.
        /// </summary>
        private const string MasterPassword = "Correct horse 1!";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host, which Dispose
        /// releases afterwards.
        /// </summary>
        private readonly CoreHost _host = new CoreHost();

        /// <summary>
        /// Resolved on every access, so each use goes to the host's container.
        /// </summary>
        private ILocalStorageFacade Storage => _host.Container.Resolve<ILocalStorageFacade>();
        private IConfigurationManager Configuration => _host.Container.Resolve<IConfigurationManager>();
        private IAppMenuSharedCommandManager Menu => _host.Container.Resolve<IAppMenuSharedCommandManager>();

        [Fact]
        public async Task ALoginClosedAtStartLeavesTheAppLockedAndTheMenuUnlocksItLater()
        {
            // The folder must exist before Load. An encrypted storage is then created and its file
            // closed, so the start meets a storage that still needs the password.
            Directory.CreateDirectory(_host.Folder);
            await Storage.Load(_host.Folder);
            await Storage.CreateEncrypted(_host.Folder, MasterPassword, "My computer");
            await _host.WaitForEncryptedStorageAsync();
            await Storage.CloseDataFile();
            var exits = 0;
            // Counts silent-mode exit messages, and the test expects none, since a closed login
            // must leave the app locked instead of quitting it. The token is kept alive at the end
            // because MvvmCross messenger subscriptions are weak by default.
            var exitToken = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<AppExitInSilentModeMessage>(m => exits++);
            MasterViewModel master = null;
            // The main view (and its menu) appears while the login is open; the login is closed.
            _host.Presenter.Answer = vm =>
            {
                // The master view model is built once, on the first login shown, so the menu
                // exists while the login is open. Returning false answers the login as closed.
                if (vm is LoginLocalStorageDialogViewModel && master == null)
                {
                    master = (MasterViewModel)Mvx.IoCProvider.IoCConstruct(typeof(MasterViewModel));
                    master.ViewAppeared();
                }
                return false;
            };

            // A start with no arguments finds the encrypted storage and shows the login that the
            // answer above closes.
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new string[0]);

            Assert.True(_host.AppSettings.IsAppInLockedMode);
            Assert.Equal(0, exits);
            Assert.True(((MainViewModel)_host.Presenter.Shown[0]).IsAppInLockedMode);
            Assert.False(master.FavoritesCommand.CanExecute());
            Assert.False(Configuration.IsConfigurationUnlocked);

            // From here on the login gets the password, so the menu's unlock can open the storage.
            _host.Presenter.Answer = vm => vm is LoginLocalStorageDialogViewModel login && Enter(login);
            Assert.True(Menu.UnlockApplicationCommand.CanExecute());
            Menu.UnlockApplicationCommand.Execute();

            // Unlocking goes on after Execute returns, so the test polls until the master has its
            // repositories.
            await WaitFor(() => master.Repositories != null);
            Assert.Equal(ApplicationMode.Unlocked, _host.AppSettings.ApplicationMode);
            Assert.True(master.FavoritesCommand.CanExecute());
            Assert.Equal("My computer", Assert.Single(master.Repositories).Name);
            Assert.True(Menu.DisableEncryptedModeCommand.CanExecute());
            GC.KeepAlive(exitToken);
        }

        [Fact]
        public async Task ALockedStartLoadsNothingUntilTheMenuUnlocksIt()
        {
            await _host.CreateStorageAsync();
            await Storage.CloseDataFile();

            // With --locked the start loads no storage, and the connection commands and the
            // encrypted-mode command stay disabled until the unlock command runs.
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new[] { "--locked" });
            var master = (MasterViewModel)Mvx.IoCProvider.IoCConstruct(typeof(MasterViewModel));
            master.ViewAppeared();

            Assert.True(_host.AppSettings.IsAppInLockedMode);
            Assert.False(Storage.IsLocalStorageLoaded);
            Assert.False(master.ConnectionsCommand.CanExecute());
            Assert.False(Menu.EnableEncryptedModeCommand.CanExecute());

            Menu.UnlockApplicationCommand.Execute();

            await WaitFor(() => master.Repositories != null);
            // The storage is unencrypted, so unlocking opens it in Local mode without a login.
            Assert.Equal(ApplicationMode.Local, _host.AppSettings.ApplicationMode);
            Assert.True(master.FavoritesCommand.CanExecute() && master.RecentCommand.CanExecute() && master.ConnectionsCommand.CanExecute());
            Assert.False(Menu.UnlockApplicationCommand.CanExecute());
            Assert.True(Menu.EnableEncryptedModeCommand.CanExecute());
        }

        [Fact]
        public async Task TheMenuFollowsAStorageClosedAndLoadedAgainAfterItAppeared()
        {
            await _host.CreateStorageAsync();
            await Storage.CloseDataFile();
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new string[0]);
            var master = (MasterViewModel)Mvx.IoCProvider.IoCConstruct(typeof(MasterViewModel));
            master.ViewAppeared();
            // Waits until the first load has reached the master, so the change below is a second
            // one.
            await WaitFor(() => master.Repositories != null && master.FavoritesCommand.CanExecute());

            // As a change of the data folder does: the storage is closed, then loaded again.
            await Storage.CloseDataFile();
            await WaitFor(() => !master.FavoritesCommand.CanExecute());
            // Loading again must enable the commands once more without a new ViewAppeared.
            await Configuration.SetInitialConfiguration(false);

            await WaitFor(() => master.FavoritesCommand.CanExecute());
        }

        [Fact]
        public async Task EnablingEncryptedModeSwitchesTheLoadedStorageAndTheNextStartAsksForThePassword()
        {
            await _host.CreateStorageAsync();
            // A Secret Server repository is stored and written out first, so the last check can
            // show that it survived the switch of format.
            var repositories = _host.Container.Resolve<ISecretRepositoriesProvider>();
            repositories.CreateRepository(new SecretServerRepository
            {
                Name = "vault", Url = "https://vault.example/SecretServer",
                ConnectionManagerSettings = new ConnectionManagerSettings { AllowSavingSecretServerCredentials = true, AllowLocalConnections = true }
            });
            await _host.WaitForWritesAsync();
            await Storage.CloseDataFile();
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new string[0]);
            // Confirms the enable dialog and fills the create-storage dialog with the password.
            // Only these two dialogs are answered as accepted.
            _host.Presenter.Answer = vm =>
            {
                if (vm is EnableEncryptedModeDialogViewModel enable)
                    enable.OkCommand.Execute();
                else if (vm is CreateStorageDialogViewModel create)
                {
                    create.Password = create.ConfirmPassword = MasterPassword;
                    create.CreateStorageCommand.Execute();
                }
                return vm is EnableEncryptedModeDialogViewModel || vm is CreateStorageDialogViewModel;
            };

            Menu.EnableEncryptedModeCommand.Execute();

            // The switch ends by showing a dialog titled Encrypted mode. Waiting for it makes the
            // format and mode checks run after the switch has finished.
            await WaitFor(() => _host.Presenter.Dialogs.Any(d => d.Title == "Encrypted mode"));
            Assert.Equal(DataFormatType.Encrypted, Storage.DataFormatType);
            Assert.Equal(ApplicationMode.Unlocked, _host.AppSettings.ApplicationMode);
            Assert.True(Menu.DisableEncryptedModeCommand.CanExecute());

            // The next start: the password opens the same storage.
            await _host.WaitForEncryptedStorageAsync();
            await Storage.CloseDataFile();
            // UnknownMode together with SetInitialConfiguration(true) acts as a fresh start, which
            // must ask for the password that Enter supplies.
            _host.AppSettings.ApplicationMode = ApplicationMode.UnknownMode;
            _host.Presenter.Answer = vm => vm is LoginLocalStorageDialogViewModel login && Enter(login);
            await Configuration.SetInitialConfiguration(true);

            Assert.True(Configuration.IsConfigurationUnlocked);
            Assert.Equal(new[] { "vault" }, repositories.GetRepositories(SecretRepositoryType.SecretServer).Select(r => r.Name));
            // The new local repository is named by its text, not by its key.
            Assert.Equal("Local repository", Assert.Single(repositories.GetRepositories(SecretRepositoryType.Local)).Name);
        }

        [Fact]
        public async Task DisablingEncryptedModeBacksUpTheLocalConnectionsBeforeItResetsTheStorage()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            await adapter.CreateSecret(new RdpSecret { Name = "web01", SecretRepositoryId = localId, ComputerName = "web01.corp" });
            _host.AppSettings.ApplicationMode = ApplicationMode.Unlocked;
            // The missing folder is not created, so the first backup cannot be written.
            var backupFile = Path.Combine(_host.Folder, "missing", "backup.json");
            // The answer reads backupFile through the closure, so its new value further down
            // changes the second run without a new answer.
            _host.Presenter.Answer = vm =>
            {
                if (vm is DisableEncryptedModeDialogViewModel disable)
                    disable.OkCommand.Execute();
                else if (vm is BackupLocalConnectionsDialogViewModel backup)
                {
                    backup.BackupFile = backupFile;
                    backup.NextCommand.Execute();
                }
                return vm is DisableEncryptedModeDialogViewModel || vm is BackupLocalConnectionsDialogViewModel;
            };

            // A backup that can't be written stops the reset.
            Menu.DisableEncryptedModeCommand.Execute();
            await WaitFor(() => _host.Presenter.Shown.OfType<ErrorDialogViewModel>().Any());
            // A short pause lets any steps after the error run, so the checks below would see a
            // reset that went on anyway.
            await Task.Delay(300);
            Assert.Equal(DataFormatType.Encrypted, Storage.DataFormatType);
            Assert.Empty(_host.Presenter.Dialogs);

            backupFile = Path.Combine(_host.Folder, "backup.json");
            Menu.DisableEncryptedModeCommand.Execute();

            // The second run writes the backup and then resets: StandAlone mode, an unencrypted
            // format and no local repository.
            await WaitFor(() => _host.AppSettings.ApplicationMode == ApplicationMode.StandAlone);
            Assert.Contains("web01", File.ReadAllText(backupFile));
            Assert.Equal(DataFormatType.Unencrypted, Storage.DataFormatType);
            Assert.Empty(_host.Container.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.Local));
            Assert.True(Menu.EnableEncryptedModeCommand.CanExecute());
            await _host.WaitForWritesAsync();
            await Storage.CloseDataFile();
            // Load returns the format it finds on disk, so this shows that the unencrypted file
            // was written, and not only the state in memory.
            Assert.Equal(DataFormatType.Unencrypted, await Storage.Load(_host.Folder));
        }

        [Fact]
        public async Task GlobalSettingsAreCheckedSavedAndReadAtTheNextStart()
        {
            await _host.CreateStorageAsync();
            _host.AppSettings.ApplicationMode = ApplicationMode.Local;
            var refused = false;
            _host.Presenter.Answer = vm =>
            {
                if (!(vm is GlobalSessionsSettingsDialogViewModel settings))
                    return false;
                // A font size of 0 is refused, and the first save leaves HasErrors set, which
                // refused records. The second save, with size 14 and the printer enabled, is the
                // one stored.
                settings.SelectedFontSize = 0;
                settings.SaveCommand.Execute();
                refused = settings.HasErrors;
                settings.SelectedFontSize = 14;
                settings.IsLocalPrinterEnabled = true;
                settings.SaveCommand.Execute();
                return true;
            };

            await Configuration.UpdateGlobalSettings();

            Assert.True(refused);
            await Storage.CloseDataFile();
            // Reloading from the file shows that the settings were saved and not only held in
            // memory.
            await Storage.Load(_host.Folder);
            var saved = _host.Container.Resolve<IUserSettingsProvider>().UserSettings;
            Assert.Equal(14, saved.SshSettings.FontSize);
            Assert.True(saved.RdpSettings.IsLocalPrinterEnabled);
        }

        /// <summary>
        /// Always returns true, so an answer can chain it with &amp;&amp; and the login counts as
        /// confirmed after its start command has run.
        /// </summary>
        private static bool Enter(LoginLocalStorageDialogViewModel login)
        {
            login.Password = MasterPassword;
            login.StartCommand.Execute();
            return true;
        }

        /// <summary>
        /// Polls every 100 ms for at most 100 rounds, about ten seconds. It then asserts the
        /// condition once more, so a timeout fails the test instead of passing silently.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        public void Dispose() => _host.Dispose();
    }
}
