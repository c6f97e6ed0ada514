/*
 * AutoMapper profile that builds a LaunchedSecretDataModel from either a LaunchedSecretRecord or a
 * ProtocolHandlerSecret. Both maps copy the guid, session guid and API version, and derive the
 * launcher type through Utills.ToSecretType. Both also build the SOAP URL by unescaping the source
 * URL, lowercasing it and putting the API version in place of the placeholder.
 */
using AutoMapper;
using System;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Converters;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal class LaunchedSecretRecordConverter : Profile
    {
        public LaunchedSecretRecordConverter()
        {
            CreateMap<LaunchedSecretRecord, LaunchedSecretDataModel>()
              .ForMember(dest => dest.SoapServiceGuid, opt => opt.MapFrom(src => src.guid))
              .ForMember(dest => dest.SecretServerSessionGuid, opt => opt.MapFrom(src => src.sessionGuid))
              .ForMember(dest => dest.LauncherType, opt => opt.MapFrom(src => Utills.ToSecretType(src.launcherType, src.launcherTypeId)))
              .ForMember(dest => dest.SecretServerApiVersion, opt => opt.MapFrom(src => src.apiVersion))
              .ForMember(
                dest => dest.SoapServiceUrl,
                opt =>
                    opt.MapFrom(src =>
                                    Uri
                                        .UnescapeDataString(src.encodedUrl)
                                        .ToLowerInvariant()
                                        .Replace("${api}", $"{src.apiVersion}")
                                        .Replace("$(api)", $"{src.apiVersion}")))
              .ForAllOtherMembers(m => m.Ignore());

            // The id is always 0, the unknown code, so only the launcher type name picks the
            // result. For example, "Rdp" gives Rdp, and null gives UnsupportedType.
            CreateMap<ProtocolHandlerSecret, LaunchedSecretDataModel>()
                .ForMember(dest => dest.SoapServiceUrl,
                opt =>
                    opt.MapFrom(src =>
                                    Uri
                                        .UnescapeDataString(src.Url)
                                        .ToLowerInvariant()
                                        .Replace("${api}", $"{src.ApiVersion}")
                                        .Replace("$(api)", $"{src.ApiVersion}")))
                .ForMember(dest => dest.SoapServiceGuid, opt => opt.MapFrom(src => src.Guid))
                .ForMember(dest => dest.SecretServerSessionGuid, opt => opt.MapFrom(src => src.SessionGuid))
                .ForMember(dest => dest.SecretServerApiVersion, opt => opt.MapFrom(src => src.ApiVersion))
                .ForMember(dest => dest.LauncherType, opt => opt.MapFrom(src => Utills.ToSecretType(src.LauncherType, 0)))
                .ForAllOtherMembers(m => m.Ignore());
            
        }
    }
}
