/*
 * Maps a SecretFolder to a FolderViewModel by copying its direct members, pointing Entity and Self
 * at the source folder and leaving Parent unset. An after-map step then asks the content manager
 * for the folder whose credentials this one inherits, stores those credentials and that path, and
 * rebuilds the grid's column values. All services come from the MvvmCross IoC container, so they
 * must be registered before any mapping runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Converters 
{
    public class FolderViewModelProfile : Profile
    {
        public FolderViewModelProfile()
        {
            this.CreateMap<SecretFolder, FolderViewModel>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.Id))
            .ForMember(d => d.LocalFolderId, o => o.MapFrom(s => s.SecretRepositoryId))
            .ForMember(d => d.Name, o => o.MapFrom(s => s.Name))
            .ForMember(d => d.Entity, o => o.MapFrom(s => s))
            .ForMember(d => d.IsFavorite, o => o.MapFrom(s => s.IsFavorite))
            .ForMember(d => d.FolderPath, o => o.MapFrom(s => s.FolderPath))
            .ForMember(d => d.FullPath, o => o.MapFrom(s => s.FullPath))
            .ForMember(d => d.Self, o => o.MapFrom(s => s))
            .ForMember(d => d.Parent, o => o.Ignore())
            .AfterMap(async (src, dest) => await DoAfterMap(src, dest));
        }

        private async Task DoAfterMap(SecretFolder sourceFolder, FolderViewModel destinationViewModel)
        {
            var localRepositoryContentManager = Mvx.IoCProvider.GetSingleton<ILocalRepositoryContentManager>();
            // A null result means no folder supplies inherited credentials.
            var parentFolder = await  localRepositoryContentManager.GetParentCredentialsInheritedFrom(sourceFolder);

            Credentials inheritedCredentials;
            if (parentFolder != null)
            {
                inheritedCredentials = parentFolder.Credentials;
                // InheritedFullPath is only written here, so with no such folder it keeps whatever
                // value it already had.
                destinationViewModel.InheritedFullPath = parentFolder.FullPath;
            }
            else
            {
                inheritedCredentials = null;
            }
            destinationViewModel.InheritedCredentials = inheritedCredentials;

            CreateColumnValues(sourceFolder, destinationViewModel);
        }

        private void CreateColumnValues(SecretFolder background, FolderViewModel foreground)
        {
            IMapper mapper = Mvx.IoCProvider.GetSingleton<IMapper>();

            // Flattens the folder into a name-to-value dictionary through the registered mapper.
            var raw = mapper.Map<Dictionary<string, object>>(background);
    
            var transposed = new Dictionary<string, object>();
            var columnDefinitionProvider = Mvx.IoCProvider.GetSingleton<ISecretsGridMetadataProvider>();
            
            // Each column gets an entry, and a missing InternalName yields null. If two columns
            // share an UnequalName, the later one's value overwrites the earlier.
            foreach (var columnDefinition in columnDefinitionProvider.AllColumns)
            {
                if (!raw.TryGetValue(columnDefinition.InternalName, out object value))
                {
                    value = null; 
                }
                transposed[columnDefinition.UnequalName] = value;
            }

            foreground.ColumnValues = transposed;
        }

        private object GetPropertyValue(object o, string propertyName)
        {
            try
            {
                // If the property does not exist, GetProperty returns null and the call throws.
                // That exception, or one thrown by the getter, is caught and turned into null.
                return o.GetType().GetProperty(propertyName).GetValue(o);
            }
            catch
            {
                return null;
            }
        }
    }
}
