/*
 * AutoMapper profiles that turn SecretServer response models into the shared connection manager
 * models. Each map copies only the members it names and ignores every other destination member, so
 * those keep their defaults and are not reported as unmapped when the configuration is validated.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using CategorizedValue = Zendedex.ConnectionManager.Common.Models.CategorizedValue;

namespace Mappings
{
    /// <summary>
    /// Mapper for SecretServer categorized list items.
    /// </summary>
    internal class CategorizedValueProfile : Profile
    {
        /// <summary>
        /// Category and Value are copied unchanged, because the source here is the list-item
        /// interface rather than a concrete type.
        /// </summary>
        public CategorizedValueProfile()
        {
            //ICategorizedListItemValue to CategorizedValue.
            CreateMap<ICategorizedListItemValue, CategorizedValue>()
                .ForMember(x => x.Category, m => m.MapFrom(s => s.Category))
                .ForMember(x => x.Value, m => m.MapFrom(s => s.Value))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }

    /// <summary>
    /// Mapper for SecretServer connection manager settings.
    /// </summary>
    internal class ConnectionManagerSettingsProfile : Profile
    {
        /// <summary>
        /// Explicit MapFrom is needed because the source uses camelCase names.
        /// allowSavingCredentials also differs in wording from AllowSavingSecretServerCredentials,
        /// so name matching would not pair them.
        /// </summary>
        public ConnectionManagerSettingsProfile()
        {
            //ConnectionManagerSettingsResponse to ConnectionManagerSettings.
            CreateMap<ConnectionManagerSettingsResponse, ConnectionManagerSettings>()
                .ForMember(x => x.AllowLocalConnections, m => m.MapFrom(s => s.allowLocalConnections))
                .ForMember(x => x.AllowSavingSecretServerCredentials, m => m.MapFrom(s => s.allowSavingCredentials))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
