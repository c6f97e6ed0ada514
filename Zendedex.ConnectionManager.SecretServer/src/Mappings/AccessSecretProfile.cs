/*
 * Defines an AutoMapper mapping that turns an AccessSecret into SecretAccessCreateArgs, copying
 * six fields by name, with Comment going to RequestComment.
 */
using AutoMapper;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal class AccessSecretProfile:Profile
    {
        public AccessSecretProfile()
        {
            // Because of the final Ignore, any destination member not listed keeps its default
            // value, and AutoMapper configuration validation does not report it as unmapped.
            CreateMap<AccessSecret, SecretAccessCreateArgs>()
                .ForMember(args => args.SecretId, opt => opt.MapFrom(secret => secret.SecretId))
                .ForMember(args => args.RequestComment, opt => opt.MapFrom(secret => secret.Comment))
                .ForMember(args => args.StartDate, opt => opt.MapFrom(secret => secret.StartDate))
                .ForMember(args => args.ExpirationDate, opt => opt.MapFrom(secret => secret.ExpirationDate))
                .ForMember(args => args.TicketNumber, opt => opt.MapFrom(secret => secret.TicketNumber))
                .ForMember(args => args.TicketSystemId, opt => opt.MapFrom(secret => secret.TicketSystemId))
                .ForAllOtherMembers(opt => opt.Ignore());
        }
    }
}
