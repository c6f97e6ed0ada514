/*
 * Declares fields for a partial class that adapts a retrying Secret Server connection to a
 * repository interface: favorite secret and folder caches, pending secrets, templates, and a
 * per-session cache of paged secret lists. The constructor keeps the owned connection's value and
 * builds a column map from the AutoMapper configuration. The map links each SecretServerSecret
 * property to the SecretSummary member it is mapped from.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.OwnedInstances;
using AutoMapper;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;
using SecretServerV1=Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        const int PageSize = 100;
        /// <summary>
        /// 60000 milliseconds is one minute.
        /// </summary>
        const int TimeoutMilliseconds = 60000;
        SecretFolderCache syncContext;
        ConcurrentDictionary<string, SecretServerSecret> favoriteSecrets;
        ConcurrentBag<SecretServerSecret> pendingSecrets;
        ConcurrentDictionary<string, SecretFolder> favoriteFolders;
        SecretTemplate[] templates;
        Task syncTask;
        readonly IRetryingSecretServerConnection client;
        readonly IMapper mapper;
        readonly IMvxLog log;
        SecretServerRepository repository;

        readonly Dictionary<string, string> columnMap;


        readonly ConcurrentDictionary<string, PagedSecretList> sessionCache = new ConcurrentDictionary<string, PagedSecretList>();
        /// <summary>
        /// An initial and maximum count of one lets a single holder through at a time.
        /// </summary>
        readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        readonly TaskCompletionSource<bool> initialized = new TaskCompletionSource<bool>();

        public SecretServerSyncService(
            Owned<IRetryingSecretServerConnection> owned,
            IMapper mapper,
            IMvxLogProvider logProvider)
        {
            client = owned.Value;
            this.mapper = mapper;
            log = logProvider.GetLogFor<SecretServerSyncService>();

            // A SecretSummary to SecretServerSecret map must be configured, because the property
            // maps are read directly from it.
            var summaryPropertyMaps = mapper.ConfigurationProvider.FindTypeMapFor<SecretServerV1.SecretSummary, SecretServerSecret>().PropertyMaps;

            // Property maps with no source member are dropped. Keys are destination names and
            // values are source names, so a destination Name mapped from summary Name gives Name
            // to Name.
            columnMap = summaryPropertyMaps
                .Where(pm => pm.SourceMember != null)
                .ToDictionary(pm => pm.DestinationMember.Name,
                                pm => pm.SourceMember.Name);
        }
    }
}
