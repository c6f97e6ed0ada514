/*
 * Converts CustomLauncherArguments into the ExternalApplicationSecret used by the SOAP model, with
 * AutoMapper. Each destination member is mapped explicitly, and every other member is ignored. The
 * SSH proxy counts as on only when both the proxy flag and the tunnel flag are set. That one
 * condition picks both the Mac and the Windows argument strings. The Windows process arguments are
 * then built and escaped in an after-map step.
 */
using System.Linq;
using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;

namespace Mappings
{
    internal class CustomLauncherArgumentsProfile : Profile
    {
        public CustomLauncherArgumentsProfile()
        {
            // Win-prefixed source fields feed the unprefixed destination fields, while Processname
            // and FileToRun feed the Mac-prefixed ones.
            CreateMap<CustomLauncherArguments, ExternalApplicationSecret>()
                .ForMember(dest => dest.UserName, opts => opts.MapFrom(src => src.Username))
                .ForMember(dest => dest.Password, opts => opts.MapFrom(src => src.Password))
                .ForMember(dest => dest.Domain, opts => opts.MapFrom(src => src.Domain))
                .ForMember(dest => dest.ProcessName, opts => opts.MapFrom(src => src.WinProcessName))
                .ForMember(dest => dest.MacProcessName, opts => opts.MapFrom(src => src.Processname))
                .ForMember(dest => dest.MacProcessArguments, opts => opts.MapFrom(src => src.UseSshProxy && src.UseSSHTunnel ? src.ProcessTunnelArgs : src.ProcessArgs))
                .ForMember(dest => dest.MacFileToRun, opts => opts.MapFrom(src => src.FileToRun))
                .ForMember(dest => dest.LaunchAsUser, opts => opts.MapFrom(src => src.WinLaunchAsUser))
                .ForMember(dest => dest.FileToRun, opts => opts.MapFrom(src => src.WinFileToRun))
                .ForMember(dest => dest.LoadUserProfile, opts => opts.MapFrom(src => src.WinLoadUserProfile))
                .ForMember(dest => dest.UseShellExecute, opts => opts.MapFrom(src => src.WinUseShellExecute))
                .ForMember(dest => dest.RecordMultipleWindows, opts => opts.MapFrom(src => src.RecordMultipleWindows))
                .ForMember(dest => dest.AdditionalProcessesToRecord, opts => opts.MapFrom(src => src.AdditionalProcessesToRecord))
                .ForMember(dest => dest.UseSshProxy, opts => opts.MapFrom(src => src.UseSshProxy && src.UseSSHTunnel))
                .ForMember(dest => dest.SshProxyHost, opts => opts.MapFrom(src => src.SshProxyHost))
                .ForMember(dest => dest.SshProxyPort, opts => opts.MapFrom(src => src.SshProxyPort))
                .ForMember(dest => dest.SshProxyUserName, opts => opts.MapFrom(src => src.SshProxyUserName))
                .ForMember(dest => dest.SshProxyPassword, opts => opts.MapFrom(src => src.SshProxyPassword))
                .ForMember(dest => dest.SshPublicKeyFingerPrint, opts => opts.MapFrom(src => src.FingerprintSHA1String))
                .ForMember(dest => dest.TunnelRemoteHost, opts => opts.MapFrom(src => src.TunnelRemoteHost))
                .ForMember(dest => dest.TunnelRemotePort, opts => opts.MapFrom(src => src.TunnelRemotePort))
                .AfterMap((src, dest) => {

                    // AfterMap runs after the member mappings, so dest.UseSshProxy already holds
                    // the combined proxy-and-tunnel result.
                    var argsToEscape = dest.UseSshProxy ? src.WinProcessTunnelArgs : src.WinProcessArgs;
                    // Escaping happens only when both the escape character and the list of
                    // characters to escape are non-blank.
                    if (!string.IsNullOrWhiteSpace(src.WindowsEscapeCharacter) & !string.IsNullOrWhiteSpace(src.WindowsCharactersToEscape))
                    {
                        var charactersToEscape = src.WindowsCharactersToEscape.ToArray();
                        // The replacements run in list order, so an escape character that also
                        // appears in the list escapes earlier insertions. With escape "^" and
                        // characters "&^", "a&b" becomes "a^&b" and then "a^^&b".
                        foreach (var charToEscape in charactersToEscape)
                        {
                            // When escaping is enabled, the chosen argument string must not be
                            // null.
                            argsToEscape = argsToEscape.Replace(charToEscape.ToString(), $"{src.WindowsEscapeCharacter}{charToEscape}");
                        }
                    }

                    // ProcessArguments is ignored by the member mappings, so it is set only here.
                    dest.ProcessArguments = argsToEscape;
                    
                })
                .ForAllOtherMembers(opts => opts.Ignore());
        }
    }

}
