namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// A secret whose session can be tunnelled through an SSH proxy (RdpSecret, ExternalApplicationSecret).
    /// </summary>
    public interface SshProxySecret
    {
        bool UseSshProxy { get; set; }
        string SshProxyHost { get; set; }
        int SshProxyPort { get; set; }
        string SshProxyUserName { get; set; }
        string SshProxyPassword { get; set; }
        string SshPublicKeyFingerPrint { get; set; }
    }
}
