/*
 * Runs Secret Server calls with retry over a connection that Initialize supplies and Connection
 * returns, optionally timing them with a caller's Stopwatch, and exposes the REST client.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;

namespace Mappings
{
    internal interface IRetryingSecretServerConnection
    {
        void Initialize(ISecretServerConnection connection);
        Task ConfigureRepository(SecretRepository Repository2);
        ISecretServerConnection Connection { get; }
        Task<T> ExecuteWithRetry<T>(Func<Task<T>> action, Stopwatch stopwatch = null) where T : class;
        ISecretServerRestApi RestClient { get; }
    }
}
