namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// None is first, so default means no second factor.
    /// </summary>
    public enum SecretServerTwoFactorAuthType
    {
        None,
        PinCode,
        DuoPush,
        DuoPhoneCall
    }
}
