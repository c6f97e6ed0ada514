/*
 * Exposes repository settings held in a key/value connection string as typed string properties.
 * Each property reads and writes one fixed key through the base indexer. Reading a key that was
 * never set throws, as the base indexer does. A value that is not a string reads as null through
 * the "as" cast.
 */
using System.Data.Common;

namespace Zendedex.ConnectionManager.Common.Utils
{
    public sealed class RepositoryConnectionStringBuilder : DbConnectionStringBuilder
    {
        private const string USER = "User";
        private const string PASSWORD = "Password";
        private const string URL = "Url";
        private const string FILE = "File";

        public RepositoryConnectionStringBuilder()
        {
        }

        /// <summary>
        /// The text is parsed into keys here, so a malformed string throws from this constructor.
        /// </summary>
        public RepositoryConnectionStringBuilder(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public string User
        {
            get => this[USER] as string;
            set => this[USER] = value;
        }

        public string Password
        {
            get => this[PASSWORD] as string;
            set => this[PASSWORD] = value;
        }

        public string Url
        {
            get => this[URL] as string;
            set => this[URL] = value;
        }

        public string File
        {
            get => this[FILE] as string;
            set => this[FILE] = value;
        }
    }
}
