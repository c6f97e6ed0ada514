/*
 * Converts REST secret items into SecretProperty objects, copying name, slug, value and the notes
 * and list flags, and deriving the password flag.
 */
using AutoMapper;
using System;
using System.Linq;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal class RestSecretItemProfile : Profile
    {
        public RestSecretItemProfile()
        {
            // IsPassword is true when the item's own flag is true or its field name contains
            // either of two StringTable strings; every unlisted destination member is ignored, so
            // this map leaves it unset.
            CreateMap<RestSecretItem, SecretProperty>()
                .ForMember(y => y.Name, x => x.MapFrom(y => y.FieldName))
                .ForMember(y => y.FieldSlugName, x => x.MapFrom(y => y.Slug))
                .ForMember(y => y.Value, x => x.MapFrom(y => y.ItemValue))
                .ForMember(y => y.IsMultyline, x => x.MapFrom(y => y.IsNotes))
                .ForMember(y => y.IsList, x => x.MapFrom(y => y.IsList))
                .ForMember(y => y.IsPassword, x => x.MapFrom(y => y.IsPassword == true || y.FieldName.Contains(StringTable.ReadPackedString(2644)) || y.FieldName.Contains(StringTable.ReadPackedString(24149))))
                .ForAllOtherMembers(x => x.Ignore());
        }
    }
}
