/*
 * Registers AutoMapper maps that turn two shapes of launcher data, a lowercase-named record and a
 * V2 details object with nullable fields, into the shared SecretLauncher model. Both maps copy id,
 * name and prompt-field data, derive the secret type through Utills.ToSecretType from the
 * application and launcher id, and ignore every other destination member.
 */
using System;
using System.Linq;
using AutoMapper;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Converters;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    /// <summary>
    /// These maps apply only once this profile is added to an AutoMapper configuration.
    /// </summary>
    internal class LauncherMappingProfile : Profile
    {
        /// <summary>
        /// In the v1 map a null promptedField gives IsPromptField false and a null PromptFieldName;
        /// multivalue needs restrictedHost plus either whiteList or approvedList, so true, false,
        /// true yields true.
        /// </summary>
        public LauncherMappingProfile()
        {
            //v1
            CreateMap<LauncherRecord, SecretLauncher>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.launcherId))
                .ForMember(d => d.Type, o => o.MapFrom(s => Utills.ToSecretType(s.application, s.launcherId)))
                .ForMember(d => d.IsPromptField, o => o.MapFrom(s => s.promptedField != null && s.promptedField.promptableField))
                .ForMember(d => d.PromptFieldName, o => o.MapFrom(s => s.promptedField != null ? s.promptedField.name : null))
                .ForMember(d => d.PromptFieldSupportedValues, o => o.MapFrom(s => s.restrictedHosts))
                .ForMember(d => d.IsMultivaluePromptField, o => o.MapFrom(s => s.restrictedHost && (s.whiteList || s.approvedList)))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.launcherName))
                .ForAllOtherMembers(c => c.Ignore());

            // V2 flags are nullable, so "== true" counts null as false, and only ApprovedList
            // enables multivalue. LauncherId must have a value, as .Value is read for the type.
            // Supported values keep just each host's Value, while the full entries go to
            // PromptFieldCategorizedValues.
            CreateMap<LauncherDetailsV2, SecretLauncher>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.LauncherId))
                .ForMember(d => d.Type, o => o.MapFrom(s => Utills.ToSecretType(s.Application, s.LauncherId.Value)))
                .ForMember(d => d.IsPromptField, o => o.MapFrom(s => s.PromptedField != null && s.PromptedField.PromptableField == true))
                .ForMember(d => d.PromptFieldName, o => o.MapFrom(s => s.PromptedField != null ? s.PromptedField.Name : null))
                .ForMember(d => d.PromptFieldSupportedValues, o => o.MapFrom(s => s.RestrictedHosts.Select(x => x.Value)))
                .ForMember(d => d.PromptFieldCategorizedValues, o => o.MapFrom(s => s.RestrictedHosts))
                .ForMember(d => d.IsMultivaluePromptField, o => o.MapFrom(s => s.RestrictedHost == true && (s.ApprovedList == true)))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.LauncherName))
                .ForAllOtherMembers(c => c.Ignore());
        }
    }
}
