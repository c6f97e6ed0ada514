/*
 * Implements three Secret Server REST calls on the partial client. Each one sends a request
 * through the shared HttpClient, passes any non-success response to HandleResponseAsync, and then
 * deserializes the body with the shared jsonConverter. Launcher retrieval pages through results by
 * offset until the server reports no further page, while the other two calls each make a single
 * request. Any exception raised inside these methods is rethrown as the result of
 * MapToServiceException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using MvvmCross;
using MvvmCross.Base;
using Newtonsoft.Json;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        /// <summary>
        /// Gathers every page of launchers that match filter into one list. Each request URL is
        /// built by formatting a packed template with a packed segment, the filter, the current
        /// offset and DefaultPageSize.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LauncherRecord>> GetLaunchersAsync(string filter)
        {
            System.Collections.Generic.List<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LauncherRecord> launcherRecords = new System.Collections.Generic.List<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LauncherRecord>();
            Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LaunchersResponse response = null;
            // offset grows by DefaultPageSize after each page. With a page size of 50, the
            // requests use offsets 0, 50 and 100, and so on, until hasNext is false.
            int offset = 0;

            try
            {
                // A do-while loop guarantees at least one request, because hasNext is only known
                // after the first response.
                do
                {
                    var httpResponse = await this.HttpClient.GetAsync(string.Format(StringTable.ReadPackedString(4558), StringTable.ReadPackedString(3002), filter, offset, DefaultPageSize)).ConfigureAwait(false);
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        // The body is read right after this call, so the method goes on only if
                        // HandleResponseAsync returns without throwing.
                        await HandleResponseAsync(httpResponse).ConfigureAwait(false);
                    }
                    string responseBody = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    response = this.jsonConverter.DeserializeObject<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LaunchersResponse>(responseBody);
                    // A page whose records are null adds nothing, but paging still follows
                    // hasNext.
                    if (response.records != null)
                    {
                        launcherRecords.AddRange(response.records);
                    }
                    offset += DefaultPageSize;
                }
                while (response.hasNext);
            }
            catch (Exception exception)
            {
                // Failures from the request, from HandleResponseAsync or from deserialization are
                // all rethrown through MapToServiceException. Any pages already collected are
                // discarded.
                throw MapToServiceException(exception);
            }

            return launcherRecords;
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.TicketSystemModel>> GetTicketSystemsAsync()
        {
            System.Collections.Generic.List<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.TicketSystemModel> ticketSystems = new System.Collections.Generic.List<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.TicketSystemModel>();
            Zendedex.ConnectionManager.SecretServer.Models.SecretServer.TicketSystemModel[] ticketSystemPage;

            try
            {
                var httpResponse = await this.HttpClient.GetAsync(StringTable.ReadPackedString(4688)).ConfigureAwait(false);
                if (!httpResponse.IsSuccessStatusCode)
                {
                    await HandleResponseAsync(httpResponse).ConfigureAwait(false);
                }
                string responseBody = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                ticketSystemPage = this.jsonConverter.DeserializeObject<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.TicketSystemModel[]>(responseBody);
                // A null array from deserialization leaves the result as an empty list rather than
                // null.
                if (ticketSystemPage != null)
                {
                    ticketSystems.AddRange(ticketSystemPage);
                }
            }
            catch (Exception exception)
            {
                throw MapToServiceException(exception);
            }

            return ticketSystems;
        }

        public async System.Threading.Tasks.Task<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LaunchedSecretRecord> LaunchSecretAsync(Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LaunchSecretArgs launchArgs)
        {
            try
            {
                // Serializes launchArgs as the request body, encoded as UTF-8 and labelled with a
                // packed media-type string.
                var requestContent = new System.Net.Http.StringContent(jsonConverter.SerializeObject(launchArgs), Encoding.UTF8, StringTable.ReadPackedString(153));
                var httpResponse = await this.HttpClient.PostAsync(StringTable.ReadPackedString(4775), requestContent).ConfigureAwait(false);
                if (!httpResponse.IsSuccessStatusCode)
                {
                    await HandleResponseAsync(httpResponse).ConfigureAwait(false);
                }
                string responseBody = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Only the model property of the deserialized wrapper reaches the caller.
                return this.jsonConverter.DeserializeObject<Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LaunchSecretSesponse>(responseBody).model;
            }
            catch (Exception exception)
            {
                throw MapToServiceException(exception);
            }
        }
    }
}
