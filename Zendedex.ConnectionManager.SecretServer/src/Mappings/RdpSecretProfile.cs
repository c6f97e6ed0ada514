/*
 * Converts the launcher arguments from the secret server SOAP service into an RdpSecret connection
 * model through AutoMapper. Credential, host, redirection and SSH proxy fields are copied from the
 * source, and GetDesktopSize chooses the desktop size. Audio, color, expand, shortcut and drive
 * settings are then taken from the user's stored RDP settings, which are read from the MvvmCross
 * IoC container on every map.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Interfaces;

namespace Mappings
{
    /// <inheritdoc />
    /// <summary>
    /// A AutoMapper mapping profile for converting <see cref="T:Zendedex.ConnectionManager.SecretServer.Models.SoapService.MstscLauncherArguments" />
    /// to <see cref="T:Zendedex.ConnectionManager.Common.Models.RdpSecret" />
    /// </summary>
    internal class RdpSecretProfile : Profile
    {
        public RdpSecretProfile()
        {
            // Admin must hold "True" or "False" in any case, or bool.Parse throws and the map
            // fails. IsRdpProxy is true only for the exact, case-sensitive text "Gateway".
            // Destination members not listed here or set in AfterMap are ignored, so they keep
            // their default values.
            CreateMap<MstscLauncherArguments, RdpSecret>()
                .ForMember(dest => dest.UserName, opt => opt.MapFrom(src => src.Username))
                .ForMember(dest => dest.Domain, opt => opt.MapFrom(src => src.Domain))
                .ForMember(dest => dest.Password, opt => opt.MapFrom(src => src.Password))
                .ForMember(dest => dest.ComputerName, opt => opt.MapFrom(src => src.GetHost()))
                .ForMember(dest => dest.Port, opt => opt.MapFrom(src => src.GetPort()))
                .ForMember(dest => dest.IsLocalSmartCardsEnabled, opt => opt.MapFrom(src => src.SmartCard))
                .ForMember(dest => dest.IsLocalClipboardEnabled, opt => opt.MapFrom(src => src.Clipboard))
                .ForMember(dest => dest.IsLocalPrinterEnabled, opt => opt.MapFrom(src => src.Print))
                .ForMember(dest => dest.DesktopSize, opt => opt.MapFrom(src => GetDesktopSize(src)))
                .ForMember(dest => dest.CustomHeight,opt=>opt.MapFrom(src=>src.DesktopHeight))
                .ForMember(dest => dest.CustomWidth, opt => opt.MapFrom(src => src.DesktopWidth))
                .ForMember(dest => dest.UseSshProxy, opt => opt.MapFrom(src => src.UseSshProxy))
                .ForMember(dest => dest.SshProxyHost, opt => opt.MapFrom(src => src.SshProxyHost))
                .ForMember(dest => dest.SshProxyPort, opt => opt.MapFrom(src => src.SshProxyPort))
                .ForMember(dest => dest.SshProxyUserName, opt => opt.MapFrom(src => src.SshProxyUserName))
                .ForMember(dest => dest.SshProxyPassword, opt => opt.MapFrom(src => src.SshProxyPassword))
                .ForMember(dest => dest.RunAsAdmin,opt=>opt.MapFrom(src=>bool.Parse(src.Admin)))
                .ForMember(dest => dest.SshPublicKeyFingerPrint, opt => opt.MapFrom(src => src.FingerprintSHA1String))
                .ForMember(dest => dest.IsRdpProxy, opt => opt.MapFrom(src=>!string.IsNullOrEmpty(src.CredentialProxyType) && src.CredentialProxyType == "Gateway"))
                .AfterMap((src, dest) =>
                {
                    // This runs after the listed members are copied, and the IUserSettingsProvider
                    // singleton must already be registered with Mvx when it does.
                    var userSettingsProvider = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>();
                    var userSettings = userSettingsProvider.UserSettings;
                    dest.Audio = userSettings.RdpSettings.Audio;
                    dest.ColorDepth = userSettings.RdpSettings.ColorDepth;
                    dest.AutoExpand = userSettings.RdpSettings.AutoExpand;
                    dest.ShortcutsMode = userSettings.RdpSettings.ShortcutsMode;
                    // Drives are shared only when both the secret and the user setting allow them;
                    // for example, Drive true with the setting false gives false.
                    dest.IsLocalDrivesEnabled =src.Drive&& userSettings.RdpSettings.IsLocalDrivesEnabled;
                    dest.SharedLocalDrives = userSettings.RdpSettings.SharedLocalDrives;
                })
                .ForAllOtherMembers(opt=>opt.Ignore());
        }

        /// <summary>
        /// ScreenMode set with both sizes positive, such as 1280 by 1024, gives Custom. With
        /// ScreenMode off, the result is FullScreen whatever the sizes.
        /// </summary>
        private DesktopSize GetDesktopSize(MstscLauncherArguments src)
        {
            if (src.ScreenMode && src.DesktopWidth > 0 && src.DesktopHeight > 0)
            {
                return DesktopSize.Custom;
            }

            // With ScreenMode on and a size of zero or below, the result comes from
            // TryParseDesktopWidth when it succeeds and is FullScreen otherwise.
            return src.ScreenMode && DesktopSizeExtensions.TryParseDesktopWidth(src.DesktopWidth, src.DesktopHeight, out var desktopSize)
                ? desktopSize
                : DesktopSize.FullScreen;
        }
    }
}
