/*
 * Builds an AutoMapper map from an RDCMan Server node to a ConnectionEntry. It copies the name,
 * credentials, port, screen size, colour depth and local-resource redirection flags from the
 * server's own nested sections. When the server lacks a section, a follow-up step fills those
 * fields from the file-level defaults of the RDCMan object passed in the mapping context. When no
 * port is set, it uses 3389. Every destination member not named here is ignored.
 */
using AutoMapper;
using Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan;
using Server = Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan.Server;

namespace App.Import
{
    internal sealed class ServerMappingProfile : Profile
    {
        public ServerMappingProfile()
        {
            // Each ForMember reads one value from a nested section of the server. Width and Height
            // are cut from the single Size string: "1024 x 768" splits at 'x' into "1024 " and "
            // 768", and the trims leave "1024" and "768".
            CreateMap<Server, ConnectionEntry>()
                .ForMember(x => x.Name, x => x.MapFrom(src => src.Properties.Name))
                .ForMember(x => x.DisplayName, x => x.MapFrom(src => src.Properties.DisplayName))
                .ForMember(x => x.UserName, x => x.MapFrom(src => src.LogonCredentials.UserName))
                .ForMember(x => x.Password, x => x.MapFrom(src => src.LogonCredentials.Password))
                .ForMember(x => x.Port, x => x.MapFrom(src => src.ConnectionSettings.Port))
                .ForMember(x => x.Width, x => x.MapFrom(src => src.RemoteDesktop.Size.Split('x')[0].TrimEnd(' ')))
                .ForMember(x => x.Height, x => x.MapFrom(src => src.RemoteDesktop.Size.Split('x')[1].TrimStart(' ')))
                .ForMember(x => x.ColorDepth, x => x.MapFrom(src => src.RemoteDesktop.ColorDepth))
                .ForMember(x => x.SameSizeAsClientArea, x => x.MapFrom(src => src.RemoteDesktop.SameSizeAsClientArea))
                .ForMember(x => x.RedirectClipboard, x => x.MapFrom(src => src.LocalResources.RedirectClipboard))
                .ForMember(x => x.RedirectDrives, x => x.MapFrom(src => src.LocalResources.RedirectDrives))
                .ForMember(x => x.RedirectPrinters, x => x.MapFrom(src => src.LocalResources.RedirectPrinters))
                .ForMember(x => x.RedirectSmartCards, x => x.MapFrom(src => src.LocalResources.RedirectSmartCards))
                .ForMember(x => x.RedirectDrives, x => x.MapFrom(src => src.LocalResources.RedirectDrives))
                .ForMember(x => x.AudioRedirection, x => x.MapFrom(src => src.LocalResources.AudioRedirection))
                .ForMember(x => x.AudioCaptureRedirection, x => x.MapFrom(src => src.LocalResources.AudioCaptureRedirection))
                .ForMember(x => x.ConnectToConsole,
                    x => x.MapFrom(src => src.ConnectionSettings.ConnectToConsole))
                .AfterMap((model, connectionEntry, context) =>
                {
                    // The caller must pass the RDCMan under the "RDCMan" key in the mapping
                    // options. It holds the file-wide defaults used below.
                    RDCMan rdc = (RDCMan)context.Items["RDCMan"];

                    // AfterMap runs after the member maps, so these assignments replace the nulls
                    // that MapFrom yields for a missing section. ConnectToConsole is refilled here
                    // too, when ConnectionSettings is missing.
                    if (model.LocalResources == null)
                    {
                        // Defaults come from rdc.File. If File or its LocalResources is absent,
                        // the null-conditional chain sets every redirection field to null instead
                        // of throwing.
                        LocalResources localResources = rdc.File?.LocalResources;

                        connectionEntry.RedirectClipboard = localResources?.RedirectClipboard;
                        connectionEntry.RedirectDrives = localResources?.RedirectDrives;
                        connectionEntry.RedirectPrinters = localResources?.RedirectPrinters;
                        connectionEntry.RedirectSmartCards = localResources?.RedirectSmartCards;
                        connectionEntry.AudioRedirection = localResources?.AudioRedirection;
                        connectionEntry.AudioCaptureRedirection = localResources?.AudioCaptureRedirection;
                    }

                    if (model.ConnectionSettings == null)
                    {
                        // Only the console flag is refilled from the file here. Port is handled
                        // separately below, because it also needs a fallback when the server's own
                        // value is blank.
                        connectionEntry.ConnectToConsole = rdc.File?.ConnectionSettings?.ConnectToConsole;
                    }

                    if(model.RemoteDesktop == null)
                    {
                        RemoteDesktop desktop = rdc.File?.RemoteDesktop;

                        // Uses the same "W x H" parsing as the member maps, applied to the
                        // file-wide RemoteDesktop size.
                        connectionEntry.Width = desktop?.Size.Split('x')[0].TrimEnd(' ');
                        connectionEntry.Height = desktop?.Size.Split('x')[1].TrimStart(' ');
                        connectionEntry.SameSizeAsClientArea = desktop?.SameSizeAsClientArea;
                        connectionEntry.ColorDepth = desktop?.ColorDepth;
                    }
                    
                    // This check runs whether or not ConnectionSettings exists, so an empty or
                    // whitespace port from the server is also replaced. It uses the file's port if
                    // there is one, otherwise 3389, the standard RDP port.
                    if (string.IsNullOrWhiteSpace(connectionEntry.Port))
                    {
                        connectionEntry.Port = rdc.File?.ConnectionSettings?.Port ?? "3389";
                    }
                })
                .ForAllOtherMembers(x => x.Ignore());
        }
    }
}
