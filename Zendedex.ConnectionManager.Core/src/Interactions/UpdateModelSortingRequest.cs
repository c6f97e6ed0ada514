using System.ComponentModel;

namespace Zendedex.ConnectionManager.Core.Interactions
{
    /// <summary>
    /// Column name and direction to apply when sorting the model list.
    /// </summary>
    public sealed class UpdateModelSortingRequest
    {
        public string SortColumn { get; set; }
        public ListSortDirection SortDirection { get; set; }

        /// <summary>Set by the explorer once the entities were loaded again in the new order.</summary>
        public bool IsEntitiesReloaded { get; set; }
    }
}
