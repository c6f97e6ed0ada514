/*
 * Lists the file formats and sources an import can read, numbered from 0 in declaration order.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public enum ImportFileType
    {
        Json,
        Csv,
        Rdp,
        RdcMan,
        Devolutions,
        Xml,
        Psm,
        Dsv,
        Rdm,
        MRemoteNg,
        RemoteDesktopManager,
        BackUp,
        BeyondTrust,
        KeepassXc,
        OnePassword
    }
}
