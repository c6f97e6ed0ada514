/*
 * Decides whether a URL points into a Secret Server web app folder under a base URL, and whether
 * two URIs name the same location. Both methods compare scheme and authority ignoring case, then
 * path segments with slashes stripped and empty ones dropped, so trailing or doubled slashes do
 * not change the result.
 */
using System;
using System.Linq;

namespace Zendedex.ConnectionManager.Core.Utils
{
    public static class CheckSecretServerUrl
    {
        /// <summary>
        /// A first path segment after the base that marks the URL as part of the web app, matched
        /// ignoring case.
        /// </summary>
        private static readonly string[] WebAppKeywords = { "App_Data", "Images", "index.html" };
        public static bool IsSercretServerWebAppUrl(string urlToCheck, string secretServerBaseUrl)
        {
            if (string.IsNullOrEmpty(urlToCheck))
            {
                throw new ArgumentException(Resources.Resource.Error_StringIsEmpty);
            }
            if(string.IsNullOrEmpty(secretServerBaseUrl))
            {
                throw new ArgumentException(Resources.Resource.Error_StringIsEmpty);
            }

            // With trailing slashes removed, the base gives the same segments either way.
            secretServerBaseUrl = secretServerBaseUrl.TrimEnd('/');
            if (urlToCheck.Length < secretServerBaseUrl.Length)
            {
                return false;
            }

            // Uri throws UriFormatException when either string is not an absolute URI.
            var uri = new Uri(urlToCheck);
            var baseUri = new Uri(secretServerBaseUrl);

            if(baseUri.Scheme.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase) == false ||
               baseUri.Authority.Equals(uri.Authority, StringComparison.InvariantCultureIgnoreCase) == false)
            {
                return false;
            }
            var segments = uri.Segments
                .Select(item => item.TrimEnd('/'))
                .Where(item => !string.IsNullOrEmpty(item))
                .ToArray();

            var baseSegments = baseUri.Segments
                .Select(item => item.TrimEnd('/'))
                .Where(item => !string.IsNullOrEmpty(item))
                .ToArray();

            // At least one segment beyond the base is needed to have a segment to test.
            if (segments.Length <= baseSegments.Length)
            {
                return false;
            }

            int index;
            for (index = 0; index < baseSegments.Count(); index++)
            {
                if (segments[index].Equals(baseSegments[index], StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    return false;
                }
            }

            // After the loop, index equals the base segment count, so this is the first segment
            // past the base.
            var nextSegment = segments[index];
            return WebAppKeywords.Any(item => item.Equals(nextSegment, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// True only when every segment matches in order, ignoring case, and the counts are equal.
        /// </summary>
        public static bool UriEqual(Uri baseUri, Uri uri)
        {
            if (baseUri.Scheme.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase) == false ||
                baseUri.Authority.Equals(uri.Authority, StringComparison.InvariantCultureIgnoreCase) == false)
            {
                return false;
            }

            var baseSegments = baseUri.Segments
                .Select(item => item.TrimEnd('/'))
                .Where(item => !string.IsNullOrEmpty(item))
                .ToArray();

            var segments = uri.Segments
                .Select(item => item.TrimEnd('/'))
                .Where(item => !string.IsNullOrEmpty(item))
                .ToArray();

            return segments.SequenceEqual(baseSegments, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
