/*
 * Checks a folder asynchronously, by default against cached sibling folders; passing false skips
 * the cached siblings.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    public interface IFolderIsUnequalValidator
    {
        Task<bool> Validate(SecretFolder folder,
            bool useCachedSiblings = true);
    }
}
