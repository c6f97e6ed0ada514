using Zendedex.ConnectionManager.Common.Interfaces.Repository;

namespace Zendedex.ConnectionManager.Core.ExportServices
{
    /// <summary>The repositories the export service reaches its adapters through, and its wait message.</summary>
    internal partial class ExportService
    {
        private const string CopyWaitMessage = "Copying...";

        private readonly ISecretRepositoriesProvider _repositoryAdapterFactory;

        public ExportService(ISecretRepositoriesProvider repositoryAdapterFactory)
        {
            _repositoryAdapterFactory = repositoryAdapterFactory;
        }
    }
}
