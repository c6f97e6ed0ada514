/*
 * Payload for selecting a tree node. It carries the node view model, its stack of parent models,
 * whether to clear the current selection, and a sidebar node model type.
 */
using System;
using System.Collections.Generic;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class SelectTreeViewNodeRequest
    {
        public RepositoryEntityViewModel NodeViewModel { get; set; }
        public Stack<object> ParentModels { get; set; }
        public bool ClearSelection { get; set; }
        public Type SidebarNodeModel { get; set; }
    }
}
