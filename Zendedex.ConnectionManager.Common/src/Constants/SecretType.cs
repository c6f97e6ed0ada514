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

        // Launcher kinds of the secrets-server client (010): a protocol-handler launch, one it cannot
        // open, web and SQL Server launchers, and file fields.
        ProtocolHandler,
        UnsupportedType,
        Web,
        SqlServer,
        FILE,

        // Upper-case spellings used by the local storage (007).
        RDP = Rdp,
        SSH = Ssh,
        // Names the core (009) uses.
        RdpSecret = Rdp,
        SshSecret = Ssh,
        SecretServerSecret = SecretServer,
        ExternalSecret = ExternalApplication,
        RemoteDesktopLogon = 100,
        SimpleFileEditorSecret = 101,
        FileAttachmentSecret = 102,
        RdpFile = 103,
        PuttyFile = 104,
        ExteranlAppFile = 105,
        External = 106,
        ExternalStorage = 107,
        Generic = 108,
        Login = 109,
        RemoteAccessKit = 110,
        // Names the WPF program (005) uses.
        General = Generic,
        WebPassword = Web,
        Local = 111,
        Record = 112,
        Video = 113
    }
}
