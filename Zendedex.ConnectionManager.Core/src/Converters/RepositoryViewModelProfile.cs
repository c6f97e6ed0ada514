/*
 * An AutoMapper profile that turns a SecretRepository into a RepositoryViewModel. It copies the
 * id, name and the autoload and lock flags one by one, and hands the whole source object to the
 * view model's Repository property.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Converters
{
    public class RepositoryViewModelProfile : Profile
    {
        /// <summary>
        /// The view model is built through the service locator, so AutoMapper resolves it and its
        /// dependencies from the container instead of calling a constructor. Every destination
        /// member not named in a ForMember line is ignored, so a property added to
        /// RepositoryViewModel stays unmapped until it gets its own line.
        /// </summary>
        public RepositoryViewModelProfile()
        {
            //Source & destination
            CreateMap<SecretRepository, RepositoryViewModel>()
                .ConstructUsingServiceLocator()
                .ForMember(destination => destination.Id, member => member.MapFrom(source => source.Id))
                .ForMember(destination => destination.Name, member => member.MapFrom(source => source.Name))
                .ForMember(destination => destination.IsAutoload, member => member.MapFrom(source => source.IsAutoload))
                .ForMember(destination => destination.IsLocked, member => member.MapFrom(source => source.IsLocked))
                .ForMember(destination => destination.IsUnlocking, member => member.MapFrom(source => source.IsUnlocking))
                .ForMember(destination => destination.Repository, member => member.MapFrom(source => source))
                .ForAllOtherMembers(member => member.Ignore());
        }
    }
}
