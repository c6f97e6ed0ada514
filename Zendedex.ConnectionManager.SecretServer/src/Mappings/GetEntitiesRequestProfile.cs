/*
 * Defines an AutoMapper profile that copies one GetEntitiesRequest into another, carrying over
 * only the paging, sorting, filtering, folder and connection-type fields.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;

namespace Mappings
{
	internal class GetEntitiesRequestProfile : Profile
	{
		public GetEntitiesRequestProfile()
		{
			// ForAllOtherMembers ignores every member not listed here, so a property added to the
			// request is not copied until a ForMember line is added for it.
			CreateMap<GetEntitiesRequest, GetEntitiesRequest>()
			.ForMember(q => q.FilterText, mo => mo.MapFrom(q => q.FilterText))
			.ForMember(q => q.Folder, mo => mo.MapFrom(q => q.Folder))
			.ForMember(q => q.IncludeSubfolders, mo => mo.MapFrom(q => q.IncludeSubfolders))
			.ForMember(q => q.Offset, mo => mo.MapFrom(q => q.Offset))
			.ForMember(q => q.PageSize, mo => mo.MapFrom(q => q.PageSize))
			.ForMember(q => q.ReturnSecretsOnly, mo => mo.MapFrom(q => q.ReturnSecretsOnly))
			.ForMember(q => q.ScrollToEntity, mo => mo.MapFrom(q => q.ScrollToEntity))
			.ForMember(q => q.SortColumn, mo => mo.MapFrom(q => q.SortColumn))
			.ForMember(q => q.SortDirection, mo => mo.MapFrom(q => q.SortDirection))
			.ForMember(q => q.ConnectionType, mo => mo.MapFrom(q => q.ConnectionType))
			.ForAllOtherMembers(q => q.Ignore());
		}
	}
}
