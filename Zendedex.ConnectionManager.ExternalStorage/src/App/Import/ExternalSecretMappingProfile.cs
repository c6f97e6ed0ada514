/*
 * Maps an ExternalSecret to Credentials for AutoMapper by reading one string property from the
 * secret and matching it against three groups of table strings. The match decides between embedded
 * credentials, inherited credentials or null. It also writes notes into the secret's DefaultValues
 * or WrongValues, so mapping changes the source object.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace App.Import
{
    internal sealed class ExternalSecretMappingProfile : Profile
    {
        public ExternalSecretMappingProfile()
        {
            // The destination argument is ignored, so every map yields a new object or null.
            CreateMap<ExternalSecret, Credentials>().ConvertUsing((secret, credentials) => ConvertToCredentials(secret));
        }

        private Credentials ConvertToCredentials(ExternalSecret secret)
        {
            Credentials result = null;
            var profile = GetPropertyValueString(secret, StringTable.GetString(2392));
            if (profile == null
                || profile == StringTable.GetString(1805)
                || profile == StringTable.GetString(2415))
            {
                // A missing or empty value leaves the result null, but the note below is still
                // added.
                var value = GetPropertyValueString(secret, StringTable.GetString(96));
                var hasValue = !string.IsNullOrEmpty(value);
                if (hasValue)
                {
                    result = CreateEmbedded(secret, value);
                }

                secret.DefaultValues.Add(string.Format(StringTable.GetString(2514), hasValue ? StringTable.GetString(2576) : StringTable.GetString(2567)));
            }
            else if (profile == StringTable.GetString(1811)
                     || profile == StringTable.GetString(2432)
                     || profile == StringTable.GetString(2443))
            {
                // Unlike the first branch, this builds credentials even when the value is null or
                // empty.
                result = CreateEmbedded(secret, GetPropertyValueString(secret, StringTable.GetString(96)));
            }
            else if (profile == StringTable.GetString(1808)
                     || profile == StringTable.GetString(2468)
                     || profile == StringTable.GetString(2487))
            {
                result = new InheritedCredentials();
            }
            else
            {
                // An unmatched value yields null and is recorded in WrongValues.
                secret.WrongValues.Add(string.Format(StringTable.GetString(2593), profile));
            }

            return result;
        }

        private EmbededCredentials CreateEmbedded(ExternalSecret eSecret, string propertyValue)
        {
            var user = GetPropertyValueString(eSecret, StringTable.GetString(2644));
            // With user "a" and value "b", UserName is "a", then the table separator, then "b"; an
            // empty user gives just "b".
            return new EmbededCredentials
            {
                UserName = string.IsNullOrEmpty(user) ? propertyValue : user + StringTable.GetString(2661) + propertyValue,
                Password = GetPropertyValueString(eSecret, StringTable.GetString(126))
            };
        }

        private string GetPropertyValueString(ExternalSecret eSecret, string key)
        {
            var rawObjValue = eSecret.PropertyValues.TryGetValue(key, out var objValue);
            // A missing key and a value that is not a string both read as null.
            return rawObjValue ? objValue as string : null;
        }
    }
}
