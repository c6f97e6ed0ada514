/*
 * Builds an AutoMapper profile that turns a RecentSecret into a RecentSecretViewModel. Name,
 * connection time and type are copied straight across, while two display strings are built by
 * helper methods at map time. Those helpers resolve an ILocalization singleton from the MvvmCross
 * IoC container, so one must be registered before any mapping runs. All unlisted members are
 * ignored.
 */
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Converters
{
    /// <summary>
    /// Recent Secret view model profiles
    /// </summary>
    public class RecentSecretViewModelProfile : Profile
    {
        /// <summary>
        /// Create Maps for <see cref="RecentSecret"/>
        /// </summary>
        public RecentSecretViewModelProfile()
        {
            // Secret receives the whole source RecentSecret object, not one of its fields.
            CreateMap<RecentSecret,RecentSecretViewModel>()
                .ForMember(v => v.Secret, m => m.MapFrom(r => r))
                .ForMember(v => v.Name, m => m.MapFrom(r => r.Name))
                .ForMember(v => v.ConnectedOn, m => m.MapFrom(r => r.ConnectedOn))
                .ForMember(v => v.Type, m => m.MapFrom(r => r.RecentSecretType))
                .ForMember(v => v.ConnectionSource, m => m.MapFrom(r => GetConnectionSource(r)))
                .ForMember(v => v.ConnectionType, m => m.MapFrom(r => GetConnectionType(r)))
                .ForAllOtherMembers(m => m.Ignore());
        }

        private string GetConnectionSource(RecentSecret secret)
        {
            var repoName = Mvx.IoCProvider.GetSingleton<ILocalization>();
            var sourceName = string.Empty;
            // Hybrid secrets show the localized Hybrid text, then " : ", then the Secret Server
            // repository name; other secrets show SecretRepositoryName unchanged.
            if (secret.IsHybridSecret)
            {
                sourceName = repoName.GetText("ConnectedFrom", "Hybrid") + " : " + secret.SecretServerRepositoryName;
            }
            else
                sourceName = secret.SecretRepositoryName;

            return sourceName;
        }

        private string GetConnectionType(RecentSecret secret)
        {
            var repoName = Mvx.IoCProvider.GetSingleton<ILocalization>();
            var sourceName = string.Empty;
            var connectionType = string.Empty;

            // Any type other than these three leaves connectionType as an empty string.
            switch (secret.RecentSecretType)
            {
                case SecretType.Rdp:
                    connectionType = repoName.GetText("ConnectedFrom", "Rdp");
                    break;
                case SecretType.Ssh:
                    connectionType = repoName.GetText("ConnectedFrom", "Ssh");
                    break;
                case SecretType.SecretServer:
                    connectionType = secret.SecretServerTempleteName;
                    break;
            }

            // Hybrid secrets append " : " and the template name; for example, a hybrid Rdp secret
            // yields the localized Rdp text, then " : ", then SecretServerTempleteName.
            if (secret.IsHybridSecret)
            {
                sourceName = connectionType + " : " + secret.SecretServerTempleteName;
            }
            else
                sourceName = connectionType;

            return sourceName;
        }
    }
}
