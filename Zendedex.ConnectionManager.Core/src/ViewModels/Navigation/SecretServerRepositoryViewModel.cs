/*
 * Holds a secret server repository model plus display fields for navigation; these auto-properties
 * raise no change notifications, so bindings miss later assignments.
 */
namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    using Common.Models;
    using MvvmCross.ViewModels;

    public class SecretServerRepositoryViewModel : MvxViewModel
    {
        public SecretServerRepository Repository { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string UserName { get; set; }
        public bool IsLocked { get; set; }
    }
}
