/*
 * Holds the text keys the CSV import wizard hands to its text source, grouped into fields shared
 * by all secrets and fields of RDP and SSH secrets. Each key spells out its nesting path as
 * ImportCsv, group and field joined by dots. This keeps keys of different groups distinct even
 * where a field name repeats.
 */
namespace Zendedex.ConnectionManager.Core.Constants
{
    /// <summary>
    /// Text keys of the CSV import wizard steps (the wizard reads them through its text source).
    /// </summary>
    public static class Pages
    {
        public static class ImportCsv
        {
            public const string NotMapped = "ImportCsv.NotMapped";
            /// <summary>
            /// Unlike its neighbours, this is a format text, not a key. {0} takes a column number,
            /// so formatting it with 3 gives Column 3.
            /// </summary>
            public const string Column = "Column {0}";

            public static class Common
            {
                public const string Description = "ImportCsv.Common.Description";
                public const string Name = "ImportCsv.Common.Name";
                public const string Port = "ImportCsv.Common.Port";
                public const string SecretType = "ImportCsv.Common.SecretType";
                public const string Server = "ImportCsv.Common.Server";
                public const string Tags = "ImportCsv.Common.Tags";
            }

            /// <summary>
            /// RDP fields cover the logon, the redirection switches and the restricted admin
            /// options.
            /// </summary>
            public static class Rdp
            {
                public const string AutoLogin = "ImportCsv.Rdp.AutoLogin";
                public const string Domain = "ImportCsv.Rdp.Domain";
                public const string LogonType = "ImportCsv.Rdp.LogonType";
                public const string LogonUserName = "ImportCsv.Rdp.LogonUserName";
                public const string Password = "ImportCsv.Rdp.Password";
                public const string RedirectClipboard = "ImportCsv.Rdp.RedirectClipboard";
                public const string RedirectDrives = "ImportCsv.Rdp.RedirectDrives";
                public const string RedirectPorts = "ImportCsv.Rdp.RedirectPorts";
                public const string RedirectPrinter = "ImportCsv.Rdp.RedirectPrinter";
                public const string RedirectSmartCards = "ImportCsv.Rdp.RedirectSmartCards";
                public const string RemoteRestrictedAdminMode = "ImportCsv.Rdp.RemoteRestrictedAdminMode";
                public const string UseRestrictedAdmin = "ImportCsv.Rdp.UseRestrictedAdmin";
                public const string Username = "ImportCsv.Rdp.Username";
            }

            /// <summary>
            /// CredentialTypeId, Passphrase and PrivateKey exist only here. Password and Username
            /// repeat the Rdp field names, but their keys differ through the Ssh segment.
            /// </summary>
            public static class Ssh
            {
                public const string CredentialTypeId = "ImportCsv.Ssh.CredentialTypeId";
                public const string Passphrase = "ImportCsv.Ssh.Passphrase";
                public const string Password = "ImportCsv.Ssh.Password";
                public const string PrivateKey = "ImportCsv.Ssh.PrivateKey";
                public const string Username = "ImportCsv.Ssh.Username";
            }
        }
    }
}
