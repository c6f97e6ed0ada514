/*
 * Saves an ExportContent object as indented UTF-8 JSON through Newtonsoft.Json and reads it back,
 * serving as the export content store. Loading only succeeds when the file's SchemaVersion appears
 * in KnownSchemaVersions, so support for a new schema version begins with adding it to that list.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    /// <summary>
    /// Writes and reads export files (JSON). A file is read only when its schema version is one the
    /// import knows.
    /// </summary>
    internal sealed class FileVersionChecker : IExportContentStore
    {
        /// <summary>
        /// Membership is tested with Array.IndexOf, which is an exact, case-sensitive string match.
        /// The order of the entries does not matter.
        /// </summary>
        private static readonly string[] KnownSchemaVersions =
        {
            AppConstants.FormatSchemaVersion,
            AppConstants.FormatSchemaVersion2,
            AppConstants.FormatSchemaVersion3,
            AppConstants.FormatSchemaVersion4,
            AppConstants.FormatSchemaVersion5
        };

        public async Task SaveExportContentAsync(ExportContent content, string fileName)
        {
            // Both arguments are checked before any file is opened, so a bad call leaves an
            // existing file untouched.
            if (content == null) throw new ArgumentNullException(Messages.ArgumentIsNull);
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException(Messages.FileNameIsEmpty);

            var json = JsonConvert.SerializeObject(content, Formatting.Indented);
            // FileMode.Create truncates an existing file, so each save replaces the whole file.
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                await writer.WriteAsync(json).ConfigureAwait(false);
            }
        }

        public async Task<ExportContent> LoadExportContentAsync(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException(Messages.FileNameIsEmpty);

            string json;
            // FileMode.Open throws if the file does not exist.
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                json = await reader.ReadToEndAsync().ConfigureAwait(false);
            }

            var content = JsonConvert.DeserializeObject<ExportContent>(json);
            // JSON that is the literal null deserializes to null and is reported like an unknown
            // version, with an empty version in the message.
            if (content == null || Array.IndexOf(KnownSchemaVersions, content.SchemaVersion) < 0)
            {
                throw new NotSupportedException($"Unknown export file schema version: {content?.SchemaVersion}");
            }

            return content;
        }
    }
}
