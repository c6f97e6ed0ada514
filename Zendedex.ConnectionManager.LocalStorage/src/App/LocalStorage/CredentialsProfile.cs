/*
 * Registers AutoMapper conversions that build a Credentials from either another Credentials or an
 * ExportCredentials. Each conversion switches on the credentials type and hands the object to the
 * shared IMapper's map for the matching concrete subclass, so the result keeps its concrete type
 * instead of being a plain base-class copy.
 */
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.LocalStorage.Models;
using Credentials = Zendedex.ConnectionManager.Common.Models.Security.Credentials;

namespace App.LocalStorage
{
    internal sealed class CredentialsProfile : Profile
    {
        public CredentialsProfile()
        {
            // ConvertUsing replaces member-wise mapping, so the result is exactly what
            // MapCredentials returns.
            CreateMap<Credentials, Credentials>()
                .ConvertUsing(info => MapCredentials(info));

            CreateMap<ExportCredentials, Credentials>()
                .ConvertUsing(info => MapCredentials(info));
        }

        public static Credentials MapCredentials(Credentials info)
        {
            if (info == null)
            {
                return null;
            }

            Credentials credentials;
            // Resolved on each call rather than in the constructor, so the IMapper singleton only
            // has to be registered by the time a conversion runs.
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
            switch (info.CredentialsType)
            {
                case CredentialsType.Embeded:
                    // The as cast yields null when the object is not really that subclass, so the
                    // CredentialsType value and the runtime type must agree.
                    credentials = mapper.Map<EmbededCredentials, EmbededCredentials>(info as EmbededCredentials);
                    break;
                case CredentialsType.Inherited:
                    credentials = mapper.Map<InheritedCredentials, InheritedCredentials>(info as InheritedCredentials);
                    break;
                case CredentialsType.SecretServer:
                    credentials = mapper.Map<SecretServerCredentials, SecretServerCredentials>(info as SecretServerCredentials);
                    break;
                default:
                    // Any other CredentialsType value, including System, throws here.
                    throw new System.NotSupportedException();
            }

            return credentials;
        }

        private Credentials MapCredentials(ExportCredentials info)
        {
            if (info == null)
            {
                return null;
            }

            Credentials credentials;
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
            switch (info?.Type)
            {
                case CredentialsType.Embeded:
                    credentials = mapper.Map<EmbededCredentials>(info);
                    break;
                case CredentialsType.Inherited:
                    credentials = mapper.Map<InheritedCredentials>(info);
                    break;
                case CredentialsType.SecretServer:
                    credentials = mapper.Map<SecretServerCredentials>(info);
                    break;
                // System export entries produce no Credentials object, and the caller receives
                // null.
                case CredentialsType.System:
                    credentials = null;
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            return credentials;
        }
    }
}
