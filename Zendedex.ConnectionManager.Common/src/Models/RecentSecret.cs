/*
 * Records a recently opened connection: when it was connected, its own secret type and repository
 * and template names. The constructor fixes Type to SecretType.Recent, and GetStorageKey combines
 * SecretRepositoryId and Id with the + operator into one key.
 */
namespace Zendedex.ConnectionManager.Common.Models
{
    using System;
    using Constants;

    public class RecentSecret : Secret
    {
        public RecentSecret() : base(SecretType.Recent)
        {
        }

        public DateTime ConnectedOn { get; set; }
        public SecretType RecentSecretType { get; set; }
        public string SecretRepositoryName { get; set; }
        public string SecretServerTempleteName { get; set; }
        public string SecretServerRepositoryName { get; set; }
        public bool IsHybridSecret { get; set; }

        public string GetStorageKey()
        {
            return SecretRepositoryId + Id;
        }
    }
}
