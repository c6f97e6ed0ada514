/*
 * Holds three fixed System.Version thresholds, each parsed once when the class is first
 * initialized.
 */
using System;

namespace Zendedex.ConnectionManager.SecretServer.Constants
{
    public static class SecretServerVersion
    {
        public static readonly Version MinimumRequiredVersion = new Version("10.1.356000");
        public static readonly Version MinimumVersionSupportsSecretStateMethod = new Version("11.0.8.0");
        public static readonly Version MinimumVersionSupportsGetSecretLaunchersV2 = new Version("11.5.8.0");
    }
}
