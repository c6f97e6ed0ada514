/*
 * Turns HTTP error responses from the Secret Server REST API into typed exceptions, and adds or
 * removes one page id in a user setting that stores a JSON array of ints. Each error handler reads
 * the JSON body of a known failure status, deserializes it with the shared jsonConverter and
 * throws an exception carrying the server's message. The acknowledgement method reads the setting,
 * changes it only when needed, saves it and compares the saved value with what it sent to report
 * the state now in effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Base;
using Newtonsoft.Json.Linq;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        private async Task HandleTokenResponseErrorsAsync(HttpResponseMessage response)
        {
            // Token failures: a 400 carries its message in the body's error field, and a 404 gets
            // a fixed message.
            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                {
                    string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    TokenErrorResponse tokenError = ((IMvxTextSerializer)jsonConverter).DeserializeObject<TokenErrorResponse>(responseBody);
                    throw new ConnectionErrorFromServerException(tokenError.error);
                }
                case HttpStatusCode.NotFound:
                    throw new ConnectionErrorFromServerException(StringTable.ReadPackedString(5289));
                default:
                    // For any other status, 2xx codes return normally so the caller can continue,
                    // and other codes throw HttpRequestException.
                    response.EnsureSuccessStatusCode();
                    break;
            }
        }

        private async Task HandleResponseErrorsAsync(HttpResponseMessage response)
        {
            // 400, 500 and 403 each deserialize a different response model before throwing; any
            // other status falls to the default branch.
            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                {
                    string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    BadRequestResponse badRequest = ((IMvxTextSerializer)jsonConverter).DeserializeObject<BadRequestResponse>(responseBody);
                    throw new RequestBadException(badRequest.Message);
                }
                case HttpStatusCode.InternalServerError:
                {
                    string serverErrorJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    InternalServerErrorResponse serverError = ((IMvxTextSerializer)jsonConverter).DeserializeObject<InternalServerErrorResponse>(serverErrorJson);
                    throw new RequestInternalServerErrorException(serverError.Message);
                }
                case HttpStatusCode.Forbidden:
                {
                    string authErrorJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    AuthenticationFailedResponse authFailed = ((IMvxTextSerializer)jsonConverter).DeserializeObject<AuthenticationFailedResponse>(authErrorJson);
                    throw new RequestAuthErrorException(authFailed.Message);
                }
                default:
                    response.EnsureSuccessStatusCode();
                    break;
            }
        }

        public async Task<Tuple<bool, IEnumerable<string>>> GetAcknowledgementsSignedUnsigned(string pageIdText, bool isEnabled)
        {
            try
            {
                // A non-numeric or null id throws here, and the catch block below maps that error
                // like any other.
                int pageId = int.Parse(pageIdText);
                UserSetting setting = await GetUserSettingAsync(StringTable.ReadPackedString(5111)).ConfigureAwait(false);
                // A null or empty setting value gives an empty set, and the set merges duplicate
                // ids from the stored array.
                HashSet<int> pageIds = !string.IsNullOrEmpty(setting.SettingValue)
                    ? new HashSet<int>(((IMvxTextSerializer)jsonConverter).DeserializeObject<int[]>(setting.SettingValue))
                    : new HashSet<int>();

                // When the page is already in the requested state, the method returns early
                // without a server write; both the early return and the path that saves format
                // ids with ToDisplayIdText.
                if (isEnabled == pageIds.Contains(pageId))
                {
                    return new Tuple<bool, IEnumerable<string>>(isEnabled, pageIds.Select(ToDisplayIdText));
                }

                if (isEnabled)
                {
                    // The early return above means the id is not already present when this line
                    // runs.
                    pageIds.Add(pageId);
                }
                else
                {
                    pageIds.Remove(pageId);
                }

                JArray pageIdArray = new JArray(pageIds.ToArray());
                SetUserSetting settingUpdate = new SetUserSetting
                {
                    SettingCode = StringTable.ReadPackedString(5111),
                    Value = ((IMvxTextSerializer)jsonConverter).SerializeObject(pageIdArray)
                };
                UserSetting savedSetting = await SetUserSettingAsync(settingUpdate).ConfigureAwait(false);

                // If the server echoes back the string that was sent, the requested state is
                // reported as in effect; otherwise the previous state is reported. Example: stored
                // [3], page 7, isEnabled true gives a set of 3 and 7, and an echoed match returns
                // true.
                return new Tuple<bool, IEnumerable<string>>(
                    savedSetting.SettingValue == settingUpdate.Value ? isEnabled : !isEnabled,
                    pageIds.Select(ToDisplayIdText));
            }
            catch (Exception caughtException)
            {
                // Every failure, including the typed exceptions above, goes through
                // MapToServiceException before it reaches the caller.
                throw MapToServiceException(caughtException);
            }
        }
    }
}
