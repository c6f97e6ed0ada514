using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
	/// <summary>
	/// Unmapped SecretFolder members are ignored.
	/// </summary>
	class FolderSummaryProfile : Profile
	{
		public FolderSummaryProfile()
		{
			// Parent id -1 marks a top-level folder and maps to null. Paths drop leading
			// backslashes and turn '/' into '.', e.g. "\A\B/C" becomes "A\B.C"; the '\' between the
			// folders stays, the separator the repository path (ApplyRepositoryPath) cuts at.
			CreateMap<FolderSummary, SecretFolder>()
				.ForMember(d => d.Id, opts => opts.MapFrom(src => src.Id.ToString()))
				.ForMember(d => d.Name, opts => opts.MapFrom(src => src.FolderName))
				.ForMember(d => d.ParentFolderId, opts => opts.MapFrom(src => src.ParentFolderId == -1 ? null : src.ParentFolderId.ToString()))
				.ForMember(d => d.FolderPath, opts => opts.MapFrom(src => src.FolderPath.TrimStart(new[] { '\\' }).Replace('/', '.')))
				.ForAllOtherMembers(opts => opts.Ignore());
		}
	}
}
