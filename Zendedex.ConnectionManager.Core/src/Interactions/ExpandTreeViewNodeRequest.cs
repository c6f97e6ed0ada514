/*
 * Payload naming the tree node view model to expand, together with a stack of parent models for
 * that node.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class ExpandTreeViewNodeRequest 
    {
        public RepositoryEntityViewModel NodeViewModel { get; set; }
        public Stack<object> ParentModels { get; set; }
    }
}
