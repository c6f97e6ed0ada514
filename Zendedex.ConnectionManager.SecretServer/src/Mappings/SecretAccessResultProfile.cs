/*
 * Defines AutoMapper rules that turn two secret-access response models into one
 * AccessSecretResult, copying id, completion, date and status text and deriving boolean flags by
 * comparing Status with AccessRequestState values.
 */
using AutoMapper;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    class SecretAccessResultProfile : Profile
    {
        public SecretAccessResultProfile()
        {
            // IsPending is true only when Status equals Pending; IsCanceled is not set here and,
            // like every other unlisted destination member, is ignored and left untouched.
            CreateMap<SecretAccessModel, AccessSecretResult>()
                .ForMember(c=>c.Id,o=>o.MapFrom(s=>s.SecretAccessRequestId))
                .ForMember(c => c.IsCompleted, o => o.MapFrom(s => s.Completed))
                .ForMember(c=>c.RequestDate,o=>o.MapFrom(s=>s.RequestDate))
                .ForMember(c=>c.IsPending,o=>o.MapFrom(s=>s.Status==AccessRequestState.Pending))
                .ForMember(c=>c.ErrorMessage,o=>o.MapFrom(s=>s.StatusDescription))
                .ForAllOtherMembers(source=>source.Ignore());


            // Maps the same fields as the first map, plus IsCanceled, which is true only for a
            // Canceled status; ErrorMessage copies StatusDescription whatever the Status is.
            CreateMap<SecretAccessActionResultModel, AccessSecretResult>()
                .ForMember(c => c.Id, o => o.MapFrom(s => s.SecretAccessRequestId))
                .ForMember(c => c.IsCompleted, o => o.MapFrom(s => s.Completed))
                .ForMember(c => c.RequestDate, o => o.MapFrom(s => s.RequestDate))
                .ForMember(c => c.IsPending, o => o.MapFrom(s => s.Status == AccessRequestState.Pending))
                .ForMember(c => c.IsCanceled, o => o.MapFrom(s => s.Status == AccessRequestState.Canceled))
                .ForMember(c => c.ErrorMessage, o => o.MapFrom(s => s.StatusDescription))
                .ForAllOtherMembers(source => source.Ignore());


        }


    }
}
