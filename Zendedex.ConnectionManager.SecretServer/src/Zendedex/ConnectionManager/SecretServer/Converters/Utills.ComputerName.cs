/*
 * Static helpers that split a "host:port" string at the colon, fill a new object's properties from
 * a string dictionary by case-insensitive key match, and detect certificate-trust failures inside
 * an HttpRequestException. The methods share no state and each works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Authentication;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.SecretServer.Converters
{
    public static partial class Utills
    {
        public static string GetHostFromComputerName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // With several colons, as in "a:b:c", only the text before the first colon, "a", is
            // returned.
            return value.Contains(":") ? value.Split(':')[0] : value;
        }

        public static string GetPortFromComputerName(string value)
        {
            if (string.IsNullOrEmpty(value) || !value.Contains(":"))
            {
                return null;
            }

            // For "srv:8080" this returns "8080", and for "srv:" it returns an empty string.
            return value.Split(':')[1];
        }

        public static bool TryGetValidPortFromComputerName(string value, out string port)
        {
            port = null;
            if (string.IsNullOrEmpty(value) || !value.Contains(":"))
            {
                return false;
            }

            port = value.Split(':')[1];
            // The parsed number is discarded, and port keeps the raw text even when parsing fails,
            // so "srv:abc" returns false with port "abc".
            return int.TryParse(port, out var uPort);
        }


        public static T ToObject<T>(this IDictionary<string, string> dict) where T : new()
        {
            var obj = new T();

            var properties = obj.GetType().GetProperties();
            foreach (var propertyInfo in properties)
            {
                // Properties with no key matching their name, in any letter case, keep their
                // constructor values.
                if (!dict.Any(kvp => kvp.Key.Equals(propertyInfo.Name, StringComparison.InvariantCultureIgnoreCase))) continue;

                var first = dict.First(kvp => kvp.Key.Equals(propertyInfo.Name, StringComparison.InvariantCultureIgnoreCase));

                var t = obj.GetType().GetProperty(propertyInfo.Name).PropertyType;
                var safeType = Nullable.GetUnderlyingType(t) ?? t;
                // Nullable property types are converted to their underlying type, so "5" becomes
                // an int for an int? property. Text that cannot be converted makes ChangeType
                // throw.
                var safeValue = Convert.ChangeType(first.Value, safeType);

                obj.GetType().GetProperty(propertyInfo.Name).SetValue(obj, safeValue, null);
            }

            return obj;
        }

        public static bool DetectSSLException(this HttpRequestException exception, out string message)
        {
            var sslException = false;

            if (exception.InnerException is WebException webException)
            {
                // Only a WebException whose message mentions SSL/TLS and whose status is
                // TrustFailure counts.
                sslException = webException.Message.Contains("SSL/TLS") && webException.Status==WebExceptionStatus.TrustFailure;
            }
            else if (exception.InnerException is AuthenticationException)
            {
                // For an AuthenticationException the check depends on the exact text of the nested
                // exception's message. A missing nested exception yields null here, so the result
                // is false.
                sslException = exception.InnerException.InnerException?.Message == "The remote certificate is invalid according to the validation procedure.";
            }

            message = sslException
                ? "Self-signed certificate detected, manually adjust trust from Advanced Options in Preferences"
                : null;

            return sslException;
        }
    }
}
