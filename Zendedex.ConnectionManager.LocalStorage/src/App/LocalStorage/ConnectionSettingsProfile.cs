/*
 * AutoMapper profile that copies a ConnectionManagerSettings onto another, carrying over only the
 * two permission flags.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;

namespace App.LocalStorage
{
    internal class ConnectionSettingsProfile : Profile
    {
        public ConnectionSettingsProfile()
        {
            // Every other member is ignored, so this map never writes them on the destination.
            CreateMap<ConnectionManagerSettings, ConnectionManagerSettings>()
                .ForMember(info => info.AllowLocalConnections, ex => ex.MapFrom(x => x.AllowLocalConnections))
                .ForMember(info => info.AllowSavingSecretServerCredentials, ex => ex.MapFrom(x => x.AllowSavingSecretServerCredentials))
                .ForAllOtherMembers(info => info.Ignore());
        }
    }
}
