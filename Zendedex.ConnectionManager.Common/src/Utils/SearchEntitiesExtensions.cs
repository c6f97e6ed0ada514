/*
 * Filters and sorts repositories, folders, secrets and mixed folder-and-secret lists using a
 * request's FilterText, SortDirection and SortColumn. Filtering keeps items whose Name contains
 * the filter text, ignoring case. When the filter is null or empty, the input passes through
 * untouched. To sort folders and secrets by a column, each object is mapped to a property
 * dictionary through the AutoMapper IMapper singleton resolved from the MvvmCross IoC container,
 * so that mapping must be registered before those Order results are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using MvvmCross;
namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class SearchEntitiesExtensions
    {
        public static bool IsCredentialsFromSecretServer(this SecretRepositoryEntity entity, string secretServerId)
        {
            // Null Credentials make the left side null, which never equals SecretServer, so such
            // entities return false.
            if (entity.Credentials?.CredentialsType != CredentialsType.SecretServer)
                return false;
            // Repository ids are compared with string ==, which is ordinal and case-sensitive.
            return (entity.Credentials as SecretServerCredentials).SecretRepositoryId == secretServerId;
        }
        public static bool IsMatch(this SecretRepositoryEntity entity, GetEntitiesRequest request) 
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return true;
            }
            // With a filter present, a null Name makes the string overload throw
            // ArgumentNullException.
            return IsMatch(entity.Name, request.FilterText);
        }
        public static bool IsMatch(this SecretRepository entity, GetRepositoriesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return true;
            }
            return IsMatch(entity.Name, request.FilterText);
        }
        public static bool IsMatch(this string value, string filter)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }
            // Both sides are lower-cased invariantly before a substring test. For example, Name
            // "Prod-DB" and filter "db" give "prod-db", which contains "db", so the result is
            // true; an empty filter matches anything.
            return value.ToLowerInvariant().Contains(filter.ToLowerInvariant());
        }

        public static IEnumerable<SecretRepository> Filter(this IEnumerable<SecretRepository> repositories, GetRepositoriesRequest request)
        {
            // A null or empty filter returns the same sequence object; otherwise Where is lazy, so
            // names are tested only when the result is enumerated.
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return repositories;
            }
            return repositories.Where(x => x.IsMatch(request));
        }
        public static IEnumerable<SecretFolder> Filter(this IEnumerable<SecretFolder> folders, GetEntitiesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return folders;
            }
            return folders.Where(x => x.IsMatch(request));
        }
        public static IOrderedEnumerable<SecretRepository> Order(this IEnumerable<SecretRepository> repositories, GetRepositoriesRequest request)
        {
            var isAsc = request.SortDirection == System.ComponentModel.ListSortDirection.Ascending;
             // The primary key is the negated IsAutoload flag in the request's direction; ties are
             // broken by Name, which stays ascending whatever the direction.
             return repositories.Order(x => !x.IsAutoload, isAsc)
                .ThenBy(x => x.Name);
        }
        public static IOrderedEnumerable<SecretFolder> Order(this IEnumerable<SecretFolder> folders, GetEntitiesRequest request)
        {
            var isAsc = request.SortDirection == System.ComponentModel.ListSortDirection.Ascending;
            // Folders are ordered by the requested column only, with no tie-breaker.
            return folders.Order(x => x.GetSecretPropertyValue(request.SortColumn), isAsc);
        }
        public static IEnumerable<Secret> Filter(this IEnumerable<Secret> secrets, GetEntitiesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return secrets;
            }
            return secrets.Where(x => x.IsMatch(request));
        }
        public static IOrderedEnumerable<Secret> Order(this IEnumerable<Secret> secrets, GetEntitiesRequest request)
        {
            var isAsc = request.SortDirection == System.ComponentModel.ListSortDirection.Ascending;
            return secrets.Order(x => x.GetSecretPropertyValue(request.SortColumn), isAsc);
        }
        public static IEnumerable<SecretRepositoryEntity> Filter(this IEnumerable<SecretRepositoryEntity> entities, GetEntitiesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return entities;
            }
            return entities.Where(x => x.IsMatch(request));
        }
        public static IOrderedEnumerable<SecretRepositoryEntity> Order(this 
            IEnumerable<SecretRepositoryEntity> entities, GetEntitiesRequest request)
        {
            
            var isAsc = request.SortDirection == System.ComponentModel.ListSortDirection.Ascending;
            // The folder-or-secret grouping uses a fixed false direction, so it does not flip with
            // the request; only the column order within each group follows SortDirection.
            return entities.Order(x => x is SecretFolder, false)
                .ThenOrder(x => x.GetSecretPropertyValue(request.SortColumn), isAsc);
        }

        private static object GetSecretPropertyValue(this Secret secret, string propertyName)
        {
            // The whole secret is mapped to a dictionary on every call, just to read one entry.
            var mapper = Mvx.IoCProvider.GetSingleton<AutoMapper.IMapper>();
            var dictionary = mapper.Map<Dictionary<string, object>>(secret);
            // The Username column has no key of its own: a SecretServerSecret reads
            // SecretServerUsername and any other secret reads ZendedexUsername.
            if (propertyName == "Username")
            {
                if (secret is SecretServerSecret)
                {
                    propertyName = "SecretServerUsername"; 
                }
                else
                {
                    propertyName = "ZendedexUsername";
                }
            }
            // A column missing from the dictionary falls back to Name, so an unknown SortColumn
            // sorts by name. Non-string values become their ToString text, so numbers and dates
            // compare as text, while null stays null.
            if (!dictionary.TryGetValue(propertyName, out var value))
            {
                value = secret.Name;
            }
            else
            {
                if (value != null && !(value is string))
                {
                    value = value.ToString();
                }
            }
            return value;
        }


        private static object GetSecretPropertyValue(this SecretFolder secretFolder, string propertyName)
        {
            var mapper = Mvx.IoCProvider.GetSingleton<AutoMapper.IMapper>();
            var dictionary = mapper.Map<Dictionary<string, object>>(secretFolder);
            // Same lookup as for secrets, without the Username redirection.
            if (!dictionary.TryGetValue(propertyName, out var value))
            {
                value = secretFolder.Name;
            }
            else
            {
                if (value != null && !(value is string))
                {
                    value = value.ToString();
                }
            }
            return value;
        }
        private static object GetSecretPropertyValue(this SecretRepositoryEntity entity, string propertyName)
        {
            // Folders use the folder lookup; any other entity is treated as a Secret.
            if (entity is SecretFolder secretFolder)
            {
                return secretFolder.GetSecretPropertyValue(propertyName);
            }
            return (entity as Secret).GetSecretPropertyValue(propertyName);
        }
    }
}
