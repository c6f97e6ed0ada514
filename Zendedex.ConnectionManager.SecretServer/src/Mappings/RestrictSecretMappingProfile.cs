/*
 * Registers an AutoMapper map that copies four fields from RestrictSecret into
 * SecretRestrictedArgs and leaves other destination members unmapped.
 */
using AutoMapper;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal class RestrictSecretMappingProfile:Profile
    {
        public RestrictSecretMappingProfile()
        {
            // Because all other members are ignored, a member added to SecretRestrictedArgs keeps
            // its default until mapped here, and configuration validation won't flag it.
            CreateMap<RestrictSecret, SecretRestrictedArgs>().ForMember(destinationMember: a => a.Comment, memberOptions: a => a.MapFrom(mapExpression: x => x.Comment)).ForMember(destinationMember: a=>a.DoubleLockPassword,memberOptions: a=>a.MapFrom(mapExpression: x=>x.DoubleLockPassword)).ForMember(destinationMember: a=>a.TicketNumber,memberOptions: a=>a.MapFrom(mapExpression: x=>x.TicketNumber)).ForMember(destinationMember: a=>a.TicketSystemId,memberOptions: a=>a.MapFrom(mapExpression: x=>x.TicketSystemId)).ForAllOtherMembers(memberOptions: a=>a.Ignore());
        }

    }
}
