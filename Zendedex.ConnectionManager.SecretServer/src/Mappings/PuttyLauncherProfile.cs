/*
 * AutoMapper profile that turns PuttyLauncherArguments into an SshSecret by copying credentials,
 * host and port, decoding the private key and setting the proxy flag. Terminal display settings
 * then come from the user settings singleton, and every other destination member is ignored.
 */
using AutoMapper;
using MvvmCross;
using System;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;

namespace Mappings
{
    internal class PuttyLauncherProfile: Profile
    {
        public PuttyLauncherProfile()
        {
            CreateMap<PuttyLauncherArguments, SshSecret>()
                .ForMember(s => s.UserName, s => s.MapFrom(a => a.Username))
                .ForMember(s => s.Password, s => s.MapFrom(a => a.Password))
                .ForMember(s => s.ComputerName, s => s.MapFrom(a => a.GetHost()))
                .ForMember(s => s.Port, s => s.MapFrom(a => a.GetPort()))
                .ForMember(s => s.FontSize, (opt) => opt.MapFrom(m => 8))
                .ForMember(s => s.PrivateKeyBuffer, (opt) => opt.MapFrom(m => Convert.FromBase64String(m.SSHPrivateKey)))
                .ForMember(s => s.Passphrase, (opt) => opt.MapFrom(m => m.SSHPrivateKeyPassPhrase))
                .ForMember(s => s.IsSshProxy, (opt) => opt.MapFrom(m => (!string.IsNullOrEmpty(m.CredentialProxyType)) && m.CredentialProxyType == "SshProxy"))
                .AfterMap((s, d) => {
                    // Resolved from the MvvmCross container on every map, so IUserSettingsProvider
                    // must be registered before any mapping runs.
                    var userSettings = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>().UserSettings;
                    d.CharacterSet = userSettings.SshSettings.CharacterSet;
                    d.Font = userSettings.SshSettings.Font;
                    d.FontSize = userSettings.SshSettings.FontSize;
                    d.TerminalColors = userSettings.SshSettings.TerminalColors;
                })
                .ForAllOtherMembers(s => s.Ignore());
        }
    }
}
