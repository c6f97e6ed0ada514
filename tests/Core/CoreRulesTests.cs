using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.MvvmCross;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.ResourceLoader;
using MvvmCross.ViewModels;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Config;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Validation.Rules;

namespace Zendedex.ConnectionManager.Tests.Core
{
    /// <summary>
    /// The core's rules that run without the WPF layer, through a container built as the program's
    /// setup builds it: CoreModule, LocalizationModule and ValidationModule, the core's English texts
    /// read through the resource loader, the text provider registered after the container as
    /// AppSetup does. (The favorites and local-content jobs need an IMapper; the program's takes 002's
    /// import profiles, whose type initializers read hidden strings, so they are tested in
    /// ConfigurationManagerTests with a mapper built from the 007 and core profiles only.)
    /// </summary>
    [Collection("LocalStorage")]
    public class CoreRulesTests : IDisposable
    {
        private readonly IContainer _container;
        private readonly TestUserSettingsProvider _userSettings = new TestUserSettingsProvider();

        public CoreRulesTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance<IMvxResourceLoader>(new MvxEmbeddedResourceLoader(typeof(CoreModule).Assembly));
            builder.RegisterType<MvxMessengerHub>().As<IMvxMessenger>().SingleInstance();
            builder.RegisterModule(new CoreModule());
            builder.RegisterModule(new LocalizationModule());
            builder.RegisterModule(new ValidationModule());
            builder.RegisterInstance<IUserSettingsProvider>(_userSettings);
            _container = builder.Build();
            new AutofacMvxIocProvider(_container);
            Mvx.IoCProvider.RegisterSingleton(new TextProviderBuilder().TextProvider);
        }

        public void Dispose()
        {
            _container.Dispose();
            Mvx.IoCProvider = null;
        }

        [Fact]
        public void CommandLine_EverySwitchIsRead()
        {
            var arguments = new CommandLineArguments(new[]
            {
                "--locked", "--lspath", "D:\\data", "--ssurl", "https://vault.example/SecretServer", "--ssauth", "Web",
                "--ssname", "Vault", "--disablelocalvault", "--logo", "logo.png", "--logocollapsed", "small.png"
            });

            Assert.True(arguments.IsAppInLockedMode);
            Assert.Equal("D:\\data", arguments.ChangeLocalStoragePath);
            Assert.Equal("https://vault.example/SecretServer", arguments.SecretServerUrl);
            Assert.Equal(SecretServerAuthType.Web, arguments.SecretServerAuthType);
            Assert.Equal("Vault", arguments.SecretServerName);
            Assert.True(arguments.DisableLocalVault);
            Assert.Equal("logo.png", arguments.Logo);
            Assert.Equal("small.png", arguments.LogoCollapsed);

            var none = new CommandLineArguments(new string[0]);
            Assert.False(none.IsAppInLockedMode);
            Assert.Null(none.SecretServerAuthType);
        }

        [Fact]
        public void Validation_RdpFolderAndLocalStoragePassword_ReportTheirEnglishTexts()
        {
            var validation = _container.Resolve<IValidation>();

            var rdp = new RdpSecret { SecretRepositoryId = "Local", Name = "Server", ComputerName = "10.0.0.5", Port = "3389" };
            Assert.True(validation.Validate(rdp).IsValid);
            rdp.ComputerName = "bad host!";
            rdp.Port = "port";
            var rdpErrors = validation.Validate(rdp).Errors.Select(e => e.PropertyName).ToList();
            Assert.Contains(nameof(RdpSecret.ComputerName), rdpErrors);
            Assert.Contains(nameof(RdpSecret.Port), rdpErrors);

            var folder = validation.Validate(new SecretFolder { SecretRepositoryId = "Local", Name = "" });
            Assert.Contains("A name is required.", folder.Errors.Select(e => e.ErrorMessage));

            var weak = validation.Validate(new LocalStoragePassword { Password = "abcdefgh", ConfirmPassword = "abcdefgh" });
            Assert.Equal(new[] { "The password must contain a number.", "The password must contain a special character." },
                weak.Errors.Select(e => e.ErrorMessage).OrderBy(m => m).ToArray());
            var mismatch = validation.Validate(new LocalStoragePassword { Password = "abc1!xyz", ConfirmPassword = "abc1!xyZ" });
            Assert.Equal("The passwords do not match.", Assert.Single(mismatch.Errors).ErrorMessage);
        }

