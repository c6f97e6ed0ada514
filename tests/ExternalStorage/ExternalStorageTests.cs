/*
 * Runs the external-storage import path on files written to a temporary folder, with services
 * resolved from an Autofac container that combines ExternalStorageModule with the registrations
 * the tests need. Tests that go through the container's storages only confirm the
 * type-initialization failure of RdpSecretProfile. The CSV storage, the .rdg server reader and the
 * report writers are built directly, with an empty or single-profile AutoMapper mapper, so their
 * reading and writing can be checked. xUnit creates a new instance for each test, so every test
 * gets its own folder and its own container, and Dispose removes that folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using App.Import;
using Autofac;
using AutoMapper;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.ResourceLoader;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Config;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Tests.ExternalStorage
{
    /// <summary>
    /// The imports of 002 (jobs 40-44) through a container built from ExternalStorageModule, with what the
    /// program's setup registers beside it (log provider, app settings, the two password decryptors, the
    /// JSON converter and a resource loader), on files the tests write. Every storage stops while the
    /// mapper is built: RdpSecretProfile reads its column tables from the hidden string table in static
    /// fields. What runs before that stop is driven directly.
    /// </summary>
    public class ExternalStorageTests : IDisposable
    {
        /// <summary>
        /// The folder is unique for each instance, and so for each test. The "N" format gives 32
        /// hex digits without hyphens, so the name needs no escaping in a path.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "es002-" + Guid.NewGuid().ToString("N"));

        public ExternalStorageTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The delete is recursive because tests write subfolders such as Resources/Other and
            // leave report files beside the imported file.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Returns the full path, which tests pass in Files lists or use to place reports beside
        /// the file.
        /// </summary>
        private string Write(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            // The parent directory is created first, so names that include a subfolder, such as
            // the mapping resource path, can be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A new container is built on every call, so singletons such as the decryptors and the log
        /// provider are never shared between tests.
        /// </summary>
        private IContainer Container()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ExternalStorageModule());
            builder.RegisterType<Log4NetLogProvider>().As<IMvxLogProvider>().SingleInstance();
            builder.RegisterType<TestAppSettings>().As<IAppSettings>().SingleInstance();
            builder.RegisterType<WinDecryptPassword>().As<IWinDecryptPassword>().SingleInstance();
            builder.RegisterType<WinRdpDecryptPassword>().As<IWinRdpDecryptPassword>().SingleInstance();
            builder.RegisterType<MvxJsonConverter>().As<IMvxJsonConverter>().SingleInstance();
            // The loader is bound to this test's folder, so the property-mapping provider reads
            // the JSON that the test wrote under _dir.
            builder.RegisterInstance(new FolderResourceLoader(_dir)).As<IMvxResourceLoader>();
            return builder.Build();
        }

        /// <summary>
        /// The thrown exception may be wrapped, for example by Autofac's resolution exception, so
        /// the loop walks the InnerException chain to the first TypeInitializationException. If
        /// there is none, inner is null and reading TypeName throws, which still fails the test.
        /// </summary>
        private static void AssertStopsAtHiddenStrings(Action action)
        {
            var ex = Record.Exception(action);
            Assert.NotNull(ex);
            var inner = ex;
            while (inner != null && !(inner is TypeInitializationException))
                inner = inner.InnerException;
            // TypeName is the full name of the type whose static initializer failed, so this pins
            // the failure to RdpSecretProfile and not to another type.
            Assert.Equal(typeof(RdpSecretProfile).FullName, ((TypeInitializationException)inner).TypeName);
        }

        // Jobs 40, 42, 43, 44: each storage is resolved through OpenStorage and stops before its file is opened.
        [Fact]
        public void OpenStorage_EveryImportStopsWhereTheMapperIsBuilt()
        {
            // One file serves both CSV variants, because neither gets as far as reading it.
            var csv = Write("own.csv", "Name,Host\nweb1,10.0.0.1\n");
            // The provider is resolved once, and each OpenStorage call below fails on its own.
            var provider = Container().Resolve<IExternalStorageProvider>();

            AssertStopsAtHiddenStrings(() => provider.OpenStorage(new CsvFile { Files = new List<string> { csv }, HasHeader = true, Delimeter = "," }));
            AssertStopsAtHiddenStrings(() => provider.OpenStorage(new CsvFile { Files = new List<string> { csv }, HasHeader = true, IsDevolutionCsv = true }));
            AssertStopsAtHiddenStrings(() => provider.OpenStorage(new RdcManFile { Files = new List<string> { Write("lab.rdg", "<RDCMan/>") } }));
            AssertStopsAtHiddenStrings(() => provider.OpenStorage(new RdpFiles { Files = new List<string> { Write("a.rdp", "full address:s:host1\r\n") } }));
        }

        // The wizard looks each CSV header up as a secret property.
        [Fact]
        public void ColumnMapping_TranslatesHeadersExactlyThenIgnoringCase()
        {
            // Both "Host" and "host" are keys, to show that an exact match wins. "Host" gives
            // ComputerName and "host" gives Name, while "USER NAME" only matches "User Name" when
            // case is ignored.
            Write("Resources/Other/ImportPropertyMapping.json", "{\"Host\":\"ComputerName\",\"User Name\":\"UserName\",\"host\":\"Name\"}");
            // The resource is written before resolving, because resolution reads it, as the next
            // test shows.
            var mapping = Container().Resolve<IPropertyMappingProvider>();

            Assert.Equal("ComputerName", mapping.GetSecretProperty("Host"));
            Assert.Equal("Name", mapping.GetSecretProperty("host"));
            Assert.Equal("UserName", mapping.GetSecretProperty("USER NAME"));
            // A header with no entry, exact or case-insensitive, yields null rather than an
            // exception.
            Assert.Null(mapping.GetSecretProperty("Colour"));
        }

        [Fact]
        public void ColumnMapping_WithoutTheMappingResourceCannotBeResolved()
        {
            var ex = Record.Exception(() => Container().Resolve<IPropertyMappingProvider>());
            // The `??` accepts the FileNotFoundException whether it sits one or two levels below
            // the exception that resolution throws.
            Assert.IsType<FileNotFoundException>(ex.InnerException.InnerException ?? ex.InnerException);
        }

        // Jobs 40 and 41: the storage reads the file through the CSV parser with the chosen delimiter and header.
        // The mapper given here has none of the program's profiles, so every row is reported as failed.
        [Fact]
        public async Task CsvStorage_ReadsEveryRowAfterTheHeaderAndReportsTheRowsThatFailed()
        {
            var csv = Write("own.csv", "Name;Host\nweb1 ; 10.0.0.1\nweb2;10.0.0.2\n");
            // A MapperConfiguration with no maps makes every row's conversion fail, which leaves
            // only the read-and-report path to check.
            using (var storage = new CsvFileStorage(new Log4NetLogProvider(), new MapperConfiguration(cfg => { }).CreateMapper()))
            {
                // Mappings goes from a secret property name to a zero-based column index, here
                // Name to column 0 and ComputerName to column 1.
                storage.Open(new CsvFile { Files = new List<string> { csv }, HasHeader = true, Delimeter = ";", SecretType = SecretType.Rdp, Mappings = new Dictionary<string, int> { { "Name", 0 }, { "ComputerName", 1 } } });
                var content = await storage.ReadAllContent();
                // The content returned by ReadAllContent also implements IConversionReport, which
                // exposes the raw rows and the per-row failures.
                var report = (IConversionReport)content;

                // The header line is not among the rows, and each row keeps its cells as split.
                Assert.Equal(new[] { new[] { "web1 ", " 10.0.0.1" }, new[] { "web2", "10.0.0.2" } }, report.Rows);
                // InvalidRows is keyed by the zero-based index among data rows, so the two rows
                // are 0 and 1, not 1 and 2.
                Assert.Equal(new[] { 0, 1 }, report.InvalidRows.Keys);
                Assert.Equal(2, content.FailedToConvertRecordsCount);
                Assert.Empty(content.Entities);
            }
        }

        // A short row reads its missing mapped columns as empty cells; the rows after it are still read.
        [Fact]
        public async Task CsvStorage_ReadsARowShorterThanItsMappings()
        {
            // The second data row has a single cell, while the mappings point at columns 0 and 1.
            var csv = Write("short.csv", "Name;Host\nweb1;10.0.0.1\nweb2\nweb3;10.0.0.3\n");
            using (var storage = new CsvFileStorage(new Log4NetLogProvider(), new MapperConfiguration(cfg => { }).CreateMapper()))
            {
                storage.Open(new CsvFile { Files = new List<string> { csv }, HasHeader = true, Delimeter = ";", SecretType = SecretType.Rdp, Mappings = new Dictionary<string, int> { { "Name", 0 }, { "ComputerName", 1 } } });
                var report = (IConversionReport)await storage.ReadAllContent();

                // The short row is stored as it was read, with one cell and no padding.
                Assert.Equal(new[] { new[] { "web1", "10.0.0.1" }, new[] { "web2" }, new[] { "web3", "10.0.0.3" } }, report.Rows);
                // The three indexes show that reading went on past the short row. All rows are
                // invalid only because the mapper has no maps.
                Assert.Equal(new[] { 0, 1, 2 }, report.InvalidRows.Keys);
            }
        }

        // Another manager's export is checked by its header before any row is read.
        [Fact]
        public void CsvStorage_OpensAnotherManagersExportOnlyWithItsHeader()
        {
            // This is the export's full 16-column header. Open compares the file's header against
            // it.
            const string header = "RESOURCE TYPE,RESOURCE DESCRIPTION,COMPUTER,PERSON,FOLDER,ROLE,USER NAME,DOMAIN,PASSWORD,PRIVATE KEY FILE PATH,PROTOCOL,PORT,API KEY,API SECRET,EXPIRATION DATE,DATA TYPE";
            var good = new CsvFile { Files = new List<string> { Write("dev.csv", header + "\nRDP,,srv,,,,bob,LAB,pw,,RDP,3389,,,,\n") }, HasHeader = true, IsDevolutionCsv = true };
            var bad = new CsvFile { Files = new List<string> { Write("other.csv", "Name,Host\nweb1,10.0.0.1\n") }, HasHeader = true, IsDevolutionCsv = true };
            var mapper = new MapperConfiguration(cfg => { }).CreateMapper();

            using (var storage = new CsvFileStorage(new Log4NetLogProvider(), mapper))
                storage.Open(good);
            // Open writes Header, SecretType and Mappings back onto the settings object it was
            // given. The first Header entry comes back as "RESOURCE".
            Assert.Equal("RESOURCE", good.Header[0]);
            Assert.Equal(SecretType.Any, good.SecretType);
            // Seven of the sixteen columns end up in Mappings.
            Assert.Equal(7, good.Mappings.Count);

            using (var storage = new CsvFileStorage(new Log4NetLogProvider(), mapper))
            {
                // Assert.Throws checks the exact type, so a header mismatch raises a plain
                // Exception, not a subclass.
                Assert.Throws<Exception>(() => storage.Open(bad));
                // A missing file is refused with ArgumentException, even with no other settings
                // given.
                Assert.Throws<ArgumentException>(() => storage.Open(new CsvFile { Files = new List<string> { Path.Combine(_dir, "none.csv") } }));
            }

            // A tab-separated export is read with its delimiter.
            var tsv = new CsvFile { Files = new List<string> { Write("dev.tsv", header.Replace(',', '\t') + "\nRDP\t\tsrv\t\t\t\tbob\tLAB\tpw\t\tRDP\t3389\t\t\t\t\n") }, HasHeader = true, IsDevolutionCsv = true, Delimeter = "\t" };
            using (var storage = new CsvFileStorage(new Log4NetLogProvider(), mapper))
                storage.Open(tsv);
            // The tab-delimited export is matched to the same header and also gives seven
            // mappings.
            Assert.Equal(7, tsv.Mappings.Count);
        }

        // Servers come out top level first, then group by group, each filling what it lacks from its
        // group, its credential profile and the file's settings (the whole file reaches the mapping in Items).
        [Fact]
        public void RdcManReader_ReadsServersWithInheritedProfileAndFileSettings()
        {
            // The file defines a credential profile "admins", port 3390 and a 1024 x 768 screen at
            // file level. It has a top-level server, a group "web" with its own credentials, and
            // an inner server that uses the file-scope profile and sets port 4000 itself.
            const string rdg = @"<?xml version=""1.0"" encoding=""utf-8""?>
<RDCMan programVersion=""2.7"" schemaVersion=""3"">
  <file>
    <credentialsProfiles>
      <credentialsProfile inherit=""None""><profileName scope=""Local"">admins</profileName><userName>admin</userName><password>ENC</password><domain>CORP</domain></credentialsProfile>
    </credentialsProfiles>
    <properties><expanded>True</expanded><name>lab</name></properties>
    <connectionSettings inherit=""None""><port>3390</port></connectionSettings>
    <remoteDesktop inherit=""None""><size>1024 x 768</size><sameSizeAsClientArea>False</sameSizeAsClientArea><fullScreen>False</fullScreen><colorDepth>24</colorDepth></remoteDesktop>
    <server><properties><displayName>Top</displayName><name>top.lab</name></properties></server>
    <group>
      <properties><name>web</name></properties>
      <logonCredentials inherit=""None""><profileName scope=""Local"">Custom</profileName><userName>webuser</userName><password /><domain>LAB</domain></logonCredentials>
      <server><properties><name>web1</name></properties></server>
      <group>
        <properties><name>inner</name></properties>
        <server>
          <properties><name>web2</name></properties>
          <logonCredentials inherit=""None""><profileName scope=""File"">admins</profileName><userName /><password /><domain /></logonCredentials>
          <connectionSettings inherit=""None""><port>4000</port></connectionSettings>
        </server>
      </group>
    </group>
  </file>
  <connected /><favorites /><recentlyUsed />
</RDCMan>";
            // Only ServerMappingProfile is added, so this mapper can be built without
            // RdpSecretProfile's static initialization.
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<ServerMappingProfile>()).CreateMapper();
            var reader = new RdcManServerImporter(new Log4NetLogProvider(), mapper);
            // The reader is disposed right after Load, so Load must take in everything that
            // TryRead later returns.
            using (var text = new StreamReader(Write("lab.rdg", rdg)))
                reader.Load(text);

            var entries = new List<ConnectionEntry>();
            // TryRead returns false once the servers are used up, which ends the loop.
            while (reader.TryRead(out var entry))
                entries.Add(entry);

            // Top-level servers come before grouped ones, and an outer group's servers before its
            // inner groups'.
            Assert.Equal(new[] { "top.lab", "web1", "web2" }, entries.Select(e => e.Name));
            // Size "1024 x 768" is split into Width "1024" and Height "768", and Port comes from
            // the file settings. Nothing at file or server level gives Top a user, so UserName is
            // null.
            Assert.Equal(new[] { "Top", "1024", "768", "24", "3390", null }, new[] { entries[0].DisplayName, entries[0].Width, entries[0].Height, entries[0].ColorDepth, entries[0].Port, entries[0].UserName });
            // web1 takes "webuser" from group web's logonCredentials and still inherits port 3390
            // from the file.
            Assert.Equal(new[] { "webuser", "3390" }, new[] { entries[1].UserName, entries[1].Port });
            // web2's profile has scope File and the name "admins", so the user and the
            // still-encrypted "ENC" password come from credentialsProfiles, and its own port 4000
            // wins.
            Assert.Equal(new[] { "admin", "ENC", "4000" }, new[] { entries[2].UserName, entries[2].Password, entries[2].Port });
        }

        // The .rdp reader the module registers reads the whole file, then stops at its hidden line separator.
        [Fact]
        public void RdpReader_ReadsTheWholeFileThenStopsAtAHiddenString()
        {
            var reader = Container().Resolve<ITextRecordReader<RdpConnectionRecord>>();
            using (var text = new StringReader("full address:s:host1\r\nusername:s:bob\r\n"))
            {
                // The failure surfaces as a bare TypeInitializationException, not wrapped in
                // another exception.
                var ex = Record.Exception(() => reader.Load(text));
                Assert.IsType<TypeInitializationException>(ex);
                // Peek returning -1 shows that all the text was consumed before the failure.
                Assert.Equal(-1, text.Peek());
            }
        }

        // Jobs 43 and 44: the passwords as RDCMan (base64, with the terminating null) and mstsc (hex) store them.
        [Fact]
        public void Decryptors_ReadDpapiPasswordsAsTheFilesStoreThem()
        {
            var container = Container();
            // The password is UTF-16 with a trailing null character, protected for the current
            // user and then base64-encoded. The decryptor returns it without the null.
            var rdcMan = Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes("s3cret\0"), null, DataProtectionScope.CurrentUser));
            // Each protected byte becomes two uppercase hex digits, with no separator and no
            // trailing null.
            var rdp = string.Concat(ProtectedData.Protect(Encoding.Unicode.GetBytes("p@ss"), null, DataProtectionScope.CurrentUser).Select(b => b.ToString("X2")));

            Assert.True(container.Resolve<IWinDecryptPassword>().TryDecryptRdcMan(rdcMan, out var password));
            Assert.Equal("s3cret", password);
            Assert.True(container.Resolve<IWinRdpDecryptPassword>().TryDecryptRdpPassword(rdp, out password));
            Assert.Equal("p@ss", password);
            // Input that is not base64 makes TryDecryptRdcMan return false.
            Assert.False(container.Resolve<IWinDecryptPassword>().TryDecryptRdcMan("not base64!", out password));
            // Dropping the first two hex digits removes a whole byte, so unprotecting fails.
            Assert.False(container.Resolve<IWinRdpDecryptPassword>().TryDecryptRdpPassword(rdp.Substring(2), out password));
            // After that failed call the out value is the empty string, not null.
            Assert.Equal("", password);
        }

        // The import reports: failed and defaulted rows beside the imported file, as the import service asks for them.
        [Fact]
        public async Task Reports_WriteFailedAndDefaultedRowsBesideTheImportedFile()
        {
            // The file's own rows are not used by the writers. Its path decides where the reports
            // go.
            var csv = Write("own.csv", "Name,Host\nweb1,10.0.0.1\nweb2,\n");
            // Header supplies the first line of both reports.
            var settings = new CsvFile { HasHeader = true, Header = new[] { "Name", "Host" } };
            // Row 1 is invalid with reason "no host", and row 0 had the default "port 3389"
            // applied. Both indexes count data rows only.
            var content = new Content
            {
                Rows = new List<string[]> { new[] { "web1", "10.0.0.1" }, new[] { "web2", "" } },
                InvalidRows = new Dictionary<int, List<string>> { { 1, new List<string> { "no host" } } },
                DefaultsApplied = new Dictionary<int, List<string>> { { 0, new List<string> { "port 3389" } } }
            };
            // ImportResults holds rows that failed later, during the import itself. The failed
            // report appends them after the invalid rows.
            var result = new ImportResult { ImportResults = new List<List<string>> { new List<string> { "web3", "Rdp", "invalid" } } };
            // The report writer is chosen by the settings type, here CsvFile.
            var reports = Container().Resolve<IExternalStorageProvider>().FindReportForImport(settings);

            // Each call writes its file and stores its path on result.
            await reports.CreateDefaultsReport(csv, settings, content, result);
            await reports.CreateFailedImportReport(csv, settings, content, result);

            Assert.Equal(new[] { "Name,Host", "web1,10.0.0.1,port 3389" }, File.ReadAllLines(result.PathToDefaults));
            // web2 keeps its empty host cell before the reason. web3 follows, written from
            // ImportResults as given.
            Assert.Equal(new[] { "Name,Host", "web2,,no host", "web3,Rdp,invalid" }, File.ReadAllLines(result.PathToFailed));
            Assert.Equal(_dir, Path.GetDirectoryName(result.PathToFailed));
        }

        [Fact]
        public async Task Reports_WithNothingToReportWriteNoFile()
        {
            // Only the header is written, so there is nothing to report.
            var csv = Write("own.csv", "Name,Host\n");
            var result = new ImportResult { ImportResults = new List<List<string>>() };
            // The type argument is given explicitly because a null argument leaves nothing to
            // infer it from.
            var reports = Container().Resolve<IExternalStorageProvider>().FindReportForImport<CsvFile>(null);

            // Null settings and null content are accepted when there are no rows to report.
            await reports.CreateDefaultsReport(csv, null, null, result);
            await reports.CreateFailedImportReport(csv, null, null, result);

            Assert.Null(result.PathToDefaults);
            Assert.Null(result.PathToFailed);
            // The only file in the folder is own.csv, so neither report was created.
            Assert.Single(Directory.GetFiles(_dir));
        }

        /// <summary>
        /// Content holds the rows, failures and defaults for the report tests. ValidRows is never
        /// set and stays null.
        /// </summary>
        private sealed class Content : IExternalStorageContent, IConversionReport
        {
            public List<SecretRepositoryEntity> Entities { get; set; } = new List<SecretRepositoryEntity>();
            public int FailedToConvertRecordsCount { get; set; }
            public List<string[]> Rows { get; set; }
            public Dictionary<int, int> ValidRows { get; set; }
            public Dictionary<int, List<string>> InvalidRows { get; set; }
            public Dictionary<int, List<string>> DefaultsApplied { get; set; }
        }

        /// <summary>The platform's resource loader, reading the files the tests write under a folder.</summary>
        private sealed class FolderResourceLoader : MvxResourceLoader
        {
            private readonly string _root;

            public FolderResourceLoader(string root)
            {
                _root = root;
            }

            /// <summary>
            /// Paths are resolved under the root. A missing file is passed to the callback as null
            /// rather than throwing.
            /// </summary>
            public override void GetResourceStream(string resourcePath, Action<Stream> streamAction)
            {
                var path = Path.Combine(_root, resourcePath);
                if (!File.Exists(path))
                {
                    streamAction(null);
                    return;
                }
                // The stream is disposed as soon as the callback returns, so the callback must
                // read it synchronously.
                using (var stream = File.OpenRead(path))
                    streamAction(stream);
            }
        }

    }
}
