// Stand-in for Rebex.Security.Certificates.SignatureHashAlgorithm (Rebex, not served by any registry): the hash a
// host key fingerprint is shown with.
namespace Rebex.Security.Certificates
{
    public enum SignatureHashAlgorithm
    {
        Sha1
    }
}
