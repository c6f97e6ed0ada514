/*
 * Defines AutoMapper maps that turn a stored Secret into a grid row view model and copy a server
 * secret's data onto its server row. The Secret map builds the subtype picked by
 * SecretViewModelFactory and copies the identifying fields. An after-map step then pulls services
 * from the MvvmCross container to work out where the connection comes from (its own repository or
 * an inherited parent), its type label, and a dictionary of column values for the grid.
 * GetParentName and GetConnectionType run before MapColumnValues, because MapColumnValues copies
 * their results into that dictionary. Any exception in the after-map step is logged and not
 * rethrown.
 */
using AutoMapper;
using MvvmCross;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage.Exceptions;

namespace Zendedex.ConnectionManager.Core.Converters
{
    /// <summary>
    /// Query converter for building the local view model
    /// </summary>
    public class SecretViewModelProfile : Profile
    {
        public SecretViewModelProfile()
        {

            // Entity and Secret both receive the source object itself. ForAllOtherMembers leaves
            // every unlisted member, such as ConnectionSource, ConnectionType and ColumnValues,
            // unset here, so only SecretServerTemplateMapper fills them.
            CreateMap<Secret, SecretViewModel>()
                .ConstructUsing(secret => SecretViewModelFactory(secret))
                .ForMember(x => x.Id, opt => opt.MapFrom(y => y.Id))
                .ForMember(x => x.RepositoryId, opt => opt.MapFrom(y => y.SecretRepositoryId))
                .ForMember(x => x.Type, opt => opt.MapFrom(y => y.Type))
                .ForMember(x => x.Name, opt => opt.MapFrom(y => y.Name))
                .ForMember(x => x.Entity, opt => opt.MapFrom(y => y))
                .ForMember(x => x.Secret, opt => opt.MapFrom(y => y))
                .ForMember(x => x.IsFavorite, opt => opt.MapFrom(y => y.IsFavorite))
                .ForMember(x => x.FolderPath, opt => opt.MapFrom(y => y.FolderPath))
                .ForMember(x => x.FullPath, opt => opt.MapFrom(y => y.FullPath))
                .AfterMap(async (src, dest) => await SecretServerTemplateMapper(src, dest))
                .ForAllOtherMembers(x => x.Ignore());

            // A server secret's data read from the server (access state, fields, launchers) onto its row.
            CreateMap<SecretServer.Models.SecretData, SecretServerSecretViewModel>()
                .ForMember(x => x.AccessSecretError, opt => opt.MapFrom(y => y.AccessSecretError))
                .ForMember(x => x.Properties, opt => opt.MapFrom(y => y.Properties))
                .ForMember(x => x.Launchers, opt => opt.MapFrom(y => y.Launchers))
                .ForAllOtherMembers(x => x.Ignore());
        }

        private async Task SecretServerTemplateMapper(Secret secret,
            SecretViewModel secretViewModel)
        {
            // The log is resolved outside the try so that the catch block at the end can use it.
            var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
            var log = logProvider.GetLogFor<SecretViewModelProfile>();
            try
            {
                var secretRepoProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
                // The name of the secret's own repository becomes the connection source whenever
                // the row is not inherited.
                var repoName = secretRepoProvider.GetRepository(secret.SecretRepositoryId).Name;
                string templateName = null;
                string parentRepo = null;
                bool isInherited = false;

                // A server secret carries its template name itself. Its own repository is recorded
                // as the parent, but isInherited stays false, so the connection source is just the
                // repository name.
                if (secret is SecretServerSecret svrSecret)
                {
                    templateName = svrSecret.TempleteName;
                    parentRepo = repoName;
                }
                else if (secret.Credentials != null)
                {
                    switch (secret.Credentials.CredentialsType)
                    {
                        // For local credentials, the content manager looks up the parent whose
                        // credentials this secret inherits, and the view model stores them and
                        // their path. The row counts as inherited only when those parent
                        // credentials are DelinedInherited. In that case the template and parent
                        // repository come from them.
                        case CredentialsType.Local:
                            var repoContentManager = Mvx.IoCProvider.GetSingleton<ILocalRepositoryContentManager>();
                            var inheritedCreds = await repoContentManager.GetParentCredentialsInheritedFrom(secret);
                            if (inheritedCreds != null)
                            {
                                secretViewModel.InheritedCredentials = inheritedCreds.Credentials;
                                secretViewModel.InheritedFullPath = inheritedCreds.FullPath;
                            }

                            if (inheritedCreds?.Credentials?.CredentialsType == CredentialsType.DelinedInherited)
                            {
                                isInherited = true;
                                var serverCreds = inheritedCreds.Credentials as SecretServerCredentials;
                                templateName = serverCreds.SecretTemplateName;

                                try
                                {
                                    // An empty repository id gives Strings.Unknown directly. An id
                                    // whose repository can't be found throws
                                    // EntityNotFoundException, which is caught below and also
                                    // gives Unknown.
                                    parentRepo = string.IsNullOrEmpty(serverCreds.SecretRepositoryId)
                                        ? Strings.Unknown
                                        : secretRepoProvider.GetRepository(serverCreds.SecretRepositoryId).Name;
                                }
                                catch (EntityNotFoundException)
                                {
                                    parentRepo = Strings.Unknown;
                                }
                            }

                            break;

                        // Here the secret's own credentials are DelinedInherited, so the template
                        // and parent repository are read from them rather than from a parent.
                        case CredentialsType.DelinedInherited:
                            isInherited = true;
                            var scc = secret.Credentials as SecretServerCredentials;
                            templateName = scc.SecretTemplateName;

                            try

                            {
                                // When the id is null, parentRepo stays null, and the connection
                                // source ends with ": " followed by nothing.
                                if (scc.SecretRepositoryId != null)
                                {
                                    parentRepo = string.IsNullOrEmpty(scc.SecretRepositoryId)
                                        ? Strings.Unknown
                                        : secretRepoProvider.GetRepository(scc.SecretRepositoryId).Name;

                                }
                            }
                            catch (EntityNotFoundException)
                            {
                                parentRepo = Strings.Unknown;
                            }
                            break;

                        // Any other credential type leaves templateName null and isInherited
                        // false.
                        default:
                            //leaving blank intentially
                            break;
                    }
                }

                // Both values must be set before MapColumnValues, which copies them into the
                // column dictionary.
                secretViewModel.ConnectionSource = GetParentName(isInherited, repoName, parentRepo);
                secretViewModel.ConnectionType = GetConnectionType(secret, isInherited, templateName);

                MapColumnValues(secret, secretViewModel);
            }
            catch (Exception ex)
            {
                log.Error("failed to complete mapping for {secret}", ex);
            }
        }

