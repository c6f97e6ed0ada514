/*
 * Maps a secret-server ticket system model onto TicketSystem with AutoMapper, copying five
 * members, renaming TicketSystemId to Id and converting the nullable ticket-number setting to an
 * enum.
 */
using AutoMapper;
using System.Linq.Expressions;
using Zendedex.ConnectionManager.SecretServer.Converters;
using Zendedex.ConnectionManager.SecretServer.Models;
using ST=Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings {
    internal class TicketSystemMappingProfile : Profile {
        public TicketSystemMappingProfile() {
            // A null ForceRequireTicketNumber becomes 0 before the enum cast. Destination members
            // not listed here are ignored by ForAllOtherMembers and so keep their default values.
            CreateMap<ST.TicketSystemModel, TicketSystem>()
                .ForMember(destination => destination.Id, u => u.MapFrom(o => o.TicketSystemId))
                .ForMember(destination => destination.Name, u => u.MapFrom(o => o.Name))
                .ForMember(destination => destination.IsDefault, u => u.MapFrom(o => o.IsDefault))
                .ForMember(destination => destination.ForceRequireTicketNumber, u => u.MapFrom(o => (ST.ForceRequireTicketSystemOptions)(o.ForceRequireTicketNumber ?? 0)))
                .ForMember(destination => destination.DisplayMessage, u => u.MapFrom(o => o.DisplayMessage))
                .ForAllOtherMembers(source => source.Ignore());
        }
    }
}
