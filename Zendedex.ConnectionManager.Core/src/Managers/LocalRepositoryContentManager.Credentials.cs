/*
 * Works out which credentials a secret uses: its own, unless they say UseParent, in which case the
 * adapter is asked for each parent folder in turn until one that does not inherit is found.
 */
using A;
using System;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Common.Interfaces;
using System.IO;
using MvvmCross.Logging;
using MvvmCross.Base;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager
    {
        /// <summary>
        /// Gives the nearest ancestor folder whose credentials are null or not UseParent; null when
        /// the entity has no parent or every ancestor up to the root inherits.
        /// </summary>
        private async Task<SecretFolder> GetSecretFolderEntityCredentialsAsync(ISecretRepositoryAdapter adapter, SecretRepositoryEntity entity)
        {
            SecretFolder parentFolder = null;
            string parentFolderId = entity.ParentFolderId;
            while (parentFolderId != null)
            {
                parentFolder = await adapter.GetFolder(parentFolderId);

                //Found folder that does not inherit its credentials
                if (parentFolder.Credentials == null || parentFolder.Credentials.CredentialsType != CredentialsType.UseParent)
                {
                    return parentFolder;
                }

                //Set the parent of the parent
                parentFolderId = parentFolder.ParentFolderId;
                // Example: a secret sits in B, B inherits from A, and A has no parent and inherits
                // too; A's parent id is null, so null is returned.
                if (parentFolderId == null)
                {
                    return null;
                }
            }
            return parentFolder;
        }

        private async Task<Credentials> GetSecretEntityCredentialsAsync(ISecretRepositoryAdapter adapter, Secret entity)
        {
            var credentials = entity.Credentials;
            if (credentials == null)
                return null;

            SecretFolder parentFolder = null;

            switch (credentials.CredentialsType)
            {
                //Load the nearest parent credentials
                case CredentialsType.UseParent:
                    parentFolder = await GetSecretFolderEntityCredentialsAsync(adapter, entity);
                    // Null when no folder was found or the found folder has no credentials.
                    credentials = parentFolder?.Credentials;
                    break;

                case CredentialsType.ProvidedAtLogon:
                case CredentialsType.Provided:
                    break;
            }

            // Credentials of any other type are returned unchanged as well.
            return credentials;
        }
    }
}