        [Fact]
        public void Validation_HostAndSecretServer_ReportTheirEnglishTexts()
        {
            var validation = _container.Resolve<IValidation>();

            Assert.True(validation.Validate(new Host { ComputerName = "host01", Port = "3389" }).IsValid);
            Assert.Equal(new[] { "The host name is not valid.", "The port is not valid." },
                validation.Validate(new Host { ComputerName = "bad host!", Port = "port" }).Errors.Select(e => e.ErrorMessage).ToArray());

            // Cookie sign-in needs no user name or password; the URL must be absolute.
            var server = new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer", AuthType = SecretServerAuthType.Cookie };
            Assert.True(validation.Validate(server).IsValid);
            server.Url = "vault.example/SecretServer";
            Assert.Equal("The secret server URL is not valid.", Assert.Single(validation.Validate(server).Errors).ErrorMessage);
            server.Url = "https://vault.example/SecretServer";
            server.AuthType = SecretServerAuthType.Web;
            server.Password = new string('x', 129);
            Assert.Equal(new[] { nameof(SecretServerRepository.Password), nameof(SecretServerRepository.UserName) },
                validation.Validate(server).Errors.Select(e => e.PropertyName).Distinct().OrderBy(p => p).ToArray());
            Assert.Contains("The password is too long.", validation.Validate(server).Errors.Select(e => e.ErrorMessage));
            // A passcode for the quick button: 4 to 8 digits.
            server = new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer", UserName = "admin", Password = "pw",
                AuthType = SecretServerAuthType.UsernamePassword, TwoFactorAuthType = SecretServerTwoFactorAuthType.PassCode, PinCode = "123456" };
            Assert.True(validation.Validate(server).IsValid);
            server.PinCode = "12";
            Assert.Equal(nameof(SecretServerRepository.PinCode), Assert.Single(validation.Validate(server).Errors).PropertyName);
            // A server whose passcode was cleared after connecting.
            server.PinCode = null;
            Assert.Equal(nameof(SecretServerRepository.PinCode), Assert.Single(validation.Validate(server).Errors).PropertyName);
        }

        [Fact]
        public void PassphraseFitsPrivateKeyFile_OpensTheKeyOnlyWithItsPassphrase()
        {
            var keyFile = Path.Combine(Path.GetTempPath(), "core009-" + Guid.NewGuid().ToString("N") + ".pem");
            File.WriteAllText(keyFile, EncryptedRsaKey);
            try
            {
                var validator = _container.Resolve<IPassphraseFitsPrivateKeyFile>();
                Assert.True(validator.Validate(keyFile, "key pass 1"));
                Assert.False(validator.Validate(keyFile, "wrong"));
                // No key file: only an empty passphrase fits.
                Assert.True(validator.Validate(" ", ""));
                Assert.False(validator.Validate(null, "key pass 1"));
            }
            finally
            {
                File.Delete(keyFile);
            }
        }

        [Fact]
        public void Localization_ReadsTheCoreTextsByGroup()
        {
            var localization = _container.Resolve<ILocalization>();
            Assert.Equal("The host name is not valid.", localization.GetValidationText("VALIDATION_HOST_NOTVALID"));
            Assert.Equal("The host name is not valid.", localization.GetText("Validations", "VALIDATION_HOST_NOTVALID"));
        }

        [Fact]
        public async Task CopyPaste_HoldsASnapshotUntilReset()
        {
            var manager = _container.Resolve<ICopyPasteManager>();
            var messages = 0;
            var token = _container.Resolve<IMvxMessenger>().Subscribe<Zendedex.ConnectionManager.Core.Messages.CopyPasteCommandChangedMessage>(_ => messages++);

            var items = new List<SecretRepositoryEntity> { new SecretFolder { Id = "1" } };
            await manager.Cut(items);
            items.Add(new SecretFolder { Id = "2" });
            var current = await manager.GetCurrentCommand();
            Assert.Equal(ItemCommandType.Cut, current.Item1);
            Assert.Equal("1", Assert.Single(current.Item2).Id);

            await manager.Reset();
            Assert.False(manager.HasData);
            Assert.Null((await manager.GetCurrentCommand()).Item2);
            await Assert.ThrowsAsync<ArgumentException>(() => manager.Copy(new List<SecretRepositoryEntity>()));
            Assert.Equal(2, messages);
            token.Dispose();
        }

        [Fact]
        public void SessionName_FollowsTheTabNamingSetting()
        {
            var provider = _container.Resolve<ISessionNameProvider>();
            var secret = new RdpSecret { Name = "Admin", ComputerName = "host01" };
            Assert.Equal("Admin (host01)", provider.CreateSessionName(secret));
            _userSettings.UserSettings.TabNamingSettings.DisplayServerNameBeforeSecretName = true;
            Assert.Equal("host01 (Admin)", provider.CreateSessionName(new SshSecret { Name = "Admin", ComputerName = "host01" }));
        }

        [Fact]
        public void BulkValue_StartsFromTheSharedValueAndSavesToEveryItem()
        {
            var viewModel = new ValueContainerViewModel();
            var first = new RdpSecret { ComputerName = "a", AutoExpand = true };
            var second = new RdpSecret { ComputerName = "b", AutoExpand = true };
            var secrets = new List<RdpSecret> { first, second };

            var computerName = new BulkValue<RdpSecret, string>(viewModel, null, secrets, "ComputerName", false, true, true);
            var autoExpand = new BulkValue<RdpSecret, bool?>(viewModel, null, secrets, "IsAutoExpand", false, false, true);
            Assert.Null(computerName.Value);
            Assert.Equal("ComputerName", computerName.PlaceHolder);
            Assert.True(autoExpand.Value);
            Assert.Null(autoExpand.PlaceHolder);
            Assert.Equal(2, viewModel.Container.Count);

            autoExpand.Value = false;
            autoExpand.Save(false);
            computerName.Save(false);
            Assert.False(first.AutoExpand || second.AutoExpand);
            Assert.Equal(new[] { "a", "b" }, secrets.Select(s => s.ComputerName));

            // Credentials of another kind count as differing; the label names the property.
            var credentials = new List<Credentials> { new EmbededCredentials(), null };
            var type = new BulkValue<Credentials, CredentialsType?>(viewModel, new EmbededCredentials(), credentials, "Credential Type", true, false, true, false, CredentialsType.None);
            Assert.Equal(CredentialsType.None, type.Value);
        }

        private sealed class ValueContainerViewModel : MvxViewModel, IValueContainer
        {
            public List<IValue> Container { get; } = new List<IValue>();
        }

        private sealed class TestUserSettingsProvider : IUserSettingsProvider
        {
            public UserSettings UserSettings { get; } = new UserSettings { TabNamingSettings = new TabNamingSettings() };
            public UserSettings DefaultUserSettings => UserSettings;
            public Task SaveUserSettings(UserSettings settings) => Task.CompletedTask;
        }

        private const string EncryptedRsaKey = "-----BEGIN RSA PRIVATE KEY-----\nProc-Type: 4,ENCRYPTED\nDEK-Info: AES-128-CBC,4395882C33DDFFC083A789CDC317C766\n\nCZ8xtyIbWzasxhz0sjXJY7Pg/pKtaIC8SEJk0Tzc41M3w0o+FI2LwO/CViIoJNub\ng09xK5052XKbqYfVyjwWl7GXpeDIeSpnbX2/xkfUfYoK7hqEdG1UXQu7pCqcTijW\nW5uh3XtCvGG5AU1htn0vWHm3J9agJPPf3BBJVEIzup/YKZodPhK+h5MUAnveW2Z7\nJqhvQ6tnXy5QJpcL4iyerExqxuHVLvl2A42STEc5RzDavsMd2IpDtCoxsqd2Onvx\nXHkz2uwLwlmJQMfaRJ2zKlvhce0UsTJ0qD1eYXEFu6wogWxidGIG741VbbSgSh4o\n0CKUNUHBbEprhj7xATWCWwzG1EgGL8ihR2TBF1vJnvJBm/93OZG3HqQ7oEpeMNiv\n9LXpcJEXYRNenPHIJV/NbfcK4BRD/UwvXSvuOBCtQwg9U7+gCcukzhv5iTMmXf1H\nTeqTQ8/au49CUJdJQfRYYv/KkuBBPGa6nfi7I1pXpM9Q2TcwbZcA43cP+lp7o8cI\nja/pwfGSVuq1mG8IUPCNjC2P1dJtmOcOgsw89eMypURywDgsvaUqqZ15mjnb+k8Q\nj776txtDMmtnXEY0MQsywtHAck0Vtr5qQK/VJsQv9W1+yCRIMDOHQNfkb9opKpfS\nhB1eavhBFZ+n+2Rdunf/kyfG2qDP7F6HuzNgFu49C/2WkE1OEDX4MhGrFnuJLqpp\ny+PYt9CFCk6hB+g1O+90aUl9GpxrK1gDLDrCkD07BUv3Fwq7VW7SIWDXaJ21jbxy\nZ2g5ZlFoWsjiapHncx7xgWUeNOxFgxZqNWTbVAmo3FE=\n-----END RSA PRIVATE KEY-----\n";
    }
}
