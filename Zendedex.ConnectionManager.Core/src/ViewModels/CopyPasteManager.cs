/*
 * Holds the entities most recently copied or cut. KeepCopied is true after Copy and false after
 * Cut. Each call replaces the previous selection and completes synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public class CopyPasteManager
    {
        public List<SecretRepositoryEntity> CopiedItems { get; private set; } = new List<SecretRepositoryEntity>();
        public bool KeepCopied { get; set; }

        public Task Copy(List<SecretRepositoryEntity> selectedItems)
        {
            // Stores a reference to the caller's list, so any later change to that list shows up
            // in CopiedItems.
            CopiedItems = selectedItems;
            KeepCopied = true;
            return Task.CompletedTask;
        }

        public Task Cut(List<SecretRepositoryEntity> selectedItems)
        {
            CopiedItems = selectedItems;
            KeepCopied = false;
            return Task.CompletedTask;
        }
    }
}
