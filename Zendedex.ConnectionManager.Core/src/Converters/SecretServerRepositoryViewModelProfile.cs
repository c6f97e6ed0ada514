/*
 * Registers one AutoMapper map that turns a stored SecretRepository into a
 * SecretServerRepositoryViewModel row. Id, Name and IsLocked come from the base type, while Url,
 * UserName and Repository are taken from the subtype.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Converters
{
    public class SecretServerRepositoryViewModelProfile : Profile
    {
        /// <summary>
        /// The rows of the server list (ConfigurationSecretServersDialogViewModel), mapped from the
        /// stored repositories; the server's own members are read from the SecretServerRepository.
        /// </summary>
        public SecretServerRepositoryViewModelProfile()
        {
            // Repository holds the source object itself when it is a SecretServerRepository and
            // null otherwise. ForAllOtherMembers leaves every destination member not named here at
            // its default, so a new view-model property stays empty until it gets its own
            // ForMember line.
            CreateMap<SecretRepository, SecretServerRepositoryViewModel>()
                .ForMember(destination => destination.Repository, member => member.MapFrom(source => source as SecretServerRepository))
                .ForMember(destination => destination.Id, member => member.MapFrom(source => source.Id))
                .ForMember(destination => destination.Name, member => member.MapFrom(source => source.Name))
                .ForMember(destination => destination.Url, member => member.MapFrom(source => (source as SecretServerRepository).Url))
                .ForMember(destination => destination.UserName, member => member.MapFrom(source => (source as SecretServerRepository).UserName))
                .ForMember(destination => destination.IsLocked, member => member.MapFrom(source => source.IsLocked))
                .ForAllOtherMembers(member => member.Ignore());
        }
    }
}
