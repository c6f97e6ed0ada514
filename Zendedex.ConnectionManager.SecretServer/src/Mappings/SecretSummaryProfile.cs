using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    /// <summary>
    /// From a secret summary of the secret lists to a secret of the repository; the sync service reads
    /// these member maps to turn a sort column into the server's column.
    /// </summary>
    internal class SecretSummaryProfile : Profile
    {
        public SecretSummaryProfile()
        {
            CreateMap<SecretSummary, SecretServerSecret>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.Id.ToString()))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.Name))
                .ForMember(d => d.ParentFolderId, o => o.MapFrom(s => s.FolderId == null || s.FolderId == -1 ? null : s.FolderId.ToString()))
                .ForMember(d => d.TempleteName, o => o.MapFrom(s => s.SecretTemplateName))
                .ForMember(d => d.TemplateType, o => o.MapFrom(s => s.SecretTemplateId.ToString()))
                .ForAllOtherMembers(o => o.Ignore());
        }
    }
}
