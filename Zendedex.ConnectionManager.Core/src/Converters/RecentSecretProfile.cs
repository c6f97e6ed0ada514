/*
 * Maps a Secret to a RecentSecret with AutoMapper, copying four members and ignoring the rest.
 * After mapping, it adds the repository name and any Secret Server details. It gets the repository
 * provider and the local content manager from the MvvmCross container. The async lookup is waited
 * on inside AfterMap, so the mapped object is complete when Map returns.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Converters
{
    public class RecentSecretProfile : Profile
    {
        public RecentSecretProfile()
        {
            // Only Id, SecretRepositoryId, Type (as RecentSecretType) and Name are copied here;
            // ForAllOtherMembers ignores every other destination member, leaving the rest to the
            // after-map step.
            CreateMap<Secret, RecentSecret>()
                .ForMember(r => r.Id, t => t.MapFrom(r => r.Id))
                .ForMember(r => r.SecretRepositoryId, t => t.MapFrom(r => r.SecretRepositoryId))
                .ForMember(r => r.RecentSecretType, t => t.MapFrom(r => r.Type))
                .ForMember(r => r.Name, t => t.MapFrom(r => r.Name))
                .AfterMap((c, rc) => Task.Run(() => UpdateRecentSecretServerData(c, rc)).GetAwaiter().GetResult())
                .ForAllOtherMembers(r => r.Ignore());
        }

        private async Task UpdateRecentSecretServerData(Secret secret, RecentSecret rc)
        {
            var repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
            // Set for every secret; stays null when the provider returns no repository for the id.
            rc.SecretRepositoryName = repositoryProvider.GetRepository(secret.SecretRepositoryId)?.Name;

            switch (secret)
            {
                // A Secret Server secret reuses its own repository name as the Secret Server
                // repository name.
                case SecretServerSecret sc:
                    {
                        rc.SecretServerTempleteName = sc.TempleteName;
                        rc.SecretServerRepositoryName = rc.SecretRepositoryName;
                        break;
                    }
                // Other secrets are enriched further only when they have credentials; otherwise
                // just the repository name is set.
                case Secret _ when secret.Credentials != null:
                    {
                        switch (secret.Credentials.CredentialsType)
                        {
                            // For inherited credentials, the folder the credentials come from is
                            // looked up. Only a folder with Secret Server folder credentials marks
                            // the secret as hybrid and supplies the template and repository names.
                            case CredentialsType.Inherit:
                                {
                                    var localRepositoryContentManager =
                                        Mvx.IoCProvider.GetSingleton<ILocalRepositoryContentManager>();
                                    var ownerFolder = await localRepositoryContentManager.GetParentCredentialsInheritedFrom(secret);

                                    if (ownerFolder?.Credentials?.CredentialsType == CredentialsType.SecretServerFolder)
                                    {
                                        rc.IsHybridSecret = true;
                                        var credentials = ownerFolder.Credentials as SecretServerCredentials;
                                        rc.SecretServerTempleteName = credentials.SecretTemplateName;
                                        rc.SecretServerRepositoryName = repositoryProvider.GetRepository(credentials.SecretRepositoryId)?.Name;
                                    }

                                    break;
                                }

                            // Credentials of Secret Server folder type on the secret itself give
                            // the same hybrid result from its own credentials; any other
                            // credentials type adds nothing.
                            case CredentialsType.SecretServerFolder:
                                rc.IsHybridSecret = true;
                                var cred = secret.Credentials as SecretServerCredentials;
                                rc.SecretServerTempleteName = cred.SecretTemplateName;
                                rc.SecretServerRepositoryName = repositoryProvider.GetRepository(cred.SecretRepositoryId)?.Name;
                                break;
                        }

                        break;
                    }
            }
        }
    }
}
