using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Interactions
{
    /// <summary>
    /// The secrets an explorer request gave, with its status (read by ExplorerViewModelBase.UpdateCommands
    /// ProcessResult).
    /// </summary>
    public class EntityResponse
    {
        public RequestStatus Status { get; set; }

        public List<Secret> Secrets { get; set; }
    }
}
