/*
 * AutoMapper profile with three groups of maps. Same-type maps let the local storage copy its
 * models, so callers never receive stored instances. Two maps convert between Content and
 * UnencryptedContent in both directions. The last group converts storage models to export records
 * and back. On the export side, Include on the base maps sends a derived credential or secret to
 * its own derived map. On the import side, ExportSecret to Secret picks the concrete class from
 * the record's Type.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    /// <summary>
    /// The copies the local storage hands out and keeps (every getter returns a copy), the
    /// unencrypted file's content, and the export file's records.
    /// </summary>
    internal sealed class LocalStorageProfile : Profile
    {
        public LocalStorageProfile()
        {
            // Copies of the stored models
            CreateMap<SecretFolder, SecretFolder>();
            CreateMap<RdpSecret, RdpSecret>();
            CreateMap<SshSecret, SshSecret>();
            CreateMap<RecentSecret, RecentSecret>();
            CreateMap<LocalRepository, LocalRepository>();
            CreateMap<SecretServerRepository, SecretServerRepository>();
            CreateMap<UserSettings, UserSettings>();
            CreateMap<EmbededCredentials, EmbededCredentials>();
            CreateMap<InheritedCredentials, InheritedCredentials>();
            CreateMap<SecretServerCredentials, SecretServerCredentials>();
            // Builds a plain UserSettings by mapping the container's UserSettings member through
            // the same-type map, so the result is a copy and not the member itself.
            CreateMap<SettingsContent, UserSettings>()
                .ConvertUsing((source, destination, context) => context.Mapper.Map<UserSettings>(source.UserSettings));

            // The data file written without a master password
            CreateMap<Content, UnencryptedContent>();
            CreateMap<UnencryptedContent, Content>();

            // Export file records
            CreateMap<Credentials, ExportCredentials>()
                .ForMember(e => e.Type, o => o.MapFrom(c => c.CredentialsType))
                .Include<EmbededCredentials, ExportCredentials>()
                .Include<InheritedCredentials, ExportCredentials>()
                .Include<SecretServerCredentials, ExportCredentials>();
            CreateMap<EmbededCredentials, ExportCredentials>();
            CreateMap<InheritedCredentials, ExportCredentials>();
            CreateMap<SecretServerCredentials, ExportCredentials>();
            // There is no ExportCredentials to Credentials map here, so anything that maps back
            // must name the concrete credentials type it wants.
            CreateMap<ExportCredentials, EmbededCredentials>();
            CreateMap<ExportCredentials, InheritedCredentials>();
            CreateMap<ExportCredentials, SecretServerCredentials>();

            // Folders map both ways with matching member names only.
            CreateMap<SecretFolder, ExportFolder>();
            CreateMap<ExportFolder, SecretFolder>();

            CreateMap<Secret, ExportSecret>()
                .Include<RdpSecret, ExportSecret>()
                .Include<SshSecret, ExportSecret>();
            CreateMap<RdpSecret, ExportSecret>();
            CreateMap<SshSecret, ExportSecret>();
            CreateMap<ExportSecret, RdpSecret>();
            CreateMap<ExportSecret, SshSecret>();
            // Dispatches on Type: Rdp becomes an RdpSecret, Ssh becomes an SshSecret, and any
            // other value throws NotSupportedException. The cast on the middle branch gives both
            // branches the common type Secret.
            CreateMap<ExportSecret, Secret>()
                .ConvertUsing((source, destination, context) =>
                    source.Type == SecretType.Rdp ? context.Mapper.Map<RdpSecret>(source)
                    : source.Type == SecretType.Ssh ? (Secret)context.Mapper.Map<SshSecret>(source)
                    : throw new System.NotSupportedException());
        }
    }
}
