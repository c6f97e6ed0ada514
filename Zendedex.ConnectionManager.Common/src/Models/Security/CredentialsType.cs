namespace Zendedex.ConnectionManager.Common.Models.Security
{
    /// <summary>
    /// The kind of a credential. Callers spell some kinds two ways; those names share one value.
    /// </summary>
    public enum CredentialsType
    {
        None,
        Inherited,
        Inherit = Inherited,
        UseParent = Inherited,
        Embedded,
        Embeded = Embedded,
        SecretServer,
        Explicit = SecretServer,
        SecretServerFolder,
        DelinedInherited,
        System,
        Provided,
        ProvidedAtLogon,
        Local,
        PublicKey,
        Integrated
    }
}
