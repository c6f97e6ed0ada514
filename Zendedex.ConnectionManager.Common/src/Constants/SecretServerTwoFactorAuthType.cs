/*
 * Lists second-factor login kinds. Later names reuse the values of PinCode, DuoPush and
 * DuoPhoneCall, while Radius, Google and Yubico get their own values from 100.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public enum SecretServerTwoFactorAuthType
    {
        None,
        PinCode,
        DuoPush,
        DuoPhoneCall,
        // The secrets-server client's names (010).
        Code = PinCode,
        Push = DuoPush,
        Phone = DuoPhoneCall,
        // Names the core (009) uses.
        PassCode = PinCode,
        Radius = 100,
        Google = 101,
        Yubico = 102
    }
}