        private void MapColumnValues(Secret secret, SecretViewModel secretViewModel)
        {
            // The secret is flattened into property-name/value dictionaries, which the grid
            // columns are looked up in.
            var entityMap = Mvx.IoCProvider.GetSingleton<IMapper>()
                .Map<Dictionary<string, object>>(secret);

            var secretMap = Mvx.IoCProvider.GetSingleton<IMapper>()
                .Map<Dictionary<string, object>>(secret);

            var columnMap = new Dictionary<string, object>();

            //map it into a better format for the view model
            var mapper = Mvx.IoCProvider.GetSingleton<ISecretsGridMetadataProvider>();
            // For each grid column, the value is looked up by InternalName, first in entityMap and
            // then in secretMap. It falls back to null and is stored under the column's
            // UnequalName.
            foreach (var column in mapper.AllColumns)
            {
                if (!entityMap.TryGetValue(column.InternalName, out object value))
                {
                    if (!secretMap.TryGetValue(column.InternalName, out value))
                    {
                        value = null;
                    }
                }

                columnMap[column.UnequalName] = value;
            }

            //add in some extra properties that may not exist elsewhere
            columnMap[nameof(SecretViewModel.ConnectionSource)] = secretViewModel.ConnectionSource;
            // These two keys are written after the column loop, so they overwrite any column
            // stored under the same name.
            columnMap[nameof(SecretViewModel.ConnectionType)] = secretViewModel.ConnectionType;

            secretViewModel.ColumnValues = columnMap;
        }

        /// <summary>
        /// Reads a public property by name through reflection. The catch returns null for any
        /// failure, including when no such property exists.
        /// </summary>
        private object GetPropertyValueByName(object viewModel, string propertyName)
        {
            try
            {
                Type type = viewModel.GetType();
                PropertyInfo property = type.GetProperty(propertyName);

                object propertyValue = property.GetValue(viewModel);

                return propertyValue;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Inherited rows show the localized "Inherited" text, then ": " and the parent name, for
        /// example "Inherited: P" for parent P. Other rows show repoName unchanged.
        /// </summary>
        private string GetParentName(bool isInherited, string repoName, string parentName)
        {
            var localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

            string connectionSource = string.Empty;

            if (isInherited)
            {
                connectionSource = localization.GetText(nameof(Strings), nameof(Strings.Inherited)) + ": " + parentName;
            }
            else
            {
                connectionSource = repoName;
            }

            return connectionSource;
        }

        /// <summary>
        /// Builds the type label from the secret type, plus the template when the row is inherited.
        /// For example, an inherited Login secret with template T gives the localized Login text
        /// followed by ": T".
        /// </summary>
        private string GetConnectionType(Secret secret, bool isInherited, string templateName)
        {
            var localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

            string connectionType = string.Empty;

            string baseType = string.Empty;
            // Server secrets use the template name as their base label. Any type not listed keeps
            // an empty base label.
            switch (secret.Type)
            {
                case SecretType.Login:
                    baseType = localization.GetText(nameof(Strings), nameof(Strings.Login));
                    break;

                case SecretType.External:
                    baseType = localization.GetText(nameof(Strings), nameof(Strings.External));
                    break;

                case SecretType.SecretServer:
                    baseType = templateName;
                    break;
            }

            // Inherited rows append the template even when it is null, which concatenates as empty
            // text.
            if (isInherited)
            {
                connectionType = baseType + ": " + templateName;
            }
            else
            {
                connectionType = baseType;
            }

            return connectionType;
        }

        /// <summary>
        /// SecretServer secrets get the SecretServerSecretViewModel subtype, which is the
        /// destination type of the second map. All other types get the plain view model.
        /// </summary>
        private SecretViewModel SecretViewModelFactory(Secret secret)
        {
            return secret.Type switch
            {
                SecretType.SecretServer => new SecretServerSecretViewModel(),
                _ => new SecretViewModel(),
            };
        }
    }
}
