/*
 * Remembers which entities were copied or cut, so that a later paste can fetch them together with
 * the pending operation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ICopyPasteManager
    {
        /// <summary>
        /// The operation in the tuple is nullable, which lets an implementation report that no
        /// operation is pending.
        /// </summary>
        Task<Tuple<ItemCommandType?, List<SecretRepositoryEntity>>> GetCurrentCommand();
        Task Copy(IEnumerable<SecretRepositoryEntity> entities);
        Task Cut(IEnumerable<SecretRepositoryEntity> entities);
        bool HasData { get; }
        Task Reset();
    }
}
