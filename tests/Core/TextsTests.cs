using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.ViewModels;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Tests.Core
{
    /// <summary>
    /// The texts the core's jobs show, read from its English text files (Localization/Text/en) through the
    /// core as the program joins it (<see cref="CoreHost"/>): a missing text shows as its key, "Resources|Type|Key".
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class TextsTests : IDisposable
    {
        private readonly CoreHost _host = new CoreHost();

        [Fact]
        public async Task AStartWithAnEncryptedStorageAsksForThePasswordInWords()
        {
            await _host.OpenLocalRepositoryAsync();
            await _host.Container.Resolve<ILocalStorageFacade>().CloseDataFile();
            string wrongPasswordMessage = null;
            _host.Presenter.Answer = viewModel =>
            {
                if (!(viewModel is LoginLocalStorageDialogViewModel login))
                    return false;
                _ = Task.Run(async () =>
                {
                    login.UpdateSecurePasswordCommand.Execute("not the password".ToSecureString());
                    login.StartCommand.Execute(null);
                    // The second try once the first has ended: its message shown, Start offered again.
                    await TreeSteps.Until(() => login.ErrorMessage != null);
                    wrongPasswordMessage = login.ErrorMessage;
                    login.UpdateSecurePasswordCommand.Execute("Correct horse 1".ToSecureString());
                    await TreeSteps.Until(() => login.StartCommand.CanExecute(null));
                    login.StartCommand.Execute(null);
                });
                return true;
            };

            // The start ends when the login does; a login that never ends fails the test.
            var start = Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new string[0]);
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(30))));
            await start;

            Assert.Equal("The password is not correct.", wrongPasswordMessage);
            Assert.Equal(new[] { "Connection Manager", "Unlock local storage" }, _host.Presenter.Shown.Select(TitleOf).OrderBy(t => t).ToArray());
        }

        [Fact]
        public async Task TheAboutDialogShowsItsTextsAndTheVersion()
        {
            var main = (MainViewModel)Mvx.IoCProvider.IoCConstruct(typeof(MainViewModel));

            main.AboutScreenCommand.Execute(null);

            var about = Assert.IsType<AboutDialogViewModel>(Assert.Single(_host.Presenter.Shown));
            Assert.Equal("About", about.Title);
            Assert.StartsWith("Connection Manager", about.TextSource.GetText("AboutDialog"));
            // AboutDialogTextSourceToStringConverter puts the program's version in place of "!!Value".
            Assert.Equal("Version !!Value", about.TextSource.GetText("GeneralQuickTip"));
        }

        private static string TitleOf(IMvxViewModel viewModel) =>
            ((IMvxLanguageBinder)viewModel.GetType().GetProperty("TextSource").GetValue(viewModel)).GetText("Title");

        public void Dispose() => _host.Dispose();
    }
}
