namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Any is last and sits with the concrete types.
    /// </summary>
    public enum SecretType
    {
        Recent,
        Rdp,
        Ssh,
        SecretServer,
        SecretServerUnknown,
        ExternalApplication,
        Any,

        // Upper-case spellings used by the local storage (007).
        RDP = Rdp,
        SSH = Ssh
    }
}
