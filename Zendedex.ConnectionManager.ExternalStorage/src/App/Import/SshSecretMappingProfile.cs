/*
 * Maps an ExternalSecret to an SshSecret with AutoMapper. Credentials maps from the whole source,
 * then the AfterMap step copies the other values through SecretProfile.CopyMatchingProperties
 * using the user's SSH settings and clears UserName and Password. The static constructor looks up
 * the SshSecret properties once for that copy.
 */
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace App.Import
{
    internal sealed class SshSecretMappingProfile : Profile
    {
        /// <summary>
        /// MappedNames, ExportNames and IgnoredList are read together by index, so all three must
        /// keep the same length and order.
        /// </summary>
        static string[] MappedNames = { StringTable.GetString(53), StringTable.GetString(62), StringTable.GetString(87), StringTable.GetString(96), StringTable.GetString(126), StringTable.GetString(3446), StringTable.GetString(3471), StringTable.GetString(3480), StringTable.GetString(3497), StringTable.GetString(3526) };
        static string[] ExportNames = { StringTable.GetString(53), StringTable.GetString(619), StringTable.GetString(87), StringTable.GetString(638), StringTable.GetString(126), StringTable.GetString(3547), StringTable.GetString(3471), StringTable.GetString(3574), StringTable.GetString(3593), StringTable.GetString(3526) };
        static bool[] IgnoredList = { false, false, true, false, false, true, true, true, false, false};
        static readonly System.Reflection.PropertyInfo[] readOnlyProperties;

        static SshSecretMappingProfile()
        {
            var sshType = typeof(SshSecret);
            readOnlyProperties = new System.Reflection.PropertyInfo[MappedNames.Length];

            for (int i = 0; i < MappedNames.Length; i++)
            {
                // GetProperty yields null for a name that SshSecret has no public property for,
                // leaving that slot null.
                readOnlyProperties[i] = sshType.GetProperty(MappedNames[i]);
            }
        }

        public SshSecretMappingProfile()
        {
            // ForAllOtherMembers ignores every unlisted member, so apart from Credentials the
            // destination is filled only by the AfterMap copy.
            CreateMap<ExternalSecret, SshSecret>()
                .ForMember(dest => dest.Credentials, opt => opt.MapFrom(src => src))
                    .AfterMap((src, dest) => SerializeCredentials(src, dest))
                .ForAllOtherMembers(opt => opt.Ignore());
        }

        void SerializeCredentials(ExternalSecret externalSecret, SshSecret sshSecret)
        {
            // Needs the MvvmCross IoC provider set up with an IUserSettingsProvider before any
            // mapping runs.
            var sshSettings = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>().UserSettings.SshSettings;

            SecretProfile.CopyMatchingProperties(externalSecret, sshSecret, sshSettings, readOnlyProperties, ExportNames, IgnoredList);

            // Cleared after the copy, so the secret holds no user name or password itself.
            sshSecret.UserName = null;
            sshSecret.Password = null;
        }
    }
}
