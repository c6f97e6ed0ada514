using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;

namespace Zendedex.ConnectionManager.Core.Utils
{
    /// <summary>The repositories the worker reaches its adapters through, and the messenger its wait state reports on.</summary>
    internal partial class SecretWorker
    {
        private readonly ISecretRepositoriesProvider _adapterFactory;
        private readonly IMvxMessenger _messenger;

        public SecretWorker(ISecretRepositoriesProvider adapterFactory, IMvxMessenger messenger)
        {
            _adapterFactory = adapterFactory;
            _messenger = messenger;
        }
    }
}
