using System;

namespace Zendedex.ConnectionManager.LocalStorage.Exceptions
{
    /// <summary>
    /// No folder, secret or repository with the asked id is in the local storage.
    /// </summary>
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException() : base("The entity was not found in the local storage")
        {
        }
    }
}
